namespace ServicePagamento.WSTelvoTraRastreador
{
    using System.ComponentModel;
    using System.Diagnostics;
    using System.ServiceModel;

    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class EditarIdRastreadorResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="EditarIdRastreadorResponse", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraRastreador.EditarIdRastreadorResponseBody Body;
        
        public EditarIdRastreadorResponse()
        {
        }
        
        public EditarIdRastreadorResponse(ServicePagamento.WSTelvoTraRastreador.EditarIdRastreadorResponseBody Body)
        {
            this.Body = Body;
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    public class EditarIdRastreadorResponseBody
    {
        public EditarIdRastreadorResponseBody()
        {
        }
    }
    
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class ListaRastreadorRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="ListaRastreador", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraRastreador.ListaRastreadorRequestBody Body;
        
        public ListaRastreadorRequest()
        {
        }
        
        public ListaRastreadorRequest(ServicePagamento.WSTelvoTraRastreador.ListaRastreadorRequestBody Body)
        {
            this.Body = Body;
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://SOLLAVAN.WebService/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    public class ListaRastreadorRequestBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string Identificacao;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public int IdModeloRastreador;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string Login;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string Senha;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=4)]
        public string Emp;
        
        public ListaRastreadorRequestBody()
        {
        }
        
        public ListaRastreadorRequestBody(string Identificacao, int IdModeloRastreador, string Login, string Senha, string Emp)
        {
            this.Identificacao = Identificacao;
            this.IdModeloRastreador = IdModeloRastreador;
            this.Login = Login;
            this.Senha = Senha;
            this.Emp = Emp;
        }
    }
    
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class ListaRastreadorResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="ListaRastreadorResponse", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraRastreador.ListaRastreadorResponseBody Body;
        
        public ListaRastreadorResponse()
        {
        }
        
        public ListaRastreadorResponse(ServicePagamento.WSTelvoTraRastreador.ListaRastreadorResponseBody Body)
        {
            this.Body = Body;
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://SOLLAVAN.WebService/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    public class ListaRastreadorResponseBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public ServicePagamento.WSTelvoTraRastreador.Rastreador[] ListaRastreadorResult;
        
        public ListaRastreadorResponseBody()
        {
        }
        
        public ListaRastreadorResponseBody(ServicePagamento.WSTelvoTraRastreador.Rastreador[] ListaRastreadorResult)
        {
            this.ListaRastreadorResult = ListaRastreadorResult;
        }
    }
    
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class ListaRastreadorPaginadaRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="ListaRastreadorPaginada", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraRastreador.ListaRastreadorPaginadaRequestBody Body;
        
        public ListaRastreadorPaginadaRequest()
        {
        }
        
        public ListaRastreadorPaginadaRequest(ServicePagamento.WSTelvoTraRastreador.ListaRastreadorPaginadaRequestBody Body)
        {
            this.Body = Body;
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://SOLLAVAN.WebService/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    public class ListaRastreadorPaginadaRequestBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string Identificacao;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public int IdModeloRastreador;
        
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
        
        public ListaRastreadorPaginadaRequestBody()
        {
        }
        
        public ListaRastreadorPaginadaRequestBody(string Identificacao, int IdModeloRastreador, int NumeroPagina, int RegistrosPorPagina, string Login, string Senha, string Emp)
        {
            this.Identificacao = Identificacao;
            this.IdModeloRastreador = IdModeloRastreador;
            this.NumeroPagina = NumeroPagina;
            this.RegistrosPorPagina = RegistrosPorPagina;
            this.Login = Login;
            this.Senha = Senha;
            this.Emp = Emp;
        }
    }
    
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class ListaRastreadorPaginadaResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="ListaRastreadorPaginadaResponse", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraRastreador.ListaRastreadorPaginadaResponseBody Body;
        
        public ListaRastreadorPaginadaResponse()
        {
        }
        
        public ListaRastreadorPaginadaResponse(ServicePagamento.WSTelvoTraRastreador.ListaRastreadorPaginadaResponseBody Body)
        {
            this.Body = Body;
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://SOLLAVAN.WebService/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    public class ListaRastreadorPaginadaResponseBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public ServicePagamento.WSTelvoTraRastreador.Rastreador[] ListaRastreadorPaginadaResult;
        
        public ListaRastreadorPaginadaResponseBody()
        {
        }
        
        public ListaRastreadorPaginadaResponseBody(ServicePagamento.WSTelvoTraRastreador.Rastreador[] ListaRastreadorPaginadaResult)
        {
            this.ListaRastreadorPaginadaResult = ListaRastreadorPaginadaResult;
        }
    }
    
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class ListaEntradasRastreadorRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="ListaEntradasRastreador", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraRastreador.ListaEntradasRastreadorRequestBody Body;
        
        public ListaEntradasRastreadorRequest()
        {
        }
        
        public ListaEntradasRastreadorRequest(ServicePagamento.WSTelvoTraRastreador.ListaEntradasRastreadorRequestBody Body)
        {
            this.Body = Body;
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://SOLLAVAN.WebService/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    public class ListaEntradasRastreadorRequestBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string IdRastreadorTelvotra;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string IdRastreador;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string Login;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string Senha;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=4)]
        public string Emp;
        
        public ListaEntradasRastreadorRequestBody()
        {
        }
        
        public ListaEntradasRastreadorRequestBody(string IdRastreadorTelvotra, string IdRastreador, string Login, string Senha, string Emp)
        {
            this.IdRastreadorTelvotra = IdRastreadorTelvotra;
            this.IdRastreador = IdRastreador;
            this.Login = Login;
            this.Senha = Senha;
            this.Emp = Emp;
        }
    }
    
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class ListaEntradasRastreadorResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="ListaEntradasRastreadorResponse", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraRastreador.ListaEntradasRastreadorResponseBody Body;
        
        public ListaEntradasRastreadorResponse()
        {
        }
        
        public ListaEntradasRastreadorResponse(ServicePagamento.WSTelvoTraRastreador.ListaEntradasRastreadorResponseBody Body)
        {
            this.Body = Body;
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://SOLLAVAN.WebService/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    public class ListaEntradasRastreadorResponseBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public ServicePagamento.WSTelvoTraRastreador.ArrayOfString ListaEntradasRastreadorResult;
        
        public ListaEntradasRastreadorResponseBody()
        {
        }
        
        public ListaEntradasRastreadorResponseBody(ServicePagamento.WSTelvoTraRastreador.ArrayOfString ListaEntradasRastreadorResult)
        {
            this.ListaEntradasRastreadorResult = ListaEntradasRastreadorResult;
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://SOLLAVAN.WebService/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    public class ListaSaidasRastreadorRequestBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string IdRastreadorTelvotra;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string IdRastreador;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string Login;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string Senha;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=4)]
        public string Emp;
        
        public ListaSaidasRastreadorRequestBody()
        {
        }
        
        public ListaSaidasRastreadorRequestBody(string IdRastreadorTelvotra, string IdRastreador, string Login, string Senha, string Emp)
        {
            this.IdRastreadorTelvotra = IdRastreadorTelvotra;
            this.IdRastreador = IdRastreador;
            this.Login = Login;
            this.Senha = Senha;
            this.Emp = Emp;
        }
    }
    
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class ListaSaidasRastreadorResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="ListaSaidasRastreadorResponse", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraRastreador.ListaSaidasRastreadorResponseBody Body;
        
        public ListaSaidasRastreadorResponse()
        {
        }
        
        public ListaSaidasRastreadorResponse(ServicePagamento.WSTelvoTraRastreador.ListaSaidasRastreadorResponseBody Body)
        {
            this.Body = Body;
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://SOLLAVAN.WebService/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    public class ListaSaidasRastreadorResponseBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public ServicePagamento.WSTelvoTraRastreador.ArrayOfString ListaSaidasRastreadorResult;
        
        public ListaSaidasRastreadorResponseBody()
        {
        }
        
        public ListaSaidasRastreadorResponseBody(ServicePagamento.WSTelvoTraRastreador.ArrayOfString ListaSaidasRastreadorResult)
        {
            this.ListaSaidasRastreadorResult = ListaSaidasRastreadorResult;
        }
    }
    
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class ListaTelemetriasRastreadorRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="ListaTelemetriasRastreador", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraRastreador.ListaTelemetriasRastreadorRequestBody Body;
        
        public ListaTelemetriasRastreadorRequest()
        {
        }
        
        public ListaTelemetriasRastreadorRequest(ServicePagamento.WSTelvoTraRastreador.ListaTelemetriasRastreadorRequestBody Body)
        {
            this.Body = Body;
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://SOLLAVAN.WebService/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    public class ListaTelemetriasRastreadorRequestBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string IdRastreadorTelvotra;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string IdRastreador;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string Login;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string Senha;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=4)]
        public string Emp;
        
        public ListaTelemetriasRastreadorRequestBody()
        {
        }
        
        public ListaTelemetriasRastreadorRequestBody(string IdRastreadorTelvotra, string IdRastreador, string Login, string Senha, string Emp)
        {
            this.IdRastreadorTelvotra = IdRastreadorTelvotra;
            this.IdRastreador = IdRastreador;
            this.Login = Login;
            this.Senha = Senha;
            this.Emp = Emp;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://SOLLAVAN.WebService/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    public class ListaTelemetriasRastreadorResponseBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public ServicePagamento.WSTelvoTraRastreador.ArrayOfString ListaTelemetriasRastreadorResult;
        
        public ListaTelemetriasRastreadorResponseBody()
        {
        }
        
        public ListaTelemetriasRastreadorResponseBody(ServicePagamento.WSTelvoTraRastreador.ArrayOfString ListaTelemetriasRastreadorResult)
        {
            this.ListaTelemetriasRastreadorResult = ListaTelemetriasRastreadorResult;
        }
    }
    
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class CadastraRastreadorRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="CadastraRastreador", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraRastreador.CadastraRastreadorRequestBody Body;
        
        public CadastraRastreadorRequest()
        {
        }
        
        public CadastraRastreadorRequest(ServicePagamento.WSTelvoTraRastreador.CadastraRastreadorRequestBody Body)
        {
            this.Body = Body;
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://SOLLAVAN.WebService/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    public class CadastraRastreadorRequestBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public ServicePagamento.WSTelvoTraRastreador.Rastreador ParamRastreador;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Login;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string Senha;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string Emp;
        
        public CadastraRastreadorRequestBody()
        {
        }
        
        public CadastraRastreadorRequestBody(ServicePagamento.WSTelvoTraRastreador.Rastreador ParamRastreador, string Login, string Senha, string Emp)
        {
            this.ParamRastreador = ParamRastreador;
            this.Login = Login;
            this.Senha = Senha;
            this.Emp = Emp;
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    public class CadastraRastreadorResponseBody
    {
        public CadastraRastreadorResponseBody()
        {
        }
    }
    
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class AtualizaRastreadorRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="AtualizaRastreador", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraRastreador.AtualizaRastreadorRequestBody Body;
        
        public AtualizaRastreadorRequest()
        {
        }
        
        public AtualizaRastreadorRequest(ServicePagamento.WSTelvoTraRastreador.AtualizaRastreadorRequestBody Body)
        {
            this.Body = Body;
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://SOLLAVAN.WebService/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    public class AtualizaRastreadorRequestBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public ServicePagamento.WSTelvoTraRastreador.Rastreador ParamRastreador;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Login;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string Senha;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string Emp;
        
        public AtualizaRastreadorRequestBody()
        {
        }
        
        public AtualizaRastreadorRequestBody(ServicePagamento.WSTelvoTraRastreador.Rastreador ParamRastreador, string Login, string Senha, string Emp)
        {
            this.ParamRastreador = ParamRastreador;
            this.Login = Login;
            this.Senha = Senha;
            this.Emp = Emp;
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    public class AtualizaRastreadorResponseBody
    {
        public AtualizaRastreadorResponseBody()
        {
        }
    }
    
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class ListaRastreadorPorVeiculoRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="ListaRastreadorPorVeiculo", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraRastreador.ListaRastreadorPorVeiculoRequestBody Body;
        
        public ListaRastreadorPorVeiculoRequest()
        {
        }
        
        public ListaRastreadorPorVeiculoRequest(ServicePagamento.WSTelvoTraRastreador.ListaRastreadorPorVeiculoRequestBody Body)
        {
            this.Body = Body;
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://SOLLAVAN.WebService/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    public class ListaRastreadorPorVeiculoRequestBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string Identificacao;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public int IdModeloRastreador;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public int IdVeiculoTelvotra;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=3)]
        public int IdVeiculo;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=4)]
        public string Login;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=5)]
        public string Senha;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=6)]
        public string Emp;
        
        public ListaRastreadorPorVeiculoRequestBody()
        {
        }
        
        public ListaRastreadorPorVeiculoRequestBody(string Identificacao, int IdModeloRastreador, int IdVeiculoTelvotra, int IdVeiculo, string Login, string Senha, string Emp)
        {
            this.Identificacao = Identificacao;
            this.IdModeloRastreador = IdModeloRastreador;
            this.IdVeiculoTelvotra = IdVeiculoTelvotra;
            this.IdVeiculo = IdVeiculo;
            this.Login = Login;
            this.Senha = Senha;
            this.Emp = Emp;
        }
    }
    
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class ListaRastreadorPorVeiculoResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="ListaRastreadorPorVeiculoResponse", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraRastreador.ListaRastreadorPorVeiculoResponseBody Body;
        
        public ListaRastreadorPorVeiculoResponse()
        {
        }
        
        public ListaRastreadorPorVeiculoResponse(ServicePagamento.WSTelvoTraRastreador.ListaRastreadorPorVeiculoResponseBody Body)
        {
            this.Body = Body;
        }
    }
}
