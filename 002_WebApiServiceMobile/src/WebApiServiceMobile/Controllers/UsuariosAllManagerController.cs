/*
 * Exposes one POST endpoint that checks a posted UsuarioAllManager, has the model process its
 * data, checks its unit access and returns it. A request passes through the credential and e-mail
 * checks, which are skipped only when admin is true and the caller has the Service role. It then
 * goes through processaDadosUsuario, then UnidadeValida, and finally starts a background Firebase
 * sync before the OK response.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Web.Http;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models;
using WebApiServiceMobile.Models.All_Manager;

namespace WebApiServiceMobile.Controllers
{
    public class UsuariosAllManagerController : ApiController
    {
        #region Métodos

        /// <summary>
        /// Adiciona/Atualiza usuario no banco AllManager do Portal Prospect.
        /// Usuario utilizado para login Portal Prospect
        /// </summary>
        [HttpPost]
        [Route("api/v3/UsuariosAllManager")]
        public HttpResponseMessage AtualizaUsuarios([FromBody] UsuarioAllManager usuario, bool toUpdate = false, bool admin = false)
        {
            try
            {


                // admin skips the credential checks: only for a signed-in ERP service (role Service)
                if (!admin || !User.IsInRole("Service"))
                    if (!usuario.Exists(toUpdate))
                    {
                        // A failed Exists gives a 401 whose message depends on toUpdate; when
                        // creating rather than updating, the e-mail check runs next.
                        return Request.CreateResponse(HttpStatusCode.Unauthorized,
                            (toUpdate) ? "Usuário inválido!" : "Usuário ou Senha inválidos!");
                    }
                    else if (!toUpdate)
                        if (!usuario.EmaiValid())
                            return Request.CreateResponse(HttpStatusCode.Unauthorized,
                                   "E-mail inválido ou não configurado, entre em contato com o suporte Orbisul!");

                usuario = usuario.processaDadosUsuario(toUpdate, admin);

                // Unit access is checked after processing on every path, including the admin one.
                if (!usuario.UnidadeValida())
                {
                    return Request.CreateResponse(HttpStatusCode.Unauthorized,
                        "Usuário sem acesso a Unidade, verifique!");
                }


                // The Firebase update is not awaited, so the OK response goes out before it
                // finishes and its exceptions never reach the catch below.
                Task.Run(async () =>
                {await UsuarioAllManager.AtualizarUsuarioFirebase(usuario, usuario.Unidade);}
                );
                return Request.CreateResponse(HttpStatusCode.OK, usuario);


            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                // The exception message is sent back to the caller in the 500 body.
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        #endregion
    }
}
