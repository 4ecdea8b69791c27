using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.V2.SigmaModels.Cloud;

namespace WebApiServiceMobile.Models.V2.SigmaModels
{
    public partial class DadosInstalacao : SigmaCloudRequest
    {
        /// <summary>
        /// Rebuilds the whole account from the current cloud record before sending, so the PUT
        /// carries every stored field and only the technician's changes differ. Returns true only
        /// after the update succeeds and the notice email has been sent; any failure is logged and
        /// rethrown as JsonException.
        /// </summary>
        public static bool AtualizaDadosInstalacaoCloud(DadosInstalacao dadosInstalacao, Int32 accountId, int empresaSigma, int unidade, string tecnico)
        {
            try
            {
                // The update is built from this read, so a failed lookup stops the method before
                // any PUT is sent.
                dynamic AccountAtual = ConsultaDadosInstalacaoCloud(accountId, empresaSigma);
                var address = new AddressCloud();
                var accountData = new AccountData();

                // Address fields are copied unchanged; the technician's data never alters the
                // address.
                address.countryId = AccountAtual.address.countryId != null ? AccountAtual.address.countryId : null;
                address.countryDescription = AccountAtual.address.countryDescription;
                address.stateId = AccountAtual.address.stateId != null ? AccountAtual.address.stateId : null;
                address.stateDescription = AccountAtual.address.stateDescription;
                address.cityId = AccountAtual.address.cityId != null ? AccountAtual.address.cityId : null;
                address.cityDescription = AccountAtual.address.cityDescription;
                address.districtId = AccountAtual.address.districtId != null ? AccountAtual.address.districtId : null;
                address.districtDescription = AccountAtual.address.districtDescription;
                address.street = AccountAtual.address.street;
                address.zipCode = AccountAtual.address.zipCode;
                address.number = AccountAtual.address.number;
                address.additionalAddressInformation = AccountAtual.address.additionalAddressInformation;
                address.seccional = AccountAtual.address.seccional != null ? AccountAtual.address.seccional : null;
                address.regionId = AccountAtual.address.regionId != null ? AccountAtual.address.regionId : null;
                address.regionDescription = AccountAtual.address.regionDescription;

                accountData.address = address;
                accountData.accountCode = AccountAtual.accountCode != null ? AccountAtual.accountCode : null;
                accountData.activityBranchId = AccountAtual.activityBranchId != null ? AccountAtual.activityBranchId : null;
                accountData.alarmPanelLocation = AccountAtual.alarmPanelLocation != null ? AccountAtual.alarmPanelLocation : null;
                accountData.clientGroupId = AccountAtual.clientGroupId != null ? AccountAtual.clientGroupId : null;
                accountData.companyId = AccountAtual.companyId != null ? AccountAtual.companyId : null;
                accountData.contract = AccountAtual.contract != null ? AccountAtual.contract : null;
                accountData.customDataEnabled = AccountAtual.customDataEnabled;
                accountData.email = AccountAtual.email != null ? AccountAtual.email : null;
                accountData.enabled = AccountAtual.enabled;
                // The alarm flag always comes from the technician's data, even when it matches the
                // stored value.
                accountData.alarm = dadosInstalacao.alarmeAtivo;
                accountData.federalRegistration = AccountAtual.federalRegistration != null ? AccountAtual.federalRegistration : null;
                accountData.id = AccountAtual.id != null ? AccountAtual.id : null;
                accountData.installerId = AccountAtual.installerId != null ? AccountAtual.installerId : null;
                accountData.lastEmmitedX1Date = AccountAtual.lastEmmitedX1Date != null ? AccountAtual.lastEmmitedX1Date : null;
                accountData.lastEventReceptionDate = AccountAtual.lastEventReceptionDate != null ? AccountAtual.lastEventReceptionDate : null;
                accountData.localObservations = AccountAtual.localObservations != null ? AccountAtual.localObservations : null;
                accountData.nextel = AccountAtual.nextel != null ? AccountAtual.nextel : null;
                accountData.onDemand = AccountAtual.onDemand;

                // Partitions are copied one by one into typed PartitionCloud objects; with none
                // stored an empty list is still sent rather than null.
                if (AccountAtual.partitions.Count > 0)
                {
                    accountData.partitions = new List<PartitionCloud>();
                    foreach (var partition in AccountAtual.partitions)
                    {
                        PartitionCloud partCloud = new PartitionCloud();
                        partCloud.id = partition.id;
                        partCloud.description = partition.description;
                        partCloud.enabled = partition.enabled;
                        partCloud.number = partition.number;

                        accountData.partitions.Add(partCloud);
                    }
                }
                else
                {
                    accountData.partitions = new List<PartitionCloud>();
                }

                accountData.personType = AccountAtual.personType != null ? AccountAtual.personType : null;
                accountData.placeObservation = AccountAtual.placeObservation != null ? AccountAtual.placeObservation : null;
                // A null duress password keeps the stored answer, whereas the other technician
                // fields below overwrite the stored value even when they are null.
                accountData.answerCoercion = dadosInstalacao.senhaCoacao != null ? dadosInstalacao.senhaCoacao : AccountAtual.answerCoercion;
                accountData.responsible = AccountAtual.responsible != null ? AccountAtual.responsible : null;
                accountData.responsibleEmail = AccountAtual.responsibleEmail != null ? AccountAtual.responsibleEmail : null;
                accountData.route2Id = AccountAtual.route2Id != null ? AccountAtual.route2Id : null;
                accountData.routeId = AccountAtual.routeId != null ? AccountAtual.routeId : null;
                accountData.sellerId = AccountAtual.sellerId != null ? AccountAtual.sellerId : null;
                accountData.tradeName = AccountAtual.tradeName != null ? AccountAtual.tradeName : null;
                accountData.website = AccountAtual.website != null ? AccountAtual.website : null;

                // From here on technician values replace the stored ones, so these assignments
                // must stay after the copies above.
                accountData.clientId = dadosInstalacao.cdCliente;
                // A panel model code of 0 is sent as null; any other code is sent as its decimal
                // text, for example 15 becomes "15".
                accountData.alarmPanelId = dadosInstalacao.codigoModeloCentral.Equals(0) ? null : Convert.ToString(dadosInstalacao.codigoModeloCentral);
                // This replaces the nextel value copied from the stored account a few lines above.
                accountData.nextel = dadosInstalacao.fonePainel;
                accountData.phone01 = dadosInstalacao.fone1;
                accountData.phone02 = dadosInstalacao.fone2;
                accountData.question = dadosInstalacao.pergunta;
                accountData.placesReferences = dadosInstalacao.referencia;
                accountData.answer = dadosInstalacao.resposta;
                accountData.corporateName = dadosInstalacao.razao;
                // Overrides the stored panel location copied earlier.
                accountData.alarmPanelLocation = dadosInstalacao.localizacaoPainel;

                // The path uses the accountId argument, not the id read from the stored account.
                var response = PUTRequest(string.Format("v4/accounts/{0}", accountId), accountData, "", empresaSigma);
                // Only 200 counts as success; any other status, including other 2xx codes, raises
                // an error carrying the service's message field.
                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    dynamic err = JsonConvert.DeserializeObject<dynamic>(response.Content);
                    throw new Exception("Não foi possível Atualizar os dados da Instalação da central. " + err.message);
                }
                else
                {
                    // The notice email is sent only after a successful update; if sending it
                    // throws, the method fails even though the account was already changed.
                    new WebApiServiceMobile.Models.EnvioEmailMonitoramento(unidade).enviaEmailDadosInstalacaoSigma(dadosInstalacao, accountId, empresaSigma, tecnico, EnvioEmailMonitoramento.Operacao.UPDATE);
                }

                return true;
            }
            catch (Exception err)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, err.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                // Every failure, including HTTP errors, reaches the caller as JsonException with
                // the original message and source.
                throw new JsonException(err.Message + " - " + err.Source);
            }
        }
    }
}
