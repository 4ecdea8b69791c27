/*
 * Reads and writes satisfaction survey data in SQL Server. It lists survey questions per company
 * unit, checks whether a service order, complaint or periodic visit still has no survey recorded,
 * inserts answered surveys, tallies answers into chart points, and fetches company names and
 * logos. Every method opens its own SqlConnection from Funcoes.ConnString, so calls share no
 * connection or state and need no particular order. Results for the client side come back as
 * ASObject maps whose keys are set to defaults first, so a lookup that finds no row still returns
 * a full map. Client codes are padded to eight digits and passed through Funcoes.CriptografaSenha
 * on the way out, and GravarPesquisaOs runs the incoming client value through
 * Funcoes.DescriptografaSenha.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using FluorineFx;

/// <summary>
/// An instance is one survey question row. The methods beside it run the queries and keep no state
/// between calls.
/// </summary>
public class SACPesquisas
{

    /// <summary>
    /// These four fields are filled from the SacQuestões columns Ordem, TipoAvaliação, Questão and
    /// tpSimNão. The tpSimNao argument of RetornaIndicadores chooses between the Sim/Não labels and
    /// the four rating labels.
    /// </summary>
    public Int32 ordem;
    public string tipoAvaliacao;
    public string questao;
    public bool tpSimNao;

    /// <summary>
    /// Returns the questions of one evaluation type for the selected companies, ordered by Ordem.
    /// Questions whose Unidade is null or 0 always match, because the unit list always contains 0.
    /// If none of the selected units has its own questions of this type, the list falls back to
    /// only those general questions.
    /// </summary>
    public List<SACPesquisas> ListaQuestoes(List<ASObject> conciliadoras, string tipoAvaliacao)
    {
        List<SACPesquisas> questoes = new List<SACPesquisas>();

        Funcoes.retornaConciliadas(conciliadoras);

        //CodEmpresa
        String _empresas = "0";

        // Builds a comma list for the SQL IN clause. The seed "0" is not empty, so each selected
        // company's Unidade, looked up in Empresas by codEmpresa, is appended after it: units 5
        // and 7 give "0, 5, 7". Duplicate units just repeat in the list.
        foreach (ASObject empresas in conciliadoras)
            if (Convert.ToBoolean(empresas["selected"]))
            {
                int empId = Convert.ToInt32(Funcoes.Pesquisa("Unidade", "Empresas", "CodEmpresa=" + Convert.ToInt32(empresas["codEmpresa"])));
                if(_empresas.Equals(String.Empty))
                    _empresas = empId.ToString();
                else
                    _empresas = _empresas + ", " + empId.ToString();
            }

        // Counts questions of this type tied to the listed units. This count compares Unidade
        // directly, so rows with a null Unidade are not counted while rows with 0 are. A zero
        // count resets the list to "0". Quotes in tipoAvaliacao are doubled because this filter
        // text is concatenated, and a null type becomes an empty string.
        if (Convert.ToInt32(Funcoes.Pesquisa("Count(CodInterno)", "SacQuestões", "TipoAvaliação='" + (tipoAvaliacao ?? "").Replace("'", "''") + "' And Unidade in(" + _empresas + ")")) == 0)
            _empresas = "0";

        using (var connection = new SqlConnection(Funcoes.ConnString()))
        {
            connection.Open();
            using (var command = new SqlCommand())
            {
                // Isnull turns a null Unidade into 0, so general questions match the 0 in the
                // list. The type is sent as a parameter, while the unit list is inlined as text
                // built only from integers.
                command.CommandText = "Select * From SacQuestões" +
                                        " Where TipoAvaliação=@tipoAvaliacao And Isnull(Unidade,0) in(" + _empresas + ")" +
                                        " Order by Ordem";
                command.Parameters.AddWithValue("@tipoAvaliacao", tipoAvaliacao ?? "");
                command.Connection = connection;
                using (var result = command.ExecuteReader())
                {
                    while (result.Read())
                    {
                        var questao = new SACPesquisas();

                        questao.ordem = Convert.ToInt32(Funcoes.DbNull(result, "Ordem"));
                        questao.tipoAvaliacao = Convert.ToString(Funcoes.DbNull(result, "TipoAvaliação"));
                        questao.questao = Convert.ToString(Funcoes.DbNull(result, "Questão"));
                        questao.tpSimNao = Convert.ToBoolean(Funcoes.DbNull(result, "tpSimNão"));

                        questoes.Add(questao);

                    }
                }
            }
        }
        return questoes;
    }

    /// <summary>
    /// Returns the questions of one type for a single client: the general questions (Unidade null
    /// or 0) plus those of the client's own unit, ordered by Ordem.
    /// </summary>
    public static List<SACPesquisas> ListaQuestoesSac(string tipo, int cliente)
    {
        var questoes = new List<SACPesquisas>();
        // Reads the client's unit from Clientes, with "0" given to Funcoes.Nz as the fallback.
        // When the unit is 0, IN (0, @unidade) matches only general questions.
        int empresas = Convert.ToInt32(Funcoes.Nz(Funcoes.Pesquisa("Unidade", "Clientes", string.Format("CodCliente = {0}", cliente)), "0"));
        using (var connection = new SqlConnection(Funcoes.ConnString()))
        {
            
            connection.Open();
            using (var command = new SqlCommand())
            {
                command.Connection = connection;
                command.CommandText = @"SELECT * 
                      FROM SacQuestões 
                      WHERE TipoAvaliação = @tipoAvaliacao 
                        AND ISNULL(Unidade, 0) IN (0, @unidade)
                      ORDER BY Ordem";
                command.Parameters.Add("@unidade", SqlDbType.Int).Value = empresas;
                command.Parameters.Add("@tipoAvaliacao", SqlDbType.NChar).Value = tipo;

                using (var result = command.ExecuteReader())
                {
                    while (result.Read())
                    {
                        var questao = new SACPesquisas();

                        questao.ordem = Convert.ToInt32(Funcoes.DbNull(result, "Ordem"));
                        questao.tipoAvaliacao = Convert.ToString(Funcoes.DbNull(result, "TipoAvaliação"));
                        questao.questao = Convert.ToString(Funcoes.DbNull(result, "Questão"));
                        questao.tpSimNao = Convert.ToBoolean(Funcoes.DbNull(result, "tpSimNão"));

                        questoes.Add(questao);
                    }
                }
            }
        }
        return questoes;
    }

    /// <summary>
    /// Maps an OS type code to a survey type. "V" and "A" become "I", "P" becomes "M", and any
    /// other code, such as "M", is returned unchanged.
    /// </summary>
    private static string ObterTipo(string tipoOS)
    {
        switch (tipoOS)
        {
            case "V":
                return "I";
            case "P":
                return "M";
            case "A":
                return "I";
            default:
                return tipoOS;
        }
    }

    public static ASObject ValidaSacOs(int codigoOs)
    {
        var retorno = new ASObject();
        retorno["numero"] = 0;
        retorno["codigo"] = codigoOs;
        retorno["valido"] = false;
        retorno["cliente"] = 0;
        retorno["planilha"] = 0;

        using (var connection = new SqlConnection(Funcoes.ConnString()))
        {
            connection.Open();
            using (var command = new SqlCommand())
            {
                command.Connection = connection;
                // The left join keeps the OS row even when it has no survey, and ISNULL turns the
                // missing survey code into 0. TOP 1 keeps a single row when several surveys share
                // the same Planílha.
                command.CommandText = @"SELECT TOP 1 Ordem, ISNULL(sac.CodInterno, 0) CodInterno, OSs.Cliente, OSs.Tipo, ISNULL(OSs.Planílha, 0) planilha 
                      FROM OSs 
                      LEFT JOIN SacPesquisas sac ON (sac.CodOs = OSs.Planílha AND sac.Tipo in ('M', 'I')) 
                      WHERE OSs.CodInterno = @codigo";
                command.Parameters.Add("@codigo", SqlDbType.Int).Value = codigoOs;
                using (var result = command.ExecuteReader())
                {
                    if (result.Read())
                    {
                        // Reads the aliased CodInterno. A value of 0 means no survey exists yet,
                        // so the order is valid.
                        retorno["valido"] = Convert.ToInt32(result["Codinterno"]) == 0;
                        retorno["numero"] = Convert.ToInt32(Funcoes.DbNull(result, "Ordem"));
                        // The client code is left-padded to eight digits before
                        // Funcoes.CriptografaSenha, so 123 becomes "00000123".
                        retorno["cliente"] = Funcoes.CriptografaSenha(Convert.ToString(Funcoes.DbNull(result, "Cliente")).PadLeft(8, '0'));
                        retorno["planilha"] = Convert.ToInt32(Funcoes.DbNull(result, "planilha"));
                        // The stored OS type is translated by ObterTipo; for example, "P" gives
                        // "M".
                        retorno["tipo"] = ObterTipo(Funcoes.DbNull(result, "Tipo").ToString());
                    }
                    return retorno;
                }
            }
        }
    }

    /// <summary>
    /// Runs the same check for a complaint. valido is true when the complaint exists and no
    /// SacPesquisas row of type R has a CodOs equal to the complaint's CodInterno. codigoSac
    /// returns that survey code, or 0 when there is none, and codigoReclamacao echoes the input. If
    /// the complaint is missing, the defaults come back with data left null.
    /// </summary>
    public static ASObject ValidaSacAcompanhamentoReclamacao(int codigoSac)
    {
        var retorno = new ASObject();
        retorno["codigoSac"] = 0;
        retorno["codigoReclamacao"] = 0;
        retorno["valido"] = false;
        retorno["data"] = null;
        retorno["cliente"] = 0;
        retorno["contato"] = "";
        retorno["reclamacao"] = "";

        using (var connection = new SqlConnection(Funcoes.ConnString()))
        {
            connection.Open();
            using (var command = new SqlCommand())
            {
                command.Connection = connection;
                command.CommandText = @"SELECT ISNULL(sac.CodInterno, 0) CodInterno, reclamacao.Cliente, reclamacao.Reclamação, reclamacao.Contato, reclamacao.Data
                      FROM SAcReclamações AS reclamacao 
                      LEFT JOIN SacPesquisas sac ON (sac.CodOs = reclamacao.codInterno AND sac.Tipo = 'R') 
                      WHERE reclamacao.CodInterno = @codigo";
                command.Parameters.Add("@codigo", SqlDbType.Int).Value = codigoSac;
                using (var result = command.ExecuteReader())
                {
                    if (result.Read())
                    {
                        retorno["valido"] = Convert.ToInt32(result["Codinterno"]) == 0;
                        retorno["codigoSac"] = Convert.ToInt32(result["Codinterno"]);
                        retorno["codigoReclamacao"] = codigoSac;
                        // The date is returned as day-first text in dd/MM/yyyy form, not as a
                        // DateTime.
                        retorno["data"] = Convert.ToDateTime(Funcoes.DbNull(result, "Data")).ToString("dd/MM/yyyy");
                        retorno["cliente"] = Funcoes.CriptografaSenha(Convert.ToString(Funcoes.DbNull(result, "Cliente")).PadLeft(8, '0'));
                        retorno["contato"] = Funcoes.DbNull(result, "Contato").ToString();
                        retorno["reclamacao"] = Funcoes.DbNull(result, "Reclamação").ToString();
                    }
                    return retorno;
                }
            }
        }
    }

    /// <summary>
    /// Reports whether a periodic survey may still be recorded. It is valid unless a SacPesquisas
    /// row of type P exists for this client and planilha. The client code is padded and encoded
    /// before the query, so it is returned in every case.
    /// </summary>
    public static ASObject ValidaPeriodica(int cliente, int planilha)
    {
        var retorno = new ASObject();
        retorno["valido"] = true;
        retorno["codigo"] = planilha;
        retorno["cliente"] = Funcoes.CriptografaSenha(Convert.ToString(cliente).PadLeft(8, '0'));

        using (var connection = new SqlConnection(Funcoes.ConnString()))
        {
            connection.Open();
            using (var command = new SqlCommand())
            {
                command.Connection = connection;
                command.CommandText = @"SELECT CodInterno 
                      FROM SacPesquisas 
                      WHERE Tipo = 'P'
                        AND CodCliente = @cliente
                        AND CodOS = @planilha";
                command.Parameters.Add("@cliente", SqlDbType.Int).Value = cliente;
                command.Parameters.Add("@planilha", SqlDbType.Int).Value = planilha;
                using (var result = command.ExecuteReader())
                {
                    // One matching row is enough to make it invalid; the row's contents are not
                    // read.
                    if (result.Read())
                    {
                        retorno["valido"] = false;
                    }
                    return retorno;
                }
            }
        }
    }

    /// <summary>
    /// Inserts one survey row and builds the column and value lists at run time. The fixed columns
    /// come first, then one P&lt;n&gt; column for each answer, where n is the answer's ordem.
    /// Returns true after the insert. Any exception is replaced by a new Exception whose message
    /// starts with "SACPesquisas: ", without the original attached.
    /// </summary>
    public static bool GravarPesquisaOs(dynamic pesquisa)
    {
        try
        {
            string sql1 = "INSERT INTO SACPesquisas ";
            string sql2 = "(CodCliente, Tipo, Data, Usuário, Contato, Sugestão, CodOS, NãoOpinou, NPS";
            // Data is set on the server by getDate(), and NãoOpinou is always written as 'FALSE'.
            // Both lists are left open so the answer columns can be appended.
            string sql3 = " VALUES (@cliente, @tipo, getDate(), @usuario, @contato, @sugestao, @codigoOs, 'FALSE', @nps";

            using (var connection = new SqlConnection(Funcoes.ConnString()))
            {
                connection.Open();
                using (var cmd = new SqlCommand("", connection))
                {
                    // The client value goes through Funcoes.DescriptografaSenha and must then
                    // parse as an integer, or Convert.ToInt32 throws.
                    cmd.Parameters.Add("@cliente", SqlDbType.Int).Value = Convert.ToInt32(Funcoes.DescriptografaSenha(Convert.ToString(pesquisa["cliente"])));
                    cmd.Parameters.Add("@tipo", SqlDbType.Char).Value = pesquisa["tipo"];
                    cmd.Parameters.Add("@usuario", SqlDbType.NVarChar).Value = pesquisa["usuario"];
                    cmd.Parameters.Add("@contato", SqlDbType.NVarChar).Value = pesquisa["contato"];
                    // A null sugestao is stored as an empty string, while a null nps becomes
                    // DBNull, so the NPS column is stored as NULL.
                    cmd.Parameters.Add("@sugestao", SqlDbType.NText).Value = pesquisa["sugestao"] ?? "";
                    cmd.Parameters.AddWithValue("@NPS", (pesquisa["nps"]) != null ? Convert.ToInt32(pesquisa["nps"]): DBNull.Value);
                    cmd.Parameters.Add("@codigoOs", SqlDbType.Int).Value = pesquisa["codOs"];

                    // Each answer adds its column, its placeholder and its Int parameter together,
                    // so the lists stay aligned. Answers with ordem 1 and 3 give "..., NPS, P1,
                    // P3)" and "..., @nps, @P1, @P3)". Two answers with the same ordem repeat a
                    // column and the insert fails.
                    foreach (dynamic respostas in pesquisa["respostas"] as IEnumerable<object>)
                    {
                        // ordem is converted to an integer first, so only digits reach the column
                        // and parameter names.
                        string ordemResposta = Convert.ToInt32(respostas["ordem"]).ToString();
                        sql2 += ", P" + ordemResposta;
                        sql3 += ", @P" + ordemResposta;
                        cmd.Parameters.Add("@P" + ordemResposta, SqlDbType.Int).Value = Convert.ToInt32(respostas["resposta"]);
                    }

                    sql2 = sql2 + ")";
                    sql3 = sql3 + ")";

                    // The command text is assembled only here, after every answer parameter has
                    // been added.
                    cmd.CommandText = sql1 + sql2 + sql3;

                    cmd.ExecuteNonQuery();
                    return true;
                }
            }
        }
        catch (Exception err)
        {
            throw new Exception("SACPesquisas: " + err.Message);
        }
    }

    /// <summary>
    /// Counts the answers given to question P&lt;idQuestao&gt; in one month for the selected
    /// companies and turns them into chart points. Answer codes 1 to 4 are the ratings Ótimo, Bom,
    /// Ruim and Pessimo; codes 5 and 6 are Sim and Não.
    /// </summary>
    public List<IndicadoresGraficos> RetornaIndicadores(List<ASObject> conciliadoras, string tipoPesquisa, DateTime dataBase, Int32 idQuestao, bool tpSimNao)
    {
        List<IndicadoresGraficos> lstIndicadores = new List<IndicadoresGraficos>();
        // Builds the same "0, unit, ..." list as ListaQuestoes, without the fallback count. The
        // list is compared with each survey's client unit, read from Clientes.
        string _empresas = "0";
        foreach (ASObject empresas in conciliadoras)
            if (Convert.ToBoolean(empresas["selected"]))
            {
                int empId = Convert.ToInt32(Funcoes.Pesquisa("Unidade", "Empresas", "CodEmpresa=" + Convert.ToInt32(empresas["codEmpresa"])));
                if (_empresas.Equals(String.Empty))
                    _empresas = empId.ToString();
                else
                    _empresas = _empresas + ", " + empId.ToString();
            }

        // valor[n] counts the surveys answered with code n. Codes must lie from 0 to 6 to fit the
        // array, and index 0 is never reported.
        int[] valor = new int[7];
        using (var connection = new SqlConnection(Funcoes.ConnString()))
        {
            connection.Open();
            using (var command = new SqlCommand())
            {
                // The question number picks the column, so idQuestao 3 reads P3 As Resp. The month
                // and year of dataBase are inlined, so a base date in month 3 keeps only surveys
                // whose Data falls in month 3 of the same year.
                command.CommandText = @"Select P" + idQuestao +" As Resp "+
                                        "From SACPesquisas " +
                                        "Where Tipo=@tipo And (Select Unidade From Clientes Where CodCliente=SacPesquisas.CodCliente)in("+_empresas+") " +
                                        "And Month(Data)=" + dataBase.Month + " And Year(Data)=" + dataBase.Year + " "+
                                        "Order By CodInterno";
                command.Parameters.AddWithValue("@tipo", tipoPesquisa ?? "");
                command.Connection = connection;
                using (var result = command.ExecuteReader())
                {
                    while (result.Read())
                        valor[Convert.ToInt32(Funcoes.DbNull(result, "Resp"))]++;
                }
            }

            // Codes 1 to 6 become points when they have answers. Yes/no questions also always show
            // Sim and Não, and rating questions always show the four ratings, even at zero.
            // Example: tpSimNao false with valor[1]=3 and valor[5]=1 yields Ótimo 3, Bom 0, Ruim
            // 0, Pessimo 0, Sim 1.
            for (int i = 1; i < 7; i++)
                if (valor[i] > 0 || (tpSimNao && i >= 5) || (!tpSimNao && i < 5))
                {
                    IndicadoresGraficos indicadorGrafico = new IndicadoresGraficos();
                    switch (i)
                    {
                        case 1: indicadorGrafico.indicador = "Ótimo"; break;
                        case 2: indicadorGrafico.indicador = "Bom"; break;
                        case 3: indicadorGrafico.indicador = "Ruim"; break;
                        case 4: indicadorGrafico.indicador = "Pessimo"; break;
                        case 5: indicadorGrafico.indicador = "Sim"; break;
                        case 6: indicadorGrafico.indicador = "Não"; break;
                    }
                    indicadorGrafico.valor = valor[i];
                    lstIndicadores.Add(indicadorGrafico);
                }
        }
        return lstIndicadores;
    }

    /// <summary>
    /// Returns the RazãoSocial of the company linked through the complaint's client, or an empty
    /// string when the complaint is not found. The survey join adds nothing to the selected column,
    /// and only the first row is read.
    /// </summary>
    public static string getRazaoSocialSacAcompanhamentoReclamacao(int codigoSac)
    {
        using (var connection = new SqlConnection(Funcoes.ConnString()))
        {
            string retorno = string.Empty;
            string sql = @"SELECT E.RazãoSocial
                  FROM SAcReclamações R
                  LEFT JOIN Clientes C ON C.CodCliente = R.Cliente
                  LEFT JOIN Empresas E ON E.CodEmpresa = C.Empresa
                  LEFT JOIN SacPesquisas sac ON (sac.CodOs = R.codInterno AND sac.Tipo = 'R')
                  WHERE R.CodInterno = @codigo";
            connection.Open();
            using (var command = new SqlCommand(sql, connection))
            {
                command.Parameters.Add("@codigo", SqlDbType.Int).Value = codigoSac;

                using (var result = command.ExecuteReader())
                {
                    if (result.Read())
                    {
                        retorno = Convert.ToString(Funcoes.DbNull(result, "RazãoSocial"));
                    }
                    return retorno;
                }
            }
        }
    }

    /// <summary>
    /// Returns the RazãoSocial of the client's company, or an empty string when the client does not
    /// exist or its company has no name.
    /// </summary>
    public static string getRazaoSocialPeriodica(int CodCliente)
    {
        using (var connection = new SqlConnection(Funcoes.ConnString()))
        {
            string retorno = string.Empty;
            string sql = @"SELECT E.RazãoSocial
                  FROM Clientes C
                  LEFT JOIN Empresas E ON (E.CodEmpresa = C.Empresa)
                  WHERE C.CodCliente = @codCliente";
            connection.Open();
            using (var command = new SqlCommand(sql, connection))
            {
                command.Parameters.Add("@codCliente", SqlDbType.Int).Value = CodCliente;

                using (var result = command.ExecuteReader())
                {
                    if (result.Read())
                    {
                        retorno = Convert.ToString(Funcoes.DbNull(result, "RazãoSocial"));
                    }
                    return retorno;
                }
            }
        }
    }

    /// <summary>
    /// Returns the RazãoSocial of a service order's company. Because of the inner join, an order
    /// whose Empresa has no Empresas row returns an empty string, just like a missing order.
    /// </summary>
    public static string getRazaoSocialSacOs(int codigoOs)
    {
        using (var connection = new SqlConnection(Funcoes.ConnString()))
        {
            string retorno = string.Empty;
            string sql = @"SELECT E.RazãoSocial
                  FROM OSs O
                  LEFT JOIN SacPesquisas S ON (S.CodOs = O.Planílha AND S.Tipo IN ('M', 'I'))
                  INNER JOIN Empresas E ON (E.CodEmpresa = O.Empresa)
                  WHERE O.CodInterno = @codigo";
            connection.Open();
            using (var command = new SqlCommand(sql, connection))
            {
                command.Parameters.Add("@codigo", SqlDbType.Int).Value = codigoOs;

                using (var result = command.ExecuteReader())
                {
                    if (result.Read())
                    {
                        retorno = Convert.ToString(Funcoes.DbNull(result, "RazãoSocial"));
                    }
                    return retorno;
                }
            }
        }
    }
    /// <summary>
    /// Same lookup as getRazaoSocialSacAcompanhamentoReclamacao, but it returns the Fantasia
    /// column. It returns an empty string when the complaint is not found.
    /// </summary>
    public static string getFantasiaSacAcompanhamentoReclamacao(int codigoSac)
    {
        using (var connection = new SqlConnection(Funcoes.ConnString()))
        {
            string retorno = string.Empty;
            string sql = @"SELECT E.Fantasia
                  FROM SAcReclamações R
                  LEFT JOIN Clientes C ON C.CodCliente = R.Cliente
                  LEFT JOIN Empresas E ON E.CodEmpresa = C.Empresa
                  LEFT JOIN SacPesquisas sac ON (sac.CodOs = R.codInterno AND sac.Tipo = 'R')
                  WHERE R.CodInterno = @codigo";
            connection.Open();
            using (var command = new SqlCommand(sql, connection))
            {
                command.Parameters.Add("@codigo", SqlDbType.Int).Value = codigoSac;

                using (var result = command.ExecuteReader())
                {
                    if (result.Read())
                    {
                        retorno = Convert.ToString(Funcoes.DbNull(result, "Fantasia"));
                    }
                    return retorno;
                }
            }
        }
    }

    /// <summary>
    /// Same lookup as getRazaoSocialPeriodica, but it returns Fantasia.
    /// </summary>
    public static string getFantasiaPeriodica(int CodCliente)
    {
        using (var connection = new SqlConnection(Funcoes.ConnString()))
        {
            string retorno = string.Empty;
            string sql = @"SELECT E.Fantasia
                  FROM Clientes C
                  LEFT JOIN Empresas E ON (E.CodEmpresa = C.Empresa)
                  WHERE C.CodCliente = @codCliente";
            connection.Open();
            using (var command = new SqlCommand(sql, connection))
            {
                command.Parameters.Add("@codCliente", SqlDbType.Int).Value = CodCliente;

                using (var result = command.ExecuteReader())
                {
                    if (result.Read())
                    {
                        retorno = Convert.ToString(Funcoes.DbNull(result, "Fantasia"));
                    }
                    return retorno;
                }
            }
        }
    }

    /// <summary>
    /// Same lookup as getRazaoSocialSacOs, but it returns Fantasia. The inner join again gives an
    /// empty string when the order's company is missing.
    /// </summary>
    public static string getFantasiaSacOs(int codigoOs)
    {
        using (var connection = new SqlConnection(Funcoes.ConnString()))
        {
            string retorno = string.Empty;
            string sql = @"SELECT E.Fantasia
                  FROM OSs O
                  LEFT JOIN SacPesquisas S ON (S.CodOs = O.Planílha AND S.Tipo IN ('M', 'I'))
                  INNER JOIN Empresas E ON (E.CodEmpresa = O.Empresa)
                  WHERE O.CodInterno = @codigo";
            connection.Open();
            using (var command = new SqlCommand(sql, connection))
            {
                command.Parameters.Add("@codigo", SqlDbType.Int).Value = codigoOs;

                using (var result = command.ExecuteReader())
                {
                    if (result.Read())
                    {
                        retorno = Convert.ToString(Funcoes.DbNull(result, "Fantasia"));
                    }
                    return retorno;
                }
            }
        }
    }

    /// <summary>
    /// Returns the company code for a complaint, or 0 when the complaint is not found. When a row
    /// is found, it also writes that company's logo file through SaveLogo before returning.
    /// </summary>
    public static int getLogoSacAcompanhamentoReclamacao(int codigoSac)
    {
        using (var connection = new SqlConnection(Funcoes.ConnString()))
        {
            int retorno = 0;
            string sql = @"SELECT E.CodEmpresa
                  FROM SAcReclamações R
                  LEFT JOIN Clientes C ON C.CodCliente = R.Cliente
                  LEFT JOIN Empresas E ON E.CodEmpresa = C.Empresa
                  LEFT JOIN SacPesquisas sac ON (sac.CodOs = R.codInterno AND sac.Tipo = 'R')
                  WHERE R.CodInterno = @codigo";
            connection.Open();
            using (var command = new SqlCommand(sql, connection))
            {
                command.Parameters.Add("@codigo", SqlDbType.Int).Value = codigoSac;

                using (var result = command.ExecuteReader())
                {
                    if (result.Read())
                    {
                        // SaveLogo runs while this reader is still open. It does its own lookup,
                        // so this connection is not shared with it.
                        retorno = Convert.ToInt32(Funcoes.DbNull(result, "CodEmpresa"));
                        SaveLogo(retorno);
                    }
                    return retorno;
                }
            }
        }
    }

    /// <summary>
    /// Returns the client's company code, or 0 when the client is not found. A found row also
    /// triggers SaveLogo for that company.
    /// </summary>
    public static int getLogoPeriodica(int CodCliente)
    {
        using (var connection = new SqlConnection(Funcoes.ConnString()))
        {
            int retorno = 0;
            string sql = @"SELECT E.CodEmpresa
                  FROM Clientes C
                  LEFT JOIN Empresas E ON (E.CodEmpresa = C.Empresa)
                  WHERE C.CodCliente = @codCliente";
            connection.Open();
            using (var command = new SqlCommand(sql, connection))
            {
                command.Parameters.Add("@codCliente", SqlDbType.Int).Value = CodCliente;

                using (var result = command.ExecuteReader())
                {
                    if (result.Read())
                    {
                        retorno = Convert.ToInt32(Funcoes.DbNull(result, "CodEmpresa"));
                        SaveLogo(retorno);
                    }
                    return retorno;
                }
            }
        }
    }

    /// <summary>
    /// Returns the company code of a service order, or 0 when no row is found. As in the other logo
    /// getters, a found row also writes the logo file.
    /// </summary>
    public static int getLogoSacOs(int codigoOs)
    {
        using (var connection = new SqlConnection(Funcoes.ConnString()))
        {
            int retorno = 0;
            string sql = @"SELECT E.CodEmpresa
                  FROM OSs O
                  LEFT JOIN SacPesquisas S ON (S.CodOs = O.Planílha AND S.Tipo IN ('M', 'I'))
                  INNER JOIN Empresas E ON (E.CodEmpresa = O.Empresa)
                  WHERE O.CodInterno = @codigo";
            connection.Open();
            using (var command = new SqlCommand(sql, connection))
            {
                command.Parameters.Add("@codigo", SqlDbType.Int).Value = codigoOs;

                using (var result = command.ExecuteReader())
                {
                    if (result.Read())
                    {
                        retorno = Convert.ToInt32(Funcoes.DbNull(result, "CodEmpresa"));
                        SaveLogo(retorno);
                    }
                    return retorno;
                }
            }
        }
    }

    /// <summary>
    /// Writes the company's Logo bytes from Empresas to an image file named Logo&lt;code&gt;.jpg
    /// under TempFiles at the application root. For example, company 12 gives TempFiles\Logo12.jpg.
    /// It needs a current HttpContext for MapPath. Nothing is written when the logo is null.
    /// </summary>
    private static void SaveLogo(int codEmpresa)
    {
        using (var connection = new SqlConnection(Funcoes.ConnString()))
        {
            // The cast requires the lookup to return a byte array or null.
            var logoImg = (byte[])Funcoes.Pesquisa("Logo", "Empresas", "CodEmpresa=" + codEmpresa);
            if (logoImg != null)
            {
                var img = new System.Drawing.Bitmap(Inside.ServiceTools.Imagem.ObterImage(logoImg));
                // MapPath("~") gives the application root, and "TempFiles" is appended to it
                // directly. The path goes through Funcoes.ValidaDiretorio before the image is
                // saved.
                string path = System.Web.HttpContext.Current.Server.MapPath("~") + "TempFiles";
                Funcoes.ValidaDiretorio(path);
                img.Save(path + String.Format("\\Logo{0}.jpg", codEmpresa));
            }
        }
    }
}
