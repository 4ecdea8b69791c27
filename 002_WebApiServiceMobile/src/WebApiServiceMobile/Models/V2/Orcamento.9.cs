using System;
using System.Web;
using System.Data.SqlClient;
using Newtonsoft.Json;

namespace WebApiServiceMobile.Models.V2
{
    public partial class Orcamento
    {
        /// <summary>
        /// Returns an object with produtoCancelado and produtosSemEstoque, both empty strings when
        /// the quote passes, so callers test each for "".
        /// </summary>
        public dynamic ValidaProdutos(Orcamento orcamento)
        {
            try
            {
                dynamic parametro = new System.Dynamic.ExpandoObject();
                parametro.produtoCancelado = "";
                parametro.produtosSemEstoque = "";

                // Stops at the first cancelled product; the stock check then never runs, so only
                // one problem type is reported per call.
                for (int i = 0; i < orcamento.produtos.Count; i++)
                {

                    int codProduto = Convert.ToInt32(orcamento.produtos[i].codProduto);
                    if (Convert.ToBoolean(Funcoes.Pesquisa("Cancelado", "Produtos", "CodProduto=" + codProduto)) == true)
                    {
                        parametro.produtoCancelado = Funcoes.PadLeft(Convert.ToInt32(orcamento.produtos[i].codProduto), 8) + " - " + orcamento.produtos[i].descricao;
                        break;
                    }
                }

                // Stock is checked only when no product was cancelled.
                if (parametro.produtoCancelado == "")
                {
                    int codEmpresa = Convert.ToInt32(orcamento.codEmpresa);
                    int empresa = Convert.ToInt32(Funcoes.Pesquisa("Unidade", "Empresas", "CodEmpresa=" + codEmpresa));
                    bool exigeEstoque = false;

                    // The unit requires stock when DadosEntidades holds a nonzero Codigo for
                    // entity 205 and this unit; "0" or 0 leaves the check off.
                    if (Convert.ToInt32(Funcoes.Pesquisa("RTrim(Codigo)", "DadosEntidades", "CodEntidade=205 And Unidade=" + empresa)) != 0)
                    {
                        exigeEstoque = true;
                    }

                    if (exigeEstoque)
                    {
                        string listaEmpresas = "";

                        using (SqlConnection conn = new SqlConnection(Funcoes.ConnString()))
                        {
                            conn.Open();
                            using (SqlCommand cmd = new SqlCommand())
                            {

                                // Stock is pooled across every company sharing this company's
                                // Conciliadora, e.g. companies 3, 7 and 9 give "3, 7, 9" for the
                                // IN clause.
                                int empConciliadora = Convert.ToInt32(Funcoes.Pesquisa("Conciliadora", "Empresas", "CodEmpresa=" + codEmpresa));
                                cmd.CommandText = "Select CodEmpresa From Empresas Where Conciliadora=" + empConciliadora + " Order By CodEmpresa";
                                cmd.Connection = conn;

                                using (SqlDataReader reader = cmd.ExecuteReader())
                                {
                                    while (reader.Read())
                                    {
                                        if (listaEmpresas == "")
                                        {
                                            listaEmpresas = Convert.ToString(Funcoes.DbNull(reader, "CodEmpresa"));
                                        }
                                        else
                                        {
                                            listaEmpresas += ", " + Convert.ToString(Funcoes.DbNull(reader, "CodEmpresa"));
                                        }
                                    }
                                }
                            }
                        }

                        // Every short product is listed, not just the first.
                        for (int i = 0; i < orcamento.produtos.Count; i++)
                        {

                            int codProduto = Convert.ToInt32(orcamento.produtos[i].codProduto);
                            // Only TipoEstoque=1 counts. If no rows match, Sum returns NULL and
                            // the converted value must be zero for a product to show as short.
                            decimal estoque = Convert.ToDecimal(Funcoes.Pesquisa("Sum(Estoque)", "LocalizaProdutos", "CodProduto=" + codProduto + " And TipoEstoque=1 And CodEmpresa In (" + listaEmpresas + ")"));
                            // A product is short when quantity exceeds pooled stock; equal
                            // quantity passes, e.g. stock 5 and sale 5 gives 0.
                            if (estoque - orcamento.produtos[i].quantidade < 0)
                            {
                                // The header with quote number and client is written once, before
                                // the first short product.
                                if (parametro.produtosSemEstoque == "")
                                {
                                    parametro.produtosSemEstoque = "Liberar Orçamento com Produtos em Falta de Estoque \n Orçamento: " + Funcoes.PadLeft(orcamento.numOrcamento, 6) + " - " + orcamento.clienteNome + " \n ";
                                }

                                string msgProdutosSemEstoque = "\n Prod " + Funcoes.PadLeft(orcamento.produtos[i].codProduto, 8) + " - " + orcamento.produtos[i].descricao + " - Venda: " + orcamento.produtos[i].quantidade + " - Estoque: " + estoque;
                                parametro.produtosSemEstoque += msgProdutosSemEstoque;
                            }
                        }
                    }
                }

                return parametro;
            }
            catch (Exception ex)
            {
                WebApiServiceMobile.Handlers.LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                // The error is logged here and rethrown as a new exception, so callers see only
                // the source and message.
                throw new Exception(ex.Source + " - " + ex.Message);
            }
        }

        public bool ValidaAcaoVendaEfetiva(int codProspect)
        {
            try
            {
                // True when the prospect has at least one sales action at probability 100.
                if(Convert.ToInt16(Funcoes.Pesquisa("COUNT(1)", "ProspectsAçãoVendas", string.Format("CodProspect = {0} AND Probabilidade = 100", codProspect))) < 1)
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                WebApiServiceMobile.Handlers.LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message);
            }
        }
    }
}
