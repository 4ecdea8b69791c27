/*
 * Exposes the route-planning operations for the Horus role as Web API actions. Each action passes
 * its input to a static HorusRoteirizacao method and wraps the result in an HttpResponseMessage.
 * Successful calls return the loaded or saved object with 200. Most failures are written to the
 * error log and returned as 500 carrying only the exception message. The actions with fixed
 * api/horus routes check the route's current state first: they refuse closed, cancelled or started
 * routes with 403, and map InvalidRuleException to 403 and NotFoundException to 404. AlterarRota
 * runs a fixed sequence of reads, validations and writes that reconciles a route's service orders
 * with the list the client sends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Web.Http;
using WebApiServiceMobile.Exceptions;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.V2;


namespace WebApiServiceMobile.Controllers
{
    /// <summary>
    /// Every action requires an authenticated caller in the Horus role, so the role check happens
    /// before any action body runs.
    /// </summary>
    public class HorusRoteirizacaoController : ApiController
    {
        /// <summary>
        /// Returns the route-planning data for one unit and company. codUnidade arrives as text and
        /// is converted here: null becomes 0, and text such as "12a" makes Convert.ToInt32 throw a
        /// FormatException that ends in the 500 response.
        /// </summary>
        [Authorize(Roles = "Horus")]
        [HttpGet]
        public HttpResponseMessage RetornaDadosRoteirizacao(string codUnidade, string codEmpresa)
        {
            try
            {
                DadosRoteirizacao dadosRoteirizacao = HorusRoteirizacao.ListaDadosRoteirizacao(Convert.ToInt32(codUnidade), codEmpresa);
                return Request.CreateResponse(HttpStatusCode.OK, dadosRoteirizacao);
            }
            catch (Exception ex)
            {
                // This catch returns the message without writing an error log entry.
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        /// <summary>
        /// Reads the OS filter from the request body and returns whatever list ListaOSsFiltro
        /// produces, with 200 even when that list is empty.
        /// </summary>
        [Authorize(Roles = "Horus")]
        [HttpPost]
        public HttpResponseMessage RetornaOSsFiltros([FromBody] FiltroOSs filtroOSs)
        {
            try
            {
                List<OSs> lstOSs = HorusRoteirizacao.ListaOSsFiltro(filtroOSs);
                return Request.CreateResponse(HttpStatusCode.OK, lstOSs);
            }
            catch (Exception ex)
            {
                // Logs the action name, the message and the declaring class name, all obtained
                // through reflection; every catch below uses the same call.
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        /// <summary>
        /// Counting variant of the route filter, bound to its own fixed path so that it stays
        /// distinct from the list overload of the same name below.
        /// </summary>
        [Authorize(Roles = "Horus")]
        [HttpPost]
        [Route("api/HorusRoteirizacao/QuantidadeRotas")]
        public HttpResponseMessage RetornaRotasFiltros([FromBody] FiltroRota filtroRota)
        {
            try
            {
                var qtdRotas = HorusRoteirizacao.QuantidadeRotas(filtroRota);
                // Wrapping the count in an anonymous object serializes it as a body with a single
                // qtdRotas property rather than as a bare number.
                return Request.CreateResponse(HttpStatusCode.OK, new { qtdRotas });
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        /// <summary>
        /// Takes the same filter body as the counting action but returns the routes themselves,
        /// passing quantidadeItems and numeroPagina to ListaRotasFiltro; when the caller omits
        /// them, 0 and -1 are forwarded.
        /// </summary>
        [Authorize(Roles = "Horus")]
        [HttpPost]
        public HttpResponseMessage RetornaRotasFiltros([FromBody] FiltroRota filtroRota, bool isRota, int quantidadeItems = 0, int numeroPagina = -1)
        {
            try
            {
                List<Rota> lstOSs = HorusRoteirizacao.ListaRotasFiltro(filtroRota, quantidadeItems, numeroPagina);
                return Request.CreateResponse(HttpStatusCode.OK, lstOSs);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        /// <summary>
        /// Lists basic route data for a set of units.
        /// </summary>
        [Authorize(Roles = "Horus")]
        [HttpPost]
        [Route("api/horus/lista-rotas")]
        public HttpResponseMessage BuscarRotas([FromBody] BuscarRotasParams buscarRotasParams)
        {
            try
            {
                // A missing or empty unidades list is refused with 403 before any lookup, so
                // BuscarRotas only runs with at least one unit; a null body makes this access
                // throw, which ends in the 500 response.
                if (buscarRotasParams.unidades == null || buscarRotasParams.unidades.Count() == 0)
                    return Request.CreateResponse(HttpStatusCode.Forbidden, "É obrigatório o envio da lista de unidades para realização do filtro");
                List<RotaBasicaV2> lstRotasBasica = HorusRoteirizacao.BuscarRotas(buscarRotasParams);
                return Request.CreateResponse(HttpStatusCode.OK, lstRotasBasica);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        /// <summary>
        /// Loads the complete route for an integer code. Unlike BuscarRota below, it applies no
        /// status check and has no separate not-found handling.
        /// </summary>
        [Authorize(Roles = "Horus")]
        [HttpGet]
        public HttpResponseMessage RetornaRotaCompleta(int codRota)
        {
            try
            {
                Rota rota = HorusRoteirizacao.BuscaRotaCompleta(codRota);
                return Request.CreateResponse(HttpStatusCode.OK, rota);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        /// <summary>
        /// Returns the details of one route, looked up by a long code.
        /// </summary>
        [Authorize(Roles = "Horus")]
        [HttpGet]
        [Route("api/horus/detalhes-rota")]
        public HttpResponseMessage BuscarRota(long codigoRota)
        {
            try
            {
                var rota = HorusRoteirizacao.BuscarRota(codigoRota);
                // A cancelled route is refused with 403 even though it was found. The comparison
                // is exact and case-sensitive, so only the status text "Cancelada" triggers it.
                if (rota.status.Equals("Cancelada"))
                {
                    return Request.CreateResponse(HttpStatusCode.Forbidden, $"Não é possível obter os detalhes da a rota {rota.descricao}, devido a rota já ter sido Cancelada");
                }
                return Request.CreateResponse(HttpStatusCode.OK, rota);
            }
            catch (NotFoundException ex)
            {
                // A NotFoundException from the lookup becomes 404 and is not logged. This catch
                // sits before the general one, as C# requires for a derived exception type.
                return Request.CreateResponse(HttpStatusCode.NotFound, ex.Message);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        /// <summary>
        /// Saves the route from the body through SalvaRoteirizacaoOs, with usuario taken from the
        /// query string, and returns the route that call gives back.
        /// </summary>
        [Authorize(Roles = "Horus")]
        [HttpPut]
        public HttpResponseMessage SalvaRota([FromBody] Rota objRota, string usuario)
        {
            try
            {
                Rota rota = HorusRoteirizacao.SalvaRoteirizacaoOs(objRota, usuario);
                return Request.CreateResponse(HttpStatusCode.OK, rota);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        /// <summary>
        /// Changes the route status through AtualizaStatusRoteirizacaoOs, forwarding the body
        /// route, usuario and isEncerradaHorus, and returns the route that call gives back.
        /// </summary>
        [Authorize(Roles = "Horus")]
        [HttpPost]
        public HttpResponseMessage AtualizaStatusRota(bool update, bool isEncerradaHorus, string usuario, [FromBody] Rota objRota)
        {
            try
            {
                Rota rota = HorusRoteirizacao.AtualizaStatusRoteirizacaoOs(objRota, usuario, isEncerradaHorus);
                return Request.CreateResponse(HttpStatusCode.OK, rota);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        /// <summary>
        /// DELETE action that reads the route from the request body and passes cancelaRota and
        /// motivoCancelamento from the query string on to RemoveRoteirizacaoOs.
        /// </summary>
        [Authorize(Roles = "Horus")]
        [HttpDelete]
        public HttpResponseMessage RemoveRota([FromBody] Rota objRota, string usuario, bool cancelaRota, string motivoCancelamento)
        {
            try
            {
                Rota rota = HorusRoteirizacao.RemoveRoteirizacaoOs(objRota, usuario, cancelaRota, motivoCancelamento);
                return Request.CreateResponse(HttpStatusCode.OK, rota);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        /// <summary>
        /// Cancels a route. Each refusal is a 403 whose message names the route by descricao, and
        /// CancelarRota is called only after both state checks pass.
        /// </summary>
        [Authorize(Roles = "Horus")]
        [Route("api/horus/cancelar-rota")]
        [HttpDelete]
        public HttpResponseMessage CancelarRota([FromBody] CancelarRotaParams cancelarRotaParams)
        {
            try
            {
                var rota = HorusRoteirizacao.BuscarRotaBasica(cancelarRotaParams.codigoRota);
                // Exact match against both closed statuses: a route whose status is "Encerrada" or
                // "Encerrada Mobile" can no longer be cancelled.
                if (new[] { "Encerrada", "Encerrada Mobile" }.Contains(rota.status))
                    return Request.CreateResponse(HttpStatusCode.Forbidden, $"Não é possível cancelar a rota {rota.descricao}, devido a rota já ter sido Encerrada");

                // Example: a route with three OSs, one of which has atendidaRoteirizacao set, is
                // refused as already started even if the other two are untouched.
                var oss = HorusRoteirizacao.BuscarOSsRota(cancelarRotaParams.codigoRota);
                if (oss.Exists(osRota => osRota.atendidaRoteirizacao))
                    return Request.CreateResponse(HttpStatusCode.Forbidden, $"Não é possível cancelar a rota {rota.descricao}, devido a rota já ter sido Iniciada");

                // A false result from CancelarRota is reported as 403 with a retry message rather
                // than as a server error.
                if (!HorusRoteirizacao.CancelarRota(rota, cancelarRotaParams.motivo, cancelarRotaParams.usuario))
                    return Request.CreateResponse(HttpStatusCode.Forbidden, $"Não foi possível cancelar a rota {rota.descricao}, tente novamente e caso o problema persista contate o suporte");

                return Request.CreateResponse(HttpStatusCode.OK, $"Rota cancelada com sucesso");
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        /// <summary>
        /// Creates a route. CriarRotaValidation runs first and signals a broken rule by throwing
        /// InvalidRuleException, so GravarNovaRoteirizacaoOS is reached only with parameters that
        /// passed validation.
        /// </summary>
        [Authorize(Roles = "Horus")]
        [Route("api/horus/criar-rota")]
        [HttpPost]
        public HttpResponseMessage CriarRota([FromBody] CriarRotaParams criarRotaParams)
        {
            try
            {
                HorusRoteirizacao.CriarRotaValidation(criarRotaParams);
                var codigoRota = HorusRoteirizacao.GravarNovaRoteirizacaoOS(criarRotaParams);

                // The new route code is returned as text through ToString, not as a number.
                return Request.CreateResponse(HttpStatusCode.OK, codigoRota.ToString());
            }
            catch (InvalidRuleException ex)
            {
                // Rule violations become 403 with the validation message and are not logged,
                // unlike the unexpected errors handled below.
                return Request.CreateResponse(HttpStatusCode.Forbidden, ex.Message);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        /// <summary>
        /// Closes a route through PATCH.
        /// </summary>
        [Authorize(Roles = "Horus")]
        [Route("api/horus/encerrar-rota")]
        [HttpPatch]
        public HttpResponseMessage EncerrarRota([FromBody] EncerrarRotaParams encerrarRotaParams)
        {
            try
            {
                var rota = HorusRoteirizacao.BuscarRotaBasica(encerrarRotaParams.codigoRota);
                // Uses the same closed-status test as cancelling: a route already in "Encerrada"
                // or "Encerrada Mobile" is refused with 403 instead of being closed again.
                if (new[] { "Encerrada", "Encerrada Mobile" }.Contains(rota.status))
                    return Request.CreateResponse(HttpStatusCode.Forbidden, $"A rota {rota.descricao} já foi Encerrada");

                // A false result from EncerrarRota is reported as no route found for the code,
                // with 403 rather than 404.
                if (!HorusRoteirizacao.EncerrarRota(encerrarRotaParams.codigoRota, rota.descricao, encerrarRotaParams.usuario))
                    return Request.CreateResponse(HttpStatusCode.Forbidden, $"Nenhum rota foi encontrado com o código {encerrarRotaParams.codigoRota}, verifique e tente novamente");

                return Request.CreateResponse(HttpStatusCode.OK, $"Rota encerrada com sucesso");
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        /// <summary>
        /// Reconciles a route's OS list with the list in the body, then saves the remaining route
        /// fields.
        /// </summary>
        [Authorize(Roles = "Horus")]
        [Route("api/horus/alterar-rota")]
        [HttpPut]
        public HttpResponseMessage AlterarRota([FromBody] AlterarOsRotaParams alterarOsRotaParams)
        {
            try
            {
                // The stored route is loaded first because AlterarRotaOSsValidation checks the
                // request against it, and the removal set below is computed from its oss.
                var rota = HorusRoteirizacao.BuscarRota(alterarOsRotaParams.codigoRota);
                HorusRoteirizacao.AlterarRotaValidation(alterarOsRotaParams);
                HorusRoteirizacao.AlterarRotaOSsValidation(alterarOsRotaParams, rota);

                // This projection and the removal query are lazy LINQ queries. Each is evaluated
                // at Count() and again every time it is enumerated afterwards, and codigosOSs is
                // re-run for each Contains test.
                var codigosOSs = alterarOsRotaParams.oss.Select(osRoute => osRoute.codigoOs);
                // An OS on the route is unlinked only if the request omits it, its status is "A"
                // and it is not atendida. Example: for route OSs 10 (A, not attended), 11 (A,
                // attended) and 12 (A, not attended), a request listing only 12 gives a removal
                // set of just 10; 11 stays because it was attended.
                var codigosOSsRemover = rota.oss.Where(osRoute => !codigosOSs.Contains(osRoute.os.codigo) && osRoute.os.status.Equals("A") && !osRoute.atendida).Select(osRoute => osRoute.os.codigo);

                // Request entries whose codigo is 0 are treated as new links; they are
                // materialized with ToList and written by GravarOSRota.
                var newOssRotas = alterarOsRotaParams.oss.Where(os => os.codigo.Equals(0));
                if (newOssRotas.Count() > 0)
                {
                    HorusRoteirizacao.GravarOSRota(alterarOsRotaParams.codigoRota, rota.descricao, alterarOsRotaParams.usuario, newOssRotas.ToList());
                }
                if (codigosOSsRemover.Count() > 0)
                {
                    HorusRoteirizacao.RemoveVinculoOSsRota(alterarOsRotaParams.codigoRota, rota.descricao, alterarOsRotaParams.usuario, codigosOSsRemover);
                }

                // Reordering runs after the adds and removals and receives the full request list,
                // including the entries just added.
                HorusRoteirizacao.AlterarOrdemOsRota(alterarOsRotaParams.codigoRota, alterarOsRotaParams.oss);

                // The route's own fields are saved last, once the OS links and their order are
                // written.
                HorusRoteirizacao.AtualizaRota(alterarOsRotaParams);
                // The success text names the route by its numeric code, not by its descricao.
                return Request.CreateResponse(HttpStatusCode.OK, $"A rota {alterarOsRotaParams.codigoRota} foi atualizada com sucesso");
            }
            catch (InvalidRuleException ex)
            {
                // Exceptions of this type thrown by the two validation calls arise before any
                // write, so a refused request leaves the route unchanged.
                return Request.CreateResponse(HttpStatusCode.Forbidden, ex.Message);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }
    }
}
