/*
 * Loads service orders for one technician from SQL Server. listarOSsAgendadasTecnico turns each
 * scheduled order, joined with its client and an optional cause description, into a new
 * AgendaTecnica. countOSsVencidas returns the delivery dates of that technician's open,
 * unscheduled orders. Each method opens its own connection from Funcoes.ConnString(false), binds
 * the technician code as an Int parameter and reads no instance fields, so any instance, such as
 * one from the empty constructor, can call it. Failures reach the caller as a new Exception
 * carrying the original message and source.
 */
using MyApp;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace WebApiServiceMobile.Models.V2
{
    public class AgendaTecnica
    {
        public int codOs;
        /// <summary>
        /// data holds only the schedule date and hora only the time of day; dataCompleta joins the
        /// two after reading.
        /// </summary>
        public DateTime data, hora, dataCompleta;
        public string nomeCliente, fantasia, endereco;
        public DateTime dataAbertura, dataEntrega, dataFim;
        public string status;
        public string tipo;
        public string defeito;
        public string obs;
        public string causaOs;
        public bool encerradaMobile = false;

        /// <summary>
        /// listarOSsAgendadasTecnico uses this to create one object per row before filling its
        /// public fields.
        /// </summary>
        public AgendaTecnica() { }
        public List<AgendaTecnica> listarOSsAgendadasTecnico(int codTecnico)
        {
            try
            {
                List<AgendaTecnica> lstOSs = new List<AgendaTecnica>();
                using (SqlConnection sqlConn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    sqlConn.Open();
                    // Style 121 renders DataAgenda as yyyy-mm-dd and style 108 renders HoraAgenda
                    // as hh:mi:ss, so each text holds one half of the scheduled moment. Under SQL
                    // Server's default null concatenation, a NULL in any address part makes the
                    // whole Endereco NULL. The LEFT JOIN keeps orders with no matching cause and
                    // leaves CausaOS NULL, while the INNER JOIN drops orders whose client is
                    // missing. Rows come back with the highest Ordem first.
                    using (var sqlcmdms = new SqlCommand(@"SELECT convert(varchar(10),os.DataAgenda,121) AS data,
                                        convert(varchar(10),os.HoraAgenda,108) AS Hora,
			                            os.Ordem,
			                            cli.Nome As NomeCliente, 
			                            cli.Fantasia As Fantasia, 
			                            cli.Endereço + ','+cli.NumCasa +', '+cli.Bairro +' - ' + cli.Cidade + '-' + cli.Estado as Endereco,
			                            os.DataAbertura, 
                                        os.DataEntrega, 
                                        Case Isnull(Agendada,0) When 0 Then os.DataEntrega Else os.DataAgenda+os.HoraAgenda+2 End As DataFim, 
                                        os.Status,
                                        os.Tipo,
			                            os.DefeitoSigma,
			                            os.Observações,
                                        os.MobileEncerrada,
			                            de.Descreve AS CausaOS
			                            FROM OSs os  
	                                       INNER JOIN Clientes cli ON os.Cliente=cli.CodCliente
			                               LEFT JOIN DadosEntidades de ON de.CodInterno = os.codCausa
			                            WHERE os.Técnico = @CodTecnico AND os.Agendada = 1 ORDER BY Ordem DESC", sqlConn))
                    {
                        sqlcmdms.Parameters.Add("CodTecnico", System.Data.SqlDbType.Int).Value = codTecnico;
                        using (SqlDataReader sdrMS = sqlcmdms.ExecuteReader())
                        {
                            while (sdrMS.Read())
                            {
                                AgendaTecnica agendaTecnica = new AgendaTecnica();

                                agendaTecnica.codOs = sdrMS["Ordem"].DefaultInt(0);
                                agendaTecnica.data = sdrMS["Data"].DefaultDateTime(default(DateTime));
                                agendaTecnica.hora = sdrMS["Hora"].DefaultDateTime(default(DateTime));
                                // Takes the date from data and the time of day from hora. For
                                // example, a data at midnight and a hora whose TimeOfDay is
                                // 14:30:00 give that same day at 14:30.
                                agendaTecnica.dataCompleta = agendaTecnica.data.Date.Add(agendaTecnica.hora.TimeOfDay);
                                agendaTecnica.dataAbertura = sdrMS["DataAbertura"].DefaultDateTime(default(DateTime));
                                agendaTecnica.dataEntrega = sdrMS["DataEntrega"].DefaultDateTime(default(DateTime));
                                agendaTecnica.dataFim = sdrMS["DataFim"].DefaultDateTime(default(DateTime));
                                agendaTecnica.nomeCliente = sdrMS["NomeCliente"].DefaultString("");
                                agendaTecnica.fantasia = sdrMS["Fantasia"].DefaultString("");
                                agendaTecnica.endereco = sdrMS["Endereco"].DefaultString("");
                                agendaTecnica.status = sdrMS["Status"].DefaultString("");
                                agendaTecnica.tipo = sdrMS["Tipo"].DefaultString("");
                                agendaTecnica.defeito = sdrMS["DefeitoSigma"].DefaultString("");
                                agendaTecnica.obs = sdrMS["Observações"].DefaultString("");
                                agendaTecnica.causaOs = sdrMS["CausaOS"].DefaultString("");
                                agendaTecnica.encerradaMobile = sdrMS["MobileEncerrada"].DefaultBoolean(false);

                                lstOSs.Add(agendaTecnica);
                            }
                        }
                    }
                }
                return lstOSs;
            }
            catch (Exception err)
            {
                // Callers get a plain Exception whose message is the original message and source
                // joined by " - ", with no inner exception attached.
                throw new Exception(err.Message + " - " + err.Source);
            }
        }

        /// <summary>
        /// Returns one DataEntrega per matching row rather than a number, with no ORDER BY, and an
        /// empty list when the technician has no such orders.
        /// </summary>
        public List<DateTime> countOSsVencidas(int codTecnico)
        {
            try
            {
                List<DateTime> dataEntregas = new List<DateTime>();

                using (SqlConnection sqlConn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    sqlConn.Open();

                    // Status 'A' with agendada = 0 selects unscheduled orders. Rows where agendada
                    // is NULL do not match, because NULL = 0 is not true in SQL.
                    using (var sqlcmd = new SqlCommand(@"SELECT DataEntrega FROM OSs os WHERE
                                   os.Técnico = @Tecnico  AND os.Status ='A' AND os.agendada =0", sqlConn))
                    {
                        sqlcmd.Parameters.Add("Tecnico", System.Data.SqlDbType.Int).Value = codTecnico;
                        using (SqlDataReader sdr = sqlcmd.ExecuteReader())
                        {
                            while (sdr.Read())
                            {
                                DateTime data = sdr["DataEntrega"].DefaultDateTime(default(DateTime));
                                dataEntregas.Add(data);
                            }
                        }

                        return dataEntregas;
                    }
                }
            }
            catch (Exception err)
            {
                throw new Exception(err.Message + " - " + err.Source);
            }
        }
    }
}
