/*
 * Endpoints for registering prospects. One returns the lookup data the registration form needs for
 * a unit; the other saves a new prospect and returns its id. Duplicate-address and duplicate-name
 * exceptions from Prospect.GravarNovoProspect become 400 responses, and any other failure becomes
 * 500.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using WebApiServiceMobile.Models.V2;

namespace WebApiServiceMobile.Controllers.All_Manager
{
    public class AllManagerProspectController : ApiController
    {
        [Route("api/v3/AllManagerProspect/GetInformacoesCadastro")]
        [HttpGet]
        public HttpResponseMessage GetInformacoesCadastro(int unidade)
        {
            try
            {
                object informacoesCadastros = new Prospect().buscarInformacoesCadastro(unidade);
                return Request.CreateResponse(HttpStatusCode.OK, informacoesCadastros);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        [Route("api/v3/AllManagerProspect")]
        [HttpPost]
        public HttpResponseMessage CriarNovoProspect(Prospect prospect)
        {
            try
            {
                int id = Prospect.GravarNovoProspect(prospect);
                return Request.CreateResponse(HttpStatusCode.OK, new { id = id });
            }
            catch (EnderecoProspectJaCadastradoExcpetion ex)
            {
                // The two specific duplicate handlers must come before the general Exception
                // handler, which C# requires, so duplicates reach the client as 400 with their own
                // message.
                return Request.CreateResponse(HttpStatusCode.BadRequest, ex.Message);
            }
            catch (NomePropectJaCadastradoExcpetion ex)
            {
                return Request.CreateResponse(HttpStatusCode.BadRequest, ex.Message);
            }
            catch (Exception ex)
            {
                // Unexpected failures get a fixed Portuguese message placed before the exception
                // text.
                return Request.CreateResponse(HttpStatusCode.InternalServerError, $"Falha ao realizar cadastro no servidor. {ex.Message}");
            }
        }
    }
}
