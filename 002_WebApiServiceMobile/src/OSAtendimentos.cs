/*
 * Reads and writes technician visit records (OSAtendimentos rows), linking each to its service
 * order in OSs by Planílha and to the technician's Clientes row by code. BuscarAtendimentoOS runs
 * on a command the caller supplies, placing a SELECT between query fragments built from the
 * technician and route codes, and maps each row into an instance. listaOsAtendimento opens its own
 * connection and returns lightweight structs for one order, merging each visit's day with its
 * start and end times. InsertAtendimento writes one visit through the caller's command.
 * validaAssinatura fills an empty signature from the order row.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using QRCoder;
using iTextSharp.text;
using FluorineFx;
using WebApiServiceMobile.Models;
using System.Web;
using System.Web.SessionState;
using WebApiServiceMobile.Models.Util;

[RemotingService()]
public class OSAtendimentos
{
    public long planilha, codTecnico, codCausa, codSolucao, codParecer, codEtapa, numOS;
    public DateTime data, hrInicioDeslocamento, hrFimDeslocamento, hrInicio, hrFim;
    public string tecnico, observacoes, responsavel, encodeAssinaturaTecnico, encodeAssinatura, tipoAtendimento, parecer;
    public bool supervisor;
    public int codVendedor;
    public string usuario = "";

    public OSAtendimentos()
    {        
        // Starting these as empty lets validaAssinatura call Equals on encodeAssinatura without a
        // null check; the other string fields start as null.
        encodeAssinatura = "";
        tipoAtendimento = "";
        parecer = "";
        encodeAssinaturaTecnico = "";
    }

    /// <summary>
    /// The connection and any transaction come from the caller through cmd. Its CommandText is
    /// overwritten and its parameters are cleared, so anything set on cmd beforehand is lost. A
    /// codRota of 0 means no route filter.
    /// </summary>
    public static List<OSAtendimentos> BuscarAtendimentoOS(SqlCommand cmd, long codTecnico, int codRota = 0)
    {
        try
        {
            List<OSAtendimentos> atendimentos = new List<OSAtendimentos>();
            
            // The final text is the helper's opening script, then the SELECT, then the helper's
            // filter text, sorted by day, then start, then end time.
            cmd.CommandText = string.Format(@"{0}
	                            SELECT
		                            OSAtend.Técnico,
		                            OSAtend.Data,
		                            OSAtend.HoraInicial,
		                            OSAtend.HoraFinal,
		                            OSAtend.Observações,
		                            OSAtend.MobileResponsável,
		                            OSAtend.TipoAtendimento,
		                            OSs.Planílha,
		                            Clientes.Nome,
                                    OSs.CodCausa, 
                                    OSs.CodSolução
	                            FROM OSAtendimentos OSAtend
	                            INNER JOIN Clientes On OSAtend.Técnico = Clientes.CodCliente
	                            INNER JOIN OSs ON OSs.Planílha = OSAtend.Planílha
	                            {1}
                                ORDER BY OSAtend.Data, OSAtend.HoraInicial, OSAtend.HoraFinal",
                                OSOrdemServico.RetornaInicioScriptConsulta(codTecnico),
                                OSOrdemServico.RetornaFinalScriptConsulta(codTecnico, codRota));
            cmd.Parameters.Clear();

            // Each parameter is added only for a nonzero value, so the helper-built text may
            // reference @CodRota or @CodTecnico only in those same cases, or SQL Server rejects
            // the undeclared variable.
            if (!codRota.Equals(0))
                cmd.Parameters.AddWithValue("@CodRota", codRota);

            if (!codTecnico.Equals(0))
                cmd.Parameters.AddWithValue("@CodTecnico", codTecnico);

            using (SqlDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    atendimentos.Add(new OSAtendimentos()
                    {
                        planilha = Convert.ToInt64(Funcoes.DbNull(reader, "Planílha")),
                        data = Convert.ToDateTime(Funcoes.DbNull(reader, "Data")),
                        hrInicio = Convert.ToDateTime(Funcoes.DbNull(reader, "HoraInicial")),
                        hrFim = Convert.ToDateTime(Funcoes.DbNull(reader, "HoraFinal")),
                        codTecnico = Convert.ToInt32(Funcoes.DbNull(reader, "Técnico")),
                        tecnico = Convert.ToString(Funcoes.DbNull(reader, "Nome")),
                        observacoes = Convert.ToString(Funcoes.DbNull(reader, "Observações")),
                        responsavel = Convert.ToString(Funcoes.DbNull(reader, "MobileResponsável")),
                        tipoAtendimento = Convert.ToString(Funcoes.DbNull(reader, "TipoAtendimento")),
                        codCausa = Convert.ToInt32(Funcoes.DbNull(reader, "CodCausa")),
                        codSolucao = Convert.ToInt32(Funcoes.DbNull(reader, "CodSolução"))
                    });
                }
            }

            return atendimentos;
        }
        catch (Exception ex)
        {
            // Callers receive a plain Exception carrying the original message and source, not the
            // original type or stack trace.
            throw new Exception(ex.Message + " - " + ex.Source);
        }
    }

    /// <summary>
    /// Filters by the order's CodInterno rather than its Planílha, and opens and closes its own
    /// connection, so it takes part in no caller transaction.
    /// </summary>
    public static List<OsAtendimentoPortal> listaOsAtendimento(int codigoOs)
    {
        List<OSAtendimentos.OsAtendimentoPortal> retorno = new List<OsAtendimentoPortal>();
        String sql = @"Select a.Técnico as codigoTecnico, 
	                    c.Nome as nomeTecnico, 
	                    a.Data as data, 
	                    a.HoraInicial as dataInicial, 
	                    a.HoraFinal as dataTermino, 
	                    a.Observações as observacoes
                    FROM OSAtendimentos a
                        INNER JOIN OSs ON (OSs.Planílha = a.Planílha)
                        INNER JOIN CLientes c ON (c.CodCliente = a.Técnico)
                    WHERE OSs.CodInterno = @codigo
                    ORDER BY a.Data, a.HoraInicial";

        using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
        {
            conn.Open();
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                cmd.Parameters.Add("@codigo", System.Data.SqlDbType.Int).Value = codigoOs;
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        OsAtendimentoPortal atend = new OsAtendimentoPortal();
                        atend.codigoTecnico = Convert.ToInt32(Funcoes.DbNull(reader, "codigoTecnico"));
                        DateTime data = Convert.ToDateTime(Funcoes.DbNull(reader, "data"));
                        DateTime hrInicio = Convert.ToDateTime(Funcoes.DbNull(reader, "dataInicial"));
                        DateTime hrFim = Convert.ToDateTime(Funcoes.DbNull(reader, "dataTermino"));

                        // Data supplies the day and HoraInicial/HoraFinal supply the time of day;
                        // for example, a Data day with HoraInicial 08:30:15 becomes that day at
                        // 08:30:15, and any date part stored in the hour columns is dropped.
                        atend.dataInicio = new DateTime(data.Year, data.Month, data.Day, hrInicio.Hour, hrInicio.Minute, hrInicio.Second, hrInicio.Millisecond);
                        atend.dataTermino = new DateTime(data.Year, data.Month, data.Day, hrFim.Hour, hrFim.Minute, hrFim.Second, hrFim.Millisecond);

                        // These read the column directly, so a database null becomes an empty
                        // string through DBNull.ToString().
                        atend.nomeTecnico = reader["nomeTecnico"].ToString();
                        atend.observacoes = reader["observacoes"].ToString();

                        retorno.Add(atend);
                    }
                }
            }
        }
        return retorno;
    }

    /// <summary>
    /// Portal-facing shape of one visit, with date and time already combined into dataInicio and
    /// dataTermino.
    /// </summary>
    public struct OsAtendimentoPortal
    {
        public int codigoTecnico;
        public String nomeTecnico;
        public DateTime dataInicio;
        public DateTime dataTermino;
        public String observacoes;
    }

    /// <summary>
    /// Only an empty encodeAssinatura is replaced, using the OSs row whose Planílha matches this
    /// instance; a non-empty value is kept as is.
    /// </summary>
    internal void validaAssinatura(SqlConnection conn, SqlTransaction trans)
    {
        if(this.encodeAssinatura.Equals(string.Empty))
        {
            this.encodeAssinatura = Convert.ToString(Funcoes.Pesquisa("EncodeAssinatura", "OSs", string.Format("Planílha = {0}", planilha), false));
        }
    }

    /// <summary>
    /// Parameters are added to cmd without clearing it first, so cmd must not already hold
    /// parameters with these names. Returns true when at least one row was inserted.
    /// </summary>
    public static bool InsertAtendimento(SqlCommand cmd, OSAtendimentos atendimento)
    {
        cmd.CommandText = @"INSERT INTO OSAtendimentos 
                                        (Planílha, Data, HoraInicial, HoraFinal, Técnico, Observações, MobileResponsável)
                                        VALUES
                                        (@Planilha, @Data, @HoraInicial, @HoraFinal, @Tecnico, @Observacoes, @Responsavel)";
        cmd.Parameters.Add("@Planilha", System.Data.SqlDbType.Int).Value = atendimento.planilha;
        // The day is kept without its time. If data was never set, the day is still the minimum
        // value, so the current moment is used, and that value includes the time of day.
        DateTime dtData = new DateTime(atendimento.data.Year, atendimento.data.Month, atendimento.data.Day);
        if (dtData == DateTime.MinValue)
            dtData = DateTime.Now;
        cmd.Parameters.Add("@Data", System.Data.SqlDbType.DateTime).Value = dtData;
        // Start and end are stored as a time of day on one fixed base date; seconds are kept and
        // milliseconds are dropped.
        DateTime time = new DateTime(1899, 12, 30, atendimento.hrInicio.Hour, atendimento.hrInicio.Minute, atendimento.hrInicio.Second);
        cmd.Parameters.Add("@HoraInicial", System.Data.SqlDbType.DateTime).Value = time;
        DateTime time2 = new DateTime(1899, 12, 30, atendimento.hrFim.Hour, atendimento.hrFim.Minute, atendimento.hrFim.Second);
        cmd.Parameters.Add("@HoraFinal", System.Data.SqlDbType.DateTime).Value = time2;
        cmd.Parameters.Add("@Tecnico", System.Data.SqlDbType.Int).Value = atendimento.codTecnico;
        // A null string is sent as a database null instead of failing parameter conversion.
        cmd.Parameters.Add("@Observacoes", System.Data.SqlDbType.NText).Value = (object)atendimento.observacoes ?? DBNull.Value;
        cmd.Parameters.Add("@Responsavel", System.Data.SqlDbType.NVarChar).Value = (object)atendimento.responsavel ?? DBNull.Value;

        return cmd.ExecuteNonQuery() > 0;
    }
}
