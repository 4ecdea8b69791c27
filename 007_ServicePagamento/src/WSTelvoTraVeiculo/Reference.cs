namespace ServicePagamento.WSTelvoTraVeiculo
{
    using System.ComponentModel;
    using System.Diagnostics;
    using System.ServiceModel;

    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class EditarIdVeiculoRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="EditarIdVeiculo", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraVeiculo.EditarIdVeiculoRequestBody Body;
        
        public EditarIdVeiculoRequest()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://SOLLAVAN.WebService/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    public class EditarIdVeiculoRequestBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int IdVeiculoTelvotra;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public int IdVeiculo;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string Login;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string Senha;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=4)]
        public string Emp;
        
        public EditarIdVeiculoRequestBody()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class EditarIdVeiculoResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="EditarIdVeiculoResponse", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraVeiculo.EditarIdVeiculoResponseBody Body;
        
        public EditarIdVeiculoResponse()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    public class EditarIdVeiculoResponseBody
    {
        public EditarIdVeiculoResponseBody()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class ListaVeiculoRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="ListaVeiculo", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraVeiculo.ListaVeiculoRequestBody Body;
        
        public ListaVeiculoRequest()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://SOLLAVAN.WebService/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    public class ListaVeiculoRequestBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string Placa;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Identificacao;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string Login;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string Senha;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=4)]
        public string Emp;
        
        public ListaVeiculoRequestBody()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class ListaVeiculoResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="ListaVeiculoResponse", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraVeiculo.ListaVeiculoResponseBody Body;
        
        public ListaVeiculoResponse()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://SOLLAVAN.WebService/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    public class ListaVeiculoResponseBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public ServicePagamento.WSTelvoTraVeiculo.Veiculo[] ListaVeiculoResult;
        
        public ListaVeiculoResponseBody()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class ListaVeiculoPaginadaRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="ListaVeiculoPaginada", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraVeiculo.ListaVeiculoPaginadaRequestBody Body;
        
        public ListaVeiculoPaginadaRequest()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://SOLLAVAN.WebService/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    public class ListaVeiculoPaginadaRequestBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string Placa;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Identificacao;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public int NumeroPagina;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=3)]
        public int RegistrosPorPagina;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=4)]
        public string Login;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=5)]
        public string Senha;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=6)]
        public string Emp;
        
        public ListaVeiculoPaginadaRequestBody()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class ListaVeiculoPaginadaResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="ListaVeiculoPaginadaResponse", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraVeiculo.ListaVeiculoPaginadaResponseBody Body;
        
        public ListaVeiculoPaginadaResponse()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://SOLLAVAN.WebService/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    public class ListaVeiculoPaginadaResponseBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public ServicePagamento.WSTelvoTraVeiculo.Veiculo[] ListaVeiculoPaginadaResult;
        
        public ListaVeiculoPaginadaResponseBody()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class ListaVeiculoPorClienteRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="ListaVeiculoPorCliente", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraVeiculo.ListaVeiculoPorClienteRequestBody Body;
        
        public ListaVeiculoPorClienteRequest()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://SOLLAVAN.WebService/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    public class ListaVeiculoPorClienteRequestBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string Placa;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Identificacao;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public int IdClienteTelvotra;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=3)]
        public int IdCliente;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=4)]
        public string CodigoCliente;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=5)]
        public string Login;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=6)]
        public string Senha;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=7)]
        public string Emp;
        
        public ListaVeiculoPorClienteRequestBody()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class ListaVeiculoPorClienteResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="ListaVeiculoPorClienteResponse", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraVeiculo.ListaVeiculoPorClienteResponseBody Body;
        
        public ListaVeiculoPorClienteResponse()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://SOLLAVAN.WebService/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    public class ListaVeiculoPorClienteResponseBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public ServicePagamento.WSTelvoTraVeiculo.Veiculo[] ListaVeiculoPorClienteResult;
        
        public ListaVeiculoPorClienteResponseBody()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class CadastraOuAlteraVeiculoRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="CadastraOuAlteraVeiculo", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraVeiculo.CadastraOuAlteraVeiculoRequestBody Body;
        
        public CadastraOuAlteraVeiculoRequest()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://SOLLAVAN.WebService/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    public class CadastraOuAlteraVeiculoRequestBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public ServicePagamento.WSTelvoTraVeiculo.Veiculo ParamVeiculo;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Login;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string Senha;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string Emp;
        
        public CadastraOuAlteraVeiculoRequestBody()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class CadastraOuAlteraVeiculoResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="CadastraOuAlteraVeiculoResponse", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraVeiculo.CadastraOuAlteraVeiculoResponseBody Body;
        
        public CadastraOuAlteraVeiculoResponse()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    public class CadastraOuAlteraVeiculoResponseBody
    {
        public CadastraOuAlteraVeiculoResponseBody()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class CadastraVeiculoRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="CadastraVeiculo", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraVeiculo.CadastraVeiculoRequestBody Body;
        
        public CadastraVeiculoRequest()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://SOLLAVAN.WebService/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    public class CadastraVeiculoRequestBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public ServicePagamento.WSTelvoTraVeiculo.Veiculo ParamVeiculo;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Login;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string Senha;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string Emp;
        
        public CadastraVeiculoRequestBody()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class CadastraVeiculoResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="CadastraVeiculoResponse", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraVeiculo.CadastraVeiculoResponseBody Body;
        
        public CadastraVeiculoResponse()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    public class CadastraVeiculoResponseBody
    {
        public CadastraVeiculoResponseBody()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class AtualizaVeiculoRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="AtualizaVeiculo", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraVeiculo.AtualizaVeiculoRequestBody Body;
        
        public AtualizaVeiculoRequest()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://SOLLAVAN.WebService/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    public class AtualizaVeiculoRequestBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public ServicePagamento.WSTelvoTraVeiculo.Veiculo ParamVeiculo;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Login;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string Senha;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string Emp;
        
        public AtualizaVeiculoRequestBody()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class AtualizaVeiculoResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="AtualizaVeiculoResponse", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraVeiculo.AtualizaVeiculoResponseBody Body;
        
        public AtualizaVeiculoResponse()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    public class AtualizaVeiculoResponseBody
    {
        public AtualizaVeiculoResponseBody()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class RemoveVeiculoRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="RemoveVeiculo", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraVeiculo.RemoveVeiculoRequestBody Body;
        
        public RemoveVeiculoRequest()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://SOLLAVAN.WebService/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    public class RemoveVeiculoRequestBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int IdVeiculo;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Login;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string Senha;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string Emp;
        
        public RemoveVeiculoRequestBody()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class RemoveVeiculoResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="RemoveVeiculoResponse", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraVeiculo.RemoveVeiculoResponseBody Body;
        
        public RemoveVeiculoResponse()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    public class RemoveVeiculoResponseBody
    {
        public RemoveVeiculoResponseBody()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class DesativaVeiculoRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="DesativaVeiculo", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraVeiculo.DesativaVeiculoRequestBody Body;
        
        public DesativaVeiculoRequest()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://SOLLAVAN.WebService/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    public class DesativaVeiculoRequestBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int IdVeiculo;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Login;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string Senha;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string Emp;
        
        public DesativaVeiculoRequestBody()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class DesativaVeiculoResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="DesativaVeiculoResponse", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraVeiculo.DesativaVeiculoResponseBody Body;
        
        public DesativaVeiculoResponse()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    public class DesativaVeiculoResponseBody
    {
        public DesativaVeiculoResponseBody()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class AtivaVeiculoRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="AtivaVeiculo", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraVeiculo.AtivaVeiculoRequestBody Body;
        
        public AtivaVeiculoRequest()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://SOLLAVAN.WebService/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    public class AtivaVeiculoRequestBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int IdVeiculo;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Login;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string Senha;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string Emp;
        
        public AtivaVeiculoRequestBody()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class AtivaVeiculoResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="AtivaVeiculoResponse", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraVeiculo.AtivaVeiculoResponseBody Body;
        
        public AtivaVeiculoResponse()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    public class AtivaVeiculoResponseBody
    {
        public AtivaVeiculoResponseBody()
        {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="Veiculo", Namespace="http://SOLLAVAN.WebService/")]
    public partial class Veiculo : object, System.Runtime.Serialization.IExtensibleDataObject
    {
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData
        {
            get
            {
                return this.extensionDataField;
            }
            set
            {
                this.extensionDataField = value;
            }
        }
    }
}
