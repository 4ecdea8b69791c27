/*
 * Reads rows of the DadosEntidades table into lists of Entidade objects, with one object per row.
 * BuscarDadosEntidades returns the active rows for a single CodEntidade, including rows that
 * belong to no unit. retornaEntidadesLogin returns rows for the fixed set of codes held in the ENT
 * constants, limited to one unit. Each method opens, uses and disposes its own connection, so they
 * share no state and can be called in any order. Both wrap any failure in a new Exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using WebApiServiceMobile.Handlers;

namespace WebApiServiceMobile.Models.V2
{
    /// <summary>
    /// Each instance holds one row. The public fields are filled by the query methods, not by the
    /// empty constructor.
    /// </summary>
    public class Entidade
    {
        /// <summary>
        /// These thirty codes go into the IN list of retornaEntidadesLogin through String.Format. A
        /// new constant only takes effect if it is also added to that object array and given a
        /// matching placeholder in the SQL text.
        /// </summary>
        public const int ENT25 = 25;
        public const int ENT81 = 81;
        public const int ENT103 = 103;
        public const int ENT124 = 124;
        public const int ENT125 = 125;
        public const int ENT126 = 126;
        public const int ENT128 = 128;
        public const int ENT136 = 136;
        public const int ENT139 = 139;
        public const int ENT141 = 141;
        public const int ENT142 = 142;
        public const int ENT143 = 143;
        public const int ENT147 = 147;
        public const int ENT157 = 157;
        public const int ENT175 = 175;
        public const int ENT200 = 200;
        public const int ENT201 = 201;
        public const int ENT209 = 209;
        public const int ENT218 = 218;
        public const int ENT213 = 213;
        public const int ENT235 = 235;
        public const int ENT249 = 249;
        public const int ENT253 = 253;
        public const int ENT261 = 261;
        public const int ENT262 = 262;
        public const int ENT265 = 265;
        public const int ENT270 = 270;
        public const int ENT277 = 277;
        public const int ENT313 = 313;
        public const int ENT314 = 314;

        public Entidade(){}

        /// <summary>
        /// Only retornaEntidadesLogin sets this field. Objects built by BuscarDadosEntidades leave
        /// it at 0.
        /// </summary>
        public int codEntidade;
        public int codInterno;
        public string codigo;
        public string descreve;

        /// <summary>
        /// Returns the rows for one CodEntidade that either match codUnidade or have a NULL
        /// Unidade, leaving out rows marked inactive. The list is ordered by Descreve and is empty
        /// when nothing matches. The method reads no instance fields, so any Entidade instance can
        /// call it.
        /// </summary>
        public List<Entidade> BuscarDadosEntidades(int codEntidade, int codUnidade)
        {
            try
            {
                var lista = new List<Entidade>();
                using (var _myCon = new SqlConnection(global::Funcoes.ConnString(false)))
                {
                    _myCon.Open();
                    using (SqlCommand _mySqlCmd = new SqlCommand())
                    {
                        // ISNULL(Inativa, 0) = 0 treats a missing Inativa flag as active. The NULL
                        // test on Unidade makes rows without a unit come back for every
                        // codUnidade. For example, a row with Unidade NULL is returned both for
                        // unit 3 and for unit 7.
                        var sql = @"
                            SELECT * 
                            FROM DadosEntidades 
                            WHERE 
                                CodEntidade = @CodEntidade 
                                AND (Unidade = @Unidade OR Unidade IS NULL)
                                AND ISNULL(Inativa, 0) = 0
                            ORDER BY Descreve
                        ";
                        _mySqlCmd.CommandText = sql;
                        _mySqlCmd.Parameters.Add("@CodEntidade", SqlDbType.Int).Value = codEntidade;
                        _mySqlCmd.Parameters.Add("@Unidade", SqlDbType.Int).Value = codUnidade;
                        _mySqlCmd.Connection = _myCon;

                        // The reader is disposed before the connection, because the using blocks
                        // unwind from the inside out.
                        using (SqlDataReader _myReader = _mySqlCmd.ExecuteReader())
                        {
                            while (_myReader.Read())
                            {
                                Entidade ent = new Entidade();
                                // Convert.ToInt32 throws on a DBNull value, so a NULL CodInterno
                                // ends the whole read through the catch below.
                                ent.codInterno = Convert.ToInt32(_myReader["CodInterno"]);
                                ent.codigo = _myReader["Codigo"].ToString().Trim();
                                // ToString on DBNull yields an empty string, so a NULL Descreve
                                // becomes "". ToUpper uses the current culture. The ORDER BY runs
                                // on the stored text in SQL Server, so the list order follows the
                                // database collation and not the uppercased values.
                                ent.descreve = _myReader["Descreve"].ToString().Trim().ToUpper();
                                lista.Add(ent);
                            }
                        }
                    }
                }
                return lista;
            }
            catch (Exception ex)
            {
                // The caller receives a plain Exception whose message is the original message and
                // source joined by a hyphen. The original exception is not attached as an inner
                // exception, and its type is lost.
                throw new Exception(ex.Message + "-" + ex.Source);
            }
        }

        /// <summary>
        /// Returns every row whose CodEntidade is one of the thirty ENT constants and whose Unidade
        /// equals codUnidade exactly. Unlike BuscarDadosEntidades, it excludes rows with a NULL
        /// unit and does not filter on Inativa. The result is ordered by Descreve.
        /// </summary>
        public static List<Entidade> retornaEntidadesLogin(int codUnidade)
        {
            try
            {
                var lista = new List<Entidade>();
                using (var _myCon = new SqlConnection(global::Funcoes.ConnString(false)))
                {
                    _myCon.Open();
                    using (SqlCommand _mySqlCmd = new SqlCommand())
                    {
                        // String.Format writes the integer constants directly into the SQL text,
                        // so placeholder {0} becomes 25. The unit value is still sent as a
                        // parameter. The order of values in the array does not change the result,
                        // because IN matches them as a set.
                        _mySqlCmd.CommandText = String.Format(@"SELECT * FROM DadosEntidades WHERE CodEntidade IN(
                                        {0} ,
                                        {1} ,
                                        {2},
                                        {3},
                                        {4},
                                        {5},
                                        {6},
                                        {7},
                                        {8},
                                        {9},
                                        {10},
                                        {11},
                                        {12},
                                        {13},
                                        {14},
                                        {15},
                                        {16},
                                        {17},
                                        {18},
                                        {19},
                                        {20},
                                        {21},
                                        {22},
                                        {23},
                                        {24},
                                        {25},
                                        {26},
                                        {27},
                                        {28},
                                        {29}
                                        )
                                        AND (Unidade = @unidade) ORDER BY Descreve", new object[] {
                                                                                                    ENT25,
                                                                                                    ENT81,
                                                                                                    ENT103,
                                                                                                    ENT124,
                                                                                                    ENT125,
                                                                                                    ENT126,
                                                                                                    ENT128,
                                                                                                    ENT136,
                                                                                                    ENT139,
                                                                                                    ENT141,
                                                                                                    ENT142,
                                                                                                    ENT143,
                                                                                                    ENT147,
                                                                                                    ENT157,
                                                                                                    ENT175,
                                                                                                    ENT200,
                                                                                                    ENT209,
                                                                                                    ENT201,
                                                                                                    ENT218,
                                                                                                    ENT213,
                                                                                                    ENT235,
                                                                                                    ENT249,
                                                                                                    ENT253,
                                                                                                    ENT261,
                                                                                                    ENT262,
                                                                                                    ENT265,
                                                                                                    ENT270,
                                                                                                    ENT277,
                                                                                                    ENT313,
                                                                                                    ENT314
                                                                                                });

                        // The parameter name must match @unidade as written in the SQL text above.
                        _mySqlCmd.Parameters.Add("@unidade", SqlDbType.Int).Value = codUnidade;
                        _mySqlCmd.Connection = _myCon;

                        using (SqlDataReader _myReader = _mySqlCmd.ExecuteReader())
                        {
                            while (_myReader.Read())
                            {
                                Entidade ent = new Entidade();
                                // CodEntidade is copied here because the result mixes thirty
                                // different codes, and callers need it to tell the rows apart.
                                ent.codEntidade = Convert.ToInt32(_myReader["CodEntidade"]);
                                ent.codInterno = Convert.ToInt32(_myReader["CodInterno"]);
                                ent.codigo = _myReader["Codigo"].ToString().Trim();
                                string X = _myReader["Descreve"].ToString().Trim().ToUpper();
                                // An empty or NULL description is replaced with "0". For example,
                                // DBNull becomes "", which then becomes "0". BuscarDadosEntidades
                                // keeps the empty string instead.
                                ent.descreve = string.IsNullOrEmpty(X) ? "0" : X;
                                lista.Add(ent);
                            }
                        }
                    }
                }
                return lista;
            }
            catch (Exception ex)
            {
                // Wraps the failure the same way as BuscarDadosEntidades: message and source
                // joined by a hyphen.
                throw new Exception(ex.Message + "-" + ex.Source);
            }
        }
    }
}
