/*
 * Lists, saves and deletes sectors of a central and lists products; each action creates a new
 * SetorSigma and returns what its method gives back. Sectors are listed either by central id or by
 * chave and particao. The save and delete actions take the sector from the request body and every
 * other argument from the query string, and both answer with a list of sectors.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Web;
using System.Web.Http;

namespace WebApiServiceMobile.Controllers
{
    public class SetorSigmaController : ApiController
    {
        [Authorize]
        [HttpGet]
        public List<SetorSigma> listaSetorSigma(int unidade, int idCentral, int empresaSigma)
        {
            return new SetorSigma().listaSetoresCentral(unidade, idCentral, empresaSigma);
        }

        [Authorize]
        [HttpGet]
        public List<SetorSigma> listaSetoresCentralSigma(int unidade, string chave, string particao, int empresaSigma)
        {
            return new SetorSigma().listaSetorCentralSigma(unidade, chave, particao, empresaSigma);
        }

        [Authorize]
        [HttpGet]
        public List<SetorSigma.ProdutoSigma> listaProdutosSigma(int unidade, int empresaSigma)
        {
            return new SetorSigma().listaProdutosSigma(unidade, empresaSigma);
        }

        [Authorize]
        [HttpPost]
        public List<SetorSigma> gravaSetorSigma([FromBody] SetorSigma setor, int unidade, string usuario, int empresaSigma, string chave, string particao, string usuarioService)
        {
            // The model method takes unidade before setor, the reverse of this action's parameter
            // order.
            return new SetorSigma().gravaSetorSigma(unidade, setor, usuario, empresaSigma, chave, particao, usuarioService);
        }

        [Authorize]
        [HttpDelete]
        public List<SetorSigma> deletaSetorSigma([FromBody] SetorSigma setor, int unidade, string usuario, int empresaSigma, string chave, string particao, string usuarioService)
        {
            return new SetorSigma().excluiSetorSigma(unidade, setor, usuario, empresaSigma, chave, particao, usuarioService);
        }


    }
}
