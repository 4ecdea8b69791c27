#pragma warning disable 1591

namespace WebApiServiceMobile.WebServiceSigmaReference {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class validaDadosGravarClienteSigmaRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="validaDadosGravarClienteSigma", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.validaDadosGravarClienteSigmaRequestBody Body;
        
        public validaDadosGravarClienteSigmaRequest() {
        }
        
        public validaDadosGravarClienteSigmaRequest(WebApiServiceMobile.WebServiceSigmaReference.validaDadosGravarClienteSigmaRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute()]
    public partial class validaDadosGravarClienteSigmaRequestBody {
        
        public validaDadosGravarClienteSigmaRequestBody() {
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class validaDadosGravarClienteSigmaResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="validaDadosGravarClienteSigmaResponse", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.validaDadosGravarClienteSigmaResponseBody Body;
        
        public validaDadosGravarClienteSigmaResponse() {
        }
        
        public validaDadosGravarClienteSigmaResponse(WebApiServiceMobile.WebServiceSigmaReference.validaDadosGravarClienteSigmaResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class validaDadosGravarClienteSigmaResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string validaDadosGravarClienteSigmaResult;
        
        public validaDadosGravarClienteSigmaResponseBody() {
        }
        
        public validaDadosGravarClienteSigmaResponseBody(string validaDadosGravarClienteSigmaResult) {
            this.validaDadosGravarClienteSigmaResult = validaDadosGravarClienteSigmaResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class gravarClienteSigmaRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="gravarClienteSigma", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.gravarClienteSigmaRequestBody Body;
        
        public gravarClienteSigmaRequest() {
        }
        
        public gravarClienteSigmaRequest(WebApiServiceMobile.WebServiceSigmaReference.gravarClienteSigmaRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class gravarClienteSigmaRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string chaveSigma;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public int conSigIDSigma;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public bool conSigPesquisaNovaChaveCompleta;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string xmlOrcamento;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=4)]
        public string chaveInicial;
        
        public gravarClienteSigmaRequestBody() {
        }
        
        public gravarClienteSigmaRequestBody(string chaveSigma, int conSigIDSigma, bool conSigPesquisaNovaChaveCompleta, string xmlOrcamento, string chaveInicial) {
            this.chaveSigma = chaveSigma;
            this.conSigIDSigma = conSigIDSigma;
            this.conSigPesquisaNovaChaveCompleta = conSigPesquisaNovaChaveCompleta;
            this.xmlOrcamento = xmlOrcamento;
            this.chaveInicial = chaveInicial;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class gravarClienteSigmaResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="gravarClienteSigmaResponse", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.gravarClienteSigmaResponseBody Body;
        
        public gravarClienteSigmaResponse() {
        }
        
        public gravarClienteSigmaResponse(WebApiServiceMobile.WebServiceSigmaReference.gravarClienteSigmaResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class gravarClienteSigmaResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int gravarClienteSigmaResult;
        
        public gravarClienteSigmaResponseBody() {
        }
        
        public gravarClienteSigmaResponseBody(int gravarClienteSigmaResult) {
            this.gravarClienteSigmaResult = gravarClienteSigmaResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class validaChaveSigmaRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="validaChaveSigma", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.validaChaveSigmaRequestBody Body;
        
        public validaChaveSigmaRequest() {
        }
        
        public validaChaveSigmaRequest(WebApiServiceMobile.WebServiceSigmaReference.validaChaveSigmaRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class validaChaveSigmaRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string chaveSigma;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public int conSigIDSigma;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public bool conSigPesquisaNovaChaveCompleta;
        
        public validaChaveSigmaRequestBody() {
        }
        
        public validaChaveSigmaRequestBody(string chaveSigma, int conSigIDSigma, bool conSigPesquisaNovaChaveCompleta) {
            this.chaveSigma = chaveSigma;
            this.conSigIDSigma = conSigIDSigma;
            this.conSigPesquisaNovaChaveCompleta = conSigPesquisaNovaChaveCompleta;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class validaChaveSigmaResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="validaChaveSigmaResponse", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.validaChaveSigmaResponseBody Body;
        
        public validaChaveSigmaResponse() {
        }
        
        public validaChaveSigmaResponse(WebApiServiceMobile.WebServiceSigmaReference.validaChaveSigmaResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class validaChaveSigmaResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public bool validaChaveSigmaResult;
        
        public validaChaveSigmaResponseBody() {
        }
        
        public validaChaveSigmaResponseBody(bool validaChaveSigmaResult) {
            this.validaChaveSigmaResult = validaChaveSigmaResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class retornaChaveSigmaRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="retornaChaveSigma", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.retornaChaveSigmaRequestBody Body;
        
        public retornaChaveSigmaRequest() {
        }
        
        public retornaChaveSigmaRequest(WebApiServiceMobile.WebServiceSigmaReference.retornaChaveSigmaRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class retornaChaveSigmaRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int codClienteSigma;
        
        public retornaChaveSigmaRequestBody() {
        }
        
        public retornaChaveSigmaRequestBody(int codClienteSigma) {
            this.codClienteSigma = codClienteSigma;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class retornaChaveSigmaResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="retornaChaveSigmaResponse", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.retornaChaveSigmaResponseBody Body;
        
        public retornaChaveSigmaResponse() {
        }
        
        public retornaChaveSigmaResponse(WebApiServiceMobile.WebServiceSigmaReference.retornaChaveSigmaResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class retornaChaveSigmaResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string retornaChaveSigmaResult;
        
        public retornaChaveSigmaResponseBody() {
        }
        
        public retornaChaveSigmaResponseBody(string retornaChaveSigmaResult) {
            this.retornaChaveSigmaResult = retornaChaveSigmaResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class buscaChaveSigmaRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="buscaChaveSigma", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.buscaChaveSigmaRequestBody Body;
        
        public buscaChaveSigmaRequest() {
        }
        
        public buscaChaveSigmaRequest(WebApiServiceMobile.WebServiceSigmaReference.buscaChaveSigmaRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class buscaChaveSigmaRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string chaveService;
        
        public buscaChaveSigmaRequestBody() {
        }
        
        public buscaChaveSigmaRequestBody(string chaveService) {
            this.chaveService = chaveService;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class buscaChaveSigmaResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="buscaChaveSigmaResponse", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.buscaChaveSigmaResponseBody Body;
        
        public buscaChaveSigmaResponse() {
        }
        
        public buscaChaveSigmaResponse(WebApiServiceMobile.WebServiceSigmaReference.buscaChaveSigmaResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class buscaChaveSigmaResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string buscaChaveSigmaResult;
        
        public buscaChaveSigmaResponseBody() {
        }
        
        public buscaChaveSigmaResponseBody(string buscaChaveSigmaResult) {
            this.buscaChaveSigmaResult = buscaChaveSigmaResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class buscaEmpresasRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="buscaEmpresas", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.buscaEmpresasRequestBody Body;
        
        public buscaEmpresasRequest() {
        }
        
        public buscaEmpresasRequest(WebApiServiceMobile.WebServiceSigmaReference.buscaEmpresasRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute()]
    public partial class buscaEmpresasRequestBody {
        
        public buscaEmpresasRequestBody() {
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class buscaEmpresasResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="buscaEmpresasResponse", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.buscaEmpresasResponseBody Body;
        
        public buscaEmpresasResponse() {
        }
        
        public buscaEmpresasResponse(WebApiServiceMobile.WebServiceSigmaReference.buscaEmpresasResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class buscaEmpresasResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string buscaEmpresasResult;
        
        public buscaEmpresasResponseBody() {
        }
        
        public buscaEmpresasResponseBody(string buscaEmpresasResult) {
            this.buscaEmpresasResult = buscaEmpresasResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class bloqueioReativacaoChaveSIGMARequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="bloqueioReativacaoChaveSIGMA", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.bloqueioReativacaoChaveSIGMARequestBody Body;
        
        public bloqueioReativacaoChaveSIGMARequest() {
        }
        
        public bloqueioReativacaoChaveSIGMARequest(WebApiServiceMobile.WebServiceSigmaReference.bloqueioReativacaoChaveSIGMARequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class bloqueioReativacaoChaveSIGMARequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string chavesSigma;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public bool ativaChave;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string motivoCancelamento;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string usuario;
        
        public bloqueioReativacaoChaveSIGMARequestBody() {
        }
        
        public bloqueioReativacaoChaveSIGMARequestBody(string chavesSigma, bool ativaChave, string motivoCancelamento, string usuario) {
            this.chavesSigma = chavesSigma;
            this.ativaChave = ativaChave;
            this.motivoCancelamento = motivoCancelamento;
            this.usuario = usuario;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class bloqueioReativacaoChaveSIGMAResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="bloqueioReativacaoChaveSIGMAResponse", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.bloqueioReativacaoChaveSIGMAResponseBody Body;
        
        public bloqueioReativacaoChaveSIGMAResponse() {
        }
        
        public bloqueioReativacaoChaveSIGMAResponse(WebApiServiceMobile.WebServiceSigmaReference.bloqueioReativacaoChaveSIGMAResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class bloqueioReativacaoChaveSIGMAResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public bool bloqueioReativacaoChaveSIGMAResult;
        
        public bloqueioReativacaoChaveSIGMAResponseBody() {
        }
        
        public bloqueioReativacaoChaveSIGMAResponseBody(bool bloqueioReativacaoChaveSIGMAResult) {
            this.bloqueioReativacaoChaveSIGMAResult = bloqueioReativacaoChaveSIGMAResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class estornaProcessoCancelamentoRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="estornaProcessoCancelamento", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.estornaProcessoCancelamentoRequestBody Body;
        
        public estornaProcessoCancelamentoRequest() {
        }
        
        public estornaProcessoCancelamentoRequest(WebApiServiceMobile.WebServiceSigmaReference.estornaProcessoCancelamentoRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class estornaProcessoCancelamentoRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string xmlTabChaves;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public int conSigIDSigma;
        
        public estornaProcessoCancelamentoRequestBody() {
        }
        
        public estornaProcessoCancelamentoRequestBody(string xmlTabChaves, int conSigIDSigma) {
            this.xmlTabChaves = xmlTabChaves;
            this.conSigIDSigma = conSigIDSigma;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class estornaProcessoCancelamentoResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="estornaProcessoCancelamentoResponse", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.estornaProcessoCancelamentoResponseBody Body;
        
        public estornaProcessoCancelamentoResponse() {
        }
        
        public estornaProcessoCancelamentoResponse(WebApiServiceMobile.WebServiceSigmaReference.estornaProcessoCancelamentoResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class estornaProcessoCancelamentoResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public bool estornaProcessoCancelamentoResult;
        
        public estornaProcessoCancelamentoResponseBody() {
        }
        
        public estornaProcessoCancelamentoResponseBody(bool estornaProcessoCancelamentoResult) {
            this.estornaProcessoCancelamentoResult = estornaProcessoCancelamentoResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class desativarMonitoramentoClienteRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="desativarMonitoramentoCliente", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.desativarMonitoramentoClienteRequestBody Body;
        
        public desativarMonitoramentoClienteRequest() {
        }
        
        public desativarMonitoramentoClienteRequest(WebApiServiceMobile.WebServiceSigmaReference.desativarMonitoramentoClienteRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class desativarMonitoramentoClienteRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string xmlTabChaves;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string motivo;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string usuario;
        
        public desativarMonitoramentoClienteRequestBody() {
        }
        
        public desativarMonitoramentoClienteRequestBody(string xmlTabChaves, string motivo, string usuario) {
            this.xmlTabChaves = xmlTabChaves;
            this.motivo = motivo;
            this.usuario = usuario;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class desativarMonitoramentoClienteResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="desativarMonitoramentoClienteResponse", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.desativarMonitoramentoClienteResponseBody Body;
        
        public desativarMonitoramentoClienteResponse() {
        }
        
        public desativarMonitoramentoClienteResponse(WebApiServiceMobile.WebServiceSigmaReference.desativarMonitoramentoClienteResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class desativarMonitoramentoClienteResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public bool desativarMonitoramentoClienteResult;
        
        public desativarMonitoramentoClienteResponseBody() {
        }
        
        public desativarMonitoramentoClienteResponseBody(bool desativarMonitoramentoClienteResult) {
            this.desativarMonitoramentoClienteResult = desativarMonitoramentoClienteResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class reativarMonitoramentoClienteRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="reativarMonitoramentoCliente", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.reativarMonitoramentoClienteRequestBody Body;
        
        public reativarMonitoramentoClienteRequest() {
        }
        
        public reativarMonitoramentoClienteRequest(WebApiServiceMobile.WebServiceSigmaReference.reativarMonitoramentoClienteRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class reativarMonitoramentoClienteRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string xmlTabChaves;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string motivo;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string usuario;
        
        public reativarMonitoramentoClienteRequestBody() {
        }
        
        public reativarMonitoramentoClienteRequestBody(string xmlTabChaves, string motivo, string usuario) {
            this.xmlTabChaves = xmlTabChaves;
            this.motivo = motivo;
            this.usuario = usuario;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class reativarMonitoramentoClienteResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="reativarMonitoramentoClienteResponse", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.reativarMonitoramentoClienteResponseBody Body;
        
        public reativarMonitoramentoClienteResponse() {
        }
        
        public reativarMonitoramentoClienteResponse(WebApiServiceMobile.WebServiceSigmaReference.reativarMonitoramentoClienteResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class reativarMonitoramentoClienteResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public bool reativarMonitoramentoClienteResult;
        
        public reativarMonitoramentoClienteResponseBody() {
        }
        
        public reativarMonitoramentoClienteResponseBody(bool reativarMonitoramentoClienteResult) {
            this.reativarMonitoramentoClienteResult = reativarMonitoramentoClienteResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class atualizaClientesRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="atualizaClientes", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.atualizaClientesRequestBody Body;
        
        public atualizaClientesRequest() {
        }
        
        public atualizaClientesRequest(WebApiServiceMobile.WebServiceSigmaReference.atualizaClientesRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class atualizaClientesRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string xmlCliente;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public int CliChacDcliente;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public bool atualizaFantasiaCliSigma;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=3)]
        public bool atualizaReferenciaCliSigma;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=4)]
        public string usuario;
        
        public atualizaClientesRequestBody() {
        }
        
        public atualizaClientesRequestBody(string xmlCliente, int CliChacDcliente, bool atualizaFantasiaCliSigma, bool atualizaReferenciaCliSigma, string usuario) {
            this.xmlCliente = xmlCliente;
            this.CliChacDcliente = CliChacDcliente;
            this.atualizaFantasiaCliSigma = atualizaFantasiaCliSigma;
            this.atualizaReferenciaCliSigma = atualizaReferenciaCliSigma;
            this.usuario = usuario;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class atualizaClientesResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="atualizaClientesResponse", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.atualizaClientesResponseBody Body;
        
        public atualizaClientesResponse() {
        }
        
        public atualizaClientesResponse(WebApiServiceMobile.WebServiceSigmaReference.atualizaClientesResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class atualizaClientesResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public bool atualizaClientesResult;
        
        public atualizaClientesResponseBody() {
        }
        
        public atualizaClientesResponseBody(bool atualizaClientesResult) {
            this.atualizaClientesResult = atualizaClientesResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class incluiNovaOsRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="incluiNovaOs", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.incluiNovaOsRequestBody Body;
        
        public incluiNovaOsRequest() {
        }
        
        public incluiNovaOsRequest(WebApiServiceMobile.WebServiceSigmaReference.incluiNovaOsRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class incluiNovaOsRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string xmlOs;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public int cliChacDcliente;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public int idOsDefeito;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=3)]
        public int OSSigma;
        
        public incluiNovaOsRequestBody() {
        }
        
        public incluiNovaOsRequestBody(string xmlOs, int cliChacDcliente, int idOsDefeito, int OSSigma) {
            this.xmlOs = xmlOs;
            this.cliChacDcliente = cliChacDcliente;
            this.idOsDefeito = idOsDefeito;
            this.OSSigma = OSSigma;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class incluiNovaOsResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="incluiNovaOsResponse", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.incluiNovaOsResponseBody Body;
        
        public incluiNovaOsResponse() {
        }
        
        public incluiNovaOsResponse(WebApiServiceMobile.WebServiceSigmaReference.incluiNovaOsResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class incluiNovaOsResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string incluiNovaOsResult;
        
        public incluiNovaOsResponseBody() {
        }
        
        public incluiNovaOsResponseBody(string incluiNovaOsResult) {
            this.incluiNovaOsResult = incluiNovaOsResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class listarOSsRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="listarOSs", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.listarOSsRequestBody Body;
        
        public listarOSsRequest() {
        }
        
        public listarOSsRequest(WebApiServiceMobile.WebServiceSigmaReference.listarOSsRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class listarOSsRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int codEmpresaSigma;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public System.DateTime dataInicial;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public System.DateTime dataFinal;
        
        public listarOSsRequestBody() {
        }
        
        public listarOSsRequestBody(int codEmpresaSigma, System.DateTime dataInicial, System.DateTime dataFinal) {
            this.codEmpresaSigma = codEmpresaSigma;
            this.dataInicial = dataInicial;
            this.dataFinal = dataFinal;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class listarOSsResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="listarOSsResponse", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.listarOSsResponseBody Body;
        
        public listarOSsResponse() {
        }
        
        public listarOSsResponse(WebApiServiceMobile.WebServiceSigmaReference.listarOSsResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class listarOSsResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string listarOSsResult;
        
        public listarOSsResponseBody() {
        }
        
        public listarOSsResponseBody(string listarOSsResult) {
            this.listarOSsResult = listarOSsResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class buscaRazaoSocialEmpresaSigmaRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="buscaRazaoSocialEmpresaSigma", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.buscaRazaoSocialEmpresaSigmaRequestBody Body;
        
        public buscaRazaoSocialEmpresaSigmaRequest() {
        }
        
        public buscaRazaoSocialEmpresaSigmaRequest(WebApiServiceMobile.WebServiceSigmaReference.buscaRazaoSocialEmpresaSigmaRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class buscaRazaoSocialEmpresaSigmaRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int codEmpresa;
        
        public buscaRazaoSocialEmpresaSigmaRequestBody() {
        }
        
        public buscaRazaoSocialEmpresaSigmaRequestBody(int codEmpresa) {
            this.codEmpresa = codEmpresa;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class buscaRazaoSocialEmpresaSigmaResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="buscaRazaoSocialEmpresaSigmaResponse", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.buscaRazaoSocialEmpresaSigmaResponseBody Body;
        
        public buscaRazaoSocialEmpresaSigmaResponse() {
        }
        
        public buscaRazaoSocialEmpresaSigmaResponse(WebApiServiceMobile.WebServiceSigmaReference.buscaRazaoSocialEmpresaSigmaResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class buscaRazaoSocialEmpresaSigmaResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string buscaRazaoSocialEmpresaSigmaResult;
        
        public buscaRazaoSocialEmpresaSigmaResponseBody() {
        }
        
        public buscaRazaoSocialEmpresaSigmaResponseBody(string buscaRazaoSocialEmpresaSigmaResult) {
            this.buscaRazaoSocialEmpresaSigmaResult = buscaRazaoSocialEmpresaSigmaResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class fechaOSRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="fechaOS", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.fechaOSRequestBody Body;
        
        public fechaOSRequest() {
        }
        
        public fechaOSRequest(WebApiServiceMobile.WebServiceSigmaReference.fechaOSRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class fechaOSRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string xmlOsSigma;
        
        public fechaOSRequestBody() {
        }
        
        public fechaOSRequestBody(string xmlOsSigma) {
            this.xmlOsSigma = xmlOsSigma;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class fechaOSResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="fechaOSResponse", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.fechaOSResponseBody Body;
        
        public fechaOSResponse() {
        }
        
        public fechaOSResponse(WebApiServiceMobile.WebServiceSigmaReference.fechaOSResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class fechaOSResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public bool fechaOSResult;
        
        public fechaOSResponseBody() {
        }
        
        public fechaOSResponseBody(bool fechaOSResult) {
            this.fechaOSResult = fechaOSResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class entregaServicoRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="entregaServico", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.entregaServicoRequestBody Body;
        
        public entregaServicoRequest() {
        }
        
        public entregaServicoRequest(WebApiServiceMobile.WebServiceSigmaReference.entregaServicoRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class entregaServicoRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int OsSigma;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string xmlCentral;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string usuario;
        
        public entregaServicoRequestBody() {
        }
        
        public entregaServicoRequestBody(int OsSigma, string xmlCentral, string usuario) {
            this.OsSigma = OsSigma;
            this.xmlCentral = xmlCentral;
            this.usuario = usuario;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class entregaServicoResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="entregaServicoResponse", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.entregaServicoResponseBody Body;
        
        public entregaServicoResponse() {
        }
        
        public entregaServicoResponse(WebApiServiceMobile.WebServiceSigmaReference.entregaServicoResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class entregaServicoResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public bool entregaServicoResult;
        
        public entregaServicoResponseBody() {
        }
        
        public entregaServicoResponseBody(bool entregaServicoResult) {
            this.entregaServicoResult = entregaServicoResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class conferenciaChavesRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="conferenciaChaves", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.conferenciaChavesRequestBody Body;
        
        public conferenciaChavesRequest() {
        }
        
        public conferenciaChavesRequest(WebApiServiceMobile.WebServiceSigmaReference.conferenciaChavesRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class conferenciaChavesRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int codEmpresaSigma;
        
        public conferenciaChavesRequestBody() {
        }
        
        public conferenciaChavesRequestBody(int codEmpresaSigma) {
            this.codEmpresaSigma = codEmpresaSigma;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class conferenciaChavesResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="conferenciaChavesResponse", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.conferenciaChavesResponseBody Body;
        
        public conferenciaChavesResponse() {
        }
        
        public conferenciaChavesResponse(WebApiServiceMobile.WebServiceSigmaReference.conferenciaChavesResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class conferenciaChavesResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string conferenciaChavesResult;
        
        public conferenciaChavesResponseBody() {
        }
        
        public conferenciaChavesResponseBody(string conferenciaChavesResult) {
            this.conferenciaChavesResult = conferenciaChavesResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class conferenciaChavesServiceRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="conferenciaChavesService", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.conferenciaChavesServiceRequestBody Body;
        
        public conferenciaChavesServiceRequest() {
        }
        
        public conferenciaChavesServiceRequest(WebApiServiceMobile.WebServiceSigmaReference.conferenciaChavesServiceRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class conferenciaChavesServiceRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string xmlCentral;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public int codEmpresaSigma;
        
        public conferenciaChavesServiceRequestBody() {
        }
        
        public conferenciaChavesServiceRequestBody(string xmlCentral, int codEmpresaSigma) {
            this.xmlCentral = xmlCentral;
            this.codEmpresaSigma = codEmpresaSigma;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class conferenciaChavesServiceResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="conferenciaChavesServiceResponse", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.conferenciaChavesServiceResponseBody Body;
        
        public conferenciaChavesServiceResponse() {
        }
        
        public conferenciaChavesServiceResponse(WebApiServiceMobile.WebServiceSigmaReference.conferenciaChavesServiceResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class conferenciaChavesServiceResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string conferenciaChavesServiceResult;
        
        public conferenciaChavesServiceResponseBody() {
        }
        
        public conferenciaChavesServiceResponseBody(string conferenciaChavesServiceResult) {
            this.conferenciaChavesServiceResult = conferenciaChavesServiceResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class buscaSigmaEntregaServicoVendedorRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="buscaSigmaEntregaServicoVendedor", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.buscaSigmaEntregaServicoVendedorRequestBody Body;
        
        public buscaSigmaEntregaServicoVendedorRequest() {
        }
        
        public buscaSigmaEntregaServicoVendedorRequest(WebApiServiceMobile.WebServiceSigmaReference.buscaSigmaEntregaServicoVendedorRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class buscaSigmaEntregaServicoVendedorRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string xmlClientesChaves;
        
        public buscaSigmaEntregaServicoVendedorRequestBody() {
        }
        
        public buscaSigmaEntregaServicoVendedorRequestBody(string xmlClientesChaves) {
            this.xmlClientesChaves = xmlClientesChaves;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class buscaSigmaEntregaServicoVendedorResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="buscaSigmaEntregaServicoVendedorResponse", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.buscaSigmaEntregaServicoVendedorResponseBody Body;
        
        public buscaSigmaEntregaServicoVendedorResponse() {
        }
        
        public buscaSigmaEntregaServicoVendedorResponse(WebApiServiceMobile.WebServiceSigmaReference.buscaSigmaEntregaServicoVendedorResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class buscaSigmaEntregaServicoVendedorResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string buscaSigmaEntregaServicoVendedorResult;
        
        public buscaSigmaEntregaServicoVendedorResponseBody() {
        }
        
        public buscaSigmaEntregaServicoVendedorResponseBody(string buscaSigmaEntregaServicoVendedorResult) {
            this.buscaSigmaEntregaServicoVendedorResult = buscaSigmaEntregaServicoVendedorResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class atualizaEntidadesSigmaRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="atualizaEntidadesSigma", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.atualizaEntidadesSigmaRequestBody Body;
        
        public atualizaEntidadesSigmaRequest() {
        }
        
        public atualizaEntidadesSigmaRequest(WebApiServiceMobile.WebServiceSigmaReference.atualizaEntidadesSigmaRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class atualizaEntidadesSigmaRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string filtro;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string codEmpresaSigma;
        
        public atualizaEntidadesSigmaRequestBody() {
        }
        
        public atualizaEntidadesSigmaRequestBody(string filtro, string codEmpresaSigma) {
            this.filtro = filtro;
            this.codEmpresaSigma = codEmpresaSigma;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class atualizaEntidadesSigmaResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="atualizaEntidadesSigmaResponse", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.atualizaEntidadesSigmaResponseBody Body;
        
        public atualizaEntidadesSigmaResponse() {
        }
        
        public atualizaEntidadesSigmaResponse(WebApiServiceMobile.WebServiceSigmaReference.atualizaEntidadesSigmaResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class atualizaEntidadesSigmaResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string atualizaEntidadesSigmaResult;
        
        public atualizaEntidadesSigmaResponseBody() {
        }
        
        public atualizaEntidadesSigmaResponseBody(string atualizaEntidadesSigmaResult) {
            this.atualizaEntidadesSigmaResult = atualizaEntidadesSigmaResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class importaClientesSigmaCRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="importaClientesSigmaC", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.importaClientesSigmaCRequestBody Body;
        
        public importaClientesSigmaCRequest() {
        }
        
        public importaClientesSigmaCRequest(WebApiServiceMobile.WebServiceSigmaReference.importaClientesSigmaCRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class importaClientesSigmaCRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string xmlListaClientesChaves;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public int codEmpresa;
        
        public importaClientesSigmaCRequestBody() {
        }
        
        public importaClientesSigmaCRequestBody(string xmlListaClientesChaves, int codEmpresa) {
            this.xmlListaClientesChaves = xmlListaClientesChaves;
            this.codEmpresa = codEmpresa;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class importaClientesSigmaCResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="importaClientesSigmaCResponse", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.importaClientesSigmaCResponseBody Body;
        
        public importaClientesSigmaCResponse() {
        }
        
        public importaClientesSigmaCResponse(WebApiServiceMobile.WebServiceSigmaReference.importaClientesSigmaCResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class importaClientesSigmaCResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string importaClientesSigmaCResult;
        
        public importaClientesSigmaCResponseBody() {
        }
        
        public importaClientesSigmaCResponseBody(string importaClientesSigmaCResult) {
            this.importaClientesSigmaCResult = importaClientesSigmaCResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class importaClientesSigmaRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="importaClientesSigma", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.importaClientesSigmaRequestBody Body;
        
        public importaClientesSigmaRequest() {
        }
        
        public importaClientesSigmaRequest(WebApiServiceMobile.WebServiceSigmaReference.importaClientesSigmaRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class importaClientesSigmaRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string xmlClientesChaves;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public int codEmpresa;
        
        public importaClientesSigmaRequestBody() {
        }
        
        public importaClientesSigmaRequestBody(string xmlClientesChaves, int codEmpresa) {
            this.xmlClientesChaves = xmlClientesChaves;
            this.codEmpresa = codEmpresa;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class importaClientesSigmaResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="importaClientesSigmaResponse", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.importaClientesSigmaResponseBody Body;
        
        public importaClientesSigmaResponse() {
        }
        
        public importaClientesSigmaResponse(WebApiServiceMobile.WebServiceSigmaReference.importaClientesSigmaResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class importaClientesSigmaResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string importaClientesSigmaResult;
        
        public importaClientesSigmaResponseBody() {
        }
        
        public importaClientesSigmaResponseBody(string importaClientesSigmaResult) {
            this.importaClientesSigmaResult = importaClientesSigmaResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class importaClientesAcessoRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="importaClientesAcesso", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.importaClientesAcessoRequestBody Body;
        
        public importaClientesAcessoRequest() {
        }
        
        public importaClientesAcessoRequest(WebApiServiceMobile.WebServiceSigmaReference.importaClientesAcessoRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class importaClientesAcessoRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string xmlClientesChaves;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public int codEmpresa;
        
        public importaClientesAcessoRequestBody() {
        }
        
        public importaClientesAcessoRequestBody(string xmlClientesChaves, int codEmpresa) {
            this.xmlClientesChaves = xmlClientesChaves;
            this.codEmpresa = codEmpresa;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class importaClientesAcessoResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="importaClientesAcessoResponse", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.importaClientesAcessoResponseBody Body;
        
        public importaClientesAcessoResponse() {
        }
        
        public importaClientesAcessoResponse(WebApiServiceMobile.WebServiceSigmaReference.importaClientesAcessoResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class importaClientesAcessoResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string importaClientesAcessoResult;
        
        public importaClientesAcessoResponseBody() {
        }
        
        public importaClientesAcessoResponseBody(string importaClientesAcessoResult) {
            this.importaClientesAcessoResult = importaClientesAcessoResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class importaProvidenciasRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="importaProvidencias", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.importaProvidenciasRequestBody Body;
        
        public importaProvidenciasRequest() {
        }
        
        public importaProvidenciasRequest(WebApiServiceMobile.WebServiceSigmaReference.importaProvidenciasRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class importaProvidenciasRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string xmlClientesChaves;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public int codEmpresa;
        
        public importaProvidenciasRequestBody() {
        }
        
        public importaProvidenciasRequestBody(string xmlClientesChaves, int codEmpresa) {
            this.xmlClientesChaves = xmlClientesChaves;
            this.codEmpresa = codEmpresa;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class importaProvidenciasResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="importaProvidenciasResponse", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.importaProvidenciasResponseBody Body;
        
        public importaProvidenciasResponse() {
        }
        
        public importaProvidenciasResponse(WebApiServiceMobile.WebServiceSigmaReference.importaProvidenciasResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class importaProvidenciasResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string importaProvidenciasResult;
        
        public importaProvidenciasResponseBody() {
        }
        
        public importaProvidenciasResponseBody(string importaProvidenciasResult) {
            this.importaProvidenciasResult = importaProvidenciasResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class importaEventosRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="importaEventos", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.importaEventosRequestBody Body;
        
        public importaEventosRequest() {
        }
        
        public importaEventosRequest(WebApiServiceMobile.WebServiceSigmaReference.importaEventosRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class importaEventosRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string xmlClientesChaves;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public int codEmpresa;
        
        public importaEventosRequestBody() {
        }
        
        public importaEventosRequestBody(string xmlClientesChaves, int codEmpresa) {
            this.xmlClientesChaves = xmlClientesChaves;
            this.codEmpresa = codEmpresa;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class importaEventosResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="importaEventosResponse", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.importaEventosResponseBody Body;
        
        public importaEventosResponse() {
        }
        
        public importaEventosResponse(WebApiServiceMobile.WebServiceSigmaReference.importaEventosResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class importaEventosResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string importaEventosResult;
        
        public importaEventosResponseBody() {
        }
        
        public importaEventosResponseBody(string importaEventosResult) {
            this.importaEventosResult = importaEventosResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class importarDeslocamentosRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="importarDeslocamentos", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.importarDeslocamentosRequestBody Body;
        
        public importarDeslocamentosRequest() {
        }
        
        public importarDeslocamentosRequest(WebApiServiceMobile.WebServiceSigmaReference.importarDeslocamentosRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class importarDeslocamentosRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public System.DateTime dtInicial;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public System.DateTime dtFinal;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public int codEmpresa;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string cliChacDcliente;
        
        public importarDeslocamentosRequestBody() {
        }
        
        public importarDeslocamentosRequestBody(System.DateTime dtInicial, System.DateTime dtFinal, int codEmpresa, string cliChacDcliente) {
            this.dtInicial = dtInicial;
            this.dtFinal = dtFinal;
            this.codEmpresa = codEmpresa;
            this.cliChacDcliente = cliChacDcliente;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class importarDeslocamentosResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="importarDeslocamentosResponse", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.importarDeslocamentosResponseBody Body;
        
        public importarDeslocamentosResponse() {
        }
        
        public importarDeslocamentosResponse(WebApiServiceMobile.WebServiceSigmaReference.importarDeslocamentosResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class importarDeslocamentosResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string importarDeslocamentosResult;
        
        public importarDeslocamentosResponseBody() {
        }
        
        public importarDeslocamentosResponseBody(string importarDeslocamentosResult) {
            this.importarDeslocamentosResult = importarDeslocamentosResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class buscaCodigoClienteSigmaRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="buscaCodigoClienteSigma", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.buscaCodigoClienteSigmaRequestBody Body;
        
        public buscaCodigoClienteSigmaRequest() {
        }
        
        public buscaCodigoClienteSigmaRequest(WebApiServiceMobile.WebServiceSigmaReference.buscaCodigoClienteSigmaRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class buscaCodigoClienteSigmaRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int codEmpresaSigma;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string cliChaChave;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string cliChaParticao;
        
        public buscaCodigoClienteSigmaRequestBody() {
        }
        
        public buscaCodigoClienteSigmaRequestBody(int codEmpresaSigma, string cliChaChave, string cliChaParticao) {
            this.codEmpresaSigma = codEmpresaSigma;
            this.cliChaChave = cliChaChave;
            this.cliChaParticao = cliChaParticao;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class buscaCodigoClienteSigmaResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="buscaCodigoClienteSigmaResponse", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.buscaCodigoClienteSigmaResponseBody Body;
        
        public buscaCodigoClienteSigmaResponse() {
        }
        
        public buscaCodigoClienteSigmaResponse(WebApiServiceMobile.WebServiceSigmaReference.buscaCodigoClienteSigmaResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class buscaCodigoClienteSigmaResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int buscaCodigoClienteSigmaResult;
        
        public buscaCodigoClienteSigmaResponseBody() {
        }
        
        public buscaCodigoClienteSigmaResponseBody(int buscaCodigoClienteSigmaResult) {
            this.buscaCodigoClienteSigmaResult = buscaCodigoClienteSigmaResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class cancelaOSRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="cancelaOS", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.cancelaOSRequestBody Body;
        
        public cancelaOSRequest() {
        }
        
        public cancelaOSRequest(WebApiServiceMobile.WebServiceSigmaReference.cancelaOSRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class cancelaOSRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string xmlOsSigma;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public int idOsDefeito;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string usuario;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string motivo;
        
        public cancelaOSRequestBody() {
        }
        
        public cancelaOSRequestBody(string xmlOsSigma, int idOsDefeito, string usuario, string motivo) {
            this.xmlOsSigma = xmlOsSigma;
            this.idOsDefeito = idOsDefeito;
            this.usuario = usuario;
            this.motivo = motivo;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class cancelaOSResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="cancelaOSResponse", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.cancelaOSResponseBody Body;
        
        public cancelaOSResponse() {
        }
        
        public cancelaOSResponse(WebApiServiceMobile.WebServiceSigmaReference.cancelaOSResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class cancelaOSResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public bool cancelaOSResult;
        
        public cancelaOSResponseBody() {
        }
        
        public cancelaOSResponseBody(bool cancelaOSResult) {
            this.cancelaOSResult = cancelaOSResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class importaCausasDeOSRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="importaCausasDeOS", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.importaCausasDeOSRequestBody Body;
        
        public importaCausasDeOSRequest() {
        }
        
        public importaCausasDeOSRequest(WebApiServiceMobile.WebServiceSigmaReference.importaCausasDeOSRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute()]
    public partial class importaCausasDeOSRequestBody {
        
        public importaCausasDeOSRequestBody() {
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class importaCausasDeOSResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="importaCausasDeOSResponse", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.importaCausasDeOSResponseBody Body;
        
        public importaCausasDeOSResponse() {
        }
        
        public importaCausasDeOSResponse(WebApiServiceMobile.WebServiceSigmaReference.importaCausasDeOSResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class importaCausasDeOSResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string importaCausasDeOSResult;
        
        public importaCausasDeOSResponseBody() {
        }
        
        public importaCausasDeOSResponseBody(string importaCausasDeOSResult) {
            this.importaCausasDeOSResult = importaCausasDeOSResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class incluiCausaDeOSRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="incluiCausaDeOS", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.incluiCausaDeOSRequestBody Body;
        
        public incluiCausaDeOSRequest() {
        }
        
        public incluiCausaDeOSRequest(WebApiServiceMobile.WebServiceSigmaReference.incluiCausaDeOSRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class incluiCausaDeOSRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string xmlOSCausaDefeito;
        
        public incluiCausaDeOSRequestBody() {
        }
        
        public incluiCausaDeOSRequestBody(string xmlOSCausaDefeito) {
            this.xmlOSCausaDefeito = xmlOSCausaDefeito;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class incluiCausaDeOSResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="incluiCausaDeOSResponse", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.incluiCausaDeOSResponseBody Body;
        
        public incluiCausaDeOSResponse() {
        }
        
        public incluiCausaDeOSResponse(WebApiServiceMobile.WebServiceSigmaReference.incluiCausaDeOSResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class incluiCausaDeOSResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int incluiCausaDeOSResult;
        
        public incluiCausaDeOSResponseBody() {
        }
        
        public incluiCausaDeOSResponseBody(int incluiCausaDeOSResult) {
            this.incluiCausaDeOSResult = incluiCausaDeOSResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class importaTecnicoInstaladorRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="importaTecnicoInstalador", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.importaTecnicoInstaladorRequestBody Body;
        
        public importaTecnicoInstaladorRequest() {
        }
        
        public importaTecnicoInstaladorRequest(WebApiServiceMobile.WebServiceSigmaReference.importaTecnicoInstaladorRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute()]
    public partial class importaTecnicoInstaladorRequestBody {
        
        public importaTecnicoInstaladorRequestBody() {
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class importaTecnicoInstaladorResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="importaTecnicoInstaladorResponse", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.importaTecnicoInstaladorResponseBody Body;
        
        public importaTecnicoInstaladorResponse() {
        }
        
        public importaTecnicoInstaladorResponse(WebApiServiceMobile.WebServiceSigmaReference.importaTecnicoInstaladorResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class importaTecnicoInstaladorResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string importaTecnicoInstaladorResult;
        
        public importaTecnicoInstaladorResponseBody() {
        }
        
        public importaTecnicoInstaladorResponseBody(string importaTecnicoInstaladorResult) {
            this.importaTecnicoInstaladorResult = importaTecnicoInstaladorResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class incluiDefeitoDeOSRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="incluiDefeitoDeOS", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.incluiDefeitoDeOSRequestBody Body;
        
        public incluiDefeitoDeOSRequest() {
        }
        
        public incluiDefeitoDeOSRequest(WebApiServiceMobile.WebServiceSigmaReference.incluiDefeitoDeOSRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class incluiDefeitoDeOSRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string xmlDefeito;
        
        public incluiDefeitoDeOSRequestBody() {
        }
        
        public incluiDefeitoDeOSRequestBody(string xmlDefeito) {
            this.xmlDefeito = xmlDefeito;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class incluiDefeitoDeOSResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="incluiDefeitoDeOSResponse", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.incluiDefeitoDeOSResponseBody Body;
        
        public incluiDefeitoDeOSResponse() {
        }
        
        public incluiDefeitoDeOSResponse(WebApiServiceMobile.WebServiceSigmaReference.incluiDefeitoDeOSResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class incluiDefeitoDeOSResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int incluiDefeitoDeOSResult;
        
        public incluiDefeitoDeOSResponseBody() {
        }
        
        public incluiDefeitoDeOSResponseBody(int incluiDefeitoDeOSResult) {
            this.incluiDefeitoDeOSResult = incluiDefeitoDeOSResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class atualizaGeoReferenciaSigmaRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="atualizaGeoReferenciaSigma", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.atualizaGeoReferenciaSigmaRequestBody Body;
        
        public atualizaGeoReferenciaSigmaRequest() {
        }
        
        public atualizaGeoReferenciaSigmaRequest(WebApiServiceMobile.WebServiceSigmaReference.atualizaGeoReferenciaSigmaRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class atualizaGeoReferenciaSigmaRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string xmlCliente;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string xmlClientesChaves;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string usuario;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=3)]
        public int atualizaGeoReferencia;
        
        public atualizaGeoReferenciaSigmaRequestBody() {
        }
        
        public atualizaGeoReferenciaSigmaRequestBody(string xmlCliente, string xmlClientesChaves, string usuario, int atualizaGeoReferencia) {
            this.xmlCliente = xmlCliente;
            this.xmlClientesChaves = xmlClientesChaves;
            this.usuario = usuario;
            this.atualizaGeoReferencia = atualizaGeoReferencia;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class atualizaGeoReferenciaSigmaResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="atualizaGeoReferenciaSigmaResponse", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.atualizaGeoReferenciaSigmaResponseBody Body;
        
        public atualizaGeoReferenciaSigmaResponse() {
        }
        
        public atualizaGeoReferenciaSigmaResponse(WebApiServiceMobile.WebServiceSigmaReference.atualizaGeoReferenciaSigmaResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class atualizaGeoReferenciaSigmaResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public bool atualizaGeoReferenciaSigmaResult;
        
        public atualizaGeoReferenciaSigmaResponseBody() {
        }
        
        public atualizaGeoReferenciaSigmaResponseBody(bool atualizaGeoReferenciaSigmaResult) {
            this.atualizaGeoReferenciaSigmaResult = atualizaGeoReferenciaSigmaResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class buscaClienteSigmaRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="buscaClienteSigma", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.buscaClienteSigmaRequestBody Body;
        
        public buscaClienteSigmaRequest() {
        }
        
        public buscaClienteSigmaRequest(WebApiServiceMobile.WebServiceSigmaReference.buscaClienteSigmaRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class buscaClienteSigmaRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string xmlClienteChave;
        
        public buscaClienteSigmaRequestBody() {
        }
        
        public buscaClienteSigmaRequestBody(string xmlClienteChave) {
            this.xmlClienteChave = xmlClienteChave;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class buscaClienteSigmaResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="buscaClienteSigmaResponse", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.buscaClienteSigmaResponseBody Body;
        
        public buscaClienteSigmaResponse() {
        }
        
        public buscaClienteSigmaResponse(WebApiServiceMobile.WebServiceSigmaReference.buscaClienteSigmaResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class buscaClienteSigmaResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string buscaClienteSigmaResult;
        
        public buscaClienteSigmaResponseBody() {
        }
        
        public buscaClienteSigmaResponseBody(string buscaClienteSigmaResult) {
            this.buscaClienteSigmaResult = buscaClienteSigmaResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class retornaQuantidadeClientesRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="retornaQuantidadeClientes", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.retornaQuantidadeClientesRequestBody Body;
        
        public retornaQuantidadeClientesRequest() {
        }
        
        public retornaQuantidadeClientesRequest(WebApiServiceMobile.WebServiceSigmaReference.retornaQuantidadeClientesRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class retornaQuantidadeClientesRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string xmlListaEmpresas;
        
        public retornaQuantidadeClientesRequestBody() {
        }
        
        public retornaQuantidadeClientesRequestBody(string xmlListaEmpresas) {
            this.xmlListaEmpresas = xmlListaEmpresas;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class retornaQuantidadeClientesResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="retornaQuantidadeClientesResponse", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.retornaQuantidadeClientesResponseBody Body;
        
        public retornaQuantidadeClientesResponse() {
        }
        
        public retornaQuantidadeClientesResponse(WebApiServiceMobile.WebServiceSigmaReference.retornaQuantidadeClientesResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class retornaQuantidadeClientesResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string retornaQuantidadeClientesResult;
        
        public retornaQuantidadeClientesResponseBody() {
        }
        
        public retornaQuantidadeClientesResponseBody(string retornaQuantidadeClientesResult) {
            this.retornaQuantidadeClientesResult = retornaQuantidadeClientesResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class verificaChaveNoSigmaRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="verificaChaveNoSigma", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.verificaChaveNoSigmaRequestBody Body;
        
        public verificaChaveNoSigmaRequest() {
        }
        
        public verificaChaveNoSigmaRequest(WebApiServiceMobile.WebServiceSigmaReference.verificaChaveNoSigmaRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class verificaChaveNoSigmaRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string xmlClientesChaves;
        
        public verificaChaveNoSigmaRequestBody() {
        }
        
        public verificaChaveNoSigmaRequestBody(string xmlClientesChaves) {
            this.xmlClientesChaves = xmlClientesChaves;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class verificaChaveNoSigmaResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="verificaChaveNoSigmaResponse", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.verificaChaveNoSigmaResponseBody Body;
        
        public verificaChaveNoSigmaResponse() {
        }
        
        public verificaChaveNoSigmaResponse(WebApiServiceMobile.WebServiceSigmaReference.verificaChaveNoSigmaResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class verificaChaveNoSigmaResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public bool verificaChaveNoSigmaResult;
        
        public verificaChaveNoSigmaResponseBody() {
        }
        
        public verificaChaveNoSigmaResponseBody(bool verificaChaveNoSigmaResult) {
            this.verificaChaveNoSigmaResult = verificaChaveNoSigmaResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class mobileBloqueiaCentralRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="mobileBloqueiaCentral", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.mobileBloqueiaCentralRequestBody Body;
        
        public mobileBloqueiaCentralRequest() {
        }
        
        public mobileBloqueiaCentralRequest(WebApiServiceMobile.WebServiceSigmaReference.mobileBloqueiaCentralRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class mobileBloqueiaCentralRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int idSigma;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string central;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string particao;
        
        public mobileBloqueiaCentralRequestBody() {
        }
        
        public mobileBloqueiaCentralRequestBody(int idSigma, string central, string particao) {
            this.idSigma = idSigma;
            this.central = central;
            this.particao = particao;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class mobileBloqueiaCentralResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="mobileBloqueiaCentralResponse", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.mobileBloqueiaCentralResponseBody Body;
        
        public mobileBloqueiaCentralResponse() {
        }
        
        public mobileBloqueiaCentralResponse(WebApiServiceMobile.WebServiceSigmaReference.mobileBloqueiaCentralResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class mobileBloqueiaCentralResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int mobileBloqueiaCentralResult;
        
        public mobileBloqueiaCentralResponseBody() {
        }
        
        public mobileBloqueiaCentralResponseBody(int mobileBloqueiaCentralResult) {
            this.mobileBloqueiaCentralResult = mobileBloqueiaCentralResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class mobileListaContatosCentralRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="mobileListaContatosCentral", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.mobileListaContatosCentralRequestBody Body;
        
        public mobileListaContatosCentralRequest() {
        }
        
        public mobileListaContatosCentralRequest(WebApiServiceMobile.WebServiceSigmaReference.mobileListaContatosCentralRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class mobileListaContatosCentralRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int idCentral;
        
        public mobileListaContatosCentralRequestBody() {
        }
        
        public mobileListaContatosCentralRequestBody(int idCentral) {
            this.idCentral = idCentral;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class mobileListaContatosCentralResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="mobileListaContatosCentralResponse", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.mobileListaContatosCentralResponseBody Body;
        
        public mobileListaContatosCentralResponse() {
        }
        
        public mobileListaContatosCentralResponse(WebApiServiceMobile.WebServiceSigmaReference.mobileListaContatosCentralResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class mobileListaContatosCentralResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string mobileListaContatosCentralResult;
        
        public mobileListaContatosCentralResponseBody() {
        }
        
        public mobileListaContatosCentralResponseBody(string mobileListaContatosCentralResult) {
            this.mobileListaContatosCentralResult = mobileListaContatosCentralResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class mobileGravaContatoCentralRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="mobileGravaContatoCentral", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.mobileGravaContatoCentralRequestBody Body;
        
        public mobileGravaContatoCentralRequest() {
        }
        
        public mobileGravaContatoCentralRequest(WebApiServiceMobile.WebServiceSigmaReference.mobileGravaContatoCentralRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class mobileGravaContatoCentralRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string xmlContato;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string usuario;
        
        public mobileGravaContatoCentralRequestBody() {
        }
        
        public mobileGravaContatoCentralRequestBody(string xmlContato, string usuario) {
            this.xmlContato = xmlContato;
            this.usuario = usuario;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class mobileGravaContatoCentralResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="mobileGravaContatoCentralResponse", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.mobileGravaContatoCentralResponseBody Body;
        
        public mobileGravaContatoCentralResponse() {
        }
        
        public mobileGravaContatoCentralResponse(WebApiServiceMobile.WebServiceSigmaReference.mobileGravaContatoCentralResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class mobileGravaContatoCentralResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string mobileGravaContatoCentralResult;
        
        public mobileGravaContatoCentralResponseBody() {
        }
        
        public mobileGravaContatoCentralResponseBody(string mobileGravaContatoCentralResult) {
            this.mobileGravaContatoCentralResult = mobileGravaContatoCentralResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class mobileExcluiContatoSigmaRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="mobileExcluiContatoSigma", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.mobileExcluiContatoSigmaRequestBody Body;
        
        public mobileExcluiContatoSigmaRequest() {
        }
        
        public mobileExcluiContatoSigmaRequest(WebApiServiceMobile.WebServiceSigmaReference.mobileExcluiContatoSigmaRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class mobileExcluiContatoSigmaRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string xmlContato;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string usuario;
        
        public mobileExcluiContatoSigmaRequestBody() {
        }
        
        public mobileExcluiContatoSigmaRequestBody(string xmlContato, string usuario) {
            this.xmlContato = xmlContato;
            this.usuario = usuario;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class mobileExcluiContatoSigmaResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="mobileExcluiContatoSigmaResponse", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.mobileExcluiContatoSigmaResponseBody Body;
        
        public mobileExcluiContatoSigmaResponse() {
        }
        
        public mobileExcluiContatoSigmaResponse(WebApiServiceMobile.WebServiceSigmaReference.mobileExcluiContatoSigmaResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class mobileExcluiContatoSigmaResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string mobileExcluiContatoSigmaResult;
        
        public mobileExcluiContatoSigmaResponseBody() {
        }
        
        public mobileExcluiContatoSigmaResponseBody(string mobileExcluiContatoSigmaResult) {
            this.mobileExcluiContatoSigmaResult = mobileExcluiContatoSigmaResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class mobileListaFuncoesSigmaRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="mobileListaFuncoesSigma", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.mobileListaFuncoesSigmaRequestBody Body;
        
        public mobileListaFuncoesSigmaRequest() {
        }
        
        public mobileListaFuncoesSigmaRequest(WebApiServiceMobile.WebServiceSigmaReference.mobileListaFuncoesSigmaRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute()]
    public partial class mobileListaFuncoesSigmaRequestBody {
        
        public mobileListaFuncoesSigmaRequestBody() {
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class mobileListaFuncoesSigmaResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="mobileListaFuncoesSigmaResponse", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.mobileListaFuncoesSigmaResponseBody Body;
        
        public mobileListaFuncoesSigmaResponse() {
        }
        
        public mobileListaFuncoesSigmaResponse(WebApiServiceMobile.WebServiceSigmaReference.mobileListaFuncoesSigmaResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class mobileListaFuncoesSigmaResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string mobileListaFuncoesSigmaResult;
        
        public mobileListaFuncoesSigmaResponseBody() {
        }
        
        public mobileListaFuncoesSigmaResponseBody(string mobileListaFuncoesSigmaResult) {
            this.mobileListaFuncoesSigmaResult = mobileListaFuncoesSigmaResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class mobileListaSetoresCentralRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="mobileListaSetoresCentral", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.mobileListaSetoresCentralRequestBody Body;
        
        public mobileListaSetoresCentralRequest() {
        }
        
        public mobileListaSetoresCentralRequest(WebApiServiceMobile.WebServiceSigmaReference.mobileListaSetoresCentralRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class mobileListaSetoresCentralRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int idCentral;
        
        public mobileListaSetoresCentralRequestBody() {
        }
        
        public mobileListaSetoresCentralRequestBody(int idCentral) {
            this.idCentral = idCentral;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class mobileListaSetoresCentralResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="mobileListaSetoresCentralResponse", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.mobileListaSetoresCentralResponseBody Body;
        
        public mobileListaSetoresCentralResponse() {
        }
        
        public mobileListaSetoresCentralResponse(WebApiServiceMobile.WebServiceSigmaReference.mobileListaSetoresCentralResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class mobileListaSetoresCentralResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string mobileListaSetoresCentralResult;
        
        public mobileListaSetoresCentralResponseBody() {
        }
        
        public mobileListaSetoresCentralResponseBody(string mobileListaSetoresCentralResult) {
            this.mobileListaSetoresCentralResult = mobileListaSetoresCentralResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class mobileGravaSetorSigmaRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="mobileGravaSetorSigma", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.mobileGravaSetorSigmaRequestBody Body;
        
        public mobileGravaSetorSigmaRequest() {
        }
        
        public mobileGravaSetorSigmaRequest(WebApiServiceMobile.WebServiceSigmaReference.mobileGravaSetorSigmaRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class mobileGravaSetorSigmaRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string xmlSetor;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string usuario;
        
        public mobileGravaSetorSigmaRequestBody() {
        }
        
        public mobileGravaSetorSigmaRequestBody(string xmlSetor, string usuario) {
            this.xmlSetor = xmlSetor;
            this.usuario = usuario;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class mobileGravaSetorSigmaResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="mobileGravaSetorSigmaResponse", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.mobileGravaSetorSigmaResponseBody Body;
        
        public mobileGravaSetorSigmaResponse() {
        }
        
        public mobileGravaSetorSigmaResponse(WebApiServiceMobile.WebServiceSigmaReference.mobileGravaSetorSigmaResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class mobileGravaSetorSigmaResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string mobileGravaSetorSigmaResult;
        
        public mobileGravaSetorSigmaResponseBody() {
        }
        
        public mobileGravaSetorSigmaResponseBody(string mobileGravaSetorSigmaResult) {
            this.mobileGravaSetorSigmaResult = mobileGravaSetorSigmaResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class mobileExcluiSetorSigmaRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="mobileExcluiSetorSigma", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.mobileExcluiSetorSigmaRequestBody Body;
        
        public mobileExcluiSetorSigmaRequest() {
        }
        
        public mobileExcluiSetorSigmaRequest(WebApiServiceMobile.WebServiceSigmaReference.mobileExcluiSetorSigmaRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class mobileExcluiSetorSigmaRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string xmlSetor;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string usuario;
        
        public mobileExcluiSetorSigmaRequestBody() {
        }
        
        public mobileExcluiSetorSigmaRequestBody(string xmlSetor, string usuario) {
            this.xmlSetor = xmlSetor;
            this.usuario = usuario;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class mobileExcluiSetorSigmaResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="mobileExcluiSetorSigmaResponse", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.mobileExcluiSetorSigmaResponseBody Body;
        
        public mobileExcluiSetorSigmaResponse() {
        }
        
        public mobileExcluiSetorSigmaResponse(WebApiServiceMobile.WebServiceSigmaReference.mobileExcluiSetorSigmaResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class mobileExcluiSetorSigmaResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string mobileExcluiSetorSigmaResult;
        
        public mobileExcluiSetorSigmaResponseBody() {
        }
        
        public mobileExcluiSetorSigmaResponseBody(string mobileExcluiSetorSigmaResult) {
            this.mobileExcluiSetorSigmaResult = mobileExcluiSetorSigmaResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class mobileListaProdutosSigmaRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="mobileListaProdutosSigma", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.mobileListaProdutosSigmaRequestBody Body;
        
        public mobileListaProdutosSigmaRequest() {
        }
        
        public mobileListaProdutosSigmaRequest(WebApiServiceMobile.WebServiceSigmaReference.mobileListaProdutosSigmaRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute()]
    public partial class mobileListaProdutosSigmaRequestBody {
        
        public mobileListaProdutosSigmaRequestBody() {
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class mobileListaProdutosSigmaResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="mobileListaProdutosSigmaResponse", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.mobileListaProdutosSigmaResponseBody Body;
        
        public mobileListaProdutosSigmaResponse() {
        }
        
        public mobileListaProdutosSigmaResponse(WebApiServiceMobile.WebServiceSigmaReference.mobileListaProdutosSigmaResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class mobileListaProdutosSigmaResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string mobileListaProdutosSigmaResult;
        
        public mobileListaProdutosSigmaResponseBody() {
        }
        
        public mobileListaProdutosSigmaResponseBody(string mobileListaProdutosSigmaResult) {
            this.mobileListaProdutosSigmaResult = mobileListaProdutosSigmaResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class mobileListaAcessosCentralRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="mobileListaAcessosCentral", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.mobileListaAcessosCentralRequestBody Body;
        
        public mobileListaAcessosCentralRequest() {
        }
        
        public mobileListaAcessosCentralRequest(WebApiServiceMobile.WebServiceSigmaReference.mobileListaAcessosCentralRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class mobileListaAcessosCentralRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int idCentral;
        
        public mobileListaAcessosCentralRequestBody() {
        }
        
        public mobileListaAcessosCentralRequestBody(int idCentral) {
            this.idCentral = idCentral;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class mobileListaAcessosCentralResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="mobileListaAcessosCentralResponse", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.mobileListaAcessosCentralResponseBody Body;
        
        public mobileListaAcessosCentralResponse() {
        }
        
        public mobileListaAcessosCentralResponse(WebApiServiceMobile.WebServiceSigmaReference.mobileListaAcessosCentralResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class mobileListaAcessosCentralResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string mobileListaAcessosCentralResult;
        
        public mobileListaAcessosCentralResponseBody() {
        }
        
        public mobileListaAcessosCentralResponseBody(string mobileListaAcessosCentralResult) {
            this.mobileListaAcessosCentralResult = mobileListaAcessosCentralResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class mobileGravaAcessoCentralRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="mobileGravaAcessoCentral", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.mobileGravaAcessoCentralRequestBody Body;
        
        public mobileGravaAcessoCentralRequest() {
        }
        
        public mobileGravaAcessoCentralRequest(WebApiServiceMobile.WebServiceSigmaReference.mobileGravaAcessoCentralRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class mobileGravaAcessoCentralRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string xmlAcesso;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string usuario;
        
        public mobileGravaAcessoCentralRequestBody() {
        }
        
        public mobileGravaAcessoCentralRequestBody(string xmlAcesso, string usuario) {
            this.xmlAcesso = xmlAcesso;
            this.usuario = usuario;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class mobileGravaAcessoCentralResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="mobileGravaAcessoCentralResponse", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.mobileGravaAcessoCentralResponseBody Body;
        
        public mobileGravaAcessoCentralResponse() {
        }
        
        public mobileGravaAcessoCentralResponse(WebApiServiceMobile.WebServiceSigmaReference.mobileGravaAcessoCentralResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class mobileGravaAcessoCentralResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string mobileGravaAcessoCentralResult;
        
        public mobileGravaAcessoCentralResponseBody() {
        }
        
        public mobileGravaAcessoCentralResponseBody(string mobileGravaAcessoCentralResult) {
            this.mobileGravaAcessoCentralResult = mobileGravaAcessoCentralResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class mobileExcluiAcessoSigmaRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="mobileExcluiAcessoSigma", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.mobileExcluiAcessoSigmaRequestBody Body;
        
        public mobileExcluiAcessoSigmaRequest() {
        }
        
        public mobileExcluiAcessoSigmaRequest(WebApiServiceMobile.WebServiceSigmaReference.mobileExcluiAcessoSigmaRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class mobileExcluiAcessoSigmaRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string xmlAcesso;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string usuario;
        
        public mobileExcluiAcessoSigmaRequestBody() {
        }
        
        public mobileExcluiAcessoSigmaRequestBody(string xmlAcesso, string usuario) {
            this.xmlAcesso = xmlAcesso;
            this.usuario = usuario;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class mobileExcluiAcessoSigmaResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="mobileExcluiAcessoSigmaResponse", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.mobileExcluiAcessoSigmaResponseBody Body;
        
        public mobileExcluiAcessoSigmaResponse() {
        }
        
        public mobileExcluiAcessoSigmaResponse(WebApiServiceMobile.WebServiceSigmaReference.mobileExcluiAcessoSigmaResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class mobileExcluiAcessoSigmaResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string mobileExcluiAcessoSigmaResult;
        
        public mobileExcluiAcessoSigmaResponseBody() {
        }
        
        public mobileExcluiAcessoSigmaResponseBody(string mobileExcluiAcessoSigmaResult) {
            this.mobileExcluiAcessoSigmaResult = mobileExcluiAcessoSigmaResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class mobileListarEventosCentralRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="mobileListarEventosCentral", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.mobileListarEventosCentralRequestBody Body;
        
        public mobileListarEventosCentralRequest() {
        }
        
        public mobileListarEventosCentralRequest(WebApiServiceMobile.WebServiceSigmaReference.mobileListarEventosCentralRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class mobileListarEventosCentralRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int idCentral;
        
        public mobileListarEventosCentralRequestBody() {
        }
        
        public mobileListarEventosCentralRequestBody(int idCentral) {
            this.idCentral = idCentral;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class mobileListarEventosCentralResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="mobileListarEventosCentralResponse", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.mobileListarEventosCentralResponseBody Body;
        
        public mobileListarEventosCentralResponse() {
        }
        
        public mobileListarEventosCentralResponse(WebApiServiceMobile.WebServiceSigmaReference.mobileListarEventosCentralResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class mobileListarEventosCentralResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string mobileListarEventosCentralResult;
        
        public mobileListarEventosCentralResponseBody() {
        }
        
        public mobileListarEventosCentralResponseBody(string mobileListarEventosCentralResult) {
            this.mobileListarEventosCentralResult = mobileListarEventosCentralResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class portalListaEventosCentralRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="portalListaEventosCentral", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.portalListaEventosCentralRequestBody Body;
        
        public portalListaEventosCentralRequest() {
        }
        
        public portalListaEventosCentralRequest(WebApiServiceMobile.WebServiceSigmaReference.portalListaEventosCentralRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class portalListaEventosCentralRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string dtInicial;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string dtFinal;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string filtro;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string filtroChaves;
        
        public portalListaEventosCentralRequestBody() {
        }
        
        public portalListaEventosCentralRequestBody(string dtInicial, string dtFinal, string filtro, string filtroChaves) {
            this.dtInicial = dtInicial;
            this.dtFinal = dtFinal;
            this.filtro = filtro;
            this.filtroChaves = filtroChaves;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class portalListaEventosCentralResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="portalListaEventosCentralResponse", Namespace="http://tempuri.org/", Order=0)]
        public WebApiServiceMobile.WebServiceSigmaReference.portalListaEventosCentralResponseBody Body;
        
        public portalListaEventosCentralResponse() {
        }
        
        public portalListaEventosCentralResponse(WebApiServiceMobile.WebServiceSigmaReference.portalListaEventosCentralResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class portalListaEventosCentralResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string portalListaEventosCentralResult;
        
        public portalListaEventosCentralResponseBody() {
        }
        
        public portalListaEventosCentralResponseBody(string portalListaEventosCentralResult) {
            this.portalListaEventosCentralResult = portalListaEventosCentralResult;
        }
    }
}
