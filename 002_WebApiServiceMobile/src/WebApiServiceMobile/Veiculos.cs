/*
 * Reads, checks and saves vehicle records kept in the OrçamentosVeículos table, with one SQL
 * Server connection opened per query or per saved vehicle. The class is both the FluorineFx
 * remoting service and the record it hands out: listarVeiculos turns each result row into a new
 * instance, and gravarVeiculos takes a list of such instances back to insert or update them.
 * verificaPlacaEmUso is a separate yes/no lookup of a plate against budgets in Orçamentos. No
 * state is shared between calls apart from the connection string from Funcoes.ConnString.
 */
using FluorineFx;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;

namespace WebApiServiceMobile
{
    /// <summary>
    /// The FluorineFx attribute exposes the public methods as remoting calls, so the public fields
    /// below are also the shape of the records those calls return and accept.
    /// </summary>
    [RemotingService]
    public class Veiculos
    {
        /// <summary>
        /// Zero means the record has not been saved yet; gravarVeiculos uses that to choose an
        /// insert over an update.
        /// </summary>
        public int codInterno;
        /// <summary>
        /// Links the vehicle to a row in Orçamentos; it is written only on insert, since the update
        /// statement does not set Planílha.
        /// </summary>
        public int planilha;
        public string placa;
        public string tipo;
        public string tipoDescreve;
        public string modelo;
        public string combustivel;
        public string ano;
        public string cor;
        public string chassis;
        public string renavan;
        public DateTime vencimentoContrato;
        public int panico;
        public string bloqueio;
        public string bloqueioDescreve;
        public string voltagem;
        public string observacoes;

        /// <summary>
        /// listarVeiculos builds each row object through this constructor and then fills the fields
        /// one by one.
        /// </summary>
        public Veiculos()
        {
            return;
        }

        /// <summary>
        /// Returns true as soon as the reader reports any matching row, otherwise false; the using
        /// blocks dispose the reader, command and connection on both return paths.
        /// </summary>
        public bool verificaPlacaEmUso(string placa)
        {

            using (SqlConnection conn = new SqlConnection((Funcoes.ConnString(false))))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand())
                {
                    // A plate counts as in use only under a budget whose Status is outside 'A' and
                    // 'C', so a plate found only under budgets with those statuses gives false.
                    cmd.CommandText = "Select NumOrçamento, Empresa, Cliente, ClienteNome, Placa From OrçamentosVeículos " +
                                                "Inner Join Orçamentos On OrçamentosVeículos.Planílha=Orçamentos.Planílha " +
                                            "Where Orçamentos.Status Not In ('A','C') And Placa=@placa";
                    cmd.Connection = conn;
                    cmd.Parameters.Add("@Placa", SqlDbType.NVarChar).Value = placa;

                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        if (dr.HasRows)
                        {
                            return true;
                        }
                    }
                }

            }

            return false;
        }

        /// <summary>
        /// filtro is pasted as-is after WHERE, so the caller must pass a valid SQL condition that
        /// may use OrçamentosVeículos and the aliases ent and entBloq; an empty string leaves WHERE
        /// with no condition and the command fails.
        /// </summary>
        public List<Veiculos> listarVeiculos(string filtro)
        {
            try
            {

                List<Veiculos> veiculos = new List<Veiculos>();


                using (SqlConnection conn = new SqlConnection((Funcoes.ConnString(false))))
                {
                    conn.Open();

                    using (SqlCommand cmd = new SqlCommand())
                    {
                        // The LEFT JOINs keep every vehicle row even without a matching
                        // description. The type is matched on the description row's CodInterno and
                        // the blocking on its Codigo, and each under its own CodEntidade.
                        cmd.CommandText = "SELECT OrçamentosVeículos.*, entBloq.Descreve AS DescreveBloqueio, ent.Descreve AS DescreveTipo   FROM OrçamentosVeículos " +
                                        "   LEFT JOIN DadosEntidades ent ON(OrçamentosVeículos.TipoVeículo = ent.CodInterno AND ent.CodEntidade=289 )" +
                                            "   LEFT JOIN DadosEntidades entBloq ON(OrçamentosVeículos.Bloqueio = entBloq.Codigo AND entBloq.CodEntidade=233)" +
                                            "   WHERE " + filtro + " ORDER BY OrçamentosVeículos.CodInterno ASC";

                        cmd.Connection = conn;

                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {

                            while (dr.Read())
                            {
                                Veiculos veiculo = new Veiculos();

                                // Numeric and date columns pass through Funcoes.DbNull before
                                // conversion, while text columns use ToString directly, which
                                // turns DBNull into an empty string.
                                veiculo.codInterno = Convert.ToInt32(Funcoes.DbNull(dr, "CodInterno"));
                                veiculo.planilha = Convert.ToInt32(Funcoes.DbNull(dr, "Planílha"));
                                veiculo.placa = dr["Placa"].ToString();
                                // The type is read as a number and turned back into text, so 3
                                // becomes "3"; gravarVeiculos sends it back as NVarChar.
                                veiculo.tipo = Convert.ToInt32(Funcoes.DbNull(dr, "TipoVeículo")).ToString();
                                veiculo.tipoDescreve = dr["DescreveTipo"].ToString();
                                veiculo.bloqueioDescreve = dr["DescreveBloqueio"].ToString();
                                veiculo.modelo = dr["Modelo"].ToString();
                                veiculo.combustivel = dr["Combustível"].ToString();
                                veiculo.ano = dr["Ano"].ToString();
                                veiculo.cor = dr["Cor"].ToString();
                                veiculo.chassis = dr["Chassis"].ToString();
                                veiculo.renavan = dr["Renavam"].ToString();
                                veiculo.vencimentoContrato = Convert.ToDateTime(Funcoes.DbNull(dr, "DataVencimentoContrato"));
                                veiculo.panico = Convert.ToInt32(Funcoes.DbNull(dr, "Panico"));
                                veiculo.bloqueio = dr["Bloqueio"].ToString();
                                veiculo.voltagem = dr["Voltagem"].ToString();


                                veiculos.Add(veiculo);
                            }


                        }
                    }
                }



                return veiculos;
            }
            catch (Exception e)
            {

                // Any failure is rethrown as a plain Exception whose message joins the original
                // message and source with " - "; the original is not attached as the inner
                // exception.
                throw new Exception(e.Message + " - " + e.Source);
            }
        }

        /// <summary>
        /// Each vehicle gets its own connection and statement with no shared transaction, so rows
        /// already written stay written if a later one fails. An empty list returns true without
        /// touching the database.
        /// </summary>
        public bool gravarVeiculos(List<Veiculos> veiculos)
        {
            try
            {

                for (int i = 0; i < veiculos.Count; i++)
                {
                    Veiculos veiculo = veiculos[i];

                    using (SqlConnection conn = new SqlConnection((Funcoes.ConnString(false))))
                    {
                        conn.Open();

                        using (SqlCommand cmd = new SqlCommand())
                        {
                            cmd.Connection = conn;

                            // After an insert the caller's object still holds 0, because the
                            // generated key is not read back.
                            if (veiculo.codInterno == 0)
                            {
                               // Besides the vehicle fields, the insert fills the insurance,
                               // assistance, blocking and tracking columns with the zeros set
                               // further down.
                               cmd.CommandText = "Insert Into OrçamentosVeículos " + 
                                    "(Planílha, Placa, TipoVeículo, Modelo, Combustível, Ano, Cor, Renavam, Chassis, Bloqueio, Panico, " +
                                            "DataVencimentoContrato, Seguro, ValorSeguro, Assistência, ValorAssistência, UsaBloqueio, ValorBloqueio,ValorRastreamento, Voltagem) " +
                                    "Values (@Planílha, @Placa, @TipoVeículo, @Modelo, @Combustível, @Ano, @Cor, @Renavam, @Chassis, @Bloqueio, @Panico, " +
                                            "@DataVencimentoContrato, @Seguro, @ValorSeguro, @Assistência, @ValorAssistência, @UsaBloqueio, @ValorBloqueio,@ValorRastreamento, @Voltagem)";
                                           
                            }
                            else
                            {
                                // The update leaves Planílha and the zeroed columns as they are.
                                // Their parameters are still added below, but this command text
                                // does not refer to them.
                                cmd.CommandText = "Update OrçamentosVeículos " +
                                    "Set Placa=@Placa, TipoVeículo=@TipoVeículo, Modelo=@Modelo, Combustível=@Combustível, Ano=@Ano, Cor=@Cor, Renavam=@Renavam, Chassis=@Chassis, Bloqueio=@Bloqueio, Panico=@Panico, " +
                                        "DataVencimentoContrato=@DataVencimentoContrato, Voltagem=@Voltagem " +
                                    "Where CodInterno=" + veiculo.codInterno;
                            }

                            // The same parameter set is added for both statements, so each
                            // placeholder used by either text has a value.
                            cmd.Parameters.Add("@Planílha", SqlDbType.Int).Value = veiculo.planilha;
                            cmd.Parameters.Add("@Placa", SqlDbType.NVarChar).Value = veiculo.placa;
                            cmd.Parameters.Add("@TipoVeículo", SqlDbType.NVarChar).Value = veiculo.tipo;
                            cmd.Parameters.Add("@Modelo", SqlDbType.NVarChar).Value = veiculo.modelo;
                            cmd.Parameters.Add("@Combustível", SqlDbType.NVarChar).Value = veiculo.combustivel;
                            cmd.Parameters.Add("@Ano", SqlDbType.NVarChar).Value = veiculo.ano;
                            cmd.Parameters.Add("@Cor", SqlDbType.NVarChar).Value = veiculo.cor;
                            cmd.Parameters.Add("@Renavam", SqlDbType.NVarChar).Value = veiculo.renavan;
                            cmd.Parameters.Add("@Chassis", SqlDbType.NVarChar).Value = veiculo.chassis;
                            // bloqueio is text but sent as Int, so a value such as "2" converts
                            // when the command runs, and a non-numeric value makes the execute
                            // throw into the catch below.
                            cmd.Parameters.Add("@Bloqueio", SqlDbType.Int).Value = veiculo.bloqueio;
                            cmd.Parameters.Add("@Panico", SqlDbType.Bit).Value = veiculo.panico;
                            // A record whose date was never set carries DateTime.MinValue, which
                            // is below the earliest date SqlDbType.DateTime accepts, so saving it
                            // throws.
                            cmd.Parameters.Add("@DataVencimentoContrato", SqlDbType.DateTime).Value = veiculo.vencimentoContrato;
                            cmd.Parameters.Add("@Seguro", SqlDbType.Bit).Value = 0;
                            cmd.Parameters.Add("@ValorSeguro", SqlDbType.Int).Value = 0;
                            cmd.Parameters.Add("@Assistência", SqlDbType.Bit).Value = 0;
                            cmd.Parameters.Add("@ValorAssistência", SqlDbType.Int).Value = 0;
                            cmd.Parameters.Add("@UsaBloqueio", SqlDbType.Bit).Value = 0;
                            cmd.Parameters.Add("@ValorBloqueio", SqlDbType.Int).Value = 0;
                            cmd.Parameters.Add("@ValorRastreamento", SqlDbType.Int).Value = 0;
                            cmd.Parameters.Add("@Voltagem", SqlDbType.NVarChar).Value = veiculo.voltagem;
                            // This runs one statement per vehicle.
                            cmd.ExecuteNonQuery();
                        }
                    }
                }

                return true;
            }
            catch (Exception e)
            {

                // The error is wrapped the same way as in listarVeiculos, so callers see the same
                // message format from both methods.
                throw new Exception(e.Message + " - " + e.Source);
            }
        }
    }
}
