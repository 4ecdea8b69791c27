/*
 * Serves movement reports over remoting. It reads the default connection settings for one or more
 * units from the main database, then queries that remote database for vehicle arrival times
 * ("DT_Viatura_No_Local") and closing notes. Each public method repeats the same two steps: look
 * up the connection row, then build a SqlConnectionStringBuilder and run its own query. If no
 * connection row is found, each method skips the remote query and returns an empty list.
 * listaDeslocamentos also uses this class as its own result record: it fills razao, chave, the
 * counts and media on new instances, and ordenaLista sorts those by count.
 */
using FluorineFx;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web;

[RemotingService]
public class Deslocamentos
{
    /// <summary>
    /// Group label used by listaDeslocamentos. It starts empty, so the first row read there usually
    /// differs from it and opens a new group.
    /// </summary>
    public string razao = String.Empty;
    public string chave = String.Empty;

    /// <summary>
    /// One movement row: arrival time and closing text. idCentral and particao are only filled by
    /// listaDeslocamentos, which trims them.
    /// </summary>
    public struct DeslocamentoItem
    {
        public string idCentral;
        public string particao;
        public DateTime noLocal;
        public string textoFechamento;
    }

    /// <summary>
    /// One row or group of rows for a central and partition. quantidade counts the entries in
    /// deslocamentos when built by listaDeslocamentosSigma.
    /// </summary>
    public struct DeslocamentoLista
    {
        public string idCentral;
        public string particao;
        public string razao;
        public long quantidade;
        public DateTime noLocal;
        public string textoFechamento;
        public List<DeslocamentoItem> deslocamentos;
    }

    /// <summary>
    /// Movements in this group within the requested period. ordenaLista sorts on this value in
    /// descending order.
    /// </summary>
    public long quantidade = 0;
    /// <summary>
    /// Per-month counts for the three months before the period, in order of the months that
    /// actually have rows (see Guardar in listaDeslocamentos).
    /// </summary>
    public long quantidadeA = 0;
    public long quantidadeB = 0;
    public long quantidadeC = 0;
    /// <summary>
    /// This group's share of all movements in the period, as a percentage rounded to two places.
    /// </summary>
    public decimal media = 0;
    public List<DeslocamentoItem> deslocamentos;

    /// <summary>
    /// Returns one DeslocamentoLista per consecutive (ID_Central, Particao) run of rows. The rows
    /// come from HISTORICO_ALARME for the unit of the given company, between the start of
    /// dataInicial and the end of dataFinal.
    /// </summary>
    public List<DeslocamentoLista> listaDeslocamentosSigma(int conciliadora, DateTime dataInicial, DateTime dataFinal)
    {
        string connString = Funcoes.RetornaConciliadas(conciliadora);
        string data1 = String.Format("{0:MM/dd/yyyy}", dataInicial);
        string data2 = String.Format("{0:MM/dd/yyyy}", dataFinal);
        // Maps the company code to its unit through Funcoes.Pesquisa. The result is used to pick
        // the unit's default connection row.
        long idEmpresa = Convert.ToInt32(Funcoes.Pesquisa("Unidade", "Empresas", "CodEmpresa=" + conciliadora));
        List<DeslocamentoLista> listaConsulta = new List<DeslocamentoLista>();
        string servidor = "";
        string banco = "";
        string usuario = "";
        string senha = "";
        long idSigma = 0;
        DeslocamentoLista itemConsulta = new DeslocamentoLista();

        SqlConnection myCon = new SqlConnection();
        SqlCommand myCommand = new SqlCommand();
        using (myCon = new SqlConnection(Funcoes.ConnString(false)))
        {
            myCon.Open();
            using (SqlCommand cmd = new SqlCommand())
            {
                // TOP 1 limits the loop below to at most one row. With no matching row, servidor
                // stays empty and an empty list is returned.
                cmd.CommandText = "Select TOP 1 * From ConexãoSigma Where Unidade=" + idEmpresa + " AND ConexãoPadrão = 1";
                cmd.Connection = myCon;
                using (SqlDataReader myReader = cmd.ExecuteReader())
                {
                    while (myReader.Read())
                    {
                        servidor = Convert.ToString(Funcoes.DbNull(myReader, "Servidor"));
                        banco = Convert.ToString(Funcoes.DbNull(myReader, "Banco"));
                        usuario = Convert.ToString(Funcoes.DbNull(myReader, "Usuário"));
                        senha = Convert.ToString(Funcoes.DbNull(myReader, "Senha"));
                        idSigma = Convert.ToInt32(Funcoes.DbNull(myReader, "idSigma"));
                    }
                    myReader.Close();
                }
            }
        }
        // Only query the remote database when a server name was read.
        if (!servidor.Equals(""))
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder["Data Source"] = servidor;
            builder.IntegratedSecurity = false;
            builder.InitialCatalog = banco;
            builder.UserID = usuario;
            builder.Password = senha;
            using (SqlConnection myLocalCon = new SqlConnection(builder.ConnectionString))
            {
                myLocalCon.Open();
                using (SqlCommand myLocalCommand = new SqlCommand())
                {
                    // The dates are formatted MM/dd/yyyy and padded with 00:00:00 and 23:59:59 so
                    // whole days are covered. Ordering by ID_Central, Particao and then time is
                    // what makes the grouping below work, since groups are only split when one of
                    // these two keys changes.
                    myLocalCommand.CommandText = "Select dbCentral.ID_Central, dbCentral.Particao, dbCentral.Razao, DT_Viatura_No_Local, TX_Observacao_Fechamento From HISTORICO_ALARME Inner Join dbCentral On HISTORICO_ALARME.CD_Cliente=dbCentral.CD_Cliente Where (DT_Viatura_No_Local Between '" + data1 + " 00:00:00' And '" + data2 + " 23:59:59') And ID_Empresa In (" + idSigma + ") Order By dbCentral.ID_Central, dbCentral.Particao, DT_Viatura_No_Local";
                    myLocalCommand.Connection = myLocalCon;
                    using (SqlDataReader myLocalReader = myLocalCommand.ExecuteReader())
                    {
                        while (myLocalReader.Read())
                        {
                            // itemConsulta starts with a null idCentral, so the first row always
                            // opens a group. For example, rows for keys (A,1),(A,1),(A,2) give two
                            // groups with quantidade 2 and 1.
                            if (!Convert.ToString(Funcoes.DbNull(myLocalReader, "ID_Central")).Equals(itemConsulta.idCentral) || !Convert.ToString(Funcoes.DbNull(myLocalReader, "Particao")).Equals(itemConsulta.particao))
                            {
                                // The quantidade check keeps the initial empty struct out of the
                                // result.
                                if (itemConsulta.quantidade > 0)
                                {
                                    listaConsulta.Add(itemConsulta);
                                }
                                itemConsulta = new DeslocamentoLista();
                                itemConsulta.idCentral = Convert.ToString(Funcoes.DbNull(myLocalReader, "ID_Central"));
                                itemConsulta.particao = Convert.ToString(Funcoes.DbNull(myLocalReader, "Particao"));
                                itemConsulta.razao = Convert.ToString(Funcoes.DbNull(myLocalReader, "Razao"));
                                itemConsulta.deslocamentos = new List<DeslocamentoItem>();
                            }
                            DeslocamentoItem itemDeslocamento = new DeslocamentoItem();
                            itemDeslocamento.noLocal = Convert.ToDateTime(Funcoes.DbNull(myLocalReader, "DT_Viatura_No_Local"));
                            itemDeslocamento.textoFechamento = Convert.ToString(Funcoes.DbNull(myLocalReader, "TX_Observacao_Fechamento"));
                            // itemConsulta is a struct held in a local variable, so these changes
                            // land on the group that will be added later.
                            itemConsulta.quantidade++;
                            itemConsulta.deslocamentos.Add(itemDeslocamento);
                        }
                        myLocalReader.Close();
                    }
                }
            }
        }
        // The last group never meets a key change, so it is added here after the reader ends.
        if (itemConsulta.quantidade > 0)
        {
            listaConsulta.Add(itemConsulta);
        }
        return listaConsulta;
    }

    /// <summary>
    /// Returns monthly movement counts for the selected units, one IndicadoresGraficos per month
    /// with rows. It covers the span from the first day of the current month one year ago up to
    /// now.
    /// </summary>
    public List<IndicadoresGraficos> retornaIndices(List<ASObject> conciliadoras)
    {
        Funcoes.retornaConciliadas(conciliadoras);

        List<IndicadoresGraficos> listaConsulta = new List<IndicadoresGraficos>();
        string servidor = "";
        string banco = "";
        string usuario = "";
        string senha = "";
        string idSigma = "";

        string dataInicial = Funcoes.truncarData(new DateTime(DateTime.Now.Year - 1, DateTime.Now.Month, 1), true);

        SqlConnection myCon = new SqlConnection();
        SqlCommand myCommand = new SqlCommand();

        // emps starts as "0", so each selected unit is appended after ", ". The IN list stays
        // valid even when nothing is selected, for example "0, 5, 9".
        string emps = "0";

        foreach (ASObject oEmpresa in conciliadoras)
        {
            if (Convert.ToBoolean(oEmpresa["selected"]))
            {
                long idEmpresa = Convert.ToInt32(Funcoes.Pesquisa("Unidade", "Empresas", "CodEmpresa=" + Convert.ToInt64(oEmpresa["codEmpresa"])));

                if (emps.Equals(string.Empty))
                {
                    emps = idEmpresa.ToString();
                }
                else
                {
                    emps = emps + ", " + idEmpresa.ToString();
                }
            }
        }

        using (myCon = new SqlConnection(Funcoes.ConnString(false)))
        {
            myCon.Open();
            using (SqlCommand cmd = new SqlCommand())
            {

                // Several units may match. idSigma collects every idSigma, but the server,
                // database and credentials come from the last row read.
                cmd.CommandText = "Select * From ConexãoSigma Where Unidade in(" + emps + ") AND ConexãoPadrão = 1";
                cmd.Connection = myCon;
                using (SqlDataReader myReader = cmd.ExecuteReader())
                {
                    while (myReader.Read())
                    {
                        servidor = Convert.ToString(Funcoes.DbNull(myReader, "Servidor"));
                        banco = Convert.ToString(Funcoes.DbNull(myReader, "Banco"));
                        usuario = Convert.ToString(Funcoes.DbNull(myReader, "Usuário"));
                        senha = Convert.ToString(Funcoes.DbNull(myReader, "Senha"));
                        // This builds a comma-separated list such as "3, 7" for the ID_Empresa IN
                        // filter below.
                        idSigma += (idSigma.Equals(string.Empty) ? "" : ", ") + Convert.ToInt32(Funcoes.DbNull(myReader, "idSigma"));
                    }
                    myReader.Close();
                }
            }
        }
        if (!servidor.Equals(""))
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder["Data Source"] = servidor;
            builder.IntegratedSecurity = false;
            builder.InitialCatalog = banco;
            builder.UserID = usuario;
            builder.Password = senha;
            using (SqlConnection myLocalCon = new SqlConnection(builder.ConnectionString))
            {
                myLocalCon.Open();
                using (SqlCommand myLocalCommand = new SqlCommand())
                {
                    IndicadoresGraficos item = new IndicadoresGraficos();
                    // Groups rows by year and month in ascending order, so months with no
                    // movements produce no entry.
                    myLocalCommand.CommandText = "Select Month(DT_Viatura_No_Local) As Mês , Year(DT_Viatura_No_Local) As Ano, Count(DT_Viatura_No_Local) As Deslocamentos From View_Historico Inner Join dbCentral On View_Historico.CD_Cliente=dbCentral.CD_Cliente Where DT_Viatura_No_Local>='" + dataInicial + "' And ID_Empresa In (" + idSigma + ") Group By Year(DT_Viatura_No_Local), Month(DT_Viatura_No_Local) Order By Year(DT_Viatura_No_Local), Month(DT_Viatura_No_Local)";
                    myLocalCommand.Connection = myLocalCon;
                    using (SqlDataReader myLocalReader = myLocalCommand.ExecuteReader())
                    {
                        while (myLocalReader.Read())
                        {
                            // The label is the first three letters of the month name plus the
                            // year, for example month 3 of year Y gives the first three letters of
                            // its name followed by "/Y". This assumes nomeMes returns at least
                            // three characters.
                            string mes = Funcoes.nomeMes(Convert.ToInt32(Funcoes.DbNull(myLocalReader, "Mês")));
                            mes = mes.Substring(0, 3);
                            mes = mes + "/" + Convert.ToInt32(Funcoes.DbNull(myLocalReader, "Ano"));
                            item = new IndicadoresGraficos();
                            item.indicador = mes;
                            item.quantidade = Convert.ToInt32(Funcoes.DbNull(myLocalReader, "Deslocamentos"));
                            listaConsulta.Add(item);
                        }
                        myLocalReader.Close();
                    }
                }
            }
        }
        return listaConsulta;
    }

    /// <summary>
    /// Groups the period's movements by client name (razao) into Deslocamentos records. It sets
    /// each group's percentage of the total and fills counts for up to three months before
    /// dataInicial's month. The result is sorted by count in descending order.
    /// </summary>
    public List<Deslocamentos> listaDeslocamentos(List<ASObject> conciliadoras, DateTime dataInicial, DateTime dataFinal)
    {
        // data1 is the first day of the month three months before dataInicial. data2 is the last
        // day of the previous month. With dataInicial in May, this spans February 1 through April
        // 30.
        string data1 = Funcoes.truncarData(new DateTime(dataInicial.AddMonths(-3).Year, dataInicial.AddMonths(-3).Month, 1), true);
        string data2 = Funcoes.truncarData(new DateTime(dataInicial.AddMonths(-1).Year, dataInicial.AddMonths(-1).Month, DateTime.DaysInMonth(dataInicial.AddMonths(-1).Year, dataInicial.AddMonths(-1).Month)), false);

        string emps = "0";
        foreach (ASObject oEmpresa in conciliadoras)
        {
            if (Convert.ToBoolean(oEmpresa["selected"]))
            {
                long idEmpresa = Convert.ToInt32(Funcoes.Pesquisa("Unidade", "Empresas", "CodEmpresa=" + Convert.ToInt64(oEmpresa["codEmpresa"])));

                if (emps.Equals(string.Empty))
                {
                    emps = idEmpresa.ToString();
                }
                else
                {
                    emps = emps + ", " + idEmpresa.ToString();
                }
            }
        }

        // Total movements across all groups. It is the denominator for media.
        long quantidade = 0;
        List<Deslocamentos> listaConsulta = new List<Deslocamentos>();
        string servidor = "";
        string banco = "";
        string usuario = "";
        string senha = "";
        string idSigma = "";

        SqlConnection myCon = new SqlConnection();
        SqlCommand myCommand = new SqlCommand();
        using (myCon = new SqlConnection(Funcoes.ConnString(false)))
        {
            myCon.Open();
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.CommandText = "Select * From ConexãoSigma Where Unidade in(" + emps + ") AND ConexãoPadrão = 1";
                cmd.Connection = myCon;
                using (SqlDataReader myReader = cmd.ExecuteReader())
                {
                    while (myReader.Read())
                    {
                        servidor = Convert.ToString(Funcoes.DbNull(myReader, "Servidor"));
                        banco = Convert.ToString(Funcoes.DbNull(myReader, "Banco"));
                        usuario = Convert.ToString(Funcoes.DbNull(myReader, "Usuário"));
                        senha = Convert.ToString(Funcoes.DbNull(myReader, "Senha"));
                        idSigma += (idSigma.Equals(string.Empty) ? "" : ", ") + Convert.ToInt32(Funcoes.DbNull(myReader, "idSigma"));
                    }
                    myReader.Close();
                }
            }
        }
        if (!servidor.Equals(""))
        {
            List<DeslocamentoLista> listaDeslocamentos = new List<DeslocamentoLista>();

            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder["Data Source"] = servidor;
            builder.IntegratedSecurity = false;
            builder.InitialCatalog = banco;
            builder.UserID = usuario;
            builder.Password = senha;

            using (SqlConnection myLocalCon = new SqlConnection(builder.ConnectionString))
            {
                myLocalCon.Open();
                using (SqlCommand myLocalCommand = new SqlCommand())
                {
                    myLocalCommand.Connection = myLocalCon;
                    // Rows are read into a flat list first, so the connection is closed before
                    // grouping and before the per-group queries open new connections.
                    myLocalCommand.CommandText = "Select dbCentral.ID_Central, dbCentral.Particao, dbCentral.Razao, DT_Viatura_No_Local, TX_Observacao_Fechamento From View_Historico Inner Join dbCentral On View_Historico.CD_Cliente=dbCentral.CD_Cliente Where (DT_Viatura_No_Local Between '" + Funcoes.truncarData(dataInicial, true) + "' And '" + Funcoes.truncarData(dataFinal, false) + "') And ID_Empresa In (" + idSigma + ") Order By dbCentral.ID_Central, dbCentral.Particao, DT_Viatura_No_Local";
                    using (SqlDataReader myLocalReader = myLocalCommand.ExecuteReader())
                    {
                        while (myLocalReader.Read())
                        {
                            DeslocamentoLista itemConsulta = new DeslocamentoLista();
                            itemConsulta.razao = Convert.ToString(Funcoes.DbNull(myLocalReader, "Razao"));
                            itemConsulta.noLocal = Convert.ToDateTime(Funcoes.DbNull(myLocalReader, "DT_Viatura_No_Local"));
                            itemConsulta.textoFechamento = Convert.ToString(Funcoes.DbNull(myLocalReader, "TX_Observacao_Fechamento"));
                            itemConsulta.idCentral = Convert.ToString(Funcoes.DbNull(myLocalReader, "ID_Central"));
                            itemConsulta.particao = Convert.ToString(Funcoes.DbNull(myLocalReader, "Particao"));
                            listaDeslocamentos.Add(itemConsulta);
                        }
                        myLocalReader.Close();
                    }
                }
            }

            Deslocamentos item = new Deslocamentos();

            foreach (DeslocamentoLista itemLista in listaDeslocamentos)
            {
                // Groups break when the trimmed, case-insensitive razao changes between
                // consecutive rows. Because rows are ordered by central and partition, the same
                // name appearing in separated runs yields separate groups.
                if (!item.razao.ToLower().Trim().Equals(itemLista.razao.ToLower().Trim()))
                {
                    if (item.quantidade > 0)
                    {
                        listaConsulta.Add(item);
                    }
                    item = new Deslocamentos();
                    item.razao = itemLista.razao;
                    // Only the first row's central becomes chave. Later rows in the same group may
                    // carry other centrals, but those are not used in the history query.
                    item.chave = itemLista.idCentral;
                    item.deslocamentos = new List<DeslocamentoItem>();
                }
                DeslocamentoItem itemDeslocamentos = new DeslocamentoItem();
                itemDeslocamentos.noLocal = itemLista.noLocal;
                itemDeslocamentos.textoFechamento = itemLista.textoFechamento;
                itemDeslocamentos.idCentral = itemLista.idCentral.Trim();
                itemDeslocamentos.particao = itemLista.particao.Trim();
                quantidade++;
                item.quantidade++;
                item.deslocamentos.Add(itemDeslocamentos);
            }
            // Add the last open group, which no name change would have flushed.
            if (item.quantidade > 0)
            {
                listaConsulta.Add(item);
            }

            // Every group here has quantidade above zero, so the total quantidade is also above
            // zero and the division for media is defined.
            foreach (Deslocamentos item2 in listaConsulta)
            {
                int parcial = 0;
                int mesControle = 0;
                int sequenciaFiltradas = 0;
                // the count of the month in sequence 1, 2 or 3
                void Guardar(int sequencia)
                {
                    switch (sequencia)
                    {
                        case 1:
                            item2.quantidadeA = parcial;
                            break;
                        case 2:
                            item2.quantidadeB = parcial;
                            break;
                        case 3:
                            item2.quantidadeC = parcial;
                            break;
                    }
                }
                // For example, 5 movements out of a total of 20 gives 25.00.
                item2.media = Math.Round(100 * Convert.ToDecimal(item2.quantidade) / Convert.ToDecimal(quantidade), 2);
                using (SqlConnection myLocalCon = new SqlConnection(builder.ConnectionString))
                {
                    myLocalCon.Open();
                    using (SqlCommand myLocalCommand = new SqlCommand())
                    {
                        myLocalCommand.Connection = myLocalCon;
                        // Runs once per group on a new connection. It reads that central's arrival
                        // times in the three-month window, in time order, so rows of the same
                        // month are consecutive.
                        myLocalCommand.CommandText = "Select DT_Viatura_No_Local From View_Historico  Inner Join dbCentral On View_Historico.CD_Cliente=dbCentral.CD_Cliente Where (DT_Viatura_No_Local Between '" + data1 + "' And '" + data2 + "') And ID_Empresa In (" + idSigma + ") And ID_Central = @idCentral Order By DT_Viatura_No_Local";
                        myLocalCommand.Parameters.AddWithValue("@idCentral", item2.chave.Trim());
                        using (SqlDataReader myLocalReader = myLocalCommand.ExecuteReader())
                        {
                            while (myLocalReader.Read())
                            {
                                // mesControle 0 means no row seen yet, so the first row sets the
                                // starting month without closing a count.
                                if (mesControle == 0)
                                {
                                    mesControle = Convert.ToDateTime(Funcoes.DbNull(myLocalReader, "DT_Viatura_No_Local")).Month;
                                }
                                // On a month change, the previous month's count is stored and
                                // counting restarts. Rows in months 1,1,2,2,2,3 give A=2 and B=3,
                                // and C=1 after the loop. Months without rows are skipped rather
                                // than stored as zero.
                                if (mesControle != Convert.ToDateTime(Funcoes.DbNull(myLocalReader, "DT_Viatura_No_Local")).Month)
                                {
                                    sequenciaFiltradas++;
                                    Guardar(sequenciaFiltradas);
                                    mesControle = Convert.ToDateTime(Funcoes.DbNull(myLocalReader, "DT_Viatura_No_Local")).Month;
                                    parcial = 0;
                                }
                                parcial++;
                            }
                            // With no rows at all, this stores 0 in quantidadeA.
                            Guardar(sequenciaFiltradas + 1);   // the last month's count
                            myLocalReader.Close();
                        }
                    }
                }
            }
        }
        return ordenaLista(listaConsulta);
    }

    /// <summary>
    /// Sorts the list in place, with the highest quantidade first, and returns the same list
    /// instance. List.Sort is not stable, so groups with equal counts may come back in any order.
    /// </summary>
    private List<Deslocamentos> ordenaLista(List<Deslocamentos> lista)
    {
        lista.Sort(delegate (Deslocamentos obj1, Deslocamentos obj2)
        {
            return obj2.quantidade.CompareTo(obj1.quantidade);
        });
        return lista;
    }
}
