/*
 * Records a technician event as an OSNotificações row and applies its side effects: the
 * technician's AceitandoOS flag in Clientes, the installation status and log of a linked
 * DorbevioStartup row, and for two events an order status in a separate external database.
 * gravaEvento(conn, trans) either uses the caller's connection and transaction or opens its own,
 * committing only a transaction it began and closing only a connection it opened. An event whose
 * latitude and longitude are both zero is accepted without any write. Writes to the external
 * database use their own connection and so stay outside the transaction.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using FluorineFx;
using WebApiServiceMobile.Models.Util;

[RemotingService()]
public class OSEventosTecnico
{
    public int codEvento;
    public int tecnico;
    public string evento;
    public DateTime data;
    public int planilhaOS;
    public float latitude;
    public float longitude;
    public bool supervisor;
    public string informacaoBateria;

    public OSEventosTecnico()
    {
    }

    /// <summary>
    /// Ignores the instance it is called on and saves the given event with its own connection and
    /// transaction.
    /// </summary>
    public bool gravaEvento(OSEventosTecnico evento)
    {
        return evento.gravaEvento(null, null);
    }

    /// <summary>
    /// Passing conn without trans makes this method start and commit its own transaction on that
    /// connection; passing trans hands commit control to the caller.
    /// </summary>
    public bool gravaEvento(SqlConnection conn = null, SqlTransaction trans = null)
    {
        bool commit = false;
        bool fechaConexao = false;
        if (conn == null)
        {
            conn = new SqlConnection(Funcoes.ConnString(false));
            conn.Open();
            fechaConexao = true;
        }
        if (trans == null)
        {
            commit = true;
            trans = conn.BeginTransaction(IsolationLevel.ReadCommitted);
        }

        try
        {
            // An unset date is replaced with the server's current time before it is stored.
            if (data == DateTime.MinValue)
                data = DateTime.Now;

            // Only exactly 0 for both coordinates skips the insert; the method still commits any
            // transaction it started and returns true.
            if (latitude == 0 && longitude == 0)
            {
                if (commit)
                    trans.Commit();
                return true;
            }

            // A lookup that converts to 0 here turns off every DorbevioStartup update in the
            // switch below.
            int codDorbevioStartup = Convert.ToInt32(Funcoes.Pesquisa("CodInterno", "DorbevioStartup", "PlanílhaOS=" + planilhaOS, conn, trans));
            string nomeTecnico = Convert.ToString(Funcoes.Pesquisa("Nome", "Clientes", "CodCliente=" + tecnico, conn, trans));

            using (SqlCommand cmd = new SqlCommand("", conn, trans))
            {

                // The helper is given the same command, connection and transaction before the
                // insert text is assigned, and the insert then replaces CommandText.
                AtualizaBancoScripts.AdicionaInformacaoBateria(cmd);

                cmd.CommandText = @"INSERT INTO OSNotificações
                                            (Técnico, TipoNotificação, Data, PlanílhaOS, Latitude, Longitude, Supervisor, InfoBateria)
                                            VALUES
                                            (@Tecnico, @Evento, @Data, @PlaOS, @Latitude, @Longitude, @Supervisor, @InfoBateria)";

                cmd.Parameters.Add("@Tecnico", System.Data.SqlDbType.Int).Value = tecnico;
                cmd.Parameters.Add("@Evento", System.Data.SqlDbType.NChar).Value = evento;
                cmd.Parameters.Add("@PlaOS", System.Data.SqlDbType.Int).Value = planilhaOS;
                cmd.Parameters.Add("@Latitude", System.Data.SqlDbType.Float).Value = latitude;
                cmd.Parameters.Add("@Longitude", System.Data.SqlDbType.Float).Value = longitude;
                cmd.Parameters.Add("@Supervisor", System.Data.SqlDbType.Bit).Value = supervisor;
                cmd.Parameters.Add("@Data", System.Data.SqlDbType.DateTime).Value = data;
                cmd.Parameters.Add("@InfoBateria", System.Data.SqlDbType.VarChar).Value = informacaoBateria ?? String.Empty;
                cmd.ExecuteNonQuery();

                // These values feed only the external update in the No Local and Em Pausa cases:
                // the order ID in the external system and the two company codes used to build its
                // connection string.
                int codOSSigma = Convert.ToInt32(Funcoes.Pesquisa("OSSigma", "OSs", "Planílha=" + planilhaOS, conn, trans));
                int codSigmaEmp = Convert.ToInt32(Funcoes.Pesquisa("EmpresaSigma", "OSs", "Planílha=" + planilhaOS, conn, trans));
                int codEmp = Convert.ToInt32(Funcoes.Pesquisa("Empresa", "OSs", "Planílha=" + planilhaOS, conn, trans));
                int codEmpSigma = Convert.ToInt32(Funcoes.Pesquisa("Unidade", "Empresas", "CodEmpresa=" + codEmp, conn, trans));
                // This is true unless the company's connection row holds TipoConexão 1. Only
                // when it is true is the order updated in the external system.
                bool tipoConexao = Convert.ToInt32(Funcoes.Pesquisa("TipoConexão", "ConexãoSigma", string.Format("IDSigma={0}", codSigmaEmp), conn, trans)) != 1;

                // Added once and reused by every DorbevioStartup log text below. The insert
                // parameters also stay on the command while the updates run.
                cmd.Parameters.Add("@NomeTecnico", System.Data.SqlDbType.NVarChar).Value = nomeTecnico ?? String.Empty;

                // Event text must match exactly. In, Cancelamento, Em Pausa and Encerrada set
                // AceitandoOS to 1; Out, Em Deslocamento and No Local set it to 0. Any other value
                // only writes the notification row.
                switch (evento)
                {
                    case "In":
                        cmd.CommandText = "Update Clientes Set AceitandoOS=1 Where CodCliente=" + tecnico;
                        cmd.ExecuteNonQuery();
                        break;
                    case "Out":
                        cmd.CommandText = "Update Clientes Set AceitandoOS=0 Where CodCliente=" + tecnico;
                        cmd.ExecuteNonQuery();
                        break;
                    case "Em Deslocamento":
                        if (codDorbevioStartup != 0)
                        {
                            // Appends a line break, then a line stamped with the server's current
                            // time and the technician's name, to the existing log, which is cast
                            // to nvarchar(MAX) first so the concatenation works.
                            cmd.CommandText = "Update DorbevioStartup Set StatusInstalação='D', LogProcesso=Convert(nvarchar(MAX), LogProcesso)+char(13)+char(10)+'<AUTO " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + ">Técnico ' + @NomeTecnico + ' indo ao local' Where PlanílhaOS=" + planilhaOS;
                            cmd.ExecuteNonQuery();
                        }
                        cmd.CommandText = "Update Clientes Set AceitandoOS=0 Where CodCliente=" + tecnico;
                        cmd.ExecuteNonQuery();
                        break;
                    case "Cancelamento":
                        if (codDorbevioStartup != 0)
                        {
                            cmd.CommandText = "Update DorbevioStartup Set StatusInstalação='', LogProcesso=Convert(nvarchar(MAX), LogProcesso)+char(13)+char(10)+'<AUTO " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + ">Técnico ' + @NomeTecnico + ' cancelou o trabalho' Where PlanílhaOS=" + planilhaOS;
                            cmd.ExecuteNonQuery();
                        }
                        cmd.CommandText = "Update Clientes Set AceitandoOS=1 Where CodCliente=" + tecnico;
                        cmd.ExecuteNonQuery();
                        break;
                    case "No Local":
                        if (codDorbevioStartup != 0)
                        {
                            cmd.CommandText = "Update DorbevioStartup Set StatusInstalação='N', LogProcesso=Convert(nvarchar(MAX), LogProcesso)+char(13)+char(10)+'<AUTO " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + ">Técnico ' + @NomeTecnico + ' no local' Where PlanílhaOS=" + planilhaOS;
                            cmd.ExecuteNonQuery();
                        }
                        cmd.CommandText = "Update Clientes Set AceitandoOS=0 Where CodCliente=" + tecnico;
                        cmd.ExecuteNonQuery();

                        // The external order is touched only when it has a nonzero ID, the event
                        // did not come from a supervisor, and tipoConexao holds; an empty
                        // connection string skips it silently.
                        if (codOSSigma != 0 && supervisor == false && tipoConexao)
                        {
                            string conectionstring = Funcoes.connStringSigma(codEmpSigma, codSigmaEmp);
                            if (conectionstring != "")
                            {
                                // This update commits on its own, so a later rollback of the local
                                // transaction does not undo it.
                                using (SqlConnection connection = new SqlConnection(conectionstring))
                                {
                                    connection.Open();
                                    using (SqlCommand command = new SqlCommand())
                                    {
                                        command.Connection = connection;
                                        command.CommandText = "Update dbOrdem Set Fechado=2 Where ID_Ordem=" + codOSSigma;
                                        command.ExecuteNonQuery();
                                    }
                                }
                            }
                        }
                        break;
                    case "Em Pausa":
                        if (codDorbevioStartup != 0)
                        {
                            cmd.CommandText = "Update DorbevioStartup Set StatusInstalação='P', LogProcesso=Convert(nvarchar(MAX), LogProcesso)+char(13)+char(10)+'<AUTO " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + ">Técnico ' + @NomeTecnico + ' colocou a OS em espera' Where PlanílhaOS=" + planilhaOS;
                            cmd.ExecuteNonQuery();
                        }
                        cmd.CommandText = "Update Clientes Set AceitandoOS=1 Where CodCliente=" + tecnico;
                        cmd.ExecuteNonQuery();

                        if (codOSSigma != 0 && supervisor == false && tipoConexao)
                        {
                            string conectionstring = Funcoes.connStringSigma(codEmpSigma, codSigmaEmp);
                            if (conectionstring != "")
                            {
                                using (SqlConnection connection = new SqlConnection(conectionstring))
                                {
                                    connection.Open();
                                    using (SqlCommand command = new SqlCommand())
                                    {
                                        command.Connection = connection;
                                        command.CommandText = "Update dbOrdem Set Fechado=3 Where ID_Ordem=" + codOSSigma;
                                        command.ExecuteNonQuery();
                                    }
                                }
                            }
                        }
                        break;
                    case "Encerrada":
                        if (codDorbevioStartup != 0)
                        {
                            // Besides the log, Encerrada marks the linked row finished, with the
                            // database's current date and AUTO as the finishing user.
                            cmd.CommandText = "Update DorbevioStartup Set Status='T', DataFinalizaçãoTécnico=GetDate(), UsuárioFinalizaçãoTécnico='AUTO', StatusInstalação='X', LogProcesso=Convert(nvarchar(MAX), LogProcesso)+char(13)+char(10)+'<AUTO " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + ">Técnico ' + @NomeTecnico + ' encerrou o trabalho' Where PlanílhaOS=" + planilhaOS;
                            cmd.ExecuteNonQuery();
                        }
                        cmd.CommandText = "Update Clientes Set AceitandoOS=1 Where CodCliente=" + tecnico;
                        cmd.ExecuteNonQuery();
                        break;
                }
            }
            if (commit)
                trans.Commit();
            return true;
        }
        catch (Exception ex)
        {
            // Any failure rolls back the transaction, including one the caller passed in, then
            // rethrows a plain Exception with the original message and source.
            trans.Rollback();
            throw new Exception(ex.Message + " - " + ex.Source);
        }
        finally
        {
            // A connection supplied by the caller is left open for the caller to manage.
            if (fechaConexao)
                conn.Close();
        }
    }
}
