/*
 * Records technician visits to service orders and lists the visits of one order for the portal.
 * Saving goes through OSOrdemServico, either as a plain visit record or as a closing. The batch
 * action reports back the planilha numbers whose save succeeded.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Web.Http;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models;

namespace WebApiServiceMobile.Controllers
{
    public class OsAtendimentosController : ApiController 
    {
        [Authorize]
        public List<OSAtendimentos.OsAtendimentoPortal> GetAtendimentosOs(int codigoOs)
        {
            try
            {
                return OSAtendimentos.listaOsAtendimento(codigoOs);
            }
            catch(Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                // The exception is logged and then rethrown with a controller prefix, so the
                // caller gets a framework error response instead of a list.
                throw new Exception("OsAtendimentosControoller(getAtendimentos) => " + e.Message);
            }
        }

        [HttpPost, Authorize]
        public bool gravaOsAtendimentos([FromBody]OSAtendimentos osAtendimento, bool notificaVendedor = false)
        {
            return new OSOrdemServico().gravaAtendimentoOs(osAtendimento, notificaVendedor);
        }

        [HttpPost, Authorize, Route("api/OsAtendimentos/GravarTodos")]
        public List<long> gravaAllOsAtendimentos([FromBody]List<OSAtendimentos> ossAtendimentos, bool supervisor = false)
        {
            try
            {
                var planilhas = new List<long>();

                ossAtendimentos.ForEach(atendimento =>
                {
                    var isDeslocamento = atendimento.tipoAtendimento == "D";
                    // Displacement visits ('D'), and every item when supervisor is true, are saved
                    // as plain visits; every other item goes through GravaFechamento.
                    if (!isDeslocamento && !supervisor)
                    {
                        var resultado = OSOrdemServico.GravaFechamento(atendimento, atendimento.codCausa, false, false, false);
                        // Success is recognised only by this text appearing in the returned
                        // message.
                        if (resultado.Contains("OS gravada com sucesso"))
                            planilhas.Add(atendimento.planilha);
                    }
                    else
                    {
                        var resultado = new OSOrdemServico().gravaAtendimentoOs(atendimento, false);
                        if (resultado == true)
                            planilhas.Add(atendimento.planilha);
                    }

                });

                // Example: if three items are posted and the second one's save reports failure,
                // the first and third planilha come back. An exception in any item instead aborts
                // the loop and the whole call fails.
                return planilhas;
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception("OsAtendimentosControoller(gravaOsAtendimentos) => " + e.Message);
            }

        }
    }
}
