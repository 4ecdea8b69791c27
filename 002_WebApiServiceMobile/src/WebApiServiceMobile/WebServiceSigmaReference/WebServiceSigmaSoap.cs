#pragma warning disable 1591

namespace WebApiServiceMobile.WebServiceSigmaReference {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="WebServiceSigmaReference.WebServiceSigmaSoap")]
    public interface WebServiceSigmaSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/validaDadosGravarClienteSigma", ReplyAction="*")]
        WebApiServiceMobile.WebServiceSigmaReference.validaDadosGravarClienteSigmaResponse validaDadosGravarClienteSigma(WebApiServiceMobile.WebServiceSigmaReference.validaDadosGravarClienteSigmaRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/validaDadosGravarClienteSigma", ReplyAction="*")]
        System.Threading.Tasks.Task<WebApiServiceMobile.WebServiceSigmaReference.validaDadosGravarClienteSigmaResponse> validaDadosGravarClienteSigmaAsync(WebApiServiceMobile.WebServiceSigmaReference.validaDadosGravarClienteSigmaRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/gravarClienteSigma", ReplyAction="*")]
        WebApiServiceMobile.WebServiceSigmaReference.gravarClienteSigmaResponse gravarClienteSigma(WebApiServiceMobile.WebServiceSigmaReference.gravarClienteSigmaRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/gravarClienteSigma", ReplyAction="*")]
        System.Threading.Tasks.Task<WebApiServiceMobile.WebServiceSigmaReference.gravarClienteSigmaResponse> gravarClienteSigmaAsync(WebApiServiceMobile.WebServiceSigmaReference.gravarClienteSigmaRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/validaChaveSigma", ReplyAction="*")]
        WebApiServiceMobile.WebServiceSigmaReference.validaChaveSigmaResponse validaChaveSigma(WebApiServiceMobile.WebServiceSigmaReference.validaChaveSigmaRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/validaChaveSigma", ReplyAction="*")]
        System.Threading.Tasks.Task<WebApiServiceMobile.WebServiceSigmaReference.validaChaveSigmaResponse> validaChaveSigmaAsync(WebApiServiceMobile.WebServiceSigmaReference.validaChaveSigmaRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/retornaChaveSigma", ReplyAction="*")]
        WebApiServiceMobile.WebServiceSigmaReference.retornaChaveSigmaResponse retornaChaveSigma(WebApiServiceMobile.WebServiceSigmaReference.retornaChaveSigmaRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/retornaChaveSigma", ReplyAction="*")]
        System.Threading.Tasks.Task<WebApiServiceMobile.WebServiceSigmaReference.retornaChaveSigmaResponse> retornaChaveSigmaAsync(WebApiServiceMobile.WebServiceSigmaReference.retornaChaveSigmaRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/buscaChaveSigma", ReplyAction="*")]
        WebApiServiceMobile.WebServiceSigmaReference.buscaChaveSigmaResponse buscaChaveSigma(WebApiServiceMobile.WebServiceSigmaReference.buscaChaveSigmaRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/buscaChaveSigma", ReplyAction="*")]
        System.Threading.Tasks.Task<WebApiServiceMobile.WebServiceSigmaReference.buscaChaveSigmaResponse> buscaChaveSigmaAsync(WebApiServiceMobile.WebServiceSigmaReference.buscaChaveSigmaRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/buscaEmpresas", ReplyAction="*")]
        WebApiServiceMobile.WebServiceSigmaReference.buscaEmpresasResponse buscaEmpresas(WebApiServiceMobile.WebServiceSigmaReference.buscaEmpresasRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/buscaEmpresas", ReplyAction="*")]
        System.Threading.Tasks.Task<WebApiServiceMobile.WebServiceSigmaReference.buscaEmpresasResponse> buscaEmpresasAsync(WebApiServiceMobile.WebServiceSigmaReference.buscaEmpresasRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/testaConexao", ReplyAction="*")]
        bool testaConexao();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/testaConexao", ReplyAction="*")]
        System.Threading.Tasks.Task<bool> testaConexaoAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/bloqueioReativacaoChaveSIGMA", ReplyAction="*")]
        WebApiServiceMobile.WebServiceSigmaReference.bloqueioReativacaoChaveSIGMAResponse bloqueioReativacaoChaveSIGMA(WebApiServiceMobile.WebServiceSigmaReference.bloqueioReativacaoChaveSIGMARequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/bloqueioReativacaoChaveSIGMA", ReplyAction="*")]
        System.Threading.Tasks.Task<WebApiServiceMobile.WebServiceSigmaReference.bloqueioReativacaoChaveSIGMAResponse> bloqueioReativacaoChaveSIGMAAsync(WebApiServiceMobile.WebServiceSigmaReference.bloqueioReativacaoChaveSIGMARequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/cancelaServiceFechamento", ReplyAction="*")]
        bool cancelaServiceFechamento(int osSigma);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/cancelaServiceFechamento", ReplyAction="*")]
        System.Threading.Tasks.Task<bool> cancelaServiceFechamentoAsync(int osSigma);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/estornaProcessoCancelamento", ReplyAction="*")]
        WebApiServiceMobile.WebServiceSigmaReference.estornaProcessoCancelamentoResponse estornaProcessoCancelamento(WebApiServiceMobile.WebServiceSigmaReference.estornaProcessoCancelamentoRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/estornaProcessoCancelamento", ReplyAction="*")]
        System.Threading.Tasks.Task<WebApiServiceMobile.WebServiceSigmaReference.estornaProcessoCancelamentoResponse> estornaProcessoCancelamentoAsync(WebApiServiceMobile.WebServiceSigmaReference.estornaProcessoCancelamentoRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/desativarMonitoramentoCliente", ReplyAction="*")]
        WebApiServiceMobile.WebServiceSigmaReference.desativarMonitoramentoClienteResponse desativarMonitoramentoCliente(WebApiServiceMobile.WebServiceSigmaReference.desativarMonitoramentoClienteRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/desativarMonitoramentoCliente", ReplyAction="*")]
        System.Threading.Tasks.Task<WebApiServiceMobile.WebServiceSigmaReference.desativarMonitoramentoClienteResponse> desativarMonitoramentoClienteAsync(WebApiServiceMobile.WebServiceSigmaReference.desativarMonitoramentoClienteRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/reativarMonitoramentoCliente", ReplyAction="*")]
        WebApiServiceMobile.WebServiceSigmaReference.reativarMonitoramentoClienteResponse reativarMonitoramentoCliente(WebApiServiceMobile.WebServiceSigmaReference.reativarMonitoramentoClienteRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/reativarMonitoramentoCliente", ReplyAction="*")]
        System.Threading.Tasks.Task<WebApiServiceMobile.WebServiceSigmaReference.reativarMonitoramentoClienteResponse> reativarMonitoramentoClienteAsync(WebApiServiceMobile.WebServiceSigmaReference.reativarMonitoramentoClienteRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/atualizaClientes", ReplyAction="*")]
        WebApiServiceMobile.WebServiceSigmaReference.atualizaClientesResponse atualizaClientes(WebApiServiceMobile.WebServiceSigmaReference.atualizaClientesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/atualizaClientes", ReplyAction="*")]
        System.Threading.Tasks.Task<WebApiServiceMobile.WebServiceSigmaReference.atualizaClientesResponse> atualizaClientesAsync(WebApiServiceMobile.WebServiceSigmaReference.atualizaClientesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/incluiNovaOs", ReplyAction="*")]
        WebApiServiceMobile.WebServiceSigmaReference.incluiNovaOsResponse incluiNovaOs(WebApiServiceMobile.WebServiceSigmaReference.incluiNovaOsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/incluiNovaOs", ReplyAction="*")]
        System.Threading.Tasks.Task<WebApiServiceMobile.WebServiceSigmaReference.incluiNovaOsResponse> incluiNovaOsAsync(WebApiServiceMobile.WebServiceSigmaReference.incluiNovaOsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/listarOSs", ReplyAction="*")]
        WebApiServiceMobile.WebServiceSigmaReference.listarOSsResponse listarOSs(WebApiServiceMobile.WebServiceSigmaReference.listarOSsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/listarOSs", ReplyAction="*")]
        System.Threading.Tasks.Task<WebApiServiceMobile.WebServiceSigmaReference.listarOSsResponse> listarOSsAsync(WebApiServiceMobile.WebServiceSigmaReference.listarOSsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/buscaRazaoSocialEmpresaSigma", ReplyAction="*")]
        WebApiServiceMobile.WebServiceSigmaReference.buscaRazaoSocialEmpresaSigmaResponse buscaRazaoSocialEmpresaSigma(WebApiServiceMobile.WebServiceSigmaReference.buscaRazaoSocialEmpresaSigmaRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/buscaRazaoSocialEmpresaSigma", ReplyAction="*")]
        System.Threading.Tasks.Task<WebApiServiceMobile.WebServiceSigmaReference.buscaRazaoSocialEmpresaSigmaResponse> buscaRazaoSocialEmpresaSigmaAsync(WebApiServiceMobile.WebServiceSigmaReference.buscaRazaoSocialEmpresaSigmaRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/fechaOS", ReplyAction="*")]
        WebApiServiceMobile.WebServiceSigmaReference.fechaOSResponse fechaOS(WebApiServiceMobile.WebServiceSigmaReference.fechaOSRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/fechaOS", ReplyAction="*")]
        System.Threading.Tasks.Task<WebApiServiceMobile.WebServiceSigmaReference.fechaOSResponse> fechaOSAsync(WebApiServiceMobile.WebServiceSigmaReference.fechaOSRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/entregaServico", ReplyAction="*")]
        WebApiServiceMobile.WebServiceSigmaReference.entregaServicoResponse entregaServico(WebApiServiceMobile.WebServiceSigmaReference.entregaServicoRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/entregaServico", ReplyAction="*")]
        System.Threading.Tasks.Task<WebApiServiceMobile.WebServiceSigmaReference.entregaServicoResponse> entregaServicoAsync(WebApiServiceMobile.WebServiceSigmaReference.entregaServicoRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/conferenciaChaves", ReplyAction="*")]
        WebApiServiceMobile.WebServiceSigmaReference.conferenciaChavesResponse conferenciaChaves(WebApiServiceMobile.WebServiceSigmaReference.conferenciaChavesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/conferenciaChaves", ReplyAction="*")]
        System.Threading.Tasks.Task<WebApiServiceMobile.WebServiceSigmaReference.conferenciaChavesResponse> conferenciaChavesAsync(WebApiServiceMobile.WebServiceSigmaReference.conferenciaChavesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/conferenciaChavesService", ReplyAction="*")]
        WebApiServiceMobile.WebServiceSigmaReference.conferenciaChavesServiceResponse conferenciaChavesService(WebApiServiceMobile.WebServiceSigmaReference.conferenciaChavesServiceRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/conferenciaChavesService", ReplyAction="*")]
        System.Threading.Tasks.Task<WebApiServiceMobile.WebServiceSigmaReference.conferenciaChavesServiceResponse> conferenciaChavesServiceAsync(WebApiServiceMobile.WebServiceSigmaReference.conferenciaChavesServiceRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/buscaSigmaEntregaServicoVendedor", ReplyAction="*")]
        WebApiServiceMobile.WebServiceSigmaReference.buscaSigmaEntregaServicoVendedorResponse buscaSigmaEntregaServicoVendedor(WebApiServiceMobile.WebServiceSigmaReference.buscaSigmaEntregaServicoVendedorRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/buscaSigmaEntregaServicoVendedor", ReplyAction="*")]
        System.Threading.Tasks.Task<WebApiServiceMobile.WebServiceSigmaReference.buscaSigmaEntregaServicoVendedorResponse> buscaSigmaEntregaServicoVendedorAsync(WebApiServiceMobile.WebServiceSigmaReference.buscaSigmaEntregaServicoVendedorRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/atualizaEntidadesSigma", ReplyAction="*")]
        WebApiServiceMobile.WebServiceSigmaReference.atualizaEntidadesSigmaResponse atualizaEntidadesSigma(WebApiServiceMobile.WebServiceSigmaReference.atualizaEntidadesSigmaRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/atualizaEntidadesSigma", ReplyAction="*")]
        System.Threading.Tasks.Task<WebApiServiceMobile.WebServiceSigmaReference.atualizaEntidadesSigmaResponse> atualizaEntidadesSigmaAsync(WebApiServiceMobile.WebServiceSigmaReference.atualizaEntidadesSigmaRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/importaClientesSigmaC", ReplyAction="*")]
        WebApiServiceMobile.WebServiceSigmaReference.importaClientesSigmaCResponse importaClientesSigmaC(WebApiServiceMobile.WebServiceSigmaReference.importaClientesSigmaCRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/importaClientesSigmaC", ReplyAction="*")]
        System.Threading.Tasks.Task<WebApiServiceMobile.WebServiceSigmaReference.importaClientesSigmaCResponse> importaClientesSigmaCAsync(WebApiServiceMobile.WebServiceSigmaReference.importaClientesSigmaCRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/importaClientesSigma", ReplyAction="*")]
        WebApiServiceMobile.WebServiceSigmaReference.importaClientesSigmaResponse importaClientesSigma(WebApiServiceMobile.WebServiceSigmaReference.importaClientesSigmaRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/importaClientesSigma", ReplyAction="*")]
        System.Threading.Tasks.Task<WebApiServiceMobile.WebServiceSigmaReference.importaClientesSigmaResponse> importaClientesSigmaAsync(WebApiServiceMobile.WebServiceSigmaReference.importaClientesSigmaRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/importaClientesAcesso", ReplyAction="*")]
        WebApiServiceMobile.WebServiceSigmaReference.importaClientesAcessoResponse importaClientesAcesso(WebApiServiceMobile.WebServiceSigmaReference.importaClientesAcessoRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/importaClientesAcesso", ReplyAction="*")]
        System.Threading.Tasks.Task<WebApiServiceMobile.WebServiceSigmaReference.importaClientesAcessoResponse> importaClientesAcessoAsync(WebApiServiceMobile.WebServiceSigmaReference.importaClientesAcessoRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/importaProvidencias", ReplyAction="*")]
        WebApiServiceMobile.WebServiceSigmaReference.importaProvidenciasResponse importaProvidencias(WebApiServiceMobile.WebServiceSigmaReference.importaProvidenciasRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/importaProvidencias", ReplyAction="*")]
        System.Threading.Tasks.Task<WebApiServiceMobile.WebServiceSigmaReference.importaProvidenciasResponse> importaProvidenciasAsync(WebApiServiceMobile.WebServiceSigmaReference.importaProvidenciasRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/importaEventos", ReplyAction="*")]
        WebApiServiceMobile.WebServiceSigmaReference.importaEventosResponse importaEventos(WebApiServiceMobile.WebServiceSigmaReference.importaEventosRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/importaEventos", ReplyAction="*")]
        System.Threading.Tasks.Task<WebApiServiceMobile.WebServiceSigmaReference.importaEventosResponse> importaEventosAsync(WebApiServiceMobile.WebServiceSigmaReference.importaEventosRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/importarDeslocamentos", ReplyAction="*")]
        WebApiServiceMobile.WebServiceSigmaReference.importarDeslocamentosResponse importarDeslocamentos(WebApiServiceMobile.WebServiceSigmaReference.importarDeslocamentosRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/importarDeslocamentos", ReplyAction="*")]
        System.Threading.Tasks.Task<WebApiServiceMobile.WebServiceSigmaReference.importarDeslocamentosResponse> importarDeslocamentosAsync(WebApiServiceMobile.WebServiceSigmaReference.importarDeslocamentosRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/buscaCodigoClienteSigma", ReplyAction="*")]
        WebApiServiceMobile.WebServiceSigmaReference.buscaCodigoClienteSigmaResponse buscaCodigoClienteSigma(WebApiServiceMobile.WebServiceSigmaReference.buscaCodigoClienteSigmaRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/buscaCodigoClienteSigma", ReplyAction="*")]
        System.Threading.Tasks.Task<WebApiServiceMobile.WebServiceSigmaReference.buscaCodigoClienteSigmaResponse> buscaCodigoClienteSigmaAsync(WebApiServiceMobile.WebServiceSigmaReference.buscaCodigoClienteSigmaRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/cancelaOS", ReplyAction="*")]
        WebApiServiceMobile.WebServiceSigmaReference.cancelaOSResponse cancelaOS(WebApiServiceMobile.WebServiceSigmaReference.cancelaOSRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/cancelaOS", ReplyAction="*")]
        System.Threading.Tasks.Task<WebApiServiceMobile.WebServiceSigmaReference.cancelaOSResponse> cancelaOSAsync(WebApiServiceMobile.WebServiceSigmaReference.cancelaOSRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/importaCausasDeOS", ReplyAction="*")]
        WebApiServiceMobile.WebServiceSigmaReference.importaCausasDeOSResponse importaCausasDeOS(WebApiServiceMobile.WebServiceSigmaReference.importaCausasDeOSRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/importaCausasDeOS", ReplyAction="*")]
        System.Threading.Tasks.Task<WebApiServiceMobile.WebServiceSigmaReference.importaCausasDeOSResponse> importaCausasDeOSAsync(WebApiServiceMobile.WebServiceSigmaReference.importaCausasDeOSRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/incluiCausaDeOS", ReplyAction="*")]
        WebApiServiceMobile.WebServiceSigmaReference.incluiCausaDeOSResponse incluiCausaDeOS(WebApiServiceMobile.WebServiceSigmaReference.incluiCausaDeOSRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/incluiCausaDeOS", ReplyAction="*")]
        System.Threading.Tasks.Task<WebApiServiceMobile.WebServiceSigmaReference.incluiCausaDeOSResponse> incluiCausaDeOSAsync(WebApiServiceMobile.WebServiceSigmaReference.incluiCausaDeOSRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/importaTecnicoInstalador", ReplyAction="*")]
        WebApiServiceMobile.WebServiceSigmaReference.importaTecnicoInstaladorResponse importaTecnicoInstalador(WebApiServiceMobile.WebServiceSigmaReference.importaTecnicoInstaladorRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/importaTecnicoInstalador", ReplyAction="*")]
        System.Threading.Tasks.Task<WebApiServiceMobile.WebServiceSigmaReference.importaTecnicoInstaladorResponse> importaTecnicoInstaladorAsync(WebApiServiceMobile.WebServiceSigmaReference.importaTecnicoInstaladorRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/incluiDefeitoDeOS", ReplyAction="*")]
        WebApiServiceMobile.WebServiceSigmaReference.incluiDefeitoDeOSResponse incluiDefeitoDeOS(WebApiServiceMobile.WebServiceSigmaReference.incluiDefeitoDeOSRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/incluiDefeitoDeOS", ReplyAction="*")]
        System.Threading.Tasks.Task<WebApiServiceMobile.WebServiceSigmaReference.incluiDefeitoDeOSResponse> incluiDefeitoDeOSAsync(WebApiServiceMobile.WebServiceSigmaReference.incluiDefeitoDeOSRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/atualizaGeoReferenciaSigma", ReplyAction="*")]
        WebApiServiceMobile.WebServiceSigmaReference.atualizaGeoReferenciaSigmaResponse atualizaGeoReferenciaSigma(WebApiServiceMobile.WebServiceSigmaReference.atualizaGeoReferenciaSigmaRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/atualizaGeoReferenciaSigma", ReplyAction="*")]
        System.Threading.Tasks.Task<WebApiServiceMobile.WebServiceSigmaReference.atualizaGeoReferenciaSigmaResponse> atualizaGeoReferenciaSigmaAsync(WebApiServiceMobile.WebServiceSigmaReference.atualizaGeoReferenciaSigmaRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/buscaClienteSigma", ReplyAction="*")]
        WebApiServiceMobile.WebServiceSigmaReference.buscaClienteSigmaResponse buscaClienteSigma(WebApiServiceMobile.WebServiceSigmaReference.buscaClienteSigmaRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/buscaClienteSigma", ReplyAction="*")]
        System.Threading.Tasks.Task<WebApiServiceMobile.WebServiceSigmaReference.buscaClienteSigmaResponse> buscaClienteSigmaAsync(WebApiServiceMobile.WebServiceSigmaReference.buscaClienteSigmaRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/retornaQuantidadeClientes", ReplyAction="*")]
        WebApiServiceMobile.WebServiceSigmaReference.retornaQuantidadeClientesResponse retornaQuantidadeClientes(WebApiServiceMobile.WebServiceSigmaReference.retornaQuantidadeClientesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/retornaQuantidadeClientes", ReplyAction="*")]
        System.Threading.Tasks.Task<WebApiServiceMobile.WebServiceSigmaReference.retornaQuantidadeClientesResponse> retornaQuantidadeClientesAsync(WebApiServiceMobile.WebServiceSigmaReference.retornaQuantidadeClientesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/verificaChaveNoSigma", ReplyAction="*")]
        WebApiServiceMobile.WebServiceSigmaReference.verificaChaveNoSigmaResponse verificaChaveNoSigma(WebApiServiceMobile.WebServiceSigmaReference.verificaChaveNoSigmaRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/verificaChaveNoSigma", ReplyAction="*")]
        System.Threading.Tasks.Task<WebApiServiceMobile.WebServiceSigmaReference.verificaChaveNoSigmaResponse> verificaChaveNoSigmaAsync(WebApiServiceMobile.WebServiceSigmaReference.verificaChaveNoSigmaRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/mobileBloqueiaCentral", ReplyAction="*")]
        WebApiServiceMobile.WebServiceSigmaReference.mobileBloqueiaCentralResponse mobileBloqueiaCentral(WebApiServiceMobile.WebServiceSigmaReference.mobileBloqueiaCentralRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/mobileBloqueiaCentral", ReplyAction="*")]
        System.Threading.Tasks.Task<WebApiServiceMobile.WebServiceSigmaReference.mobileBloqueiaCentralResponse> mobileBloqueiaCentralAsync(WebApiServiceMobile.WebServiceSigmaReference.mobileBloqueiaCentralRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/mobileDesBloqueiaCentral", ReplyAction="*")]
        bool mobileDesBloqueiaCentral(int idCentral);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/mobileDesBloqueiaCentral", ReplyAction="*")]
        System.Threading.Tasks.Task<bool> mobileDesBloqueiaCentralAsync(int idCentral);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/mobileListaContatosCentral", ReplyAction="*")]
        WebApiServiceMobile.WebServiceSigmaReference.mobileListaContatosCentralResponse mobileListaContatosCentral(WebApiServiceMobile.WebServiceSigmaReference.mobileListaContatosCentralRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/mobileListaContatosCentral", ReplyAction="*")]
        System.Threading.Tasks.Task<WebApiServiceMobile.WebServiceSigmaReference.mobileListaContatosCentralResponse> mobileListaContatosCentralAsync(WebApiServiceMobile.WebServiceSigmaReference.mobileListaContatosCentralRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/mobileGravaContatoCentral", ReplyAction="*")]
        WebApiServiceMobile.WebServiceSigmaReference.mobileGravaContatoCentralResponse mobileGravaContatoCentral(WebApiServiceMobile.WebServiceSigmaReference.mobileGravaContatoCentralRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/mobileGravaContatoCentral", ReplyAction="*")]
        System.Threading.Tasks.Task<WebApiServiceMobile.WebServiceSigmaReference.mobileGravaContatoCentralResponse> mobileGravaContatoCentralAsync(WebApiServiceMobile.WebServiceSigmaReference.mobileGravaContatoCentralRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/mobileExcluiContatoSigma", ReplyAction="*")]
        WebApiServiceMobile.WebServiceSigmaReference.mobileExcluiContatoSigmaResponse mobileExcluiContatoSigma(WebApiServiceMobile.WebServiceSigmaReference.mobileExcluiContatoSigmaRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/mobileExcluiContatoSigma", ReplyAction="*")]
        System.Threading.Tasks.Task<WebApiServiceMobile.WebServiceSigmaReference.mobileExcluiContatoSigmaResponse> mobileExcluiContatoSigmaAsync(WebApiServiceMobile.WebServiceSigmaReference.mobileExcluiContatoSigmaRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/mobileListaFuncoesSigma", ReplyAction="*")]
        WebApiServiceMobile.WebServiceSigmaReference.mobileListaFuncoesSigmaResponse mobileListaFuncoesSigma(WebApiServiceMobile.WebServiceSigmaReference.mobileListaFuncoesSigmaRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/mobileListaFuncoesSigma", ReplyAction="*")]
        System.Threading.Tasks.Task<WebApiServiceMobile.WebServiceSigmaReference.mobileListaFuncoesSigmaResponse> mobileListaFuncoesSigmaAsync(WebApiServiceMobile.WebServiceSigmaReference.mobileListaFuncoesSigmaRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/mobileListaSetoresCentral", ReplyAction="*")]
        WebApiServiceMobile.WebServiceSigmaReference.mobileListaSetoresCentralResponse mobileListaSetoresCentral(WebApiServiceMobile.WebServiceSigmaReference.mobileListaSetoresCentralRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/mobileListaSetoresCentral", ReplyAction="*")]
        System.Threading.Tasks.Task<WebApiServiceMobile.WebServiceSigmaReference.mobileListaSetoresCentralResponse> mobileListaSetoresCentralAsync(WebApiServiceMobile.WebServiceSigmaReference.mobileListaSetoresCentralRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/mobileGravaSetorSigma", ReplyAction="*")]
        WebApiServiceMobile.WebServiceSigmaReference.mobileGravaSetorSigmaResponse mobileGravaSetorSigma(WebApiServiceMobile.WebServiceSigmaReference.mobileGravaSetorSigmaRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/mobileGravaSetorSigma", ReplyAction="*")]
        System.Threading.Tasks.Task<WebApiServiceMobile.WebServiceSigmaReference.mobileGravaSetorSigmaResponse> mobileGravaSetorSigmaAsync(WebApiServiceMobile.WebServiceSigmaReference.mobileGravaSetorSigmaRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/mobileExcluiSetorSigma", ReplyAction="*")]
        WebApiServiceMobile.WebServiceSigmaReference.mobileExcluiSetorSigmaResponse mobileExcluiSetorSigma(WebApiServiceMobile.WebServiceSigmaReference.mobileExcluiSetorSigmaRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/mobileExcluiSetorSigma", ReplyAction="*")]
        System.Threading.Tasks.Task<WebApiServiceMobile.WebServiceSigmaReference.mobileExcluiSetorSigmaResponse> mobileExcluiSetorSigmaAsync(WebApiServiceMobile.WebServiceSigmaReference.mobileExcluiSetorSigmaRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/mobileListaProdutosSigma", ReplyAction="*")]
        WebApiServiceMobile.WebServiceSigmaReference.mobileListaProdutosSigmaResponse mobileListaProdutosSigma(WebApiServiceMobile.WebServiceSigmaReference.mobileListaProdutosSigmaRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/mobileListaProdutosSigma", ReplyAction="*")]
        System.Threading.Tasks.Task<WebApiServiceMobile.WebServiceSigmaReference.mobileListaProdutosSigmaResponse> mobileListaProdutosSigmaAsync(WebApiServiceMobile.WebServiceSigmaReference.mobileListaProdutosSigmaRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/mobileListaAcessosCentral", ReplyAction="*")]
        WebApiServiceMobile.WebServiceSigmaReference.mobileListaAcessosCentralResponse mobileListaAcessosCentral(WebApiServiceMobile.WebServiceSigmaReference.mobileListaAcessosCentralRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/mobileListaAcessosCentral", ReplyAction="*")]
        System.Threading.Tasks.Task<WebApiServiceMobile.WebServiceSigmaReference.mobileListaAcessosCentralResponse> mobileListaAcessosCentralAsync(WebApiServiceMobile.WebServiceSigmaReference.mobileListaAcessosCentralRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/mobileGravaAcessoCentral", ReplyAction="*")]
        WebApiServiceMobile.WebServiceSigmaReference.mobileGravaAcessoCentralResponse mobileGravaAcessoCentral(WebApiServiceMobile.WebServiceSigmaReference.mobileGravaAcessoCentralRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/mobileGravaAcessoCentral", ReplyAction="*")]
        System.Threading.Tasks.Task<WebApiServiceMobile.WebServiceSigmaReference.mobileGravaAcessoCentralResponse> mobileGravaAcessoCentralAsync(WebApiServiceMobile.WebServiceSigmaReference.mobileGravaAcessoCentralRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/mobileExcluiAcessoSigma", ReplyAction="*")]
        WebApiServiceMobile.WebServiceSigmaReference.mobileExcluiAcessoSigmaResponse mobileExcluiAcessoSigma(WebApiServiceMobile.WebServiceSigmaReference.mobileExcluiAcessoSigmaRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/mobileExcluiAcessoSigma", ReplyAction="*")]
        System.Threading.Tasks.Task<WebApiServiceMobile.WebServiceSigmaReference.mobileExcluiAcessoSigmaResponse> mobileExcluiAcessoSigmaAsync(WebApiServiceMobile.WebServiceSigmaReference.mobileExcluiAcessoSigmaRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/mobileListarEventosCentral", ReplyAction="*")]
        WebApiServiceMobile.WebServiceSigmaReference.mobileListarEventosCentralResponse mobileListarEventosCentral(WebApiServiceMobile.WebServiceSigmaReference.mobileListarEventosCentralRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/mobileListarEventosCentral", ReplyAction="*")]
        System.Threading.Tasks.Task<WebApiServiceMobile.WebServiceSigmaReference.mobileListarEventosCentralResponse> mobileListarEventosCentralAsync(WebApiServiceMobile.WebServiceSigmaReference.mobileListarEventosCentralRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/portalListaEventosCentral", ReplyAction="*")]
        WebApiServiceMobile.WebServiceSigmaReference.portalListaEventosCentralResponse portalListaEventosCentral(WebApiServiceMobile.WebServiceSigmaReference.portalListaEventosCentralRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/portalListaEventosCentral", ReplyAction="*")]
        System.Threading.Tasks.Task<WebApiServiceMobile.WebServiceSigmaReference.portalListaEventosCentralResponse> portalListaEventosCentralAsync(WebApiServiceMobile.WebServiceSigmaReference.portalListaEventosCentralRequest request);
    }
}

#pragma warning restore 1591
