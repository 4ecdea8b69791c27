/*
 * Reads a client's active alternative addresses from ClientesEndereços, one object per row, in
 * CodInterno order. GetEnderecoAlternativoClientes is an instance method that reads no field of
 * its instance. Calling it therefore needs an object, such as one from the parameterless
 * constructor, and the method leaves that object's fields untouched. NULL columns are passed
 * through Funcoes.DbNull and Convert, so a NULL Padrão reads as false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace WebApiServiceMobile.Models.V2
{
    /// <summary>
    /// Endereço do cliente no portal: os endereços adicionais ativos (ClientesEndereços) e o do
    /// cadastro, que o chamador acrescenta como "Principal".
    /// </summary>
    public class EnderecoAlternativoCliente
    {
        /// <summary>
        /// The CodInterno of the ClientesEndereços row.
        /// </summary>
        public int codigo;
        public string identificacao;
        public string endereco;
        public string numero;
        public string bairro;
        public string cidade;
        public string estado;
        public string complemento;
        public string cep;
        /// <summary>
        /// Comes from the Padrão column of the row.
        /// </summary>
        public bool padrao;

        /// <summary>
        /// Lets an empty object be made, for example to call GetEnderecoAlternativoClientes or to
        /// fill the fields one by one.
        /// </summary>
        public EnderecoAlternativoCliente()
        {
        }

        /// <summary>
        /// codigo comes last, after padrao, which differs from the field order. The eight string
        /// arguments are positional, so swapping two of them compiles without warning.
        /// </summary>
        public EnderecoAlternativoCliente(string identificacao, string endereco, string numero, string bairro, string cidade, string estado, string complemento, string cep, bool padrao, int codigo)
        {
            this.identificacao = identificacao;
            this.endereco = endereco;
            this.numero = numero;
            this.bairro = bairro;
            this.cidade = cidade;
            this.estado = estado;
            this.complemento = complemento;
            this.cep = cep;
            this.padrao = padrao;
            this.codigo = codigo;
        }

        public List<EnderecoAlternativoCliente> GetEnderecoAlternativoClientes(int codCliente)
        {
            List<EnderecoAlternativoCliente> enderecos = new List<EnderecoAlternativoCliente>();

            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                conn.Open();
                // ISNULL treats a NULL Inativo as active. A client with no active addresses gives
                // an empty list, not null.
                using (SqlCommand cmd = new SqlCommand(@"SELECT CodInterno, Identificação, Endereço, NumCasa, Bairro, Cidade, Estado, Complemento, Cep, Padrão
                                                        FROM ClientesEndereços
                                                        WHERE ISNULL(Inativo, 0) = 0 AND CodCliente = @CodCliente
                                                        ORDER BY CodInterno", conn))
                {
                    cmd.Parameters.Add("@CodCliente", SqlDbType.Int).Value = codCliente;

                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // Arguments follow the constructor order, so CodInterno is passed
                            // last.
                            enderecos.Add(new EnderecoAlternativoCliente(
                                Convert.ToString(Funcoes.DbNull(dr, "Identificação")),
                                Convert.ToString(Funcoes.DbNull(dr, "Endereço")),
                                Convert.ToString(Funcoes.DbNull(dr, "NumCasa")),
                                Convert.ToString(Funcoes.DbNull(dr, "Bairro")),
                                Convert.ToString(Funcoes.DbNull(dr, "Cidade")),
                                Convert.ToString(Funcoes.DbNull(dr, "Estado")),
                                Convert.ToString(Funcoes.DbNull(dr, "Complemento")),
                                Convert.ToString(Funcoes.DbNull(dr, "Cep")),
                                Convert.ToBoolean(Funcoes.DbNull(dr, "Padrão")),
                                Convert.ToInt32(Funcoes.DbNull(dr, "CodInterno"))));
                        }
                    }
                }
            }

            return enderecos;
        }
    }
}
