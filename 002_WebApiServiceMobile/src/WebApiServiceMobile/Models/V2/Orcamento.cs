using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.V2;
using WebApiServiceMobile.Services.V2;

namespace WebApiServiceMobile.Models.V2
{
    public partial class Orcamento
    {
        public int codInterno;
        public int numOrcamento;
        public int codCliente;
        public int codProspect;
        public int codContato;
        public bool clienteNovo;
        public int aceDigitalCodigo;
        public string aceDigitalStatus;
        public string aceDigitalPdf;
        public string aceDigitalEmail;
        public string aceDigitalTipo;
        public int aceDigitalAtdCodigo;
        public string mensagemEmail;
        public string usuarioLogado;
        public string nomeContato;
        public int codEmpresa;
        public int codUnidade;
        public DateTime emissao;
        public string clienteNome;
        public int codVendedor;
        public int gecom;
        public string gecomNome;
        public string usuario;
        public int formaPagamento;
        public string formaPagamentoDescreve;
        public decimal limiteDescontoProduto;
        public decimal limiteDescontoServico;
        public int condicaoPagamento;
        public int preOrcamento;
        public string preOrcamentoDescreve;
        public string observacoes;
        public string status;
        public decimal pDesconto;
        public decimal desconto;
        public decimal valorMonitoramento;
        public decimal totalProdutos;
        public decimal totalLiquidoProdutos;
        public decimal totalOrcamentos;
        public decimal totalServicos;
        public decimal totalLiquidoServicos;
        public decimal totalRecorrentes;
        public double valorEntrada;
        public int planilha;
        public char modalidade;
        public decimal valorComodato;
        public decimal pDescontoServ;
        public decimal descontoServ;
        public decimal latitudeVendedor;
        public decimal longitudeVendedor;
        public decimal precisaoVendedor;
        public List<OrcamentosProdutos> produtos;
        public List<OrcamentoServicos> servicos;
        public List<ServicosAdicionais> servicosAdicionais;
        public List<FormaPagamento.CondicoesPagamento> condicoesPagamento;
        public List<Veiculo> veiculos;

        public string CGCCPF;
        public string fantasia;
        public string inscricao;
        public string inscricaoMunicipal;
        public string endereco;
        public string complEndereco;
        public string numCasa;
        public string bairro;
        public string cidade;
        public string estado;
        public string telefone;
        public string fax;
        public string celular;
        public string cep;
        public string email;
        public string encodeAssinatura;
        public string orgaoEmissorRG;
        public DateTime dataEmissaoRG;
        public DateTime nascimento;
        public string estadoCivil;
        public string naturalidade;
        public string genero;
        public string pai;
        public string mae;
        public string estadoNaturalidade;
        public int mesesRetornoLocacao;

        // Campos alternativos de cadastro do Cliente
        public string cobEndereco;
        public string cobNumCasa;
        public string cobComplEndereco;
        public string cobBairro;
        public string cobCidade;
        public string cobEstado;
        public string cobCEP;
        public string cobFone;
        public string cobEmail;

        // Campos de cadastro para Notas Fiscais
        public string nfEndereco;
        public string nfNumCasa;
        public string nfComplEndereco;
        public string nfBairro;
        public string nfCidade;
        public string nfEstado;
        public string nfCEP;
        public string nfEmail;
        public bool nfEmiteVenda;
        public bool nfEmiteMonitoramento;

        // Dados do representante
        public string representante;
        public string repRG;
        public string repCPF;
        public string repEndereco;
        public string repNumCasa;
        public string repBairro;
        public string repCidade;
        public string repEstado;
        public string repCEP;

        // Dados para comunicação entre a Central de Monitoramento e o Cliente
        public bool comuFone;
        public string comuFoneHoraTeste;
        public bool comuRadio;
        public int comuTesteRadio;
        public bool comuGPRS;
        public bool comuInternet;
        public string comuTipoInternet;
        public string comuArea;

        // Dados de pagamento
        public string comuFormaPagto;
        public string cardNum1;
        public string cardNum2;
        public string cardNum3;
        public string cardNum4;
        public string cardNome;
        public string cardValidade;
        public string cardCCV;
        public DateTime validade;
        public int codTabelaPrecos;
        public string nomeTabelaPrecos;
        public string titulo;
        public int tipoServico;
        public string descreveTipoServico;
        public decimal veiculosQuantidade;
        public decimal veiculosMensal;
        public decimal veiculosComodato;
        public decimal veiculosSeguro;
        public decimal veiculosAssistencia;
        public int diaVencimento;

        public Cliente cliente;
        public string contatoJuridica1;
        public DateTime fechamento;
        public decimal totalRastreamento;
        public bool faturarVendaDireta;
        public bool condicaoFixado;
        public int numParcelas;
        public bool vencimentoPorMes;
        public int vencimentoEmDias;

        /// <summary>
        /// Extensions holds search patterns with wildcards for listing files, while
        /// ExtensaoModelosOrc holds bare extensions for comparing against a file's extension.
        /// </summary>
        public static string[] Extensions { get { return new string[] { "*.docx", "*.odt", "*.doc"}; } }
        public static string[] ExtensaoModelosOrc { get { return new string[] { ".docx", ".odt", ".doc" }; }}

        public List<ServicosAdicionais> ListaServicosAdicionais(int codUnidade)
        {
            try
            {
                List<ServicosAdicionais> listaServicosAdicionais = new List<ServicosAdicionais>();

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString()))
                {
                    conn.Open();
                    using (SqlCommand cmdSel = new SqlCommand())
                    {
                        cmdSel.CommandText = "SELECT sa.*, sp.codInterno AS codPlanoSeguradora, sp.Descrição as descricaoPlano, sp.valor as valorPlano, sp.Seguradora as codSeguradora, sp.ProdutoSeguradora, " +
                                            "sp.PlanoProduto, sp.Ativo as planoAtivo, sp.Unidade as unidadePlano, sp.SeguroLimiteIdade, sp.SeguroLimiteAnoVeículo," +
                                            "(SELECT TOP 1 ValorMínimo FROM ServiçosAdicionaisMínimo WHERE CodServiço = sa.CodInterno AND Unidade = @codUnidade) AS valorMinimo " +
                                            "FROM ServiçosAdicionais sa " +
                                            "LEFT JOIN SeguradorasPlanos sp ON (sa.CodPlanoSeguradora = sp.CodInterno AND sp.Unidade = @codUnidade) " +
                                            "WHERE ISNULL(Inativo, 0) = 0 " +
                                            "ORDER BY sa.Descrição";
                        cmdSel.Parameters.AddWithValue("@codUnidade", codUnidade);

                        cmdSel.Connection = conn;
                        using (SqlDataReader dtrSel = cmdSel.ExecuteReader())
                        {

                            while (dtrSel.Read())
                            {
                                ServicosAdicionais servicosAdd = new ServicosAdicionais();
                                servicosAdd.codServico = Convert.ToInt32(dtrSel["CodInterno"]);
                                servicosAdd.quantidade = 1;
                                servicosAdd.descreve = dtrSel["Descrição"].ToString().Trim().ToUpper();
                                // The starting value of each service is its minimum for the unit,
                                // and quantity always starts at 1.
                                servicosAdd.valor = Convert.ToDecimal(Funcoes.DbNull(dtrSel, "valorMinimo"));
                                servicosAdd.valorMinimo = Convert.ToDecimal(Funcoes.DbNull(dtrSel, "valorMinimo"));

                                ServicosAdicionais.SeguradoraPlano seguradoraPlano = new ServicosAdicionais.SeguradoraPlano();
                                seguradoraPlano.codInterno = Convert.ToInt32(Funcoes.DbNull(dtrSel, "codPlanoSeguradora"));
                                seguradoraPlano.descricao = Convert.ToString(Funcoes.DbNull(dtrSel, "descricaoPlano"));
                                seguradoraPlano.valor = Convert.ToDecimal(Funcoes.DbNull(dtrSel, "valorPlano"));
                                seguradoraPlano.codSeguradora = Convert.ToInt32(Funcoes.DbNull(dtrSel, "codSeguradora"));
                                seguradoraPlano.produtoSeguradora = Convert.ToString(Funcoes.DbNull(dtrSel, "ProdutoSeguradora"));
                                seguradoraPlano.planoProduto = Convert.ToString(Funcoes.DbNull(dtrSel, "PlanoProduto"));
                                seguradoraPlano.ativo = Convert.ToBoolean(Funcoes.DbNull(dtrSel, "planoAtivo"));
                                seguradoraPlano.unidade = Convert.ToInt32(Funcoes.DbNull(dtrSel, "unidadePlano"));
                                seguradoraPlano.seguroLimiteIdade = Convert.ToInt32(Funcoes.DbNull(dtrSel, "SeguroLimiteIdade"));
                                seguradoraPlano.seguroLimiteAnoVeiculo = Convert.ToInt32(Funcoes.DbNull(dtrSel, "SeguroLimiteAnoVeículo"));

                                servicosAdd.seguradoraPlano = seguradoraPlano;

                                listaServicosAdicionais.Add(servicosAdd);
                            }
                        }
                    }
                }

                return listaServicosAdicionais;
            }
            catch (Exception ex)
            {
                // The error is logged, then thrown again as a plain Exception with only the
                // message and source, so the original type and stack trace are lost to callers.
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message + "-" + ex.Source);
            }
        }

        private static string ConsultaOrcamentoSQL
        {
            get
            {
                // The text holds two placeholders, @ORDER inside ROW_NUMBER and @AND after "WHERE
                // 0=0", that callers must replace before running; the leading 0=0 lets every added
                // filter start with AND, and an empty @AND leaves a valid query.
                string sql = @"
                        WITH aceite AS ( SELECT 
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
                        SELECT TOP 20 * 
                        FROM (
                            SELECT  
                                CodInterno, 
                                NumOrçamento, 
                                Cliente, 
                                Empresa, 
                                Emissão, 
                                ClienteNome, 
                                CGCCPF, 
                                Orçamentos.Usuário, 
                                Validade, 
                                Orçamentos.Status, 
                                Orçamentos.Email, 
                                TipoServiço, 
                                FormaPagto, 
                                valorComodato, 
                                Gecom, 
                                CodTabela,
                                PDesconto, 
                                Desconto, 
                                ValorMonitoramento, 
                                TotalProdutos, 
                                TotalServiços, 
                                Modalidade, 
                                ISNULL(Orçamentos.Prospect, p.codProspect) AS Prospect, 
                                Orçamentos.CodContato,
                                Titulo, 
                                Orçamentos.Planílha, 
                                pc.Nome AS nomeContato, 
                                vvo.veiculoMensalDetalhaVeiculo,  
                                ((ISNULL(VeículosAssistência, 0) + ISNULL(VeiculosMensal, 0) + ISNULL(VeículosComodato, 0) + ISNULL(VeículosSeguro, 0)) * ISNULL(VeiculosQuantidade, 0)) AS  VeiculoMensal,
                                PréOrçamento,
                                (
                                    SELECT SUM(Total) 
                                    FROM OrçamentoServiços 
                                    WHERE Planílha = Orçamentos.Planílha
                                ) AS totalServicoUnitario, 
                                (
                                    SELECT SUM(ValorServiço) 
                                    FROM OrçamentosServiçosAdicionais 
                                    WHERE Planílha = Orçamentos.Planílha
                                ) AS totalServicoMensal,
                                Orçamentos.ClienteNovo, 
                                ad.Ace_Codigo, 
                                ad.Ace_Status, 
                                ad.Ace_Pdf, 
                                ad.Ace_Email,
                                ad.Ace_Tipo,
                                ad.Adt_Codigo,
                                ROW_NUMBER() OVER (ORDER BY @ORDER) AS r_n_n
                            FROM Orçamentos 
	                        LEFT JOIN Prospects p ON (p.CodProspect = @codProspect)
                            LEFT JOIN ProspectsContatos pc ON (pc.CodContato = Orçamentos.codContato)
                            LEFT JOIN aceite uad ON (uad.Orc_Codigo = Orçamentos.codInterno)
	                        LEFT JOIN AceiteDigital ad ON (ad.Ace_Codigo = uad.Ace_Codigo)
                            LEFT JOIN ValorVeiculosOrcamemto vvo ON vvo.Planílha = Orçamentos.Planílha
                            WHERE 0=0 @AND 
                        ) AS xx
                        WHERE r_n_n >= (@paginacao + 1)";

                return sql;
            }
        }

        public static async Task<Orcamento> DuplicaOrcamentoVencido(OrcamentosGeral orcamentoGeral, bool enviaEmail, bool vencido)
        {
            // The source quote is loaded by number and company, and those fields are then
            // overwritten from orcamentoGeral before saving.
            Orcamento orcamentoDuplicado = new Orcamento().BuscarOrcamento(orcamentoGeral.numOrcamento, orcamentoGeral.codEmpresa);

            //Alterando dados do orçamento para o novo
            orcamentoDuplicado.codInterno = 0;
            // The copy always starts as status "A", whatever the status of the source quote.
            orcamentoDuplicado.status = "A";
            orcamentoDuplicado.codCliente = orcamentoGeral.codCliente;
            orcamentoDuplicado.codProspect = orcamentoGeral.codProspect;
            orcamentoDuplicado.codEmpresa = orcamentoGeral.codEmpresa;
            orcamentoDuplicado.codVendedor = orcamentoGeral.codVendedor;
            orcamentoDuplicado.clienteNome = orcamentoGeral.clienteNome;
            orcamentoDuplicado.usuario = orcamentoGeral.usuario;
            if(orcamentoDuplicado.modalidade == 'R' && orcamentoDuplicado.totalRecorrentes != orcamentoGeral.totalRecorrente)
            {
                // For recurring quotes ('R') whose stored recurring total differs from the
                // caller's, the field is set to the difference between the two, not to the
                // caller's value; for example, 150 stored and 200 given leaves 50.
                orcamentoDuplicado.totalRecorrentes = (orcamentoGeral.totalRecorrente - orcamentoDuplicado.totalRecorrentes);
            }

            // Prices are only recalculated for expired quotes: with a price table, they are taken
            // from it; without one (code 0), default prices are applied. Otherwise the copy keeps
            // the original prices.
            if (vencido)
            {
                if (orcamentoDuplicado.codTabelaPrecos != 0)
                {
                    orcamentoDuplicado.AtualizarPrecos(orcamentoDuplicado.codEmpresa);
                }
                else
                {
                    orcamentoDuplicado.AtribuirPrecoPadrao();
                }
            }

            //Gravar o orçamento duplicado
            return await new Orcamento().GravaOrcamento(orcamentoDuplicado, enviaEmail, orcamentoDuplicado.codUnidade);
        }

        /// <summary>
        /// This sets any status given, not only a reopening one, and returns true even when no row
        /// matches codInterno.
        /// </summary>
        public bool ReabrirOrcamento(int codInterno, string status)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString()))
                {
                    conn.Open();
                    using (SqlCommand cmdSel = new SqlCommand())
                    {
                        cmdSel.CommandText = "UPDATE Orçamentos SET status = @status WHERE CodInterno = @codInterno";

                        cmdSel.Parameters.Add("@status", System.Data.SqlDbType.NVarChar).Value = status;
                        cmdSel.Parameters.Add("@codInterno", System.Data.SqlDbType.Int).Value = codInterno;

                        cmdSel.Connection = conn;
                        cmdSel.ExecuteNonQuery();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Reading and writing are separate steps with no transaction, so two calls at the same
        /// time can lose one of the events.
        /// </summary>
        public bool GravaLogEventoOrcamento(string mensagemEvento, Orcamento orcamento)
        {
            try
            {
                // Events are stored as one text column, and each new line is appended to what is
                // already there, separated by "\n" only when the column already holds something.
                string eventoOrcamento = Convert.ToString(Funcoes.Pesquisa("EventosOrçamento", "Orçamentos", "CodInterno=" + orcamento.codInterno, false));
                if (eventoOrcamento != "")
                {
                    eventoOrcamento += "\n";
                }
                // The format uses "hh", a 12-hour clock with no AM/PM marker, so 09:00 and 21:00
                // are written the same way.
                eventoOrcamento += "<" + orcamento.usuario + " " + string.Format("{0:dd/MM/yyyy hh:mm:ss}", DateTime.Now) + "> " + mensagemEvento;

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString()))
                {
                    conn.Open();
                    using (SqlCommand cmdSel = new SqlCommand())
                    {
                        cmdSel.CommandText = "UPDATE Orçamentos SET EventosOrçamento = @Evento WHERE CodInterno = @codInterno";

                        cmdSel.Parameters.Add("@Evento", System.Data.SqlDbType.NVarChar).Value = eventoOrcamento;
                        cmdSel.Parameters.Add("@codInterno", System.Data.SqlDbType.Int).Value = orcamento.codInterno;

                        cmdSel.Connection = conn;
                        cmdSel.ExecuteNonQuery();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        public List<OrcamentoServicos> BuscaServico(string filtroServ, int unidade, int paginacao, int tabelaPreco = 0)
        {
            try
            {
                List<OrcamentoServicos> listaServicos = new List<OrcamentoServicos>();
                string where = "";
                int codServico = 0;

                // A filter that parses as an integer is treated as a service code and matches
                // exactly; any other text, including an empty one, is matched as a substring of
                // the description, ignoring case and accents.
                try//Tenta converter a string para inteiro antes de passar no parametro, caso não consiga ele busca pelo texto
                {
                    codServico = int.Parse(filtroServ);
                    where = " s.CodServiço = @codServico And (s.Unidade= @codUnidade Or s.Unidade=0) ";
                }
                catch
                {
                    where = " s.Descrição Collate Latin1_General_CI_AI Like @filtroServico And (s.Unidade= @codUnidade Or s.Unidade=0) ";
                }
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString()))
                {
                    conn.Open();
                    using (SqlCommand cmdSel = new SqlCommand())
                    {
                        cmdSel.CommandText = @"
                            SELECT TOP 20 * 
                            FROM (
                                SELECT 
                                    s.CodServiço, 
                                    s.Descrição, 
                                    s.AlteraDescrição, 
                                    s.CobraLocado, 
                                    s.SomaPontos, 
                                    s.Custo, 
                                    CASE ISNULL(servTab.TipoIndice,'')
		                                WHEN '' THEN s.Unitário
		                                WHEN 'P' THEN ISNULL(s.Unitário, 0) + (ISNULL(s.Unitário, 0) * ISNULL(servTab.ValorIndice, 0) / 100) 
		                                ELSE ISNULL(s.Unitário, 0) + ISNULL(servTab.ValorIndice, 0)
	                                END AS Unitário, 
                                    s.GrupoOrçamento,
                                    ROW_NUMBER() OVER (ORDER BY s.Descrição) AS r_n_n
                                FROM Serviços s
                                LEFT JOIN ProdutosTabelasItens servTab ON (s.CodServiço = servTab.CodProduto AND servTab.TipoItem = 'S' AND servTab.CodTabela = @tabelaPreco)
                                WHERE " + where + @" 
                                    AND ISNULL(Inativo,0)=0
                            ) AS xx
                            WHERE r_n_n >= (@paginacao + 1)";

                        // Every parameter is always added, even the one the chosen WHERE clause
                        // does not reference, so both branches share one command.
                        cmdSel.Parameters.Add("@filtroServico", System.Data.SqlDbType.NVarChar).Value = "%" + filtroServ.Trim() + "%";
                        cmdSel.Parameters.Add("@codServico", System.Data.SqlDbType.Int).Value = codServico;
                        cmdSel.Parameters.Add("@codUnidade", System.Data.SqlDbType.Int).Value = unidade;
                        cmdSel.Parameters.Add("@tabelaPreco", System.Data.SqlDbType.Int).Value = tabelaPreco;
                        cmdSel.Parameters.Add("@paginacao", System.Data.SqlDbType.Int).Value = paginacao;

                        cmdSel.Connection = conn;
                        using (SqlDataReader dtrSel = cmdSel.ExecuteReader())
                        {
                            while (dtrSel.Read())
                            {
                                OrcamentoServicos orcamentoServicos = new OrcamentoServicos();
                                orcamentoServicos.codServico = Convert.ToInt32(Funcoes.DbNull(dtrSel, "CodServiço"));
                                orcamentoServicos.descricao = Convert.ToString(Funcoes.DbNull(dtrSel, "Descrição"));
                                orcamentoServicos.forcaCobraLocado = Convert.ToBoolean(Funcoes.DbNull(dtrSel, "CobraLocado"));
                                // cobraLocado always starts true, while the database flag goes
                                // into forcaCobraLocado.
                                orcamentoServicos.cobraLocado = true;
                                orcamentoServicos.alteraDescricao = Convert.ToBoolean(Funcoes.DbNull(dtrSel, "AlteraDescrição"));
                                orcamentoServicos.somaPontos = Convert.ToBoolean(Funcoes.DbNull(dtrSel, "SomaPontos"));
                                orcamentoServicos.custo = Convert.ToDecimal(Funcoes.DbNull(dtrSel, "Custo"));
                                orcamentoServicos.unitario = Convert.ToDecimal(Funcoes.DbNull(dtrSel, "Unitário"));
                                orcamentoServicos.grupoOrcamento = Convert.ToString(Funcoes.DbNull(dtrSel, "GrupoOrçamento"));
                                // The selling price and the original price both start at the unit
                                // price after the table index is applied.
                                orcamentoServicos.precoVenda = orcamentoServicos.unitario;
                                orcamentoServicos.precoOriginal = orcamentoServicos.unitario;

                                listaServicos.Add(orcamentoServicos);
                            }
                        }
                    }
                }
                return listaServicos;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Nothing is written when the prospect has no open quotes or when
        /// GerarInformacoesAtualizar returns an empty SET clause.
        /// </summary>
        public static void AtualizaDadosOrcamento(dynamic itensAtualizar, Prospect prospect)
        {
            List<int> orcamentos = RetornaOrcamentosAbertos(prospect.codProspect);
            if (orcamentos.Count > 0)
            {
                string sqlAtualizar = GerarInformacoesAtualizar(itensAtualizar);
                if (string.IsNullOrEmpty(sqlAtualizar))
                {
                    return;
                }

                AtualizarInfomacoesOrcamento(orcamentos, prospect, sqlAtualizar);
            }
        }

        private static void AtualizarInfomacoesOrcamento(List<int> orcamentos, Prospect prospect, string sqlAtualizar)
        {
            try
            {
                using (SqlConnection conn = new System.Data.SqlClient.SqlConnection(Funcoes.ConnString()))
                {
                    conn.Open();
                    using (SqlCommand cmdAtualiza = new SqlCommand())
                    {
                        // The SET text comes from GerarInformacoesAtualizar and may refer only to
                        // the parameters added below; the id list is built from integers, so it
                        // holds only digits and commas.
                        cmdAtualiza.CommandText = string.Format(@"UPDATE
                                                Orçamentos
                                            SET
                                                {0}
                                            WHERE CodInterno IN({1})
                                            ", sqlAtualizar, string.Join(",", orcamentos));

                        // All ten parameters are always bound, whichever of them the SET clause
                        // actually uses.
                        cmdAtualiza.Parameters.Add("@cpf", System.Data.SqlDbType.NVarChar).Value = prospect.cpf;
                        cmdAtualiza.Parameters.Add("@email", System.Data.SqlDbType.NVarChar).Value = prospect.emailUrl;
                        cmdAtualiza.Parameters.Add("@telefone", System.Data.SqlDbType.NVarChar).Value = prospect.fone;
                        cmdAtualiza.Parameters.Add("@endereco", System.Data.SqlDbType.NVarChar).Value = prospect.endereco;
                        cmdAtualiza.Parameters.Add("@numero", System.Data.SqlDbType.NVarChar).Value = prospect.numeroEndereco;
                        cmdAtualiza.Parameters.Add("@bairro", System.Data.SqlDbType.NVarChar).Value = prospect.bairro;
                        cmdAtualiza.Parameters.Add("@cidade", System.Data.SqlDbType.NVarChar).Value = prospect.cidade;
                        cmdAtualiza.Parameters.Add("@cep", System.Data.SqlDbType.NVarChar).Value = prospect.cep;
                        cmdAtualiza.Parameters.Add("@uf", System.Data.SqlDbType.NVarChar).Value = prospect.estado;
                        cmdAtualiza.Parameters.Add("@nome", System.Data.SqlDbType.NVarChar).Value = prospect.nome;
                        
                        cmdAtualiza.Connection = conn;
                        cmdAtualiza.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Every open quote of the prospect is cancelled with status 'C' and a fixed cancellation
        /// note; when it has none, no connection is opened.
        /// </summary>
        public static void InativarOrcamentosAbertos(int codProspect)
        {
            List<int> orcamentos = RetornaOrcamentosAbertos(codProspect);
            if (orcamentos.Count.Equals(0))
            {
                return;
            }

            try
            {
                using (SqlConnection conn = new System.Data.SqlClient.SqlConnection(Funcoes.ConnString()))
                {
                    conn.Open();
                    using (SqlCommand cmdAtualiza = new SqlCommand())
                    {
                        cmdAtualiza.Connection = conn;
                        cmdAtualiza.CommandText = string.Format(@"UPDATE Orçamentos 
	                                            SET Status = 'C', ObsCancelamentos = 'Desativação Prospect'
                                            FROM Orçamentos
	                                            WHERE CodInterno IN ({0})", string.Join(",", orcamentos));
                        cmdAtualiza.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        public Orcamento() { }
    }
}
