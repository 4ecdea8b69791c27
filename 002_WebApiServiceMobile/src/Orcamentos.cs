/*
 * Orcamentos is the quote model exposed through FluorineFx remoting. It holds client, billing,
 * invoice-address, representative, communication and payment fields, plus product, service and
 * extra-service lists. Two static helpers read from the database. GetOrcamentoById runs inside a
 * caller's connection and transaction and fills only the dates and quote number. buscaServico
 * opens its own connection and maps rows of Serviços into OrcamentoServicos, the service line type
 * declared at the end of the file.
 */
using FluorineFx;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

/// <summary>
/// Summary description for Orcamentos
/// </summary>
[RemotingService]
public class Orcamentos
{
    public Int32 codInterno { get; set; }
    public Int32 numOrcamento { get; set; }
    public Int32 codCliente { get; set; }
    public Int32 codProspect { get; set; }
    public Int32 codContato { get; set; }
    public string nomeContato { get; set; }
    public Int32 codEmpresa { get; set; }
    public DateTime emissao { get; set; }
    public string clienteNome { get; set; }
    public Int32 codVendedor { get; set; }
    public Int32 gecom { get; set; }
    public string gecomNome { get; set; }
    public string usuario { get; set; }
    public Int32 formaPagamento { get; set; }
    public string formaPagamentoDescreve { get; set; }
    public Int32 condicaoPagamento { get; set; }
    public Int32 preOrcamento { get; set; }
    public string preOrcamentoDescreve { get; set; }
    public string observacoes { get; set; }
    public string status { get; set; }

    public decimal pDesconto { get; set; }
    public decimal desconto { get; set; }

    public decimal valorMonitoramento { get; set; }

    public decimal totalProdutos { get; set; }
    public decimal totalServicos { get; set; }

    public Int32 planilha { get; set; }

    public char modalidade { get; set; }

    public decimal valorComodato { get; set; }

    public decimal pDescontoServ { get; set; }
    public decimal descontoServ { get; set; }

    /// <summary>
    /// These lists start null; nothing in this class creates them.
    /// </summary>
    public List<OrcamentosProdutos> produtos { get; set; }
    public List<OrcamentoServicos> servicos { get; set; }
    public List<ServicosAdicionais> servicosAdicionais { get; set; }

    public string CGCCPF { get; set; }
    public string fantasia { get; set; }
    public string inscricao { get; set; }
    public string inscricaoMunicipal { get; set; }
    public string endereco { get; set; }
    public string complEndereco { get; set; }
    public string numCasa { get; set; }
    public string bairro { get; set; }
    public string cidade { get; set; }
    public string estado { get; set; }
    public string telefone { get; set; }
    public string fax { get; set; }
    public string celular { get; set; }
    public string cep { get; set; }
    public string email { get; set; }

    public string cobEndereco { get; set; }
    public string cobNumCasa { get; set; }
    public string cobComplEndereco { get; set; }
    public string cobBairro { get; set; }
    public string cobCidade { get; set; }
    public string cobEstado { get; set; }
    public string cobCEP { get; set; }
    public string cobFone { get; set; }
    public string cobEmail { get; set; }

    public string nfEndereco { get; set; }
    public string nfNumCasa { get; set; }
    public string nfComplEndereco { get; set; }
    public string nfBairro { get; set; }
    public string nfCidade { get; set; }
    public string nfEstado { get; set; }
    public string nfCEP { get; set; }
    public string nfEmail { get; set; }

    public string representante { get; set; }
    public string repRG { get; set; }
    public string repCPF { get; set; }
    public string repEndereco { get; set; }
    public string repNumCasa { get; set; }
    public string repBairro { get; set; }
    public string repCidade { get; set; }
    public string repEstado { get; set; }
    public string repCEP { get; set; }

    public Boolean comuFone { get; set; }
    public string comuFoneHoraTeste { get; set; }

    public Boolean comuRadio { get; set; }
    public int comuTesteRadio { get; set; }

    public bool comuGPRS { get; set; }

    public bool comuInternet { get; set; }
    public string comuTipoInternet { get; set; }

    public string comuArea { get; set; }
    public string comuFormaPagto { get; set; }
    public string cardNum1 { get; set; }
    public string cardNum2 { get; set; }
    public string cardNum3 { get; set; }
    public string cardNum4 { get; set; }
    public string cardNome { get; set; }
    public string cardValidade { get; set; }
    public string cardCCV { get; set; }

    public DateTime fechamento { get; set; }
    public DateTime validade { get; set; }

    public int codTabelaPrecos { get; set; }
    public string nomeTabelaPrecos { get; set; }
    public string titulo { get; set; }
    public int tipoServico { get; set; }
    public string descreveTipoServico { get; set; }

    public decimal veiculosQuantidade { get; set; }
    public decimal veiculosMensal { get; set; }
    public decimal veiculosComodato { get; set; }
    public int diaVencimento { get; set; }

    public string encodeAssinatura { get; set; }

    /// <summary>
    /// Uses the caller's open connection and transaction, so it can read rows that transaction has
    /// written but not committed, and it leaves both open. With no matching row every field keeps
    /// its default, and with several rows the last one read wins. Only emissao, validade,
    /// fechamento and numOrcamento are set.
    /// </summary>
    public static Orcamentos GetOrcamentoById(int codOrcamento, SqlConnection con, SqlTransaction trans)
    {
        try
        {
            Orcamentos oOrcamento = new Orcamentos();

            // codOrcamento is an int, so the concatenated text is always a plain number.
            string strSql = "SELECT fechamento, Emissão, Validade, NumOrçamento FROM Orçamentos WHERE CodInterno = " + codOrcamento;

            using (SqlCommand cmd = new SqlCommand(strSql, con, trans))
            using (SqlDataReader dr = cmd.ExecuteReader())
            {
                while (dr.Read())
                {
                    oOrcamento.emissao = Convert.ToDateTime(Funcoes.DbNull(dr, "Emissão"));
                    oOrcamento.validade = Convert.ToDateTime(Funcoes.DbNull(dr, "Validade"));
                    oOrcamento.fechamento = Convert.ToDateTime(Funcoes.DbNull(dr, "fechamento"));
                    oOrcamento.numOrcamento = Convert.ToInt32(Funcoes.DbNull(dr, "NumOrçamento"));
                }
            }
            return oOrcamento;
        }
        catch (Exception err)
        {
            // Errors are rethrown as a plain Exception carrying only the message and source.
            throw new Exception(err.Message + " - " + err.Source);
        }
    }

    /// <summary>
    /// filtro is inserted verbatim as the leading WHERE predicate, so it must be valid SQL against
    /// Serviços. AND binds tighter than OR, so the condition reads as (filtro AND not inactive) OR
    /// Unidade = 0. Rows with Unidade 0 are therefore returned whatever the filter and Inativo say.
    /// </summary>
    public static List<OrcamentoServicos> buscaServico(string filtro)
    {
        try
        {
            List<OrcamentoServicos> arrServico = new List<OrcamentoServicos>();

            using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
            {
                con.Open();

                using (SqlCommand cmd = new SqlCommand(string.Format(@"SELECT
                                            CodServiço, Descrição, AlteraDescrição, CobraLocado, SomaPontos, Custo, Unitário, GrupoOrçamento, CustoTécnico
                                         FROM Serviços WHERE {0} And Isnull(Inativo,0)=0 OR Unidade = 0 Order By Descrição", filtro), con))
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        OrcamentoServicos serv = new OrcamentoServicos();
                        serv.codServico = Convert.ToInt32(Funcoes.DbNull(dr, "CodServiço"));
                        serv.descricao = Convert.ToString(Funcoes.DbNull(dr, "Descrição"));
                        // forcaCobraLocado keeps the column value, while cobraLocado always starts
                        // true; the two are separate flags on the line.
                        serv.forcaCobraLocado = Convert.ToBoolean(Funcoes.DbNull(dr, "CobraLocado"));
                        serv.cobraLocado = true;
                        serv.alteraDescricao = Convert.ToBoolean(Funcoes.DbNull(dr, "AlteraDescrição"));
                        serv.somaPontos = Convert.ToBoolean(Funcoes.DbNull(dr, "SomaPontos"));
                        serv.custo = Convert.ToDecimal(Funcoes.DbNull(dr, "Custo"));
                        serv.preco = Convert.ToDecimal(Funcoes.DbNull(dr, "Unitário"));
                        serv.grupoOrcamento = Convert.ToString(Funcoes.DbNull(dr, "GrupoOrçamento"));
                        // precoVenda starts equal to preco, both taken from Unitário.
                        serv.precoVenda = serv.preco;
                        serv.custoTecnico = Convert.ToDecimal(Funcoes.DbNull(dr, "CustoTécnico"));
                        arrServico.Add(serv);
                    }
                }


            }
            return arrServico;
        }
        catch (Exception err)
        {
            throw new Exception(err.Message + " - " + err.Source);
        }
    }
}

/// <summary>
/// Service line of a quote, also exposed for remoting. buscaServico fills the catalogue fields and
/// leaves quantity, discounts, bruto, unitario, precoReal and precoOriginal at zero.
/// </summary>
[RemotingService]
public class OrcamentoServicos
{
    public int codServico { get; set; }
    public string descricao { get; set; }

    public decimal custo { get; set; }
    public decimal preco { get; set; }
    public decimal precoVenda { get; set; }
    public decimal precoOriginal { get; set; }
    public decimal unitario { get; set; }
    public decimal precoReal { get; set; }
    public decimal bruto { get; set; }
    public decimal quantidade { get; set; }
    public decimal desconto { get; set; }
    public decimal pDesconto { get; set; }

    public bool cobraLocado { get; set; }
    public bool forcaCobraLocado { get; set; }

    public bool somaPontos { get; set; }
    public string grupoOrcamento { get; set; }
    public bool alteraDescricao { get; set; }
    public decimal custoTecnico { get; set; }
}
