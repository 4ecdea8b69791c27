/*
 * Maps the services on a service order to objects, loads them, prices them, and writes them back.
 * The OS is identified by planilha, its services are rows of OSServiços, and the service catalog
 * is the Serviços table. Instances are built in one of three ways: from a budget item by
 * ConvertOrcamentoServicoToOSServico, from the catalog by BuscaServicoPorId, or from stored rows
 * by either ListaServicosOS overload. All state between calls lives in the public fields.
 * CalculaServico sets planilha and the quantity totals. GravaServicosOS then checks unit settings
 * and linked receivables, applies the OS discount and computes the technician cost. After that it
 * inserts or updates the row, recomputes OSs.TotalServiços, writes log entries and can reload the
 * list. DeletarServicosOS follows the same order for removal.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using FluorineFx;
using WebApiServiceMobile.Models;
using WebApiServiceMobile.Models.V2;
using static WebApiServiceMobile.Models.V2.LogOsProdutos;

/// <summary>
/// Descrição resumida de OSServicos
/// </summary>
[RemotingServiceAttribute]
public class OSServicos
{
    /// <summary>
    /// Row key in OSServiços. A value of 0 marks a service not yet saved, which makes
    /// GravaServicosOS run an INSERT instead of an UPDATE. DeletarServicosOS deletes by this value
    /// alone.
    /// </summary>
    public long codInterno;
    /// <summary>
    /// Key of the OS the row belongs to. Every lookup in GravaServicosOS and DeletarServicosOS
    /// filters OSs, ContasReceber and OSServiços by it, so it must be set before either method is
    /// called.
    /// </summary>
    public long planilha;
    public long codServico;
    public string descricao;
    public double quantidade;
    public double unitario;
    /// <summary>
    /// Overwritten by GravaServicosOS only when cobraCliente is true. The value written to the
    /// Total column is computed separately as unitario × quantidade.
    /// </summary>
    public double total;
    /// <summary>
    /// Drives most of the saving logic. It decides whether discount pricing runs, whether a linked
    /// receivable blocks saving, whether the row counts toward OSs.TotalServiços, and which formula
    /// CalculaCustoTecnico applies.
    /// </summary>
    public bool cobraCliente;
    public double custo;
    public double custoTotal;
    public double bruto;
    public double totalBruto;
    /// <summary>
    /// GravaServicosOS logs with this field when it is not null and otherwise uses its own
    /// parameter. DeletarServicosOS logs with this field only.
    /// </summary>
    public string usuario;
    /// <summary>
    /// When greater than 0, this is the base price passed to CalculaCustoTecnico; otherwise
    /// unitario is used. GravaServicosOS sets it to 0 for services not charged to the client.
    /// </summary>
    public double custoTecnico;
    public bool alteraDescricao;
    /// <summary>
    /// Loaded from Serviços.ExigeCobrança through the alias ForcaCobraLocado, or copied from the
    /// budget item. None of the write paths here use it.
    /// </summary>
    public bool forcaCobraLocado;

    #region SCRIPT -

    /// <summary>
    /// Builds the OSServiços column list for a SELECT, putting the same prefix before each column.
    /// For example, "serv" gives "serv.CodInterno, serv.Planílha, ..., serv.TotalBruto". These
    /// names must match the ones PreencheDadosDaOS reads by name.
    /// </summary>
    private static string ScriptOsServicoDadosBasicos(string prefixo)
    {
        return String.Format(@"{0}.CodInterno,
	                                                                {1}.Planílha,
	                                                                {2}.CodServiço,	                                                                
	                                                                {3}.Quantidade,	                                                               
	                                                                {4}.Total,
	                                                                {5}.CobraCliente,	                                                                
	                                                                {6}.CustoTotal,
	                                                                {7}.Bruto,
	                                                                {8}.TotalBruto"
                                                                                        , prefixo
                                                                                        , prefixo
                                                                                        , prefixo
                                                                                        , prefixo
                                                                                        , prefixo
                                                                                        , prefixo
                                                                                        , prefixo
                                                                                        , prefixo
                                                                                        , prefixo);
    }
    #endregion

    /// <summary>
    /// Calcular serviço
    /// </summary>
    internal void CalculaServico(long planilha, double quantidade)
    {            
        // Stores the OS key and quantity, then derives the quantity totals from the unit values
        // already on the instance. For example, quantidade 3, bruto 50 and custo 20 give
        // totalBruto 150 and custoTotal 60. unitario and total are left alone; GravaServicosOS
        // derives them from bruto and totalBruto when saving.
        this.planilha = planilha;
        this.quantidade = quantidade;
        totalBruto = quantidade * bruto;
        //	NÃO CALCULA CUSTO TÉCNICO AQUI POIS SÓ DEVE SER GERADO QUANDO O SERVIÇO FOR PARCEIRO.
        //	POIS O SERVIÇO JÁ É INCLUÍDO NA MÃO DE OBRA E NÃO É COBRADO
        custoTotal = quantidade * custo;            
    }

    /// <summary>
    /// <para>Objetivo: Converte um orcamentoServico em OSServico</para>
    /// <para>Data da Criacao: 11/12/19</para>
    /// </summary>
    /// <param name="orcamentoServicos">OrcamentoServico para conversão</param>
    internal static OSServicos ConvertOrcamentoServicoToOSServico(OrcamentoServicos orcamentoServicos)
    {
        // Each budget value is converted to double. unitario and bruto fall back to precoVenda
        // when they are zero or negative: unitario 0 with precoVenda 80 gives 80, while unitario
        // 75 is kept as 75.
        double unitario = Convert.ToDouble(orcamentoServicos.unitario);
        double bruto = Convert.ToDouble(orcamentoServicos.bruto);
        double precoVenda = Convert.ToDouble(orcamentoServicos.precoVenda);


        // The copy leaves codInterno and planilha at 0, so a later GravaServicosOS inserts a new
        // row once planilha is set. total, custoTotal and totalBruto also stay 0 until
        // CalculaServico runs. cobraCliente is taken from the budget item's cobraLocado.
        OSServicos servico = new OSServicos
        {
            codServico = orcamentoServicos.codServico,
            descricao = orcamentoServicos.descricao,
            quantidade = Convert.ToDouble(orcamentoServicos.quantidade),
            unitario = unitario > 0 ? unitario : precoVenda,
            cobraCliente = orcamentoServicos.cobraLocado,
            custo = Convert.ToDouble(orcamentoServicos.custo),
            custoTecnico = Convert.ToDouble(orcamentoServicos.custoTecnico),
            bruto = bruto > 0 ? bruto : precoVenda,
            alteraDescricao = orcamentoServicos.alteraDescricao,
            forcaCobraLocado = orcamentoServicos.forcaCobraLocado,
        };


        return servico;
    }


    #region SCRIPT SERVICO -

    /// <summary>
    /// Column list for the descriptive fields that PreencheDadosBasicos reads. It is used both on
    /// Serviços and on OSServiços, since both tables expose Descrição, Unitário and Custo.
    /// </summary>
    private static string ScriptServicoDadosBasicos(string prefixo)
    {
        return String.Format(@"{0}.Descrição,
	                                                                        {1}.Unitário,
	                                                                        {2}.Custo",
                                                                            prefixo,
                                                                            prefixo,
                                                                            prefixo);
    }
    #endregion

    /// <summary>
	/// Buscar um Serviço.
	/// </summary>
	/// <param name="id">Código do Serviço no banco de dados</param>
	/// <param name="unidade">Código da Unidade</param>
    private static OSServicos BuscaServicoPorId(int id, int unidade, long planilhaOS = 0)
    {
        try
        {
            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                conn.Open();
                // Reads one catalog service of the given unit. Descrição, Unitário and Custo come
                // from Serviços, and CodServiço is selected as well.
                using (SqlCommand cmd = new SqlCommand($@"SELECT {ScriptServicoDadosBasicos("Serviços")},
                                                            CodServiço
                                                        FROM Serviços                                                            
                                                        WHERE CodServiço = @CodServico AND Unidade = @Unidade", conn))
                {
                    cmd.Parameters.AddWithValue("@CodServico", id);
                    cmd.Parameters.AddWithValue("@Unidade", unidade);
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        // Only the first matching row is used. It becomes an unsaved row
                        // (codInterno 0) with quantity 1 on planilhaOS; bruto, total and the
                        // derived totals stay 0.
                        if (reader.Read())
                        {
                            OSServicos serv = new OSServicos();
                            serv.PreencheDadosBasicos(reader);
                            serv.codServico = Convert.ToInt32(Funcoes.DbNull(reader, "CodServiço"));
                            serv.quantidade = 1;
                            serv.planilha = planilhaOS;
                            return serv;
                        }
                        else
                        {
                            // When no service matches, an all-default instance is returned:
                            // codServico is 0 and planilha is 0 instead of planilhaOS.
                            return new OSServicos();
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            throw e;
        }
    }

    /// <summary>
	/// Busca o id do serviço padrão de cada operação
	/// </summary>
	/// <param name="operacao">Operacao que se quer buscar o serviço</param>
	/// <param name="unidade">Código da Unidade</param>
    private static int BuscarIdServicoPadraoOperacao(string operacao, int unidade)
    {
        try
        {
            // Each operation code selects a DadosEntidades column for a fixed CodEntidade within
            // the unit. "M" and "P" share CodEntidade 140 but read Codigo and Descreve
            // respectively. Any other code, including null, throws "Modalidade Inválida".
            switch (operacao)
            {
                case "M":
                    return Convert.ToInt32(Funcoes.Pesquisa("Codigo", "DadosEntidades", $"CodEntidade = 140 AND Unidade = {unidade}", false));
                case "P":
                    return Convert.ToInt32(Funcoes.Pesquisa("Descreve", "DadosEntidades", $"CodEntidade = 140 AND Unidade = {unidade}", false));
                case "I":
                    return Convert.ToInt32(Funcoes.Pesquisa("Codigo", "DadosEntidades", $"CodEntidade = 324 AND Unidade = {unidade}", false));
                case "R":
                    return Convert.ToInt32(Funcoes.Pesquisa("Codigo", "DadosEntidades", $"CodEntidade = 335 AND Unidade = {unidade}", false));
                default:
                    throw new Exception("Modalidade Inválida");
            }
        }
        catch (Exception e)
        {
            throw e;
        }
    }

    /// <summary>
	/// Insere no banco um serviço baseado na sua operação
	/// </summary>
	/// <param name="operacao">Operacao que se quer buscar o serviço</param>
	/// <param name="unidade">Código da Unidade</param>
	/// <param name="usuario">Codigo do técnico que está logado</param>
    /// <param name="planilhaOS">Planilha da OS</param>
    public static void InsereServicoPadrao(string operacao, int unidade, string usuario, long planilhaOS)
    {
        // Resolves the default service id, loads that service onto the OS and saves it without
        // reloading the list. The loaded instance has cobraCliente false, so GravaServicosOS skips
        // pricing and zeroes custoTecnico, and the stored row does not count toward TotalServiços.
        var serv = BuscaServicoPorId(BuscarIdServicoPadraoOperacao(operacao, unidade), unidade, planilhaOS);
        serv.GravaServicosOS(usuario, false);
    }

    public static List<OSServicos> ListaServicosOS(SqlCommand cmd, long codTecnico, int codRota = 0)
    {
        try
        {
            List<OSServicos> lstServicos = new List<OSServicos>();

            // The query sits between the head and tail scripts that OSOrdemServico builds for the
            // same technician and route. This overload runs on the caller's command, so the caller
            // owns the connection and must have opened it.
            cmd.CommandText = $@"{OSOrdemServico.RetornaInicioScriptConsulta(codTecnico)}
                                SELECT 
	                                {ScriptOsServicoDadosBasicos("serv")},
                                    {ScriptServicoDadosBasicos("serv")},
	                                s.AlteraDescrição,
	                                s.ExigeCobrança as ForcaCobraLocado 
                                FROM OSServiços serv
                                INNER JOIN Serviços s ON (s.CodServiço = serv.CodServiço)
                                INNER JOIN OSs ON OSs.Planílha = serv.Planílha
	                            {OSOrdemServico.RetornaFinalScriptConsulta(codTecnico, codRota)}";

            // Removes any parameters left on the reused command by earlier queries before this
            // query's parameters are added.
            cmd.Parameters.Clear();

            // A zero route or technician adds no parameter for that filter.
            if (!codRota.Equals(0)) { cmd.Parameters.AddWithValue("@CodRota", codRota); }
            if (!codTecnico.Equals(0)) { cmd.Parameters.AddWithValue("@CodTecnico", codTecnico); }
            
            using (SqlDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    // Each row fills the descriptive fields and then the OS fields. custoTecnico
                    // is not read here and stays 0, unlike in the planilha overload.
                    OSServicos ordServicos = new OSServicos();
                    ordServicos.PreencheDadosBasicos(reader);
                    ordServicos.PreencheDadosDaOS(reader);
                    lstServicos.Add(ordServicos);
                }
            }

            return lstServicos;
        }
        catch (Exception e)
        {
            // Only the message and source survive, as text. Callers receive a plain Exception
            // without the original exception attached as an inner exception.
            throw new Exception($"{e.Message} - {e.Source}");
        }
    }

    /// <summary>
    /// Preenche os dados básicos do serviço.
    /// </summary>
    private OSServicos PreencheDadosBasicos(SqlDataReader reader)
    {
        // Reads by column name, so any query feeding this method must expose Descrição, Unitário
        // and Custo. It returns the same instance so calls can be chained.
        descricao = Convert.ToString(Funcoes.DbNull(reader, "Descrição"));
        unitario = Convert.ToDouble(Funcoes.DbNull(reader, "Unitário"));
        custo = Convert.ToDouble(Funcoes.DbNull(reader, "Custo"));

        return this;
    }

    /// <summary>
    /// Preenche os dados básicos da Ordem de serviço.
    /// </summary>
    private OSServicos PreencheDadosDaOS(SqlDataReader reader)
    {
        // Key columns go through Convert.ToInt32 even though the fields are long, so a stored
        // value outside the int range throws OverflowException. The query must also supply
        // AlteraDescrição and ForcaCobraLocado, which the list query aliases from the Serviços
        // join.
        codInterno = Convert.ToInt32(Funcoes.DbNull(reader, "CodInterno"));
        planilha = Convert.ToInt32(Funcoes.DbNull(reader, "Planílha"));
        codServico = Convert.ToInt32(Funcoes.DbNull(reader, "CodServiço"));
        quantidade = Convert.ToDouble(Funcoes.DbNull(reader, "Quantidade"));
        total = Convert.ToDouble(Funcoes.DbNull(reader, "Total"));
        cobraCliente = Convert.ToBoolean(Funcoes.DbNull(reader, "CobraCliente"));
        custoTotal = Convert.ToDouble(Funcoes.DbNull(reader, "CustoTotal"));
        bruto = Convert.ToDouble(Funcoes.DbNull(reader, "Bruto"));
        totalBruto = Convert.ToDouble(Funcoes.DbNull(reader, "TotalBruto"));
        alteraDescricao = Convert.ToBoolean(Funcoes.DbNull(reader, "AlteraDescrição"));
        forcaCobraLocado = Convert.ToBoolean(Funcoes.DbNull(reader, "ForcaCobraLocado"));

        return this;
    }

    /// <summary>
    /// Lista Serviços da OS.
    /// </summary>
    /// <param name="planilha">Planilha</param>
    /// <returns>Lista de serviços</returns>
    public List<OSServicos> ListaServicosOS(long planilha)
    {
        // An instance method that ignores the instance's own fields and reads every service row of
        // the given OS fresh. Each row becomes a new object.
        try
        {
            List<OSServicos> lstServicoOS = new List<OSServicos>();
            OSServicos osServico;
            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                conn.Open();
                // Row fields come from OSServiços.*, while AlteraDescrição and ForcaCobraLocado
                // come from the joined catalog row. Ordering by CodInterno lists rows by their
                // key.
                string query = @"SELECT OSServiços.*, 
                              s.AlteraDescrição, 
                              s.ExigeCobrança as ForcaCobraLocado,
                              s.CustoTécnico
                        FROM OSServiços
                        INNER JOIN Serviços s ON (s.CodServiço = OSServiços.CodServiço)
                        WHERE Planílha=@Planilha 
                        ORDER BY CodInterno";
                using (SqlCommand cmd = new SqlCommand(query, conn))
                {
                    cmd.Parameters.AddWithValue("@Planilha", planilha);
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            osServico = new OSServicos();
                            osServico.codInterno = Convert.ToInt32(Funcoes.DbNull(reader, "CodInterno"));
                            osServico.planilha = Convert.ToInt32(Funcoes.DbNull(reader, "Planílha"));
                            osServico.codServico = Convert.ToInt32(Funcoes.DbNull(reader, "CodServiço"));
                            osServico.descricao = Convert.ToString(Funcoes.DbNull(reader, "Descrição"));
                            osServico.quantidade = Convert.ToDouble(Funcoes.DbNull(reader, "Quantidade"));
                            osServico.unitario = Convert.ToDouble(Funcoes.DbNull(reader, "Unitário"));
                            osServico.total = Convert.ToDouble(Funcoes.DbNull(reader, "Total"));
                            osServico.cobraCliente = Convert.ToBoolean(Funcoes.DbNull(reader, "CobraCliente"));
                            osServico.custo = Convert.ToDouble(Funcoes.DbNull(reader, "Custo"));
                            osServico.custoTotal = Convert.ToDouble(Funcoes.DbNull(reader, "CustoTotal"));
                            osServico.custoTecnico = Convert.ToDouble(Funcoes.DbNull(reader, "CustoTécnico"));
                            osServico.bruto = Convert.ToDouble(Funcoes.DbNull(reader, "Bruto"));
                            osServico.totalBruto = Convert.ToDouble(Funcoes.DbNull(reader, "TotalBruto"));
                            osServico.alteraDescricao = Convert.ToBoolean(Funcoes.DbNull(reader, "AlteraDescrição"));
                            osServico.forcaCobraLocado = Convert.ToBoolean(Funcoes.DbNull(reader, "ForcaCobraLocado"));
                            
                            lstServicoOS.Add(osServico);
                        }
                    }
                }
            }
            // Returns an empty list when the OS has no services.
            return lstServicoOS;
        }
        catch (Exception ex)
        {
            throw new Exception($"{ex.Message} - {ex.Source}");
        }
    }

    public List<OSServicos> GravaServicosOS(string usuario = "", bool retornaLista = true)
    {
        try
        {
            // Resolves the OS's company and then that company's unit. The unit selects which
            // DadosEntidades settings govern both the checks below and the technician cost.
            int OSCliente = Convert.ToInt32(Funcoes.Pesquisa("Cliente", "OSs", "Planílha=" + planilha));
            int OSEmpresa = Convert.ToInt32(Funcoes.Pesquisa("Empresa", "OSs", "Planílha=" + planilha));
            int OSUnidade = Convert.ToInt32(Funcoes.Pesquisa("Unidade", "Empresas", "CodEmpresa=" + OSEmpresa));

            // The checks run only when CodEntidade 131 has a non-zero Codigo. If CodEntidade 214
            // has Codigo 0, any charged service is refused outright. Otherwise a charged service
            // is refused only once a receivable is linked.
            if (Convert.ToInt32(Funcoes.Pesquisa("Codigo", "DadosEntidades", "CodEntidade=131 And Unidade=" + OSUnidade)) != 0)
            {
                if (Convert.ToInt32(Funcoes.Pesquisa("Codigo", "DadosEntidades", "CodEntidade=214 And Unidade=" + OSUnidade)) == 0)
                {
                    if (cobraCliente)
                    {
                        throw new Exception("Não é possível incluir o produto diretamente na OS para venda!");
                    }
                }
                else
                {
                    bool existeCRVinculado = false;
                    int OSPlanilha = 0;

                    // When 214's Descreve is 0, the receivable is looked up by this OS's planilha,
                    // first in ContasReceber and then in ContasReceberAgrupadas. The second lookup
                    // runs only if the first found nothing.
                    if (Convert.ToInt32(Funcoes.Pesquisa("Descreve", "DadosEntidades", "CodEntidade=214 And Unidade=" + OSUnidade)) == 0)
                    {
                        if (Convert.ToInt32(Funcoes.Pesquisa("CodInterno", "ContasReceber", "Planílha=" + planilha)) != 0)
                        {
                            existeCRVinculado = true;
                        }

                        if (existeCRVinculado == false)
                        {
                            if (Convert.ToInt32(Funcoes.Pesquisa("CodInterno", "ContasReceberAgrupadas", "Planílha=" + planilha)) != 0)
                            {
                                existeCRVinculado = true;
                            }
                        }
                    }
                    else
                    {
                        // In the other branch, the OS's FaturadoCRServiços flag alone counts as
                        // linked. Failing that, the receivables of the planilha stored in
                        // PlaService are checked, and a PlaService of 0 skips that check.
                        OSPlanilha = Convert.ToInt32(Funcoes.Pesquisa("PlaService", "OSs", "Planílha=" + planilha));

                        if (Convert.ToBoolean(Funcoes.Pesquisa("FaturadoCRServiços", "OSs", "Planílha=" + planilha)))
                        {
                            existeCRVinculado = true;
                        }
                        else if (OSPlanilha != 0)
                        {                            
                            if (Convert.ToInt32(Funcoes.Pesquisa("CodInterno", "ContasReceber", "Planílha=" + OSPlanilha)) != 0)
                            {
                                existeCRVinculado = true;
                            }

                            if (existeCRVinculado == false)
                            {
                                if (Convert.ToInt32(Funcoes.Pesquisa("CodInterno", "ContasReceberAgrupadas", "Planílha=" + OSPlanilha)) != 0)
                                {
                                    existeCRVinculado = true;
                                }
                            }
                        }
                    }

                    // A service not charged to the client still passes when a receivable exists.
                    if(existeCRVinculado && cobraCliente)
                    {
                        throw new Exception("Não é possível incluir o serviço com cobrança após o contas a receber gerado!");
                    }
                }
            }

            // The OS's service discount percentage. It is read on every save but applied only to
            // charged services.
            double desconto = Convert.ToDouble(Funcoes.Pesquisa("PDescontoServiços", "OSs", string.Format("Planílha={0}", planilha)));

            if (cobraCliente)
            {
                if (desconto > 0)
                {
                    // When a discount applies, the discount is taken as a percentage of
                    // bruto and subtracted from bruto, then rounded to 2 places. For
                    // example, with bruto 100, unitario 100 and desconto 10, this gives 100 - 10 =
                    // 90. A unitario that already differs from bruto does not change the
                    // result.
                    unitario = Math.Round(bruto - (bruto * desconto / 100), 2);
                    total = unitario * quantidade;
                }
                else
                {
                    // Without a discount, the unit price is the gross price and total reuses
                    // totalBruto. totalBruto must therefore already equal quantidade × bruto, for
                    // example after CalculaServico.
                    unitario = bruto;
                    total = totalBruto;
                }
            }
            else
            {
                // A service not charged to the client drops any stored technician price, so the
                // CalculaCustoTecnico calls below fall back to unitario as their base.
                custoTecnico = 0;
            }

            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand())
                {
                    // Log snapshot built from the values adjusted above. custoTecnico is the
                    // per-unit figure (quantity 1) and custoTecnicoTotal covers the whole
                    // quantity. Both come from CalculaCustoTecnico, which also reads the
                    // instance's cobraCliente.
                    OSProdServ objLog = new OSProdServ()
                    {
                        codProdServ = codServico,
                        descricao = descricao,
                        quantidade = quantidade,
                        unitario = unitario,
                        total = total,
                        cobraCliente = cobraCliente,
                        custo = custo,
                        custoTotal = custoTotal,
                        bruto = bruto,
                        brutoTotal = totalBruto,
                        custoTecnico = CalculaCustoTecnico(((custoTecnico > 0) ? custoTecnico : unitario), 1 , codServico, OSUnidade),
                        custoTecnicoTotal = CalculaCustoTecnico(((custoTecnico > 0) ? custoTecnico : unitario), quantidade, codServico, OSUnidade),
                        planilha = planilha,
                    };

                    List<string> lstTpLog = new List<string>();

                    // With codInterno 0, the method inserts a row and logs one insert entry.
                    // Otherwise it updates the existing row, limited to this planilha, and logs
                    // one update entry for each of ten fields.
                    if (codInterno.Equals(0))
                    {
                        cmd.CommandText = @"INSERT INTO OSServiços (Planílha, CodServiço, Descrição, Quantidade, Unitário, Total, CobraCliente, Custo, CustoTotal, Bruto, TotalBruto, CustoTécnico, CustoTécnicoTotal)
                              VALUES (@Planilha, @CodServico, @Descricao, @Quantidade, @Unitario, @Total, @CobraCliente, @Custo, @CustoTotal, @Bruto, @TotalBruto, @CustoTecnico, @CustoTecnicoTotal) ";

                        lstTpLog.Add(LogOsProdutos.GeraLogOsProdutos(objLog, TipoEvento.Insert, TipoLog.Servico));
                    }
                    else
                    {
                        cmd.CommandText = @"UPDATE OSServiços 
                              SET CodServiço = @CodServico, 
                                  Descrição = @Descricao, 
                                  Quantidade = @Quantidade, 
                                  Unitário = @Unitario, 
                                  Total = @Total, 
                                  CobraCliente = @CobraCliente, 
                                  Custo = @Custo, 
                                  CustoTotal = @CustoTotal, 
                                  Bruto = @Bruto, 
                                  TotalBruto = @TotalBruto, 
                                  CustoTécnico = @CustoTecnico, 
                                  CustoTécnicoTotal = @CustoTecnicoTotal 
                              WHERE CodInterno = " + codInterno + @"
                                AND Planílha = @Planilha";

                        lstTpLog.Add(LogOsProdutos.GeraLogOsProdutos(objLog, TipoEvento.Update, TipoLog.Servico, TipoCampo.Quantidade));
                        lstTpLog.Add(LogOsProdutos.GeraLogOsProdutos(objLog, TipoEvento.Update, TipoLog.Servico, TipoCampo.Unitario));
                        lstTpLog.Add(LogOsProdutos.GeraLogOsProdutos(objLog, TipoEvento.Update, TipoLog.Servico, TipoCampo.Total));
                        lstTpLog.Add(LogOsProdutos.GeraLogOsProdutos(objLog, TipoEvento.Update, TipoLog.Servico, TipoCampo.CobraCliente));
                        lstTpLog.Add(LogOsProdutos.GeraLogOsProdutos(objLog, TipoEvento.Update, TipoLog.Servico, TipoCampo.Custo));
                        lstTpLog.Add(LogOsProdutos.GeraLogOsProdutos(objLog, TipoEvento.Update, TipoLog.Servico, TipoCampo.CustoTotal));
                        lstTpLog.Add(LogOsProdutos.GeraLogOsProdutos(objLog, TipoEvento.Update, TipoLog.Servico, TipoCampo.Bruto));
                        lstTpLog.Add(LogOsProdutos.GeraLogOsProdutos(objLog, TipoEvento.Update, TipoLog.Servico, TipoCampo.BrutoTotal));
                        lstTpLog.Add(LogOsProdutos.GeraLogOsProdutos(objLog, TipoEvento.Update, TipoLog.Servico, TipoCampo.CustoTecnico));
                        lstTpLog.Add(LogOsProdutos.GeraLogOsProdutos(objLog, TipoEvento.Update, TipoLog.Servico, TipoCampo.CustoTecnicoTotal));
                    }

                    // Parameters are typed explicitly: Money for the prices, Real for the quantity
                    // and Bit for the flag. The same parameters serve both the INSERT and the
                    // UPDATE text.
                    cmd.Connection = conn;
                    cmd.Parameters.Add("@Planilha", SqlDbType.Int).Value = planilha;
                    cmd.Parameters.Add("@CodServico", SqlDbType.Int).Value = codServico;
                    cmd.Parameters.Add("@Descricao", SqlDbType.NVarChar).Value = descricao;
                    cmd.Parameters.Add("@Quantidade", SqlDbType.Real).Value = quantidade;
                    cmd.Parameters.Add("@Unitario", SqlDbType.Money).Value = unitario;
                    // The stored Total is always unitario × quantidade, whatever the total field
                    // holds. For example, unitario 90 and quantidade 2 store 180, even for rows
                    // not charged to the client.
                    cmd.Parameters.Add("@Total", SqlDbType.Money).Value = unitario * quantidade;
                    cmd.Parameters.Add("@CobraCliente", SqlDbType.Bit).Value = cobraCliente;
                    cmd.Parameters.Add("@Custo", SqlDbType.Money).Value = custo;
                    cmd.Parameters.Add("@CustoTotal", SqlDbType.Money).Value = custoTotal;
                    cmd.Parameters.Add("@Bruto", SqlDbType.Money).Value = bruto;
                    cmd.Parameters.Add("@TotalBruto", SqlDbType.Money).Value = totalBruto;
                    // Repeats the two technician-cost calculations from the log snapshot for the
                    // stored columns. For example, base 90 and quantidade 2 with the unit's 275
                    // setting at 0 give 90 per unit and 180 in total.
                    cmd.Parameters.Add("@CustoTecnico", SqlDbType.Money).Value = CalculaCustoTecnico(((custoTecnico > 0) ? custoTecnico : unitario), 1, codServico, OSUnidade);
                    cmd.Parameters.Add("@CustoTecnicoTotal", SqlDbType.Money).Value = CalculaCustoTecnico(((custoTecnico > 0) ? custoTecnico : unitario), quantidade, codServico, OSUnidade);
                    cmd.ExecuteNonQuery();

                    // Runs after the write so that the new or updated row is included. It sums
                    // Total only over rows whose CobraCliente is non-null and non-zero, and ISNULL
                    // gives 0 when no row qualifies.
                    cmd.CommandText = @"UPDATE OSs 
                          SET TotalServiços = ISNULL((SELECT SUM(Total) 
                                                      FROM OSServiços 
                                                      WHERE ISNULL(CobraCliente, 0) <> 0 
                                                        AND OSServiços.Planílha = OSs.Planílha), 0) 
                          WHERE Planílha = " + planilha;
                    cmd.ExecuteNonQuery();

                    // Log entries are written through the same command after both statements. No
                    // transaction is opened, so an error here leaves the row and the OS total
                    // already saved.
                    for (int i = 0; i < lstTpLog.Count; i++)
                    {
                        LogOsProdutos.GravaLogOsProdutos(cmd, planilha, this.usuario ?? usuario, lstTpLog[i]);
                    }
                }
            }
            // When retornaLista is false, an empty list is returned and the reload is skipped.
            if (retornaLista)
            {
                return ListaServicosOS(planilha);
            }
            else
            {
                return new List<OSServicos>();
            }
        }
        catch (Exception ex)
        {
            throw new Exception($"{ex.Message} - {ex.Source}");
        }
    }

    /// <summary>
    /// Deletar Serviço da OS.
    /// </summary>
    /// <returns>Lista de serviços</returns>
    public List<OSServicos> DeletarServicosOS()
    {
        try
        {
            // Resolves the unit the same way GravaServicosOS does.
            int OSCliente = Convert.ToInt32(Funcoes.Pesquisa("Cliente", "OSs", "Planílha=" + planilha));
            int OSEmpresa = Convert.ToInt32(Funcoes.Pesquisa("Empresa", "OSs", "Planílha=" + planilha));
            int OSUnidade = Convert.ToInt32(Funcoes.Pesquisa("Unidade", "Empresas", "CodEmpresa=" + OSEmpresa));

            // Deletion is checked only when both CodEntidade 131 and 214 have a non-zero Codigo.
            // Any linked receivable then blocks the delete, whether or not the service is charged
            // to the client.
            if (Convert.ToInt32(Funcoes.Pesquisa("Codigo", "DadosEntidades", "CodEntidade=131 And Unidade=" + OSUnidade)) != 0 
                && Convert.ToInt32(Funcoes.Pesquisa("Codigo", "DadosEntidades", "CodEntidade=214 And Unidade=" + OSUnidade)) != 0)
            {
                bool existeCRVinculado = false;
                int OSPlanilha = 0;

                // Uses the same receivable lookup order as GravaServicosOS: the OS's own
                // receivables, or else the FaturadoCRServiços flag and then the PlaService
                // planilha.
                if (Convert.ToInt32(Funcoes.Pesquisa("Descreve", "DadosEntidades", "CodEntidade=214 And Unidade=" + OSUnidade)) == 0)
                {
                    if (Convert.ToInt32(Funcoes.Pesquisa("CodInterno", "ContasReceber", "Planílha=" + planilha)) != 0)
                    {
                        existeCRVinculado = true;
                    }

                    if (existeCRVinculado == false)
                    {
                        if (Convert.ToInt32(Funcoes.Pesquisa("CodInterno", "ContasReceberAgrupadas", "Planílha=" + planilha)) != 0)
                        {
                            existeCRVinculado = true;
                        }
                    }
                }
                else
                {
                    OSPlanilha = Convert.ToInt32(Funcoes.Pesquisa("PlaService", "OSs", "Planílha=" + planilha));

                    if (Convert.ToBoolean(Funcoes.Pesquisa("FaturadoCRServiços", "OSs", "Planílha=" + planilha)))
                    {
                        existeCRVinculado = true;
                    }
                    else if (OSPlanilha != 0)
                    {
                        if (Convert.ToInt32(Funcoes.Pesquisa("CodInterno", "ContasReceber", "Planílha=" + OSPlanilha)) != 0)
                        {
                            existeCRVinculado = true;
                        }

                        if (existeCRVinculado == false)
                        {
                            if (Convert.ToInt32(Funcoes.Pesquisa("CodInterno", "ContasReceberAgrupadas", "Planílha=" + OSPlanilha)) != 0)
                            {
                                existeCRVinculado = true;
                            }
                        }
                    }
                }

                if (existeCRVinculado)
                {
                    throw new Exception("Não é possível excluir o serviço com cobrança após o contas a receber gerado!");
                }
            }

            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                // The delete log entry carries only the quantity and is built before the
                // connection opens.
                string txtLog = LogOsProdutos.GeraLogOsProdutos(new OSProdServ()
                {
                    quantidade = quantidade,
                }, TipoEvento.Delete, TipoLog.Servico);

                conn.Open();
                using (SqlCommand cmd = new SqlCommand())
                {
                    // Deletes by codInterno alone, with no planilha filter. TotalServiços is then
                    // recomputed exactly as after a save, so the removed row no longer counts.
                    cmd.CommandText = @"DELETE FROM OSServiços 
                           WHERE CodInterno = " + codInterno;
                    cmd.Connection = conn;
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = @"UPDATE OSs 
                          SET TotalServiços = ISNULL((SELECT SUM(Total) 
                                                      FROM OSServiços 
                                                      WHERE ISNULL(CobraCliente, 0) <> 0 
                                                        AND OSServiços.Planílha = OSs.Planílha), 0)
                          WHERE Planílha = " + planilha;
                    cmd.ExecuteNonQuery();

                    // Logs with the instance's usuario field; unlike saving, there is no parameter
                    // to fall back to.
                    LogOsProdutos.GravaLogOsProdutos(cmd, planilha, usuario, txtLog);
                }
            }
            // Returns the services left on the OS, reloaded from the database.
            return ListaServicosOS(planilha);
        }
        catch (Exception ex)
        {
            throw new Exception($"{ex.Message} - {ex.Source}");
        }
    }

    /// <summary>
    /// Busca preço do serviço
    /// </summary>
    public double BuscaPrecoServico(int codServico)
    {
        try
        {
            // Reads the catalog Unitário for the given code. The parameter hides the codServico
            // field, and no instance state is used.
            return Convert.ToDouble(Funcoes.Pesquisa("Unitário", "Serviços", "CodServiço=" + codServico));
        }
        catch (Exception ex)
        {
            throw new Exception($"{ex.Message} - {ex.Source}");
        }
    }

    /// <summary>
    /// Calcula o custo técnico do serviço de acordo com o cobra cliente e entidade de cálculo
    /// </summary>
    public double CalculaCustoTecnico(double unitario, double quantidade, long codServico, int unidade)
    {
        // The default cost is unitario × quantidade, kept when the unit's CodEntidade 275 Codigo
        // is 0.
        double custoTecnicoTotal = unitario * quantidade;

        // This path depends on the instance field cobraCliente, not on any parameter, so the same
        // arguments can give different results on different instances.
        if(Convert.ToInt32(Funcoes.Pesquisa("Codigo", "DadosEntidades", $"CodEntidade=275 And Unidade={unidade}")) != 0)
        {
            
            if (cobraCliente)
            {
                var porcentagem = Convert.ToDouble(Funcoes.Pesquisa("Descreve", "DadosEntidades", $"CodEntidade=275 And Unidade={unidade}"));
                // For a charged service, Descreve acts as a percentage of the unit price, rounded
                // per unit before multiplying. For example, unitario 90, Descreve 40 and
                // quantidade 2 give round(36.00, 2) × 2 = 72.
                custoTecnicoTotal = Math.Round(unitario * porcentagem / 100, 2) * quantidade;
            }
            else if (Convert.ToInt32(Funcoes.Pesquisa("Ent275Custo", "Unidades", $"CodUnidade = {unidade}")) != 0)
            {
                // For a service not charged to the client, the cost is 0 when the unit's
                // Ent275Custo is non-zero. Otherwise the default unitario × quantidade stays.
                custoTecnicoTotal = 0;
            }
        }

        return custoTecnicoTotal;
    }
}
