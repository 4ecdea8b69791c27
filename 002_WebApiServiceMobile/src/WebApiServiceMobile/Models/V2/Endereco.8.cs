using System;
using System.Data;
using System.Data.SqlClient;

namespace WebApiServiceMobile.Models.V2
{
    public class Endereco
    {
        public string bairro;
        public string uf;
        private string getEndereco(string usuario)
        {


            try {
                string endereco = "";
                using (SqlConnection cnn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    cnn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.CommandText = "SELECT endereço, bairro, município, uf FROM Empresas WHERE CodEmpresa = @codEmpresa";
                        // Single quotes in the user name are doubled because the name is embedded
                        // as a literal in the filter text given to Funcoes.Pesquisa.
                        cmd.Parameters.Add("@codEmpresa", SqlDbType.Int).Value = Convert.ToInt32(Funcoes.Pesquisa("Empresa", "Senhas", "Usuário='" + (usuario ?? "").Replace("'", "''") + "'", false));
                        cmd.Connection = cnn;
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            // If no company row matches, the result stays empty. If several match,
                            // the last one read wins.
                            while(dr.Read())
                            {
                                // Fields are joined with bare commas, for example "Rua
                                // A,Centro,Cidade,SP".
                                endereco = Convert.ToString(Funcoes.DbNull(dr, "endereço")).Trim() + ","
                                         + Convert.ToString(Funcoes.DbNull(dr, "bairro")).Trim() + ","
                                         + Convert.ToString(Funcoes.DbNull(dr, "município")) + ","
                                         + Convert.ToString(Funcoes.DbNull(dr, "uf")).Trim();
                            }
                        }
                    }
                }
                return endereco;
            } catch (Exception e) {
                // Every failure reaches callers as a plain Exception carrying only the message and
                // source text.
                throw new Exception(e.Message + "-" + e.Source);
            }
        }
    }
}
