/*
 * Exposes three endpoints for LGPD consent terms, each limited to the "Service" role: listing the
 * terms for a user, reading the acceptance of a term by a client or witness, and recording an
 * acceptance. Each action delegates to static model methods. Errors are logged and turned into 400
 * responses carrying the exception message.
 */
using System;
using System.Web.Http;
using System.Reflection;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.TermosLgpd;
using System.Net.Http;
using System.Net;
using WebApiServiceMobile.Exceptions;

namespace MobileWebAPI.Controllers
{
    public class LgpdController : ApiController
    {
        [HttpGet]
        [Route("api/lgpd")]
        [Authorize(Roles = "Service")]
        public IHttpActionResult GetTermosLgpd(string usuario)
        {
            try
            {
                return Ok(TermosLgpd.GetTermos(usuario));
            }
            catch (NotFoundException ex)
            {
                // This catch comes before the general one, so a missing term gives a 404 and is
                // not written to the error log.
                return Content(HttpStatusCode.NotFound, ex.Message);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return BadRequest(ex.Message);
            }
        }

        /// <summary>
        /// When codCliente or codTestemunha is left out of the query string it defaults to 0. The
        /// result is wrapped so the JSON body has a single TermoAceito property.
        /// </summary>
        [HttpGet]
        [Route("api/lgpd/cliente")]
        [Authorize(Roles = "Service")]
        public IHttpActionResult GetTermo(int idTermo, int codCliente = 0, int codTestemunha = 0)
        {
            try
            {
                return Ok(new
                {
                    TermoAceito = TermoAceitoLgpd.Obter(idTermo, codCliente, codTestemunha)
                });
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return BadRequest(ex.Message);
            }
        }

        [HttpPost]
        [Route("api/lgpd/cliente")]
        [Authorize(Roles = "Service")]
        public IHttpActionResult PostTermo(TermoAceitoLgpd aceitaTermo)
        {
            try
            {
                TermoAceitoLgpd.Gravar(aceitaTermo);
                // Returns 201 with the fixed location "api/lgpd/cliente" and echoes the posted
                // object once Gravar has returned.
                return Created("api/lgpd/cliente", aceitaTermo);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return BadRequest(ex.Message);
            }
        }
    }
}
