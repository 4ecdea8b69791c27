/*
 * Exposes HTTP GET endpoints under api/v2/sowill that hand off to the static SoWill model. Some
 * endpoints read key and client data from the database, and one puts a SoWill central into
 * maintenance through the remote service. The key-list and client endpoints turn any failure into
 * a 400 response with the message and source. The block and key-code endpoints let exceptions
 * propagate instead.
 */
using System;
using System.Collections.Generic;
using System.Web.Http;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.V2.SoWill;

namespace WebApiServiceMobile.Controllers.V2
{
    public class SoWillV2Controller : ApiController
    {
        ///------------------------------------------------------------------------------------
        /// <summary>
        ///   Bloqueia a central do monitoramento SoWill e retorna o Id da conta e o código interno da chave. </summary>
        ///------------------------------------------------------------------------------------
        [HttpGet]
        [Route("api/v2/sowill/bloqueiaCentral/finaliza")]
        public object BloqueiaCentral(int codInternoChave)
        {
            try
            {
                // Passing true makes the model load the client row by internal key code, look up
                // the remote account and then request maintenance mode. The identifier it returns
                // carries the account Id and the same key code.
                return SoWill.RetornaIdentificadorSoWill(codInternoChave, true);
            }
            catch (Exception e)
            {
                throw e;
            }

        }
        
        ///------------------------------------------------------------------------------------
        /// <summary>
        ///   Lista as chaves do cliente (número de telefone da central SoWill que irá ser colocada em manutenção). </summary>
        ///------------------------------------------------------------------------------------
        [HttpGet]
        [Route("api/v2/sowill/buscaChaves")]
        public IHttpActionResult RetornaDadosChave(int codCliente, int unidade = 0)
        {
            try
            {
                // Unidade defaults to 0, and that value is matched literally against the
                // connection unit rather than acting as a wildcard. An empty result reaches this
                // catch as an exception.
                List<SoWill.DadosChavesCliente> chaves = SoWill.ListarChavesCliente(codCliente, unidade);

                return Json(chaves);
            }
            catch (Exception e)
            {
                return BadRequest(e.Message + " - " + e.Source);
            }
        }

        ///------------------------------------------------------------------------------------
        /// <summary>
        ///   Retorna os dados do cliente. </summary>
        ///------------------------------------------------------------------------------------
        [HttpGet]
        [Route("api/v2/sowill/buscaDadosCliente")]
        public IHttpActionResult RetornaDadosCliente(int codInternoChave, int codCliente = 0, int unidade = 0)
        {
            try
            {
                // With a positive codInternoChave the lookup uses only that code and ignores
                // codCliente and unidade; otherwise it matches on client and unit.
                SoWill.DadosClienteSoWill clienteSoWill = SoWill.RetornaDadosCliente(codInternoChave, codCliente, unidade);

                return Json(clienteSoWill);
            }
            catch (Exception e)
            {
                return BadRequest(e.Message + " - " + e.Source);
            }

        }

        [HttpGet]
        [Route("api/v2/sowill/retornaCodChave")]
        public object RetornaCodChave(int empresaMonitoramento, string chave, string particao)
        {
            try
            {
                return SoWill.RetornaCodChave(empresaMonitoramento, chave, particao);
            }
            catch (Exception e)
            {
                // Only the caught exception's message is carried into the new text, so its type
                // and stack trace are not attached to the thrown exception.
                throw new Exception(string.Format("Erro ao retornar o código da chave - {0}", e.Message));
            }
        }
    }
}
