namespace ServicePagamento.BraspagService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="https://www.pagador.com.br/webservice/pagador", ConfigurationName="BraspagService.PagadorTransactionSoap")]
    internal interface PagadorTransactionSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="https://www.pagador.com.br/webservice/pagador/AuthorizeTransaction", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ServicePagamento.BraspagService.AbstractRequest))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ServicePagamento.BraspagService.AbstractResponse))]
        ServicePagamento.BraspagService.AuthorizeTransactionResponse AuthorizeTransaction(ServicePagamento.BraspagService.AuthorizeTransactionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="https://www.pagador.com.br/webservice/pagador/CaptureCreditCardTransaction", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ServicePagamento.BraspagService.AbstractRequest))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ServicePagamento.BraspagService.AbstractResponse))]
        ServicePagamento.BraspagService.CaptureCreditCardTransactionResponse CaptureCreditCardTransaction(ServicePagamento.BraspagService.CaptureCreditCardTransactionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="https://www.pagador.com.br/webservice/pagador/VoidCreditCardTransaction", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ServicePagamento.BraspagService.AbstractRequest))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ServicePagamento.BraspagService.AbstractResponse))]
        ServicePagamento.BraspagService.VoidCreditCardTransactionResponse VoidCreditCardTransaction(ServicePagamento.BraspagService.VoidCreditCardTransactionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="https://www.pagador.com.br/webservice/pagador/RefundCreditCardTransaction", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ServicePagamento.BraspagService.AbstractRequest))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ServicePagamento.BraspagService.AbstractResponse))]
        ServicePagamento.BraspagService.RefundCreditCardTransactionResponse RefundCreditCardTransaction(ServicePagamento.BraspagService.RefundCreditCardTransactionRequest request);
    }
}
