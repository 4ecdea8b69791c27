/*
 * Creates service orders (OS) and reads them back for a client portal, a mobile route view and an
 * event timeline, all through direct SQL Server queries. GravarOs resolves the billing company,
 * unit and technician, takes the next OS number from a per-unit counter row, inserts the order and
 * writes the counter back, all in one transaction. Only after the commit does it send optional
 * notification emails. The public fields of OrdemServico serve both as the input to GravarOs and
 * as the row shape returned by listarOsC and BuscarOSsCliente. The two portal info methods combine
 * one of those lists with unit configuration flags in an OsResult. The timeline, route and counter
 * helpers are independent entry points that share only the connection string source.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Net.Http;
using WebApiServiceMobile.Handlers;
using System.Reflection;
using FluorineFx;
using WebApiServiceMobile.Models;
using WebApiServiceMobile.Models.V2;
using static WebApiServiceMobile.Models.Portal;
using WebApiServiceMobile;
using Enums = WebApiServiceMobile.Enums;
using static MyApp.AppDefaults;

/// <summary>
/// FluorineFx attribute that exposes the class's public methods as a remoting service.
/// </summary>
[RemotingService()]
public class OrdemServico
{
    /// <summary>
    /// Filled from OSs.CodInterno by the listing methods; GravarOs does not set it.
    /// </summary>
    public int codInterno;
    public int empresa;
    public int codigoUnidade;
    public string status;
    public string tipo;
    public string prioridade;
    /// <summary>
    /// Per-unit OS number; GravarOs overwrites whatever the caller sent with the counter value plus
    /// one and returns it.
    /// </summary>
    public int ordem;
    public int cliente;
    /// <summary>
    /// GravarOs replaces this with DateTime.Now before the insert, and the opening email formats
    /// that same value as dd/MM/yyyy.
    /// </summary>
    public DateTime dataAbertura;
    public DateTime dataFechamento;
    /// <summary>
    /// Only BuscarOSsCliente fills this, from DataEntrega, which GravarOs sets to the current time
    /// plus the unit's forecast hours.
    /// </summary>
    public DateTime dataPrevisaoFechamento;
    public string observacoes;
    /// <summary>
    /// A null, empty or whitespace value is stored as "V" by GravarOs.
    /// </summary>
    public string modalidade;
    public string solicitante;
    public string nomeCliente;
    /// <summary>
    /// For portal-origin saves GravarOs replaces this with the client's default technician, or with
    /// 0 when the unit allows OSs without a technician; a value of 0 or less stores NULL in Técnico
    /// and Getec.
    /// </summary>
    public int tecnico;
    /// <summary>
    /// Fallback for the Getec column, used only when a technician is set and BuscarGetec returns 0
    /// for that technician.
    /// </summary>
    public int geCom;
    public bool osAbertaPortal;
    public string parecerFinal;
    /// <summary>
    /// When true, the post-commit step sends the travel notice, whatever the origin, and the
    /// opening notice is never sent.
    /// </summary>
    public bool avisoViagem;
    public int codEndereco;
    /// <summary>
    /// Stored in Usuário only when GravarOs runs with OrigemAllmanager true; portal saves always
    /// store "PORTAL".
    /// </summary>
    public string usuario;
    /// <summary>
    /// A value above 0 makes GravarOs write descricao and this code to DefeitoSigma and
    /// IDDefeitoSigma; otherwise both columns get NULL.
    /// </summary>
    public int codSigma;
    public string descricao;
    public string token;
    /// <summary>
    /// Adds the client's ListaChaves line to the opening email, but only when that list is not
    /// blank.
    /// </summary>
    public bool enviaListaChave;
    /// <summary>
    /// Null or empty leaves the OrigemOS column out of the INSERT statement entirely.
    /// </summary>
    public string origemOS;
    /// <summary>
    /// Filled only by BuscarOSsCliente, from the Descreve of the entity 334 row whose CodInterno
    /// equals the OS's Etapa.
    /// </summary>
    public string descreveEtapa;

    public OrdemServico()
    {
    }
    public struct OSPortal
    {
        public int cliCodigo;
        public int empCodigo;
        public string osSolicitante;
        public string osObservacoes;
    }
    public struct DadosOSPortal
    {
        public bool naoAbrirOSFatDesativadoEnt198;
        public bool pedeLiberacaoInadimplentesEnt173;
        public int qntDiasInadimplenteEnt173Descreve;
        public bool portalExibeMensagem;
        public string portalMensagem;
        public List<OrdemServico> arrOSs;
    }
    /// <summary>
    /// Result of BuscaInformacoesOS and BuscarInformacoesOS: the OS list plus the unit flags the
    /// portal needs before it allows a new OS.
    /// </summary>
    public struct OsResult
    {
        public List<OrdemServico> listaOS;
        public bool portalExibeMensagem;
        public string portalMensagem;
        /// <summary>
        /// True only when the unit limits OS opening and the client already has an OS opened
        /// through the portal.
        /// </summary>
        public bool bloqueiaAberturaLimite;
        public bool abrirOsSemFaturamento;
        public bool exibirOsFechadas;
    }
    /// <summary>
    /// Portal entry point: saves with OrigemAllmanager false and reports true; any failure
    /// propagates instead of returning false.
    /// </summary>
    public static bool GravarOs(OrdemServico objPortalOrdemServico)
    {
        try
        {
            GravarOs(objPortalOrdemServico, false);

            return true;
        }
        catch (Exception ex)
        {
            // Rethrows the wrapped exception produced by the overload unchanged.
            throw;
        }
    }

    /// <summary>
    /// Returns the new OS number. When OrigemAllmanager is false, the company, technician and user
    /// are forced from portal configuration; when true, the caller's empresa, tecnico and usuario
    /// are kept. The counter read, the insert and the counter write share one transaction. An
    /// exception before the commit leaves that transaction uncommitted, and disposing the
    /// connection rolls it back.
    /// </summary>
    public static int GravarOs(OrdemServico objPortalOrdemServico, bool OrigemAllmanager)
    {
        try
        {
            int unidadeOs = 0;
            using (SqlConnection sqlCon = new SqlConnection(Funcoes.ConnString(false)))
            {
                sqlCon.Open();
                // Takes no connection or transaction argument, so this planilha code is obtained
                // outside the transaction opened on the next line.
                int codPlanilha = Funcoes.addPlanilha();
                // The transaction spans the counter lock, the INSERT and the counter write-back,
                // so those steps commit or roll back together.
                SqlTransaction transaction = sqlCon.BeginTransaction(IsolationLevel.ReadCommitted);
                using (SqlCommand cmd = new SqlCommand("", sqlCon, transaction))
                {
                    // Company resolution runs first because the unit used for the counter is
                    // derived from the resolved empresa.
                    if (!OrigemAllmanager)
                    {
                        // Two lookups: the client's Unidade, then that unit's portal config; a
                        // NULL setting becomes '0' and converts to false.
                        bool ComPor_EmpresaPadraoOS = Convert.ToBoolean(Funcoes.Pesquisa("TOP 1 ISNULL(ComPor_EmpresaPadraoOS,'0')", "ConfiguracoesPortal", "Uni_Codigo = " + Convert.ToInt32(Funcoes.Pesquisa("Unidade", "Clientes", "CodCliente = " + objPortalOrdemServico.cliente, false)), false));

                        if (ComPor_EmpresaPadraoOS)
                        {
                            objPortalOrdemServico.validaEmpresaPadraoOS();
                        }
                        else
                        {
                            // When the unit does not force its default company, the default is
                            // still applied if the caller sent company 0 or the client's
                            // FaturaLote flag is false. Only a FaturaLote client with an explicit
                            // company keeps its own.
                            bool pedeEmp = Convert.ToBoolean(Funcoes.Pesquisa("FaturaLote", "Clientes", "CodCliente = " + objPortalOrdemServico.cliente, false));
                            if (objPortalOrdemServico.empresa == 0 || pedeEmp == false)
                            {
                                objPortalOrdemServico.validaEmpresaPadraoOS();
                            }
                        }

                    }

                    // Uses the empresa after the default may have replaced it, so the counter row
                    // and the forecast both belong to the final company's unit.
                    unidadeOs = Funcoes.RetornaCodUnidade(objPortalOrdemServico.empresa);

                    int codigoOs;
                    // A no-op UPDATE that takes a write lock on the counter row, held until the
                    // commit. A concurrent save for the same unit blocks here instead of reading
                    // the same number.
                    cmd.CommandText = "UPDATE DadosEntidades SET Codigo=Codigo WHERE CodEntidade=51 AND Unidade=" + unidadeOs;
                    cmd.ExecuteNonQuery();
                    var proxCodigoOs = Funcoes.Pesquisa("Codigo", "DadosEntidades", $"CodEntidade=51 AND Unidade={unidadeOs}", sqlCon, transaction);
                    // A NULL counter becomes "0", so the first OS of a unit is 1. A stored Codigo
                    // of 41 gives OS 42.
                    codigoOs = Convert.ToInt32(Funcoes.Nz(proxCodigoOs, "0")) + 1;
                    objPortalOrdemServico.ordem = codigoOs;

                    // Both fragments are empty or both add OrigemOS, so the column list and the
                    // VALUES list stay aligned.
                    var origemOS = string.IsNullOrEmpty(objPortalOrdemServico.origemOS) ? "" : ", OrigemOS";
                    var origemOSValues = string.IsNullOrEmpty(objPortalOrdemServico.origemOS) ? "" : ", @OrigemOS";


                    //inserindo uma nova OS
                    cmd.CommandText = $"INSERT INTO OSs(Empresa, Status, Tipo, Prioridade, Ordem, Cliente, DataAbertura, Observações, Modalidade, Solicitante, Planílha, Técnico, Usuário, DataEntrega, ValorCREA, CodEndereço, DefeitoSigma, IDDefeitoSigma, Getec {origemOS}) " +
                                      $"VALUES(@Empresa, @Status, @Tipo, @Prioridade, @Ordem, @Cliente, @DataAbertura, @Observações, @Modalidade, @Solicitante, @Planílha, @Técnico, @Usuário,@DataEntrega, @ValorCREA, @codEndereco, @defeito, @idDefeito, @Getec {origemOSValues}) ";
                    cmd.Parameters.Add("@Empresa", SqlDbType.Int).Value = objPortalOrdemServico.empresa;
                    cmd.Parameters.Add("@Status", SqlDbType.NVarChar).Value = objPortalOrdemServico.status;
                    cmd.Parameters.Add("@Tipo", SqlDbType.Char).Value = objPortalOrdemServico.tipo;
                    cmd.Parameters.Add("@Prioridade", SqlDbType.NVarChar).Value = objPortalOrdemServico.prioridade;
                    cmd.Parameters.Add("@Ordem", SqlDbType.Int).Value = objPortalOrdemServico.ordem;
                    cmd.Parameters.Add("@Cliente", SqlDbType.Int).Value = objPortalOrdemServico.cliente;
                    objPortalOrdemServico.dataAbertura = DateTime.Now;
                    cmd.Parameters.Add("@DataAbertura", SqlDbType.DateTime).Value = objPortalOrdemServico.dataAbertura;
                    cmd.Parameters.Add("@Observações", SqlDbType.NVarChar).Value = objPortalOrdemServico.observacoes;
                    // Blank modality falls back to "V".
                    cmd.Parameters.Add("@Modalidade", SqlDbType.NVarChar).Value = string.IsNullOrWhiteSpace(objPortalOrdemServico.modalidade) ? "V" : objPortalOrdemServico.modalidade;
                    cmd.Parameters.Add("@Solicitante", SqlDbType.NVarChar).Value = objPortalOrdemServico.solicitante;
                    cmd.Parameters.Add("@Planílha", SqlDbType.Int).Value = codPlanilha;
                    cmd.Parameters.Add("@codEndereco", SqlDbType.Int).Value = objPortalOrdemServico.codEndereco;
                    cmd.Parameters.Add("@OrigemOS", SqlDbType.NVarChar).Value = objPortalOrdemServico.origemOS ?? "";

                    // Portal saves never use a technician sent by the caller: the value comes from
                    // the unit setting and the client record.
                    if (!OrigemAllmanager)
                    {
                        // ComPor_OsSemTecnico false means the client's default Técnico is used
                        // (ISNULL gives 0 when none is set). True means the OS is always saved
                        // without a technician.
                        if (!Convert.ToBoolean(Funcoes.Pesquisa("ComPor_OsSemTecnico", "ConfiguracoesPortal", "Uni_Codigo = " + unidadeOs, false)))
                        {
                            var varTecnico = Funcoes.Pesquisa("ISNULL(Técnico, 0)", "Clientes", $"CodCliente={objPortalOrdemServico.cliente}", false);
                            objPortalOrdemServico.tecnico = Convert.ToInt32(varTecnico);
                        }
                        else
                        {
                            objPortalOrdemServico.tecnico = 0;
                        }
                    }

                    // The technician and Getec parameters are added only in these branches, so
                    // every path must add both or the INSERT fails.
                    if (objPortalOrdemServico.tecnico > 0)
                    {
                        cmd.Parameters.Add("@Técnico", SqlDbType.Int).Value = objPortalOrdemServico.tecnico;
                        // A Getec found for the technician wins; 0 falls back to the geCom sent by
                        // the caller.
                        int getec = BuscarGetec(objPortalOrdemServico.tecnico);
                        if (getec > 0)
                            cmd.Parameters.Add("@Getec", SqlDbType.Int).Value = getec;
                        else
                            cmd.Parameters.Add("@Getec", SqlDbType.Int).Value = objPortalOrdemServico.geCom;
                    }
                    else
                    {
                        cmd.Parameters.Add("@Técnico", SqlDbType.Int).Value = DBNull.Value;
                        cmd.Parameters.Add("@Getec", SqlDbType.Int).Value = DBNull.Value;
                    }

                    // Portal saves are always attributed to the fixed user "PORTAL".
                    cmd.Parameters.Add("@Usuário", SqlDbType.NVarChar).Value = OrigemAllmanager ? objPortalOrdemServico.usuario : "PORTAL";
                    // Forecast hours are read inside the same transaction. For example, 48 hours
                    // gives a DataEntrega 48 hours after the current time.
                    cmd.Parameters.Add("@DataEntrega", SqlDbType.DateTime).Value = DateTime.Now.AddHours(RetornaTempoPrevisaoAtendimento(unidadeOs, sqlCon, transaction));
                    cmd.Parameters.Add("@ValorCREA", SqlDbType.Money).Value = 0;
                    // Defect fields are written only for a positive codSigma, with AddWithValue
                    // inferring the types from descricao and the int code.
                    if (objPortalOrdemServico.codSigma > 0)
                    {
                        cmd.Parameters.AddWithValue("@defeito", objPortalOrdemServico.descricao);
                        cmd.Parameters.AddWithValue("@idDefeito", objPortalOrdemServico.codSigma);
                    }
                    else
                    {
                        cmd.Parameters.Add("@defeito", SqlDbType.NVarChar).Value = DBNull.Value;
                        cmd.Parameters.Add("@idDefeito", SqlDbType.Int).Value = DBNull.Value;
                    }
                    cmd.ExecuteNonQuery();

                    // Stores the number just used as the new counter value. A concurrent save
                    // waiting at the locked UPDATE then reads 42 and produces 43.
                    cmd.CommandText = "UPDATE DadosEntidades Set Codigo=" + objPortalOrdemServico.ordem + " WHERE CodEntidade=51 AND Unidade=" + unidadeOs;
                    cmd.ExecuteNonQuery();

                }
                // The commit happens before any email, so mail failures can no longer undo the
                // saved OS.
                transaction.Commit();
                // Notification errors are swallowed by the empty catch below, so the method still
                // returns the committed OS number.
                try
                {


                    // Travel notices depend only on the unit setting, for both origins; opening
                    // notices are limited to portal origin.
                    if (objPortalOrdemServico.avisoViagem)
                    {
                        if (Convert.ToBoolean(Funcoes.Pesquisa("ConPor_EnviaEmailViagem", "ConfiguracoesPortal", "Uni_Codigo = " + unidadeOs, false)))
                        {
                            String email = Funcoes.Pesquisa("ConPor_EmailViagem", "ConfiguracoesPortal", "Uni_Codigo = " + unidadeOs, false).ToString();
                            String emailMensagem = "Cliente: " + objPortalOrdemServico.cliente + "<br>OS:" + objPortalOrdemServico.ordem;
                            if (Convert.ToBoolean(Funcoes.Pesquisa("ConPor_ExibeChavesAvisoViagem", "ConfiguracoesPortal", "Uni_Codigo = " + unidadeOs, false)))
                            {
                                // STUFF with FOR XML PATH joins the client's keys into one string
                                // and drops the leading comma. Keys (12,A) and (15,B) give
                                // "[12-A],[15-B]", and no keys gives ''.
                                emailMensagem += "<br>Chaves [chave-partição]: " + Funcoes.Pesquisa(@"SELECT ISNULL(STUFF((SELECT ','+'['+Chave+'-'+Partição+']' 
                                                    FROM Chaves
                                                        WHERE CodCliente = " + objPortalOrdemServico.cliente + @"
                                                        FOR XML PATH(''))
                                                        , 1, 1, ''),'')");


                            }
                            // A null observacoes throws here; the empty catch then swallows it,
                            // and no email is sent.
                            emailMensagem += "<br>" + objPortalOrdemServico.observacoes.Replace("\r\n", "<br>");

                            Email.EnviarEmailPortal(unidadeOs, email, "Aviso de Viagem - Portal Service", emailMensagem, "", Enums.AlteraTipoEmailPortal.DEFAULT);
                        }
                    }
                    else
                    {
                        if (!OrigemAllmanager)
                        {
                            if (Convert.ToBoolean(Funcoes.Pesquisa("ConPor_EnviarAvisoAberturaOs", "ConfiguracoesPortal", "Uni_Codigo = " + unidadeOs, false)))
                            {
                                String email = Funcoes.Pesquisa("ConPor_EmailOs", "ConfiguracoesPortal", "Uni_Codigo = " + unidadeOs, false).ToString();
                                // Read even when enviaListaChave is false; the message only
                                // includes it when that flag is set and the list is not blank.
                                var listaChaves = Funcoes.Pesquisa("ListaChaves", "Clientes", "CodCliente = " + objPortalOrdemServico.cliente, false).ToString();
                                // HTML body built from separate client lookups for Nome and
                                // Fantasia plus the saved OS data. Line breaks in the observations
                                // become <br>.
                                String emailMensagem = $@"Cliente: {objPortalOrdemServico.cliente}-{Funcoes.Pesquisa("Nome", "Clientes", "CodCliente = " + objPortalOrdemServico.cliente, false)} 
                                                <br>Apelido/Fantasia: {Funcoes.Pesquisa("Fantasia", "Clientes", "CodCliente = " + objPortalOrdemServico.cliente, false)}
                                                <br>OS: {objPortalOrdemServico.ordem}
                                                <br>Data Abertura: {objPortalOrdemServico.dataAbertura.ToString("dd/MM/yyyy")}
                                                <br>Solicitante: {objPortalOrdemServico.solicitante}
                                                {(objPortalOrdemServico.enviaListaChave ? (!string.IsNullOrWhiteSpace(listaChaves) ? $"<br>Chaves: {listaChaves}" : "") : "")}
                                                <br>{objPortalOrdemServico.observacoes.Replace("\r\n", "<br>")} <br><br>";

                                Email.EnviarEmailPortal(unidadeOs, email, "Abertura de OS - Portal Service", emailMensagem, "", Enums.AlteraTipoEmailPortal.ABERTURA_OS);
                            }
                        }

                    }
                }
                catch { }
                finally
                {
                    if (sqlCon != null)
                    { sqlCon.Dispose(); }

                }
            }
            // Returns the number assigned at the counter step, which is also left in the object's
            // ordem field.
            return objPortalOrdemServico.ordem;

        }
        catch (Exception ex)
        {
            // Any failure, including the wrapped exception from RetornaTempoPrevisaoAtendimento's
            // fallback, is rethrown as a plain Exception whose message joins the original message
            // and Source.
            throw new Exception(ex.Message + "-" + ex.Source);

        }
    }

    /// <summary>
    /// Looks up Gecom in Clientes using the technician code as CodCliente; a NULL becomes 0.
    /// </summary>
    public static int BuscarGetec(int codTecnico)
    {
        var varGecom = Funcoes.Pesquisa("ISNULL(Gecom,0)", "Clientes", $"CodCliente={codTecnico}", false);
        return Convert.ToInt32(varGecom);
    }

    /// <summary>
    /// One entry of an OS timeline; BuscarNotificacoes and BuscarAtendimentos produce the same
    /// shape so the two lists can be shown together.
    /// </summary>
    public struct OsEventoTimeline
    {
        public int codigoTecnico;
        public string usuario;
        /// <summary>
        /// Text in the "yyyy/MM/dd HH:mm:ss" format, not a DateTime.
        /// </summary>
        public string data;
        public string horaInicio;
        public string horaFinal;
        /// <summary>
        /// Set only by BuscarAtendimentos; notification entries keep 0.
        /// </summary>
        public int minutosAtendimento;
        public string observacao;
        public string tipo;
    }

    /// <summary>
    /// Builds the event history of one OS, identified by its Planílha code, newest first. Each
    /// entry's usuario and observacao describe who did what.
    /// </summary>
    public static List<OsEventoTimeline> BuscarNotificacoes(int planilhaOs)
    {
        try
        {
            LogHandler.WriteAlertLog(MethodBase.GetCurrentMethod().Name, MethodBase.GetCurrentMethod().DeclaringType.Name);
            List<OsEventoTimeline> eventoTimelines = new List<OsEventoTimeline>();

            using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    con.Open();

                    // The CTE unions OS record events (open, close, reopen, invoice), which carry
                    // technician 0 and type 'registro', with technician notifications typed
                    // 'evento'. Three notification types are translated into phrases, and any
                    // other type passes through unchanged. The close time joins the date part
                    // (style 101) and the time part (style 108) into one datetime. The filter and
                    // sort are applied to the whole union.
                    string sqlText = @"
                        WITH Notificacoes As (
                            SELECT
                                0 CodTecnico, 
                                DataAbertura Data,
                                'abriu a OS' Evento,
                                Usuário,
                                Planílha PlanílhaOS,
                                'registro' Tipo
                            FROM OSs
                            UNION ALL
                            SELECT
                                0 CodTecnico, 
                                CONVERT(datetime, CONVERT(varchar, DataFechamento, 101) + ' ' + CONVERT(varchar, HoraFechamento, 108)) as Data,
                                'fechou a OS' Evento,
                                UsuárioFechamento Usuário,
                                Planílha PlanílhaOS,
                                'registro' Tipo
                            FROM OSs 
                            WHERE DataFechamento IS NOT NULL 
                            UNION ALL
                            SELECT
                                0 CodTecnico, 
                                DataReabertura as Data,
                                'reabriu a OS' Evento,
                                UsuárioReabertura Usuário,
                                Planílha PlanílhaOS,
                                'registro' Tipo
                            FROM OSs
                            WHERE DataReabertura IS NOT NULL
                            UNION ALL
                            SELECT
                                0 CodTecnico, 
                                DataFaturamento as Data,
                                'faturou a OS' Evento,
                                '' Usuário,
                                Planílha PlanílhaOS,
                                'registro' Tipo
                            FROM OSs
                            WHERE DataFaturamento IS NOT NULL
                            UNION ALL
                            SELECT 
  		                        Técnico CodTecnico,
  		                        Data,
                                CASE TipoNotificação
                                    WHEN 'Em Deslocamento' THEN 'iniciou deslocamento'
                                    WHEN 'No Local' THEN 'chegou no local de atendimento'
                                    WHEN 'Encerrada' THEN 'encerrou atendimento'
                                    ELSE TipoNotificação
                                END as Evento,
  		                        '' Usuário,
                                PlanílhaOS,
                                'evento' Tipo
	                        FROM OSNotificações 
                        )
                        SELECT *
                        FROM Notificacoes
                        WHERE PlanílhaOS = @PlanilhaOS
                        ORDER BY Data DESC
                    ";

                    cmd.CommandText = sqlText;
                    cmd.Parameters.AddWithValue("@PlanilhaOS", planilhaOs);
                    cmd.Connection = con;

                    using (DataTable tabelaNotificacao = new DataTable())
                    {
                        // Loading into a DataTable reads every row before mapping.
                        tabelaNotificacao.Load(cmd.ExecuteReader());

                        foreach (DataRow row in tabelaNotificacao.Rows)
                        {
                            // horaInicio and horaFinal both come from the same Data value, so a
                            // notification always shows equal start and end times. A NULL Data
                            // falls back to the current time.
                            OsEventoTimeline eventoTimeline = new OsEventoTimeline
                            {
                                tipo = DefaultString(row["Tipo"], "evento"),
                                codigoTecnico = DefaultInt(row["CodTecnico"]),
                                usuario = DefaultString(row["Usuário"], string.Empty),
                                data = DefaultDateTime(row["Data"], DateTime.Now).ToString("yyyy/MM/dd HH:mm:ss"),
                                horaInicio = DefaultDateTime(row["Data"], DateTime.Now).ToString("HH:mm:ss"),
                                horaFinal = DefaultDateTime(row["Data"], DateTime.Now).ToString("HH:mm:ss"),
                                observacao = DefaultString(row["Evento"], "Não informado")
                            };
                            eventoTimelines.Add(eventoTimeline);
                        }
                    }
                }
            }

            return eventoTimelines;
        }
        catch (Exception ex)
        {
            LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
            throw ex;
        }
    }
    /// <summary>
    /// Returns the attendances of one OS, by Planílha code, newest first. Each entry carries start
    /// and end times and the duration in minutes; usuario is left null.
    /// </summary>
    public static List<OsEventoTimeline> BuscarAtendimentos(int planilhaOs)
    {
        try
        {
            LogHandler.WriteAlertLog(MethodBase.GetCurrentMethod().Name, MethodBase.GetCurrentMethod().DeclaringType.Name);
            List<OsEventoTimeline> eventoTimelines = new List<OsEventoTimeline>();

            using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    con.Open();

                    // Rows with TipoAtendimento 'D' are left out, and a NULL type counts as 'A',
                    // so it is kept. The duration is DATEDIFF in minutes: 08:15 to 09:45 gives 90.
                    // The Data column joins the attendance date with its end time.
                    string sqlText = @"
                       SELECT 
		                    Técnico CodTecnico,
		                    Convert(DATETIME, Convert(varchar, Data, 101) + ' ' + Convert(varchar, HoraFinal, 108)) as Data,
		                    HoraInicial,
		                    HoraFinal,
		                    DATEDIFF(MINUTE, HoraInicial, HoraFinal) MinutosAtendimento,
		                    Observações,
                            'atendimento' Tipo
	                    FROM OSAtendimentos
                        WHERE Planílha = @PlanilhaOS And ISNULL(TipoAtendimento, 'A') <> 'D'
                        ORDER BY Data + HoraInicial DESC
                    ";

                    cmd.CommandText = sqlText;
                    cmd.Parameters.AddWithValue("@PlanilhaOS", planilhaOs);
                    cmd.Connection = con;

                    using (DataTable tabelaNotificacao = new DataTable())
                    {
                        tabelaNotificacao.Load(cmd.ExecuteReader());

                        foreach (DataRow row in tabelaNotificacao.Rows)
                        {
                            // Unlike notifications, start and end come from separate columns. An
                            // observation that is NULL becomes "Não informada".
                            OsEventoTimeline eventoTimeline = new OsEventoTimeline
                            {
                                tipo = DefaultString(row["Tipo"], "evento"),
                                codigoTecnico = DefaultInt(row["CodTecnico"]),
                                data = DefaultDateTime(row["Data"], DateTime.Now).ToString("yyyy/MM/dd HH:mm:ss"),
                                horaInicio = DefaultDateTime(row["HoraInicial"], DateTime.Now).ToString("HH:mm:ss"),
                                horaFinal = DefaultDateTime(row["HoraFinal"], DateTime.Now).ToString("HH:mm:ss"),
                                minutosAtendimento = DefaultInt(row["MinutosAtendimento"]),
                                observacao = DefaultString(row["Observações"], "Não informada")
                            };
                            eventoTimelines.Add(eventoTimeline);
                        }
                    }
                }
            }

            return eventoTimelines;
        }
        catch (Exception ex)
        {
            LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
            throw ex;
        }
    }


    /// <summary>
    /// Needs cliente to be set. Reads the client's unit, then that unit's default OS company, and
    /// changes empresa only when that default is above 0, so a unit without a default keeps the
    /// current company.
    /// </summary>
    public void validaEmpresaPadraoOS()
    {
        int empresaPadraoOS = Convert.ToInt32(Funcoes.Pesquisa("TOP 1 ISNULL(ComPor_OSEmpresaPadrao,'0')", "ConfiguracoesPortal", "Uni_Codigo = " + Convert.ToInt32(Funcoes.Pesquisa("Unidade", "Clientes", "CodCliente = " + cliente, false)), false));
        if (empresaPadraoOS > 0)
        {
            empresa = empresaPadraoOS;
        }
    }
    /// <summary>
    /// Portal listing of a client's OSs, newest first, with optional bounds on DataAbertura. The
    /// last attendance note and the client name are fetched with one extra lookup per row.
    /// </summary>
    public static List<OrdemServico> listarOsC(int codCliente, bool portal, DateTime? dataInicial = null, DateTime? dataFinal = null)
    {
        try
        {
            List<OrdemServico> lstOS = new List<OrdemServico>();
            using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
            {
                con.Open();
                using (SqlCommand cmd = new SqlCommand("", con))
                {

                    // Open OSs ('A') are always listed. 'B' and 'F' are added only for portal
                    // calls whose unit has ConPor_ExibirOsFechadas set.
                    string status = "'A'";

                    // The unit is found through a subquery on the client; a client without a unit
                    // maps to unit 0.
                    if (portal && Convert.ToBoolean(Funcoes.Pesquisa("ConPor_ExibirOsFechadas", "ConfiguracoesPortal", "Uni_Codigo = (SELECT ISNULL(Unidade,0) FROM Clientes WHERE CodCliente = " + codCliente + ")", false)))
                        status += ",'B', 'F'";

                    // The IN list is built only from the fixed literals above. Each date clause is
                    // added only when its bound has a value.
                    cmd.CommandText = $@"SELECT * 
                                            FROM OSs 
                                            WHERE Cliente = @codCliente 
                                            AND Status IN ({status})
                                            {(dataInicial.HasValue ? "AND DataAbertura >= @dataInicial" : "")}
                                            {(dataFinal.HasValue ? "AND DataAbertura <= @dataFinal" : "")}
                                            ORDER BY DataAbertura DESC";

                    cmd.Parameters.AddWithValue("@codCliente", codCliente);
                    // Both date parameters are always added, even when their clause is absent from
                    // the text. The true/false argument marks the start bound and the end bound.
                    cmd.Parameters.AddWithValue("@dataInicial", Funcoes.truncarData(dataInicial, true));
                    cmd.Parameters.AddWithValue("@dataFinal", Funcoes.truncarData(dataFinal, false));

                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            OrdemServico objOs = new OrdemServico();
                            objOs.codInterno = Convert.ToInt32(dr["CodInterno"]);
                            objOs.empresa = Convert.ToInt32(Funcoes.DbNull(dr, "Empresa"));
                            objOs.status = dr["Status"].ToString();
                            objOs.tipo = Funcoes.DbNull(dr, "Tipo").ToString();
                            objOs.prioridade = dr["Prioridade"].ToString();
                            objOs.ordem = Convert.ToInt32(Funcoes.DbNull(dr, "Ordem"));
                            objOs.cliente = Convert.ToInt32(Funcoes.DbNull(dr, "Cliente"));
                            objOs.dataAbertura = Convert.ToDateTime(Funcoes.DbNull(dr, "DataAbertura"));
                            objOs.dataFechamento = Convert.ToDateTime(Funcoes.DbNull(dr, "DataFechamento"));
                            objOs.observacoes = dr["Observações"].ToString();
                            objOs.modalidade = dr["Modalidade"].ToString();
                            objOs.solicitante = dr["Solicitante"].ToString();
                            // Parecer final is the Observações of the attendance with the highest
                            // CodInterno for this OS's planilha; with no attendance it is "".
                            objOs.parecerFinal = Convert.ToString(Funcoes.Nz(Funcoes.Pesquisa("Observações", "OSAtendimentos", "Planílha = " + DefaultInt(dr["Planílha"]) + " ORDER BY CodInterno DESC", false), ""));
                            objOs.nomeCliente = Funcoes.Nz(Funcoes.Pesquisa("Nome", "Clientes", "CodCliente=" + objOs.cliente, false), "").ToString();
                            // A NULL CodEndereço maps to address code 0.
                            objOs.codEndereco = Convert.ToInt32(Funcoes.DbNull(dr, "CodEndereço") ?? 0);
                            lstOS.Add(objOs);
                        }
                    }

                }
            }
            return lstOS;
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message + "-" + ex.Source);

        }
    }
    /// <summary>
    /// Situation-based listing with the client name, last attendance note and stage description
    /// computed in the same query rather than per row.
    /// </summary>
    public static List<OrdemServico> BuscarOSsCliente(int codCliente, bool exibirOsFechadas, string situacao, DateTime? dataInicial = null, DateTime? dataFinal = null)
    {
        try
        {
            List<OrdemServico> lstOS = new List<OrdemServico>();
            // A null situacao throws here, and the catch below wraps it.
            situacao = situacao.ToLower();
            // "todas" lists A, B and F, "em aberto" lists only A, and any other text lists the
            // closed states B and F.
            string status = situacao.Equals("todas") ? "'A', 'B', 'F'" : situacao.Equals("em aberto") ? "'A'" : "'B', 'F'";
            using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
            {
                con.Open();
                using (SqlCommand cmd = new SqlCommand("", con))
                {
                    // When the unit hides closed OSs, the situation choice is overridden and only
                    // open OSs are returned, even for a request for closed ones.
                    if (!exibirOsFechadas)
                        status = "'A'";

                    // Each subquery returns NULL when nothing matches; ToString then turns that
                    // DBNull into "".
                    cmd.CommandText = $@"
                        SELECT 
                            oss.*,
		                    (select nome from clientes c where c.CodCliente = OSs.Cliente) NomeCliente,
		                    (select Top 1 osa.observações from OSAtendimentos osa where osa.Planílha = OSs.Planílha ORDER BY osa.CodInterno DESC) ParecerFinal,
                            (select Top 1 Descreve from DadosEntidades de where de.CodEntidade = 334 and OSs.Etapa = de.CodInterno) DescreveEtapa
                        FROM OSs 
                        WHERE Cliente = @CodCliente 
                        AND Status IN ({status})
                            {(dataInicial.HasValue ? "AND DataAbertura >= @DataInicial" : "")}
                            {(dataFinal.HasValue ? "AND DataAbertura <= @DataFinal" : "")}
                        ORDER BY DataAbertura DESC";

                    cmd.Parameters.AddWithValue("@CodCliente", codCliente);
                    cmd.Parameters.AddWithValue("@DataInicial", Funcoes.truncarData(dataInicial, true));
                    cmd.Parameters.AddWithValue("@DataFinal", Funcoes.truncarData(dataFinal, false));

                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            OrdemServico objOs = new OrdemServico();
                            objOs.codInterno = Convert.ToInt32(dr["CodInterno"]);
                            objOs.empresa = Convert.ToInt32(Funcoes.DbNull(dr, "Empresa"));
                            objOs.status = dr["Status"].ToString();
                            objOs.tipo = Funcoes.DbNull(dr, "Tipo").ToString();
                            objOs.prioridade = dr["Prioridade"].ToString();
                            objOs.ordem = Convert.ToInt32(Funcoes.DbNull(dr, "Ordem"));
                            objOs.cliente = Convert.ToInt32(Funcoes.DbNull(dr, "Cliente"));
                            objOs.dataAbertura = Convert.ToDateTime(Funcoes.DbNull(dr, "DataAbertura"));
                            objOs.dataFechamento = Convert.ToDateTime(Funcoes.DbNull(dr, "DataFechamento"));
                            objOs.observacoes = dr["Observações"].ToString();
                            objOs.modalidade = dr["Modalidade"].ToString();
                            objOs.solicitante = dr["Solicitante"].ToString();
                            objOs.parecerFinal = dr["ParecerFinal"].ToString();
                            objOs.token = dr["Token"].ToString();
                            objOs.origemOS = dr["OrigemOS"].ToString();
                            objOs.nomeCliente = dr["NomeCliente"].ToString();
                            objOs.codEndereco = Convert.ToInt32(Funcoes.DbNull(dr, "CodEndereço") ?? 0);
                            objOs.dataPrevisaoFechamento = Convert.ToDateTime(Funcoes.DbNull(dr, "DataEntrega"));
                            objOs.descreveEtapa = dr["DescreveEtapa"].ToString();
                            lstOS.Add(objOs);
                        }
                    }

                }
            }
            return lstOS;
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message + "-" + ex.Source);

        }
    }
    /// <summary>
    /// Lists the OSs assigned to one route, in the route's order, with address, coordinates,
    /// distance and in-service flags for the mobile app.
    /// </summary>
    public static List<WebApiServiceMobile.Models.V2.OSs> BuscaOSsRota(int codigoRota)
    {
        try
        {
            LogHandler.WriteAlertLog(MethodBase.GetCurrentMethod().Name, MethodBase.GetCurrentMethod().DeclaringType.Name);
            // Tecnicos que estão atendendo(Com status diferente de cancelado ou encerrado)
            var listaTecnicos = HorusRoteirizacao.ListaTecnicosAtendimento();
            // The active technician list is loaded once, before the query, and is searched for
            // each row to set osEmAtendimento.
            List<WebApiServiceMobile.Models.V2.OSs> listaOssPorRota = new List<WebApiServiceMobile.Models.V2.OSs>();

            using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
            {
                con.Open();
                using (SqlCommand cmdOssPorRota = new SqlCommand())
                {
                    // When the OS has no address code (NULL or 0), the client's main address and
                    // coordinates are used; otherwise the matching ClientesEndereços row is used.
                    // A manual Ordenacao sorts first; rows without one fall back to their
                    // CodOsRota.
                    cmdOssPorRota.CommandText = @"
                            SELECT 
                                rota.CodOSRota,
                                rota.codRota,
                                rota.priorizada,
                                rota.KmRota,
                                (Case Isnull(OSs.CodEndereço,0) When 0 Then  cli.Endereço Else ce.Endereço End + ', ' +
                                Case Isnull(OSs.CodEndereço,0) When 0 Then  cli.NumCasa Else ce.NumCasa End +', '+
                                Case Isnull(OSs.CodEndereço,0) When 0 Then  cli.Cidade Else ce.Cidade End + ' - '+
                                Case Isnull(OSs.CodEndereço,0) When 0 Then  cli.Estado Else ce.Estado End) as endereco,
                                Case Isnull(OSs.CodEndereço,0) When 0 Then  cli.Longitude Else ce.Longitude End as Longitude,
                                Case Isnull(OSs.CodEndereço,0) When 0 Then  cli.Latitude Else ce.Latitude End as Latitude,
                                cli.Contato1,
                                cli.Nome,
                                cli.CodCliente,
                                OSs.CodInterno,
                                OSs.Ordem,
                                OSs.Técnico,
                                OSs.dataAbertura,
                                OSs.dataEntrega,
                                OSs.Tipo,
                                OSs.Prioridade,
                                OSs.IDDefeitoSigma,
                                OSs.Observações,
                                OSs.Status,
                                OSs.MobileEncerrada,
                                ISNULL(OSs.ObservacoesInternas, '') AS ObservacoesInternas,
                                ISNULL(OSs.DataReabertura, '') AS DataReabertura,
                            ISNULL(OSs.UsuárioReabertura, '') AS UsuárioReabertura,
                            ISNULL(OSs.MotivoReabertura, '') AS MotivoReabertura
                            FROM OSsRotas rota
	                            INNER JOIN OSs ON (OSs.codInterno = rota.codOS)
	                            INNER JOIN Clientes cli ON (OSs.Cliente = cli.CodCliente)
	                            LEFT JOIN ClientesEndereços ce ON (ce.CodInterno = OSs.CodEndereço)
	                            WHERE rota.codRota = @codRota
                                ORDER BY ISNULL(rota.Ordenacao, rota.CodOsRota)";

                    cmdOssPorRota.Connection = con;
                    cmdOssPorRota.Parameters.AddWithValue("@CodRota", codigoRota);
                    using (DataTable tabelaOss = new DataTable())
                    {
                        tabelaOss.Load(cmdOssPorRota.ExecuteReader());

                        foreach (DataRow rowOs in tabelaOss.Rows)
                        {
                            // Ss Que serão retornadas na rota
                            WebApiServiceMobile.Models.V2.OSs os = new WebApiServiceMobile.Models.V2.OSs();
                            // The technician object is created before mapping because its code is
                            // stored in tecnico.codCliente.
                            os.tecnico = new WebApiServiceMobile.Models.V2.Tecnico();

                            // Atribuições
                            os.codInterno = DefaultInt(rowOs["CodInterno"]);
                            os.numOs = DefaultInt(rowOs["Ordem"]);
                            os.tecnico.codCliente = DefaultInt(rowOs["Técnico"]);
                            os.nomeCliente = DefaultString(rowOs["Nome"]);
                            os.dataAbertura = DefaultDateTime(rowOs["dataAbertura"]);
                            os.previsaoFechamento = DefaultDateTime(rowOs["dataEntrega"]);
                            os.operacao = DefaultString(rowOs["Tipo"]);
                            os.prioridade = DefaultString(rowOs["Prioridade"]);
                            // Only "A" and "N" map to Alta and Normal; any other code, including
                            // numbers or empty, becomes "Baixa".
                            os.prioridade = os.prioridade == "A" ? "Alta" : os.prioridade == "N" ? "Normal" : "Baixa"; // Se veio de outra plataforma, pode vir número da prioridade
                            os.defeito = DefaultString(rowOs["IDDefeitoSigma"]);
                            os.observacao = DefaultString(rowOs["Observações"]);
                            os.endereco = DefaultString(rowOs["endereco"]);
                            os.contato = DefaultString(rowOs["Contato1"]);
                            os.latitude = DefaultString(rowOs["Latitude"], "0");
                            os.longitude = DefaultString(rowOs["Longitude"], "0");
                            os.reordenada = DefaultBoolean(rowOs["priorizada"]);
                            // Matches on the OS number (Ordem), not CodInterno. The OS counts as
                            // in service when some technician's last notification is for it and
                            // that notification is not one of the two cancel types.
                            os.osEmAtendimento = listaTecnicos.FindIndex(x => x.ultNotificaOS == os.numOs && x.ultNotificaTipo != "Cancelamento" && x.ultNotificaTipo != "Cancelou Atendimento") > -1;
                            os.status = DefaultString(rowOs["Status"]);
                            os.tipo = DefaultString(rowOs["Tipo"]);
                            // Extra query per row against the route link; only a Status of "A"
                            // marks the OS as served on this route.
                            os.atendidaRoteirizacao = Convert.ToString(Funcoes.Pesquisa("Status", "OSsRotas", "CodOS=" + os.codInterno + "AND codRota=" + codigoRota, false)) == "A";
                            os.observacaoInterna = WebApiServiceMobile.Models.V2.ObservacaoInternaOS.ObterObservacoes(DefaultString(rowOs["ObservacoesInternas"]));
                            // ISNULL(..., '') in the query makes a missing reopening date come
                            // back as the base datetime rather than NULL.
                            os.dataReabertura = Convert.ToDateTime(DefaultDateTime(rowOs["DataReabertura"]));
                            os.usuarioReabertura = Convert.ToString(DefaultString(rowOs["UsuárioReabertura"]));
                            os.motivoReabertura = Convert.ToString(DefaultString(rowOs["MotivoReabertura"]));

                            // The numeric kilometre value and its formatted text both come from
                            // KmRota.
                            os.distancia = new Distancia
                            {
                                distanciaNum = DefaultDecimal(rowOs["KmRota"]),
                                descricao = HorusRoteirizacao.FormataValorDistancia(DefaultDecimal(rowOs["KmRota"])),
                            };

                            listaOssPorRota.Add(os);
                        }
                    }
                }
            }
            return listaOssPorRota;
        }
        catch (Exception ex)
        {
            LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
            throw new Exception(ex.Message + " - " + ex.Source);
        }
    }
    /// <summary>
    /// Portal info for the date-range view: the OS list from listarOsC in portal mode, plus unit
    /// flags. Uses no fields of the instance it is called on.
    /// </summary>
    public OsResult BuscaInformacoesOS(int codigoCliente, int codigoUnidade, DateTime? dataInicial = null, DateTime? dataFinal = null)
    {
        try
        {
            OsResult osResult = new OsResult();


            // Portal mode lets the unit's closed-OS setting widen the status filter.
            var os = listarOsC(codigoCliente, true, dataInicial, dataFinal);
            var config = BuscarConfiguracoesUnidade(codigoUnidade);

            // Computed before the flags because bloqueiaAberturaLimite combines it with the unit
            // limit.
            var possuiOsAbertaPortal = PortalConfig.VerificaPossuiOsAbertaPortal(codigoCliente);
            var limitaOS = config.limitaOs;
            var osEmpPadraoPortal = config.osEmpresaPadrao;

            osResult.listaOS = os;
            osResult.abrirOsSemFaturamento = config.abrirOsSemFaturamento;
            osResult.portalExibeMensagem = config.exibeAvisoAberturaOs;
            osResult.exibirOsFechadas = config.exibirOsFechadas;
            // Overrides the value set a few lines above, so the final flag requires both the unit
            // option and a non-empty default company. A null osEmpresaPadrao throws here.
            osResult.abrirOsSemFaturamento = config.abrirOsSemFaturamento && !osEmpPadraoPortal.Equals(string.Empty); // Obriga preencher o campo somente se o abrir OS para inadimplente estiver marcado e tiver empresa padrão para faturar na OS.
            // Non-short-circuit &, so it is true only when both flags are true.
            osResult.bloqueiaAberturaLimite = limitaOS & possuiOsAbertaPortal;
            // Without the notice flag, portalMensagem stays null.
            if (config.exibeAvisoAberturaOs)
            {
                osResult.portalMensagem = config.avisoAberturaOs;
            }

            return osResult;
        }
        catch (Exception ex)
        {
            throw new Exception("Function: buscaInformacoesOS" + "\nMessage: " + ex.Message + "\nSource: " + ex.Source);

        }
    }
    /// <summary>
    /// Same flags as BuscaInformacoesOS, but the list comes from BuscarOSsCliente, filtered by
    /// situacao. The non-nullable dates mean both date bounds always apply.
    /// </summary>
    public OsResult BuscarInformacoesOS(int codigoCliente, int codigoUnidade, string situacao, DateTime dataInicial, DateTime dataFinal)
    {
        try
        {
            OsResult osResult = new OsResult();

            var config = BuscarConfiguracoesUnidade(codigoUnidade);

            bool possuiOsAbertaPortal = PortalConfig.VerificaPossuiOsAbertaPortal(codigoCliente);
            var limitaOS = config.limitaOs;
            var osEmpPadraoPortal = config.osEmpresaPadrao;

            osResult.abrirOsSemFaturamento = config.abrirOsSemFaturamento;
            osResult.portalExibeMensagem = config.exibeAvisoAberturaOs;
            osResult.exibirOsFechadas = config.exibirOsFechadas;
            osResult.abrirOsSemFaturamento = config.abrirOsSemFaturamento && !osEmpPadraoPortal.Equals(string.Empty); // Obriga preencher o campo somente se o abrir OS para inadimplente estiver marcado e tiver empresa padrão para faturar na OS.
            osResult.bloqueiaAberturaLimite = limitaOS & possuiOsAbertaPortal;

            if (config.exibeAvisoAberturaOs)
                osResult.portalMensagem = config.avisoAberturaOs;

            // The unit's exibirOsFechadas is passed in, so a unit that hides closed OSs returns
            // only open ones whatever situacao asks for.
            osResult.listaOS = BuscarOSsCliente(codigoCliente, config.exibirOsFechadas, situacao, dataInicial, dataFinal);

            return osResult;
        }
        catch (Exception ex)
        {
            throw new Exception("Function: buscaInformacoesOS" + "\nMessage: " + ex.Message + "\nSource: " + ex.Source);

        }
    }
    /// <summary>
    /// Returns the service forecast in whole hours for a unit, using the caller's connection and
    /// transaction so it can run inside GravarOs.
    /// </summary>
    public static int RetornaTempoPrevisaoAtendimento(int unidade, SqlConnection con, SqlTransaction trans)
    {
        try
        {
            using (SqlCommand cmd = new SqlCommand("", con, trans))
            {
                // Reads the 'N' row of entity 53 for the unit. When the entity 315 row's Codigo is
                // 1 the value is used as is; otherwise it is multiplied by 24. A Descreve of 2
                // gives 2 or 48.
                cmd.CommandText = @"SELECT (CASE deConf.Codigo WHEN 1 THEN CONVERT(DECIMAL(18,2), de.Descreve) ELSE (CONVERT(DECIMAL(18,2), de.Descreve) * 24) END) As Tempo From DadosEntidades de
                                    INNER JOIN DadosEntidades deConf ON(deConf.Unidade = de.Unidade AND deConf.CodEntidade = 315)
                                    WHERE de.CodEntidade = 53 AND de.Unidade = @Unidade
                                    AND de.Codigo = 'N' ";
                cmd.Parameters.AddWithValue("@Unidade", unidade);
                // Convert.ToInt32 rounds the decimal to the nearest integer, with halves going to
                // the even number (1.5 gives 2, 2.5 gives 2). A missing row gives a null scalar,
                // which converts to 0.
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }
        catch (Exception ex)
        {
            // On any error, falls back to the raw Descreve of the same 'N' row without the ×24
            // step. A failure here propagates to the caller.
            return Convert.ToInt32(Funcoes.Pesquisa("Descreve", "DadosEntidades", "CodEntidade = 53 AND Codigo = 'N' AND Unidade = " + unidade, con, trans));
        }
    }
    /// <summary>
    /// Realigns the unit counter first, then returns the stored value plus one. It does not write
    /// that number back; the counter changes only inside atualizaNumeroOS.
    /// </summary>
    public static int retornaNumeroOS(int uniCodigo, SqlConnection con, SqlTransaction trans)
    {
        try
        {
            atualizaNumeroOS(uniCodigo, con, trans);
            // A missing counter row gives DefaultInt's result plus one.
            return DefaultInt(DataBase.pesquisa("EntDados_Codigo", "EntidadesDados", "Ent_Codigo=51 AND Uni_Codigo=@unidade", new object[] { uniCodigo }, con, trans)) + 1;
        }
        catch (Exception ex)
        {
            throw new Exception("Ocorreu um erro ao resgatar o contador de OS \n" + ex.Message + " Class: OS Function: retornaNumeroOS");
        }
    }
    /// <summary>
    /// Raises the unit's counter to the highest OS number already stored for the unit's companies,
    /// so the next number does not repeat one in use.
    /// </summary>
    public static void atualizaNumeroOS(int uniCodigo, SqlConnection con, SqlTransaction trans)
    {
        try
        {
            // The maximum covers every company whose Uni_Codigo is this unit.
            int maiorOsCadastrada = DefaultInt(DataBase.pesquisa("MAX(Os_Numero)", "OSs", "Emp_Codigo in (SELECT Emp_Codigo FROM Empresas WHERE Uni_Codigo = @unidade)", new object[] { uniCodigo }, con, trans));
            int contadorOsUnidade = DefaultInt(DataBase.pesquisa("EntDados_Codigo", "EntidadesDados", "Ent_Codigo=51 AND Uni_Codigo=@unidade", new object[] { uniCodigo }, con, trans)) + 1;

            // Example: highest OS 120 and stored counter 118 give 119 ≤ 120, so the counter
            // becomes 120 and retornaNumeroOS returns 121. With a stored counter of 120 no update
            // runs.
            if (maiorOsCadastrada >= contadorOsUnidade)
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    cmd.Connection = con;
                    cmd.Transaction = trans;
                    cmd.CommandText = "UPDATE EntidadesDados SET EntDados_Codigo = @novoContador WHERE Ent_Codigo = 51 AND Uni_Codigo = @uniCodigo";

                    // The values are passed in the same order as the placeholders appear in the
                    // text: first @novoContador, then @uniCodigo.
                    DataBase.createParametersFromString(cmd, cmd.CommandText, new object[] { maiorOsCadastrada, uniCodigo });
                    cmd.ExecuteNonQuery();
                }
            }

        }
        catch (Exception ex)
        {
            throw new Exception("Ocorreu um erro ao atualizar o contador de OS \n" + ex.Message + " Class: OS Function: atualizaNumeroOS");
        }
    }
}
