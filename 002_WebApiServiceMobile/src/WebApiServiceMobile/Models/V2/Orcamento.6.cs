using System.Data.SqlClient;
using System.Data;
using WebApiServiceMobile.Handlers;
using System;
using System.Reflection;
using Mailer;

namespace WebApiServiceMobile.Models.V2
{
    public partial class Orcamento
    {
        /// <summary>
        /// Builds the company header lines shown on quote documents.
        /// </summary>
        private EnderecoEmpresa RetornaEnderecoEmpresa()
        {
            try
            {
                var enderecoEmpresa = new EnderecoEmpresa();

                using (SqlConnection Conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    Conn.Open();

                    using (var Comm = new SqlCommand())
                    {
                        Comm.Connection = Conn;

                        // ISNULL keeps one null column from nulling the whole concatenation, so a
                        // missing part leaves an empty slot between separators instead of an empty
                        // field.
                        Comm.CommandText = @"SELECT 
	                                            (ISNULL(Fantasia, '') + ' - ' + ISNULL(CGC, '')) AS NomeCNPJ,	
	                                            (ISNULL(Endereço, '') + ' - ' + ISNULL(Bairro, '') + ' - ' + ISNULL(Município, '') + '/' + ISNULL(Uf, '') + ' - ' + ISNULL(Telefone, '')) AS EnderecoCompleto	
                                            FROM Empresas
	                                            WHERE CodEmpresa = @codEmpresa";

                        Comm.Parameters.Add("@codEmpresa", SqlDbType.Int).Value = codEmpresa;

                        // Only the first row is read; if no company matches codEmpresa, both
                        // fields stay at their defaults.
                        using (SqlDataReader dr = Comm.ExecuteReader())
                            if (dr.Read())
                            {
                                enderecoEmpresa.nomeCnpj = Convert.ToString(Funcoes.DbNull(dr, "NomeCNPJ"));
                                enderecoEmpresa.enderecoCompleto = Convert.ToString(Funcoes.DbNull(dr, "EnderecoCompleto"));
                            }
                    }
                }

                return enderecoEmpresa;
            }
            catch (Exception ex)
            {
                // Any failure, including connection or query errors, is logged and swallowed, so
                // callers always get an object back and cannot tell a failed lookup from a missing
                // company.
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return new EnderecoEmpresa();
            }
        }
    }
}
