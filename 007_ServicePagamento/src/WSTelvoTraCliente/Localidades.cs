using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace ServicePagamento.WSTelvoTraCliente
{


    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DataContractAttribute(Name = "Bairro", Namespace = "http://SOLLAVAN.WebService/")]
    public partial class Bairro : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged
    {

        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

        private int IdBairroField;

        private short IdCidadeField;

        private byte IdEstadoField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string NomeField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string NomeAbreviadoField;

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

        [DataMemberAttribute(IsRequired = true)]
        public int IdBairro
        {
            get
            {
                return this.IdBairroField;
            }
            set
            {
                if ((this.IdBairroField.Equals(value) != true))
                {
                    this.IdBairroField = value;
                    this.RaisePropertyChanged("IdBairro");
                }
            }
        }

        [DataMemberAttribute(IsRequired = true)]
        public short IdCidade
        {
            get
            {
                return this.IdCidadeField;
            }
            set
            {
                if ((this.IdCidadeField.Equals(value) != true))
                {
                    this.IdCidadeField = value;
                    this.RaisePropertyChanged("IdCidade");
                }
            }
        }

        [DataMemberAttribute(IsRequired = true)]
        public byte IdEstado
        {
            get
            {
                return this.IdEstadoField;
            }
            set
            {
                if ((this.IdEstadoField.Equals(value) != true))
                {
                    this.IdEstadoField = value;
                    this.RaisePropertyChanged("IdEstado");
                }
            }
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        public string Nome
        {
            get
            {
                return this.NomeField;
            }
            set
            {
                if ((object.ReferenceEquals(this.NomeField, value) != true))
                {
                    this.NomeField = value;
                    this.RaisePropertyChanged("Nome");
                }
            }
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        public string NomeAbreviado
        {
            get
            {
                return this.NomeAbreviadoField;
            }
            set
            {
                if ((object.ReferenceEquals(this.NomeAbreviadoField, value) != true))
                {
                    this.NomeAbreviadoField = value;
                    this.RaisePropertyChanged("NomeAbreviado");
                }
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

    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DataContractAttribute(Name = "Cidade", Namespace = "http://SOLLAVAN.WebService/")]
    public partial class Cidade : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged
    {

        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

        private short IdCidadeField;

        private byte IdEstadoField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string NomeField;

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

        [DataMemberAttribute(IsRequired = true)]
        public short IdCidade
        {
            get
            {
                return this.IdCidadeField;
            }
            set
            {
                if ((this.IdCidadeField.Equals(value) != true))
                {
                    this.IdCidadeField = value;
                    this.RaisePropertyChanged("IdCidade");
                }
            }
        }

        [DataMemberAttribute(IsRequired = true)]
        public byte IdEstado
        {
            get
            {
                return this.IdEstadoField;
            }
            set
            {
                if ((this.IdEstadoField.Equals(value) != true))
                {
                    this.IdEstadoField = value;
                    this.RaisePropertyChanged("IdEstado");
                }
            }
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        public string Nome
        {
            get
            {
                return this.NomeField;
            }
            set
            {
                if ((object.ReferenceEquals(this.NomeField, value) != true))
                {
                    this.NomeField = value;
                    this.RaisePropertyChanged("Nome");
                }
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

    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DataContractAttribute(Name = "Estado", Namespace = "http://SOLLAVAN.WebService/")]
    public partial class Estado : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged
    {

        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

        private byte IdEstadoField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string SiglaField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string NomeField;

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

        [DataMemberAttribute(IsRequired = true)]
        public byte IdEstado
        {
            get
            {
                return this.IdEstadoField;
            }
            set
            {
                if ((this.IdEstadoField.Equals(value) != true))
                {
                    this.IdEstadoField = value;
                    this.RaisePropertyChanged("IdEstado");
                }
            }
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        public string Sigla
        {
            get
            {
                return this.SiglaField;
            }
            set
            {
                if ((object.ReferenceEquals(this.SiglaField, value) != true))
                {
                    this.SiglaField = value;
                    this.RaisePropertyChanged("Sigla");
                }
            }
        }

        [DataMemberAttribute(EmitDefaultValue = false, Order = 2)]
        public string Nome
        {
            get
            {
                return this.NomeField;
            }
            set
            {
                if ((object.ReferenceEquals(this.NomeField, value) != true))
                {
                    this.NomeField = value;
                    this.RaisePropertyChanged("Nome");
                }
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
}
