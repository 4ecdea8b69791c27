/*
 * Builds one prospect's timeline as a flat list of TimelineProspect rows: sales actions, quotes,
 * the value-change history of those quotes, and credit consultations, each marked by the text in
 * tipo. retornaDadosTimeline opens a single connection and runs its queries in a fixed order,
 * appending each result set to the same list, so entries come grouped by kind rather than sorted
 * by date. Once quotes are loaded, their planilha numbers are joined into a comma-separated string
 * and handed, together with the still-open connection, to obterHistoricoAlteracaoValores, which
 * turns them into a parameterized IN filter. Any failure is rethrown as a plain Exception built
 * from the message and source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data.SqlClient;
using System.Data;
using Google.GData.Calendar;

namespace WebApiServiceMobile.Models.V2
{
    /// <summary>
    /// One type serves as both the row for every timeline kind and the holder of the loading
    /// methods; fields that a given kind does not fill keep their defaults (0, null,
    /// DateTime.MinValue).
    /// </summary>
    public class TimelineProspect
    {
        public int codAcaoDeVenda;
        public int codProspect;
        public int codInteresse;
        public int codDeAcao;
        public int codContato;
        /// <summary>
        /// Only quote rows fill this list, parsed from the quote's raw EventosOrçamento text.
        /// </summary>
        public List<OrcamentoEventos> eventosOrcamento;
        public int codOrcamento;
        public int numOrcamento;
        /// <summary>
        /// For quotes, this is the key that the value-change history is matched on through
        /// OrçamentosValores.Orçamento.
        /// </summary>
        public int planilha;
        public int codVendedor;
        public int tipoServico;
        public int formaPagamento;
        public int preOrcamento;
        public int gecom;
        public int codTabelaPrecos;
        public int aceDigitalCodigo;
        public string aceDigitalStatus;
        public string nomeContato;
        public string descreveVendedor;
        public string descreveInteresse;
        public string descreveAcao;
        /// <summary>
        /// Holds a lowercase label that the loaders map from each source's own codes, not the raw
        /// database value.
        /// </summary>
        public string status;
        public string modalidade;
        public string celular;
        public string fone1;
        public string fone2;
        public string tipo;
        public string titulo;
        public DateTime data;
        public DateTime hora;
        public DateTime duracao;
        public decimal latitude;
        public decimal longitude;
        public decimal totalProdutos;
        public decimal totalServicos;
        public decimal totalVeiculosMensal;
        /// <summary>
        /// For quote rows this is additional services plus monitoring plus comodato; for history
        /// rows it carries only that snapshot's ValorMonitoramento.
        /// </summary>
        public decimal totalRecorrentes;
        public decimal totalOrcamentos;
        public decimal valorComodato;
        public string documento;
        public string tipoConsulta;
        public string restricao;
        public decimal porcentagemDesconto;
        public decimal valorDesconto;
        public string usuario;


        public TimelineProspect()
        {
        }


        /// <summary>
        /// codProspect filters all three queries; codEmpresa filters quotes by company and, through
        /// Funcoes.RetornaCodUnidade, picks the unit used for the credit-consultation query and the
        /// entity 270 lookup.
        /// </summary>
        public List<TimelineProspect> retornaDadosTimeline(int codProspect, string usuario, Int32 codEmpresa)
        {
            List<TimelineProspect> lstTimelineProspect = new List<TimelineProspect>();
            try
            {
                using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
                {
                    con.Open();
                    using (SqlCommand comm = new SqlCommand())
                    {
                        // Data is sent back as text: day/month/year (style 103), then the time
                        // from style 114 cut to hours:minutes:seconds by VARCHAR(8). The
                        // Convert.ToDateTime in the loop therefore depends on the current culture
                        // reading day before month.
                        comm.CommandText = @"SELECT pav.CodAção, 
                                            (CONVERT(VARCHAR(10), pav.Data, 103) + ' ' + CONVERT(VARCHAR(8), pav.Hora, 114)) AS Data,
                                            pav.Hora, pav.CodProspect, pav.Interesse, pav.Ação, pav.Contato, ISNULL(pc.Nome,'') as nomeContato, pav.Duração, pav.probabilidade 
                                            FROM ProspectsAçãoVendas pav 
                                            LEFT JOIN ProspectsContatos pc on (pav.Contato = pc.CodContato)
                                            WHERE pav.CodProspect = @codProspect";
                        comm.Parameters.Add("@codProspect", SqlDbType.Int).Value = codProspect;
                        comm.Connection = con;
                        using (SqlDataReader dr = comm.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                TimelineProspect t = new TimelineProspect();
                                t.codAcaoDeVenda = Convert.ToInt32(dr["CodAção"]);
                                t.codProspect = Convert.ToInt32(dr["CodProspect"]);
                                t.codInteresse = Convert.ToInt32(dr["Interesse"]);
                                t.codDeAcao = Convert.ToInt32(dr["Ação"]);
                                t.codContato = Convert.ToInt32(dr["Contato"]);
                                t.nomeContato = Convert.ToString(dr["nomeContato"]);
                                // Each action row triggers two extra lookups in DadosEntidades by
                                // CodInterno. Interest reads the Descreve column, while the action
                                // reads the Codigo column; both are trimmed and uppercased.
                                t.descreveInteresse = Convert.ToString(Funcoes.Pesquisa("Descreve", "DadosEntidades", "CodInterno=" + t.codInteresse, false)).Trim().ToUpper();
                                t.descreveAcao = Convert.ToString(Funcoes.Pesquisa("Codigo", "DadosEntidades", "CodInterno=" + t.codDeAcao, false)).Trim().ToUpper();
                                t.data = Convert.ToDateTime(dr["Data"]);
                                t.hora = Convert.ToDateTime(dr["Hora"]);
                                t.duracao = Convert.ToDateTime(Funcoes.DbNull(dr, "Duração"));
                                t.tipo = "Ação de Venda";
                                // Maps closing probability to a status: 0 gives ruim, 1–50 medio,
                                // 51–80 medio-bom, above 80 bom, so 65 yields medio-bom. A
                                // negative value matches no branch and leaves status null.
                                Int32 probabilidadeFechamento = Convert.ToInt32(dr["probabilidade"]);
                                if (probabilidadeFechamento == 0) t.status = "ruim";
                                if (probabilidadeFechamento > 0 && probabilidadeFechamento <= 50) t.status = "medio";
                                if (probabilidadeFechamento > 50 && probabilidadeFechamento <= 80) t.status = "medio-bom";
                                if (probabilidadeFechamento > 80) t.status = "bom";
                                lstTimelineProspect.Add(t);
                            }
                        }
                    }

                    using (SqlCommand comm = new SqlCommand())
                    {
                        // The aceite CTE keeps the highest Ace_Codigo per quote, so only the
                        // latest digital acceptance is joined. servAddVeiculo sums extra services
                        // per quoted vehicle, and ValorVeiculosOrcamemto adds insurance,
                        // assistance, blocking, tracking and those services per planilha. The
                        // Prospects join is not tied to o, so it supplies this prospect's row to
                        // every quote; quotes matched only by Cliente take their prospect code
                        // from it via ISNULL. AND binds tighter than OR, so Cliente <> 0 limits
                        // only the client branch.
                        comm.CommandText = @"WITH aceite AS ( SELECT 
					                                            MAX(Ace_Codigo) AS Ace_Codigo, 
					                                            Orc_Codigo 
					                                            FROM AceiteDigital 
					                                            GROUP BY Orc_Codigo
					                                            ),

                                            servAddVeiculo AS ( SELECT
						                                            SUM(ValorServiço) AS ValorServico,
						                                            CodVeículoOrc
					                                            FROM OrçamentosVeículosServiçosAdicionais
					                                            GROUP BY CodVeículoOrc),

                                            ValorVeiculosOrcamemto AS ( SELECT 
								                                            SUM((ISNULL(ValorSeguro, 0) + ISNULL(ValorAssistência, 0) + ISNULL(ValorBloqueio, 0) + ISNULL(ValorRastreamento, 0) + ISNULL(servAddVeiculo.ValorServico, 0) )) AS veiculoMensalDetalhaVeiculo,
								                                            Planílha
							                                            FROM OrçamentosVeículos
							                                            LEFT JOIN servAddVeiculo ON servAddVeiculo.CodVeículoOrc = OrçamentosVeículos.CodInterno
							                                            GROUP BY Planílha)
	                                        SELECT
		                                        o.CodInterno,
	                                            o.NumOrçamento,
	                                            (CONVERT(VARCHAR(10), Emissão, 103) + ' ' + CONVERT(VARCHAR(8), HoraEmissão, 114)) AS Emissão,
                                                ISNULL(o.Prospect, p.codProspect) AS Prospect,
	                                            o.Status,
	                                            o.TotalProdutos,
	                                            o.TotalServiços,
	                                            o.Planílha,
	                                            o.Modalidade,
	                                            o.codContato,
	                                            o.Titulo,
	                                            vvo.veiculoMensalDetalhaVeiculo,
	                                            ((o.VeiculosMensal + o.VeículosSeguro + o.VeículosAssistência + o.VeículosComodato) * o.VeiculosQuantidade) AS VeiculosMensal,
                                                pc.Nome as nomeContato, pc.Celular, pc.Fone1, pc.Fone2,  o.TipoServiço, o.FormaPagto, o.valorComodato, o.ValorMonitoramento, o.Gecom, o.CodTabela, o.PréOrçamento,
	                                            (SELECT SUM(ValorServiço) FROM OrçamentosServiçosAdicionais WHERE Planílha = o.Planílha) as totalServicoAdd,
	                                            ad.Ace_Codigo,
	                                            ad.Ace_Status,
                                                o.EventosOrçamento
	                                        FROM Orçamentos o 
                                        	LEFT JOIN Prospects p ON (p.CodProspect = @codProspect)
	                                        LEFT JOIN ProspectsContatos pc on (o.codContato = pc.CodContato)
	                                        LEFT JOIN aceite uad on (uad.Orc_Codigo = o.codInterno)
	                                        LEFT JOIN AceiteDigital ad on (ad.Ace_Codigo = uad.Ace_Codigo)
	                                        LEFT JOIN ValorVeiculosOrcamemto vvo ON vvo.Planílha = o.Planílha
                                            WHERE (o.Prospect = @codProspect OR o.Cliente = p.CodCliente AND o.Cliente <>0) AND o.empresa = @codEmpresa";
                        comm.Parameters.Add("@codProspect", SqlDbType.Int).Value = codProspect;
                        comm.Parameters.Add("@codEmpresa", SqlDbType.Int).Value = codEmpresa;
                        comm.Connection = con;

                        using (SqlDataReader reader = comm.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                TimelineProspect orc = new TimelineProspect();
                                // Null text columns read through Convert.ToString become empty
                                // strings, so the string comparisons further down never see null.
                                orc.eventosOrcamento = OrcamentoEventos.obterListaEventos(Convert.ToString(reader["EventosOrçamento"]));
                                orc.codOrcamento = Convert.ToInt32(reader["CodInterno"]);
                                orc.numOrcamento = Convert.ToInt32(reader["NumOrçamento"]);
                                orc.codProspect = Convert.ToInt32(Funcoes.DbNull(reader, "Prospect"));
                                orc.codContato = Convert.ToInt32(Funcoes.DbNull(reader, "codContato"));
                                orc.planilha = Convert.ToInt32(reader["Planílha"]);
                                orc.preOrcamento = Convert.ToInt32(Funcoes.DbNull(reader,"PréOrçamento"));
                                orc.codTabelaPrecos = Convert.ToInt32(Funcoes.DbNull(reader,"CodTabela"));
                                orc.gecom = Convert.ToInt32(Funcoes.DbNull(reader,"Gecom"));
                                orc.tipoServico = Convert.ToInt32(Funcoes.DbNull(reader,"TipoServiço"));
                                orc.formaPagamento = Convert.ToInt32(Funcoes.DbNull(reader, "FormaPagto"));
                                orc.valorComodato = Convert.ToDecimal(Funcoes.DbNull(reader,"valorComodato"));
                                orc.data = Convert.ToDateTime(reader["Emissão"]);
                                orc.status = Convert.ToString(reader["Status"]);
                                orc.titulo = Convert.ToString(Funcoes.DbNull(reader,"Titulo"));
                                orc.nomeContato = Convert.ToString(reader["nomeContato"]);
                                orc.modalidade = Convert.ToString(reader["Modalidade"]);
                                orc.celular = Convert.ToString(reader["Celular"]);
                                orc.fone1 = Convert.ToString(reader["Fone1"]);
                                orc.fone2 = Convert.ToString(reader["Fone2"]);
                                orc.totalProdutos = Convert.ToDecimal(Funcoes.DbNull(reader, "TotalProdutos"));
                                orc.totalServicos = Convert.ToDecimal(Funcoes.DbNull(reader, "TotalServiços"));
                                // Entity 270 for the company's unit picks the monthly vehicle
                                // formula, and the lookup runs again for every quote row. A
                                // negative code uses the per-vehicle detailed sum; otherwise the
                                // quote-level sum is used, e.g. (50 + 10 + 5 + 0) × 3 vehicles =
                                // 195. Either way totalServicoAdd is added, so 20 in extra
                                // services gives 215.
                                if (Convert.ToInt32(new Entidade().BuscarDadosEntidades(270, Funcoes.RetornaCodUnidade(codEmpresa))[0].codigo) < 0)
                                {
                                    orc.totalVeiculosMensal = Convert.ToDecimal(Funcoes.DbNull(reader, "veiculoMensalDetalhaVeiculo")) + Convert.ToDecimal(Funcoes.DbNull(reader, "totalServicoAdd"));
                                }
                                else
                                {
                                    orc.totalVeiculosMensal = Convert.ToDecimal(Funcoes.DbNull(reader, "VeiculosMensal")) + Convert.ToDecimal(Funcoes.DbNull(reader, "totalServicoAdd"));
                                }
                                // Recurring total is extra services plus monitoring plus comodato,
                                // e.g. 20 + 100 + 15 = 135.
                                orc.totalRecorrentes = Convert.ToDecimal(Funcoes.DbNull(reader, "totalServicoAdd")) + Convert.ToDecimal(Funcoes.DbNull(reader, "ValorMonitoramento"));
                                orc.totalRecorrentes += orc.valorComodato;
                                // The quote total covers only products and services; the recurring
                                // and vehicle amounts are kept apart.
                                orc.totalOrcamentos = orc.totalServicos + orc.totalProdutos;
                                orc.tipo = "Orçamento";
                                orc.aceDigitalCodigo = Convert.ToInt32(Funcoes.DbNull(reader, "Ace_Codigo"));
                                string aceStatus = Convert.ToString(Funcoes.DbNull(reader, "Ace_Status"));
                                // A, C, F and N map to their labels; any other code, including a
                                // quote with no acceptance row, becomes Sem Aceite.
                                orc.aceDigitalStatus = (aceStatus == "A" ? "Aberto" : (aceStatus == "C" ? "Cancelado" : (aceStatus == "F" ? "Fechado" : (aceStatus == "N" ? "Negado" : "Sem Aceite"))));
                                // V becomes Venda and L becomes Locação; every other value,
                                // including an empty one, is shown as Rastreamento.
                                if (orc.modalidade.Equals("V"))
                                {
                                    orc.modalidade = "Venda";
                                }
                                else if (orc.modalidade.Equals("L"))
                                {
                                    orc.modalidade = "Locação";
                                }
                                else
                                {
                                    orc.modalidade = "Rastreamento";
                                }
                                // E and F both map to fechado, L and P to liberado; A and any
                                // unlisted code fall back to ativo.
                                switch (orc.status)
                                {
                                    case "A":
                                        orc.status = "ativo";
                                        break;
                                    case "C":
                                        orc.status = "cancelado";
                                        break;
                                    case "E":
                                    case "F":
                                        orc.status = "fechado";
                                        break;
                                    case "L":
                                    case "P":
                                        orc.status = "liberado";
                                        break;
                                    default:
                                        orc.status = "ativo";
                                        break;
                                }
                                lstTimelineProspect.Add(orc);
                            }
                        }
                    }

                    // Every row added so far has tipo set, so Equals is never called on null here.
                    // Only quote rows contribute: planilhas 12 and 15 give "12,15".
                    if (lstTimelineProspect.Any(t => t.tipo.Equals("Orçamento")))
                    {
                        var planilhasOrcamentos = String.Join(",", lstTimelineProspect.Where(orcamento => orcamento.tipo.Equals("Orçamento")).Select(orcamento =>  orcamento.planilha));
                        // The history query reuses the connection that is still open, and its rows
                        // are appended after all quotes.
                        lstTimelineProspect.AddRange(obterHistoricoAlteracaoValores(con, planilhasOrcamentos));
                    }

                    using (SqlCommand comm = new SqlCommand())
                    {
                        // Credit consultations are filtered by prospect and by the unit derived
                        // from the company, not by the company itself.
                        comm.CommandText = @"SELECT CodCliente,Consulta,Documento,TipoConsulta,ComRestrição 
                                                FROM ConsultasSPC 
                                                WHERE CodProspect=@codProspect AND Unidade = @CodUnidade";
                        comm.Parameters.Add("@CodProspect", SqlDbType.Int).Value = codProspect;
                        comm.Parameters.Add("@CodUnidade", SqlDbType.Int).Value = Funcoes.RetornaCodUnidade(codEmpresa);
                        comm.Connection = con;
                        using (SqlDataReader reader = comm.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                TimelineProspect spc = new TimelineProspect();
                                spc.data = Convert.ToDateTime(reader["Consulta"]);
                                spc.documento = Convert.ToString(reader["Documento"]);
                                spc.tipoConsulta = Convert.ToString(reader["TipoConsulta"]);
                                // ComRestrição 0 gives the no-restriction text and status ativo;
                                // any non-zero value gives the restriction text and status
                                // fechado.
                                spc.restricao = Convert.ToInt32(reader["ComRestrição"]) == 0 ? "Sem restrição" : "* Documento com restrições";
                                spc.tipo = "Consulta Serasa";
                                spc.status = Convert.ToInt32(reader["ComRestrição"]) == 0 ? "ativo" : "fechado";
                                lstTimelineProspect.Add(spc);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Callers get a plain Exception whose message is the original message and source
                // joined by a hyphen; the original type and stack trace are not carried over.
                throw new Exception(ex.Message + "-" + ex.Source);
            }
            return lstTimelineProspect;
        }

        /// <summary>
        /// Expects an open connection owned by the caller and leaves it open. planilhaOrcamentos is
        /// the comma-separated list of quote planilha numbers built by retornaDadosTimeline.
        /// </summary>
        private List<TimelineProspect> obterHistoricoAlteracaoValores(SqlConnection con, string planilhaOrcamentos)
        {
            try
            {
                var result = new List<TimelineProspect>();

                using (var comm = new SqlCommand())
                {
                    var filtroPlanilhas = string.Empty;
                    // With an empty string no WHERE is added, and every OrçamentosValores row
                    // joined to a quote comes back. The only caller invokes this only when at
                    // least one quote was loaded.
                    if (!string.IsNullOrEmpty(planilhaOrcamentos))
                    {
                        var nomesParametros = new List<string>();
                        foreach (var planilhaOrcamento in planilhaOrcamentos.Split(','))
                        {
                            // Each value gets its own numbered parameter, so "12,15" becomes WHERE
                            // Orçamento IN(@planilha0,@planilha1). A piece that is not an integer
                            // makes Convert.ToInt32 throw, and the catch below rewraps it.
                            var nomeParametro = "@planilha" + nomesParametros.Count;
                            comm.Parameters.Add(nomeParametro, SqlDbType.Int).Value = Convert.ToInt32(planilhaOrcamento);
                            nomesParametros.Add(nomeParametro);
                        }
                        filtroPlanilhas = string.Format("WHERE Orçamento IN({0})", string.Join(",", nomesParametros));
                    }
                    // String.Format inserts only the filter made of parameter names; the planilha
                    // values themselves stay in parameters. Rows come back in CodInterno order,
                    // not by date.
                    comm.CommandText = String.Format(@"SELECT
	                                        ov.Data,
	                                        ov.ValorMonitoramento,
	                                        ov.TotalProdutos,
	                                        ov.TotalServiços,
	                                        ov.PDesconto,
	                                        ov.Desconto,
	                                        ov.Usuário,
	                                        o.NumOrçamento
                                        FROM OrçamentosValores ov
                                        INNER JOIN Orçamentos o ON o.Planílha = ov.Orçamento
                                        {0}
                                        ORDER BY ov.CodInterno", filtroPlanilhas);
                    comm.Connection = con;
                    using (SqlDataReader reader = comm.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            TimelineProspect alteracaoValores = new TimelineProspect();
                            alteracaoValores.tipo = "Histórico Alteração";
                            // Each history row is a snapshot of a quote's values at the time it
                            // was saved.
                            alteracaoValores.data = Convert.ToDateTime(Funcoes.DbNull(reader, "Data"));
                            alteracaoValores.totalRecorrentes = Convert.ToDecimal(Funcoes.DbNull(reader, "ValorMonitoramento"));
                            alteracaoValores.totalProdutos = Convert.ToDecimal(Funcoes.DbNull(reader, "TotalProdutos"));
                            alteracaoValores.totalServicos = Convert.ToDecimal(Funcoes.DbNull(reader, "TotalServiços"));
                            // The discount percentage is rounded to two decimals, e.g. 7.456
                            // becomes 7.46.
                            alteracaoValores.porcentagemDesconto = Math.Round(Convert.ToDecimal(Funcoes.DbNull(reader, "PDesconto")), 2);
                            alteracaoValores.valorDesconto = Convert.ToDecimal(Funcoes.DbNull(reader, "Desconto"));
                            alteracaoValores.usuario = Convert.ToString(Funcoes.DbNull(reader, "Usuário"));
                            // The quote number is the only link from a history row back to its
                            // quote, because planilha is not set on these rows.
                            alteracaoValores.numOrcamento = Convert.ToInt32(Funcoes.DbNull(reader, "NumOrçamento"));
                            result.Add(alteracaoValores);
                        }
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                // Wraps failures the same way as retornaDadosTimeline, but joins message and
                // source with " - ". When called from there, this exception is wrapped a second
                // time.
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }
    }
}
