/*
 * Reads and writes PortalProspect configuration and records new prospects through static model
 * calls. The config get and save actions require the PortalProspect or Portal role. There are two
 * prospect-saving routes: one passes straight through to gravarProspect, and the other first
 * refuses a CPF/CNPJ that is already registered, then saves, sends an email and returns the stored
 * prospect.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using PortalProspectConfig;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.V2;

namespace WebApiServiceMobile.Controllers
{
    public class PortalProspectController : ApiController
    {
        [Authorize(Roles = "PortalProspect, Portal")]
        [HttpGet]
        public PortalProspect get()
        {
            return PortalProspect.BuscarConfiguracoes();
        }

        [Authorize(Roles = "PortalProspect, Portal")]
        [HttpPost]
        public bool save([FromBody] PortalProspect config)
        {
            return config.GravarConfiguracoes();
        }

        /// <summary>
        /// This has the same action name as the config save, and the explicit route and the
        /// Prospect body keep the two apart. Unlike GravarProspect below, it does no CPF check and
        /// returns whatever the model returns without catching errors.
        /// </summary>
        [Authorize]
        [HttpPost]
        [Route("api/portal/novoProspect")]
        public Prospect save([FromBody] Prospect prospect, string email, string origemSistema)
        {
            return PortalProspect.gravarProspect(prospect, email, origemSistema);
        }

        [Route("api/portal/configuracoes-prospect")]
        [HttpGet]
        public HttpResponseMessage BuscarConfiguracoes()
        {
            try
            {
                PortalProspect configs = PortalProspect.BuscarConfiguracoesProspect();

                return Request.CreateResponse(HttpStatusCode.OK, configs);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse<string>(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        [Route("api/portal/gravar-prospect")]
        [HttpPost]
        public HttpResponseMessage GravarProspect([FromBody] Prospect novoProspect, string email, string origemSistema)
        {
            try
            {
                // The check runs before the write, so an existing CPF/CNPJ gets a 403 and nothing
                // is stored.
                var existeCPF = PortalProspect.ExisteProspectCliente(novoProspect.cpf);

                if (existeCPF)
                {
                    return Request.CreateResponse(HttpStatusCode.Forbidden, "Já existe um cliente cadastrado com esse CPF/CNPJ, entre em contato com a empresa!");
                }

                // The email is sent after the prospect is stored. If sending throws, the request
                // returns 500 even though the prospect was already written.
                Prospect prospect = PortalProspect.GravarProspect(novoProspect, origemSistema);

                //Envia Email para o vendedor
                PortalProspect.EnviarEmailNovoProspect(prospect, email);

                return Request.CreateResponse(HttpStatusCode.OK, prospect);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse<string>(HttpStatusCode.InternalServerError, ex.Message);
            }
        }
    }
}
