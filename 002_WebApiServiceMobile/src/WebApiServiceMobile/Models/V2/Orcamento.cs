/*
 * Loads, saves, prices, prints and closes sales quotes (Orçamentos) in SQL Server through ADO.NET.
 * One partial Orcamento object holds the quote header in public fields, and its products,
 * services, additional services, vehicles and payment conditions in lists tied to a worksheet
 * number (planilha). BuscarOrcamento reads a quote by number into a new object: the Popular
 * helpers fill the item lists, then CalcularTotais sets the totals that the PDF builder and the
 * mail sender use. GravaOrcamento writes the header and every child table in one transaction,
 * deleting and reinserting the rows of the worksheet, and returns the quote as reloaded;
 * DuplicaOrcamentoVencido and AtualizaModeloOrcamento prepare an object and pass it to
 * GravaOrcamento. CriarOrcamentoPDF lays the quote out with iTextSharp, EnviaOrcamento mails the
 * PDF, and FechaOrcamento, DesativarOrcamento and ReabrirOrcamento change the status. Most
 * database methods log a failure through LogHandler and then rethrow it.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.V2;
using System.Net.Http;
using System.ServiceModel;
using System.Security.Cryptography;
using Dapper;
using RestSharp;
using System.Data;
using GeradorRelatorios;
using ICSharpCode.SharpZipLib.Zip;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Newtonsoft.Json;
using QRCoder;
using System.Net;
using System.Web;
using System.Web.Http;
using WebApiServiceMobile.Exceptions;
using static WebApiServiceMobile.Models.V2.Unidade;
using System.Globalization;
using System.IO;
using WebApiServiceMobile.Services;
using System.Net.NetworkInformation;
using Microsoft.VisualBasic;
using WebApiServiceMobile.Controllers;
using WebApiServiceMobile.Models.Util;

namespace WebApiServiceMobile.Models.V2
{
    public partial class Orcamento
    {
        /// <summary>
        /// Database key of the quote row (CodInterno). Zero means the quote has not been inserted:
        /// GravaOrcamento then takes the Insert path and draws a new worksheet and number. The
        /// insert does not write the new key back into the object, so after a save the object still
        /// holds zero, and GravaOrcamento uses that to tell a new quote from an edit when it
        /// records the seller's position.
        /// </summary>
        public int codInterno;
        /// <summary>
        /// Quote number shown to users. BuscarOrcamento finds a quote by this number within the
        /// company's conciliated group. While the number is zero, GravaOrcamento fills the address
        /// from the client or prospect, and AtualizaModeloOrcamento loads the template's items.
        /// </summary>
        public int numOrcamento;
        public int codCliente;
        public int codProspect;
        public int codContato;
        /// <summary>
        /// True only when the stored ClienteNovo column is 1. When it is false,
        /// AtribuiValorMonitoramento sets valorMonitoramento to zero. ValidaClienteNovo computes
        /// the value that FechaOrcamento writes back.
        /// </summary>
        public bool clienteNovo;
        /// <summary>
        /// Data of the latest digital acceptance, meaning the highest Ace_Codigo for this quote, as
        /// read by BuscarOrcamento. DesativarOrcamento cancels the acceptance inside its own
        /// transaction when this code or aceDigitalAtdCodigo is nonzero, using aceDigitalTipo as
        /// the acceptance type.
        /// </summary>
        public int aceDigitalCodigo;
        /// <summary>
        /// Holds a display word, not the stored letter: A, C, F and N become Aberto, Cancelado,
        /// Fechado and Negado. Any other value, including a quote with no acceptance row, becomes
        /// Sem Aceite.
        /// </summary>
        public string aceDigitalStatus;
        public string aceDigitalPdf;
        public string aceDigitalEmail;
        public string aceDigitalTipo;
        public int aceDigitalAtdCodigo;
        public string mensagemEmail;
        /// <summary>
        /// Login that acts on the quote. DesativarOrcamento checks this login's ExcluiOrçamento
        /// permission in Senhas, and EnviaOrcamento passes it as the sender. The usuario field, by
        /// contrast, is the owner stored in the Usuário column; it is used for e-mail copies and
        /// event lines.
        /// </summary>
        public string usuarioLogado;
        public string nomeContato;
        public int codEmpresa;
        public int codUnidade;
        public DateTime emissao;
        public string clienteNome;
        public int codVendedor;
        /// <summary>
        /// Client code stored in the Gecom column. BuscarOrcamento looks up gecomNome in Clientes
        /// only when this code is nonzero; otherwise the name is left empty.
        /// </summary>
        public int gecom;
        public string gecomNome;
        public string usuario;
        /// <summary>
        /// Payment form code (FormaPagto). When the quote has neither a list of conditions nor a
        /// single condition, CriarOrcamentoPDF prints every active condition of this form.
        /// </summary>
        public int formaPagamento;
        public string formaPagamentoDescreve;
        /// <summary>
        /// Discount limits read from the quote's payment form, LimiteDesconto for products and
        /// LimiteDescontoServ for services. In this file they are only loaded by BuscarOrcamento,
        /// never applied.
        /// </summary>
        public decimal limiteDescontoProduto;
        public decimal limiteDescontoServico;
        public int condicaoPagamento;
        /// <summary>
        /// Template (PréOrçamento) the quote was built from. Zero means none, and BuscarOrcamento
        /// then shows EM BRANCO, the same text as the first entry of RetornaListaPreModelos.
        /// </summary>
        public int preOrcamento;
        public string preOrcamentoDescreve;
        public string observacoes;
        /// <summary>
        /// One-letter status. A is open, C cancelled, E and F closed, L released and P pending
        /// release, as RetornaStatusOrcamento and RetornarFiltroStatusOrcamento map them.
        /// FechaOrcamento writes P, DesativarOrcamento and InativarOrcamentosAbertos write C, and
        /// DuplicaOrcamentoVencido starts each copy at A.
        /// </summary>
        public string status;
        /// <summary>
        /// General product discount as a percentage, so 10 means 10%. CalcularTotais takes it off
        /// the net product total. CriarOrcamentoPDF adds each line's share of it to that line's
        /// desconto. GravaOrcamento stores TotalProdutos and each charged line's Líquido after
        /// applying it.
        /// </summary>
        public decimal pDesconto;
        public decimal desconto;
        /// <summary>
        /// Monthly monitoring value. AtribuiValorMonitoramento raises it to the leased-cost
        /// quotient or to the user's minimums, and sets it to zero for existing customers. For
        /// tracking quotes, GravaOrcamento ignores this field and stores totalRecorrentes minus
        /// valorComodato.
        /// </summary>
        public decimal valorMonitoramento;
        /// <summary>
        /// These totals come from the item lists through CalcularTotais, not from the Orçamentos
        /// columns. The gross sums count only charged items: those with cobraLocado, or every item
        /// when the quote is a sale ('V'). The Liquido totals subtract the summed item discounts
        /// and then the percentage.
        /// </summary>
        public decimal totalProdutos;
        public decimal totalLiquidoProdutos;
        public decimal totalOrcamentos;
        public decimal totalServicos;
        public decimal totalLiquidoServicos;
        /// <summary>
        /// Recurring monthly total. BuscarOrcamento sets it to the additional services plus the
        /// vehicle tracking value for 'R' quotes, and to the additional services plus monitoring
        /// and comodato for other quotes. For 'R' quotes, GravaOrcamento stores this value minus
        /// valorComodato as ValorMonitoramento.
        /// </summary>
        public decimal totalRecorrentes;
        /// <summary>
        /// Down payment. When it is zero, the PDF's payment rows derive the entry themselves as
        /// total / (instalments + 1).
        /// </summary>
        public double valorEntrada;
        /// <summary>
        /// Worksheet number that links the quote to its rows in OrçamentosProdutos,
        /// OrçamentoServiços, OrçamentosServiçosAdicionais, OrçamentosVeículos and
        /// OrçamentosCondições. It also names the signature image. Every child query, and the
        /// delete-and-reinsert in GravaOrcamento, is keyed on it. A new worksheet number is drawn
        /// only for a new quote.
        /// </summary>
        public int planilha;
        /// <summary>
        /// Quote type letter: 'V' is a sale, 'L' is comodato or lease, and any other letter is
        /// handled as vehicle tracking, as the PDF title shows. On a sale every item is charged. On
        /// the other types only items with cobraLocado count in the totals and the printed values.
        /// </summary>
        public char modalidade;
        public decimal valorComodato;
        public decimal pDescontoServ;
        public decimal descontoServ;
        public decimal latitudeVendedor;
        public decimal longitudeVendedor;
        public decimal precisaoVendedor;
        /// <summary>
        /// Item lists. BuscarOrcamento creates all of them before filling them. CalcularTotais,
        /// CriarOrcamentoPDF and the GravaOrcamento loops enumerate these lists without checking
        /// for null. An object built another way, including one from the empty constructor,
        /// therefore needs the lists set first; GravaOrcamento checks only condicoesPagamento for
        /// null.
        /// </summary>
        public List<OrcamentosProdutos> produtos;
        public List<OrcamentoServicos> servicos;
        public List<ServicosAdicionais> servicosAdicionais;
        public List<FormaPagamento.CondicoesPagamento> condicoesPagamento;
        public List<Veiculo> veiculos;

        /// <summary>
        /// CPF or CNPJ of the client. FechaOrcamento cleans it and applies the mask. The length
        /// after masking, 14 characters for a CPF and 18 for a CNPJ, decides whether inscricao is
        /// written as the state registration or as the RG.
        /// </summary>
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
        /// <summary>
        /// Signature image sent by the caller in encoded form. When it is not empty, FechaOrcamento
        /// passes it to GravaAssinatura under the worksheet's ORC name, the same name
        /// CriarOrcamentoPDF later looks up.
        /// </summary>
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
        /// <summary>
        /// Months written to MesesRetornoLocação. For a new quote in a unit where setting 313 is
        /// on, GravaOrcamento ignores this field and uses the unit's value instead.
        /// </summary>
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
        /// <summary>
        /// Flags written to EmiteVenda and EmiteMonitoramento when FechaOrcamento closes the quote.
        /// </summary>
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
        /// <summary>
        /// Card number in four parts. FechaOrcamento joins the parts and passes the result through
        /// Funcoes.CriptografaSenha and then Funcoes.EncryptTextP, keyed with cardValidade. The CCV
        /// goes through the same two calls. When cardNum1 is empty or null, every card column is
        /// cleared instead.
        /// </summary>
        public string cardNum1;
        public string cardNum2;
        public string cardNum3;
        public string cardNum4;
        public string cardNome;
        public string cardValidade;
        public string cardCCV;
        /// <summary>
        /// Expiry date. Every time GravaOrcamento runs, it sets this to today plus the unit's days
        /// setting (entity 41), but only the insert statement writes the value. The listing filter
        /// in RetornaCondicoesOrcamento can extend it by a further number of days, except when the
        /// year is 9999.
        /// </summary>
        public DateTime validade;
        /// <summary>
        /// Price table. Zero means the default table, shown as PADRÃO, and makes repricing go
        /// through AtribuirPrecoPadrao instead of AtualizarPrecos.
        /// </summary>
        public int codTabelaPrecos;
        public string nomeTabelaPrecos;
        public string titulo;
        public int tipoServico;
        public string descreveTipoServico;
        /// <summary>
        /// Header-level vehicle values. When the unit's vehicle-detail setting (entity 270) is on,
        /// GravaOrcamento stores these as zero and stores the quantity as the number of vehicles in
        /// the list, and the per-vehicle values are kept instead. When the setting is off, it is
        /// the other way round.
        /// </summary>
        public decimal veiculosQuantidade;
        public decimal veiculosMensal;
        public decimal veiculosComodato;
        public decimal veiculosSeguro;
        public decimal veiculosAssistencia;
        public int diaVencimento;

        /// <summary>
        /// Extra data from the client's row (ValorME, ValorNF, first billing and others).
        /// BuscarOrcamento sets it only when Clientes has a row for codCliente; otherwise it stays
        /// null.
        /// </summary>
        public Cliente cliente;
        public string contatoJuridica1;
        /// <summary>
        /// Closing date. The default DateTime value, year 1, means the quote has not been closed,
        /// and the PDF then leaves both closing cells empty. FechaOrcamento writes today's date at
        /// midnight.
        /// </summary>
        public DateTime fechamento;
        public decimal totalRastreamento;
        public bool faturarVendaDireta;
        /// <summary>
        /// Read from VencimentoPor: 2 gives true and every other value false. GravaOrcamento writes
        /// 2 for true and 1 for false, so a load followed by a save keeps the value.
        /// </summary>
        public bool condicaoFixado;
        /// <summary>
        /// A value of zero is saved as 1 instalment.
        /// </summary>
        public int numParcelas;
        /// <summary>
        /// Read from VencInt in the same 2-or-1 form. When it is true, GravaOrcamento stores
        /// VencDias as NULL; otherwise vencimentoEmDias is stored.
        /// </summary>
        public bool vencimentoPorMes;
        public int vencimentoEmDias;

        /// <summary>
        /// Glob patterns for quote template files. Each read builds a new array, so a caller that
        /// changes it changes only its own copy.
        /// </summary>
        public static string[] Extensions { get { return new string[] { "*.docx", "*.odt", "*.doc"}; } }
        /// <summary>
        /// The same extensions with a leading dot and no asterisk, the form needed to compare
        /// against a file's extension.
        /// </summary>
        public static string[] ExtensaoModelosOrc { get { return new string[] { ".docx", ".odt", ".doc" }; }}

        /// <summary>
        /// Lists every active additional service, ordered by description, with its minimum price
        /// for the unit and the insurance plan linked to it in that unit. valor and valorMinimo
        /// both start at the unit minimum and quantidade starts at 1, so each entry can go onto a
        /// quote as a single unit. Services with no plan in the unit are still listed, because the
        /// plan is a LEFT JOIN.
        /// </summary>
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
                        // The scalar subquery takes one minimum per service and unit; TOP 1 keeps
                        // duplicate rows in ServiçosAdicionaisMínimo from repeating the service.
                        // The plan join also requires the plan's unit to match. ISNULL(Inativo, 0)
                        // = 0 treats a NULL flag as active.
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
                                // Descriptions are trimmed and uppercased here.
                                // ListaServicosAdicionais is the only loader in this file that
                                // normalises them this way.
                                servicosAdd.descreve = dtrSel["Descrição"].ToString().Trim().ToUpper();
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
                // The failure is logged with the method and class names, then rethrown as a new
                // Exception whose text is the message, a dash and the source. The original
                // exception is not attached to the new one.
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message + "-" + ex.Source);
            }
        }

        private static string ConsultaOrcamentoSQL
        {
            get
            {
                // The aceite CTE keeps the highest Ace_Codigo per quote, so the join to
                // AceiteDigital adds at most one row. servAddVeiculo sums each vehicle's
                // additional services. ValorVeiculosOrcamemto adds those sums to each vehicle's
                // insurance, assistance, blocking and tracking values and totals them per
                // worksheet. VeiculoMensal uses the header fields instead: (assistance + monthly +
                // comodato + insurance) × quantity, for example (5 + 50 + 20 + 10) × 3 = 255.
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

                // The outer filter keeps r_n_n ≥ @paginacao + 1 and then takes TOP 20. A
                // @paginacao of 0 gives rows 1–20, and 20 gives rows 21–40.
                return sql;
            }
        }

        /// <summary>
        /// Saves a copy of an existing quote as a new open quote, using the client, prospect,
        /// company, seller, name and user from orcamentoGeral. Setting codInterno to 0 makes
        /// GravaOrcamento insert the copy under a new worksheet and number. The copy keeps the old,
        /// nonzero numOrcamento until then, so GravaOrcamento keeps the copied address rather than
        /// reloading it. The method returns the copy as GravaOrcamento reloads it, and enviaEmail
        /// mails it when it has an address.
        /// </summary>
        public static async Task<Orcamento> DuplicaOrcamentoVencido(OrcamentosGeral orcamentoGeral, bool enviaEmail, bool vencido)
        {
            // Loads the source quote with all its items by number within the company group.
            // BuscarOrcamento returns null when no quote has that number, and the assignments
            // below then have no object to work on.
            Orcamento orcamentoDuplicado = new Orcamento().BuscarOrcamento(orcamentoGeral.numOrcamento, orcamentoGeral.codEmpresa);

            //Alterando dados do orçamento para o novo
            orcamentoDuplicado.codInterno = 0;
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
                // caller's, the field is set to the caller's value.
                orcamentoDuplicado.totalRecorrentes = orcamentoGeral.totalRecorrente;
            }

            // For an expired copy, prices are refreshed before saving: through the quote's own
            // price table when it has one, otherwise through the default prices.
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
        /// Writes the given status letter to the quote whatever its current status, so any status
        /// can be set here. It returns true once the UPDATE has run, even when no row has that
        /// codInterno, and throws on a database error.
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
        /// Appends one line to the quote's EventosOrçamento text. It reads the current text by
        /// codInterno, adds a newline when that text is not empty, appends '&lt;user dd/MM/yyyy
        /// hh:mm:ss&gt; message', and writes the whole text back. The quote must already be saved.
        /// </summary>
        public bool GravaLogEventoOrcamento(string mensagemEvento, Orcamento orcamento)
        {
            try
            {
                // The current event text is read with its own lookup before the update's
                // connection is opened.
                string eventoOrcamento = Convert.ToString(Funcoes.Pesquisa("EventosOrçamento", "Orçamentos", "CodInterno=" + orcamento.codInterno, false));
                if (eventoOrcamento != "")
                {
                    eventoOrcamento += "\n";
                }
                // hh gives the hour on a 12-hour clock, and this pattern has no AM/PM marker.
                // FechaOrcamento builds its closing event line in the same form.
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

        /// <summary>
        /// Searches active services for the unit, plus shared services (unit 0). A filter that
        /// parses as an integer is matched exactly against the service code; any other filter is
        /// matched against the description, ignoring case and accents. Each call returns one page
        /// of up to 20, ordered by description, priced through the given table. Every result starts
        /// charged (cobraLocado true), with sale price and original price both equal to the table
        /// price.
        /// </summary>
        public List<OrcamentoServicos> BuscaServico(string filtroServ, int unidade, int paginacao, int tabelaPreco = 0)
        {
            try
            {
                List<OrcamentoServicos> listaServicos = new List<OrcamentoServicos>();
                string where = "";
                int codServico = 0;

                try//Tenta converter a string para inteiro antes de passar no parametro, caso não consiga ele busca pelo texto
                {
                    // int.Parse throws on text, on an empty string and on numbers too large for
                    // int, and each of those sends the search to the description branch. A null
                    // filter also lands there and then throws at Trim below; that error is logged
                    // and rethrown.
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
                        // ROW_NUMBER numbers the matches by description, and the outer query keeps
                        // r_n_n ≥ @paginacao + 1 with TOP 20. The price CASE applies the table
                        // item: no item gives Unitário, 'P' adds a percentage (100 with 10 gives
                        // 110), and any other type adds an amount (100 with 15 gives 115).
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

                        // All five parameters are added whichever WHERE branch was chosen; the one
                        // the text does not name is not used. The description filter is trimmed
                        // and wrapped in % for a contains match.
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
                                // forcaCobraLocado keeps the catalogue's own charge flag, while
                                // the line itself starts as charged.
                                orcamentoServicos.cobraLocado = true;
                                orcamentoServicos.alteraDescricao = Convert.ToBoolean(Funcoes.DbNull(dtrSel, "AlteraDescrição"));
                                orcamentoServicos.somaPontos = Convert.ToBoolean(Funcoes.DbNull(dtrSel, "SomaPontos"));
                                orcamentoServicos.custo = Convert.ToDecimal(Funcoes.DbNull(dtrSel, "Custo"));
                                orcamentoServicos.unitario = Convert.ToDecimal(Funcoes.DbNull(dtrSel, "Unitário"));
                                orcamentoServicos.grupoOrcamento = Convert.ToString(Funcoes.DbNull(dtrSel, "GrupoOrçamento"));
                                // precoVenda and precoOriginal both take the table price here, so
                                // a new line starts with its sale price equal to its original
                                // price.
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
        /// Copies chosen prospect data into every open ('A') quote of that prospect. itensAtualizar
        /// has one flag per group: cpf, endereco, email, telefone and nome. Only flagged groups are
        /// written. Nothing runs when the prospect has no open quote or no flag is set.
        /// </summary>
        public static void AtualizaDadosOrcamento(dynamic itensAtualizar, Prospect prospect)
        {
            List<int> orcamentos = RetornaOrcamentosAbertos(prospect.codProspect);
            // The count check also keeps the IN list in AtualizarInfomacoesOrcamento from being
            // empty, which SQL Server would reject as invalid syntax.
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
                        cmdAtualiza.CommandText = string.Format(@"UPDATE
                                                Orçamentos
                                            SET
                                                {0}
                                            WHERE CodInterno IN({1})
                                            ", sqlAtualizar, string.Join(",", orcamentos));

                        // All ten parameters are added from the prospect whether or not the SET
                        // text names them; those the text does not name are not used.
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
        /// Cancels every open quote of a prospect, setting status C and the cancellation note
        /// 'Desativação Prospect'. The codes are read first, and the method returns early when
        /// there are none, because an empty IN () list is not valid SQL.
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

        /// <summary>
        /// Empty constructor. Every list field starts null here, so methods that add to or
        /// enumerate the lists need them created first, as BuscarOrcamento does.
        /// </summary>
        public Orcamento() { }

        private static string GerarInformacoesAtualizar(dynamic itensAtualizar)
        {
            List<string> campos = new List<string>();

            // The `?.` chain yields null for a missing field, and `?? false` turns that null into
            // "not selected" (a null dynamic in an if would throw at run time).
            if (itensAtualizar?.cpf?.Value ?? false)
            {
                campos.Add("CGCCPF = @cpf");
            }

            if (itensAtualizar?.endereco?.Value ?? false)
            {
                // One flag writes the whole address group at once: street, number, district, city,
                // CEP and UF.
                campos.Add(@"Endereço = @endereco, Número = @numero, Bairro = @bairro, Cidade = @cidade, CEP = @cep, UF = @uf");
            }

            if (itensAtualizar?.email?.Value ?? false)
            {
                campos.Add("Email = @email");
            }

            if (itensAtualizar?.telefone?.Value ?? false)
            {
                campos.Add("Fone = @telefone");
            }

            if (itensAtualizar?.nome?.Value ?? false)
            {
                campos.Add("ClienteNome = @nome");
            }

            if (!campos.Any())
            {
                return string.Empty;
            }

            return string.Join(", ", campos);
        }

        /// <summary>
        /// Returns the codInterno of every quote of the prospect whose status is 'A', in no set
        /// order. The list is empty when there are none.
        /// </summary>
        static private List<int> RetornaOrcamentosAbertos(int codProspect)
        {
            try
            {
                List<int> orcamentos = new List<int>();
                using (SqlConnection cn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    cn.Open();
                    using (SqlCommand cm = new SqlCommand())
                    {
                        cm.Connection = cn;
                        cm.CommandText = @"SELECT 
	                                            CodInterno
                                            FROM Orçamentos
	                                            WHERE Prospect = @codProspect
		                                              AND Status = 'A'";
                        cm.Parameters.Add("@codProspect", System.Data.SqlDbType.Int).Value = codProspect;
                        using (SqlDataReader dr = cm.ExecuteReader())
                        {
                            while (dr.Read()) 
                            {
                                orcamentos.Add(Convert.ToInt32(Funcoes.DbNull(dr, "CodInterno")));
                            }
                        }
                    }
                }
                return orcamentos;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        public List<OrcamentosProdutos> BuscaProdutoExecuta(string filtroProd, int empresa, int codTabela, int paginacao = 0, int unidade = 0, bool pesquisaPreco = false)
        {
            try
            {
                // A unit of zero is looked up from the company. If the lookup also gives zero, the
                // unit restriction is left out of the filter entirely.
                if (unidade == 0)
                {
                    unidade = Funcoes.RetornaCodUnidade(empresa);
                }

                string sWhere = string.Format(
                    @"(Produtos.Descriçao COLLATE Latin1_General_CI_AI LIKE @filtroProduto OR 
                                    Produtos.CodProduto LIKE @filtroProduto OR 
                                    Marca.Descreve COLLATE Latin1_General_CI_AI Like @filtroProduto OR
                                    Produtos.CodigoBarras LIKE @filtroProduto)
                                    {0}", !unidade.Equals(0) ? String.Format(" AND (Produtos.CodUnidade= @codUnidade OR Produtos.CodUnidade = 0)") : string.Empty);

                // The constructor's first argument is the company's Unidade column, read again by
                // company code; it is separate from the unidade variable above.
                return new OrcamentosProdutos(Convert.ToInt32(Funcoes.Pesquisa("Unidade", "Empresas", "CodEmpresa=" + empresa, false)), pesquisaPreco)
                    .RetornaProdutos(sWhere, codTabela, true, unidade, Funcoes.retornaEmpresaConcilidora(empresa), filtroProd, paginacao);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// The same search as BuscaProdutoExecuta, with two differences: the employee code is
        /// passed on to RetornaProdutosV2, and products whose exception list names the unit are
        /// excluded.
        /// </summary>
        public List<OrcamentosProdutos> BuscaProdutoExecutaV2(int codFuncionario, string filtroProd, int empresa, int codTabela, int paginacao = 0, int unidade = 0, bool pesquisaPreco = false)
        {
            try
            {
                if (unidade == 0)
                {
                    unidade = Funcoes.RetornaCodUnidade(empresa);
                }

                // UnidadesExcessões is a semicolon list. Wrapping both the list and the unit in
                // semicolons makes the match whole numbers only. For example, '3;17' becomes
                // ';3;17;', which matches '%;17;%' for unit 17 but not '%;7;%' for unit 7.
                string sWhere = string.Format(
                    @"(Produtos.Descriçao COLLATE Latin1_General_CI_AI LIKE @filtroProduto OR 
                                    Produtos.CodProduto LIKE @filtroProduto OR 
                                    Marca.Descreve COLLATE Latin1_General_CI_AI Like @filtroProduto OR
                                    Produtos.CodigoBarras LIKE @filtroProduto)
                                    {0}", !unidade.Equals(0) ? @" AND (Produtos.CodUnidade= @codUnidade OR Produtos.CodUnidade = 0) AND ';' + ISNULL(Produtos.UnidadesExcessões, '') + ';' NOT LIKE '%;' + CAST(@codUnidade AS VARCHAR) + ';%'" : string.Empty);

                return new OrcamentosProdutos(Convert.ToInt32(Funcoes.Pesquisa("Unidade", "Empresas", "CodEmpresa=" + empresa, false)), pesquisaPreco)
                    .RetornaProdutosV2(codFuncionario, sWhere, codTabela, true, unidade, Funcoes.retornaEmpresaConcilidora(empresa), filtroProd, paginacao );
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        #region Private Methods
        /// <summary>
        /// Turns the status flags into a single IN condition. For example, abertos and fechados
        /// give " AND Orçamentos.Status IN('A','F') ". With no flag set the result is an empty
        /// string, which means no status filter at all, not an empty result.
        /// </summary>
        private string RetornarFiltroStatusOrcamento(bool abertos, bool cancelados, bool encerrados, bool fechados, bool liberados, bool pendenteLiberacao)
        {
            List<string> status = new List<string>();

            if (abertos)
            {
                status.Add("'A'");
            }

            if (cancelados)
            {
                status.Add("'C'");
            }

            if (encerrados)
            {
                status.Add("'E'");
            }

            if (fechados)
            {
                status.Add("'F'");
            }

            if (liberados)
            {
                status.Add("'L'");
            }

            if (pendenteLiberacao)
            {
                status.Add("'P'");
            }

            if (!status.Any())
            {
                return string.Empty;
            }

            return string.Format(" AND Orçamentos.Status IN({0}) ", string.Join(",", status));
        }

        /// <summary>
        /// Maps a sort letter to an ORDER BY list, ignoring case. C sorts by contact name, P by
        /// client name and E by emission, oldest first. Any other letter sorts by emission, newest
        /// first. The names refer to the list query, where pc is the contact join.
        /// </summary>
        private string RetornaFiltroOrdem(char ordenacao)
        {
            switch (ordenacao.ToString().ToUpper())
            {
                case "C":
                    return " pc.Nome ASC";
                case "P": //Prospect
                    return " ClienteNome ASC";
                case "E": //Emissão
                    return " Emissão ASC ";
                default:
                    return " Emissão DESC ";
            }
        }

        private string RetornaCondicoesOrcamento(bool abertos, bool cancelados, bool encerrados, bool fechados, bool liberados, bool pendenteLiberacao, string filtro, int codProspect, int codVendedor, int codUnidade, int codEmpresa)
        {
            string condicoes = RetornarFiltroStatusOrcamento(abertos, cancelados, encerrados, fechados, liberados, pendenteLiberacao);

            if (codProspect > 0)
            {
                // Matches quotes filed under the prospect, and also quotes of the client code
                // stored on that prospect's row.
                condicoes += " AND (Orçamentos.Prospect = @codProspect OR Orçamentos.Cliente = p.CodCliente) ";
            }

            // The company codes come from retornaEmpresasConcilidas and are written as integers.
            // This condition is added in every case.
            condicoes += string.Format(" AND Orçamentos.Empresa IN({0})", string.Join(",", Funcoes.retornaEmpresasConcilidas(codEmpresa)));

            if (codVendedor > 0)
            {
                // The subquery returns @Codvendedor itself when that code exists in Clientes, so a
                // seller code missing from Clientes matches no quote.
                condicoes += @"  AND Orçamentos.Vendedor = (SELECT CodCliente FROM Clientes WHERE codCliente = @Codvendedor) ";
            }

            // The name is matched with LIKE against @filtro exactly as bound, so any wildcards
            // have to be in its value. A numeric filter also matches the quote number: '154' adds
            // OR NumOrçamento = 154 before the closing parenthesis.
            if (filtro != null && filtro.Length > 0)
            {
                condicoes += " AND (ClienteNome LIKE @filtro COLLATE Latin1_General_CI_AI ";

                int nInt;
                if (int.TryParse(filtro, out nInt))
                {
                    condicoes += "OR NumOrçamento = " + nInt + ")";
                }
                else
                {
                    condicoes += ")";
                }
            }

            // Days taken from the unit's entity 42 Codigo. Zero leaves out the expiry condition,
            // so expired quotes stay in the list.
            int diasValidade = Convert.ToInt32(Funcoes.Pesquisa("Codigo", "DadosEntidades", string.Format("CodEntidade = 42 AND Unidade = {0}", codUnidade), false));

            if (!diasValidade.Equals(0))
            {
                // Keeps quotes whose validity plus those days is still after the current time. A
                // validity in year 9999 gets 0 days added, since DATEADD past the last day of year
                // 9999 fails. For example, with 10 days a quote is listed until 10 days after its
                // validity.
                condicoes += string.Format(" AND DATEADD(DAY, (CASE YEAR(Orçamentos.Validade) WHEN 9999 THEN 0 ELSE {0} END), Orçamentos.Validade) > GETDATE()", diasValidade);
            }

            return condicoes;
        }

        /// <summary>
        /// Maps a status letter to the word callers use. E and F both become fechado, and an
        /// unknown or null letter becomes ativo.
        /// </summary>
        private string RetornaStatusOrcamento(string status)
        {
            switch (status)
            {
                case "A":
                    return "ativo";
                case "C":
                    return "cancelado";
                case "E":
                case "F":
                    return "fechado";
                case "L":
                    return "liberado";
                case "P":
                    return "pendenteLiberacao";
                default:
                    return "ativo";
            }
        }

        #endregion

        /// <summary>
        /// Loads a quote by number within the company's conciliated group; when the number repeats,
        /// the newest emission wins. It fills the header from the row, then products and services
        /// through the Popular helpers and CalcularTotais, then additional services, vehicles with
        /// their own services, extra client data and finally the payment conditions. It returns
        /// null when no quote has the number.
        /// </summary>
        public Orcamento BuscarOrcamento( int numOrcamento, int codEmpresa)
        {
            try
            {
                // emp is the company's unit, used as @codUnidade for minimum prices and insurance
                // plans. auxnotas carries the unit's settings, which PopularProdutosOrcamento uses
                // to pick descriptions.
                int emp = Convert.ToInt32(Funcoes.Pesquisa("Unidade", "Empresas", "CodEmpresa=" + codEmpresa, false));
                Unidade.UnidadeModel auxnotas = Unidade.BuscarUnidadePorEmpresa(codEmpresa);
                Orcamento modelo = new Orcamento();
                using (var conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (var command = new SqlCommand())
                    {
                        // The aceite CTE keeps the highest Ace_Codigo per quote, so at most one
                        // acceptance row joins. totalServADD is 0 when there are no additional
                        // services. valorRastreamento multiplies the header vehicle fields by the
                        // quantity: (50 + 20 + 10 + 5) × 3 = 255.
                        command.CommandText = string.Format(@"WITH aceite AS (SELECT MAX(Ace_Codigo) AS Ace_Codigo, Orc_Codigo FROM AceiteDigital GROUP BY Orc_Codigo)
                                            SELECT 
	                                            o.*, 
	                                            (
		                                            SELECT ISNULL(SUM(ValorServiço), 0) FROM OrçamentosServiçosAdicionais WHERE Planílha = o.Planílha 
	                                            ) AS totalServADD,
	                                            ((VeiculosMensal + VeículosComodato + VeículosSeguro + VeículosAssistência) * o.VeiculosQuantidade) as valorRastreamento,
	                                            ad.Ace_Codigo, ad.Ace_Status, ad.Ace_Pdf, Ace_Email,
                                                fp.FormaPagto as FormaPagamentoDescreve, fp.LimiteDesconto, fp.LimiteDescontoServ
                                            FROM Orçamentos o 
	                                            LEFT JOIN aceite uad ON (uad.Orc_Codigo = o.codInterno)
	                                            LEFT JOIN AceiteDigital ad ON (ad.Ace_Codigo = uad.Ace_Codigo)
                                                LEFT JOIN FormasPagto fp ON (fp.CodFormaPagto = o.FormaPagto)
                                            WHERE NumOrçamento = @numOrcamento AND Empresa IN ({0})Order By Emissão Desc", string.Join(",", Funcoes.retornaEmpresasConcilidas(codEmpresa)));

                        command.Parameters.Add("@numOrcamento", SqlDbType.Int).Value = numOrcamento;
                        command.Connection = conn;

                        using (var reader = command.ExecuteReader())
                        {
                            // Only the first row is read. With ORDER BY Emissão DESC, that is the
                            // newest quote with this number in the group.
                            if (reader.Read())
                            {
                                modelo.codInterno = Convert.ToInt32(Funcoes.DbNull(reader, "CodInterno"));
                                modelo.numOrcamento = Convert.ToInt32(Funcoes.DbNull(reader, "NumOrçamento"));
                                modelo.codCliente = Convert.ToInt32(Funcoes.DbNull(reader, "Cliente"));
                                // ClienteNovo is stored as a number, and only 1 maps to true.
                                modelo.clienteNovo = Convert.ToInt32(Funcoes.DbNull(reader, "ClienteNovo")) == 1 ? true : false;
                                modelo.codEmpresa = Convert.ToInt32(Funcoes.DbNull(reader, "Empresa"));
                                modelo.emissao = Convert.ToDateTime(reader["Emissão"]);
                                modelo.clienteNome = reader["ClienteNome"].ToString();
                                modelo.codVendedor = Convert.ToInt32(Funcoes.DbNull(reader, "Vendedor"));
                                modelo.gecom = Convert.ToInt32(Funcoes.DbNull(reader, "Gecom"));
                                if (modelo.gecom != 0)
                                {
                                    modelo.gecomNome = Convert.ToString(Funcoes.Pesquisa("Nome", "Clientes", "CodCliente=" + modelo.gecom, false));
                                }
                                else
                                {
                                    modelo.gecomNome = "";
                                }


                                modelo.aceDigitalCodigo = Convert.ToInt32(Funcoes.DbNull(reader, "Ace_Codigo"));

                                string status = Convert.ToString(Funcoes.DbNull(reader, "Ace_Status"));
                                // Chained conditionals turn the acceptance letter into the display
                                // word; no row at all gives Sem Aceite.
                                modelo.aceDigitalStatus = status == "A" ? "Aberto" : status == "C" ? "Cancelado" : status == "F" ? "Fechado" : status == "N" ? "Negado" : "Sem Aceite";
                                modelo.aceDigitalPdf = Convert.ToString(Funcoes.DbNull(reader, "Ace_Pdf"));
                                modelo.aceDigitalEmail = Convert.ToString(Funcoes.DbNull(reader, "Ace_Email"));
                                modelo.usuario = reader["Usuário"].ToString();
                                modelo.formaPagamento = Convert.ToInt32(Funcoes.DbNull(reader, "FormaPagto"));
                                modelo.formaPagamentoDescreve = Convert.ToString(Funcoes.DbNull(reader, "FormaPagamentoDescreve")).ToUpper().Trim();
                                modelo.limiteDescontoProduto = Convert.ToDecimal(Funcoes.DbNull(reader, "LimiteDesconto"));
                                modelo.limiteDescontoServico = Convert.ToDecimal(Funcoes.DbNull(reader, "LimiteDescontoServ"));
                                modelo.condicaoPagamento = Convert.ToInt32(Funcoes.DbNull(reader, "CondiçãoPagto"));
                                modelo.preOrcamento = Convert.ToInt32(Funcoes.DbNull(reader, "PréOrçamento"));
                                // The template's description is looked up by code, then uppercased
                                // and trimmed. An empty result becomes EM BRANCO.
                                modelo.preOrcamentoDescreve = Convert.ToString(Funcoes.Pesquisa("Descrição", "PréOrçamento", "CodInterno=" + modelo.preOrcamento, false)).ToUpper().Trim();
                                if(modelo.preOrcamentoDescreve == "")
                                {
                                    modelo.preOrcamentoDescreve = "EM BRANCO";
                                }
                                modelo.observacoes = reader["Observ"].ToString();
                                modelo.status = reader["Status"].ToString();
                                modelo.valorMonitoramento = Convert.ToDecimal(Funcoes.DbNull(reader, "ValorMonitoramento"));
                                modelo.valorComodato = Convert.ToDecimal(Funcoes.DbNull(reader, "ValorComodato"));
                                modelo.desconto = Convert.ToDecimal(Funcoes.DbNull(reader, "Desconto"));
                                modelo.pDesconto = Convert.ToDecimal(Funcoes.DbNull(reader, "PDesconto"));
                                modelo.modalidade = Convert.ToChar(Funcoes.DbNull(reader, "Modalidade"));
                                modelo.totalRastreamento = Convert.ToDecimal(Funcoes.DbNull(reader, "valorRastreamento"));

                                // Recurring total. For tracking ('R') it is the additional
                                // services plus the vehicle tracking value. For other types it is
                                // the additional services plus monitoring plus comodato: an 'L'
                                // quote with services 30, monitoring 100 and comodato 50 gives
                                // 180.
                                if (modelo.modalidade.Equals('R'))
                                {
                                    modelo.totalRecorrentes = Convert.ToDecimal(Funcoes.DbNull(reader, "totalServADD")) + modelo.totalRastreamento;
                                }
                                else
                                {
                                    modelo.totalRecorrentes = Convert.ToDecimal(Funcoes.DbNull(reader, "totalServADD")) + modelo.valorMonitoramento + modelo.valorComodato;
                                }


                                modelo.planilha = Convert.ToInt32(Funcoes.DbNull(reader, "Planílha"));
                                modelo.codProspect = Convert.ToInt32(Funcoes.DbNull(reader, "Prospect"));
                                modelo.codContato = Convert.ToInt32(Funcoes.DbNull(reader, "CodContato"));
                                // The contact name is looked up separately by contact code, then
                                // uppercased and trimmed.
                                modelo.nomeContato = Convert.ToString(Funcoes.Pesquisa("Nome", "ProspectsContatos", "CodContato=" + modelo.codContato, false)).ToUpper().Trim();
                                modelo.descontoServ = Convert.ToDecimal(Funcoes.DbNull(reader, "DescontoServiços"));
                                modelo.pDescontoServ = Convert.ToDecimal(Funcoes.DbNull(reader, "PDescontoServiços"));
                                modelo.veiculosSeguro = Convert.ToDecimal(Funcoes.DbNull(reader, "VeículosSeguro"));
                                modelo.veiculosAssistencia = Convert.ToDecimal(Funcoes.DbNull(reader, "VeículosAssistência"));
                                modelo.valorEntrada = Convert.ToDouble(Funcoes.DbNull(reader, "valorEntrada"));
                                modelo.CGCCPF = Convert.ToString(Funcoes.DbNull(reader, "CGCCPF"));
                                modelo.inscricao = Convert.ToString(Funcoes.DbNull(reader, "Inscrição"));
                                modelo.endereco = Convert.ToString(Funcoes.DbNull(reader, "Endereço"));
                                modelo.numCasa = Convert.ToString(Funcoes.DbNull(reader, "Número"));
                                modelo.bairro = Convert.ToString(Funcoes.DbNull(reader, "Bairro"));
                                modelo.cidade = Convert.ToString(Funcoes.DbNull(reader, "Cidade"));
                                modelo.estado = Convert.ToString(Funcoes.DbNull(reader, "UF"));
                                modelo.telefone = Convert.ToString(Funcoes.DbNull(reader, "Fone"));
                                modelo.fax = Convert.ToString(Funcoes.DbNull(reader, "Fax"));
                                modelo.celular = Convert.ToString(Funcoes.DbNull(reader, "Celular"));
                                modelo.cep = Convert.ToString(Funcoes.DbNull(reader, "CEP"));
                                modelo.validade = Convert.ToDateTime(Funcoes.DbNull(reader, "Validade"));
                                modelo.orgaoEmissorRG = Convert.ToString(Funcoes.DbNull(reader, "OrgãoEmissorRG"));
                                modelo.dataEmissaoRG = Convert.ToDateTime(Funcoes.DbNull(reader, "DataEmissãoRG"));
                                modelo.mesesRetornoLocacao = Convert.ToInt32(Funcoes.DbNull(reader, "MesesRetornoLocação"));
                                modelo.titulo = Convert.ToString(Funcoes.DbNull(reader, "Titulo"));
                                modelo.tipoServico = Convert.ToInt32(Funcoes.DbNull(reader, "TipoServiço"));
                                // The service type's description comes from entity 249 with the
                                // type code as Codigo. An empty result becomes Monitoramento.
                                modelo.descreveTipoServico = Convert.ToString(Funcoes.Pesquisa("Descreve", "DadosEntidades", "CodEntidade=249 And Codigo='" + modelo.tipoServico + "'", false)).Trim();
                                if(modelo.descreveTipoServico == "")
                                {
                                    modelo.descreveTipoServico = "Monitoramento";
                                }
                                modelo.fantasia = Convert.ToString(Funcoes.DbNull(reader, "Fantasia"));
                                modelo.inscricaoMunicipal = Convert.ToString(Funcoes.DbNull(reader, "InscriçãoMunicipal"));
                                modelo.complEndereco = Convert.ToString(Funcoes.DbNull(reader, "ComplEndereço"));
                                modelo.email = Convert.ToString(Funcoes.DbNull(reader, "Email"));
                                modelo.cobEndereco = Convert.ToString(Funcoes.DbNull(reader, "EndereçoCobrança"));
                                modelo.cobNumCasa = Convert.ToString(Funcoes.DbNull(reader, "NumCasaCobrança"));
                                modelo.cobBairro = Convert.ToString(Funcoes.DbNull(reader, "BairroCobrança"));
                                modelo.cobFone = Convert.ToString(Funcoes.DbNull(reader, "TelefoneCobrança"));
                                modelo.cobCidade = Convert.ToString(Funcoes.DbNull(reader, "CidadeCobrança"));
                                modelo.cobEstado = Convert.ToString(Funcoes.DbNull(reader, "EstadoCobrança"));
                                modelo.cobCEP = Convert.ToString(Funcoes.DbNull(reader, "CEPCobrança"));
                                modelo.cobEmail = Convert.ToString(Funcoes.DbNull(reader, "EmailCobrança"));
                                modelo.nfEndereco = Convert.ToString(Funcoes.DbNull(reader, "EndereçoNF"));
                                modelo.nfNumCasa = Convert.ToString(Funcoes.DbNull(reader, "NumCasaNF"));
                                modelo.nfBairro = Convert.ToString(Funcoes.DbNull(reader, "BairroNF"));
                                modelo.nfCidade = Convert.ToString(Funcoes.DbNull(reader, "CidadeNF"));
                                modelo.nfEstado = Convert.ToString(Funcoes.DbNull(reader, "EstadoNF"));
                                modelo.nfCEP = Convert.ToString(Funcoes.DbNull(reader, "CEPNF"));
                                modelo.nfEmail = Convert.ToString(Funcoes.DbNull(reader, "EmailNotaDigital"));
                                modelo.representante = Convert.ToString(Funcoes.DbNull(reader, "Representante"));
                                modelo.repEndereco = Convert.ToString(Funcoes.DbNull(reader, "EndereçoRepresentante"));
                                modelo.repNumCasa = Convert.ToString(Funcoes.DbNull(reader, "NumRepresentante"));
                                modelo.repBairro = Convert.ToString(Funcoes.DbNull(reader, "BairroRepresentante"));
                                modelo.repCidade = Convert.ToString(Funcoes.DbNull(reader, "CidadeRepresentante"));
                                modelo.repEstado = Convert.ToString(Funcoes.DbNull(reader, "EstadoRepresentante"));
                                modelo.repRG = Convert.ToString(Funcoes.DbNull(reader, "RGRepresentante"));
                                modelo.repCPF = Convert.ToString(Funcoes.DbNull(reader, "CPFRepresentante"));
                                modelo.repCEP = Convert.ToString(Funcoes.DbNull(reader, "CepRepresentante"));
                                modelo.comuFone = Convert.ToBoolean(Funcoes.DbNull(reader, "Telefone"));
                                modelo.comuGPRS = Convert.ToBoolean(Funcoes.DbNull(reader, "GPRS"));
                                modelo.comuRadio = Convert.ToBoolean(Funcoes.DbNull(reader, "Radio"));
                                modelo.comuInternet = Convert.ToBoolean(Funcoes.DbNull(reader, "Internet"));
                                modelo.comuFoneHoraTeste = Convert.ToString(Funcoes.DbNull(reader, "HoraTeste"));
                                modelo.comuTesteRadio = Convert.ToInt32(Funcoes.DbNull(reader, "TesteRadio"));
                                modelo.comuTipoInternet = Convert.ToString(Funcoes.DbNull(reader, "TipoInternet"));
                                modelo.comuArea = Convert.ToString(Funcoes.DbNull(reader, "Area"));
                                modelo.comuFormaPagto = Convert.ToString(Funcoes.DbNull(reader, "FPgto"));
                                modelo.estadoCivil = Convert.ToString(Funcoes.DbNull(reader, "estadoCivil"));
                                modelo.naturalidade = Convert.ToString(Funcoes.DbNull(reader, "naturalidade"));
                                modelo.genero = Convert.ToString(Funcoes.DbNull(reader, "Gênero"));
                                modelo.nascimento = Convert.ToDateTime(Funcoes.DbNull(reader, "nascimento"));
                                modelo.pai = Convert.ToString(Funcoes.DbNull(reader, "pai"));
                                modelo.mae = Convert.ToString(Funcoes.DbNull(reader, "mãe"));
                                modelo.estadoNaturalidade = Convert.ToString(Funcoes.DbNull(reader, "EstadoNaturalidade"));

                                //add na lista de produtos
                                modelo.produtos = new List<OrcamentosProdutos>();

                                //add na lista de servicos
                                modelo.servicos = new List<OrcamentoServicos>();

                                //add na lista de servicos adicionais
                                modelo.servicosAdicionais = new List<ServicosAdicionais>();

                                //add na lista de veiculos
                                modelo.veiculos = new List<Veiculo>();

                                // All the lists exist before the helpers below run, because those
                                // helpers add to them. condicoesPagamento is filled later, after
                                // the reader has closed.
                                modelo.condicoesPagamento = new List<FormaPagamento.CondicoesPagamento>();

                                // Price table 0 is the default table, named PADRÃO. Any other code
                                // reads its name from ProdutosTabelas.
                                modelo.codTabelaPrecos = Convert.ToInt32(Funcoes.DbNull(reader, "CodTabela"));

                                if (modelo.codTabelaPrecos == 0)
                                {
                                    modelo.nomeTabelaPrecos = "PADRÃO";
                                }
                                else
                                {
                                    modelo.nomeTabelaPrecos = Convert.ToString(Funcoes.Pesquisa("Nome", "ProdutosTabelas", "CodInterno=" + modelo.codTabelaPrecos, false));
                                }

                                modelo.veiculosQuantidade = Convert.ToDecimal(Funcoes.DbNull(reader, "VeiculosQuantidade"));
                                modelo.veiculosMensal = Convert.ToDecimal(Funcoes.DbNull(reader, "VeiculosMensal"));
                                modelo.veiculosComodato = Convert.ToDecimal(Funcoes.DbNull(reader, "VeículosComodato"));
                                modelo.contatoJuridica1 = Convert.ToString(Funcoes.DbNull(reader, "ContatoJurídica1"));
                                modelo.fechamento = Convert.ToDateTime(Funcoes.DbNull(reader, "Fechamento"));
                                // VencimentoPor 2 and VencInt 2 become true, and GravaOrcamento
                                // writes 2 or 1 back, so the flags survive a load followed by a
                                // save.
                                modelo.condicaoFixado = Convert.ToInt32(Funcoes.DbNull(reader, "VencimentoPor")) == 2;
                                modelo.numParcelas = Convert.ToInt32(Funcoes.DbNull(reader, "NParcelas"));
                                modelo.vencimentoPorMes = Convert.ToInt32(Funcoes.DbNull(reader, "VencInt")) == 2 ? true : false;
                                modelo.vencimentoEmDias = Convert.ToInt32(Funcoes.DbNull(reader, "VencDias"));

                                // Order matters here. Products and services must be in place
                                // before CalcularTotais sums them. The additional services and
                                // vehicles loaded afterwards are not part of those totals.
                                modelo.PopularProdutosOrcamento(auxnotas);

                                modelo.PopularServicoOrcamento();

                                modelo.CalcularTotais();

                                // captura os serviços adicionais do orçamento
                                using (var conn2 = new SqlConnection(Funcoes.ConnString(false)))
                                {
                                    // The outer reader still holds conn, so each nested query
                                    // opens its own connection. Without multiple active result
                                    // sets, a connection cannot run a second command while one of
                                    // its readers is open.
                                    conn2.Open();

                                    using (var command2 = new SqlCommand())
                                    {

                                        // Minimum prices are taken for the unit in emp. Lines are
                                        // read in insertion order (CodInterno), and a missing
                                        // minimum row leaves valorMinimo from a NULL column.
                                        command2.CommandText = @"Select *, 
                                                                    (Select Descrição From ServiçosAdicionais Where CodInterno=OrçamentosServiçosAdicionais.CodServiço) As Descreve,
                                                                    (Select ValorMínimo From ServiçosAdicionaisMínimo Where CodServiço=OrçamentosServiçosAdicionais.CodServiço AND Unidade = @codUnidade) As valorMinimo From OrçamentosServiçosAdicionais WHERE Planílha=@planilha Order By CodInterno";

                                        command2.Parameters.Add("@codUnidade", SqlDbType.Int).Value = emp;
                                        command2.Parameters.Add("@planilha", SqlDbType.Int).Value = modelo.planilha;
                                        command2.Connection = conn2;

                                        using (var reader2 = command2.ExecuteReader())
                                        {
                                            while (reader2.Read())
                                            {
                                                ServicosAdicionais s = new ServicosAdicionais();

                                                s.codServico = Convert.ToInt32(Funcoes.DbNull(reader2, "CodServiço"));
                                                s.descreve = Funcoes.DbNull(reader2, "Descreve").ToString();
                                                s.valor = Convert.ToDecimal(Funcoes.DbNull(reader2, "ValorServiço"));
                                                s.manutencao = Convert.ToBoolean(Funcoes.DbNull(reader2, "Manutenção"));
                                                s.observacao = Funcoes.DbNull(reader2, "Observações").ToString();
                                                s.descontoTotal = Convert.ToDecimal(Funcoes.DbNull(reader2, "DescontoTotal"));
                                                s.quantidade = Convert.ToDecimal(Funcoes.DbNull(reader2, "Quantidade"));
                                                s.valorMinimo = Convert.ToDecimal(Funcoes.DbNull(reader2, "valorMinimo"));
                                                modelo.servicosAdicionais.Add(s);
                                            }

                                        }

                                    }
                                }

                                // captura os veiculos do orçamento
                                using (var conn3 = new SqlConnection(Funcoes.ConnString(false)))
                                {
                                    conn3.Open();

                                    using (var command3 = new SqlCommand())
                                    {

                                        // The worksheet's vehicles are read in insertion order.
                                        // Each vehicle then runs its own query for additional
                                        // services, on its own connection, while this reader stays
                                        // open.
                                        command3.CommandText = @"SELECT CodInterno, Planílha, Placa, Observações, Modelo, Combustível, Ano, Cor, Renavam, Chassis, Bloqueio, Panico, DataVencimentoContrato, Seguro, ValorSeguro, 
                                                                    Assistência, ValorAssistência, UsaBloqueio, ValorBloqueio, ReleInvertido, ValorRastreamento, ValorLocação, Voltagem, TipoVeículo,
                                                                    seguroCodPlano, seguroNomeSegurado, seguroCPFSegurado, seguroNascimentoSegurado, SeguroInícioVigência, SeguroFimVigência
                                                                    FROM OrçamentosVeículos WHERE Planílha=@planilha Order By CodInterno";

                                        command3.Parameters.Add("@planilha", SqlDbType.Int).Value = modelo.planilha;
                                        command3.Connection = conn3;

                                        using (var reader3 = command3.ExecuteReader())
                                        {
                                            while (reader3.Read())
                                            {
                                                Veiculo v = new Veiculo();

                                                v.codInterno = Convert.ToInt32(Funcoes.DbNull(reader3, "codInterno"));
                                                v.planilha = Convert.ToInt32(Funcoes.DbNull(reader3, "Planílha"));
                                                v.placa = Convert.ToString(Funcoes.DbNull(reader3, "Placa"));
                                                v.observacao = Convert.ToString(Funcoes.DbNull(reader3, "Observações"));
                                                v.modelo = Convert.ToString(Funcoes.DbNull(reader3, "Modelo"));
                                                v.combustivel = Convert.ToString(Funcoes.DbNull(reader3, "Combustível"));
                                                v.ano = Convert.ToString(Funcoes.DbNull(reader3, "Ano"));
                                                v.cor = Convert.ToString(Funcoes.DbNull(reader3, "Cor"));
                                                v.renavam = Convert.ToString(Funcoes.DbNull(reader3, "Renavam"));
                                                v.chassis = Convert.ToString(Funcoes.DbNull(reader3, "Chassis"));
                                                v.bloqueio = Convert.ToInt32(Funcoes.DbNull(reader3, "Bloqueio"));
                                                v.panico = Convert.ToInt32(Funcoes.DbNull(reader3, "Panico"));
                                                v.vencimentoContrato = Convert.ToDateTime(Funcoes.DbNull(reader3, "DataVencimentoContrato"));
                                                v.seguro = Convert.ToInt32(Funcoes.DbNull(reader3, "Seguro"));
                                                v.valorSeguro = Convert.ToDouble(Funcoes.DbNull(reader3, "ValorSeguro"));
                                                v.assistencia = Convert.ToInt32(Funcoes.DbNull(reader3, "Assistência"));
                                                v.valorAssistencia = Convert.ToDouble(Funcoes.DbNull(reader3, "ValorAssistência"));
                                                v.tipoVeiculo = Convert.ToInt32(Funcoes.DbNull(reader3, "TipoVeículo"));
                                                v.usaBloqueio = Convert.ToInt32(Funcoes.DbNull(reader3, "UsaBloqueio"));
                                                v.valorBloqueio = Convert.ToDouble(Funcoes.DbNull(reader3, "ValorBloqueio"));
                                                v.releInvertido = Convert.ToInt32(Funcoes.DbNull(reader3, "ReleInvertido"));
                                                v.valorRastreamento = Convert.ToDouble(Funcoes.DbNull(reader3, "ValorRastreamento"));
                                                v.valorLocacao = Convert.ToDouble(Funcoes.DbNull(reader3, "ValorLocação"));
                                                v.voltagem = Convert.ToString(Funcoes.DbNull(reader3, "Voltagem"));
                                                v.tipoVeiculo = Convert.ToInt32(Funcoes.DbNull(reader3, "TipoVeículo"));
                                                v.seguroNomeSegurado = Convert.ToString(Funcoes.DbNull(reader3, "seguroNomeSegurado"));
                                                v.seguroCPFSegurado = Convert.ToString(Funcoes.DbNull(reader3, "seguroCPFSegurado"));
                                                v.seguroNascimentoSegurado = Convert.ToDateTime(Funcoes.DbNull(reader3, "seguroNascimentoSegurado"));
                                                v.seguroInicioVigencia = Convert.ToDateTime(Funcoes.DbNull(reader3, "SeguroInícioVigência"));
                                                v.seguroFimVigencia = Convert.ToDateTime(Funcoes.DbNull(reader3, "SeguroFimVigência"));

                                                // captura os serviços adicionais dos veiculos
                                                v.servicosAdicionais = new List<Veiculo.VeiculoServicosAdicionais>();

                                                // A fourth connection, because reader3 is still
                                                // open. The plan join is limited to the unit in emp.
                                                // The INNER JOIN drops lines whose service no longer
                                                // exists in ServiçosAdicionais.
                                                using (var conn4 = new SqlConnection(Funcoes.ConnString(false)))
                                                {
                                                    conn4.Open();

                                                    using (var command4 = new SqlCommand())
                                                    {
                                                        command4.CommandText = @"SELECT sa.Descrição, osa.codInterno, osa.Planílha, osa.CodVeículoOrc, osa.CodServiço, osa.ValorServiço,
                                                                                                     sp.codInterno AS codPlanoSeguradora, sp.Descrição as descricaoPlano, sp.valor as valorPlano, 
                                                                                                     sp.Seguradora as codSeguradora, sp.ProdutoSeguradora, sp.PlanoProduto, sp.Ativo as planoAtivo, 
                                                                                                     sp.Unidade as unidadePlano, sp.SeguroLimiteIdade, sp.SeguroLimiteAnoVeículo
                                                                                              FROM OrçamentosVeículosServiçosAdicionais osa
                                                                                              INNER JOIN ServiçosAdicionais sa on (sa.CodInterno = osa.CodServiço)
                                                                                              LEFT JOIN SeguradorasPlanos sp ON (sa.CodPlanoSeguradora = sp.CodInterno AND sp.Unidade = @codUnidade)
                                                                                              WHERE osa.Planílha = @planilha AND osa.CodVeículoOrc = @codVeiculo";

                                                        command4.Parameters.AddWithValue("@codUnidade", emp);
                                                        command4.Parameters.AddWithValue("@planilha", modelo.planilha);
                                                        command4.Parameters.AddWithValue("@codVeiculo", v.codInterno);

                                                        command4.Connection = conn4;

                                                        using (var reader4 = command4.ExecuteReader())
                                                        {
                                                            while (reader4.Read())
                                                            {
                                                                Veiculo.VeiculoServicosAdicionais vSA = new Veiculo.VeiculoServicosAdicionais
                                                                {
                                                                    descricao = Convert.ToString(Funcoes.DbNull(reader4, "Descrição")),
                                                                    codInterno = Convert.ToInt32(Funcoes.DbNull(reader4, "codInterno")),
                                                                    planilha = Convert.ToInt32(Funcoes.DbNull(reader4, "Planílha")),
                                                                    codVeiculoOrc = Convert.ToInt32(Funcoes.DbNull(reader4, "CodVeículoOrc")),
                                                                    codServico = Convert.ToInt32(Funcoes.DbNull(reader4, "CodServiço")),
                                                                    valorServico = Convert.ToDouble(Funcoes.DbNull(reader4, "ValorServiço")),
                                                                    seguradoraPlano = new ServicosAdicionais.SeguradoraPlano()
                                                                    {
                                                                        codInterno = Convert.ToInt32(Funcoes.DbNull(reader4, "codPlanoSeguradora")),
                                                                        descricao = Convert.ToString(Funcoes.DbNull(reader4, "descricaoPlano")),
                                                                        valor = Convert.ToDecimal(Funcoes.DbNull(reader4, "valorPlano")),
                                                                        codSeguradora = Convert.ToInt32(Funcoes.DbNull(reader4, "codSeguradora")),
                                                                        produtoSeguradora = Convert.ToString(Funcoes.DbNull(reader4, "ProdutoSeguradora")),
                                                                        planoProduto = Convert.ToString(Funcoes.DbNull(reader4, "PlanoProduto")),
                                                                        ativo = Convert.ToBoolean(Funcoes.DbNull(reader4, "planoAtivo")),
                                                                        unidade = Convert.ToInt32(Funcoes.DbNull(reader4, "unidadePlano")),
                                                                        seguroLimiteIdade = Convert.ToInt32(Funcoes.DbNull(reader4, "SeguroLimiteIdade")),
                                                                        seguroLimiteAnoVeiculo = Convert.ToInt32(Funcoes.DbNull(reader4, "SeguroLimiteAnoVeículo")),
                                                                    },
                                                                };

                                                                v.servicosAdicionais.Add(vSA);
                                                            }
                                                        }
                                                    }
                                                }

                                                modelo.veiculos.Add(v);
                                            }
                                        }
                                    }
                                }



                                // Extra data from the client's row. modelo.cliente stays null when
                                // Clientes has no row for codCliente.
                                using (var conn3 = new SqlConnection(Funcoes.ConnString(false)))
                                {
                                    conn3.Open();

                                    using (var command3 = new SqlCommand())
                                    {

                                        command3.CommandText = @"SELECT ValorME,ValorComodato,ValorNF, valorComodato, PrimeiroFaturamento, ContatoRepresentante, MotivoCancelamento, ListaChaves, OrçamentoOrigem
                                                                             FROM Clientes WHERE CodCliente= @CodCliente";

                                        command3.Connection = conn3;
                                        command3.Parameters.Add("@CodCliente", SqlDbType.Int).Value = modelo.codCliente;

                                        using (var reader3 = command3.ExecuteReader())
                                        {
                                            if (reader3.Read())
                                            {
                                                modelo.cliente = new Cliente {
                                                    valorMonitoramento = Convert.ToDecimal(Funcoes.DbNull(reader3, "ValorME")),
                                                    valorComodato = Convert.ToDecimal(Funcoes.DbNull(reader3, "ValorComodato")),
                                                    valorNF = Convert.ToDecimal(Funcoes.DbNull(reader3, "ValorNF")),
                                                    primeiroFaturamento = Convert.ToDateTime(Funcoes.DbNull(reader3, "primeiroFaturamento")),
                                                    contatoRepresentante = Convert.ToString(Funcoes.DbNull(reader3, "ContatoRepresentante")),
                                                    motivoCancelamento = Convert.ToString(Funcoes.DbNull(reader3, "MotivoCancelamento")),
                                                    listaChaves = Convert.ToString(Funcoes.DbNull(reader3, "ListaChaves")),
                                                    origem = Convert.ToInt32(Funcoes.DbNull(reader3, "OrçamentoOrigem")),
                                                };
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // No quote with this number exists in the group. Null is returned
                                // before any list is created or condition loaded.
                                return null;
                            }
                        }
                    }
                }

                // Payment conditions are loaded once every reader and connection above has closed,
                // and only when a quote was found.
                modelo.ListaCondicoesPagamento();

                return modelo;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Fills the product and service totals from the item lists. Only charged items count:
        /// those with cobraLocado, or every item on a sale. A product's gross uses precoVenda when
        /// unitario is zero, and otherwise the larger of unitario and precoVenda. A service's gross
        /// uses bruto, or precoVenda when bruto is zero. The net totals subtract the summed item
        /// discounts and then the percentage.
        /// </summary>
        private void CalcularTotais()
        {
            decimal descontoUnit = 0;
            // descontoUnit is captured by the Sum lambda and added to inside it, so it collects
            // exactly the discounts of the charged items that the sum counts.
            totalProdutos = produtos.Sum(produto =>
            {
                if (modalidade == 'V' || produto.cobraLocado)
                {
                    descontoUnit += produto.desconto;
                    return (produto.unitario == 0 ? produto.precoVenda : produto.unitario > produto.precoVenda ? produto.unitario : produto.precoVenda) * produto.quantidade;
                }
                else
                    return 0;
            });
            totalLiquidoProdutos = (totalProdutos - descontoUnit);
            // Example: unitario 120, precoVenda 100 and quantity 2 give a gross of 240 and a line
            // discount of 40, so the net is 200; a pDesconto of 10 then leaves 180.
            totalLiquidoProdutos = totalLiquidoProdutos - (totalLiquidoProdutos * ((decimal)pDesconto / 100));
            // Reset so that the service discounts start from zero in the second Sum.
            descontoUnit = 0;
            totalServicos = servicos.Sum(servico =>
            {
                if (modalidade == 'V' || servico.cobraLocado)
                {
                    descontoUnit += servico.desconto;
                    return (servico.bruto != 0 ? servico.bruto : servico.precoVenda) * servico.quantidade;
                }
                else
                    return 0;
            });
            totalLiquidoServicos = (totalServicos - descontoUnit);
            // The same steps for services with pDescontoServ: gross 500, discounts 50 and 5% give
            // (500 − 50) × 0.95 = 427.50.
            totalLiquidoServicos = totalLiquidoServicos - (totalLiquidoServicos * ((decimal)pDescontoServ / 100));
        }

        /// <summary>
        /// Adds the worksheet's services to servicos, which must already exist. The join to the
        /// service catalogue supplies the forced-charge flag, the editable-description flag and the
        /// current catalogue price. precoVenda comes from the stored Unitário, and unitario and
        /// precoReal from PreçoReal. The line discount comes from CalculaDescontoUnitarioServico.
        /// </summary>
        private void PopularServicoOrcamento()
        {
            using (SqlConnection conexao = new SqlConnection(Funcoes.ConnString()))
            {
                try
                {
                    conexao.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.CommandText = @"SELECT 
	                                                    OrçamentoServiços.CodServiço,
	                                                    OrçamentoServiços.Quantidade,
	                                                    OrçamentoServiços.Unitário,
                                                        OrçamentoServiços.PreçoReal,
	                                                    OrçamentoServiços.CobraLocado,
	                                                    OrçamentoServiços.Descrição,
	                                                    OrçamentoServiços.ContaPontos,
	                                                    OrçamentoServiços.Custo,
	                                                    OrçamentoServiços.Bruto,
	                                                    OrçamentoServiços.GrupoOrçamento,
	                                                    Serviços.CobraLocado AS ForcaCobraLocado,
                                                        Serviços.Unitário as precoOriginal,
	                                                    Serviços.AlteraDescrição
                                                    FROM OrçamentoServiços 
	                                                    INNER JOIN Serviços ON OrçamentoServiços.CodServiço = Serviços.CodServiço
	                                                    WHERE Planílha = @planilha
	                                                    ORDER BY CodInterno";
                        cmd.Parameters.Add("@planilha", SqlDbType.Int).Value = planilha;
                        cmd.Connection = conexao;
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                OrcamentoServicos servico = new OrcamentoServicos
                                {
                                    codServico = Convert.ToInt32(Funcoes.DbNull(reader, "CodServiço")),
                                    quantidade = Convert.ToDecimal(Funcoes.DbNull(reader, "Quantidade")),
                                    custo = Convert.ToDecimal(Funcoes.DbNull(reader, "Custo")),
                                    unitario = Convert.ToDecimal(Funcoes.DbNull(reader, "PreçoReal")),
                                    precoReal = Convert.ToDecimal(Funcoes.DbNull(reader, "PreçoReal")),
                                    bruto = Convert.ToDecimal(Funcoes.DbNull(reader, "Bruto")),
                                    descricao = Funcoes.DbNull(reader, "Descrição").ToString(),
                                    forcaCobraLocado = Convert.ToBoolean(Funcoes.DbNull(reader, "ForcaCobraLocado")),
                                    cobraLocado = Convert.ToBoolean(Funcoes.DbNull(reader, "CobraLocado")),
                                    somaPontos = Convert.ToBoolean(Funcoes.DbNull(reader, "ContaPontos")),
                                    alteraDescricao = Convert.ToBoolean(Funcoes.DbNull(reader, "AlteraDescrição")),
                                    precoVenda = Convert.ToDecimal(Funcoes.DbNull(reader, "Unitário")),
                                    precoOriginal = Convert.ToDecimal(Funcoes.DbNull(reader, "precoOriginal")),
                                    grupoOrcamento = Convert.ToString(Funcoes.DbNull(reader, "GrupoOrçamento"))
                                };
                                servico.desconto = CalculaDescontoUnitarioServico(servico);
                                // A positive discount with a positive sale price is kept, and
                                // pDesconto gets bruto / precoVenda as a ratio, not a percentage:
                                // bruto 120 over 100 gives 1.2. In every other case the discount
                                // is set to 0, so it never stays negative.
                                if (servico.desconto > 0 && servico.precoVenda > 0)
                                {
                                    servico.pDesconto = servico.bruto / servico.precoVenda;
                                }
                                else
                                    servico.desconto = 0;
                                servicos.Add(servico);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                    // Unlike most methods here, only the message is rethrown, without the source.
                    throw new Exception(ex.Message);
                }
                finally
                {
                    conexao.Close();
                }
            }
        }

        /// <summary>
        /// Returns a service line's discount for its whole quantity. When a nonzero bruto is below
        /// precoVenda it returns 0. Otherwise it measures from precoReal when bruto is below it,
        /// and from bruto when not. Examples: bruto 0, precoReal 120, precoVenda 100 and quantity 2
        /// give 40; bruto 130 with precoReal 120 gives (130 − 100) × 2 = 60.
        /// </summary>
        private decimal CalculaDescontoUnitarioServico(OrcamentoServicos serv)
        {
            if (serv.bruto != 0 && serv.bruto < serv.precoVenda)
                return 0;
            else if (serv.bruto < serv.precoReal)
                return (serv.precoReal - serv.precoVenda) * serv.quantidade;
            else
                return (serv.bruto - serv.precoVenda) * serv.quantidade;
        }

        /// <summary>
        /// Adds the worksheet's products to produtos, with brand, current price and average cost
        /// from the type-1 stock row of the quote's company. The stock join and the brand join are
        /// both INNER, so a product lacking either row is not loaded. Descriptions, points, the
        /// line discount and the discount ratio are set per row.
        /// </summary>
        private void PopularProdutosOrcamento(UnidadeModel unidade)
        {
            using (SqlConnection conexao = new SqlConnection(Funcoes.ConnString()))
            {
                conexao.Open();
                try
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.CommandText = @"SELECT 
	                                                OrçamentosProdutos.CodProduto,
	                                                OrçamentosProdutos.Quantidade,
	                                                OrçamentosProdutos.QtdadeSugerida,
	                                                OrçamentosProdutos.Unitário,
                                                    OrçamentosProdutos.PreçoReal,
                                                    ISNULL(Produtos.CodFabricante, 0) AS codFabricante,
	                                                Produtos.CobraLocado AS ForcaCobraLocado,
	                                                OrçamentosProdutos.CobraLocado AS CobraLocado,
	                                                OrçamentosProdutos.CustoGerencial,
	                                                DadosEntidades.Descreve AS Marca,
	                                                OrçamentosProdutos.Descrição,
	                                                OrçamentosProdutos.ContaPontos,
	                                                OrçamentosProdutos.QuantidadePontos,	
	                                                OrçamentosProdutos.GrupoOrçamento,
	                                                OrçamentosProdutos.Líquido,
	                                                OrçamentosProdutos.TotalLíquido,
	                                                OrçamentosProdutos.LocalInstalação ,
	                                                Produtos.ItemGeral,
                                                    Produtos.aplicaçao,
                                                    Produtos.unidade,
                                                    ISNULL(Produtos.ValorComodatoMensal, 0) AS ValorComodatoMensal,
                                                    Produtos.DescrAlternativa AS DescricaoAlternativa,
                                                    LocalizaProdutos.Preço AS precoOriginal,
                                                    LocalizaProdutos.CustoMédio
                                                    FROM OrçamentosProdutos
	                                                    INNER JOIN Produtos ON Produtos.CodProduto = OrçamentosProdutos.CodProduto
	                                                    INNER JOIN DadosEntidades ON Produtos.CodMarca = DadosEntidades.CodInterno
                                                        INNER JOIN LocalizaProdutos ON LocalizaProdutos.CodProduto = OrçamentosProdutos.CodProduto AND 
                                                                                       LocalizaProdutos.TipoEstoque = 1 and CodEmpresa = @codEmpresa
	                                                    WHERE OrçamentosProdutos.Planílha = @planilha
	                                                    ORDER BY OrçamentosProdutos.CodInterno
                                                                    ";
                        // codEmpresa must be set on this object before the call; BuscarOrcamento
                        // sets it from the quote row.
                        cmd.Parameters.Add("@planilha", SqlDbType.Int).Value = planilha;
                        cmd.Parameters.Add("@codEmpresa", SqlDbType.Int).Value = codEmpresa;
                        cmd.Connection = conexao;
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                OrcamentosProdutos produtoOrc = new OrcamentosProdutos
                                {
                                    codProduto = Convert.ToInt32(Funcoes.DbNull(reader, "CodProduto")),
                                    quantidade = Convert.ToDecimal(Funcoes.DbNull(reader, "Quantidade")),
                                    quantidadeSugerida = Convert.ToDecimal(Funcoes.DbNull(reader, "QtdadeSugerida")),
                                    codFabricante = Convert.ToString(Funcoes.DbNull(reader, "codFabricante")),
                                    precoVenda = Convert.ToDecimal(Funcoes.DbNull(reader, "Unitário")),
                                    custo = Convert.ToDecimal(Funcoes.DbNull(reader, "CustoGerencial")),
                                    unitario = Convert.ToDecimal(Funcoes.DbNull(reader, "PreçoReal")),
                                    precoReal = Convert.ToDecimal(Funcoes.DbNull(reader, "PreçoReal")),
                                    custoMedio = Convert.ToDecimal(Funcoes.DbNull(reader, "CustoMédio")),
                                    precoOriginal = Convert.ToDecimal(Funcoes.DbNull(reader, "precoOriginal")),
                                    liquido = Convert.ToDecimal(Funcoes.DbNull(reader, "Líquido")),
                                    totalLiquido = Convert.ToDecimal(Funcoes.DbNull(reader, "TotalLíquido")),
                                    forcaCobraLocado = Convert.ToBoolean(Funcoes.DbNull(reader, "ForcaCobraLocado")),
                                    itemGeral = Convert.ToBoolean(Funcoes.DbNull(reader, "ItemGeral")),
                                    marca = Convert.ToString(Funcoes.DbNull(reader, "Marca")),
                                    cobraLocado = Convert.ToBoolean(Funcoes.DbNull(reader, "CobraLocado")),
                                    ValorComodatoMensal = Convert.ToDecimal(Funcoes.DbNull(reader, "ValorComodatoMensal"))
                                };

                                // When the unit uses alternative descriptions, a non-empty
                                // DescrAlternativa from the catalogue replaces the description
                                // stored on the line.
                                if (unidade.UsaDescAlternativaOrcamento)
                                {
                                    string descAlt = Convert.ToString(Funcoes.DbNull(reader, "DescricaoAlternativa"));
                                    if (!string.IsNullOrEmpty(descAlt))
                                    {
                                        produtoOrc.descricao = descAlt;
                                    }
                                    else
                                    {
                                        produtoOrc.descricao = Funcoes.DbNull(reader, "Descrição").ToString();
                                    }
                                }
                                else
                                {
                                    produtoOrc.descricao = Funcoes.DbNull(reader, "Descrição").ToString();
                                }

                                // Points are set only when the line's ContaPontos flag is on;
                                // otherwise they stay 0.
                                produtoOrc.pontos = 0;
                                if (Convert.ToBoolean(Funcoes.DbNull(reader, "ContaPontos")))
                                    produtoOrc.pontos = Convert.ToDecimal(Funcoes.DbNull(reader, "QuantidadePontos"));
                                produtoOrc.grupoOrcamento = Convert.ToString(Funcoes.DbNull(reader, "GrupoOrçamento"));
                                // calcula o desconto unitario de cada produto
                                produtoOrc.desconto = CalculaDescontoUnitarioProduto(produtoOrc);
                                // pDesconto holds precoVenda / unitario as a ratio: unitario 120
                                // and precoVenda 90 give 0.75. A positive discount implies a
                                // nonzero unitario, so this division never divides by zero.
                                if (produtoOrc.desconto > 0)
                                    produtoOrc.pDesconto = produtoOrc.precoVenda / produtoOrc.unitario;
                                produtoOrc.aplicacao = Convert.ToString(Funcoes.DbNull(reader, "aplicaçao"));
                                produtoOrc.unidadeMedida = Convert.ToString(Funcoes.DbNull(reader, "unidade"));
                                produtoOrc.observacao = Convert.ToString(Funcoes.DbNull(reader, "LocalInstalação"));
                                // Trava para garantir que o desconto não fique negativo
                                if (produtoOrc.desconto < 0)
                                    produtoOrc.desconto = 0;
                                produtos.Add(produtoOrc);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                    throw new Exception(ex.Message);
                }
                finally
                {
                    conexao.Close();
                }
            }
        }

        /// <summary>
        /// Returns a product line's discount for its quantity: (unitario − precoVenda) × quantity,
        /// or 0 when a nonzero unitario is below the sale price. Example: unitario 120, precoVenda
        /// 100 and quantity 3 give 60. When unitario is 0 the result is −precoVenda × quantity,
        /// which the loader above then sets to 0.
        /// </summary>
        private decimal CalculaDescontoUnitarioProduto(OrcamentosProdutos prod)
        {
            if (prod.unitario != 0 && prod.unitario < prod.precoVenda)
                return 0;
            else
                return (prod.unitario - prod.precoVenda) * prod.quantidade;
        }

        /// <summary>
        /// Returns the products of any worksheet as a new list and leaves produtos untouched. There
        /// is no stock join, so products without a stock row are kept, and no current price,
        /// discount or description rule is applied. preco and precoVenda both take the stored
        /// Unitário, and points go through Convert.ToInt32, which rounds them to whole numbers.
        /// </summary>
        private List<OrcamentosProdutos> PopularProdutosOrcamento(int planilha)
        {
            using (SqlConnection conexao = new SqlConnection(Funcoes.ConnString()))
            {
                conexao.Open();
                List<OrcamentosProdutos> produtos = new List<OrcamentosProdutos>();
                try
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.CommandText = @"
                                                    SELECT 
	                                                    op.CodProduto,
	                                                    op.Quantidade,
	                                                    op.Unitário,
                                                        ISNULL(p.CodFabricante, 0) AS codFabricante,
	                                                    p.CobraLocado AS ForcaCobraLocado,
	                                                    op.CobraLocado AS CobraLocado,
	                                                    op.CustoGerencial,
	                                                    de.Descreve AS Marca,
	                                                    op.Descrição,
	                                                    op.ContaPontos,
	                                                    op.QuantidadePontos,	
	                                                    op.GrupoOrçamento,
                                                        op.PreçoReal,
                                                        op.Líquido,
                                                        op.TotalLíquido,
	                                                    p.ItemGeral,
                                                        ISNULL(p.ValorComodatoMensal, 0) AS ValorComodatoMensal
                                                    FROM OrçamentosProdutos op
	                                                    INNER JOIN Produtos p ON p.CodProduto = op.CodProduto
	                                                    INNER JOIN DadosEntidades de ON p.CodMarca = de.CodInterno
	                                                    WHERE op.Planílha = @planilha
	                                                    ORDER BY op.CodInterno
                                                                    ";
                        cmd.Parameters.Add("@planilha", SqlDbType.Int).Value = planilha;
                        cmd.Connection = conexao;
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                OrcamentosProdutos produtoOrc = new OrcamentosProdutos
                                {
                                    codProduto = Convert.ToInt32(Funcoes.DbNull(reader, "CodProduto")),
                                    quantidade = Convert.ToDecimal(Funcoes.DbNull(reader, "Quantidade")),
                                    codFabricante = Convert.ToString(Funcoes.DbNull(reader, "codFabricante")),
                                    preco = Convert.ToDecimal(Funcoes.DbNull(reader, "Unitário")),
                                    precoVenda = Convert.ToDecimal(Funcoes.DbNull(reader, "Unitário")),
                                    unitario = Convert.ToDecimal(Funcoes.DbNull(reader, "PreçoReal")),
                                    precoReal = Convert.ToDecimal(Funcoes.DbNull(reader, "PreçoReal")),
                                    custo = Convert.ToDecimal(Funcoes.DbNull(reader, "CustoGerencial")),
                                    forcaCobraLocado = Convert.ToBoolean(Funcoes.DbNull(reader, "ForcaCobraLocado")),
                                    itemGeral = Convert.ToBoolean(Funcoes.DbNull(reader, "ItemGeral")),
                                    marca = Convert.ToString(Funcoes.DbNull(reader, "Marca")),
                                    totalLiquido = Convert.ToDecimal(Funcoes.DbNull(reader, "TotalLíquido")),
                                    liquido = Convert.ToDecimal(Funcoes.DbNull(reader, "Líquido")),
                                    cobraLocado = Convert.ToBoolean(Funcoes.DbNull(reader, "CobraLocado")),
                                    descricao = Funcoes.DbNull(reader, "Descrição").ToString(),
                                    pontos = 0,
                                    ValorComodatoMensal = Convert.ToDecimal(Funcoes.DbNull(reader, "ValorComodatoMensal"))
                                };
                                if (Convert.ToBoolean(Funcoes.DbNull(reader, "ContaPontos")))
                                    produtoOrc.pontos = Convert.ToInt32(Funcoes.DbNull(reader, "QuantidadePontos"));
                                produtoOrc.grupoOrcamento = Convert.ToString(Funcoes.DbNull(reader, "GrupoOrçamento"));
                                produtos.Add(produtoOrc);
                            }
                        }
                    }
                    return produtos;
                }
                catch (Exception ex)
                {
                    LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                    throw new Exception(ex.Message);
                }
                finally
                {
                    conexao.Close();
                }
            }
        }

        /// <summary>
        /// Cancels a quote when usuarioLogado has ExcluiOrçamento = 1 in Senhas. The status change
        /// to C and the cancellation of the digital acceptance run in one ReadCommitted transaction
        /// on one connection, so both commit or neither does. Without the permission it throws an
        /// HTTP 500 response carrying a message for the user. It returns an empty string on
        /// success.
        /// </summary>
        public static string DesativarOrcamento(Orcamento orcamento)
        {
            // The login is written into the lookup text with its single quotes doubled; a null
            // login is treated as empty.
            if (Convert.ToInt32(Funcoes.Pesquisa("ExcluiOrçamento", "Senhas", "Usuário='" + (orcamento.usuarioLogado ?? "").Replace("'", "''") + "'")) == 1)
            {
                using (SqlConnection conexao = new SqlConnection(Funcoes.ConnString()))
                {
                    conexao.Open();
                    SqlTransaction trans = conexao.BeginTransaction(IsolationLevel.ReadCommitted);
                    try
                    {
                        using (SqlCommand cmd = new SqlCommand("", conexao, trans))
                        {
                            cmd.CommandText = "UPDATE Orçamentos SET Status = 'C' WHERE CodInterno = @codInterno";
                            cmd.Parameters.Add("@codInterno", SqlDbType.Int).Value = orcamento.codInterno;
                            cmd.ExecuteNonQuery();

                            // Desativa o Aceite Digital do Orçamento que estrá sendo cancelado
                            if (orcamento.aceDigitalCodigo != 0 || orcamento.aceDigitalAtdCodigo != 0)
                            {
                                // The acceptance is identified by type, client, acceptance service
                                // code and quote. CancelarAceite receives the same connection and
                                // transaction, so its writes belong to this unit of work.
                                AceiteDigital ad = new AceiteDigital
                                {
                                    tipo = orcamento.aceDigitalTipo,
                                    cliCodigo = orcamento.codCliente,
                                    adtCodigo = orcamento.aceDigitalAtdCodigo,
                                    orcCodigo = orcamento.codInterno
                                };
                                AceiteDigital.CancelarAceite(ad, orcamento.usuario, "Desativação Orçamento", conexao, trans);
                            }
                        }
                        trans.Commit();
                    }
                    catch (Exception ex)
                    {
                        // The rollback also undoes the status change. Here the error is rethrown
                        // without being logged.
                        trans.Rollback();
                        throw new Exception(ex.Message + " - " + ex.Source);
                    }
                }
            }
            else
            {
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.InternalServerError)
                {
                    Content = new StringContent("Usuário sem permissão para desativar o Orçamento, verifique com seu superior!")
                });
            }
            return "";
        }

        /// <summary>
        /// E-mails a quote as a PDF. The quote is reloaded by number, so the PDF shows stored data,
        /// while the variables in the subject and body come from the object passed in. The unit
        /// chooses between a custom template (ModeloOrcamento) and the built-in layout of
        /// CriarOrcamentoPDF. The send counts as successful only when Email.EnviarEmailMailer
        /// returns "sucesso". The method returns a confirmation text or throws ErroIntegraService.
        /// </summary>
        public static async Task<string> EnviaOrcamento(Orcamento orcamento, string email = "", bool exibeValores = true, string modeloOrcamento = "", string assuntoEmail = "")
        {
            try
            {
                Orcamento orcAux = new Orcamento();
                OrcamentoVariaveis orcVariaveis = new OrcamentoVariaveis(orcamento);
                orcAux = orcAux.BuscarOrcamento(orcamento.numOrcamento, orcamento.codEmpresa);
                UnidadeModel unidade = Unidade.BuscarUnidadePorEmpresa(orcamento.codEmpresa);
                // Unit texts from the Texto table: EmailOrc is the body and TEmailOrc the title,
                // and either may be empty.
                string textoUsuario = Funcoes.Nz(Funcoes.Pesquisa("Texto", "Texto", $"Unidade= {unidade.CodUnidade} And Identifica='EmailOrc'"), "").ToString();
                string tituloEmail = Funcoes.Nz(Funcoes.Pesquisa("Texto", "Texto", $"Unidade= {unidade.CodUnidade} And Identifica='TEmailOrc'"), "").ToString();

                // Variables in the title are replaced now; those in the body are replaced when the
                // mail is sent.
                if (!string.IsNullOrEmpty(tituloEmail))
                    tituloEmail = orcVariaveis.SubstituirVariaveis(tituloEmail);

                var anexo = string.Empty;
                if (unidade.UtilizaOrcamentoPersonalizado)
                    anexo = await ModeloOrcamento.GerarOrcamentoPDF(orcAux, orcamento.codEmpresa, exibeValores, modeloOrcamento);
                else
                {
                    // The built-in PDF is written to the unit's folder (or the temp folder) and
                    // copied to this local path. The path CriarOrcamentoPDF returns, which is used
                    // as the attachment, is the first of the two.
                    var caminho = ArquivoPortal.FormataDiretorioOrcamentoLocal(orcamento.numOrcamento, ".pdf");
                    anexo = await orcAux.CriarOrcamentoPDF(exibeValores, true, caminho);
                }

                // With no unit text, the body becomes a fixed sentence. The caller's message is
                // appended between HTML line breaks.
                textoUsuario = textoUsuario == "" ? "Anexo o orçamento conforme acordado." : textoUsuario;

                if (!string.IsNullOrEmpty(orcamento.mensagemEmail))
                    textoUsuario += "<br/><br/> " + orcamento.mensagemEmail + "<br/><br/> ";

                // An empty attachment path means the PDF was not produced, and that ends in an
                // error rather than a mail without an attachment.
                if (!anexo.Equals(string.Empty))
                {
                    // Copies go to the addresses stored in Senhas for the quote's owner (usuario),
                    // not for the login.
                    var emailCopias = Funcoes.Pesquisa("EmailCópias", "Senhas", String.Format("Usuário = '{0}'", orcamento.usuario?.Replace("'", "''")));
                    if (Email.EnviarEmailMailer(
                                orcamento.usuarioLogado,
                                string.IsNullOrEmpty(email) ? string.Empty : email,
                                String.Format("Orçamento nº {0} {1} {2}", orcamento.numOrcamento, string.IsNullOrEmpty(tituloEmail) ? string.Empty : tituloEmail, string.IsNullOrEmpty(assuntoEmail) ? string.Empty : assuntoEmail),
                                orcVariaveis.SubstituirVariaveis(textoUsuario),
                                anexo,
                                emailCopias != null ? emailCopias.ToString() : string.Empty,
                                false)
                                .Equals("sucesso"))
                    {
                        var origem = 0;
                        // Entity 81's Descreve for the unit decides the follow-up. When it is 0,
                        // empty or not a number, TryParse leaves origem at 0 and
                        // GeraAcaoVendaOrcamento is called with the prospect, the quote number and
                        // the address.
                        int.TryParse(Convert.ToString(Funcoes.Pesquisa("Descreve", "DadosEntidades", String.Format(" CodEntidade = 81 AND Unidade = {0}", unidade.CodUnidade))), out origem);
                        if (origem == 0)
                            GeraAcaoVendaOrcamento(orcamento.codProspect, orcamento.numOrcamento, email);

                        return "Email enviado com sucesso!";
                    }
                    else
                        throw new ErroIntegraService("Ocorreu um erro ao enviar orçamento por email, tente novamente mais tarde!");
                }
                else
                    throw new ErroIntegraService("Ocorreu um erro ao gerar o orçamento, tente novamente mais tarde!");
            }
            catch (ErroIntegraService ex)
            {
                // Both handlers log the error and rethrow the same exception object with throw ex.
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw ex;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw ex;
            }
        }
        /// <summary>
        /// Returns the address to send the quote to: the contact's e-mail when it is not empty,
        /// otherwise the quote's own, and otherwise it throws. email must not be null when the
        /// contact has no address.
        /// </summary>
        public string VerificaEmail()
        {
            var emailRetorno = Funcoes.Pesquisa("email", "ProspectsContatos", "CodContato = " + codContato).ToString();
            if (emailRetorno.Equals(string.Empty))
            {
                if (email.Equals(string.Empty))
                    throw new Exception("Não há e-mail cadastrado no propspect e no contato do orçamento.");
                else
                    emailRetorno = email;
            }
            return emailRetorno;
        }
        /// <summary>
        /// Builds the total row of one item group for the PDF tables, with cells that fill the
        /// table width exactly. Products: a label spanning 4 columns, then gross, discount and net,
        /// making 7 with discounts shown, or label and net making 5 without. Services: label, gross
        /// and discount making 6, or label and gross making 5. Only charged lines count, meaning
        /// cobraLocado lines or any line on a sale.
        /// </summary>
        private List<PdfPCell> GeraCelulasTotalizadoresGrupo(string grupoOrcamento, iTextSharp.text.Font fontDadosNegrito,bool exibeDescontos, char modalidade, bool calcularProduto = true)
        {
            List<PdfPCell> linhas = new List<PdfPCell>();
            var celula1 = new PdfPCell(new Phrase($"Total de {grupoOrcamento}", fontDadosNegrito)) { Border = 0, HorizontalAlignment = Element.ALIGN_RIGHT, Colspan = 4 };
            linhas.Add(celula1);

            decimal totalSemDesconto = 0, totalDescontoGrupo = 0;
            if (calcularProduto)
            {
                // Each product line's gross follows the drawn rows: precoVenda when unitario is 0,
                // otherwise the larger of the two, times quantity. By the time a group's total is
                // built, its lines' desconto already includes the general-discount share added
                // while those rows were drawn.
                totalSemDesconto = produtos.Where(produto => produto.grupoOrcamento.Equals(grupoOrcamento)).ToList().Aggregate(0.0m, (total, prod) =>
                {
                    if (prod.cobraLocado || modalidade == 'V')
                    {
                        total += prod.unitario == 0 ? prod.precoVenda * prod.quantidade : ((prod.unitario > prod.precoVenda ? prod.unitario : prod.precoVenda) * prod.quantidade);
                        totalDescontoGrupo += prod.desconto;
                    }
                    return total;
                });
            }
            else
            {
                // A service line's gross uses the larger of precoReal and bruto, times quantity.
                totalSemDesconto = servicos.Where(servico => servico.grupoOrcamento.Equals(grupoOrcamento)).ToList().Aggregate(0.0m, (total, serv) =>
                {
                    if (serv.cobraLocado || modalidade == 'V')
                    {
                        total += ((serv.bruto < serv.precoReal ? serv.precoReal : serv.bruto) * serv.quantidade);
                        totalDescontoGrupo += serv.desconto;
                    }
                    return total;
                });
            }
            // The format {0:0,0.00} uses the current culture's separators. It always shows at
            // least two integer digits, so 5 prints as 05.00 and 1234.5 as 1,234.50 in an
            // invariant culture.
            var celula2 = new PdfPCell(new Phrase("R$ " + String.Format("{0:0,0.00}", totalSemDesconto), fontDadosNegrito)) { Border = 0, HorizontalAlignment = Element.ALIGN_CENTER };
            // Products end with the group's net total (under Total Líquido, or under Total when
            // the discounts are hidden, as their rows show); services end with gross and discount.
            var ultimaCelula = new PdfPCell(new Phrase("R$ " + String.Format("{0:0,0.00}", totalSemDesconto - totalDescontoGrupo), fontDadosNegrito)) { Border = 0, HorizontalAlignment = Element.ALIGN_CENTER };
            if (exibeDescontos || !calcularProduto)
                linhas.Add(celula2);
            if (exibeDescontos)
            {
                var celula3 = new PdfPCell(new Phrase("R$ " + String.Format("{0:0,0.00}", calcularProduto ? totalDescontoGrupo : totalDescontoGrupo), fontDadosNegrito)) { Border = 0, HorizontalAlignment = Element.ALIGN_CENTER };
                linhas.Add(celula3);
            }
            if (calcularProduto)
                linhas.Add(ultimaCelula);
            return linhas;
        }

        /// <summary>
        /// Monta documento em PDF com dados dos orcamentos lidos
        /// </summary>
        public async Task<string> CriarOrcamentoPDF(bool exibeValores, bool novaVersao, string diretorioNovoArquivo)
        {
            // Builds the PDF in the unit's files folder, or in the system temp folder when the
            // unit uses S3. It then copies the file to diretorioNovoArquivo and returns the first
            // path with // turned into \. The object must be fully loaded, as BuscarOrcamento
            // leaves it: totals from CalcularTotais, every item list and condicoesPagamento. A4 is
            // 595 points wide, so 10-point margins leave the 575 that every table locks its width
            // to.
            var doc = new Document(PageSize.A4, 10f, 10f, 10f, 10f);
            // iTextSharp.LGPLv2.Core (the iTextSharp 4 port) leaves the file stream it writes open on doc.Close(), which
            // iTextSharp 5 closed: it is closed here after the document.
            FileStream arquivoPdf = null;

            try
            {
                var unidade = Unidade.BuscarUnidadePorEmpresa(codEmpresa);
                // Side effect: this object's codUnidade is overwritten with the company's unit.
                codUnidade = unidade.CodUnidade;

                //Cria o diretório caso não exista
                Funcoes.ValidaDiretorio(ArquivoPortal.DIRETORIO_TEMPORARIO_ORCAMENTOS_LOCAL);

                var diretorioArquivo = string.Empty;

                // With S3 the file goes to the system temp folder; otherwise it goes to the unit's
                // files folder, with every / in the path doubled.
                if (unidade.S3Ativo)
                    diretorioArquivo = $"{Path.GetTempPath()}Orc{numOrcamento}.pdf";
                else
                    diretorioArquivo = $"{Funcoes.RetornaPastaArquivos(unidade.CodUnidade).Replace("/", "//")}Orc{numOrcamento}.pdf";

                // arquivoPdf is assigned inside the call, so the catch block can close the stream
                // even when a later step fails.
                var writer = PdfWriter.GetInstance(doc, arquivoPdf = new FileStream(diretorioArquivo, FileMode.Create));

                //Configura as fontes
                var fontTitulo = FontFactory.GetFont("Tahoma", 12, Font.BOLD, BaseColor.BLACK);
                var fontNegrito = FontFactory.GetFont("Tahoma", 10, Font.BOLD, BaseColor.BLACK);
                var fontDados = FontFactory.GetFont("Tahoma", 9, Font.BOLD, BaseColor.BLACK);
                var fontTr = FontFactory.GetFont("Tahoma", 9, Font.NORMAL, BaseColor.BLACK);
                var fontDadosNegrito = FontFactory.GetFont("Tahoma", 8, Font.BOLD, BaseColor.BLACK);
                var fontDadosNormal = FontFactory.GetFont("Tahoma", 8, Font.NORMAL, BaseColor.BLACK);

                doc.Open();

                // When the company has logo bytes stored, they are drawn underneath the page
                // content at the top-left corner.
                var logoOrcamento = (byte[])Funcoes.Pesquisa("LogoOrçamentos", "Empresas", $"CodEmpresa={codEmpresa}", true);

                if (logoOrcamento != null)
                {
                    var imgOrcamento = Image.GetInstance(Inside.ServiceTools.Imagem.ObterImage(logoOrcamento), System.Drawing.Imaging.ImageFormat.Jpeg);

                    // A logo wider than the page is shrunk to fit the page. A narrower one keeps
                    // its width, fitted into a box as tall as the page is wide.
                    if (imgOrcamento.Width > doc.PageSize.Width)
                        imgOrcamento.ScaleToFit(doc.PageSize.Width, doc.PageSize.Height);
                    else
                        imgOrcamento.ScaleToFit(imgOrcamento.Width, doc.PageSize.Width);

                    // Places the logo at the left margin, with its top at the page's top edge
                    // minus the top margin.
                    imgOrcamento.SetAbsolutePosition(doc.LeftMargin, doc.PageSize.Height - imgOrcamento.ScaledHeight - doc.TopMargin);
                    writer.DirectContentUnder.SaveState();
                    writer.DirectContentUnder.AddImage(imgOrcamento, true);
                    writer.DirectContentUnder.RestoreState();
                }

                if (!unidade.S3Ativo)
                {
                    //Monta diretorio
                    var diretorio = Funcoes.RetornaPastaArquivos(unidade.CodUnidade).Replace("/", "//");

                    //LOGO
                    iTextSharp.text.Image imagemLogo = null;

                    // The folder's logo.jpg is used only without S3 and only when the company has
                    // no stored logo. It is fitted into 70 × 70 points and placed 25 points below
                    // the top edge.
                    if (File.Exists(diretorio + "logo.jpg") && logoOrcamento == null)
                    {
                        imagemLogo = iTextSharp.text.Image.GetInstance(diretorio + "logo.jpg");

                        if (imagemLogo != null)
                        {
                            imagemLogo.ScaleToFit(70, 70);
                            imagemLogo.SetAbsolutePosition(10, doc.PageSize.Height - imagemLogo.ScaledHeight - 25);
                            doc.Add(imagemLogo);
                        }
                    }
                }

                // orc is the single-column outer table. Each section below is built as its own
                // table and added to orc as one borderless cell, in the order the sections appear.
                var orc = new PdfPTable(1)
                {
                    TotalWidth = 575f,
                    WidthPercentage = 100f,
                    LockedWidth = true
                };

                var tabela = new PdfPTable(4)
                {
                    TotalWidth = 575f,
                    WidthPercentage = 100f,
                    LockedWidth = true
                };

                // Client block: four columns holding label and value pairs, with relative widths
                // 12, 49.8, 8.2 and 30. Some values span three columns to fill a row.
                float[] larguraC1T1 = { 12f, 49.8f, 8.2f, 30f };
                tabela.SetWidths(larguraC1T1);

                //Titulos
                var cell = new PdfPCell(new Phrase("Orçamento nº: " + numOrcamento.ToString() + " / " + DateTime.Now.Year, fontTitulo))
                {
                    Border = 0,
                    Colspan = 4,
                    HorizontalAlignment = 1,
                    PaddingTop = 20,
                    PaddingBottom = 10,
                };

                // The title uses the current year, not the emission year, after the quote number.
                tabela.AddCell(cell);

                if (titulo != "")
                {
                    cell = new PdfPCell(new Phrase(titulo, fontNegrito))
                    {
                        Border = 0,
                        Colspan = 4,
                        PaddingBottom = 10,
                        HorizontalAlignment = 1,
                    };
                    tabela.AddCell(cell);
                }

                var sTipo = " ";
                int itens;
                string colunas;
                // 'V' prints as a sale, 'L' as comodato or lease, and every other letter as
                // vehicle tracking.
                if (modalidade == 'V') sTipo = "Venda de Equipamento";
                else if (modalidade == 'L') sTipo = "Comodato/Locação de Equipamentos";
                else sTipo = "Rastreamento de Veículos";

                cell = new PdfPCell(new Phrase(sTipo, fontNegrito))
                {
                    Border = 0,
                    Colspan = 4,
                    PaddingBottom = 30,
                    HorizontalAlignment = 1
                };

                tabela.AddCell(cell);

                //Dados do Cliente
                cell = new PdfPCell(new Phrase("Cliente:", fontDados))
                {
                    Border = 0
                };
                tabela.AddCell(cell);

                var dadosCliente = codCliente + " " + clienteNome;
                cell = new PdfPCell(new Phrase(dadosCliente, fontTr))
                {
                    Border = 0,
                    Colspan = 3
                };
                tabela.AddCell(cell);

                cell = new PdfPCell(new Phrase("CNPJ/CPF:", fontDados))
                {
                    Border = 0
                };
                tabela.AddCell(cell);

                cell = new PdfPCell(new Phrase(CGCCPF, fontTr))
                {
                    Border = 0
                };
                tabela.AddCell(cell);

                cell = new PdfPCell(new Phrase("Inscrição:", fontDados))
                {
                    Border = 0
                };
                tabela.AddCell(cell);

                cell = new PdfPCell(new Phrase(inscricao, fontTr))
                {
                    Border = 0
                };
                tabela.AddCell(cell);

                cell = new PdfPCell(new Phrase("Endereço:", fontDados))
                {
                    Border = 0
                };
                tabela.AddCell(cell);

                cell = new PdfPCell(new Phrase(endereco, fontTr))
                {
                    Border = 0
                };
                tabela.AddCell(cell);

                cell = new PdfPCell(new Phrase("Numero:", fontDados))
                {
                    Border = 0
                };
                tabela.AddCell(cell);

                cell = new PdfPCell(new Phrase(numCasa, fontTr))
                {
                    Border = 0
                };
                tabela.AddCell(cell);

                cell = new PdfPCell(new Phrase("Bairro:", fontDados))
                {
                    Border = 0
                };
                tabela.AddCell(cell);

                cell = new PdfPCell(new Phrase(bairro, fontTr))
                {
                    Border = 0
                };
                tabela.AddCell(cell);

                cell = new PdfPCell(new Phrase("Cidade:", fontDados))
                {
                    Border = 0
                };
                tabela.AddCell(cell);

                cell = new PdfPCell(new Phrase(cidade + "/" + estado, fontTr))
                {
                    Border = 0
                };
                tabela.AddCell(cell);

                cell = new PdfPCell(new Phrase("Complemento:", fontDados))
                {
                    Border = 0
                };
                tabela.AddCell(cell);

                cell = new PdfPCell(new Phrase(complEndereco, fontTr))
                {
                    Border = 0,
                    Colspan = 3
                };
                tabela.AddCell(cell);

                cell = new PdfPCell(new Phrase("CEP:", fontDados))
                {
                    Border = 0
                };
                tabela.AddCell(cell);

                cell = new PdfPCell(new Phrase(cep, fontTr))
                {
                    Border = 0
                };
                tabela.AddCell(cell);

                cell = new PdfPCell(new Phrase("Telefone:", fontDados))
                {
                    Border = 0
                };
                tabela.AddCell(cell);

                cell = new PdfPCell(new Phrase(telefone, fontTr))
                {
                    Border = 0
                };
                tabela.AddCell(cell);

                cell = new PdfPCell(new Phrase("Contato:", fontDados))
                {
                    Border = 0
                };
                tabela.AddCell(cell);

                cell = new PdfPCell(new Phrase(nomeContato, fontTr))
                {
                    Border = 0
                };
                tabela.AddCell(cell);

                cell = new PdfPCell(new Phrase("Celular:", fontDados))
                {
                    Border = 0
                };
                tabela.AddCell(cell);

                cell = new PdfPCell(new Phrase(celular, fontTr))
                {
                    Border = 0
                };
                tabela.AddCell(cell);

                cell = new PdfPCell(new Phrase("E-mail:", fontDados))
                {
                    Border = 0
                };
                tabela.AddCell(cell);

                cell = new PdfPCell(new Phrase(email, fontTr))
                {
                    Border = 0,
                    Colspan = 3
                };
                tabela.AddCell(cell);

                cell = new PdfPCell(tabela)
                {
                    Border = 0,
                    PaddingBottom = 5
                };
                orc.AddCell(cell);

                // Dates row: six columns holding validity, emission and closing, each as a label
                // and value pair.
                tabela = new PdfPTable(6)
                {
                    TotalWidth = 575F,
                    WidthPercentage = 100,
                    LockedWidth = true
                };
                float[] larguraC2T1 = { 1.2f, 3.2f, 1.1f, 3.1f, 1.4f, 3.2f };
                tabela.SetWidths(larguraC2T1);

                cell = new PdfPCell(new Phrase("Valido até:", fontDados))
                {
                    Border = 0,
                };

                tabela.AddCell(cell);

                cell = new PdfPCell(new Phrase(string.Format("{0:dd/MM/yyyy}", validade), fontTr))
                {
                    Border = 0,
                };

                tabela.AddCell(cell);

                cell = new PdfPCell(new Phrase("Emissão:", fontDados))
                {
                    Border = 0,
                };

                tabela.AddCell(cell);

                cell = new PdfPCell(new Phrase(string.Format("{0:dd/MM/yyyy}", emissao), fontTr))
                {
                    Border = 0,
                };

                tabela.AddCell(cell);

                // The closing date's text equals that of year 1 when the quote has never been
                // closed, and both closing cells are then left empty.
                var semFechamento = fechamento.ToString("dd/MM/yyyy").Equals("01/01/0001");

                cell = new PdfPCell(new Phrase(semFechamento ? string.Empty : "Fechamento:", fontDados))
                {
                    Border = 0,
                };

                tabela.AddCell(cell);

                cell = new PdfPCell(new Phrase(semFechamento ? string.Empty : string.Format("{0:dd/MM/yyyy}", fechamento), fontTr))
                {
                    Border = 0,
                };

                tabela.AddCell(cell);

                cell = new PdfPCell(tabela)
                {
                    Border = 0,
                    PaddingBottom = 5
                };

                orc.AddCell(cell);

                // Products section, added only when there are products. With
                // ExibeDescontoOrcamento the table has 7 columns (code, product, quantity, unit
                // price, total, discounts, net); without it, 5.
                if (produtos.Count > 0)
                {
                    PdfPTable tb8 = new PdfPTable(unidade.ExibeDescontoOrcamento ? 7 : 5);
                    tb8.SpacingBefore = 5;
                    tb8.TotalWidth = 575f;
                    tb8.WidthPercentage = 100;
                    tb8.LockedWidth = true;
                    float[] widthsC8T8 = unidade.ExibeDescontoOrcamento ? new float[] { 10f, 40f, 10f, 10f, 10f, 10f, 10f } : new float[] { 12.5f, 50f, 12.5f, 12.5f, 12.5f };
                    tb8.SetWidths(widthsC8T8);

                    cell = new PdfPCell(new Phrase("Produtos", fontNegrito))
                    {
                        Border = 2,
                        Colspan = 7,
                        HorizontalAlignment = 1,
                        BackgroundColor = new BaseColor(232, 232, 232)
                    };

                    tb8.AddCell(cell);

                    cell = new PdfPCell(new Phrase("Código", fontDadosNegrito))
                    {
                        Border = 2,
                        HorizontalAlignment = 1
                    };

                    tb8.AddCell(cell);

                    cell = new PdfPCell(new Phrase("Produto", fontDadosNegrito))
                    {
                        Border = 2,
                        HorizontalAlignment = 1
                    };

                    tb8.AddCell(cell);

                    cell = new PdfPCell(new Phrase("Quantidade", fontDadosNegrito))
                    {
                        Border = 2,
                        HorizontalAlignment = 1
                    };

                    tb8.AddCell(cell);

                    // With exibeValores false, the price headings and cells are blank, and neither
                    // group totals nor the products summary are added. Group headings still
                    // appear.
                    cell = new PdfPCell(new Phrase(exibeValores ? "Unitário" : string.Empty, fontDadosNegrito))
                    {
                        Border = 2,
                        HorizontalAlignment = 1
                    };

                    tb8.AddCell(cell);

                    cell = new PdfPCell(new Phrase(exibeValores ? "Total" : string.Empty, fontDadosNegrito))
                    {
                        Border = 2,
                        HorizontalAlignment = 1
                    };

                    tb8.AddCell(cell);

                    if (unidade.ExibeDescontoOrcamento)
                    {
                        cell = new PdfPCell(new Phrase(exibeValores ? "Descontos" : string.Empty, fontDadosNegrito))
                        {
                            Border = 2,
                            HorizontalAlignment = 1
                        };

                        tb8.AddCell(cell);

                        cell = new PdfPCell(new Phrase(exibeValores ? "Total Líquido" : string.Empty, fontDadosNegrito))
                        {
                            Border = 2,
                            HorizontalAlignment = 1
                        };

                        tb8.AddCell(cell);
                    }

                    decimal total, total2, dValor;

                    // Lines are sorted by group before drawing, and the field is replaced by the
                    // sorted list. Groups are renamed OUTROS only afterwards, so lines that had no
                    // group come first.
                    produtos = produtos.OrderBy(produto => produto.grupoOrcamento).ToList();
                    for (itens = 0; itens < produtos.Count; itens++)
                    {
                        if (produtos[itens].grupoOrcamento.Equals(string.Empty))
                            produtos[itens].grupoOrcamento = "OUTROS";

                        // Lines with zero quantity are not drawn.
                        if (produtos[itens].quantidade > 0)
                        {
                            // A group heading comes before the first line and before each line
                            // whose group differs from the previous line's. When a heading follows
                            // earlier lines, the previous group's totals are added first.
                            if (produtos.Count(prod => !prod.grupoOrcamento.Equals(string.Empty)) > 0
                               && (itens.Equals(0) || (produtos[itens].grupoOrcamento != produtos[itens - 1].grupoOrcamento)))
                            {
                                if (!itens.Equals(0) && exibeValores)
                                    GeraCelulasTotalizadoresGrupo(produtos[itens - 1].grupoOrcamento, fontDadosNegrito, unidade.ExibeDescontoOrcamento, modalidade, true).ForEach(c => tb8.AddCell(c));

                                cell = new PdfPCell(new Phrase(produtos[itens].grupoOrcamento.ToString(), fontDadosNegrito))
                                {
                                    Colspan = 7,
                                    Border = 0,
                                };

                                tb8.AddCell(cell);
                            }

                            cell = new PdfPCell(new Phrase(produtos[itens].codProduto.ToString(), fontDadosNormal))
                            {
                                Border = 0,
                                HorizontalAlignment = 1
                            };
                            tb8.AddCell(cell);

                            cell = new PdfPCell(new Phrase(produtos[itens].descricao, fontDadosNormal))
                            {
                                Border = 0
                            };
                            tb8.AddCell(cell);

                            // Whole quantities print with no decimals and others with two, using
                            // Brazilian formatting, so 2.5 prints as 2,5.
                            colunas = produtos[itens].quantidade.ToString(produtos[itens].quantidade % 1 == 0 ? "N0" : "N2", CultureInfo.GetCultureInfo("pt-BR"));
                            cell = new PdfPCell(new Phrase(colunas, fontDadosNormal))
                            {
                                Border = 0,
                                HorizontalAlignment = 1
                            };
                            tb8.AddCell(cell);

                            total = 0;
                            total2 = 0;

                            // The same unit-price rule as CalcularTotais: precoVenda when unitario
                            // is 0, otherwise the larger of unitario and precoVenda.
                            dValor = produtos[itens].unitario == 0 ? produtos[itens].precoVenda : produtos[itens].unitario > produtos[itens].precoVenda ? produtos[itens].unitario : produtos[itens].precoVenda;

                            if ((produtos[itens].cobraLocado || modalidade.Equals('V')) && exibeValores)
                                colunas = "R$ " + string.Format("{0:0,0.00}", dValor);
                            else
                                colunas = exibeValores ? "R$ 0,00" : string.Empty;

                            cell = new PdfPCell(new Phrase(colunas, fontDadosNormal))
                            {
                                Border = 0,
                                HorizontalAlignment = 1
                            };
                            tb8.AddCell(cell);

                            if ((produtos[itens].cobraLocado || modalidade.Equals('V')) && exibeValores)
                            {
                                // The general percentage is added to the line's own discount on
                                // the object itself. For example, precoVenda 100, quantity 2 and
                                // pDesconto 10 add 20. The group totals and the products summary
                                // below read this changed value.
                                produtos[itens].desconto += produtos[itens].precoVenda * ((decimal)pDesconto / 100) * produtos[itens].quantidade;
                                total2 = dValor * produtos[itens].quantidade;
                                // The net line total is unit price × quantity minus discount.
                                // Uncharged lines, and every line when values are hidden, leave
                                // both totals at 0.
                                total = total2 - produtos[itens].desconto;
                            }

                            if (unidade.ExibeDescontoOrcamento)
                            {
                                cell = new PdfPCell(new Phrase(exibeValores ? "R$ " + string.Format("{0:0,0.00}", total2) : string.Empty, fontDadosNormal))
                                {
                                    Border = 0,
                                    HorizontalAlignment = 1
                                };
                                tb8.AddCell(cell);

                                cell = new PdfPCell(new Phrase(exibeValores ? "R$ " + string.Format("{0:0,0.00}", produtos[itens].desconto) : string.Empty, fontDadosNormal))
                                {
                                    Border = 0,
                                    HorizontalAlignment = 1
                                };
                                tb8.AddCell(cell);
                            }

                            cell = new PdfPCell(new Phrase(exibeValores ? "R$ " + string.Format("{0:0,0.00}", total) : string.Empty, fontDadosNormal))
                            {
                                Border = 0,
                                HorizontalAlignment = 1
                            };
                            tb8.AddCell(cell);

                            // After the last drawn line, its group's totals close the table.
                            if (itens.Equals(produtos.Count - 1) && exibeValores)
                                GeraCelulasTotalizadoresGrupo(produtos[itens].grupoOrcamento, fontDadosNegrito, unidade.ExibeDescontoOrcamento, modalidade, true).ForEach(c => tb8.AddCell(c));
                        }
                    }
                    if (exibeValores)
                    {
                        // The percentage formula reduces to the summed line discounts × 100 /
                        // totalProdutos. For example, a total of 1000 with 50 in discounts gives 5
                        // %, a discount of 50 and a net of 950. A zero total leaves 0 %.
                        // totalProdutos is the gross from CalcularTotais.
                        decimal percentualDesconto = new decimal(0);
                        if (totalProdutos != new decimal(0))
                            percentualDesconto = ((totalProdutos - (totalProdutos - produtos.Sum(x => x.desconto))) * new decimal(100)) / totalProdutos;

                        if (unidade.ExibeDescontoOrcamento)
                        {
                            cell = new PdfPCell(new Phrase("Total Bruto de Produtos:", fontDadosNegrito))
                            {
                                Border = 1,
                                HorizontalAlignment = 2,
                                Colspan = unidade.ExibeDescontoOrcamento ? 5 : 3
                            };
                            tb8.AddCell(cell);

                            colunas = "R$ " + string.Format("{0:0,0.00}", totalProdutos);
                            cell = new PdfPCell(new Phrase(colunas, fontDadosNormal))
                            {
                                Border = 1,
                                HorizontalAlignment = 2,
                                Colspan = 2
                            };
                            tb8.AddCell(cell);

                            cell = new PdfPCell(new Phrase("Descontos:", fontDadosNegrito))
                            {
                                Border = 0,
                                HorizontalAlignment = 2,
                                Colspan = 5
                            };
                            tb8.AddCell(cell);

                            colunas = string.Format("{0:0,0.00}", percentualDesconto) + " %";
                            cell = new PdfPCell(new Phrase(colunas, fontDadosNormal))
                            {
                                Border = 0,
                                HorizontalAlignment = 2
                            };
                            tb8.AddCell(cell);

                            colunas = "R$ " + string.Format("{0:0,0.00}", totalProdutos * (percentualDesconto / new decimal(100)));
                            cell = new PdfPCell(new Phrase(colunas, fontDadosNormal))
                            {
                                Border = 0,
                                HorizontalAlignment = 2
                            };
                            tb8.AddCell(cell);
                        }
                        // The net products total always appears. Without discounts its label spans
                        // 3 columns and the value 2, filling the 5; with discounts the spans are 5
                        // and 2.
                        cell = new PdfPCell(new Phrase("Total de Produtos:", fontDadosNegrito))
                        {
                            Border = 0,
                            HorizontalAlignment = 2,
                            Colspan = unidade.ExibeDescontoOrcamento ? 5 : 3
                        };
                        tb8.AddCell(cell);

                        colunas = "R$ " + string.Format("{0:0,0.00}", totalProdutos - totalProdutos * (percentualDesconto / new decimal(100)));
                        cell = new PdfPCell(new Phrase(colunas, fontDadosNormal))
                        {
                            Border = 0,
                            HorizontalAlignment = 2,
                            Colspan = 2
                        };
                        tb8.AddCell(cell);
                    }

                    cell = new PdfPCell(tb8)
                    {
                        Border = 0,
                        PaddingBottom = 5
                    };
                    orc.AddCell(cell);
                }

                // Services section: 6 columns with discounts (code, service, quantity, unit price,
                // total, discount), otherwise 5. Services have no net column; their net total
                // appears only in the summary.
                if (servicos.Count > 0)
                {
                    PdfPTable tbRodape = new PdfPTable(unidade.ExibeDescontoOrcamento ? 6 : 5);
                    tbRodape.TotalWidth = 575;
                    tbRodape.WidthPercentage = 100;
                    tbRodape.LockedWidth = true;
                    tbRodape.SpacingBefore = 5;
                    float[] larguraC8T8 = unidade.ExibeDescontoOrcamento ? new float[] { 10f, 50f, 10f, 10f, 10f, 10f } : new float[] { 12.5f, 50f, 12.5f, 12.5f, 12.5f };
                    tbRodape.SetWidths(larguraC8T8);

                    cell = new PdfPCell(new Phrase("Serviços", fontNegrito))
                    {
                        Border = 2,
                        Colspan = 6,
                        HorizontalAlignment = 1,
                        BackgroundColor = new BaseColor(232, 232, 232)
                    };

                    tbRodape.AddCell(cell);

                    cell = new PdfPCell(new Phrase("Código", fontDadosNegrito))
                    {
                        Border = 2,
                        HorizontalAlignment = 1
                    };

                    tbRodape.AddCell(cell);

                    cell = new PdfPCell(new Phrase("Serviço", fontDadosNegrito))
                    {
                        Border = 2,
                        HorizontalAlignment = 1
                    };

                    tbRodape.AddCell(cell);

                    cell = new PdfPCell(new Phrase("Quantidade", fontDadosNegrito))
                    {
                        Border = 2,
                        HorizontalAlignment = 1
                    };

                    tbRodape.AddCell(cell);

                    cell = new PdfPCell(new Phrase(exibeValores ? "Unitário" : string.Empty, fontDadosNegrito))
                    {
                        Border = 2,
                        HorizontalAlignment = 1
                    };

                    tbRodape.AddCell(cell);

                    cell = new PdfPCell(new Phrase(exibeValores ? "Total" : string.Empty, fontDadosNegrito))
                    {
                        Border = 2,
                        HorizontalAlignment = 1
                    };

                    tbRodape.AddCell(cell);

                    if (unidade.ExibeDescontoOrcamento)
                    {
                        cell = new PdfPCell(new Phrase(exibeValores ? "Desconto" : string.Empty, fontDadosNegrito))
                        {
                            Border = 2,
                            HorizontalAlignment = 1
                        };

                        tbRodape.AddCell(cell);
                    }

                    // Sorted by group like the products, so lines with no group come first, as
                    // OUTROS.
                    servicos = servicos.OrderBy(x => x.grupoOrcamento).ToList();

                    for (itens = 0; itens < servicos.Count; itens++)
                    {
                        if (servicos[itens].grupoOrcamento.Equals(string.Empty))
                            servicos[itens].grupoOrcamento = "OUTROS";

                        if (servicos[itens].quantidade > 0)
                        {
                            // The Any lambda ignores its element. With a non-empty list this test
                            // is simply: the first line, or a group different from the previous
                            // line's.
                            if (servicos.Any(servico => itens.Equals(0) || !servicos[itens].grupoOrcamento.Equals(servicos[itens - 1].grupoOrcamento)))
                            {
                                if (!itens.Equals(0) && exibeValores)
                                    GeraCelulasTotalizadoresGrupo(servicos[itens - 1].grupoOrcamento, fontDadosNegrito, unidade.ExibeDescontoOrcamento, modalidade, false).ForEach(c => tbRodape.AddCell(c));

                                cell = new PdfPCell(new Phrase(servicos[itens].grupoOrcamento.ToString(), fontDadosNegrito))
                                {
                                    Colspan = unidade.ExibeDescontoOrcamento ? 6 : 5,
                                    Border = 0,
                                };

                                tbRodape.AddCell(cell);
                            }

                            cell = new PdfPCell(new Phrase(servicos[itens].codServico.ToString(), fontDadosNormal))
                            {
                                Border = 0,
                                HorizontalAlignment = 1
                            };

                            tbRodape.AddCell(cell);

                            cell = new PdfPCell(new Phrase(servicos[itens].descricao, fontDadosNormal))
                            {
                                Border = 0
                            };
                            tbRodape.AddCell(cell);

                            colunas = servicos[itens].quantidade.ToString(servicos[itens].quantidade % 1 == 0 ? "N0" : "N2", CultureInfo.GetCultureInfo("pt-BR"));
                            cell = new PdfPCell(new Phrase(colunas, fontDadosNormal))
                            {
                                Border = 0,
                                HorizontalAlignment = 1
                            };
                            tbRodape.AddCell(cell);

                            // A service row's unit price: precoVenda when bruto is 0, otherwise
                            // the larger of precoReal and bruto.
                            var dValor = servicos[itens].bruto == 0 ? servicos[itens].precoVenda : servicos[itens].precoReal > servicos[itens].bruto ? servicos[itens].precoReal : servicos[itens].bruto;
                            // && binds before ||, so a sale always takes the price. The cell is
                            // blanked below anyway when values are hidden.
                            if (modalidade == 'V' || servicos[itens].cobraLocado && exibeValores)
                                colunas = "R$ " + string.Format("{0:0,0.00}", dValor);
                            else
                                colunas = "R$ 0,00";

                            cell = new PdfPCell(new Phrase(exibeValores ? colunas : string.Empty, fontDadosNormal))
                            {
                                Border = 0,
                                HorizontalAlignment = 1
                            };
                            tbRodape.AddCell(cell);

                            // The unit price is rounded to two decimals before the multiplication:
                            // 33.335 × 3 prints 100.02, which is 33.34 × 3.
                            if (modalidade == 'V' || servicos[itens].cobraLocado && exibeValores)
                                colunas = "R$ " + string.Format("{0:0,0.00}", Math.Round(dValor, 2) * servicos[itens].quantidade);
                            else
                                colunas = "R$ 0,00";

                            cell = new PdfPCell(new Phrase(exibeValores ? colunas : string.Empty, fontDadosNormal))
                            {
                                Border = 0,
                                HorizontalAlignment = 1
                            };
                            tbRodape.AddCell(cell);

                            if (unidade.ExibeDescontoOrcamento)
                            {
                                cell = new PdfPCell(new Phrase(exibeValores ? "R$ " + string.Format("{0:0,0.00}", servicos[itens].desconto) : string.Empty, fontDadosNormal))
                                {
                                    Border = 0,
                                    HorizontalAlignment = 1
                                };
                                tbRodape.AddCell(cell);
                            }
                        }

                        // The last group's totals are added after the final line, even when that
                        // line has zero quantity and was not drawn.
                        if (itens.Equals(servicos.Count - 1) && exibeValores)
                            GeraCelulasTotalizadoresGrupo(servicos[itens].grupoOrcamento, fontDadosNegrito, unidade.ExibeDescontoOrcamento, modalidade, false)
                                .ForEach(celulaGrupo => tbRodape.AddCell(celulaGrupo));
                    }

                    if (exibeValores)
                    {
                        decimal totalDesconto = 0;
                        // The gross sums only charged lines, while totalDesconto adds every line's
                        // discount as the lambda runs.
                        var totalBruto = servicos.Sum(x =>
                        {
                            totalDesconto += x.desconto;
                            return x.cobraLocado || modalidade == 'V' ? (x.bruto == 0 ? x.precoVenda : (x.bruto < x.precoReal ? x.precoReal : x.bruto)) * x.quantidade : 0;
                        });

                        decimal percentualDesconto = new decimal(0);
                        // A zero gross leaves 0 %. Otherwise, for example, a discount of 45 over a
                        // gross of 450 gives 10 %.
                        if (totalBruto != new decimal(0))
                            percentualDesconto = (totalDesconto * new decimal(100)) / totalBruto;

                        if (unidade.ExibeDescontoOrcamento)
                        {
                            cell = new PdfPCell(new Phrase("Total Bruto de Serviços:", fontDadosNegrito))
                            {
                                Border = 1,
                                HorizontalAlignment = 2,
                                Colspan = 4
                            };
                            tbRodape.AddCell(cell);

                            colunas = "R$ " + string.Format("{0:0,0.00}", totalBruto);
                            cell = new PdfPCell(new Phrase(colunas, fontDadosNormal))
                            {
                                Border = 1,
                                HorizontalAlignment = 2,
                                Colspan = 2
                            };
                            tbRodape.AddCell(cell);

                            cell = new PdfPCell(new Phrase("Descontos:", fontDadosNegrito))
                            {
                                Border = 0,
                                HorizontalAlignment = 2,
                                Colspan = 4
                            };
                            tbRodape.AddCell(cell);

                            colunas = string.Format("{0:0,0.00}", percentualDesconto) + " %";
                            cell = new PdfPCell(new Phrase(colunas, fontDadosNormal))
                            {
                                Border = 0,
                                HorizontalAlignment = 2
                            };
                            tbRodape.AddCell(cell);

                            colunas = "R$ " + string.Format("{0:0,0.00}", totalDesconto);
                            cell = new PdfPCell(new Phrase(colunas, fontDadosNormal))
                            {
                                Border = 0,
                                HorizontalAlignment = 2
                            };
                            tbRodape.AddCell(cell);
                        }

                        cell = new PdfPCell(new Phrase("Total de Serviços:", fontDadosNegrito))
                        {
                            Border = 0,
                            HorizontalAlignment = 2,
                            Colspan = 4
                        };
                        tbRodape.AddCell(cell);

                        // The net services total is gross minus discounts, for example 450 − 45 =
                        // 405.
                        colunas = "R$ " + string.Format("{0:0,0.00}", totalBruto - totalDesconto);
                        cell = new PdfPCell(new Phrase(colunas, fontDadosNormal))
                        {
                            Border = 0,
                            HorizontalAlignment = 2,
                            Colspan = 2
                        };
                        tbRodape.AddCell(cell);
                    }

                    cell = new PdfPCell(tbRodape)
                    {
                        Border = 0,
                        PaddingBottom = 5
                    };
                    orc.AddCell(cell);
                }

                //Totalizador geral de produto e serviços
                PdfPTable tb10 = new PdfPTable(5);
                tb10.TotalWidth = 575;
                tb10.WidthPercentage = 100;
                tb10.LockedWidth = true;
                float[] larguraC10T10 = { 1.2f, 6.8f, 1.2f, 2f, 2f };
                tb10.SetWidths(larguraC10T10);

                cell = new PdfPCell(new Phrase("Total Geral:", fontDados))
                {
                    Border = 1,
                    HorizontalAlignment = 2,
                    Colspan = 3
                };
                tb10.AddCell(cell);

                // The general total is the sum of the two net totals from CalcularTotais, not of
                // the amounts shown above. It is also the amount the payment rows below divide and
                // finance.
                var value = totalLiquidoProdutos + totalLiquidoServicos;
                colunas = "R$ " + string.Format("{0:0,0.00}", value);
                cell = new PdfPCell(new Phrase(colunas, fontDados))
                {
                    Border = 1,
                    HorizontalAlignment = 2,
                    Colspan = 2
                };
                tb10.AddCell(cell);

                cell = new PdfPCell(tb10)
                {
                    Border = 0,
                    PaddingBottom = 5
                };
                orc.AddCell(cell);

                //Mensalidades
                if ((valorMonitoramento + valorComodato) > 0 || servicosAdicionais.Count > 0)
                {
                    // The monthly block appears only when monitoring plus comodato is positive or
                    // the quote has additional services. It uses two columns, label and amount.
                    var tb11 = new PdfPTable(2)
                    {
                        TotalWidth = 575f,
                        WidthPercentage = 100,
                        SpacingBefore = 5,
                        LockedWidth = true
                    };

                    var larguraC11T11 = new float[] { 9.2f, 4f };
                    tb11.SetWidths(larguraC11T11);

                    cell = new PdfPCell(new Phrase("Cobrança Mensal", fontNegrito))
                    {
                        Border = 2,
                        Colspan = 5,
                        HorizontalAlignment = 1,
                        BackgroundColor = new BaseColor(232, 232, 232)
                    };

                    tb11.AddCell(cell);

                    // Tracking quotes also show the number of vehicles from the header field.
                    if (modalidade == 'R')
                    {
                        cell = new PdfPCell(new Phrase("Quantidade de Veículos:", fontTr))
                        {
                            Border = 0
                        };

                        tb11.AddCell(cell);

                        colunas = veiculosQuantidade.ToString();
                        cell = new PdfPCell(new Phrase(colunas, fontTr))
                        {
                            Border = 0,
                            HorizontalAlignment = 2
                        };

                        tb11.AddCell(cell);
                    }

                    if (valorMonitoramento > 0)
                    {
                        cell = new PdfPCell(new Phrase("Valor Mensal:", fontTr))
                        {
                            Border = 0
                        };

                        tb11.AddCell(cell);

                        colunas = "R$ " + string.Format("{0:0,0.00}", valorMonitoramento);
                        cell = new PdfPCell(new Phrase(colunas, fontTr))
                        {
                            Border = 0,
                            HorizontalAlignment = 2
                        };

                        tb11.AddCell(cell);
                    }

                    if (valorComodato > 0)
                    {
                        cell = new PdfPCell(new Phrase("Valor Mensal Locação:", fontTr))
                        {
                            Border = 0
                        };

                        tb11.AddCell(cell);

                        colunas = "R$ " + string.Format("{0:0,0.00}", valorComodato);
                        cell = new PdfPCell(new Phrase(colunas, fontTr))
                        {
                            Border = 0,
                            HorizontalAlignment = 2
                        };

                        tb11.AddCell(cell);
                    }

                    decimal somatoriaServicosAdicionais = 0;
                    for (int i = 0; i < servicosAdicionais.Count; i++)
                    {
                        cell = new PdfPCell(new Phrase(servicosAdicionais[i].descreve + ":", fontTr))
                        {
                            Border = 0
                        };

                        tb11.AddCell(cell);

                        colunas = "R$ " + string.Format("{0:0,0.00}", servicosAdicionais[i].valor);
                        cell = new PdfPCell(new Phrase(colunas, fontTr))
                        {
                            Border = 0,
                            HorizontalAlignment = 2
                        };

                        tb11.AddCell(cell);

                        somatoriaServicosAdicionais += servicosAdicionais[i].valor;
                    }

                    cell = new PdfPCell(new Phrase("Valor Total da Mensalidade:", fontDados))
                    {
                        Border = 0
                    };

                    tb11.AddCell(cell);

                    // The monthly total is comodato + monitoring + each additional service's valor
                    // as stored; valor is not multiplied by quantity here.
                    colunas = "R$ " + string.Format("{0:0,0.00}", valorComodato + valorMonitoramento + somatoriaServicosAdicionais);
                    cell = new PdfPCell(new Phrase(colunas, fontDados))
                    {
                        Border = 0,
                        HorizontalAlignment = 2
                    };

                    tb11.AddCell(cell);

                    cell = new PdfPCell(tb11)
                    {
                        Border = 0,
                        PaddingBottom = 5,
                        HorizontalAlignment = 3,
                    };

                    orc.AddCell(cell);
                }

                // Chooses the payment conditions to print: the quote's own list when it has
                // entries, otherwise its single condition, otherwise every active condition of its
                // payment form. List codes are bound as @condicao0, @condicao1 and so on, one
                // parameter per entry.
                string sSql;
                var parametrosSql = new List<SqlParameter>();
                sSql = "Select * From CondiçõesPagto Where ";
                if (condicoesPagamento.Count > 0)
                {
                    sSql += "CodCondição IN (";

                    for (int i = 0; i < condicoesPagamento.Count; i++)
                    {
                        if (i > 0)
                        {
                            sSql += " , ";
                        }

                        sSql = $"{sSql}@condicao{i}";
                        parametrosSql.Add(new SqlParameter($"@condicao{i}", condicoesPagamento[i].codCondicao));
                    }

                    sSql += ")";
                }
                else if (condicaoPagamento != 0)
                {
                    sSql += "CodCondição = @condicaoPagamento";
                    parametrosSql.Add(new SqlParameter("@condicaoPagamento", condicaoPagamento));
                }
                else
                {
                    sSql += "CodFormaPagto = @formaPagamento And Isnull(CondInativa,0)=0";
                    parametrosSql.Add(new SqlParameter("@formaPagamento", formaPagamento));
                }

                // Rows are sorted by the entry flag descending, so S rows come before E rows, then
                // by the day columns.
                sSql += " Order By Entrada Desc, Data1, Data2, Data3, Data4, Data5, Data6, Data7, Data8, Data9, Data10";

                using (SqlConnection objSQLConnection = new SqlConnection(Funcoes.ConnString(false)))
                {
                    objSQLConnection.Open();

                    using (SqlCommand objSQLCommand = new SqlCommand())
                    {
                        objSQLCommand.Connection = objSQLConnection;
                        objSQLCommand.CommandText = sSql;
                        objSQLCommand.Parameters.AddRange(parametrosSql.ToArray());
                        using (SqlDataReader objSQLDataReader = objSQLCommand.ExecuteReader())
                        {
                            if (objSQLDataReader.HasRows)
                            {
                                PdfPTable tb12 = new PdfPTable(5)
                                {
                                    TotalWidth = 575f,
                                    WidthPercentage = 100f,
                                    SpacingBefore = 5,
                                    LockedWidth = true,
                                };

                                float[] larguraC12T12 = { 1.5f, 4.5f, 2f, 2f, 3.2f };
                                tb12.SetWidths(larguraC12T12);

                                cell = new PdfPCell(new Phrase("Condições de Pagamento", fontNegrito))
                                {
                                    Border = 2,
                                    Colspan = 5,
                                    HorizontalAlignment = 1,
                                    BackgroundColor = new BaseColor(232, 232, 232)
                                };

                                tb12.AddCell(cell);

                                cell = new PdfPCell(new Phrase("Entrada", fontDadosNegrito))
                                {
                                    Border = 2,
                                    HorizontalAlignment = 1
                                };

                                tb12.AddCell(cell);

                                cell = new PdfPCell(new Phrase("Condições de Pagamento", fontDadosNegrito))
                                {
                                    Border = 2,
                                    HorizontalAlignment = 1
                                };

                                tb12.AddCell(cell);

                                cell = new PdfPCell(new Phrase("Entrada", fontDadosNegrito))
                                {
                                    Border = 2,
                                    HorizontalAlignment = 1
                                };

                                tb12.AddCell(cell);

                                cell = new PdfPCell(new Phrase("Parcelas", fontDadosNegrito))
                                {
                                    Border = 2,
                                    HorizontalAlignment = 1
                                };

                                tb12.AddCell(cell);

                                cell = new PdfPCell(new Phrase("Valor Final", fontDadosNegrito))
                                {
                                    Border = 2,
                                    HorizontalAlignment = 1
                                };

                                tb12.AddCell(cell);

                                // These are declared outside the row loop. Each row sets iVlrParc
                                // and iTotal, while iEnt keeps its last value until an entry row
                                // sets it again.
                                string sDias = "";
                                decimal iParc, iTotal, iEnt, iVlrParc, iTaxaMes;
                                iEnt = 0;
                                iVlrParc = 0;
                                iTotal = 0;
                                iTaxaMes = 0;
                                int ii = 0;

                                while (objSQLDataReader.Read())
                                {
                                    sDias = "";
                                    ii = 0;
                                    // Monthly rate as a fraction: JuroDiário × 30 / 100, so 0.1
                                    // gives 0.03 per period.
                                    iTaxaMes = Convert.ToDecimal(Funcoes.DbNull(objSQLDataReader, "JuroDiário")) * 30 / 100;

                                    //Capta os Dias
                                    for (int aux = 1; aux <= 10; aux++)
                                    {
                                        // Each filled column from Data1 to Data10 is one
                                        // instalment. Its text is appended to the day list and
                                        // counted in ii: Data1 30, Data2 60 and Data3 90 give ' 30
                                        // 60 90' and ii = 3.
                                        if (Convert.ToString(Funcoes.DbNull(objSQLDataReader, "Data" + aux)) != "")
                                        {
                                            sDias += " " + Convert.ToString(Funcoes.DbNull(objSQLDataReader, "Data" + aux));
                                            ii++;
                                        }
                                    }
                                    //Valor da Entrada
                                    if (objSQLDataReader["Entrada"].ToString() == "E")
                                    {
                                        // With no stored entry, the total is split into ii + 1
                                        // equal parts and the entry takes one of them: a total of
                                        // 1000 with 3 day columns gives 250. A stored entry is
                                        // used as it is.
                                        iEnt = (valorEntrada.Equals(0)) ? Math.Round(value / (ii + 1), 2) : Convert.ToDecimal(valorEntrada);
                                        iParc = value - iEnt;
                                        // Financial.Pmt takes the financed amount as a negative
                                        // present value so that the payment comes out positive.
                                        // The instalment count is the number of filled Data
                                        // columns, the rate is the monthly rate, and payments fall
                                        // at the end of each period. With no Data column the rest
                                        // is one payment, as Pmt refuses zero periods.
                                        iVlrParc = ii == 0 ? iParc : Convert.ToDecimal(Financial.Pmt(Convert.ToDouble(iTaxaMes), Convert.ToDouble(ii), Convert.ToDouble(iParc * -1), 0, DueDate.EndOfPeriod));
                                        // Example: a total of 1000 with an entry of 250 leaves 750
                                        // financed over 3 periods at 0.03. That gives about 265.15
                                        // per instalment and a final value of about 1045.44.
                                        iTotal = (iVlrParc * Math.Max(ii, 1)) + iEnt;
                                    }
                                    else
                                    {
                                        // Without an entry, the whole general total is financed
                                        // over the filled Data columns; with none (cash) it is one
                                        // payment of the whole total.
                                        iVlrParc = ii == 0 ? value : Convert.ToDecimal(Financial.Pmt(Convert.ToDouble(iTaxaMes), Convert.ToDouble(ii), Convert.ToDouble(value * -1), 0, DueDate.EndOfPeriod));
                                        // Example without an entry: 1000 over 2 periods at 0.03
                                        // gives about 522.61 per instalment, about 1045.22 in all.
                                        iTotal = iVlrParc * Math.Max(ii, 1);
                                    }

                                    cell = new PdfPCell(new Phrase(objSQLDataReader["Entrada"].ToString(), fontDadosNormal))
                                    {
                                        Border = 0,
                                        HorizontalAlignment = 1
                                    };
                                    tb12.AddCell(cell);

                                    cell = new PdfPCell(new Phrase($"{sDias} DIAS", fontDadosNormal))
                                    {
                                        Border = 0,
                                        HorizontalAlignment = 3
                                    };
                                    tb12.AddCell(cell);

                                    // The entry cell is left blank when iEnt is 0.
                                    cell = new PdfPCell(new Phrase(iEnt.Equals(0) ? string.Empty : $"R$ {string.Format("{0:0,0.00}", iEnt)}", fontDadosNormal))
                                    {
                                        Border = 0,
                                        HorizontalAlignment = 1
                                    };
                                    tb12.AddCell(cell);

                                    cell = new PdfPCell(new Phrase($"R$ {string.Format("{0:0,0.00}", iVlrParc)}", fontDadosNormal))
                                    {
                                        Border = 0,
                                        HorizontalAlignment = 1
                                    };
                                    tb12.AddCell(cell);

                                    cell = new PdfPCell(new Phrase($"R$ {string.Format("{0:0,0.00}", iTotal)}", fontDadosNormal))
                                    {
                                        Border = 0,
                                        HorizontalAlignment = 1
                                    };
                                    tb12.AddCell(cell);
                                }

                                cell = new PdfPCell(new Phrase("* S: Sem Entrada     * E: Com Entrada", fontDadosNegrito))
                                {
                                    Border = 0,
                                    Colspan = 5,
                                    PaddingBottom = 5
                                };
                                tb12.AddCell(cell);

                                cell = new PdfPCell(new Phrase("Os preços podem sofrer alterações e devem ser confirmados no fechamento da proposta.", fontNegrito))
                                {
                                    Border = 0,
                                    Colspan = 5,
                                    PaddingBottom = 5
                                };
                                tb12.AddCell(cell);

                                cell = new PdfPCell(tb12)
                                {
                                    Border = 0,
                                    PaddingBottom = 20
                                };
                                orc.AddCell(cell);
                            }
                        }
                    }
                }

                if (observacoes != "")
                {
                    PdfPTable tb14 = new PdfPTable(1);
                    tb14.TotalWidth = 575;
                    tb14.WidthPercentage = 100;
                    tb14.SpacingBefore = 5;
                    tb14.LockedWidth = true;
                    float[] larguraC14T14 = { 13.2f };
                    tb14.SetWidths(larguraC14T14);

                    cell = new PdfPCell(new Phrase(observacoes, fontDados))
                    {
                        Border = 1
                    };
                    tb14.AddCell(cell);

                    cell = new PdfPCell(tb14)
                    {
                        Border = 0,
                        PaddingBottom = 5
                    };
                    orc.AddCell(cell);
                }

                cell = new PdfPCell(new Phrase("Obs: Autorizo a execução dos produtos e serviços acima orçados.", fontDadosNormal))
                {
                    Border = 0,
                    Colspan = 5,
                    PaddingBottom = 5
                };
                orc.AddCell(cell);

                // Signature area, with five columns at relative widths 1, 5, 1, 5, 1. The first
                // row puts the client's signature image over the right-hand pair. The second row
                // labels the pairs 'Responsável Orçamento' and 'Cliente'. The seller's name, phone
                // and e-mail follow under Contato.
                var trailer = new PdfPTable(5)
                {
                    TotalWidth = 575f,
                    WidthPercentage = 100,
                    LockedWidth = true,
                    SpacingBefore = 1,
                };

                var larguraC3T1 = new float[] { 1f, 5f, 1f, 5f, 1f };
                trailer.SetWidths(larguraC3T1);

                cell = new PdfPCell(new Phrase("", fontDadosNormal))
                {
                    Border = 0,
                    Colspan = 2
                };
                trailer.AddCell(cell);

                cell = new PdfPCell(new Phrase("", fontDadosNormal))
                {
                    Border = 0
                };
                trailer.AddCell(cell);

                if (unidade.S3Ativo)
                {
                    // The file name is ORC, the worksheet padded to 10, then -Assinatura.jpg,
                    // which is the name FechaOrcamento passes to GravaAssinatura. With S3 the
                    // first match in the unit's folder is used, and no match leaves a blank 30
                    // points high.
                    var arquivoAssinatura = (await new Arquivo()
                                                        .ObterArquivosPastaS3(unidade.CodUnidade, Funcoes.RetornaPastaArquivos(unidade.CodUnidade), "ORC" + Funcoes.PadLeft(planilha, 10) + "-Assinatura" + ".jpg", true))
                                                        .FirstOrDefault();

                    if (string.IsNullOrWhiteSpace(arquivoAssinatura))
                    {
                        cell = new PdfPCell(new Phrase("", fontDadosNormal))
                        {
                            Border = 0,
                            Colspan = 2,
                            FixedHeight = 30
                        };

                        trailer.AddCell(cell);
                    }
                    else
                    {
                        var assinaturaClienteImg = iTextSharp.text.Image.GetInstance(arquivoAssinatura);

                        // Signatures are stretched to 120 × 60 points whatever their proportions.
                        assinaturaClienteImg.ScaleAbsolute(120f, 60f);
                        cell = new PdfPCell(assinaturaClienteImg);
                        cell.HorizontalAlignment = 1;
                        cell.Border = 0;
                        cell.Colspan = 2;
                        trailer.AddCell(cell);

                    }
                }
                else
                {
                    var arquivoAssinaturaLocal = Funcoes.RetornaPastaArquivos(unidade.CodUnidade) + "ORC" + Funcoes.PadLeft(planilha, 10) + "-Assinatura.jpg";

                    if (File.Exists(arquivoAssinaturaLocal))
                    {
                        var assinaturaImg = iTextSharp.text.Image.GetInstance(arquivoAssinaturaLocal);

                        assinaturaImg.ScaleAbsolute(120f, 60f);
                        cell = new PdfPCell(assinaturaImg);
                        cell.HorizontalAlignment = 1;
                        cell.Border = 0;
                        cell.Colspan = 2;
                        trailer.AddCell(cell);
                    }
                    else
                    {
                        cell = new PdfPCell(new Phrase("", fontDadosNormal))
                        {
                            Border = 0,
                            Colspan = 2,
                            FixedHeight = 30
                        };

                        trailer.AddCell(cell);
                    }
                }

                cell = new PdfPCell(new Phrase("Responsável Orçamento", fontDadosNormal))
                {
                    Border = 1,
                    HorizontalAlignment = 1,
                    Colspan = 2
                };

                trailer.AddCell(cell);

                cell = new PdfPCell(new Phrase("", fontDadosNormal))
                {
                    Border = 0
                };

                trailer.AddCell(cell);

                cell = new PdfPCell(new Phrase("Cliente", fontDadosNormal))
                {
                    Border = 1,
                    HorizontalAlignment = 1,
                    Colspan = 2
                };

                trailer.AddCell(cell);

                cell = new PdfPCell(new Phrase("Contato:", fontDadosNormal))
                {
                    Border = 0,
                    PaddingTop = 5
                };

                trailer.AddCell(cell);

                // The seller's name, phone and e-mail are each looked up in Clientes by the seller
                // code.
                var dados = string.Format("{0} {1}", codVendedor, Funcoes.Pesquisa("Nome", "Clientes", $"CodCliente={codVendedor}", false).ToString());

                cell = new PdfPCell(new Phrase(dados, fontDadosNormal))
                {
                    Border = 0,
                    PaddingTop = 5
                };

                trailer.AddCell(cell);

                cell = new PdfPCell(new Phrase("", fontDadosNormal))
                {
                    Border = 0,
                    PaddingTop = 5,
                    Colspan = 3
                };

                trailer.AddCell(cell);

                cell = new PdfPCell(new Phrase("", fontDadosNormal))
                {
                    Border = 0
                };

                trailer.AddCell(cell);

                dados = Convert.ToString(Funcoes.Pesquisa("Fone1", "Clientes", "CodCliente=" + codVendedor, false));

                cell = new PdfPCell(new Phrase(dados, fontDadosNormal))
                {
                    Border = 0
                };

                trailer.AddCell(cell);

                cell = new PdfPCell(new Phrase("", fontDadosNormal))
                {
                    Border = 0,
                    Colspan = 3
                };

                trailer.AddCell(cell);

                cell = new PdfPCell(new Phrase("", fontDadosNormal))
                {
                    Border = 0
                };

                trailer.AddCell(cell);

                dados = Convert.ToString(Funcoes.Pesquisa("Email", "Clientes", "CodCliente=" + codVendedor, false));

                cell = new PdfPCell(new Phrase(dados, fontDadosNormal))
                {
                    Border = 0
                };

                trailer.AddCell(cell);

                cell = new PdfPCell(new Phrase("", fontDadosNormal))
                {
                    Border = 0,
                    Colspan = 3
                };

                trailer.AddCell(cell);

                // Company name, CNPJ and address for the footer. RetornaEnderecoEmpresa returns an
                // empty object on error, and the unit can hide the footer entirely.
                var enderecoEmpresa = RetornaEnderecoEmpresa();

                if (!unidade.OcultarRodapeOrcamento)
                {
                    cell = new PdfPCell(new Phrase(enderecoEmpresa.nomeCnpj, fontDadosNegrito))
                    {
                        HorizontalAlignment = 1,
                        PaddingTop = 20,
                        Colspan = 5,
                        Border = 0
                    };

                    trailer.AddCell(cell);

                    cell = new PdfPCell(new Phrase(enderecoEmpresa.enderecoCompleto.ToUpper(), fontDadosNormal))
                    {
                        HorizontalAlignment = 1,
                        Colspan = 5,
                        Border = 0
                    };

                    trailer.AddCell(cell);
                }

                cell = new PdfPCell(trailer)
                {
                    Border = 0
                };

                orc.AddCell(cell);

                // Closing order: the document first, then the stream it wrote to. The copy comes
                // only after both, when the file is complete.
                doc.Add(orc);
                doc.Close();
                arquivoPdf.Close();

                File.Copy(diretorioArquivo, diretorioNovoArquivo, true);

                // The generated file's attributes are reset to Normal.
                File.SetAttributes(diretorioArquivo, FileAttributes.Normal);

                // The returned path has // turned into \, the path EnviaOrcamento attaches.
                return diretorioArquivo.Replace("//", @"\");
            }
            catch (Exception ex)
            {
                Handlers.LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                // On failure the document and the stream are closed and the error is rethrown,
                // with the source first and the message after it.
                doc.Close();
                arquivoPdf?.Close();

                throw new Exception($"{ex.Source} - {ex.Message}");
            }
        }

        /// <summary>
        /// Reads the company's name and CNPJ as 'Fantasia - CGC' and its address as 'street -
        /// district - city/UF - phone', with missing parts as empty text. Errors are logged and an
        /// empty object is returned instead of being thrown, so the PDF does not fail at this step.
        /// </summary>
        private EnderecoEmpresa RetornaEnderecoEmpresa()
        {
            try
            {
                var enderecoEmpresa = new EnderecoEmpresa();

                using (SqlConnection Conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    Conn.Open();

                    using (var Comm = new SqlCommand())
                    {
                        Comm.Connection = Conn;

                        Comm.CommandText = @"SELECT 
	                                            (ISNULL(Fantasia, '') + ' - ' + ISNULL(CGC, '')) AS NomeCNPJ,	
	                                            (ISNULL(Endereço, '') + ' - ' + ISNULL(Bairro, '') + ' - ' + ISNULL(Município, '') + '/' + ISNULL(Uf, '') + ' - ' + ISNULL(Telefone, '')) AS EnderecoCompleto	
                                            FROM Empresas
	                                            WHERE CodEmpresa = @codEmpresa";

                        Comm.Parameters.Add("@codEmpresa", SqlDbType.Int).Value = codEmpresa;

                        using (SqlDataReader dr = Comm.ExecuteReader())
                            if (dr.Read())
                            {
                                enderecoEmpresa.nomeCnpj = Convert.ToString(Funcoes.DbNull(dr, "NomeCNPJ"));
                                enderecoEmpresa.enderecoCompleto = Convert.ToString(Funcoes.DbNull(dr, "EnderecoCompleto"));
                            }
                    }
                }

                return enderecoEmpresa;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return new EnderecoEmpresa();
            }
        }

        // One lock for every save of a new quote: the worksheet and the quote number are each read
        // from a counter row and written back, so two saves at once must not take the same one.
        private static readonly Object travaNumeracao = new Object();

        /// <summary>
        /// Saves a quote with all its items and returns it as BuscarOrcamento reloads it. A
        /// codInterno of 0 inserts a new quote with a new worksheet and number; any other value
        /// updates the header in place. Every child table is emptied for the worksheet and refilled
        /// from the lists, all in one transaction. After the commit, new quotes record the seller's
        /// position, the quote is mailed when asked and it has an address, and
        /// OrcamentoEventos.gravarValores runs for edited quotes.
        /// </summary>
        public async Task<Orcamento> GravaOrcamento(Orcamento orcamento, bool enviaOrcamento, int codUnidade)
        {
            try
            {
                if (codUnidade.Equals(0))
                {
                    codUnidade = Funcoes.RetornaCodUnidade(orcamento.codEmpresa);
                }

                // Unit setting 270: a nonzero Codigo means vehicle values are kept per vehicle
                // rather than on the header.
                var detalhaVeiculo = Convert.ToInt16(Funcoes.Pesquisa("Codigo", "DadosEntidades", $"CodEntidade=270 And Unidade={codUnidade}", false).ToString().Trim()) != 0;

                // Validity is reset on every save to today plus the unit's days (entity 41), but
                // only the insert statement writes it.
                orcamento.validade = DateTime.Now.AddDays(Convert.ToInt32(Funcoes.Pesquisa("Codigo", "DadosEntidades", $"CodEntidade=41 And Unidade={codUnidade}", false).ToString().Trim()));
                // CalcularTotais runs first, so the totals below match the lists. produtos and
                // servicos must not be null.
                orcamento.CalcularTotais();

                // Verifica se existe o cliente
                if (orcamento.numOrcamento.Equals(0) && !orcamento.codCliente.Equals(0) && !orcamento.codCliente.Equals(Convert.ToInt32(Funcoes.Pesquisa("CodCliente", "Clientes", $"Isnull(Consumidor,0)<>0 And Unidade={codUnidade}", false))))
                {
                    // A new quote for a client other than the unit's consumer client (the
                    // Consumidor row) copies that client's registration and address data, one
                    // lookup per column.
                    orcamento.CGCCPF = Convert.ToString(Funcoes.Pesquisa("CGCCPF", "Clientes", $"CodCliente={orcamento.codCliente}", false));
                    orcamento.inscricao = Convert.ToString(Funcoes.Pesquisa("InscriçãoEstadual", "Clientes", $"CodCliente={orcamento.codCliente}", false));
                    if (orcamento.inscricao.Equals(String.Empty))
                    {
                        // An empty inscrição becomes ISENTO, unless CGCCPF has exactly 14
                        // characters, in which case it stays empty.
                        orcamento.inscricao = (orcamento.CGCCPF.Length.Equals(14) ? String.Empty : "ISENTO");
                    }

                    orcamento.endereco = Convert.ToString(Funcoes.Pesquisa("Endereço", "Clientes", $"CodCliente={orcamento.codCliente}", false));
                    orcamento.numCasa = Convert.ToString(Funcoes.Pesquisa("NumCasa", "Clientes", $"CodCliente={orcamento.codCliente}", false));
                    orcamento.bairro = Convert.ToString(Funcoes.Pesquisa("Bairro", "Clientes", $"CodCliente={orcamento.codCliente}", false));
                    orcamento.cidade = Convert.ToString(Funcoes.Pesquisa("Cidade", "Clientes", $"CodCliente={orcamento.codCliente}", false));
                    orcamento.cep = Convert.ToString(Funcoes.Pesquisa("CEP", "Clientes", $"CodCliente={orcamento.codCliente}", false));
                    orcamento.telefone = Convert.ToString(Funcoes.Pesquisa("Fone1", "Clientes", $"CodCliente={orcamento.codCliente}", false));
                    orcamento.fax = Convert.ToString(Funcoes.Pesquisa("Fax", "Clientes", $"CodCliente={orcamento.codCliente}", false));
                    orcamento.estado = Convert.ToString(Funcoes.Pesquisa("Estado", "Clientes", $"CodCliente={orcamento.codCliente}", false));
                    orcamento.email = Convert.ToString(Funcoes.Pesquisa("Email", "Clientes", $"CodCliente={orcamento.codCliente}", false));
                }
                else if (orcamento.numOrcamento.Equals(0))
                {
                    // Any other new quote keeps the CGCCPF it carries, or the fixed default text
                    // when that is empty, and takes its address from the prospect. An edited quote
                    // skips both branches and keeps what it carries.
                    orcamento.CGCCPF = (orcamento.CGCCPF != "") ? orcamento.CGCCPF : "000.000.000-00";
                    orcamento.inscricao = (orcamento.inscricao.Equals(String.Empty)) ? ((orcamento.CGCCPF.Count().Equals(14)) ? String.Empty : "ISENTO") : orcamento.inscricao;
                    orcamento.endereco = Convert.ToString(Funcoes.Pesquisa("Endereço", "Prospects", $"CodProspect={orcamento.codProspect}", false));
                    orcamento.numCasa = Convert.ToString(Funcoes.Pesquisa("NumCasa", "Prospects", $"CodProspect={orcamento.codProspect}", false));
                    orcamento.bairro = Convert.ToString(Funcoes.Pesquisa("Bairro", "Prospects", $"CodProspect={orcamento.codProspect}", false));
                    orcamento.cidade = Convert.ToString(Funcoes.Pesquisa("Cidade", "Prospects", $"CodProspect={orcamento.codProspect}", false));
                    orcamento.cep = Convert.ToString(Funcoes.Pesquisa("CEP", "Prospects", $"CodProspect={orcamento.codProspect}", false));
                    orcamento.telefone = Convert.ToString(Funcoes.Pesquisa("Fone1", "Prospects", $"CodProspect={orcamento.codProspect}", false));
                    orcamento.fax = Convert.ToString(Funcoes.Pesquisa("Fax", "Prospects", $"CodProspect={orcamento.codProspect}", false));
                    orcamento.estado = Convert.ToString(Funcoes.Pesquisa("Estado", "Prospects", $"CodProspect={orcamento.codProspect}", false));
                    orcamento.email = Convert.ToString(Funcoes.Pesquisa("Email", "Prospects", $"CodProspect={orcamento.codProspect}", false));
                }

                using (var conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();

                    using (var cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;
                        // The quote and its items are written in one transaction: when a write fails, the items
                        // deleted before it come back (the connection rolls it back when it closes uncommitted).
                        cmd.Transaction = conn.BeginTransaction();

                        // For a new quote, the worksheet and number are drawn while holding
                        // travaNumeracao. A quote without a client gets the unit's consumer
                        // client.
                        if (orcamento.codInterno == 0)
                        {
                            lock (travaNumeracao)
                            {
                                orcamento.planilha = Funcoes.addPlanilha();
                                orcamento.numOrcamento = Funcoes.addNumOrcamento(orcamento.codEmpresa);
                            }

                            if (orcamento.codCliente == 0)
                            {
                                orcamento.codCliente = Convert.ToInt32(Funcoes.Pesquisa("CodCliente", "Clientes", $"Isnull(Consumidor,0)<>0 And Unidade={codUnidade}", false));
                            }

                            // The insert writes every header column; ValorCrea and ClienteNovo are
                            // fixed at 0.
                            cmd.CommandText = @"Insert Into Orçamentos 
                                                     (NumOrçamento, Cliente, Empresa, Emissão, ClienteNome, CGCCPF, Inscrição, Endereço, Número, Bairro, Cidade, CEP, Fone, Fax, UF, Email, 
                                                     Vendedor, Usuário, Validade, FormaPagto, PréOrçamento, Observ, Status, PDesconto, Desconto, Comissão, ValorMonitoramento, TotalProdutos, 
                                                     TotalServiços, Planílha, Modalidade, CondiçãoPagto, Prospect, CodContato, PDescontoServiços, DescontoServiços, ValorComodato, HoraEmissão, 
                                                     ValorCrea, CodTabela, Titulo, TipoServiço, VeiculosQuantidade, VeiculosMensal, VeículosComodato, Gecom, VeículosSeguro, VeículosAssistência,
                                                     OrgãoEmissorRG, DataEmissãoRG, Pai, Mãe, Naturalidade, EstadoNaturalidade, Nascimento, Gênero, EstadoCivil, MesesRetornoLocação, valorEntrada,
                                                     ClienteNovo, UsuárioAbertura, VencimentoPor, NParcelas, VencInt, VencDias ) 
                                                Values 
                                                     (@NumOrcamento, @Cliente, @Empresa, @Emissao, @ClienteNome, @CGCCPF, @Inscricao, @Endereco, @Numero, @Bairro, @Cidade, @CEP, @Fone, @Fax, @UF, @Email,
                                                     @Vendedor, @Usuario, @Validade, @FormaPagto, @PreOrcamento, @Observacoes, @Status, @PDesconto, @Desconto, @Comissao, @ValorMonitoramento, @TotalProdutos, 
                                                     @TotalServicos, @Planilha, @Modalidade, @CondicaoPagto, @Prospect, @CodContato, @PDescontoServicos, @DescontoServicos, @ValorComodato, @HoraEmissao, 0,
                                                     @CodTabela, @Titulo, @TipoServico, @VeiculosQuantidade, @VeiculosMensal, @VeiculosComodato, @Gecom,  @VeiculosSeguro, @VeiculosAssistencia, @OrgaoEmissorRG,
                                                     @DataEmissaoRG, @Pai, @Mae, @Naturalidade, @EstadoNaturalidade, @Nascimento, @Genero, @EstadoCivil, @MesesRetornoLocacao, @valorEntrada, 0, @UsuarioAbertura,
                                                     @VencimentoPor, @NParcelas, @VencInt, @VencDias)";
                        }
                        else
                        {
                            // The update writes only the pricing, payment, template, vehicle,
                            // personal and CGCCPF columns. Client, address, seller, user, status,
                            // emission and validity stay as stored, and the parameters below that
                            // feed them go unused.
                            cmd.CommandText = $@"Update Orçamentos Set FormaPagto=@FormaPagto, Observ=@Observacoes, PDesconto=@PDesconto, Desconto=@Desconto, ValorMonitoramento=@ValorMonitoramento, 
                                TotalProdutos=@TotalProdutos, TotalServiços=@TotalServicos, PréOrçamento = @PreOrcamento,  Modalidade=@Modalidade, CondiçãoPagto=@CondicaoPagto, PDescontoServiços=@PDescontoServicos, 
                                DescontoServiços=@DescontoServicos, ValorComodato=@ValorComodato, CodContato=@CodContato, CodTabela=@CodTabela, Titulo=@Titulo, TipoServiço=@TipoServico, 
                                VeiculosQuantidade=@VeiculosQuantidade, VeiculosMensal=@VeiculosMensal, VeículosComodato=@VeiculosComodato, Gecom=@Gecom, VeículosSeguro = @VeiculosSeguro, 
                                VeículosAssistência = @veiculosAssistencia, OrgãoEmissorRG = @orgaoEmissorRG, DataEmissãoRG = @dataEmissaoRG, Pai = @pai, Mãe = @Mae, Naturalidade = @Naturalidade, 
                                EstadoNaturalidade = @EstadoNaturalidade, Nascimento = @Nascimento, Gênero = @Genero, EstadoCivil = @EstadoCivil, MesesRetornoLocação = @MesesRetornoLocacao, 
                                CGCCPF = @CGCCPF, valorEntrada = @ValorEntrada, VencimentoPor = @VencimentoPor, NParcelas=  @NParcelas, VencInt = @VencInt, VencDias = @VencDias Where CodInterno={orcamento.codInterno}";
                        }

                        cmd.Parameters.Add("@NumOrcamento", SqlDbType.Int).Value = orcamento.numOrcamento;
                        cmd.Parameters.Add("@Cliente", SqlDbType.Int).Value = orcamento.codCliente;
                        cmd.Parameters.Add("@Empresa", SqlDbType.Int).Value = orcamento.codEmpresa;
                        cmd.Parameters.Add("@Emissao", SqlDbType.DateTime).Value = DateTime.Now;
                        // HoraEmissão stores only the current time of day, on a day in 1900 fixed
                        // in the code.
                        cmd.Parameters.Add("@HoraEmissao", SqlDbType.DateTime).Value = new DateTime(1900, 1, 1, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                        cmd.Parameters.Add("@ClienteNome", SqlDbType.NVarChar).Value = orcamento.clienteNome;
                        cmd.Parameters.Add("@CGCCPF", SqlDbType.NVarChar).Value = orcamento.CGCCPF;
                        // The same ISENTO rule, applied again here for quotes that skipped the
                        // lookups above.
                        cmd.Parameters.Add("@Inscricao", SqlDbType.NVarChar).Value = (orcamento.inscricao.Equals(String.Empty) ? (orcamento.CGCCPF.Length.Equals(14) ? String.Empty : "ISENTO") : orcamento.inscricao);
                        cmd.Parameters.Add("@Endereco", SqlDbType.NVarChar).Value = orcamento.endereco;
                        cmd.Parameters.Add("@Numero", SqlDbType.NVarChar).Value = orcamento.numCasa;
                        cmd.Parameters.Add("@Bairro", SqlDbType.NVarChar).Value = orcamento.bairro;
                        cmd.Parameters.Add("@Cidade", SqlDbType.NVarChar).Value = orcamento.cidade;
                        cmd.Parameters.Add("@CEP", SqlDbType.NVarChar).Value = orcamento.cep;
                        cmd.Parameters.Add("@Fone", SqlDbType.NVarChar).Value = orcamento.telefone;
                        cmd.Parameters.Add("@Fax", SqlDbType.NVarChar).Value = orcamento.fax;
                        cmd.Parameters.Add("@UF", SqlDbType.NVarChar).Value = orcamento.estado;
                        cmd.Parameters.Add("@Email", SqlDbType.NVarChar).Value = orcamento.email;
                        cmd.Parameters.Add("@Vendedor", SqlDbType.Int).Value = orcamento.codVendedor;
                        // usuario must be set; it is stored uppercased as both the user and the
                        // opening user.
                        cmd.Parameters.Add("@Usuario", SqlDbType.NVarChar).Value = orcamento.usuario.ToUpper();
                        cmd.Parameters.Add("@UsuarioAbertura", SqlDbType.NVarChar).Value = orcamento.usuario.ToUpper();
                        cmd.Parameters.Add("@Validade", SqlDbType.DateTime).Value = orcamento.validade;
                        cmd.Parameters.Add("@FormaPagto", SqlDbType.Int).Value = orcamento.formaPagamento;
                        cmd.Parameters.Add("@PreOrcamento", SqlDbType.Int).Value = orcamento.preOrcamento;
                        cmd.Parameters.Add("@Observacoes", SqlDbType.NVarChar).Value = orcamento.observacoes;
                        cmd.Parameters.Add("@Status", SqlDbType.NVarChar).Value = orcamento.status;
                        cmd.Parameters.Add("@PDesconto", SqlDbType.Real).Value = orcamento.pDesconto;
                        cmd.Parameters.Add("@Desconto", SqlDbType.Money).Value = orcamento.desconto;
                        cmd.Parameters.Add("@Comissao", SqlDbType.Money).Value = 0;

                        if (orcamento.modalidade.Equals('R'))
                        {
                            // For tracking quotes, the stored monitoring value is the recurring
                            // total minus comodato: 300 − 50 = 250.
                            cmd.Parameters.Add("@ValorMonitoramento", SqlDbType.Money).Value = Convert.ToDecimal(orcamento.totalRecorrentes - orcamento.valorComodato);
                        }
                        else
                        {
                            cmd.Parameters.Add("@ValorMonitoramento", SqlDbType.Money).Value = orcamento.valorMonitoramento;
                        }

                        //Calcula total de produtos antes e depois do desconto.
                        orcamento.totalProdutos = orcamento.produtos.Sum(x => orcamento.modalidade == 'V' || x.cobraLocado ? x.precoVenda * x.quantidade : decimal.Zero);

                        cmd.Parameters.Add("@ValorComodato", SqlDbType.Money).Value = orcamento.valorComodato;
                        // The stored products total is the sale-price total minus the general
                        // percentage, so 1000 with 10 gives 900. It uses only precoVenda, unlike
                        // the gross in CalcularTotais.
                        cmd.Parameters.Add("@TotalProdutos", SqlDbType.Money).Value = orcamento.totalProdutos - (orcamento.totalProdutos * (orcamento.pDesconto / 100));
                        // The services total is stored net of the services discount amount.
                        cmd.Parameters.Add("@TotalServicos", SqlDbType.Money).Value = orcamento.totalServicos - orcamento.descontoServ;
                        cmd.Parameters.Add("@Planilha", SqlDbType.Int).Value = orcamento.planilha;
                        cmd.Parameters.Add("@Modalidade", SqlDbType.NVarChar).Value = orcamento.modalidade;
                        cmd.Parameters.Add("@CondicaoPagto", SqlDbType.Int).Value = orcamento.condicaoPagamento;
                        cmd.Parameters.Add("@Prospect", SqlDbType.Int).Value = orcamento.codProspect;
                        cmd.Parameters.Add("@CodContato", SqlDbType.Int).Value = orcamento.codContato;
                        cmd.Parameters.Add("@PDescontoServicos", SqlDbType.Real).Value = orcamento.pDescontoServ;
                        cmd.Parameters.Add("@DescontoServicos", SqlDbType.Money).Value = orcamento.descontoServ;
                        cmd.Parameters.Add("@CodTabela", SqlDbType.Int).Value = orcamento.codTabelaPrecos;
                        cmd.Parameters.Add("@Titulo", SqlDbType.NVarChar).Value = orcamento.titulo;
                        cmd.Parameters.Add("@TipoServico", SqlDbType.Int).Value = orcamento.tipoServico;
                        // With vehicle detail on, the header vehicle values are 0 and the quantity
                        // is the number of vehicles. With it off, the header values are stored as
                        // entered and the per-vehicle amounts below are 0.
                        cmd.Parameters.Add("@VeiculosMensal", SqlDbType.Money).Value = !detalhaVeiculo ? orcamento.veiculosMensal : decimal.Zero;
                        cmd.Parameters.Add("@VeiculosComodato", SqlDbType.Money).Value = !detalhaVeiculo ? orcamento.veiculosComodato : decimal.Zero;
                        cmd.Parameters.Add("@VeiculosSeguro", SqlDbType.Money).Value = !detalhaVeiculo ? orcamento.veiculosSeguro : decimal.Zero;
                        cmd.Parameters.Add("@VeiculosAssistencia", SqlDbType.Money).Value = !detalhaVeiculo ? orcamento.veiculosAssistencia : decimal.Zero;
                        cmd.Parameters.Add("@VeiculosQuantidade", SqlDbType.Int).Value = !detalhaVeiculo ? orcamento.veiculosQuantidade : orcamento.veiculos.Count;
                        cmd.Parameters.Add("@Gecom", SqlDbType.Int).Value = orcamento.gecom;
                        cmd.Parameters.Add("@OrgaoEmissorRG", SqlDbType.NVarChar).Value = orcamento.orgaoEmissorRG;
                        // When the date's text equals that of an unset DateTime, the fixed 1899
                        // date built here is stored instead, because SQL Server's datetime cannot
                        // hold year 1.
                        cmd.Parameters.Add("@DataEmissaoRG", SqlDbType.DateTime).Value = (orcamento.dataEmissaoRG.ToString().Equals("01/01/0001 00:00:00")) ? new DateTime(1899, 12, 30, 00, 00, 00) : orcamento.dataEmissaoRG;
                        cmd.Parameters.Add("@Pai", SqlDbType.NVarChar).Value = orcamento.pai;
                        cmd.Parameters.Add("@Mae", SqlDbType.NVarChar).Value = orcamento.mae;
                        cmd.Parameters.Add("@Naturalidade", SqlDbType.NVarChar).Value = orcamento.naturalidade;
                        cmd.Parameters.Add("@EstadoNaturalidade", SqlDbType.NVarChar).Value = orcamento.estadoNaturalidade;
                        cmd.Parameters.Add("@Nascimento", SqlDbType.DateTime).Value = (orcamento.nascimento.ToString().Equals("01/01/0001 00:00:00")) ? new DateTime(1899, 12, 30, 00, 00, 00) : orcamento.nascimento;
                        cmd.Parameters.Add("@Genero", SqlDbType.NVarChar).Value = orcamento.genero;
                        cmd.Parameters.Add("@EstadoCivil", SqlDbType.NVarChar).Value = orcamento.estadoCivil;
                        cmd.Parameters.Add("@ValorEntrada", SqlDbType.Money).Value = orcamento.valorEntrada;
                        // Flags are stored as 2 for true and 1 for false, the values
                        // BuscarOrcamento reads back. Zero instalments are stored as 1. Day-based
                        // due dates store the day count, and monthly ones store NULL.
                        cmd.Parameters.AddWithValue("@VencimentoPor", orcamento.condicaoFixado ? 2 : 1);
                        cmd.Parameters.AddWithValue("@NParcelas", orcamento.numParcelas == 0 ? 1 : orcamento.numParcelas);
                        cmd.Parameters.AddWithValue("@VencInt", orcamento.vencimentoPorMes ? 2 : 1);
                        if (orcamento.vencimentoPorMes)
                            cmd.Parameters.AddWithValue("@VencDias", DBNull.Value);
                        else
                            cmd.Parameters.AddWithValue("@VencDias", orcamento.vencimentoEmDias);

                        // A new quote in a unit where setting 313 is on takes that setting's
                        // Descreve as the months. Every other save keeps the object's value.
                        if ((orcamento.codInterno == 0) && (!Convert.ToInt16(Funcoes.Pesquisa("Codigo", "DadosEntidades", $"CodEntidade = 313 AND Unidade = {codUnidade}", false)).Equals((short)0))) // Verifica se está ligada.
                        {
                            cmd.Parameters.Add("@MesesRetornoLocacao", SqlDbType.Int).Value = Convert.ToInt32(Funcoes.Pesquisa("Descreve", "DadosEntidades", $"codEntidade = 313 And Unidade={codUnidade}", false));
                        }
                        else
                        {
                            cmd.Parameters.Add("@MesesRetornoLocacao", SqlDbType.Int).Value = orcamento.mesesRetornoLocacao;
                        }

                        // The header is written first; the child rows below all carry the
                        // worksheet number written here.
                        cmd.ExecuteNonQuery();

                        // ------------------------------------------------------------------------------------------------------------------------
                        // Produtos
                        // ------------------------------------------------------------------------------------------------------------------------
                        cmd.CommandText = "Delete From OrçamentosProdutos Where Planílha=" + orcamento.planilha;
                        // Products are replaced, not merged: every row of the worksheet is deleted
                        // and each list entry is inserted again, inside the same transaction.
                        cmd.ExecuteNonQuery();

                        using (SqlConnection connPro = new SqlConnection(Funcoes.ConnString(false)))
                        {
                            connPro.Open();

                            orcamento.produtos.ForEach(produto =>
                            {
                                using (SqlCommand cmdPro = new SqlCommand())
                                {
                                    // Each insert runs on conn with the shared transaction.
                                    // ADO.NET refuses to run a command on a connection with a
                                    // pending local transaction unless the command carries that
                                    // transaction.
                                    cmdPro.Connection = conn;
                                    cmdPro.Transaction = cmd.Transaction;

                                    // The net unit price after the general percentage: 100 with 10
                                    // gives 90. Only charged lines store it as Líquido; the other
                                    // lines store precoVenda.
                                    decimal valMonitoramento = produto.precoVenda - (produto.precoVenda * (orcamento.pDesconto / 100));

                                    cmdPro.CommandText = @"
                                        Insert Into OrçamentosProdutos 
                                        (CodProduto, Quantidade, Unitário, Total, Líquido, TotalLíquido, CobraLocado, CustoGerencial, Planílha, Descrição, ContaPontos, QuantidadePontos, GrupoOrçamento, PreçoReal, QtdadeSugerida, LocalInstalação ) Values 
                                        (@CodProduto, @Quantidade, @Unitario, @Total, @Liquido, @TotalLiquido, @CobraLocado, @CustoGerencial, @Planilha, @Descricao, @ContaPontos, @QuantidadePontos, @GrupoOrcamento, @PrecoReal, @QtdadeSugerida, @Observacao)";

                                    cmdPro.Parameters.Add("@CodProduto", SqlDbType.Int).Value = produto.codProduto;
                                    cmdPro.Parameters.Add("@Quantidade", SqlDbType.Real).Value = produto.quantidade;
                                    cmdPro.Parameters.Add("@QtdadeSugerida", SqlDbType.Real).Value = produto.quantidadeSugerida;
                                    cmdPro.Parameters.Add("@Unitario", SqlDbType.Money).Value = produto.precoVenda;
                                    cmdPro.Parameters.Add("@PrecoReal", SqlDbType.Money).Value = produto.unitario;
                                    cmdPro.Parameters.Add("@Total", SqlDbType.Money).Value = produto.precoVenda * produto.quantidade;
                                    cmdPro.Parameters.Add("@Liquido", SqlDbType.Money).Value = produto.cobraLocado ? valMonitoramento : produto.precoVenda;
                                    cmdPro.Parameters.Add("@TotalLiquido", SqlDbType.Money).Value = (produto.cobraLocado ? valMonitoramento : produto.precoVenda) * produto.quantidade;
                                    cmdPro.Parameters.Add("@CobraLocado", SqlDbType.Bit).Value = produto.cobraLocado;
                                    cmdPro.Parameters.Add("@CustoGerencial", SqlDbType.Money).Value = produto.custo;
                                    cmdPro.Parameters.Add("@Planilha", SqlDbType.Int).Value = orcamento.planilha;
                                    cmdPro.Parameters.Add("@Descricao", SqlDbType.NVarChar).Value = produto.descricao;
                                    cmdPro.Parameters.Add("@GrupoOrcamento", SqlDbType.NVarChar).Value = produto.grupoOrcamento;
                                    cmdPro.Parameters.Add("@Observacao", SqlDbType.NVarChar).Value = produto.observacao ?? "";

                                    // ContaPontos is derived from the points: any positive value
                                    // sets it.
                                    if (produto.pontos > 0)
                                    {
                                        cmdPro.Parameters.Add("@ContaPontos", SqlDbType.Bit).Value = true;
                                    }
                                    else
                                    {
                                        cmdPro.Parameters.Add("@ContaPontos", SqlDbType.Bit).Value = false;
                                    }

                                    cmdPro.Parameters.Add("@QuantidadePontos", SqlDbType.Float).Value = produto.pontos;

                                    cmdPro.ExecuteNonQuery();
                                }
                            });
                        }

                        // ------------------------------------------------------------------------------------------------------------------------
                        // Serviços
                        // ------------------------------------------------------------------------------------------------------------------------
                        cmd.CommandText = "Delete From OrçamentoServiços Where Planílha=" + orcamento.planilha;
                        cmd.ExecuteNonQuery();

                        using (SqlConnection connSer = new SqlConnection(Funcoes.ConnString(false)))
                        {
                            connSer.Open();

                            orcamento.servicos.ForEach(servico =>
                            {
                                using (SqlCommand cmdSer = new SqlCommand())
                                {
                                    cmdSer.Connection = conn;
                                    cmdSer.Transaction = cmd.Transaction;
                                    cmdSer.CommandText = @"Insert Into OrçamentoServiços 
                                                            (CodServiço, Quantidade, Unitário, Total, CobraLocado, Planílha, Descrição, ContaPontos, Custo, CustoTotal, Bruto, TotalBruto, GrupoOrçamento, PreçoReal) Values 
                                                            (@CodServico, @Quantidade, @Unitario, @Total, @CobraLocado, @Planilha, @Descricao, @ContaPontos, @Custo, @CustoTotal, @Bruto, @TotalBruto, @GrupoOrcamento, @PrecoReal)";

                                    cmdSer.Parameters.Add("@CodServico", SqlDbType.Int).Value = servico.codServico;
                                    cmdSer.Parameters.Add("@Quantidade", SqlDbType.Real).Value = servico.quantidade;
                                    cmdSer.Parameters.Add("@Unitario", SqlDbType.Money).Value = servico.precoVenda;
                                    cmdSer.Parameters.Add("@Total", SqlDbType.Money).Value = servico.precoVenda * servico.quantidade;
                                    cmdSer.Parameters.Add("@CobraLocado", SqlDbType.Bit).Value = servico.cobraLocado;
                                    cmdSer.Parameters.Add("@Planilha", SqlDbType.Int).Value = orcamento.planilha;
                                    cmdSer.Parameters.Add("@Descricao", SqlDbType.NVarChar).Value = servico.descricao;
                                    cmdSer.Parameters.Add("@ContaPontos", SqlDbType.Bit).Value = servico.somaPontos;
                                    cmdSer.Parameters.Add("@Custo", SqlDbType.Money).Value = servico.custo;
                                    cmdSer.Parameters.Add("@CustoTotal", SqlDbType.Money).Value = servico.custo * servico.quantidade;
                                    // A zero bruto falls back to the sale price, so Bruto and
                                    // TotalBruto always hold a price.
                                    cmdSer.Parameters.Add("@Bruto", SqlDbType.Money).Value = (servico.bruto == decimal.Zero) ? servico.precoVenda : servico.bruto;
                                    cmdSer.Parameters.Add("@TotalBruto", SqlDbType.Money).Value = ((servico.bruto == decimal.Zero) ? servico.precoVenda : servico.bruto) * servico.quantidade;
                                    cmdSer.Parameters.Add("@GrupoOrcamento", SqlDbType.NVarChar).Value = servico.grupoOrcamento;
                                    cmdSer.Parameters.Add("@PrecoReal", SqlDbType.Money).Value = servico.precoReal;

                                    cmdSer.ExecuteNonQuery();
                                }
                            });
                        }

                        // ------------------------------------------------------------------------------------------------------------------------
                        // Serviços Adicionais
                        // ------------------------------------------------------------------------------------------------------------------------
                        cmd.CommandText = "Delete From OrçamentosServiçosAdicionais Where Planílha=" + orcamento.planilha;
                        // Additional services are replaced the same way, with valor, quantity,
                        // maintenance flag, note and total discount stored as they are.
                        cmd.ExecuteNonQuery();

                        using (SqlConnection connSerAd = new SqlConnection(Funcoes.ConnString(false)))
                        {
                            connSerAd.Open();

                            orcamento.servicosAdicionais.ForEach(servAd =>
                            {
                                using (SqlCommand cmdSerAd = new SqlCommand())
                                {
                                    cmdSerAd.Connection = conn;
                                    cmdSerAd.Transaction = cmd.Transaction;
                                    cmdSerAd.CommandText = "Insert Into OrçamentosServiçosAdicionais (Planílha, CodServiço, ValorServiço, Manutenção, Observações, Quantidade, DescontoTotal) Values (@Planilha, @CodServico, @ValorServico, @Manutencao, @Observacoes, @Quantidade, @DescontoTotal)";

                                    cmdSerAd.Parameters.Add("@Planilha", SqlDbType.Int).Value = orcamento.planilha;
                                    cmdSerAd.Parameters.Add("@CodServico", SqlDbType.Int).Value = servAd.codServico;
                                    cmdSerAd.Parameters.Add("@ValorServico", SqlDbType.Money).Value = servAd.valor;
                                    cmdSerAd.Parameters.Add("@Manutencao", SqlDbType.Bit).Value = servAd.manutencao;
                                    cmdSerAd.Parameters.Add("@Observacoes", SqlDbType.NVarChar).Value = servAd.observacao;
                                    cmdSerAd.Parameters.Add("@Quantidade", SqlDbType.Real).Value = servAd.quantidade;
                                    cmdSerAd.Parameters.Add("@DescontoTotal", SqlDbType.Money).Value = servAd.descontoTotal;

                                    cmdSerAd.ExecuteNonQuery();
                                }
                            });
                        }

                        // ------------------------------------------------------------------------------------------------------------------------
                        // Veículos
                        // ------------------------------------------------------------------------------------------------------------------------
                        cmd.CommandText = "Delete From OrçamentosVeículos Where Planílha=" + orcamento.planilha;
                        // Vehicles are deleted and inserted again, so each one gets a new
                        // CodInterno in the table.
                        cmd.ExecuteNonQuery();

                        using (SqlConnection connVeiculo = new SqlConnection(Funcoes.ConnString(false)))
                        {
                            connVeiculo.Open();

                            orcamento.veiculos.ForEach(veiculo =>
                            {
                                using (SqlCommand cmdVeiculo = new SqlCommand())
                                {
                                    //excluir todo os veiculosServiçosAdicionais
                                    cmd.CommandText = $"Delete From OrçamentosVeículosServiçosAdicionais Where Planílha={orcamento.planilha} AND CodVeículoOrc = {veiculo.codInterno}";
                                    // Before a vehicle is inserted again, its additional services
                                    // are deleted by its old CodInterno through the shared
                                    // command, inside the same transaction.
                                    cmd.ExecuteNonQuery();

                                    cmdVeiculo.Connection = conn;
                                    cmdVeiculo.Transaction = cmd.Transaction;
                                    cmdVeiculo.CommandText = @"Insert Into OrçamentosVeículos 
                                                            (Planílha, Placa, Observações, Modelo, Combustível, Ano, Cor, Renavam, Chassis, Panico, DataVencimentoContrato, Seguro, ValorSeguro, 
                                                            Assistência, ValorAssistência, UsaBloqueio, ValorBloqueio, ReleInvertido, ValorRastreamento, ValorLocação, Voltagem, TipoVeículo,
                                                            seguroCodPlano, seguroNomeSegurado, seguroCPFSegurado, seguroNascimentoSegurado, SeguroInícioVigência, SeguroFimVigência, Bloqueio) Values 
                                                            (@planilha, @Placa, @Observacao, @Modelo, @Combustivel, @Ano, @Cor, @Renavam, @Chassis, @Panico, @DataVencimentoContrato, @Seguro, @ValorSeguro, 
                                                            @Assistencia, @ValorAssistencia, @UsaBloqueio, @ValorBloqueio, @ReleInvertido, @ValorRastreamento, @ValorLocacao, @Voltagem, @TipoVeiculo,
                                                            @SeguroCodPlano, @SeguroNomeSegurado, @SeguroCPFSegurado, @SeguroNascimentoSegurado, @SeguroInicioVigencia, @SeguroFimVigencia, @Bloqueio)";

                                    cmdVeiculo.Parameters.Add("@Planilha", SqlDbType.Int).Value = orcamento.planilha;
                                    // Plates are uppercased, and a null plate is stored as empty.
                                    cmdVeiculo.Parameters.Add("@Placa", SqlDbType.NVarChar).Value = veiculo.placa == null ? "" : veiculo.placa.ToUpper();
                                    cmdVeiculo.Parameters.Add("@Observacao", SqlDbType.NVarChar).Value = veiculo.observacao;
                                    cmdVeiculo.Parameters.Add("@Modelo", SqlDbType.NVarChar).Value = veiculo.modelo;
                                    cmdVeiculo.Parameters.Add("@Combustivel", SqlDbType.NVarChar).Value = veiculo.combustivel ?? "";
                                    cmdVeiculo.Parameters.Add("@Ano", SqlDbType.NVarChar).Value = veiculo.ano ?? "";
                                    cmdVeiculo.Parameters.Add("@Cor", SqlDbType.NVarChar).Value = veiculo.cor ?? "";
                                    cmdVeiculo.Parameters.Add("@Chassis", SqlDbType.NVarChar).Value = veiculo.chassis;
                                    cmdVeiculo.Parameters.Add("@Bloqueio", SqlDbType.NVarChar).Value = veiculo.bloqueio;
                                    cmdVeiculo.Parameters.Add("@Panico", SqlDbType.Bit).Value = veiculo.panico;

                                    // Here an unset date is stored as NULL rather than a fixed
                                    // date.
                                    if (veiculo.vencimentoContrato.ToString().Equals("01/01/0001 00:00:00"))
                                    {
                                        cmdVeiculo.Parameters.Add("@DataVencimentoContrato", SqlDbType.DateTime).Value = DBNull.Value;
                                    }
                                    else
                                    {
                                        cmdVeiculo.Parameters.Add("@DataVencimentoContrato", SqlDbType.DateTime).Value = veiculo.vencimentoContrato;
                                    }

                                    // Each bit flag follows its amount: a positive insurance,
                                    // assistance or blocking value sets it, even when detail is
                                    // off and the amount itself is stored as 0.
                                    cmdVeiculo.Parameters.Add("@Seguro", SqlDbType.Bit).Value = veiculo.valorSeguro > 0 ? 1 : 0;
                                    cmdVeiculo.Parameters.Add("@ValorSeguro", SqlDbType.Money).Value = detalhaVeiculo ? veiculo.valorSeguro : 0;
                                    cmdVeiculo.Parameters.Add("@Assistencia", SqlDbType.Bit).Value = veiculo.valorAssistencia > 0 ? 1 : 0;
                                    cmdVeiculo.Parameters.Add("@ValorAssistencia", SqlDbType.Money).Value = detalhaVeiculo ? veiculo.valorAssistencia : 0;
                                    cmdVeiculo.Parameters.Add("@UsaBloqueio", SqlDbType.Bit).Value = veiculo.valorBloqueio > 0 ? 1 : 0;
                                    cmdVeiculo.Parameters.Add("@ValorBloqueio", SqlDbType.Money).Value = detalhaVeiculo ? veiculo.valorBloqueio : 0;
                                    cmdVeiculo.Parameters.Add("@ReleInvertido", SqlDbType.Bit).Value = veiculo.releInvertido;
                                    cmdVeiculo.Parameters.Add("@ValorRastreamento", SqlDbType.Money).Value = detalhaVeiculo ? veiculo.valorRastreamento : 0;
                                    cmdVeiculo.Parameters.Add("@ValorLocacao", SqlDbType.Money).Value = detalhaVeiculo ? veiculo.valorLocacao : 0;
                                    cmdVeiculo.Parameters.Add("@Voltagem", SqlDbType.NVarChar).Value = veiculo.voltagem;
                                    cmdVeiculo.Parameters.Add("@Renavam", SqlDbType.NVarChar).Value = veiculo.renavam ?? "";
                                    cmdVeiculo.Parameters.Add("@TipoVeiculo", SqlDbType.Int).Value = veiculo.tipoVeiculo;
                                    cmdVeiculo.Parameters.Add("@SeguroCodPlano", SqlDbType.Int).Value = veiculo.seguroCodPlano;
                                    cmdVeiculo.Parameters.Add("@SeguroNomeSegurado", SqlDbType.NVarChar).Value = veiculo.seguroNomeSegurado ?? "";
                                    cmdVeiculo.Parameters.Add("@SeguroCPFSegurado", SqlDbType.NVarChar).Value = veiculo.seguroCPFSegurado ?? "";

                                    if (veiculo.seguroNascimentoSegurado.ToString().Equals("01/01/0001 00:00:00"))
                                    {
                                        cmdVeiculo.Parameters.Add("@SeguroNascimentoSegurado", SqlDbType.DateTime).Value = DBNull.Value;
                                    }
                                    else
                                    {
                                        cmdVeiculo.Parameters.Add("@SeguroNascimentoSegurado", SqlDbType.DateTime).Value = veiculo.seguroNascimentoSegurado;
                                    }

                                    if (veiculo.seguroInicioVigencia.ToString().Equals("01/01/0001 00:00:00"))
                                    {
                                        cmdVeiculo.Parameters.Add("@SeguroInicioVigencia", SqlDbType.DateTime).Value = DBNull.Value;
                                    }
                                    else
                                    {
                                        cmdVeiculo.Parameters.Add("@SeguroInicioVigencia", SqlDbType.DateTime).Value = veiculo.seguroInicioVigencia;
                                    }

                                    if (veiculo.seguroFimVigencia.ToString().Equals("01/01/0001 00:00:00"))
                                    {
                                        cmdVeiculo.Parameters.Add("@SeguroFimVigencia", SqlDbType.DateTime).Value = DBNull.Value;
                                    }
                                    else
                                    {
                                        cmdVeiculo.Parameters.Add("@SeguroFimVigencia", SqlDbType.DateTime).Value = veiculo.seguroFimVigencia;
                                    }

                                    cmdVeiculo.ExecuteNonQuery();

                                    if (veiculo.servicosAdicionais.Count > 0)
                                    {
                                        // The new vehicle's code is read back as the highest
                                        // CodInterno in the worksheet, and its additional services
                                        // are linked to that code below. Vehicles without services
                                        // keep their old code on the object.
                                        veiculo.codInterno = Convert.ToInt32(Funcoes.Pesquisa("TOP 1 CodInterno", "OrçamentosVeículos", $"Planílha = {orcamento.planilha} ORDER BY CodInterno DESC", false));
                                    }
                                }

                                using (SqlCommand cmdVeiculoSerAd = new SqlCommand())
                                {
                                    cmdVeiculoSerAd.Connection = conn;
                                    cmdVeiculoSerAd.Transaction = cmd.Transaction;
                                    veiculo.servicosAdicionais.ForEach(veiculoServAd =>
                                    {
                                        cmdVeiculoSerAd.CommandText = @"Insert Into OrçamentosVeículosServiçosAdicionais 
                                                        (Planílha, CodVeículoOrc, CodServiço, ValorServiço ) Values 
                                                        (@Planilha, @CodVeiculoOrcamento, @CodServico, @ValorServico)";

                                        // One command is reused for every service of the vehicle,
                                        // so its parameters are cleared before each insert.
                                        cmdVeiculoSerAd.Parameters.Clear();

                                        cmdVeiculoSerAd.Parameters.Add("@Planilha", SqlDbType.Int).Value = orcamento.planilha;
                                        cmdVeiculoSerAd.Parameters.Add("@CodVeiculoOrcamento", SqlDbType.Int).Value = veiculo.codInterno;
                                        cmdVeiculoSerAd.Parameters.Add("@CodServico", SqlDbType.Int).Value = veiculoServAd.codServico;
                                        cmdVeiculoSerAd.Parameters.Add("@ValorServico", SqlDbType.Money).Value = veiculoServAd.valorServico;
                                        cmdVeiculoSerAd.ExecuteNonQuery();
                                    });
                                }
                            });
                        }

                        // ------------------------------------------------------------------------------------------------------------------------
                        // Condições de Pagamento
                        // ------------------------------------------------------------------------------------------------------------------------
                        if (orcamento.condicoesPagamento != null && orcamento.condicoesPagamento.Count > 0)
                        {
                            // Payment conditions are replaced only when the list has entries. A
                            // null or empty list leaves the stored conditions as they are.
                            cmd.CommandText = "Delete From OrçamentosCondições Where Planílha=" + orcamento.planilha;
                            cmd.ExecuteNonQuery();

                            using (SqlConnection connOrcCond = new SqlConnection(Funcoes.ConnString(false)))
                            {
                                connOrcCond.Open();

                                orcamento.condicoesPagamento.ForEach(condicaoPagamento =>
                                {
                                    using (SqlCommand cmdOrcCond = new SqlCommand())
                                    {
                                        cmdOrcCond.Connection = conn;
                                        cmdOrcCond.Transaction = cmd.Transaction;
                                        cmdOrcCond.CommandText = "Insert Into OrçamentosCondições (Planílha, Condição) Values (@Planilha, @Condicao)";

                                        cmdOrcCond.Parameters.Clear();
                                        cmdOrcCond.Parameters.Add("@Planilha", SqlDbType.Int).Value = orcamento.planilha;
                                        cmdOrcCond.Parameters.Add("@Condicao", SqlDbType.Int).Value = condicaoPagamento.codCondicao;
                                        cmdOrcCond.ExecuteNonQuery();
                                    }
                                });
                            }
                        }

                        // The commit comes only after every table is written. An exception before
                        // this point leaves the transaction uncommitted, and the deleted rows come
                        // back.
                        cmd.Transaction.Commit();
                    }
                }

                if (orcamento.codInterno == 0)
                {
                    // The insert did not update codInterno, so 0 still marks a new quote here. The
                    // seller's coordinates and accuracy are recorded with type 'O' and the new
                    // number.
                    Geolocalizacao.registraGeocoder(orcamento.codVendedor, orcamento.latitudeVendedor.ToString(), orcamento.longitudeVendedor.ToString(), orcamento.numOrcamento, orcamento.precisaoVendedor.ToString(), 'O');
                }

                // & evaluates both sides. The mail goes out only when the address is not empty and
                // enviaOrcamento is true.
                if (orcamento.email != "" & enviaOrcamento)
                {
                    await EnviaOrcamento(orcamento, orcamento.email, true);
                }

                //Grava valores dos analistas
                if (!orcamento.codInterno.Equals(0))
                    OrcamentoEventos.gravarValores(orcamento);

                // The returned object is read fresh, so it carries the stored numbering, totals
                // and new item codes.
                return (BuscarOrcamento(orcamento.numOrcamento, orcamento.codEmpresa));
            }
            catch (Exception e)
            {
                Handlers.LogHandler.WriteErrorLog(MethodInfo.GetCurrentMethod().Name, e.Message, MethodInfo.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(e.Message + " - " + e.Source);
            }
        }

        #region Modelos

        //Modelos
        private decimal CalculaDescontoProdutoUnitario(OrcamentosProdutos produto)
        {
            // Per-unit product discount: unitario − precoVenda, floored at 0. Unlike
            // CalculaDescontoUnitarioProduto, it is not multiplied by quantity and is never
            // negative: 120 and 100 give 20, and 90 and 100 give 0.
            decimal val = produto.unitario - produto.precoVenda;

            if (val < 0)
            {
                val = 0;
            }

            return val;
        }

        /// <summary>
        /// Lists the unit's quote templates by description, after an entry EM BRANCO with code 0.
        /// contemKit is set only when the unit decomposes kits (DecompoeKitOrçamento) and the
        /// template has at least one kit product. The item lists are created empty, not loaded.
        /// </summary>
        public List<PreModelo> RetornaListaPreModelos(int codUnidade)
        {
            try
            {
                List<PreModelo> preModelos = new List<PreModelo>();

                using (SqlConnection connection = new SqlConnection(Funcoes.ConnString()))
                {
                    connection.Open();

                    using (SqlCommand command = new SqlCommand())
                    {
                        // contemKit counts the kit products per template. The LEFT JOIN with
                        // ISNULL gives 0 to templates that have none.
                        command.CommandText = @"WITH contemKit AS (SELECT COUNT(PréOrçamentoProdutos.CodInterno) AS QuantidadeKit, PréOrçamentoProdutos.CodPréOrçamento FROM PréOrçamentoProdutos
					                                            INNER JOIN Produtos ON PréOrçamentoProdutos.CodProduto=Produtos.CodProduto
					                                            WHERE Produtos.ProdutoKit = 1
							                                    GROUP BY PréOrçamentoProdutos.CodPréOrçamento)
                                            SELECT *, ISNULL(contemKit.QuantidadeKit, 0) AS QuantidadeKit FROM PréOrçamento 
                                            LEFT JOIN contemKit ON contemKit.CodPréOrçamento = PréOrçamento .CodInterno
                                            WHERE Unidade = @codUnidade ORDER BY Descrição";
                        command.Parameters.Add("@codUnidade", SqlDbType.Int).Value = codUnidade;
                        command.Connection = connection;

                        PreModelo preModelo = new PreModelo();
                        preModelo.codModelo = 0;
                        preModelo.descreve = "EM BRANCO";
                        preModelos.Add(preModelo);

                        bool validaOrcamentosComKits = Convert.ToBoolean(Funcoes.Pesquisa("DecompoeKitOrçamento", "Unidades", "CodUnidade=" + codUnidade));

                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                preModelo = new PreModelo();

                                preModelo.codModelo = Convert.ToInt32(reader["CodInterno"]);
                                preModelo.descreve = reader["Descrição"].ToString().Trim().ToUpper();                               
                                preModelo.produtos = new List<OrcamentosProdutos>();
                                preModelo.servicos = new List<OrcamentoServicos>();
                                preModelo.servicosAdicionais = new List<ServicosAdicionais>();
                                preModelo.contemKit = validaOrcamentosComKits ? Convert.ToInt32(Funcoes.DbNull(reader, "QuantidadeKit")) > 0 : false;

                                preModelos.Add(preModelo);
                            }
                        }
                    }
                }

                return preModelos;
            }
            catch (Exception e)
            {
                //Registrar Log de erro
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(e.Message + "-" + e.Source);
            }
        }

        /// <summary>
        /// Adds a template's products, services and additional services to this quote's lists,
        /// which must already exist, and appends the template's observations. Prices come from the
        /// conciliating company's stock price adjusted by the price table. Kits may be replaced by
        /// their components. Items are added rather than replaced, so calling this twice adds the
        /// template twice.
        /// </summary>
        public void PreModelos(int codModelo, int codUnidade, int empresa, int codTabela, bool decomporkit)
        {
            try
            {
                // The template's observations are appended to any text already present.
                observacoes += Convert.ToString(Funcoes.Pesquisa("Observações", "PréOrçamento", "CodInterno=" + codModelo));

                using (var connection = new SqlConnection(Funcoes.ConnString()))
                {
                    connection.Open();

                    #region Produtos

                    // With setting 175 on, the cost column is Custo. Otherwise setting 254 chooses
                    // it: 0 gives CustoGerencial, 1 Custo, 2 CustoReposição, 3 CustoMédio and
                    // anything else Custo. The chosen name is written into the query text and can
                    // only be one of these fixed names.
                    var consideraApenasVltrmNMovelPreOrcamento = Convert.ToInt32(Funcoes.Pesquisa("Descreve", "DadosEntidades", $"CodEntidade=175 And Unidade={codUnidade}")) == 0 ? false : true;
                    string campoCusto = "Custo";

                    if (!consideraApenasVltrmNMovelPreOrcamento)
                    { 
                        switch (Convert.ToInt32(Funcoes.Pesquisa("Codigo", "DadosEntidades", $"CodEntidade=254 And Unidade={codUnidade}")))
                        {
                            case 0:
                                campoCusto = "CustoGerencial";
                                break;

                            case 1:
                                campoCusto = "Custo";
                                break;

                            case 2:
                                campoCusto = "CustoReposição";
                                break;

                            case 3:
                                campoCusto = "CustoMédio";
                                break;

                            default:
                                campoCusto = "Custo";
                                break;
                        }

                    }

                    using (SqlConnection conn = new SqlConnection(Funcoes.ConnString()))
                    {
                        conn.Open();

                        using (SqlCommand cmd = new SqlCommand())
                        {
                            // The group is the template's own when set, otherwise the product's.
                            // The price is the conciliating company's LocalizaProdutos.Preço,
                            // raised by the table's percentage for 'P' (200 with 10 gives 220) or
                            // by an amount for other types. Zero-price stock rows and cancelled
                            // lines are left out.
                            cmd.CommandText = string.Format(@"SELECT Produtos.CodProduto,
                                                                Produtos.ValorComodatoMensal,
                                                                Produtos.CobraLocado,
                                                                Produtos.CodMarca,
                                                                Produtos.Descriçao,
                                                                Produtos.Pontos,
                                                                CASE ISNULL(PréOrçamentoProdutos.GrupoOrçamento, '')
                                                                    WHEN '' THEN Produtos.GrupoOrçamento
                                                                    ELSE PréOrçamentoProdutos.GrupoOrçamento
                                                                END AS GrupoOrçamento,
                                                                PréOrçamentoProdutos.GrupoOrçamento,
		                                                        ISNULL(PréOrçamentoProdutos.Quantidade, 0) AS Quantidade, 
                                                                CASE ISNULL(tp.TipoIndice, '')
			                                                        WHEN 'P' THEN lp.Preço * ((100 + ISNULL(tp.ValorIndice, 0)) /100) 
			                                                        WHEN '' THEN lp.Preço
			                                                        ELSE lp.Preço + ISNULL(tp.ValorIndice, 0)
		                                                        END AS PreçoVenda,	                                                       
                                                                lp.{0} AS CustoGerencialLocaliza,
		                                                        lp.CustoMédio,
		                                                        Produtos.ProdutoKit
                                                        FROM PréOrçamentoProdutos
                                                        INNER JOIN Produtos ON PréOrçamentoProdutos.CodProduto=Produtos.CodProduto
                                                        INNER JOIN LocalizaProdutos lp ON lp.CodProduto = PréOrçamentoProdutos.CodProduto AND lp.TipoEstoque = 1 AND lp.CodEmpresa = @codEmpresaConciliadora AND lp.Preço <> 0
                                                        LEFT JOIN ProdutosTabelasItens tp ON tp.CodProduto = PréOrçamentoProdutos.CodProduto AND tp.CodTabela = @codTabela AND tp.TipoItem = 'P'
                                                        WHERE CodPréOrçamento = @codModelo AND ISNULL(Cancelado,0) = 0
                                                        ORDER BY PréOrçamentoProdutos.CodInterno",campoCusto);
                            cmd.Connection = conn;
                            cmd.Parameters.Add("@codModelo", SqlDbType.Int).Value = codModelo;
                            cmd.Parameters.Add("@codTabela", SqlDbType.Int).Value = codTabela;
                            cmd.Parameters.Add("@codEmpresaConciliadora", SqlDbType.Int).Value = Funcoes.retornaEmpresaConcilidora(empresa);

                            using (SqlDataReader reader = cmd.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    OrcamentosProdutos prod = new OrcamentosProdutos();
                                    prod.codProduto = Convert.ToInt32(Funcoes.DbNull(reader, "CodProduto"));
                                    prod.ValorComodatoMensal = Convert.ToDecimal(Funcoes.DbNull(reader, "ValorComodatoMensal"));
                                    prod.quantidade = Convert.ToDecimal(Funcoes.DbNull(reader, "Quantidade"));
                                    // The template quantity also becomes the suggested quantity.
                                    // unitario starts at 0, so the sale price is the one charged
                                    // until a kit sets it.
                                    prod.quantidadeSugerida = Convert.ToDecimal(Funcoes.DbNull(reader, "Quantidade"));
                                    prod.precoVenda = Convert.ToDecimal(Funcoes.DbNull(reader, "PreçoVenda"));
                                    prod.precoOriginal = prod.precoVenda;
                                    prod.custoMedio = Convert.ToDecimal(Funcoes.DbNull(reader, "CustoMédio"));
                                    prod.custo = Convert.ToDecimal(Funcoes.DbNull(reader, "CustoGerencialLocaliza"));
                                    prod.unitario = 0;
                                    prod.forcaCobraLocado = Convert.ToBoolean(Funcoes.DbNull(reader, "CobraLocado"));

                                    // On comodato and tracking quotes, a product is charged only
                                    // when the catalogue forces it (CobraLocado). On a sale every
                                    // product is charged.
                                    if ((this.modalidade.Equals('L') || this.modalidade.Equals('R')) && !prod.forcaCobraLocado)
                                    {
                                        prod.cobraLocado = false;
                                    }
                                    else { prod.cobraLocado = true; }


                                    prod.marca = Convert.ToString(Funcoes.Pesquisa("RTrim(Descreve)", "DadosEntidades", "CodInterno=" + Convert.ToInt32(Funcoes.DbNull(reader, "CodMarca"))));
                                    prod.descricao = Convert.ToString(Funcoes.DbNull(reader, "Descriçao"));
                                    prod.pontos = Convert.ToDecimal(Funcoes.DbNull(reader, "Pontos"));
                                    prod.grupoOrcamento = Convert.ToString(Funcoes.DbNull(reader, "GrupoOrçamento"));
                                    prod.kit = Convert.ToBoolean(Funcoes.DbNull(reader, "ProdutoKit"));

                                   // A kit, when decomposition is on, is replaced by its
                                   // components. Their prices are checked against the kit through
                                   // ValidarPrecoVendaKit and ValidaPrecoProdutoKit, and each
                                   // component takes the kit's group. The kit row itself is not
                                   // added.
                                   if (prod.kit && decomporkit)
                                    {
                                        prod.unitario = Convert.ToDecimal(Funcoes.DbNull(reader, "PreçoVenda"));
                                        List<OrcamentosProdutos> produtosComKit = new OrcamentosProdutos(codUnidade).RetornaProdutos(
                                            $" pk.CodProdutoKit = {prod.codProduto}", codTabela, false, 
                                            codUnidade, Funcoes.retornaEmpresaConcilidora(empresa), String.Empty, 
                                            0, true);
                                        prod.ValidarPrecoVendaKit(produtosComKit);
                                        produtosComKit.ForEach((produto) =>
                                        {
                                            produto.ValidaPrecoProdutoKit(prod);
                                            produto.grupoOrcamento = prod.grupoOrcamento;
                                        });
                                        prod.precoReal = prod.unitario;                                       
                                        this.produtos.AddRange(produtosComKit);
                                    }
                                    else
                                    {
                                        this.produtos.Add(prod);
                                    }
                                }
                            }
                        }
                    }
                    #endregion

                    #region Servicos

                    using (var conn = new SqlConnection(Funcoes.ConnString()))
                    {
                        conn.Open();

                        using (var cmd = new SqlCommand())
                        {
                            cmd.CommandText = @"SELECT
                                                            s.CodServiço,
	                                                        s.Custo,
	                                                        s.Descrição,
	                                                        s.CobraLocado,
	                                                        s.SomaPontos,
                                                            CASE ISNULL(pos.GrupoOrçamento, '')
                                                                WHEN '' THEN s.GrupoOrçamento
                                                                ELSE pos.GrupoOrçamento
                                                            END AS GrupoOrçamento,
                                                            ISNULL(pos.Quantidade, 0) AS Quantidade,
                                                            CASE ISNULL(tp.TipoIndice, '')
		                                                            WHEN 'P' THEN s.Unitário * ((100 + ISNULL(tp.ValorIndice, 0)) /100) 
		                                                            WHEN '' THEN s.Unitário
		                                                            ELSE s.Unitário + ISNULL(tp.ValorIndice, 0)
	                                                            END AS Unitário
                                                        FROM PréOrçamentoServiços pos
                                                            INNER JOIN Serviços s ON pos.CodServiço = s.CodServiço
                                                        	LEFT JOIN ProdutosTabelasItens tp ON tp.CodProduto = pos.CodServiço AND tp.CodTabela = @codTabela AND tp.TipoItem = 'S'

                                                            WHERE pos.CodPréOrçamento = @codPreOrcamento AND ISNULL(s.Inativo, 0) = 0 
                                                        ORDER BY pos.CodInterno";

                            cmd.Connection = conn;

                            cmd.Parameters.Add("@codPreOrcamento", SqlDbType.Int).Value = codModelo;
                            cmd.Parameters.Add("@codTabela", SqlDbType.Int).Value = codTabela;
                            using (SqlDataReader reader = cmd.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    OrcamentoServicos prodServ = new OrcamentoServicos();
                                    prodServ.codServico = Convert.ToInt32(Funcoes.DbNull(reader, "CodServiço"));
                                    prodServ.custo = Convert.ToDecimal(Funcoes.DbNull(reader, "Custo"));
                                    prodServ.precoVenda = Convert.ToDecimal(Funcoes.DbNull(reader, "Unitário"));
                                    prodServ.unitario = Convert.ToDecimal(Funcoes.DbNull(reader, "Unitário"));
                                    prodServ.descricao = (Funcoes.DbNull(reader, "Descrição")).ToString();
                                    prodServ.forcaCobraLocado = Convert.ToBoolean(Funcoes.DbNull(reader, "CobraLocado"));

                                    if ((this.modalidade.Equals('L') || this.modalidade.Equals('R')) && !prodServ.forcaCobraLocado)
                                    {
                                        prodServ.cobraLocado = false;
                                    }
                                    else { prodServ.cobraLocado = true; }

                                    prodServ.somaPontos = Convert.ToBoolean(Funcoes.DbNull(reader, "SomaPontos"));
                                    // A points service takes as its quantity the sum of points ×
                                    // quantity over the products loaded so far, which is why
                                    // products load first. For example, 3 points × 2 plus 1 point
                                    // × 4 gives 10.
                                    if (prodServ.somaPontos)
                                    {
                                        prodServ.quantidade = produtos.Sum(x => x.pontos * x.quantidade);
                                    }
                                    else
                                    {
                                        prodServ.quantidade = Convert.ToDecimal(Funcoes.DbNull(reader, "Quantidade"));
                                    }
                                    prodServ.grupoOrcamento = Convert.ToString(Funcoes.DbNull(reader, "GrupoOrçamento"));

                                    servicos.Add(prodServ);
                                }
                            }
                        }
                    }

                    #endregion

                    #region Serviços Adicionais

                    using (var conn = new SqlConnection(Funcoes.ConnString()))
                    {
                        conn.Open();

                        using (var cmd = new SqlCommand())
                        {
                            // Additional services take the unit's minimum price times the template
                            // quantity. Each is flagged for maintenance and starts with no
                            // discount and no note.
                            cmd.CommandText = "SELECT ServiçosAdicionais.*, Isnull(PréOrçamentoServiçosAdicionais.Quantidade,0) As Quantidade FROM PréOrçamentoServiçosAdicionais Inner Join ServiçosAdicionais On PréOrçamentoServiçosAdicionais.CodServiçoAdicional=ServiçosAdicionais.CodInterno WHERE CodPréOrçamento=" + codModelo + " Order By PréOrçamentoServiçosAdicionais.CodInterno";
                            cmd.Connection = conn;

                            using (SqlDataReader reader = cmd.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    ServicosAdicionais servico = new ServicosAdicionais();
                                    servico.codServico = Convert.ToInt32(Funcoes.DbNull(reader, "CodInterno"));
                                    servico.quantidade = Convert.ToDecimal(Funcoes.DbNull(reader, "Quantidade"));
                                    servico.descontoTotal = 0;
                                    servico.manutencao = true;
                                    servico.observacao = "";
                                    servico.valor = Convert.ToDecimal(Funcoes.Pesquisa("ValorMínimo", "ServiçosAdicionaisMínimo", "CodServiço=" + servico.codServico + " And Unidade=" + codUnidade)) * servico.quantidade;
                                    servico.descreve = (Funcoes.DbNull(reader, "Descrição")).ToString();
                                    servicosAdicionais.Add(servico);
                                }
                            }
                        }
                    }

                    #endregion
                }

            }
            catch (Exception e)
            {
                //Registrar Log de erro
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(e.Message + "-" + e.Source);
            }
        }

        #endregion

        /// <summary>
        /// Checks a quote's products and returns an object with two texts. produtoCancelado names
        /// the first cancelled product found. produtosSemEstoque lists every product whose quantity
        /// exceeds its stock. The stock check runs only when no product is cancelled and the unit's
        /// setting 205 is on. Empty texts mean nothing was found.
        /// </summary>
        public dynamic ValidaProdutos(Orcamento orcamento)
        {
            try
            {
                dynamic parametro = new System.Dynamic.ExpandoObject();
                parametro.produtoCancelado = "";
                parametro.produtosSemEstoque = "";

                for (int i = 0; i < orcamento.produtos.Count; i++)
                {

                    int codProduto = Convert.ToInt32(orcamento.produtos[i].codProduto);
                    if (Convert.ToBoolean(Funcoes.Pesquisa("Cancelado", "Produtos", "CodProduto=" + codProduto)) == true)
                    {
                        parametro.produtoCancelado = Funcoes.PadLeft(Convert.ToInt32(orcamento.produtos[i].codProduto), 8) + " - " + orcamento.produtos[i].descricao;
                        break;
                    }
                }

                if (parametro.produtoCancelado == "")
                {
                    int codEmpresa = Convert.ToInt32(orcamento.codEmpresa);
                    int empresa = Convert.ToInt32(Funcoes.Pesquisa("Unidade", "Empresas", "CodEmpresa=" + codEmpresa));
                    bool exigeEstoque = false;

                    // Setting 205 for the company's unit: a nonzero Codigo turns on the stock
                    // check.
                    if (Convert.ToInt32(Funcoes.Pesquisa("RTrim(Codigo)", "DadosEntidades", "CodEntidade=205 And Unidade=" + empresa)) != 0)
                    {
                        exigeEstoque = true;
                    }

                    if (exigeEstoque)
                    {
                        string listaEmpresas = "";

                        using (SqlConnection conn = new SqlConnection(Funcoes.ConnString()))
                        {
                            conn.Open();
                            using (SqlCommand cmd = new SqlCommand())
                            {

                                int empConciliadora = Convert.ToInt32(Funcoes.Pesquisa("Conciliadora", "Empresas", "CodEmpresa=" + codEmpresa));
                                // Stock is summed across every company that shares this company's
                                // conciliating company; their codes are joined into a comma list.
                                cmd.CommandText = "Select CodEmpresa From Empresas Where Conciliadora=" + empConciliadora + " Order By CodEmpresa";
                                cmd.Connection = conn;

                                using (SqlDataReader reader = cmd.ExecuteReader())
                                {
                                    while (reader.Read())
                                    {
                                        if (listaEmpresas == "")
                                        {
                                            listaEmpresas = Convert.ToString(Funcoes.DbNull(reader, "CodEmpresa"));
                                        }
                                        else
                                        {
                                            listaEmpresas += ", " + Convert.ToString(Funcoes.DbNull(reader, "CodEmpresa"));
                                        }
                                    }
                                }
                            }
                        }

                        for (int i = 0; i < orcamento.produtos.Count; i++)
                        {

                            int codProduto = Convert.ToInt32(orcamento.produtos[i].codProduto);
                            decimal estoque = Convert.ToDecimal(Funcoes.Pesquisa("Sum(Estoque)", "LocalizaProdutos", "CodProduto=" + codProduto + " And TipoEstoque=1 And CodEmpresa In (" + listaEmpresas + ")"));
                            // A product fails when stock minus quantity is negative. Stock 3
                            // against quantity 5 adds a line ending '- Estoque: 3'. The heading
                            // with quote number and client is added once, before the first such
                            // line.
                            if (estoque - orcamento.produtos[i].quantidade < 0)
                            {
                                if (parametro.produtosSemEstoque == "")
                                {
                                    parametro.produtosSemEstoque = "Liberar Orçamento com Produtos em Falta de Estoque \n Orçamento: " + Funcoes.PadLeft(orcamento.numOrcamento, 6) + " - " + orcamento.clienteNome + " \n ";
                                }

                                string msgProdutosSemEstoque = "\n Prod " + Funcoes.PadLeft(orcamento.produtos[i].codProduto, 8) + " - " + orcamento.produtos[i].descricao + " - Venda: " + orcamento.produtos[i].quantidade + " - Estoque: " + estoque;
                                parametro.produtosSemEstoque += msgProdutosSemEstoque;
                            }
                        }
                    }
                }

                return parametro;
            }
            catch (Exception ex)
            {
                WebApiServiceMobile.Handlers.LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Source + " - " + ex.Message);
            }
        }

        /// <summary>
        /// Returns true when the prospect has at least one sales action with a probability of 100,
        /// and false otherwise.
        /// </summary>
        public bool ValidaAcaoVendaEfetiva(int codProspect)
        {
            try
            {
                if(Convert.ToInt16(Funcoes.Pesquisa("COUNT(1)", "ProspectsAçãoVendas", string.Format("CodProspect = {0} AND Probabilidade = 100", codProspect))) < 1)
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                WebApiServiceMobile.Handlers.LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message);
            }
        }

        #region Métodos

        #region Fechar

        /// <summary>
        /// Closes a quote. It cleans and masks the CGCCPF and the CEPs, and appends a closing event
        /// line. One UPDATE then writes the client, billing, invoice, representative, communication
        /// and card data, with status P and today's closing date. Finally the signature image is
        /// stored when one was sent.
        /// </summary>
        public string FechaOrcamento(Orcamento orcamento, bool visualizaPdf = false)
        {
            try
            {
                int unidade = Convert.ToInt32(Funcoes.Pesquisa("Unidade", "Empresas", "CodEmpresa=" + orcamento.codEmpresa, false));
                string textoEvento = Convert.ToString(Funcoes.Pesquisa("EventosOrçamento", "Orçamentos", "CodInterno=" + orcamento.codInterno, false));
                // limpaLetras runs first, so the masks below are applied to digits only.
                orcamento.CGCCPF = Funcoes.limpaLetras(orcamento.CGCCPF);
                orcamento.cep = Funcoes.limpaLetras(orcamento.cep);
                orcamento.cobCEP = Funcoes.limpaLetras(orcamento.cobCEP);
                orcamento.nfCEP = Funcoes.limpaLetras(orcamento.nfCEP);

                if (orcamento.CGCCPF.Length > 0)
                {
                    // 11 digits take the CPF mask and any other length the CNPJ mask. The masks
                    // pad with zeros, so leading zeros dropped by ToUInt64 come back: 12345678901
                    // becomes 123.456.789-01.
                    if (orcamento.CGCCPF.Length == 11)
                        orcamento.CGCCPF = Convert.ToUInt64(orcamento.CGCCPF).ToString(@"000\.000\.000\-00");
                    else
                        orcamento.CGCCPF = Convert.ToUInt64(orcamento.CGCCPF).ToString(@"00\.000\.000\/0000\-00");
                }


                // CEPs of exactly 8 digits take the 00000-000 mask, so 12345678 becomes 12345-678.
                // Any other length is stored as cleaned.
                if (orcamento.cep.Length == 8)
                    orcamento.cep = Convert.ToUInt64(orcamento.cep).ToString(@"00000\-000");

                if (orcamento.cobCEP.Length == 8)
                    orcamento.cobCEP = Convert.ToUInt64(orcamento.cobCEP).ToString(@"00000\-000");

                if (orcamento.nfCEP.Length == 8)
                    orcamento.nfCEP = Convert.ToUInt64(orcamento.nfCEP).ToString(@"00000\-000");

                string Modalidade = "";
                if (orcamento.modalidade.Equals('V'))
                    Modalidade = "Venda";
                else if (orcamento.modalidade.Equals('L'))
                    Modalidade = "Locação";
                else
                    Modalidade = "Rastreamento";

                // The event line has the same form as in GravaLogEventoOrcamento and names the
                // modality and ProspectMobile.
                if (textoEvento != "")
                    textoEvento += "\n";
                textoEvento += "<" + orcamento.usuario + " " + string.Format("{0:dd/MM/yyyy hh:mm:ss}", DateTime.Now) +
                    "> " + "Fechamento de Orçamento - Modalidade: " + Modalidade + " - ProspectMobile";

                using (SqlConnection dbConn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    dbConn.Open();
                    using (SqlCommand Cmd = new SqlCommand())
                    {
                        Cmd.Connection = dbConn;
                        // Fechamento is today at midnight: CONVERT style 101 yields the date as
                        // mm/dd/yyyy text, and casting it back drops the time. Financiado is
                        // always set to 0.
                        Cmd.CommandText = $@"
                            UPDATE Orçamentos
                            SET Cliente = @Cliente, 
                                ClienteNome = @ClienteNome, 
                                Fantasia = @Fantasia,
                                CGCCPF = @CGCCPF,
                                Inscrição = @IE, 
                                InscriçãoMunicipal = @IM,
                                RGCliente = @RGCliente,
                                Endereço = @Endereco,
                                Número = @NumCasa,
                                Bairro = @Bairro,
                                Cidade = @Cidade,
                                CEP = @CEP,
                                Fone = @Fone,
                                UF = @UF,
                                Email = @Email,
                                Status = @Status,
                                EndereçoCobrança = @CobEndereco,
                                NumCasaCobrança = @CobNum,
                                BairroCobrança = @CobBairro,
                                TelefoneCobrança = @CobFone,
                                CidadeCobrança = @CobCidade,
                                EstadoCobrança = @CobUF,
                                CEPCobrança = @CobCep,
                                EmailCobrança = @CobEmail,
                                EndereçoNF = @NFEndereco,
                                NumCasaNF = @NFNum,
                                BairroNF = @NFBairro,
                                CidadeNF = @NFCIdade,
                                EstadoNF = @NFUF,
                                CEPNF = @NFCEP,
                                EmailNotaDigital = @NFEmail,
                                Observações = @Observa,
                                Fechamento = Cast(Convert(nvarchar(10), GetDate(),101)+' 00:00:00' As DateTime),
                                DiaVcto = @DiaVcto,
                                ComplEndereço = @ComplEndereco,
                                Celular = @Celular,
                                ContatoJurídica1 = @Contato,
                                Representante = @Representante,
                                EndereçoRepresentante = @RepEndereco,
                                NumRepresentante = @RepNum,
                                CidadeRepresentante = @RepCidade,
                                RGRepresentante = @RepRG,
                                CPFRepresentante = @RepCPF,
                                EstadoRepresentante = @RepUF,
                                BairroRepresentante = @RepBairro,
                                CepRepresentante = @RepCEP,
                                Telefone = @Telefone,
                                GPRS = @GPRS,
                                Radio = @Radio,
                                Internet = @Internet,
                                HoraTeste = @HoraTeste,
                                TesteRadio = @TesteRadio,
                                TipoInternet = @TipoInternet,
                                Area = @Area,
                                FPgto = @FPgto,
                                Financiado = 0,
                                BrasPagNomeCartão = @CardNome,
                                BrasPagNúmeroCartão = @CardNum,
                                BrasPagCCV = @CardCCV,
                                BrasPagExpiracao = @CardValidade,
                                EventosOrçamento = @Evento,
                                EmiteVenda = @EmiteVenda,
                                EmiteMonitoramento = @EmiteMonitoramento,
                                OrgãoEmissorRG = @OrgaoEmissorRG,
                                DataEmissãoRG = @DataEmissaoRG,
                                Pai = @Pai,
                                Mãe = @Mae,
                                Naturalidade = @Naturalidade,
                                EstadoNaturalidade = @EstadoNaturalidade,
                                Nascimento = @Nascimento,
                                Gênero = @Genero,
                                EstadoCivil = @EstadoCivil,
                                CondiçãoPagto = @CondicaoPgto,
                                ClienteNovo = @ClienteNovo,
                                ComplementoNF = @ComplementoNF,
                                ComplementoEndCobrança = @CompEndCobrança,
                                FaturarVendaDireta = @FaturarVendaDireta
                            WHERE CodInterno = {orcamento.codInterno} ";

                        Cmd.Parameters.Add("@Cliente", SqlDbType.Int).Value = orcamento.codCliente;
                        Cmd.Parameters.Add("@ClienteNome", SqlDbType.NVarChar).Value = orcamento.clienteNome;
                        Cmd.Parameters.Add("@Fantasia", SqlDbType.NVarChar).Value = orcamento.fantasia;
                        Cmd.Parameters.Add("@CGCCPF", SqlDbType.NVarChar).Value = orcamento.CGCCPF;

                        //RG
                        if (orcamento.CGCCPF.Length > 14)
                        {
                            // After masking, a CNPJ has 18 characters and a CPF 14, so anything
                            // longer than 14 is a company: state and municipal registrations are
                            // written and the RG left empty. A person gets IE ISENTO and no IM,
                            // and inscrição goes to RGCliente.
                            Cmd.Parameters.Add("@IE", SqlDbType.NVarChar).Value = orcamento.inscricao;
                            Cmd.Parameters.Add("@IM", SqlDbType.NVarChar).Value = orcamento.inscricaoMunicipal;
                            Cmd.Parameters.Add("@RGCliente", SqlDbType.NVarChar).Value = "";
                        }
                        else
                        {
                            Cmd.Parameters.Add("@IE", SqlDbType.NVarChar).Value = "ISENTO";
                            Cmd.Parameters.Add("@IM", SqlDbType.NVarChar).Value = "";
                            Cmd.Parameters.Add("@RGCliente", SqlDbType.NVarChar).Value = orcamento.inscricao;
                        }

                        Cmd.Parameters.Add("@Endereco", SqlDbType.NVarChar).Value = orcamento.endereco;
                        Cmd.Parameters.Add("@NumCasa", SqlDbType.NVarChar).Value = orcamento.numCasa;
                        Cmd.Parameters.Add("@Bairro", SqlDbType.NVarChar).Value = orcamento.bairro;
                        Cmd.Parameters.Add("@ComplEndereco", SqlDbType.NVarChar).Value = orcamento.complEndereco;
                        Cmd.Parameters.Add("@Cidade", SqlDbType.NVarChar).Value = orcamento.cidade;
                        Cmd.Parameters.Add("@CEP", SqlDbType.NVarChar).Value = orcamento.cep;
                        Cmd.Parameters.Add("@Fone", SqlDbType.NVarChar).Value = orcamento.telefone;
                        Cmd.Parameters.Add("@Celular", SqlDbType.NVarChar).Value = orcamento.celular;
                        Cmd.Parameters.Add("@UF", SqlDbType.NVarChar).Value = orcamento.estado;
                        Cmd.Parameters.Add("@Email", SqlDbType.NVarChar).Value = orcamento.email;
                        Cmd.Parameters.Add("@OrgaoEmissorRG", SqlDbType.NVarChar).Value = orcamento.orgaoEmissorRG;
                        // The same rule for unset dates as in GravaOrcamento.
                        Cmd.Parameters.Add("@DataEmissaoRG", SqlDbType.DateTime).Value = orcamento.dataEmissaoRG.ToString().Equals("01/01/0001 00:00:00") ? new DateTime(1899, 12, 30, 0, 0, 0) : orcamento.dataEmissaoRG;
                        Cmd.Parameters.Add("@CompEndCobrança", SqlDbType.NVarChar).Value = orcamento.cobComplEndereco ?? string.Empty;
                        Cmd.Parameters.Add("@CobEndereco", SqlDbType.NVarChar).Value = orcamento.cobEndereco;
                        Cmd.Parameters.Add("@CobNum", SqlDbType.NVarChar).Value = orcamento.cobNumCasa;
                        Cmd.Parameters.Add("@CobBairro", SqlDbType.NVarChar).Value = orcamento.cobBairro;
                        Cmd.Parameters.Add("@CobFone", SqlDbType.NVarChar).Value = orcamento.cobFone;
                        Cmd.Parameters.Add("@CobCidade", SqlDbType.NVarChar).Value = orcamento.cobCidade;
                        Cmd.Parameters.Add("@CobUF", SqlDbType.NVarChar).Value = orcamento.cobEstado;
                        Cmd.Parameters.Add("@CobCep", SqlDbType.NVarChar).Value = orcamento.cobCEP;
                        Cmd.Parameters.Add("@CobEmail", SqlDbType.NVarChar).Value = orcamento.cobEmail;

                        Cmd.Parameters.Add("@ComplementoNF", SqlDbType.NVarChar).Value = orcamento.nfComplEndereco ?? string.Empty;
                        Cmd.Parameters.Add("@NFEndereco", SqlDbType.NVarChar).Value = orcamento.nfEndereco;
                        Cmd.Parameters.Add("@NFNum", SqlDbType.NVarChar).Value = orcamento.nfNumCasa;
                        Cmd.Parameters.Add("@NFBairro", SqlDbType.NVarChar).Value = orcamento.nfBairro;
                        Cmd.Parameters.Add("@NFCIdade", SqlDbType.NVarChar).Value = orcamento.nfCidade;
                        Cmd.Parameters.Add("@NFUF", SqlDbType.NVarChar).Value = orcamento.nfEstado;
                        Cmd.Parameters.Add("@NFCEP", SqlDbType.NVarChar).Value = orcamento.nfCEP;
                        Cmd.Parameters.Add("@NFEmail", SqlDbType.NVarChar).Value = orcamento.nfEmail;

                        Cmd.Parameters.Add("@Observa", SqlDbType.NVarChar).Value = orcamento.observacoes;
                        Cmd.Parameters.Add("@DiaVcto", SqlDbType.Int).Value = orcamento.diaVencimento;
                        // The contact name is cut to 50 characters by LimitLength before it is
                        // written.
                        Cmd.Parameters.Add("@Contato", SqlDbType.NVarChar).Value = orcamento.nomeContato.LimitLength(50);
                        Cmd.Parameters.Add("@Representante", SqlDbType.NVarChar).Value = orcamento.representante;
                        Cmd.Parameters.Add("@RepEndereco", SqlDbType.NVarChar).Value = orcamento.repEndereco;
                        Cmd.Parameters.Add("@RepNum", SqlDbType.NVarChar).Value = orcamento.repNumCasa;
                        Cmd.Parameters.Add("@RepBairro", SqlDbType.NVarChar).Value = orcamento.repBairro;
                        Cmd.Parameters.Add("@RepCidade", SqlDbType.NVarChar).Value = orcamento.repCidade;
                        Cmd.Parameters.Add("@RepUF", SqlDbType.NVarChar).Value = orcamento.repEstado;
                        Cmd.Parameters.Add("@RepCEP", SqlDbType.NVarChar).Value = orcamento.repCEP;
                        Cmd.Parameters.Add("@RepRG", SqlDbType.NVarChar).Value = orcamento.repRG;
                        Cmd.Parameters.Add("@RepCPF", SqlDbType.NVarChar).Value = orcamento.repCPF;
                        Cmd.Parameters.Add("@Telefone", SqlDbType.Bit).Value = orcamento.comuFone;
                        Cmd.Parameters.Add("@GPRS", SqlDbType.Bit).Value = orcamento.comuGPRS;
                        Cmd.Parameters.Add("@Radio", SqlDbType.Bit).Value = orcamento.comuRadio;
                        Cmd.Parameters.Add("@Internet", SqlDbType.Bit).Value = orcamento.comuInternet;
                        Cmd.Parameters.Add("@HoraTeste", SqlDbType.NVarChar).Value = orcamento.comuFoneHoraTeste;
                        Cmd.Parameters.Add("@TesteRadio", SqlDbType.Int).Value = orcamento.comuTesteRadio;
                        Cmd.Parameters.Add("@TipoInternet", SqlDbType.NVarChar).Value = orcamento.comuTipoInternet;
                        Cmd.Parameters.Add("@Area", SqlDbType.NVarChar).Value = orcamento.comuArea;
                        Cmd.Parameters.Add("@FPgto", SqlDbType.NVarChar).Value = orcamento.comuFormaPagto;
                        Cmd.Parameters.Add("@Evento", SqlDbType.NText).Value = textoEvento;
                        Cmd.Parameters.Add("@Pai", SqlDbType.NVarChar).Value = orcamento.pai;
                        Cmd.Parameters.Add("@Mae", SqlDbType.NVarChar).Value = orcamento.mae;
                        Cmd.Parameters.Add("@Naturalidade", SqlDbType.NVarChar).Value = orcamento.naturalidade;
                        Cmd.Parameters.Add("@EstadoNaturalidade", SqlDbType.NVarChar).Value = orcamento.estadoNaturalidade;
                        Cmd.Parameters.Add("@Nascimento", SqlDbType.DateTime).Value = orcamento.nascimento.ToString().Equals("01/01/0001 00:00:00") ? new DateTime(1899, 12, 30, 0, 0, 0) : orcamento.nascimento;
                        Cmd.Parameters.Add("@Genero", SqlDbType.NVarChar).Value = orcamento.genero;
                        Cmd.Parameters.Add("@EstadoCivil", SqlDbType.NVarChar).Value = orcamento.estadoCivil;
                        Cmd.Parameters.Add("@CondicaoPgto", SqlDbType.Int).Value = orcamento.condicaoPagamento;
                        Cmd.Parameters.Add("@EmiteMonitoramento", SqlDbType.Bit).Value = orcamento.nfEmiteMonitoramento;
                        Cmd.Parameters.Add("@EmiteVenda", SqlDbType.Bit).Value = orcamento.nfEmiteVenda;

                        // Card data are written only when the first number part is present. The
                        // four parts are joined and passed through CriptografaSenha and then
                        // EncryptTextP, keyed with the expiry, and the CCV goes through the same
                        // two steps. Without a card, every card column is cleared.
                        if (orcamento.cardNum1 != "" && orcamento.cardNum1 != null)
                        {
                            Cmd.Parameters.Add("@CardNome", SqlDbType.NVarChar).Value = orcamento.cardNome;
                            Cmd.Parameters.Add("@CardValidade", SqlDbType.NVarChar).Value = orcamento.cardValidade;

                            string cryptText = Funcoes.EncryptTextP(Funcoes.CriptografaSenha(orcamento.cardNum1 + orcamento.cardNum2 + orcamento.cardNum3 + orcamento.cardNum4), orcamento.cardValidade);
                            Cmd.Parameters.Add("@CardNum", SqlDbType.NVarChar).Value = cryptText;
                            string cryptText2 = Funcoes.EncryptTextP(Funcoes.CriptografaSenha(orcamento.cardCCV), orcamento.cardValidade);
                            Cmd.Parameters.Add("@CardCCV", SqlDbType.NVarChar).Value = cryptText2;
                        }
                        else
                        {
                            Cmd.Parameters.Add("@CardNome", SqlDbType.NVarChar).Value = "";
                            Cmd.Parameters.Add("@CardValidade", SqlDbType.NVarChar).Value = "";
                            Cmd.Parameters.Add("@CardNum", SqlDbType.NVarChar).Value = "";
                            Cmd.Parameters.Add("@CardCCV", SqlDbType.NVarChar).Value = "";
                        }

                        // ClienteNovo is computed now from the quote's recurring values through
                        // ValidaClienteNovo.
                        Cmd.Parameters.Add("@ClienteNovo", SqlDbType.Bit).Value = orcamento.ValidaClienteNovo();
                        Cmd.Parameters.Add("@FaturarVendaDireta", SqlDbType.Bit).Value = orcamento.faturarVendaDireta;
                        Cmd.Parameters.Add("@Status", SqlDbType.VarChar).Value = "P";
                        
                        Cmd.ExecuteNonQuery();

                        //Adiciona Assinatura Digital
                        if (orcamento.encodeAssinatura != "")
                        {
                            // The signature is stored under ORC plus the worksheet padded to 10,
                            // the name CriarOrcamentoPDF looks for.
                            LogHandler.WriteAlertLog(string.Format("Gravando assinatura do orçamento {0}", orcamento.planilha), "FechaOrcamento");
                            GravaAssinatura(orcamento.encodeAssinatura, "ORC" + Funcoes.PadLeft(orcamento.planilha, 10), unidade);
                        }
                    }
                }
                return "Orçamento fechado com sucesso";
            }
            catch (Exception exc)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, exc.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(exc.Message + " - " + exc.Source);
            }
        }

        /// <summary>
        /// Returns 1 or 0 for the ClienteNovo bit. When the client is the unit's consumer client,
        /// another quote of the same prospect with the flag set gives 0; for a real client, any of
        /// its quotes with the flag set gives 0. Otherwise the result is 1 when comodato +
        /// monitoring + the additional services' valor × quantity is positive. For example, a first
        /// quote with monitoring 80 gives 1.
        /// </summary>
        private int ValidaClienteNovo()
        {
            bool isProspect = IsProspect();

            if (Convert.ToInt16(Funcoes.Pesquisa("COUNT(NumOrçamento)", "Orçamentos", isProspect ?
                $" Prospect = {codProspect} AND ClienteNovo <> 0 AND NumOrçamento <> {numOrcamento}" : $"Cliente = {codCliente} AND ClienteNovo <> 0", false)) > 0)
                return 0;
            else if (valorComodato + valorMonitoramento + servicosAdicionais.Sum(servAdd => servAdd.valor * servAdd.quantidade) > 0M)
                return 1;

            return 0;
        }

        /// <summary>
        /// Returns true when codCliente is one of the unit's active consumer clients (Consumidor
        /// set). It reads all of them and compares them in memory. It depends on codUnidade being
        /// set on this object.
        /// </summary>
        private bool IsProspect()
        {
            using (SqlConnection dbConn = new SqlConnection(Funcoes.ConnString(false)))
            {
                dbConn.Open();
                using (SqlCommand Cmd = new SqlCommand())
                {
                    Cmd.Connection = dbConn;
                    Cmd.CommandText = string.Format("SELECT CodCliente " +
                            " FROM Clientes WHERE" +
                            " Consumidor <> 0 AND " +
                            "Unidade = {0} AND " +
                            " ISNULL(inativo, '0') = 0", codUnidade);

                    using (SqlDataReader readerClient = Cmd.ExecuteReader())
                    {
                        while (readerClient.Read())
                        {
                            if (Convert.ToInt32(Funcoes.DbNull(readerClient, "CodCliente")).Equals(codCliente))
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        #endregion Fechar

        #region Atualizar Template

        /// <summary>
        /// Applies a template and pricing to the quote and saves it. A new quote (number 0) gets
        /// the template's items, while a saved one is repriced from its table or from default
        /// prices. The method then sums the totals, works out the leased cost and turns it into
        /// monitoring or comodato values by the user's rules. Tracking quotes may take the unit's
        /// default vehicle value, and empty observations take the unit's default text. The result
        /// is saved through GravaOrcamento without mail.
        /// </summary>
        public async Task<Orcamento> AtualizaModeloOrcamento(
            Orcamento orcamento,
            Login.Usuario usuario,
            int codUnidade,
            int empresa,
            bool decomporkit = false
            )
        {
            try
            {
                // The template and price-table codes passed here are those of the object this
                // method runs on, while the items go into orcamento.
                if (orcamento.numOrcamento.Equals(0))
                    orcamento.PreModelos(preOrcamento, codUnidade, empresa, codTabelaPrecos, decomporkit);

                //Atualiza as tabelas de preço
                if (!orcamento.codTabelaPrecos.Equals(0) && !orcamento.numOrcamento.Equals(0))
                    orcamento.AtualizarPrecos(empresa);
                else if(!orcamento.numOrcamento.Equals(0))
                    orcamento.AtribuirPrecoPadrao();

                //Soma dados dos itens
                orcamento.SomaTotais(empresa);

                //Custo de locação para cálculo do Montante
                decimal CustoLocado = 0;
                // Leased cost: each product that is not force-charged adds its monthly comodato
                // value when set, otherwise its cost (with usaCustoPadrao) or its sale price,
                // times quantity. For example, a sale price of 200 with quantity 2 adds 400.
                CustoLocado += orcamento.produtos.Sum(x => x.forcaCobraLocado ? (decimal)0 : (x.ValorComodatoMensal > 0 ? x.ValorComodatoMensal : (usuario.usaCustoPadrao ? x.custo : x.precoVenda)) * x.quantidade);
                // On quotes other than sales, when the user sums services, uncharged services add
                // their cost or unit price times quantity.
                if (!orcamento.modalidade.Equals('V') && usuario.somaServicos)
                    CustoLocado += orcamento.servicos.Sum(servico => servico.cobraLocado ? 0 : servico.quantidade * (usuario.usaCustoPadrao ? servico.custo : servico.unitario));

                orcamento.AtribuiValorMonitoramento(usuario, CustoLocado);

                // Tracking quotes in units whose setting 270 has Codigo 0 take the unit's default
                // vehicle value as veiculosMensal.
                if (orcamento.modalidade.Equals('R') && int.Parse(new Entidade().BuscarDadosEntidades(270, usuario.codUnidade)[0].codigo).Equals(0))
                {
                    orcamento.veiculosMensal = Convert.ToDecimal(Funcoes.Pesquisa("ValorPadrãoVeículo", "Unidades", $"CodUnidade = {usuario.codUnidade}", false));
                }

                // Default observations come from the unit's ORC text whose code is the first six
                // characters of setting 114's Codigo.
                if (string.IsNullOrEmpty(orcamento.observacoes))
                    orcamento.observacoes = Convert.ToString(Funcoes.Pesquisa("Texto", "Texto",
                        $@"Identifica = 'ORC' AND Unidade = {usuario.codUnidade} AND CodInterno = 
                                            {Convert.ToInt32(Convert.ToString(Funcoes.Pesquisa("Codigo", "DadosEntidades", $"CodEntidade = 114 AND Unidade = {usuario.codUnidade}", false)).Trim().Substring(0, 6))}"
                        , false));
            }
            catch (Exception exc)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, exc.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(exc.Message + " - " + exc.Source);
            }

            //Grava orçamento
            return await GravaOrcamento(orcamento, false, codUnidade);
        }

        /// <summary>
        /// Sets valorMonitoramento, and possibly valorComodato, from the leased cost. When the user
        /// has a divisor and the quote is tracking or the user does not fill the factor, the
        /// monthly value is raised to cost / divisor, floored at the comodato minimum. Otherwise
        /// AtribuiValorComodato applies the minimums. Finally the value is set to zero for existing
        /// customers or raised to the monthly minimum.
        /// </summary>
        private void AtribuiValorMonitoramento(Login.Usuario usuario, decimal custoLocado)
        {
            if ((!usuario.fatorDivisor.Equals(0M) && (modalidade.Equals('R') || !usuario.preencheFator)))
            {
                // Example: cost 1200 over divisor 24 gives 50. A comodato minimum of 60 raises
                // that to 60, and a current value of 40 then becomes 60.
                var montante = custoLocado / usuario.fatorDivisor;

                if (usuario.valorMinimoComodato > 0M && montante < usuario.valorMinimoComodato)
                    montante = usuario.valorMinimoComodato;

                if (valorMonitoramento < montante)
                    valorMonitoramento = montante;
            }
            else
            {
                AtribuiValorComodato(usuario, custoLocado);
            }

            // The minimum is worked out before the customer check. For new customers, a value
            // below the minimum is raised to it. A value at or above the minimum but below the
            // user's monitoring minimum is set to mensalMinimo when that is positive.
            decimal mensalMinimo = CalculaMensalMinimo(usuario);
            //Se não é cliente novo não cobra monitoramento
            if (!clienteNovo)
            {
                this.valorMonitoramento = 0;
                return;
            }

            //Se o valor mensal for menor que o mensal mínimo calculado pelo valor
            //do orçamento, atribui novo mensal.
            if (valorMonitoramento < mensalMinimo)
                this.valorMonitoramento = mensalMinimo;
            else if(valorMonitoramento < usuario.valorMinimoMonitoramento && mensalMinimo > 0)
                valorMonitoramento = mensalMinimo;
        }

        /// <summary>
        /// Applies the minimum monthly values and computes valorComodato from the leased cost. On a
        /// lease with a comodato minimum, a monthly value at or below that minimum is set to it;
        /// otherwise a monitoring minimum does the same. Comodato is then cost / divisor rounded up
        /// to the cent when no index is used, or cost × the chosen index percentage rounded to the
        /// cent when one is.
        /// </summary>
        private void AtribuiValorComodato(Login.Usuario usuario, decimal custoLocado)
        {
            if (modalidade.Equals('L') && !usuario.valorMinimoComodato.Equals(0M) && valorMonitoramento <= usuario.valorMinimoComodato)
                this.valorMonitoramento = (this.valorMonitoramento > usuario.valorMinimoComodato) ? this.valorMonitoramento : usuario.valorMinimoComodato;
            else if (!usuario.valorMinimoMonitoramento.Equals(0M) && valorMonitoramento <= usuario.valorMinimoMonitoramento)
                this.valorMonitoramento = (this.valorMonitoramento > usuario.valorMinimoMonitoramento) ? this.valorMonitoramento : usuario.valorMinimoMonitoramento;

            if (!custoLocado.Equals(0M) && !usuario.fatorDivisor.Equals(0M) && !usuario.usaIndiceComodato)
            {
                // Rounded up to the cent: 1000 / 3 = 333.333… becomes 333.34.
                this.valorComodato = Math.Ceiling((custoLocado / usuario.fatorDivisor) * 100) / 100;
            }
            else if (usuario.usaIndiceComodato)
            {
                try
                {
                    // The entry whose indice equals valorIndiceComodato supplies the percentage,
                    // so 1000 at 2.5 gives 25.00. Math.Round rounds halves to even. When no entry
                    // matches, Find returns null, the NullReferenceException is caught, and
                    // valorComodato keeps its previous value.
                    this.valorComodato = Math.Round((custoLocado *
                        (Convert.ToDecimal(usuario.indiceComodato.Find(indice => indice.indice.Equals(
                            usuario.valorIndiceComodato)).valorIndice / 100.0))) * 100) / 100;
                }
                catch (NullReferenceException) { }
            }
        }

        /// <summary>
        /// Monthly minimum for the quote. Below the user's base amount, or when there is no base,
        /// it is the plain minimum for the type: comodato for 'L' and monitoring for 'V'. From the
        /// base up it scales with the total, so base 10000, total 25000 and minimum 80 give 200.
        /// Every other type gets 0.
        /// </summary>
        private decimal CalculaMensalMinimo(Login.Usuario usuario)
        {
            try
            {
                decimal TotalOrcamento = CalculaTotalOrcamento(usuario);

                if (TotalOrcamento < usuario.baseValorMinimo
                    || usuario.baseValorMinimo == 0M)
                {
                    switch (this.modalidade)
                    {
                        case 'L': return usuario.valorMinimoComodato;
                        case 'V': return usuario.valorMinimoMonitoramento;
                        default: return 0m;
                    }
                }

                switch (this.modalidade)
                {
                    case 'L': return usuario.valorMinimoComodato * (TotalOrcamento / usuario.baseValorMinimo);
                    case 'V': return usuario.valorMinimoMonitoramento * (TotalOrcamento / usuario.baseValorMinimo);
                    default: return 0m;
                }
            }
            catch (Exception exc)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, exc.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(exc.Message + " - " + exc.Source);
            }
        }

        /// <summary>
        /// Products' cost total: quantity × cost, or × average cost, depending on usaCustoPadrao.
        /// Services are not counted.
        /// </summary>
        private decimal CalculaTotalOrcamento(Login.Usuario usuario)
        {
            return this.produtos.Sum(produto => produto.quantidade *
                   (usuario.usaCustoPadrao ? produto.custo : produto.custoMedio));
        }

        /// <summary>
        /// Sets codEmpresa and recomputes totalProdutos, totalServicos and their sum. Products use
        /// preco × quantity when charged or on a sale. Services count only when cobraLocado, even
        /// on a sale.
        /// </summary>
        private void SomaTotais(int empresa)
        {
            this.codEmpresa = empresa;
            this.totalProdutos = 0;
            this.totalServicos = 0;
            this.totalOrcamentos = 0;

            this.totalProdutos = produtos
                .Sum(x => (x.cobraLocado || this.modalidade.Equals('V'))? x.preco * x.quantidade : 0);

            this.totalServicos = servicos
                .Sum(x => x.cobraLocado ? x.unitario * x.quantidade : 0);

            this.totalOrcamentos = this.totalProdutos + this.totalServicos;
        }

        #endregion Atualizar Template

        #endregion Métodos
    }
}
