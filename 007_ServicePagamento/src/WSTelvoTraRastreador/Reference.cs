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
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class EditarIdRastreadorRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="EditarIdRastreador", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraRastreador.EditarIdRastreadorRequestBody Body;
        
        public EditarIdRastreadorRequest()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://SOLLAVAN.WebService/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    public class EditarIdRastreadorRequestBody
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
        
        public EditarIdRastreadorRequestBody()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class ListaSaidasRastreadorRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="ListaSaidasRastreador", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraRastreador.ListaSaidasRastreadorRequestBody Body;
        
        public ListaSaidasRastreadorRequest()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class ListaTelemetriasRastreadorResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="ListaTelemetriasRastreadorResponse", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraRastreador.ListaTelemetriasRastreadorResponseBody Body;
        
        public ListaTelemetriasRastreadorResponse()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class CadastraRastreadorResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="CadastraRastreadorResponse", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraRastreador.CadastraRastreadorResponseBody Body;
        
        public CadastraRastreadorResponse()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class AtualizaRastreadorResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="AtualizaRastreadorResponse", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraRastreador.AtualizaRastreadorResponseBody Body;
        
        public AtualizaRastreadorResponse()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://SOLLAVAN.WebService/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    public class ListaRastreadorPorVeiculoResponseBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public ServicePagamento.WSTelvoTraRastreador.Rastreador[] ListaRastreadorPorVeiculoResult;
        
        public ListaRastreadorPorVeiculoResponseBody()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class CadastraOuAlteraRastreadorRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="CadastraOuAlteraRastreador", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraRastreador.CadastraOuAlteraRastreadorRequestBody Body;
        
        public CadastraOuAlteraRastreadorRequest()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://SOLLAVAN.WebService/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    public class CadastraOuAlteraRastreadorRequestBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public ServicePagamento.WSTelvoTraRastreador.Rastreador ParamRastreador;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Login;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string Senha;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string Emp;
        
        public CadastraOuAlteraRastreadorRequestBody()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class CadastraOuAlteraRastreadorResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="CadastraOuAlteraRastreadorResponse", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraRastreador.CadastraOuAlteraRastreadorResponseBody Body;
        
        public CadastraOuAlteraRastreadorResponse()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    public class CadastraOuAlteraRastreadorResponseBody
    {
        public CadastraOuAlteraRastreadorResponseBody()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class RemoveRastreadorRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="RemoveRastreador", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraRastreador.RemoveRastreadorRequestBody Body;
        
        public RemoveRastreadorRequest()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://SOLLAVAN.WebService/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    public class RemoveRastreadorRequestBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string IdRastreador;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Login;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string Senha;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string Emp;
        
        public RemoveRastreadorRequestBody()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class RemoveRastreadorResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="RemoveRastreadorResponse", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraRastreador.RemoveRastreadorResponseBody Body;
        
        public RemoveRastreadorResponse()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    public class RemoveRastreadorResponseBody
    {
        public RemoveRastreadorResponseBody()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class ListaProtocolosRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="ListaProtocolos", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraRastreador.ListaProtocolosRequestBody Body;
        
        public ListaProtocolosRequest()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://SOLLAVAN.WebService/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    public class ListaProtocolosRequestBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string Login;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Senha;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string Emp;
        
        public ListaProtocolosRequestBody()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class ListaProtocolosResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="ListaProtocolosResponse", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraRastreador.ListaProtocolosResponseBody Body;
        
        public ListaProtocolosResponse()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    public class ListaProtocolosResponseBody
    {
        public ListaProtocolosResponseBody()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class ListaModelosRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="ListaModelos", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraRastreador.ListaModelosRequestBody Body;
        
        public ListaModelosRequest()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://SOLLAVAN.WebService/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    public class ListaModelosRequestBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string Login;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Senha;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string Emp;
        
        public ListaModelosRequestBody()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class ListaModelosResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="ListaModelosResponse", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraRastreador.ListaModelosResponseBody Body;
        
        public ListaModelosResponse()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    public class ListaModelosResponseBody
    {
        public ListaModelosResponseBody()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class AtivaSaidaRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="AtivaSaida", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraRastreador.AtivaSaidaRequestBody Body;
        
        public AtivaSaidaRequest()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://SOLLAVAN.WebService/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    public class AtivaSaidaRequestBody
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
        
        public AtivaSaidaRequestBody()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class AtivaSaidaResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="AtivaSaidaResponse", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraRastreador.AtivaSaidaResponseBody Body;
        
        public AtivaSaidaResponse()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    public class AtivaSaidaResponseBody
    {
        public AtivaSaidaResponseBody()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class ConsultaStatusEnvioComandoRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="ConsultaStatusEnvioComando", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraRastreador.ConsultaStatusEnvioComandoRequestBody Body;
        
        public ConsultaStatusEnvioComandoRequest()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://SOLLAVAN.WebService/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    public class ConsultaStatusEnvioComandoRequestBody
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
        
        public ConsultaStatusEnvioComandoRequestBody()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class ConsultaStatusEnvioComandoResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="ConsultaStatusEnvioComandoResponse", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraRastreador.ConsultaStatusEnvioComandoResponseBody Body;
        
        public ConsultaStatusEnvioComandoResponse()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    public class ConsultaStatusEnvioComandoResponseBody
    {
        public ConsultaStatusEnvioComandoResponseBody()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class RetornaGatewayRastreadorRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="RetornaGatewayRastreador", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraRastreador.RetornaGatewayRastreadorRequestBody Body;
        
        public RetornaGatewayRastreadorRequest()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://SOLLAVAN.WebService/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    public class RetornaGatewayRastreadorRequestBody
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
        
        public RetornaGatewayRastreadorRequestBody()
        {
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class RetornaGatewayRastreadorResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="RetornaGatewayRastreadorResponse", Namespace="http://SOLLAVAN.WebService/", Order=0)]
        public ServicePagamento.WSTelvoTraRastreador.RetornaGatewayRastreadorResponseBody Body;
        
        public RetornaGatewayRastreadorResponse()
        {
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    public class RetornaGatewayRastreadorResponseBody
    {
        public RetornaGatewayRastreadorResponseBody()
        {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="Rastreador", Namespace="http://SOLLAVAN.WebService/")]
    public partial class Rastreador : object, System.Runtime.Serialization.IExtensibleDataObject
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.CollectionDataContractAttribute(Name="ArrayOfString", Namespace="http://SOLLAVAN.WebService/", ItemName="string")]
    [System.SerializableAttribute()]
    public class ArrayOfString : System.Collections.Generic.List<string>
    {
    }
}
