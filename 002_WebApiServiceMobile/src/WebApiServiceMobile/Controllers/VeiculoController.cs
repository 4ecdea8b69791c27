/*
 * Exposes vehicle queries by delegating to the Veiculo model. The first four actions write an
 * alert log entry containing their arguments, then call an instance method on a new Veiculo. The
 * two portal routes need the "Portal" role and copy selected Veiculo fields into result objects
 * instead of returning the model.
 */
using System.Collections.Generic;
using System.Net;
using System.Web.Http;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.V2;
using WebApiServiceMobile.Results;
using static WebApiServiceMobile.Models.V2.Veiculo;

namespace WebApiServiceMobile.Controllers
{
    public class VeiculoController : ApiController
    {
        [Authorize]
        [HttpGet]
        public List<Veiculo> listarVeiculosPosVenda(int paginacao, int codUnidade, string filtro)
        {
            LogHandler.WriteAlertLog($"listarVeiculosPosVenda({paginacao}, {codUnidade}, {filtro})", "Veiculo");
            List<Veiculo> arrVeiculos = new Veiculo().listarVeiculosPosVenda(paginacao, codUnidade, filtro);

            return arrVeiculos;
        }

        [Authorize]
        [HttpGet]
        public List<EntidadeVeiculo> listarBloqueioVeiculo(int codEntidade)
        {
            LogHandler.WriteAlertLog($"listarBloqueioVeiculo({codEntidade})", "Veiculo");
            // The action name says bloqueio, but the data comes from listarEntidadeVeiculos for
            // the given entity code.
            List<EntidadeVeiculo> arrDados = new Veiculo().listarEntidadeVeiculos(codEntidade);
            return arrDados;
        }


        [Authorize]
        [HttpPost]
        public string listaVeiculosEmInstalacao([FromBody] Orcamento orcamento)
        {
            // The null check runs before logging because the log line reads orcamento.codInterno.
            // A missing body yields 400.
            if (orcamento == null)
                throw new HttpResponseException(HttpStatusCode.BadRequest);
            LogHandler.WriteAlertLog($"listaVeiculosEmInstalacao(cod orcamento: {orcamento.codInterno})", "Veiculo");
            return new Veiculo().listaVeiculosEmInstalacao(orcamento);
        }

        [Authorize]
        [HttpGet]
        public InformacoesCadastro carregarInformacoesCadastro(int codUnidade)
        {
            LogHandler.WriteAlertLog($"carregarInformacoesCadastro({codUnidade})", "Veiculo");
            InformacoesCadastro arrDados = new Veiculo().listarInformacoesCadastro(codUnidade);

            return arrDados;
        }

        /// <summary>
        /// This action needs the Portal role, not just authentication, and its route is fixed.
        /// </summary>
        [Authorize(Roles = "Portal")]
        [Route("api/portal/rastreamento")]
        [HttpGet]
        public List<RastreamentoVeiculoResult> ListaVeiculosRastreados(int codCliente)
        {
            List<Veiculo> arrVeiculos = Veiculo.RetornaVeiculosRastreados(codCliente);
            List<RastreamentoVeiculoResult> arrRetorno = new List<RastreamentoVeiculoResult>();
            // Each vehicle is reduced to CodInterno, Id and Placa. An empty source list gives an
            // empty result.
            foreach(Veiculo val in arrVeiculos)
            {
                arrRetorno.Add(new RastreamentoVeiculoResult
                {
                    CodInterno = val.codInterno,
                    Id = val.id,
                    Placa = val.placa
                });
            }
            return arrRetorno;
        }

        [Authorize(Roles = "Portal")]
        [Route("api/portal/detalhesRastreamento")]
        [HttpGet]
        public RastreamentoDetalhesVeiculoResult DetalhesVeiculoRastreado(int codCliente, int codInterno)
        {
            // The lookup uses both codCliente and codInterno. Six fields of the returned vehicle
            // are copied into the result.
            Veiculo objVeiculo = Veiculo.RetornaDetalhesVeiculoRastreado(codCliente, codInterno);
            return new RastreamentoDetalhesVeiculoResult
            {
                Id = objVeiculo.id,
                Cor = objVeiculo.cor,
                Ano = objVeiculo.ano,
                Placa = objVeiculo.placa,
                Modelo = objVeiculo.modelo,
                Combustivel = objVeiculo.combustivel
            };
        }
    }
}
