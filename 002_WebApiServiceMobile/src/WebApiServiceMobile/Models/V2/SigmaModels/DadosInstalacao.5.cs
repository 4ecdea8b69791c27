using System.Collections.Generic;
using System.Web;
using WebApiServiceMobile.Models.V2.SigmaModels.Cloud;

namespace WebApiServiceMobile.Models.V2.SigmaModels
{
    public partial class DadosInstalacao:SigmaCloudRequest
    {
        /// <summary>
        /// Leaves every member at its default.
        /// </summary>
        public DadosInstalacao()
        {

        }
        /// <summary>
        /// Value type: assigning or passing an AccountData copies it, but the partitions list
        /// inside is shared by reference between copies. An unset instance has null strings, false
        /// flags, a zero-valued address and a null partitions list.
        /// </summary>
        public struct AccountData
        {
            public string accountCode;
            public string activityBranchId;
            /// <summary>
            /// Embedded struct, so editing a copied AccountData's address never changes the
            /// original.
            /// </summary>
            public AddressCloud address;
            /// <summary>
            /// Defaults to false when not set, so an absent value reads the same as false.
            /// </summary>
            public bool alarm;
            public string alarmPanelId;
            public string alarmPanelLocation;
            public string answer;
            public string answerCoercion;
            public string clientGroupId;
            public string clientId;
            public string companyId;
            public string contract;
            public string corporateName;
            public bool customDataEnabled;
            public string email;
            public bool enabled;
            public string federalRegistration;
            public string id;
            public string installerId;
            public string lastEmmitedX1Date;
            public string lastEventReceptionDate;
            public string localObservations;
            public string nextel;
            public bool onDemand;
            /// <summary>
            /// Null unless assigned, so check for null before iterating or adding.
            /// </summary>
            public List<PartitionCloud> partitions;
            public string personType;
            public string phone01;
            public string phone02;
            public string placeObservation;
            public string placesReferences;
            public string question;
            public string registerDate;
            public string responsible;
            public string responsibleEmail;
            public string route2Id;
            public string routeId;
            public string sellerId;
            public string tradeName;
            public string website;
        }
        /// <summary>
        /// Each location level carries both an id and a description, and the two are set
        /// independently.
        /// </summary>
        public struct AddressCloud
        {
            public string additionalAddressInformation;
            public string cityDescription;
            public string cityId;
            public string countryDescription;
            public string countryId;
            public string districtDescription;
            public string districtId;
            public string number;
            public string regionDescription;
            public string regionId;
            public string seccional;
            public string stateDescription;
            public string stateId;
            public string street;
            public string zipCode;
        }
        /// <summary>
        /// Like the other structs, a copy taken from the list must be written back for edits to
        /// stick.
        /// </summary>
        public struct PartitionCloud
        {
            public string description;
            public string id;
            public string number;
            public bool enabled;
        }
    }
}
