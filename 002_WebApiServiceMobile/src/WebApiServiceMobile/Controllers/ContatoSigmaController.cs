/*
 * Authorized endpoints over the contacts of a central. They list contacts by central id or by
 * chave and particao, save and delete a contact, and list roles. Each call builds a new
 * ContatoSigma and returns what its method gives.
 */
using System.Collections.Generic;
using System.Web.Http;

namespace WebApiServiceMobile.Controllers
{
    public class ContatoSigmaController : ApiController
    {

        [Authorize]
        [HttpGet]
        public List<ContatoSigma> listaContatoSigma(int unidade, int idCentral, int empresaSigma)
        {
            // Lists contacts by the numeric central id, scoped by unidade and empresaSigma.
            return new ContatoSigma().listaContatosCentral(unidade, idCentral, empresaSigma);
        }

        [Authorize]
        [HttpGet]
        public List<ContatoSigma> listaContatosCentralSigma(int unidade, string chave, string particao, int empresaSigma)
        {
            // Looks contacts up by chave and particao instead of the central id, still scoped by
            // unidade and empresaSigma.
            return new ContatoSigma().listaContatosCentralSigma(unidade, chave, particao, empresaSigma);
        }

        [Authorize]
        [HttpPost]
        public List<ContatoSigma> gravaContatoSigma([FromBody] ContatoSigma contato, int unidade, string usuario, int empresaSigma, string chave,
                                                   string particao, string usuarioService)
        {
            // The body contact goes second, after unidade, in the order gravaContatoCentral takes;
            // the returned list is sent back as is.
            return new ContatoSigma().gravaContatoCentral(unidade, contato, usuario, empresaSigma, chave, particao, usuarioService);
        }

        [Authorize]
        [HttpDelete]
        public List<ContatoSigma> deletaContatoSigma([FromBody] ContatoSigma contato, int unidade, string usuario, int empresaSigma, string chave,
                                                   string particao, string usuarioService)
        {
            // Delete reads the contact from the request body, so the caller must send a body with
            // the DELETE.
            return new ContatoSigma().excluiContatoSigma(unidade, contato, usuario, empresaSigma, chave, particao, usuarioService);
        }

        [Authorize]
        [HttpGet]
        public List<ContatoSigma.FuncaoSigma> listaFuncaoSigma(int unidade, int empresaSigma)
        {
            // Returns the nested FuncaoSigma type, scoped only by unidade and empresaSigma.
            return new ContatoSigma().listaFuncoesSigma(unidade, empresaSigma);
        }

    }
}
