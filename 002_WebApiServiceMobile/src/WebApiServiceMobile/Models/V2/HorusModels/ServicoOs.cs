/*
 * Loads the services recorded against an order's planilha from the OSServiços table and maps each
 * row to a ServicoOs. BuscarServicos opens its own connection on each call and runs one
 * parameterized query. It buffers the result in a DataTable and builds the list in CodInterno
 * order.
 */
using MyApp;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using WebApiServiceMobile.Handlers;

namespace WebApiServiceMobile.Models.V2.HorusModels
{
    public class ServicoOs
    {
        public int codigo;
        public int codigoServico;
        public string descricao;
        public int quantidade;
        public double valorUnitario;
        public bool cobrar;

        /// <summary>
        /// Returns an empty list when no row matches planilhaOs. Any failure in connecting,
        /// querying or mapping is logged with the method and class name, then rethrown to the
        /// caller.
        /// </summary>
        public static List<ServicoOs> BuscarServicos(int planilhaOs)
        {
            try
            {
                List<ServicoOs> servicosOs = new List<ServicoOs>();

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        conn.Open();

                        // Unitário is aliased to ValorUnitario, and the mapping below reads it by
                        // that alias, so the two names must change together.
                        var strSql = @"
                           SELECT
                                OS.CodInterno,
		                        OS.CodServiço,
                                OS.Descrição,
		                        OS.Quantidade,
                                OS.Unitário ValorUnitario,
                                OS.CobraCliente
	                        FROM OSServiços OS
                            WHERE OS.Planílha = @PlanilhaOS
                            ORDER BY OS.CodInterno
                        ";
                        cmd.CommandText = strSql;
                        // planilhaOs is sent as a SQL parameter rather than concatenated into the
                        // query text.
                        cmd.Parameters.AddWithValue("@PlanilhaOS", planilhaOs);

                        cmd.Connection = conn;

                        using (DataTable dt = new DataTable())
                        {
                            // Load consumes the whole reader, so all rows are in memory before
                            // mapping starts and the reader is finished before the connection is
                            // disposed.
                            dt.Load(cmd.ExecuteReader());

                            foreach (DataRow dr in dt.Rows)
                            {

                                // Unlike the product mappers, cobrar is true for any nonzero
                                // CobraCliente, and the unit price is kept even when cobrar is
                                // false.
                                ServicoOs servicoOs = new ServicoOs
                                {
                                    codigo = dr["CodInterno"].DefaultInt(),
                                    codigoServico = dr["CodServiço"].DefaultInt(),
                                    quantidade = dr["Quantidade"].DefaultInt(),
                                    valorUnitario = dr["ValorUnitario"].DefaultDouble(),
                                    descricao = dr["Descrição"].DefaultString("Não informado"),
                                    cobrar = dr["CobraCliente"].DefaultInt() != 0
                                };
                                servicosOs.Add(servicoOs);
                            }
                        }
                    }
                }
                return servicosOs;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodInfo.GetCurrentMethod().Name, ex.Message, MethodInfo.GetCurrentMethod().DeclaringType.Name);
                throw ex;
            }
        }
    }
}
