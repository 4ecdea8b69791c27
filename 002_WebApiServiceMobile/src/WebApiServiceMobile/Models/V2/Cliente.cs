/*
 * Reads and updates client data in SQL Server for the mobile API, turning rows into Cliente
 * objects and a few small structs. Every method is static and opens its own connection from
 * Funcoes.ConnString, so calls share no state and need no set order. The list methods page through
 * active clients twenty at a time, using ROW_NUMBER over the name. ConsultaCliente chains several
 * queries on one command to build one client's billing values, receivables and net installed
 * products. Columns are mostly read through Funcoes.DbNull before Convert. Failures are rethrown
 * as a new Exception built from the original message, and all methods but ListaClientes log them
 * first.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using WebApiServiceMobile.Handlers;
using System.Reflection;
using System.Linq;

namespace WebApiServiceMobile.Models.V2
{
    /// <summary>
    /// Holds one client as the API returns it. Each query fills only the fields it selects, and the
    /// rest keep their defaults: 0, null, false or DateTime.MinValue.
    /// </summary>
    public class Cliente
    {
        public int empresa;
        public int clienteOS;
        public int ossAbertas;
        public int codTecnico;
        public int codCliente;
        public int codVendedor;
        public int ossAtrasadas;
        public int diaVencimento;
        /// <summary>
        /// Set by ListaClientes from a DadosEntidades lookup that depends only on the unit, so
        /// every client on one page gets the same value.
        /// </summary>
        public int diasVencimentoCliente;
        public bool faturaLote;
        public string email;
        public string ordem;
        public string statusOS;
        public string modalidade;
        public string listaChaves;
        public string senhaOnline;
        public string nomeCliente;
        public string nomeFantasia;
        public string tipoNotifica;
        public string modLiberados;
        /// <summary>
        /// Seller name, which ListaClientes looks up per row in the Clientes table by codVendedor.
        /// Seller codes and client codes are both resolved against that table.
        /// </summary>
        public string nomeVendedor;
        public string nomeClienteOS;
        /// <summary>
        /// In ConsultaCliente this is the raw ValorNF column; valorMonitoramento is derived from
        /// the same value.
        /// </summary>
        public decimal valorNF;
        public decimal latitude;
        public decimal longitude;
        public decimal valorComodato;
        /// <summary>
        /// Computed in ConsultaCliente as ValorNF minus ValorComodato minus the total of contracted
        /// service values. For example, 300 − 50 − 100 gives 150. Nothing stops the result from
        /// going negative.
        /// </summary>
        public decimal valorMonitoramento;
        /// <summary>
        /// In ListaClientes: the dSUM of Saldo over overdue ContasReceber rows, plus the dSUM of
        /// ValorCheque over cheques whose Status is 'D' or 'P'.
        /// </summary>
        public decimal valorDuplicata;
        public List<ContasReceber> contasReceber;
        /// <summary>
        /// Net quantity per product and modality, built by ConsultaCliente from installs, then
        /// removals, then rental corrections.
        /// </summary>
        public List<ProdutosInstalados> itensInstalados;
        public List<ServicoCliente> servicosContratados;
        public DateTime dataCadastro;
        public DateTime ultimaPosicao;
        public DateTime ultimaNotifica;
        /// <summary>
        /// In ListaClientes, the latest of three dates: the last quote, the last sales action and
        /// the prospect registration.
        /// </summary>
        public DateTime dataUltimoEvento;
        public DateTime primeiroFaturamento;
        public Int32 origem;
        public string contatoRepresentante;
        public string motivoCancelamento;
        public string cpf;
        public string emailUrl;
        /// <summary>
        /// Filled by ConsultaCliente only when a positive seller code matches a Clientes row;
        /// otherwise it stays the default struct.
        /// </summary>
        public DadosVendedor dadosVendedor;
        public DateTime cancelamento;
        public string endereco;
        public string numCasa;
        public string bairro;
        public string cep;
        public string cidade;
        public string estado;
        public string telefone;
        /// <summary>
        /// Highest prospect code linked to the client, or 0 when the client has no prospect.
        /// </summary>
        public int codProspect;
        /// <summary>
        /// One receivable row from ConsultaCliente; the list is ordered newest due date first.
        /// </summary>
        public struct ContasReceber
        {
            public int codConta;
            public int numeroDuplicata;
            public string letra;
            public DateTime emissao;
            public DateTime vencimento;
            public DateTime dataPagamento;
            /// <summary>
            /// For paid rows, the days from the original due date to the payment date, which is
            /// negative if paid early. For open rows, the days from the original due date to today.
            /// </summary>
            public int diasAtraso;
            public decimal valorDuplicata;
            /// <summary>
            /// 'Pago' when Saldo is zero or less, otherwise 'Pendente'.
            /// </summary>
            public string situacao;
        }
        /// <summary>
        /// Running total for one product under one modality. ConsultaCliente keys its list by
        /// codProduto together with modalidade.
        /// </summary>
        public struct ProdutosInstalados
        {
            public int codProduto;
            public string descreveProduto;
            /// <summary>
            /// Net quantity: installs add and removals subtract, so it drops below zero when
            /// removals outnumber recorded installs.
            /// </summary>
            public decimal quantidade;
            /// <summary>
            /// Price taken from the last row processed for this entry. Rows are read in
            /// closing-date order, so later rows overwrite earlier prices.
            /// </summary>
            public double unitario;
            /// <summary>
            /// Only ever "Locado" or "Vendido" in ConsultaCliente; rows with any other type are
            /// skipped.
            /// </summary>
            public string modalidade;
            /// <summary>
            /// Closing date of the first row that created the entry. Later rows for the same key do
            /// not change it.
            /// </summary>
            public DateTime data;
        }
        public struct DadosVendedor
        {
            public int codVendedor;
            public string nome;
            public string telefone;
        }

        /// <summary>
        /// Code-and-name pair returned by ListaClientesPosVenda.
        /// </summary>
        public struct clientePosVenda
        {
            public int codCliente;
            public string nomeCliente;

        }
        /// <summary>
        /// Code-and-name pair returned by ListaIndicacoesClientes, where selected always starts
        /// false.
        /// </summary>
        public struct IndicacaoCliente
        {
            public int codCliente;
            public string nomeCliente;
            public bool selected;

        }
        /// <summary>
        /// Returns one page of up to 20 active clients of a unit, ordered by name, optionally
        /// narrowed to names containing filtro.
        /// </summary>
        public static List<clientePosVenda> ListaClientesPosVenda(int paginacao, int codUnidade, string filtro = "")
        {
            try
            {
                var lclientes = new List<clientePosVenda>();
                using (SqlConnection sqlConn = new SqlConnection(Funcoes.ConnString()))
                {
                    sqlConn.Open();
                    using (SqlCommand sqlComm = new SqlCommand())
                    {
                        // The inner query numbers the unit's active clients by name. COALESCE
                        // treats a NULL Inativo as active.
                        string _strSQL = $@"
                            SELECT TOP 20 * 
                            FROM (
                                SELECT
                                    CodCliente, 
                                    Nome,
                                    ROW_NUMBER() OVER (ORDER BY nome ASC) AS r_n_n
                                FROM Clientes 
                                WHERE unidade = @unidade 
                                    AND COALESCE(Inativo, 0) != 1";

                        // This empty/null test guards both the SQL clause and the @filtro
                        // parameter added below. The two must stay in step, or the command names a
                        // parameter that was never added.
                        if (filtro != "" && filtro != null)
                        {

                            // The CI_AI collation makes the match ignore both case and accents.
                            _strSQL += @" AND Nome LIKE @filtro COLLATE Latin1_General_CI_AI ";
                        }
                        // paginacao is a row offset, not a page number. With paginacao = 20, rows
                        // numbered 21 and above qualify, and TOP 20 keeps up to twenty of them.
                        // With 0, the query starts at row 1.
                        _strSQL += @"
                            ) AS xx
                            WHERE r_n_n >= (@paginacao + 1)";

                        sqlComm.CommandText = _strSQL;
                       
                        sqlComm.Parameters.Add("@unidade", System.Data.SqlDbType.Int).Value = codUnidade;

                        if (filtro != "" && filtro != null)
                        {

                            // Wrapping in % gives a contains match. A filtro made only of spaces
                            // passes the check above but trims to "%%", which matches every
                            // non-null name.
                            sqlComm.Parameters.Add("@filtro", System.Data.SqlDbType.NVarChar).Value = "%" + filtro.Trim() + "%";
                        }
                        sqlComm.Parameters.Add("@paginacao", System.Data.SqlDbType.Int).Value = paginacao;
                        sqlComm.Connection = sqlConn;
                        using (SqlDataReader sqlReader = sqlComm.ExecuteReader())
                        {
                            while (sqlReader.Read())
                            {
                                clientePosVenda objClientes = new clientePosVenda();
                                objClientes.codCliente = Convert.ToInt32(Funcoes.DbNull(sqlReader, "CodCliente"));
                                objClientes.nomeCliente = Convert.ToString(Funcoes.DbNull(sqlReader, "Nome"));
                                lclientes.Add(objClientes);
                            }
                        }
                    }
                }
                return lclientes;
            }
            catch (Exception ex)
            {
                // Callers receive a new plain Exception whose message is the original message and
                // its Source joined by " - ".
                LogHandler.WriteErrorLog("ListaClientesPosVenda", $"{ex.Message}", "Cliente");
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Returns a page of up to 20 active clients of a unit that match filtro by name, trade
        /// name or address. Each client is enriched with prospect, seller, last-event and
        /// overdue-debt data, and the paging offset works as in ListaClientesPosVenda.
        /// </summary>
        public static List<Cliente> ListaClientes(int paginacao, string filtro, int unidade)
        {
            try
            {
                var lclientes = new List<Cliente>();
                using (SqlConnection sqlConn = new SqlConnection(Funcoes.ConnString()))
                    {
                    sqlConn.Open();
                        // Each LEFT JOIN subquery collapses its table to one row per client or
                        // prospect, so joining does not multiply client rows. In pros, MAX is
                        // taken per column, so CodProspect, Vendedor and DataCadastro can come
                        // from different prospect rows. The sales-action subquery joins on the
                        // highest CodProspect only. ISNULL(..., 0) on a missing date yields SQL
                        // Server's base datetime, which converts cleanly and sorts before real
                        // dates.
                        using (SqlCommand sqlComm = new SqlCommand(@"
                        SELECT TOP 20 * 
                        FROM (
                            SELECT 
                                Clientes.CodCliente, 
                                Clientes.Nome, 
                                Clientes.Fantasia,
                                Clientes.Email, 
	                            Clientes.CGCCPF,
                                Clientes.Endereço, 
                                Clientes.NumCasa, 
                                Clientes.Bairro, 
                                Clientes.Cidade, 
                                Clientes.Estado, 
                                Clientes.CEP, 
                                Clientes.Fone1, 
                                Clientes.DataCadastro, 
                                Clientes.Latitude, 
                                Clientes.Longitude,
                                ISNULL(pros.CodProspect, 0) AS codigoProspect,
                                ISNULL(pros.codVendedor, 0) AS codVendedor,
                                ISNULL(orcamento.ultimoOrcamento, 0) AS ultimoOrcamento,
                                ISNULL(acaoDeVenda.dataAcao, 0) AS ultimaAcaoDeVenda,
							    ISNULL(pros.dataCadastro, 0) AS dataCadastroProspect,
                                ROW_NUMBER() OVER (ORDER BY Nome ASC) AS r_n_n
                            FROM Clientes
		                    LEFT JOIN (
                                SELECT 
                                    Prospects.CodCliente, 
                                    MAX(Prospects.CodProspect) AS CodProspect, 
                                    MAX(Prospects.Vendedor) AS codVendedor, 
                                    MAX(Prospects.DataCadastro) AS dataCadastro 
				                FROM Prospects
				                GROUP BY Prospects.CodCliente
                            ) AS pros ON (pros.CodCliente = Clientes.CodCliente)
		                    LEFT JOIN (
                                SELECT 
                                    Orçamentos.Cliente, 
                                    MAX(Orçamentos.Emissão) AS ultimoOrcamento
				                FROM Orçamentos
				                GROUP BY Orçamentos.Cliente
                            ) AS orcamento ON (orcamento.Cliente = Clientes.CodCliente)
			                LEFT JOIN (
                                SELECT 
                                    codProspect, 
                                    MAX(Data) as dataAcao
				                FROM ProspectsAçãoVendas
				                GROUP BY ProspectsAçãoVendas.codProspect
                            ) AS acaoDeVenda ON (acaoDeVenda.CodProspect = pros.CodProspect)
                            WHERE ISNULL (Clientes.Inativo,0) <> 1 AND (Clientes.Nome Like @filtro COLLATE Latin1_General_CI_AI
                                                                        OR Clientes.Fantasia Like @filtro COLLATE Latin1_General_CI_AI
                                                                        OR Clientes.Endereço Like @filtro COLLATE Latin1_General_CI_AI) And Clientes.Unidade= @unidade 
                        ) AS xx
                        WHERE r_n_n >= (@paginacao + 1)", sqlConn))
                    {
                            // One parameter is shared by the three searched columns. An empty
                            // filtro becomes "%%", which keeps every active client of the unit
                            // with a non-null value in any of them.
                            sqlComm.Parameters.Add("@filtro", System.Data.SqlDbType.NVarChar).Value = "%" + filtro.Trim() + "%";
                            sqlComm.Parameters.Add("@unidade", System.Data.SqlDbType.Int).Value = unidade;
                            sqlComm.Parameters.Add("@paginacao", System.Data.SqlDbType.Int).Value = paginacao;

               
                        using (SqlDataReader sqlReader = sqlComm.ExecuteReader())
                            {
                                while (sqlReader.Read())
                                {
                                    Cliente objClientes = new Cliente();
                                    objClientes.codCliente = Convert.ToInt32(Funcoes.DbNull(sqlReader, "CodCliente"));
                                    objClientes.codVendedor = Convert.ToInt32(Funcoes.DbNull(sqlReader, "codVendedor"));
                                    // Runs a separate lookup for each row. A client with no
                                    // prospect has codVendedor 0, so the lookup asks for
                                    // CodCliente=0.
                                    objClientes.nomeVendedor = Convert.ToString(Funcoes.Pesquisa("Nome", "Clientes", "CodCliente=" + objClientes.codVendedor, false));
                                    objClientes.nomeCliente = System.Convert.ToString(Funcoes.DbNull(sqlReader, "Nome"));
                                    objClientes.nomeFantasia = System.Convert.ToString(Funcoes.DbNull(sqlReader, "Fantasia"));
                                    objClientes.cpf = System.Convert.ToString(Funcoes.DbNull(sqlReader, "CGCCPF"));
                                    objClientes.emailUrl = System.Convert.ToString(Funcoes.DbNull(sqlReader, "Email"));

                                    objClientes.endereco = System.Convert.ToString(Funcoes.DbNull(sqlReader, "Endereço"));
                                    objClientes.numCasa = System.Convert.ToString(Funcoes.DbNull(sqlReader, "NumCasa"));
                                    objClientes.bairro = System.Convert.ToString(Funcoes.DbNull(sqlReader, "Bairro"));
                                    objClientes.cidade = System.Convert.ToString(Funcoes.DbNull(sqlReader, "Cidade"));
                                    objClientes.estado = System.Convert.ToString(Funcoes.DbNull(sqlReader, "Estado"));
                                    objClientes.cep = System.Convert.ToString(Funcoes.DbNull(sqlReader, "CEP"));
                                    objClientes.telefone = System.Convert.ToString(Funcoes.DbNull(sqlReader, "Fone1"));
                                    objClientes.codProspect = Convert.ToInt32(Funcoes.DbNull(sqlReader, "codigoProspect"));
                                    objClientes.dataCadastro = Convert.ToDateTime(Funcoes.DbNull(sqlReader, "DataCadastro"));
                                    // The criteria use only unidade, so this returns the same
                                    // value for every row even though it is queried once per row.
                                    objClientes.diasVencimentoCliente = Convert.ToInt32(Funcoes.Pesquisa("Codigo", "DadosEntidades", "codEntidade = 81 AND Unidade = " + unidade, false));
                                    objClientes.latitude = Convert.ToDecimal(Funcoes.DbNull(sqlReader, "Latitude"));
                                    objClientes.longitude = Convert.ToDecimal(Funcoes.DbNull(sqlReader, "Longitude"));
                                    // If the client lacks a quote, a sales action or a prospect,
                                    // that value is the base datetime from ISNULL and never wins
                                    // the comparisons below.
                                    DateTime ultimoOrcamento = Convert.ToDateTime(Funcoes.DbNull(sqlReader, "ultimoOrcamento"));
                                    DateTime ultimaAcaoDeVenda = Convert.ToDateTime(Funcoes.DbNull(sqlReader, "ultimaAcaoDeVenda"));
                                    DateTime dataCadastropropspect = Convert.ToDateTime(Funcoes.DbNull(sqlReader, "dataCadastroProspect"));
                                    // Takes the later of the last quote and the last sales action,
                                    // then lets a later prospect registration replace it. If the
                                    // registration is newer than both, it wins; if the quote is
                                    // the newest of the three, the quote stays.
                                    if (ultimoOrcamento < ultimaAcaoDeVenda)
                                    {
                                        objClientes.dataUltimoEvento = ultimaAcaoDeVenda;
                                    }
                                    else
                                        objClientes.dataUltimoEvento = ultimoOrcamento;
                                    
                                    if(objClientes.dataUltimoEvento < dataCadastropropspect)
                                    {
                                        objClientes.dataUltimoEvento = dataCadastropropspect;
                                    }

                                    // Chamar a consulta de contasReceber
                                    objClientes.valorDuplicata = System.Convert.ToDecimal(Funcoes.dSUM("Saldo", "ContasReceber", string.Format("Vencimento < GETDATE() And Cliente={0}", objClientes.codCliente)));
                                    // Adds the cheque figure to the overdue-receivables figure
                                    // from the line above. Both are separate queries, run once per
                                    // client row.
                                    objClientes.valorDuplicata += System.Convert.ToDecimal(Funcoes.dSUM("ValorCheque", "ChequesRecebidos", string.Format("Cliente={0} AND Status IN ('D','P')", objClientes.codCliente)));
                                    lclientes.Add(objClientes);
                                }
                            }
                        }
                    }
                return lclientes;

            }
            catch (Exception ex)
            {
                // Unlike the other methods here, this catch rethrows without logging first.
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Lists every active Clientes row of a unit whose Tipo is 'V', ordered by name, with
        /// contact and address fields only. The result is not paginated.
        /// </summary>
        public static List<Cliente> ListaGerenteComercial(int unidade)
        {
            try
            {
                var lclientes= new List<Cliente>();
        
                using (SqlConnection sqlConn = new SqlConnection(Funcoes.ConnString()))
                {
                    sqlConn.Open();
                    // ISNULL(Inativo, 0) = 0 keeps rows where Inativo is NULL or 0.
                    using (SqlCommand sqlComm = new SqlCommand(@"SELECT 
                                    CodCliente, Nome, Email, Endereço, NumCasa, Bairro, Cidade, Estado, CEP, Fone1
                                    FROM Clientes 
                                    WHERE Unidade= @unidade AND Tipo='V' AND ISNULL(Inativo, 0) = 0
                                    ORDER BY Nome ASC", sqlConn))
                                {
                                    sqlComm.Parameters.Add("@unidade", System.Data.SqlDbType.Int).Value = unidade;
                                    using (SqlDataReader sqlReader = sqlComm.ExecuteReader())
                                    {
                                        while (sqlReader.Read())
                                        {
                                            Cliente objClientes = new Cliente();
                                            objClientes.codCliente = Convert.ToInt32(Funcoes.DbNull(sqlReader, "CodCliente"));
                                            objClientes.nomeCliente = System.Convert.ToString(Funcoes.DbNull(sqlReader, "Nome"));
                                            objClientes.endereco = System.Convert.ToString(Funcoes.DbNull(sqlReader, "Endereço"));
                                            objClientes.numCasa = System.Convert.ToString(Funcoes.DbNull(sqlReader, "NumCasa"));
                                            objClientes.bairro = System.Convert.ToString(Funcoes.DbNull(sqlReader, "Bairro"));
                                            objClientes.cidade = System.Convert.ToString(Funcoes.DbNull(sqlReader, "Cidade"));
                                            objClientes.estado = System.Convert.ToString(Funcoes.DbNull(sqlReader, "Estado"));
                                            objClientes.cep = System.Convert.ToString(Funcoes.DbNull(sqlReader, "CEP"));
                                            objClientes.telefone = System.Convert.ToString(Funcoes.DbNull(sqlReader, "Fone1"));
                                            lclientes.Add(objClientes);
                                        }
                                    }
                                }
                            }
                return lclientes;

            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog("ListaClientesPosVenda", $"{ex.Message}", "Cliente");
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        public static Cliente ConsultaCliente(int codigoInformado, int codVendedor)
        {
            try
            {
                using (SqlConnection sqlConn = new SqlConnection(Funcoes.ConnString()))
                {
                    sqlConn.Open();
                    using (SqlCommand sqlComm = new SqlCommand())
                    {
                        Cliente objClientes = new Cliente();
                        // codCliente stays 0 when the client row is not found. The later queries
                        // still run against codigoInformado.
                        objClientes.codCliente = 0;
                        sqlComm.CommandText = @"SELECT CodCliente, Nome, ListaChaves, FaturaLote, 
                                                   Empresa, ValorNF, DiaVencimento, ValorComodato,
                                                   PrimeiroFaturamento, Cancelamento
                                            FROM Clientes 
                                            WHERE CodCliente = @CodCliente";
                        sqlComm.Connection = sqlConn;
                        sqlComm.Parameters.AddWithValue("@CodCliente", codigoInformado);
            using (SqlDataReader sqlReader = sqlComm.ExecuteReader())
            {
                                if (sqlReader.Read())
                    {
                                    objClientes.codCliente = codigoInformado;
                                    objClientes.diaVencimento = System.Convert.ToInt32(Funcoes.DbNull(sqlReader, "DiaVencimento"));
                                    objClientes.faturaLote = System.Convert.ToBoolean(Funcoes.DbNull(sqlReader, "FaturaLote"));
                                                            // valorMonitoramento starts as ValorNF and is copied
                                                            // into valorNF. It is then reduced by ValorComodato
                                                            // here and by the service total below. For example,
                                                            // ValorNF 300, comodato 50 and services 100 give
                                                            // valorNF 300 and valorMonitoramento 150.
                                                            objClientes.valorMonitoramento = System.Convert.ToDecimal(Funcoes.DbNull(sqlReader, "ValorNF"));
                                                            objClientes.valorNF = objClientes.valorMonitoramento;
                                    objClientes.valorComodato = System.Convert.ToDecimal(Funcoes.DbNull(sqlReader, "ValorComodato"));
                                    objClientes.valorMonitoramento -= objClientes.valorComodato;
                                    objClientes.nomeCliente = System.Convert.ToString(Funcoes.DbNull(sqlReader, "Nome"));
                                    objClientes.listaChaves = System.Convert.ToString(Funcoes.DbNull(sqlReader, "ListaChaves"));
                                    objClientes.empresa = System.Convert.ToInt32(Funcoes.DbNull(sqlReader, "Empresa"));
                                    objClientes.primeiroFaturamento = System.Convert.ToDateTime(Funcoes.DbNull(sqlReader, "PrimeiroFaturamento"));
                                    objClientes.cancelamento = System.Convert.ToDateTime(Funcoes.DbNull(sqlReader, "Cancelamento"));
                                }
                            }

                        // Receives the same command, already bound to the open connection and
                        // carrying @CodCliente. The receivables query below overwrites its
                        // CommandText, so this call has to complete before it.
                        objClientes.servicosContratados = ServicoCliente.buscarServicosContratados(sqlComm);
                        // Sum over an empty list is 0, so a client without services keeps the
                        // value computed above.
                        objClientes.valorMonitoramento -= objClientes.servicosContratados.Sum((servico) => servico.valorServico); 
                        // Contas a Receber
                        List<ContasReceber> contasReceber = new List<ContasReceber>();
                        // Atraso for paid rows (Saldo ≤ 0) counts days from VencimentoOriginal to
                        // DataPagamento; for open rows it counts to today. For example, a row due
                        // 10 days ago and still open gives 10. Rows come newest Vencimento first,
                        // with CodInterno breaking ties.
                        sqlComm.CommandText = @"Select CodInterno, Número, Letra, DataEmissão, Isnull(DataPagamento, '01/01/1900') As Pagamento, VencimentoOriginal, Case When Saldo<=0 Then DateDiff(d, VencimentoOriginal, DataPagamento) Else DateDiff(d, VencimentoOriginal, GETDATE()) End As Atraso, ValorDuplicata, Saldo, Case When Saldo<=0 Then 'Pago' Else 'Pendente' End As Situação From ContasReceber Where Cliente=@CodCliente Order By Vencimento Desc, CodInterno";
            using (SqlDataReader sqlReader = sqlComm.ExecuteReader())
                        {
                            while (sqlReader.Read())
                {
                    ContasReceber contas = new ContasReceber();
                    contas.codConta = System.Convert.ToInt32(Funcoes.DbNull(sqlReader, "CodInterno"));
                    contas.numeroDuplicata = System.Convert.ToInt32(Funcoes.DbNull(sqlReader, "Número"));
                    contas.letra = System.Convert.ToString(Funcoes.DbNull(sqlReader, "Letra"));
                    contas.emissao = System.Convert.ToDateTime(Funcoes.DbNull(sqlReader, "DataEmissão"));
                    contas.vencimento = System.Convert.ToDateTime(Funcoes.DbNull(sqlReader, "VencimentoOriginal"));
                    contas.diasAtraso = System.Convert.ToInt32(Funcoes.DbNull(sqlReader, "Atraso"));
                    contas.valorDuplicata = System.Convert.ToDecimal(Funcoes.DbNull(sqlReader, "ValorDuplicata"));
                    contas.situacao = System.Convert.ToString(Funcoes.DbNull(sqlReader, "Situação"));
                    contas.dataPagamento = System.Convert.ToDateTime(Funcoes.DbNull(sqlReader, "Pagamento"));
                    contasReceber.Add(contas);
                }
            }
                        objClientes.contasReceber = contasReceber;



                        // Buscar Produtos instalados
                        List<ProdutosInstalados> itensInstalados = new List<ProdutosInstalados>();
                        // Tipo becomes 'Vendido' when Modalidade is 'V' or CobraCliente is
                        // anything other than 0; when CobraCliente is 0 it becomes the row's
                        // Motivo. Rows whose Motivo is 'Direta' and OSs with Status 'A' or 'C' are
                        // excluded. Ordering by DataFechamento decides which row's description and
                        // price survive.
                        sqlComm.CommandText = @"Select OSProdutos.CodInterno, OSProdutos.Custo,  OSProdutos.Unitário, CodProduto, Descrição, Quantidade, DataFechamento As Data, Case (Case Modalidade When 'V' Then 1 Else CobraCliente End) When 0 Then Motivo Else 'Vendido' End As Tipo From OSProdutos Inner Join OSs On OSProdutos.Planílha=OSs.Planílha Where Isnull(Motivo,'')<>'Direta' And Status<>'A' And Status<>'C' And OSs.Cliente=@CodCliente Order By DataFechamento, Descrição";
            using (SqlDataReader sqlReader = sqlComm.ExecuteReader())
                        {
                            while (sqlReader.Read())
                            {
                                // Only Locado and Vendido rows count toward installed items; any
                                // other Motivo coming out of the CASE is skipped.
                                if (Convert.ToString(sqlReader["Tipo"]) == "Locado" || Convert.ToString(sqlReader["Tipo"]) == "Vendido")
                                {
                                    // The key is product code plus modality, so a product that was
                                    // both rented and sold yields two separate entries.
                                    int index = itensInstalados.FindIndex((p) => p.codProduto == Convert.ToInt32(sqlReader["CodProduto"]) && p.modalidade == Convert.ToString(sqlReader["Tipo"]));
                                    ProdutosInstalados itensInstalado = new ProdutosInstalados();
                                    if (index == -1)
                                    {
                                        itensInstalado.codProduto = Convert.ToInt32(Funcoes.DbNull(sqlReader, "CodProduto"));
                                        itensInstalado.descreveProduto = Convert.ToString(Funcoes.DbNull(sqlReader, "Descrição"));
                                        itensInstalado.quantidade = Convert.ToDecimal(Funcoes.DbNull(sqlReader, "Quantidade"));
                                        itensInstalado.unitario = Convert.ToDouble(Funcoes.DbNull(sqlReader, "Unitário"));
                                        itensInstalado.modalidade = Convert.ToString(Funcoes.DbNull(sqlReader, "Tipo"));
                                        itensInstalado.data = Convert.ToDateTime(Funcoes.DbNull(sqlReader, "Data"));
                                        itensInstalados.Add(itensInstalado);
                                    }
                                    else
                                    {
                                        // ProdutosInstalados is a struct, so the list indexer
                                        // returns a copy. The edited copy must be written back at
                                        // index, or the change is lost.
                                        itensInstalado = itensInstalados[index];
                                        // Quantity accumulates, while description and unit price
                                        // take the current row's values. The data field keeps the
                                        // first row's closing date.
                                        itensInstalado.descreveProduto = Convert.ToString(Funcoes.DbNull(sqlReader, "Descrição"));
                                        itensInstalado.quantidade = itensInstalado.quantidade + Convert.ToDecimal(Funcoes.DbNull(sqlReader, "Quantidade"));
                                        itensInstalado.unitario = Convert.ToDouble(Funcoes.DbNull(sqlReader, "Unitário"));
                                        itensInstalados[index] = itensInstalado;
                                    }
                                }
                            }
                        }

                        // Removal rows: Entregue is read as the quantity taken back and is
                        // subtracted from the matching entry. Only rows whose Motivo is Locado or
                        // Vendido are applied.
                        sqlComm.CommandText = @"Select osprodutosretirar.CodInterno, CodProduto, Descrição, Entregue as Quantidade, DataFechamento As Data, Motivo, osprodutosretirar.Unitário from osprodutosretirar inner join OSs on oss.planílha=osprodutosretirar.planílha where cliente=@CodCliente And status<>'A' And Status<>'C' Order By DataFechamento, Descrição";
            using (SqlDataReader sqlReader = sqlComm.ExecuteReader())
            {
                while (sqlReader.Read())
                {
                    if (Convert.ToString(sqlReader["Motivo"]) == "Locado" || Convert.ToString(sqlReader["Motivo"]) == "Vendido")
                    {
                        int index = itensInstalados.FindIndex((p) => p.codProduto == Convert.ToInt32(sqlReader["CodProduto"]) && p.modalidade == Convert.ToString(sqlReader["Motivo"]));
                        ProdutosInstalados itensInstalado = new ProdutosInstalados();
                        if (index == -1)
                        {
                            itensInstalado.codProduto = Convert.ToInt32(Funcoes.DbNull(sqlReader, "CodProduto"));
                            itensInstalado.descreveProduto = Convert.ToString(Funcoes.DbNull(sqlReader, "Descrição"));
                            // A removal with no matching install creates an entry with negative
                            // quantity. For example, an install of 3 followed by a removal of 1
                            // nets to 2, but a lone removal of 1 gives −1.
                            itensInstalado.quantidade = -Convert.ToDecimal(Funcoes.DbNull(sqlReader, "Quantidade"));
                            itensInstalado.unitario = Convert.ToDouble(Funcoes.DbNull(sqlReader, "Unitário"));
                            itensInstalado.modalidade = Convert.ToString(Funcoes.DbNull(sqlReader, "Motivo"));
                            itensInstalado.data = Convert.ToDateTime(Funcoes.DbNull(sqlReader, "Data"));
                            itensInstalados.Add(itensInstalado);
                        }
                        else
                        {
                            itensInstalado = itensInstalados[index];
                            itensInstalado.descreveProduto = Convert.ToString(Funcoes.DbNull(sqlReader, "Descrição"));
                            itensInstalado.quantidade = itensInstalado.quantidade - Convert.ToDecimal(Funcoes.DbNull(sqlReader, "Quantidade"));
                            itensInstalado.unitario = Convert.ToDouble(Funcoes.DbNull(sqlReader, "Unitário"));
                            itensInstalados[index] = itensInstalado;
                        }
                    }
                }
            }

                        // Busca dados do vendedor
            if (codVendedor > 0)
            {
                            // Runs only for a positive seller code. @codVendedor is added next to
                            // @CodCliente, which stays on the command for the correction query
                            // after this block.
                            sqlComm.CommandText = @"Select CodCliente, Nome, Celular from Clientes where codCliente=@codVendedor";
                            sqlComm.Parameters.AddWithValue("@codVendedor", codVendedor);
                            using (SqlDataReader sqlReader = sqlComm.ExecuteReader())
                    {
                                // If no row matches, dadosVendedor stays the default struct, with
                                // a null name and phone.
                                if (sqlReader.Read())
                    {
                        DadosVendedor vendedor = new DadosVendedor();
                        vendedor.codVendedor = codVendedor;
                                    vendedor.nome = System.Convert.ToString(Funcoes.DbNull(sqlReader, "Nome"));
                                    vendedor.telefone = System.Convert.ToString(Funcoes.DbNull(sqlReader, "Celular"));
                                    objClientes.dadosVendedor = vendedor;
                                }
                            }
            }


                        // Correction rows add to each product's Locado entry and are priced by
                        // Custo from TempProdutosCliente. Because the WHERE clause tests tpc.tipo,
                        // corrections without a matching TempProdutosCliente row of type Locado
                        // drop out despite the LEFT JOIN.
                        sqlComm.CommandText = @"SELECT cl.codProduto, cl.quantidade, cl.data, tpc.Custo, tpc.Descrição 
                                            FROM CorrigeLocados cl
                                            LEFT JOIN TempProdutosCliente tpc ON (tpc.Cliente = cl.CodCliente AND tpc.CodProduto = cl.CodProduto)
                                            WHERE cl.CodCliente = @CodCliente
	                                            AND tpc.tipo = 'Locado'
                                            ORDER BY cl.data, cl.CodInterno";
                        using (SqlDataReader sqlReader = sqlComm.ExecuteReader())
                    {
                            while (sqlReader.Read())
                        {
                                // Matches only the Locado entry, so a Vendido entry for the same
                                // product is never touched here.
                                int index = itensInstalados.FindIndex((p) => p.codProduto == Convert.ToInt32(sqlReader["CodProduto"]) && p.modalidade == "Locado");
                                ProdutosInstalados itensInstalado = new ProdutosInstalados();
                                if (index == -1)
                                {
                                    itensInstalado.codProduto = Convert.ToInt32(Funcoes.DbNull(sqlReader, "CodProduto"));
                                    itensInstalado.descreveProduto = Convert.ToString(Funcoes.DbNull(sqlReader, "Descrição"));
                                    itensInstalado.quantidade = Convert.ToDecimal(Funcoes.DbNull(sqlReader, "Quantidade"));
                                    itensInstalado.unitario = Convert.ToDouble(Funcoes.DbNull(sqlReader, "Custo"));
                                    itensInstalado.modalidade = "Locado";
                                    itensInstalado.data = Convert.ToDateTime(Funcoes.DbNull(sqlReader, "Data"));
                                    itensInstalados.Add(itensInstalado);
                        }
                                else
                                {
                                    itensInstalado = itensInstalados[index];
                                    // Adds the correction quantity and replaces the unit price
                                    // with this row's Custo. The description and date from the
                                    // existing entry are kept.
                                    itensInstalado.quantidade = itensInstalado.quantidade + Convert.ToDecimal(Funcoes.DbNull(sqlReader, "Quantidade"));
                                    itensInstalado.unitario = Convert.ToDouble(Funcoes.DbNull(sqlReader, "Custo"));
                                    itensInstalados[index] = itensInstalado;
                                }
                            }
                        }
                        objClientes.itensInstalados = itensInstalados;
                        return objClientes;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog("ListaClientes", $"{ex.Message}", "Cliente");
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Returns true when the user has no FormuláriosRestritos row for the 'HistóricoFinanceiro'
        /// form; one or more such rows return false. COUNT always yields one row, so ExecuteScalar
        /// returns a number even for an unknown user.
        /// </summary>
        public static bool AcessaDadosFinanceirosCliente(string usuario)
        {
            try
            {
                using (SqlConnection sqlConn = new SqlConnection(Funcoes.ConnString()))
                {
                    sqlConn.Open();
                    using (SqlCommand sqlComm = new SqlCommand())
                    {
                        sqlComm.CommandText = "SELECT COUNT(1) FROM FormuláriosRestritos WHERE Usuário=@Usuario And Formulário='HistóricoFinanceiro'";
                        sqlComm.Connection = sqlConn;
                        sqlComm.Parameters.AddWithValue("@Usuario", usuario);
                        int bloqueado = Convert.ToInt32(sqlComm.ExecuteScalar());
                        if (bloqueado == 0)
                            return true;
                        else
                            return false;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog("AcessaDadosFinanceirosCliente", $"{ex.Message}", "Cliente");
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Returns the client's FaturaLote flag when the client row exists.
        /// </summary>
        public static bool ConsultaStatusFaturamento(int codCliente)
        {
            try
            {
                using (SqlConnection sqlConn = new SqlConnection(Funcoes.ConnString()))
                {
                    sqlConn.Open();
                    using (SqlCommand sqlComm = new SqlCommand())
                    {
                        sqlComm.CommandText = "SELECT FaturaLote FROM Clientes WHERE CodCliente=@CodCliente";
                        sqlComm.Connection = sqlConn;
                        sqlComm.Parameters.AddWithValue("@CodCliente", codCliente);
            using (SqlDataReader sqlReader = sqlComm.ExecuteReader())
                        {
                            if (sqlReader.Read())
                                return Convert.ToBoolean(Funcoes.DbNull(sqlReader, "FaturaLote"));
                        }
                        // Reached only when no client row was read. The same query runs again
                        // through ExecuteScalar, which returns null when there are no rows.
                        // Convert.ToInt32(null) gives 0, so the method then returns true.
                        int bloqueado = Convert.ToInt32(sqlComm.ExecuteScalar());
                        if (bloqueado == 0)
                            return true;
                        else
                            return false;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog("AcessaDadosFinanceirosCliente", $"{ex.Message}", "Cliente");
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Returns the number of days since the client's oldest overdue receivable that still has a
        /// positive balance, or 0 when there is none. For example, if the oldest open due date was
        /// 12 days ago, the result is 12. MIN over no rows is NULL, which ISNULL turns into 0, and
        /// the aggregate always returns exactly one row.
        /// </summary>
        public static int TotalDiasInadimplente(int codCliente){
            try
            {
                using (SqlConnection sqlConn = new SqlConnection(Funcoes.ConnString()))
                {
                    sqlConn.Open();
                    using (SqlCommand sqlComm = new SqlCommand())
                    {
                        sqlComm.CommandText = @"
                            SELECT 
                                ISNULL(DATEDIFF(day, MIN(Vencimento), GETDATE()),0) totalDiasInadimplente
                            FROM ContasReceber 
                            WHERE Vencimento < GETDATE() And Saldo > 0 And Cliente = @CodCliente";
                        sqlComm.Connection = sqlConn;
                        sqlComm.Parameters.AddWithValue("@CodCliente", codCliente);
            using (SqlDataReader sqlReader = sqlComm.ExecuteReader())
                        {
                            if (sqlReader.Read())
                            {   
                                int result = Convert.ToInt32(Funcoes.Nz(Funcoes.DbNull(sqlReader, "totalDiasInadimplente"), "0"));
                                // DATEDIFF counts day boundaries, so a due time earlier today
                                // gives 0. The clamp keeps the returned value from going below
                                // zero.
                                return result > 0 ? result : 0;
                            }
                        }
                        return 0;
                    }
                }
            }
            catch(Exception ex){
                LogHandler.WriteErrorLog("TotalDiasInadimplente", $"{ex.Message}", "Cliente");
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Returns a short text naming the seller's latest event today and its time, or an empty
        /// string when there is none. The event can be a sales action, a prospect registration or a
        /// quote opening.
        /// </summary>
        public static string BuscaUltimoEventoVendedor(int codVendedor)
        {
            try
            {
                using (SqlConnection sqlConn = new SqlConnection(Funcoes.ConnString()))
                {
                    sqlConn.Open();
                    using (SqlCommand sqlComm = new SqlCommand())
                    {
                        // Sales actions carry the seller code directly. Prospects take it from the
                        // Senhas row of the registering user, and quotes take it from O.Vendedor
                        // but only when the opening user has a Senhas row. Casting to DATE limits
                        // the search to events on the current server day.
                        sqlComm.CommandText = @"
                            WITH 
                            EventosVendedores As (
	                            SELECT 'Ação de Venda' Tipo, Vendedor CodVendedor, data
	                            FROM ProspectsAçãoVendas  
	                            UNION ALL
	                            SELECT 'Cadastro de Prospect' Tipo, S.Funcionário CodVendedor, P.DataCadastro Data
	                            FROM Prospects P INNER JOIN Senhas S ON S.Usuário = P.Usuário
	                            UNION ALL
	                            SELECT 'Abertura de Orçamento' Tipo, O.Vendedor CodVendedor, O.Emissão Data
	                            FROM Orçamentos O INNER JOIN Senhas S ON S.Usuário = O.UsuárioAbertura 
                            )
                            SELECT TOP 1 *
                            FROM EventosVendedores
                            WHERE 
	                            CAST(data AS DATE) = CAST(GETDATE() AS DATE)
	                            And CodVendedor = @CodVendedor
                            Order By Data Desc
                        ";
                        sqlComm.Connection = sqlConn;
                        sqlComm.Parameters.AddWithValue("@CodVendedor", codVendedor);
                        using (SqlDataReader sqlReader = sqlComm.ExecuteReader())
                        {
                            if(sqlReader.Read()){
                                object data = Funcoes.DbNull(sqlReader, "Data");
                                object vendedor = Funcoes.DbNull(sqlReader, "CodVendedor");
                                // If either value comes back null, the method returns an empty
                                // string instead of converting.
                                if (data == null || vendedor == null){
                                    return string.Empty;
                                }
                                var dataUltimoEvento = Convert.ToDateTime(Funcoes.DbNull(sqlReader, "Data"));
                                var tipoUltimoEvento = Convert.ToString(Funcoes.DbNull(sqlReader, "Tipo"));
                                // HH:mm gives 24-hour time, producing text such as "Ação de Venda
                                // às 14:05".
                                return $"{Convert.ToString(Funcoes.DbNull(sqlReader, "Tipo"))} às {dataUltimoEvento:HH:mm}";
                            }
                        }
                        return string.Empty;
                    }
                }
            }
            catch(Exception ex){
                LogHandler.WriteErrorLog("BuscaUltimoEventoVendedor", $"{ex.Message}", "Cliente");
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }
        
        /// <summary>
        /// Writes localizacao into the client's SigmaLocalizaPainel column. An unknown codCliente
        /// updates no rows, and the method still returns normally.
        /// </summary>
        public static void atualizarLocalizacaoPainel(string localizacao, int codCliente)
        {
            try
            {
                using (SqlConnection sqlConn = new SqlConnection(Funcoes.ConnString()))
                {
                    sqlConn.Open();
                    using (SqlCommand sqlComm = new SqlCommand())
                    {
                        sqlComm.Connection = sqlConn;
                        sqlComm.CommandText =
                            @"UPDATE Clientes SET SigmaLocalizaPainel = @localizacaoPainel WHERE CodCliente = @codCliente";

                        sqlComm.Parameters.Add("@localizacaoPainel", System.Data.SqlDbType.NVarChar).Value = localizacao;
                        sqlComm.Parameters.Add("@codCliente", System.Data.SqlDbType.Int).Value = codCliente;

                        sqlComm.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                // Takes the method and class names for the log through reflection. The rethrown
                // exception carries only the original message.
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message);
            }
        }
        
        /// <summary>
        /// Lists every active client that has no cancellation date, across all units and in no
        /// specified order.
        /// </summary>
        public static List<IndicacaoCliente> ListaIndicacoesClientes()
        {
            try
            {
                List<IndicacaoCliente> indicacoes = new List<IndicacaoCliente>();
                using (SqlConnection sqlConn = new SqlConnection(Funcoes.ConnString()))
                {
                    sqlConn.Open();
                    using (SqlCommand sqlComm = new SqlCommand())
                    {
                        sqlComm.Connection = sqlConn;
                        sqlComm.CommandText =
                            @"SELECT C.CodCliente, C.Nome
                              FROM Clientes C
                              WHERE C.Cancelamento IS NULL
                                AND ISNULL(C.Inativo, 0) <> 1";
                        using (SqlDataReader sqlReader = sqlComm.ExecuteReader())
                        {
                            while (sqlReader.Read())
                            {
                                IndicacaoCliente indicacao = new IndicacaoCliente();
                                indicacao.codCliente = Convert.ToInt32(Funcoes.DbNull(sqlReader, "CodCliente"));
                                indicacao.nomeCliente = Convert.ToString(Funcoes.DbNull(sqlReader, "Nome"));
                                indicacao.selected = false;
                                indicacoes.Add(indicacao);
                            }
                        }
                    }
                }
                return indicacoes;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog("ListaIndicacoesClientes", $"{ex.Message}", "Cliente");
                throw new Exception(ex.Message);
            }
        }
        

        /// <summary>
        /// Reads the unit's UsaIndicaçãoCliente flag, and returns false when no unit has that code.
        /// </summary>
        public static bool TemIndicacaoCliente(int codUnidade){
            try
            {
                bool resultado = false;
                using (SqlConnection sqlConn = new SqlConnection(Funcoes.ConnString()))
                {
                    sqlConn.Open();
                    using (SqlCommand sqlComm = new SqlCommand())
                    {
                        sqlComm.Connection = sqlConn;
                        sqlComm.CommandText =
                            @"SELECT U.UsaIndicaçãoCliente
                              FROM Unidades U
                              WHERE U.CodUnidade = @CodUnidade";
                        sqlComm.Parameters.Add("@CodUnidade", System.Data.SqlDbType.Int).Value = codUnidade;
                        using (SqlDataReader sqlReader = sqlComm.ExecuteReader())
                        {
                            if (sqlReader.Read())
                            {
                                resultado = Convert.ToBoolean(Funcoes.DbNull(sqlReader, "UsaIndicaçãoCliente"));
                            }
                        }
                    }
                }
                return resultado;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog("TemIndicacaoCliente", $"{ex.Message}", "Cliente");
                throw new Exception(ex.Message);
            }
        }
    }
}
