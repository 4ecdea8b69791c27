using System;
using System.Collections.Generic;
using System.Web;
using System.Data.SqlClient;
using FluorineFx;

/// <summary>
/// Each instance serves both as the service endpoint and as one result row; the public fields below
/// carry one order back to the client.
/// </summary>
[RemotingService]
public class OSsPendentes
{
    /// <summary>
    /// These Int64 fields are filled through Convert.ToInt32 in listaOSs, so each numeric column
    /// has to fit in an Int32 or the conversion throws.
    /// </summary>
    public Int64 empresa;
    public Int64 ordem;
    public Int64 cliente;
    public String nomeCliente;
    public String tipoOS;
    public DateTime dataAbertura;
    public String observacoes;
    public Int64 tecnico;
    public String nomeTecnico;
    public DateTime dataEntrega;
    public String solicitante;
    /// <summary>
    /// True when the order has a matching OSProblemas row whose CodInterno is above zero; ISNULL in
    /// the query turns a missing row into 0, which gives false.
    /// </summary>
    public Boolean problema;

    /// <summary>
    /// Returns the open orders of the companies in conciliadoras, sorted by delivery date, then
    /// opening date, then order number. A tipoOS of "T" and a tecnico of 0 leave their filters out;
    /// any other value adds an equality condition.
    /// </summary>
    public List<OSsPendentes> listaOSs(List<ASObject> conciliadoras, string tipoOS, int tecnico)
    {
        var listaOSs = new List<OSsPendentes>();
        // The returned text is spliced directly after "IN" in the query, so it serves as the
        // parenthesized list of company codes.
        string conciliadorasOS = Funcoes.retornaConciliadas(conciliadoras); 
        string filtroTipoOS = "";
        // tipoOS must not be null, because Equals is called on it; only the exact string "T" skips
        // the filter.
        if (!tipoOS.Equals("T"))
        {
            // The @tipoOS parameter is added to the command in every case, so this text only
            // decides whether the query refers to it.
            filtroTipoOS = " And Tipo=@tipoOS ";
        }

        string filtroTecnico = "";
        if (tecnico != 0)
        {
            // tecnico is an int, so the concatenated text is always a plain integer such as " And
            // Técnico=15 ".
            filtroTecnico = " And Técnico="+tecnico+" ";

        }
        using (SqlConnection conn = new SqlConnection(Funcoes.ConnString()))
        {
            conn.Open();
            using (SqlCommand cmd = new SqlCommand())
            {
                // Both names come from Clientes: the customer's by OSs.Cliente and the
                // technician's by OSs.Técnico. The LEFT JOIN keeps orders that have no OSProblemas
                // row, and an order with several matching problem rows comes back once per row.
                cmd.CommandText = "SELECT Empresa, Ordem, Cliente, " +
                                        "(Select Nome From Clientes Where CodCliente=OSs.Cliente) As NomeCliente, " +
                                    "Tipo, DataAbertura, Observações, " +
                                    "Técnico, " +
                                        "(Select Nome From Clientes Where CodCliente=OSs.Técnico) As NomeTécnico, " +
                                    "DataEntrega, Solicitante , ISNULL(op.CodInterno,0) OSProblema" +
                                  " FROM OSs" +
                                    " LEFT JOIN OSProblemas op ON (op.PlanílhaOS = OSs.Planílha)" +
                                  " WHERE Empresa IN " + conciliadorasOS + " AND Status = 'A' " + filtroTipoOS + filtroTecnico+
                                  "Order By DataEntrega, DataAbertura, Ordem";
                cmd.Connection = conn;
                cmd.Parameters.AddWithValue("@tipoOS", tipoOS);
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        OSsPendentes osPendente = new OSsPendentes();
                            osPendente.empresa = Convert.ToInt32(Funcoes.DbNull(dr, "Empresa"));
                            osPendente.ordem = Convert.ToInt32(Funcoes.DbNull(dr, "Ordem"));
                            osPendente.cliente = Convert.ToInt32(Funcoes.DbNull(dr, "Cliente"));
                            osPendente.nomeCliente = Convert.ToString(Funcoes.DbNull(dr, "NomeCliente"));
                            // For example, an OSProblema value of 7 gives true, while 0 from
                            // ISNULL gives false.
                            osPendente.problema = (Convert.ToInt32(Funcoes.DbNull(dr, "OSProblema")) > 0);
                        String tipo = Convert.ToString(Funcoes.DbNull(dr, "Tipo"));
                                // Single-letter type codes become readable names; a code not
                                // listed, such as "X", passes through unchanged.
                                switch (tipo)
                        {
                            case "A": tipo = "Ampliação"; break;
                            case "V": tipo = "Instalação"; break;
                            case "M": tipo = "Manutenção"; break;
                            case "P": tipo = "Preventiva"; break;
                            case "S": tipo = "Simples Conexão"; break;
                            case "R": tipo = "Retirada"; break;
                            case "I": tipo = "Interna"; break;
                        }
                        osPendente.tipoOS = tipo;
                            osPendente.dataAbertura = Convert.ToDateTime(Funcoes.DbNull(dr, "DataAbertura"));
                            osPendente.observacoes = Convert.ToString(Funcoes.DbNull(dr, "Observações"));
                            osPendente.tecnico = Convert.ToInt32(Funcoes.DbNull(dr, "Técnico"));
                            osPendente.nomeTecnico = Convert.ToString(Funcoes.DbNull(dr, "NomeTécnico"));
                            osPendente.dataEntrega = Convert.ToDateTime(Funcoes.DbNull(dr, "DataEntrega"));
                            osPendente.solicitante = Convert.ToString(Funcoes.DbNull(dr, "Solicitante"));

                        listaOSs.Add(osPendente);
                    }
                }
            }
        }
        return listaOSs;
    }

    public struct TipoOS
    {
        public String codigo;
        public String descricao;
    }

    public List<TipoOS> listaTipoOS()
    {
        var listaTipos = new List<TipoOS>();
        // TipoOS is a struct, so each Add stores a copy, and reusing this one variable for every
        // row is safe.
        TipoOS tipoOS;
        tipoOS.codigo = "T";
        tipoOS.descricao = "TODOS";
        listaTipos.Add(tipoOS);
        using (SqlConnection conn = new SqlConnection(Funcoes.ConnString()))
        {
            conn.Open();
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.CommandText = "Select Codigo, Descreve From DadosEntidades where CodEntidade=52 Order By Descreve";
                cmd.Connection = conn;
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // Code and description are trimmed so any padding stored in the columns
                        // doesn't reach the client.
                        tipoOS.codigo = Convert.ToString(Funcoes.DbNull(dr, "Codigo")).Trim();
                        tipoOS.descricao = Convert.ToString(Funcoes.DbNull(dr, "Descreve")).Trim();
                        listaTipos.Add(tipoOS);
                    }
                }
            }
        }

        return listaTipos;
    }

    public struct Tecnicos
    {
        public int codigo;
        public String nome;
    }

    public List<Tecnicos> listaTecnicos()
    {
        var lista = new List<Tecnicos>();
        Tecnicos tecnicos;
        tecnicos.codigo = 0;
        tecnicos.nome = "TODOS";
        lista.Add(tecnicos);
        using (SqlConnection conn = new SqlConnection(Funcoes.ConnString()))
        {
            conn.Open();
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.CommandText = 
                                    "SELECT CodCliente, Nome " +
                                    "FROM Clientes " +
                                    "WHERE UPPER(Tipo) = 'Z'"+
                                        " AND Inativo <> 'TRUE'"+
                                    " ORDER BY Nome";
                cmd.Connection = conn;
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        tecnicos.codigo = Convert.ToInt32(Funcoes.DbNull(dr, "CodCliente"));
                        tecnicos.nome = Convert.ToString(Funcoes.DbNull(dr, "Nome")).Trim();
                        lista.Add(tecnicos);
                    }
                }
            }
        }
        return lista;
    }

    public struct ServicosAdicionais
    {
        public int codigo;
        public String descricao;
    }

    public List<ServicosAdicionais> listaServicosAdicionais()
    {
        var lista = new List<ServicosAdicionais>();
        ServicosAdicionais servicosAdicionais;
        servicosAdicionais.codigo = 0;
        servicosAdicionais.descricao = "TODOS";
        lista.Add(servicosAdicionais);
        using (SqlConnection conn = new SqlConnection(Funcoes.ConnString()))
        {
            conn.Open();
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.CommandText = 
                                    "SELECT CodInterno, Descrição    " +
                                    "FROM ServiçosAdicionais "+
                                    "WHERE Inativo='false'" +
                                    "ORDER BY Descrição";
                cmd.Connection = conn;
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        servicosAdicionais.codigo = Convert.ToInt32(Funcoes.DbNull(dr, "CodInterno"));
                        servicosAdicionais.descricao = Convert.ToString(Funcoes.DbNull(dr, "Descrição")).Trim();
                        lista.Add(servicosAdicionais);
                    }
                }
            }
        }
        return lista;
    }
}
