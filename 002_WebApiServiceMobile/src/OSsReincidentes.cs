/*
 * Finds customers with repeated maintenance orders in a date range and groups their orders per
 * customer. listaOSs runs one query whose subquery keeps only customers with more than qtReindice
 * non-cancelled maintenance orders in the range. It reads the rows sorted by customer and starts a
 * new group whenever the customer number changes. Each OSsReincidentes holds one customer and that
 * customer's orders in listaOS. The DadosReincide result pairs these groups with a total count of
 * every such order in the range and companies.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Data.SqlClient;
using FluorineFx;

[RemotingService]
public class OSsReincidentes
{
    /// <summary>
    /// One order inside a customer's group, with its status code turned into a readable word.
    /// </summary>
    public struct OSReincidente
    {
        public Int64 empresa;
        public Int64 ordem;
        public DateTime dataAbertura;
        public String textoAbertura;
        public Int64 tecnico;
        public String nomeTecnico;
        public String status;
        public String solicitante;
    }

    public Int64 cliente;
    public String clienteNome = "";
    public String listaChaves = "";
    /// <summary>
    /// Incremented once for every order added to listaOS, so it always equals listaOS.Count.
    /// </summary>
    public Int64 quantidade;

    /// <summary>
    /// Initialized per instance, so each new group starts with its own empty list.
    /// </summary>
    public List<OSReincidente> listaOS = new List<OSReincidente>();

    /// <summary>
    /// Return shape: the per-customer groups plus the overall order count computed separately at
    /// the end.
    /// </summary>
    public struct DadosReincide
    {
        public long quantidade;
        public List<OSsReincidentes> dados;
    }


    /// <summary>
    /// Dates bound whole days; qtReindice is the count a customer must exceed; "T", 0 and 0 switch
    /// off the type, technician and additional-service filters.
    /// </summary>
    public DadosReincide listaOSs(List<ASObject> conciliadoras, DateTime dataInicial, DateTime dataFinal, Int64 qtReindice, string tipoOS, int tecnico, int servicoAdicional)
    {
        var oss = new List<OSsReincidentes>();
        var conciliadorasOS = Funcoes.retornaConciliadas(conciliadoras);
        // Dates become eight-digit yyyyMMdd text, and the query appends 00:00:00 and 23:59:59 so
        // both end days are fully included.
        var dataIni = String.Format("{0:yyyyMMdd}", dataInicial);
        var dataFim = String.Format("{0:yyyyMMdd}", dataFinal);
        // This empty instance has cliente 0, which the loop reads as "no group open yet".
        var os = new OSsReincidentes();

        string filtroTipoOs = "";
        if (!tipoOS.Equals("T"))
        {
            filtroTipoOs = " AND OSs.Tipo=@tipoOS ";
        }

        string filtroTecnico = "";
        if (tecnico != 0)
        {
            filtroTecnico = " AND OSs.Técnico=" + tecnico+ " ";
        }

        string filtroServicoAdicional = "";
        if (servicoAdicional != 0)
        {
            // Keeps only customers that have the given service in ClientesServiçosAdicionais;
            // servicoAdicional is an int, so only digits are spliced in.
            filtroServicoAdicional = " AND Exists (Select 1 From ClientesServiçosAdicionais AS csa Where csa.CodCliente = Clientes.CodCliente And csa.CodServiço=" + servicoAdicional + ")";
        }

        using (SqlConnection conn = new SqlConnection(Funcoes.ConnString()))
        {
            conn.Open();
            using (SqlCommand cmd = new SqlCommand())
            {
                // The subquery uses ">" so that, for example, qtReindice 2 keeps customers with 3
                // or more orders. The type, technician and service filters apply only to the outer
                // rows, not to that count. The grouping loop below depends on the ORDER BY
                // Cliente.
                cmd.CommandText = "Select Cliente, Nome, ListaChaves, OSs.Empresa, Ordem, DataAbertura, OSs.Observações, OSs.Técnico, (Select Nome From Clientes Where CodCliente=OSs.Técnico) As NomeTécnico, Status, Solicitante From OSs Inner Join Clientes On OSs.Cliente=Clientes.CodCliente Where OSs.Tipo='M' And Status<>'C' And DataAbertura Between '" + dataIni + " 00:00:00' And '"+ dataFim + " 23:59:59' And OSs.Empresa In " + conciliadorasOS + " And Cliente In (Select Cliente From OSs Where Tipo='M' And Status<>'C' And DataAbertura Between '" + dataIni + " 00:00:00' And '" + dataFim + " 23:59:59' And OSs.Empresa In " + conciliadorasOS + " Group By Cliente Having Count(OSs.CodInterno)>" + qtReindice + ") "+ filtroTipoOs + filtroTecnico+ filtroServicoAdicional + "Order By Cliente, DataAbertura";
                cmd.Connection = conn;
                cmd.Parameters.AddWithValue("@tipoOS", tipoOS);
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // A change in customer number closes the current group; this works only
                        // because rows arrive sorted by customer.
                        if (os.cliente != Convert.ToInt32(Funcoes.DbNull(dr, "Cliente")))
                        {
                            // The initial placeholder has cliente 0 and is never stored.
                            if (os.cliente != 0)
                            {
                                oss.Add(os);
                            }
                            os = new OSsReincidentes();
                            os.cliente = Convert.ToInt32(Funcoes.DbNull(dr, "Cliente"));
                            os.clienteNome = Convert.ToString(Funcoes.DbNull(dr, "Nome"));
                            os.listaChaves = Convert.ToString(Funcoes.DbNull(dr, "ListaChaves"));
                        }
                        OSReincidente osReindicente;
                        osReindicente = new OSReincidente();
                        osReindicente.empresa = Convert.ToInt32(Funcoes.DbNull(dr, "Empresa"));
                        osReindicente.ordem = Convert.ToInt32(Funcoes.DbNull(dr, "Ordem"));
                        osReindicente.dataAbertura = Convert.ToDateTime(Funcoes.DbNull(dr, "DataAbertura"));
                        osReindicente.textoAbertura = Convert.ToString(Funcoes.DbNull(dr, "Observações"));
                        osReindicente.tecnico = Convert.ToInt32(Funcoes.DbNull(dr, "Técnico"));
                        osReindicente.nomeTecnico = Convert.ToString(Funcoes.DbNull(dr, "NomeTécnico"));
                        osReindicente.solicitante = Convert.ToString(Funcoes.DbNull(dr, "Solicitante"));
                        String status = 
                                Convert.ToString(Funcoes.DbNull(dr, "Status"));
                        // A, B and F become words; any other status code is kept as read.
                        switch (status)
                        {
                            case "A":
                                status = "Aberta";
                                break;
                            case "B":
                                status = "Fechada";
                                break;
                            case "F":
                                status = "Faturada";
                                break;
                        }
                        osReindicente.status = status;

                        os.listaOS.Add(osReindicente);
                        os.quantidade++;
                    }
                }
            }
        }
        // The last group is never closed inside the loop, so it is added here once the reader is
        // done.
        if (os.cliente != 0)
        {
            oss.Add(os);
        }

        var oResult = new DadosReincide();
        oResult.dados = oss;
        // The total counts every non-cancelled maintenance order in range for these companies,
        // ignoring qtReindice and the type, technician and service filters.
        oResult.quantidade = Convert.ToInt32(Funcoes.DCount("CodInterno", "OSs", "Tipo='M' And Status<>'C' And DataAbertura Between '" + dataIni + " 00:00:00' And '" + dataFim + " 23:59:59' And OSs.Empresa In " + conciliadorasOS));
        return oResult;
    }
}
