/*
 * Replaces bracketed placeholders in a text with column values from one row of the Orçamentos
 * table. SubstituirVariaveis collects the distinct bracketed tokens and keeps those whose name is
 * a column of that table. It joins the bare names into a SELECT list, queries the row for the
 * budget's number and company, and swaps each token for its column's value. The steps share state
 * through the texto, variaveis and colunasComVirgula fields, so they must run in that order.
 * Result columns are mapped back to tokens by position.
 */
using WebApiServiceMobile.Models.Util;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;

namespace WebApiServiceMobile.Models.V2
{
    public class OrcamentoVariaveis
    {
        private string texto;
        private string[] variaveis;
        private string colunasComVirgula;

        private Orcamento orcamento;

        public OrcamentoVariaveis(Orcamento orcamento)
        {
            this.orcamento = orcamento;
        }

        private string ScriptSelectColumnsOrcamento()
        {
            // The column list is written into the SQL text in the same order as variaveis, while
            // the budget number and company are passed as parameters.
            return $@"SELECT
                  {colunasComVirgula}
               FROM
                  Orçamentos AS orc
               WHERE
                  NumOrçamento = @numOrcamento
               AND
                  Empresa = @codEmpresa";
        }

        public string SubstituirVariaveis(string texto)
        {
            this.texto = texto;
            variaveis = GetVariaveis();
            colunasComVirgula = GetNomeVariaveisSeparadasPorVirgula();

            Dictionary<string, string> variaveisComValor = PesquisaColunasOrcamento();

            return SubstituiuVariaveisPorValor(texto, variaveisComValor);
        }

        private string[] GetVariaveis()
        {
            // The lazy pattern stops at the first closing bracket, so "[a] e [b]" yields "[a]" and
            // "[b]", each keeping its brackets.
            var matches = Regex.Matches(texto, @"\[(.*?)\]").Cast<Match>().Select(m => m.Value).ToList();

            if (matches.Count == 0)
            {
                return new string[] { };
            }

            // Distinct compares exactly, so "[Total]" and "[total]" stay as two tokens even though
            // both name the same column.
            var variaveisUnicas = matches.Distinct().ToArray();

            return GetVariaveisExistentes(variaveisUnicas);
        }

        private string SubstituiuVariaveisPorValor(string texto, Dictionary<string, string> variaveisComValor)
        {
            foreach (KeyValuePair<string, string> item in variaveisComValor)
            {
                texto = texto.Replace(item.Key, item.Value);
            }

            return texto;
        }

        private string[] GetVariaveisExistentes(string[] variaveis)
        {
            var colunasBanco = new List<string>();

            // Column names are read from INFORMATION_SCHEMA on every call and lowercased, so the
            // comparison below ignores case.
            using (var sqlConnection = new SqlConnection(Funcoes.ConnString(false)))
            {
                var consulta = $@"
                    SELECT
                        COLUMN_NAME
                    FROM
                        INFORMATION_SCHEMA.COLUMNS
                    WHERE
                        TABLE_NAME = N'Orçamentos'";

                sqlConnection.Open();

                using (var sqlCommand = new SqlCommand(consulta, sqlConnection))
                {
                    using (SqlDataReader reader = sqlCommand.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                var nomeColuna = Funcoes.DbNull(reader, "COLUMN_NAME").ToString();

                                colunasBanco.Add(nomeColuna.ToLower());
                            }
                        }
                    }
                }
            }

            // A token whose name is not a column is dropped here and so stays in the text
            // untouched.
            return variaveis.Where(x => colunasBanco.Contains(x.ExtrairNomeVariavel().ToLower())).ToArray();
        }

        public Dictionary<string, string> PesquisaColunasOrcamento()
        {
            // With no recognized tokens the column list is empty, so no query runs and the text
            // comes back unchanged.
            if (colunasComVirgula.Length == 0)
            {
                return new Dictionary<string, string>();
            }

            try
            {
                using (var sqlConnection = new SqlConnection(Funcoes.ConnString(false)))
                {
                    var consulta = ScriptSelectColumnsOrcamento();

                    sqlConnection.Open();

                    using (var sqlCommand = new SqlCommand(consulta, sqlConnection))
                    {
                        sqlCommand.Parameters.AddWithValue("@numOrcamento", orcamento.numOrcamento);
                        sqlCommand.Parameters.AddWithValue("@codEmpresa", orcamento.codEmpresa);

                        using (SqlDataReader reader = sqlCommand.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                int numeroColunas = reader.FieldCount;
                                var variaveisComValor = new Dictionary<string, string>();

                                while (reader.Read())
                                {
                                    for (var i = 0; i < numeroColunas; i++)
                                    {
                                        // Column i came from variaveis[i], so the key is the
                                        // bracketed token itself and the replacement covers the
                                        // brackets too. A database null becomes an empty string
                                        // through DBNull's ToString.
                                        variaveisComValor.Add(variaveis[i], reader.GetValue(i).ToString());
                                    }
                                }

                                return variaveisComValor;
                            }
                        }
                    }
                }

                // When no budget row matches, no token is replaced.
                return new Dictionary<string, string>();
            }
            catch (Exception e)
            {
                var sqlEx = e as SqlException;

                if (sqlEx?.Number == 207)
                {
                    //Extrair nome da variável buscada
                    var msgOriginal = sqlEx.Message;
                    var nomeVariavel = msgOriginal.Substring(msgOriginal.IndexOf("'") + 1, msgOriginal.LastIndexOf("'") - msgOriginal.IndexOf("'") - 1);

                    throw new Exception($"Variável de orçamento '[{nomeVariavel}]' inválida informada no email.");
                }

                throw new Exception(e.Message + " - " + e.Source);
            }
        }

        private string GetNomeVariaveisSeparadasPorVirgula()
        {
            var result = string.Empty;

            for (int i = 0; i < variaveis.Length; i++)
            {
                // Drops the first and last character, turning "[valor]" into "valor".
                result += variaveis[i].Substring(1, variaveis[i].Length - 2);

                if (i != variaveis.Length - 1)
                    result += ", ";
            }

            return result;
        }
    }
}
