/*
 * Records and lists notifications that tell a seller about visits made on that seller's service
 * orders. Building an instance from an OSAtendimentos inserts a row into
 * SupervisorAtendimentosNotificacao and then asks Notificacao to notify the seller. On the read
 * path, buscarTodasOS and buscarOS append a WHERE clause to the shared sqlConsulta query, which
 * joins the notification row to its order, visit, technician and client. construirNotificacao then
 * turns each result row into an instance, replacing letter codes with descriptions. The private
 * fields are filled only on the recording path; the read path fills only the public properties.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace WebApiServiceMobile.Models.V2
{
    public class NotificacaoAtendimentoSupervisor
    {
        /// <summary>
        /// Together with planilhaOS and codVendedor, this field is set only by the recording
        /// constructor and read only by salvarNotificacao.
        /// </summary>
        long codInternoAtendimento { get; set; }
        long planilhaOS { get; set; }
        int codVendedor { get; set; }
        public long ordem { get; set; }
        public string tipoAtendimento { get; set; }
        public string responsavel { get; set; }
        public string tecnico { get; set; }
        public string parecer { get; set; }
        public string observacao { get; set; }

        public string cliente { get; set; }
        public string fantasia { get; set; }
        public string statusOS { get; set; }
        public string tipoOSDescricao { get; set; }
        public DateTime data { get; set; }
        public DateTime horaInicial { get; set; }
        public DateTime horaFinal { get; set; }
        

        /// <summary>
        /// The query has no WHERE clause, so each caller appends one. r_n_n numbers rows by Ordem
        /// descending, and buscarTodasOS uses it for paging. The LEFT JOIN keeps visits that have
        /// no matching parecer, and Parecer is then null.
        /// </summary>
        private const string sqlConsulta = @"SELECT 
			                                    san.CodInternoAtendimento,
			                                    OSs.Ordem,
			                                    OSA.TipoAtendimento,
			                                    OSA.MobileResponsável,
			                                    T.Nome AS Técnico,
			                                    C.Nome AS Cliente,
                                                C.Fantasia,
			                                    DE.Descreve AS Parecer,
			                                    OSA.Observações,
                                                OSs.Tipo,
                                                OSs.status,
			                                    OSA.Data,
			                                    OSA.HoraInicial,
			                                    OSA.HoraFinal,
			                                    ROW_NUMBER() OVER (ORDER BY OSs.Ordem DESC) AS r_n_n
		                                    FROM SupervisorAtendimentosNotificacao SAN
			                                    INNER JOIN OSs ON OSs.Planílha = SAN.Planílha
			                                    INNER JOIN OSAtendimentos OSA ON SAN.CodInternoAtendimento = OSA.CodInterno
			                                    INNER JOIN Clientes T ON T.CodCliente = OSA.Técnico
			                                    INNER JOIN Clientes C ON C.CodCliente = OSs.Cliente
			                                    LEFT JOIN DadosEntidades DE ON DE.CodInterno = OSA.CodParecer AND DE.CodEntidade = 292";

        /// <summary>
        /// Used by construirNotificacao. It leaves the private fields at zero, so an instance built
        /// here cannot be saved meaningfully by salvarNotificacao.
        /// </summary>
        public NotificacaoAtendimentoSupervisor(long ordem, string tipoAtendimento, string responsavel, string tecnico, string parecer, string observacao,
            string statusOS, string tipoOSDescricao, DateTime data, DateTime horaInicial, DateTime horaFinal, string cliente, string fantasia)
        { 
            this.ordem = ordem;
            this.tipoAtendimento = tipoAtendimento;
            this.responsavel = responsavel;
            this.tecnico = tecnico;
            this.parecer = parecer;
            this.observacao = observacao;
            this.data = data;
            this.horaInicial = horaInicial;
            this.horaFinal = horaFinal;
            this.cliente = cliente; 
            this.fantasia = fantasia;
            this.tipoOSDescricao = tipoOSDescricao;
            this.statusOS = statusOS;
            
        }

        /// <summary>
        /// The row is saved before the notification is sent, so a failed insert throws and no
        /// notification goes out. idAtendimento is both stored as CodInternoAtendimento and passed
        /// to the notification, which lets buscarOS find the row again by that value.
        /// </summary>
        public NotificacaoAtendimentoSupervisor(OSAtendimentos atendimento, long idAtendimento)
        {
            this.planilhaOS = atendimento.planilha;
            this.codVendedor = atendimento.codVendedor;
            this.codInternoAtendimento = idAtendimento;
            salvarNotificacao();

            Notificacao notificacao = new Notificacao();
            notificacao.enviaNotificacaoVendedorAtendimentoSupervisor(atendimento.tecnico, atendimento.numOS, atendimento.codVendedor, idAtendimento);
        }

        /// <summary>
        /// Inserts the three private field values as a new notification row. Any database error is
        /// rethrown as a new Exception that carries only the original message.
        /// </summary>
        private void salvarNotificacao()
        {
            try
            {
                using (var conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (var comm = new SqlCommand(
                    "INSERT INTO SupervisorAtendimentosNotificacao (Planílha, Vendedor, CodInternoAtendimento) " +
                    "                                             VALUES(@Planilha, @CodVendedor, @CodInternoAtendimento)"
                                     , conn))
                    {
                        comm.Parameters.Add("@Planilha", System.Data.SqlDbType.Int).Value = this.planilhaOS;
                        comm.Parameters.Add("@CodVendedor", System.Data.SqlDbType.Int).Value = this.codVendedor;
                        comm.Parameters.Add("@CodInternoAtendimento", System.Data.SqlDbType.Int).Value = this.codInternoAtendimento;
                        comm.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// The status condition is chosen between two fixed strings, so filtro itself never enters
        /// the SQL. "P" selects orders with status 'A', and any other value selects orders with a
        /// different status. The WHERE clause sits inside the subquery, so rows are numbered after
        /// filtering by seller and status. With paginacao 0, rows 1 to 20 come back ordered by
        /// r_n_n, which puts the highest Ordem first.
        /// </summary>
        public static List<NotificacaoAtendimentoSupervisor> buscarTodasOS(long codVendedor, string filtro, int paginacao)
        {
            try
            {
                List<NotificacaoAtendimentoSupervisor> notificacoes = new List<NotificacaoAtendimentoSupervisor>();

                using (var conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (var comm = new SqlCommand(
                                string.Format(@"SELECT TOP 20 * 
                                                            FROM (
		                                                        {0}
		                                                        WHERE SAN.Vendedor = @codVendedor AND OSs.Status {1}
		                                                    ) AS xx
                                                            WHERE r_n_n >= (@paginacao + 1) ORDER BY r_n_n"
                                                , sqlConsulta, filtro.Equals("P") ? " = 'A'" : " <> 'A'"), conn))
                    {
                        comm.Parameters.Add("@paginacao", System.Data.SqlDbType.Int).Value = paginacao;
                        comm.Parameters.Add("@codVendedor", System.Data.SqlDbType.Int).Value = codVendedor;
                        using (var reader = comm.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                notificacoes.Add(construirNotificacao(reader));
                            }
                        }
                    }
                }
                return notificacoes;
            }
            catch (Exception ex)
            {
                // The rethrown message is the original message followed by " - " and the
                // exception's Source.
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Returns the first row that matches the visit's internal code and ignores any further
        /// rows. It returns null when nothing matches.
        /// </summary>
        public static NotificacaoAtendimentoSupervisor buscarOS(long codInterno)
        {
            try
            {
                
                using (var conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (var comm = new SqlCommand(
                                                        string.Format(@"{0}
		                                                        WHERE SAN.CodInternoAtendimento = @codInterno", sqlConsulta), conn))
                    {
                        comm.Parameters.Add("@codInterno", System.Data.SqlDbType.Int).Value = codInterno;
                        using (var reader = comm.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                return construirNotificacao(reader);
                            }
                        }
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// The column reads must follow the constructor's parameter order. Parecer has its trailing
        /// spaces removed, and the order's status and type codes are passed to OSOrdemServico to
        /// get their descriptions.
        /// </summary>
        private static NotificacaoAtendimentoSupervisor construirNotificacao(SqlDataReader reader)
        {
            return new NotificacaoAtendimentoSupervisor(
                                                        Convert.ToInt64(Funcoes.DbNull(reader, "Ordem"))
                                                        , obtemDescricaoTipoAtendimento(Convert.ToChar(Funcoes.DbNull(reader, "TipoAtendimento")))
                                                        , Convert.ToString(Funcoes.DbNull(reader, "MobileResponsável"))
                                                        , Convert.ToString(Funcoes.DbNull(reader, "Técnico"))
                                                        , Convert.ToString(Funcoes.DbNull(reader, "Parecer")).TrimEnd()
                                                        , Convert.ToString(Funcoes.DbNull(reader, "Observações"))
                                                        , OSOrdemServico.ObterDescricaoStatus(Convert.ToString(Funcoes.DbNull(reader, "Status")))
                                                        , OSOrdemServico.ObterDescricaoTipo(Convert.ToString(Funcoes.DbNull(reader, "Tipo")))
                                                        , Convert.ToDateTime(Funcoes.DbNull(reader, "Data"))
                                                        , Convert.ToDateTime(Funcoes.DbNull(reader, "HoraInicial"))
                                                        , Convert.ToDateTime(Funcoes.DbNull(reader, "HoraFinal"))
                                                        , Convert.ToString(Funcoes.DbNull(reader, "Cliente"))
                                                        , Convert.ToString(Funcoes.DbNull(reader, "Fantasia")));
        }

        /// <summary>
        /// Unknown letters give an empty string here, whereas obterStatus in
        /// AcompanhamentoInstalacao returns the letter itself.
        /// </summary>
        private static string obtemDescricaoTipoAtendimento(char atendimento)
        {
            switch (atendimento)
            {
                case 'A': return "Avaliação";
                case 'E': return "Encerramento";
                case 'C': return "Acompanhamento";
                case 'D': return "Deslocamento";
                default:
                    return string.Empty;
            }
        }
    }
}
