/*
 * Reads and writes field-service orders for the technician app and the client portal. Listings
 * build one SELECT from the shared column script SCRIPT_COLUNAS_OS plus a filter, turn each row
 * into an order with PreencheOrdem, and attach related lists grouped by Planílha. GravaFechamento
 * writes a visit, the cause and solution, and an optional closing in one transaction, and adds a
 * line to the order's text log. It then saves signature images and may send the client a WhatsApp
 * link to the portal. The log is kept by reading the whole ObservacoesInternas text with GeraLog
 * and writing it back with GravaLog.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Dapper;
using WebApiServiceMobile.Dtos.Results.Rastreadores;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.V2;

namespace WebApiServiceMobile.Models
{
    /// <summary>
    /// Ordem de serviço do aplicativo do técnico: lista as ordens pendentes com tudo o que o técnico
    /// precisa para atendê-las, grava os atendimentos e o fechamento, e mantém o log da OS
    /// (ObservacoesInternas). Os campos de dados são os mesmos da ordem do supervisor (V2).
    /// </summary>
    public class OSOrdemServico : OsOrdemServico
    {
        /// <summary>
        /// Readable name of the order's type code, filled by PreencheOrdem through
        /// ObterDescricaoTipo.
        /// </summary>
        public string tipoOSDescricao = "";
        public List<OsEntregas> osEntregas;

        /// <summary>
        /// Shared SELECT and FROM/JOIN part of every order listing; callers append a WHERE, or the
        /// TecVinc join and WHERE from RetornaFinalScriptConsulta. When CodEndereço is null or 0,
        /// the client's own address and coordinates are used, otherwise those of the
        /// ClientesEndereços row. TipoConexão is 0 when no ConexãoSigma row matches the order's
        /// Sigma company within the company's unit.
        /// </summary>
        private const string SCRIPT_COLUNAS_OS = @"SELECT OSs.CodInterno,
                                                    OSs.Planílha,
                                                    OSs.Ordem,
                                                    OSs.Empresa,
                                                    OSs.Cliente,
                                                    OSs.Observações,
                                                    OSs.Solicitante,
                                                    OSs.Modalidade,
                                                    LTRIM(Clientes.Nome) AS Nome,
                                                    Clientes.Fantasia,
                                                    Case Isnull(OSs.CodEndereço,0) When 0 Then Clientes.Endereço Else ce.Endereço End As Endereço,
                                                    Case Isnull(OSs.CodEndereço,0) When 0 Then Clientes.NumCasa Else ce.NumCasa End As NumCasa,
                                                    Case Isnull(OSs.CodEndereço,0) When 0 Then Clientes.Bairro Else ce.Bairro End As Bairro,
                                                    Case Isnull(OSs.CodEndereço,0) When 0 Then Clientes.Cidade Else ce.Cidade End As Cidade,
                                                    Case Isnull(OSs.CodEndereço,0) When 0 Then Clientes.Estado Else ce.Estado End As Estado,
                                                    Case Isnull(OSs.CodEndereço,0) When 0 Then Clientes.ComplEndereço Else ce.Complemento End As ComplEndereço,
                                                    Case Isnull(OSs.CodEndereço,0) When 0 Then Clientes.Latitude Else ce.Latitude End As Latitude,
                                                    Case Isnull(OSs.CodEndereço,0) When 0 Then Clientes.Longitude Else ce.Longitude End As Longitude,
                                                    OSs.DataAbertura,
                                                    OSs.DataEntrega,
                                                    OSs.Tipo,
                                                    OSs.Agendada,
                                                    OSs.DataAgenda+OSs.HoraAgenda+2 As DataAgenda,
                                                    OSs.DataFechamento,
                                                    OSs.ObservaçõesFechamento,
                                                    OSs.Técnico,
                                                    OSs.Getec,
                                                    (Select Nome From Clientes t Where t.CodCliente=OSs.Técnico) As NomeTécnico,
                                                    OSs.EncodeAssinatura,
                                                    OSs.Status,
                                                    OSs.OSSigma,
                                                    OSs.CentralSigma,
                                                    OSs.Partição,
                                                    OSs.Vendedor,
                                                    Clientes.Fone1,
                                                    Clientes.Fone2,
                                                    Clientes.Celular,
                                                    Clientes.ReferênciaSigma,
                                                    Empresas.Unidade AS OSUnidade,
                                                    ISNULL(ConexãoSigma.TipoConexão, 0) AS TipoConexão,
                                                    ConexãoSigma.IDSigma AS empresaMonitoramento
                                                FROM OSs
                                                INNER JOIN Clientes On OSs.Cliente=Clientes.CodCliente
                                                LEFT JOIN ClientesEndereços ce ON (ce.CodInterno = OSs.CodEndereço)
                                                INNER JOIN Empresas ON Empresas.CodEmpresa = OSs.Empresa
                                                LEFT JOIN ConexãoSigma ON ConexãoSigma.IDSigma = OSs.EmpresaSigma AND ConexãoSigma.Unidade = Empresas.Unidade";

        public struct Respostas
        {
            public string resposta;
            public string obs;
        }

        /// <summary>
        /// Title and body of one pre-registered text, as listaTextoPreCasdastrado returns them.
        /// </summary>
        public class TextOs
        {
            public string titulo;
            public string texto;
        }

        /// <summary>
        /// Endpoint and key of the Syvania WhatsApp service, filled through the out parameter of
        /// Funcoes.utilizaEnvioCriticaOSWhataspp.
        /// </summary>
        public class DadosSyvania
        {
            public string syvaniaApi;
            public string syvaniaApiKey;
        }

        /// <summary>
        /// Reduced order data for client messages. Its strings start as "", so an order that is not
        /// found still yields empty text rather than null.
        /// </summary>
        public class OSOrdemServicoVariaveis
        {
            public int codInterno;
            public int planilha;
            public int ordem;
            public int empresa;
            public int codCliente;
            public string nomeCliente = "";
            public string emailCliente = "";
            public string celularCliente = "";
            public int codTecnico;
            public string nomeTecnico = "";
        }

        #region Scripts das ordens pendentes do técnico
        /// <summary>
        /// Início das consultas das ordens pendentes do técnico: os técnicos vinculados a ele.
        /// Sem técnico (0) não há filtro de técnico, nem parâmetro @CodTecnico.
        /// </summary>
        public static string RetornaInicioScriptConsulta(long codTecnico)
        {
            // The CTE must open the statement, so callers place this text before
            // SCRIPT_COLUNAS_OS. RetornaFinalScriptConsulta then joins TecVinc, and
            // AdicionaParametrosScript adds @CodTecnico under the same zero test.
            return codTecnico.Equals(0L) ? "" : "WITH TecVinc AS (SELECT Vinculado FROM TécnicosVinculados WHERE Técnico = @CodTecnico)";
        }

        /// <summary>
        /// Final das consultas (depois dos JOINs com OSs): ordens abertas que o técnico ainda não
        /// encerrou, do técnico ou de seus vinculados e, com rota (@CodRota), só as da rota.
        /// </summary>
        public static string RetornaFinalScriptConsulta(long codTecnico, int codRota)
        {
            // Example: technician 12 with route 0 gives the TecVinc LEFT JOIN, the open-or-pending
            // and not-closed-by-mobile filter, and a match on technician 12 or any technician
            // linked to 12. Technician 0 gives only the status filter, across all technicians.
            string script = codTecnico.Equals(0L) ? "" : " LEFT JOIN TecVinc ON (TecVinc.Vinculado = OSs.Técnico)";

            script += " WHERE (OSs.Status = 'A' OR OSs.Status = 'P') AND ISNULL(OSs.MobileEncerrada, 0) = 0";

            if (!codTecnico.Equals(0L))
                script += " AND (OSs.Técnico = @CodTecnico OR TecVinc.Vinculado IS NOT NULL)";

            // Route 0 means no route filter and no @CodRota parameter.
            if (!codRota.Equals(0))
                script += " AND OSs.CodInterno IN (SELECT CodOS FROM OSsRotas WHERE CodRota = @CodRota)";

            return script;
        }

        private static void AdicionaParametrosScript(SqlCommand cmd, long codTecnico, int codRota)
        {
            // Clearing lets this run on a command that has already held other parameters. The
            // parameters added always match the parts that RetornaInicioScriptConsulta and
            // RetornaFinalScriptConsulta emit for the same arguments.
            cmd.Parameters.Clear();

            if (!codRota.Equals(0))
                cmd.Parameters.AddWithValue("@CodRota", codRota);

            if (!codTecnico.Equals(0L))
                cmd.Parameters.AddWithValue("@CodTecnico", codTecnico);
        }
        #endregion

        #region Listagens
        /// <summary>
        /// Ordens pendentes do técnico (ou da rota), cada uma com seus produtos, serviços,
        /// atendimentos, laudos, problemas e veículos. paginacao negativa traz todas; senão, 20
        /// ordens a partir da posição paginacao.
        /// </summary>
        public static List<OSOrdemServico> ListaOrdensPendentes(long codTecnico, int codRota, int paginacao)
        {
            try
            {
                List<OSOrdemServico> lista = new List<OSOrdemServico>();

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand("", conn))
                    {
                        // Pending orders are sorted by scheduled date and time when Agendada is
                        // set, otherwise by expected delivery date, and then by order number;
                        // paging below depends on this order.
                        cmd.CommandText = $@"{RetornaInicioScriptConsulta(codTecnico)}
                                            {SCRIPT_COLUNAS_OS}
                                            {RetornaFinalScriptConsulta(codTecnico, codRota)}
                                            ORDER BY Case Isnull(OSs.Agendada,0) When 0 Then OSs.DataEntrega Else OSs.DataAgenda+OSs.HoraAgenda+2 End, OSs.Ordem";
                        AdicionaParametrosScript(cmd, codTecnico, codRota);

                        using (SqlDataReader rdr = cmd.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                lista.Add(PreencheOrdem(rdr));
                            }
                        }

                        // Paging is done in memory after every matching row has been read:
                        // paginacao 40 keeps the 41st to 60th orders, and -1 keeps all of them.
                        if (paginacao >= 0)
                        {
                            lista = lista.Skip(paginacao).Take(20).ToList();
                        }

                        // These lists are fetched with the technician and route arguments, not
                        // with the page, on the same command now that the reader above is closed.
                        // Each is then matched to its orders by planilha.
                        List<OSServicos> servicos = OSServicos.ListaServicosOS(cmd, codTecnico, codRota);
                        List<OSAtendimentos> atendimentos = OSAtendimentos.BuscarAtendimentoOS(cmd, codTecnico, codRota);
                        List<OSLaudos> laudos = OSLaudos.ListaLaudosPendentes(cmd, codTecnico, codRota);
                        List<OSProblemas> problemas = OSProblemas.ListaProblemasOS(cmd, codTecnico, codRota);
                        List<Veiculo> veiculos = Veiculo.BuscarVeiculosOS(cmd, codTecnico, codRota);
                        List<Veiculo> veiculosRetirar = Veiculo.BuscarVeiculosRetirarOS(cmd, codTecnico, codRota);
                        List<Veiculo> veiculosInstalados = Veiculo.BuscarVeiculosInstalosClientes(cmd, codTecnico, codRota);

                        foreach (OSOrdemServico os in lista)
                        {
                            // FindAll scans the full list once per order, so each order gets its
                            // own List holding the items that share its planilha.
                            os.listaOsServicos = servicos.FindAll(s => s.planilha == os.planilha);
                            os.listaAtendimentos = atendimentos.FindAll(a => a.planilha == os.planilha);
                            os.listaLaudos = laudos.FindAll(l => l.planilha == os.planilha);
                            os.listaProblemas = problemas.FindAll(p => p.planilha == os.planilha);
                            os.veiculos = veiculos.FindAll(v => v.planilha == os.planilha);
                            os.veiculosRetirar = veiculosRetirar.FindAll(v => v.planilha == os.planilha);
                            os.veiculosInstaladosCliente = veiculosInstalados.FindAll(v => v.planilha == os.planilha);
                            // The vehicles section shows only when there is something to install
                            // or to remove; vehicles already installed at the client do not count.
                            os.exibeVeiculos = os.veiculos.Count > 0 || os.veiculosRetirar.Count > 0;
                            // Products are read per order, one query each on the shared command;
                            // products to remove go through OsProdutosRetirar.
                            os.listaProdutos = ListaProdutos(cmd, os.planilha);
                            os.listaProdutosRetirar = OsProdutosRetirar.ListaProdutosRetirar((long)os.planilha);
                        }
                    }
                }

                return lista;
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                // Errors are logged and rethrown as a new exception whose message joins the
                // original message and its source with " - ".
                throw new Exception(e.Message + " - " + e.Source);
            }
        }

        /// <summary>
        /// Quantidade de ordens pendentes do técnico (as mesmas de ListaOrdensPendentes).
        /// </summary>
        public static int CalcularQuantidadeOS(long codTecnico)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand("", conn))
                    {
                        // Counts distinct Planílha values under the same technician filters as
                        // ListaOrdensPendentes, never by route. Several OSs rows sharing a
                        // Planílha count once, whereas the listing returns each row.
                        cmd.CommandText = $@"{RetornaInicioScriptConsulta(codTecnico)}
                                            SELECT COUNT(DISTINCT OSs.Planílha) FROM OSs
                                            {RetornaFinalScriptConsulta(codTecnico, 0)}";
                        AdicionaParametrosScript(cmd, codTecnico, 0);

                        return Convert.ToInt32(cmd.ExecuteScalar());
                    }
                }
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(e.Message + " - " + e.Source);
            }
        }

        /// <summary>
        /// Ordens do supervisor (Getec), de um status (vazio: todas menos as canceladas).
        /// </summary>
        public List<OSOrdemServico> ListaOrdensSupervisor(long codGetec, string status)
        {
            // A null or empty status lists every order except cancelled ones ('C'). Any other
            // value must match exactly, and only then does ListaOrdens bind @Status.
            string filtro = string.IsNullOrEmpty(status) ? "OSs.Status <> 'C'" : "OSs.Status = @Status";
            return ListaOrdens($"WHERE OSs.Getec = @Codigo AND {filtro} ORDER BY OSs.DataEntrega, OSs.Ordem", codGetec, status);
        }

        /// <summary>
        /// As 10 últimas ordens do cliente, com os atendimentos de cada uma.
        /// </summary>
        public List<OSOrdemServico> ListaUltimasOrdensCliente(int codCliente)
        {
            // All of the client's orders are read newest first and cut to 10 in memory; then one
            // visits query runs for each order kept.
            List<OSOrdemServico> lista = ListaOrdens("WHERE OSs.Cliente = @Codigo AND OSs.Status <> 'C' ORDER BY OSs.DataAbertura DESC", codCliente, null);
            lista = lista.Take(10).ToList();
            // ObterAtendimentos opens a new connection for each of these orders.
            lista.ForEach(os => os.listaAtendimentos = ObterAtendimentos(os.planilha));
            return lista;
        }

        private static List<OSOrdemServico> ListaOrdens(string where, long codigo, string status)
        {
            try
            {
                List<OSOrdemServico> lista = new List<OSOrdemServico>();

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand($"{SCRIPT_COLUNAS_OS} {where}", conn))
                    {
                        // @Codigo is whatever the WHERE compares, the supervisor (Getec) or the
                        // client.
                        cmd.Parameters.AddWithValue("@Codigo", codigo);
                        if (!string.IsNullOrEmpty(status))
                            cmd.Parameters.AddWithValue("@Status", status);

                        using (SqlDataReader rdr = cmd.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                lista.Add(PreencheOrdem(rdr));
                            }
                        }
                    }
                }

                return lista;
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(e.Message + " - " + e.Source);
            }
        }

        /// <summary>
        /// Detalhes da OS para o portal do cliente, pelo token da OS.
        /// </summary>
        public static OSOrdemServico DetalharOrdemToken(string token)
        {
            OSOrdemServico os = null;

            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand($"{SCRIPT_COLUNAS_OS} WHERE OSs.Token = @Token", conn))
                {
                    // A null token is sent as "", which matches only an order whose token is the
                    // empty string.
                    cmd.Parameters.AddWithValue("@Token", token ?? "");

                    using (SqlDataReader rdr = cmd.ExecuteReader())
                    {
                        // Only the first matching row is used.
                        if (rdr.Read())
                            os = PreencheOrdem(rdr);
                    }

                    if (os == null)
                        throw new Exception("OS não encontrada.");

                    // The reader is closed at this point, so the same command can be reused for
                    // the product query; the visits then load on a separate connection.
                    os.listaProdutos = ListaProdutos(cmd, os.planilha);
                }
            }

            os.listaAtendimentos = ObterAtendimentos(os.planilha);
            // Services are read by Planílha through an OSServicos instance, after the connection
            // above has been closed.
            os.listaOsServicos = new OSServicos().ListaServicosOS(os.planilha);
            return os;
        }

        /// <summary>
        /// Textos pré-cadastrados de OS da unidade.
        /// </summary>
        public List<TextOs> listaTextoPreCasdastrado(int unidade)
        {
            try
            {
                List<TextOs> lista = new List<TextOs>();

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand("SELECT Título, Texto FROM Texto WHERE Identifica = 'OS' AND Unidade = @Unidade ORDER BY Título", conn))
                    {
                        cmd.Parameters.AddWithValue("@Unidade", unidade);

                        using (SqlDataReader rdr = cmd.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                lista.Add(new TextOs
                                {
                                    titulo = Convert.ToString(Funcoes.DbNull(rdr, "Título")),
                                    texto = Convert.ToString(Funcoes.DbNull(rdr, "Texto"))
                                });
                            }
                        }
                    }
                }

                return lista;
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(e.Message + " - " + e.Source);
            }
        }

        /// <summary>
        /// Atendimentos da OS, em ordem de data e hora.
        /// </summary>
        public static List<OSAtendimentos> ObterAtendimentos(long planilha)
        {
            List<OSAtendimentos> atendimentos = new List<OSAtendimentos>();

            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                conn.Open();
                // The INNER JOIN to Clientes drops any visit whose technician has no Clientes row.
                using (SqlCommand cmd = new SqlCommand(@"SELECT OSAtendimentos.*, Clientes.Nome
                                                            FROM OSAtendimentos
                                                            INNER JOIN Clientes ON OSAtendimentos.Técnico = Clientes.CodCliente
                                                            WHERE Planílha = @Planilha
                                                            ORDER BY Data, HoraInicial, HoraFinal", conn))
                {
                    cmd.Parameters.AddWithValue("@Planilha", planilha);

                    using (SqlDataReader rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            // Each visit keeps the Planílha it was asked for; the technician's
                            // name comes from the joined Clientes row.
                            atendimentos.Add(new OSAtendimentos
                            {
                                planilha = planilha,
                                codTecnico = Convert.ToInt64(Funcoes.DbNull(rdr, "Técnico")),
                                tecnico = Convert.ToString(Funcoes.DbNull(rdr, "Nome")),
                                data = Convert.ToDateTime(Funcoes.DbNull(rdr, "Data")),
                                hrInicio = Convert.ToDateTime(Funcoes.DbNull(rdr, "HoraInicial")),
                                hrFim = Convert.ToDateTime(Funcoes.DbNull(rdr, "HoraFinal")),
                                observacoes = Convert.ToString(Funcoes.DbNull(rdr, "Observações")),
                                responsavel = Convert.ToString(Funcoes.DbNull(rdr, "MobileResponsável")),
                                tipoAtendimento = Convert.ToString(Funcoes.DbNull(rdr, "TipoAtendimento"))
                            });
                        }
                    }
                }
            }

            return atendimentos;
        }

        private static List<OSProduto> ListaProdutos(SqlCommand cmd, long planilha)
        {
            List<OSProduto> produtos = new List<OSProduto>();

            // Replaces the command's text and parameters, so any reader on it must already be
            // closed. Descrição fills both produto and descricao.
            cmd.CommandText = "SELECT CodProduto, Descrição, Quantidade, Motivo, CobraCliente, Unitário FROM OSProdutos WHERE Planílha = @Planilha ORDER BY CodInterno";
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@Planilha", planilha);

            using (SqlDataReader rdr = cmd.ExecuteReader())
            {
                while (rdr.Read())
                {
                    produtos.Add(new OSProduto
                    {
                        codProduto = Convert.ToInt64(Funcoes.DbNull(rdr, "CodProduto")),
                        produto = Convert.ToString(Funcoes.DbNull(rdr, "Descrição")),
                        descricao = Convert.ToString(Funcoes.DbNull(rdr, "Descrição")),
                        quantidade = Convert.ToDouble(Funcoes.DbNull(rdr, "Quantidade")),
                        motivo = Convert.ToString(Funcoes.DbNull(rdr, "Motivo")),
                        cobraCliente = Convert.ToBoolean(Funcoes.DbNull(rdr, "CobraCliente")),
                        unitario = Convert.ToDouble(Funcoes.DbNull(rdr, "Unitário"))
                    });
                }
            }

            return produtos;
        }

        /// <summary>
        /// Maps one row shaped by SCRIPT_COLUNAS_OS. Every column goes through Funcoes.DbNull
        /// before conversion, so the reader must carry all the aliased columns of that script.
        /// </summary>
        private static OSOrdemServico PreencheOrdem(SqlDataReader rdr)
        {
            OSOrdemServico item = new OSOrdemServico();
            item.codInterno = Convert.ToInt32(Funcoes.DbNull(rdr, "CodInterno"));
            item.planilha = Convert.ToInt32(Funcoes.DbNull(rdr, "Planílha"));
            item.empresa = Convert.ToInt32(Funcoes.DbNull(rdr, "Empresa"));
            item.unidade = Convert.ToInt32(Funcoes.DbNull(rdr, "OSUnidade"));
            item.numOS = Convert.ToInt32(Funcoes.DbNull(rdr, "Ordem"));
            item.ordem = Convert.ToInt32(item.numOS);
            item.codCliente = Convert.ToInt32(Funcoes.DbNull(rdr, "Cliente"));
            item.cliente = Convert.ToString(Funcoes.DbNull(rdr, "Nome"));
            item.fantasia = Convert.ToString(Funcoes.DbNull(rdr, "Fantasia"));
            item.solicitante = Convert.ToString(Funcoes.DbNull(rdr, "Solicitante"));
            item.modalidade = Convert.ToString(Funcoes.DbNull(rdr, "Modalidade"));
            item.codTecnico = Convert.ToInt32(Funcoes.DbNull(rdr, "Técnico"));
            item.nomeTecnico = Convert.ToString(Funcoes.DbNull(rdr, "NomeTécnico"));
            item.codSupervisor = Convert.ToInt32(Funcoes.DbNull(rdr, "Getec"));
            item.codVendedor = Convert.ToInt32(Funcoes.DbNull(rdr, "Vendedor"));
            // Coordinates come from the same source as the address: the client or the chosen
            // ClientesEndereços row.
            item.latitude = Convert.ToDouble(Funcoes.DbNull(rdr, "Latitude"));
            item.longitude = Convert.ToDouble(Funcoes.DbNull(rdr, "Longitude"));
            item.abertura = Convert.ToDateTime(Funcoes.DbNull(rdr, "DataAbertura"));
            item.previsao = Convert.ToDateTime(Funcoes.DbNull(rdr, "DataEntrega"));
            // Agendada decides which date sorts the pending list: DataAgenda when set, DataEntrega
            // otherwise.
            item.agendada = Convert.ToBoolean(Funcoes.DbNull(rdr, "Agendada"));
            // DataAgenda is the combined date and time produced by the SQL, not the raw column.
            item.dataAgenda = Convert.ToDateTime(Funcoes.DbNull(rdr, "DataAgenda"));
            item.dataFechamento = Convert.ToDateTime(Funcoes.DbNull(rdr, "DataFechamento"));
            item.obsFechamento = Convert.ToString(Funcoes.DbNull(rdr, "ObservaçõesFechamento"));
            item.executar = Convert.ToString(Funcoes.DbNull(rdr, "Observações"));
            item.encodeAssinatura = Convert.ToString(Funcoes.DbNull(rdr, "EncodeAssinatura"));
            item.status = Convert.ToString(Funcoes.DbNull(rdr, "Status"));
            item.tipo = Convert.ToString(Funcoes.DbNull(rdr, "Tipo"));
            item.tipoOSDescricao = ObterDescricaoTipo(item.tipo);
            // Phones are passed through Funcoes.limpaLetras before reaching the app.
            item.fone1 = Funcoes.limpaLetras(Convert.ToString(Funcoes.DbNull(rdr, "Fone1")));
            item.fone2 = Funcoes.limpaLetras(Convert.ToString(Funcoes.DbNull(rdr, "Fone2")));
            item.celular = Funcoes.limpaLetras(Convert.ToString(Funcoes.DbNull(rdr, "Celular")));
            item.refSigma = Convert.ToString(Funcoes.DbNull(rdr, "ReferênciaSigma"));
            item.codOsSigma = Convert.ToInt32(Funcoes.DbNull(rdr, "OSSigma"));
            item.tipoConexao = Convert.ToInt32(Funcoes.DbNull(rdr, "TipoConexão"));
            item.empresaMonitoramento = Convert.ToInt32(Funcoes.DbNull(rdr, "empresaMonitoramento"));
            // Display address: street, number - district - city/state, with " - complement" added
            // only when the complement is not empty.
            item.endereco = Convert.ToString(Funcoes.DbNull(rdr, "Endereço"))
                + ", " + Convert.ToString(Funcoes.DbNull(rdr, "NumCasa"))
                + " - " + Convert.ToString(Funcoes.DbNull(rdr, "Bairro"))
                + " - " + Convert.ToString(Funcoes.DbNull(rdr, "Cidade"))
                + "/" + Convert.ToString(Funcoes.DbNull(rdr, "Estado"));
            if (!Convert.ToString(Funcoes.DbNull(rdr, "ComplEndereço")).Equals(""))
                item.endereco += " - " + Convert.ToString(Funcoes.DbNull(rdr, "ComplEndereço"));
            // Map search text: "Rua A", "10", "Campinas" and "SP" give
            // "Rua+A+10+Campinas+SP+Brasil". An empty number leaves "++", which the single Replace
            // pass turns into "+".
            item.enderecoMapa = (Convert.ToString(Funcoes.DbNull(rdr, "Endereço"))
                + "+" + Convert.ToString(Funcoes.DbNull(rdr, "NumCasa"))
                + "+" + Convert.ToString(Funcoes.DbNull(rdr, "Cidade"))
                + "+" + Convert.ToString(Funcoes.DbNull(rdr, "Estado"))).Replace(" ", "+").Replace("++", "+") + "+Brasil";
            // Sigma key as central/partition, e.g. "1234/1". Both parts 0 ("0/0") or both empty
            // ("/") give "", so no key is shown.
            item.chave = Convert.ToString(Funcoes.DbNull(rdr, "CentralSigma")) + "/" + Convert.ToString(Funcoes.DbNull(rdr, "Partição"));
            if (item.chave.Equals("0/0") || item.chave.Equals("/"))
                item.chave = "";
            return item;
        }
        #endregion

        #region Descrições
        /// <summary>
        /// Any code not listed, null included, comes back unchanged.
        /// </summary>
        public static string ObterDescricaoTipo(string tipo)
        {
            switch (tipo)
            {
                case "A": return "Ampliação";
                case "V": return "Instalação";
                case "M": return "Manutenção";
                case "P": return "Preventiva";
                case "S": return "Simples Conexão";
                case "R": return "Retirada";
                case "I": return "Interna";
                default: return tipo;
            }
        }

        /// <summary>
        /// Status 'P', which the pending listing accepts, is not listed here and comes back as "P".
        /// </summary>
        public static string ObterDescricaoStatus(string status)
        {
            switch (status)
            {
                case "A": return "Aberta";
                case "B": return "Fechada";
                case "F": return "Faturada";
                case "C": return "Cancelada";
                default: return status;
            }
        }

        public static string ObterCodigoRastreio(string codRastreio)
        {
            return (codRastreio ?? "").Trim();
        }
        #endregion

        #region Atendimentos e fechamento
        /// <summary>
        /// Grava um atendimento avulso na OS (ex.: deslocamento). Com notificaVendedor, o vendedor
        /// da OS é avisado do atendimento.
        /// </summary>
        public bool gravaAtendimentoOs(OSAtendimentos atendimento, bool notificaVendedor)
        {
            long idAtendimento;

            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand("", conn))
                {
                    // The insert runs on its own connection with no transaction; idAtendimento is
                    // the new row's identity from SCOPE_IDENTITY.
                    idAtendimento = InsereAtendimento(cmd, atendimento);
                }
            }

            if (notificaVendedor && atendimento.codVendedor > 0)
            {
                // The instance is not kept, so whatever notification it sends happens inside its
                // constructor.
                new NotificacaoAtendimentoSupervisor(atendimento, idAtendimento);
            }

            return idAtendimento > 0;
        }

        public static string GravaFechamento(OSAtendimentos atendimento, long codCausa, bool encerrarOS, bool encerraSemAtendimento, bool enviaCriticaWhatsapp)
        {
            // Shorter overload: the solution code is taken from the visit itself.
            return GravaFechamento(atendimento, codCausa, atendimento.codSolucao, encerrarOS, encerraSemAtendimento, enviaCriticaWhatsapp);
        }

        /// <summary>
        /// Grava o atendimento do técnico (a não ser que encerre sem atendimento), a causa e a
        /// solução e, com encerrarOS, dá a OS por encerrada pelo mobile. As assinaturas vão para a
        /// pasta de arquivos da unidade. Devolve "OS gravada com sucesso" ou a mensagem do erro.
        /// </summary>
        public static string GravaFechamento(OSAtendimentos atendimento, long codCausa, long codSolucao, bool encerrarOS, bool encerraSemAtendimento, bool enviaCriticaWhatsapp)
        {
            // Assigned inside the transaction. The catch returns, so it is always set by the time
            // the file and WhatsApp steps below run.
            int codUnidade;

            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                conn.Open();
                // One ReadCommitted transaction covers the visit, the closing, the cause and
                // solution and the log line, so they commit or roll back together.
                SqlTransaction trans = conn.BeginTransaction(IsolationLevel.ReadCommitted);
                try
                {
                    // Runs before any write, so if the signature check throws, nothing is written
                    // and its message is returned.
                    atendimento.validaAssinatura(conn, trans);

                    using (SqlCommand cmd = new SqlCommand("", conn, trans))
                    {
                        // Close without visit runs only FechaOS; close with visit inserts the
                        // visit and then closes. Without closing, the visit is inserted; with no
                        // closing and no visit, only cause, solution and signature change below.
                        if (encerrarOS)
                        {
                            if (encerraSemAtendimento)
                                FechaOS(cmd, atendimento, null);
                            else
                                UpdateOSStatusClose(cmd, atendimento, null);
                        }
                        else if (!encerraSemAtendimento)
                        {
                            InsereAtendimento(cmd, atendimento);
                        }

                        // An empty signature keeps the stored EncodeAssinatura, while cause and
                        // solution are always overwritten, also when they are 0.
                        cmd.CommandText = @"UPDATE OSs SET CodCausa = @CodCausa, CodSolução = @CodSolucao,
                                                EncodeAssinatura = CASE WHEN @EncodeAssinatura = '' THEN EncodeAssinatura ELSE @EncodeAssinatura END
                                            WHERE Planílha = @Planilha";
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@CodCausa", codCausa);
                        cmd.Parameters.AddWithValue("@CodSolucao", codSolucao);
                        cmd.Parameters.AddWithValue("@EncodeAssinatura", atendimento.encodeAssinatura ?? "");
                        cmd.Parameters.AddWithValue("@Planilha", atendimento.planilha);
                        cmd.ExecuteNonQuery();
                    }

                    // Read on the same connection and transaction, so the rows written above are
                    // visible.
                    int codInterno = Convert.ToInt32(Funcoes.Pesquisa("CodInterno", "OSs", $"Planílha = {atendimento.planilha}", conn, trans));
                    codUnidade = Funcoes.RetornaCodUnidade(Convert.ToInt32(Funcoes.Pesquisa("Empresa", "OSs", $"Planílha = {atendimento.planilha}", conn, trans)));

                    // The log line names the app user when set, otherwise the technician, with the
                    // closing or the visit text depending on encerrarOS.
                    GravaLog(codInterno, GeraLog(atendimento.planilha, string.IsNullOrEmpty(atendimento.usuario) ? atendimento.tecnico : atendimento.usuario,
                        encerrarOS ? "[Mobile] OS encerrada pelo técnico." : "[Mobile] Atendimento gravado pelo técnico.", conn, trans), conn, trans);

                    trans.Commit();
                }
                catch (Exception e)
                {
                    // Any error, including one from the log step or the signature check, undoes
                    // everything and is returned as text instead of thrown.
                    trans.Rollback();
                    LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                    return "Erro ao gravar a OS: " + e.Message;
                }
            }

            // Signature files are named from the Planílha padded to 10 by Funcoes.PadLeft and are
            // written only after the commit. An exception from GravaAssinatura reaches the caller
            // even though the order data is already saved.
            string nomeArquivo = "OS" + Funcoes.PadLeft(Convert.ToInt32(atendimento.planilha), 10);
            if (!string.IsNullOrEmpty(atendimento.encodeAssinatura))
                GravaAssinatura(atendimento.encodeAssinatura, nomeArquivo, true, codUnidade, false, false);
            if (!string.IsNullOrEmpty(atendimento.encodeAssinaturaTecnico))
                GravaAssinatura(atendimento.encodeAssinaturaTecnico, nomeArquivo, true, codUnidade, true, false);

            // The WhatsApp step runs only when the order was closed and the caller asked for it.
            if (encerrarOS && enviaCriticaWhatsapp)
                EnviaCriticaWhatsapp(atendimento.planilha, codUnidade);

            return "OS gravada com sucesso";
        }

        /// <summary>
        /// Encerramento da OS pelo mobile (ou por integração, idOS): grava o atendimento no
        /// comando do chamador e marca a OS como encerrada pelo mobile.
        /// </summary>
        public static bool UpdateOSStatusClose(SqlCommand cmd, OSAtendimentos atendimento, string idOS)
        {
            // The visit and the closing run on the caller's command, and so inside the caller's
            // transaction when the command has one.
            InsereAtendimento(cmd, atendimento);
            return FechaOS(cmd, atendimento, idOS);
        }

        private static bool FechaOS(SqlCommand cmd, OSAtendimentos atendimento, string idOS)
        {
            cmd.CommandText = @"UPDATE OSs SET MobileEncerrada = 1, MobileEncerramento = @MobileEncerramento,
                                    ObservaçõesFechamento = @ObservacoesFechamento
                                WHERE Planílha = @Planilha";
            cmd.Parameters.Clear();
            // The closing time is the server's local clock. With an integration id the remark
            // gains the id in parentheses, e.g. "Concluído (ABC)".
            cmd.Parameters.AddWithValue("@MobileEncerramento", DateTime.Now);
            cmd.Parameters.AddWithValue("@ObservacoesFechamento", string.IsNullOrEmpty(idOS) ? (atendimento.observacoes ?? "") : $"{atendimento.observacoes} ({idOS})");
            cmd.Parameters.AddWithValue("@Planilha", atendimento.planilha);
            // Returns false when no OSs row has this Planílha, instead of raising an error.
            return cmd.ExecuteNonQuery() > 0;
        }

        private static long InsereAtendimento(SqlCommand cmd, OSAtendimentos atendimento)
        {
            // Only the day is kept, and a visit with no date (a default DateTime) is recorded as
            // today.
            DateTime data = new DateTime(atendimento.data.Year, atendimento.data.Month, atendimento.data.Day);
            if (data == DateTime.MinValue)
                data = DateTime.Today;

            cmd.CommandText = @"INSERT INTO OSAtendimentos (Planílha, Data, HoraInicial, HoraFinal, Técnico, Observações, MobileResponsável, TipoAtendimento, Parecer, CodParecer)
                                VALUES (@Planilha, @Data, @HoraInicial, @HoraFinal, @Tecnico, @Observacoes, @Responsavel, @TipoAtendimento, @Parecer, @CodParecer);
                                SELECT SCOPE_IDENTITY();";
            cmd.Parameters.Clear();
            cmd.Parameters.Add("@Planilha", SqlDbType.Int).Value = atendimento.planilha;
            cmd.Parameters.Add("@Data", SqlDbType.DateTime).Value = data;
            // Only hour, minute and second are kept, on the fixed date 1899-12-30: 14:35:20 of any
            // day becomes 1899-12-30 14:35:20.
            cmd.Parameters.Add("@HoraInicial", SqlDbType.DateTime).Value = new DateTime(1899, 12, 30, atendimento.hrInicio.Hour, atendimento.hrInicio.Minute, atendimento.hrInicio.Second);
            cmd.Parameters.Add("@HoraFinal", SqlDbType.DateTime).Value = new DateTime(1899, 12, 30, atendimento.hrFim.Hour, atendimento.hrFim.Minute, atendimento.hrFim.Second);
            cmd.Parameters.Add("@Tecnico", SqlDbType.Int).Value = atendimento.codTecnico;
            cmd.Parameters.Add("@Observacoes", SqlDbType.NText).Value = atendimento.observacoes ?? "";
            cmd.Parameters.Add("@Responsavel", SqlDbType.NVarChar).Value = atendimento.responsavel ?? "";
            cmd.Parameters.Add("@TipoAtendimento", SqlDbType.NVarChar).Value = atendimento.tipoAtendimento ?? "";
            cmd.Parameters.Add("@Parecer", SqlDbType.NVarChar).Value = atendimento.parecer ?? "";
            cmd.Parameters.Add("@CodParecer", SqlDbType.Int).Value = atendimento.codParecer;

            // SCOPE_IDENTITY in the same batch returns the new OSAtendimentos key as a decimal,
            // converted here to long.
            return Convert.ToInt64(cmd.ExecuteScalar());
        }

        /// <summary>
        /// Manda ao cliente, por WhatsApp (Syvania), o link dos detalhes da OS encerrada no portal.
        /// Falhas só vão para o log: o fechamento já está gravado.
        /// </summary>
        private static void EnviaCriticaWhatsapp(long planilha, int codUnidade)
        {
            try
            {
                // Nothing is sent unless the unit is set up for this message; the out value
                // carries its API settings.
                if (!Funcoes.utilizaEnvioCriticaOSWhataspp(codUnidade, out DadosSyvania dadosSyvania))
                    return;

                // The token lookup uses its own connection, after the closing transaction has
                // committed.
                string token = Convert.ToString(Funcoes.Pesquisa("Token", "OSs", $"Planílha = {planilha}", false));
                // An order with no token gets a new GUID in 32 hex digits, saved at once, so the
                // portal link in the message resolves through DetalharOrdemToken.
                if (string.IsNullOrEmpty(token))
                {
                    token = Guid.NewGuid().ToString("N");
                    using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                    {
                        conn.Open();
                        using (SqlCommand cmd = new SqlCommand("UPDATE OSs SET Token = @Token WHERE Planílha = @Planilha", conn))
                        {
                            cmd.Parameters.AddWithValue("@Token", token);
                            cmd.Parameters.AddWithValue("@Planilha", planilha);
                            cmd.ExecuteNonQuery();
                        }
                    }
                }

                // Client name, order number, phone and technician name come from one more query by
                // Planílha.
                OSOrdemServicoVariaveis os = DetalhaOrdemPlanilhaVariaveis(Convert.ToInt32(planilha));
                string mensagem = $"Olá {os.nomeCliente}, a Ordem de Serviço nº {os.ordem} foi encerrada. " +
                                  $"Veja os detalhes do atendimento: {Unidade.BuscarEnderecoExterno(codUnidade)}/portalservice/dados-os?token={token}";

                // The reply decides the log line: on success it records the number used, otherwise
                // the service's message, which is empty when no reply came back.
                var retorno = BrariFen.Syvania.SendMessageV1(dadosSyvania.syvaniaApi, dadosSyvania.syvaniaApiKey, "", "", os.celularCliente, mensagem);
                GravaLog(os.codInterno, GeraLog(planilha, os.nomeTecnico, retorno != null && retorno.Success
                    ? $"Enviado WhatsApp com os detalhes da OS para o número {os.celularCliente}."
                    : $"Falha no envio do WhatsApp com os detalhes da OS {retorno?.Message}."));
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
            }
        }

        /// <summary>
        /// Grava a assinatura (imagem em base64) na pasta de arquivos da unidade como
        /// "{nome}-Assinatura.jpg" (do técnico: "-AssinaturaTecnico", da entrega: "-AssinaturaEntrega").
        /// Sem substituir, uma assinatura já gravada é mantida.
        /// </summary>
        public static void GravaAssinatura(string encode, string nome, bool substituir, int unidade, bool assinaturaTecnico, bool assinaturaEntrega)
        {
            try
            {
                // The folder path is joined to the file name with no separator, so
                // RetornaPastaArquivos must return it with a trailing one.
                string pastaArquivos = Funcoes.RetornaPastaArquivos(unidade);

                if (!Directory.Exists(pastaArquivos))
                    Directory.CreateDirectory(pastaArquivos);

                // Example: nome "OS123" with assinaturaTecnico gives
                // "OS123-AssinaturaTecnico.jpg". When both flags are set, the technician flag
                // wins.
                string arquivo = $"{pastaArquivos}{nome}-Assinatura{(assinaturaTecnico ? "Tecnico" : assinaturaEntrega ? "Entrega" : "")}.jpg";

                if (File.Exists(arquivo))
                {
                    if (!substituir)
                        return;
                    File.Delete(arquivo);
                }

                // Base64 that is malformed or is not an image throws here; the error is logged and
                // rethrown with its source.
                using (var bitmap = new Bitmap(new MemoryStream(Convert.FromBase64String(encode))))
                {
                    bitmap.Save(arquivo);
                }
                // Clears attributes such as read-only on the new file.
                File.SetAttributes(arquivo, FileAttributes.Normal);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception($"{ex.Message} - {ex.Source}");
            }
        }
        #endregion

        #region Log da OS (ObservacoesInternas)
        /// <summary>
        /// Texto do log da OS com a nova linha "&lt;usuario data&gt; texto" no fim.
        /// </summary>
        public static string GeraLog(long planilha, string usuario, string texto, SqlConnection con = null, SqlTransaction trans = null)
        {
            string filtro = $"Planílha = {planilha}";
            // With a connection, the current text is read inside the caller's transaction, so
            // lines written earlier in that transaction and not yet committed are included.
            object atual = con == null
                ? Funcoes.Pesquisa("ObservacoesInternas", "OSs", filtro, false)
                : Funcoes.Pesquisa("ObservacoesInternas", "OSs", filtro, con, trans);

            // Returns the whole log: the old text, then e.g. "<TEC1 date and time> [Mobile]
            // Atendimento gravado pelo técnico." and a line break. The date uses the current
            // culture's default format.
            return Convert.ToString(atual) + $"<{usuario} {DateTime.Now}> {texto}" + Environment.NewLine;
        }

        /// <summary>
        /// Grava o log (texto de GeraLog) na OS.
        /// </summary>
        public static void GravaLog(long codInterno, string log, SqlConnection con = null, SqlTransaction trans = null)
        {
            // GravaLog replaces the whole column, so log must be the full text built by GeraLog. A
            // connection passed in is left open for its owner, while one opened here is disposed.
            bool conexaoPropria = con == null;
            if (conexaoPropria)
            {
                con = new SqlConnection(Funcoes.ConnString(false));
                con.Open();
            }

            try
            {
                // trans only applies to a connection passed in; with a connection opened here it
                // is expected to be null.
                using (SqlCommand cmd = new SqlCommand("UPDATE OSs SET ObservacoesInternas = @Log WHERE CodInterno = @CodInterno", con, trans))
                {
                    cmd.Parameters.Add("@Log", SqlDbType.NVarChar).Value = log ?? "";
                    cmd.Parameters.Add("@CodInterno", SqlDbType.Int).Value = codInterno;
                    cmd.ExecuteNonQuery();
                }
            }
            finally
            {
                if (conexaoPropria)
                    con.Dispose();
            }
        }
        #endregion

        /// <summary>
        /// Dados da OS usados nas mensagens ao cliente (variáveis [ordem], [nomecliente], ...).
        /// </summary>
        public static OSOrdemServicoVariaveis DetalhaOrdemPlanilhaVariaveis(int planilha)
        {
            OSOrdemServicoVariaveis os = new OSOrdemServicoVariaveis();

            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                conn.Open();
                // The technician join is LEFT, so an order with no technician still returns the
                // client's data.
                using (SqlCommand cmd = new SqlCommand(@"SELECT OSs.CodInterno, OSs.Planílha, OSs.Ordem, OSs.Empresa, OSs.Cliente, OSs.Técnico,
                                                            LTRIM(c.Nome) AS NomeCliente, c.Email, c.Celular, t.Nome AS NomeTecnico
                                                        FROM OSs
                                                        INNER JOIN Clientes c ON c.CodCliente = OSs.Cliente
                                                        LEFT JOIN Clientes t ON t.CodCliente = OSs.Técnico
                                                        WHERE OSs.Planílha = @Planilha", conn))
                {
                    cmd.Parameters.AddWithValue("@Planilha", planilha);

                    using (SqlDataReader rdr = cmd.ExecuteReader())
                    {
                        // When no order has this Planílha, the defaults come back: zero codes and
                        // empty strings.
                        if (rdr.Read())
                        {
                            os.codInterno = Convert.ToInt32(Funcoes.DbNull(rdr, "CodInterno"));
                            os.planilha = Convert.ToInt32(Funcoes.DbNull(rdr, "Planílha"));
                            os.ordem = Convert.ToInt32(Funcoes.DbNull(rdr, "Ordem"));
                            os.empresa = Convert.ToInt32(Funcoes.DbNull(rdr, "Empresa"));
                            os.codCliente = Convert.ToInt32(Funcoes.DbNull(rdr, "Cliente"));
                            os.codTecnico = Convert.ToInt32(Funcoes.DbNull(rdr, "Técnico"));
                            os.nomeCliente = Convert.ToString(Funcoes.DbNull(rdr, "NomeCliente"));
                            os.emailCliente = Convert.ToString(Funcoes.DbNull(rdr, "Email"));
                            os.celularCliente = Funcoes.limpaLetras(Convert.ToString(Funcoes.DbNull(rdr, "Celular")));
                            os.nomeTecnico = Convert.ToString(Funcoes.DbNull(rdr, "NomeTecnico"));
                        }
                    }
                }
            }

            return os;
        }

        /// <summary>
        /// Rastreador e o chip instalado nele.
        /// </summary>
        public static async Task<RastreadorDto> GetInformacoesRastreadorAsync(long codRastreador)
        {
            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                await conn.OpenAsync();
                // Dapper maps the aliased columns onto RastreadorDto by name. An unknown tracker
                // gives null, and a tracker with no chip comes back without chip values.
                return await conn.QueryFirstOrDefaultAsync<RastreadorDto>(@"SELECT r.CodInterno AS CodRastreador, r.IdChip AS IdRastreador, r.Modelo AS ModeloRastreador,
                                                                                c.CodInterno AS CodChip, c.Serial, c.DDD AS Ddd, c.Linha, c.Operadora
                                                                            FROM GRRastreador r
                                                                            LEFT JOIN GrChip c ON c.CodInterno = r.CodChip
                                                                            WHERE r.CodInterno = @CodRastreador", new { CodRastreador = codRastreador });
            }
        }
    }
}
