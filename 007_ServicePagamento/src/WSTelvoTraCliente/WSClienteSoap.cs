namespace ServicePagamento.WSTelvoTraCliente {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://GSMMX.WebService/", ConfigurationName="WSTelvoTraCliente.WSClienteSoap")]
    public interface WSClienteSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://GSMMX.WebService/EditarIdCliente", ReplyAction="*")]
        ServicePagamento.WSTelvoTraCliente.EditarIdClienteResponse EditarIdCliente(ServicePagamento.WSTelvoTraCliente.EditarIdClienteRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://GSMMX.WebService/ListaBairro", ReplyAction="*")]
        ServicePagamento.WSTelvoTraCliente.ListaBairroResponse ListaBairro(ServicePagamento.WSTelvoTraCliente.ListaBairroRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://GSMMX.WebService/ListaCidade", ReplyAction="*")]
        ServicePagamento.WSTelvoTraCliente.ListaCidadeResponse ListaCidade(ServicePagamento.WSTelvoTraCliente.ListaCidadeRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://GSMMX.WebService/ListaEstado", ReplyAction="*")]
        ServicePagamento.WSTelvoTraCliente.ListaEstadoResponse ListaEstado(ServicePagamento.WSTelvoTraCliente.ListaEstadoRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://GSMMX.WebService/ListaCliente", ReplyAction="*")]
        ServicePagamento.WSTelvoTraCliente.ListaClienteResponse ListaCliente(ServicePagamento.WSTelvoTraCliente.ListaClienteRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://GSMMX.WebService/ListaClientePaginada", ReplyAction="*")]
        ServicePagamento.WSTelvoTraCliente.ListaClientePaginadaResponse ListaClientePaginada(ServicePagamento.WSTelvoTraCliente.ListaClientePaginadaRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://GSMMX.WebService/CadastraOuAlteraCliente", ReplyAction="*")]
        ServicePagamento.WSTelvoTraCliente.CadastraOuAlteraClienteResponse CadastraOuAlteraCliente(ServicePagamento.WSTelvoTraCliente.CadastraOuAlteraClienteRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://GSMMX.WebService/CadastrarUsuarioCliente", ReplyAction="*")]
        ServicePagamento.WSTelvoTraCliente.CadastrarUsuarioClienteResponse CadastrarUsuarioCliente(ServicePagamento.WSTelvoTraCliente.CadastrarUsuarioClienteRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://GSMMX.WebService/CadastraCliente", ReplyAction="*")]
        ServicePagamento.WSTelvoTraCliente.CadastraClienteResponse CadastraCliente(ServicePagamento.WSTelvoTraCliente.CadastraClienteRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://GSMMX.WebService/AtualizaCliente", ReplyAction="*")]
        ServicePagamento.WSTelvoTraCliente.AtualizaClienteResponse AtualizaCliente(ServicePagamento.WSTelvoTraCliente.AtualizaClienteRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://GSMMX.WebService/RemoveCliente", ReplyAction="*")]
        ServicePagamento.WSTelvoTraCliente.RemoveClienteResponse RemoveCliente(ServicePagamento.WSTelvoTraCliente.RemoveClienteRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://GSMMX.WebService/DesativaCliente", ReplyAction="*")]
        ServicePagamento.WSTelvoTraCliente.DesativaClienteResponse DesativaCliente(ServicePagamento.WSTelvoTraCliente.DesativaClienteRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://GSMMX.WebService/AtivaCliente", ReplyAction="*")]
        ServicePagamento.WSTelvoTraCliente.AtivaClienteResponse AtivaCliente(ServicePagamento.WSTelvoTraCliente.AtivaClienteRequest request);
    }
}
