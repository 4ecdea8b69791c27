/*
 * Exposes client-portal operations over ASP.NET Web API. Each action hands its inputs to the
 * Clientes model, or to the Funcoes and Email helpers, and returns the result as the response.
 * Most actions require the Portal role, but AcessoFacilitado carries no Authorize attribute of its
 * own. The synchronous actions catch exceptions, log the method and class name through LogHandler,
 * and return 500 with the exception message. The async contact actions return 500 with a message
 * object and do not log. Several actions return a plain Boolean instead of an HttpResponseMessage.
 */
using DocumentFormat.OpenXml.Spreadsheet;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using WebApiServiceMobile.Enums;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models;

namespace WebApiServiceMobile.Controllers
{
    public class ClientesController : ApiController
    {
        // Get: Clientes
        [Authorize(Roles = "Portal")]
        public HttpResponseMessage GetClientePortal(int cliCodigo)
        {
            // Returns 200 with whatever Clientes.RetornaClientePortal yields for cliCodigo.
            try
            {
                Clientes obj = Clientes.RetornaClientePortal(cliCodigo);
                return Request.CreateResponse(HttpStatusCode.OK, obj);
            }
            catch (Exception ex)
            {
                // GetCurrentMethod runs inside this synchronous catch, so the log records this
                // action's name and ClientesController as the class.
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        /// <summary>
        /// The POST body binds to BuscarClientePortalParams, and the whole struct is passed on to
        /// Clientes.BuscarClientePortal.
        /// </summary>
        [Authorize(Roles = "Portal")]
        [Route("api/portal/buscar-cliente")]
        [HttpPost]
        public HttpResponseMessage BuscarClientePortal([FromBody] BuscarClientePortalParams @params)
        {
            try
            {
                Clientes obj = Clientes.BuscarClientePortal(@params);
                return Request.CreateResponse(HttpStatusCode.OK, obj);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        /// <summary>
        /// Body shape for buscar-cliente. Because it is a struct with public fields, any field left
        /// out of the JSON keeps its default: 0 for codigoCliente and null for tokenDispositivo.
        /// </summary>
        public struct BuscarClientePortalParams
        {
            public int codigoCliente;
            public string tokenDispositivo;
        }

        /// <summary>
        /// Returns 200 with the contract data from Clientes.BuscarContratoCliente for
        /// codigoCliente.
        /// </summary>
        [Authorize(Roles = "Portal")]
        [Route("api/portal/dados-contrato")]
        [HttpGet]
        public HttpResponseMessage GetContratoCliente(int codigoCliente)
        {
            try
            {
                var obj = Clientes.BuscarContratoCliente(codigoCliente);
                return Request.CreateResponse(HttpStatusCode.OK, obj);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        /// <summary>
        /// Checks the current password before changing it. There is no try/catch, so exceptions
        /// from the lookup or the update reach the framework. Web API picks between the two
        /// PostNewPw overloads by the query parameters supplied, and a request carrying senhaAtual
        /// matches this three-argument version.
        /// </summary>
        [Authorize(Roles = "Portal")]
        public Boolean PostNewPw(int cliente, string senhaAtual, string novaSenha)
        {
            // CriptografaSenha encrypts senhaAtual, and the result is compared with the
            // SENHAONLINE value that Funcoes.Pesquisa reads from CLIENTES for this client. The ==
            // is an ordinal, case-sensitive string comparison, so the two must match exactly.
            if (Funcoes.CriptografaSenha(senhaAtual) == Funcoes.Pesquisa("SENHAONLINE", "CLIENTES", "CODCLIENTE = " + cliente, false).ToString())
            {
                // MudarSenha is reached only after the current password matched. It is called with
                // senhaPadrao false, and its result is returned unchanged.
                if (Clientes.MudarSenha(cliente, novaSenha, false))
                    return true;
                else
                    return false;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Rejects with 400 before any update when IsPasswordSecure fails. Otherwise it returns 200
        /// carrying MudarSenha's Boolean, so a failed update still arrives as 200 with false.
        /// senhaPadrao defaults to false when the query omits it.
        /// </summary>
        [HttpPost]
        [Route("api/alteraSenhaPadrao")]
        [Authorize(Roles = "Portal")]
        public HttpResponseMessage AlterarSenhaPadrao(int cliente, string novaSenha, Boolean senhaPadrao = false)
        {
            try
            {
                if(!Clientes.IsPasswordSecure(novaSenha))
                {
                    return Request.CreateResponse(HttpStatusCode.BadRequest, "Senha Fraca! A senha informada é insegura, a senha deve conter no mímino 6 caracteres, possuir letrar maiúsculas e minúsculas, carácter especial e números");
                }
                bool response = Clientes.MudarSenha(cliente, novaSenha, senhaPadrao);
                return Request.CreateResponse(HttpStatusCode.OK, response);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        /// <summary>
        /// Changes the password without checking the current one and without IsPasswordSecure. Its
        /// attribute matches the user name, not the role, against Portal.
        /// </summary>
        [Authorize(Users = "Portal")]
        public Boolean PostNewPw(int cliente, string novaSenha)
        {
            if (Clientes.MudarSenha(cliente, novaSenha, false))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Reads the destination address ConPor_EmailAlteracaoCadastro from ConfiguracoesPortal for
        /// the unit, then emails the text taken from the request body. Any exception, including a
        /// failed lookup, is swallowed and reported as false without logging.
        /// </summary>
        [HttpPost]
        [Authorize(Roles = "Portal")]
        public Boolean EnviaPedidoalteracaoDadosCadastrais(int cliente, int unidade, string nome, [FromBody]string textoEmail)
        {
            try
            {
                var email = Funcoes.Pesquisa("ConPor_EmailAlteracaoCadastro", "ConfiguracoesPortal", "Uni_Codigo = " + unidade, false).ToString();

                // The subject joins a fixed prefix, the client code padded by Funcoes.PadLeft to
                // width 6, a hyphen, the name, and a portal suffix.
                Email.EnviarEmailPortal(unidade, email, "Pedido de alteração de cadastro " + Funcoes.PadLeft(cliente, 6) + "-" + nome + " (PORTAL DO CLIENTE)", textoEmail, "", AlteraTipoEmailPortal.DEFAULT);
                return true;
            }
            catch
            {
                return false;
            }
        }

        [HttpPost]
        [Authorize(Roles = "Portal")]
        [Route("api/portal/AtualizaCliente")]
        public Boolean AtualizarCliente([FromBody] Clientes cliente)
        {
            // A fresh Clientes instance exists only to call the instance method AtualizarCliente
            // with the posted object. Exceptions are not caught here.
            Clientes novaAtualizacao = new Clientes();
            
            return novaAtualizacao.AtualizarCliente(cliente);
        }

        [HttpPost]
        [Route("api/portal/AcessoFacilitado")]
        public List<Clientes.ClienteResponse> AcessoFacilitado([FromBody] Clientes.ClienteCommand clienteCommand)
        {
            try
            {
                // GetLeftPart(UriPartial.Authority) keeps the scheme, host and port of the
                // incoming request. BuscarDadosCliente receives this alongside the command.
                string uriAuthority = Request.RequestUri.GetLeftPart(UriPartial.Authority);
                // Removes every % from usuario before the lookup. A null usuario throws here and
                // lands in the catch.
                clienteCommand.usuario = clienteCommand.usuario.Replace("%", "");

                List<Clientes.ClienteResponse> response = Clientes.BuscarDadosCliente(clienteCommand, uriAuthority);

                return response;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                // After logging, the exception is rethrown, so the framework builds the error
                // response and no list is returned.
                throw ex;
            }
        }

        /// <summary>
        /// Awaits the contact lookup, using the email and senha read from the query string.
        /// </summary>
        [HttpGet]
        [Authorize(Roles = "Portal")]
        [Route("api/portal/contatos")]
        public async Task<HttpResponseMessage> GetContatosClienteAsync([FromUri] string email, [FromUri] string senha)
        {
            try
            {
                //Chamada assíncrona para processar a busca dos contatos e depois retornar os dados para o response
                ClientesContatosDto contatos = await Clientes.GetDadosContatosClienteAsync(email, senha);

                return Request.CreateResponse(HttpStatusCode.OK, contatos);
            }
            catch (Exception ex)
            {
                // The 500 body is an anonymous object that serializes with a single message
                // property. This differs from the plain-string bodies of the synchronous actions.
                return Request.CreateResponse(HttpStatusCode.InternalServerError, new { message = ex.Message });
            }
        }

        /// <summary>
        /// Lists the clients linked to the contact codContato, returned as 200.
        /// </summary>
        [HttpGet]
        [Authorize(Roles = "Portal")]
        [Route("api/portal/contatos/clientes")]
        public async Task<HttpResponseMessage> GetInformacoesClientesContatoAsync([FromUri] long codContato)
        {
            try
            {
                //Chamada assíncrona para processar a busca dos clientes ligados ao contato e depois retornar os dados para o response
                var contatoCliente = await Clientes.GetDadosClientesContatoAsync(codContato);

                return Request.CreateResponse(HttpStatusCode.OK, contatoCliente);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse(HttpStatusCode.InternalServerError, new { message = ex.Message });
            }
        }

        /// <summary>
        /// Returns the contact's permissions within the single client codCliente. Both codes are
        /// long.
        /// </summary>
        [HttpGet]
        [Authorize(Roles = "Portal")]
        [Route("api/portal/contatos/permissoes")]
        public async Task<HttpResponseMessage> GetPermissoesContatoAsync([FromUri] long codContato, [FromUri] long codCliente)
        {
            try
            {
                //Chamada assíncrona para processar a busca das permissões do contato nos clientes e depois retornar os dados para o response
                var contatoPermissoes = await Clientes.GetPermissoesContatoClienteAsync(codContato, codCliente);

                return Request.CreateResponse(HttpStatusCode.OK, contatoPermissoes);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse(HttpStatusCode.InternalServerError, new { message = ex.Message });
            }
        }

        /// <summary>
        /// Returns the full data for the pair of contact and client, using the same 200/500 pattern
        /// as the other contact actions.
        /// </summary>
        [HttpGet]
        [Authorize(Roles = "Portal")]
        [Route("api/portal/contatos/dados-completos")]
        public async Task<HttpResponseMessage> GetDadosCompletosContatoAsync([FromUri] long codContato, [FromUri] long codCliente)
        {
            try
            {
                //Chamada assíncrona para processar a busca dos dados completos do contato no cliente e depois retornar os dados para o response
                var dadosCompletos = await Clientes.GetDadosCompletosAsync(codContato, codCliente);

                return Request.CreateResponse(HttpStatusCode.OK, dadosCompletos);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse(HttpStatusCode.InternalServerError, new { message = ex.Message });
            }
        }
    }
}
