/*
 * Serves service-catalog lookups for a unit: a free-text search, a single service by code, and the
 * list of additional services, each logged before it runs. Searches reach Orcamentos.buscaServico
 * as a filter expression text assembled in this controller.
 */
using System.Collections.Generic;
using System.Web.Http;
using WebApiServiceMobile.Handlers;

namespace WebApiServiceMobile.Controllers
{
    public class ServicosController : ApiController
    {
        [Authorize]
        public List<OrcamentoServicos> Get(string filtro, int codigoUnidade)
        {
            
            LogHandler.WriteAlertLog($"Get({filtro}, {codigoUnidade})", "Servicos");

            int codServico = 0;
            if (Funcoes.isNumeric(filtro))
            {
                codServico = System.Convert.ToInt32(filtro);
            }

            // Null becomes empty and single quotes are doubled before the text is placed inside
            // the quoted Like pattern of the expression.
            string filtroSeguro = (filtro ?? string.Empty).Replace("'", "''");

            string expressao;
            // A numeric filter also matches by code: "12" gives a Like on %12% or CodServiço=12,
            // while "0" or "abc" leave codServico at 0 and search by description only.
            if (codServico != 0)
                expressao = $"(Descrição Collate Latin1_General_CI_AI Like '%{filtroSeguro}%' Or CodServiço={codServico}) And Unidade={codigoUnidade}";
            else
                expressao = $"Descrição Collate Latin1_General_CI_AI Like '%{filtroSeguro}%' And Unidade={codigoUnidade}";

            return Orcamentos.buscaServico(expressao);
        }


        [Authorize]
        [HttpGet]
        public List<ServicosAdicionais> retornaServicosAdicionais(int unidade)
        {

            LogHandler.WriteAlertLog($"retornaServicosAdicionais({unidade})", "Servicos");
            return new Models.V2.Orcamento().ListaServicosAdicionais(unidade);
        }

        [Authorize]
        [HttpGet]
        [Route("api/getServico")]
        public OrcamentoServicos GetServico(int codServico, int codUnidade)
        {
            LogHandler.WriteAlertLog($"GetServico({codServico}, {codUnidade})", "getServico");
            var Servico = Orcamentos.buscaServico($"CodServiço = {codServico} And Unidade= {codUnidade}");

            return Servico[0];
        }

    }
}
