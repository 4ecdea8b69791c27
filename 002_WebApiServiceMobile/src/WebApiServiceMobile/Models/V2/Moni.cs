/*
 * Reads and writes customer, zone, user, event and equipment data on a remote HTTP service by
 * posting SQL text in a JSON body, and reads order, key and connection data from a local SQL
 * Server database. Each remote operation first calls RetornaURLMoni, which uses unidade and
 * empresaMoni to get the base URL and Basic credentials, then posts to an endpoint such as
 * LerDados, ExecutarComando or an event query. Read replies are checked for a first element whose
 * Resultado is "Sem registros"; write replies are checked through their Registros count and
 * Mensagem text. The Moni instance carries these inputs between calls, and AtualizaStatusCentral
 * overwrites its codCliente with the remote code.
 */
using MyApp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using WebApiServiceMobile.Handlers;
using static System.Convert;
using static System.Reflection.MethodBase;

namespace WebApiServiceMobile.Models.V2
{
    public class Moni
    {
        /// <summary>
        /// Together with empresaMoni, picks the ConexãoSigma row that supplies the remote URL and
        /// credentials for every remote call.
        /// </summary>
        public int unidade;
        /// <summary>
        /// Used both to select the connection row and, in several queries, as the remote
        /// Clientes.Empresa filter.
        /// </summary>
        public int empresaMoni;
        /// <summary>
        /// AtualizaStatusCentral sends an update only when this is above zero, and writes it into
        /// PeriodoMT.
        /// </summary>
        public int tempoManutencao;
        /// <summary>
        /// Used as the remote Clientes code in most queries, padded to four digits as SegundoCodigo
        /// in ListaSetoresCentral, and as IDMonitoramento for the local partition lookup.
        /// </summary>
        public int codCliente;
        /// <summary>
        /// Written into ObservacaoMT with single quotes doubled; a null value ends up as an empty
        /// quoted string.
        /// </summary>
        public string observacao;
        /// <summary>
        /// Matched against the remote SEGUNDOCODIGO to resolve codCliente in AtualizaStatusCentral.
        /// </summary>
        public string central;
        /// <summary>
        /// Looked up in the local OSs table to obtain the partition used to narrow remote queries.
        /// </summary>
        public long ordemServico;

        public Moni()
        {
        }

        /// <summary>
        /// Leaves tempoManutencao at zero, so AtualizaStatusCentral on an object built here only
        /// resolves the code unless the field is set afterwards.
        /// </summary>
        public Moni(int unidade, int empresaMoni, int codCliente)
        {
            this.unidade = unidade;
            this.empresaMoni = empresaMoni;
            this.codCliente = codCliente;
        }

        /// <summary>
        /// Sends ModoTeste=1; returns the remote customer code resolved by AtualizaStatusCentral.
        /// </summary>
        public static int BloqueiaCentral(Moni moni)
        {
            return AtualizaStatusCentral(moni, 1);
        }

        /// <summary>
        /// Sends ModoTeste=0 with the same fields as BloqueiaCentral.
        /// </summary>
        public static int DesbloqueiaCentral(Moni moni)
        {
            return AtualizaStatusCentral(moni, 0);
        }

        /// <summary>
        /// Resolves the connection, derives the partition from the service order and translates
        /// central into the remote Codigo before any update. Only when tempoManutencao is positive
        /// does it post an UPDATE of Clientes that sets the test-mode flag and period and resets
        /// the other MT columns. It returns the resolved code in either case.
        /// </summary>
        public static int AtualizaStatusCentral(Moni moni, int modoTeste)
        {
            try
            {

                var conexao = RetornaURLMoni(moni.unidade, moni.empresaMoni);
                // Substring(1, 2) keeps the characters at index 1 and 2, so a partition stored as
                // "X12" becomes "12"; a value shorter than three characters, including the empty
                // string returned when no order row exists, throws and is reported through the
                // catch below.
                string particaoMoni = BuscarParticaoOrdemServico(moni.ordemServico).Substring(1, 2);
                // Overwrites the caller's codCliente, so the caller's object holds the remote code
                // after this call.
                moni.codCliente = RetornaCodigoClienteCentral(conexao, moni.central, particaoMoni);

                if (moni.tempoManutencao > 0)
                {
                    var client = new RestClient(conexao.url + "ExecutarComando");
                    RestRequest request = new RestRequest(Method.POST);
                    // The Basic header is "usuario:senha" encoded with Encoding.Default and then
                    // Base64; the same construction is repeated in every remote call below.
                    request.AddHeader("Authorization", "Basic " + ToBase64String(Encoding.Default.GetBytes(conexao.usuario + ":" + conexao.senha)));
                    request.AddHeader("Content-Type", "application/json");
                    // ModoTesteEm is set with CURRENT_TIMESTAMP, so the time comes from the remote
                    // database, and the WHERE clause targets the code resolved just above.
                    request.AddJsonBody(new
                    {
                        Comando = $@"UPDATE Clientes SET " +
                                    $" ModoTeste={modoTeste}, " +
                                    $"PeriodoMT={moni.tempoManutencao}, " +
                                    $"ContatoMT=NULL, " +
                                    $"CodigoOSMT=NULL,  " +
                                    $"DddMT=0, " +
                                    $"CelularMT=0, " +
                                    $"EmailMT='', " +
                                    $"UsuarioMobileMT=NULL, " +
                                    $"ObservacaoMT='{TextoSql(moni.observacao)}', " +
                                    $"ModoTesteEm=CURRENT_TIMESTAMP " +
                                    $"WHERE Codigo={moni.codCliente}"
                    });

                    var response = client.Execute(request);
                    // Any non-200 status is reported with a fixed message and the response body is
                    // not read.
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        throw new Exception("Não foi possível colocar a central em manutenção!");
                    }
                    // A 200 reply can still carry a zero Registros count, in which case the
                    // service's own Mensagem becomes the exception text.
                    if (JsonConvert.DeserializeObject<dynamic>(response.Content).Registros == "0")
                        throw new Exception(JsonConvert.DeserializeObject<dynamic>(response.Content).Mensagem);
                }
                return moni.codCliente;
            }
            catch (Exception ex)
            {
                // Logs the method and class name with the message, then rethrows a new Exception
                // with the same message and no inner exception; the other wrapped methods follow
                // this pattern.
                LogHandler.WriteErrorLog(GetCurrentMethod().Name, ex.Message, GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Builds a SELECT of CODIGO by SEGUNDOCODIGO, adding a Particao filter only when particao
        /// is non-empty, and posts it to LerDados. Only the first returned row's CODIGO is
        /// converted to int, so when several rows match, the later ones are ignored.
        /// </summary>
        public static int RetornaCodigoClienteCentral(ConexaoMoni conexao, string codCliente, string particao = null)
        {
            try
            {
                string comando = string.Empty;

                // A null or empty particao drops the partition filter and matches the second code
                // across all partitions.
                if (!string.IsNullOrEmpty(particao))
                {
                    comando += $"SELECT CODIGO FROM Clientes WHERE SEGUNDOCODIGO = '{TextoSql(codCliente)}' AND Particao = '{TextoSql(particao)}'";
                }
                else
                {
                    comando += $"SELECT CODIGO FROM Clientes WHERE SEGUNDOCODIGO = '{TextoSql(codCliente)}'";
                }

                var client = new RestClient(conexao.url + "LerDados");
                RestRequest request = new RestRequest(Method.POST);
                request.AddHeader("Authorization", "Basic " + ToBase64String(Encoding.Default.GetBytes(conexao.usuario + ":" + conexao.senha)));
                request.AddHeader("Content-Type", "application/json");
                request.AddJsonBody(new { Comando = comando });

                var response = client.Execute(request); if (response.StatusCode != HttpStatusCode.OK)
                {
                    throw new Exception("Não foi possível colocar a central em manutenção!");
                }
                // Reads CODIGO from element 0 of the JSON array and converts it with
                // Convert.ToInt32.
                return ToInt32(JsonConvert.DeserializeObject<dynamic>(response.Content)[0].CODIGO);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(GetCurrentMethod().Name, ex.Message, GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Same request and parsing as BuscarEventosCentral, but an empty result throws "Sem
        /// eventos para a central!" instead of returning an empty list.
        /// </summary>
        public static List<Evento> ConsultarEventosCentral(Moni moni, DateTime dataInicial, bool isPortalService = false)
        {
            try
            {
                var response = BuscarEventosMoni(moni, dataInicial, isPortalService);
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    throw new Exception("Não foi possível listar os eventos da central!");
                }

                // The service signals no data with a single element whose Resultado is "Sem
                // registros"; it is checked before the typed deserialization.
                var registros = JsonConvert.DeserializeObject<dynamic>(response.Content)[0].Resultado;

                if (registros == "Sem registros")
                {
                    throw new Exception("Sem eventos para a central!");
                }
                // Each array element wraps its event under an "Evento" key, so the reply is
                // deserialized as Eventos and unwrapped with Select.
                return JsonConvert.DeserializeObject<List<Eventos>>(response.Content).Select(x => x.eventos).ToList();

            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(GetCurrentMethod().Name, ex.Message, GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Has no try/catch or logging; a non-200 reply throws, and an empty result returns an
        /// empty list.
        /// </summary>
        public static List<Evento> BuscarEventosCentral(Moni moni, DateTime dataInicial, bool isPortalService = false)
        {
            var response = BuscarEventosMoni(moni, dataInicial, isPortalService);
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new Exception("Não foi possível listar os eventos da central!");
            }

            var registros = JsonConvert.DeserializeObject<dynamic>(response.Content)[0].Resultado;

            if (registros == "Sem registros")
            {
                return new List<Evento>();
            }
            return JsonConvert.DeserializeObject<List<Eventos>>(response.Content).Select(x => x.eventos).ToList();
        }

        /// <summary>
        /// Returns the raw response without checking its status; both event methods above do that
        /// check.
        /// </summary>
        public static IRestResponse BuscarEventosMoni(Moni moni, DateTime dataInicial, bool isPortalService = false)
        {
            var conexao = RetornaURLMoni(moni.unidade, moni.empresaMoni);
            // isPortalService chooses the ConsultarEventos endpoint; otherwise
            // ConsultarEventosModoTeste is used.
            var client = new RestClient(conexao.url + (isPortalService ? "ConsultarEventos" : "ConsultarEventosModoTeste"));
            RestRequest request = new RestRequest(Method.POST);
            request.AddHeader("Authorization", "Basic " + ToBase64String(Encoding.Default.GetBytes(conexao.usuario + ":" + conexao.senha)));
            request.AddHeader("Content-Type", "application/json");
            // The time of day in dataInicial is discarded and midnight is sent; the "/" in the
            // format string is replaced by the current culture's date separator.
            request.AddJsonBody(new { Cliente = moni.codCliente, EmitidoApartir = dataInicial.ToString("dd/MM/yyyy 00:00:00") });

            return client.Execute(request);
        }

        /// <summary>
        /// Finds zones by the customer's second code and company rather than by remote Codigo, and
        /// throws when none exist.
        /// </summary>
        public static List<Setor> ListaSetoresCentral(Moni moni)
        {
            try
            {
                var conexao = RetornaURLMoni(moni.unidade, moni.empresaMoni);
                var client = new RestClient(conexao.url + "LerDados");
                RestRequest request = new RestRequest(Method.POST);
                request.AddHeader("Authorization", "Basic " + ToBase64String(Encoding.Default.GetBytes(conexao.usuario + ":" + conexao.senha)));
                request.AddHeader("Content-Type", "application/json");
                request.AddJsonBody(new
                {
                    Comando = $@"SELECT CS.CLIENTE, CS.SETOR, CS.DESCRICAO, 
                                        CS.EQUIPAMENTO, E.DESCRICAO AS DESCRICAO_EQUIPAMENTO  
                                 FROM ClientesSetores CS  
                                 INNER JOIN Clientes C ON (C.CODIGO = CS.CLIENTE) 
                                 LEFT JOIN Equipamentos E ON (E.CODIGO = CS.EQUIPAMENTO)   
                                 WHERE C.SegundoCodigo = '{moni.codCliente.ToString().PadLeft(4, '0')}'
                                   AND C.Empresa = {moni.empresaMoni}"
                });

                var response = client.Execute(request);
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    throw new Exception("Não foi possível listar os setores da central!");
                }

                var registros = JsonConvert.DeserializeObject<dynamic>(response.Content)[0].Resultado;

                if (registros == "Sem registros")
                {
                    throw new Exception("Sem setores para a central");
                }
                return JsonConvert.DeserializeObject<List<Setor>>(response.Content);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(GetCurrentMethod().Name, ex.Message, GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Like ListaSetoresCentral, but takes the second code and partition from the local order
        /// row for ordemServico and also filters by Particao.
        /// </summary>
        public static List<Setor> ListaSetoresCentralPelaOS(Moni moni)
        {
            try
            {
                var conexao = RetornaURLMoni(moni.unidade, moni.empresaMoni);
                // CentralSIGMA and Partição are read from the OSs row whose Ordem matches; both go
                // through DefaultString before use.
                string codCliente = Funcoes.Pesquisa("CentralSIGMA", "OSs", new[] { new SqlParameter("@Ordem", moni.ordemServico) }, false).DefaultString();
                // Keeps characters 1 and 2 of the stored partition, so it needs at least three
                // characters or Substring throws.
                string particao = Funcoes.Pesquisa("Partição", "OSs", new[] { new SqlParameter("@Ordem", moni.ordemServico) }, false).DefaultString().Substring(1, 2);

                var client = new RestClient(conexao.url + "LerDados");
                RestRequest request = new RestRequest(Method.POST);
                request.AddHeader("Authorization", "Basic " + ToBase64String(Encoding.Default.GetBytes(conexao.usuario + ":" + conexao.senha)));
                request.AddHeader("Content-Type", "application/json");
                request.AddJsonBody(new { Comando = $@"SELECT CS.CLIENTE, CS.SETOR, CS.DESCRICAO, 
                                        CS.EQUIPAMENTO, E.DESCRICAO AS DESCRICAO_EQUIPAMENTO
                                 FROM ClientesSetores CS  
                                 INNER JOIN Clientes C ON (C.CODIGO = CS.CLIENTE) 
                                 LEFT JOIN Equipamentos E ON (E.CODIGO = CS.EQUIPAMENTO)
                                 WHERE C.SegundoCodigo = '{codCliente}'
                                   AND C.Empresa = {moni.empresaMoni}
                                   AND C.Particao = '{TextoSql(particao)}'" });

                var response = client.Execute(request);
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    throw new Exception("Não foi possível listar os setores da central!");
                }

                var registros = JsonConvert.DeserializeObject<dynamic>(response.Content)[0].Resultado;

                if (registros == "Sem registros")
                {
                    throw new Exception("Sem setores para a central");
                }
                return JsonConvert.DeserializeObject<List<Setor>>(response.Content);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(GetCurrentMethod().Name, ex.Message, GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message);
            }
        }


        /// <summary>
        /// Selects zones directly by remote CLIENTE code with no company filter, and returns an
        /// empty list, not an exception, when there are none.
        /// </summary>
        public static List<Setor> BuscaSetoresMoni(Moni moni)
        {
            try
            {
                var conexao = RetornaURLMoni(moni.unidade, moni.empresaMoni);
                var client = new RestClient(conexao.url + "LerDados");
                RestRequest request = new RestRequest(Method.POST);
                request.AddHeader("Authorization", "Basic " + ToBase64String(Encoding.Default.GetBytes(conexao.usuario + ":" + conexao.senha)));
                request.AddHeader("Content-Type", "application/json");
                request.AddJsonBody(new { Comando = $"SELECT CS.CLIENTE, CS.SETOR, CS.DESCRICAO, CS.EQUIPAMENTO, E.DESCRICAO AS DESCRICAO_EQUIPAMENTO FROM ClientesSetores CS LEFT JOIN Equipamentos E ON E.CODIGO = CS.EQUIPAMENTO WHERE CS.CLIENTE = {moni.codCliente}" });

                var response = client.Execute(request);
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    throw new Exception("Não foi possível listar os setores da central!");
                }

                var registros = JsonConvert.DeserializeObject<dynamic>(response.Content)[0].Resultado;

                if (registros == "Sem registros")
                {
                    return new List<Setor>();
                }
                return JsonConvert.DeserializeObject<List<Setor>>(response.Content);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(GetCurrentMethod().Name, ex.Message, GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Inserts one ClientesSetores row for moni.codCliente, then sends a CREATE notification
        /// email. The insert is already committed remotely when the email step runs, so an email
        /// failure is logged and rethrown even though the zone exists.
        /// </summary>
        public static bool CadastraSetoresCentral(Moni moni, Setor setor, string tecnico)
        {
            try
            {
                var conexao = RetornaURLMoni(moni.unidade, moni.empresaMoni);
                var client = new RestClient(conexao.url + "ExecutarComando");
                RestRequest request = new RestRequest(Method.POST);
                request.AddHeader("Authorization", "Basic " + ToBase64String(Encoding.Default.GetBytes(conexao.usuario + ":" + conexao.senha)));
                request.AddHeader("Content-Type", "application/json");
                // Equipamento becomes SQL null for "0" or null; any other value goes through
                // NumeroSql, so "15" is sent as 15 and "abc" as null.
                request.AddJsonBody(new { Comando = $"INSERT INTO ClientesSetores (Cliente, Setor, Descricao, Equipamento) VALUES ({moni.codCliente}, {setor.codSetor}, '{TextoSql(setor.descricao)}', {(setor.codEquipamento == "0" || setor.codEquipamento == null ? "null" : NumeroSql(setor.codEquipamento))})" });

                var response = client.Execute(request);
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    throw new Exception("Não foi possível cadastrar o setor!");
                }

                var registroInserido = JsonConvert.DeserializeObject<dynamic>(response.Content).Registros;
                // A zero count throws with the service's Mensagem, so a method that returns has
                // seen at least one inserted row.
                if (registroInserido == 0)
                    throw new Exception(JsonConvert.DeserializeObject<dynamic>(response.Content).Mensagem);

                new EnvioEmailMonitoramento(moni.unidade).enviaEmailSetorMoni(tecnico, moni, setor, EnvioEmailMonitoramento.Operacao.CREATE);

                return registroInserido >= 1;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(GetCurrentMethod().Name, ex.Message, GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Updates the description and equipment of the zone matched by setor.codSetor and
        /// moni.codCliente, then sends an UPDATE notification email.
        /// </summary>
        public static bool AtualizaSetoresCentral(Moni moni, Setor setor, string tecnico)
        {
            try
            {
                var conexao = RetornaURLMoni(moni.unidade, moni.empresaMoni);
                var client = new RestClient(conexao.url + "ExecutarComando");
                RestRequest request = new RestRequest(Method.POST);
                request.AddHeader("Authorization", "Basic " + ToBase64String(Encoding.Default.GetBytes(conexao.usuario + ":" + conexao.senha)));
                request.AddHeader("Content-Type", "application/json");
                // Only "0" is tested explicitly here; null also yields SQL null because NumeroSql
                // cannot parse it.
                request.AddJsonBody(new { Comando = $"UPDATE ClientesSetores SET Descricao = '{TextoSql(setor.descricao)}', Equipamento = {(setor.codEquipamento == "0" ? "null" : NumeroSql(setor.codEquipamento))} WHERE Setor = {setor.codSetor} AND Cliente = {moni.codCliente}" });

                var response = client.Execute(request);
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    throw new Exception("Não foi possível atualizar o setor!");
                }

                var registroAtualizado = JsonConvert.DeserializeObject<dynamic>(response.Content).Registros;

                if (registroAtualizado == 0)
                    throw new Exception(JsonConvert.DeserializeObject<dynamic>(response.Content).Mensagem);

                new EnvioEmailMonitoramento(moni.unidade).enviaEmailSetorMoni(tecnico, moni, setor, EnvioEmailMonitoramento.Operacao.UPDATE);

                return registroAtualizado >= 1;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(GetCurrentMethod().Name, ex.Message, GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Deletes the zone by setor.codSetor and setor.codCliente; moni supplies only the
        /// connection and the email data.
        /// </summary>
        public static bool RemoveSetoresCentral(Moni moni, Setor setor, string tecnico)
        {
            try
            {
                var conexao = RetornaURLMoni(moni.unidade, moni.empresaMoni);
                var client = new RestClient(conexao.url + "ExecutarComando");
                RestRequest request = new RestRequest(Method.POST);
                request.AddHeader("Authorization", "Basic " + ToBase64String(Encoding.Default.GetBytes(conexao.usuario + ":" + conexao.senha)));
                request.AddHeader("Content-Type", "application/json");
                request.AddJsonBody(new { Comando = $"DELETE FROM ClientesSetores WHERE Setor = {setor.codSetor} AND Cliente = {setor.codCliente}" });

                var response = client.Execute(request);
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    throw new Exception("Não foi possível excluir o setor!");
                }

                var registroRemovido = JsonConvert.DeserializeObject<dynamic>(response.Content).Registros;

                // A zero count gives a fixed message rather than the service's Mensagem.
                if (registroRemovido == 0)
                {
                    throw new Exception("Não foi possível excluir o setor!");
                }
                new EnvioEmailMonitoramento(moni.unidade).enviaEmailSetorMoni(tecnico, moni, setor, EnvioEmailMonitoramento.Operacao.DELETE);

                return registroRemovido >= 1;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(GetCurrentMethod().Name, ex.Message, GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message);
            }
        }


        /// <summary>
        /// Gets the partition from the local Chaves table, then lists the remote users of
        /// moni.codCliente in that partition and company, and throws when the partition or the user
        /// list is empty.
        /// </summary>
        public static List<UsuarioAlarme> ListaUsuarioAlarmeCentral(Moni moni)
        {
            try
            {
                var conexao = RetornaURLMoni(moni.unidade, moni.empresaMoni);
                // codCliente and empresaMoni are matched against Chaves.IDMonitoramento and
                // EmpresaSigma; a missing row yields an empty partition, which the next check
                // rejects.
                ParticaoCliente particaoCliente = BuscarParticaoChaveCliente(moni.codCliente, moni.empresaMoni);

                if (string.IsNullOrEmpty(particaoCliente.Particao))
                    throw new Exception("Não foi possível obter a partição do cliente no Service.");

                // Keeps characters 1 and 2 of the local partition, which is the form stored
                // remotely.
                string particaoClienteMoni = particaoCliente.Particao.Substring(1, 2);

                var client = new RestClient(conexao.url + "LerDados");
                RestRequest request = new RestRequest(Method.POST);
                request.AddHeader("Authorization", "Basic " + ToBase64String(Encoding.Default.GetBytes(conexao.usuario + ":" + conexao.senha)));
                request.AddHeader("Content-Type", "application/json");
                // The partition is written unquoted into the join condition, and the joined
                // C.PARTICAO column is what fills UsuarioAlarme.Particao.
                request.AddJsonBody(new { Comando = $"SELECT CU.*, C.PARTICAO FROM ClientesUsuarios CU INNER JOIN Clientes C ON (C.CODIGO = CU.CLIENTE  AND C.Particao = {particaoClienteMoni}) WHERE CU.CLIENTE = {moni.codCliente} AND C.Empresa = {moni.empresaMoni}" });

                var response = client.Execute(request);
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    throw new Exception("Não foi possível listar os usuários da central!");
                }

                var registros = JsonConvert.DeserializeObject<dynamic>(response.Content)[0].Resultado;

                if (registros == "Sem registros")
                {
                    throw new Exception("Sem usuários para a central");
                }

                // Rows are filtered again in memory by an exact, case-sensitive string comparison
                // of Particao with the two-character value.
                return JsonConvert.DeserializeObject<List<UsuarioAlarme>>(response.Content).Where(x => x.Particao.Equals(particaoClienteMoni)).ToList();
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(GetCurrentMethod().Name, ex.Message, GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Lists every user of the remote customer code without partition or company filters, and
        /// returns an empty list when there are none.
        /// </summary>
        public static List<UsuarioAlarme> BuscarUsuariosCentral(Moni moni)
        {
            try
            {
                var conexao = RetornaURLMoni(moni.unidade, moni.empresaMoni);
                var client = new RestClient(conexao.url + "LerDados");
                RestRequest request = new RestRequest(Method.POST);
                request.AddHeader("Authorization", "Basic " + ToBase64String(Encoding.Default.GetBytes(conexao.usuario + ":" + conexao.senha)));
                request.AddHeader("Content-Type", "application/json");
                request.AddJsonBody(new { Comando = $"SELECT * FROM ClientesUsuarios WHERE CLIENTE = {moni.codCliente}" });

                var response = client.Execute(request);
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    throw new Exception("Não foi possível listar os usuários da central!");
                }

                var registros = JsonConvert.DeserializeObject<dynamic>(response.Content)[0].Resultado;

                if (registros == "Sem registros")
                {
                    return new List<UsuarioAlarme>();
                }
                return JsonConvert.DeserializeObject<List<UsuarioAlarme>>(response.Content);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(GetCurrentMethod().Name, ex.Message, GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Inserts one ClientesUsuarios row for moni.codCliente, then sends a CREATE notification
        /// email after the insert has already been applied.
        /// </summary>
        public static bool CadastraUsuarioAlarmeCentral(Moni moni, UsuarioAlarme usuario, string tecnico)
        {
            try
            {
                var conexao = RetornaURLMoni(moni.unidade, moni.empresaMoni);
                var client = new RestClient(conexao.url + "ExecutarComando");
                RestRequest request = new RestRequest(Method.POST);
                request.AddHeader("Authorization", "Basic " + ToBase64String(Encoding.Default.GetBytes(conexao.usuario + ":" + conexao.senha)));
                request.AddHeader("Content-Type", "application/json");
                // For dddCelular and celular, only the literal text "null" becomes SQL NULL; any
                // other value, including a C# null, is sent quoted, and a C# null becomes ''.
                request.AddJsonBody(new { Comando = $"INSERT INTO ClientesUsuarios (Cliente, Numero, Nome, PalavraChave, DDDCELULAR, Celular,  Observacao) VALUES ({moni.codCliente}, {usuario.codUsuarioAlarme}, '{TextoSql(usuario.nome)}', '{TextoSql(usuario.palavraChave)}',  {(usuario.dddCelular != "null" ? "'" + TextoSql(usuario.dddCelular) + "'" : "null")}, {(usuario.celular != "null" ? "'" + TextoSql(usuario.celular) + "'" : "null")}, '{TextoSql(usuario.observacao)}')" });

                var response = client.Execute(request);
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    throw new Exception("Não foi possível cadastrar o usuário!");
                }

                var registroAdicionado = JsonConvert.DeserializeObject<dynamic>(response.Content).Registros;

                if (registroAdicionado == 0)
                    throw new Exception(JsonConvert.DeserializeObject<dynamic>(response.Content).Mensagem);

                new EnvioEmailMonitoramento(moni.unidade).enviaEmailUsuarioMoni(tecnico, moni, usuario, EnvioEmailMonitoramento.Operacao.CREATE);

                return registroAdicionado >= 1;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(GetCurrentMethod().Name, ex.Message, GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Updates the user matched by codUsuarioAlarme and moni.codCliente, then sends an UPDATE
        /// notification email.
        /// </summary>
        public static bool AtualizaUsuarioAlarmeCentral(Moni moni, UsuarioAlarme usuario, string tecnico)
        {
            try
            {
                var conexao = RetornaURLMoni(moni.unidade, moni.empresaMoni);
                var client = new RestClient(conexao.url + "ExecutarComando");
                RestRequest request = new RestRequest(Method.POST);
                request.AddHeader("Authorization", "Basic " + ToBase64String(Encoding.Default.GetBytes(conexao.usuario + ":" + conexao.senha)));
                request.AddHeader("Content-Type", "application/json");
                // Unlike the insert, the phone fields go through NumeroSql here, so "11" is sent
                // as 11 while "null", "" or "(11)" become SQL null.
                request.AddJsonBody(new { Comando = $"UPDATE ClientesUsuarios SET Nome = '{TextoSql(usuario.nome)}', PalavraChave = '{TextoSql(usuario.palavraChave)}', Observacao =  '{TextoSql(usuario.observacao)}', DddCelular = {NumeroSql(usuario.dddCelular)}, Celular =  {NumeroSql(usuario.celular)} WHERE Numero = {usuario.codUsuarioAlarme} AND Cliente = {moni.codCliente}" });

                var response = client.Execute(request);
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    throw new Exception("Não foi possível atualizar o usuário!");
                }

                var registroAtualizado = JsonConvert.DeserializeObject<dynamic>(response.Content).Registros;

                // Registros and Mensagem are JValue objects, so .Value extracts the raw value.
                // The raw value is compared numerically with 0.
                if (registroAtualizado.Value == 0)
                    throw new Exception(JsonConvert.DeserializeObject<dynamic>(response.Content).Mensagem.Value);

                new EnvioEmailMonitoramento(moni.unidade).enviaEmailUsuarioMoni(tecnico, moni, usuario, EnvioEmailMonitoramento.Operacao.UPDATE);

                return registroAtualizado.Value >= 1;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(GetCurrentMethod().Name, ex.Message, GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Deletes the user matched by codUsuarioAlarme and moni.codCliente, then sends a DELETE
        /// notification email.
        /// </summary>
        public static bool RemoveUsuarioAlarmeCentral(Moni moni, UsuarioAlarme usuario, string tecnico)
        {
            try
            {
                var conexao = RetornaURLMoni(moni.unidade, moni.empresaMoni);
                var client = new RestClient(conexao.url + "ExecutarComando");
                RestRequest request = new RestRequest(Method.POST);
                request.AddHeader("Authorization", "Basic " + ToBase64String(Encoding.Default.GetBytes(conexao.usuario + ":" + conexao.senha)));
                request.AddHeader("Content-Type", "application/json");
                request.AddJsonBody(new { Comando = $"DELETE FROM ClientesUsuarios WHERE Numero = {usuario.codUsuarioAlarme} AND Cliente = {moni.codCliente}" });

                var response = client.Execute(request);
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    throw new Exception("Não foi possível remover o usuário!");
                }

                var registroRemovido = JsonConvert.DeserializeObject<dynamic>(response.Content).Registros;

                if (registroRemovido == 0)
                    throw new Exception(JsonConvert.DeserializeObject<dynamic>(response.Content).Mensagem);

                new EnvioEmailMonitoramento(moni.unidade).enviaEmailUsuarioMoni(tecnico, moni, usuario, EnvioEmailMonitoramento.Operacao.DELETE);

                return registroRemovido >= 1;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(GetCurrentMethod().Name, ex.Message, GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Reads the whole Equipamentos table; moni only selects the connection.
        /// </summary>
        public static List<Equipamento> ListaEquipamentos(Moni moni)
        {
            try
            {
                var conexao = RetornaURLMoni(moni.unidade, moni.empresaMoni);
                var client = new RestClient(conexao.url + "LerDados");
                RestRequest request = new RestRequest(Method.POST);
                request.AddHeader("Authorization", "Basic " + ToBase64String(Encoding.Default.GetBytes(conexao.usuario + ":" + conexao.senha)));
                request.AddHeader("Content-Type", "application/json");
                request.AddJsonBody(new { Comando = $"SELECT * FROM Equipamentos" });

                var response = client.Execute(request);
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    throw new Exception("Não foi possível listar os equipamentos!");
                }

                var registros = JsonConvert.DeserializeObject<dynamic>(response.Content)[0].Resultado;

                // On no records this returns null rather than an empty list, so callers must test
                // for null.
                if (registros == "Sem registros")
                {
                    return null;
                }
                return JsonConvert.DeserializeObject<List<Equipamento>>(response.Content);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(GetCurrentMethod().Name, ex.Message, GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal, for example
        /// "O'Neil" becomes "O''Neil"; null stays null, which string interpolation writes as
        /// nothing.
        /// </summary>
        private static string TextoSql(string valor)
        {
            return valor?.Replace("'", "''");
        }

        /// <summary>
        /// Re-emits a parsed integer or the text "null": "007" gives "7", " 42 " gives "42" because
        /// surrounding spaces are allowed, while "1.5", "", null and out-of-range values give
        /// "null".
        /// </summary>
        private static string NumeroSql(string valor)
        {
            long numero;
            return long.TryParse(valor, out numero) ? numero.ToString() : "null";
        }

        /// <summary>
        /// Filled by Json.NET from the object under each element's "Evento" key; field names have
        /// no JsonProperty, so they are matched by name.
        /// </summary>
        public struct Evento
        {
            public string codigoOcorrencia;
            public string ocorrencia;
            public string dataHora;
            public string dataHoraConclusao;
            public string conclusao;
            public string tipoDisparo;
            public string plantonista;
            public bool duranteViagem;
            public string complemento;
            public string imovel;
            public SetorEvento setor;
            public UsuarioEvento usuario;
            public ClienteEvento cliente;
        }

        /// <summary>
        /// Maps the "Evento" key of each array element onto eventos so the list can be unwrapped
        /// with Select.
        /// </summary>
        public struct Eventos
        {
            [JsonProperty("Evento")]
            public Evento eventos;
        }

        public struct ClienteEvento
        {
            public int codigo;
            public string codigoCentral;
            public string cliente;
            public string nome;
            public EmpresaEvento empresa;
        }

        public struct EmpresaEvento
        {
            public int codigo;
            public string nome;
        }

        public struct SetorEvento
        {
            public int codigo;
            public string descricao;
        }

        public struct UsuarioEvento
        {
            public int codigo;
            public string nome;
        }


        /// <summary>
        /// The JsonProperty names match the upper-case column names returned by the zone SELECTs.
        /// codEquipamento is a string so that "0" or null can mean no equipment.
        /// </summary>
        public struct Setor
        {
            [JsonProperty("SETOR")]
            public int codSetor;
            [JsonProperty("CLIENTE")]
            public int codCliente;
            [JsonProperty("EQUIPAMENTO")]
            public string codEquipamento;
            [JsonProperty("DESCRICAO")]
            public string descricao;
            [JsonProperty("DESCRICAO_EQUIPAMENTO")]
            public string descricaoEquipamento;
        }

        /// <summary>
        /// Column names from the ClientesUsuarios queries map onto these members. Particao is
        /// filled by the PARTICAO column that ListaUsuarioAlarmeCentral joins in.
        /// </summary>
        public struct UsuarioAlarme
        {
            [JsonProperty("NUMERO")]
            public int codUsuarioAlarme;
            [JsonProperty("CLIENTE")]
            public int codCliente;
            [JsonProperty("NOME")]
            public string nome;
            [JsonProperty("PALAVRACHAVE")]
            public string palavraChave;
            [JsonProperty("OBSERVACAO")]
            public string observacao;
            [JsonProperty("CELULAR")]
            public string celular;
            [JsonProperty("DDDCELULAR")]
            public string dddCelular;
            [JsonProperty("PARTICAO")]
            public string Particao { get; set; }
        }

        /// <summary>
        /// Holds the partition read from Chaves; BuscarParticaoChaveCliente starts it as an empty
        /// string so callers can test it with IsNullOrEmpty.
        /// </summary>
        public struct ParticaoCliente
        {
            public ParticaoCliente(string particao)
            {
                this.Particao = particao;
            }

            public string Particao { get; set; }
        }

        /// <summary>
        /// Maps the Codigo and Descricao columns of the remote Equipamentos table.
        /// </summary>
        public struct Equipamento
        {
            [JsonProperty("Codigo")]
            public int codigo;
            [JsonProperty("Descricao")]
            public string descricao;
        }

        /// <summary>
        /// Filled by RetornaURLMoni; url always ends with "/", so endpoint names are appended
        /// directly.
        /// </summary>
        public struct ConexaoMoni
        {
            public String url;
            public string usuario;
            public string senha;
        }

        /// <summary>
        /// Returns the Partição of the first OSs row for the order, or an empty string when none
        /// matches. Failures are wrapped with the original as inner exception and are not logged
        /// here.
        /// </summary>
        public static string BuscarParticaoOrdemServico(long ordem)
        {
            try
            {
                var sqlConnection = new SqlConnection(Funcoes.ConnString(false));

                using (sqlConnection)
                {
                    sqlConnection.Open();
                    using (SqlCommand cmd = new SqlCommand(@"SELECT
                                            O.Partição AS Particao
                                         FROM OSs AS O
                                         WHERE O.Ordem = @Ordem", sqlConnection))
                    {
                        // The order number is sent as an Int parameter even though the argument is
                        // a long.
                        cmd.Parameters.Add("@Ordem", SqlDbType.Int).Value = ordem;

                        using (SqlDataReader Reader = cmd.ExecuteReader())
                            if (Reader.Read())
                            {
                                return Reader["Particao"].DefaultString();
                            }
                    }
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                throw new Exception("Erro ao buscar partição do cliente.", ex);
            }
        }

        /// <summary>
        /// Returns the Partição of the first Chaves row matching the monitoring id and company, or
        /// an empty-string partition when none matches.
        /// </summary>
        public static ParticaoCliente BuscarParticaoChaveCliente(int idMonitoramento, int empresaMonitoramento)
        {
            ParticaoCliente particaoCliente = new ParticaoCliente(string.Empty);

            try
            {
                var sqlConnection = new SqlConnection(Funcoes.ConnString(false));

                using (sqlConnection)
                {
                    sqlConnection.Open();
                    using (SqlCommand cmd = new SqlCommand(@"SELECT Partição AS Particao 
                        FROM Chaves 
                        WHERE IDMonitoramento = @IdMonitoramento 
                          AND EmpresaSigma = @EmpresaMonitoramento", sqlConnection))
                    {
                        cmd.Parameters.Add("@IdMonitoramento", SqlDbType.Int).Value = idMonitoramento;
                        cmd.Parameters.Add("@EmpresaMonitoramento", SqlDbType.Int).Value = empresaMonitoramento;

                        using (SqlDataReader Reader = cmd.ExecuteReader())
                            if (Reader.Read())
                            {
                                particaoCliente.Particao = Reader["Particao"].DefaultString();
                            }
                    }
                }

                return particaoCliente;
            }
            catch (Exception ex)
            {
                throw new Exception("Erro ao buscar partição do cliente.", ex);
            }
        }


        /// <summary>
        /// Reads Banco, usuário and senha from the first active ConexãoSigma row of connection type
        /// 1 for the company and unit, and ensures the URL ends with a slash. No matching row
        /// leaves url empty and throws a message telling the user to contact a supervisor.
        /// </summary>
        public static ConexaoMoni RetornaURLMoni(int unidade, int empresaMoni)
        {
            try
            {
                var conexao = new ConexaoMoni();


                using (SqlConnection connection = new SqlConnection(Funcoes.ConnString(false)))
                {
                    connection.Open();

                    // The read runs inside a ReadCommitted transaction that is committed on
                    // success and rolled back in the catch.
                    SqlTransaction transaction = connection.BeginTransaction(IsolationLevel.ReadCommitted);

                    try
                    {
                        using (SqlCommand command = new SqlCommand("", connection, transaction))
                        {
                            command.CommandText = @"SELECT
	                                                Banco, usuário, senha
                                                FROM ConexãoSigma
                                                WHERE TipoConexão=1 AND IdSigma=@codEmpresa AND Unidade=@codUnidade AND ISNULL(Inativo, 0) = 0 ";
                            command.Parameters.Add("@codUnidade", System.Data.SqlDbType.Int).Value = unidade;
                            command.Parameters.Add("@codEmpresa", System.Data.SqlDbType.Int).Value = empresaMoni;
                            SqlDataReader reader = command.ExecuteReader();
                            try
                            {
                                if (reader.Read())
                                {
                                    conexao.url = reader["Banco"].DefaultString();
                                    conexao.usuario = reader["usuário"].DefaultString();
                                    conexao.senha = reader["senha"].DefaultString();

                                    // Appends a missing trailing slash, so a URL ending in "svc"
                                    // becomes "svc/" and the endpoint concatenation works.
                                    if (conexao.url.Substring(conexao.url.Length - 1, 1) != "/")
                                    {
                                        conexao.url += "/";
                                    }
                                }
                            }
                            finally
                            {
                                reader.Close();
                            }
                        }
                        if (string.IsNullOrEmpty(conexao.url))
                            throw new Exception("Não foi possível obter a URL de conexão com o Moni, entre em contato com seu supervisor!");

                        transaction.Commit();

                        return conexao;
                    }
                    catch (Exception ex)
                    {
                        transaction.Rollback();
                        // Adds " - " and the exception source to the message; the outer catch adds
                        // them again, so an error reaching the caller carries two such suffixes.
                        throw new Exception(ex.Message + " - " + ex.Source);
                    }

                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Converts a JObject through SetorAux, whose member names are the camelCase keys, into a
        /// Setor. A missing equipment code becomes "0", which the insert and update turn into SQL
        /// null, and descricaoEquipamento is not copied.
        /// </summary>
        public static Setor ConverteObjetoSetor(JObject setor)
        {
            var s = setor.ToObject<SetorAux>();

            return new Setor
            {
                codSetor = s.codSetor,
                codCliente = s.codCliente,
                codEquipamento = s.codEquipamento ?? "0",
                descricao = s.descricao
            };
        }

        /// <summary>
        /// Converts a JObject through UsuarioAlarmeAux into a UsuarioAlarme, copying each field as
        /// is and leaving Particao unset.
        /// </summary>
        public static UsuarioAlarme ConverteObjetoUsuario(JObject usuario)
        {
            var u = usuario.ToObject<UsuarioAlarmeAux>();

            return new UsuarioAlarme
            {
                codUsuarioAlarme = u.codUsuarioAlarme,
                codCliente = u.codCliente,
                nome = u.nome,
                palavraChave = u.palavraChave,
                observacao = u.observacao,
                celular = u.celular,
                dddCelular = u.dddCelular
            };
        }

        /// <summary>
        /// Without JsonProperty attributes, JSON keys are matched to these member names, unlike
        /// Setor, which expects the upper-case column names.
        /// </summary>
        public struct SetorAux
        {
            public int codSetor;
            public int codCliente;
            public string codEquipamento;
            public string descricao;
            public string descricaoEquipamento;
        }

        /// <summary>
        /// Intermediate form for ConverteObjetoUsuario; the phone fields stay strings, so the
        /// literal "null" reaches the insert and update rules unchanged.
        /// </summary>
        public struct UsuarioAlarmeAux
        {
            public int codUsuarioAlarme;
            public int codCliente;
            public string nome;
            public string palavraChave;
            public string observacao;
            public string celular;
            public string dddCelular;
        }

    }
}
