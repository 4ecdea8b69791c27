/*
 * Builds two data sets for remote callers from a main database, reached through
 * Funcoes.ConnString, and a Sigma database, reached through Funcoes.connStringSigma.
 * listaClientesStress first loads per-partition alarm counts from Sigma into memory. It then reads
 * clients with an overdue balance from the main database and adds those counts to each client by
 * matching the rows of its Chaves table. retornaIndices first builds one zeroed entry per month,
 * from the same month last year up to now. It then adds Sigma, complaint and maintenance counts
 * into those entries by matching month labels. Both methods find the Sigma company list through
 * ConexaoSigma, for the unit looked up from the selected companies.
 */
using System;
using FluorineFx;
using System.Data.SqlClient;
using System.Collections.Generic;

/// <summary>
/// The FluorineFx remoting attribute exposes the public methods to remote clients, which pass the
/// company selection as a list of ASObject.
/// </summary>
[RemotingService()]
public class ClientesStress
{

    /// <summary>
    /// One row of the stress list: a client with a positive overdue balance, together with its
    /// counts over the chosen period.
    /// </summary>
    public struct Cliente
    {

        /// <summary>
        /// Read with Convert.ToInt32 from CodCliente, then also used to query that client's Chaves
        /// rows.
        /// </summary>
        public long codCliente;

        public string nomeCliente;

        /// <summary>
        /// valorME comes from the ValorME column; divida is the sum of Saldo on ContasReceber rows
        /// that are past Vencimento and have a positive Saldo.
        /// </summary>
        public double valorME, divida;

        /// <summary>
        /// reclamacoes counts SacReclamações of Tipo 'R' and manutencoes counts OSs of Tipo 'M',
        /// both since the start date. ossAtraso counts OSs with Status 'A' whose DataEntrega is
        /// already past, with no date limit.
        /// </summary>
        public long reclamacoes, manutencoes, ossAtraso;

        /// <summary>
        /// Start at zero and are summed from DadoSigma entries whose key and partition match one of
        /// the client's Chaves rows.
        /// </summary>
        public long disparos, deslocamentos;

        /// <summary>
        /// Count of FaturamentoDesativação rows for the client with Motivo 'I', with no date limit.
        /// </summary>
        public long bloqueios;

        /// <summary>
        /// Earliest Vencimento among the client's overdue ContasReceber rows that have a positive
        /// Saldo.
        /// </summary>
        public DateTime maiorAtraso;

        /// <summary>
        /// Holds 'Ativo', 'Ped.Canc.' followed by a dd.mm.yyyy date (T-SQL style 104), or
        /// 'Bloqueado' followed directly by the block date.
        /// </summary>
        public string status;

        /// <summary>
        /// Copied from the ListaChaves column as is; it plays no part in matching, which uses the
        /// Chaves table instead.
        /// </summary>
        public string chaveParticao;

    }


    /// <summary>
    /// One grouped Sigma row: counts for one central and partition of one Sigma company.
    /// </summary>
    public struct DadoSigma
    {
        /// <summary>
        /// Both values are upper-cased when read, so the match against Chaves values is
        /// case-sensitive on that side only.
        /// </summary>
        public string chave, particao;
        /// <summary>
        /// eventos counts non-null DT_Espera values and deslocamentos counts non-null
        /// DT_Viatura_No_Local values within the group.
        /// </summary>
        public long eventos, deslocamentos;
    }


    /// <summary>
    /// Returns every client with a positive overdue balance in the selected companies, optionally
    /// limited to those with a given extra service. Each client carries counts from the last dias
    /// days. The in-memory Sigma data is read first, because each client row is matched against it
    /// while the main reader is still open.
    /// </summary>
    public List<Cliente> listaClientesStress(List<ASObject> conciliadoras, long dias, Int32 servicoAdicional)
    {
        // ids is placed directly after In, with no parentheses added, so this string must already
        // be a complete SQL list.
        string ids = Funcoes.retornaConciliadas(conciliadoras);
        // Goes back dias days from now and then formats the result to midnight of that day. For
        // example, dias = 30 counts from the start of the day 30 days ago.
        DateTime dataInicio = DateTime.Now.AddDays(-(dias));
        string data = dataInicio.ToString("yyyy-MM-dd 00:00:00");

        // The unit found here selects both the Sigma connection string and the ConexaoSigma rows.
        Int32 CodMatriz = Convert.ToInt32(Funcoes.Pesquisa("Unidade", "Empresas", "CodEmpresa in " + ids, false));

        string connSigma = Funcoes.connStringSigma(CodMatriz);
        string IDSigma = string.Empty;

        // Only connections with ConexãoPadrão = 1 are used here; retornaIndices passes an empty
        // filter instead.
        List<ConexaoSigma> ConexaoSigmaLs = new ConexaoSigma().listaConexaoSigma(CodMatriz, "ConexãoPadrão = 1");

        // Joins the IDs with ", " for the SQL In list. For example, IDs 3 and 7 give "3, 7".
        foreach (ConexaoSigma conexaoSigma in ConexaoSigmaLs)
        {
            if (!string.IsNullOrEmpty(IDSigma))
            {
                IDSigma += ", ";
            }
            IDSigma += conexaoSigma.IDSigma;
        }

        List<DadoSigma> Dados = new List<DadoSigma>();
        // With no Sigma connection string the Sigma step is skipped, Dados stays empty, and every
        // client gets zero disparos and deslocamentos.
        if ( !connSigma.Equals("") )
        {
            // Any exception while reading Sigma ends this step. Dados keeps the rows read so far,
            // and the method goes on with the main database.
            try
            {
                using (SqlConnection sconn = new SqlConnection(connSigma))
                {
                    sconn.Open();
                    using (SqlCommand cmdSigma = new SqlCommand())
                    {
                        // A row counts when either DT_RECEBIDO or DT_Viatura_No_Local falls on or
                        // after the start date. Having drops groups where both counts are zero.
                        // Because ID_Empresa is part of the grouping, one central and partition
                        // can appear once for each Sigma company.
                        cmdSigma.CommandText = "Select ID_Empresa, ID_Central, Particao, Count(DT_Espera) As Eventos, Count(DT_Viatura_No_Local) As Deslocamentos " + 
                                               "  From HISTORICO_ALARME " + 
                                               "  Inner Join dbCentral On HISTORICO_ALARME.CD_Cliente=dbCentral.CD_Cliente " + 
                                               "  Where (DT_RECEBIDO>='" + data + "' Or DT_Viatura_No_Local>='" + data + "') And ID_Empresa In (" + IDSigma + ") Group By ID_Empresa, ID_Central, Particao "+
                                               "  Having Count(DT_Espera)>0 Or Count(DT_Viatura_No_Local)>0" +
                                               "  Order By ID_Empresa, ID_Central, Particao ";
                        cmdSigma.Connection = sconn;
                        using (SqlDataReader drSigma = cmdSigma.ExecuteReader())
                        {
                            while (drSigma.Read())
                            {
                                DadoSigma dado = new DadoSigma();
                                dado.chave = Convert.ToString(Funcoes.DbNull(drSigma, "ID_Central")).ToUpper();
                                dado.particao = Convert.ToString(Funcoes.DbNull(drSigma, "Particao")).ToUpper();
                                dado.eventos = Convert.ToInt32(Funcoes.DbNull(drSigma, "Eventos"));
                                dado.deslocamentos = Convert.ToInt32(Funcoes.DbNull(drSigma, "Deslocamentos"));
                                Dados.Add(dado);
                            }
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        // When servicoAdicional is 0, no service filter is added; otherwise only clients with a
        // ClientesServiçosAdicionais row for that CodServiço are kept.
        string complementoServico = "";
        if (servicoAdicional != 0)
        {
            complementoServico = " AND Exists (Select 1 From ClientesServiçosAdicionais AS csa Where csa.CodCliente = Clientes.CodCliente And csa.CodServiço=" + servicoAdicional + ")";
        }

        List<Cliente> lista = new List<Cliente>();
        // Builds the client list from the main database. Each client also takes Sigma counts,
        // which are read over a second connection.
        using ( SqlConnection connSigmaControl = new SqlConnection(Funcoes.ConnString(false)) )
        {
            connSigmaControl.Open();
            using (SqlCommand cmdSigmaControl = new SqlCommand())
            {
                // Each subquery computes one per-client column. Only clients with a non-zero
                // FaturaLote, in the selected companies, that pass the optional service filter,
                // and whose overdue Saldo sums to more than zero are kept. The Where sum includes
                // negative Saldo values, while the Dívida column sums only positive ones.
                cmdSigmaControl.CommandText = "Select CodCliente, Nome, ValorME, Isnull(SigmaBloqueado,0) As Bloqueado, SigmaBloqueioData,  ListaChaves, "+
                                              "       (Select COUNT(CodInterno) From SacReclamações Where Data>=" + $"'{data}'" + " And Cliente=Clientes.CodCliente And Tipo='R') As Reclamações,  "+
                                              "       Isnull((Select Sum(Saldo) From ContasReceber Where Cliente=Clientes.CodCliente And Vencimento<GetDate() AND Saldo > 0),0) As Dívida,  "+
                                              "       (Select Min(Vencimento) From ContasReceber Where Cliente=Clientes.CodCliente And Vencimento<GetDate() AND Saldo > 0) As MaiorAtraso,  "+
                                              "       (Select COUNT(CodInterno) From OSs Where DataAbertura>=" + $"'{ data }'" +" And Cliente=Clientes.CodCliente And Tipo='M') As Manutenções,  "+
                                              "       (Select COUNT(CodInterno) From OSs Where Cliente=Clientes.CodCliente And Status='A' And DataEntrega<GetDate()) As OSsAtraso,  "+
                                              "      Case Isnull((Select CodInterno From ClientesCancelamentos Where StatusCancelamento='A' And CodCliente=Clientes.CodCliente),0) When 0 Then 'Ativo' Else 'Ped.Canc.' + CONVERT(NVarChar, (Select DataComunicação From ClientesCancelamentos Where StatusCancelamento='A' And CodCliente=Clientes.CodCliente), 104) End As StatusCliente, " +
                                              "       (Select COUNT(CodInterno) From FaturamentoDesativação Where Cliente=Clientes.CodCliente And Motivo='I') As BloqueioInadimplencia  " + 
                                              "  From Clientes Where ISNULL(FaturaLote,0)<>0 And Empresa In " + ids + complementoServico + " And ISNULL((Select Sum(Saldo) From ContasReceber Where Cliente=Clientes.CodCliente And Vencimento<GetDate()), 0) > 0";
                cmdSigmaControl.Connection = connSigmaControl;
                using (SqlDataReader dr = cmdSigmaControl.ExecuteReader())
                {
                    // A second connection is opened because dr keeps the first one busy while it
                    // reads; the per-client Chaves query cannot share that connection.
                    using ( SqlConnection connSigmaControl2 = new SqlConnection(Funcoes.ConnString(false)) )
                    {
                        connSigmaControl2.Open();
                        while (dr.Read())
                        {
                            Cliente cliente = new Cliente();
                            cliente.codCliente = Convert.ToInt32(Funcoes.DbNull(dr, "CodCliente"));
                            cliente.nomeCliente = Convert.ToString(Funcoes.DbNull(dr, "Nome")).ToUpper();
                            cliente.valorME = Convert.ToDouble(Funcoes.DbNull(dr, "ValorME"));
                            cliente.reclamacoes = Convert.ToInt32(Funcoes.DbNull(dr, "Reclamações"));
                            cliente.divida = Convert.ToDouble(Funcoes.DbNull(dr, "Dívida"));
                            cliente.maiorAtraso = Convert.ToDateTime(Funcoes.DbNull(dr, "MaiorAtraso"));
                            cliente.manutencoes = Convert.ToInt32(Funcoes.DbNull(dr, "Manutenções"));
                            cliente.ossAtraso = Convert.ToInt32(Funcoes.DbNull(dr, "OSsAtraso"));
                            cliente.status = Convert.ToString(Funcoes.DbNull(dr, "StatusCliente"));
                            cliente.chaveParticao = Convert.ToString(Funcoes.DbNull(dr, "ListaChaves"));
                            // A block flag replaces the status only for clients without an open
                            // cancellation request, so 'Ped.Canc.' takes precedence over
                            // 'Bloqueado'.
                            if (cliente.status.Equals("Ativo"))
                            {
                                if (Convert.ToInt32(Funcoes.DbNull(dr, "Bloqueado")) != 0)
                                {
                                    // The "/" in this custom format is the current culture's date
                                    // separator, so the resulting text depends on the server
                                    // culture.
                                    string StrDate = string.Format("{0:MM/dd/yyyy}", Convert.ToDateTime(Funcoes.DbNull(dr, "SigmaBloqueioData")));
                                    cliente.status = "Bloqueado" + StrDate;
                                }
                            }
                            cliente.bloqueios = Convert.ToInt32(Funcoes.DbNull(dr, "BloqueioInadimplencia"));
                            // Zeroed here so that the sums below start fresh for each client.
                            cliente.disparos = 0;
                            cliente.deslocamentos = 0;
                            // The Chaves lookup runs only when Sigma returned at least one row,
                            // which saves one query per client when there is nothing to match.
                            if (Dados.Count > 0)
                            {
                                using (SqlCommand cmdSigmaControl2 = new SqlCommand())
                                {
                                    cmdSigmaControl2.CommandText = "Select * From Chaves Where CodCliente=" + cliente.codCliente;
                                    cmdSigmaControl2.Connection = connSigmaControl2;
                                    using (SqlDataReader dr2 = cmdSigmaControl2.ExecuteReader())
                                    {
                                        while (dr2.Read())
                                        {
                                            // The values are trimmed but not upper-cased, so a
                                            // Chaves value stored in lower case does not match
                                            // Sigma's upper-cased keys.
                                            string chave = Convert.ToString(Funcoes.DbNull(dr2, "Chave")).Trim().TrimStart();
                                            string particao = Convert.ToString(Funcoes.DbNull(dr2, "Partição")).Trim().TrimStart();
                                            // Scans Dados linearly and stops at the first entry
                                            // with the same key and partition. Dados is ordered by
                                            // ID_Empresa, so a pair present under several Sigma
                                            // companies contributes only its first entry.
                                            foreach (DadoSigma dado in Dados)
                                            {
                                                if (dado.chave.Equals(chave) && dado.particao.Equals(particao))
                                                {
                                                    cliente.disparos += dado.eventos;
                                                    cliente.deslocamentos += dado.deslocamentos;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // Every client row is added, including those without any Sigma match,
                            // which keep zero counts.
                            lista.Add(cliente);
                        }
                    }
                }
            }
        }
        return lista;
    }


    /// <summary>
    /// One month in the yearly chart. Its label, such as the first three letters of the month name
    /// plus "/" plus the year, is the key that every query's rows are matched against.
    /// </summary>
    public struct Indice
    {
        public string indice;
        public long reclamacoes, manutencoes;
        public long disparos, deslocamentos;
    }


    /// <summary>
    /// Returns one entry per month, from the first of the current month last year up to now. Each
    /// entry sums Sigma events and dispatches, complaints and maintenance orders for the selected
    /// companies. Months with no data keep zeros.
    /// </summary>
    public List<Indice> retornaIndices(List<ASObject> conciliadoras)
    {
        string ids = Funcoes.retornaConciliadas(conciliadoras);
        List<Indice> lista = new List<Indice>();
        // Starts on day 1 of the current month one year back, so the current month appears twice:
        // last year's and this year's.
        DateTime di = new DateTime(DateTime.Now.Year - 1, DateTime.Now.Month, 1);
        // Adds one month per pass while the month start is before now. Called mid-month, this
        // gives 13 entries: twelve earlier months plus the current one.
        while (di < DateTime.Now)
        {
            Indice indice = new Indice();
            // The label must match the one built from query rows below, since matching is done by
            // string comparison.
            indice.indice = Funcoes.nomeMes(di.Month).Substring(0, 3);
            indice.indice += "/" + di.Year;
            indice.reclamacoes = 0;
            indice.manutencoes = 0;
            indice.disparos = 0;
            indice.deslocamentos = 0;
            lista.Add(indice);
            di = di.AddMonths(1);
        }
        // di is rebuilt because the loop moved it forward. data uses MM/dd/yyyy, with the current
        // culture's date separator, and bounds all three queries.
        di = new DateTime(DateTime.Now.Year - 1, DateTime.Now.Month, 1);
        string data = string.Format("{0:MM/dd/yyyy}", di);

        Int32 CodMatriz = Convert.ToInt32(Funcoes.Pesquisa("Unidade", "Empresas", "CodEmpresa in " + ids, false));

        string connSigma = Funcoes.connStringSigma(CodMatriz);
        string IDSigma = string.Empty;

        // The empty filter takes every ConexaoSigma row for the unit, not just those with
        // ConexãoPadrão = 1 as in listaClientesStress.
        List<ConexaoSigma> ConexaoSigmaLs = new ConexaoSigma().listaConexaoSigma(CodMatriz, "");

        foreach (ConexaoSigma conexaoSigma in ConexaoSigmaLs)
        {
            if (!string.IsNullOrEmpty(IDSigma))
            {
                IDSigma += ", ";
            }
            IDSigma += conexaoSigma.IDSigma;
        }
        // As in listaClientesStress, a missing Sigma connection string or any exception while
        // reading leaves the Sigma counts at their current values.
        if (!connSigma.Equals(""))
        {
            try
            {
                using (SqlConnection sconn = new SqlConnection(connSigma))
                {
                    sconn.Open();
                    using (SqlCommand cmdSigma = new SqlCommand())
                    {
                        // Counts every received event and every non-null DT_Viatura_No_Local value
                        // per calendar month of DT_RECEBIDO, for the selected Sigma companies.
                        cmdSigma.CommandText = @"SELECT 
	                                            Month(DT_RECEBIDO) As Mês , 
	                                            Year(DT_RECEBIDO) As Ano ,
	                                            COUNT(DT_RECEBIDO) Eventos,
	                                            COUNT(DT_Viatura_No_Local) As Deslocamentos 
                                            FROM VIEW_HISTORICO 
	                                            INNER JOIN dbCentral On VIEW_HISTORICO.CD_Cliente=dbCentral.CD_Cliente 
                                            WHERE DT_RECEBIDO >= '" + data + @"'
	                                            AND ID_Empresa In (" + IDSigma + @") 
                                            GROUP BY Year(DT_RECEBIDO), 
		                                            Month(DT_RECEBIDO) 
                                            ORDER BY Year(DT_RECEBIDO), 
			                                            Month(DT_RECEBIDO)";
                        cmdSigma.Connection = sconn;
                        using (SqlDataReader drSigma = cmdSigma.ExecuteReader())
                        {
                            while (drSigma.Read())
                            {
                                string ind = Funcoes.nomeMes(Convert.ToInt32(Funcoes.DbNull(drSigma, "Mês"))).Substring(0,3);
                                ind += "/" + Convert.ToInt32(Funcoes.DbNull(drSigma, "Ano"));
                                // Rows whose label matches no entry are ignored; only the first
                                // matching entry is updated.
                                for (int i = 0; i < lista.Count; i++)
                                {
                                    // Indice is a struct, so the element is copied, changed and
                                    // written back with lista[i] = indice; changing the copy alone
                                    // would leave the list unchanged.
                                    Indice indice = lista[i];
                                    if (indice.indice == ind)
                                    {
                                        indice.disparos += Convert.ToInt32(Funcoes.DbNull(drSigma, "Eventos"));
                                        indice.deslocamentos += Convert.ToInt32(Funcoes.DbNull(drSigma, "Deslocamentos"));
                                        lista[i] = indice;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { }
        }
        // Counts complaints of Tipo 'R' per month, filtered through the client's Empresa.
        using (SqlConnection connSigmaControl = new SqlConnection(Funcoes.ConnString(false)))
        {
            connSigmaControl.Open();
            using (SqlCommand cmdSigmaControl = new SqlCommand())
            {
                cmdSigmaControl.CommandText = "Select MONTH(Data) As Mês, YEAR(Data) As Ano, Count(CodInterno) As Quantidade From SacReclamações " +
                                              "Inner Join Clientes On SacReclamações.Cliente=Clientes.CodCliente Where SacReclamações.Tipo='R' And Empresa In " + ids + " And Data>=" + $"'{data}'" + " Group By MONTH(Data), YEAR(Data) Order By YEAR(Data), MONTH(Data)";
                cmdSigmaControl.Connection = connSigmaControl;
                using (SqlDataReader dr = cmdSigmaControl.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        string ind = Funcoes.nomeMes(Convert.ToInt32(Funcoes.DbNull(dr, "Mês"))).Substring(0,3);
                        ind += "/" + Convert.ToInt32(Funcoes.DbNull(dr, "Ano"));
                        for (int i = 0; i < lista.Count; i++)
                        {
                            Indice indice = lista[i];
                            if (indice.indice == ind)
                            {
                                indice.reclamacoes += Convert.ToInt32(Funcoes.DbNull(dr, "Quantidade"));
                                lista[i] = indice;
                                break;
                            }
                        }
                    }
                }
            }
        }
        // Counts maintenance orders of Tipo 'M' per month, leaving out Status 'C' and filtering on
        // the order's own Empresa.
        using (SqlConnection connSigmaControl = new SqlConnection(Funcoes.ConnString(false)))
        {
            connSigmaControl.Open();
            using (SqlCommand cmdSigmaControl = new SqlCommand())
            {
                cmdSigmaControl.CommandText = "Select MONTH(DataAbertura) As Mês, YEAR(DataAbertura) As Ano, Count(CodInterno) As Quantidade From OSs " + 
                                              "Inner Join Clientes On OSs.Cliente=Clientes.CodCliente Where OSs.Tipo='M' And OSs.Status<>'C' And OSs.Empresa In " + ids + " And DataAbertura>=" + $"'{data}'" + " Group By MONTH(DataAbertura), YEAR(DataAbertura) Order By YEAR(DataAbertura), MONTH(DataAbertura)";
                cmdSigmaControl.Connection = connSigmaControl;
                using (SqlDataReader dr = cmdSigmaControl.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        string ind = Funcoes.nomeMes(Convert.ToInt32(Funcoes.DbNull(dr, "Mês"))).Substring(0,3);
                        ind += "/" + Convert.ToInt32(Funcoes.DbNull(dr, "Ano"));
                        for (int i = 0; i < lista.Count; i++)
                        {
                            Indice indice = lista[i];
                            if (indice.indice == ind)
                            {
                                indice.manutencoes += Convert.ToInt32(Funcoes.DbNull(dr, "Quantidade"));
                                lista[i] = indice;
                                break;
                            }
                        }
                    }
                }
            }
        }

        return lista;
    }


}
