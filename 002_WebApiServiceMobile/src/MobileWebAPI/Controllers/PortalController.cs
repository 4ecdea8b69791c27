/*
 * Serves the customer portal's HTTP endpoints for unit lists, component versions, themes, portal
 * settings, social-media links, CSS variables, test emails and access-log queries. Each action
 * hands its work to static model or helper methods and wraps the result in a response. Most
 * actions catch every exception, log it through LogHandler and return 500 with the exception
 * message. Several GET actions accept a unit code of 0 and then look up the unit from the host the
 * request was sent to. The settings saves check the default company before writing anything and
 * answer 403 with a message if that check fails.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Web.Http;
using System.Collections.Generic;
using WebApiServiceMobile.Handlers;
using static System.String;
using static WebApiServiceMobile.Models.PortalConfig;

namespace MobileWebAPI.Controllers
{
    using Models = WebApiServiceMobile.Models;

    /// <summary>
    /// Roles are set per action with [Authorize]. GetUnits, GetVersaoPortal, GetTheme and
    /// GetLinksRedesSociais have no such attribute on the action itself.
    /// </summary>
    public class PortalController : ApiController
    {
        [Authorize(Roles = "Service")]
        public Models.Portal GetPortal()
        {
            try
            {

                return Models.Portal.retornaDados();
            }
            catch (Exception exc)
            {
                // Unlike the other actions, this one does not log or build a response. It rethrows
                // with a "GetPortal=>" prefix on the message and keeps the original exception as
                // InnerException.
                throw new Exception("GetPortal=>" + exc.Message, exc);
            }
        }

        [Route("api/portal/unidades")]
        [HttpGet]
        public HttpResponseMessage GetUnits(string usuario = "")
        {
            try
            {
                // An omitted usuario arrives as an empty string. The units found for it are then
                // filtered by the PORTAL_CLIENTE segment check, and only the units that pass are
                // returned.
                var listaUnidades = Models.V2.Unidade.BuscarUnidades(usuario);
                var listaUnidadesPortal = Models.V2.Unidade.ValidarUnidadesComSegmento(listaUnidades,
                    Models.V2.Unidade.SegmentoUnidade.PORTAL_CLIENTE);
                return Request.CreateResponse(HttpStatusCode.OK, listaUnidadesPortal);
            }
            catch (Exception exc)
            {
                // MethodBase.GetCurrentMethod() supplies the action and controller names for the
                // log entry. The client still receives the raw exception message with status 500.
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, exc.Message,
                    MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, exc.Message);
            }
        }

        [Route("api/versoes")]
        [HttpGet]
        public async Task<HttpResponseMessage> GetVersaoPortal()
        {
            try
            {
                // Uri.Authority is the host, plus the port when it is not the scheme default. It
                // is used as the external address that identifies the unit whose on-premises URL
                // is fetched next.
                string urlRetorno = Request.RequestUri.Authority;
                string urloPremises =
                    await Funcoes.RetornaUrlOnPremises(
                        Models.V2.Unidade.BuscarUnidadePorEnderecoExterno(urlRetorno));
                // The version lookups are awaited one after another, not in parallel, and only the
                // local Integra version is read synchronously. If any of them throws, the whole
                // call ends in the catch with 500.
                string versaoPortal = await Funcoes.RetornaVersaoPortalAtual();
                string versaoIntegraLocal = Funcoes.RetornaVersaoIntegraLocal();
                string versaoIntegraAtual = await Funcoes.RetornaVersaoIntegraAtual();
                string versaoOnPremisesAtual = await Funcoes.RetornaVersaoOnPremisesAtual();
                string versaoOnPremises = await Funcoes.RetornaVersaoOnPremisesLocal(urloPremises);
                // The response is an anonymous object whose property names come from the local
                // variables. It also echoes the resolved on-premises URL and the request
                // authority.
                return Request.CreateResponse(HttpStatusCode.OK,
                    new { versaoPortal, versaoIntegraLocal, versaoIntegraAtual, versaoOnPremisesAtual, versaoOnPremises, urloPremises, urlRetorno });
            }
            catch (Exception exc)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, exc.Message,
                    MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, exc.Message);
            }
        }

        [Route("api/portal/tema")]
        public HttpResponseMessage GetTheme(int codigoUnidade = 0)
        {
            try
            {
                // A code of 0, which is the default when the query omits it, means the unit is
                // resolved from the request host instead.
                if (codigoUnidade == 0)
                {
                    codigoUnidade =
                        Models.V2.Unidade.BuscarUnidadePorEnderecoExterno(Request.RequestUri.Authority);
                }

                var style = BuscarConfiguracoesTema(codigoUnidade);
                // A stored theme counts as present only when mainColor holds non-whitespace text.
                // Otherwise the code falls back to the unit's CSS variables.
                if (!String.IsNullOrWhiteSpace(style.mainColor))
                {

                    return Request.CreateResponse(HttpStatusCode.OK, style);

                }
                else
                {
                    // Only a failure inside BuscarVariaveisConfigCSS reaches this inner catch, and
                    // it still answers 200 with built-in colours. Failures in the unit lookup or
                    // in BuscarConfiguracoesTema reach the outer catch and return 500.
                    try
                    {
                        var styleGrafica = BuscarVariaveisConfigCSS(codigoUnidade);
                        return Request.CreateResponse(HttpStatusCode.OK, styleGrafica);
                    }
                    catch (Exception e)
                    {
                        // The fallback theme carries the resolved unit code, so the client gets a
                        // complete theme object even when nothing is stored.
                        var noConfig = new ConfiguracoesTemaV2
                        {
                            mainColor = "#5B2A8C",
                            menuColor = "#FFFFFF",
                            loginColor = "#FFFFFF",
                            buttonSave = "#F2B705",
                            fonte = "padrao",
                            loginFieldsLabelColor = "#FFFFFF",
                            loginFieldsValueColor = "#FFFFFF",
                            loginSocialMediasImgColor = "#FFFFFF",
                            codigoUnidade = codigoUnidade
                        };
                        return Request.CreateResponse(HttpStatusCode.OK, noConfig);
                    }
                }
            }
            catch (Exception exc)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, exc.Message,
                    MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, exc.Message);
            }
        }

        [Authorize(Roles = "Service, Portal")]
        [Route("api/portal/tema")]
        [HttpPost]
        public HttpResponseMessage SaveTheme([FromBody] ConfiguracoesTemaV2 style)
        {
            try
            {
                bool resp = false;
                // The update path runs first. Only if it returns false is
                // GravarPrimeiraConfiguracaoTema tried, and 403 is sent only when both report
                // false.
                resp = GravarConfiguracoesTema(style);
                if (!resp)
                {
                    resp = Models.PortalConfig.GravarPrimeiraConfiguracaoTema(style);
                }

                if (!resp)
                {
                    return Request.CreateResponse(HttpStatusCode.Forbidden, "Não foi possível gravar o tema.");
                }
                else
                {
                    return Request.CreateResponse(HttpStatusCode.OK, "O tema foi gravado com sucesso.");
                }

            }
            catch (Exception exc)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, exc.Message,
                    MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, exc.Message);
            }
        }

        [Authorize(Roles = "Service, Portal")]
        [Route("api/portal/configs")]
        [HttpGet]
        public HttpResponseMessage GetConfigs(int codUnidade)
        {
            try
            {
                var conf = Models.PortalConfig.RetornaConfiguracoesUnidade(codUnidade);
                return Request.CreateResponse(HttpStatusCode.OK, conf);
            }
            catch (Exception exc)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, exc.Message,
                    MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, exc.Message);
            }
        }

        [Authorize(Roles = "Service, Portal")]
        [Route("api/portal/config")]
        [HttpPut]
        public HttpResponseMessage SaveConfig([FromBody] Models.Portal.ConfiguracoesPortal config)
        {
            try
            {
                //Alteração para validar a empresa padrão
                if (config.empresaPadraoOS || config.abrirOsSemFaturamento)
                {
                    // The default company is checked only when empresaPadraoOS or
                    // abrirOsSemFaturamento is set. A null osEmpresaPadrao is passed to the check
                    // as "0".
                    if (!Models.PortalConfig.ValidaEmpresaPadrao(config.uniCodigo, config.osEmpresaPadrao ?? "0"))
                    {
                        // A blank company gets the "must be informed" message. Otherwise the unit
                        // code is zero-padded to four digits, so unit 7 appears as 0007.
                        string mensagem = IsNullOrWhiteSpace(config.osEmpresaPadrao)
                            ? "É necessário que seja informada uma empresa válida para padrão de abertura de OSs"
                            : $"A empresa informada não existe na unidade {config.uniCodigo.ToString().PadLeft(4, '0')}";
                        return Request.CreateResponse(HttpStatusCode.Forbidden, mensagem);
                    }
                }

                var resp = Models.PortalConfig.GravarConfiguracao(config);
                return Request.CreateResponse(HttpStatusCode.OK, resp);
            }
            catch (Exception exc)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, exc.Message,
                    MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, exc.Message);
            }
        }

        [Authorize(Roles = "Service")]
        public bool PostPortal([FromBody] Models.Portal.objCSS style, bool reset)
        {
            // With reset true the posted body is ignored and resetVariaveisCSS restores the
            // variables. With reset false the posted values are written.
            if (!reset)
                return Models.Portal.gravarVariaveisCSS(style);
            else
                return Models.Portal.resetVariaveisCSS();
        }

        [Authorize(Roles = "Service")]
        public HttpResponseMessage PostPortal([FromBody] List<Models.Portal.ConfiguracoesPortal> configs)
        {
            try
            {
                //Alteração para validar a empresa padrão
                foreach (var config in configs)
                {
                    if (config.empresaPadraoOS || config.abrirOsSemFaturamento)
                    {
                        if (!Models.PortalConfig.ValidaEmpresaPadrao(config.uniCodigo, config.osEmpresaPadrao ?? "0"))
                        {
                            // These are the same two messages as in SaveConfig, with the condition
                            // written the other way round.
                            string mensagem = !IsNullOrWhiteSpace(config.osEmpresaPadrao)
                                ? $"A empresa informada não existe na unidade {config.uniCodigo.ToString().PadLeft(4, '0')}"
                                : "É necessário que seja informada uma empresa válida para padrão de abertura de OSs";
                            return Request.CreateResponse(HttpStatusCode.Forbidden, mensagem);
                        }
                    }
                }

                bool resp = Models.Portal.gravarConfiguracoes(configs);
                return Request.CreateResponse(HttpStatusCode.OK, resp);
            }
            catch (Exception exc)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, exc.Message,
                    MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, exc.Message);
            }
        }

        [Authorize(Roles = "Service")]
        [HttpPut]
        [Obsolete("Criada nova rota para testar o email")]
        public bool TestaEmail([FromBody] Models.Portal.ConfiguracoesPortal config)
        {
            // This overload is marked obsolete. The routed POST overload below sends the test
            // email through PortalConfig instead.
            return Email.testaEmailPortal(config);
        }

        [Authorize(Roles = "Service, Portal")]
        [Route("api/portal/testaemail")]
        [HttpPost]
        public bool TestaEmail([FromBody] Models.Portal.ConfiguracoesTestarEmail testarEmail)
        {
            return Models.PortalConfig.EnviarEmailTestePortal(testarEmail);
        }

        [Authorize(Roles = "Service")]
        public bool GravaNovoTelefone(string descricao, string telefone, int unidade, bool excluir)
        {
            return Models.Portal.gravarNovoTelefone(descricao, telefone, unidade, excluir);
        }

        [Authorize(Roles = "Portal")]
        [HttpPut]
        public string imprimeQuitacao(int codCliente, int ano)
        {
            return Models.Clientes.ImprimirDeclaracaoQuitacaoAnualDebito(codCliente, ano);
        }

        [HttpGet]
        [Authorize(Roles = "Service")]
        public List<Models.Portal.ClienteLogAcesso> AtualizarAcessoLog(string filtro)
        {
            return Models.Portal.listarLogCLiente(filtro, null);
        }

        [Authorize(Roles = "Service")]
        public List<Models.Portal.ClienteLogAcesso> GetAcessosPeriodo(string dataIni, string dataFim)
        {
            DateTime dt;
            // Both strings must parse as dates, and the start must not be later than the end, or
            // 400 is thrown; equal dates pass. The dt value is not used afterwards, and each
            // string is parsed again for the comparison and for the query.
            if (!DateTime.TryParse(dataIni, out dt) ||
                !DateTime.TryParse(dataFim, out dt) ||
                DateTime.Parse(dataIni) > DateTime.Parse(dataFim))
            {
                throw new HttpResponseException(HttpStatusCode.BadRequest);
            }
            return Models.Portal.retornaAcessosPeriodo(DateTime.Parse(dataIni), DateTime.Parse(dataFim));
        }

        [HttpGet]
        [Authorize(Roles = "Service")]
        public bool ValidaEmpresaExisteUnidade(int empresa, int unidade)
        {
            // Counts Empresas rows that match both the unit and the company code. Any count above
            // zero means the company exists in that unit.
            return (Convert.ToInt32(Funcoes.Pesquisa("COUNT(1)", "Empresas", $"Unidade = {unidade} AND CodEmpresa = {empresa}", false)) > 0);
        }

        [HttpGet]
        [Route("api/Portal/LinksRedesSociais")]
        public HttpResponseMessage GetLinksRedesSociais(int codUnidade = 0)
        {
            try
            {
                Models.Portal.LinksRedesSociais linksRedesSociais = new Models.Portal.LinksRedesSociais();
                if (codUnidade == 0)
                {
                    codUnidade = Models.V2.Unidade.BuscarUnidadePorEnderecoExterno(Request.RequestUri.Authority);
                }

                linksRedesSociais = Models.Portal.BuscaRedesSociaisUnidade(codUnidade);
                // A result whose codUnidade is 0 is treated as the unit having no links of its
                // own, so the default set is returned instead.
                if (linksRedesSociais.codUnidade == 0)
                {
                    linksRedesSociais = Models.Portal.BuscaRedesSociaisPadrao();
                }

                return Request.CreateResponse(HttpStatusCode.OK, linksRedesSociais);
            }
            catch (Exception exc)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, exc.Message,
                    MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, exc.Message);
            }
        }

        [Authorize(Roles = "Service, Portal")]
        [HttpPost]
        [Route("api/Portal/LinksRedesSociais")]
        public Models.Portal.LinksRedesSociais RedesSociais([FromBody] Models.Portal.LinksRedesSociais linksRedesSociais)
        {
            return Models.Portal.SalvaLinksRedesSociais(linksRedesSociais);
        }

        [Authorize(Roles = "Service")]
        [Route("api/Portal/ValidarTodasEmpresas")]
        [Obsolete("Regras tranferidas para rota de gravação das configurações")]
        public string ValidaEmpresaExisteUnidade([FromBody] List<Models.Portal.ConfiguracoesPortal> config)
        {
            try
            {
                // Failure is signalled by an exception. The caller receives either the string
                // "true" or the exception message, and both come back as a normal return value
                // rather than an error status.
                Models.Portal.validaEmpresaPadrao(config);
                return "true";
            }
            catch (Exception exc)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, exc.Message,
                    MethodBase.GetCurrentMethod().DeclaringType.Name);
                return exc.Message;
            }
        }
    }
}
