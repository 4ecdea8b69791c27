namespace ServicePagamento.WSTelvoTraRastreador {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://GSMMX.WebService/", ConfigurationName="WSTelvoTraRastreador.WSRastreadorSoap")]
    public interface WSRastreadorSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://GSMMX.WebService/EditarIdRastreador", ReplyAction="*")]
        ServicePagamento.WSTelvoTraRastreador.EditarIdRastreadorResponse EditarIdRastreador(ServicePagamento.WSTelvoTraRastreador.EditarIdRastreadorRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://GSMMX.WebService/ListaRastreador", ReplyAction="*")]
        ServicePagamento.WSTelvoTraRastreador.ListaRastreadorResponse ListaRastreador(ServicePagamento.WSTelvoTraRastreador.ListaRastreadorRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://GSMMX.WebService/ListaRastreadorPaginada", ReplyAction="*")]
        ServicePagamento.WSTelvoTraRastreador.ListaRastreadorPaginadaResponse ListaRastreadorPaginada(ServicePagamento.WSTelvoTraRastreador.ListaRastreadorPaginadaRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://GSMMX.WebService/ListaEntradasRastreador", ReplyAction="*")]
        ServicePagamento.WSTelvoTraRastreador.ListaEntradasRastreadorResponse ListaEntradasRastreador(ServicePagamento.WSTelvoTraRastreador.ListaEntradasRastreadorRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://GSMMX.WebService/ListaSaidasRastreador", ReplyAction="*")]
        ServicePagamento.WSTelvoTraRastreador.ListaSaidasRastreadorResponse ListaSaidasRastreador(ServicePagamento.WSTelvoTraRastreador.ListaSaidasRastreadorRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://GSMMX.WebService/ListaTelemetriasRastreador", ReplyAction="*")]
        ServicePagamento.WSTelvoTraRastreador.ListaTelemetriasRastreadorResponse ListaTelemetriasRastreador(ServicePagamento.WSTelvoTraRastreador.ListaTelemetriasRastreadorRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://GSMMX.WebService/CadastraRastreador", ReplyAction="*")]
        ServicePagamento.WSTelvoTraRastreador.CadastraRastreadorResponse CadastraRastreador(ServicePagamento.WSTelvoTraRastreador.CadastraRastreadorRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://GSMMX.WebService/AtualizaRastreador", ReplyAction="*")]
        ServicePagamento.WSTelvoTraRastreador.AtualizaRastreadorResponse AtualizaRastreador(ServicePagamento.WSTelvoTraRastreador.AtualizaRastreadorRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://GSMMX.WebService/ListaRastreadorPorVeiculo", ReplyAction="*")]
        ServicePagamento.WSTelvoTraRastreador.ListaRastreadorPorVeiculoResponse ListaRastreadorPorVeiculo(ServicePagamento.WSTelvoTraRastreador.ListaRastreadorPorVeiculoRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://GSMMX.WebService/CadastraOuAlteraRastreador", ReplyAction="*")]
        ServicePagamento.WSTelvoTraRastreador.CadastraOuAlteraRastreadorResponse CadastraOuAlteraRastreador(ServicePagamento.WSTelvoTraRastreador.CadastraOuAlteraRastreadorRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://GSMMX.WebService/RemoveRastreador", ReplyAction="*")]
        ServicePagamento.WSTelvoTraRastreador.RemoveRastreadorResponse RemoveRastreador(ServicePagamento.WSTelvoTraRastreador.RemoveRastreadorRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://GSMMX.WebService/ListaProtocolos", ReplyAction="*")]
        ServicePagamento.WSTelvoTraRastreador.ListaProtocolosResponse ListaProtocolos(ServicePagamento.WSTelvoTraRastreador.ListaProtocolosRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://GSMMX.WebService/ListaModelos", ReplyAction="*")]
        ServicePagamento.WSTelvoTraRastreador.ListaModelosResponse ListaModelos(ServicePagamento.WSTelvoTraRastreador.ListaModelosRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://GSMMX.WebService/AtivaSaida", ReplyAction="*")]
        ServicePagamento.WSTelvoTraRastreador.AtivaSaidaResponse AtivaSaida(ServicePagamento.WSTelvoTraRastreador.AtivaSaidaRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://GSMMX.WebService/ConsultaStatusEnvioComando", ReplyAction="*")]
        ServicePagamento.WSTelvoTraRastreador.ConsultaStatusEnvioComandoResponse ConsultaStatusEnvioComando(ServicePagamento.WSTelvoTraRastreador.ConsultaStatusEnvioComandoRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://GSMMX.WebService/RetornaGatewayRastreador", ReplyAction="*")]
        ServicePagamento.WSTelvoTraRastreador.RetornaGatewayRastreadorResponse RetornaGatewayRastreador(ServicePagamento.WSTelvoTraRastreador.RetornaGatewayRastreadorRequest request);
    }
}
