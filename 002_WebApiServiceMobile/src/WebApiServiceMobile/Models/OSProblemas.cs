/*
 * Reads and writes the problems recorded against a service order sheet in OSProblemas, where the
 * sheet key is the PlanílhaOS column. The problem code is turned into a description taken from
 * DadosEntidades.Descreve. The static lister runs on a caller's command with the shared
 * OSOrdemServico script pieces and technician and route parameters. The instance lister opens its
 * own connection for one planilha, ordered by DataInicial. gravaProblemaOS inserts or updates
 * depending on codInterno and treats a dataFinal not later than 1900-01-01 as having no end date.
 * When dataFinal is left at its default it also sends a notification; both writers return the
 * refreshed list.
 */
using FluorineFx;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using WebApiServiceMobile.Models.V2;

namespace WebApiServiceMobile.Models
{
    /// <summary>
    /// Marks the class as a FluorineFx remoting service so remote clients can call its public
    /// methods.
    /// </summary>
    [RemotingService]
    public class OSProblemas
    {
        #region propriedades - Variáveis de referência
        /// <summary>
        /// 0 makes gravaProblemaOS insert; any other value is the key that gravaProblemaOS updates
        /// and deletarProblema deletes.
        /// </summary>
        public long codInterno;
        public long planilha;
        public DateTime dataInicial;
        /// <summary>
        /// A value not later than 1900-01-01 means the problem has no end date yet.
        /// </summary>
        public DateTime dataFinal;
        /// <summary>
        /// Code looked up in DadosEntidades.CodInterno to fill strProblema.
        /// </summary>
        public long problema;
        /// <summary>
        /// Filled only when reading, from the DescProb alias; it is never written back.
        /// </summary>
        public string strProblema;
        public string pendencia;
        public string origem;
        /// <summary>
        /// Written on insert only; updates keep the original user.
        /// </summary>
        public string usuario;
        /// <summary>
        /// Read from the row; on insert the server sets it with GetDate(), and this field is not
        /// sent.
        /// </summary>
        public DateTime dataCadastro;
        #endregion

        #region "Construtores"
        public OSProblemas()
        {
        }

        public OSProblemas(long codInterno, long planilha, DateTime dataInicial, DateTime dataFinal, long problema, string strProblema, string pendencia, string origem, string usuario,  DateTime dataCadastro)
        {
            this.codInterno = codInterno;
            this.planilha = planilha;
            this.dataInicial = dataInicial;
            this.dataFinal = dataFinal;
            this.problema = problema;
            this.strProblema = strProblema;
            this.pendencia = pendencia;
            this.origem = origem;
            this.usuario = usuario;
            this.dataCadastro = dataCadastro;
        }
        #endregion

        #region métodos
        /// <summary>
        /// Runs on the caller's command and connection, overwriting its text and parameters. A
        /// parameter is bound only when codRota or codTecnico is nonzero. The LEFT JOIN keeps
        /// problems that have no DadosEntidades match, with DescProb coming back null.
        /// </summary>
        public static List<OSProblemas> ListaProblemasOS(SqlCommand cmd, long codTecnico, int codRota = 0)
        {
            try
            {
                List<OSProblemas> lst = new List<OSProblemas>();

                cmd.CommandText = $@"{OSOrdemServico.RetornaInicioScriptConsulta(codTecnico)}
	                            SELECT 
		                            osp.CodInterno,
		                            osp.PlanílhaOS,
		                            osp.DataInicial,
		                            osp.DataFinal,
		                            osp.Problema,
		                            osp.Pendência,
		                            osp.Origem,
		                            osp.Usuário,
		                            osp.DataCadastro,
		                            DE.Descreve AS DescProb 
	                            FROM OSProblemas osp
	                            LEFT JOIN DadosEntidades DE On DE.CodInterno = osp.Problema
	                            INNER JOIN OSs ON OSs.Planílha = osp.PlanílhaOS
	                            {OSOrdemServico.RetornaFinalScriptConsulta(codTecnico, codRota)}";

                // Clears parameters left from an earlier query on the same shared command.
                cmd.Parameters.Clear();

                if (!codRota.Equals(0))
                {
                    cmd.Parameters.AddWithValue("@CodRota", codRota);
                }

                if (!codTecnico.Equals(0))
                {
                    cmd.Parameters.AddWithValue("@CodTecnico", codTecnico);
                }

                // Closed before returning so the shared connection can run the caller's next
                // command.
                using (SqlDataReader myReader = cmd.ExecuteReader())
                {
                    while (myReader.Read())
                    {
                        lst.Add(new OSProblemas(
                            Convert.ToInt32(Funcoes.DbNull(myReader, "CodInterno")),
                            Convert.ToInt32(Funcoes.DbNull(myReader, "PlanílhaOS")),
                            Convert.ToDateTime(Funcoes.DbNull(myReader, "DataInicial")),
                            Convert.ToDateTime(Funcoes.DbNull(myReader, "DataFinal")),
                            Convert.ToInt32(Funcoes.DbNull(myReader, "Problema")),
                            Convert.ToString(Funcoes.DbNull(myReader, "DescProb")),
                            Convert.ToString(Funcoes.DbNull(myReader, "Pendência")),
                            Convert.ToString(Funcoes.DbNull(myReader, "Origem")),
                            Convert.ToString(Funcoes.DbNull(myReader, "Usuário")),
                            Convert.ToDateTime(Funcoes.DbNull(myReader, "DataCadastro"))
                        ));
                    }

                }
                return lst;
            }
            catch (Exception ex)
            {
                // Callers see only the message and source joined by " - "; the original type and
                // stack trace are not kept.
                throw new Exception(ex.Message + " - " + ex.Source);
            }

        }

        /// <summary>
        /// Instance overload for one planilha. Here the description comes from a subquery and is
        /// trimmed with Rtrim, unlike the static lister.
        /// </summary>
        public List<OSProblemas> ListaProblemasOS(long planilha)
        {
            try
            {
                List<OSProblemas> lst = new List<OSProblemas>();
                using (SqlConnection cn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    cn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = cn;
                        cmd.CommandText = "SELECT *, (Select Rtrim(Descreve) From DadosEntidades Where DadosEntidades.CodInterno=OSProblemas.Problema) As DescProb ";
                        cmd.CommandText += "FROM OSProblemas ";
                        // planilha is a long, so only digits and a possible minus sign reach the
                        // query text.
                        cmd.CommandText += "Where PlanílhaOS=" + planilha + " Order By DataInicial";
                        using (SqlDataReader myReader = cmd.ExecuteReader())
                        {
                            while (myReader.Read())
                            {
                                OSProblemas prob = new OSProblemas();
                                prob.codInterno = Convert.ToInt32(Funcoes.DbNull(myReader, "CodInterno"));
                                prob.planilha = Convert.ToInt32(Funcoes.DbNull(myReader, "PlanílhaOS"));
                                prob.dataInicial = Convert.ToDateTime(Funcoes.DbNull(myReader, "DataInicial"));
                                prob.dataFinal = Convert.ToDateTime(Funcoes.DbNull(myReader, "DataFinal"));
                                prob.problema = Convert.ToInt32(Funcoes.DbNull(myReader, "Problema"));
                                prob.strProblema = Convert.ToString(Funcoes.DbNull(myReader, "DescProb"));
                                prob.pendencia = Convert.ToString(Funcoes.DbNull(myReader, "Pendência"));
                                prob.origem = Convert.ToString(Funcoes.DbNull(myReader, "Origem"));
                                prob.usuario = Convert.ToString(Funcoes.DbNull(myReader, "Usuário"));
                                prob.dataCadastro = Convert.ToDateTime(Funcoes.DbNull(myReader, "DataCadastro"));
                                lst.Add(prob);
                            }
                        }
                    }
                }
                return lst;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }


        /// <summary>
        /// Saves one problem, may send a notification, and returns every problem for the planilha.
        /// </summary>
        public List<OSProblemas> gravaProblemaOS(OSProblemas prob)
        {
            try
            {
                using (SqlConnection cn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    cn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = cn;
                        if (prob.codInterno == 0)
                        {
                            // Picks one of four statements. For a new row a real end date goes
                            // into DataFinal, otherwise the column is left out. For an existing
                            // row a real end date is written, otherwise DataFinal is set to Null.
                            if (prob.dataFinal > new DateTime(1900, 1, 1, 0, 0, 0))
                            {
                                cmd.CommandText = "Insert Into OSProblemas (PlanílhaOS, DataInicial, DataFinal, Problema, Pendência, Origem, Usuário, DataCadastro) Values (@PlanilhaOS, @DataInicial, @DataFinal, @Problema, @Pendencia, @Origem, @Usuario, GetDate())";
                            }
                            else
                            {
                                cmd.CommandText = "Insert Into OSProblemas (PlanílhaOS, DataInicial, Problema, Pendência, Origem, Usuário, DataCadastro) Values (@PlanilhaOS, @DataInicial, @Problema, @Pendencia, @Origem, @Usuario, GetDate())";
                            }
                        }
                        else
                        {
                            if (prob.dataFinal > new DateTime(1900, 1, 1, 0, 0, 0))
                            {
                                cmd.CommandText = "Update OSProblemas Set DataInicial=@DataInicial, DataFinal=@DataFinal, Problema=@Problema, Pendência=@Pendencia, Origem=@Origem Where CodInterno=@CodInterno";
                            }
                            else
                            {
                                cmd.CommandText = "Update OSProblemas Set DataInicial=@DataInicial, DataFinal=Null, Problema=@Problema, Pendência=@Pendencia, Origem=@Origem Where CodInterno=@CodInterno";
                            }
                        }
                        // An update binds only the key, so PlanílhaOS, Usuário and DataCadastro
                        // keep their inserted values.
                        if (prob.codInterno != 0)
                        {
                            cmd.Parameters.Add("@CodInterno", SqlDbType.Int).Value = prob.codInterno;
                        }
                        else
                        {
                            cmd.Parameters.Add("@PlanilhaOS", SqlDbType.Int).Value = prob.planilha;
                            // A null Value on a SqlParameter counts as not supplied, so null is
                            // replaced with DBNull to store NULL instead.
                            cmd.Parameters.Add("@Usuario", SqlDbType.NVarChar).Value = (object)prob.usuario ?? DBNull.Value;

                        }
                        // Truncates to midnight; only the date of DataInicial is kept.
                        DateTime dtStrTemp = new DateTime(prob.dataInicial.Year, prob.dataInicial.Month, prob.dataInicial.Day);
                        cmd.Parameters.Add("@DataInicial", SqlDbType.DateTime).Value = dtStrTemp;
                        // Uses the same 1900 test as the statement choice above. @DataFinal is
                        // bound exactly when the chosen text references it, so the two tests must
                        // stay the same.
                        if (prob.dataFinal > new DateTime(1900, 1, 1, 0, 0, 0))
                        {
                            DateTime dtstrTemp1 = new DateTime(prob.dataFinal.Year, prob.dataFinal.Month, prob.dataFinal.Day);
                            cmd.Parameters.Add("@DataFinal", SqlDbType.DateTime).Value = dtstrTemp1;
                        }
                        cmd.Parameters.Add("@Problema", SqlDbType.Int).Value = prob.problema;
                        cmd.Parameters.Add("@Pendencia", SqlDbType.NText).Value = (object)prob.pendencia ?? DBNull.Value;
                        cmd.Parameters.Add("@Origem", SqlDbType.NVarChar).Value = (object)prob.origem ?? DBNull.Value;

                        cmd.ExecuteNonQuery();

                        // Fires only when dataFinal is exactly the default DateTime, on both
                        // insert and update. It runs after the row is saved, so a failure here
                        // reaches the caller even though the change was already written. A date
                        // between that default and 1900 clears the end date but sends no
                        // notification.
                        if(prob.dataFinal == new DateTime(0001, 1, 1,0,0,0))
                        {
                            new Notificacao().enviaNotificacaoRelatoProblema(prob, new OsOrdemServico().listaOrdensPlanilha(prob.planilha));
                        }
                    }
                }
                // Rereads through the instance lister, so the result includes every problem of the
                // planilha, ordered by DataInicial.
                return ListaProblemasOS(prob.planilha);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Deletes by codInterno only and returns the planilha's remaining problems. A key that
        /// matches no row changes nothing.
        /// </summary>
        public List<OSProblemas> deletarProblema(OSProblemas prob)
        {
            try
            {

                using (SqlConnection cn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    cn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.CommandText = "Delete From OSProblemas Where CodInterno=@CodInterno";
                        cmd.Connection = cn;
                        cmd.Parameters.Add("@CodInterno", SqlDbType.Int).Value = prob.codInterno;
                        cmd.ExecuteNonQuery();
                    }
                }

                return ListaProblemasOS(prob.planilha);

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }
        #endregion







    }
}
