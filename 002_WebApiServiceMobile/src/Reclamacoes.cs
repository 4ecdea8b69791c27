/*
 * Reads and writes customer complaint records in the SACReclamações table through ADO.NET, and the
 * class is exposed as a FluorineFx remoting service whose public fields also serve as the record
 * shape sent to clients. Saving either inserts a row flagged as coming from the portal and returns
 * its new identity, or updates the contact and text of an existing row. The portal readers return
 * one customer's complaints together with the complaint types stored in DadosEntidades. The
 * back-office readers turn the selected conciliadoras into a list of units, then either label each
 * open complaint with a status and a Red/Yellow/Blue deadline colour or count complaints per month
 * for charts. Each method opens and disposes its own connection, so no state is shared between
 * calls apart from the database.
 */
using FluorineFx;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;

/// <summary>
/// The RemotingService attribute makes the public methods callable from FluorineFx remoting
/// clients, and the public fields are what those clients receive for each record.
/// </summary>
[RemotingService]
public class Reclamacoes
{
    /// <summary>
    /// Not every method fills every field. The portal readers fill codReclamacao, reclamante,
    /// reclamacao, data, hora, tipo and descricaoTipo. listaReclamacoes fills codInterno, contato,
    /// status, imagem and the action fields instead. Any field a method leaves unset keeps its
    /// default.
    /// </summary>
    public int codCliente;
    public string reclamante = "";
    public string reclamacao = "";
    public DateTime data;
    public DateTime hora;
    public string tipo = "";
    /// <summary>
    /// Serves as the key for saving: 0 means insert a new row, and any other value is used as the
    /// CodInterno of the row to update. After an insert it receives the new identity.
    /// </summary>
    public int codReclamacao;
    public int codInterno;
    public DateTime dataAbertura;
    public string nomeCliente;
    public string contato;
    public string status;
    public DateTime dataAcaoImediata;
    public string acaoImediata;
    public string respAcaoImediata;
    public DateTime dataAcaoCorretiva;
    public string acaoCorretiva;
    public string respAcaoCorretiva;
    public string setor;
    /// <summary>
    /// Holds a colour name rather than image data: "Red", "Yellow" or "Blue", chosen by
    /// listaReclamacoes from the relevant deadline.
    /// </summary>
    public string imagem;
    public string descricaoTipo;
    public int unidade;
    public string tipoDescricao;

    /// <summary>
    /// Inserts when codReclamacao is 0 and otherwise updates. Either way it returns codReclamacao,
    /// which the insert path also writes back into the passed object.
    /// </summary>
    public static int gravarReclamacao(Reclamacoes objReclamacoes, string usuarioContato)
    {
        try
        {
            // Funcoes.ConnString(false) supplies the connection string. This is the same call
            // every method here uses, so they all work against the same database.
            using (SqlConnection conectar = new SqlConnection(Funcoes.ConnString(false)))
            {
                conectar.Open();

                using (SqlCommand cmd = new SqlCommand())
                {
                    cmd.Connection = conectar;

                    // Adds a nullable Portal bit column to SACReclamações if it is missing. This
                    // runs on every call, so the INSERT below, which writes Portal, can also run
                    // against a database that lacks the column.
                    cmd.CommandText = @"IF NOT EXISTS 
                                        ( 
                                            SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS C 
                                            WHERE TABLE_NAME = 'SACReclamações' AND COLUMN_NAME = 'Portal'
                                        ) 
                                        BEGIN 
                                            alter table SACReclamações add Portal bit
                                        END ";
                    cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();
                }

                String strSql = "";
                // The UPDATE path changes only Contato and Reclamação. Type, customer, status and
                // the other columns of an existing complaint stay untouched.
                if (objReclamacoes.codReclamacao == 0)
                {
                    // SELECT SCOPE_IDENTITY() returns the identity generated by this INSERT in
                    // this scope. ExecuteScalar reads it as the first column of the first row.
                    strSql = "INSERT INTO SACReclamações (Data, Hora, Cliente, Contato, Usuário, Reclamação, Origem, Ação, Status, Tipo, Portal) Values (@Data, @Hora, @Cliente, @Contato, @Usuário, @Reclamação, @Origem, @Ação, @Status, @Tipo, @Portal); SELECT SCOPE_IDENTITY()";
                }
                else
                {
                    strSql = "UPDATE SACReclamações set Contato=@Contato, Reclamação=@Reclamação WHERE codInterno = @CodInterno";
                }

                using (SqlCommand cmd = new SqlCommand(strSql, conectar))
                {
                    // @Contato and @Reclamação are added before the branch because both statements
                    // use them. The other parameters are added only where their statement refers
                    // to them.
                    cmd.Parameters.Add("@Contato", SqlDbType.NVarChar).Value = objReclamacoes.reclamante;
                    cmd.Parameters.Add("@Reclamação", SqlDbType.NText).Value = objReclamacoes.reclamacao;
                    if (objReclamacoes.codReclamacao == 0)
                    {
                        // The date part is pinned to 30 Dec 1899 so only the time of day varies;
                        // the date itself goes into the separate Data column. The readers below
                        // combine the date of Data with the time of Hora.
                        DateTime horaAgora = new DateTime(1899, 12, 30, System.DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);

                        // Data receives the current day as dd/MM/yyyy text with no time part, and
                        // the conversion to DateTime happens when the command executes.
                        cmd.Parameters.Add("@Data", SqlDbType.DateTime).Value = string.Format("{0:dd/MM/yyyy}", System.DateTime.Now);
                        cmd.Parameters.Add("@Hora", SqlDbType.DateTime).Value = horaAgora;
                        cmd.Parameters.Add("@Usuário", SqlDbType.NVarChar).Value = usuarioContato;
                        // New complaints always get Origem 'C', Ação 'I', Status 'A' and Portal 1.
                        // Status 'A' is one of the two values the portal readers select, so the
                        // new row appears in their results.
                        cmd.Parameters.Add("@Origem", SqlDbType.NChar).Value = 'C';
                        cmd.Parameters.Add("@Ação", SqlDbType.NChar).Value = 'I';
                        cmd.Parameters.Add("@Status", SqlDbType.NChar).Value = 'A';
                        cmd.Parameters.Add("@Tipo", SqlDbType.NChar).Value = objReclamacoes.tipo;
                        cmd.Parameters.Add("@Cliente", SqlDbType.Int).Value = objReclamacoes.codCliente;
                        cmd.Parameters.Add("@Portal", SqlDbType.Bit).Value = 1;
                    }
                    else
                    {
                        // The object's codReclamacao is matched against the CodInterno column.
                        cmd.Parameters.Add("@CodInterno", SqlDbType.Int).Value = objReclamacoes.codReclamacao;
                    }
                    // For the UPDATE there is no result set, and the returned value is ignored
                    // because codReclamacao is already non-zero.
                    object codInserido = cmd.ExecuteScalar();
                    if (objReclamacoes.codReclamacao == 0)
                    {
                        // SCOPE_IDENTITY() yields a numeric value, and Convert.ToInt32 turns it
                        // into the int key returned to the caller.
                        objReclamacoes.codReclamacao = Convert.ToInt32(codInserido);
                    }
                    return objReclamacoes.codReclamacao;
                }
            }
        }
        catch (Exception e)
        {
            // Callers receive a plain Exception whose message is the failing component's Source
            // followed by its Message. The exception type and stack trace of the inner failure are
            // not carried along.
            throw new Exception(e.Source + " " + e.Message);
        }
    }

    /// <summary>
    /// This is an insert-only variant of gravarReclamacao with the same parameter values. It does
    /// not add the Portal column, so that column must already exist, for example after
    /// gravarReclamacao has run once.
    /// </summary>
    public static int GravarReclamacao(Reclamacoes objReclamacoes, string usuarioContato)
    {
        try
        {
            using (SqlConnection conectar = new SqlConnection(Funcoes.ConnString(false)))
            {
                conectar.Open();

                using (SqlCommand cmd = new SqlCommand(@"
                    INSERT INTO SACReclamações (Data, Hora, Cliente, Contato, Usuário, Reclamação, Origem, Ação, Status, Tipo, Portal) 
                    VALUES (@Data, @Hora, @Cliente, @Contato, @Usuário, @Reclamação, @Origem, @Ação, @Status, @Tipo, @Portal); SELECT SCOPE_IDENTITY()
                ", conectar))
                {
                    DateTime horaAgora = new DateTime(1899, 12, 30, System.DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);

                    cmd.Parameters.Add("@Data", SqlDbType.DateTime).Value = string.Format("{0:dd/MM/yyyy}", System.DateTime.Now);
                    cmd.Parameters.Add("@Hora", SqlDbType.DateTime).Value = horaAgora; 
                    cmd.Parameters.Add("@Contato", SqlDbType.NVarChar).Value = objReclamacoes.reclamante;
                    cmd.Parameters.Add("@Reclamação", SqlDbType.NText).Value = objReclamacoes.reclamacao;
                    cmd.Parameters.Add("@Usuário", SqlDbType.NVarChar).Value = usuarioContato;
                    cmd.Parameters.Add("@Origem", SqlDbType.NChar).Value = 'C';
                    cmd.Parameters.Add("@Ação", SqlDbType.NChar).Value = 'I';
                    cmd.Parameters.Add("@Status", SqlDbType.NChar).Value = 'A';
                    cmd.Parameters.Add("@Tipo", SqlDbType.NChar).Value = objReclamacoes.tipo;
                    cmd.Parameters.Add("@Cliente", SqlDbType.Int).Value = objReclamacoes.codCliente;
                    cmd.Parameters.Add("@Portal", SqlDbType.Bit).Value = 1;

                    object codInserido = cmd.ExecuteScalar();

                    objReclamacoes.codReclamacao = Convert.ToInt32(codInserido);

                    return objReclamacoes.codReclamacao;
                }
            }
        }
        catch (Exception e)
        {
            throw new Exception(e.Source + " " + e.Message);
        }
    }

    /// <summary>
    /// The single result returned to the portal: the customer's complaints plus the full list of
    /// complaint types, so a client can fill a type picker from the same call.
    /// </summary>
    public struct RetornoPortal
    {
        public List<Reclamacoes> listaReclamacoes;
        public List<TipoAtendimentoSAC> listaTipoAtendimento;
    }

    public struct TipoAtendimentoSAC
    {
        public string codigo;
        public string descricao;
    }

    
    /// <summary>
    /// Runs two queries on one connection: first the customer's complaints that have status A or I,
    /// then every type row with CodEntidade 117.
    /// </summary>
    public RetornoPortal listarReclamacoes(int codCliente)
    {
        try
        {
            RetornoPortal retorno = new RetornoPortal();
            List<Reclamacoes> listaReclamacoes = new List<Reclamacoes>();
            List<TipoAtendimentoSAC> listaTipos = new List<TipoAtendimentoSAC>();

            using (SqlConnection conexao = new SqlConnection(Funcoes.ConnString(false)))
            {
                conexao.Open();

                // The INNER JOIN drops complaints whose Tipo has no matching Codigo under entity
                // 117. The computed Data column joins the yyyy-mm-dd text of Data with the
                // hh:mi:ss:mmm text of Hora and casts the result back to datetime, giving one
                // timestamp per complaint.
                using (SqlCommand cmd = new SqlCommand(@"SELECT
                                sr.CodInterno,
                                sr.Contato,
                                sr.Reclamação,
                                CAST((CONVERT(VARCHAR(10), sr.Data, 120) + ' ' + CONVERT(VARCHAR(12), sr.Hora, 114)) AS datetime) AS Data,
                                sr.Hora,
                                sr.Tipo,
                                de.Descreve TipoDescreve
                                FROM SACReclamações sr
                                INNER JOIN DadosEntidades de ON (de.CodEntidade = 117 AND de.Codigo = sr.Tipo) 
                                WHERE sr.Cliente = @Cliente AND sr.Status in ('A','I')", conexao))
                {
                    cmd.Parameters.Add("@Cliente", SqlDbType.Int).Value = codCliente;
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            Reclamacoes reclamacao = new Reclamacoes();
                            reclamacao.codReclamacao = Convert.ToInt32(dr["CodInterno"]);
                            reclamacao.reclamante = dr["Contato"].ToString();
                            reclamacao.reclamacao = dr["Reclamação"].ToString();
                            reclamacao.data = Convert.ToDateTime(dr["Data"]);
                            reclamacao.hora = Convert.ToDateTime(dr["Hora"]);
                            reclamacao.tipo = dr["Tipo"].ToString();
                            reclamacao.descricaoTipo = dr["TipoDescreve"].ToString();
                            listaReclamacoes.Add(reclamacao);
                        }
                    }

                    // The same command object is reused here, and the previous reader has already
                    // been disposed by its using block. This matters because a SqlConnection
                    // allows only one open reader unless MARS is enabled. The leftover @Cliente
                    // parameter is not referenced by this text.
                    cmd.CommandText = "SELECT Codigo, Descreve FROM DadosEntidades WHERE CodEntidade = 117";
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            TipoAtendimentoSAC tipo = new TipoAtendimentoSAC();
                            tipo.codigo = dr["Codigo"].ToString();
                            tipo.descricao = dr["Descreve"].ToString();
                            listaTipos.Add(tipo);
                        }
                    }
                }
            }
            retorno.listaReclamacoes = listaReclamacoes;
            retorno.listaTipoAtendimento = listaTipos;
            return retorno;
        }
        catch (Exception e)
        {
            throw new Exception(e.Source + " " + e.Message);
        }
    }

    /// <summary>
    /// Identical to listarReclamacoes except that the type codes in listaTipoAtendimento have every
    /// space removed.
    /// </summary>
    public RetornoPortal BuscarReclamacoes(int codCliente)
    {
        try
        {
            RetornoPortal retorno = new RetornoPortal();
            List<Reclamacoes> listaReclamacoes = new List<Reclamacoes>();
            List<TipoAtendimentoSAC> listaTipos = new List<TipoAtendimentoSAC>();

            using (SqlConnection conexao = new SqlConnection(Funcoes.ConnString(false)))
            {
                conexao.Open();
                using (SqlCommand cmd = new SqlCommand(@"
                    SELECT
                        sr.CodInterno,
                        sr.Contato,
                        sr.Reclamação,
                        CAST((CONVERT(VARCHAR(10), sr.Data, 120) + ' ' + CONVERT(VARCHAR(12), sr.Hora, 114)) AS datetime) AS Data,
                        sr.Hora,
                        sr.Tipo,
                        de.Descreve TipoDescreve
                    FROM SACReclamações sr
                        INNER JOIN DadosEntidades de ON (de.CodEntidade = 117 AND de.Codigo = sr.Tipo) 
                    WHERE 
                        sr.Cliente = @Cliente 
                        AND sr.Status in ('A','I')"
                    ,conexao))
                {
                    cmd.Parameters.Add("@Cliente", SqlDbType.Int).Value = codCliente;
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            Reclamacoes reclamacao = new Reclamacoes();
                            reclamacao.codReclamacao =  Convert.ToInt32(dr["CodInterno"]);
                            reclamacao.reclamante = dr["Contato"].ToString();
                            reclamacao.reclamacao = dr["Reclamação"].ToString();
                            reclamacao.data = Convert.ToDateTime(dr["Data"]);
                            reclamacao.hora = Convert.ToDateTime(dr["Hora"]);
                            reclamacao.tipo = dr["Tipo"].ToString();
                            reclamacao.descricaoTipo = dr["TipoDescreve"].ToString();
                            listaReclamacoes.Add(reclamacao);
                        }
                    }

                    cmd.CommandText = "SELECT Codigo, Descreve FROM DadosEntidades WHERE CodEntidade = 117";
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            TipoAtendimentoSAC tipo = new TipoAtendimentoSAC();
                            // Replace strips all spaces from the code, not only the padding at the
                            // end. For example, "R  " becomes "R" so it can be compared with
                            // trimmed codes on the client.
                            tipo.codigo = dr["Codigo"].ToString().Replace(" ","");
                            tipo.descricao = dr["Descreve"].ToString();
                            listaTipos.Add(tipo);
                        }
                    }
                }
            }
            retorno.listaReclamacoes = listaReclamacoes;
            retorno.listaTipoAtendimento = listaTipos;
            return retorno;
        }
        catch (Exception e)
        {
            throw new Exception(e.Source + " " + e.Message);
        }
    }

    /// <summary>
    /// Builds the condition "CodInterno = n" from the integer and passes it with the table name to
    /// Funcoes.Excluir, which does the deletion and supplies the result.
    /// </summary>
    public bool excluirReclamacao(int codReclamacao)
    {
        return Funcoes.Excluir("SACReclamações", "CodInterno = " + codReclamacao);
    }

    /// <summary>
    /// Returns every complaint whose status is neither F nor R for customers in the selected units,
    /// ordered by Data and then Hora, with a display status and deadline colour for each.
    /// </summary>
    public List<Reclamacoes> listaReclamacoes(List<ASObject> conciliadoras)
    {
        Funcoes.retornaConciliadas(conciliadoras);
        // The list starts as "0", so the IN clause is never empty. Each selected entry appends ",
        // " plus its company's Unidade: with selected companies in units 3 and 5, the list becomes
        // "0, 3, 5". If nothing is selected, the list stays "0".
        string Conciliadas = "0";
        foreach (ASObject item in conciliadoras)
        {
            if (Convert.ToBoolean(item["selected"]) == true)
            {
                // Looks up the Unidade of the company whose CodEmpresa is in the item, and
                // "selected" decides whether the item counts at all.
                long idEmpresa = Convert.ToInt32(Funcoes.Pesquisa("Unidade", "Empresas", "CodEmpresa=" + Convert.ToInt32(item["codEmpresa"]), false));
                if (Conciliadas.Equals(string.Empty))
                {
                    Conciliadas = idEmpresa.ToString();
                }
                else
                {
                    Conciliadas = Conciliadas + ", " + idEmpresa;
                }
            }
        }

        List<Reclamacoes> objListReclamacoes = new List<Reclamacoes>();

        using (SqlConnection conectar = new SqlConnection(Funcoes.ConnString(false)))
        {
            conectar.Open();

            using (SqlCommand cmd = new SqlCommand())
            {
                // Data+Hora+2 produces the opening timestamp. Hora's date is 30 Dec 1899, which is
                // minus two days in SQL Server datetime arithmetic. So midnight of day D plus Hora
                // 14:05 gives D-2 at 14:05, and adding 2 days yields D at 14:05. The LEFT JOIN
                // keeps complaints that have no sector, and their SetorSac becomes an empty
                // string.
                cmd.CommandText = @"Select SacReclamações.*, Data+Hora+2 As DataAbertura, Clientes.Nome As NomeCliente, RTrim(ISNULL(DadosEntidades.Descreve,'')) As SetorSac 
                                            From SacReclamações 
                                            Inner Join Clientes On SacReclamações.Cliente=Clientes.CodCliente
                                            LEFT Join DadosEntidades On DadosEntidades.CodInterno=SacReclamações.Setor 
                                            Where Status<>'F' And Status<>'R' And Clientes.Unidade in(" + Conciliadas + ") Order By Data, Hora";
                cmd.Connection = conectar;

                using (SqlDataReader objDr = cmd.ExecuteReader())
                {
                    while (objDr.Read())
                    {
                        Reclamacoes objReclamacoes = new Reclamacoes();

                        objReclamacoes.codInterno = Convert.ToInt32(Funcoes.DbNull(objDr, "CodInterno"));
                        objReclamacoes.codCliente = Convert.ToInt32(Funcoes.DbNull(objDr, "Cliente"));
                        objReclamacoes.nomeCliente = Convert.ToString(Funcoes.DbNull(objDr, "NomeCliente"));
                        objReclamacoes.contato = Convert.ToString(Funcoes.DbNull(objDr, "Contato"));
                        objReclamacoes.reclamacao = Convert.ToString(Funcoes.DbNull(objDr, "Reclamação"));
                        objReclamacoes.status = Convert.ToString(Funcoes.DbNull(objDr, "Status"));
                        objReclamacoes.dataAbertura = Convert.ToDateTime(Funcoes.DbNull(objDr, "DataAbertura"));

                        // Status codes map to stages. "A" means awaiting the immediate action. Any
                        // other remaining status means awaiting the action plan if
                        // PlanoAçãoPrevisto is set, and awaiting the corrective action if it is
                        // not.
                        if (objReclamacoes.status.Equals("A"))
                        {
                            objReclamacoes.status = "Aguar.Imediata";
                            // Each stage compares its own deadline with today: a deadline before
                            // today gives Red, exactly today gives Yellow, and a later one gives
                            // Blue. Equality holds only for a deadline stored at midnight, so a
                            // deadline with a time later today counts as later.
                            if (Convert.ToDateTime(Funcoes.DbNull(objDr, "PrazoAçãoImediata")) < DateTime.Today)
                            {
                                objReclamacoes.imagem = "Red";
                            }
                            else if (Convert.ToDateTime(Funcoes.DbNull(objDr, "PrazoAçãoImediata")) == DateTime.Today)
                            {
                                objReclamacoes.imagem = "Yellow";
                            }
                            else
                            {
                                objReclamacoes.imagem = "Blue";
                            }
                        }
                        else
                        {
                            if (objDr["PlanoAçãoPrevisto"] == DBNull.Value)
                            {
                                objReclamacoes.status = "Aguar.Corretiva";
                                if (Convert.ToDateTime(Funcoes.DbNull(objDr, "PrazoAçãoCorretiva")) < DateTime.Today)
                                {
                                    objReclamacoes.imagem = "Red";
                                }
                                else if (Convert.ToDateTime(Funcoes.DbNull(objDr, "PrazoAçãoCorretiva")) == DateTime.Today)
                                {
                                    objReclamacoes.imagem = "Yellow";
                                }
                                else
                                {
                                    objReclamacoes.imagem = "Blue";
                                }
                            }
                            else
                            {
                                objReclamacoes.status = "Aguar.Plano Ação";
                                if (Convert.ToDateTime(Funcoes.DbNull(objDr, "PlanoAçãoPrevisto")) < DateTime.Today)
                                {
                                    objReclamacoes.imagem = "Red";
                                }
                                else if (Convert.ToDateTime(Funcoes.DbNull(objDr, "PlanoAçãoPrevisto")) == DateTime.Today)
                                {
                                    objReclamacoes.imagem = "Yellow";
                                }
                                else
                                {
                                    objReclamacoes.imagem = "Blue";
                                }
                            }
                        }

                        // The completion dates, texts and responsible people for both actions are
                        // copied whatever the status, so a client can show finished steps
                        // alongside the pending one.
                        objReclamacoes.dataAcaoImediata = Convert.ToDateTime(Funcoes.DbNull(objDr, "AçãoImediataRealizado"));
                        objReclamacoes.acaoImediata = Convert.ToString(Funcoes.DbNull(objDr, "AçãoImediata"));
                        objReclamacoes.respAcaoImediata = Convert.ToString(Funcoes.DbNull(objDr, "ResponsávelAçãoImediata"));

                        objReclamacoes.dataAcaoCorretiva = Convert.ToDateTime(Funcoes.DbNull(objDr, "AçãoCorretivaRealizado"));
                        objReclamacoes.acaoCorretiva = Convert.ToString(Funcoes.DbNull(objDr, "AçãoCorretiva"));
                        objReclamacoes.respAcaoCorretiva = Convert.ToString(Funcoes.DbNull(objDr, "ResponsávelAçãoCorretiva"));
                        objReclamacoes.setor = Convert.ToString(Funcoes.DbNull(objDr, "SetorSac"));

                        objListReclamacoes.Add(objReclamacoes);
                    }
                    return objListReclamacoes;
                }
            }
        }
    }

    /// <summary>
    /// Gives chart data for complaints of Tipo 'R' in the selected units: one entry per year and
    /// month from the start of the same month a year ago, holding the total count and the count of
    /// procedente complaints.
    /// </summary>
    public List<IndicadoresGraficos> retornaIndicadores(List<ASObject> conciliadoras)
    {
        Funcoes.retornaConciliadas(conciliadoras);
        // Builds the same "0, unit, unit" list as listaReclamacoes, in the same way.
        string Conciliadas = "0";
        foreach (ASObject item in conciliadoras)
        {
            if (Convert.ToBoolean(item["selected"]) == true)
            {
                long idEmpresa = Convert.ToInt32(Funcoes.Pesquisa("Unidade", "Empresas", "CodEmpresa=" + Convert.ToInt32(item["codEmpresa"]), false));
                if (Conciliadas.Equals(string.Empty))
                {
                    Conciliadas = idEmpresa.ToString();
                }
                else
                {
                    Conciliadas = Conciliadas + ", " + idEmpresa;
                }
            }
        }

        List<IndicadoresGraficos> objListGrafico = new List<IndicadoresGraficos>();

        // Produces month/01/year text for the first day of the current month one year back. For
        // example, if the current month is 3 and the year is Y, the text is "3/01/" followed by
        // Y-1, and the query counts from midnight of that day.
        String DataRef = DateTime.Now.Month + "/01/" + (System.DateTime.Now.Year - 1);

        using (SqlConnection conectar = new SqlConnection(Funcoes.ConnString(false)))
        {
            conectar.Open();

            using (SqlCommand cmd = new SqlCommand())
            {
                // Procedente counts rows whose Procedente is neither null nor 0. The customer's
                // unit comes from a subquery on Clientes rather than a join, and the rows are
                // grouped and ordered by year and then month, so chart entries come out in time
                // order.
                cmd.CommandText = "Select Month(Data) As Mês, Year(Data) As Ano, Count(CodInterno) As Qtdade, Sum(Case Isnull(Procedente,0) When 0 Then 0 Else 1 End) As Procedente From SacReclamações Where (Select Unidade From Clientes Where CodCliente=SacReclamações.Cliente) in(" + Conciliadas + ") And Tipo='R' And Data>='" + DataRef + " 00:00:00' Group By Year(Data), Month(Data) Order By Year(Data), Month(Data)";
                cmd.Connection = conectar;

                using (SqlDataReader objDr = cmd.ExecuteReader())
                {
                    while (objDr.Read())
                    {
                        IndicadoresGraficos indicadores = new IndicadoresGraficos();

                        String nomeMes = Funcoes.nomeMes(Convert.ToInt32(Funcoes.DbNull(objDr, "Mês")));
                        // The label is the first three letters of the month name from
                        // Funcoes.nomeMes plus the year, for example "Mar/" followed by the year.
                        // Substring(0, 3) needs a name of at least three characters.
                        indicadores.indicador = nomeMes.Substring(0, 3) + "/" + Convert.ToInt32(Funcoes.DbNull(objDr, "Ano"));
                        // quantidade carries the total number of complaints in the month, and
                        // valor carries how many of them are procedente.
                        indicadores.quantidade = Convert.ToDouble(Funcoes.DbNull(objDr, "Qtdade"));
                        indicadores.valor = Convert.ToDouble(Funcoes.DbNull(objDr, "Procedente"));

                        objListGrafico.Add(indicadores);
                    }
                }
            }
        }
        return objListGrafico;
    }
}
