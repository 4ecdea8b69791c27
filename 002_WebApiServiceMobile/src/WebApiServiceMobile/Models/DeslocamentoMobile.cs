/*
 * Records technician trips sent by the mobile app, with their location events, and tells the
 * client that the technician is on the way. gravarNovoDeslocamento either inserts a new trip or
 * closes an open one. sincronizaDados applies a batch of trips and then their events in one
 * transaction, mapping each event's device-side trip id to the server id just obtained. Starting a
 * trip can fire a background push notification, gated by a per-unit flag reached through the
 * technician's row in Clientes. EnviaComunicacaoDeslocamentoOS builds a templated message, sends
 * it through the channel configured for the unit with SMS as fallback, and writes each outcome to
 * the OS log.
 */
using MyApp;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using WebApiServiceMobile.Controllers.PortalDoCliente;
using WebApiServiceMobile.Controllers.Sms.Commands;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.PortalDoCliente;
using WebApiServiceMobile.Models.Util;
using WebApiServiceMobile.Utils;

namespace WebApiServiceMobile.Models
{
    /// <summary>
    /// Trip record exchanged with the app. codigo is the device-side id and codigoService the
    /// server id; codigoService 0 marks a trip not yet stored, and gravarNovoDeslocamento chooses
    /// between insert and close on that value alone.
    /// </summary>
    public class DeslocamentoMobile
    {
        public int codigo;
        public int codigoService;
        /// <summary>
        /// Held as decimal but converted to int for the push lookups and bound as an Int parameter
        /// on insert.
        /// </summary>
        public decimal codTecnico;
        public int planilhaOs;
        public DateTime dataInicio;
        public DateTime dataFinal;
        /// <summary>
        /// Set to true by gravarNovoDeslocamento after the close UPDATE runs, even when that UPDATE
        /// matched no row.
        /// </summary>
        public bool encerrado;


        /// <summary>
        /// Inserts or closes a trip and returns the same object with codigoService or encerrado
        /// updated. With a caller's connection it neither opens nor disposes it and runs inside
        /// trans; with con null it opens and disposes its own, and trans is passed through as
        /// given. Failures are logged and rethrown wrapped in a plain Exception, so the original
        /// exception type is not kept.
        /// </summary>
        public static DeslocamentoMobile gravarNovoDeslocamento(DeslocamentoMobile deslocamento, SqlConnection con, SqlTransaction trans)
        {
            //Envia a notificação antes de gravar o Deslocamento para garantir que a mensagem seja enviada primeiro
            if (deslocamento.codigoService == 0 && EnviaSmsDeslocamento(Convert.ToInt32(deslocamento.codTecnico)))
            {
                // Runs without being awaited, so the trip is recorded without waiting for the
                // notification; the EnviaSmsDeslocamento check before it is synchronous, on its
                // own connection and outside trans.
                Task.Run(() => EnviarPushNotification(Convert.ToInt32(deslocamento.codTecnico), deslocamento.planilhaOs));
            }

            // Ownership is captured before con is replaced, so finally disposes only a connection
            // created here.
            bool isExternalCon = (con != null);

            if (con == null)
                con = new SqlConnection(Funcoes.ConnString(false));

            try
            {
                if (!isExternalCon)
                    con.Open();

                if(deslocamento.codigoService == 0)
                {
                    // New trip: only planilhaOs, codTecnico and dataInicio are written, and
                    // SCOPE_IDENTITY in the same batch returns this row's identity, which becomes
                    // codigoService (e.g. identity 120 leaves the caller holding codigoService
                    // 120).
                    using (SqlCommand cmd = new SqlCommand(@"INSERT INTO Deslocamento 
                            (planilhaOs, codTecnico, dataInicio) VALUES 
                            (@planilha, @tecnico, @datainicial); SELECT SCOPE_IDENTITY()", con, trans))
                    {
                       
                        cmd.Parameters.Add("@planilha", SqlDbType.Int).Value = deslocamento.planilhaOs;
                        cmd.Parameters.Add("@tecnico", SqlDbType.Int).Value = deslocamento.codTecnico;
                        cmd.Parameters.Add("@datainicial", SqlDbType.DateTime).Value = deslocamento.dataInicio;

                        deslocamento.codigoService = Convert.ToInt32(cmd.ExecuteScalar());

                        return deslocamento;
                    }
                }
                else
                {
                    // Existing trip: the DataFinal IS NULL condition makes closing repeatable, so
                    // a trip resent after being closed keeps its first end time and the UPDATE
                    // touches zero rows.
                    using (SqlCommand cmd = new SqlCommand(@"UPDATE Deslocamento SET DataFinal = @dataFinal WHERE codigo = @codigoService AND DataFinal IS NULL", con, trans))
                    {
                        cmd.Parameters.Add("@codigoService", SqlDbType.Int).Value = deslocamento.codigoService;
                        cmd.Parameters.Add("@dataFinal", SqlDbType.DateTime).Value = deslocamento.dataFinal;

                        cmd.ExecuteNonQuery();
                        deslocamento.encerrado = true;

                        return deslocamento;
                    }
                }
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception("DeslocamentoMobile: gravarNovoDeslocamento() ->" + e.Message);
            }
            finally
            {
                if (!isExternalCon)
                    con.Dispose();
            }
        }     

        /// <summary>
        /// Writes a fixed failure line to the OS log, taking the technician name and OS internal
        /// code from the planilha; nothing is sent.
        /// </summary>
        internal static void GravaLogErroComunicacaoDeslocamentoOS(int planilhaOS)
        {
            OSOrdemServico.OSOrdemServicoVariaveis osVariaveis = OSOrdemServico.DetalhaOrdemPlanilhaVariaveis(planilhaOS);
            GerarLog(planilhaOS, osVariaveis.nomeTecnico, @"Falha no envio de mensagem sobre deslocamento iniciado, dispositivo Offline", osVariaveis.codInterno);
        }

        /// <summary>
        /// Applies a whole offline batch on one connection in one ReadUncommitted transaction:
        /// every trip first, so new trips have server ids, then every event still lacking a server
        /// id. If any write throws, control leaves the using block before Commit and nothing is
        /// committed. The input lists are updated in place and returned inside dadosSincroniza.
        /// </summary>
        public static dadosSincroniza sincronizaDados(List<DeslocamentoMobile> deslocamentos, List<EventoDeslocamento> eventos)
        {
            dadosSincroniza updates;

             //Dispara os eventos
            using (SqlConnection conComunicada = new SqlConnection(Funcoes.ConnString(false)))
            {
                conComunicada.Open();
                SqlTransaction trans = conComunicada.BeginTransaction(IsolationLevel.ReadUncommitted);

                foreach (DeslocamentoMobile d in deslocamentos)
                {
                    // gravarNovoDeslocamento updates d itself; trips being closed keep the
                    // codigoService they arrived with.
                    d.codigoService = gravarNovoDeslocamento(d, conComunicada, trans).codigoService;
                }

                // Only events with codigoService <= 0 are written, so events stored by an earlier
                // sync are skipped. Example: a trip with codigo 3 gets codigoService 120 above; an
                // event with codigoDeslocamento 3 and codigoDeslocamentoService 0 is mapped to 120
                // and inserted.
                foreach (var e in eventos.Where(e => e.codigoService <= 0).ToList())
                {
                    // Carrega o deslocamento OFFLINE caso esse esteja mapeado na lista enviada
                    if(e.codigoDeslocamentoService == 0)
                    {
                        // Takes the first trip whose device id matches; with no match it stays 0 and
                        // the event is left for a later sync.
                        e.codigoDeslocamentoService = deslocamentos.Where(d => d.codigo == e.codigoDeslocamento).Select(d => d.codigoService).FirstOrDefault();
                    }

                   // Caso tenha carregado o deslocamento então envia o evento
                    if(e.codigoDeslocamentoService > 0)
                    {
                        e.codigoService = EventoDeslocamento.gravarNovoEvento(e, conComunicada, trans).codigoService;
                    }                   
                }

                // Reached only after every trip and every mappable event was written.
                trans.Commit();
                conComunicada.Dispose();
            }

            // updates is a struct, so both fields must be assigned here before it can be returned.
            updates.deslocamentos = deslocamentos;
            updates.eventos = eventos;

            return updates;
        }

        /// <summary>
        /// Sends the trip-started message to the OS client and returns whether a channel reported
        /// success. The push step and the loading of OS variables run before the try block; later
        /// failures, including a client without a phone, go to the error log and the OS log and are
        /// rethrown wrapped. The channel comes from the unit's TipoEnvioWhats setting, with SMS as
        /// fallback or default.
        /// </summary>
        internal static bool EnviaComunicacaoDeslocamentoOS(int planilhaOS, int unidade, string nomeTecnico)
        {
            // The technician comes from the OS row itself; 0 when the OS is not found, which skips
            // the push.
            var codTecnico = BuscarCodTecnicoPelaPlanilhaOs(planilhaOS);

            if (codTecnico > 0 && EnviaSmsDeslocamento(codTecnico))
            {
                Task.Run(() => EnviarPushNotification(codTecnico, planilhaOS));
            }


            OSOrdemServico.OSOrdemServicoVariaveis osVariaveis = OSOrdemServico.DetalhaOrdemPlanilhaVariaveis(planilhaOS);

            try
            {       
                SqlParameter[] codInternoSql =
                {
                     new SqlParameter("@CodUnidade", unidade)
                };

                // Message template from the unit row, empty when absent; SubstituirVariaveis then
                // fills OS values into it.
                string textoSms = Funcoes.Pesquisa("TextoSMSDeslocamento", "Unidades", codInternoSql).DefaultString("");
                Models.V2.OSVariaveis osVariaveisExtricted = new Models.V2.OSVariaveis(osVariaveis);
                string mensagemFinal = osVariaveisExtricted.SubstituirVariaveis(textoSms);

                SqlParameter[] parameters =
                    {
                        new SqlParameter("@CodCliente", osVariaveis.codCliente),
                    };

                // A SQL expression passed as the column: CelularOS is used when non-empty,
                // otherwise celular, for the OS client.
                string telefoneDestinatario = Funcoes.Pesquisa(@"CASE
                                                                    WHEN CelularOS IS NOT NULL AND CelularOS <> '' THEN CelularOS
                                                                ELSE
                                                                    celular
                                                                END", "Clientes", parameters).DefaultString("");

                if (string.IsNullOrEmpty(telefoneDestinatario)) 
                {
                    throw new Exception("OS com Cliente sem telefone cadastrado");
                }

                // -1 when unset, which falls through to the default SMS branch.
                var tipoEnvio = Funcoes.Pesquisa("TipoEnvioWhats", "Unidades", codInternoSql).DefaultInt(-1);
                // int plus string concatenates, so 55 becomes a text prefix on the output of
                // RemoverLetras; e.g. "123" becomes "55123".
                telefoneDestinatario = 55 + telefoneDestinatario.RemoverLetras();

                // Read with a condition string built from unidade rather than the parameter array;
                // only case 2 uses it.
                var usaServidorWhats = Convert.ToBoolean(Funcoes.Pesquisa("UsaServidorWhats", "Unidades", $"CodUnidade = {unidade}"));

                switch (tipoEnvio)
                {
                    // One gateway, logged either way. If it fails or returns null, || calls
                    // EnviarSMS, which writes a second OS log line for the SMS attempt; a null
                    // result logs the failure text with an empty message.
                    case 0:
                        {
                            var retorno = Syvania.EnviarMensagemSyvania(mensagemFinal, telefoneDestinatario, unidade, osVariaveis);
                            GerarLog(planilhaOS, nomeTecnico, retorno == null || !retorno.Success
                                ? $@"Falha no envio de mensagem sobre deslocamento iniciado {retorno?.Message}."
                                : $@"Enviado mensagem sobre deslocamento iniciado, para o número {telefoneDestinatario}.", osVariaveis.codInterno);
                            return (retorno != null && retorno.Success) || EnviarSMS(telefoneDestinatario, mensagemFinal, osVariaveis.codInterno, planilhaOS, nomeTecnico);
                        }
                    // Without the server flag this mirrors case 0 with a different gateway keyed
                    // by company. With the flag set the message is only queued in SMSControle,
                    // using the phone after RemoverPrefixo.
                    case 2:
                        {
                            if (!usaServidorWhats)
                            {
                                var retorno = RalteZo.EnviarMensagemJalralix(mensagemFinal, telefoneDestinatario, osVariaveis.empresa);
                                GerarLog(planilhaOS, nomeTecnico, retorno == null || !retorno.Success
                                    ? $@"Falha no envio de mensagem sobre deslocamento iniciado {retorno?.Message}."
                                    : $@"Enviado mensagem sobre deslocamento iniciado, para o número {telefoneDestinatario}.", osVariaveis.codInterno);
                                return (retorno != null && retorno.Success) || EnviarSMS(telefoneDestinatario, mensagemFinal, osVariaveis.codInterno, planilhaOS, nomeTecnico);
                            }
                            else
                            {
                                // The queued row is written on its own connection and transaction,
                                // apart from any caller transaction.
                                InserirEventoSmsControle(mensagemFinal, telefoneDestinatario.RemoverPrefixo(), osVariaveis.empresa, osVariaveis.codCliente);
                                return true; //Essa condição retorna que a função rodou com sucesso, pois iria enviar resposta de acordo com a presença das internet do servidor whats
                            }
                        }
                    // Any other value, including the -1 default and 1, goes straight to SMS.
                    default:
                            return EnviarSMS(telefoneDestinatario, mensagemFinal, osVariaveis.codInterno, planilhaOS, nomeTecnico);
                }

               
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                // Even when a channel already logged its own outcome, a thrown exception adds this
                // generic failure line to the OS log.
                GerarLog(planilhaOS, nomeTecnico, @"Falha no envio de mensagem sobre deslocamento iniciado.", osVariaveis.codInterno);
                throw new Exception("DeslocamentoMobile: EnviaSmsDeslocamentoOS() ->" + e.Message);
            }
        }

        /// <summary>
        /// Queues a message row in SMSControle for separate delivery: generation time from GETDATE,
        /// send date, attempts and error NULL, and fixed literal values for status, flags, channel
        /// and priority. Uses its own connection and a transaction committed after the single
        /// insert.
        /// </summary>
        private static void InserirEventoSmsControle(string mensagem, string telefone, int codEmpresa, int codCliente)
        {
            using (SqlConnection conComunicada = new SqlConnection(Funcoes.ConnString(false)))
            {
                conComunicada.Open();
                SqlTransaction trans = conComunicada.BeginTransaction(IsolationLevel.ReadUncommitted);

                using (SqlCommand cmd = new SqlCommand(string.Empty, conComunicada, trans))
                {
                    cmd.CommandText = @"INSERT INTO SMSControle (
                         CodCliente, 
                         Celular, 
                         Mensagem, 
                         DataGeração, 
                         DataEnvio, 
                         TentativaEnvio, 
                         TextoErro, 
                         Status,
                         CodPerfil, 
                         CodDuplicata, 
                         Whats, 
                         ExcluídoPor, 
                         ExcluídoData, 
                         CodLembrete, 
                         Empresa, 
                         CanalEnvioWhatsMH, 
                         PrioridadeEnvio) 
                        VALUES(
                               @CodCliente,
                               @Celular, 
                               @Mensagem,
                               GETDATE(),
                               NULL,
                               NULL,
                               NULL,
                               'A',
                               0,
                               0,
                               1,
                               NULL,
                               NULL,
                               NULL,
                               @Empresa,
                               0,
                               5)";

                    cmd.Parameters.AddWithValue("@CodCliente", codCliente);
                    cmd.Parameters.AddWithValue("@Celular", telefone);
                    cmd.Parameters.AddWithValue("@Mensagem", mensagem);
                    cmd.Parameters.AddWithValue("@Empresa", codEmpresa);
                    cmd.ExecuteNonQuery();
                }

                trans.Commit();
            }
        }

        /// <summary>
        /// Sends through SmsHandler and logs the outcome to the OS; success means exactly HTTP 200
        /// OK, and any other status puts the handler's Result into the failure line.
        /// </summary>
        private static bool EnviarSMS(string telefoneDestinatario, string mensagemFinal, int codInterno, int planilhaOS, string nomeTecnico)
        {
            var retorno = WebApiServiceMobile.Controllers.Sms.Commands.SmsHandler.EnviarSms(new EnviarSmsCommand
            {
                Telefone = telefoneDestinatario, Mensagem = mensagemFinal
            });
            GerarLog(planilhaOS, nomeTecnico, retorno.StatusCode != HttpStatusCode.OK
                ? $@"Falha no envio de mensagem sobre deslocamento iniciado {retorno.Result}."
                : $@"Enviado mensagem sobre deslocamento iniciado, para o número {telefoneDestinatario}.", codInterno);
            return retorno.StatusCode == HttpStatusCode.OK;
        }

        /// <summary>
        /// Builds the entry text through OSOrdemServico.GeraLog and stores it under the OS internal
        /// code; every send path reports its outcome through here.
        /// </summary>
        private static void GerarLog(int planilhaOS, string nomeTecnico, string mensagem, int codInternoOS)
        {
            var logGeral = OSOrdemServico.GeraLog(planilhaOS, nomeTecnico, mensagem);
            OSOrdemServico.GravaLog(codInternoOS, logGeral);
        }

        /// <summary>
        /// Reads EnviaSMSDeslocamentoOS for the unit of the technician's row in Clientes, the same
        /// table the push query joins technicians from. Returns false when no row is found or the
        /// flag is NULL; both callers use it only to decide whether to fire the push notification.
        /// </summary>
        private static bool EnviaSmsDeslocamento(int codTecnico)
        {
            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                conn.Open();
                string sql = @"SELECT
                            	U.EnviaSMSDeslocamentoOS
                            FROM Unidades U
                            INNER JOIN Clientes C ON C.Unidade = U.CodUnidade
                            WHERE C.CodCliente = @CodTecnico";

                using (SqlCommand cmd = new SqlCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@CodTecnico", codTecnico);
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            return dr["EnviaSMSDeslocamentoOS"] != DBNull.Value && Convert.ToBoolean(dr["EnviaSMSDeslocamentoOS"]);
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Technician code from the first OS row matching the planilha; 0 when there is none.
        /// </summary>
        private static int BuscarCodTecnicoPelaPlanilhaOs(int planilhaOs)
        {
            int codTecnico = 0;
            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                conn.Open();
                string sql = @"SELECT
                            O.Técnico AS CodTecnico
                            FROM OSs AS O
                            WHERE O.Planílha = @PlanilhaOs";
                using (SqlCommand cmd = new SqlCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@PlanilhaOs", planilhaOs);
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            codTecnico = Convert.ToInt32(dr["CodTecnico"]);
                        }
                    }
                }
            }
            return codTecnico;
        }

        /// <summary>
        /// Loads OS, technician and client in one query and builds a notification only when a row
        /// matches both planilha and technician. Tokens are fetched for the client and sent only if
        /// any exist, but the notification is saved for the client either way. Errors are rethrown
        /// wrapped; both callers start this through Task.Run without awaiting it.
        /// </summary>
        private static async Task EnviarPushNotification(int codTecnico, int planilhaOs)
        {
            try
            {
                using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
                {
                    con.Open();

                    var sql = $@"SELECT
                                O.Planílha AS Planilha,
                                C.Nome AS NomeTecnico,
                                C.Unidade AS CodUnidade,
                                O.Ordem,
                                Cli.CodCliente AS CodCliente
                               FROM OSs O
                               INNER JOIN Clientes C ON C.CodCliente = O.Técnico
                               INNER JOIN Clientes Cli ON Cli.CodCliente = O.Cliente
                               WHERE 1=1
                               AND O.Planílha = @PlanilhaOs
                               AND C.CodCliente = @CodTecnico";

                    using (SqlCommand cmd = new SqlCommand(sql, con))
                    {
                        cmd.Parameters.AddWithValue("@PlanilhaOs", planilhaOs);
                        cmd.Parameters.AddWithValue("@CodTecnico", codTecnico);

                        using (SqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            if (dr.Read())
                            {
                                var notificationModel = new NotificationModel
                                {
                                    NomeTecnico = dr["NomeTecnico"].ToString(),
                                    PlanilhaOs = Convert.ToInt32(dr["Planilha"]),
                                    Unidade = dr["CodUnidade"].ToString(),
                                    Ordem = Convert.ToInt32(dr["Ordem"]),
                                    CodCliente = Convert.ToInt32(dr["CodCliente"])
                                };

                                // Fixed title and target screen, with the order number from the
                                // query in the description.
                                var parametrosEnvioNotificacao = new NotificacoesPortalController.EnviarNotificacaoParams()
                                {
                                    codigoCliente = notificationModel.CodCliente,
                                    tela = "ordens-servico",
                                    titulo = "Técnico a caminho!",
                                    descricao = $@"O técnico já está a caminho para atender à sua Ordem de Serviço nº {notificationModel.Ordem}." +
                                                $@" Aguarde, em breve ele chegará ao local."
                                };

                                var handledNotification = NotificacoesPortal.FormatarNotificacao(parametrosEnvioNotificacao);


                                List<string> tokens = NotificacoesPortal.BuscarTokensNotificacaoCliente(parametrosEnvioNotificacao.codigoCliente);

                                if (tokens.Count > 0)
                                {
                                    await NotificacoesPortal.EnviarNotificacaoClienteTokens(tokens, handledNotification);
                                }

                                NotificacoesPortal.SalvarNotificacaoCliente(parametrosEnvioNotificacao.codigoCliente, handledNotification);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($@"Ocorreu o seguinte erro: {ex.Message}");
            }
        }

        /// <summary>
        /// Return shape of sincronizaDados; both fields reference the lists that were passed in,
        /// now carrying server ids.
        /// </summary>
        public struct dadosSincroniza
        {
            public List<DeslocamentoMobile> deslocamentos;
            public List<EventoDeslocamento> eventos;
        }
    }
}
