/*
 * Lists, creates, inactivates and updates SoWill zones for a client identified by IdCliente and
 * CodInternoChave, delegating each step to static methods on Zonas. Before calling the model,
 * every action writes an alert-log entry naming the identifier. On an exception it writes an
 * error-log entry with the message and identifier, then returns 500 with the message. Create and
 * update both call Zonas.CadastrarZona, but only create converts the incoming model and sets
 * default situacao and registro values first.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Web.Http;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.V2.SoWill;

namespace WebApiServiceMobile.Controllers
{
    public class SoWillZonasController : ApiController
    {
        [Route("api/soWill/listaZonas")]
        [HttpPost]
        public HttpResponseMessage ListarZonas([FromBody]WebApiServiceMobile.Models.V2.SoWill.SoWill.IdentificadorSoWill identificadorSoWill)
        {
            try
            {
                LogHandler.WriteAlertLog($"ListarZonas({identificadorSoWill.IdCliente} - {identificadorSoWill.CodInternoChave})", "SoWillZonasController");

                return Request.CreateResponse<List<Models.V2.SoWill.ZonaModel>>(HttpStatusCode.OK, Models.V2.SoWill.Zonas.ListarZonas(identificadorSoWill));
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, $"{ex.Message} - {identificadorSoWill.IdCliente} - {identificadorSoWill.CodInternoChave}", MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse<string>(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        [Route("api/soWill/cadastraZona")]
        [HttpPost]
        public HttpResponseMessage CadastrarZona([FromBody]Zonas.SoWillParam args)
        {
            // This preparation runs outside the try block. A failure while converting the model is
            // not logged here and reaches the client as the framework's own error response.
            var zonaModel = args.zona;
            // ConvertPropertiesFromModel is called on the incoming model with that same model as
            // its argument, and the result is the object passed to CadastrarZona.
            var zona = zonaModel.ConvertPropertiesFromModel(zonaModel);
            zona.situacao = "A";
            // Because registro is blanked before the call, the log lines below print it as empty
            // and show only the identifier.
            zona.registro = "";

            var identificadorSoWill = args.identificadorSoWill;
            try
            {
                LogHandler.WriteAlertLog($"CadastrarZona({zona.registro}{identificadorSoWill.IdCliente} - {identificadorSoWill.CodInternoChave})", "SoWillZonasController");

                return Request.CreateResponse(HttpStatusCode.OK, WebApiServiceMobile.Models.V2.SoWill.Zonas.CadastrarZona(zona, identificadorSoWill));
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, $"{ex.Message} - {zona.registro} {identificadorSoWill.IdCliente} - {identificadorSoWill.CodInternoChave}", MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse<string>(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        /// <summary>
        /// This is a DELETE with a [FromBody] payload, so the zone and identifier come from the
        /// request body rather than the URL. The zone is passed to InativarZona exactly as
        /// received.
        /// </summary>
        [Route("api/soWill/inativaZona")]
        [HttpDelete]
        public HttpResponseMessage InativarZona([FromBody]Zonas.SoWillParam args)
        {
            var zona = args.zona;

            var identificadorSoWill = args.identificadorSoWill;

            try
            {
                LogHandler.WriteAlertLog($"InativarZona({zona.registro}{identificadorSoWill.IdCliente} - {identificadorSoWill.CodInternoChave})", "SoWillZonasController");

                return Request.CreateResponse(HttpStatusCode.OK, WebApiServiceMobile.Models.V2.SoWill.Zonas.InativarZona(zona, identificadorSoWill));
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, $"{ex.Message} - {zona.registro}{identificadorSoWill.IdCliente} - {identificadorSoWill.CodInternoChave}", MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse<string>(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        [Route("api/soWill/atualizaZona")]
        [HttpPut]
        public HttpResponseMessage AtualizarZona([FromBody]Zonas.SoWillParam args)
        {
            var zona = args.zona;

            var identificadorSoWill = args.identificadorSoWill;
            try
            {
                LogHandler.WriteAlertLog($"AtualizarZona({zona.registro}{identificadorSoWill.IdCliente} - {identificadorSoWill.CodInternoChave})", "SoWillZonasController");

                // Like the create route, this goes to CadastrarZona, but it passes args.zona
                // unconverted and skips the situacao/registro defaults, so those values are
                // whatever the client sent.
                return Request.CreateResponse(HttpStatusCode.OK, WebApiServiceMobile.Models.V2.SoWill.Zonas.CadastrarZona(zona, identificadorSoWill));
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, $" {ex.Message} - {zona.registro}{identificadorSoWill.IdCliente} - {identificadorSoWill.CodInternoChave}", MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse<string>(HttpStatusCode.InternalServerError, ex.Message);
            }
        }
    }
}
