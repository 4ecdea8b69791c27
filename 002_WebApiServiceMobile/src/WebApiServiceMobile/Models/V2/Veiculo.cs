/*
 * Loads vehicle records from SQL Server tables into Veiculo objects for the mobile API. Each
 * method runs one parameterized query, reads rows through Funcoes.DbNull and Convert, and fills a
 * Veiculo either through one of its constructors or by setting fields directly. Some methods open
 * their own connection from Funcoes.ConnString(false). The three that take a SqlCommand reuse the
 * caller's command and connection, replace its text and parameters, and wrap their SELECT between
 * scripts built by OSOrdemServico. Chip and tracker lists come from OsVeiculo calls made while
 * each row is read, and failures are rethrown as a plain Exception, in most methods after logging
 * through Handlers.LogHandler.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;

namespace WebApiServiceMobile.Models.V2
{
    /// <summary>
    /// Holds one vehicle as the API exchanges it: identifiers, plate and description strings,
    /// integer flags, prices, and lists of chips, trackers and extra services. The fields are
    /// public so that the query methods below can assign them directly instead of going through a
    /// constructor.
    /// </summary>
    public class Veiculo
    {
        /// <summary>
        /// codInterno and codVeiculo come from different columns depending on the query.
        /// BuscarVeiculosInstalosClientes puts GRVeículos.CodInterno in both, BuscarVeiculosOS
        /// reads OSVeículos.CodInterno and CodVei, and buscarVeiculosOS stores its own argument in
        /// codVeiculo.
        /// </summary>
        public int codInterno;
        public int codVeiculo;
        /// <summary>
        /// Stored as long, but every constructor here takes planilha as int. Values therefore pass
        /// through Convert.ToInt32 on the way in, and a value beyond the int range throws there
        /// rather than being stored.
        /// </summary>
        public long planilha;
        public int panico;
        public int seguro;
        public int assistencia;
        public int tipoVeiculo;
        public int bloqueio;
        public int usaBloqueio;
        /// <summary>
        /// buscarVeiculosOS stores the raw integer from GRVeículos here. BuscarVeiculosOS instead
        /// converts its ReleInvertido column to the bool rele and leaves this field at 0.
        /// </summary>
        public int releInvertido;
        public string tipoDescreve;
        public string id;
        public string placa;
        public string modelo;
        public string combustivel;
        public string ano;
        public string cor;
        public string chassis;
        public string renavam;
        public string bloqueioDescreve;
        public string voltagem;
        public string observacao;
        /// <summary>
        /// Created empty by the default constructor, and no method in this class adds to it.
        /// </summary>
        public List<VeiculoServicosAdicionais> servicosAdicionais;
        /// <summary>
        /// No constructor sets this field or the seguro date fields, so they stay at
        /// default(DateTime), which is DateTime.MinValue, until something assigns them.
        /// </summary>
        public DateTime vencimentoContrato;
        public double valorSeguro;
        public double valorAssistencia;
        public double valorBloqueio;
        public double valorRastreamento;
        public double valorLocacao;
        public string localModulo;
        public string localSirene;
        public string localBotao;
        /// <summary>
        /// grChips and rastreadores start as empty lists. The constructors that take them store the
        /// caller's references as given, so they hold null if a caller passes null.
        /// </summary>
        public List<OsVeiculo.GrChip> grChips;
        public List<OsVeiculo.Rastreador> rastreadores;
        public bool rele;
        /// <summary>
        /// Not created by any constructor, so it is null until something assigns it.
        /// </summary>
        public List<OsVeiculo.Resposta> checkRespostas;
        public bool completo;
        public bool inicial;
        public int seguroCodPlano;
        public string seguroNomeSegurado;
        public string seguroCPFSegurado;
        public DateTime seguroNascimentoSegurado;
        public DateTime seguroInicioVigencia;
        public DateTime seguroFimVigencia;


        /// <summary>
        /// Sets codes and prices to 0, gives the descriptive strings "" and creates the three
        /// lists. seguroNomeSegurado and seguroCPFSegurado are left null. Every other constructor
        /// chains here through this() before overwriting its own fields, so anything it does not
        /// set keeps these defaults.
        /// </summary>
        public Veiculo()
        {
            this.codInterno = 0;
            this.codVeiculo = 0;
            this.planilha = 0;
            this.panico = 0;
            this.seguro = 0;
            this.assistencia = 0;
            this.tipoVeiculo = 0;
            this.bloqueio = 0;
            this.usaBloqueio = 0;
            this.releInvertido = 0;
            this.tipoDescreve = "";
            this.id = "";
            this.placa = "";
            this.modelo = "";
            this.combustivel = "";
            this.ano = "";
            this.cor = "";
            this.chassis = "";
            this.renavam = "";
            this.bloqueioDescreve = "";
            this.voltagem = "";
            this.observacao = "";
            this.valorSeguro = 0;
            this.valorAssistencia = 0;
            this.valorBloqueio = 0;
            this.valorRastreamento = 0;
            this.valorLocacao = 0;
            this.localModulo = "";
            this.localSirene = "";
            this.localBotao = "";
            this.servicosAdicionais = new List<VeiculoServicosAdicionais>();
            this.grChips = new List<OsVeiculo.GrChip>();
            this.rastreadores = new List<OsVeiculo.Rastreador>();
        }


        /// <summary>
        /// Used by BuscarVeiculosInstalosClientes. The int planilha widens into the long field
        /// without loss.
        /// </summary>
        public Veiculo(int codInterno, int codVeiculo, int planilha, string id, string placa, string modelo) : this()
        {
            this.codInterno = codInterno;
            this.codVeiculo = codVeiculo;
            this.planilha = planilha;
            this.id = id;
            this.placa = placa;
            this.modelo = modelo;
        }


        /// <summary>
        /// Used by BuscarVeiculosRetirarOS. id is not a parameter, so it keeps the empty string
        /// from the default constructor.
        /// </summary>
        public Veiculo(int codInterno, int codVeiculo, int planilha, string placa, string modelo, List<OsVeiculo.GrChip> grChips, List<OsVeiculo.Rastreador> rastreadores) : this()
        {
            this.codInterno = codInterno;
            this.codVeiculo = codVeiculo;
            this.planilha = planilha;
            this.placa = placa;
            this.modelo = modelo;
            this.grChips = grChips;
            this.rastreadores = rastreadores;
        }

       /// <summary>
       /// Used by BuscarVeiculosOS, whose call must match this order position by position. Many
       /// neighbouring parameters share the type string, so swapping two of them still compiles and
       /// silently stores values in the wrong fields.
       /// </summary>
       public Veiculo(int codInterno, int codVeiculo, int planilha,
                        int panico, int tipoVeiculo, int bloqueio, string tipoDescreve, 
                        string placa, string modelo, string combustivel, string ano, string cor, 
                        string chassis, string renavam, string bloqueioDescreve, string voltagem, 
                        string observacao, string localModulo, string localSirene, string localBotao,
                        List<OsVeiculo.GrChip> grChips, List<OsVeiculo.Rastreador> rastreadores, bool rele) : this()
        {
            this.codInterno = codInterno;
            this.codVeiculo = codVeiculo;
            this.planilha = planilha;
            this.panico = panico;
            this.tipoVeiculo = tipoVeiculo;
            this.bloqueio = bloqueio;
            this.tipoDescreve = tipoDescreve;
            this.placa = placa;
            this.modelo = modelo;
            this.combustivel = combustivel;
            this.ano = ano;
            this.cor = cor;
            this.chassis = chassis;
            this.renavam = renavam;
            this.bloqueioDescreve = bloqueioDescreve;
            this.voltagem = voltagem;
            this.observacao = observacao;
            this.localModulo = localModulo;
            this.localSirene = localSirene;
            this.localBotao = localBotao;
            this.grChips = grChips;
            this.rastreadores = rastreadores;
            this.rele = rele;
        }


        /// <summary>
        /// Used by RetornaVeiculosRastreados for its short list holding only the code, id and
        /// plate.
        /// </summary>
        public Veiculo(int codInterno, string id, string placa) : this()
        {
            this.codInterno = codInterno;
            this.id = id;
            this.placa = placa;
        }


        /// <summary>
        /// Called from RetornaDetalhesVeiculoRastreado, where the object it builds is not kept.
        /// </summary>
        public Veiculo(string id, string cor, string ano, string placa, string modelo, string combustivel) : this()
        {
            this.id = id;
            this.cor = cor;
            this.ano = ano;
            this.placa = placa;
            this.modelo = modelo;
            this.combustivel = combustivel;
        }

        /// <summary>
        /// Returns a client's active vehicles from GRVeículos, each with only codInterno, id and
        /// placa set. A client with no vehicles yields an empty list. Rows whose Ativo is NULL
        /// count as inactive because ISNULL(Ativo, 0) turns them into 0.
        /// </summary>
        public static List<Veiculo> RetornaVeiculosRastreados(int codCliente)
        {

            // The using block closes the connection on a normal return and also when the catch
            // below rethrows.
            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                try
                {
                    conn.Open();
                    List<Veiculo> lveiculo = new List<Veiculo>();

                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;
                        cmd.CommandText = $@"
                                        SELECT codInterno, id, Placa
                                        FROM GRVeículos
                                        WHERE
                                            Cliente = @CodCliente
                                            AND ISNULL(Ativo, 0) = 1
                                        ";

                        cmd.Parameters.AddWithValue("@CodCliente", codCliente);

                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                lveiculo.Add(new Veiculo(

                                    Convert.ToInt32(Funcoes.DbNull(dr, "CodInterno")),
                                    Convert.ToString(Funcoes.DbNull(dr, "Id")),
                                    Convert.ToString(Funcoes.DbNull(dr, "Placa"))
                                    ));
                            }

                        }
                        return lveiculo;
                    }
                }
                catch (Exception ex)
                {
                    // Callers receive a plain Exception whose message joins the original message
                    // and its source. The original exception type, inner exception and stack trace
                    // are not carried along.
                    throw new Exception(ex.Message + " - " + ex.Source);
                }
            }
        }


        /// <summary>
        /// Reads one vehicle of a client by CodInterno. When no row matches, the caller gets a
        /// default Veiculo with empty strings and zero codes instead of an exception. codInterno is
        /// not read back, so it stays 0 on the result either way.
        /// </summary>
        public static Veiculo RetornaDetalhesVeiculoRastreado(int codCliente, int codInterno)
        {

            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                try
                {
                    conn.Open();
                    Veiculo veiculo = new Veiculo();

                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;
                        cmd.CommandText = $@"
                                       SELECT modelo, placa, Combustível, ano, cor, id 
                                       FROM GRVeículos 
                                       WHERE cliente = @CodCliente and CodInterno = @CodInterno";

                        cmd.Parameters.AddWithValue("@CodCliente", codCliente);
                        cmd.Parameters.AddWithValue("@CodInterno", codInterno);

                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                // The assignments written inside the argument list are what fill
                                // veiculo. The Veiculo this expression constructs is not stored.
                                // If several rows matched, each read overwrites the fields and the
                                // last row wins.
                                new Veiculo(
                                    veiculo.id = Convert.ToString(Funcoes.DbNull(dr, "id")),
                                    veiculo.cor = Convert.ToString(Funcoes.DbNull(dr, "cor")),
                                    veiculo.ano = Convert.ToString(Funcoes.DbNull(dr, "ano")),
                                    veiculo.placa = Convert.ToString(Funcoes.DbNull(dr, "placa")),
                                    veiculo.modelo = Convert.ToString(Funcoes.DbNull(dr, "modelo")),
                                    veiculo.combustivel = Convert.ToString(Funcoes.DbNull(dr, "Combustível"))
                                    );
                            }
                        }
                        return veiculo;
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message + " - " + ex.Source);
                }
            }
        }


        /// <summary>
        /// Lists GRVeículos vehicles of clients that have OSs rows, filtered by the script appended
        /// after the join. It uses the caller's command and its connection, which must already be
        /// open because nothing here opens it. Each row fills codInterno and codVeiculo with the
        /// same CodInterno value.
        /// </summary>
        public static List<Veiculo> BuscarVeiculosInstalosClientes(SqlCommand cmd, long codTecnico, int codRota = 0)
        {
            try
            {
                List<Veiculo> lveiculo = new List<Veiculo>();

                // The script from RetornaFinalScriptConsulta is appended directly after the INNER
                // JOIN. Whatever it adds therefore continues this same statement, and both scripts
                // are built from the same codTecnico and codRota that decide the bindings below.
                cmd.CommandText = $@"{OSOrdemServico.RetornaInicioScriptConsulta(codTecnico)}
                                    SELECT 
	                                    grv.CodInterno,
	                                    grv.Placa,
	                                    grv.ID,
	                                    grv.Modelo,
	                                    OSs.Planílha
                                    FROM GRVeículos grv
	                                    INNER JOIN OSs ON OSs.Cliente = grv.Cliente
                                        {OSOrdemServico.RetornaFinalScriptConsulta(codTecnico, codRota)}";
                               
                // The caller's command may still carry parameters from an earlier use. Clearing
                // them first prevents @CodTecnico or @CodRota from being added twice, which would
                // make the command fail.
                cmd.Parameters.Clear();

                // Parameters are bound only for nonzero values. If the generated script names
                // @CodRota or @CodTecnico while the value is 0, execution fails with an undeclared
                // variable, so the two sides must change together.
                if (!codRota.Equals(0))
                {
                    cmd.Parameters.AddWithValue("@CodRota", codRota);
                }

                if (!codTecnico.Equals(0L))
                {
                    cmd.Parameters.AddWithValue("@CodTecnico", codTecnico);
                }


                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // The second argument repeats CodInterno as codVeiculo. Planílha goes
                        // through Convert.ToInt32 to match the constructor's int parameter.
                        lveiculo.Add(new Veiculo(
                                Convert.ToInt32(Funcoes.DbNull(dr, "CodInterno")),
                                Convert.ToInt32(Funcoes.DbNull(dr, "CodInterno")),
                                Convert.ToInt32(Funcoes.DbNull(dr, "Planílha")),
                                Convert.ToString(Funcoes.DbNull(dr, "Id")),
                                Convert.ToString(Funcoes.DbNull(dr, "Placa")),
                                Convert.ToString(Funcoes.DbNull(dr, "Modelo"))
                                ));
                    }
                }

                return lveiculo;

            }
            catch (Exception ex)
            {
                // Takes the method and class names from reflection for the log entry, then
                // rethrows like the other methods.
                Handlers.LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }


        /// <summary>
        /// Builds full OS vehicle records from OSVeículos for the orders the OSOrdemServico scripts
        /// select. It adds type and lock descriptions from DadosEntidades and fetches each
        /// vehicle's chip and tracker lists.
        /// </summary>
        public static List<Veiculo> BuscarVeiculosOS(SqlCommand cmd, long codTecnico, int codRota = 0)
        {
            try
            {

                List<Veiculo> lveiculo = new List<Veiculo>();

                // Both DadosEntidades joins are LEFT JOINs, so a vehicle whose type or lock code
                // has no entry still appears, and Convert.ToString turns its missing description
                // into "". The type joins on ent.CodInterno while the lock joins on
                // entBloq.Codigo, so the two codes are matched against different columns.
                cmd.CommandText = $@"{OSOrdemServico.RetornaInicioScriptConsulta(codTecnico)}
                                    SELECT
	                                    ov.Codinterno,
	                                    ov.CodVei,
	                                    ov.Planílha,
	                                    ov.Placa,
	                                    ov.Modelo,
	                                    ov.Combustível,
	                                    ov.Ano,
	                                    ov.Cor,
	                                    ov.Renavam,
	                                    ov.Chassis,
	                                    ov.ObsVeÍculo,
	                                    ov.Voltagem,
	                                    ov.TipoVeículo,
	                                    ov.LocalizaçãoMódulo,
	                                    ov.LocalSirene,
	                                    ov.LocalBotão,
	                                    ov.Bloqueio,
	                                    ov.Panico,
	                                    ov.ReleInvertido,
	                                    entBloq.Descreve AS DescreveBloqueio,
	                                    ent.Descreve AS DescreveTipo
                                    FROM OSVeículos ov
	                                    LEFT JOIN DadosEntidades ent ON(ov.TipoVeículo = ent.CodInterno AND ent.CodEntidade=289 )
	                                    LEFT JOIN DadosEntidades entBloq ON(ov.Bloqueio = entBloq.Codigo AND entBloq.CodEntidade=233)
                                        INNER JOIN OSs ON OSs.Planílha = ov.Planílha
                                        {OSOrdemServico.RetornaFinalScriptConsulta(codTecnico, codRota)}";

                // Clears and binds the parameters under the same nonzero rule as
                // BuscarVeiculosInstalosClientes.
                cmd.Parameters.Clear();

                if (!codRota.Equals(0))
                {
                    cmd.Parameters.AddWithValue("@codRota", codRota);
                }

                if (!codTecnico.Equals(0L))
                {
                    cmd.Parameters.AddWithValue("@CodTecnico", codTecnico);
                }

                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // For every row, two new OsVeiculo lookups run with the row's CodInterno
                        // while this reader is still open, so the number of extra queries grows
                        // with the row count. ReleInvertido becomes the bool rele here, and
                        // releInvertido stays 0.
                        lveiculo.Add(

                        new Veiculo(
                            Convert.ToInt32(Funcoes.DbNull(dr, "CodInterno")),
                            Convert.ToInt32(Funcoes.DbNull(dr, "CodVei")),
                            Convert.ToInt32(Funcoes.DbNull(dr, "Planílha")),
                            Convert.ToInt32(Funcoes.DbNull(dr, "Panico")),
                            Convert.ToInt32(Funcoes.DbNull(dr, "TipoVeículo")),
                            Convert.ToInt32(Funcoes.DbNull(dr, "Bloqueio")),
                            Convert.ToString(Funcoes.DbNull(dr, "DescreveTipo")),
                            Convert.ToString(Funcoes.DbNull(dr, "Placa")),
                            Convert.ToString(Funcoes.DbNull(dr, "Modelo")),
                            Convert.ToString(Funcoes.DbNull(dr, "Combustível")),
                            Convert.ToString(Funcoes.DbNull(dr, "Ano")),
                            Convert.ToString(Funcoes.DbNull(dr, "Cor")),
                            Convert.ToString(Funcoes.DbNull(dr, "Chassis")),
                            Convert.ToString(Funcoes.DbNull(dr, "Renavam")),
                            Convert.ToString(Funcoes.DbNull(dr, "DescreveBloqueio")),
                            Convert.ToString(Funcoes.DbNull(dr, "Voltagem")),
                            Convert.ToString(Funcoes.DbNull(dr, "ObsVeÍculo")),
                            Convert.ToString(Funcoes.DbNull(dr, "LocalizaçãoMódulo")),
                            Convert.ToString(Funcoes.DbNull(dr, "LocalSirene")),
                            Convert.ToString(Funcoes.DbNull(dr, "LocalBotão")),
                            new OsVeiculo().listaGrChips(Convert.ToInt32(Funcoes.DbNull(dr, "CodInterno"))),
                            new OsVeiculo().listaRastreadores(Convert.ToInt32(Funcoes.DbNull(dr, "CodInterno"))),
                            Convert.ToBoolean(Funcoes.DbNull(dr, "ReleInvertido"))
                        ));

                    }

                }

                return lveiculo;
            }
            catch (Exception ex)
            {
                Handlers.LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Loads one vehicle from GRVeículos by CodInterno on its own connection. codVeiculo on the
        /// result is set from the argument, not from a column. With no matching row it returns the
        /// default Veiculo, whose codVeiculo stays 0 and whose lists are empty.
        /// </summary>
        public static Veiculo buscarVeiculosOS(int codVeiculo)
        {
            try
            {
                Veiculo veiculo = new Veiculo();

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    // ISNULL turns a missing TipoVeículo into 0 before Int32 conversion. Tipo is
                    // read as the description directly from this table rather than joined from
                    // DadosEntidades as in BuscarVeiculosOS.
                    using (SqlCommand cmd = new SqlCommand(@"SELECT
                                                                CodInterno,
	                                                            Placa,
                                                                ISNULL(TipoVeículo, 0) AS TipoVeiculo,
                                                                Tipo AS TipoDescreve,
	                                                            Modelo,
	                                                            Combustível,
	                                                            Ano,
	                                                            Cor,
	                                                            Renavam,
	                                                            Chassis,
	                                                            Panico,
	                                                            ReleInvertido,
	                                                            Voltagem,
	                                                            LocalizaçãoMódulo,
	                                                            LocalSirene,
	                                                            LocalBotão,
	                                                            ObsVeículo,
                                                                Bloqueio
                                                            FROM GRVeículos WHERE CodInterno = @codVeiculo", conn))
                    {
                        cmd.Parameters.AddWithValue("@codVeiculo", codVeiculo);

                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                veiculo.codVeiculo = codVeiculo;
                                veiculo.placa = Convert.ToString(Funcoes.DbNull(dr, "Placa"));
                                veiculo.codInterno = Convert.ToInt32(Funcoes.DbNull(dr, "CodInterno"));
                                veiculo.tipoDescreve = Convert.ToString(Funcoes.DbNull(dr, "TipoDescreve"));
                                veiculo.tipoVeiculo = Convert.ToInt32(Funcoes.DbNull(dr, "TipoVeiculo"));
                                veiculo.modelo = Convert.ToString(Funcoes.DbNull(dr, "Modelo"));
                                veiculo.combustivel = Convert.ToString(Funcoes.DbNull(dr, "Combustível"));
                                veiculo.ano = Convert.ToString(Funcoes.DbNull(dr, "Ano"));
                                veiculo.cor = Convert.ToString(Funcoes.DbNull(dr, "Cor"));
                                veiculo.renavam = Convert.ToString(Funcoes.DbNull(dr, "Renavam"));
                                veiculo.chassis = Convert.ToString(Funcoes.DbNull(dr, "Chassis"));
                                veiculo.panico = Convert.ToInt32(Funcoes.DbNull(dr, "Panico"));
                                veiculo.releInvertido = Convert.ToInt32(Funcoes.DbNull(dr, "ReleInvertido"));
                                veiculo.voltagem = Convert.ToString(Funcoes.DbNull(dr, "Voltagem"));
                                veiculo.localModulo = Convert.ToString(Funcoes.DbNull(dr, "LocalizaçãoMódulo"));
                                veiculo.localSirene = Convert.ToString(Funcoes.DbNull(dr, "LocalSirene"));
                                veiculo.localBotao = Convert.ToString(Funcoes.DbNull(dr, "LocalBotão"));
                                veiculo.observacao = Convert.ToString(Funcoes.DbNull(dr, "ObsVeículo"));
                                veiculo.bloqueio = Convert.ToInt32(Funcoes.DbNull(dr, "Bloqueio"));

                                // AddRange appends to the lists the default constructor created,
                                // so the result never holds null lists. These calls use the
                                // Veiculos variants with codVeiculo, unlike the per-row
                                // listaGrChips calls in the list methods, and they run again for
                                // every row read.
                                veiculo.grChips.AddRange(new OsVeiculo().listaGrChipsVeiculos(codVeiculo));
                                veiculo.rastreadores.AddRange(new OsVeiculo().listaRastreadoresVeiculos(codVeiculo));
                            }
                        }
                    }
                }

                return veiculo;
            }
            catch (Exception ex)
            {
                Handlers.LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }


        /// <summary>
        /// Lists vehicles from OSVeículosRetirar for the selected orders, taking plate and model
        /// from the GRVeículos row that CodVeículo points to. Because the join is INNER, entries
        /// whose vehicle is missing from GrVeículos are dropped.
        /// </summary>
        public static List<Veiculo> BuscarVeiculosRetirarOS(SqlCommand cmd, long codTecnico, int codRota = 0)
        {
            try
            {

                List<Veiculo> lveiculo = new List<Veiculo>();

                cmd.CommandText = $@"{OSOrdemServico.RetornaInicioScriptConsulta(codTecnico)}
                                    SELECT
	                                    ovr.CodInterno,
	                                    ovr.CodVeículo,
	                                    grv.Placa,
	                                    grv.Modelo,
	                                    OSs.Planílha
                                    FROM OSVeículosRetirar ovr
	                                    INNER JOIN GrVeículos grv On grv.CodInterno = ovr.CodVeículo
	                                    INNER JOIN OSs ON OSs.Planílha = ovr.Planílha
                                        {OSOrdemServico.RetornaFinalScriptConsulta(codTecnico, codRota)}";

                // Clears and binds the parameters under the same nonzero rule as the other
                // command-based methods.
                cmd.Parameters.Clear();

                if (!codRota.Equals(0))
                {
                    cmd.Parameters.AddWithValue("@codRota", codRota);
                }

                if (!codTecnico.Equals(0L))
                {
                    cmd.Parameters.AddWithValue("@CodTecnico", codTecnico);
                }

                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // codInterno holds the OSVeículosRetirar row and codVeiculo the GRVeículos
                        // vehicle. The chip and tracker lookups are called with the
                        // OSVeículosRetirar CodInterno.
                        lveiculo.Add(new Veiculo(
                            Convert.ToInt32(Funcoes.DbNull(dr, "CodInterno")),
                            Convert.ToInt32(Funcoes.DbNull(dr, "CodVeículo")),
                            Convert.ToInt32(Funcoes.DbNull(dr, "Planílha")),
                            Convert.ToString(Funcoes.DbNull(dr, "Placa")),
                            Convert.ToString(Funcoes.DbNull(dr, "Modelo")),
                            new OsVeiculo().listaGrChips(Convert.ToInt32(Funcoes.DbNull(dr, "CodInterno"))),
                            new OsVeiculo().listaRastreadores(Convert.ToInt32(Funcoes.DbNull(dr, "CodInterno"))))
                        );
                    }
                }

                return lveiculo;
            }
            catch (Exception ex)
            {
                Handlers.LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Pages through a unit's active vehicles in Veículos, numbered by name with ROW_NUMBER.
        /// The outer query keeps rows numbered paginacao + 1 and above, so paginacao 20 keeps
        /// numbers from 21 on, and TOP 20 caps the page size.
        /// </summary>
        public List<Veiculo> listarVeiculosPosVenda(int paginacao, int codUnidade, string filtro = "")
        {
            try
            {
                List<Veiculo> veiculos = new List<Veiculo>();
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        string comando = @"
                            SELECT TOP 20 * 
                            FROM (
                                SELECT 
                                    codVeículo, 
                                    Veículo, 
                                    placa, 
                                    Ativo,
                                    ROW_NUMBER() OVER (ORDER BY Veículo ASC) AS r_n_n
                                FROM Veículos 
                                WHERE unidade = @unidade 
                                    AND Ativo = 1";

                        // The filter clause and its parameter are added under the same test, so
                        // the SQL never names @filtro without binding it. Latin1_General_CI_AI
                        // makes the comparison ignore case and accents.
                        if (filtro != "" && filtro != null)
                        {
                            comando += " AND Veículo LIKE @filtro COLLATE Latin1_General_CI_AI ";
                        }


                        comando += @"
                            ) AS xx
                            WHERE r_n_n >= (@paginacao + 1)";

                        cmd.CommandText = comando;

                        cmd.Parameters.Add("@unidade", SqlDbType.Int).Value = codUnidade;
                        if (filtro != "" && filtro != null)
                        {
                            // Trimmed and wrapped in % so the name matches as a substring; for
                            // example, " abc " is sent as %abc%.
                            cmd.Parameters.Add("@filtro", SqlDbType.NVarChar).Value = "%" + filtro.Trim() + "%";
                        }
                        // An int parameter, so a negative paginacao keeps every row from number 1.
                        cmd.Parameters.Add("@paginacao", SqlDbType.Int).Value = paginacao;

                        cmd.Connection = conn;

                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                Veiculo veiculo = new Veiculo();
                                // Veículos uses its own column names: codVeículo goes into
                                // codInterno and the Veículo name goes into modelo.
                                veiculo.codInterno = Convert.ToInt32(Funcoes.DbNull(dr, "codVeículo"));
                                veiculo.modelo = Convert.ToString(Funcoes.DbNull(dr, "Veículo"));
                                veiculo.placa = Convert.ToString(Funcoes.DbNull(dr, "placa"));

                                veiculos.Add(veiculo);
                            }
                        }
                    }
                }
                return veiculos;
            }
            catch (Exception ex)
            {
                Handlers.LogHandler.WriteErrorLog(nameof(listarVeiculosPosVenda), $"{ex.Message}", "Veiculos");
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Bundles the three option lists that listarInformacoesCadastro loads in one call.
        /// </summary>
        public struct InformacoesCadastro
        {
            public List<EntidadeVeiculo> tipoVeiculo;
            public List<EntidadeVeiculo> bloqueioVeiculo;
            public List<ServicosAdicionais> servicosAdicionais;

            public InformacoesCadastro(List<EntidadeVeiculo> tipoVeiculo, List<EntidadeVeiculo> bloqueioVeiculo, List<ServicosAdicionais> servicosAdicionais)
            {
                this.tipoVeiculo = tipoVeiculo;
                this.bloqueioVeiculo = bloqueioVeiculo;
                this.servicosAdicionais = servicosAdicionais;
            }
            
        }

        /// <summary>
        /// One DadosEntidades row together with the unit's minimum and default values and its plate
        /// requirement, as filled by listarEntidadeVeiculos.
        /// </summary>
        public struct EntidadeVeiculo
        {
            public int codEntidade;
            public int codInterno;
            public string codigo;
            public string descreve;
            public decimal valorPadrao;
            public decimal valorMinimo;
            public bool exigePlaca;
        }

        /// <summary>
        /// Carries one extra service linked to a vehicle, with its price and insurer plan.
        /// </summary>
        public struct VeiculoServicosAdicionais
        {
            public string descricao;
            public int codInterno;
            public int planilha;
            public int codVeiculoOrc;
            public int codServico;
            public double valorServico;
            public ServicosAdicionais.SeguradoraPlano seguradoraPlano;

        }

        /// <summary>
        /// Returns the DadosEntidades rows of one CodEntidade, ordered by Descreve. Each is joined
        /// to the minimum value, default value and plate requirement that GRVeículosValorMínimo
        /// holds for that type in the given unit. Without such a row, ISNULL makes the three values
        /// come back as 0, 0 and false.
        /// </summary>
        public List<EntidadeVeiculo> listarEntidadeVeiculos(int codEntidade, int codUnidade = 0)
        {
            try
            {
                List<EntidadeVeiculo> entidades = new List<EntidadeVeiculo>();
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        // The unit condition sits in the ON clause rather than in WHERE. Entries
                        // without a value row for the unit are therefore kept with zero values
                        // instead of being dropped.
                        string comando = $@"
                                    SELECT
                                        DE.CodEntidade,
                                        DE.Codigo,
                                        DE.Descreve,
                                        DE.CodInterno,
	                                    ISNULL(GRV.ValorMínimo, 0) AS ValorMinimo,
	                                    ISNULL(GRV.ValorPadrão, 0) AS ValorPadrao,
	                                    ISNULL(GRV.ExigePlaca, 0) AS ExigePlaca 
                                    FROM DadosEntidades DE
                                    LEFT JOIN GRVeículosValorMínimo GRV ON DE.CodInterno = GRV.TipoVeículo AND GRV.Unidade = @codUnidade
                                    WHERE CodEntidade = @codEntidade 
                                    ORDER BY Descreve";

                        cmd.CommandText = comando;
                        cmd.Parameters.Add("@codEntidade", SqlDbType.Int).Value = codEntidade;
                        cmd.Parameters.Add("@codUnidade", SqlDbType.Int).Value = codUnidade;

                        cmd.Connection = conn;

                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                // Declared without new, so C# definite assignment requires every
                                // field to be set below before the add. A field added to
                                // EntidadeVeiculo must be assigned here as well, or the code stops
                                // compiling.
                                EntidadeVeiculo entidade;
                                entidade.codEntidade = Convert.ToInt32(Funcoes.DbNull(dr, "CodEntidade"));
                                entidade.codigo = Convert.ToString(Funcoes.DbNull(dr, "Codigo"));
                                entidade.codInterno = Convert.ToInt32(Funcoes.DbNull(dr, "CodInterno"));
                                entidade.descreve = Convert.ToString(Funcoes.DbNull(dr, "Descreve"));
                                entidade.valorMinimo = Convert.ToDecimal(Funcoes.DbNull(dr, "ValorMinimo"));
                                entidade.valorPadrao = Convert.ToDecimal(Funcoes.DbNull(dr, "ValorPadrao"));
                                entidade.exigePlaca = Convert.ToBoolean(Funcoes.DbNull(dr, "ExigePlaca"));

                                entidades.Add(entidade);
                            }
                        }
                    }
                }
                return entidades;
            }
            catch (Exception ex)
            {
                Handlers.LogHandler.WriteErrorLog(nameof(listarEntidadeVeiculos), $"{ex.Message}", "Veiculos");
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Checks each vehicle of the quote for another quote whose status is neither A nor C and
        /// that carries the same plate. It returns "Liberado" when none is found, otherwise a fixed
        /// message that does not say which plates clashed.
        /// </summary>
        public string listaVeiculosEmInstalacao(Orcamento orcamento)
        {
            try
            {
                string placas = "Liberado";

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();

                    // Runs one query per vehicle over the shared connection. An empty vehicle list
                    // skips the loop and returns "Liberado".
                    for (int x = 0; x < orcamento.veiculos.Count(); x++)
                    {
                        using (SqlCommand cmd = new SqlCommand())
                        {
                            string comando = "";

                            comando = @"SELECT NumOrçamento, Empresa, Cliente, ClienteNome, Placa, Orçamentos.Planílha as planilha
                                        FROM OrçamentosVeículos
                                        INNER JOIN Orçamentos ON (OrçamentosVeículos.Planílha = Orçamentos.Planílha) 
                                        WHERE Orçamentos.Status NOT IN('A','C') AND Placa= @placa AND Orçamentos.Planílha<> @planilha";

                            cmd.CommandText = comando;

                            // A null plate is sent as an empty string, so it matches only other
                            // quotes whose plate is stored empty.
                            cmd.Parameters.Add("@placa", SqlDbType.NVarChar).Value = orcamento.veiculos[x].placa != null ? orcamento.veiculos[x].placa : "";
                            // Excluding the quote's own planilha keeps its own vehicles from
                            // counting as a conflict.
                            cmd.Parameters.Add("@planilha", SqlDbType.Int).Value = orcamento.planilha;

                            cmd.Connection = conn;

                            using (SqlDataReader dr = cmd.ExecuteReader())
                            {
                                while (dr.Read())
                                {
                                    string placa = Convert.ToString(Funcoes.DbNull(dr, "Placa"));
                                    // A single row is enough to set the message. break leaves only
                                    // this reader, so the outer loop still queries the remaining
                                    // vehicles, though the result can no longer change back.
                                    placas = "Existem veículos com placas que já estão em instalação!";
                                    break;
                                }
                            }
                        }
                    }


                }

                return placas;
            }
            catch (Exception ex)
            {
                Handlers.LogHandler.WriteErrorLog(nameof(listaVeiculosEmInstalacao), $"{ex.Message}", "Veiculos");
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Loads the type list for the unit, the lock list and the unit's extra services in one
        /// call. 289 and 233 are the CodEntidade values that BuscarVeiculosOS joins for
        /// DescreveTipo and DescreveBloqueio. The second call passes no unit, so its join uses
        /// codUnidade 0 and its values come back as 0 unless value rows exist for unit 0.
        /// </summary>
        public InformacoesCadastro listarInformacoesCadastro(int codUnidade)
        {
            return new InformacoesCadastro(
                listarEntidadeVeiculos(289, codUnidade),
                listarEntidadeVeiculos(233),
                new Orcamento().ListaServicosAdicionais(codUnidade));
        }

    }
}
