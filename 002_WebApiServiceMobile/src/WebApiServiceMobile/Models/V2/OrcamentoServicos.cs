/*
 * Lists budgets for a company's unit as OrcamentosGeral objects. It resolves the unit and reads
 * one entity setting up front. It then builds the SQL by replacing the @AND and @ORDER markers in
 * ConsultaOrcamentoSQL with the condition and order text, binds the parameters and maps each row.
 * While mapping, it works out the derived totals, translates code letters into labels, runs
 * per-row lookups and loads the products. Any failure is logged and rethrown as a new Exception.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web;
using System.Reflection;


using System.Data;
using WebApiServiceMobile.Handlers;

namespace WebApiServiceMobile.Models.V2
{
    public partial class Orcamento
    {
        /// <summary>
        /// Each boolean flag, the filter, the seller and the prospect go only to
        /// RetornaCondicoesOrcamento, which turns them into the WHERE text. The paging value and
        /// the prospect are also bound as parameters.
        /// </summary>
        public List<OrcamentosGeral> ListarOrcamentosGeral(int paginacao, string filtro, int codVendedor, char ordenacao, bool abertos, bool cancelados, bool encerrados, bool fechados, bool liberados, bool pendenteLiberacao, int codEmpresa, int codProspect = 0)
        {
            try
            {
                List<OrcamentosGeral> pOrcamento = new List<OrcamentosGeral>();

                int codUnidade = Funcoes.RetornaCodUnidade(codEmpresa);

                Entidade pEntidade = new Entidade();
                // Indexes the first item of the entity 270 lookup for the unit without checking it
                // exists. An empty result throws here, and the catch block logs and rethrows it.
                // The value read here decides which vehicle column feeds totalVeiculosMensal for
                // every row.
                var existeClientesMesmoCliente = Convert.ToInt32(pEntidade.BuscarDadosEntidades(270, codUnidade)[0].codigo);

                using (SqlConnection sqlConnection = new SqlConnection(Funcoes.ConnString(false)))
                {
                    sqlConnection.Open();
                    // The condition and order text are spliced into the query before it runs. Any
                    // variable that text references must be among those added below, or SQL Server
                    // rejects the command.
                    using (SqlCommand command = new SqlCommand(ConsultaOrcamentoSQL.Replace("@AND", RetornaCondicoesOrcamento(abertos, cancelados, encerrados, fechados, liberados, pendenteLiberacao, filtro, codProspect, codVendedor, codUnidade, codEmpresa)).Replace("@ORDER", RetornaFiltroOrdem(ordenacao)), sqlConnection))
                    {
                        // @paginacao and @codProspect are always bound, even when codProspect
                        // keeps its default of 0.
                        command.Parameters.Add("@paginacao", SqlDbType.Int).Value = paginacao;
                        command.Parameters.Add("@codProspect", SqlDbType.Int).Value = codProspect;

                        // The filter is trimmed and wrapped for a LIKE match, so " abc " becomes
                        // "%abc%". A whitespace-only filter becomes "%%" and matches everything.
                        // When the filter is empty, @filtro is not declared.
                        if (!string.IsNullOrEmpty(filtro) && filtro.Length > 0)
                        {
                            command.Parameters.Add("@filtro", SqlDbType.NVarChar).Value = "%" + filtro.Trim() + "%";
                        }

                        // @Codvendedor exists only for a positive seller code, so a seller filter
                        // applies only in that case.
                        if (codVendedor > 0)
                        {
                            command.Parameters.Add("@Codvendedor", SqlDbType.Int).Value = codVendedor;
                        }


                        using (SqlDataReader sqlDataReader = command.ExecuteReader())
                        {
                            while (sqlDataReader.Read())
                            {
                                OrcamentosGeral pOrcamentoIndividual = new OrcamentosGeral();

                                pOrcamentoIndividual.codInterno = Convert.ToInt32(Funcoes.DbNull(sqlDataReader, "CodInterno"));
                                pOrcamentoIndividual.numOrcamento = Convert.ToInt32(Funcoes.DbNull(sqlDataReader, "NumOrçamento"));
                                pOrcamentoIndividual.codCliente = Convert.ToInt32(Funcoes.DbNull(sqlDataReader, "Cliente"));
                                // Only a stored value of exactly 1 counts as a new client. Any
                                // other number gives false.
                                pOrcamentoIndividual.clienteNovo = Convert.ToInt32(Funcoes.DbNull(sqlDataReader, "ClienteNovo")) == 1 ? true : false;
                                pOrcamentoIndividual.codEmpresa = Convert.ToInt32(Funcoes.DbNull(sqlDataReader, "Empresa"));
                                pOrcamentoIndividual.planilha = Convert.ToInt32(Funcoes.DbNull(sqlDataReader, "Planílha"));
                                pOrcamentoIndividual.preOrcamento = Convert.ToInt32(Funcoes.DbNull(sqlDataReader, "PréOrçamento"));
                                pOrcamentoIndividual.codTabelaPrecos = Convert.ToInt32(Funcoes.DbNull(sqlDataReader, "CodTabela"));
                                pOrcamentoIndividual.gecom = Convert.ToInt32(Funcoes.DbNull(sqlDataReader, "Gecom"));
                                // Emissão is converted directly rather than through DbNull, so
                                // this column must hold a date in every row.
                                pOrcamentoIndividual.emissao = Convert.ToDateTime(sqlDataReader["Emissão"]);
                                pOrcamentoIndividual.clienteNome = sqlDataReader["ClienteNome"].ToString();
                                pOrcamentoIndividual.CGCCPF = Convert.ToString(Funcoes.DbNull(sqlDataReader, "CGCCPF"));
                                pOrcamentoIndividual.usuario = sqlDataReader["Usuário"].ToString();
                                pOrcamentoIndividual.validade = Convert.ToDateTime(Funcoes.DbNull(sqlDataReader, "Validade"));
                                pOrcamentoIndividual.pDesconto = Convert.ToDecimal(Funcoes.DbNull(sqlDataReader, "PDesconto"));
                                pOrcamentoIndividual.desconto = Convert.ToDecimal(Funcoes.DbNull(sqlDataReader, "Desconto"));
                                pOrcamentoIndividual.modalidade = Convert.ToString(Funcoes.DbNull(sqlDataReader, "Modalidade"));
                                // Maps the code letter to a label. "V" gives Venda and "L" gives
                                // Locação. Any other value, including an empty one, gives
                                // Rastreamento.
                                pOrcamentoIndividual.modalidade = (pOrcamentoIndividual.modalidade == "V" ? "Venda" : pOrcamentoIndividual.modalidade == "L" ? "Locação" : "Rastreamento");
                                pOrcamentoIndividual.valorMonitoramento = Convert.ToDecimal(Funcoes.DbNull(sqlDataReader, "ValorMonitoramento"));
                                pOrcamentoIndividual.totalProdutos = Convert.ToDecimal(Funcoes.DbNull(sqlDataReader, "TotalProdutos"));
                                pOrcamentoIndividual.totalServicos = Convert.ToDecimal(Funcoes.DbNull(sqlDataReader, "TotalServiços"));

                                pOrcamentoIndividual.totalServicoUnitario = Convert.ToDecimal(Funcoes.DbNull(sqlDataReader, "totalServicoUnitario"));
                                pOrcamentoIndividual.valorComodato = Convert.ToDecimal(Funcoes.DbNull(sqlDataReader, "valorComodato"));
                                pOrcamentoIndividual.totalServicoMensal = Convert.ToDecimal(Funcoes.DbNull(sqlDataReader, "totalServicoMensal"));
                                pOrcamentoIndividual.totalRecorrente = pOrcamentoIndividual.totalServicoMensal;
                                pOrcamentoIndividual.totalVeiculosMensal = existeClientesMesmoCliente < 0 ? Convert.ToDecimal(Funcoes.DbNull(sqlDataReader, "veiculoMensalDetalhaVeiculo")) + Convert.ToDecimal(Funcoes.DbNull(sqlDataReader, "totalServicoMensal")) : Convert.ToDecimal(Funcoes.DbNull(sqlDataReader, "VeiculoMensal")) + Convert.ToDecimal(Funcoes.DbNull(sqlDataReader, "totalServicoMensal"));
                                pOrcamentoIndividual.totalRecorrente += pOrcamentoIndividual.valorComodato;
                                pOrcamentoIndividual.totalRecorrente += Convert.ToDecimal(Funcoes.DbNull(sqlDataReader, "ValorMonitoramento"));
                                pOrcamentoIndividual.totalServicoMensal += pOrcamentoIndividual.valorComodato;
                                // The budget total sums only products and one-off services. The
                                // recurring amounts stay separate.
                                pOrcamentoIndividual.totalOrcamentos = pOrcamentoIndividual.totalServicos + pOrcamentoIndividual.totalProdutos;
                                pOrcamentoIndividual.codProspect = Convert.ToInt32(Funcoes.DbNull(sqlDataReader, "Prospect"));
                                pOrcamentoIndividual.codContato = Convert.ToInt32(Funcoes.DbNull(sqlDataReader, "CodContato"));
                                pOrcamentoIndividual.nomeContato = sqlDataReader["nomeContato"].ToString();
                                pOrcamentoIndividual.email = sqlDataReader["Email"].ToString();
                                pOrcamentoIndividual.titulo = Convert.ToString(Funcoes.DbNull(sqlDataReader, "Titulo"));
                                pOrcamentoIndividual.tipoServico = Convert.ToInt32(Funcoes.DbNull(sqlDataReader, "TipoServiço"));
                                pOrcamentoIndividual.descreveTipoServico = "" + Convert.ToString(Funcoes.Pesquisa("Descreve", "DadosEntidades", "CodEntidade=249 And Codigo='" + pOrcamentoIndividual.tipoServico + "'", false)).Trim();
                                pOrcamentoIndividual.formaPagamento = Convert.ToInt32(Funcoes.DbNull(sqlDataReader, "FormaPagto"));
                                // Another per-row lookup, this time for the payment form
                                // description, returned trimmed and in upper case.
                                pOrcamentoIndividual.formaPagamentoDescreve = Convert.ToString(Funcoes.Pesquisa("FormaPagto", "FormasPagto", "CodFormaPagto=" + pOrcamentoIndividual.formaPagamento, false)).ToUpper().Trim();
                                pOrcamentoIndividual.aceDigitalCodigo = Convert.ToInt32(Funcoes.DbNull(sqlDataReader, "Ace_Codigo"));
                                var aceStatus = Convert.ToString(Funcoes.DbNull(sqlDataReader, "Ace_Status"));
                                // Translates the acceptance status letter. A, C, F and N each have
                                // a label, and any other value, including an empty one, becomes
                                // "Sem Aceite".
                                pOrcamentoIndividual.aceDigitalStatus = aceStatus == "A" ? "Aberto" : aceStatus == "C" ? "Cancelado" : aceStatus == "F" ? "Fechado" : aceStatus == "N" ? "Negado" : "Sem Aceite";
                                pOrcamentoIndividual.aceDigitalPdf = Convert.ToString(Funcoes.DbNull(sqlDataReader, "Ace_Pdf"));
                                pOrcamentoIndividual.aceDigitalEmail = Convert.ToString(Funcoes.DbNull(sqlDataReader, "Ace_Email"));
                                pOrcamentoIndividual.aceDigitalTipo = Convert.ToString(Funcoes.DbNull(sqlDataReader, "Ace_Tipo"));
                                pOrcamentoIndividual.aceDigitalAtdCodigo = Convert.ToInt32(Funcoes.DbNull(sqlDataReader, "Adt_Codigo"));
                                string sTipoServ = pOrcamentoIndividual.descreveTipoServico;
                                if (sTipoServ == "")
                                {
                                    pOrcamentoIndividual.descreveTipoServico = "Monitoramento";
                                }
                                // The status text is translated by RetornaStatusOrcamento, and
                                // products are loaded by planilha. Both run while the reader is
                                // still open, once per row.
                                pOrcamentoIndividual.status = RetornaStatusOrcamento(sqlDataReader["Status"].ToString());
                                pOrcamentoIndividual.produtos = this.PopularProdutosOrcamento(pOrcamentoIndividual.planilha);
                                pOrcamento.Add(pOrcamentoIndividual);
                            }
                        }
                    }
                }
                // Returns an empty list when no rows match.
                return pOrcamento;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                // The rethrown exception carries only the original message and source. Its type
                // and stack trace are not kept, so callers must rely on the log written just above
                // for details.
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }
    }
}
