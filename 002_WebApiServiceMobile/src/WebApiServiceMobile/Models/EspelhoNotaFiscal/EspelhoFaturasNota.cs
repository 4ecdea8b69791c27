using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace WebApiServiceMobile.Models.EspelhoNotaFiscal
{
    /// <summary>
    /// Parcela (duplicata a receber) da nota fiscal, em ordem de vencimento.
    /// </summary>
    public class EspelhoFaturasNota
    {
        public string Numero { get; set; }
        public DateTime Vencimento { get; set; }
        public decimal Valor { get; set; }

        public static List<EspelhoFaturasNota> ListaEspelhoFaturasNota(int codEmpresa, string numeroNota, string serie)
        {
            List<EspelhoFaturasNota> lista = new List<EspelhoFaturasNota>();

            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand(@"SELECT cr.Número, cr.Vencimento, cr.ValorDuplicata
                                                        FROM ContasReceber cr
                                                        INNER JOIN NotasFiscaisSaída nfs ON (nfs.Planílha = cr.Planílha)
                                                        WHERE nfs.Empresa = @CodEmpresa AND nfs.NúmeroNota = @NumeroNota AND nfs.Série = @Serie
                                                        ORDER BY cr.Vencimento", conn))
                {
                    cmd.Parameters.Add("@CodEmpresa", SqlDbType.Int).Value = codEmpresa;
                    cmd.Parameters.Add("@NumeroNota", SqlDbType.NVarChar).Value = numeroNota ?? "";
                    cmd.Parameters.Add("@Serie", SqlDbType.NVarChar).Value = serie ?? "";

                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            lista.Add(new EspelhoFaturasNota
                            {
                                Numero = Convert.ToString(Funcoes.DbNull(dr, "Número")),
                                Vencimento = Convert.ToDateTime(Funcoes.DbNull(dr, "Vencimento")),
                                Valor = Convert.ToDecimal(Funcoes.DbNull(dr, "ValorDuplicata"))
                            });
                        }
                    }
                }
            }

            return lista;
        }
    }
}
