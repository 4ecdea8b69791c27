/*
 * Backs the supervisor screens for creating a service order: it lists a unit's clients with their
 * addresses and the unit's order checks, supplies the lookup lists, and records the new order. The
 * lookup methods each open and close their own connection and return plain lists or structs, and
 * RetornaClientes calls retornaEndecosCliente once for every client it returns. CadastraOS runs
 * its checks, allocates the numbers and inserts the order inside one transaction. After the commit
 * it adds default services and pushes a notification to the technician's device, and neither of
 * those steps can undo the saved order. Errors reach callers as plain Exception objects that carry
 * the original message text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Web.WebPages;
using WebApiServiceMobile.Areas.HelpPage.ModelDescriptions;
using WebApiServiceMobile.Models.V2.SigmaModels.Cloud;

namespace WebApiServiceMobile.Models.V2 {
    /// <summary>
    /// One instance carries a new order from the client app into CadastraOS, which reads the nested
    /// structs and writes numOS and planilha back into the same object; the static methods are
    /// independent queries.
    /// </summary>
    public class SupervisorOsCadastro
    {
        /// <summary>
        /// Any value sent in is overwritten by CadastraOS with the order number allocated for
        /// codUnidade; the notification text and the returned codOs both use the allocated number.
        /// </summary>
        public int numOS;
        /// <summary>
        /// Also assigned by CadastraOS inside the transaction, then passed to InsereServico after
        /// the commit so default services are attached to this sheet.
        /// </summary>
        public int planilha;
        /// <summary>
        /// Stored as the order's company and converted to a unit for InsereServico, while the
        /// settings lookups in CadastraOS all use codUnidade instead.
        /// </summary>
        public int empresa;
        public int codGeTec;
        public String usuario;
        public Cliente cliente;
        public Tecnico tecnico;
        public OperacaoOS operacao;
        public String prioridade;
        public EnderecoCliente endereco;
        public DefeitoOS defeito;
        public OSCheckLists checklist;
        /// <summary>
        /// Selects how CadastraOS fills the agenda columns: when true, the two agendamento dates
        /// are stored; when false, the delivery date comes from the priority's waiting period and
        /// the agenda columns are NULL.
        /// </summary>
        public bool agendaOS;
        public String origemOS;
        public DateTime dataInicioAgendamento;
        public DateTime dataFimAgendamento;
        public int codUnidade;
        public bool garantia;
        /// <summary>
        /// Only together with agendaOS does it enable the technician overlap check; a clash aborts
        /// the save with a message asking whether to save anyway, and sending again with this flag
        /// false skips the check.
        /// </summary>
        public bool validaAgendamentoSalvar;
        /// <summary>
        /// One of three conditions for the open removal order check; the operation code must also
        /// be "R" and the unit setting must read -1.
        /// </summary>
        public bool validaOSRetirada;
        public string observacoes;

        /// <summary>
        /// Filled by RetornaClientes; a -1 in qtdeAbertaPeriodo or valoresVencidos means the unit
        /// does not enable that check, not a real count or amount.
        /// </summary>
        [ModelName("ClienteOSCadastro")]
        public struct Cliente
        {
            public int codigo;
            public String nome;
            public String modalidade;
            public String atividade;
            /// <summary>
            /// Open orders of type M joined in the listing query, counted per group of the client
            /// row.
            /// </summary>
            public int qtdeAberta;
            /// <summary>
            /// Non-cancelled orders opened within the unit's configured number of days, or -1 when
            /// the unit does not validate that quantity.
            /// </summary>
            public int qtdeAbertaPeriodo;
            /// <summary>
            /// Overdue receivable balances plus cheques in status D or P, or -1 when the unit's
            /// receivables check is off.
            /// </summary>
            public double valoresVencidos;
            /// <summary>
            /// Read from the client row only when the unit validates billing; otherwise forced to
            /// true, as the note inside RetornaClientes explains.
            /// </summary>
            public bool faturaLote;
            public bool solicitaOSGarantia;
            public String mensagemOSGarantia;
            public String email;
            public String chave;
            public String particao;
            public string empresaMonitoramento;
            public String fantasia;
            public int empresa;
            /// <summary>
            /// Loaded per client by retornaEndecosCliente, so every listed client costs one extra
            /// connection and query.
            /// </summary>
            public List<EnderecoCliente> enderecos;
        }

        /// <summary>
        /// codigo is the value stored in OSs.Tipo, and CadastraOS compares it with "R" for the
        /// removal order check.
        /// </summary>
        public struct OperacaoOS
        {
            public string codigo;
            public string descricao;
        }

        /// <summary>
        /// codigo 0 marks the address kept on the client record itself; other codes come from
        /// ClientesEndereços rows.
        /// </summary>
        public struct EnderecoCliente
        {
            public int codigo;
            public String identificacao;
            public String endereco;
            public double latitude;
            public double longitude;
        }
        
        /// <summary>
        /// Bundles the lists and unit flags the app needs for the new-order form;
        /// RetornaValidacoesOS fills only the validation fields and leaves the lists exactly as
        /// they were passed in.
        /// </summary>
        public struct DadosCadastroNovaOS
        {
            public List<DefeitoOS> listaDefeito;
            public List<OSCheckLists> listaChecklist;
            public List<OperacaoOS> listaOperacao;
            public List<OrigemOS> listaOrigem;
            public List<Tecnico> listaTecnicos;
            public List<String> listaObservacoesOS;
            public List<UnidadeTecnico> listUnidadeTecnico;
            public bool validaNumOS;
            public int numOSPermitida;
            public bool validaQtdeOSAberta;
            public int qtdeDiasPeriodo;
            public bool validaEmailVazio;
            public bool abreOSMonitoramento;
        }

        /// <summary>
        /// Built by ListaUnidadesTecnico, one entry per company the given user is not restricted
        /// from.
        /// </summary>
        public struct UnidadeTecnico {
            public int codUnidade { get; set; }
            public int codEmpresa { get; set; }
            public string nomeEmpresa { get; set; }
        }

        /// <summary>
        /// Result of CadastraOS: codOs is the allocated order number and osSigma is the Mensagem of
        /// the monitoring order object, taken from the default object when no monitoring order is
        /// created.
        /// </summary>
        public struct OsCadastroCommand
        {
            public int codOs { get; set; }
            public string osSigma { get; set; }

        }

        /// <summary>
        /// Listed by RetornaOrigens; the chosen codigo is written to OSs.OrigemOS by CadastraOS,
        /// which stores NULL when it is null or empty.
        /// </summary>
        public struct OrigemOS
        {
            public string codigo;
            public string descricao;
        }

        /// <summary>
        /// Retorna uma lista de clientes
        /// </summary>
        /// <param name="filtro">Nome do cliente, nome fantasia ou código</param>
        /// <param name="unidade">Unidade do cliente</param>
        /// <returns></returns>
        public static List<Cliente> RetornaClientes(string filtro, int unidade, int paginacao, string usuario) {
            // Runs two queries on one connection: first the unit's settings, then a page of up to
            // 20 matching clients. Each client is then enriched with addresses, the open-order and
            // overdue checks, and a warranty prompt.
            try {
                var clientes = new List<Cliente>();

                // These defaults apply when the unit returns no row: every flag stays false and
                // every day count stays zero.
                var garantiaOSQtde = 0;
                var validaQtdeOS = false;
                var garantiaQtdeOSDias = 0;
                var validaContasReceberVencido = false;
                var garantiaContasReceberVencidasDias = 0;
                var validaClienteFaturamento = false;

                using (var conn = new SqlConnection(Funcoes.ConnString(false))) {
                    conn.Open();

                    // Each LEFT JOIN picks one DadosEntidades setting for the unit, so a missing
                    // setting comes back as NULL, which DefaultInt maps to 0 and so to an off
                    // flag.
                    string sql = @"SELECT  garantia.Codigo AS garantia,
		                               validaQtdeOS.Codigo As validaQtdeOS,
		                               prazoOS.Codigo AS prazoOS,
		                               validaContasReceber.Codigo AS validaContasReceber,
		                               validaContasReceber.Descreve AS numDiasContaReceber,
		                               validaClienteFaturamento.Codigo AS validaClienteFaturamento
                                   FROM Unidades u
                                   LEFT JOIN DadosEntidades garantia ON (garantia.CodEntidade = 166 AND garantia.Unidade = u.codUnidade)
                                   LEFT JOIN DadosEntidades validaQtdeOS ON (validaQtdeOS.CodEntidade = 286 AND validaQtdeOS.Unidade = u.codUnidade)
                                   LEFT JOIN DadosEntidades prazoOS ON (prazoOS.CodEntidade = 296 AND prazoOS.Unidade = u.codUnidade)
                                   LEFT JOIN DadosEntidades validaContasReceber ON (validaContasReceber.CodEntidade = 173 AND validaContasReceber.Unidade = u.codUnidade)
                                   LEFT JOIN DadosEntidades validaClienteFaturamento ON (validaClienteFaturamento.CodEntidade = 198 AND validaClienteFaturamento.Unidade = u.codUnidade)
                                   WHERE u.codUnidade = @unidade";

                    using (var command = new SqlCommand(sql, conn)) {
                        command.Parameters.AddWithValue("@unidade", unidade);

                        using (DataTable tbOrigem = new DataTable()) {
                            tbOrigem.Load(command.ExecuteReader());
                            // If several rows come back, the last one wins. A flag is on only when
                            // its Codigo is exactly -1, so 0, 1 and NULL all leave it off.
                            foreach (DataRow row in tbOrigem.Rows) {
                                garantiaOSQtde = MyApp.AppExtensions.DefaultInt(row["garantia"], 0);
                                validaQtdeOS = MyApp.AppExtensions.DefaultInt(row["validaQtdeOS"], 0) == -1;
                                garantiaQtdeOSDias = MyApp.AppExtensions.DefaultInt(row["prazoOS"], 0);
                                validaContasReceberVencido = MyApp.AppExtensions.DefaultInt(row["validaContasReceber"], 0) == -1;
                                // Descreve of the receivables setting is read as a grace period in
                                // days, which is added to each due date further down.
                                garantiaContasReceberVencidasDias = MyApp.AppExtensions.DefaultInt(row["numDiasContaReceber"], 0);
                                validaClienteFaturamento = MyApp.AppExtensions.DefaultInt(row["validaClienteFaturamento"], 0) == -1;
                            }
                        }
                    }

                    // The command text passed here is replaced on the next line, so the settings
                    // query is not run a second time.
                    using (var comm = new SqlCommand(sql, conn)) {
                        // Inner rows are numbered by name and the outer query keeps numbers above
                        // @paginacao, capped at 20; paginacao 20 takes 21 to 40. The {0} slot adds
                        // code and key matches only for a non-empty numeric filter, so names
                        // compare ignoring case and accents.
                        comm.CommandText = string.Format(@"
                            SELECT TOP 20 * 
                            FROM (
                                SELECT 
                                    c.CodCliente,
                                    c.nome,
                                    c.Fantasia,
                                    Case c.Modalidade 
	                                    When 'V' Then 'Venda'  
	                                    When 'L' Then 'Locação' 
	                                    When 'R' Then 'Rastreamento' 
                                    ELSE 'Venda' END AS Modalidade,
                                    atividade.Descreve as Atividade,
                                    c.unidade,
                                    c.FaturaLote,
									c.Email,
                                    c.Empresa,
                                    ch.Chave,
                                    ch.Partição,
                                    ch.EmpresaSigma,
                                    COUNT(os.Planílha) AS numOS,
	                                ROW_NUMBER() OVER (ORDER BY nome ASC) AS r_n_n
                                FROM Clientes c
                                INNER JOIN DadosEntidades situacao ON (situacao.CodInterno = c.CodSituação)
                                INNER JOIN DadosEntidades atividade ON (atividade.CodInterno = c.codOcupação)
                                LEFT JOIN OSs os ON (os.Cliente = c.CodCliente AND os.Tipo = 'M' AND os.Status = 'A')
                                LEFT JOIN Chaves ch ON ch.CodCliente = c.CodCliente
                                WHERE ISNULL(c.consumidor, 0) != 1
                                    AND ISNULL(c.Inativo, 0) = 0
                                    AND c.Unidade = @unidade
	                                AND situacao.Codigo != 'X' --Cadastro Bloqueado
	                                AND (
                                            c.Nome COLLATE Latin1_General_CI_AI LIKE '%' + @filtro + '%' 
                                            OR c.Fantasia COLLATE Latin1_General_CI_AI LIKE '%' + @filtro + '%'                                         
                                            {0}
                                        
                                        ) 
                                    AND c.Empresa NOT IN (SELECT Empresa FROM EmpresasRestritas WHERE EmpresasRestritas.Usuário = @Usuario)
                                GROUP BY c.CodCliente, c.nome, c.Modalidade, atividade.Descreve, c.unidade, c.FaturaLote, c.Email,ch.Chave, ch.Partição, ch.EmpresaSigma, c.Fantasia, c.Empresa
                            ) AS xx
                            WHERE r_n_n >= (@paginacao + 1)"
                        , Funcoes.isNumeric(filtro) && !String.IsNullOrEmpty(filtro) ? " OR c.CodCliente = @filtro OR ch.Chave = @filtro" : " ");
                                                                        //isso altera o sql dinamicamente e só pega a chave se o filtro for um numeroe não fique nulo


                        comm.Parameters.Clear();
                        // A null filter becomes empty, and LIKE '%' + '' + '%' then matches every
                        // name, so a null or empty filter pages through all eligible clients of
                        // the unit.
                        comm.Parameters.AddWithValue("@filtro", filtro ?? string.Empty);
                        comm.Parameters.AddWithValue("@paginacao", paginacao);
                        comm.Parameters.AddWithValue("@unidade", unidade);
                        // Companies listed in EmpresasRestritas for this user are excluded by the
                        // NOT IN subquery.
                        comm.Parameters.AddWithValue("@Usuario", usuario);

                        using (DataTable tb = new DataTable()) {
                            tb.Load(comm.ExecuteReader());
                            foreach (DataRow row in tb.Rows) {
                                // Cliente is a struct, so every field must be set before
                                // clientes.Add copies it into the list; changes made to the local
                                // afterwards would not reach the list.
                                var cliente = new Cliente();
                                cliente.codigo = MyApp.AppExtensions.DefaultInt(row["CodCliente"], 0);
                                cliente.nome = MyApp.AppExtensions.DefaultString(row["nome"], "");
                                cliente.modalidade = MyApp.AppExtensions.DefaultString(row["Modalidade"], "");
                                cliente.atividade = MyApp.AppExtensions.DefaultString(row["Atividade"], "");
                                cliente.qtdeAberta = MyApp.AppExtensions.DefaultInt(row["numOS"], 0);
                                cliente.email = MyApp.AppExtensions.DefaultString(row["Email"], "");
                                cliente.enderecos = retornaEndecosCliente(cliente.codigo);
                                cliente.fantasia = MyApp.AppExtensions.DefaultString(row["Fantasia"], "");
                                cliente.chave = MyApp.AppExtensions.DefaultString(row["Chave"], "");
                                cliente.particao = MyApp.AppExtensions.DefaultString(row["Partição"], "");
                                cliente.empresaMonitoramento = MyApp.AppExtensions.DefaultString(row["EmpresaSigma"], "");
                                cliente.empresa = MyApp.AppExtensions.DefaultInt(row["Empresa"], 0);

                                // Uses the shared connection. Subtracting an integer from
                                // GETDATE() removes whole days, so a setting of 30 counts
                                // non-cancelled orders opened in the last 30 days.
                                if (validaQtdeOS) {
                                    cliente.qtdeAbertaPeriodo = Convert.ToInt32(Funcoes.Pesquisa("COUNT(Planílha)", "OSs", $"Status <> 'C' AND Cliente = {cliente.codigo} AND DataAbertura > (GETDATE() - {garantiaQtdeOSDias})", conn));
                                }
                                else {
                                    cliente.qtdeAbertaPeriodo = -1;
                                }
                                if (validaContasReceberVencido) {
                                    // With a 5-day grace period, a balance due 6 days ago counts
                                    // and one due 4 days ago does not; cheque amounts in status D
                                    // or P are added on top.
                                    cliente.valoresVencidos = Convert.ToDouble(Funcoes.dSUM("Saldo", "ContasReceber", $"Cliente = {cliente.codigo} AND (Vencimento + {garantiaContasReceberVencidasDias}) < GETDATE()"));
                                    cliente.valoresVencidos += Convert.ToDouble(Funcoes.dSUM("ValorCheque", "ChequesRecebidos", $"Cliente = {cliente.codigo} AND Status IN ('D','P')"));
                                }
                                else {
                                    cliente.valoresVencidos = -1;
                                }
                                if (validaClienteFaturamento)
                                {
                                    // The client column is compared with 1 here, unlike the unit
                                    // settings above, which are compared with -1.
                                    cliente.faturaLote= MyApp.AppExtensions.DefaultInt(row["FaturaLote"], 0) == 1;
                                }
                                else {
                                    //nesse caso como a regra é "se fatura lote pega valores vencidos" e o valores vencidos é -1 fica gravitando entre pegar e não pegar a mensagem
                                    //por isso mudei para forçar pegar sempre
                                    cliente.faturaLote = true;
                                }

                                //verifica o número de instalação no período
                                using (var com = new SqlCommand("", conn)) {
                                    // Ordered descending with TOP 1, so this is the latest closed
                                    // installation or expansion order of the client.
                                    com.CommandText = @"SELECT TOP 1 tec.nome, os.Técnico, os.DataFechamento
                                                    FROM OSs os
                                                    INNER JOIN Clientes tec ON (tec.CodCliente = os.Técnico)
                                                    WHERE os.Cliente = @codCliente AND 
	                                                    (os.Tipo = 'V' OR os.Tipo = 'A') AND 
	                                                    os.Status = 'F' 
                                                    ORDER BY DataFechamento DESC";
                                    com.Parameters.Clear();
                                    com.Parameters.AddWithValue("@codCliente", cliente.codigo);

                                    using (DataTable tb2 = new DataTable()) {
                                        tb2.Load(com.ExecuteReader());
                                        // TOP 1 yields at most one row. If it closed 10 days ago
                                        // and the setting is 30, 10 < 30 sets the prompt naming
                                        // date and technician; a NULL date counts as now, i.e. 0
                                        // days.
                                        foreach (DataRow row2 in tb2.Rows) {
                                            //verifica se instalacao foi executada dentro do prazo configurado
                                            if ((System.DateTime.Now - MyApp.AppExtensions.DefaultDateTime(row2["DataFechamento"], System.DateTime.Now)).Days < garantiaOSQtde) {
                                                cliente.solicitaOSGarantia = true;
                                                cliente.mensagemOSGarantia = string.Format(@"Foi feito instalação/ampliação com OS fechada em {0} 
                                                                                Técnico: {1} - {2} 
                                                                                Abre esta OS em Garantia?"
                                                                               , MyApp.AppExtensions.DefaultDateTime(row2["DataFechamento"], System.DateTime.Now).ToString("dd/MM/yyyy")
                                                                               , MyApp.AppExtensions.DefaultInt(row2["Técnico"], 0)
                                                                               , MyApp.AppExtensions.DefaultString(row2["nome"], ""));
                                            }
                                        }
                                    }
                                }
                                // A client with no closed installation or expansion keeps
                                // solicitaOSGarantia false and mensagemOSGarantia null.
                                clientes.Add(cliente);
                            }
                        }
                    }
                }
                return clientes;
            } catch (Exception ex) {
                // Only the message and source survive the rethrow; the original exception type and
                // stack trace are not kept.
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Lista os checklists da planilha de OS
        /// </summary>
        /// <param name="codUnidade">Unidade</param>
        /// <returns></returns>
        public static List<OSCheckLists> RetornaCheckList(int codUnidade) {
            try {
                // Delegates entirely to retornaAllCheckList and rewraps any error the same way as
                // the other lookups.
                return OSCheckLists.retornaAllCheckList(codUnidade, false, false);
            } catch (Exception ex) {
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Listas as informações para validar se pode ou não excluir uma ordem de serviço
        /// </summary>
        /// <param name="dados">Lista vazia</param>
        /// <param name="codUnidade">Unidade</param>
        /// <returns></returns>
        public static DadosCadastroNovaOS RetornaValidacoesOS(DadosCadastroNovaOS dados, int codUnidade) {
            try {
                // Each flag is true only when the unit's code equals -1. The dependent number is
                // read only for an active flag and otherwise stays 0, so a disabled order-number
                // check yields numOSPermitida 0.
                dados.validaNumOS = Convert.ToInt32(Funcoes.Pesquisa("codigo", "DadosEntidades", $"CodEntidade = 120 AND Unidade = ${codUnidade} ", false)) == -1;
                dados.numOSPermitida = 0;
                if (dados.validaNumOS) {
                    dados.numOSPermitida = Convert.ToInt32(Funcoes.Pesquisa("codigo", "DadosEntidades", $"CodEntidade = 305 AND Unidade = {codUnidade} ", false));
                }
                // Reads the same setting pair that RetornaClientes uses for its per-period order
                // count.
                dados.validaQtdeOSAberta = Convert.ToInt32(Funcoes.Pesquisa("codigo", "DadosEntidades", $"CodEntidade = 286 AND Unidade = ${codUnidade} ", false)) == -1;
                dados.qtdeDiasPeriodo = 0;
                if (dados.validaQtdeOSAberta) {
                    dados.qtdeDiasPeriodo = Convert.ToInt32(Funcoes.Pesquisa("codigo", "DadosEntidades", $"CodEntidade = 296 AND Unidade = {codUnidade} ", false));
                }
                dados.validaEmailVazio = Convert.ToInt32(Funcoes.Pesquisa("codigo", "DadosEntidades", $"CodEntidade = 268 AND Unidade = ${codUnidade} ", false)) == -1;

                // dados is a struct passed by value, so the caller must use this returned copy;
                // the variable the caller passed in is not changed.
                return dados;
            } catch (Exception ex) {
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Defeitos de OS
        /// </summary>
        /// <param name="codUnidade">Unidade</param>
        /// <returns></returns>
        public static List<DefeitoOS> RetornaDefeitosOS(int codUnidade) {
            try {
                // Delegates to HorusRoteirizacao and rewraps any error with its message and
                // source.
                return HorusRoteirizacao.ListaDefeitosOS(codUnidade);
            } catch (Exception ex) {
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Lista de observações predefinidas
        /// </summary>
        /// <param name="codUnidade">Unidade</param>
        /// <returns></returns>
        public static List<string> RetornaObservacoesOS(int codUnidade) {
            try {
                var observacoes = new List<string>();
                // CAST to NVarchar without a length uses 30 characters in SQL Server, so the
                // ordering compares only the first 30 characters of each text.
                string sql = @"SELECT Texto FROM Texto WHERE Identifica='OS' AND Unidade = @codUnidade ORDER BY CAST(Texto AS NVarchar)";
                using (var conn = new SqlConnection(Funcoes.ConnString(false))) {
                    conn.Open();
                    using (var command = new SqlCommand(sql, conn)) {
                        command.Parameters.AddWithValue("@codUnidade", codUnidade);
                        using (SqlDataReader dr = command.ExecuteReader()) {
                            while (dr.Read()) {
                                observacoes.Add(Convert.ToString(Funcoes.DbNull(dr, "Texto")));
                            }
                        }
                    }
                }
                return observacoes;
            } catch (Exception ex) {
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// endereços do clientes
        /// </summary>
        /// <param name="codCliente">Cliente</param>
        /// <returns></returns>
        public static List<EnderecoCliente> retornaEndecosCliente(int codCliente) {
            try {
                var enderecos = new List<EnderecoCliente>();

                // Combines the client's active extra addresses with the client record's own
                // address, which gets code 0 and the label 'Endereço Cadastro'. Ordering by code
                // puts it before positive codes; missing parts leave empty segments between
                // separators.
                string sql = @"
                        SELECT CodInterno, Identificação, Endereço, latitude, longitude FROM 
                            (SELECT CodInterno,  ISNULL(latitude, 0) as latitude, ISNULL(longitude, 0) as longitude, Identificação, 
                                ISNULL(Endereço,'') + ', ' + ISNULL(NumCasa,'') + ' - ' + ISNULL(Bairro,'') + ' - ' + ISNULL(Cidade,'') + '/' + ISNULL(Estado,'') As Endereço 
	                        FROM ClientesEndereços 
	                        WHERE ISNULL(Inativo, 0) = 0 AND CodCliente = @codCliente
                            UNION ALL 
                            SELECT 0, ISNULL(latitude, 0) as latitude, ISNULL(longitude, 0) as longitude, 'Endereço Cadastro', 
                                ISNULL(Endereço,'') + ', ' + ISNULL(NumCasa,'') + ' - ' + ISNULL(Bairro,'') + ' - ' + ISNULL(Cidade,'') + '/' + ISNULL(Estado,'') As Endereço 
	                        FROM Clientes WHERE CodCliente = @codCliente)
                        AS Dados 
                        ORDER BY Dados.CodInterno";
                // Opens its own connection on every call, including each call RetornaClientes
                // makes per listed client.
                using (var conn = new SqlConnection(Funcoes.ConnString(false))) {
                    conn.Open();
                    using (var command = new SqlCommand(sql, conn)) {
                        command.Parameters.AddWithValue("@codCliente", codCliente);
                        using (SqlDataReader dr = command.ExecuteReader()) {
                            while (dr.Read()) {
                                var endereco = new EnderecoCliente();
                                endereco.codigo = Convert.ToInt32(Funcoes.DbNull(dr, "CodInterno"));
                                endereco.identificacao = Funcoes.DbNull(dr, "Identificação").ToString();
                                endereco.endereco = Funcoes.DbNull(dr, "Endereço").ToString();
                                // NULL coordinates arrive as 0 because of the ISNULL in the query.
                                endereco.latitude = Convert.ToDouble(Funcoes.DbNull(dr, "Latitude"));
                                endereco.longitude = Convert.ToDouble(Funcoes.DbNull(dr, "Longitude"));
                                enderecos.Add(endereco);
                            }
                        }
                    }
                }
                return enderecos;
            } catch (Exception ex) {
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Operações de OS
        /// </summary>
        /// <returns></returns>
        public static List<OperacaoOS> RetornaOperacoes() {
            try {
                var operacoesOS = new List<OperacaoOS>();
                using (var conn = new SqlConnection(Funcoes.ConnString(false))) {
                    conn.Open();
                    // Not filtered by unit: every row of this DadosEntidades code is returned,
                    // trimmed and sorted by description, with NULL values turned into empty
                    // strings.
                    string sql = @"SELECT ISNULL(RTRIM(Codigo), '') AS Codigo, ISNULL(RTRIM(Descreve), '') AS Descreve FROM DadosEntidades WHERE CodEntidade = 52 ORDER BY RTRIM(Descreve)";
                    using (var command = new SqlCommand(sql, conn)) {
                        using (SqlDataReader dr = command.ExecuteReader()) {
                            while (dr.Read()) {
                                var operacao = new OperacaoOS();
                                operacao.codigo = Funcoes.DbNull(dr, "Codigo").ToString();
                                operacao.descricao = Funcoes.DbNull(dr, "Descreve").ToString();
                                operacoesOS.Add(operacao);
                            }
                        }
                    }
                }
                return operacoesOS;
            } catch (Exception ex) {
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Same query shape as RetornaOperacoes for another DadosEntidades code, also not filtered
        /// by unit.
        /// </summary>
        public static List<OrigemOS> RetornaOrigens()
        {
            try
            {
                var origensOS = new List<OrigemOS>();
                using (var conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (var command = new SqlCommand(@"
                        SELECT 
                            ISNULL(RTRIM(Codigo), '') AS Codigo, ISNULL(RTRIM(Descreve), '') AS Descreve 
                        FROM DadosEntidades 
                        WHERE CodEntidade = 349 
                        ORDER BY RTRIM(Descreve)", conn))
                    {
                        using (SqlDataReader dr = command.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                var origem = new OrigemOS();
                                origem.codigo = Funcoes.DbNull(dr, "Codigo").ToString();
                                origem.descricao = Funcoes.DbNull(dr, "Descreve").ToString();
                                origensOS.Add(origem);
                            }
                        }
                    }
                }
                return origensOS;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Checks, numbers and inserts one order inside a transaction, then adds default services
        /// and notifies the technician after the commit. Check failures throw with a marker such as
        /// TECNICO_COM_AGENDAMENTO[...], and that marker survives the catch's rethrow into the
        /// caller's message.
        /// </summary>
        public static OsCadastroCommand CadastraOS(SupervisorOsCadastro ordemServico, bool abreOSMonitoramento=false) {
            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false))) {
                conn.Open();
                // Once a transaction is open, every command on this connection must be enlisted in
                // it, which is why both the command and each Pesquisa call receive sqlTransaction.
                // ReadUncommitted lets those reads see other sessions' uncommitted rows.
                SqlTransaction sqlTransaction = conn.BeginTransaction(IsolationLevel.ReadUncommitted);
                try {
                    // This default object is kept when no monitoring order is created, so its
                    // CodigoOsSigma and Mensagem are what get stored and returned.
                    var os = new SigmaCloudOS();
                    using (var command = new SqlCommand("", conn, sqlTransaction)) {
                        //validações 
                        if (ordemServico.validaAgendamentoSalvar && ordemServico.agendaOS) {
                            // HoraAgenda/FimAgenda hold times on the 1899-12-30 base, day -2 for
                            // SQL Server datetime, so DataAgenda+HoraAgenda+2 is the start. The
                            // ORs catch a slot covering, inside, or crossing start or end:
                            // existing 09:00-11:00 clashes with 10:00-12:00.
                            command.CommandText = @"SELECT os.CodInterno, os.Ordem, os.Cliente, c.nome, os.DataAgenda+HoraAgenda+2 As Inicio, os.DataEntrega As Fim
                                                FROM OSs os
                                                INNER JOIN Clientes c ON (c.CodCliente = os.Cliente)
                                                WHERE os.Técnico = @codTecnico AND
                                                      ((@dataAgendaIncial <= (DataAgenda+HoraAgenda+2) AND @dataAgendaFinal >= (DataAgenda+FimAgenda+2)) OR
	                                                  (@dataAgendaIncial >= (DataAgenda+HoraAgenda+2) AND @dataAgendaFinal <= (DataAgenda+FimAgenda+2)) OR
	                                                  (@dataAgendaIncial <= (DataAgenda+HoraAgenda+2) AND @dataAgendaFinal >= (DataAgenda+HoraAgenda+2)) OR
	                                                  (@dataAgendaIncial <= (DataAgenda+FimAgenda+2)  AND @dataAgendaFinal >= (DataAgenda+FimAgenda+2)))";
                            command.Parameters.AddWithValue("@dataAgendaIncial", ordemServico.dataInicioAgendamento);
                            command.Parameters.AddWithValue("@dataAgendaFinal", ordemServico.dataFimAgendamento);
                            command.Parameters.AddWithValue("@codTecnico", ordemServico.tecnico.codCliente);

                            string agendamento = string.Empty;
                            using (DataTable tb = new DataTable()) {
                                tb.Load(command.ExecuteReader());
                                // When several orders overlap, only the text built from the last
                                // row is kept in the message.
                                foreach (DataRow row in tb.Rows) {
                                    agendamento = string.Format("A OS {0} do cliente {1} - {2} já tem agendamento de {3} até {4} <br> Grava assim mesmo?"
                                        , MyApp.AppExtensions.DefaultInt(row["Ordem"], 0)
                                        , MyApp.AppExtensions.DefaultInt(row["Cliente"], 0)
                                        , MyApp.AppExtensions.DefaultString(row["nome"], "")
                                        , MyApp.AppExtensions.DefaultDateTime(row["Inicio"], DateTime.Now)
                                        , MyApp.AppExtensions.DefaultDateTime(row["Fim"], DateTime.Now)
                                        );

                                }
                                // Throwing inside the try sends control to the catch, which rolls
                                // back; nothing has been inserted at this point.
                                if (!agendamento.Equals(string.Empty)) {
                                    throw new Exception($"TECNICO_COM_AGENDAMENTO[{agendamento}]");
                                }
                            }
                        }

                        // The && chain short-circuits, so the unit setting is queried only for
                        // removal orders with validaOSRetirada set, and the check runs only when
                        // that setting reads -1.
                        if (ordemServico.validaOSRetirada && ordemServico.operacao.codigo == "R" && (Convert.ToInt32(Funcoes.Pesquisa("codigo", "DadosEntidades", $"CodEntidade = 312 AND Unidade = {ordemServico.codUnidade} ", conn, sqlTransaction)) == -1)) {
                            command.CommandText = @"SELECT CodInterno, Ordem, Empresa 
                                                    FROM OSs 
                                                    WHERE  Tipo = 'R' AND 
		                                                   Status = 'A' AND 
		                                                   Cliente = @codCliente";
                            // Removes parameters the overlap check may have left on the command
                            // before @codCliente is bound.
                            command.Parameters.Clear();
                            command.Parameters.AddWithValue("@codCliente", ordemServico.cliente.codigo);

                            string osRetirada = string.Empty;
                            using (DataTable tb = new DataTable()) {
                                tb.Load(command.ExecuteReader());
                                // Again only the last open removal order is reported, formatted as
                                // "Ordem / Empresa".
                                foreach (DataRow row in tb.Rows) {
                                    osRetirada = string.Format("{0} / {1}", MyApp.AppExtensions.DefaultInt(row["Ordem"], 0), MyApp.AppExtensions.DefaultInt(row["Empresa"], 0));
                                }
                                if (!osRetirada.Equals(string.Empty)) {
                                    throw new Exception($"CLIENTE_COM_OS_RETIRADA[{osRetirada}]");
                                }
                            }
                        }

                        bool valida_CobrarCRO = (Convert.ToInt32(Funcoes.Pesquisa("Codigo", "DadosEntidades", $"CodEntidade = 131 AND Unidade={ordemServico.codUnidade}", conn, sqlTransaction)) == -1);
                        string codigoCobrarCROTipoOS = Funcoes.Pesquisa("Codigo", "DadosEntidades", $"CodEntidade = 214 AND Unidade={ordemServico.codUnidade}", conn, sqlTransaction).ToString();
                        // A numeric setting counts as on only for -1, and any other text goes
                        // through Convert.ToBoolean: "-1" and "True" give true, "0" gives false.
                        // Text that is neither throws and rolls the order back.
                        bool cobrarCROTipoOS = int.TryParse(codigoCobrarCROTipoOS, out int valor) ? (valor == -1) : Convert.ToBoolean(codigoCobrarCROTipoOS);
                        // CRO billing is flagged only when both unit settings are on.
                        bool fatura = (valida_CobrarCRO && cobrarCROTipoOS);

                        //cria os sigma
                        if (abreOSMonitoramento && DadosValidosAberturaMonitoramento(ordemServico)) {
                            string empresa = ordemServico.cliente.empresaMonitoramento;
                            string chave = ordemServico.cliente.chave;

                            os = SigmaCloudOS.GravarOS(empresa
                                                         , ordemServico.cliente.particao
                                                         , chave
                                                         , ordemServico.observacoes
                                                         , ordemServico.tecnico.idTecnicoMonitoramento
                                                         , ordemServico.defeito.codSigma);
                        }


                        //Cria ordem de servico
                        //área de controle

                        ordemServico.numOS = Funcoes.AddNumOrdemServico(ordemServico.codUnidade, conn, sqlTransaction);
                        // Like numOS just above, the sheet number is obtained through the open
                        // transaction, before the INSERT that stores both values as Ordem and
                        // Planílha.
                        ordemServico.planilha = Funcoes.AddPlanilha(conn, sqlTransaction);


                        // Parameters are bound by name, so the agenda parameters added in the
                        // branch below only need to be present before ExecuteNonQuery runs.
                        command.CommandText = @"
                            INSERT INTO OSs (DefeitoSigma, IDDefeitoSigma, Usuário, Status, FaturaCROS, Planílha, Empresa, Tipo, CodCheckList, Prioridade, Ordem, Cliente, DataAbertura, Getec, Técnico, Modalidade, Garantia, CodEndereço, Agendada, DataAgenda, HoraAgenda, DuraçãoAgenda, FimAgenda, DataEntrega, Observações, OSSigma, OrigemOS)
                            VALUES(@defeito, @idDefeito, @usuario, @status, @faturaCRO, @planilha, @empresa, @tipo, @codCheckList, @prioridade, @ordem, @cliente, @dataAbertura, @geTec, @tecnico, @modalidade, @garantia, @codEndereco, @agendada, @dataAgenda, @horaAgenda, @duracaoAgenda, @fimAgenda, @dataEntrega, @observacao, @osSigma, @origemOS)";


                        command.Parameters.AddWithValue("@defeito", ordemServico.defeito.descricao);
                        command.Parameters.AddWithValue("@idDefeito", ordemServico.defeito.codSigma);
                        command.Parameters.AddWithValue("@usuario", ordemServico.usuario);
                        // 'A' is the open status, the same value RetornaClientes counts as an open
                        // order.
                        command.Parameters.AddWithValue("@status", 'A');
                        command.Parameters.AddWithValue("@faturaCRO", fatura);
                        command.Parameters.AddWithValue("@planilha", ordemServico.planilha);
                        command.Parameters.AddWithValue("@empresa", ordemServico.empresa);
                        command.Parameters.AddWithValue("@tipo", ordemServico.operacao.codigo);
                        command.Parameters.AddWithValue("@codCheckList", ordemServico.checklist.codInterno);
                        // A null priority is stored as NULL; any other value is uppercased but not
                        // trimmed or checked here, unlike the copy that is normalized for the
                        // waiting period below.
                        command.Parameters.AddWithValue("@prioridade", (object)ordemServico.prioridade?.ToUpper() ?? DBNull.Value);
                        command.Parameters.AddWithValue("@ordem", ordemServico.numOS);
                        command.Parameters.AddWithValue("@cliente", ordemServico.cliente.codigo);

                        // The opening time is sent as yyyy-MM-dd HH:mm:ss text, so the server does
                        // the conversion.
                        command.Parameters.AddWithValue("@dataAbertura", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                        command.Parameters.AddWithValue("@geTec", ordemServico.codGeTec);
                        command.Parameters.AddWithValue("@tecnico", ordemServico.tecnico.codCliente);
                        // Turns the label back into its code letter: "Venda" gives V, "Locação"
                        // gives L and "Rastreamento" gives R, the same letters the CASE in
                        // RetornaClientes expands.
                        command.Parameters.AddWithValue("@modalidade", ordemServico.cliente.modalidade.Substring(0, 1));
                        command.Parameters.AddWithValue("@garantia", ordemServico.garantia);
                        command.Parameters.AddWithValue("@codEndereco", ordemServico.endereco.codigo);
                        command.Parameters.AddWithValue("@agendada", ordemServico.agendaOS);
                        command.Parameters.AddWithValue("@observacao", ordemServico.observacoes);
                        // Holds the default object's value unless a monitoring order was created
                        // above.
                        command.Parameters.AddWithValue("@osSigma", os.CodigoOsSigma);

                        // Null and empty origins are both stored as NULL.
                        if (string.IsNullOrEmpty(ordemServico.origemOS))
                        {
                            command.Parameters.AddWithValue("@origemOS", System.DBNull.Value);
                        }
                        else
                        {
                            command.Parameters.AddWithValue("@origemOS", ordemServico.origemOS);
                        }
                        

                        // Start 08:00 and end 10:30 the same day give DataAgenda at midnight,
                        // HoraAgenda 08:00 and DuraçãoAgenda 02:30 on the 1899-12-30 base, and
                        // FimAgenda 10:30 on that base. DataEntrega gets the full end value.
                        if (ordemServico.agendaOS) {
                            command.Parameters.AddWithValue("@dataAgenda", ordemServico.dataInicioAgendamento.ToString("yyyy-MM-dd 00:00:00"));
                            command.Parameters.AddWithValue("@dataEntrega", ordemServico.dataFimAgendamento);
                            command.Parameters.AddWithValue("@horaAgenda", ordemServico.dataInicioAgendamento.ToString("1899-12-30 HH:mm:ss"));
                            TimeSpan duration = ordemServico.dataFimAgendamento - ordemServico.dataInicioAgendamento;
                            DateTime duracao = new DateTime(1899, 12, 30, 0, 0, 0);
                            DateTime soma = duracao.Add(duration);
                            command.Parameters.AddWithValue("@duracaoAgenda", soma);
                            // AsDateTime from System.Web.WebPages parses the formatted start time
                            // back into a DateTime so the duration can be added; a span past
                            // midnight moves FimAgenda onto the next base day.
                            command.Parameters.AddWithValue("@fimAgenda", ordemServico.dataInicioAgendamento.ToString("1899-12-30 HH:mm:ss").AsDateTime().Add(duration));
                        }
                        else {
                            //pega prazos de espera da OS
                            var prioridade = ordemServico.prioridade?.Trim().ToUpper();
                            // " b" becomes "B", while null or an unlisted value such as "X" falls
                            // back to "N" before the waiting-period lookup.
                            var prioridadesValidas = new HashSet<string>() { "A", "B", "N" };
                            if (!prioridadesValidas.Contains(prioridade)) {
                                prioridade = "N";
                            }
                            int prazoEspera = 0;
                            var numDias = Funcoes.Pesquisa("Descreve", "DadosEntidades", $"CodEntidade = 53 AND Codigo = '{prioridade}' AND Unidade = {ordemServico.codUnidade}", conn, sqlTransaction)?.ToString();
                            // TryParse leaves prazoEspera at 0 when the lookup is null or not a
                            // number, making DataEntrega the current time; a Descreve of "3" gives
                            // now plus 3 days.
                            int.TryParse(numDias, out prazoEspera);

                            command.Parameters.AddWithValue("@dataAgenda", DBNull.Value);
                            command.Parameters.AddWithValue("@dataEntrega", DateTime.Now.AddDays(prazoEspera));
                            command.Parameters.AddWithValue("@horaAgenda", DBNull.Value);
                            command.Parameters.AddWithValue("@duracaoAgenda", DBNull.Value);
                            command.Parameters.AddWithValue("@fimAgenda", DBNull.Value);
                        }

                        // Inserts the single order row; the earlier checks only read, so this is
                        // the only write this command makes.
                        command.ExecuteNonQuery();
                    }

                    // The commit comes before default services and the notification, and both of
                    // those methods catch their own errors, so a failure there leaves the order
                    // saved.
                    sqlTransaction.Commit();

                    // The unit for default services is derived from empresa rather than taken from
                    // codUnidade.
                    InsereServico(ordemServico.operacao.codigo, Funcoes.RetornaCodUnidade(ordemServico.empresa), ordemServico.usuario, ordemServico.planilha);

                    // The returned bool is not checked, so a failed push does not change this
                    // method's result.
                    EnviaNotificacaoTecnico(ordemServico);

                    return new OsCadastroCommand { codOs = ordemServico.numOS, osSigma = os.Mensagem };
                }
                catch (Exception ex) {
                    // A rollback is attempted only while the connection is not closed. The new
                    // Exception carries just the message, so marker prefixes reach the caller
                    // unchanged.
                    if (sqlTransaction.Connection.State != ConnectionState.Closed) {
                        sqlTransaction.Rollback();
                    }
                    throw new Exception(ex.Message);
                }
            }
        }

        /// <summary>
        /// True only when chave, empresaMonitoramento and particao are all non-empty; any empty one
        /// skips creating the monitoring order.
        /// </summary>
        private static bool DadosValidosAberturaMonitoramento(SupervisorOsCadastro ordemServico) {
            return !(ordemServico.cliente.chave.Equals(string.Empty) || ordemServico.cliente.empresaMonitoramento.Equals(string.Empty) || ordemServico.cliente.particao.Equals(string.Empty));
        }

        /// <summary>
        /// Insere os serviços de acordo com a operação
        /// </summary>
        /// <param name="operacao"></param>
        /// <param name="unidade"></param>
        /// <param name="usuario"></param>
        /// <param name="planilhaOS"></param>
        private static void InsereServico(string operacao, int unidade, string usuario, long planilhaOS)
        {
            // Default services are added after the order is committed; a failure here is only
            // traced, so the order stays saved without them.
            try
            {
               OSServicos.InsereServicoPadrao(operacao, unidade, usuario, planilhaOS);
            }
            catch (Exception ex)
            {
                // Writes to System.Diagnostics.Trace the time, operation, unit, sheet and
                // exception message; nothing is rethrown.
                Trace.Write($"{Environment.NewLine}{DateTime.Now} - NÃO GRAVOU SERVIÇOS PADRÃO - OPERAÇÃO {operacao} - UNIDADE {unidade} - Planilha {planilhaOS} - Exception {ex.Message}");
            }
        }

        public static bool EnviaNotificacaoTecnico(SupervisorOsCadastro ordemServico) {
            // Looks up the technician's user id and then an enabled device id, and posts one push
            // message to that device.
            try {
                //pega o player id do técnico
                int idUsuario = Convert.ToInt32(Funcoes.Pesquisa("IDUsuário", "Senhas", $"Funcionário={ordemServico.tecnico.codCliente}", false).ToString());

                // Only a device row with Habilitado = 1 is used; concatenating a null playerId
                // into the body below yields an empty id string.
                string playerId = Funcoes.Pesquisa("idFcm", "DispositivosMobile", $"IdUsuário={idUsuario} and Habilitado = 1", false)?.ToString();

                //enviar a notificação
                HttpWebRequest request = WebRequest.Create("https://onesignal.com/api/v1/notifications") as HttpWebRequest;

                // The body is posted as JSON to the push service's notifications endpoint with
                // Basic authorization.
                request.KeepAlive = true;
                request.Method = "POST";
                request.ContentType = "application/json";

                request.Headers.Add("authorization", "Basic <ONESIGNAL_REST_API_KEY>");
                string appId = "<ONESIGNAL_APP_ID>"; //informação do app no one signal

                // The schedule suffix is always formatted but added to the message only when
                // agendaOS is true; seconds are written as a literal 00.
                string osAgendada = $" agendada para {ordemServico.dataInicioAgendamento.ToString("dd/MM/yyyy 'às' HH:mm:00")}  com data prevista até {ordemServico.dataFimAgendamento.ToString("dd/MM/yyyy")} ";
                string message = $"Nova OS número {ordemServico.numOS} foi aberta{(ordemServico.agendaOS ? osAgendada : string.Empty)}, revise as informações e faça o atendimento!";

                // Heading and message are repeated under en and pt, and the NOVA_OS tag and
                // collapse id are sent with every notification.
                byte[] byteArray = Encoding.UTF8.GetBytes("{\"app_id\": \"" + appId + "\"," + "\"headings\": {\"en\": \"Nova Ordem de Serviço\",\"pt\": \"Nova Ordem de Serviço\"}," +
                        "\"contents\": {\"en\": \"" + message + "\",\"pt\": \"" + message + "\"}," +
                        "\"include_player_ids\": [\"" + playerId + "\"]," +
                        "\"data\": {\"TAG\":\"NOVA_OS\"}," +
                        "\"collapse_id\": \"NOVA_OS\"}");

                // Network and HTTP errors (WebException) are only logged and the method still
                // returns true, so true means both lookups succeeded and a send was attempted.
                try {
                    using (Stream dataStream = request.GetRequestStream()) {
                        dataStream.Write(byteArray, 0, byteArray.Length);
                    }
                    using (HttpWebResponse httpResponse = request.GetResponse() as HttpWebResponse) {
                        using (StreamReader streamReader = new StreamReader(httpResponse.GetResponseStream())) {
                            // The response body is read to the end and discarded; its content is
                            // not checked.
                            streamReader.ReadToEnd();
                        }
                    }
                }
                catch (WebException we) {
                    Handlers.LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, we.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                }

                return true;
            } catch (Exception e) {
                // Any other exception, such as one thrown by either lookup, is logged and reported
                // as false.
                Handlers.LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                return false;
            }
        }

        /// <summary>
        /// Lista todas as unidades/tecnicos do banco 
        /// </summary>
        /// <returns>Lista de unidades</returns>
        public static List<UnidadeTecnico> ListaUnidadesTecnico(string usuario) {
            // Each company code is padded to four digits before the trade name: code 7 becomes
            // "0007 - " followed by the name in upper case.
            try {
                List<UnidadeTecnico> list = new List<UnidadeTecnico>();
                string sql = @"
                        SELECT CodEmpresa AS Código,
	                            Unidade,
                                REPLACE(STR(CodEmpresa, 4), ' ', '0') + ' - ' + UPPER(Fantasia) AS Empresa
                        FROM Empresas WITH(NOLOCK)
                        WHERE Empresas.CodEmpresa NOT IN (SELECT Empresa FROM EmpresasRestritas WHERE EmpresasRestritas.Usuário = @Usuario)";
                // Opens its own connection; the NOLOCK hint lets the read see uncommitted company
                // rows.
                using (var conn = new SqlConnection(Funcoes.ConnString(false))) {
                    conn.Open();
                    using (var command = new SqlCommand(sql, conn)) {
                        command.Parameters.AddWithValue("@Usuario", usuario);
                        using (SqlDataReader dr = command.ExecuteReader()) {
                            while (dr.Read()) {
                                list.Add(new UnidadeTecnico {
                                    codEmpresa = Convert.ToInt32(Funcoes.DbNull(dr, "Código")),
                                    codUnidade = Convert.ToInt32(Funcoes.DbNull(dr, "Unidade")),
                                    nomeEmpresa = Funcoes.DbNull(dr, "Empresa").ToString()
                                });
                            }
                        }
                    }
                }
              
                // Companies listed in EmpresasRestritas for this user are left out, and the order
                // is whatever the server returns, since the query has no ORDER BY.
                return list;
            } catch (Exception ex) {
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }
    }
}
