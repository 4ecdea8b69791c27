/*
 * Keeps a text log of events for each budget in the EventosOrçamento column of Orçamentos, and
 * turns that text back into structured entries. gravarEventoOrcamento reads the current log with
 * obtemEventoOrcamento, builds a new entry and writes the whole text back. The new entry comes
 * either from the saved budget (geraEventoGravacao) or from a Liberacoes record
 * (geraEventoLiberacao). Every entry starts with "<user date>", and obterListaEventos depends on
 * this: it splits the log at '<' and passes each piece to organizarListagem. gravarValores works
 * on its own and inserts a snapshot of a budget's totals into OrçamentosValores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using WebApiServiceMobile.Handlers;
using System.Reflection;
using WebApiServiceMobile.Models.Util;

namespace WebApiServiceMobile.Models.V2
{
    /// <summary>
    /// One parsed log entry. All three values are strings, and dataHora keeps the text form found
    /// in the log.
    /// </summary>
    public class OrcamentoEventos
    {
        public string usuario { get; set; }
        public string dataHora { get; set; }
        public string acoes { get; set; }

        /// <summary>
        /// Parses one piece of the log, which arrives without its leading '&lt;'. The date-time is
        /// read first and passed to RemoveDataHora, and the user and description are then read from
        /// the text that call returns. Each " - " in the description becomes a line break, so "a -
        /// b" is shown on two lines.
        /// </summary>
        private static OrcamentoEventos organizarListagem (string texto)
        {
            OrcamentoEventos eventoOrcamento = new OrcamentoEventos();
            eventoOrcamento.dataHora = RegexUtil.ObterDataHora(texto);
            texto = texto.RemoveDataHora(eventoOrcamento?.dataHora);
            eventoOrcamento.usuario = RegexUtil.ObterUsuario(texto);
            var descricao = RegexUtil.ObterDescricao(texto);
            eventoOrcamento.acoes = descricao.Replace(" - ", Environment.NewLine);
            return eventoOrcamento;
        }
       
        /// <summary>
        /// Splits the stored log at every '&lt;', including any '&lt;' inside an entry's own text.
        /// A log that starts with '&lt;' produces an empty first piece. A log first written while
        /// empty starts with a bare Environment.NewLine (see gravarEventoOrcamento), which produces
        /// a piece that is only a line break. Both kinds of piece are skipped. A null evento throws
        /// at Split.
        /// </summary>
        public static List<OrcamentoEventos> obterListaEventos(string evento)
        {
            List<OrcamentoEventos> listaEventos = new List<OrcamentoEventos>();

            evento.Split('<').ToList().ForEach(eventoOrcamento =>
            {
                if (!string.IsNullOrEmpty(eventoOrcamento) && eventoOrcamento != Environment.NewLine)
                {
                    listaEventos.Add(organizarListagem(eventoOrcamento));
                }
            });
            return listaEventos;
        }

        /// <summary>
        /// Rebuilds the whole log as the existing text, then Environment.NewLine, then the new
        /// entry, and writes it with one UPDATE. When codigoLiberacao is 0 (the default) the entry
        /// records a save of the budget; any other value is looked up as a Liberacoes record. The
        /// existing log is read on a separate connection before this UPDATE runs. If no row
        /// matches, the read returns an empty string and the UPDATE changes nothing.
        /// </summary>
        public static void gravarEventoOrcamento(int numOrcamento, int codEmpresa, int codigoLiberacao  = 0)
        {
            try
            {
                using (SqlConnection connection = new SqlConnection(Funcoes.ConnString(false)))
                {
                    connection.Open();
                    using (SqlCommand comando = new SqlCommand())
                    {
                        comando.Connection = connection;

                        comando.CommandText = @"UPDATE
                                               Orçamentos
                                            SET EventosOrçamento = @evento
                                                WHERE NumOrçamento = @numOrcamento AND Empresa = @codEmpresa";
                        comando.Parameters.Add("@numOrcamento", SqlDbType.Int).Value = numOrcamento;
                        comando.Parameters.Add("@codEmpresa", SqlDbType.Int).Value = codEmpresa;
                        comando.Parameters.Add("@evento", SqlDbType.NVarChar).Value = obtemEventoOrcamento(numOrcamento, codEmpresa) + Environment.NewLine + (codigoLiberacao == 0 ? geraEventoGravacao(numOrcamento, codEmpresa) : geraEventoLiberacao(codigoLiberacao));
                        comando.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message survives the rethrow, so callers receive a plain Exception
                // without the original type or stack.
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Loads the budget through BuscarOrcamento and formats an entry headed by usuarioLogado
        /// and the current local time as dd/MM/yyyy HH:mm:ss. The entry then lists the modality,
        /// totalRecorrentes as the monthly value and totalOrcamentos as the budget value. The
        /// verbatim literal already holds line breaks and source indentation, so each {2}, {4} and
        /// {6} adds one more line break before its label.
        /// </summary>
        private static string geraEventoGravacao(int numOrcamento, int codEmpresa)
        {
            Orcamento orcamento = new Orcamento().BuscarOrcamento(numOrcamento, codEmpresa);
            return string.Format(@"<{0} {1}> Orçamento gravado
                                {2}Modalidade: {3} 
                                {4}Mensal: {5}
                                {6}Valor Orçamento: {7}", orcamento.usuarioLogado, DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"), Environment.NewLine,
                                orcamento.modalidade, Environment.NewLine, orcamento.totalRecorrentes, Environment.NewLine, orcamento.totalOrcamentos);
        }

        /// <summary>
        /// Inserts one row per call, so repeated calls accumulate snapshots. The date comes from
        /// GetDate() on the database server, not from the application clock.
        /// </summary>
        public static void gravarValores(Orcamento orcamento)
        {
            try
            {
                using (SqlConnection connection = new SqlConnection(Funcoes.ConnString(false)))
                {
                    connection.Open();
                    using (SqlCommand comando = new SqlCommand())
                    {
                        comando.Connection = connection;

                        comando.CommandText = @"INSERT INTO OrçamentosValores
                                                (Orçamento, Data, ValorMonitoramento, TotalProdutos, TotalServiços, PDesconto, Desconto, Usuário)
			                                VALUES
                                                (@planilha, GetDate(), @valorMonitoramento, @totalProdutos, @totalServicos, @pDesconto, @desconto, @usuario)";
                        comando.Parameters.Add("@planilha", SqlDbType.Int).Value = orcamento.planilha;
                        comando.Parameters.Add("@valorMonitoramento", SqlDbType.Decimal).Value = orcamento.valorMonitoramento;
                        comando.Parameters.Add("@totalProdutos", SqlDbType.Decimal).Value = orcamento.totalProdutos;
                        comando.Parameters.Add("@totalServicos", SqlDbType.Decimal).Value = orcamento.totalServicos;
                        comando.Parameters.Add("@pDesconto", SqlDbType.Decimal).Value = orcamento.pDesconto;
                        comando.Parameters.Add("@desconto", SqlDbType.Decimal).Value = orcamento.desconto;
                        // Falls back to orcamento.usuario when usuarioLogado is null or empty.
                        comando.Parameters.Add("@usuario", SqlDbType.VarChar).Value = String.IsNullOrEmpty(orcamento.usuarioLogado) ? orcamento.usuario : orcamento.usuarioLogado;
                        comando.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Returns the log from the first matching row, converted with Funcoes.DbNull and then
        /// Convert.ToString. Returns an empty string when no row matches.
        /// </summary>
        private static string obtemEventoOrcamento(int numOrcamento, int codEmpresa)
        {
            try
            {
                using (SqlConnection connection = new SqlConnection(Funcoes.ConnString(false)))
                {
                    connection.Open();
                    using (SqlCommand comando = new SqlCommand())
                    {
                        comando.Connection = connection;

                        comando.CommandText = @"SELECT EventosOrçamento FROM Orçamentos WHERE NumOrçamento = @numOrcamento AND Empresa = @codEmpresa";
                        comando.Parameters.Add("@numOrcamento", SqlDbType.Int).Value = numOrcamento;
                        comando.Parameters.Add("@codEmpresa", SqlDbType.Int).Value = codEmpresa;
                        using (SqlDataReader reader = comando.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                return Convert.ToString(Funcoes.DbNull(reader, "EventosOrçamento"));
                            }
                        }
                    }
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Builds an entry headed by liberacao.usuario and the record's own date. It then gives the
        /// level text from Liberacoes.obtemNivel, the message, and liberadoPor. liberacao.usuario
        /// appears both in the header and as the requester. As in geraEventoGravacao, each
        /// Environment.NewLine adds a line break on top of those already in the literal.
        /// </summary>
        private static string geraEventoLiberacao(int codigoLiberacao)
        {
            Liberacoes liberacao = Liberacoes.obtemLiberacao(codigoLiberacao);
            return string.Format(@"<{0} {1}>
                                {2} Solicitação de {3} nível {4} para {5}
                                {6} Liberada por {7}", liberacao.usuario, liberacao.data.ToString("dd/MM/yyyy HH:mm:ss"), Environment.NewLine,
                                liberacao.usuario, Liberacoes.obtemNivel(liberacao.nivel), liberacao.mensagem, Environment.NewLine, liberacao.liberadoPor);
        }

    }

}
