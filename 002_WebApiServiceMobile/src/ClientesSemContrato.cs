/*
 * Finds contracts and contract addenda that still await printing, or optionally signing, for the
 * chosen companies. It also charts how long signed contracts took from client registration to
 * signature. listaClientes gets its SQL from ScriptClientesSemContrato, which unions main
 * contracts with non-cancelled addenda into one column layout, and then maps each row's
 * TipoContrato code to a readable document name. retornaIndicadores runs its own grouped query per
 * signature month. Each method opens and disposes its own connection and keeps no state between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using FluorineFx;

[RemotingService]
public class ClientesSemContrato
{
    public Int64 codCliente;
    public string cliente;
    public Int64 empresa;
    public double valorMensal;
    public string modeloContrato;
    public DateTime dataCadastro;
    public DateTime contratoImpresso;

    /// <summary>
    /// When naoMostraBaiAvulsos is true, only unprinted documents are listed. When it is false,
    /// documents that are printed but not yet signed are listed too.
    /// </summary>
    public List<ClientesSemContrato> listaClientes(List<ASObject> conciliadoras, bool naoMostraBaiAvulsos)
    {
        List<ClientesSemContrato> clientes = new List<ClientesSemContrato>();

        string empresas = Funcoes.retornaConciliadas(conciliadoras);

        using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
        {
            conn.Open();
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.CommandText = ScriptClientesSemContrato(empresas, naoMostraBaiAvulsos);
                cmd.Connection = conn;
                using (var dr = cmd.ExecuteReader())
                    while (dr.Read())
                    {
                        ClientesSemContrato cliente = new ClientesSemContrato();
                        cliente.codCliente = Convert.ToInt32(Funcoes.DbNull(dr, "CodCliente"));
                        cliente.cliente = Convert.ToString(Funcoes.DbNull(dr, "Nome"));
                        cliente.empresa = Convert.ToInt32(Funcoes.DbNull(dr, "Empresa"));
                        cliente.valorMensal = Convert.ToDouble(Funcoes.DbNull(dr, "ValorNF"));
                        cliente.dataCadastro = Convert.ToDateTime(Funcoes.DbNull(dr, "DataCadastro"));
                        // For addendum rows this column carries DataImpressão, and DataCadastro
                        // carries DataAditivo, because the union aliases them to the contract
                        // column names.
                        cliente.contratoImpresso = Convert.ToDateTime(Funcoes.DbNull(dr, "Impressão"));

                        string tipoContrato = Convert.ToString(Funcoes.DbNull(dr, "TipoContrato"));
                        // Main contract rows always arrive with an empty TipoContrato, so they
                        // fall to the default branch. Addendum rows carry
                        // ClientesAditivos.TipoAditivo, and any code other than the six letters
                        // below is also labelled as a service contract.
                        switch (tipoContrato)
                        {
                            case "V":
                                tipoContrato = "Aditivo Alteração de Valores Mensais";
                                break;
                            case "S":
                                tipoContrato = "Aditivo Alteração de Tipo de Serviço";
                                break;
                            case "R":
                                tipoContrato = "Aditivo Alteração de Razão Social";
                                break;
                            case "E":
                                tipoContrato = "Aditivo Alteração de Endereço";
                                break;
                            case "T":
                                tipoContrato = "Aditivo Troca de Equipamentos";
                                break;
                            case "A":
                                tipoContrato = "Aditivo Acréscimo de Equipamentos";
                                break;
                            default:
                                tipoContrato = "Contrato de Prestação de Serviço";
                                break;
                        }
                        cliente.modeloContrato = tipoContrato;
                        clientes.Add(cliente);
                    }
            }
        }

        return clientes;
    }

    /// <summary>
    /// Counts only contracts signed since day 1 of the same month one year earlier, grouped by
    /// signature month and ordered chronologically. Months without signatures produce no entry.
    /// </summary>
    public List<IndicadoresGraficos> retornaIndicadores(List<ASObject> conciliadoras, bool mostraBaiAvulsos)
    {
        List<IndicadoresGraficos> indicadores = new List<IndicadoresGraficos>();
        string empresas = Funcoes.retornaConciliadas(conciliadoras);

        // Builds a month-first date string: month 7 of year N gives "7/01/N-1". The server must
        // read it as month/day/year.
        string dataInicial = DateTime.Now.Month + "/01/" + (DateTime.Now.Year - 1);

        using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
        {
            conn.Open();
            using (SqlCommand cmd = new SqlCommand())
            {
                // Adding one to DateDiff counts the signature day itself, so a client registered
                // on day 3 and signed on day 10 gives 8. AVG over an integer expression stays
                // integer in SQL Server, so the average is truncated: 8 and 9 give 8.
                cmd.CommandText = "Select Month(ClientesContratos.Assinatura) As Mês, Year(ClientesContratos.Assinatura) As Ano, COUNT(ClientesContratos.CodCliente) As Qtdade, " +
                    "Avg(DateDiff(day, Clientes.DataCadastro, ClientesContratos.Assinatura)+1) As MédiaTempo From ClientesContratos " +
                    "Inner Join Clientes On ClientesContratos.CodCliente=Clientes.CodCliente Where Empresa In " + empresas + " And (Isnull(DiaVencimento,0)<>0 Or Isnull(ClientesContratos.DiaVcto,0)<>0) " +
                    "And Liberado<>0 And (Isnull(Impressão,0)<>0 Or Isnull(Assinatura,0)<>0) And Assinatura>='" + dataInicial + "' " +
                    "Group By Year(ClientesContratos.Assinatura), Month(ClientesContratos.Assinatura) Order By Year(ClientesContratos.Assinatura), Month(ClientesContratos.Assinatura)";
                cmd.Connection = conn;
                using (var dr = cmd.ExecuteReader())
                    while (dr.Read())
                    {
                        string mes = Funcoes.nomeMes(Convert.ToInt32(Funcoes.DbNull(dr, "Mês")));
                        IndicadoresGraficos t = new IndicadoresGraficos();
                        t.indicador = mes.Substring(0, 3) + "/" + Convert.ToInt32(Funcoes.DbNull(dr, "Ano"));
                        // Here valor holds the average days to signature and quantidade the number
                        // of contracts signed that month, unlike the monetary totals the other
                        // indicator methods return.
                        t.valor = Convert.ToDouble(Funcoes.DbNull(dr, "MédiaTempo"));
                        t.quantidade = Convert.ToDouble(Funcoes.DbNull(dr, "Qtdade"));
                        indicadores.Add(t);
                    }
            }
        }

        return indicadores;
    }

    /// <summary>
    /// Placeholders {0} and {2} both receive the company list, and {1} and {3} the same optional
    /// clause, so both union branches filter alike. The first branch takes released contracts of
    /// clients with a due day set on the client or on the contract. The second takes addenda whose
    /// Cancelado is not 1. UNION ALL keeps every row, and the final ORDER BY sorts the combined
    /// result by client name, then date.
    /// </summary>
    private string ScriptClientesSemContrato(string conciliadas, bool naoMostraBaiAvulsos)
    {
        return string.Format(@"SELECT 
                                        ClientesContratos.CodCliente, 
                                        Clientes.Nome, 
                                        Clientes.DataCadastro, 
                                        Clientes.Empresa, 
                                        ClientesContratos.Impressão, 
                                        ClientesContratos.Assinatura, 
                                        Clientes.ValorNF, 
                                        '' As TipoContrato 
                                FROM ClientesContratos 
                                INNER JOIN Clientes ON ClientesContratos.CodCliente=Clientes.CodCliente
                                WHERE Empresa IN {0} 
                                    AND (Isnull(DiaVencimento,0)<>0 OR Isnull(ClientesContratos.DiaVcto,0)<>0) 
                                    AND Liberado<>0 
                                    AND (Isnull(Impressão,0)=0 {1}) 
                                  UNION ALL 
                                  SELECT ClientesAditivos.CodCliente As CodCliente, 
                                        Clientes.Nome, 
                                        ClientesAditivos.DataAditivo As DataCadastro,
                                        Clientes.Empresa, 
                                        ClientesAditivos.DataImpressão As Impressão,
                                        ClientesAditivos.DataAssinatura As Assinatura, 
                                        Clientes.ValorNF, 
                                        ClientesAditivos.TipoAditivo As TipoContrato 
                                FROM ClientesAditivos 
                                INNER JOIN Clientes ON ClientesAditivos.CodCliente=Clientes.CodCliente
                                WHERE ClientesAditivos.Cancelado <> 1 
                                    AND Empresa IN {2} 
                                    AND (Isnull(Impresso,0)=0 {3}) 
                                ORDER BY Nome, DataCadastro", conciliadas, naoMostraBaiAvulsos ? "" : " Or ISNULL(Assinado, 0) = 0",
                                                 conciliadas, naoMostraBaiAvulsos ? "" : " Or ISNULL(Assinado, 0) = 0");
    }
}
