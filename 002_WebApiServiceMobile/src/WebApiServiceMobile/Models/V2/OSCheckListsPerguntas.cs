/*
 * Loads the questions of one checklist and attaches each question's stored answer, fetched by a
 * separate OSCheckListsRespostas query per question. The two variants differ only in whether
 * photo-required questions are included. Both rethrow failures as a plain Exception carrying
 * message and source.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web;

namespace WebApiServiceMobile.Models.V2
{
    public class OSCheckListsPerguntas
    {
        public int codInterno;
        public int codCheckList;

        public string pergunta;
        public bool exigeFoto;
        public bool descritiva;
        public bool naoExigeDescrNegativa;

        /// <summary>
        /// Never null after loading, because the answer loader returns an empty instance
        /// (codInterno 0) when nothing has been recorded.
        /// </summary>
        public OSCheckListsRespostas oSCheckListsRespostas;

        public OSCheckListsPerguntas()
        {

        }

        /// <summary>
        /// Returns every question of the checklist in the order the server yields them, since the
        /// query has no ORDER BY. numeroOS 0, the default, leaves answers unfiltered, so a question
        /// answered on several orders gets whichever matching answer row is read first. A positive
        /// number restricts the answer to that order. An unknown checklist gives an empty list.
        /// </summary>
        public static List<OSCheckListsPerguntas> RetornaOSCheckListsPerguntas(long CodCheckList, long numeroOS = 0)
        {
            List<OSCheckListsPerguntas> list = new List<OSCheckListsPerguntas>();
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
                            SELECT *
                            FROM OSCheckListsPerguntas
                            WHERE CodCheckList = @CodCheckList";
                        cmd.Parameters.Add("CodCheckList", System.Data.SqlDbType.Int).Value = CodCheckList;
                        using (var dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                OSCheckListsPerguntas obj = new OSCheckListsPerguntas();
                                // Converted straight from the column without ToString, so a NULL
                                // here throws InvalidCastException.
                                obj.codInterno = Convert.ToInt32(dr["CodInterno"]);
                                obj.codCheckList = Convert.ToInt32(dr["CodCheckList"]);
                                obj.pergunta = Convert.ToString(Funcoes.DbNull(dr, "Pergunta"));
                                obj.exigeFoto = Convert.ToBoolean(Funcoes.DbNull(dr, "ExigeFoto"));
                                obj.descritiva = Convert.ToBoolean(Funcoes.DbNull(dr, "Descritiva"));
                                obj.naoExigeDescrNegativa = Convert.ToBoolean(Funcoes.DbNull(dr, "NaoExigeDescrNegativa"));
                                // Runs while this reader is still open, and each call opens
                                // another connection, so there is one extra connection per
                                // question.
                                obj.oSCheckListsRespostas = OSCheckListsRespostas.RetornaOSCheckListsRespostas(CodCheckList, obj.codInterno, numeroOS);
                                list.Add(obj);
                            }
                        }
                    }
                }
                return list;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0} - {1}", ex.Message, ex.Source));
            }
        }
        /// <summary>
        /// The ExigeFoto = 0 condition drops every question that requires a photo, so a checklist
        /// made only of such questions yields an empty list. Answers are narrowed by numeroOS, and
        /// a value of 0 or less turns that filter off, as in the method above.
        /// </summary>
        public static List<OSCheckListsPerguntas> RetornaOSCheckListsPerguntasExibicao(int CodCheckList, int numeroOS)
        {
            List<OSCheckListsPerguntas> list = new List<OSCheckListsPerguntas>();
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
                            SELECT *
                            FROM OSCheckListsPerguntas
                            WHERE CodCheckList = @CodCheckList
                              AND ExigeFoto = 0";
                        cmd.Parameters.Add("CodCheckList", System.Data.SqlDbType.Int).Value = CodCheckList;
                        using (var dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                OSCheckListsPerguntas obj = new OSCheckListsPerguntas();
                                obj.codInterno = Convert.ToInt32(dr["CodInterno"]);
                                obj.codCheckList = Convert.ToInt32(dr["CodCheckList"]);
                                obj.pergunta = Convert.ToString(Funcoes.DbNull(dr, "Pergunta"));
                                obj.exigeFoto = Convert.ToBoolean(Funcoes.DbNull(dr, "ExigeFoto"));
                                obj.descritiva = Convert.ToBoolean(Funcoes.DbNull(dr, "Descritiva"));
                                obj.naoExigeDescrNegativa = Convert.ToBoolean(Funcoes.DbNull(dr, "NaoExigeDescrNegativa"));
                                obj.oSCheckListsRespostas = OSCheckListsRespostas.RetornaOSCheckListsRespostas(CodCheckList, obj.codInterno, numeroOS);
                                list.Add(obj);
                            }
                        }
                    }
                }
                return list;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0} - {1}", ex.Message, ex.Source));
            }
        }
    }
}
