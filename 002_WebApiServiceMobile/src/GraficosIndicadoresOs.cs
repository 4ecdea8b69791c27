/*
 * Reads service-order report data from SQL Server for a client that sends company selections as
 * ASObject lists; the RemotingService attribute exposes the class through FluorineFx remoting.
 * listaLaudos returns every report row with status 'A' for the selected companies.
 * retornaIndicadores returns the ten products with the most reports since a given number of days
 * ago, as chart points. Both methods pass the selection through Funcoes.retornaConciliadas and
 * splice the returned string after "In" in their queries. Each opens its own connection, so the
 * methods do not depend on call order.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using FluorineFx;

[RemotingService]
public class LaudosPendentes
{
    /// <summary>
    /// Filled per row by listaLaudos; the names below mirror the SELECT columns they are read from.
    /// </summary>
    public long empresa;
    public long ordem;
    public long cliente;
    public string nomeCliente;
    public string tipoOS;
    public string observacoes;
    public DateTime dataAbertura;
    public DateTime dataEntrega;
    public long tecnico;
    public string nomeTecnico;
    public DateTime dataLaudo;
    public string laudo;
    public long codProduto;
    public string produto;
    public double quantidade;
    public string motivo;

    /// <summary>
    /// Builds one LaudosPendentes per joined OsLaudos/OSs row, oldest DataLaudo first; with no
    /// matching rows the list is returned empty, not null.
    /// </summary>
    public List<LaudosPendentes> listaLaudos(List<ASObject> conciliadoras)
    {
        List<LaudosPendentes> lista = new List<LaudosPendentes>();

        // The returned string is concatenated into the query right after "Empresa In", so it must
        // already be a valid SQL list.
        string selecionadas = Funcoes.retornaConciliadas(conciliadoras);

        using (SqlConnection cn = new SqlConnection(Funcoes.ConnString(false)))
        {
            cn.Open();

            using (SqlCommand cmd = new SqlCommand
            {
                CommandText = "Select Empresa, Ordem, Cliente, Tipo, (Select Nome From Clientes Where CodCliente=OSs.Cliente) As NomeCliente, " +
                    "DataAbertura, DataEntrega, Técnico, (Select Nome From Clientes Where CodCliente=OSs.Técnico) As NomeTécnico, Observações, DataLaudo, Laudo, Produto, " +
                    "(Select Descriçao From Produtos Where CodProduto=OsLaudos.Produto) As DescProduto, Quantidade, Motivo From " +
                    "OsLaudos Inner Join OSs On OsLaudos.Planílha=OSs.Planílha Where OsLaudos.Status='A' And " +
                    "Empresa In " + selecionadas + " Order By DataLaudo",
                Connection = cn
            })
            {
                using (var reader = cmd.ExecuteReader()) {
                    while (reader.Read()) {
                    // Only the identifying fields are set in the initializer; the type code is
                    // translated before the remaining fields are assigned.
                    LaudosPendentes laudo = new LaudosPendentes
                    {
                        empresa = Convert.ToInt32(Funcoes.DbNull(reader, "Empresa")),
                        ordem = Convert.ToInt32(Funcoes.DbNull(reader, "Ordem")),
                        cliente = Convert.ToInt32(Funcoes.DbNull(reader, "Cliente")),
                        nomeCliente = Convert.ToString(Funcoes.DbNull(reader, "NomeCliente")),
                    };

                    string tipoOS = Convert.ToString(Funcoes.DbNull(reader, "Tipo"));
                    // Maps the one-letter order type to a display label; any code not listed here,
                    // including an empty one, is kept unchanged as tipoOS.
                    switch (tipoOS)
                    {
                        case "A":
                            tipoOS = "Ampliação";
                            break;
                        case "V":
                            tipoOS = "Instalação";
                            break;
                        case "M":
                            tipoOS = "Manutenção";
                            break;
                        case "P":
                            tipoOS = "Preventiva";
                            break;
                        case "S":
                            tipoOS = "Simples Conexão";
                            break;
                        case "R":
                            tipoOS = "Retirada";
                            break;
                        case "I":
                            tipoOS = "Interna";
                            break;
                    }

                    laudo.tipoOS = tipoOS;
                    laudo.dataAbertura = Convert.ToDateTime(Funcoes.DbNull(reader, "DataAbertura"));
                    laudo.observacoes = Convert.ToString(Funcoes.DbNull(reader, "Observações"));
                    // Technician names come from the Clientes table as well, by the same subquery
                    // pattern as the client name.
                    laudo.tecnico = Convert.ToInt32(Funcoes.DbNull(reader, "Técnico"));
                    laudo.nomeTecnico = Convert.ToString(Funcoes.DbNull(reader, "NomeTécnico"));
                    laudo.dataEntrega = Convert.ToDateTime(Funcoes.DbNull(reader, "DataEntrega"));
                    laudo.codProduto = Convert.ToInt32(Funcoes.DbNull(reader, "Produto"));
                    laudo.produto = Convert.ToString(Funcoes.DbNull(reader, "DescProduto"));
                    laudo.laudo = Convert.ToString(Funcoes.DbNull(reader, "Laudo"));
                    laudo.dataLaudo = Convert.ToDateTime(Funcoes.DbNull(reader, "DataLaudo"));

                    laudo.quantidade = Convert.ToDouble(Funcoes.DbNull(reader, "Quantidade"));
                    laudo.motivo = Convert.ToString(Funcoes.DbNull(reader, "Motivo"));

                    lista.Add(laudo);
                    } // while (reader.Read())
                } // using (var reader = cmd.ExecuteReader())
            }
        }

        return lista;
    } // public List<LaudosPendentes> listaLaudos(List<ASObject> conciliadoras)


    /// <summary>
    /// Counts reports per product over the last dias days and returns at most ten
    /// IndicadoresGraficos, highest count first.
    /// </summary>
    public List<IndicadoresGraficos> retornaIndicadores(List<ASObject> conciliadoras, long dias)
    {
        List<IndicadoresGraficos> resultado = new List<IndicadoresGraficos>();

        string selecionadas = Funcoes.retornaConciliadas(conciliadoras);
        string empresas = "0";
        // Each ASObject is read as a Dictionary with "selected" and "codEmpresa" keys; only
        // selected entries contribute a Unidade code to the comma-separated empresas string.
        foreach (Dictionary<string, object> item in conciliadoras)
        {
            if (Convert.ToBoolean(item["selected"]))
            {
                long codEmpresa = Convert.ToInt64(item["codEmpresa"]);
                // InvariantCulture keeps the company code free of culture-specific digit
                // formatting inside the filter text.
                long codUnidade = Convert.ToInt32(Funcoes.Pesquisa("Unidade", "Empresas", "CodEmpresa=" + codEmpresa.ToString(System.Globalization.CultureInfo.InvariantCulture), false));
                if (empresas.Equals(string.Empty))
                {
                    empresas = codUnidade.ToString();
                }
                else
                {
                    empresas += ", " + codUnidade.ToString();
                }
            }
        }

        DateTime data = new DateTime();
        // Example: dias = 7 gives now minus seven days; a negative dias moves the cutoff into the
        // future and yields no rows.
        data = DateTime.Now.AddDays(-dias);

        // Only the date part is formatted, so the filter starts at midnight of the cutoff day
        // rather than at the current time of day.
        string dataRef = string.Format("{0:MM/dd/yyyy}", data);

        using (SqlConnection cn = new SqlConnection(Funcoes.ConnString(false)))
        {
            cn.Open();

            using (SqlCommand cmd = new SqlCommand
            {
                CommandText = "Select Top 10 Produto As CodProduto, Isnull((Select Descriçao From Produtos " +
                "Where CodProduto=OSLaudos.Produto),'') As Produto, Count(Produto) As Laudos, Sum(Quantidade) As Unidades from " +
                "OSLaudos Inner Join OSs On OSLaudos.Planílha=OSs.Planílha Where " +
                "DataLaudo>='" + dataRef + "' And OSs.Empresa In " + selecionadas + " Group By Produto Order By Count(Produto) " +
                "Desc",
                Connection = cn
            })
            {
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Example: a row with CodProduto 15, Produto "Cabo", Unidades 3 and Laudos
                        // 4 gives the label "15-Cabo\nUnidades: 3" and valor 4.
                        IndicadoresGraficos indicador = new IndicadoresGraficos
                        {
                            indicador = Convert.ToInt32(Funcoes.DbNull(reader, "CodProduto")) + "-" + Convert.ToString(Funcoes.DbNull(reader, "Produto")) + "\nUnidades: " + Convert.ToDouble(Funcoes.DbNull(reader, "Unidades")),
                            valor = Convert.ToInt32(Funcoes.DbNull(reader, "Laudos"))
                        };

                        resultado.Add(indicador);
                    }
                }
            }
        }

        return resultado;
    } // public List<IndicadoresGraficos> retornaIndicadores(List<ASObject> conciliadoras, long dias)
}

/// <summary>
/// Chart data point with a label and numeric values; retornaIndicadores sets only indicador and
/// valor, leaving the other fields at 0.
/// </summary>
public class IndicadoresGraficos
{
    public string indicador;
    public double quantidade;
    public double valor;
    public double valorSemJuros;
    public double valorComDesconto;
    public double valorExtra;
} // public class IndicadoresGraficos
