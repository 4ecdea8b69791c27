/*
 * Authorized endpoints for vehicle data on service orders. They list GrChip and Rastreador entries
 * for a unidade, return the question list, save answers, save a vehicle, list a client's installed
 * vehicles and save vehicles to remove. Every action creates a fresh Models.V2.OsVeiculo and
 * returns its result directly. There is no error handling here, so exceptions reach Web API's
 * default handling.
 */
using System.Collections.Generic;
using System.Web.Http;
using static WebApiServiceMobile.Models.V2.OsVeiculo;

namespace WebApiServiceMobile.Controllers
{
    public class OSVeiculoController : ApiController
    {
        [Authorize]
        [HttpGet]
        public List<GrChip> getGrChips(int unidade, bool chip)
        {
            return new Models.V2.OsVeiculo().listaGrChipsUnidade(unidade);
        }
        [Authorize]
        [HttpGet]
        public List<Rastreador> getRastreadores(int unidade)
        {
            return new Models.V2.OsVeiculo().listaRastreadoresUnidade(unidade);
        }

        [Authorize]
        [HttpGet]
        public List<Pergunta> getPerguntas()
        {
            return new Models.V2.OsVeiculo().GetPerguntas();
        }

        [Authorize]
        [HttpPost]
        public bool setRespostas([FromBody] List<Resposta> respostas, int codOs, string usuario)
        {
            // The answers come from the request body, while codOs and usuario bind from the query
            // string.
            return new Models.V2.OsVeiculo().gravaRespostas(respostas, codOs, usuario);
        }
        //gravaVeiculo
        [Authorize]
        [HttpPost]
        public bool gravaVeiculo([FromBody] Models.V2.Veiculo veiculo, bool osManutencao, bool atualizaVeiculo = true)
        {
            // A missing or unbindable body leaves veiculo null, and the action then returns false
            // without calling the model. The model takes atualizaVeiculo before osManutencao, the
            // reverse of this signature's order. atualizaVeiculo is true when the query omits it.
            if (veiculo != null)
            {
                return new Models.V2.OsVeiculo().gravaVeiculo(veiculo, atualizaVeiculo, osManutencao);
            }

            return false;
        }

        [Authorize]
        [HttpGet]
        public List<Models.V2.Veiculo> getVeiculosCliente(int codCliente)
        {
            return new Models.V2.OsVeiculo().listaVeiculosInstaladosCliente(codCliente);
        }

        [Authorize]
        [HttpPost]
        public bool gravaVeiculoRetirar([FromBody] List<Models.V2.Veiculo> veiculo, int planilha)
        {
            // A null body returns false without reaching the model, but an empty list is still
            // passed through.
            if (veiculo != null)
            {
                return new Models.V2.OsVeiculo().gravaVeiculoRetirar(veiculo, planilha);
            }

            return false;
        }
    }
}
