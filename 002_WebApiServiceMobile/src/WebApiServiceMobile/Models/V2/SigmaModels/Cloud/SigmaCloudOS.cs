using System;
using System.Net;
using System.Reflection;
using Newtonsoft.Json;
using WebApiServiceMobile.Handlers;

namespace WebApiServiceMobile.Models.V2.SigmaModels.Cloud
{
    /// <summary>
    /// Service order opened in SIGMA Cloud when a supervisor creates an order. CodigoOsSigma is
    /// the platform's order number (0 when none was opened), stored in OSs.OSSigma.
    /// </summary>
    public class SigmaCloudOS : SigmaCloudRequest
    {
        public int CodigoOsSigma { get; set; }
        public string Mensagem { get; set; }

        /// <summary>
        /// The order can be opened in the monitoring platform when the unit's default connection
        /// is a SIGMA Cloud one (TipoConexão = 2).
        /// </summary>
        public static bool ValidaAberturaMonitoramento(int unidade)
        {
            try
            {
                return Convert.ToInt32(Funcoes.Pesquisa("TipoConexão", "ConexãoSigma", "Isnull(ConexãoPadrão,0)<>0 AND Unidade=" + unidade, false)) == 2;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw ex;
            }
        }

        /// <summary>
        /// Opens the order on the account of key/partition of the platform company, with the
        /// defect, technician and observations given.
        /// </summary>
        public static SigmaCloudOS GravarOS(string empresa, string particao, string chave, string observacoes, int idTecnico, int idDefeito)
        {
            try
            {
                int empresaSigma = Convert.ToInt32(empresa);
                if (string.IsNullOrEmpty(SigmaCloud.ConexaoSigma(empresaSigma)))
                    throw new Exception("Cliente Sigma Cloud não configurado no Service.");

                dynamic conta = CentralSigma.RetornaDadosCentralCloud(empresaSigma, chave, particao);

                var body = new
                {
                    accountId = (long)conta.id,
                    defectId = idDefeito,
                    technicianId = idTecnico,
                    description = observacoes
                };
                var response = POSTRequest("v1/serviceOrders", body, "", empresaSigma);
                dynamic retorno = JsonConvert.DeserializeObject<dynamic>(response.Content);
                if (response.StatusCode != HttpStatusCode.OK && response.StatusCode != HttpStatusCode.Created)
                    throw new Exception("Não foi possível abrir a OS no Sigma Cloud: " + SigmaCloud.TraduzirMensagensErros(Convert.ToString(retorno?.messageKey)));

                var os = new SigmaCloudOS { CodigoOsSigma = Convert.ToInt32(retorno.serviceOrderNumber) };
                os.Mensagem = "OS " + os.CodigoOsSigma + " aberta no Sigma Cloud.";
                return os;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message);
            }
        }
    }
}
