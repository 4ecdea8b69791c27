using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace WebApiServiceMobile.Models.EspelhoNotaFiscal
{
    /// <summary>
    /// Códigos de tributação da empresa por item da lista de serviços (código do município, CNAE,
    /// NBS e o item personalizado).
    /// </summary>
    public class EspelhoDadosEmpresa
    {
        public string ItemlistaServico { get; set; }
        public string CodigoTributacaoMunicipio { get; set; }
        public string Cnae { get; set; }
        public string Nbs { get; set; }
        public string ItemListaServicoPersonalizado { get; set; }

        public static List<EspelhoDadosEmpresa> listarCodigosTributacao(int codEmpresa)
        {
            List<EspelhoDadosEmpresa> lista = new List<EspelhoDadosEmpresa>();

            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand(@"SELECT ItemListaServico, CodigoTributacaoMunicipio, Cnae, Nbs, ItemListaServicoPersonalizado
                                                        FROM EmpresasCodigosTributacao WHERE CodEmpresa = @CodEmpresa", conn))
                {
                    cmd.Parameters.Add("@CodEmpresa", SqlDbType.Int).Value = codEmpresa;

                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            lista.Add(new EspelhoDadosEmpresa
                            {
                                ItemlistaServico = Convert.ToString(Funcoes.DbNull(dr, "ItemListaServico")),
                                CodigoTributacaoMunicipio = Convert.ToString(Funcoes.DbNull(dr, "CodigoTributacaoMunicipio")),
                                Cnae = Convert.ToString(Funcoes.DbNull(dr, "Cnae")),
                                Nbs = Convert.ToString(Funcoes.DbNull(dr, "Nbs")),
                                ItemListaServicoPersonalizado = Convert.ToString(Funcoes.DbNull(dr, "ItemListaServicoPersonalizado"))
                            });
                        }
                    }
                }
            }

            return lista;
        }
    }
}
