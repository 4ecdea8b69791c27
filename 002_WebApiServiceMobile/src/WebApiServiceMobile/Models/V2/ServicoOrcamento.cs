/*
 * Reads the service lines of one quote from OrçamentoServiços into ServicoOrcamento objects, one
 * per row. The quote is picked by the Planílha column, passed as an int parameter, and the
 * connection, command and reader are each disposed at the end of the call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace WebApiServiceMobile.Models.V2
{
    /// <summary>
    /// A service line of a quote (OrçamentoServiços), as printed in the quote document.
    /// </summary>
    public class ServicoOrcamento
    {
        public int codServico;
        public string descricao;
        public int quantidade;
        public decimal unitario;
        public decimal total;
        public bool cobraLocado;

        /// <summary>
        /// The quote's services with a quantity, in CodInterno order.
        /// </summary>
        public static List<ServicoOrcamento> buscarServicosOrcamento(int planilha)
        {
            var lista = new List<ServicoOrcamento>();
            using (SqlConnection connection = new SqlConnection(Funcoes.ConnString(false)))
            {
                connection.Open();
                // Isnull(Quantidade,0)<>0 drops rows whose quantity is NULL as well as rows with
                // zero, so neither reaches the list; CodInterno fixes the order of the lines.
                using (SqlCommand command = new SqlCommand("Select * From OrçamentoServiços Where Isnull(Quantidade,0)<>0 And Planílha=@Planilha Order By CodInterno", connection))
                {
                    command.Parameters.Add("@Planilha", SqlDbType.Int).Value = planilha;
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // CobraLocado is read as an int and any nonzero value, such as 1 or
                            // -1, becomes true.
                            lista.Add(new ServicoOrcamento
                            {
                                codServico = Convert.ToInt32(Funcoes.DbNull(reader, "CodServiço")),
                                descricao = Convert.ToString(Funcoes.DbNull(reader, "Descrição")),
                                quantidade = Convert.ToInt32(Funcoes.DbNull(reader, "Quantidade")),
                                unitario = Convert.ToDecimal(Funcoes.DbNull(reader, "Unitário")),
                                total = Convert.ToDecimal(Funcoes.DbNull(reader, "Total")),
                                cobraLocado = Convert.ToInt32(Funcoes.DbNull(reader, "CobraLocado")) != 0
                            });
                        }
                    }
                }
            }
            // With no matching rows the list is empty, not null.
            return lista;
        }
    }
}
