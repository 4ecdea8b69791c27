/*
 * Exposes authorized HTTP endpoints that list, save and delete access entries of a central. Each
 * call builds a fresh AcessoSigma and returns the list its method gives.
 */
using System.Collections.Generic;
using System.Web.Http;

namespace WebApiServiceMobile.Controllers
{
    public class AcessoSigmaController : ApiController
    {

        [Authorize]
        [HttpGet]
        public List<AcessoSigma> listaAcessoSigma(int unidade, int idCentral, int empresaSigma)
        {
            // A new AcessoSigma is built per request, so no state carries between calls.
            return new AcessoSigma().listaAcessosCentral(unidade, idCentral, empresaSigma);
        }

        [Authorize]
        [HttpPost]
        public List<AcessoSigma> gravaAcessoSigma([FromBody] AcessoSigma contato, int unidade, string usuario, int empresaSigma, string chave,
                                                   string particao, string usuarioService)
        {
            // The body entry goes second, after unidade, matching the argument order
            // gravaAcessoCentral takes.
            return new AcessoSigma().gravaAcessoCentral(unidade, contato, usuario, empresaSigma, chave, particao, usuarioService);
        }

        [Authorize]
        [HttpDelete]
        public List<AcessoSigma> deletaAcessoSigma([FromBody] AcessoSigma acesso, int unidade, string usuario, int empresaSigma, string chave,
                                                   string particao, string usuarioService)
        {
            // Delete reads the entry from the request body, so the caller must send a body with
            // the DELETE.
            return new AcessoSigma().excluiAcessoSigma(unidade, acesso, usuario, empresaSigma, chave, particao, usuarioService);
        }


    }
}
