/*
 * Keeps a client's saved credit cards in CartaoCliente. GetCreditCards reads them with a masked
 * number for display plus the stored cipher, AddNew inserts one, and Delete removes one by client
 * and token. The number and CCV are encrypted in two layers: first CriptografaSenha, then
 * EncryptTextP keyed by the expiration text. decrypt undoes these layers in reverse order. The
 * expiration stored with a card must therefore stay exactly the text it was encrypted with.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace WebApiServiceMobile.Models.Util
{
    /// <summary>
    /// Cartão de crédito do cliente no portal. O número e o CCV ficam gravados cifrados com a
    /// validade (numeroCript); o token é o do cartão na PJBank. Além do cartão do cadastro do
    /// cliente, os cartões salvos em pagamentos ficam na tabela CartaoCliente.
    /// </summary>
    public class CartaoCredito
    {
        public string nome;
        public string numero;
        /// <summary>
        /// Stored ciphertext of the number. When it is set, AddNew writes it and ccv back unchanged
        /// instead of encrypting again.
        /// </summary>
        public string numeroCript;
        /// <summary>
        /// Also serves as the key of EncryptTextP and DescryptTextP, so it must match the text the
        /// card was encrypted with.
        /// </summary>
        public string expiracao;
        /// <summary>
        /// Holds the plain CCV on input, but GetCreditCards fills it with the stored encrypted
        /// text.
        /// </summary>
        public string ccv;
        public string token;
        public string documento;
        public string telefone;
        public string email;
        public bool faturamento;
        public bool salvar;

        /// <summary>
        /// Texto gravado (número ou CCV) de volta ao original.
        /// </summary>
        public static string decrypt(string texto, string expiracao)
        {
            // Reverses AddNew: the EncryptTextP layer is removed first using the expiration, then
            // DescriptografaSenha undoes CriptografaSenha.
            return Funcoes.DescriptografaSenha(Funcoes.DescryptTextP(texto, expiracao));
        }

        /// <summary>
        /// Número para exibir: só os 4 últimos dígitos ("**** **** **** 1234").
        /// </summary>
        public static string getNumberToShow(string numeroCript, string expiracao)
        {
            // Blank or purely numeric stored values are not decrypted and show as "XXXX".
            string numero = String.IsNullOrWhiteSpace(numeroCript) || Funcoes.isNumeric(numeroCript)
                    ? "XXXX"
                    : decrypt(numeroCript, expiracao);

            // Keeps the last four characters. For example, a decrypted 4111111111111111 becomes
            // "**** **** **** 1111".
            return "**** **** **** " + numero.Substring(numero.Length - 4);
        }

        public static List<CartaoCredito> GetCreditCards(int codCliente)
        {
            List<CartaoCredito> cartoes = new List<CartaoCredito>();

            using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
            {
                con.Open();
                // Sorting by Id keeps the list order stable between calls.
                using (SqlCommand cmd = new SqlCommand("SELECT Nome, Vencimento, Numero, CCV, Documento, Telefone, Token, Email FROM CartaoCliente WHERE CodCliente = @CodCliente ORDER BY Id", con))
                {
                    cmd.Parameters.Add("@CodCliente", SqlDbType.Int).Value = codCliente;

                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // AddNew writes Vencimento as SqlDbType.Char. Trimming strips any
                            // padding the column adds, so the value can serve as the decryption
                            // key and the stored expiration.
                            string expiracao = Convert.ToString(Funcoes.DbNull(dr, "Vencimento")).Trim();
                            cartoes.Add(new CartaoCredito
                            {
                                nome = Convert.ToString(Funcoes.DbNull(dr, "Nome")),
                                numero = getNumberToShow(Convert.ToString(Funcoes.DbNull(dr, "Numero")), expiracao),
                                numeroCript = Convert.ToString(Funcoes.DbNull(dr, "Numero")),
                                expiracao = expiracao,
                                ccv = Convert.ToString(Funcoes.DbNull(dr, "CCV")),
                                documento = Convert.ToString(Funcoes.DbNull(dr, "Documento")),
                                telefone = Convert.ToString(Funcoes.DbNull(dr, "Telefone")),
                                token = Convert.ToString(Funcoes.DbNull(dr, "Token")),
                                email = Convert.ToString(Funcoes.DbNull(dr, "Email"))
                            });
                        }
                    }
                }
            }

            return cartoes;
        }

        /// <summary>
        /// Salva este cartão (já com o token) entre os cartões do cliente.
        /// </summary>
        public void AddNew(int codCliente)
        {
            // A card read through GetCreditCards carries numeroCript, so its cipher texts are
            // copied as they are. A card that has only a plain numero and ccv is encrypted here.
            bool gravado = !String.IsNullOrEmpty(numeroCript);

            using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
            {
                con.Open();
                using (SqlCommand cmd = new SqlCommand(@"INSERT INTO CartaoCliente (CodCliente, Nome, Vencimento, Numero, CCV, Documento, Telefone, Token, Email)
                                                        VALUES (@CodCliente, @Nome, @Vencimento, @Numero, @CCV, @Documento, @Telefone, @Token, @Email)", con))
                {
                    cmd.Parameters.Add("@CodCliente", SqlDbType.Int).Value = codCliente;
                    cmd.Parameters.Add("@Nome", SqlDbType.NVarChar).Value = nome ?? "";
                    cmd.Parameters.Add("@Vencimento", SqlDbType.Char).Value = expiracao ?? "";
                    cmd.Parameters.Add("@Numero", SqlDbType.NVarChar).Value = gravado ? numeroCript : Funcoes.EncryptTextP(Funcoes.CriptografaSenha(numero), expiracao);
                    cmd.Parameters.Add("@CCV", SqlDbType.NVarChar).Value = gravado ? ccv : Funcoes.EncryptTextP(Funcoes.CriptografaSenha(ccv), expiracao);
                    cmd.Parameters.Add("@Documento", SqlDbType.NVarChar).Value = documento ?? "";
                    cmd.Parameters.Add("@Telefone", SqlDbType.NVarChar).Value = telefone ?? "";
                    cmd.Parameters.Add("@Token", SqlDbType.NVarChar).Value = token ?? "";
                    cmd.Parameters.Add("@Email", SqlDbType.NVarChar).Value = email ?? "";
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Remove o cartão salvo (pelo token) do cliente. Devolve se havia o cartão.
        /// </summary>
        public static bool Delete(int codCliente, string token)
        {
            using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
            {
                con.Open();
                // Matches client and token together, so a token belonging to another client is not
                // removed. Every row with that token for this client is deleted.
                using (SqlCommand cmd = new SqlCommand("DELETE FROM CartaoCliente WHERE CodCliente = @CodCliente AND Token = @Token", con))
                {
                    cmd.Parameters.Add("@CodCliente", SqlDbType.Int).Value = codCliente;
                    cmd.Parameters.Add("@Token", SqlDbType.NVarChar).Value = token ?? "";
                    // True when at least one row was deleted.
                    return cmd.ExecuteNonQuery() > 0;
                }
            }
        }
    }

    /// <summary>
    /// Cartão enviado pelo portal para gravar no cadastro do cliente.
    /// </summary>
    public class GravarCartaoCredito : CartaoCredito
    {
        public int CodCliente;
        public int Unidade;
    }
}
