/*
 * Manages the users of a SoWill central: listing, creating, inactivating and updating, each tied
 * to an IdentificadorSoWill. The create, inactivate and update actions take a Usuarios.SoWillParam
 * that carries both the user and the identifier. Each call writes an alert log with the client id
 * and internal key code, then calls the Usuarios model. Failures are logged with the same
 * identifiers before a 500 with the exception message is returned. Only the create action
 * validates input, and only its usuarioAlarme field.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Web.Http;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.V2.SoWill;
using static WebApiServiceMobile.Models.V2.SoWill.SoWill;

namespace WebApiServiceMobile.Controllers
{
    /// <summary>
    /// Controller de todos os apontamentos o usuário do SoWill
    /// </summary>
    public class SoWillUsuariosController : ApiController
    {
        /// <summary>
        /// Lista todos os usuários pertencentes a uma chave de central SoWill
        /// </summary>
        [Route("api/soWill/listaUsuarios")]
        [HttpPost]
        public HttpResponseMessage ListarUsuarios([FromBody] IdentificadorSoWill identificadorSoWill)
        {
            try
            {
                // A missing body leaves identificadorSoWill null. This log line then throws, and
                // the catch answers 500.
                LogHandler.WriteAlertLog($"ListarUsuarios({identificadorSoWill.IdCliente} - {identificadorSoWill.CodInternoChave})", nameof(SoWillUsuariosController));

                return Request.CreateResponse(HttpStatusCode.OK, Usuarios.ListarUsuarios(identificadorSoWill));
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);

                return Request.CreateResponse(HttpStatusCode.InternalServerError, e.Message);
            }
        }

        /// <summary>
        /// Cadastro de um usuário Sowill
        /// </summary>
        [Route("api/soWill/cadastraUsuario")]
        [HttpPost]
        public HttpResponseMessage CadastrarUsuario(Usuarios.SoWillParam args)
        {
            // usuario is the same object as args.usuario, so setting situacao and registro here
            // also changes args.usuario. New users from this action always start with situacao "A"
            // and an empty registro. These steps and the checks below run before the try, so only
            // errors from logging and CadastrarUsuario reach the catch.
            var usuario = args.usuario;
            usuario.situacao = "A";
            usuario.registro = "";

            var identificadorSoWill = args.identificadorSoWill;

            // A null or empty usuarioAlarme is refused with 404 and a message naming the field.
            if (string.IsNullOrEmpty(args.usuario.usuarioAlarme))
                return Request.CreateResponse(HttpStatusCode.NotFound, "O campo usuarioAlarme é obrigatório. (S = Sim, N = Não)");

            // ToUpper makes the check case-insensitive: "s" becomes "S" and passes, while "x" or
            // "sim" get 404.
            if(!args.usuario.usuarioAlarme.ToUpper().Equals("S") &&
                !args.usuario.usuarioAlarme.ToUpper().Equals("N"))
                return Request.CreateResponse(HttpStatusCode.NotFound, "Informar S = Sim ou N = Não");

            try
            {
                // registro was just set to "", so the logged text begins directly with IdCliente.
                LogHandler.WriteAlertLog($"CadastrarUsuario({usuario.registro}{identificadorSoWill.IdCliente} - {identificadorSoWill.CodInternoChave})", nameof(SoWillUsuariosController));

                return Request.CreateResponse(HttpStatusCode.OK, Usuarios.CadastrarUsuario(usuario, identificadorSoWill));
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(
                    MethodBase.GetCurrentMethod().Name, 
                    $"{e.Message} {usuario.registro}{identificadorSoWill.IdCliente} - {identificadorSoWill.CodInternoChave}",
                    MethodBase.GetCurrentMethod().DeclaringType.Name);

                return Request.CreateResponse(HttpStatusCode.InternalServerError, e.Message);
            }
        }

        /// <summary>
        /// Inativa um usuário Sowill
        /// </summary>
        [Route("api/soWill/inativaUsuario")]
        [HttpDelete]
        public HttpResponseMessage InativarUsuario(Usuarios.SoWillParam args)
        {
            // The user is passed on unchanged; no field is forced or validated before
            // Usuarios.InativarUsuario.
            var usuario = args.usuario;
            var identificadorSoWill = args.identificadorSoWill;

            try
            {
                LogHandler.WriteAlertLog($"InativarUsuario({usuario.registro}{identificadorSoWill.IdCliente} - {identificadorSoWill.CodInternoChave})", nameof(SoWillUsuariosController));

                // The response body is whatever Usuarios.InativarUsuario returns.
                return Request.CreateResponse(HttpStatusCode.OK, Usuarios.InativarUsuario(usuario, identificadorSoWill));
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(
                    MethodBase.GetCurrentMethod().Name, 
                    $"{e.Message} - {usuario.registro}{identificadorSoWill.IdCliente} - {identificadorSoWill.CodInternoChave}",
                    MethodBase.GetCurrentMethod().DeclaringType.Name);

                return Request.CreateResponse(HttpStatusCode.InternalServerError, e.Message);
            }
        }

        /// <summary>
        /// Atualiza um usuário Sowill
        /// </summary>
        [Route("api/soWill/atualizaUsuario")]
        [HttpPut]
        public HttpResponseMessage AtualizarUsuario(Usuarios.SoWillParam args)
        {
            UsuarioModel usuarioModelParam = args.usuario;

            // ConvertPropertiesFromModel builds the object that is sent on. It runs outside the
            // try, so an exception here is not logged by this method.
            var usuario = usuarioModelParam.ConvertPropertiesFromModel(usuarioModelParam);

            var identificadorSoWill = args.identificadorSoWill;

            try
            {
                LogHandler.WriteAlertLog($"AtualizarUsuario({usuario.registro}{identificadorSoWill.IdCliente} - {identificadorSoWill.CodInternoChave})", nameof(SoWillUsuariosController));

                // This uses the same Usuarios.CadastrarUsuario call as the create action, but with
                // the converted object. It does not force situacao or registro and does not check
                // usuarioAlarme.
                return Request.CreateResponse(HttpStatusCode.OK, Usuarios.CadastrarUsuario(usuario, identificadorSoWill));
            }
            catch (Exception e)
            {
                // The log text repeats registro, IdCliente and CodInternoChave so the failed
                // update can be matched to its user and key.
                LogHandler.WriteErrorLog(
                    MethodBase.GetCurrentMethod().Name, 
                    $"{e.Message} -  {usuario.registro}{identificadorSoWill.IdCliente} - {identificadorSoWill.CodInternoChave}",
                    MethodBase.GetCurrentMethod().DeclaringType.Name);

                return Request.CreateResponse(HttpStatusCode.InternalServerError, e.Message);
            }
        }

    }
}
