/*
 * Loads checklist definitions for service orders from SQL Server and builds each one with its
 * questions and, through the question loader, each question's recorded answer. Every loader opens
 * its own connection and reads the OSCheckLists row or rows. It then calls OSCheckListsPerguntas
 * once per checklist, and that call queries answers once per question, so one checklist costs one
 * query for its questions plus one per question. Lookups by service order join OSs and Empresas to
 * find the checklist, then pass the order number down so answers are narrowed to that order. Any
 * failure is rethrown as a plain Exception whose message is the original message and source joined
 * by " - ".
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web;

namespace WebApiServiceMobile.Models.V2
{
    public class OSCheckLists
    {
        public int codInterno;
        /// <summary>
        /// retornaAllCheckList returns rows stored with 0 here for every unit, alongside the unit's
        /// own checklists.
        /// </summary>
        public int unidade;
        public string operacao;
        public string titulo;
        public bool ativo;
        public string logAlteracoes;

        /// <summary>
        /// The loaders below fill this list. It stays null when no row matches, and
        /// retornaAllCheckList leaves it null when retornaPerguntas is false.
        /// </summary>
        public List<OSCheckListsPerguntas> perguntas;

        public OSCheckLists()
        {

        }

        /// <summary>
        /// Reads one checklist by its key, with questions whose answers are not narrowed to any
        /// service order. When no row matches, the caller gets a default instance (codInterno 0,
        /// null strings, perguntas null) rather than null, so check codInterno to detect a miss.
        /// Unlike the service-order lookups, this one has no Ativo filter.
        /// </summary>
        public static OSCheckLists RetornarOSCheckLists(int CodInterno)
        {
            OSCheckLists obj = new OSCheckLists();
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
                            FROM OSCheckLists
                            WHERE CodInterno = @CodInterno";
                        cmd.Parameters.Add("CodInterno", System.Data.SqlDbType.Int).Value = CodInterno;
                        using (var dr = cmd.ExecuteReader())
                        {
                            if (dr.Read())
                            {
                                obj = new OSCheckLists();
                                // These values are read through ToString, so a NULL key or unit
                                // becomes an empty string and Convert.ToInt32 throws. That error
                                // surfaces as the wrapped Exception.
                                obj.codInterno = Convert.ToInt32(dr["CodInterno"].ToString());
                                obj.unidade = Convert.ToInt32(dr["Unidade"].ToString());
                                obj.operacao = Convert.ToString(Funcoes.DbNull(dr, "Operação"));
                                obj.titulo = Convert.ToString(Funcoes.DbNull(dr, "Título"));
                                obj.logAlteracoes = Convert.ToString(Funcoes.DbNull(dr, "LogAlterações"));
                                obj.ativo = Convert.ToBoolean(Funcoes.DbNull(dr, "Ativo"));
                                // This runs after the row is read but while the reader and
                                // connection are still open. The question loader opens its own
                                // connection, so two connections are held at once.
                                obj.perguntas = OSCheckListsPerguntas.RetornaOSCheckListsPerguntas(obj.codInterno);
                            }
                        }
                    }
                }
                return obj;
            }
            catch (Exception ex)
            {
                // Callers receive only the message and source text; the original exception type
                // and stack trace are not carried over.
                throw new Exception(string.Format("{0} - {1}", ex.Message, ex.Source));
            }
        }
        /// <summary>
        /// Finds the checklist attached to a service order: OSs.CodCheckList names the checklist.
        /// The join through Empresas keeps only orders whose company belongs to the given unit, so
        /// the same order number in another unit doesn't match. An inactive checklist is skipped,
        /// which gives the empty default instance.
        /// </summary>
        public static OSCheckLists RetornarOSCheckListsOS(long NumeroOS, long Unidade)
        {
            OSCheckLists obj = new OSCheckLists();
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
                            SELECT osck.* 
                            FROM OSCheckLists AS osck
                            INNER JOIN OSs AS os ON (os.CodCheckList = osck.CodInterno)
                            INNER JOIN Empresas AS em ON (em.CodEmpresa = os.Empresa)
                            WHERE os.Ordem = @Ordem
                                AND em.Unidade = @Unidade  AND osck.Ativo = 1";
                        // The long arguments go into Int parameters, so order numbers and units
                        // must fit in a 32-bit integer when the command runs.
                        cmd.Parameters.Add("Ordem", System.Data.SqlDbType.Int).Value = NumeroOS;
                        cmd.Parameters.Add("Unidade", System.Data.SqlDbType.Int).Value = Unidade;
                        using (var dr = cmd.ExecuteReader())
                        {
                            // If the joins return more than one row, only the first is used.
                            if (dr.Read())
                            {
                                obj = new OSCheckLists();
                                obj.codInterno = Convert.ToInt32(dr["CodInterno"].ToString());
                                obj.unidade = Convert.ToInt32(dr["Unidade"].ToString());
                                obj.operacao = Convert.ToString(Funcoes.DbNull(dr, "Operação"));
                                obj.titulo = Convert.ToString(Funcoes.DbNull(dr, "Título"));
                                obj.logAlteracoes = Convert.ToString(Funcoes.DbNull(dr, "LogAlterações"));
                                obj.ativo = Convert.ToBoolean(Funcoes.DbNull(dr, "Ativo"));
                                // Passing NumeroOS makes each question's answer come from this
                                // order's spreadsheet rather than from any order.
                                obj.perguntas = OSCheckListsPerguntas.RetornaOSCheckListsPerguntas(obj.codInterno, NumeroOS);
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

        /// <summary>
        /// Lists the active checklists available to a unit, including those stored with unit 0.
        /// supervisor = true picks the OSSupervisor = 1 set; otherwise checklists with OSSupervisor
        /// 0 or NULL are returned, so the two sets never overlap. With retornaPerguntas true, each
        /// checklist pulls its questions and each question its answer from any order. For example,
        /// 3 checklists of 5 questions each cost 1 + 3 + 15 = 19 queries. An empty list means
        /// nothing matched.
        /// </summary>
        public static List<OSCheckLists> retornaAllCheckList(int unidade, bool supervisor = false, bool retornaPerguntas = true)
        {
            List<OSCheckLists> list = new List<OSCheckLists>();
            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;
                        // Only one of the two fixed suffixes is concatenated; unidade still
                        // travels as a parameter.
                        cmd.CommandText = @"SELECT * FROM OSCheckLists WHERE Unidade IN (0, @unidade) AND Ativo = 1" +
                            (supervisor?
                            " AND OSSupervisor =1" : " AND (OSSupervisor <> 1 OR OSSupervisor IS NULL)");
                        cmd.Parameters.Add("@unidade", System.Data.SqlDbType.Int).Value = unidade;
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                OSCheckLists a = new OSCheckLists();
                                a.codInterno = Convert.ToInt32(dr["CodInterno"].ToString());
                                a.unidade = Convert.ToInt32(dr["Unidade"].ToString());
                                a.operacao = Convert.ToString(Funcoes.DbNull(dr, "Operação"));
                                a.titulo = Convert.ToString(Funcoes.DbNull(dr, "Título"));
                                a.logAlteracoes = Convert.ToString(Funcoes.DbNull(dr, "LogAlterações"));
                                a.ativo = Convert.ToBoolean(Funcoes.DbNull(dr, "Ativo"));
                                a.perguntas = retornaPerguntas? OSCheckListsPerguntas.RetornaOSCheckListsPerguntas(a.codInterno):null;
                                list.Add(a);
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
        /// Counts questions, not checklists, across every checklist whose Unidade equals the
        /// argument exactly, so unit-0 checklists and the Ativo flag play no part. COUNT always
        /// yields one row, so a unit with no questions returns 0.
        /// </summary>
        public static int RetornaQuantidadeCheckList(int unidade)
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
                           @"SELECT COUNT (OSCP.CodInterno) QuantidadePerguntas FROM OSCheckListsPerguntas OSCP
	                                            INNER JOIN OSCheckLists OSC ON (OSC.CodInterno = OSCP.CodCheckList)
                                            WHERE OSC.Unidade = @Unidade";
                        cmd.Parameters.Add("Unidade", System.Data.SqlDbType.Int).Value = unidade;
                        using (var dr = cmd.ExecuteReader())
                        {
                            int result = 0;
                            if (dr.Read())
                            {
                                result = Convert.ToInt32(dr["QuantidadePerguntas"].ToString());
                            }
                            return result;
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
        /// Same lookup as RetornarOSCheckListsOS, but with int arguments. Questions come from the
        /// display variant, which leaves out questions that require a photo; answers are still
        /// narrowed to this order.
        /// </summary>
        public static OSCheckLists RetornarOSCheckListsOSExibicao(int NumeroOS, int Unidade)
        {
            OSCheckLists obj = new OSCheckLists();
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
                            SELECT osck.* 
                            FROM OSCheckLists AS osck
                            INNER JOIN OSs AS os ON (os.CodCheckList = osck.CodInterno)
                            INNER JOIN Empresas AS em ON (em.CodEmpresa = os.Empresa)
                            WHERE os.Ordem = @Ordem
                                AND em.Unidade = @Unidade  AND osck.Ativo = 1";
                        cmd.Parameters.Add("Ordem", System.Data.SqlDbType.Int).Value = NumeroOS;
                        cmd.Parameters.Add("Unidade", System.Data.SqlDbType.Int).Value = Unidade;
                        using (var dr = cmd.ExecuteReader())
                        {
                            if (dr.Read())
                            {
                                obj = new OSCheckLists();
                                obj.codInterno = Convert.ToInt32(dr["CodInterno"].ToString());
                                obj.unidade = Convert.ToInt32(dr["Unidade"].ToString());
                                obj.operacao = Convert.ToString(Funcoes.DbNull(dr, "Operação"));
                                obj.titulo = Convert.ToString(Funcoes.DbNull(dr, "Título"));
                                obj.logAlteracoes = Convert.ToString(Funcoes.DbNull(dr, "LogAlterações"));
                                obj.ativo = Convert.ToBoolean(Funcoes.DbNull(dr, "Ativo"));
                                obj.perguntas = OSCheckListsPerguntas.RetornaOSCheckListsPerguntasExibicao(obj.codInterno, NumeroOS);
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
