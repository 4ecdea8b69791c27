/*
 * Reads SoWill monitoring key and connection data from SQL Server and calls the remote SoWill
 * integration service over REST. RetornaDadosCliente and ListarChavesCliente share
 * BuscaDadosChavesCliente, which writes the query and parameters into a command the caller owns
 * and then executes. RetornaIdentificadorSoWill chains three steps: the database read, the
 * search_accounts call that finds the account whose CNPJ contains the client's, and optionally the
 * test_mode call that puts the central into maintenance. Each method logs failures through
 * LogHandler before throwing, and the two database readers rewrap the message with the exception
 * source.
 */
using MyApp;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Reflection;
using WebApiServiceMobile.Handlers;

namespace WebApiServiceMobile.Models.V2.SoWill
{
    public class SoWill
    {
        /// <summary>
        /// Path segment placed between the server address read from the database and the PHP
        /// endpoint name, giving for example {servidor}/ws_integrador/search_accounts.php.
        /// </summary>
        public static string URL_ACTION { get; private set; } = "/ws_integrador/";
        public static string URL_ACTION_ANTIGA { get; private set; } = "/ws_os_externa/";
        /// <summary>
        /// Compared case-insensitively with the service's mensagem field to decide whether the
        /// maintenance request succeeded.
        /// </summary>
        public const string TEXT_MANUTENCAO_GERADA = "Manutenção gerada";
        /// <summary>
        /// Value of the reply's resposta field that, together with a non-200 status, is treated as
        /// a service error.
        /// </summary>
        public const string TEXT_ERRO = "erro";
        public const string TEXT_NAO_ENCONTRADO = "nao encontrado";

        /// <summary>
        /// Extends the key data with the connection fields needed to call the remote service. Here
        /// token is filled from the Senha column and cnpj from the Usuário column.
        /// </summary>
        public class DadosClienteSoWill: DadosChavesCliente
        {
            public string servidor { get; set; }
            public string banco { get; set; }
            public string token { get; set; }
            public string cnpj { get; set; }
            public DadosClienteSoWill() { }
        }

        public class DadosChavesCliente
        {
            public int codCliente { get; set; }
            public string chave { get; set; }
            public string particao { get; set; }
            public int empresaMonitoramento { get; set; }
            public DadosChavesCliente() { }
        }

        /// <summary>
        /// Result returned to the block endpoint, pairing the remote account Id with the local
        /// internal key code.
        /// </summary>
        public class IdentificadorSoWill
        {
            public string IdCliente { get; set; }
            public int CodInternoChave { get; set; }

            public IdentificadorSoWill(string id, int codInternoChave)
            {
                IdCliente = id;
                CodInternoChave = codInternoChave;
            }
        }

        /// <summary>
        /// Needs dadosConta from BuscaDadosConta. It posts the token and account Id to
        /// test_mode.php and returns an identifier only when the reply's mensagem equals the
        /// maintenance text, ignoring case.
        /// </summary>
        internal static IdentificadorSoWill BloqueiaCentral(int codInternoChave, DadosClienteSoWill dadosCliente, DadosContaSoWill dadosConta)
        {
            try
            {
                // This setting is process-wide and must be in place before Execute so the HTTPS
                // handshake uses TLS 1.2.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                var client = new RestClient(string.Format("{0}{1}test_mode.php", dadosCliente.servidor, URL_ACTION));
                var request = new RestRequest(Method.POST);
                request.AddHeader("Content-Type", "application/json");
                request.AddJsonBody(new { token = dadosCliente.token, id_cliente = dadosConta.Id });

                IRestResponse response = client.Execute(request);
                dynamic errorCheck = JsonConvert.DeserializeObject(response.Content);
                // A service error is recognised only when the status is not 200 and resposta is
                // also the error text. In that case the service's own mensagem becomes the
                // exception message.
                bool erroResponse = response.StatusCode != HttpStatusCode.OK && errorCheck?.resposta == TEXT_ERRO;
                if (erroResponse)
                    throw new Exception(errorCheck.mensagem);

                // Any other reply, including a 200 whose mensagem differs from the maintenance
                // text, falls through to the generic exception below.
                dynamic manutencaoGerada = errorCheck?.mensagem.ToString()
                    .Equals(TEXT_MANUTENCAO_GERADA, StringComparison.OrdinalIgnoreCase);
                if (manutencaoGerada)
                    return new IdentificadorSoWill(dadosConta.Id, codInternoChave);

                throw new Exception("Erro ao colocar a central em manuteção!");
            }
            catch (Exception e)
            {
                // The failure is logged with the method and class names before being rethrown to
                // the caller.
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw e;
            }
        }

        /// <summary>
        /// Loads the client by internal key code alone, since codCliente and unidade keep their
        /// defaults, then resolves the remote account. Without bloqueiaCentral no remote change is
        /// made.
        /// </summary>
        internal static IdentificadorSoWill RetornaIdentificadorSoWill(int codInternoChave, bool bloqueiaCentral = false)
        {
            DadosClienteSoWill dadosCliente = RetornaDadosCliente(codInternoChave);
            DadosContaSoWill dadosConta = BuscaDadosConta(dadosCliente);

            if (bloqueiaCentral)
                return BloqueiaCentral(codInternoChave, dadosCliente, dadosConta);

            return new IdentificadorSoWill(dadosConta.Id, codInternoChave);
        }

        /// <summary>
        /// Passing 0 as the internal code selects the client-and-unit filter, so every active key
        /// of that client on that unit is returned.
        /// </summary>
        internal static List<DadosChavesCliente> ListarChavesCliente(int codCliente, int unidade)
        {
            List<DadosChavesCliente> chaves = new List<DadosChavesCliente>();
            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;
                        BuscaDadosChavesCliente(0, codCliente, unidade, cmd);

                        using (SqlDataReader registros = cmd.ExecuteReader())
                        {
                            while (registros.Read())
                            {
                                chaves.Add(
                                    new DadosChavesCliente
                                    {
                                        codCliente = Convert.ToInt32(Funcoes.DbNull(registros, "CodCliente")),
                                        chave = Convert.ToString(Funcoes.DbNull(registros, "Chave")),
                                        particao = Convert.ToString(Funcoes.DbNull(registros, "Partição")),
                                        empresaMonitoramento = Convert.ToInt32(Funcoes.DbNull(registros, "EmpresaSigma"))
                                    }
                                );
                            }
                        }
                    }
                }

                // An empty list is treated as an error, so callers never receive zero keys.
                if (!chaves.Any())
                    throw new Exception("Não há chaves para o cliente!");

                return chaves;
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                // The rethrown message gains the source, e.g. "Não há chaves para o cliente! -
                // <source>", and the caught exception is not attached as inner exception.
                throw new Exception(e.Message + " - " + e.Source);
            }
        }

        /// <summary>
        /// Asks search_accounts.php for accounts matching database, partition, key and CNPJ, then
        /// picks the first whose Cnpj contains the client's CNPJ. It returns null when none does.
        /// </summary>
        private static DadosContaSoWill BuscaDadosConta(DadosClienteSoWill dadosCliente)
        {
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                var client = new RestClient(string.Format("{0}{1}search_accounts.php", dadosCliente.servidor, URL_ACTION));
                var request = new RestRequest(Method.POST);
                request.AddHeader("Content-Type", "application/json");
                // The body sends an empty id and a one-element cnpjs array built from the value
                // read from the Usuário column.
                request.AddJsonBody(new
                {
                    token = dadosCliente.token,
                    dbname = dadosCliente.banco,
                    id = "",
                    partition = dadosCliente.particao,
                    pc = dadosCliente.chave,
                    cnpjs = new[] { new { cnpj = dadosCliente.cnpj } }
                });

                IRestResponse response = client.Execute(request);
                dynamic errorCheck = JsonConvert.DeserializeObject(response.Content);
                bool erroResponse = response.StatusCode != HttpStatusCode.OK && errorCheck?.resposta == TEXT_ERRO;
                if (erroResponse)
                    throw new Exception(errorCheck.mensagem);

                // A successful body must be a JSON array of accounts; a different shape makes this
                // deserialisation throw into the catch below.
                List<DadosContaSoWill> dadosConta = JsonConvert.DeserializeObject<List<DadosContaSoWill>>(response.Content);

                // Contains is a substring test, so an account whose Cnpj field holds the client's
                // CNPJ inside a longer value still matches.
                return dadosConta.FirstOrDefault(c => c.Cnpj != null && c.Cnpj.Contains(dadosCliente.cnpj));
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw e;
            }
        }

        /// <summary>
        /// Only the first row returned is read, so if several keys match the client and unit the
        /// others are ignored.
        /// </summary>
        public static DadosClienteSoWill RetornaDadosCliente(int codInternoChave, int codCliente = 0, int unidade = 0)
        {
            DadosClienteSoWill clienteSoWill = new DadosClienteSoWill();
            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;
                        BuscaDadosChavesCliente(codInternoChave, codCliente, unidade, cmd);

                        using (SqlDataReader registros = cmd.ExecuteReader())
                        {
                            if (registros.Read())
                            {
                                clienteSoWill.codCliente = Convert.ToInt32(Funcoes.DbNull(registros, "CodCliente"));
                                clienteSoWill.chave = Convert.ToString(Funcoes.DbNull(registros, "Chave"));
                                clienteSoWill.particao = Convert.ToString(Funcoes.DbNull(registros, "Partição"));
                                clienteSoWill.empresaMonitoramento = Convert.ToInt32(Funcoes.DbNull(registros, "EmpresaSigma"));
                                clienteSoWill.servidor = Convert.ToString(Funcoes.DbNull(registros, "Servidor"));
                                clienteSoWill.banco = Convert.ToString(Funcoes.DbNull(registros, "Banco"));
                                clienteSoWill.token = Convert.ToString(Funcoes.DbNull(registros, "Senha"));
                                clienteSoWill.cnpj = Convert.ToString(Funcoes.DbNull(registros, "Usuário"));
                            }
                        }
                    }
                }

                // If no row was read, servidor stays null and the lookup is reported as not found.
                if (clienteSoWill.servidor == null)
                    throw new Exception("Cliente não encontado!");

                return clienteSoWill;
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(e.Message + " - " + e.Source);
            }
        }

        /// <summary>
        /// Builds one of two WHERE filters: a positive codInternoChave selects by CodInterno,
        /// otherwise CodCliente and Unidade are used. Both paths keep only connection type 5 and
        /// Inativo = 0.
        /// </summary>
        private static void BuscaDadosChavesCliente(int codInternoChave, int codCliente, int unidade, SqlCommand cmd)
        {
            cmd.CommandText = string.Format(@"SELECT 
	                                                c.CodCliente, c.Chave, c.Partição, c.EmpresaSigma, cs.Servidor, cs.Banco, cs.Usuário, cs.Senha
	                                                FROM chaves c
	                                                INNER JOIN ConexãoSigma cs
	                                                ON c.EmpresaSigma = cs.IDSigma
	                                                WHERE cs.TipoConexão = 5
                                                    AND Inativo = 0
                                                    {0}",
                                                codInternoChave > 0
                                                    ? "AND c.CodInterno = @CodInterno"
                                                    : "AND c.CodCliente = @CodCliente AND cs.Unidade = @Unidade");

            // All three parameters are added whichever filter was chosen, and their values are
            // bound rather than formatted into the SQL text.
            cmd.Parameters.AddWithValue("@CodInterno", codInternoChave);
            cmd.Parameters.AddWithValue("@CodCliente", codCliente);
            cmd.Parameters.AddWithValue("@Unidade", unidade);
        }

        internal static int RetornaCodChave(int empresaMonitoramento, string chave, string particao)
        {
            try
            {
                SqlParameter[] sqlParams = new[]
                {
                    new SqlParameter("@EmpresaSigma", empresaMonitoramento),
                    new SqlParameter("@Chave", chave),
                    new SqlParameter("@Partição", particao),
                };
                // Looks up CodInterno in Chaves by company, key and partition through
                // Funcoes.Pesquisa, and passes the result through DefaultInt with 0.
                return Funcoes.Pesquisa("CodInterno", "Chaves", sqlParams, false).DefaultInt(0);
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception($"Erro ao obter o código da chave do monitoramento - {e.Message}");
            }
        }

        /// <summary>
        /// Shape of one account in the search_accounts reply. The JsonProperty names map the
        /// service's JSON keys, and only Id and Cnpj are read by this class.
        /// </summary>
        internal class DadosContaSoWill
        {
            [JsonProperty("id")]
            public string Id { get; set; }
            [JsonProperty("ClientID")]
            public object ClientId { get; set; }
            [JsonProperty("receiver")]
            public List<string> Receiver { get; set; }
            [JsonProperty("clientName")]
            public string ClientName { get; set; }
            [JsonProperty("pc")]
            public string Chave { get; set; }
            [JsonProperty("cnpj")]
            public string Cnpj { get; set; }
            [JsonProperty("partition")]
            public string Partition { get; set; }
        }
    }
}
