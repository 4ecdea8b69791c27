/*
 * Exposes service-order endpoints over ASP.NET Web API for technicians, supervisors and the client
 * portal. Each action passes its parameters to an order model (OSOrdemServico, OrdemServico,
 * ObservacaoInternaOS or NotificacaoAtendimentoSupervisor) and returns that model's result. The
 * controller keeps no state between calls. Most write and portal actions wrap the call in
 * try/catch and answer 500 with the exception message, and most of those first log the failure
 * through LogHandler under method and class names read by reflection. The plain list actions let
 * exceptions reach the framework. Opening an order from the portal must first pass delinquency and
 * billing checks taken from the unit's configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Web.Http;
using MyApp;
using Newtonsoft.Json;
using WebApiServiceMobile.Dtos.Results.Rastreadores;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models;
using WebApiServiceMobile.Models.V2;
using static WebApiServiceMobile.Models.OSOrdemServico;
using static WebApiServiceMobile.Models.PortalConfig;

namespace WebApiServiceMobile.Controllers
{
    public class OSController : ApiController
    {
        /// <summary>
        /// Web API picks this Get over the other overload when the query carries codGetec and
        /// status; any authenticated user may call it.
        /// </summary>
        [HttpGet, Authorize]
        public List<OSOrdemServico> Get(long codGetec, string status)
        {
            return new OSOrdemServico().ListaOrdensSupervisor(codGetec, status);
        }

        /// <summary>
        /// Service role only. When the query omits paginacao it arrives as -1 and is forwarded
        /// unchanged to ListaOrdensPendentes, together with a fixed 0.
        /// </summary>
        [HttpGet, Authorize(Roles = "Service")]
        public List<OSOrdemServico> Get(long codTecnico, int paginacao = -1)
        {
            var oss = OSOrdemServico.ListaOrdensPendentes(codTecnico, 0, paginacao);
            return oss;
        }       

        /// <summary>
        /// Has its own route, so it doesn't compete with the Get overloads; the count from
        /// CalcularQuantidadeOS is returned as a bare integer.
        /// </summary>
        [HttpGet, Authorize(Roles = "Service"), Route("api/Os/Quantidade")]
        public int quantidadeOS(long codTecnico)
        {
            return OSOrdemServico.CalcularQuantidadeOS(codTecnico);
        }

        /// <summary>
        /// The cause and solution come from the posted body, while the three flags come from the
        /// query string; the WhatsApp flag defaults to false.
        /// </summary>
        [HttpPost, Authorize]
        public HttpResponseMessage gravarOrdemServico([FromBody] OSAtendimentos atendimento, bool encerrarOS, bool encerraSemAtendimento, bool enviaCriticaWhatsapp = false)
        {
            try
            {
                var result = OSOrdemServico.GravaFechamento(atendimento, atendimento.codCausa, atendimento.codSolucao, encerrarOS, encerraSemAtendimento, enviaCriticaWhatsapp);
                // result is serialized to JSON text here, and that string then goes through
                // content negotiation, so the client receives a string value holding the JSON
                // rather than a JSON object.
                var response = Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(result));
                return response;

            }
            catch (Exception e)
            {
                // The failure is logged under the action and controller names, then the raw
                // exception message is sent back with 500.
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                var response = Request.CreateResponse(HttpStatusCode.InternalServerError, e.Message);
                return response;
            }
        }

        /// <summary>
        /// Obsolete two-flag form that Web API selects when the query carries only encerrarOS; it
        /// follows the same path as the overload above, with encerraSemAtendimento and
        /// enviaCriticaWhatsapp both false.
        /// </summary>
        [HttpPost, Authorize]
        [Obsolete]
        public HttpResponseMessage gravarOrdemServico([FromBody] OSAtendimentos atendimento, bool encerrarOS)
        {
            try
            {
                var result = OSOrdemServico.GravaFechamento(atendimento, atendimento.codCausa, atendimento.codSolucao, encerrarOS, false, false);
                var response = Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(result));
                return response;

            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                var response = Request.CreateResponse(HttpStatusCode.InternalServerError, e.Message);
                return response;
            }
        }

        [HttpGet, Authorize]
        public List<OSOrdemServico> GetUltimasOss(int codCliente)
        {
            return new OSOrdemServico().ListaUltimasOrdensCliente(codCliente);
        }

        //Listar ordem de serviço de clientes 
        [Authorize(Roles = "Portal")]
        public OrdemServico.OsResult GetOsCliente(int codigoCliente, int codigoUnidade, DateTime? dataInicial = null, DateTime? dataFinal = null)
        {
            // Null dates are forwarded as they are, so the period is left to BuscaInformacoesOS.
            var listaOss = new OrdemServico().BuscaInformacoesOS(codigoCliente, codigoUnidade, dataInicial, dataFinal);
            return listaOss;
        }

        #region Ordem de Serviço - Portal do Clientes
        //Finalidae: Buscar as OS's do cliente que esta acessando o portal do cliente
        [Authorize(Roles = "Portal"), Route("api/portal/lista-oss")]
        public HttpResponseMessage GetListaOsCliente(int codigoCliente, int codigoUnidade, DateTime dataInicial, DateTime dataFinal, string situacao = "todas")
        {
            try
            {
                //Validação do parametro de filtro por situação
                if (!new[] { "em aberto", "fechadas", "todas" }.Contains(situacao.ToLower()))
                    return Request.CreateResponse(HttpStatusCode.Forbidden, "Situação inválida, deve ser informado o status 'Todas', 'Fechadas' ou 'Em Aberto'");

                var lstOss = new OrdemServico().BuscarInformacoesOS(codigoCliente, codigoUnidade, situacao, dataInicial, dataFinal);
                return Request.CreateResponse(HttpStatusCode.OK, lstOss);
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, e.Message);
            }
        }
        #endregion

        //Cadastrar nova ordem de serviço de clientes
        [Authorize(Roles = "Portal")]
        public HttpResponseMessage PostGravarOS(OrdemServico objOS)
        {
            try
            {
                #region Validação para não liberar o cliente a abrir OS caso o mesmo esteja com as faturas vencidas
                //Buscar configurações liberação para clientes inadimplentes;
                var configuracoesAbrirOs = BuscarConfiguracoesInadimplencia(objOS.codigoUnidade);

                //Buscar Numero Dias Cliente Inadimplente
                var totalDiasInadimplente = Cliente.TotalDiasInadimplente(objOS.cliente);
                // Blocks only when the unit asks for release of delinquent clients and the overdue
                // days exceed the limit. With limiteDiasInadimplente 10, a client 10 days overdue
                // passes and one 11 days overdue gets 403.
                if (configuracoesAbrirOs.pedeLiberacaoInadimplente && totalDiasInadimplente > configuracoesAbrirOs.limiteDiasInadimplente)
                    return Request.CreateResponse(HttpStatusCode.Forbidden, "Não foi possível abrir a Ordem de Serviço. Por favor, entre em contato com o financeiro.");
                #endregion

                #region Validação para não liberar o cliente a abrir OS caso o mesmo esteja com o faturamento inativo no portal
                bool faturamentoAtivoCliente = Cliente.ConsultaStatusFaturamento(objOS.cliente);
                var configuracoesOsPortal = BuscarConfiguracoesOrdemServico(objOS.codigoUnidade);
                // Blocks when billing is inactive and the unit's portal settings don't allow
                // opening without billing; an active billing status passes whatever the setting
                // is.
                if (!faturamentoAtivoCliente && !configuracoesOsPortal.abrirOsSemFaturamento)
                    return Request.CreateResponse(HttpStatusCode.Forbidden, "Não é possível abrir a Ordem de Serviço devido o seu faturamento não estar ativo. Por favor, entre em contato com o financeiro");
                #endregion

                // The origin is set only after both checks pass, so a rejected request saves
                // nothing.
                objOS.origemOS = "cliente";

                OrdemServico.GravarOs(objOS);

                // ordem is read after GravarOs, so the response carries whatever value the save
                // left on the object.
                return Request.CreateResponse(HttpStatusCode.OK, objOS.ordem);
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, e.Message);
            }
        }

        [HttpGet, Authorize]
        public List<TextOs> GetTextPreCadastrado(int unidade)
        {
            return new OSOrdemServico().listaTextoPreCasdastrado(unidade);
        }

        #region Observação Interna - OS

        /// <summary>
        /// codInterno comes from the query and is passed once for the whole posted list.
        /// </summary>
        [HttpPost, Authorize]
        public HttpResponseMessage SalvarObservacaoInternaOs([FromBody] List<ObservacaoInternaOS> observacoesInterna, int codInterno)
        {
            try
            {
                new ObservacaoInternaOS().salvarInformacoes(observacoesInterna, codInterno);
                return Request.CreateResponse(HttpStatusCode.OK, true);

            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, e.Message);
            }
        }

        [HttpPost, Authorize, Route("api/Os/ObservacaoInternaOS")]
        public HttpResponseMessage SalvarAllObservacaoInternaOs([FromBody] List<Object> observacoesInternas)
        {
            try
            {
                // The list is interpolated through its ToString, so the alert line records that
                // the call happened rather than the individual items.
                LogHandler.WriteAlertLog($"SalvarAllObservacaoInternaOs({observacoesInternas})", "OS");
                
                // The items stay untyped objects here; reading them is left to
                // gravarTodasObservacaoInterna, whose return value is sent back with 200.
                var response = new ObservacaoInternaOS().gravarTodasObservacaoInterna(observacoesInternas);
                return Request.CreateResponse(HttpStatusCode.OK, response);
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, e.Message);
            }
        }




        #endregion



        /// <summary>
        /// Overloaded by parameters: this form lists a seller's orders with filter and page, and
        /// the next one fetches a single record by codInterno.
        /// </summary>
        [HttpGet, Authorize]
        public List<NotificacaoAtendimentoSupervisor> buscarOSVendedor(long codVendedor, string filtro, int paginacao)
        {
            return NotificacaoAtendimentoSupervisor.buscarTodasOS(codVendedor, filtro, paginacao);
        }

        [HttpGet, Authorize]
        public NotificacaoAtendimentoSupervisor buscarOSVendedor(long codInterno)
        {
            return NotificacaoAtendimentoSupervisor.buscarOS(codInterno);
        }

        //Realiza a busca dos detalhes da OS no Portal do Cliente
        [HttpGet, Route("api/portal/dados-os")]
        public HttpResponseMessage BuscarDadosOs(string token)
        {
            try
            {
                // The action has no Authorize attribute; the order is located from the token
                // alone.
                var detalhesOs = OSOrdemServico.DetalharOrdemToken(token);
                var queryParameters = new System.Data.SqlClient.SqlParameter[]
                    { new System.Data.SqlClient.SqlParameter("@Uni_Codigo", detalhesOs.unidade) };
                // The unit's portal setting is read with a parameterized query and converted
                // through DefaultInt with 0 as the default; a limit of 0 turns the age check off.
                var limiteDiasVisualizarMensagem = AppExtensions.DefaultInt(Funcoes.Pesquisa("LimiteDiasVisualizaCritica", "ConfiguracoesPortal", queryParameters, false), 0);
                var totalDiasFechamentoOs = DateTime.Today - detalhesOs.dataFechamento;

                // Rejects only a closed order (dataFechamento not MinValue) when a limit is set
                // and more days have passed than allowed. With a limit of 30, an order closed 31
                // days ago gives 31 > 30 and 403, while one closed 30 days ago still returns its
                // details.
                if (!detalhesOs.dataFechamento.Equals(DateTime.MinValue) && !limiteDiasVisualizarMensagem.Equals(0) && totalDiasFechamentoOs.TotalDays > limiteDiasVisualizarMensagem)
                    return Request.CreateResponse(HttpStatusCode.Forbidden, "A data atual é superior a data limite para validação dos detalhes da OS.");

                return Request.CreateResponse(HttpStatusCode.OK, detalhesOs);
            }
            catch (Exception e)
            {
                // Unlike most actions here, this one and the tracker lookup below return the
                // message with 500 without writing it to the error log.
                return Request.CreateResponse(HttpStatusCode.InternalServerError, e.Message);
            }
        }

        [HttpGet, Authorize, Route("api/OS/get-chip-rastreador")]
        public async Task<HttpResponseMessage> GetChipRastreadorAsync(long codRastreador)
        {
            try
            {
                // The tracker lookup is awaited, so the request thread is not held while it runs.
                var rastreador = await OSOrdemServico.GetInformacoesRastreadorAsync(codRastreador);
                return Request.CreateResponse(HttpStatusCode.OK, rastreador);
            }
            catch (Exception e)
            {
                return Request.CreateResponse(HttpStatusCode.InternalServerError, e.Message);
            }
        }
    }
}
