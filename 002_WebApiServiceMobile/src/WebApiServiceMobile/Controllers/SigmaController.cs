using FluorineFx;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Web.Http;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.V2.SigmaModels;

namespace WebApiServiceMobile.Controllers
{
    /// <summary>
    /// Endpoints for Sigma Cloud centrals: client keys, lock and unlock, event history, central
    /// models and installation data. Each action hands its arguments to the model layer; roles
    /// restrict callers action by action.
    /// </summary>
    public class SigmaController : ApiController
    {
        #region API Produção Console Sigma Cloud

        #region Competências Pré e Pós Instalação
        /// <summary>
        /// Lista as chaves Sigma do cliente
        /// </summary>
        /// <param name="codCliente">Código do Cliente a ser buscado</param>
        /// <returns>Lista de chaves do cliente</returns>
        [Authorize(Roles = "Service, Portal")]
        [HttpGet]
        public List<Chaves> listarChavesSigma(int codCliente)
        {
            // Both key endpoints call listarChaves with false, so they return the same list for a
            // given client.
            return Chaves.listarChaves(codCliente, false);
        }

        /// <summary>
        /// Portal-only route returning the same list as listarChavesSigma, but wrapped in an
        /// HttpResponseMessage so a failure becomes a 500 response instead of an unhandled
        /// exception.
        /// </summary>
        [Authorize(Roles = "Portal")]
        [HttpGet]
        [Route("api/sigmacloud/lista-chaves")]
        public HttpResponseMessage RetornaListaChaves(int codCliente)
        {
            // Every exception is caught here, so Portal callers always receive a response object
            // rather than a framework error page.
            try
            {
                var chaves = Chaves.listarChaves(codCliente, false);

                return Request.CreateResponse(HttpStatusCode.OK, chaves);
            }
            catch (System.Exception ex)
            {
                // The failure is logged under this method and class name before replying, because
                // the client receives only the message text.
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);

                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }
        #endregion

        #region Bloquear/Desbloquear Central
        /// <summary>
        /// Realiza o bloqueio da Central
        /// </summary>
        /// <param name="unidade">Empresa do cliente</param>
        /// <param name="chave">Número da chave</param>
        /// <param name="particao">Número da partição</param>
        /// <param name="usuario">Usuário que realiza a ação</param>
        /// <returns>retorna central e suas informações após o bloqueio</returns>
        [Authorize(Roles = "Service")]
        [HttpGet]
        public CentralSigma bloquearCentral(int unidade, string chave, string particao, int empresaSigma, string usuario)
        {
            // Locking identifies the central by key and partition; unlocking takes the central id
            // list returned by the lookup instead.
            return CentralSigma.BloqueiaCentralObservacoesDesk(
                unidade,
                chave,
                particao,
                empresaSigma,
                usuario);
        }

        /// <summary>
        /// Desbloquear Central remotamente
        /// </summary>
        /// <param name="idCentral">ID da pessoa. (id da central retornada na busca da chave e partição)</param>
        /// <param name="unidade">Empresa para buscar no banco dados do cliente</param>
        /// <returns>retorna um boleano</returns>
        [Authorize(Roles = "Service")]
        [HttpPut]
        public bool desbloquearCentral([FromBody] List<ASObject> idCentral, int unidade, int empresaSigma)
        {
            // idCentral arrives as a list of FluorineFx ASObject entries, not as a single numeric
            // id.
            return CentralSigma.DesBloqueiaCentralDesk(
                unidade,
                idCentral, empresaSigma);
        }
        #endregion

        /// <summary>
        /// Lista histórico de eventos de Central Sigma.
        /// </summary>
        [Authorize(Roles = "Service, Portal")]
        [HttpPost]
        public List<EventoCentralSigma> listaEventosCentral([FromBody] List<ASObject> idCentral, int unidade, int empresaSigma)
        {
            // POST is used so the ASObject list describing the central can be sent in the request
            // body.
            return EventoCentralSigma.listaEventosCentralDesk(
                unidade,
                idCentral,
                empresaSigma);
        }

        /// <summary>
        /// Lista modelos de centrais cadastradas fabrica,codigo,modelo. Para centrais não identificadas
        /// </summary>
        [Authorize(Roles = "Service")]
        [HttpGet]
        public List<ModeloCentral> listaModeloCentral(int unidade, int empresaSigma)
        {
            // Model list for centrals whose model was not identified, read per unidade and
            // empresaSigma.
            return ModeloCentral.listaModeloCentral(
                unidade,
                empresaSigma);
        }

        #region Dados Instalação
        /// <summary>
        /// Busca os dados cadastrados da instalação de uma determinada central
        /// </summary>
        /// <param name="idCentral">ID da pessoa. (id da central retornada na busca da chave e partição)</param>
        /// <param name="unidade">Empresa do cliente</param>
        /// <param name="empresaSigma">Empresa para buscar no banco dados do cliente</param>
        /// <returns>DadosInstalacao</returns>
        [Authorize(Roles = "Service")]
        [HttpGet]
        [System.Obsolete]
        public DadosInstalacao buscaDadosInstalacao(int idCentral, int unidade, int empresaSigma)
        {
            // Retors os dados de instalação da Central
            return DadosInstalacao.ListaDadosInstalacao(
                idCentral,
                unidade,
                empresaSigma,
                0);
        }

        #region Funções Sigma Cloud
        /// <summary>
        /// Busca os dados cadastrados da instalação de uma determinada central
        /// </summary>
        /// <param name="idCentral">ID da pessoa. (id da central retornada na busca da chave e partição)</param>
        /// <param name="unidade">Empresa do cliente</param>
        /// <param name="empresaSigma">Empresa para buscar no banco dados do cliente</param>
        /// <returns>DadosInstalacao</returns>
        [Authorize(Roles = "Service")]
        [HttpGet]
        public DadosInstalacao buscaDadosInstalacao(int idCentral, int unidade, int empresaSigma, int clienteService)
        {
            // Retors os dados de instalação da Central
            return DadosInstalacao.ListaDadosInstalacao(
                idCentral,
                unidade,
                empresaSigma,
                clienteService);
        }
        #endregion

        /// <summary>
        /// Salva os dados de instalação
        /// </summary>
        /// <param name="dadosInstalacao">Dados da instalação</param>
        /// <param name="unidade">Empresa do cliente</param>
        /// <param name="empresaSigma">Empresa Sigma Cloud</param>
        /// <param name="usuario">Usuário da Web</param>
        /// <param name="chave">Chave da Central</param>
        /// <param name="particao">Partição da Central</param>
        /// <param name="usuarioService">Usuario do Portal, do Desk ou APP</param>
        [Authorize(Roles = "Service")]
        [HttpPost]
        [System.Obsolete]
        public bool salvaDadosInstalacao([FromBody] DadosInstalacao dadosInstalacao, int unidade, int empresaSigma, bool update, string usuario, string chave, string particao, string usuarioService)
        {
            // Atualiza os dados de instalação da Central
            return dadosInstalacao.AtualizaDadosInstalacao(
                unidade,
                empresaSigma,
                usuario,
                chave,
                particao,
                usuarioService,
                0);
        }

        /// <summary>
        /// Salva os dados de instalação
        /// </summary>
        /// <param name="dadosInstalacao">Dados da instalação</param>
        /// <param name="unidade">Empresa do cliente</param>
        /// <param name="empresaSigma">Empresa Sigma Cloud</param>
        /// <param name="usuario">Usuário da Web</param>
        /// <param name="chave">Chave da Central</param>
        /// <param name="particao">Partição da Central</param>
        /// <param name="usuarioService">Usuario do Portal, do Desk ou APP</param>
        /// <param name="clienteService">ClienteService</param>
        [Authorize(Roles = "Service")]
        [HttpPost]
        public bool salvaDadosInstalacao([FromBody] DadosInstalacao dadosInstalacao, int unidade, int empresaSigma, bool update, string usuario, string chave, string particao, string usuarioService, int clienteService)
        {
            // Atualiza os dados de instalação da Central
            return dadosInstalacao.AtualizaDadosInstalacao(
                unidade,
                empresaSigma,
                usuario,
                chave,
                particao,
                usuarioService,
                clienteService);
        }
        #endregion
        #endregion
    }
}
