/*
 * Reads customer and receivable data from SQL Server and queues outgoing email rows. ObterCliente
 * finds a customer from a call ID. ListarContasReceber runs one or both of two private queries,
 * and each appends a date filter from RetornarFiltroVencidas or RetornarFiltroVencer to a shared
 * SELECT over ContasReceber, FormasPagto and Clientes. CriarNovoEmailControle writes one row into
 * EmailsControle. Each query opens and disposes its own connection from Funcoes.ConnString(false),
 * so no state is kept between calls.
 */
using FluorineFx;
using System.Collections.Generic;
using System.Data.SqlClient;
using System;
using WebApiServiceMobile.Enums;

namespace WebApiServiceMobile.Models
{
    public class MBX
    { 
        /// <summary>
        /// Builds a WHERE fragment with no leading AND, because callers append it after their own
        /// "AND ". A row qualifies when Saldo is positive and its due date, compared as a date
        /// only, is before today. For codCliente 42 the fragment ends in "Cliente = 42".
        /// </summary>
        public static string RetornarFiltroVencidas(int codCliente)
        {
            return string.Format(@"Saldo > 0 
                 AND CAST(Vencimento AS DATE) < CAST(GETDATE() AS DATE)
                 AND Cliente = {0}", codCliente);
        }

        /// <summary>
        /// Builds the fragment for upcoming items: due today or later, but before the same date one
        /// month ahead. An item due today lands here and not in the overdue filter. An item due
        /// exactly one month from today is excluded by the strict less-than, so the two windows
        /// never overlap and items due further ahead match neither.
        /// </summary>
        public static string RetornarFiltroVencer(int codCliente)
        {
            return string.Format(@"Saldo > 0 
                  AND CAST(Vencimento AS DATE) >= CAST(GETDATE() AS DATE) 
                  AND CAST(Vencimento AS DATE) < CAST(DATEADD(MONTH, 1, GETDATE()) AS DATE)
                  AND Cliente = {0}", codCliente);

        }

        /// <summary>
        /// Returns the customer linked to the call ID through OpensLigações, or null when no row
        /// matches. Only the first row is read.
        /// </summary>
        public static ClienteMBX ObterCliente(string callId)
        {
            try
            {
                // Email becomes an empty string when NULL. Telefone takes Fone2 only when Fone1 is
                // NULL, so an empty but non-NULL Fone1 is still returned.
                string StrSQL = @"SELECT o.Cliente, c.Nome, c.Unidade,
                                       ISNULL(c.Email,'') Email,
                                       c.Empresa,
                                       ISNULL(c.Fone1, c.Fone2) Telefone,
					   c.CGCCPF Documento
                                FROM OpensLigações o
                                INNER JOIN Clientes c ON (c.CodCliente = o.Cliente)
                                WHERE o.CallID = @CallID ";

                ClienteMBX cliente = null;
                using (SqlConnection Conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    Conn.Open();

                    using (var Command = new SqlCommand(StrSQL, Conn))
                    {
                        Command.Parameters.AddWithValue("@CallID", callId);
                        using (var Reader = Command.ExecuteReader())
                        {
                            if (Reader.Read())
                            {
                                cliente = new ClienteMBX();
                                cliente.Codigo = Convert.ToInt32(Funcoes.DbNull(Reader, "Cliente"));
                                cliente.Nome = Convert.ToString(Funcoes.DbNull(Reader, "Nome"));
                                cliente.Unidade = Convert.ToString(Funcoes.DbNull(Reader, "Unidade"));
                                cliente.Email = Convert.ToString(Funcoes.DbNull(Reader, "Email"));
                                cliente.Empresa = Convert.ToInt32(Funcoes.DbNull(Reader, "Empresa"));
                                cliente.Telefone = Convert.ToString(Funcoes.DbNull(Reader, "Telefone"));
                                cliente.Documento = Convert.ToString(Funcoes.DbNull(Reader, "Documento"));
                            }
                       }
                    }
                }

                return cliente;
            }
            catch (Exception e)
            {
                // Rethrows as a plain Exception whose message joins the original message and
                // source with " - ". The original is not attached as the inner exception, so its
                // type and stack trace are not carried along.
                throw new Exception(e.Message + " - " + e.Source);
            }
        }

        /// <summary>
        /// Collects receivables for one customer, with overdue items first and upcoming ones after.
        /// Ambos runs both queries on two separate connections. A value that matches neither branch
        /// yields an empty list.
        /// </summary>
        public static List<BoletoMBX> ListarContasReceber(ETipoBoletoMBX tipoBoleto, int codCliente)
        {
            List<BoletoMBX> contas = new List<BoletoMBX>();

            if (tipoBoleto == ETipoBoletoMBX.Vencido || tipoBoleto == ETipoBoletoMBX.Ambos)
            {
                contas.AddRange(ListarContasVencidas(codCliente));
            }

            if (tipoBoleto == ETipoBoletoMBX.AVencer || tipoBoleto == ETipoBoletoMBX.Ambos)
            {
                contas.AddRange(ListarContasAVencer(codCliente));
            }

            return contas;
        }

        /// <summary>
        /// Lists the customer's overdue items. The shared condition drops rows whose NossoNumero is
        /// NULL or empty, and the inner joins drop items with no matching payment form or customer
        /// row.
        /// </summary>
        private static List<BoletoMBX> ListarContasVencidas(int codCliente)
        {
            try
            {
                List<BoletoMBX> contas = new List<BoletoMBX>();
                string StrSQL = @"SELECT cr.CodInterno, cr.Cliente, c.Nome, cr.NossoNumero,
                                       fp.Bloqueto, ISNULL(c.Email,'') Email
                                FROM ContasReceber cr
                                INNER JOIN FormasPagto fp ON (fp.CodFormaPagto = cr.FormaPagamento)
                                INNER JOIN Clientes c ON (c.CodCliente = cr.Cliente)
                                WHERE ISNULL(cr.NossoNumero, '') <> ''
                                AND " + RetornarFiltroVencidas(codCliente);

                using (SqlConnection Conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    Conn.Open();

                    using (var Command = new SqlCommand(StrSQL, Conn))
                    {
                        using (var Reader = Command.ExecuteReader())
                        {
                            while (Reader.Read())
                            {
                                BoletoMBX conta = new BoletoMBX();
                                // CodigoDuplicata is read from the CodInterno column.
                                conta.CodigoDuplicata = Convert.ToInt32(Funcoes.DbNull(Reader, "CodInterno"));
                                conta.Cliente = Convert.ToInt32(Funcoes.DbNull(Reader, "Cliente"));
                                conta.NossoNumero = Convert.ToString(Funcoes.DbNull(Reader, "NossoNumero"));
                                conta.NomeCliente = Convert.ToString(Funcoes.DbNull(Reader, "Nome"));
                                conta.Bloqueto = Convert.ToString(Funcoes.DbNull(Reader, "Bloqueto"));
                                conta.EmailCliente = Convert.ToString(Funcoes.DbNull(Reader, "Email"));
                                contas.Add(conta);
                            }
                       }
                    }
                }

                return contas;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message + " - " + e.Source);
            }
        }

        /// <summary>
        /// Uses the same query and mapping as ListarContasVencidas, and only the appended date
        /// filter differs. A change to the columns or mapping has to be made in both methods.
        /// </summary>
        private static List<BoletoMBX> ListarContasAVencer(int codCliente)
        {
            try
            {
                List<BoletoMBX> contas = new List<BoletoMBX>();
                string StrSQL = @"SELECT cr.CodInterno, cr.Cliente, c.Nome, cr.NossoNumero,
                                       fp.Bloqueto, ISNULL(c.Email,'') Email
                                FROM ContasReceber cr
                                INNER JOIN FormasPagto fp ON (fp.CodFormaPagto = cr.FormaPagamento)
                                INNER JOIN Clientes c ON (c.CodCliente = cr.Cliente)
                                WHERE ISNULL(cr.NossoNumero, '') <> ''
                                AND " + RetornarFiltroVencer(codCliente);

                using (SqlConnection Conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    Conn.Open();

                    using (var Command = new SqlCommand(StrSQL, Conn))
                    {
                        using (var Reader = Command.ExecuteReader())
                        {
                            while (Reader.Read())
                            {
                                BoletoMBX conta = new BoletoMBX();
                                conta.CodigoDuplicata = Convert.ToInt32(Funcoes.DbNull(Reader, "CodInterno"));
                                conta.Cliente = Convert.ToInt32(Funcoes.DbNull(Reader, "Cliente"));
                                conta.NossoNumero = Convert.ToString(Funcoes.DbNull(Reader, "NossoNumero"));
                                conta.NomeCliente = Convert.ToString(Funcoes.DbNull(Reader, "Nome"));
                                conta.Bloqueto = Convert.ToString(Funcoes.DbNull(Reader, "Bloqueto"));
                                conta.EmailCliente = Convert.ToString(Funcoes.DbNull(Reader, "Email"));
                                contas.Add(conta);
                            }
                       }
                    }
                }

                return contas;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message + " - " + e.Source);
            }
        }

        /// <summary>
        /// Inserts one email row and returns true when the insert affected at least one row. Any
        /// exception, including a failed connection, is caught and returned as false, so false
        /// covers both a zero-row insert and every error.
        /// </summary>
        public static bool CriarNovoEmailControle(string para, string assunto, string mensagem, int cliente, string duplicatasBoleto, int empresa)
        {
            try
            {
                string strSQL = @"INSERT INTO EmailsControle (Para, Assunto, Mensagem, CCO, DataGeração, Usuário, Status, Cliente, DuplicatasBoleto, Empresa) 
					                            VALUES(@Para, @Assunto, @Mensagem, @CCO, @DataGeracao, @Usuario, @Status, @Cliente, @DuplicatasBoleto, @Empresa)";

                using (SqlConnection Conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    Conn.Open();

                    using (var Command = new SqlCommand(strSQL, Conn))
                    {
                        Command.Parameters.AddWithValue("@Para", para);
                        Command.Parameters.AddWithValue("@Assunto", assunto);
                        Command.Parameters.AddWithValue("@Mensagem", mensagem);
                        // CCO, Usuario and Status are fixed values, not arguments. DataGeracao
                        // comes from the local clock through DateTime.Now.
                        Command.Parameters.AddWithValue("@CCO", 0);
                        Command.Parameters.AddWithValue("@DataGeracao", DateTime.Now);
                        Command.Parameters.AddWithValue("@Usuario", "MESSAGEHUB");
                        Command.Parameters.AddWithValue("@Status", "P");
                        Command.Parameters.AddWithValue("@Cliente", cliente);
                        Command.Parameters.AddWithValue("@DuplicatasBoleto", duplicatasBoleto);
                        Command.Parameters.AddWithValue("@Empresa", empresa);

                        // ExecuteNonQuery returns the count of affected rows. Convert.ToBoolean
                        // maps 0 to false and any other count to true.
                        return Convert.ToBoolean(Command.ExecuteNonQuery());
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }        
        }

        /// <summary>
        /// Holds customer data filled by ObterCliente. Codigo holds the Cliente column of the call
        /// record.
        /// </summary>
        public class ClienteMBX
        { 
            public int Codigo;
            public string Nome;
            public string Unidade;
            public string Email;
            public int Empresa;
            public string Telefone;
            public string Documento;
        }

        /// <summary>
        /// Holds one receivable row filled by ListarContasVencidas and ListarContasAVencer. The
        /// query itself turns a NULL customer email into an empty string before it reaches
        /// EmailCliente.
        /// </summary>
        public class BoletoMBX
        {
            public int CodigoDuplicata;
            public int Cliente;
            public string NomeCliente;
            public string NossoNumero;
            public string Bloqueto;
            public string EmailCliente;          
        }
    }
}
