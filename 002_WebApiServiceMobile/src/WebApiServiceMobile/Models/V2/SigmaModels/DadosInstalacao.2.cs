using RestSharp;
using System;
using System.Net;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.V2.SigmaModels.Cloud;

namespace WebApiServiceMobile.Models.V2.SigmaModels
{
    public partial class DadosInstalacao : SigmaCloudRequest
    {
        /// <summary>
        /// Builds the installation view for one account: copies the cloud installation record, then
        /// loads the panel model catalogue to name the installed model. If the record is null, an
        /// object with default fields and no panel list is returned.
        /// </summary>
        public static DadosInstalacao ListaDadosInstalacaoCloud(int accountId, int empresaSigma)
        {
            var objReturn = new DadosInstalacao();
            try
            {
                string token = SigmaCloud.ConexaoSigma(empresaSigma);

                if (String.IsNullOrEmpty(token))
                {
                    throw new Exception("Cliente Sigma Cloud não configurado no Service.");
                }

                dynamic dadosInstalacao = ConsultaDadosInstalacaoCloud(accountId, empresaSigma);

                if (dadosInstalacao != null)
                {
                    objReturn.cdCliente = dadosInstalacao.clientId;
                    // A missing panel id becomes 0, which the lookup below treats as "no model
                    // installed".
                    objReturn.codigoModeloCentral = dadosInstalacao.alarmPanelId != null ? dadosInstalacao.alarmPanelId : 0;
                    objReturn.fone1 = dadosInstalacao.phone01;
                    objReturn.fone2 = dadosInstalacao.phone02;
                    objReturn.fonePainel = dadosInstalacao.nextel;
                    objReturn.pergunta = dadosInstalacao.question;
                    objReturn.referencia = dadosInstalacao.placesReferences;
                    objReturn.resposta = dadosInstalacao.answer;
                    objReturn.senhaCoacao = dadosInstalacao.answerCoercion;
                    objReturn.localizacaoPainel = dadosInstalacao.alarmPanelLocation;
                    objReturn.razao = dadosInstalacao.corporateName;
                    objReturn.alarmeAtivo = dadosInstalacao.alarm;

                    var client = new RestClient(SigmaCloud.URL + "v1/alarmPanels");
                    var request = new RestRequest(Method.GET);
                    request.AddHeader("Authorization", token);
                    IRestResponse response = client.Execute(request);

                    // Non-OK responses are expected to carry a JSON body with status and
                    // messageKey, which are surfaced in the thrown message.
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        dynamic obj = JsonConvert.DeserializeObject<dynamic>(response.Content);
                        throw new Exception("O servidor SigmaCloud retornou o erro: " + (obj.status) + " - " + (obj.messageKey));
                    }

                    dynamic retorno3 = JsonConvert.DeserializeObject<dynamic>(response.Content);

                    objReturn.listaPaineis = new List<ModeloCentral>();

                    foreach (dynamic item in retorno3)
                    {
                        var model = new ModeloCentral();
                        model.modeloCentral = item.name;
                        model.codigoModeloCentral = item.id;
                        objReturn.listaPaineis.Add(model);
                    }

                    // Only positive ids are looked up. If no catalogue entry matches, indexing [0]
                    // throws and the call fails through the catch block.
                    if (objReturn.codigoModeloCentral > 0)
                    {
                        objReturn.modeloCentral = objReturn.listaPaineis.Where(x => x.codigoModeloCentral == objReturn.codigoModeloCentral).ToList()[0].modeloCentral;
                    }
                }

                // Runs after the data is assembled and regardless of whether an installation
                // record was found; its result is not used here.
                SigmaModels.CentralSigma.ObterLocalizacao(token);

                return objReturn;
            }
            catch (Exception ex)
            {
                // The error is logged and rethrown as a plain Exception, so the original type and
                // stack trace are lost to callers.
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }
    }
}
