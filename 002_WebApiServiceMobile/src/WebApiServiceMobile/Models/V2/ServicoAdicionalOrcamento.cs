/*
 * Loads the add-on services of one quote (planilha) in a single query, turning each row into a
 * ServicoAdicionalOrcamento in CodInterno order. The service description comes from a correlated
 * subquery on ServiçosAdicionais rather than a join, so each quote row is returned once even when
 * no description row matches.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace WebApiServiceMobile.Models.V2
{
    /// <summary>
    /// A monthly add-on service of a quote (OrçamentosServiçosAdicionais), as printed in the quote
    /// document; nomeServico is the description from ServiçosAdicionais.
    /// </summary>
    public class ServicoAdicionalOrcamento
    {
        public int codServico;
        /// <summary>
        /// Filled from the Descreve column of the query, not from a column of
        /// OrçamentosServiçosAdicionais.
        /// </summary>
        public string nomeServico;
        public decimal valorServico;
        public string observacao;
        public int quantidade;
        public decimal descontoTotal;

        public static List<ServicoAdicionalOrcamento> GetAll(int planilha)
        {
            var lista = new List<ServicoAdicionalOrcamento>();
            using (SqlConnection connection = new SqlConnection(Funcoes.ConnString(false)))
            {
                connection.Open();
                // The subquery matches ServiçosAdicionais.CodInterno to the row's CodServiço. When
                // none matches, Descreve is NULL for that row.
                using (SqlCommand command = new SqlCommand(@"Select *, (Select Descrição From ServiçosAdicionais Where CodInterno=OrçamentosServiçosAdicionais.CodServiço) As Descreve
                                                             From OrçamentosServiçosAdicionais Where Planílha=@Planilha Order By CodInterno", connection))
                {
                    command.Parameters.Add("@Planilha", SqlDbType.Int).Value = planilha;
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        // A quote with no add-on services returns an empty list. Query errors are
                        // not caught here and reach the caller unchanged.
                        while (reader.Read())
                        {
                            lista.Add(new ServicoAdicionalOrcamento
                            {
                                codServico = Convert.ToInt32(Funcoes.DbNull(reader, "CodServiço")),
                                nomeServico = Convert.ToString(Funcoes.DbNull(reader, "Descreve")),
                                valorServico = Convert.ToDecimal(Funcoes.DbNull(reader, "ValorServiço")),
                                observacao = Convert.ToString(Funcoes.DbNull(reader, "Observações")),
                                quantidade = Convert.ToInt32(Funcoes.DbNull(reader, "Quantidade")),
                                descontoTotal = Convert.ToDecimal(Funcoes.DbNull(reader, "DescontoTotal"))
                            });
                        }
                    }
                }
            }
            return lista;
        }
    }
}
