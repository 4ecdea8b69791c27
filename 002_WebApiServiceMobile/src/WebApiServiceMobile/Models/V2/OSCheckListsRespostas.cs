/*
 * Writes, deletes and reads checklist answers. Each answer is tied to a question by CodPergunta
 * and to a service order's spreadsheet by Planílha. Writing inserts a batch through one command,
 * and deleting removes either all answers of a spreadsheet or only those of supervisor checklists.
 * Reading returns the first answer that matches a question, optionally narrowed by order number.
 * Each method opens its own connection and rethrows failures as a plain Exception with message and
 * source.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web;

namespace WebApiServiceMobile.Models.V2
{
    public class OSCheckListsRespostas
    {
        public int codInterno;
        /// <summary>
        /// When answers are read, this is matched against OSs.Planílha, which is how an answer is
        /// tied to a service order.
        /// </summary>
        public int planilha;
        public int codPergunta;
        public bool resposta;
        public string detalhes;
        public string usuario;
        public DateTime dataPreenchimento;


        public OSCheckListsRespostas()
        {

        }

        /// <summary>
        /// Inserts one row per list item over a single connection, reusing one command and clearing
        /// its parameters before each item. There is no transaction, so if an insert fails the rows
        /// already inserted stay and the remaining items are not attempted. An empty list opens the
        /// connection and inserts nothing. The item's codInterno and dataPreenchimento are not
        /// written.
        /// </summary>
        public static void GravarOSCheckListsRespostas(List<OSCheckListsRespostas> lstOSCheckListsRespostas)
        {
            try
            {
                using (var conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (var cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;
                        cmd.CommandText =
                            @"
                            INSERT INTO OSCheckListsRespostas (Planílha, CodPergunta, Resposta, Detalhes, Usuário, DataPreenchimento)
                            VALUES (@Planílha, @CodPergunta, @Resposta, @Detalhes, @Usuário, @DataPreenchimento)";

                        foreach (var item in lstOSCheckListsRespostas)
                        {
                            cmd.Parameters.Clear();
                            // The helper's result is cast back, so it must return an
                            // OSCheckListsRespostas or the cast throws InvalidCastException.
                            var detalheCheckList = (OSCheckListsRespostas)Funcoes.RetiraParametrosNulos(item);
                            cmd.Parameters.Add("@Planílha", System.Data.SqlDbType.Int).Value = detalheCheckList.planilha;
                            cmd.Parameters.Add("@CodPergunta", System.Data.SqlDbType.Int).Value = detalheCheckList.codPergunta;
                            cmd.Parameters.Add("@Resposta", System.Data.SqlDbType.Bit).Value = detalheCheckList.resposta;
                            cmd.Parameters.Add("@Detalhes", System.Data.SqlDbType.Text).Value = detalheCheckList.detalhes;
                            cmd.Parameters.Add("@Usuário", System.Data.SqlDbType.Text).Value = detalheCheckList.usuario;
                            // The fill time is the server clock at insert time, not the value sent
                            // by the client.
                            cmd.Parameters.Add("@DataPreenchimento", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0} - {1}", ex.Message, ex.Source));
            }
        }

        /// <summary>
        /// Removes every answer stored under the spreadsheet, whatever checklist its question
        /// belongs to. A spreadsheet with no answers deletes nothing and raises no error.
        /// </summary>
        public static void DeletarOSCheckListsRespostas(int planilha)
        {
            try
            {
                using (var conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (var cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;
                        cmd.CommandText = @"DELETE OSCheckListsRespostas WHERE Planílha = @Planílha";
                        cmd.Parameters.Add("@Planílha", System.Data.SqlDbType.Int).Value = planilha;
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0} - {1}", ex.Message, ex.Source));
            }
        }

        /// <summary>
        /// Removes only the answers whose question belongs to a checklist flagged OSSupervisor = 1
        /// and leaves the others on the same spreadsheet. This is the same set that
        /// retornaAllCheckList returns when supervisor is true.
        /// </summary>
        public static void DeletarOSCheckListsRespostasSupervisor(int planilha)
        {
            try
            {
                using (var conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (var cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;
                        cmd.CommandText = @"DELETE osr FROM OSCheckListsRespostas osr
	                                        INNER JOIN OSCheckListsPerguntas osp ON(osp.CodInterno = osr.CodPergunta)
	                                        INNER JOIN OSCheckLists osc ON (osc.CodInterno = osp.CodCheckList )
                                         WHERE Planílha = @Planílha AND osc.OSSupervisor = 1 ";
                        cmd.Parameters.Add("@Planílha", System.Data.SqlDbType.Int).Value = planilha;
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0} - {1}", ex.Message, ex.Source));
            }
        }

        /// <summary>
        /// Returns the answer to one question, found through the question's checklist and the
        /// spreadsheet of an existing OSs row. When nothing matches, an empty instance with
        /// codInterno 0 is returned instead of null.
        /// </summary>
        public static OSCheckListsRespostas RetornaOSCheckListsRespostas(long CodCheckList, long CodPergunta, long numeroOS)
        {
            OSCheckListsRespostas obj = new OSCheckListsRespostas();
            try
            {
                using (var conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (var cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;
                        // The only placeholder in the text is {0}. With numeroOS 5 it becomes "AND
                        // OSs.Ordem = @Ordem"; with 0 it becomes nothing, and the Ordem parameter
                        // added below goes unused.
                        cmd.CommandText =
                            string.Format(@"
                            SELECT OSR.*
                            FROM OSCheckListsPerguntas OSP
                            INNER JOIN OSCheckListsRespostas OSR ON (OSR.CodPergunta = OSP.CodInterno)
                            INNER JOIN OSs ON (OSs.Planílha = OSR.Planílha)
                            WHERE OSP.CodCheckList = @CodCheckList
                              AND OSR.CodPergunta = @CodPergunta
                              {0}
                              ", numeroOS > 0 ? "AND OSs.Ordem = @Ordem" : "");
                        cmd.Parameters.Add("CodCheckList", System.Data.SqlDbType.Int).Value = CodCheckList;
                        cmd.Parameters.Add("CodPergunta", System.Data.SqlDbType.Int).Value = CodPergunta;
                        cmd.Parameters.Add("Ordem", System.Data.SqlDbType.Int).Value = numeroOS;
                        using (var dr = cmd.ExecuteReader())
                        {
                            // The query has no ORDER BY, so when several rows match, whichever
                            // comes first is returned. For example, this happens when the same
                            // question was answered on two orders and numeroOS is 0.
                            if (dr.Read())
                            {
                                obj.codInterno = Convert.ToInt32(dr["CodInterno"]);
                                obj.codPergunta = Convert.ToInt32(dr["CodPergunta"]);
                                obj.dataPreenchimento = Convert.ToDateTime(dr["DataPreenchimento"]);
                                obj.detalhes = Convert.ToString(Funcoes.DbNull(dr, "Detalhes"));
                                obj.planilha = Convert.ToInt32(dr["Planílha"]);
                                obj.resposta = Convert.ToBoolean(Funcoes.DbNull(dr, "Resposta"));
                                obj.usuario = Convert.ToString(Funcoes.DbNull(dr, "Usuário"));
                            }
                        }
                    }
                }
                return obj;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0} - {1}", ex.Message, ex.Source));
            }
        }
    }
}
