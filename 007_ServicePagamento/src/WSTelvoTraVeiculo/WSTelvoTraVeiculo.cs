namespace ServicePagamento.WSTelvoTraVeiculo {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://GSMMX.WebService/", ConfigurationName="WSTelvoTraVeiculo.WSVeiculoSoap")]
    public interface WSVeiculoSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://GSMMX.WebService/EditarIdVeiculo", ReplyAction="*")]
        ServicePagamento.WSTelvoTraVeiculo.EditarIdVeiculoResponse EditarIdVeiculo(ServicePagamento.WSTelvoTraVeiculo.EditarIdVeiculoRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://GSMMX.WebService/ListaVeiculo", ReplyAction="*")]
        ServicePagamento.WSTelvoTraVeiculo.ListaVeiculoResponse ListaVeiculo(ServicePagamento.WSTelvoTraVeiculo.ListaVeiculoRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://GSMMX.WebService/ListaVeiculoPaginada", ReplyAction="*")]
        ServicePagamento.WSTelvoTraVeiculo.ListaVeiculoPaginadaResponse ListaVeiculoPaginada(ServicePagamento.WSTelvoTraVeiculo.ListaVeiculoPaginadaRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://GSMMX.WebService/ListaVeiculoPorCliente", ReplyAction="*")]
        ServicePagamento.WSTelvoTraVeiculo.ListaVeiculoPorClienteResponse ListaVeiculoPorCliente(ServicePagamento.WSTelvoTraVeiculo.ListaVeiculoPorClienteRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://GSMMX.WebService/CadastraOuAlteraVeiculo", ReplyAction="*")]
        ServicePagamento.WSTelvoTraVeiculo.CadastraOuAlteraVeiculoResponse CadastraOuAlteraVeiculo(ServicePagamento.WSTelvoTraVeiculo.CadastraOuAlteraVeiculoRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://GSMMX.WebService/CadastraVeiculo", ReplyAction="*")]
        ServicePagamento.WSTelvoTraVeiculo.CadastraVeiculoResponse CadastraVeiculo(ServicePagamento.WSTelvoTraVeiculo.CadastraVeiculoRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://GSMMX.WebService/AtualizaVeiculo", ReplyAction="*")]
        ServicePagamento.WSTelvoTraVeiculo.AtualizaVeiculoResponse AtualizaVeiculo(ServicePagamento.WSTelvoTraVeiculo.AtualizaVeiculoRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://GSMMX.WebService/RemoveVeiculo", ReplyAction="*")]
        ServicePagamento.WSTelvoTraVeiculo.RemoveVeiculoResponse RemoveVeiculo(ServicePagamento.WSTelvoTraVeiculo.RemoveVeiculoRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://GSMMX.WebService/DesativaVeiculo", ReplyAction="*")]
        ServicePagamento.WSTelvoTraVeiculo.DesativaVeiculoResponse DesativaVeiculo(ServicePagamento.WSTelvoTraVeiculo.DesativaVeiculoRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://GSMMX.WebService/AtivaVeiculo", ReplyAction="*")]
        ServicePagamento.WSTelvoTraVeiculo.AtivaVeiculoResponse AtivaVeiculo(ServicePagamento.WSTelvoTraVeiculo.AtivaVeiculoRequest request);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class WSVeiculoSoapClient : System.ServiceModel.ClientBase<ServicePagamento.WSTelvoTraVeiculo.WSVeiculoSoap>, ServicePagamento.WSTelvoTraVeiculo.WSVeiculoSoap {
        
        public WSVeiculoSoapClient() {
        }
        
        public WSVeiculoSoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public WSVeiculoSoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public WSVeiculoSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public WSVeiculoSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ServicePagamento.WSTelvoTraVeiculo.EditarIdVeiculoResponse EditarIdVeiculo(ServicePagamento.WSTelvoTraVeiculo.EditarIdVeiculoRequest request) {
            return base.Channel.EditarIdVeiculo(request);
        }
        
        public void EditarIdVeiculo(int IdVeiculoTelvotra, int IdVeiculo, string Login, string Senha, string Emp) {
            ServicePagamento.WSTelvoTraVeiculo.EditarIdVeiculoRequest inValue = new ServicePagamento.WSTelvoTraVeiculo.EditarIdVeiculoRequest();
            inValue.Body = new ServicePagamento.WSTelvoTraVeiculo.EditarIdVeiculoRequestBody();
            inValue.Body.IdVeiculoTelvotra = IdVeiculoTelvotra;
            inValue.Body.IdVeiculo = IdVeiculo;
            inValue.Body.Login = Login;
            inValue.Body.Senha = Senha;
            inValue.Body.Emp = Emp;
            ServicePagamento.WSTelvoTraVeiculo.EditarIdVeiculoResponse retVal = ((ServicePagamento.WSTelvoTraVeiculo.WSVeiculoSoap)(this)).EditarIdVeiculo(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ServicePagamento.WSTelvoTraVeiculo.ListaVeiculoResponse ListaVeiculo(ServicePagamento.WSTelvoTraVeiculo.ListaVeiculoRequest request) {
            return base.Channel.ListaVeiculo(request);
        }
        
        public ServicePagamento.WSTelvoTraVeiculo.Veiculo[] ListaVeiculo(string Placa, string Identificacao, string Login, string Senha, string Emp) {
            ServicePagamento.WSTelvoTraVeiculo.ListaVeiculoRequest inValue = new ServicePagamento.WSTelvoTraVeiculo.ListaVeiculoRequest();
            inValue.Body = new ServicePagamento.WSTelvoTraVeiculo.ListaVeiculoRequestBody();
            inValue.Body.Placa = Placa;
            inValue.Body.Identificacao = Identificacao;
            inValue.Body.Login = Login;
            inValue.Body.Senha = Senha;
            inValue.Body.Emp = Emp;
            ServicePagamento.WSTelvoTraVeiculo.ListaVeiculoResponse retVal = ((ServicePagamento.WSTelvoTraVeiculo.WSVeiculoSoap)(this)).ListaVeiculo(inValue);
            return retVal.Body.ListaVeiculoResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ServicePagamento.WSTelvoTraVeiculo.ListaVeiculoPaginadaResponse ListaVeiculoPaginada(ServicePagamento.WSTelvoTraVeiculo.ListaVeiculoPaginadaRequest request) {
            return base.Channel.ListaVeiculoPaginada(request);
        }
        
        public ServicePagamento.WSTelvoTraVeiculo.Veiculo[] ListaVeiculoPaginada(string Placa, string Identificacao, int NumeroPagina, int RegistrosPorPagina, string Login, string Senha, string Emp) {
            ServicePagamento.WSTelvoTraVeiculo.ListaVeiculoPaginadaRequest inValue = new ServicePagamento.WSTelvoTraVeiculo.ListaVeiculoPaginadaRequest();
            inValue.Body = new ServicePagamento.WSTelvoTraVeiculo.ListaVeiculoPaginadaRequestBody();
            inValue.Body.Placa = Placa;
            inValue.Body.Identificacao = Identificacao;
            inValue.Body.NumeroPagina = NumeroPagina;
            inValue.Body.RegistrosPorPagina = RegistrosPorPagina;
            inValue.Body.Login = Login;
            inValue.Body.Senha = Senha;
            inValue.Body.Emp = Emp;
            ServicePagamento.WSTelvoTraVeiculo.ListaVeiculoPaginadaResponse retVal = ((ServicePagamento.WSTelvoTraVeiculo.WSVeiculoSoap)(this)).ListaVeiculoPaginada(inValue);
            return retVal.Body.ListaVeiculoPaginadaResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ServicePagamento.WSTelvoTraVeiculo.ListaVeiculoPorClienteResponse ListaVeiculoPorCliente(ServicePagamento.WSTelvoTraVeiculo.ListaVeiculoPorClienteRequest request) {
            return base.Channel.ListaVeiculoPorCliente(request);
        }
        
        public ServicePagamento.WSTelvoTraVeiculo.Veiculo[] ListaVeiculoPorCliente(string Placa, string Identificacao, int IdClienteTelvotra, int IdCliente, string CodigoCliente, string Login, string Senha, string Emp) {
            ServicePagamento.WSTelvoTraVeiculo.ListaVeiculoPorClienteRequest inValue = new ServicePagamento.WSTelvoTraVeiculo.ListaVeiculoPorClienteRequest();
            inValue.Body = new ServicePagamento.WSTelvoTraVeiculo.ListaVeiculoPorClienteRequestBody();
            inValue.Body.Placa = Placa;
            inValue.Body.Identificacao = Identificacao;
            inValue.Body.IdClienteTelvotra = IdClienteTelvotra;
            inValue.Body.IdCliente = IdCliente;
            inValue.Body.CodigoCliente = CodigoCliente;
            inValue.Body.Login = Login;
            inValue.Body.Senha = Senha;
            inValue.Body.Emp = Emp;
            ServicePagamento.WSTelvoTraVeiculo.ListaVeiculoPorClienteResponse retVal = ((ServicePagamento.WSTelvoTraVeiculo.WSVeiculoSoap)(this)).ListaVeiculoPorCliente(inValue);
            return retVal.Body.ListaVeiculoPorClienteResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ServicePagamento.WSTelvoTraVeiculo.CadastraOuAlteraVeiculoResponse CadastraOuAlteraVeiculo(ServicePagamento.WSTelvoTraVeiculo.CadastraOuAlteraVeiculoRequest request) {
            return base.Channel.CadastraOuAlteraVeiculo(request);
        }
        
        public void CadastraOuAlteraVeiculo(ServicePagamento.WSTelvoTraVeiculo.Veiculo ParamVeiculo, string Login, string Senha, string Emp) {
            ServicePagamento.WSTelvoTraVeiculo.CadastraOuAlteraVeiculoRequest inValue = new ServicePagamento.WSTelvoTraVeiculo.CadastraOuAlteraVeiculoRequest();
            inValue.Body = new ServicePagamento.WSTelvoTraVeiculo.CadastraOuAlteraVeiculoRequestBody();
            inValue.Body.ParamVeiculo = ParamVeiculo;
            inValue.Body.Login = Login;
            inValue.Body.Senha = Senha;
            inValue.Body.Emp = Emp;
            ServicePagamento.WSTelvoTraVeiculo.CadastraOuAlteraVeiculoResponse retVal = ((ServicePagamento.WSTelvoTraVeiculo.WSVeiculoSoap)(this)).CadastraOuAlteraVeiculo(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ServicePagamento.WSTelvoTraVeiculo.CadastraVeiculoResponse CadastraVeiculo(ServicePagamento.WSTelvoTraVeiculo.CadastraVeiculoRequest request) {
            return base.Channel.CadastraVeiculo(request);
        }
        
        public void CadastraVeiculo(ServicePagamento.WSTelvoTraVeiculo.Veiculo ParamVeiculo, string Login, string Senha, string Emp) {
            ServicePagamento.WSTelvoTraVeiculo.CadastraVeiculoRequest inValue = new ServicePagamento.WSTelvoTraVeiculo.CadastraVeiculoRequest();
            inValue.Body = new ServicePagamento.WSTelvoTraVeiculo.CadastraVeiculoRequestBody();
            inValue.Body.ParamVeiculo = ParamVeiculo;
            inValue.Body.Login = Login;
            inValue.Body.Senha = Senha;
            inValue.Body.Emp = Emp;
            ServicePagamento.WSTelvoTraVeiculo.CadastraVeiculoResponse retVal = ((ServicePagamento.WSTelvoTraVeiculo.WSVeiculoSoap)(this)).CadastraVeiculo(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ServicePagamento.WSTelvoTraVeiculo.AtualizaVeiculoResponse AtualizaVeiculo(ServicePagamento.WSTelvoTraVeiculo.AtualizaVeiculoRequest request) {
            return base.Channel.AtualizaVeiculo(request);
        }
        
        public void AtualizaVeiculo(ServicePagamento.WSTelvoTraVeiculo.Veiculo ParamVeiculo, string Login, string Senha, string Emp) {
            ServicePagamento.WSTelvoTraVeiculo.AtualizaVeiculoRequest inValue = new ServicePagamento.WSTelvoTraVeiculo.AtualizaVeiculoRequest();
            inValue.Body = new ServicePagamento.WSTelvoTraVeiculo.AtualizaVeiculoRequestBody();
            inValue.Body.ParamVeiculo = ParamVeiculo;
            inValue.Body.Login = Login;
            inValue.Body.Senha = Senha;
            inValue.Body.Emp = Emp;
            ServicePagamento.WSTelvoTraVeiculo.AtualizaVeiculoResponse retVal = ((ServicePagamento.WSTelvoTraVeiculo.WSVeiculoSoap)(this)).AtualizaVeiculo(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ServicePagamento.WSTelvoTraVeiculo.RemoveVeiculoResponse RemoveVeiculo(ServicePagamento.WSTelvoTraVeiculo.RemoveVeiculoRequest request) {
            return base.Channel.RemoveVeiculo(request);
        }
        
        public void RemoveVeiculo(int IdVeiculo, string Login, string Senha, string Emp) {
            ServicePagamento.WSTelvoTraVeiculo.RemoveVeiculoRequest inValue = new ServicePagamento.WSTelvoTraVeiculo.RemoveVeiculoRequest();
            inValue.Body = new ServicePagamento.WSTelvoTraVeiculo.RemoveVeiculoRequestBody();
            inValue.Body.IdVeiculo = IdVeiculo;
            inValue.Body.Login = Login;
            inValue.Body.Senha = Senha;
            inValue.Body.Emp = Emp;
            ServicePagamento.WSTelvoTraVeiculo.RemoveVeiculoResponse retVal = ((ServicePagamento.WSTelvoTraVeiculo.WSVeiculoSoap)(this)).RemoveVeiculo(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ServicePagamento.WSTelvoTraVeiculo.DesativaVeiculoResponse DesativaVeiculo(ServicePagamento.WSTelvoTraVeiculo.DesativaVeiculoRequest request) {
            return base.Channel.DesativaVeiculo(request);
        }
        
        public void DesativaVeiculo(int IdVeiculo, string Login, string Senha, string Emp) {
            ServicePagamento.WSTelvoTraVeiculo.DesativaVeiculoRequest inValue = new ServicePagamento.WSTelvoTraVeiculo.DesativaVeiculoRequest();
            inValue.Body = new ServicePagamento.WSTelvoTraVeiculo.DesativaVeiculoRequestBody();
            inValue.Body.IdVeiculo = IdVeiculo;
            inValue.Body.Login = Login;
            inValue.Body.Senha = Senha;
            inValue.Body.Emp = Emp;
            ServicePagamento.WSTelvoTraVeiculo.DesativaVeiculoResponse retVal = ((ServicePagamento.WSTelvoTraVeiculo.WSVeiculoSoap)(this)).DesativaVeiculo(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ServicePagamento.WSTelvoTraVeiculo.AtivaVeiculoResponse AtivaVeiculo(ServicePagamento.WSTelvoTraVeiculo.AtivaVeiculoRequest request) {
            return base.Channel.AtivaVeiculo(request);
        }
        
        public void AtivaVeiculo(int IdVeiculo, string Login, string Senha, string Emp) {
            ServicePagamento.WSTelvoTraVeiculo.AtivaVeiculoRequest inValue = new ServicePagamento.WSTelvoTraVeiculo.AtivaVeiculoRequest();
            inValue.Body = new ServicePagamento.WSTelvoTraVeiculo.AtivaVeiculoRequestBody();
            inValue.Body.IdVeiculo = IdVeiculo;
            inValue.Body.Login = Login;
            inValue.Body.Senha = Senha;
            inValue.Body.Emp = Emp;
            ServicePagamento.WSTelvoTraVeiculo.AtivaVeiculoResponse retVal = ((ServicePagamento.WSTelvoTraVeiculo.WSVeiculoSoap)(this)).AtivaVeiculo(inValue);
        }
    }
}
