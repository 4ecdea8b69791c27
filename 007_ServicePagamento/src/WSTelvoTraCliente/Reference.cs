namespace ServicePagamento.WSTelvoTraCliente
{
    using System.ComponentModel;
    using System.Diagnostics;
    using System.ServiceModel;

    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class EditarIdClienteRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="EditarIdCliente", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraCliente.EditarIdClienteRequestBody Body;
        
        public EditarIdClienteRequest()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://SOLLAVAN.WebService/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    public class EditarIdClienteRequestBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int IdClienteTelvotra;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public int IdCliente;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string Login;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string Senha;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=4)]
        public string Emp;
        
        public EditarIdClienteRequestBody()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class EditarIdClienteResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="EditarIdClienteResponse", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraCliente.EditarIdClienteResponseBody Body;
        
        public EditarIdClienteResponse()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    public class EditarIdClienteResponseBody
    {
        public EditarIdClienteResponseBody()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class ListaBairroRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="ListaBairro", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraCliente.ListaBairroRequestBody Body;
        
        public ListaBairroRequest()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://SOLLAVAN.WebService/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    public class ListaBairroRequestBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string Login;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Senha;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string Emp;
        
        public ListaBairroRequestBody()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class ListaBairroResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="ListaBairroResponse", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraCliente.ListaBairroResponseBody Body;
        
        public ListaBairroResponse()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://SOLLAVAN.WebService/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    public class ListaBairroResponseBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public ServicePagamento.WSTelvoTraCliente.Bairro[] ListaBairroResult;
        
        public ListaBairroResponseBody()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class ListaCidadeRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="ListaCidade", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraCliente.ListaCidadeRequestBody Body;
        
        public ListaCidadeRequest()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://SOLLAVAN.WebService/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    public class ListaCidadeRequestBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string Login;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Senha;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string Emp;
        
        public ListaCidadeRequestBody()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class ListaCidadeResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="ListaCidadeResponse", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraCliente.ListaCidadeResponseBody Body;
        
        public ListaCidadeResponse()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://SOLLAVAN.WebService/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    public class ListaCidadeResponseBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public ServicePagamento.WSTelvoTraCliente.Cidade[] ListaCidadeResult;
        
        public ListaCidadeResponseBody()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class ListaEstadoRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="ListaEstado", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraCliente.ListaEstadoRequestBody Body;
        
        public ListaEstadoRequest()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://SOLLAVAN.WebService/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    public class ListaEstadoRequestBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string Login;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Senha;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string Emp;
        
        public ListaEstadoRequestBody()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class ListaEstadoResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="ListaEstadoResponse", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraCliente.ListaEstadoResponseBody Body;
        
        public ListaEstadoResponse()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://SOLLAVAN.WebService/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    public class ListaEstadoResponseBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public ServicePagamento.WSTelvoTraCliente.Estado[] ListaEstadoResult;
        
        public ListaEstadoResponseBody()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class ListaClienteRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="ListaCliente", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraCliente.ListaClienteRequestBody Body;
        
        public ListaClienteRequest()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://SOLLAVAN.WebService/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    public class ListaClienteRequestBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string Login;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Senha;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string Emp;
        
        public ListaClienteRequestBody()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class ListaClienteResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="ListaClienteResponse", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraCliente.ListaClienteResponseBody Body;
        
        public ListaClienteResponse()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://SOLLAVAN.WebService/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    public class ListaClienteResponseBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public ServicePagamento.WSTelvoTraCliente.Cliente[] ListaClienteResult;
        
        public ListaClienteResponseBody()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class ListaClientePaginadaRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="ListaClientePaginada", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraCliente.ListaClientePaginadaRequestBody Body;
        
        public ListaClientePaginadaRequest()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://SOLLAVAN.WebService/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    public class ListaClientePaginadaRequestBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int NumeroPagina;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public int RegistrosPorPagina;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string Login;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string Senha;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=4)]
        public string Emp;
        
        public ListaClientePaginadaRequestBody()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class ListaClientePaginadaResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="ListaClientePaginadaResponse", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraCliente.ListaClientePaginadaResponseBody Body;
        
        public ListaClientePaginadaResponse()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://SOLLAVAN.WebService/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    public class ListaClientePaginadaResponseBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public ServicePagamento.WSTelvoTraCliente.Cliente[] ListaClientePaginadaResult;
        
        public ListaClientePaginadaResponseBody()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class CadastraOuAlteraClienteRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="CadastraOuAlteraCliente", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraCliente.CadastraOuAlteraClienteRequestBody Body;
        
        public CadastraOuAlteraClienteRequest()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://SOLLAVAN.WebService/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    public class CadastraOuAlteraClienteRequestBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public ServicePagamento.WSTelvoTraCliente.Cliente ParamCliente;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Login;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string Senha;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string Emp;
        
        public CadastraOuAlteraClienteRequestBody()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class CadastraOuAlteraClienteResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="CadastraOuAlteraClienteResponse", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraCliente.CadastraOuAlteraClienteResponseBody Body;
        
        public CadastraOuAlteraClienteResponse()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    public class CadastraOuAlteraClienteResponseBody
    {
        public CadastraOuAlteraClienteResponseBody()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class CadastraClienteRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="CadastraCliente", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraCliente.CadastraClienteRequestBody Body;
        
        public CadastraClienteRequest()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://SOLLAVAN.WebService/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    public class CadastraClienteRequestBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public ServicePagamento.WSTelvoTraCliente.Cliente ParamCliente;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Login;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string Senha;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string Emp;
        
        public CadastraClienteRequestBody()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class CadastraClienteResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="CadastraClienteResponse", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraCliente.CadastraClienteResponseBody Body;
        
        public CadastraClienteResponse()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    public class CadastraClienteResponseBody
    {
        public CadastraClienteResponseBody()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class AtualizaClienteRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="AtualizaCliente", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraCliente.AtualizaClienteRequestBody Body;
        
        public AtualizaClienteRequest()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://SOLLAVAN.WebService/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    public class AtualizaClienteRequestBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public ServicePagamento.WSTelvoTraCliente.Cliente ParamCliente;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Login;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string Senha;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string Emp;
        
        public AtualizaClienteRequestBody()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class AtualizaClienteResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="AtualizaClienteResponse", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraCliente.AtualizaClienteResponseBody Body;
        
        public AtualizaClienteResponse()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    public class AtualizaClienteResponseBody
    {
        public AtualizaClienteResponseBody()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class CadastrarUsuarioClienteRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="CadastrarUsuarioCliente", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraCliente.CadastrarUsuarioClienteRequestBody Body;
        
        public CadastrarUsuarioClienteRequest()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://SOLLAVAN.WebService/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    public class CadastrarUsuarioClienteRequestBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string Login;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Senha;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string Emp;
        
        public CadastrarUsuarioClienteRequestBody()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class CadastrarUsuarioClienteResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="CadastrarUsuarioClienteResponse", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraCliente.CadastrarUsuarioClienteResponseBody Body;
        
        public CadastrarUsuarioClienteResponse()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    public class CadastrarUsuarioClienteResponseBody
    {
        public CadastrarUsuarioClienteResponseBody()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class RemoveClienteRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="RemoveCliente", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraCliente.RemoveClienteRequestBody Body;
        
        public RemoveClienteRequest()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://SOLLAVAN.WebService/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    public class RemoveClienteRequestBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int IdCliente;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Login;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string Senha;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string Emp;
        
        public RemoveClienteRequestBody()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class RemoveClienteResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="RemoveClienteResponse", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraCliente.RemoveClienteResponseBody Body;
        
        public RemoveClienteResponse()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    public class RemoveClienteResponseBody
    {
        public RemoveClienteResponseBody()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class DesativaClienteRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="DesativaCliente", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraCliente.DesativaClienteRequestBody Body;
        
        public DesativaClienteRequest()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://SOLLAVAN.WebService/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    public class DesativaClienteRequestBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int IdCliente;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Login;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string Senha;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string Emp;
        
        public DesativaClienteRequestBody()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class DesativaClienteResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="DesativaClienteResponse", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraCliente.DesativaClienteResponseBody Body;
        
        public DesativaClienteResponse()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    public class DesativaClienteResponseBody
    {
        public DesativaClienteResponseBody()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class AtivaClienteRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="AtivaCliente", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraCliente.AtivaClienteRequestBody Body;
        
        public AtivaClienteRequest()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://SOLLAVAN.WebService/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    public class AtivaClienteRequestBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int IdCliente;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Login;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string Senha;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string Emp;
        
        public AtivaClienteRequestBody()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class AtivaClienteResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="AtivaClienteResponse", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraCliente.AtivaClienteResponseBody Body;
        
        public AtivaClienteResponse()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    public class AtivaClienteResponseBody
    {
        public AtivaClienteResponseBody()
        {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="Cliente", Namespace="http://SOLLAVAN.WebService/")]
    public partial class Cliente : object, System.Runtime.Serialization.IExtensibleDataObject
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
