/*
 * Exposes the Horus service-order endpoints under api/horus routes, and each one requires the
 * caller to be in the Horus role. Every action takes the same path. It checks its required inputs
 * and answers 403 Forbidden with a Portuguese message when one is missing. It then hands the rest
 * to a static method on OrdemServico, Endereco, EventosOs or HorusPontosPosicao and wraps the
 * result in a 200 response. Any exception becomes a 500 whose body is the exception message, and
 * only some actions write it to LogHandler first. The controller keeps no state between requests.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Web.Http;
using WebApiServiceMobile.Exceptions;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models;
using WebApiServiceMobile.Models.V2;
using WebApiServiceMobile.Models.V2.HorusModels;

namespace WebApiServiceMobile.Controllers
{
    using OrdemServico = WebApiServiceMobile.Models.V2.HorusModels.OrdemServico;

    public class HorusOsController : ApiController
    {
        /// <summary>
        /// Query-string action that returns clients with service orders, filtered by a unit code
        /// and a registration type.
        /// </summary>
        [Authorize(Roles = "Horus")]
        [Route("api/horus/listar-clientes-os")]
        [HttpGet]
        public HttpResponseMessage BuscarClientes(int unidade, string tipoCadastro, int pagina = 1, int tamanhoPagina = 10)
        {
            try
            {
                var listaUnidades = unidade;

                // A unit code of 0 counts as no unit given and is rejected with 403 before any
                // query runs.
                if (listaUnidades == 0)
                    return Request.CreateResponse(HttpStatusCode.Forbidden, "É obrigatório o envio da lista de unidades para realização do filtro");

                // A null, empty or whitespace-only tipoCadastro such as "  " is rejected the same
                // way.
                if (string.IsNullOrWhiteSpace(tipoCadastro))
                    return Request.CreateResponse(HttpStatusCode.Forbidden, "É obrigatório o envio do tipo do cadastro para realização do filtro");

                var result = OrdemServico.BuscarClientesOs(unidade, tipoCadastro);

                return Request.CreateResponse(HttpStatusCode.OK, result);
            }
            catch (Exception e)
            {
                // In this synchronous action GetCurrentMethod reports the action itself, so a
                // failure is logged as BuscarClientes in HorusOsController along with the
                // exception message.
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                // The exception message itself becomes the body of the 500 response.
                return Request.CreateResponse(HttpStatusCode.InternalServerError, e.Message);
            }
        }

        /// <summary>
        /// Returns the registered addresses of one client, identified by its long client code.
        /// </summary>
        [Authorize(Roles = "Horus")]
        [Route("api/horus/listar-enderecos-cliente")]
        [HttpGet]
        public HttpResponseMessage BuscarEnderecosCliente(long codigoCliente)
        {
            try
            {
                // Client code 0 counts as absent and yields 403 without querying.
                if (codigoCliente == 0)
                    return Request.CreateResponse(HttpStatusCode.Forbidden, "É obrigatório o envio do código do cliente para realização do filtro");

                var listaRetorno = Models.V2.HorusModels.Endereco.BuscarEnderecosCliente(codigoCliente);

                return Request.CreateResponse(HttpStatusCode.OK, listaRetorno);
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, e.Message);
            }
        }

        /// <summary>
        /// POST action whose filter object is bound from the JSON request body.
        /// </summary>
        [Authorize(Roles = "Horus")]
        [Route("api/horus/listar-oss")]
        [HttpPost]
        public HttpResponseMessage BuscarOSs([FromBody] OrdemServico.BuscarOSsParams buscarOSsParams)
        {
            try
            {
                // Only a null unidades list is rejected here, so an empty list still reaches
                // OrdemServico.BuscarOSs.
                if (buscarOSsParams.unidades == null)
                    return Request.CreateResponse(HttpStatusCode.Forbidden, "É obrigatório o envio da lista de unidades para realização do filtro");

                var retorno = OrdemServico.BuscarOSs(buscarOSsParams);

                return Request.CreateResponse(HttpStatusCode.OK, retorno);
            }
            catch (Exception e)
            {
                // This catch writes no log and sends the message straight back as a 500.
                return Request.CreateResponse(HttpStatusCode.InternalServerError, e.Message);
            }
        }

        /// <summary>
        /// Same shape as BuscarOSs, with the route-specific filter type and query.
        /// </summary>
        [Authorize(Roles = "Horus")]
        [Route("api/horus/listar-oss-rota")]
        [HttpPost]
        public HttpResponseMessage BuscarOSsRota([FromBody] OrdemServico.BuscarOSsRotaParams buscarOSsRotaParams)
        {
            try
            {
                if (buscarOSsRotaParams.unidades == null)
                    return Request.CreateResponse(HttpStatusCode.Forbidden, "É obrigatório o envio da lista de unidades para realização do filtro");

                var retorno = OrdemServico.BuscarOSsRota(buscarOSsRotaParams);

                return Request.CreateResponse(HttpStatusCode.OK, retorno);
            }
            catch (Exception e)
            {
                return Request.CreateResponse(HttpStatusCode.InternalServerError, e.Message);
            }
        }

        /// <summary>
        /// Searches products for use on a service order within one unit and company;
        /// produtoPesquisado is an empty string when omitted.
        /// </summary>
        [Authorize(Roles = "Horus")]
        [Route("api/horus/listar-produtos-os")]
        [HttpGet]
        public HttpResponseMessage BuscarProdutosOs(int codigoUnidade, int codigoEmpresa, string produtoPesquisado = "", int pagina = 1, int tamanhoPagina = 10)
        {
            try
            {
                // Both codigoUnidade and codigoEmpresa must be non-zero, and each zero value
                // returns 403 on its own check.
                if (codigoUnidade == 0)
                    return Request.CreateResponse(HttpStatusCode.Forbidden, "É obrigatório o envio da unidade para realização do filtro");


                if (codigoEmpresa == 0)
                    return Request.CreateResponse(HttpStatusCode.Forbidden, "É obrigatório o envio da unidade para realização do filtro");

                var result = OrdemServico.BuscarProdutosParaOs(codigoUnidade, codigoEmpresa, produtoPesquisado);
                return Request.CreateResponse(HttpStatusCode.OK, result);
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, e.Message);
            }
        }

        /// <summary>
        /// There is no input check, so any codigoInterno, including 0, is passed to
        /// OrdemServico.BuscarDetalhesOs as given.
        /// </summary>
        [Authorize(Roles = "Horus")]
        [Route("api/horus/detalhes-os")]
        [HttpGet]
        public HttpResponseMessage BuscarDetalhesOs(int codigoInterno)
        {
            try
            {
                var retorno = OrdemServico.BuscarDetalhesOs(codigoInterno);

                return Request.CreateResponse(HttpStatusCode.OK, retorno);
            }
            catch (Exception e)
            {
                return Request.CreateResponse(HttpStatusCode.InternalServerError, e.Message);
            }
        }

        /// <summary>
        /// Returns the event timeline of a service order, keyed by planilhaOs and read through
        /// EventosOs.
        /// </summary>
        [Authorize(Roles = "Horus")]
        [Route("api/horus/timeline-os")]
        [HttpGet]
        public HttpResponseMessage BuscarTimelineOS(int planilhaOs)
        {
            try
            {
                var retorno = EventosOs.BuscarTimelineOS(planilhaOs);

                return Request.CreateResponse(HttpStatusCode.OK, retorno);
            }
            catch (Exception e)
            {
                return Request.CreateResponse(HttpStatusCode.InternalServerError, e.Message);
            }
        }

        [Authorize(Roles = "Horus")]
        [Route("api/horus/listar-oss-em-atendimento")]
        [HttpPost]
        public HttpResponseMessage BuscarOSsEmAtendimento([FromBody] OrdemServico.BuscarOSsEmAtendimentoParams buscarOSsEmAtendimentoParams)
        {
            try
            {
                // Here an empty unidades list is rejected as well as a null one, so Count == 0
                // also gives 403.
                if (buscarOSsEmAtendimentoParams.unidades == null || buscarOSsEmAtendimentoParams.unidades.Count == 0)
                    return Request.CreateResponse(HttpStatusCode.Forbidden, "É obrigatório o envio da lista de unidades para realização do filtro");

                var retorno = OrdemServico.BuscarOSsEmAtendimento(buscarOSsEmAtendimentoParams);

                return Request.CreateResponse(HttpStatusCode.OK, retorno);
            }
            catch (Exception e)
            {
                return Request.CreateResponse(HttpStatusCode.InternalServerError, e.Message);
            }
        }

        /// <summary>
        /// Map listing, whose input rules are checked in HorusPontosPosicao rather than in this
        /// controller.
        /// </summary>
        [Authorize(Roles = "Horus")]
        [Route("api/horus/listar-oss-mapa")]
        [HttpPost]
        public HttpResponseMessage BuscarOSsMapa([FromBody] BuscarOSsMapaParams buscarOSsMapa)
        {
            try
            {
                // Must run before BuscarOSsMapa; a broken rule is reported by throwing
                // InvalidRuleException, which stops the query from running.
                HorusPontosPosicao.BuscarOSsMapaValidation(buscarOSsMapa);

                var listaRetorno = HorusPontosPosicao.BuscarOSsMapa(buscarOSsMapa);

                return Request.CreateResponse(HttpStatusCode.OK, listaRetorno);
            }
            catch (InvalidRuleException irex)
            {
                // This catch sits above the general Exception catch so that validation failures
                // come back as 403 with their message instead of as logged 500s.
                return Request.CreateResponse(HttpStatusCode.Forbidden, irex.Message);
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, e.Message);
            }
        }
    }
}
