namespace WebApiServiceMobile.WebServiceSigmaReference {
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class WebServiceSigmaSoapClient : System.ServiceModel.ClientBase<WebServiceSigmaSoap>, WebServiceSigmaSoap {
        
        public WebServiceSigmaSoapClient() {
        }
        
        public WebServiceSigmaSoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public WebServiceSigmaSoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public WebServiceSigmaSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public WebServiceSigmaSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        validaDadosGravarClienteSigmaResponse WebServiceSigmaSoap.validaDadosGravarClienteSigma(validaDadosGravarClienteSigmaRequest request) {
            return base.Channel.validaDadosGravarClienteSigma(request);
        }
        
        public string validaDadosGravarClienteSigma() {
            validaDadosGravarClienteSigmaRequest inValue = new validaDadosGravarClienteSigmaRequest();
            inValue.Body = new validaDadosGravarClienteSigmaRequestBody();
            validaDadosGravarClienteSigmaResponse retVal = ((WebServiceSigmaSoap)(this)).validaDadosGravarClienteSigma(inValue);
            return retVal.Body.validaDadosGravarClienteSigmaResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<validaDadosGravarClienteSigmaResponse> WebServiceSigmaSoap.validaDadosGravarClienteSigmaAsync(validaDadosGravarClienteSigmaRequest request) {
            return base.Channel.validaDadosGravarClienteSigmaAsync(request);
        }
        
        public System.Threading.Tasks.Task<validaDadosGravarClienteSigmaResponse> validaDadosGravarClienteSigmaAsync() {
            validaDadosGravarClienteSigmaRequest inValue = new validaDadosGravarClienteSigmaRequest();
            inValue.Body = new validaDadosGravarClienteSigmaRequestBody();
            return ((WebServiceSigmaSoap)(this)).validaDadosGravarClienteSigmaAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        gravarClienteSigmaResponse WebServiceSigmaSoap.gravarClienteSigma(gravarClienteSigmaRequest request) {
            return base.Channel.gravarClienteSigma(request);
        }
        
        public int gravarClienteSigma(string chaveSigma, int conSigIDSigma, bool conSigPesquisaNovaChaveCompleta, string xmlOrcamento, string chaveInicial) {
            gravarClienteSigmaRequest inValue = new gravarClienteSigmaRequest();
            inValue.Body = new gravarClienteSigmaRequestBody();
            inValue.Body.chaveSigma = chaveSigma;
            inValue.Body.conSigIDSigma = conSigIDSigma;
            inValue.Body.conSigPesquisaNovaChaveCompleta = conSigPesquisaNovaChaveCompleta;
            inValue.Body.xmlOrcamento = xmlOrcamento;
            inValue.Body.chaveInicial = chaveInicial;
            gravarClienteSigmaResponse retVal = ((WebServiceSigmaSoap)(this)).gravarClienteSigma(inValue);
            return retVal.Body.gravarClienteSigmaResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<gravarClienteSigmaResponse> WebServiceSigmaSoap.gravarClienteSigmaAsync(gravarClienteSigmaRequest request) {
            return base.Channel.gravarClienteSigmaAsync(request);
        }
        
        public System.Threading.Tasks.Task<gravarClienteSigmaResponse> gravarClienteSigmaAsync(string chaveSigma, int conSigIDSigma, bool conSigPesquisaNovaChaveCompleta, string xmlOrcamento, string chaveInicial) {
            gravarClienteSigmaRequest inValue = new gravarClienteSigmaRequest();
            inValue.Body = new gravarClienteSigmaRequestBody();
            inValue.Body.chaveSigma = chaveSigma;
            inValue.Body.conSigIDSigma = conSigIDSigma;
            inValue.Body.conSigPesquisaNovaChaveCompleta = conSigPesquisaNovaChaveCompleta;
            inValue.Body.xmlOrcamento = xmlOrcamento;
            inValue.Body.chaveInicial = chaveInicial;
            return ((WebServiceSigmaSoap)(this)).gravarClienteSigmaAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        validaChaveSigmaResponse WebServiceSigmaSoap.validaChaveSigma(validaChaveSigmaRequest request) {
            return base.Channel.validaChaveSigma(request);
        }
        
        public bool validaChaveSigma(string chaveSigma, int conSigIDSigma, bool conSigPesquisaNovaChaveCompleta) {
            validaChaveSigmaRequest inValue = new validaChaveSigmaRequest();
            inValue.Body = new validaChaveSigmaRequestBody();
            inValue.Body.chaveSigma = chaveSigma;
            inValue.Body.conSigIDSigma = conSigIDSigma;
            inValue.Body.conSigPesquisaNovaChaveCompleta = conSigPesquisaNovaChaveCompleta;
            validaChaveSigmaResponse retVal = ((WebServiceSigmaSoap)(this)).validaChaveSigma(inValue);
            return retVal.Body.validaChaveSigmaResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<validaChaveSigmaResponse> WebServiceSigmaSoap.validaChaveSigmaAsync(validaChaveSigmaRequest request) {
            return base.Channel.validaChaveSigmaAsync(request);
        }
        
        public System.Threading.Tasks.Task<validaChaveSigmaResponse> validaChaveSigmaAsync(string chaveSigma, int conSigIDSigma, bool conSigPesquisaNovaChaveCompleta) {
            validaChaveSigmaRequest inValue = new validaChaveSigmaRequest();
            inValue.Body = new validaChaveSigmaRequestBody();
            inValue.Body.chaveSigma = chaveSigma;
            inValue.Body.conSigIDSigma = conSigIDSigma;
            inValue.Body.conSigPesquisaNovaChaveCompleta = conSigPesquisaNovaChaveCompleta;
            return ((WebServiceSigmaSoap)(this)).validaChaveSigmaAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        retornaChaveSigmaResponse WebServiceSigmaSoap.retornaChaveSigma(retornaChaveSigmaRequest request) {
            return base.Channel.retornaChaveSigma(request);
        }
        
        public string retornaChaveSigma(int codClienteSigma) {
            retornaChaveSigmaRequest inValue = new retornaChaveSigmaRequest();
            inValue.Body = new retornaChaveSigmaRequestBody();
            inValue.Body.codClienteSigma = codClienteSigma;
            retornaChaveSigmaResponse retVal = ((WebServiceSigmaSoap)(this)).retornaChaveSigma(inValue);
            return retVal.Body.retornaChaveSigmaResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<retornaChaveSigmaResponse> WebServiceSigmaSoap.retornaChaveSigmaAsync(retornaChaveSigmaRequest request) {
            return base.Channel.retornaChaveSigmaAsync(request);
        }
        
        public System.Threading.Tasks.Task<retornaChaveSigmaResponse> retornaChaveSigmaAsync(int codClienteSigma) {
            retornaChaveSigmaRequest inValue = new retornaChaveSigmaRequest();
            inValue.Body = new retornaChaveSigmaRequestBody();
            inValue.Body.codClienteSigma = codClienteSigma;
            return ((WebServiceSigmaSoap)(this)).retornaChaveSigmaAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        buscaChaveSigmaResponse WebServiceSigmaSoap.buscaChaveSigma(buscaChaveSigmaRequest request) {
            return base.Channel.buscaChaveSigma(request);
        }
        
        public string buscaChaveSigma(string chaveService) {
            buscaChaveSigmaRequest inValue = new buscaChaveSigmaRequest();
            inValue.Body = new buscaChaveSigmaRequestBody();
            inValue.Body.chaveService = chaveService;
            buscaChaveSigmaResponse retVal = ((WebServiceSigmaSoap)(this)).buscaChaveSigma(inValue);
            return retVal.Body.buscaChaveSigmaResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<buscaChaveSigmaResponse> WebServiceSigmaSoap.buscaChaveSigmaAsync(buscaChaveSigmaRequest request) {
            return base.Channel.buscaChaveSigmaAsync(request);
        }
        
        public System.Threading.Tasks.Task<buscaChaveSigmaResponse> buscaChaveSigmaAsync(string chaveService) {
            buscaChaveSigmaRequest inValue = new buscaChaveSigmaRequest();
            inValue.Body = new buscaChaveSigmaRequestBody();
            inValue.Body.chaveService = chaveService;
            return ((WebServiceSigmaSoap)(this)).buscaChaveSigmaAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        buscaEmpresasResponse WebServiceSigmaSoap.buscaEmpresas(buscaEmpresasRequest request) {
            return base.Channel.buscaEmpresas(request);
        }
        
        public string buscaEmpresas() {
            buscaEmpresasRequest inValue = new buscaEmpresasRequest();
            inValue.Body = new buscaEmpresasRequestBody();
            buscaEmpresasResponse retVal = ((WebServiceSigmaSoap)(this)).buscaEmpresas(inValue);
            return retVal.Body.buscaEmpresasResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<buscaEmpresasResponse> WebServiceSigmaSoap.buscaEmpresasAsync(buscaEmpresasRequest request) {
            return base.Channel.buscaEmpresasAsync(request);
        }
        
        public System.Threading.Tasks.Task<buscaEmpresasResponse> buscaEmpresasAsync() {
            buscaEmpresasRequest inValue = new buscaEmpresasRequest();
            inValue.Body = new buscaEmpresasRequestBody();
            return ((WebServiceSigmaSoap)(this)).buscaEmpresasAsync(inValue);
        }
        
        public bool testaConexao() {
            return base.Channel.testaConexao();
        }
        
        public System.Threading.Tasks.Task<bool> testaConexaoAsync() {
            return base.Channel.testaConexaoAsync();
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        bloqueioReativacaoChaveSIGMAResponse WebServiceSigmaSoap.bloqueioReativacaoChaveSIGMA(bloqueioReativacaoChaveSIGMARequest request) {
            return base.Channel.bloqueioReativacaoChaveSIGMA(request);
        }
        
        public bool bloqueioReativacaoChaveSIGMA(string chavesSigma, bool ativaChave, string motivoCancelamento, string usuario) {
            bloqueioReativacaoChaveSIGMARequest inValue = new bloqueioReativacaoChaveSIGMARequest();
            inValue.Body = new bloqueioReativacaoChaveSIGMARequestBody();
            inValue.Body.chavesSigma = chavesSigma;
            inValue.Body.ativaChave = ativaChave;
            inValue.Body.motivoCancelamento = motivoCancelamento;
            inValue.Body.usuario = usuario;
            bloqueioReativacaoChaveSIGMAResponse retVal = ((WebServiceSigmaSoap)(this)).bloqueioReativacaoChaveSIGMA(inValue);
            return retVal.Body.bloqueioReativacaoChaveSIGMAResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<bloqueioReativacaoChaveSIGMAResponse> WebServiceSigmaSoap.bloqueioReativacaoChaveSIGMAAsync(bloqueioReativacaoChaveSIGMARequest request) {
            return base.Channel.bloqueioReativacaoChaveSIGMAAsync(request);
        }
        
        public System.Threading.Tasks.Task<bloqueioReativacaoChaveSIGMAResponse> bloqueioReativacaoChaveSIGMAAsync(string chavesSigma, bool ativaChave, string motivoCancelamento, string usuario) {
            bloqueioReativacaoChaveSIGMARequest inValue = new bloqueioReativacaoChaveSIGMARequest();
            inValue.Body = new bloqueioReativacaoChaveSIGMARequestBody();
            inValue.Body.chavesSigma = chavesSigma;
            inValue.Body.ativaChave = ativaChave;
            inValue.Body.motivoCancelamento = motivoCancelamento;
            inValue.Body.usuario = usuario;
            return ((WebServiceSigmaSoap)(this)).bloqueioReativacaoChaveSIGMAAsync(inValue);
        }
        
        public bool cancelaServiceFechamento(int osSigma) {
            return base.Channel.cancelaServiceFechamento(osSigma);
        }
        
        public System.Threading.Tasks.Task<bool> cancelaServiceFechamentoAsync(int osSigma) {
            return base.Channel.cancelaServiceFechamentoAsync(osSigma);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        estornaProcessoCancelamentoResponse WebServiceSigmaSoap.estornaProcessoCancelamento(estornaProcessoCancelamentoRequest request) {
            return base.Channel.estornaProcessoCancelamento(request);
        }
        
        public bool estornaProcessoCancelamento(string xmlTabChaves, int conSigIDSigma) {
            estornaProcessoCancelamentoRequest inValue = new estornaProcessoCancelamentoRequest();
            inValue.Body = new estornaProcessoCancelamentoRequestBody();
            inValue.Body.xmlTabChaves = xmlTabChaves;
            inValue.Body.conSigIDSigma = conSigIDSigma;
            estornaProcessoCancelamentoResponse retVal = ((WebServiceSigmaSoap)(this)).estornaProcessoCancelamento(inValue);
            return retVal.Body.estornaProcessoCancelamentoResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<estornaProcessoCancelamentoResponse> WebServiceSigmaSoap.estornaProcessoCancelamentoAsync(estornaProcessoCancelamentoRequest request) {
            return base.Channel.estornaProcessoCancelamentoAsync(request);
        }
        
        public System.Threading.Tasks.Task<estornaProcessoCancelamentoResponse> estornaProcessoCancelamentoAsync(string xmlTabChaves, int conSigIDSigma) {
            estornaProcessoCancelamentoRequest inValue = new estornaProcessoCancelamentoRequest();
            inValue.Body = new estornaProcessoCancelamentoRequestBody();
            inValue.Body.xmlTabChaves = xmlTabChaves;
            inValue.Body.conSigIDSigma = conSigIDSigma;
            return ((WebServiceSigmaSoap)(this)).estornaProcessoCancelamentoAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        desativarMonitoramentoClienteResponse WebServiceSigmaSoap.desativarMonitoramentoCliente(desativarMonitoramentoClienteRequest request) {
            return base.Channel.desativarMonitoramentoCliente(request);
        }
        
        public bool desativarMonitoramentoCliente(string xmlTabChaves, string motivo, string usuario) {
            desativarMonitoramentoClienteRequest inValue = new desativarMonitoramentoClienteRequest();
            inValue.Body = new desativarMonitoramentoClienteRequestBody();
            inValue.Body.xmlTabChaves = xmlTabChaves;
            inValue.Body.motivo = motivo;
            inValue.Body.usuario = usuario;
            desativarMonitoramentoClienteResponse retVal = ((WebServiceSigmaSoap)(this)).desativarMonitoramentoCliente(inValue);
            return retVal.Body.desativarMonitoramentoClienteResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<desativarMonitoramentoClienteResponse> WebServiceSigmaSoap.desativarMonitoramentoClienteAsync(desativarMonitoramentoClienteRequest request) {
            return base.Channel.desativarMonitoramentoClienteAsync(request);
        }
        
        public System.Threading.Tasks.Task<desativarMonitoramentoClienteResponse> desativarMonitoramentoClienteAsync(string xmlTabChaves, string motivo, string usuario) {
            desativarMonitoramentoClienteRequest inValue = new desativarMonitoramentoClienteRequest();
            inValue.Body = new desativarMonitoramentoClienteRequestBody();
            inValue.Body.xmlTabChaves = xmlTabChaves;
            inValue.Body.motivo = motivo;
            inValue.Body.usuario = usuario;
            return ((WebServiceSigmaSoap)(this)).desativarMonitoramentoClienteAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        reativarMonitoramentoClienteResponse WebServiceSigmaSoap.reativarMonitoramentoCliente(reativarMonitoramentoClienteRequest request) {
            return base.Channel.reativarMonitoramentoCliente(request);
        }
        
        public bool reativarMonitoramentoCliente(string xmlTabChaves, string motivo, string usuario) {
            reativarMonitoramentoClienteRequest inValue = new reativarMonitoramentoClienteRequest();
            inValue.Body = new reativarMonitoramentoClienteRequestBody();
            inValue.Body.xmlTabChaves = xmlTabChaves;
            inValue.Body.motivo = motivo;
            inValue.Body.usuario = usuario;
            reativarMonitoramentoClienteResponse retVal = ((WebServiceSigmaSoap)(this)).reativarMonitoramentoCliente(inValue);
            return retVal.Body.reativarMonitoramentoClienteResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<reativarMonitoramentoClienteResponse> WebServiceSigmaSoap.reativarMonitoramentoClienteAsync(reativarMonitoramentoClienteRequest request) {
            return base.Channel.reativarMonitoramentoClienteAsync(request);
        }
        
        public System.Threading.Tasks.Task<reativarMonitoramentoClienteResponse> reativarMonitoramentoClienteAsync(string xmlTabChaves, string motivo, string usuario) {
            reativarMonitoramentoClienteRequest inValue = new reativarMonitoramentoClienteRequest();
            inValue.Body = new reativarMonitoramentoClienteRequestBody();
            inValue.Body.xmlTabChaves = xmlTabChaves;
            inValue.Body.motivo = motivo;
            inValue.Body.usuario = usuario;
            return ((WebServiceSigmaSoap)(this)).reativarMonitoramentoClienteAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        atualizaClientesResponse WebServiceSigmaSoap.atualizaClientes(atualizaClientesRequest request) {
            return base.Channel.atualizaClientes(request);
        }
        
        public bool atualizaClientes(string xmlCliente, int CliChacDcliente, bool atualizaFantasiaCliSigma, bool atualizaReferenciaCliSigma, string usuario) {
            atualizaClientesRequest inValue = new atualizaClientesRequest();
            inValue.Body = new atualizaClientesRequestBody();
            inValue.Body.xmlCliente = xmlCliente;
            inValue.Body.CliChacDcliente = CliChacDcliente;
            inValue.Body.atualizaFantasiaCliSigma = atualizaFantasiaCliSigma;
            inValue.Body.atualizaReferenciaCliSigma = atualizaReferenciaCliSigma;
            inValue.Body.usuario = usuario;
            atualizaClientesResponse retVal = ((WebServiceSigmaSoap)(this)).atualizaClientes(inValue);
            return retVal.Body.atualizaClientesResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<atualizaClientesResponse> WebServiceSigmaSoap.atualizaClientesAsync(atualizaClientesRequest request) {
            return base.Channel.atualizaClientesAsync(request);
        }
        
        public System.Threading.Tasks.Task<atualizaClientesResponse> atualizaClientesAsync(string xmlCliente, int CliChacDcliente, bool atualizaFantasiaCliSigma, bool atualizaReferenciaCliSigma, string usuario) {
            atualizaClientesRequest inValue = new atualizaClientesRequest();
            inValue.Body = new atualizaClientesRequestBody();
            inValue.Body.xmlCliente = xmlCliente;
            inValue.Body.CliChacDcliente = CliChacDcliente;
            inValue.Body.atualizaFantasiaCliSigma = atualizaFantasiaCliSigma;
            inValue.Body.atualizaReferenciaCliSigma = atualizaReferenciaCliSigma;
            inValue.Body.usuario = usuario;
            return ((WebServiceSigmaSoap)(this)).atualizaClientesAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        incluiNovaOsResponse WebServiceSigmaSoap.incluiNovaOs(incluiNovaOsRequest request) {
            return base.Channel.incluiNovaOs(request);
        }
        
        public string incluiNovaOs(string xmlOs, int cliChacDcliente, int idOsDefeito, int OSSigma) {
            incluiNovaOsRequest inValue = new incluiNovaOsRequest();
            inValue.Body = new incluiNovaOsRequestBody();
            inValue.Body.xmlOs = xmlOs;
            inValue.Body.cliChacDcliente = cliChacDcliente;
            inValue.Body.idOsDefeito = idOsDefeito;
            inValue.Body.OSSigma = OSSigma;
            incluiNovaOsResponse retVal = ((WebServiceSigmaSoap)(this)).incluiNovaOs(inValue);
            return retVal.Body.incluiNovaOsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<incluiNovaOsResponse> WebServiceSigmaSoap.incluiNovaOsAsync(incluiNovaOsRequest request) {
            return base.Channel.incluiNovaOsAsync(request);
        }
        
        public System.Threading.Tasks.Task<incluiNovaOsResponse> incluiNovaOsAsync(string xmlOs, int cliChacDcliente, int idOsDefeito, int OSSigma) {
            incluiNovaOsRequest inValue = new incluiNovaOsRequest();
            inValue.Body = new incluiNovaOsRequestBody();
            inValue.Body.xmlOs = xmlOs;
            inValue.Body.cliChacDcliente = cliChacDcliente;
            inValue.Body.idOsDefeito = idOsDefeito;
            inValue.Body.OSSigma = OSSigma;
            return ((WebServiceSigmaSoap)(this)).incluiNovaOsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        listarOSsResponse WebServiceSigmaSoap.listarOSs(listarOSsRequest request) {
            return base.Channel.listarOSs(request);
        }
        
        public string listarOSs(int codEmpresaSigma, System.DateTime dataInicial, System.DateTime dataFinal) {
            listarOSsRequest inValue = new listarOSsRequest();
            inValue.Body = new listarOSsRequestBody();
            inValue.Body.codEmpresaSigma = codEmpresaSigma;
            inValue.Body.dataInicial = dataInicial;
            inValue.Body.dataFinal = dataFinal;
            listarOSsResponse retVal = ((WebServiceSigmaSoap)(this)).listarOSs(inValue);
            return retVal.Body.listarOSsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<listarOSsResponse> WebServiceSigmaSoap.listarOSsAsync(listarOSsRequest request) {
            return base.Channel.listarOSsAsync(request);
        }
        
        public System.Threading.Tasks.Task<listarOSsResponse> listarOSsAsync(int codEmpresaSigma, System.DateTime dataInicial, System.DateTime dataFinal) {
            listarOSsRequest inValue = new listarOSsRequest();
            inValue.Body = new listarOSsRequestBody();
            inValue.Body.codEmpresaSigma = codEmpresaSigma;
            inValue.Body.dataInicial = dataInicial;
            inValue.Body.dataFinal = dataFinal;
            return ((WebServiceSigmaSoap)(this)).listarOSsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        buscaRazaoSocialEmpresaSigmaResponse WebServiceSigmaSoap.buscaRazaoSocialEmpresaSigma(buscaRazaoSocialEmpresaSigmaRequest request) {
            return base.Channel.buscaRazaoSocialEmpresaSigma(request);
        }
        
        public string buscaRazaoSocialEmpresaSigma(int codEmpresa) {
            buscaRazaoSocialEmpresaSigmaRequest inValue = new buscaRazaoSocialEmpresaSigmaRequest();
            inValue.Body = new buscaRazaoSocialEmpresaSigmaRequestBody();
            inValue.Body.codEmpresa = codEmpresa;
            buscaRazaoSocialEmpresaSigmaResponse retVal = ((WebServiceSigmaSoap)(this)).buscaRazaoSocialEmpresaSigma(inValue);
            return retVal.Body.buscaRazaoSocialEmpresaSigmaResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<buscaRazaoSocialEmpresaSigmaResponse> WebServiceSigmaSoap.buscaRazaoSocialEmpresaSigmaAsync(buscaRazaoSocialEmpresaSigmaRequest request) {
            return base.Channel.buscaRazaoSocialEmpresaSigmaAsync(request);
        }
        
        public System.Threading.Tasks.Task<buscaRazaoSocialEmpresaSigmaResponse> buscaRazaoSocialEmpresaSigmaAsync(int codEmpresa) {
            buscaRazaoSocialEmpresaSigmaRequest inValue = new buscaRazaoSocialEmpresaSigmaRequest();
            inValue.Body = new buscaRazaoSocialEmpresaSigmaRequestBody();
            inValue.Body.codEmpresa = codEmpresa;
            return ((WebServiceSigmaSoap)(this)).buscaRazaoSocialEmpresaSigmaAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        fechaOSResponse WebServiceSigmaSoap.fechaOS(fechaOSRequest request) {
            return base.Channel.fechaOS(request);
        }
        
        public bool fechaOS(string xmlOsSigma) {
            fechaOSRequest inValue = new fechaOSRequest();
            inValue.Body = new fechaOSRequestBody();
            inValue.Body.xmlOsSigma = xmlOsSigma;
            fechaOSResponse retVal = ((WebServiceSigmaSoap)(this)).fechaOS(inValue);
            return retVal.Body.fechaOSResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<fechaOSResponse> WebServiceSigmaSoap.fechaOSAsync(fechaOSRequest request) {
            return base.Channel.fechaOSAsync(request);
        }
        
        public System.Threading.Tasks.Task<fechaOSResponse> fechaOSAsync(string xmlOsSigma) {
            fechaOSRequest inValue = new fechaOSRequest();
            inValue.Body = new fechaOSRequestBody();
            inValue.Body.xmlOsSigma = xmlOsSigma;
            return ((WebServiceSigmaSoap)(this)).fechaOSAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        entregaServicoResponse WebServiceSigmaSoap.entregaServico(entregaServicoRequest request) {
            return base.Channel.entregaServico(request);
        }
        
        public bool entregaServico(int OsSigma, string xmlCentral, string usuario) {
            entregaServicoRequest inValue = new entregaServicoRequest();
            inValue.Body = new entregaServicoRequestBody();
            inValue.Body.OsSigma = OsSigma;
            inValue.Body.xmlCentral = xmlCentral;
            inValue.Body.usuario = usuario;
            entregaServicoResponse retVal = ((WebServiceSigmaSoap)(this)).entregaServico(inValue);
            return retVal.Body.entregaServicoResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<entregaServicoResponse> WebServiceSigmaSoap.entregaServicoAsync(entregaServicoRequest request) {
            return base.Channel.entregaServicoAsync(request);
        }
        
        public System.Threading.Tasks.Task<entregaServicoResponse> entregaServicoAsync(int OsSigma, string xmlCentral, string usuario) {
            entregaServicoRequest inValue = new entregaServicoRequest();
            inValue.Body = new entregaServicoRequestBody();
            inValue.Body.OsSigma = OsSigma;
            inValue.Body.xmlCentral = xmlCentral;
            inValue.Body.usuario = usuario;
            return ((WebServiceSigmaSoap)(this)).entregaServicoAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        conferenciaChavesResponse WebServiceSigmaSoap.conferenciaChaves(conferenciaChavesRequest request) {
            return base.Channel.conferenciaChaves(request);
        }
        
        public string conferenciaChaves(int codEmpresaSigma) {
            conferenciaChavesRequest inValue = new conferenciaChavesRequest();
            inValue.Body = new conferenciaChavesRequestBody();
            inValue.Body.codEmpresaSigma = codEmpresaSigma;
            conferenciaChavesResponse retVal = ((WebServiceSigmaSoap)(this)).conferenciaChaves(inValue);
            return retVal.Body.conferenciaChavesResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<conferenciaChavesResponse> WebServiceSigmaSoap.conferenciaChavesAsync(conferenciaChavesRequest request) {
            return base.Channel.conferenciaChavesAsync(request);
        }
        
        public System.Threading.Tasks.Task<conferenciaChavesResponse> conferenciaChavesAsync(int codEmpresaSigma) {
            conferenciaChavesRequest inValue = new conferenciaChavesRequest();
            inValue.Body = new conferenciaChavesRequestBody();
            inValue.Body.codEmpresaSigma = codEmpresaSigma;
            return ((WebServiceSigmaSoap)(this)).conferenciaChavesAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        conferenciaChavesServiceResponse WebServiceSigmaSoap.conferenciaChavesService(conferenciaChavesServiceRequest request) {
            return base.Channel.conferenciaChavesService(request);
        }
        
        public string conferenciaChavesService(string xmlCentral, int codEmpresaSigma) {
            conferenciaChavesServiceRequest inValue = new conferenciaChavesServiceRequest();
            inValue.Body = new conferenciaChavesServiceRequestBody();
            inValue.Body.xmlCentral = xmlCentral;
            inValue.Body.codEmpresaSigma = codEmpresaSigma;
            conferenciaChavesServiceResponse retVal = ((WebServiceSigmaSoap)(this)).conferenciaChavesService(inValue);
            return retVal.Body.conferenciaChavesServiceResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<conferenciaChavesServiceResponse> WebServiceSigmaSoap.conferenciaChavesServiceAsync(conferenciaChavesServiceRequest request) {
            return base.Channel.conferenciaChavesServiceAsync(request);
        }
        
        public System.Threading.Tasks.Task<conferenciaChavesServiceResponse> conferenciaChavesServiceAsync(string xmlCentral, int codEmpresaSigma) {
            conferenciaChavesServiceRequest inValue = new conferenciaChavesServiceRequest();
            inValue.Body = new conferenciaChavesServiceRequestBody();
            inValue.Body.xmlCentral = xmlCentral;
            inValue.Body.codEmpresaSigma = codEmpresaSigma;
            return ((WebServiceSigmaSoap)(this)).conferenciaChavesServiceAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        buscaSigmaEntregaServicoVendedorResponse WebServiceSigmaSoap.buscaSigmaEntregaServicoVendedor(buscaSigmaEntregaServicoVendedorRequest request) {
            return base.Channel.buscaSigmaEntregaServicoVendedor(request);
        }
        
        public string buscaSigmaEntregaServicoVendedor(string xmlClientesChaves) {
            buscaSigmaEntregaServicoVendedorRequest inValue = new buscaSigmaEntregaServicoVendedorRequest();
            inValue.Body = new buscaSigmaEntregaServicoVendedorRequestBody();
            inValue.Body.xmlClientesChaves = xmlClientesChaves;
            buscaSigmaEntregaServicoVendedorResponse retVal = ((WebServiceSigmaSoap)(this)).buscaSigmaEntregaServicoVendedor(inValue);
            return retVal.Body.buscaSigmaEntregaServicoVendedorResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<buscaSigmaEntregaServicoVendedorResponse> WebServiceSigmaSoap.buscaSigmaEntregaServicoVendedorAsync(buscaSigmaEntregaServicoVendedorRequest request) {
            return base.Channel.buscaSigmaEntregaServicoVendedorAsync(request);
        }
        
        public System.Threading.Tasks.Task<buscaSigmaEntregaServicoVendedorResponse> buscaSigmaEntregaServicoVendedorAsync(string xmlClientesChaves) {
            buscaSigmaEntregaServicoVendedorRequest inValue = new buscaSigmaEntregaServicoVendedorRequest();
            inValue.Body = new buscaSigmaEntregaServicoVendedorRequestBody();
            inValue.Body.xmlClientesChaves = xmlClientesChaves;
            return ((WebServiceSigmaSoap)(this)).buscaSigmaEntregaServicoVendedorAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        atualizaEntidadesSigmaResponse WebServiceSigmaSoap.atualizaEntidadesSigma(atualizaEntidadesSigmaRequest request) {
            return base.Channel.atualizaEntidadesSigma(request);
        }
        
        public string atualizaEntidadesSigma(string filtro, string codEmpresaSigma) {
            atualizaEntidadesSigmaRequest inValue = new atualizaEntidadesSigmaRequest();
            inValue.Body = new atualizaEntidadesSigmaRequestBody();
            inValue.Body.filtro = filtro;
            inValue.Body.codEmpresaSigma = codEmpresaSigma;
            atualizaEntidadesSigmaResponse retVal = ((WebServiceSigmaSoap)(this)).atualizaEntidadesSigma(inValue);
            return retVal.Body.atualizaEntidadesSigmaResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<atualizaEntidadesSigmaResponse> WebServiceSigmaSoap.atualizaEntidadesSigmaAsync(atualizaEntidadesSigmaRequest request) {
            return base.Channel.atualizaEntidadesSigmaAsync(request);
        }
        
        public System.Threading.Tasks.Task<atualizaEntidadesSigmaResponse> atualizaEntidadesSigmaAsync(string filtro, string codEmpresaSigma) {
            atualizaEntidadesSigmaRequest inValue = new atualizaEntidadesSigmaRequest();
            inValue.Body = new atualizaEntidadesSigmaRequestBody();
            inValue.Body.filtro = filtro;
            inValue.Body.codEmpresaSigma = codEmpresaSigma;
            return ((WebServiceSigmaSoap)(this)).atualizaEntidadesSigmaAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        importaClientesSigmaCResponse WebServiceSigmaSoap.importaClientesSigmaC(importaClientesSigmaCRequest request) {
            return base.Channel.importaClientesSigmaC(request);
        }
        
        public string importaClientesSigmaC(string xmlListaClientesChaves, int codEmpresa) {
            importaClientesSigmaCRequest inValue = new importaClientesSigmaCRequest();
            inValue.Body = new importaClientesSigmaCRequestBody();
            inValue.Body.xmlListaClientesChaves = xmlListaClientesChaves;
            inValue.Body.codEmpresa = codEmpresa;
            importaClientesSigmaCResponse retVal = ((WebServiceSigmaSoap)(this)).importaClientesSigmaC(inValue);
            return retVal.Body.importaClientesSigmaCResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<importaClientesSigmaCResponse> WebServiceSigmaSoap.importaClientesSigmaCAsync(importaClientesSigmaCRequest request) {
            return base.Channel.importaClientesSigmaCAsync(request);
        }
        
        public System.Threading.Tasks.Task<importaClientesSigmaCResponse> importaClientesSigmaCAsync(string xmlListaClientesChaves, int codEmpresa) {
            importaClientesSigmaCRequest inValue = new importaClientesSigmaCRequest();
            inValue.Body = new importaClientesSigmaCRequestBody();
            inValue.Body.xmlListaClientesChaves = xmlListaClientesChaves;
            inValue.Body.codEmpresa = codEmpresa;
            return ((WebServiceSigmaSoap)(this)).importaClientesSigmaCAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        importaClientesSigmaResponse WebServiceSigmaSoap.importaClientesSigma(importaClientesSigmaRequest request) {
            return base.Channel.importaClientesSigma(request);
        }
        
        public string importaClientesSigma(string xmlClientesChaves, int codEmpresa) {
            importaClientesSigmaRequest inValue = new importaClientesSigmaRequest();
            inValue.Body = new importaClientesSigmaRequestBody();
            inValue.Body.xmlClientesChaves = xmlClientesChaves;
            inValue.Body.codEmpresa = codEmpresa;
            importaClientesSigmaResponse retVal = ((WebServiceSigmaSoap)(this)).importaClientesSigma(inValue);
            return retVal.Body.importaClientesSigmaResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<importaClientesSigmaResponse> WebServiceSigmaSoap.importaClientesSigmaAsync(importaClientesSigmaRequest request) {
            return base.Channel.importaClientesSigmaAsync(request);
        }
        
        public System.Threading.Tasks.Task<importaClientesSigmaResponse> importaClientesSigmaAsync(string xmlClientesChaves, int codEmpresa) {
            importaClientesSigmaRequest inValue = new importaClientesSigmaRequest();
            inValue.Body = new importaClientesSigmaRequestBody();
            inValue.Body.xmlClientesChaves = xmlClientesChaves;
            inValue.Body.codEmpresa = codEmpresa;
            return ((WebServiceSigmaSoap)(this)).importaClientesSigmaAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        importaClientesAcessoResponse WebServiceSigmaSoap.importaClientesAcesso(importaClientesAcessoRequest request) {
            return base.Channel.importaClientesAcesso(request);
        }
        
        public string importaClientesAcesso(string xmlClientesChaves, int codEmpresa) {
            importaClientesAcessoRequest inValue = new importaClientesAcessoRequest();
            inValue.Body = new importaClientesAcessoRequestBody();
            inValue.Body.xmlClientesChaves = xmlClientesChaves;
            inValue.Body.codEmpresa = codEmpresa;
            importaClientesAcessoResponse retVal = ((WebServiceSigmaSoap)(this)).importaClientesAcesso(inValue);
            return retVal.Body.importaClientesAcessoResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<importaClientesAcessoResponse> WebServiceSigmaSoap.importaClientesAcessoAsync(importaClientesAcessoRequest request) {
            return base.Channel.importaClientesAcessoAsync(request);
        }
        
        public System.Threading.Tasks.Task<importaClientesAcessoResponse> importaClientesAcessoAsync(string xmlClientesChaves, int codEmpresa) {
            importaClientesAcessoRequest inValue = new importaClientesAcessoRequest();
            inValue.Body = new importaClientesAcessoRequestBody();
            inValue.Body.xmlClientesChaves = xmlClientesChaves;
            inValue.Body.codEmpresa = codEmpresa;
            return ((WebServiceSigmaSoap)(this)).importaClientesAcessoAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        importaProvidenciasResponse WebServiceSigmaSoap.importaProvidencias(importaProvidenciasRequest request) {
            return base.Channel.importaProvidencias(request);
        }
        
        public string importaProvidencias(string xmlClientesChaves, int codEmpresa) {
            importaProvidenciasRequest inValue = new importaProvidenciasRequest();
            inValue.Body = new importaProvidenciasRequestBody();
            inValue.Body.xmlClientesChaves = xmlClientesChaves;
            inValue.Body.codEmpresa = codEmpresa;
            importaProvidenciasResponse retVal = ((WebServiceSigmaSoap)(this)).importaProvidencias(inValue);
            return retVal.Body.importaProvidenciasResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<importaProvidenciasResponse> WebServiceSigmaSoap.importaProvidenciasAsync(importaProvidenciasRequest request) {
            return base.Channel.importaProvidenciasAsync(request);
        }
        
        public System.Threading.Tasks.Task<importaProvidenciasResponse> importaProvidenciasAsync(string xmlClientesChaves, int codEmpresa) {
            importaProvidenciasRequest inValue = new importaProvidenciasRequest();
            inValue.Body = new importaProvidenciasRequestBody();
            inValue.Body.xmlClientesChaves = xmlClientesChaves;
            inValue.Body.codEmpresa = codEmpresa;
            return ((WebServiceSigmaSoap)(this)).importaProvidenciasAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        importaEventosResponse WebServiceSigmaSoap.importaEventos(importaEventosRequest request) {
            return base.Channel.importaEventos(request);
        }
        
        public string importaEventos(string xmlClientesChaves, int codEmpresa) {
            importaEventosRequest inValue = new importaEventosRequest();
            inValue.Body = new importaEventosRequestBody();
            inValue.Body.xmlClientesChaves = xmlClientesChaves;
            inValue.Body.codEmpresa = codEmpresa;
            importaEventosResponse retVal = ((WebServiceSigmaSoap)(this)).importaEventos(inValue);
            return retVal.Body.importaEventosResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<importaEventosResponse> WebServiceSigmaSoap.importaEventosAsync(importaEventosRequest request) {
            return base.Channel.importaEventosAsync(request);
        }
        
        public System.Threading.Tasks.Task<importaEventosResponse> importaEventosAsync(string xmlClientesChaves, int codEmpresa) {
            importaEventosRequest inValue = new importaEventosRequest();
            inValue.Body = new importaEventosRequestBody();
            inValue.Body.xmlClientesChaves = xmlClientesChaves;
            inValue.Body.codEmpresa = codEmpresa;
            return ((WebServiceSigmaSoap)(this)).importaEventosAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        importarDeslocamentosResponse WebServiceSigmaSoap.importarDeslocamentos(importarDeslocamentosRequest request) {
            return base.Channel.importarDeslocamentos(request);
        }
        
        public string importarDeslocamentos(System.DateTime dtInicial, System.DateTime dtFinal, int codEmpresa, string cliChacDcliente) {
            importarDeslocamentosRequest inValue = new importarDeslocamentosRequest();
            inValue.Body = new importarDeslocamentosRequestBody();
            inValue.Body.dtInicial = dtInicial;
            inValue.Body.dtFinal = dtFinal;
            inValue.Body.codEmpresa = codEmpresa;
            inValue.Body.cliChacDcliente = cliChacDcliente;
            importarDeslocamentosResponse retVal = ((WebServiceSigmaSoap)(this)).importarDeslocamentos(inValue);
            return retVal.Body.importarDeslocamentosResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<importarDeslocamentosResponse> WebServiceSigmaSoap.importarDeslocamentosAsync(importarDeslocamentosRequest request) {
            return base.Channel.importarDeslocamentosAsync(request);
        }
        
        public System.Threading.Tasks.Task<importarDeslocamentosResponse> importarDeslocamentosAsync(System.DateTime dtInicial, System.DateTime dtFinal, int codEmpresa, string cliChacDcliente) {
            importarDeslocamentosRequest inValue = new importarDeslocamentosRequest();
            inValue.Body = new importarDeslocamentosRequestBody();
            inValue.Body.dtInicial = dtInicial;
            inValue.Body.dtFinal = dtFinal;
            inValue.Body.codEmpresa = codEmpresa;
            inValue.Body.cliChacDcliente = cliChacDcliente;
            return ((WebServiceSigmaSoap)(this)).importarDeslocamentosAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        buscaCodigoClienteSigmaResponse WebServiceSigmaSoap.buscaCodigoClienteSigma(buscaCodigoClienteSigmaRequest request) {
            return base.Channel.buscaCodigoClienteSigma(request);
        }
        
        public int buscaCodigoClienteSigma(int codEmpresaSigma, string cliChaChave, string cliChaParticao) {
            buscaCodigoClienteSigmaRequest inValue = new buscaCodigoClienteSigmaRequest();
            inValue.Body = new buscaCodigoClienteSigmaRequestBody();
            inValue.Body.codEmpresaSigma = codEmpresaSigma;
            inValue.Body.cliChaChave = cliChaChave;
            inValue.Body.cliChaParticao = cliChaParticao;
            buscaCodigoClienteSigmaResponse retVal = ((WebServiceSigmaSoap)(this)).buscaCodigoClienteSigma(inValue);
            return retVal.Body.buscaCodigoClienteSigmaResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<buscaCodigoClienteSigmaResponse> WebServiceSigmaSoap.buscaCodigoClienteSigmaAsync(buscaCodigoClienteSigmaRequest request) {
            return base.Channel.buscaCodigoClienteSigmaAsync(request);
        }
        
        public System.Threading.Tasks.Task<buscaCodigoClienteSigmaResponse> buscaCodigoClienteSigmaAsync(int codEmpresaSigma, string cliChaChave, string cliChaParticao) {
            buscaCodigoClienteSigmaRequest inValue = new buscaCodigoClienteSigmaRequest();
            inValue.Body = new buscaCodigoClienteSigmaRequestBody();
            inValue.Body.codEmpresaSigma = codEmpresaSigma;
            inValue.Body.cliChaChave = cliChaChave;
            inValue.Body.cliChaParticao = cliChaParticao;
            return ((WebServiceSigmaSoap)(this)).buscaCodigoClienteSigmaAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        cancelaOSResponse WebServiceSigmaSoap.cancelaOS(cancelaOSRequest request) {
            return base.Channel.cancelaOS(request);
        }
        
        public bool cancelaOS(string xmlOsSigma, int idOsDefeito, string usuario, string motivo) {
            cancelaOSRequest inValue = new cancelaOSRequest();
            inValue.Body = new cancelaOSRequestBody();
            inValue.Body.xmlOsSigma = xmlOsSigma;
            inValue.Body.idOsDefeito = idOsDefeito;
            inValue.Body.usuario = usuario;
            inValue.Body.motivo = motivo;
            cancelaOSResponse retVal = ((WebServiceSigmaSoap)(this)).cancelaOS(inValue);
            return retVal.Body.cancelaOSResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<cancelaOSResponse> WebServiceSigmaSoap.cancelaOSAsync(cancelaOSRequest request) {
            return base.Channel.cancelaOSAsync(request);
        }
        
        public System.Threading.Tasks.Task<cancelaOSResponse> cancelaOSAsync(string xmlOsSigma, int idOsDefeito, string usuario, string motivo) {
            cancelaOSRequest inValue = new cancelaOSRequest();
            inValue.Body = new cancelaOSRequestBody();
            inValue.Body.xmlOsSigma = xmlOsSigma;
            inValue.Body.idOsDefeito = idOsDefeito;
            inValue.Body.usuario = usuario;
            inValue.Body.motivo = motivo;
            return ((WebServiceSigmaSoap)(this)).cancelaOSAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        importaCausasDeOSResponse WebServiceSigmaSoap.importaCausasDeOS(importaCausasDeOSRequest request) {
            return base.Channel.importaCausasDeOS(request);
        }
        
        public string importaCausasDeOS() {
            importaCausasDeOSRequest inValue = new importaCausasDeOSRequest();
            inValue.Body = new importaCausasDeOSRequestBody();
            importaCausasDeOSResponse retVal = ((WebServiceSigmaSoap)(this)).importaCausasDeOS(inValue);
            return retVal.Body.importaCausasDeOSResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<importaCausasDeOSResponse> WebServiceSigmaSoap.importaCausasDeOSAsync(importaCausasDeOSRequest request) {
            return base.Channel.importaCausasDeOSAsync(request);
        }
        
        public System.Threading.Tasks.Task<importaCausasDeOSResponse> importaCausasDeOSAsync() {
            importaCausasDeOSRequest inValue = new importaCausasDeOSRequest();
            inValue.Body = new importaCausasDeOSRequestBody();
            return ((WebServiceSigmaSoap)(this)).importaCausasDeOSAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        incluiCausaDeOSResponse WebServiceSigmaSoap.incluiCausaDeOS(incluiCausaDeOSRequest request) {
            return base.Channel.incluiCausaDeOS(request);
        }
        
        public int incluiCausaDeOS(string xmlOSCausaDefeito) {
            incluiCausaDeOSRequest inValue = new incluiCausaDeOSRequest();
            inValue.Body = new incluiCausaDeOSRequestBody();
            inValue.Body.xmlOSCausaDefeito = xmlOSCausaDefeito;
            incluiCausaDeOSResponse retVal = ((WebServiceSigmaSoap)(this)).incluiCausaDeOS(inValue);
            return retVal.Body.incluiCausaDeOSResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<incluiCausaDeOSResponse> WebServiceSigmaSoap.incluiCausaDeOSAsync(incluiCausaDeOSRequest request) {
            return base.Channel.incluiCausaDeOSAsync(request);
        }
        
        public System.Threading.Tasks.Task<incluiCausaDeOSResponse> incluiCausaDeOSAsync(string xmlOSCausaDefeito) {
            incluiCausaDeOSRequest inValue = new incluiCausaDeOSRequest();
            inValue.Body = new incluiCausaDeOSRequestBody();
            inValue.Body.xmlOSCausaDefeito = xmlOSCausaDefeito;
            return ((WebServiceSigmaSoap)(this)).incluiCausaDeOSAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        importaTecnicoInstaladorResponse WebServiceSigmaSoap.importaTecnicoInstalador(importaTecnicoInstaladorRequest request) {
            return base.Channel.importaTecnicoInstalador(request);
        }
        
        public string importaTecnicoInstalador() {
            importaTecnicoInstaladorRequest inValue = new importaTecnicoInstaladorRequest();
            inValue.Body = new importaTecnicoInstaladorRequestBody();
            importaTecnicoInstaladorResponse retVal = ((WebServiceSigmaSoap)(this)).importaTecnicoInstalador(inValue);
            return retVal.Body.importaTecnicoInstaladorResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<importaTecnicoInstaladorResponse> WebServiceSigmaSoap.importaTecnicoInstaladorAsync(importaTecnicoInstaladorRequest request) {
            return base.Channel.importaTecnicoInstaladorAsync(request);
        }
        
        public System.Threading.Tasks.Task<importaTecnicoInstaladorResponse> importaTecnicoInstaladorAsync() {
            importaTecnicoInstaladorRequest inValue = new importaTecnicoInstaladorRequest();
            inValue.Body = new importaTecnicoInstaladorRequestBody();
            return ((WebServiceSigmaSoap)(this)).importaTecnicoInstaladorAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        incluiDefeitoDeOSResponse WebServiceSigmaSoap.incluiDefeitoDeOS(incluiDefeitoDeOSRequest request) {
            return base.Channel.incluiDefeitoDeOS(request);
        }
        
        public int incluiDefeitoDeOS(string xmlDefeito) {
            incluiDefeitoDeOSRequest inValue = new incluiDefeitoDeOSRequest();
            inValue.Body = new incluiDefeitoDeOSRequestBody();
            inValue.Body.xmlDefeito = xmlDefeito;
            incluiDefeitoDeOSResponse retVal = ((WebServiceSigmaSoap)(this)).incluiDefeitoDeOS(inValue);
            return retVal.Body.incluiDefeitoDeOSResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<incluiDefeitoDeOSResponse> WebServiceSigmaSoap.incluiDefeitoDeOSAsync(incluiDefeitoDeOSRequest request) {
            return base.Channel.incluiDefeitoDeOSAsync(request);
        }
        
        public System.Threading.Tasks.Task<incluiDefeitoDeOSResponse> incluiDefeitoDeOSAsync(string xmlDefeito) {
            incluiDefeitoDeOSRequest inValue = new incluiDefeitoDeOSRequest();
            inValue.Body = new incluiDefeitoDeOSRequestBody();
            inValue.Body.xmlDefeito = xmlDefeito;
            return ((WebServiceSigmaSoap)(this)).incluiDefeitoDeOSAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        atualizaGeoReferenciaSigmaResponse WebServiceSigmaSoap.atualizaGeoReferenciaSigma(atualizaGeoReferenciaSigmaRequest request) {
            return base.Channel.atualizaGeoReferenciaSigma(request);
        }
        
        public bool atualizaGeoReferenciaSigma(string xmlCliente, string xmlClientesChaves, string usuario, int atualizaGeoReferencia) {
            atualizaGeoReferenciaSigmaRequest inValue = new atualizaGeoReferenciaSigmaRequest();
            inValue.Body = new atualizaGeoReferenciaSigmaRequestBody();
            inValue.Body.xmlCliente = xmlCliente;
            inValue.Body.xmlClientesChaves = xmlClientesChaves;
            inValue.Body.usuario = usuario;
            inValue.Body.atualizaGeoReferencia = atualizaGeoReferencia;
            atualizaGeoReferenciaSigmaResponse retVal = ((WebServiceSigmaSoap)(this)).atualizaGeoReferenciaSigma(inValue);
            return retVal.Body.atualizaGeoReferenciaSigmaResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<atualizaGeoReferenciaSigmaResponse> WebServiceSigmaSoap.atualizaGeoReferenciaSigmaAsync(atualizaGeoReferenciaSigmaRequest request) {
            return base.Channel.atualizaGeoReferenciaSigmaAsync(request);
        }
        
        public System.Threading.Tasks.Task<atualizaGeoReferenciaSigmaResponse> atualizaGeoReferenciaSigmaAsync(string xmlCliente, string xmlClientesChaves, string usuario, int atualizaGeoReferencia) {
            atualizaGeoReferenciaSigmaRequest inValue = new atualizaGeoReferenciaSigmaRequest();
            inValue.Body = new atualizaGeoReferenciaSigmaRequestBody();
            inValue.Body.xmlCliente = xmlCliente;
            inValue.Body.xmlClientesChaves = xmlClientesChaves;
            inValue.Body.usuario = usuario;
            inValue.Body.atualizaGeoReferencia = atualizaGeoReferencia;
            return ((WebServiceSigmaSoap)(this)).atualizaGeoReferenciaSigmaAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        buscaClienteSigmaResponse WebServiceSigmaSoap.buscaClienteSigma(buscaClienteSigmaRequest request) {
            return base.Channel.buscaClienteSigma(request);
        }
        
        public string buscaClienteSigma(string xmlClienteChave) {
            buscaClienteSigmaRequest inValue = new buscaClienteSigmaRequest();
            inValue.Body = new buscaClienteSigmaRequestBody();
            inValue.Body.xmlClienteChave = xmlClienteChave;
            buscaClienteSigmaResponse retVal = ((WebServiceSigmaSoap)(this)).buscaClienteSigma(inValue);
            return retVal.Body.buscaClienteSigmaResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<buscaClienteSigmaResponse> WebServiceSigmaSoap.buscaClienteSigmaAsync(buscaClienteSigmaRequest request) {
            return base.Channel.buscaClienteSigmaAsync(request);
        }
        
        public System.Threading.Tasks.Task<buscaClienteSigmaResponse> buscaClienteSigmaAsync(string xmlClienteChave) {
            buscaClienteSigmaRequest inValue = new buscaClienteSigmaRequest();
            inValue.Body = new buscaClienteSigmaRequestBody();
            inValue.Body.xmlClienteChave = xmlClienteChave;
            return ((WebServiceSigmaSoap)(this)).buscaClienteSigmaAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        retornaQuantidadeClientesResponse WebServiceSigmaSoap.retornaQuantidadeClientes(retornaQuantidadeClientesRequest request) {
            return base.Channel.retornaQuantidadeClientes(request);
        }
        
        public string retornaQuantidadeClientes(string xmlListaEmpresas) {
            retornaQuantidadeClientesRequest inValue = new retornaQuantidadeClientesRequest();
            inValue.Body = new retornaQuantidadeClientesRequestBody();
            inValue.Body.xmlListaEmpresas = xmlListaEmpresas;
            retornaQuantidadeClientesResponse retVal = ((WebServiceSigmaSoap)(this)).retornaQuantidadeClientes(inValue);
            return retVal.Body.retornaQuantidadeClientesResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<retornaQuantidadeClientesResponse> WebServiceSigmaSoap.retornaQuantidadeClientesAsync(retornaQuantidadeClientesRequest request) {
            return base.Channel.retornaQuantidadeClientesAsync(request);
        }
        
        public System.Threading.Tasks.Task<retornaQuantidadeClientesResponse> retornaQuantidadeClientesAsync(string xmlListaEmpresas) {
            retornaQuantidadeClientesRequest inValue = new retornaQuantidadeClientesRequest();
            inValue.Body = new retornaQuantidadeClientesRequestBody();
            inValue.Body.xmlListaEmpresas = xmlListaEmpresas;
            return ((WebServiceSigmaSoap)(this)).retornaQuantidadeClientesAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        verificaChaveNoSigmaResponse WebServiceSigmaSoap.verificaChaveNoSigma(verificaChaveNoSigmaRequest request) {
            return base.Channel.verificaChaveNoSigma(request);
        }
        
        public bool verificaChaveNoSigma(string xmlClientesChaves) {
            verificaChaveNoSigmaRequest inValue = new verificaChaveNoSigmaRequest();
            inValue.Body = new verificaChaveNoSigmaRequestBody();
            inValue.Body.xmlClientesChaves = xmlClientesChaves;
            verificaChaveNoSigmaResponse retVal = ((WebServiceSigmaSoap)(this)).verificaChaveNoSigma(inValue);
            return retVal.Body.verificaChaveNoSigmaResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<verificaChaveNoSigmaResponse> WebServiceSigmaSoap.verificaChaveNoSigmaAsync(verificaChaveNoSigmaRequest request) {
            return base.Channel.verificaChaveNoSigmaAsync(request);
        }
        
        public System.Threading.Tasks.Task<verificaChaveNoSigmaResponse> verificaChaveNoSigmaAsync(string xmlClientesChaves) {
            verificaChaveNoSigmaRequest inValue = new verificaChaveNoSigmaRequest();
            inValue.Body = new verificaChaveNoSigmaRequestBody();
            inValue.Body.xmlClientesChaves = xmlClientesChaves;
            return ((WebServiceSigmaSoap)(this)).verificaChaveNoSigmaAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        mobileBloqueiaCentralResponse WebServiceSigmaSoap.mobileBloqueiaCentral(mobileBloqueiaCentralRequest request) {
            return base.Channel.mobileBloqueiaCentral(request);
        }
        
        public int mobileBloqueiaCentral(int idSigma, string central, string particao) {
            mobileBloqueiaCentralRequest inValue = new mobileBloqueiaCentralRequest();
            inValue.Body = new mobileBloqueiaCentralRequestBody();
            inValue.Body.idSigma = idSigma;
            inValue.Body.central = central;
            inValue.Body.particao = particao;
            mobileBloqueiaCentralResponse retVal = ((WebServiceSigmaSoap)(this)).mobileBloqueiaCentral(inValue);
            return retVal.Body.mobileBloqueiaCentralResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<mobileBloqueiaCentralResponse> WebServiceSigmaSoap.mobileBloqueiaCentralAsync(mobileBloqueiaCentralRequest request) {
            return base.Channel.mobileBloqueiaCentralAsync(request);
        }
        
        public System.Threading.Tasks.Task<mobileBloqueiaCentralResponse> mobileBloqueiaCentralAsync(int idSigma, string central, string particao) {
            mobileBloqueiaCentralRequest inValue = new mobileBloqueiaCentralRequest();
            inValue.Body = new mobileBloqueiaCentralRequestBody();
            inValue.Body.idSigma = idSigma;
            inValue.Body.central = central;
            inValue.Body.particao = particao;
            return ((WebServiceSigmaSoap)(this)).mobileBloqueiaCentralAsync(inValue);
        }
        
        public bool mobileDesBloqueiaCentral(int idCentral) {
            return base.Channel.mobileDesBloqueiaCentral(idCentral);
        }
        
        public System.Threading.Tasks.Task<bool> mobileDesBloqueiaCentralAsync(int idCentral) {
            return base.Channel.mobileDesBloqueiaCentralAsync(idCentral);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        mobileListaContatosCentralResponse WebServiceSigmaSoap.mobileListaContatosCentral(mobileListaContatosCentralRequest request) {
            return base.Channel.mobileListaContatosCentral(request);
        }
        
        public string mobileListaContatosCentral(int idCentral) {
            mobileListaContatosCentralRequest inValue = new mobileListaContatosCentralRequest();
            inValue.Body = new mobileListaContatosCentralRequestBody();
            inValue.Body.idCentral = idCentral;
            mobileListaContatosCentralResponse retVal = ((WebServiceSigmaSoap)(this)).mobileListaContatosCentral(inValue);
            return retVal.Body.mobileListaContatosCentralResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<mobileListaContatosCentralResponse> WebServiceSigmaSoap.mobileListaContatosCentralAsync(mobileListaContatosCentralRequest request) {
            return base.Channel.mobileListaContatosCentralAsync(request);
        }
        
        public System.Threading.Tasks.Task<mobileListaContatosCentralResponse> mobileListaContatosCentralAsync(int idCentral) {
            mobileListaContatosCentralRequest inValue = new mobileListaContatosCentralRequest();
            inValue.Body = new mobileListaContatosCentralRequestBody();
            inValue.Body.idCentral = idCentral;
            return ((WebServiceSigmaSoap)(this)).mobileListaContatosCentralAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        mobileGravaContatoCentralResponse WebServiceSigmaSoap.mobileGravaContatoCentral(mobileGravaContatoCentralRequest request) {
            return base.Channel.mobileGravaContatoCentral(request);
        }
        
        public string mobileGravaContatoCentral(string xmlContato, string usuario) {
            mobileGravaContatoCentralRequest inValue = new mobileGravaContatoCentralRequest();
            inValue.Body = new mobileGravaContatoCentralRequestBody();
            inValue.Body.xmlContato = xmlContato;
            inValue.Body.usuario = usuario;
            mobileGravaContatoCentralResponse retVal = ((WebServiceSigmaSoap)(this)).mobileGravaContatoCentral(inValue);
            return retVal.Body.mobileGravaContatoCentralResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<mobileGravaContatoCentralResponse> WebServiceSigmaSoap.mobileGravaContatoCentralAsync(mobileGravaContatoCentralRequest request) {
            return base.Channel.mobileGravaContatoCentralAsync(request);
        }
        
        public System.Threading.Tasks.Task<mobileGravaContatoCentralResponse> mobileGravaContatoCentralAsync(string xmlContato, string usuario) {
            mobileGravaContatoCentralRequest inValue = new mobileGravaContatoCentralRequest();
            inValue.Body = new mobileGravaContatoCentralRequestBody();
            inValue.Body.xmlContato = xmlContato;
            inValue.Body.usuario = usuario;
            return ((WebServiceSigmaSoap)(this)).mobileGravaContatoCentralAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        mobileExcluiContatoSigmaResponse WebServiceSigmaSoap.mobileExcluiContatoSigma(mobileExcluiContatoSigmaRequest request) {
            return base.Channel.mobileExcluiContatoSigma(request);
        }
        
        public string mobileExcluiContatoSigma(string xmlContato, string usuario) {
            mobileExcluiContatoSigmaRequest inValue = new mobileExcluiContatoSigmaRequest();
            inValue.Body = new mobileExcluiContatoSigmaRequestBody();
            inValue.Body.xmlContato = xmlContato;
            inValue.Body.usuario = usuario;
            mobileExcluiContatoSigmaResponse retVal = ((WebServiceSigmaSoap)(this)).mobileExcluiContatoSigma(inValue);
            return retVal.Body.mobileExcluiContatoSigmaResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<mobileExcluiContatoSigmaResponse> WebServiceSigmaSoap.mobileExcluiContatoSigmaAsync(mobileExcluiContatoSigmaRequest request) {
            return base.Channel.mobileExcluiContatoSigmaAsync(request);
        }
        
        public System.Threading.Tasks.Task<mobileExcluiContatoSigmaResponse> mobileExcluiContatoSigmaAsync(string xmlContato, string usuario) {
            mobileExcluiContatoSigmaRequest inValue = new mobileExcluiContatoSigmaRequest();
            inValue.Body = new mobileExcluiContatoSigmaRequestBody();
            inValue.Body.xmlContato = xmlContato;
            inValue.Body.usuario = usuario;
            return ((WebServiceSigmaSoap)(this)).mobileExcluiContatoSigmaAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        mobileListaFuncoesSigmaResponse WebServiceSigmaSoap.mobileListaFuncoesSigma(mobileListaFuncoesSigmaRequest request) {
            return base.Channel.mobileListaFuncoesSigma(request);
        }
        
        public string mobileListaFuncoesSigma() {
            mobileListaFuncoesSigmaRequest inValue = new mobileListaFuncoesSigmaRequest();
            inValue.Body = new mobileListaFuncoesSigmaRequestBody();
            mobileListaFuncoesSigmaResponse retVal = ((WebServiceSigmaSoap)(this)).mobileListaFuncoesSigma(inValue);
            return retVal.Body.mobileListaFuncoesSigmaResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<mobileListaFuncoesSigmaResponse> WebServiceSigmaSoap.mobileListaFuncoesSigmaAsync(mobileListaFuncoesSigmaRequest request) {
            return base.Channel.mobileListaFuncoesSigmaAsync(request);
        }
        
        public System.Threading.Tasks.Task<mobileListaFuncoesSigmaResponse> mobileListaFuncoesSigmaAsync() {
            mobileListaFuncoesSigmaRequest inValue = new mobileListaFuncoesSigmaRequest();
            inValue.Body = new mobileListaFuncoesSigmaRequestBody();
            return ((WebServiceSigmaSoap)(this)).mobileListaFuncoesSigmaAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        mobileListaSetoresCentralResponse WebServiceSigmaSoap.mobileListaSetoresCentral(mobileListaSetoresCentralRequest request) {
            return base.Channel.mobileListaSetoresCentral(request);
        }
        
        public string mobileListaSetoresCentral(int idCentral) {
            mobileListaSetoresCentralRequest inValue = new mobileListaSetoresCentralRequest();
            inValue.Body = new mobileListaSetoresCentralRequestBody();
            inValue.Body.idCentral = idCentral;
            mobileListaSetoresCentralResponse retVal = ((WebServiceSigmaSoap)(this)).mobileListaSetoresCentral(inValue);
            return retVal.Body.mobileListaSetoresCentralResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<mobileListaSetoresCentralResponse> WebServiceSigmaSoap.mobileListaSetoresCentralAsync(mobileListaSetoresCentralRequest request) {
            return base.Channel.mobileListaSetoresCentralAsync(request);
        }
        
        public System.Threading.Tasks.Task<mobileListaSetoresCentralResponse> mobileListaSetoresCentralAsync(int idCentral) {
            mobileListaSetoresCentralRequest inValue = new mobileListaSetoresCentralRequest();
            inValue.Body = new mobileListaSetoresCentralRequestBody();
            inValue.Body.idCentral = idCentral;
            return ((WebServiceSigmaSoap)(this)).mobileListaSetoresCentralAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        mobileGravaSetorSigmaResponse WebServiceSigmaSoap.mobileGravaSetorSigma(mobileGravaSetorSigmaRequest request) {
            return base.Channel.mobileGravaSetorSigma(request);
        }
        
        public string mobileGravaSetorSigma(string xmlSetor, string usuario) {
            mobileGravaSetorSigmaRequest inValue = new mobileGravaSetorSigmaRequest();
            inValue.Body = new mobileGravaSetorSigmaRequestBody();
            inValue.Body.xmlSetor = xmlSetor;
            inValue.Body.usuario = usuario;
            mobileGravaSetorSigmaResponse retVal = ((WebServiceSigmaSoap)(this)).mobileGravaSetorSigma(inValue);
            return retVal.Body.mobileGravaSetorSigmaResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<mobileGravaSetorSigmaResponse> WebServiceSigmaSoap.mobileGravaSetorSigmaAsync(mobileGravaSetorSigmaRequest request) {
            return base.Channel.mobileGravaSetorSigmaAsync(request);
        }
        
        public System.Threading.Tasks.Task<mobileGravaSetorSigmaResponse> mobileGravaSetorSigmaAsync(string xmlSetor, string usuario) {
            mobileGravaSetorSigmaRequest inValue = new mobileGravaSetorSigmaRequest();
            inValue.Body = new mobileGravaSetorSigmaRequestBody();
            inValue.Body.xmlSetor = xmlSetor;
            inValue.Body.usuario = usuario;
            return ((WebServiceSigmaSoap)(this)).mobileGravaSetorSigmaAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        mobileExcluiSetorSigmaResponse WebServiceSigmaSoap.mobileExcluiSetorSigma(mobileExcluiSetorSigmaRequest request) {
            return base.Channel.mobileExcluiSetorSigma(request);
        }
        
        public string mobileExcluiSetorSigma(string xmlSetor, string usuario) {
            mobileExcluiSetorSigmaRequest inValue = new mobileExcluiSetorSigmaRequest();
            inValue.Body = new mobileExcluiSetorSigmaRequestBody();
            inValue.Body.xmlSetor = xmlSetor;
            inValue.Body.usuario = usuario;
            mobileExcluiSetorSigmaResponse retVal = ((WebServiceSigmaSoap)(this)).mobileExcluiSetorSigma(inValue);
            return retVal.Body.mobileExcluiSetorSigmaResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<mobileExcluiSetorSigmaResponse> WebServiceSigmaSoap.mobileExcluiSetorSigmaAsync(mobileExcluiSetorSigmaRequest request) {
            return base.Channel.mobileExcluiSetorSigmaAsync(request);
        }
        
        public System.Threading.Tasks.Task<mobileExcluiSetorSigmaResponse> mobileExcluiSetorSigmaAsync(string xmlSetor, string usuario) {
            mobileExcluiSetorSigmaRequest inValue = new mobileExcluiSetorSigmaRequest();
            inValue.Body = new mobileExcluiSetorSigmaRequestBody();
            inValue.Body.xmlSetor = xmlSetor;
            inValue.Body.usuario = usuario;
            return ((WebServiceSigmaSoap)(this)).mobileExcluiSetorSigmaAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        mobileListaProdutosSigmaResponse WebServiceSigmaSoap.mobileListaProdutosSigma(mobileListaProdutosSigmaRequest request) {
            return base.Channel.mobileListaProdutosSigma(request);
        }
        
        public string mobileListaProdutosSigma() {
            mobileListaProdutosSigmaRequest inValue = new mobileListaProdutosSigmaRequest();
            inValue.Body = new mobileListaProdutosSigmaRequestBody();
            mobileListaProdutosSigmaResponse retVal = ((WebServiceSigmaSoap)(this)).mobileListaProdutosSigma(inValue);
            return retVal.Body.mobileListaProdutosSigmaResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<mobileListaProdutosSigmaResponse> WebServiceSigmaSoap.mobileListaProdutosSigmaAsync(mobileListaProdutosSigmaRequest request) {
            return base.Channel.mobileListaProdutosSigmaAsync(request);
        }
        
        public System.Threading.Tasks.Task<mobileListaProdutosSigmaResponse> mobileListaProdutosSigmaAsync() {
            mobileListaProdutosSigmaRequest inValue = new mobileListaProdutosSigmaRequest();
            inValue.Body = new mobileListaProdutosSigmaRequestBody();
            return ((WebServiceSigmaSoap)(this)).mobileListaProdutosSigmaAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        mobileListaAcessosCentralResponse WebServiceSigmaSoap.mobileListaAcessosCentral(mobileListaAcessosCentralRequest request) {
            return base.Channel.mobileListaAcessosCentral(request);
        }
        
        public string mobileListaAcessosCentral(int idCentral) {
            mobileListaAcessosCentralRequest inValue = new mobileListaAcessosCentralRequest();
            inValue.Body = new mobileListaAcessosCentralRequestBody();
            inValue.Body.idCentral = idCentral;
            mobileListaAcessosCentralResponse retVal = ((WebServiceSigmaSoap)(this)).mobileListaAcessosCentral(inValue);
            return retVal.Body.mobileListaAcessosCentralResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<mobileListaAcessosCentralResponse> WebServiceSigmaSoap.mobileListaAcessosCentralAsync(mobileListaAcessosCentralRequest request) {
            return base.Channel.mobileListaAcessosCentralAsync(request);
        }
        
        public System.Threading.Tasks.Task<mobileListaAcessosCentralResponse> mobileListaAcessosCentralAsync(int idCentral) {
            mobileListaAcessosCentralRequest inValue = new mobileListaAcessosCentralRequest();
            inValue.Body = new mobileListaAcessosCentralRequestBody();
            inValue.Body.idCentral = idCentral;
            return ((WebServiceSigmaSoap)(this)).mobileListaAcessosCentralAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        mobileGravaAcessoCentralResponse WebServiceSigmaSoap.mobileGravaAcessoCentral(mobileGravaAcessoCentralRequest request) {
            return base.Channel.mobileGravaAcessoCentral(request);
        }
        
        public string mobileGravaAcessoCentral(string xmlAcesso, string usuario) {
            mobileGravaAcessoCentralRequest inValue = new mobileGravaAcessoCentralRequest();
            inValue.Body = new mobileGravaAcessoCentralRequestBody();
            inValue.Body.xmlAcesso = xmlAcesso;
            inValue.Body.usuario = usuario;
            mobileGravaAcessoCentralResponse retVal = ((WebServiceSigmaSoap)(this)).mobileGravaAcessoCentral(inValue);
            return retVal.Body.mobileGravaAcessoCentralResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<mobileGravaAcessoCentralResponse> WebServiceSigmaSoap.mobileGravaAcessoCentralAsync(mobileGravaAcessoCentralRequest request) {
            return base.Channel.mobileGravaAcessoCentralAsync(request);
        }
        
        public System.Threading.Tasks.Task<mobileGravaAcessoCentralResponse> mobileGravaAcessoCentralAsync(string xmlAcesso, string usuario) {
            mobileGravaAcessoCentralRequest inValue = new mobileGravaAcessoCentralRequest();
            inValue.Body = new mobileGravaAcessoCentralRequestBody();
            inValue.Body.xmlAcesso = xmlAcesso;
            inValue.Body.usuario = usuario;
            return ((WebServiceSigmaSoap)(this)).mobileGravaAcessoCentralAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        mobileExcluiAcessoSigmaResponse WebServiceSigmaSoap.mobileExcluiAcessoSigma(mobileExcluiAcessoSigmaRequest request) {
            return base.Channel.mobileExcluiAcessoSigma(request);
        }
        
        public string mobileExcluiAcessoSigma(string xmlAcesso, string usuario) {
            mobileExcluiAcessoSigmaRequest inValue = new mobileExcluiAcessoSigmaRequest();
            inValue.Body = new mobileExcluiAcessoSigmaRequestBody();
            inValue.Body.xmlAcesso = xmlAcesso;
            inValue.Body.usuario = usuario;
            mobileExcluiAcessoSigmaResponse retVal = ((WebServiceSigmaSoap)(this)).mobileExcluiAcessoSigma(inValue);
            return retVal.Body.mobileExcluiAcessoSigmaResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<mobileExcluiAcessoSigmaResponse> WebServiceSigmaSoap.mobileExcluiAcessoSigmaAsync(mobileExcluiAcessoSigmaRequest request) {
            return base.Channel.mobileExcluiAcessoSigmaAsync(request);
        }
        
        public System.Threading.Tasks.Task<mobileExcluiAcessoSigmaResponse> mobileExcluiAcessoSigmaAsync(string xmlAcesso, string usuario) {
            mobileExcluiAcessoSigmaRequest inValue = new mobileExcluiAcessoSigmaRequest();
            inValue.Body = new mobileExcluiAcessoSigmaRequestBody();
            inValue.Body.xmlAcesso = xmlAcesso;
            inValue.Body.usuario = usuario;
            return ((WebServiceSigmaSoap)(this)).mobileExcluiAcessoSigmaAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        mobileListarEventosCentralResponse WebServiceSigmaSoap.mobileListarEventosCentral(mobileListarEventosCentralRequest request) {
            return base.Channel.mobileListarEventosCentral(request);
        }
        
        public string mobileListarEventosCentral(int idCentral) {
            mobileListarEventosCentralRequest inValue = new mobileListarEventosCentralRequest();
            inValue.Body = new mobileListarEventosCentralRequestBody();
            inValue.Body.idCentral = idCentral;
            mobileListarEventosCentralResponse retVal = ((WebServiceSigmaSoap)(this)).mobileListarEventosCentral(inValue);
            return retVal.Body.mobileListarEventosCentralResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<mobileListarEventosCentralResponse> WebServiceSigmaSoap.mobileListarEventosCentralAsync(mobileListarEventosCentralRequest request) {
            return base.Channel.mobileListarEventosCentralAsync(request);
        }
        
        public System.Threading.Tasks.Task<mobileListarEventosCentralResponse> mobileListarEventosCentralAsync(int idCentral) {
            mobileListarEventosCentralRequest inValue = new mobileListarEventosCentralRequest();
            inValue.Body = new mobileListarEventosCentralRequestBody();
            inValue.Body.idCentral = idCentral;
            return ((WebServiceSigmaSoap)(this)).mobileListarEventosCentralAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        portalListaEventosCentralResponse WebServiceSigmaSoap.portalListaEventosCentral(portalListaEventosCentralRequest request) {
            return base.Channel.portalListaEventosCentral(request);
        }
        
        public string portalListaEventosCentral(string dtInicial, string dtFinal, string filtro, string filtroChaves) {
            portalListaEventosCentralRequest inValue = new portalListaEventosCentralRequest();
            inValue.Body = new portalListaEventosCentralRequestBody();
            inValue.Body.dtInicial = dtInicial;
            inValue.Body.dtFinal = dtFinal;
            inValue.Body.filtro = filtro;
            inValue.Body.filtroChaves = filtroChaves;
            portalListaEventosCentralResponse retVal = ((WebServiceSigmaSoap)(this)).portalListaEventosCentral(inValue);
            return retVal.Body.portalListaEventosCentralResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<portalListaEventosCentralResponse> WebServiceSigmaSoap.portalListaEventosCentralAsync(portalListaEventosCentralRequest request) {
            return base.Channel.portalListaEventosCentralAsync(request);
        }
        
        public System.Threading.Tasks.Task<portalListaEventosCentralResponse> portalListaEventosCentralAsync(string dtInicial, string dtFinal, string filtro, string filtroChaves) {
            portalListaEventosCentralRequest inValue = new portalListaEventosCentralRequest();
            inValue.Body = new portalListaEventosCentralRequestBody();
            inValue.Body.dtInicial = dtInicial;
            inValue.Body.dtFinal = dtFinal;
            inValue.Body.filtro = filtro;
            inValue.Body.filtroChaves = filtroChaves;
            return ((WebServiceSigmaSoap)(this)).portalListaEventosCentralAsync(inValue);
        }
    }
}
