/*
 * Authorized Web API controller for routes and the service orders attached to them. It filters
 * routes and loads each complete route, updates the status of one or many route/order pairs, and
 * lists the pending orders for a route's technician. Every action catches any exception, logs the
 * message with the method and class name, and returns 500 carrying that message.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Web.Http;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models;
using WebApiServiceMobile.Models.V2;

namespace WebApiServiceMobile.Controllers
{
    public class OSRoteirizacaoController : ApiController
    {
        [Authorize]
        [HttpPost]
        public HttpResponseMessage retornaRotasFiltros([FromBody] FiltroRota filtroRota)
        {
            try
            {
                List<Rota> dados = new List<Rota>();

                // Each route matched by the filter is loaded again in full by its codRota, which
                // costs one extra lookup per route. When the filter finds nothing, the response is
                // an empty list with 200.
                HorusRoteirizacao.ListaRotasFiltro(filtroRota, 0, -1)
                    .ForEach(element =>
                    {
                        dados.Add(HorusRoteirizacao.BuscaRotaCompleta(element.codRota));
                    });

                return Request.CreateResponse(HttpStatusCode.OK, dados);
            }
            catch (Exception ex)
            {
                // The method and type names come from reflection, so the log entries stay correct
                // if the action is renamed.
                LogHandler.WriteErrorLog(MethodInfo.GetCurrentMethod().Name, ex.Message, MethodInfo.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        [Authorize]
        [HttpPost]
        [Route("api/OSRoteirizacao/GravarTodos")]
        public HttpResponseMessage alteraStatusOSRota([FromBody] List<dynamic> ossRotas)
        {
            try
            {
                List<int> oss = new List<int>();

                // Items are handled one at a time in request order. If any item throws, the loop
                // stops and the action returns 500, but earlier items have already been passed to
                // AtualizaStatusRotaOs.
                ossRotas.ForEach(osRota =>
                {
                    // The item is turned into a string and parsed again so that codRota and codOs
                    // can be read as dynamic members.
                    dynamic conv = Newtonsoft.Json.JsonConvert.DeserializeObject(Convert.ToString(osRota));

                    HorusRoteirizacao.AtualizaStatusRotaOs(Convert.ToInt32(conv.codRota), Convert.ToInt32(conv.codOs));

                    // The response echoes the codOs of every processed item in request order,
                    // duplicates included.
                    oss.Add(Convert.ToInt32(conv.codOs));
                });

                return Request.CreateResponse(HttpStatusCode.OK, oss);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodInfo.GetCurrentMethod().Name, ex.Message, MethodInfo.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        [Authorize]
        [HttpPost]
        public HttpResponseMessage alteraStatusOSRota(int codRota, int codOS)
        {
            try
            {
                // Unlike the batch action, this returns whatever AtualizaStatusRotaOs yields
                // rather than the order code.
                var retorno = HorusRoteirizacao.AtualizaStatusRotaOs(codRota, codOS);

                return Request.CreateResponse(HttpStatusCode.OK, retorno);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodInfo.GetCurrentMethod().Name, ex.Message, MethodInfo.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        [Authorize]
        [HttpGet]
        public HttpResponseMessage retornaOSsCompletasRotas(int codRota)
        {
            try
            {
                // The technician is looked up first because ListaOrdensPendentes needs both the
                // technician and the route.
                var codTecnico = HorusRoteirizacao.BuscaTecnicoRota(codRota);

                var lst = OSOrdemServico.ListaOrdensPendentes(codTecnico, codRota, 0);

                return Request.CreateResponse(HttpStatusCode.OK, lst);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodInfo.GetCurrentMethod().Name, ex.Message, MethodInfo.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }


    }
}
