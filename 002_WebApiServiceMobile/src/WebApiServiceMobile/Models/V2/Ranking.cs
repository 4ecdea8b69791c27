/*
 * Builds a per-seller sales ranking for one unit by running one SQL query and turning each result
 * row into a Ranking object. retornaRanking opens a connection, binds month, year and unit, runs
 * the query text from GetScriptRanking, and fills each metric as an ExpandoObject with a daily
 * ("diario") and a monthly ("mensal") decimal. The database computes daily figures against its own
 * current date. Monthly figures use the month and year parameters, which default to the
 * application clock's current month and year. Ranking is both the row type and the holder of the
 * loader method, so a caller needs an instance only to call retornaRanking.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Dynamic;
using System.Web;
using WebApiServiceMobile.Handlers;



namespace WebApiServiceMobile.Models.V2
{
    public class Ranking
    {
            /// <summary>
            /// Filled from the CodCliente column, which comes from Clientes rows with Tipo 'V' in
            /// the requested unit.
            /// </summary>
            public int codVendedor;
            public string nome;
            /// <summary>
            /// Each dynamic metric starts as an empty ExpandoObject, and retornaRanking adds its
            /// diario and mensal members. Reading those members on an instance that did not come
            /// from retornaRanking fails at runtime binding.
            /// </summary>
            public dynamic prospects = new ExpandoObject();
            public dynamic acoes = new ExpandoObject();
            
            /// <summary>
            /// Recurring value (ValorComodato plus ValorMonitoramento) plus additional service
            /// values, counted only for quotes with status F, L, E or P whose Fechamento falls in
            /// the period.
            /// </summary>
            public dynamic servicosMensais = new ExpandoObject();
            public dynamic servicosUnitarios = new ExpandoObject();
            public dynamic propostas = new ExpandoObject();
            public dynamic equipamentos = new ExpandoObject();
            public dynamic fechamentos = new ExpandoObject();
            /// <summary>
            /// Not read from the query; retornaRanking derives it from equipamentos plus
            /// servicosUnitarios.
            /// </summary>
            public dynamic produtosServicos = new ExpandoObject();
            public Ranking() { }

        /// <summary>
        /// Returns one entry per seller of the unit, including sellers with no activity in either
        /// period, whose values come back as zero counts and zero sums. The query has no ORDER BY,
        /// so the list keeps the order in which the database returns rows.
        /// </summary>
        public List<Ranking> retornaRanking(int codUnidade, int mes = 0, int ano = 0)
        {
            try
            {
                // Logs the call arguments before any database work, so the log records failed
                // calls as well.
                LogHandler.WriteAlertLog($"retornaRanking({codUnidade}, {mes}, {ano})", "Ranking");

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand command = new SqlCommand(GetScriptRanking, conn))
                    {
                        var lt = new List<Ranking>();
                        // Zero stands for the current period. For example, retornaRanking(5, 3)
                        // binds @mes=3 and, because ano defaults to 0, @ano to the current year.
                        // DateTime.Now is the web server's clock, whereas the daily columns use
                        // the database's GetDate().
                        command.Parameters.AddWithValue("@mes", (mes == 0 ? DateTime.Now.Month : mes));
                        command.Parameters.AddWithValue("@ano", (ano == 0 ? DateTime.Now.Year : ano));
                        command.Parameters.AddWithValue("@codUnidade", codUnidade);

                        // Each row read is one seller, already aggregated by the query's GROUP BY.
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                var dic = new Ranking
                                {
                                    codVendedor = Convert.ToInt32(Funcoes.DbNull(reader, "CodCliente")),
                                    nome = Convert.ToString(Funcoes.DbNull(reader, "Nome"))
                                };
                                // Column names here must match the aliases in GetScriptRanking
                                // exactly. Note that equipamentos reads the TotalProdutos columns.
                                dic.acoes.diario = Convert.ToDecimal(Funcoes.DbNull(reader, "Acoes"));
                                dic.propostas.diario = Convert.ToDecimal(Funcoes.DbNull(reader, "Propostas"));
                                dic.prospects.diario = Convert.ToDecimal(Funcoes.DbNull(reader, "Prospects"));
                                dic.fechamentos.diario = Convert.ToDecimal(Funcoes.DbNull(reader, "Fechamentos"));
                                dic.equipamentos.diario = Convert.ToDecimal(Funcoes.DbNull(reader, "TotalProdutos"));
                                dic.servicosMensais.diario = Convert.ToDecimal(Funcoes.DbNull(reader, "ServicosMensais"));
                                dic.servicosUnitarios.diario = Convert.ToDecimal(Funcoes.DbNull(reader, "ServicosUnitarios"));

                                dic.acoes.mensal = Convert.ToDecimal(Funcoes.DbNull(reader, "AcoesMes"));
                                dic.propostas.mensal = Convert.ToDecimal(Funcoes.DbNull(reader, "PropostasMes"));
                                dic.prospects.mensal = Convert.ToDecimal(Funcoes.DbNull(reader, "ProspectsMes"));
                                dic.fechamentos.mensal = Convert.ToDecimal(Funcoes.DbNull(reader, "FechamentosMes"));
                                dic.servicosMensais.mensal = Convert.ToDecimal(Funcoes.DbNull(reader, "ServicosMensaisMes"));
                                dic.servicosUnitarios.mensal = Convert.ToDecimal(Funcoes.DbNull(reader, "ServicosUnitariosMes"));
                                dic.equipamentos.mensal = Convert.ToDecimal(Funcoes.DbNull(reader, "TotalProdutosMes"));
                                // Both operands are decimals held in dynamic members, so the
                                // addition is resolved at runtime as decimal addition. For
                                // example, TotalProdutos 1200 and ServicosUnitarios 300 give
                                // produtosServicos.diario 1500.
                                dic.produtosServicos.diario = dic.equipamentos.diario + dic.servicosUnitarios.diario;
                                dic.produtosServicos.mensal = dic.equipamentos.mensal + dic.servicosUnitarios.mensal;

                                lt.Add(dic);
                            }
                        }
                        // Returning inside the using blocks disposes the reader, command and
                        // connection before the list reaches the caller.
                        return lt;
                    }
                }
            }
            catch (Exception cx)
            {
                LogHandler.WriteErrorLog("retornaRanking", $"{cx.Message}", "Ranking");
                // The caller gets a plain Exception whose message joins the original message and
                // its Source. The original exception is not attached as an inner exception, so its
                // type and stack trace are not passed on.
                throw new Exception(cx.Message + " - " + cx.Source);
            }
        }

        private static string GetScriptRanking
        {
            get
            {
                // The four LEFT JOINs multiply rows per seller. A seller with 2 prospects and 3
                // actions today already yields 6 joined rows before the monthly joins, and
                // COUNT(DISTINCT) still reports Prospects=2 and Acoes=3. Value columns use scalar
                // subqueries so that this multiplication cannot inflate the sums. ISNULL turns an
                // empty SUM into 0. A quote with no additional services joins to NULL, which SUM
                // ignores.
                return @"
				WITH 
					OrcamentosD AS (
						SELECT o.CodInterno, o.Planílha, o.Emissão , o.Fechamento, o.Vendedor, o.Status, 
						(o.ValorComodato + o.ValorMonitoramento) ValorMensal, o.TotalServiços, o.TotalProdutos
						FROM Orçamentos o  
						WHERE 
                      CAST(Emissão AS DATE) = CAST(GetDate() AS DATE) OR
                      CAST(Fechamento AS DATE) = CAST(GetDate() AS DATE)
                ),
                OrcamentosM AS (
                   SELECT o.CodInterno, o.Planílha, o.Emissão , o.Fechamento, o.Vendedor, o.Status,
                   (o.ValorComodato + o.ValorMonitoramento) ValorMensal, o.TotalServiços, o.TotalProdutos
                   FROM Orçamentos o  
                   WHERE 
                      (Month(Emissão) = @mes AND YEAR(Emissão) = @ano) OR
                      (Month(Fechamento) = @mes AND YEAR(Fechamento) = @ano)
                ),
                c AS (
                   SELECT c.CodCliente, c.Nome
                     FROM Clientes c							 
                    WHERE c.Tipo='V' 
                      AND c.Unidade= @codUnidade
                )

            SELECT c.CodCliente, c.Nome,
                COUNT(DISTINCT VProspects.CodProspect) AS Prospects,
                COUNT(DISTINCT VProspectsMes.CodProspect) AS ProspectsMes,
                COUNT(DISTINCT VAcoes.CodAção) AS Acoes,
                COUNT(DISTINCT VAcoesMes.CodAção) AS AcoesMes,
                ((SELECT ISNULL(SUM(od.ValorMensal), 0)
                   FROM OrcamentosD od
                   WHERE vendedor=c.CodCliente AND od.Status In ('F', 'L', 'E', 'P')
                      AND CAST(od.Fechamento AS DATE) = CAST(GetDate() AS DATE)
                      ) +
                (SELECT ISNULL(SUM(osa.ValorServiço), 0)
                   FROM OrcamentosD od
                   LEFT JOIN OrçamentosServiçosAdicionais osa ON (osa.Planílha = od.Planílha)
                   WHERE vendedor=c.CodCliente AND od.Status In ('F', 'L', 'E', 'P')
                      AND CAST(od.Fechamento AS DATE) = CAST(GetDate() AS DATE))
                ) AS ServicosMensais,
                (SELECT ISNULL(SUM(od.TotalServiços), 0)
                   FROM OrcamentosD od
                   WHERE vendedor=c.CodCliente AND od.Status In ('F', 'L', 'E', 'P')
                      AND CAST(od.Fechamento AS DATE) = CAST(GetDate() AS DATE)
                ) AS ServicosUnitarios,
                (SELECT ISNULL(SUM(od.TotalProdutos), 0)
                   FROM OrcamentosD od
                   WHERE vendedor=c.CodCliente AND od.Status In ('F', 'L', 'E', 'P')
                      AND CAST(od.Fechamento AS DATE) = CAST(GetDate() AS DATE)
                ) AS TotalProdutos,
                ((SELECT ISNULL(SUM(om.ValorMensal), 0)
                   FROM OrcamentosM om
                   WHERE vendedor=c.CodCliente AND om.Status In ('F', 'L', 'E', 'P')
                      AND Month(om.Fechamento) = @mes AND YEAR(om.Fechamento) = @ano) +
                (SELECT ISNULL(SUM(osa.ValorServiço), 0)
                   FROM OrcamentosM om
                   LEFT JOIN OrçamentosServiçosAdicionais osa ON (osa.Planílha = om.Planílha)
                   WHERE vendedor=c.CodCliente AND om.Status In ('F', 'L', 'E', 'P')
                      AND Month(om.Fechamento) = @mes AND YEAR(om.Fechamento) = @ano)
                ) AS ServicosMensaisMes,
                (SELECT ISNULL(SUM(om.TotalServiços), 0)
                   FROM OrcamentosM om
                   WHERE vendedor=c.CodCliente AND om.Status In ('F', 'L', 'E', 'P')
                      AND Month(om.Fechamento) = @mes AND YEAR(om.Fechamento) = @ano
                ) AS ServicosUnitariosMes,
                (SELECT ISNULL(SUM(om.TotalProdutos), 0)
                   FROM OrcamentosM om
                   WHERE vendedor=c.CodCliente AND om.Status In ('F', 'L', 'E', 'P')
                      AND Month(om.Fechamento) = @mes AND YEAR(om.Fechamento) = @ano
                ) AS TotalProdutosMes,
                (SELECT COUNT(1) 
                   FROM OrcamentosD od
                   WHERE od.Vendedor=c.CodCliente AND CAST(Emissão AS DATE) = CAST(GetDate() AS DATE)
                ) AS Propostas,
                (SELECT COUNT(1) 
                   FROM OrcamentosM om
                   WHERE om.Vendedor=c.CodCliente AND Month(om.Emissão) = @mes AND YEAR(om.Emissão) = @ano
                ) AS PropostasMes,
                (SELECT COUNT(1) 
                   FROM OrcamentosD od
                   WHERE od.Vendedor=c.CodCliente AND  Status<>'A' AND CAST(Fechamento AS DATE) = CAST(GetDate() AS DATE)
                ) AS Fechamentos,
                (SELECT COUNT(1) 
                   FROM OrcamentosM om
                   WHERE om.Vendedor=c.CodCliente AND Status<>'A' AND Month(om.Fechamento) = @mes AND YEAR(om.Fechamento) = @ano
                ) AS FechamentosMes
            FROM c
                LEFT JOIN (
                   SELECT Vendedor, CodProspect
                    FROM Prospects 
                   WHERE CAST(DataCadastro AS DATE) = CAST(GetDate() AS DATE)
                ) AS VProspects ON (VProspects.Vendedor=c.CodCliente)
                LEFT JOIN (
                   SELECT Vendedor, CodProspect
                    FROM Prospects 
                   WHERE Month(DataCadastro) = @mes AND YEAR(DataCadastro) = @ano
                ) AS VProspectsMes ON (VProspectsMes.Vendedor=c.CodCliente)
                LEFT JOIN (
                   SELECT Vendedor, CodAção
                    FROM ProspectsAçãoVendas 
                   WHERE CAST(Data AS DATE) = CAST(GetDate() AS DATE)
                ) AS VAcoes ON (VAcoes.Vendedor=c.CodCliente)
                LEFT JOIN (
                   SELECT Vendedor, CodAção
                    FROM ProspectsAçãoVendas 
                   WHERE Month(Data) = @mes AND YEAR(Data) = @ano
                ) AS VAcoesMes ON (VAcoesMes.Vendedor=c.CodCliente)
				GROUP BY c.CodCliente, c.Nome";
            }
        }
    }
}
