using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceModel;
using System.Xml.Serialization;
namespace ServicePagamento.BraspagService
{
    [GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace = "https://www.pagador.com.br/webservice/pagador")]
    public partial class CustomerDataRequest : object, System.ComponentModel.INotifyPropertyChanged
    {

        private string customerIdentityField;

        private string customerIdentityTypeField;

        private string customerNameField;

        private string customerEmailField;

        private string birthDateField;

        private AddressDataRequest customerAddressDataField;

        private AddressDataRequest deliveryAddressDataField;

        [XmlElementAttribute(Order = 0)]
        public string CustomerIdentity
        {
            get
            {
                return this.customerIdentityField;
            }
            set
            {
                this.customerIdentityField = value;
                this.RaisePropertyChanged("CustomerIdentity");
            }
        }

        [XmlElementAttribute(Order = 1)]
        public string CustomerIdentityType
        {
            get
            {
                return this.customerIdentityTypeField;
            }
            set
            {
                this.customerIdentityTypeField = value;
                this.RaisePropertyChanged("CustomerIdentityType");
            }
        }

        [XmlElementAttribute(Order = 2)]
        public string CustomerName
        {
            get
            {
                return this.customerNameField;
            }
            set
            {
                this.customerNameField = value;
                this.RaisePropertyChanged("CustomerName");
            }
        }

        [XmlElementAttribute(Order = 3)]
        public string CustomerEmail
        {
            get
            {
                return this.customerEmailField;
            }
            set
            {
                this.customerEmailField = value;
                this.RaisePropertyChanged("CustomerEmail");
            }
        }

        [XmlElementAttribute(Order = 4)]
        public string BirthDate
        {
            get
            {
                return this.birthDateField;
            }
            set
            {
                this.birthDateField = value;
                this.RaisePropertyChanged("BirthDate");
            }
        }

        [XmlElementAttribute(Order = 5)]
        public AddressDataRequest CustomerAddressData
        {
            get
            {
                return this.customerAddressDataField;
            }
            set
            {
                this.customerAddressDataField = value;
                this.RaisePropertyChanged("CustomerAddressData");
            }
        }

        [XmlElementAttribute(Order = 6)]
        public AddressDataRequest DeliveryAddressData
        {
            get
            {
                return this.deliveryAddressDataField;
            }
            set
            {
                this.deliveryAddressDataField = value;
                this.RaisePropertyChanged("DeliveryAddressData");
            }
        }

        private event System.ComponentModel.PropertyChangedEventHandler PropertyChangedEvent;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
        {
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                this.PropertyChangedEvent = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Combine(this.PropertyChangedEvent, value)));
            }
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                this.PropertyChangedEvent = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Remove(this.PropertyChangedEvent, value)));
            }
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChangedEvent;
            if ((propertyChanged != null))
            {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    [GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace = "https://www.pagador.com.br/webservice/pagador")]
    [XmlIncludeAttribute(typeof(AuthorizeTransactionRequest))]
    [XmlIncludeAttribute(typeof(CaptureCreditCardTransactionRequest))]
    [XmlIncludeAttribute(typeof(VoidCreditCardTransactionRequest))]
    [XmlIncludeAttribute(typeof(RefundCreditCardTransactionRequest))]
    public abstract partial class AbstractRequest : object, System.ComponentModel.INotifyPropertyChanged
    {

        private System.Guid requestIdField;

        private string versionField;

        [XmlElementAttribute(Order = 0)]
        public System.Guid RequestId
        {
            get
            {
                return this.requestIdField;
            }
            set
            {
                this.requestIdField = value;
                this.RaisePropertyChanged("RequestId");
            }
        }

        [XmlElementAttribute(Order = 1)]
        public string Version
        {
            get
            {
                return this.versionField;
            }
            set
            {
                this.versionField = value;
                this.RaisePropertyChanged("Version");
            }
        }

        private event System.ComponentModel.PropertyChangedEventHandler PropertyChangedEvent;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
        {
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                this.PropertyChangedEvent = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Combine(this.PropertyChangedEvent, value)));
            }
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                this.PropertyChangedEvent = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Remove(this.PropertyChangedEvent, value)));
            }
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChangedEvent;
            if ((propertyChanged != null))
            {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    [GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace = "https://www.pagador.com.br/webservice/pagador")]
    public partial class RefundCreditCardTransactionRequest : AbstractRequest
    {

        private System.Guid merchantIdField;

        private TransactionDataRequest[] transactionDataCollectionField;

        [XmlElementAttribute(Order = 0)]
        public System.Guid MerchantId
        {
            get
            {
                return this.merchantIdField;
            }
            set
            {
                this.merchantIdField = value;
                this.RaisePropertyChanged("MerchantId");
            }
        }

        [XmlArrayAttribute(Order = 1)]
        public TransactionDataRequest[] TransactionDataCollection
        {
            get
            {
                return this.transactionDataCollectionField;
            }
            set
            {
                this.transactionDataCollectionField = value;
                this.RaisePropertyChanged("TransactionDataCollection");
            }
        }
    }
    [GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace = "https://www.pagador.com.br/webservice/pagador")]
    public partial class VoidCreditCardTransactionRequest : AbstractRequest
    {

        private System.Guid merchantIdField;

        private TransactionDataRequest[] transactionDataCollectionField;

        [XmlElementAttribute(Order = 0)]
        public System.Guid MerchantId
        {
            get
            {
                return this.merchantIdField;
            }
            set
            {
                this.merchantIdField = value;
                this.RaisePropertyChanged("MerchantId");
            }
        }

        [XmlArrayAttribute(Order = 1)]
        public TransactionDataRequest[] TransactionDataCollection
        {
            get
            {
                return this.transactionDataCollectionField;
            }
            set
            {
                this.transactionDataCollectionField = value;
                this.RaisePropertyChanged("TransactionDataCollection");
            }
        }
    }
    [GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace = "https://www.pagador.com.br/webservice/pagador")]
    public partial class CaptureCreditCardTransactionRequest : AbstractRequest
    {

        private System.Guid merchantIdField;

        private TransactionDataRequest[] transactionDataCollectionField;

        [XmlElementAttribute(Order = 0)]
        public System.Guid MerchantId
        {
            get
            {
                return this.merchantIdField;
            }
            set
            {
                this.merchantIdField = value;
                this.RaisePropertyChanged("MerchantId");
            }
        }

        [XmlArrayAttribute(Order = 1)]
        public TransactionDataRequest[] TransactionDataCollection
        {
            get
            {
                return this.transactionDataCollectionField;
            }
            set
            {
                this.transactionDataCollectionField = value;
                this.RaisePropertyChanged("TransactionDataCollection");
            }
        }
    }

    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    internal partial class PagadorTransactionSoapClient : System.ServiceModel.ClientBase<PagadorTransactionSoap>, PagadorTransactionSoap
    {

        public PagadorTransactionSoapClient()
            :
                base()
        {
        }

        public PagadorTransactionSoapClient(string endpointConfigurationName)
            :
                base(endpointConfigurationName)
        {
        }

        public PagadorTransactionSoapClient(string endpointConfigurationName, string remoteAddress)
            :
                base(endpointConfigurationName, remoteAddress)
        {
        }

        public PagadorTransactionSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress)
            :
                base(endpointConfigurationName, remoteAddress)
        {
        }

        public PagadorTransactionSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
            :
                base(binding, remoteAddress)
        {
        }

        public AuthorizeTransactionResponse AuthorizeTransaction(AuthorizeTransactionRequest request)
        {
            return base.Channel.AuthorizeTransaction(request);
        }

        public CaptureCreditCardTransactionResponse CaptureCreditCardTransaction(CaptureCreditCardTransactionRequest request)
        {
            return base.Channel.CaptureCreditCardTransaction(request);
        }

        public VoidCreditCardTransactionResponse VoidCreditCardTransaction(VoidCreditCardTransactionRequest request)
        {
            return base.Channel.VoidCreditCardTransaction(request);
        }

        public RefundCreditCardTransactionResponse RefundCreditCardTransaction(RefundCreditCardTransactionRequest request)
        {
            return base.Channel.RefundCreditCardTransaction(request);
        }
    }

    [GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace = "https://www.pagador.com.br/webservice/pagador")]
    public partial class AddressDataRequest
    {
    }
    [GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace = "https://www.pagador.com.br/webservice/pagador")]
    public partial class TransactionDataRequest
    {
    }
    [GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace = "https://www.pagador.com.br/webservice/pagador")]
    public partial class AuthorizeTransactionRequest : AbstractRequest
    {

        private System.Guid merchantIdField;

        private CustomerDataRequest customerDataField;

        [XmlElementAttribute(Order = 0)]
        public System.Guid MerchantId
        {
            get
            {
                return this.merchantIdField;
            }
            set
            {
                this.merchantIdField = value;
                this.RaisePropertyChanged("MerchantId");
            }
        }

        [XmlElementAttribute(Order = 1)]
        public CustomerDataRequest CustomerData
        {
            get
            {
                return this.customerDataField;
            }
            set
            {
                this.customerDataField = value;
                this.RaisePropertyChanged("CustomerData");
            }
        }
    }
    [GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace = "https://www.pagador.com.br/webservice/pagador")]
    [XmlIncludeAttribute(typeof(AuthorizeTransactionResponse))]
    [XmlIncludeAttribute(typeof(CaptureCreditCardTransactionResponse))]
    [XmlIncludeAttribute(typeof(VoidCreditCardTransactionResponse))]
    [XmlIncludeAttribute(typeof(RefundCreditCardTransactionResponse))]
    public abstract partial class AbstractResponse : object, System.ComponentModel.INotifyPropertyChanged
    {

        private System.Guid correlationIdField;

        private bool successField;

        [XmlElementAttribute(Order = 0)]
        public System.Guid CorrelationId
        {
            get
            {
                return this.correlationIdField;
            }
            set
            {
                this.correlationIdField = value;
                this.RaisePropertyChanged("CorrelationId");
            }
        }

        [XmlElementAttribute(Order = 1)]
        public bool Success
        {
            get
            {
                return this.successField;
            }
            set
            {
                this.successField = value;
                this.RaisePropertyChanged("Success");
            }
        }

        private event System.ComponentModel.PropertyChangedEventHandler PropertyChangedEvent;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
        {
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                this.PropertyChangedEvent = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Combine(this.PropertyChangedEvent, value)));
            }
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                this.PropertyChangedEvent = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Remove(this.PropertyChangedEvent, value)));
            }
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChangedEvent;
            if ((propertyChanged != null))
            {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    [GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace = "https://www.pagador.com.br/webservice/pagador")]
    public partial class AuthorizeTransactionResponse : AbstractResponse
    {
    }
    [GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace = "https://www.pagador.com.br/webservice/pagador")]
    public partial class CaptureCreditCardTransactionResponse : AbstractResponse
    {
    }
    [GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace = "https://www.pagador.com.br/webservice/pagador")]
    public partial class VoidCreditCardTransactionResponse : AbstractResponse
    {
    }
    [GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace = "https://www.pagador.com.br/webservice/pagador")]
    public partial class RefundCreditCardTransactionResponse : AbstractResponse
    {
    }
}
