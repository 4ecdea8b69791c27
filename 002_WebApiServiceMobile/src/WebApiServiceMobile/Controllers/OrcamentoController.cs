/*
 * Exposes the budget (Orcamento) endpoints of the mobile API. Each action builds a fresh
 * Orcamento, Unidade, ArquivoPortal or ArquivoMobile, or calls their static members, passing the
 * request values straight through, so the controller keeps no state between calls. Most actions
 * require the "Service" role, but ValidarConfiguracoesOrcamento and GetArquivosOrcamentos carry no
 * Authorize attribute. Some actions return model results directly and let exceptions reach the
 * framework. Others wrap the work in try/catch and return an HttpResponseMessage whose body is the
 * exception message. PDF generation picks between the unit's custom model and the default builder,
 * then copies the file when the unit has S3Ativo set.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using WebApiServiceMobile.Exceptions;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models;
using WebApiServiceMobile.Models.Util;
using WebApiServiceMobile.Models.V2;
using static WebApiServiceMobile.Models.V2.Orcamento;
using static WebApiServiceMobile.Models.V2.Unidade;

namespace WebApiServiceMobile.Controllers
{
    public class OrcamentoController : ApiController
    {

        [Authorize(Roles = "Service")]
        [System.Web.Http.HttpGet]
        public List<Orcamento.OrcamentosGeral> ListaOrcamentosGeral(int paginacao, string filtro, int usuario, char ordenacao, bool abertos, bool cancelados, bool encerrados, bool fechados, bool liberados, bool pendenteLiberacao, int codEmpresa, int codProspect = 0)
        {
            // Every argument, codProspect included, is written to the alert log before the query
            // runs. The placeholders {0} to {11} must stay in step with the argument list, or
            // string.Format throws FormatException.
            LogHandler.WriteAlertLog(string.Format("ListaOrcamentosGeral({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10}, {11})",
                                                    paginacao, filtro, usuario, ordenacao, abertos, cancelados, encerrados, fechados, liberados, pendenteLiberacao, codEmpresa, codProspect),
                                    "Orcamento");
            // When the query string omits codProspect, it arrives here as 0.
            return new Orcamento().ListarOrcamentosGeral(paginacao, filtro, usuario, ordenacao, abertos, cancelados, encerrados, fechados, liberados, pendenteLiberacao, codEmpresa, codProspect);
        }

        [Authorize(Roles = "Service")]
        [System.Web.Http.HttpGet]
        public List<Orcamento.PreModelo> RetornaListaPreModelos(int codUnidade)
        {

            Orcamento obj = new Orcamento();
            return obj.RetornaListaPreModelos(codUnidade);
        }

        [Authorize(Roles = "Service")]
        [System.Web.Http.HttpGet]
        public List<String> RetornaListaObservacoes(int codigoUnidade)
        {
            Orcamento obj = new Orcamento();
            return obj.BuscaObservacoes(codigoUnidade);
        }

        [Authorize(Roles = "Service")]
        [System.Web.Http.HttpGet]
        public Orcamento RetornaOrcamentoByNumOrcamento(int numOrcamento, int codEmpresa)
        {
            Orcamento obj = new Orcamento();
            return obj.BuscarOrcamento(numOrcamento, codEmpresa);
        }

        [Authorize(Roles = "Service")]
        [System.Web.Http.HttpGet]
        public List<OrcamentosProdutos> ListaProdutosOrcamento(string filtroProd, int empresa, int codTabela, bool os = false, int paginacao = 0, int unidade = 0)
        {
            // When paginacao and unidade are missing from the query, they are passed as 0. The
            // final argument is always false on this route.
            return new Orcamento().BuscaProdutoExecuta(filtroProd, empresa, codTabela, paginacao, unidade, false);
        }


        [Authorize(Roles = "Service")]
        [System.Web.Http.HttpGet]
        [System.Web.Http.Route("api/Orcamento/ProdutosUsadosRecentemente")]
        public List<OrcamentosProdutos> ListarProdutosUsadosRecentemente(int empresa, int codTabela, int codVendedor, string codProdutos, bool os = false)
        {
            // Products are looked up by the codes carried in the single codProdutos string, for
            // the given company and price table.
            return new Orcamento().BuscarDadosProdutos(empresa, codTabela, codProdutos);
        }

        [Authorize(Roles = "Service")]
        [System.Web.Http.HttpGet]
        public List<OrcamentoServicos> ListaServicosOrcamento(string filtroServ, int unidade, int paginacao = 0, int tabelaPreco = 0)
        {
            // paginacao and tabelaPreco default to 0 when the query omits them.
            return new Orcamento().BuscaServico(filtroServ, unidade, paginacao, tabelaPreco);
        }


        [Authorize(Roles = "Service")]
        [System.Web.Http.HttpPost]
        public async Task<HttpResponseMessage> GeraOrcamentoPDF(int numOrcamento, int codEmpresa, bool exibeValores = true, string modeloOrcamento = "", bool novaVersaoArquivos = false)
        {
            try
            {
                Orcamento orcamento = new Orcamento().BuscarOrcamento(numOrcamento, codEmpresa);
                UnidadeModel unidade = Unidade.BuscarUnidadePorEmpresa(codEmpresa);

                string caminhoArquivo = string.Empty;

                // Units flagged UtilizaOrcamentoPersonalizado build the file through a named
                // model. All other units use the default PDF builder, which writes to a local path
                // derived from numOrcamento.
                if (unidade.UtilizaOrcamentoPersonalizado)
                {
                    // An empty or null modeloOrcamento falls back to the model configured for the
                    // unit. For example, "" uses Unidade.BuscarModeloOrcamento, while "X" uses "X"
                    // as given.
                    string modelo = string.IsNullOrEmpty(modeloOrcamento) ? Unidade.BuscarModeloOrcamento(unidade.CodUnidade) : modeloOrcamento;

                    caminhoArquivo = ModeloOrcamento.GeraOrcamentoDLL(orcamento, unidade, modelo, exibeValores);
                }
                else
                {
                    string diretorioArquivoPDF = ArquivoPortal.FormataDiretorioOrcamentoLocal(orcamento.numOrcamento, ".pdf");
                    caminhoArquivo = await orcamento.CriarOrcamentoPDF(exibeValores, novaVersaoArquivos, diretorioArquivoPDF);
                }

                // The upload runs only after the file exists, so it sends the same caminhoArquivo
                // that the response returns.
                if (unidade.S3Ativo)
                    await new ArquivoPortal().SalvarOrcamentoS3(unidade.CodUnidade, numOrcamento, caminhoArquivo);

                // The response body is the file path, not the file contents.
                return this.Request.CreateResponse(HttpStatusCode.OK, caminhoArquivo);
            }
            catch (Exception ex)
            {
                // Any failure in the lookups, generation or upload is logged and returned as 500
                // with the exception message.
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        /// <summary>
        /// The unit comes from the route segment {unidade}, and this action carries no Authorize
        /// attribute.
        /// </summary>
        [System.Web.Http.HttpGet]
        [System.Web.Http.Route("api/Orcamento/ValidaConfigOrcamento/{unidade}")]
        public HttpResponseMessage ValidarConfiguracoesOrcamento([FromUri] int unidade)
        {
            try
            {
                // The resulting configuration is returned as 200. Any exception becomes 400 rather
                // than 500.
                DocConfig config = Orcamento.ValidaConfiguracoesOrcamento(unidade);
                return this.Request.CreateResponse(System.Net.HttpStatusCode.OK, config);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return this.Request.CreateResponse(HttpStatusCode.BadRequest, ex.Message);
            }
        }

        /// <summary>
        /// This overload shares its action name with the one below. Web API chooses between them by
        /// which parameters the request supplies, and this one needs email. It passes empty strings
        /// for the model and the subject.
        /// </summary>
        [Authorize(Roles = "Service")]
        [System.Web.Http.HttpPost]
        [Obsolete]
        public async Task<string> EnviaEmailOrcamento([FromBody] Orcamento orcamento, string email, bool exibeValores)
        {
            return await Orcamento.EnviaOrcamento(orcamento, email, exibeValores, "", "");
        }

        [Authorize(Roles = "Service")]
        [System.Web.Http.HttpPost]
        public async Task<HttpResponseMessage> EnviaEmailOrcamento([FromBody] Orcamento orcamento, bool exibeValores, string modeloOrcamento = "", string assuntoEmail = "")
        {
            try
            {
                // The destination address comes from orcamento.VerificaEmail(), not from the
                // request.
                var retorno = await Orcamento.EnviaOrcamento(orcamento, orcamento.VerificaEmail(), exibeValores, modeloOrcamento, assuntoEmail);
                return this.Request.CreateResponse(HttpStatusCode.OK, retorno);
            }
            catch (ErroIntegraService ex)
            {
                // ErroIntegraService maps to 500, and any other exception falls to the general
                // catch and becomes 400. The specific catch must stay first.
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse(System.Net.HttpStatusCode.BadRequest, ex.Message);
            }
        }

        [Authorize(Roles = "Service")]
        [System.Web.Http.HttpPost]
        public string DesativaOrcamento([FromBody] Orcamento orcamento)
        {
            return Orcamento.DesativarOrcamento(orcamento);
        }

        [Authorize(Roles = "Service")]
        [System.Web.Http.HttpPost]
        public bool GravaLogOrcamento(string mensagemEvento, [System.Web.Http.FromBody] Orcamento orcamento)
        {
            return new Orcamento().GravaLogEventoOrcamento(mensagemEvento, orcamento);
        }

        [Authorize(Roles = "Service")]
        [System.Web.Http.HttpPost]
        public async Task<Orcamento> DuplicarOrcamento([FromBody] Orcamento.OrcamentosGeral orcamentoGeral, bool enviaEmail, bool vencido)
        {
            return await Orcamento.DuplicaOrcamentoVencido(orcamentoGeral, enviaEmail, vencido);
        }

        [Authorize(Roles = "Service")]
        [System.Web.Http.HttpPost]
        public async Task<string> FechaOrcamento([FromBody] Orcamento orcamento, bool visualizaPdf)
        {
            // The submitted budget is saved first, with unit orcamento.codUnidade, so the close
            // step on the next line runs after the posted changes are written.
            await orcamento.GravaOrcamento(orcamento, false, orcamento.codUnidade);
            return new Orcamento().FechaOrcamento(orcamento, visualizaPdf);
        }

        [Authorize(Roles = "Service")]
        [System.Web.Http.HttpPost]
        public bool ReabrirOrcamento(int codInterno, string status)
        {
            return new Orcamento().ReabrirOrcamento(codInterno, status);
        }

        [Authorize(Roles = "Service")]
        [System.Web.Http.HttpPost]
        public async Task<Orcamento> AtualizaOrcamento([FromBody] JObject obj, int codUnidade, int empresa, bool atualizaModelo)
        {
            // With atualizaModelo true, the update goes through SalvaOrcamento with decomporkit
            // false, which also reads "usuario" from the body. Otherwise only "orcamento" is read
            // and saved through GravaOrcamento.
            if (atualizaModelo)
            {
                return await this.SalvaOrcamento(obj, codUnidade, empresa, false);
            }
            else
            {
                // If the body has no "orcamento" property, the indexer returns null and this line
                // throws NullReferenceException.
                Orcamento orcamento = obj["orcamento"].ToObject<Orcamento>();
                return await orcamento.GravaOrcamento(orcamento, false, codUnidade);
            }
        }

        [Authorize(Roles = "Service")]
        [System.Web.Http.HttpPut]
        public async Task<Orcamento> SalvaOrcamento([FromBody] JObject obj, int codUnidade, int empresa, bool decomporkit = false)
        {

            // The body must be a JSON object with both "orcamento" and "usuario" properties. A
            // missing one makes the indexer return null and ToObject throw.
            Orcamento orcamento = obj["orcamento"].ToObject<Orcamento>();
            Login.Usuario user = obj["usuario"].ToObject<Login.Usuario>();

            // decomporkit is false unless the query sets it.
            return await orcamento.AtualizaModeloOrcamento(orcamento, user, codUnidade, empresa, decomporkit);

        }

        /// <summary>
        /// This action has no Authorize attribute. Its calls are logged under "GET Orcamento".
        /// </summary>
        [System.Web.Http.HttpGet]
        public async Task<HttpResponseMessage> GetArquivosOrcamentos(int empresa, int unidade)
        {
            try
            {
                LogHandler.WriteAlertLog($"GetArquivosOrcamentos(empresa: {empresa}, unidade: {unidade})", "GET Orcamento");

                ArquivoMobile arquivo = new ArquivoMobile();

                UnidadeModel un = Unidade.BuscarUnidade(unidade);
                // Units with S3Ativo get their model files from
                // ArquivoMobile.BuscarModelosOrcamento. Others get them from the static
                // Orcamento.GetArquivosOrcamentos.
                var retorno = un.S3Ativo ? await arquivo.BuscarModelosOrcamento(empresa, unidade) : Orcamento.GetArquivosOrcamentos(empresa, unidade);

                return Request.CreateResponse(HttpStatusCode.OK, retorno);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog($"GetArquivosOrcamentos(empresa: {empresa}, unidade: {unidade})", ex.Message, "GET Orcamento");
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        [Authorize(Roles = "Service")]
        [System.Web.Http.HttpGet]
        [System.Web.Http.Route("api/v1/Orcamento/produtos-orcamento")]
        public HttpResponseMessage ListarProdutosOrcamento(int codFuncionario, int empresa, int unidade, String filtroProd = "", int codTabela = 0, int paginacao = 0)
        {
            try
            {
                // Both identifiers are checked before any query runs. For example, empresa=0
                // returns 400 "Parâmetro empresa é inválido" without calling the model, and
                // unidade=-1 returns the unidade message.
                if (empresa <= 0)
                    return Request.CreateResponse(HttpStatusCode.BadRequest, "Parâmetro empresa é inválido");
                if (unidade <= 0)
                    return Request.CreateResponse(HttpStatusCode.BadRequest, "Parâmetro unidade é inválido");
                // filtroProd, codTabela and paginacao default to "", 0 and 0. The final argument
                // is always false here.
                List<OrcamentosProdutos> listaProdutosOrcamentos = new Orcamento().BuscaProdutoExecutaV2(codFuncionario, filtroProd, empresa, codTabela, paginacao, unidade, false);
                return Request.CreateResponse(HttpStatusCode.OK, listaProdutosOrcamentos);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

    }
}
