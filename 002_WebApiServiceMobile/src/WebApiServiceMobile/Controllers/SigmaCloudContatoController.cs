/*
 * Reads, creates, updates and deletes the contacts of a central on the Sigma Cloud side and lists
 * the available contact functions, delegating each call to Models.V2.SigmaCloudContato. Most
 * actions take the central id and empresaSigma directly. One overload instead derives empresaSigma
 * from the unit's connection and resolves the central id from its chave and partition first. The
 * portal listing is limited to the Portal role and answers 403 when no cloud connection text
 * exists for the company.
 */
using Microsoft.SqlServer.Server;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.V2;
using WebApiServiceMobile.Models.V2.SigmaModels;

namespace WebApiServiceMobile.Controllers
{
    public class SigmaCloudContatoController : ApiController
    {
        [Authorize]
        [HttpGet]
        public SigmaCloudUsuario SigmaCloudContato(int codCentral, int empresaSigma)
        {
            return Models.V2.SigmaCloudContato.ListaContatosCentral(codCentral, empresaSigma);
        }

        [Authorize(Roles = "Portal")]
        [HttpGet]
        [Route("api/portal/sigmacloud/lista-contatos")]
        public HttpResponseMessage RetornaListaContatos(int codCentral, int empresaSigma)
        {
            try
            {
                // An empty or whitespace connection text for empresaSigma means the company has no
                // cloud setup, so the request ends with 403 before any contact lookup.
                var conexaoCloud = SigmaCloud.ConexaoSigma(empresaSigma);
                if (string.IsNullOrWhiteSpace(conexaoCloud))
                {
                    return Request.CreateResponse(HttpStatusCode.Forbidden, "Cliente Sigma Cloud não configurado no Service");
                }
                else
                {
                    var usuariosCentral = Models.V2.SigmaCloudContato.RetornaListaContatosPortal(codCentral, empresaSigma);
                    return Request.CreateResponse(HttpStatusCode.OK, usuariosCentral);
                }
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        [Authorize]
        [HttpGet]
        public List<SigmaCloudUsuario.Usuario> SigmaCloudContato(int chave, string particao, int unidade)
        {
            // The unit's default monitoring connection gives the platform company (IDSigma).
            int empresaSigma = new ConexaoSigma().listaConexaoSigma(unidade, true).Select(c => c.IDSigma).FirstOrDefault();
            // FirstOrDefault yields 0 for empresaSigma when the unit has no matching connection.
            // The chave is sent as text, and the id returned for the central is converted back to
            // int for the contact lookup, of which only the usuarios list is returned.
            var idSigma = CentralSigma.RetornaDadosCentralCloud(empresaSigma, chave.ToString(), particao);
            return Models.V2.SigmaCloudContato.ListaContatosCentral(Convert.ToInt32(idSigma.id), empresaSigma).usuarios;
        }

        [Authorize]
        [HttpPost]
        public SigmaCloudUsuario NewSigmaCloudContato([FromBody] ContatoSigma contato, int codCentral, int empresaSigma, int unidade = 0, string tecnico = "")
        {
            // A cdProvidencia of 0 marks a new contact, so it is created; any other value is taken
            // as an existing contact and updated.
            if (contato.cdProvidencia == 0)
            {
                return Models.V2.SigmaCloudContato.NovoContatoCentral(contato, codCentral, empresaSigma, unidade, tecnico);
            }
            else
            {
                return Models.V2.SigmaCloudContato.AtualizaContatoCentral(contato, codCentral, empresaSigma, unidade, tecnico);
            }
        }

        /// <summary>
        /// This overload lets the body and trailing arguments be omitted. It calls the same delete
        /// as the overload below, with contato null, unidade and codCentral 0, and tecnico empty
        /// when they are not sent.
        /// </summary>
        [Authorize]
        [HttpDelete]
        [Obsolete]
        public bool DeleteSigmaCloudContato(int codContato, int empresaSigma, [FromBody] ContatoSigma contato = null, int unidade = 0, int codCentral = 0, string tecnico = "")
        {
            return new Models.V2.SigmaCloudContato().DeletaContatoCentral(codContato, empresaSigma, contato, unidade, codCentral, tecnico);
        }

        [Authorize]
        [HttpDelete]
        public bool DeleteSigmaCloudContato([FromBody]ContatoSigma contato, int codContato, int empresaSigma, int unidade, int codCentral, string tecnico)
        {
            return new Models.V2.SigmaCloudContato().DeletaContatoCentral(codContato, empresaSigma, contato, unidade, codCentral, tecnico);
        }


        [Authorize]
        [HttpGet]
        public List<ContatoSigma.FuncaoSigma> ListaFuncaoSigma(int empresaSigma)
        {
            return new Models.V2.SigmaCloudContato().ListaFuncoesSigmaCloud(empresaSigma);
        }
    }
}
