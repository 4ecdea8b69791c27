/*
 * Reads and writes the SQL Server data behind a vehicle service order: the chips and trackers
 * linked to a vehicle, those still free in a unit, checklist questions and answers, a client's
 * active vehicles and the vehicles listed for removal on a sheet. Each method opens its own
 * connection from Funcoes.ConnString(false), runs parameterized commands and maps rows into the
 * nested structs. The merged lookups for installed equipment run their own query and then call the
 * order-level lookups. gravaVeiculo calls those lookups before replacing the link rows through
 * delete-then-insert. Read methods write errors to Trace and rethrow a new Exception with a short
 * prefix, while write methods rethrow with the source appended.
 */
using MyApp;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;

namespace WebApiServiceMobile.Models.V2
{
    /// <summary>
    /// Holds no fields, so each call is independent and any instance behaves the same.
    /// </summary>
    public class OsVeiculo
    {

        #region Gets
        /// <summary>
        /// Lists chips linked to the vehicle in the order table OsVeículosChip. The query joins
        /// GRChip for line data and DadosEntidades entity 188 for the carrier name. The inner joins
        /// drop any link whose chip or carrier row is missing.
        /// </summary>
        public List<GrChip> listaGrChips(int codVeiculo)
        {
            List<GrChip> retornaGrChip = new List<GrChip>();
            try
            {
                // The connection is disposed when this block ends, and the command and reader
                // declared inside it are disposed with it.
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using SqlCommand cmd = new SqlCommand()
                    {
                        Connection = conn,
                        CommandText = @"SELECT ovc.*, grc.Linha, grc.Serial, grc.DDD, de.Descreve as Operadora FROM OsVeículosChip ovc 
	                                                INNER JOIN GRChip grc ON(grc.CodInterno = ovc.CodChip)
	                                                INNER JOIN DadosEntidades de ON ( grc.operadora = de.CodInterno AND de.CodEntidade = 188)
	                                                WHERE CodVeículo= @CodVeiculo"
                    };

                    // A typed Int parameter keeps codVeiculo out of the SQL text.
                    cmd.Parameters.Add("@CodVeiculo", SqlDbType.Int).Value = codVeiculo;

                    using SqlDataReader dt = cmd.ExecuteReader();
                    while (dt.Read())
                    {
                        GrChip chip = default(GrChip);
                        chip.linha = dt["Linha"].DefaultString();
                        chip.serial = dt["Serial"].DefaultString();
                        chip.codChip = dt["CodChip"].DefaultInt();
                        chip.ddd = dt["DDD"].DefaultInt();
                        chip.operadora = dt["Operadora"].DefaultString();
                        // False marks a link read from the order table. listaGrChipsVeiculos uses
                        // this to tell these entries from the installed ones it reads itself.
                        chip.instalado = false;

                        retornaGrChip.Add(chip);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + " - " + ex.Source);
                // The prefix is joined to the message with no separator, and the original
                // exception is not attached, so only its text reaches the caller.
                throw new Exception("listaGrChips" + ex.Message);
            }
            return retornaGrChip;
        }

        /// <summary>
        /// Lists trackers linked in OsVeículosRastreador, with Id and Modelo taken from
        /// GRRastreador. instalado is never set here, so every result keeps the default false.
        /// </summary>
        public List<Rastreador> listaRastreadores(int codVeiculo)
        {
            List<Rastreador> retornaRastreador = new List<Rastreador>();
            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using SqlCommand cmd = new SqlCommand()
                    {
                        Connection = conn,
                        CommandText = @"SELECT ovr.*, grr.IdChip Id, grr.Modelo FROM OsVeículosRastreador ovr
                                                INNER JOIN GRRastreador grr ON(grr.CodInterno = ovr.CodRastreador)
                                                WHERE CodVeículo = @CodVeiculo"
                    };
                    cmd.Parameters.Add("@CodVeiculo", SqlDbType.Int).Value = codVeiculo;

                    using SqlDataReader dt = cmd.ExecuteReader();
                    while (dt.Read())
                    {
                        Rastreador rastreador = default(Rastreador);
                        rastreador.codRastreador = dt["CodRastreador"].DefaultInt();
                        rastreador.codVeiculo = dt["CodVeículo"].DefaultInt();
                        // Id is the alias of grr.IdChip alone.
                        rastreador.id = dt["Id"].DefaultString();
                        rastreador.modelo = dt["Modelo"].DefaultString();

                        retornaRastreador.Add(rastreador);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + " - " + ex.Source);
                throw new Exception("listaRastreadores" + ex.Message);
            }
            return retornaRastreador;
        }

        /// <summary>
        /// Builds the full chip list for a vehicle. Chips from GRVeículosChip come first, marked
        /// installed, followed by chips from listaGrChips whose codChip is not already present.
        /// Example: installed 10 and 11 plus order chips 11 and 12 give 10 (installed), 11
        /// (installed) and 12 (not installed). The installed copy wins a tie because it is added
        /// first. Operadora is not read by this query.
        /// </summary>
        public List<GrChip> listaGrChipsVeiculos(int codVeiculo)
        {
            List<GrChip> retornaGrChip = new List<GrChip>();
            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using SqlCommand cmd = new SqlCommand()
                    {
                        Connection = conn,
                        CommandText = @"SELECT gvc.*, gc.ddd,  gc.Linha linha, gc.Serial FROM GRVeículosChip gvc
                                                INNER JOIN GrChip gc ON (gc.CodInterno = gvc.codChip)
	                                                WHERE CodVeículo= @CodVeiculo"
                    };

                    cmd.Parameters.Add("@CodVeiculo", SqlDbType.Int).Value = codVeiculo;

                    using SqlDataReader dt = cmd.ExecuteReader();
                    while (dt.Read())
                    {
                        GrChip chip = default(GrChip);
                        chip.linha = dt["Linha"].DefaultString();
                        chip.serial = dt["Serial"].DefaultString();
                        chip.codChip = dt["CodChip"].DefaultInt();
                        chip.ddd = dt["DDD"].DefaultInt();
                        chip.instalado = true;

                        retornaGrChip.Add(chip);
                    }
                }

                // This runs after the using block has closed, so listaGrChips opens its own
                // connection instead of sharing this one.
                foreach (GrChip item in listaGrChips(codVeiculo))
                {
                    // FindIndex scans the list linearly, so the merge makes one pass over the
                    // result for each order chip.
                    if (retornaGrChip.FindIndex(x => x.codChip == item.codChip) == -1)
                    {
                        retornaGrChip.Add(item);
                    }
                }

            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + " - " + ex.Source);
                throw new Exception("listaGrChips" + ex.Message);
            }
            return retornaGrChip;
        }

        /// <summary>
        /// Applies the same merge as listaGrChipsVeiculos to trackers. Links from
        /// GRVeículosRastreador come first with instalado true, then links from listaRastreadores
        /// whose codRastreador is not yet present.
        /// </summary>
        public List<Rastreador> listaRastreadoresVeiculos(int codVeiculo)
        {
            List<Rastreador> retornaRastreador = new List<Rastreador>();
            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using SqlCommand cmd = new SqlCommand()
                    {
                        Connection = conn,
                        CommandText = @"Select gvr.*, gr.idVersão + gr.idChip Id,gr.Modelo From GRVeículosRastreador gvr
	                                                INNER JOIN GRRastreador gr ON (gr.CodInterno = gvr.codRastreador)
                                            WHERE CodVeículo = @CodVeiculo"
                    };
                    cmd.Parameters.Add("@CodVeiculo", SqlDbType.Int).Value = codVeiculo;

                    using SqlDataReader dt = cmd.ExecuteReader();
                    while (dt.Read())
                    {
                        // Declared without an initializer. The compiler accepts this because every
                        // field is assigned before the struct is added.
                        Rastreador rastreador;
                        rastreador.codRastreador = dt["CodRastreador"].DefaultInt();
                        rastreador.codVeiculo = dt["CodVeículo"].DefaultInt();
                        // Id here is the query's gr.idVersão + gr.idChip expression, so it can
                        // differ from the Id that listaRastreadores returns for the same tracker.
                        rastreador.id = dt["Id"].DefaultString();
                        rastreador.modelo = dt["Modelo"].DefaultString();
                        rastreador.instalado = true;
                        retornaRastreador.Add(rastreador);
                    }
                }

                foreach (Rastreador item in listaRastreadores(codVeiculo))
                {
                    if (retornaRastreador.FindIndex(x => x.codRastreador == item.codRastreador) == -1)
                    {
                        retornaRastreador.Add(item);
                    }
                }

            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + " - " + ex.Source);
                throw new Exception("listaRastreadores" + ex.Message);
            }
            return retornaRastreador;
        }

        /// <summary>
        /// Lists chips free for a unit: rows of ViewCHIPs with Uso 'Sem Uso' and Unidade equal to
        /// codUnidade or 0. Unit-0 chips therefore appear for every unit. Serial is returned from
        /// its second character onward, up to 50 characters, sorted by serial, DDD and line.
        /// instalado keeps the default false.
        /// </summary>
        public List<GrChip> listaGrChipsUnidade(int codUnidade)
        {
            List<GrChip> retornaGrChip = new List<GrChip>();
            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using SqlCommand cmd = new SqlCommand()
                    {
                        Connection = conn,
                        CommandText = @"SELECT CodInterno, SUBSTRING(Serial,2,50) AS Serial, DDD, Linha, Operadora FROM ViewCHIPs
                                            WHERE (Unidade=@Unidade Or Unidade=0) AND Uso='Sem Uso' 
                                            ORDER BY Serial, DDD, Linha"
                    };

                    cmd.Parameters.Add("@Unidade", SqlDbType.Int).Value = codUnidade;

                    using SqlDataReader dt = cmd.ExecuteReader();
                    while (dt.Read())
                    {
                        GrChip chip = default(GrChip);
                        chip.linha = dt["Linha"].DefaultString();
                        chip.serial = dt["Serial"].DefaultString();
                        // The chip code comes from the view's CodInterno column rather than from a
                        // CodChip column.
                        chip.codChip = dt["CodInterno"].DefaultInt();
                        chip.ddd = dt["DDD"].DefaultInt();
                        chip.operadora = dt["Operadora"].DefaultString();
                        retornaGrChip.Add(chip);
                    }
                }

            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + " - " + ex.Source);
                throw new Exception("listaGrChips " + ex.Message);
            }
            return retornaGrChip;
        }

        /// <summary>
        /// Lists the unit's trackers that no active vehicle holds. The subquery takes one
        /// GRVeículos code linked to this tracker through GRVeículosRastreador where Ativo is
        /// nonzero, counting a null Ativo as 0. ISNULL turns "none found" into 0, and only trackers
        /// whose result is 0 are kept. Unlike listaGrChipsUnidade, there is no Unidade=0 fallback.
        /// </summary>
        public List<Rastreador> listaRastreadoresUnidade(int codUnidade)
        {
            List<Rastreador> retornaRastreador = new List<Rastreador>();
            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using SqlCommand cmd = new SqlCommand()
                    {
                        Connection = conn,
                        CommandText = @"SELECT IdChip Id, Modelo, CodInterno FROM GRRastreador 
                                                WHERE Unidade = @Unidade AND ISNULL((Select Top 1 GRVeículos.CodInterno From GRVeículos
                                                INNER JOIN GRVeículosRastreador ON GRVeículos.CodInterno=GRVeículosRastreador.CodVeículo WHERE ISNULL(Ativo,0)<>0 
                                                AND CodRastreador=GRRastreador.CodInterno),0)=0"
                    };
                    cmd.Parameters.Add("@Unidade", SqlDbType.Int).Value = codUnidade;

                    using SqlDataReader dt = cmd.ExecuteReader();
                    while (dt.Read())
                    {
                        Rastreador rastreador = default(Rastreador);
                        // codVeiculo stays 0 because these trackers are not tied to a vehicle in
                        // the result.
                        rastreador.codRastreador = dt["CodInterno"].DefaultInt();
                        rastreador.id = dt["Id"].DefaultString();
                        rastreador.modelo = dt["Modelo"].DefaultString();
                        retornaRastreador.Add(rastreador);
                    }
                }

            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + " - " + ex.Source);
                throw new Exception("listaRastreadores" + ex.Message);
            }
            return retornaRastreador;
        }

        /// <summary>
        /// Loads every checklist question with no filter, in whatever order the server returns,
        /// since the query has no ORDER BY.
        /// </summary>
        public List<Pergunta> GetPerguntas()
        {
            List<Pergunta> retornaPergunta = new List<Pergunta>();
            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using SqlCommand cmd = new SqlCommand()
                    {
                        Connection = conn,
                        CommandText = @"SELECT * FROM OsCheckListsVeiculosPerguntas"
                    };

                    using SqlDataReader dt = cmd.ExecuteReader();
                    while (dt.Read())
                    {
                        Pergunta pergunta;
                        pergunta.codPergunta = dt["CodPergunta"].DefaultInt();
                        pergunta.descricao = dt["Descricao"].DefaultString();

                        retornaPergunta.Add(pergunta);
                    }
                }

            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + " - " + ex.Source);
                throw new Exception("listaRastreadores" + ex.Message);
            }
            return retornaPergunta;
        }

        #endregion

        #region Sets
        /// <summary>
        /// Inserts one OsCheckListsVeiculosRespostas row per answer, each tagged with codOs and
        /// usuario. Each ExecuteNonQuery stands alone with no transaction, so if one insert fails
        /// the earlier rows remain and the exception propagates. An empty list inserts nothing and
        /// still returns true, and the method never returns false.
        /// </summary>
        public bool gravaRespostas(List<Resposta> respostas, int codOs, string usuario)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using SqlCommand cmd = new SqlCommand();
                    cmd.CommandText = @"INSERT INTO OsCheckListsVeiculosRespostas 
                                                        (CodTecnico, CodVeiculo, CodOS, CodPergunta, AntesInstalacao, DepoisInstalacao, NaoTem, Usuário, DataPreenchimento) 
                                                        VALUES (@CodTecnico, @CodVeiculo, @CodOs, @CodPergunta, @AntesInstalacao, @DepoisInstalacao, @NaoTem, @Usuario, @DataPreenchimento)";
                    cmd.Connection = conn;

                    foreach (Resposta item in respostas)
                    {
                        // The command is reused for every answer, so the previous row's parameters
                        // are cleared first; otherwise the command would carry two parameters of
                        // each name.
                        cmd.Parameters.Clear();
                        // The returned object is cast back to Resposta, and every value below
                        // comes from this copy rather than from item.
                        Resposta resposta = (Resposta)Funcoes.RetiraParametrosNulos(item);

                        cmd.Parameters.Add("@CodTecnico", SqlDbType.Int).Value = resposta.codTecnico;
                        cmd.Parameters.Add("@CodVeiculo", SqlDbType.Int).Value = resposta.codVeiculo;
                        cmd.Parameters.Add("@CodOs", SqlDbType.Int).Value = codOs;
                        cmd.Parameters.Add("@CodPergunta", SqlDbType.Int).Value = resposta.codPergunta;
                        // 'O' maps to bit 1, and any other character, including 'N', maps to 0.
                        cmd.Parameters.Add("@AntesInstalacao", SqlDbType.Bit).Value = resposta.antesInstalacao == 'O' ? 1 : 0;
                        cmd.Parameters.Add("@DepoisInstalacao", SqlDbType.Bit).Value = resposta.depoisInstalacao == 'O' ? 1 : 0;
                        // NaoTem is 1 when antesInstalacao is 'N', and depoisInstalacao plays no
                        // part. Example: antes 'N' with depois 'O' stores AntesInstalacao 0,
                        // DepoisInstalacao 1 and NaoTem 1.
                        cmd.Parameters.Add("@NaoTem", SqlDbType.Bit).Value = resposta.antesInstalacao == 'N' ? 1 : 0;
                        cmd.Parameters.Add("@Usuario", SqlDbType.Text).Value = usuario;
                        // The timestamp is taken separately for each row from the web server's
                        // clock, so rows written by one call can differ slightly.
                        cmd.Parameters.Add("@DataPreenchimento", SqlDbType.DateTime).Value = DateTime.Now;


                        cmd.ExecuteNonQuery();
                    }

                }
                return true;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        //Só deve atualizar seguindo a mesma lógica do ComboBox
        //Se tiver combinado em qualquer Ordem de Serviço que deve atualizar os sistemas OU
        //Se for novo Veículo
        //Então, sim atualiza.
        //Se for somente uma Inst/Manut/Retirada, então não deveria ser atualizado.
        public bool gravaVeiculo(Veiculo veiculo, bool updateVeiculo, bool osManutencao)
        {
            // Optionally updates the OSVeículos row, then replaces the vehicle's chip and tracker
            // links. When osManutencao is true it uses GRVeículosChip and GRVeículosRastreador,
            // otherwise the order tables OsVeículosChip and OsVeículosRastreador. Each link set is
            // replaced by deleting every row for codInterno and inserting the list passed in, with
            // no transaction around the steps. The method returns true or throws.
            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using SqlCommand cmd = new SqlCommand();
                    cmd.Connection = conn;

                    // The UPDATE filters by veiculo.codVeiculo, while the link steps below use
                    // veiculo.codInterno. The two fields are read separately, and
                    // listaVeiculosInstaladosCliente fills both from the same column.
                    if (updateVeiculo)
                    {
                        cmd.CommandText = @"UPDATE OSVeículos 
                                                         SET Placa=@Placa, Modelo=@Modelo, Combustível=@Combustivel, Ano=@Ano, Cor = @Cor,
                                                            Renavam=@Renavam, Chassis=@Chassis, LocalizaçãoMódulo=@LocalizacaoModulo, Bloqueio=@Bloqueio, Panico=@Panico,ReleInvertido=@ReleInvertido,
                                                            LocalSirene=@LocalSirene,LocalBotão=@LocalBotao,Voltagem=@Voltagem, TipoVeículo=@TipoVeiculo,ObsVeículo=@ObsVeiculo
                                            WHERE Codinterno = @CodVeiculo";

                        cmd.Parameters.Add("@Placa", SqlDbType.NVarChar).Value = veiculo.placa;
                        cmd.Parameters.Add("@Modelo", SqlDbType.NVarChar).Value = veiculo.modelo;
                        cmd.Parameters.Add("@Combustivel", SqlDbType.NVarChar).Value = veiculo.combustivel;
                        cmd.Parameters.Add("@Ano", SqlDbType.NVarChar).Value = veiculo.ano;
                        cmd.Parameters.Add("@Cor", SqlDbType.NVarChar).Value = veiculo.cor;
                        cmd.Parameters.Add("@Renavam", SqlDbType.NVarChar).Value = veiculo.renavam;
                        cmd.Parameters.Add("@Chassis", SqlDbType.NVarChar).Value = veiculo.chassis;
                        cmd.Parameters.Add("@LocalizacaoModulo", SqlDbType.NVarChar).Value = veiculo.localModulo;
                        cmd.Parameters.Add("@Bloqueio", SqlDbType.Int).Value = veiculo.bloqueio;
                        cmd.Parameters.Add("@Panico", SqlDbType.Bit).Value = veiculo.panico;
                        cmd.Parameters.Add("@ReleInvertido", SqlDbType.Bit).Value = veiculo.releInvertido;
                        cmd.Parameters.Add("@LocalSirene", SqlDbType.NVarChar).Value = veiculo.localSirene;
                        cmd.Parameters.Add("@LocalBotao", SqlDbType.NVarChar).Value = veiculo.localBotao;
                        cmd.Parameters.Add("@Voltagem", SqlDbType.NVarChar).Value = veiculo.voltagem;
                        cmd.Parameters.Add("@TipoVeiculo", SqlDbType.Int).Value = veiculo.tipoVeiculo;
                        cmd.Parameters.Add("@ObsVeiculo", SqlDbType.NVarChar).Value = veiculo.observacao;
                        cmd.Parameters.Add("@CodVeiculo", SqlDbType.Int).Value = veiculo.codVeiculo;
                        cmd.ExecuteNonQuery();
                    }

                    // With osManutencao true the loaded list is the merged installed-plus-order
                    // list, otherwise only the order chips. These lookups open their own
                    // connections while conn stays open.
                    List<GrChip> chipsBanco = osManutencao ? listaGrChipsVeiculos(veiculo.codInterno) : listaGrChips(veiculo.codInterno);
                    // List<GrChip>.Equals compares object identity. A freshly loaded list is never
                    // the same object as veiculo.grChips, so this block runs on every call, even
                    // when the contents match.
                    if (!veiculo.grChips.Equals(chipsBanco))
                    {
                        // The table name is interpolated into the SQL, but only from these two
                        // literals; vehicle and chip values stay as parameters.
                        string tabelaUsar = osManutencao ? "GRVeículosChip" : "OsVeículosChip";
                        // Clearing drops the UPDATE's parameters, so only @CodVeiculo and the
                        // @CodChipN values added below are bound.
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add("@CodVeiculo", SqlDbType.Int).Value = veiculo.codInterno;
                        cmd.CommandText = $@"Delete From {tabelaUsar} Where CodVeículo=@CodVeiculo";
                        cmd.ExecuteNonQuery();

                        // With an empty list the delete above leaves the vehicle with no chip
                        // links in that table.
                        if (veiculo.grChips.Count > 0)
                        {
                            string inserts = "";
                            int indice = 0;

                            // Builds one multi-row VALUES list with a numbered parameter per chip.
                            // Example: chips 7 and 9 give "(@CodVeiculo , @CodChip0),(@CodVeiculo
                            // , @CodChip1)" with @CodChip0=7 and @CodChip1=9. Every row shares
                            // @CodVeiculo.
                            foreach (GrChip item in veiculo.grChips)
                            {
                                inserts += $"(@CodVeiculo , @CodChip{indice})";
                                cmd.Parameters.Add($"@CodChip{indice}", SqlDbType.Int).Value = item.codChip;
                                indice++;

                                // A comma follows each entry except the one IndexOf reports as
                                // last.
                                if (veiculo.grChips.IndexOf(item) + 1 != veiculo.grChips.Count)
                                {
                                    inserts += ",";
                                }
                            }
                            cmd.CommandText = $@"INSERT INTO {tabelaUsar} 
                                                        (CodVeículo, CodChip) 
                                                        VALUES {inserts}";
                            cmd.Connection = conn;
                            cmd.ExecuteNonQuery();
                        }
                    }

                    // Repeats the chip sequence for trackers. The parameters are cleared again
                    // below so the @CodChipN values do not carry into these commands.
                    List<Rastreador> rastreadorBanco = osManutencao ? listaRastreadoresVeiculos(veiculo.codInterno) : listaRastreadores(veiculo.codInterno);
                    if (!veiculo.rastreadores.Equals(rastreadorBanco))
                    {
                        string tabelaUsar = osManutencao ? "GRVeículosRastreador" : "OsVeículosRastreador";
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add("@CodVeiculo", SqlDbType.Int).Value = veiculo.codInterno;
                        cmd.CommandText = $@"Delete From {tabelaUsar} Where CodVeículo= @CodVeiculo";
                        cmd.ExecuteNonQuery();

                        if (veiculo.rastreadores.Count > 0)
                        {
                            string inserts = "";
                            int indice = 0;

                            foreach (Rastreador item in veiculo.rastreadores)
                            {
                                inserts += $"(@CodVeiculo , @CodRastreador{indice})";
                                cmd.Parameters.Add($"@CodRastreador{indice}", SqlDbType.Int).Value = item.codRastreador;
                                indice++;
                                if (veiculo.rastreadores.IndexOf(item) + 1 != veiculo.rastreadores.Count)
                                {
                                    inserts += ",";
                                }
                            }
                            cmd.CommandText = $@"INSERT INTO  {tabelaUsar} 
                                                        (CodVeículo, CodRastreador) 
                                                        VALUES {inserts}";
                            cmd.Connection = conn;
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Returns the client's active vehicles (Ativo nonzero) ordered by plate.
        /// </summary>
        public List<Veiculo> listaVeiculosInstaladosCliente(int codCliente)
        {
            List<Veiculo> lVeiculos = new List<Veiculo>();
            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using SqlCommand cmd = new SqlCommand()
                    {
                        Connection = conn,
                        CommandText = @" SELECT CodInterno, Placa, ID, Modelo FROM GRVeículos
                                        WHERE Cliente = @CodCliente AND(Ativo <> 0) ORDER BY Placa"
                    };
                    cmd.Parameters.Add("@CodCliente", SqlDbType.Int).Value = codCliente;


                    using SqlDataReader dt = cmd.ExecuteReader();
                    while (dt.Read())
                    {
                        Veiculo veiculo = new Veiculo();
                        veiculo.codInterno = dt["CodInterno"].DefaultInt();
                        // codVeiculo and codInterno both take CodInterno, so whichever key
                        // gravaVeiculo or gravaVeiculoRetirar reads holds the same value.
                        veiculo.codVeiculo = dt["CodInterno"].DefaultInt();
                        veiculo.placa = dt["Placa"].DefaultString();
                        veiculo.modelo = dt["Modelo"].DefaultString();
                        veiculo.id = dt["Id"].DefaultString();
                        lVeiculos.Add(veiculo);
                    }
                }
                return lVeiculos;
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message + " - " + e.Source);
                throw new Exception("listaVeiculosOs" + e.Message);
            }
        }

        /// <summary>
        /// Replaces the vehicles listed for removal on sheet planilha. It deletes every
        /// OSVeículosRetirar row of that sheet, then inserts one row per vehicle using codVeiculo.
        /// An empty list just clears the sheet. Delete and insert are not wrapped in a transaction,
        /// so a failed insert leaves the sheet with no rows.
        /// </summary>
        public bool gravaVeiculoRetirar(List<Veiculo> veiculos, int planilha)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using SqlCommand cmd = new SqlCommand();
                    cmd.Connection = conn;

                    // @Planilha is added once and never cleared, so the later INSERT reuses it for
                    // every row.
                    cmd.Parameters.Add("@Planilha", SqlDbType.Int).Value = planilha;
                    cmd.CommandText = @"Delete From OSVeículosRetirar Where Planílha=@Planilha";
                    cmd.ExecuteNonQuery();

                    if (veiculos.Count > 0)
                    {
                        string inserts = "";
                        int indice = 0;

                        // Example: vehicles 3 and 5 produce "(@Planilha , @CodVeiculo0),(@Planilha
                        // , @CodVeiculo1)" with @CodVeiculo0=3 and @CodVeiculo1=5.
                        foreach (Veiculo item in veiculos)
                        {
                            inserts += $"(@Planilha , @CodVeiculo{indice})";
                            cmd.Parameters.Add($"@CodVeiculo{indice}", SqlDbType.Int).Value = item.codVeiculo;
                            indice++;

                            // A comma follows each entry except the one IndexOf reports as last,
                            // as in gravaVeiculo.
                            if (veiculos.IndexOf(item) + 1 != veiculos.Count)
                            {
                                inserts += ",";
                            }
                        }
                        cmd.CommandText = @"INSERT INTO OSVeículosRetirar 
                                                        (Planílha, CodVeículo) 
                                                        VALUES " + inserts;
                        cmd.Connection = conn;
                        cmd.ExecuteNonQuery();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }
        #endregion

        #region Structs
        /// <summary>
        /// Chip row shared by the read methods and gravaVeiculo, which writes back only codChip.
        /// instalado is true for links read from GRVeículosChip and false for the other sources.
        /// </summary>
        public struct GrChip
        {
            public string linha;
            public string serial;
            public int codInterno;
            public int codChip;
            public int ddd;
            public string operadora;
            public bool instalado;
        }
        /// <summary>
        /// Tracker row; gravaVeiculo writes back only codRastreador. instalado is set true only by
        /// listaRastreadoresVeiculos.
        /// </summary>
        public struct Rastreador
        {
            public int codRastreador;
            public int codVeiculo;
            public string id;
            public string modelo;
            public bool instalado;
        }
        /// <summary>
        /// One checklist answer as received from the caller. The order code and user name are
        /// passed to gravaRespostas separately.
        /// </summary>
        public struct Resposta
        {
            public int codPergunta;
            public int codTecnico;
            public int codVeiculo;
            //Antes da Instalação
            public char antesInstalacao;
            /// <summary>
            /// gravaRespostas stores DepoisInstalacao as 1 when this is 'O' and as 0 for anything
            /// else.
            /// </summary>
            public char depoisInstalacao;
        }
        /// <summary>
        /// Checklist question as loaded by GetPerguntas. codPergunta is the key that
        /// Resposta.codPergunta refers to.
        /// </summary>
        public struct Pergunta
        {
            public int codPergunta;
            public string descricao;
        }
        #endregion
    }
}
