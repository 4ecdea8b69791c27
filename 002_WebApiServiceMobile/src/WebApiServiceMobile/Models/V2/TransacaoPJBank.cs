/*
 * Holds a PJBank transaction notification with every field as a string, and alteracaoTransacao
 * stores it in WebHookTransacao for a company. On one open connection, validaChave first checks
 * that the notification's chave equals the key registered for that company and throws if it does
 * not, so the insert runs only after a match. Null fields are written as empty strings, and any
 * error is logged and passed on to the caller.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using WebApiServiceMobile.Handlers;

namespace WebApiServiceMobile.Models.V2
{
    /// <summary>
    /// Field names match the WebHookTransacao columns and the SQL parameter names. Values, amounts
    /// and dates are stored as the received text, with no parsing.
    /// </summary>
    public class TransacaoPJBank
    {
        public string operacao;
        public string tipo;
        public string tid;
        public string valor;
        public string valor_liquido;
        public string pedido_numero;
        public string autorizada;
        public string cancelada;
        public string parcela;
        public string parcelas;
        public string tarifa;
        public string data_transacao;
        public string data_cancelamento;
        public string motivo_cancelamento;
        public string previsao_credito;
        public string convenio_proprio;
        public string tid_conciliacao;
        public string msg_erro;
        public string msg_erro_estorno;
        public string credencial;
        /// <summary>
        /// validaChave compares this with the key stored for the company; they must match exactly.
        /// </summary>
        public string chave;

        /// <summary>
        /// Returns true when the insert reports affected rows. A failed key check or a database
        /// error throws instead, so a rejection is never signalled by a false return.
        /// </summary>
        public bool alteracaoTransacao(int empresa)
        {
            try
            {
                using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
                {
                    con.Open();
                    // Runs on the same open connection before the insert. Its exception skips the
                    // insert and goes to the catch below.
                    validaChave(con, empresa);
                    // Twenty-two columns, ending with empresa. Each VALUES placeholder must have a
                    // matching parameter below.
                    string sqlWebHook = "INSERT INTO WebHookTransacao (\r\n\t\t                                                        operacao,\r\n\t\t                                                        tipo,\r\n\t\t                                                        tid,\r\n\t\t                                                        valor,\r\n\t\t                                                        valor_liquido,\r\n\t\t                                                        pedido_numero,\r\n\t\t                                                        autorizada,\r\n\t\t                                                        cancelada,\r\n\t\t                                                        parcelas,\r\n\t\t                                                        parcela,\r\n\t\t                                                        tarifa,\r\n\t\t                                                        data_transacao,\r\n\t\t                                                        data_cancelamento,\r\n\t\t                                                        motivo_cancelamento,\r\n\t\t                                                        previsao_credito,\r\n\t\t                                                        convenio_proprio,\r\n\t\t                                                        tid_conciliacao,\r\n\t\t                                                        msg_erro,\r\n\t\t                                                        msg_erro_estorno,\r\n\t\t                                                        credencial,\r\n\t\t                                                        chave,\r\n                                                                empresa\r\n\t                                                        ) VALUES (\r\n\t\t                                                        @operacao,\r\n\t\t                                                        @tipo,\r\n\t\t                                                        @tid,\r\n\t\t                                                        @valor,\r\n\t\t                                                        @valor_liquido,\r\n\t\t                                                        @pedido_numero,\r\n\t\t                                                        @autorizada,\r\n\t\t                                                        @cancelada,\r\n\t\t                                                        @parcelas,\r\n\t\t                                                        @parcela,\r\n\t\t                                                        @tarifa,\r\n\t\t                                                        @data_transacao,\r\n\t\t                                                        @data_cancelamento,\r\n\t\t                                                        @motivo_cancelamento,\r\n\t\t                                                        @previsao_credito,\r\n\t\t                                                        @convenio_proprio,\r\n\t\t                                                        @tid_conciliacao,\r\n\t\t                                                        @msg_erro,\r\n\t\t                                                        @msg_erro_estorno,\r\n\t\t                                                        @credencial,\r\n\t\t                                                        @chave,\r\n                                                                @empresa)";
                    // Parameters are matched by name, so the order they are added in need not
                    // follow the column list. chave, credencial, tarifa and parcela are added
                    // later than their columns appear.
                    using (SqlCommand comWebHook = new SqlCommand(sqlWebHook, con))
                    {
                        // Each null string becomes an empty string, so missing fields are stored
                        // as '' rather than NULL.
                        comWebHook.Parameters.Add("@operacao", SqlDbType.VarChar).Value = operacao ?? string.Empty;
                        comWebHook.Parameters.Add("@tipo", SqlDbType.VarChar).Value = tipo ?? string.Empty;
                        comWebHook.Parameters.Add("@tid", SqlDbType.VarChar).Value = tid ?? string.Empty;
                        comWebHook.Parameters.Add("@valor", SqlDbType.VarChar).Value = valor ?? string.Empty;
                        comWebHook.Parameters.Add("@valor_liquido", SqlDbType.VarChar).Value = valor_liquido ?? string.Empty;
                        comWebHook.Parameters.Add("@pedido_numero", SqlDbType.VarChar).Value = pedido_numero ?? string.Empty;
                        comWebHook.Parameters.Add("@autorizada", SqlDbType.VarChar).Value = autorizada ?? string.Empty;
                        comWebHook.Parameters.Add("@cancelada", SqlDbType.VarChar).Value = cancelada ?? string.Empty;
                        comWebHook.Parameters.Add("@parcelas", SqlDbType.VarChar).Value = parcelas ?? string.Empty;
                        comWebHook.Parameters.Add("@data_transacao", SqlDbType.VarChar).Value = data_transacao ?? string.Empty;
                        comWebHook.Parameters.Add("@data_cancelamento", SqlDbType.VarChar).Value = data_cancelamento ?? string.Empty;
                        comWebHook.Parameters.Add("@motivo_cancelamento", SqlDbType.VarChar).Value = motivo_cancelamento ?? string.Empty;
                        comWebHook.Parameters.Add("@previsao_credito", SqlDbType.VarChar).Value = previsao_credito ?? string.Empty;
                        comWebHook.Parameters.Add("@convenio_proprio", SqlDbType.VarChar).Value = convenio_proprio ?? string.Empty;
                        comWebHook.Parameters.Add("@tid_conciliacao", SqlDbType.VarChar).Value = tid_conciliacao ?? string.Empty;
                        comWebHook.Parameters.Add("@msg_erro", SqlDbType.VarChar).Value = msg_erro ?? string.Empty;
                        comWebHook.Parameters.Add("@msg_erro_estorno", SqlDbType.VarChar).Value = msg_erro_estorno ?? string.Empty;
                        comWebHook.Parameters.Add("@chave", SqlDbType.VarChar).Value = chave ?? string.Empty;
                        comWebHook.Parameters.Add("@credencial", SqlDbType.VarChar).Value = credencial ?? string.Empty;
                        comWebHook.Parameters.Add("@tarifa", SqlDbType.VarChar).Value = tarifa ?? string.Empty;
                        comWebHook.Parameters.Add("@parcela", SqlDbType.VarChar).Value = parcela ?? string.Empty;
                        // The same company value was used for the key check, so the stored row
                        // belongs to the company whose key matched.
                        comWebHook.Parameters.Add("@empresa", SqlDbType.Int).Value = empresa;
                        // ExecuteNonQuery returns the number of rows inserted, which is one for a
                        // successful single-row insert.
                        return comWebHook.ExecuteNonQuery() > 0;
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs under this method's and class's names, then throws the same exception
                // object on to the caller.
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw ex;
            }
        }

        /// <summary>
        /// Reads the key stored for the company from BancosEmpresa joined with FormasPagto,
        /// filtered by fixed bank and form codes, and compares it with this object's chave. Returns
        /// normally on a match and throws otherwise.
        /// </summary>
        private void validaChave(SqlConnection con, int empresa)
        {
            string sql = "SELECT BE.Chave FROM FormasPagto FG\r\n                                                    INNER JOIN BancosEmpresa BE ON BE.FormaPagamento = FG.CodFormaPagto\r\n                                                    WHERE BE.CodBanco = 900 AND BE.Empresa = @empresa AND FG.Bloqueto = 901";
            using (SqlCommand com = new SqlCommand(sql, con))
            {
                // AddWithValue takes the parameter type from the int argument.
                com.Parameters.AddWithValue("@empresa", empresa);
                using (SqlDataReader read = com.ExecuteReader())
                {
                    // Only the first row is compared. String.Equals is an ordinal, case-sensitive
                    // check here, and a null chave never matches, so a notification without a key
                    // is rejected.
                    if (read.Read() && Convert.ToString(Funcoes.DbNull(read, "Chave")).Equals(chave))
                        return;
                }
            }
            // Reached both when the company has no row and when the key differs; both cases give
            // the same message.
            throw new Exception("Chave inválida ou não cadastrada.");
        }
    }
}
