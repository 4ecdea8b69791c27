/*
 * Part of the quote (orçamento) class. It reprices the quote's products and services from SQL
 * Server and lists stock, observation texts, payment conditions, catalogue products and model
 * files. It also saves a signature image. AtualizarPrecos and AtribuirPrecoPadrao both read and
 * rewrite the instance's produtos and servicos lists, so those lists and fields such as
 * codTabelaPrecos, codEmpresa and modalidade must be loaded before either runs. Members that query
 * directly open their own connection through Funcoes.ConnString, and most public ones log failures
 * through LogHandler and rethrow them as a new Exception built from the original message. Static
 * helpers read per-unit settings from DadosEntidades and Unidades to decide which model files and
 * products are shown.
 */
using GeradorRelatorios;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Utilities.Zlib;
using RestSharp;
using ServicePagamento;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime;
using System.Web;
using WebApiServiceMobile.Dtos.Results;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.Util;
using static WebApiServiceMobile.Models.V2.FormaPagamento;
using static OrcamentosProdutos;
using Font = iTextSharp.text.Font;
using Rectangle = System.Drawing.Rectangle;
using ProdutoOrcamentoDto = WebApiServiceMobile.Dtos.Results.Orcamento.ProdutoOrcamentoDto;

namespace WebApiServiceMobile.Models.V2
{
    public partial class Orcamento
    {
        /// <summary>
        /// Flat value-type record of a quote's header data, totals and product list; assigning it
        /// copies the fields, but the copied produtos field still refers to the same list.
        /// </summary>
        public struct OrcamentosGeral
        {
            //GERAL
            public int codInterno;
            public int numOrcamento;
            public int codCliente;
            public bool clienteNovo;
            public int codEmpresa;
            public int codProspect;
            public int codContato;
            public int codVendedor;
            public int tipoServico;
            public int formaPagamento;
            public int planilha;
            public int preOrcamento;
            public int gecom;
            public int codTabelaPrecos;
            public int aceDigitalCodigo;
            public int aceDigitalAtdCodigo;
            public DateTime emissao;
            public DateTime validade;
            public string aceDigitalStatus;
            public string aceDigitalPdf;
            public string aceDigitalEmail;
            public string aceDigitalTipo;
            public string modalidade;
            public string descreveTipoServico;
            public string formaPagamentoDescreve;
            public string clienteNome;
            public string CGCCPF;
            public string usuario;
            public string status;
            public string nomeContato;
            public string titulo;
            public string email;
            public decimal pDesconto;
            public decimal desconto;
            public decimal valorMonitoramento;
            public decimal totalProdutos;
            public decimal totalOrcamentos;
            public decimal totalServicos;
            public decimal totalServicoUnitario;
            public decimal totalServicoMensal;
            public decimal valorComodato;
            public decimal totalVeiculosMensal;
            public List<OrcamentosProdutos> produtos;
            public decimal totalRecorrente;
        }

        /// <summary>
        /// Value-type bundle describing a predefined quote model: its code, texts, product, service
        /// and additional-service lists, and a flag for kit content.
        /// </summary>
        public struct PreModelo
        {
            public int codModelo;
            public string descreve;
            public string observacao;
            public List<OrcamentosProdutos> produtos;
            public List<OrcamentoServicos> servicos;
            public List<ServicosAdicionais> servicosAdicionais;
            public bool contemKit;
        }

        /// <summary>
        /// Pair of display strings for a company: the name-with-CNPJ line and the full address
        /// text.
        /// </summary>
        public struct EnderecoEmpresa
        {
            public string nomeCnpj;
            public string enderecoCompleto;
        }

        /// <summary>
        /// Reprices every product and service from the price table codTabelaPrecos, using one
        /// connection opened once for all lookups; products are matched against stock type 1 of the
        /// given company, and items with no matching table row keep their current prices.
        /// </summary>
        private void AtualizarPrecos(int empresa)
        {
            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                conn.Open();

                //Atualiza preços dos produtos de acordo com a tabela de preços
                produtos.ForEach(produto =>
                {
                    // Each item gets its own command, and its reader is disposed before the next
                    // item runs, because the shared connection is used sequentially.
                    using (SqlCommand sqlCommand = new SqlCommand())
                    {
                        sqlCommand.Connection = conn;
                        sqlCommand.CommandText = @"SELECT pti.*, lp.preço FROM ProdutosTabelasItens pti
                                            INNER JOIN LocalizaProdutos lp ON (lp.CodProduto = pti.CodProduto)
                                            WHERE ISNULL(pti.TipoItem, 'P') = 'P' 
	                                              AND CodTabela = @codTabela
	                                              AND lp.TipoEstoque = 1 
                                                  AND lp.CodEmpresa = @codEmpresa
                                                  AND lp.CodProduto = @codProduto";
                        sqlCommand.Parameters.Add("@codTabela", SqlDbType.Int).Value = this.codTabelaPrecos;
                        sqlCommand.Parameters.Add("@codProduto", SqlDbType.Int).Value = produto.codProduto;
                        sqlCommand.Parameters.Add("@codEmpresa", SqlDbType.Int).Value = empresa;
                        using (SqlDataReader rsOrcProdutos = sqlCommand.ExecuteReader())
                        {
                            // Only the first matching row is used; any further rows for the same
                            // product are ignored.
                            if (rsOrcProdutos.Read())
                            {
                                // TipoIndice "P" treats ValorIndice as a percentage on the stock
                                // price: Preço 200 with ValorIndice 10 gives 200 × 110 / 100 =
                                // 220.
                                if (Convert.ToString(Funcoes.DbNull(rsOrcProdutos, "TipoIndice")) == "P")
                                {
                                    produto.precoVenda = Convert.ToDecimal(Funcoes.DbNull(rsOrcProdutos, "Preço")) * ((100 + Convert.ToDecimal(Funcoes.DbNull(rsOrcProdutos, "ValorIndice"))) / 100);
                                }
                                else
                                {
                                    // Any other TipoIndice adds ValorIndice as a fixed amount to
                                    // the sale price already held, so the result depends on it:
                                    // 200 plus 15 gives 215, and running again would give 230.
                                    produto.precoVenda += Convert.ToDecimal(Funcoes.DbNull(rsOrcProdutos, "ValorIndice"));
                                }

                                // unitario and precoOriginal are overwritten with the new sale
                                // price, discarding whatever they held before.
                                produto.unitario = produto.precoVenda;
                                produto.precoOriginal = produto.precoVenda;
                            }
                        }
                    }
                });

                //Atualiza preços dos serviços de acordo com a tabela de preços
                servicos.ForEach(servico =>
                {
                    using (SqlCommand sqlCommand = new SqlCommand())
                    {
                        sqlCommand.Connection = conn;
                        // Services match table rows whose TipoItem is 'S' or null against Serviços
                        // by code; unlike products, no company filter applies.
                        sqlCommand.CommandText = @"SELECT pti.*, s.Unitário FROM ProdutosTabelasItens pti
                                            INNER JOIN Serviços s ON (s.CodServiço = pti.CodProduto)
                                            WHERE ISNULL(pti.TipoItem, 'S') = 'S' 
	                                                AND pti.CodTabela = @codTabela
                                                    AND s.CodServiço = @codServico";
                        sqlCommand.Parameters.Add("@codTabela", SqlDbType.Int).Value = this.codTabelaPrecos;
                        sqlCommand.Parameters.Add("@codServico", SqlDbType.Int).Value = servico.codServico;
                        using (SqlDataReader rsOrcProdutos = sqlCommand.ExecuteReader())
                        {
                            if (rsOrcProdutos.Read())
                            {
                                if (Convert.ToString(Funcoes.DbNull(rsOrcProdutos, "TipoIndice")) == "P")
                                {
                                    // Same percentage rule written as base plus share: Unitário
                                    // 150 with ValorIndice 20 gives 150 + 150 × 20 / 100 = 180.
                                    servico.precoVenda = Convert.ToDecimal(Funcoes.DbNull(rsOrcProdutos, "Unitário")) + (Convert.ToDecimal(Funcoes.DbNull(rsOrcProdutos, "Unitário")) * Convert.ToDecimal(Funcoes.DbNull(rsOrcProdutos, "ValorIndice")) / 100);
                                }
                                else
                                {
                                    servico.precoVenda += Convert.ToDecimal(Funcoes.DbNull(rsOrcProdutos, "ValorIndice"));
                                }

                                // preco is filled only while it is still zero, so a price already
                                // set on the service is kept while unitario, bruto and
                                // precoOriginal follow the table.
                                if (servico.preco == 0)
                                    servico.preco = servico.precoVenda;

                                servico.unitario = servico.precoVenda;
                                servico.bruto = servico.precoVenda;
                                servico.precoOriginal = servico.precoVenda;
                            }
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Resets products and services to default catalogue prices, with no price table involved.
        /// Product price and cost come from stock type 1 of the conciliating company of codEmpresa,
        /// and service price and cost come from Serviços. Items with no row keep their values.
        /// </summary>
        private void AtribuirPrecoPadrao()
        {
            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                // Resolved once before the loop, since every product lookup uses the same company.
                int empresaConciliadora = Funcoes.retornaEmpresaConcilidora(this.codEmpresa);

                conn.Open();

                produtos.ForEach(produto =>
                {
                    using (SqlCommand sqlCommand = new SqlCommand())
                    {
                        sqlCommand.Connection = conn;
                        sqlCommand.CommandText = @"SELECT Preço, Custo FROM LocalizaProdutos 
                                            WHERE CodProduto = @codProduto AND CodEmpresa = @codEmpresa AND TipoEstoque = 1";
                        sqlCommand.Parameters.Add("@codProduto", SqlDbType.Int).Value = produto.codProduto;
                        sqlCommand.Parameters.Add("@codEmpresa", SqlDbType.Int).Value = empresaConciliadora;
                        using (SqlDataReader dr = sqlCommand.ExecuteReader())
                        {
                            if (dr.Read())
                            {
                                // Preço feeds unitario, precoVenda and precoOriginal alike, so all
                                // three start equal.
                                produto.unitario = Convert.ToDecimal(Funcoes.DbNull(dr, "Preço"));
                                produto.precoVenda = Convert.ToDecimal(Funcoes.DbNull(dr, "Preço"));
                                produto.precoOriginal = Convert.ToDecimal(Funcoes.DbNull(dr, "Preço"));
                                produto.custo = Convert.ToDecimal(Funcoes.DbNull(dr, "Custo"));
                                produto.cobraLocado = modalidade.Equals('V') || produto.forcaCobraLocado;
                            }
                        }
                    }
                });

                //Atualiza preços dos serviços de acordo com a tabela de preços padrão
                servicos.ForEach(servico =>
                {
                    using (SqlCommand sqlCommand = new SqlCommand())
                    {
                        sqlCommand.Connection = conn;
                        sqlCommand.CommandText = @"SELECT Custo, Unitário FROM Serviços 
                                            WHERE CodServiço = @codServico";
                        sqlCommand.Parameters.Add("@codServico", SqlDbType.Int).Value = servico.codServico;
                        using (SqlDataReader dr = sqlCommand.ExecuteReader())
                        {
                            if (dr.Read())
                            {
                                servico.custo = Convert.ToDecimal(Funcoes.DbNull(dr, "Custo"));
                                // Unitário becomes the sale price and is then copied to unitario,
                                // precoOriginal and bruto.
                                servico.precoVenda = Convert.ToDecimal(Funcoes.DbNull(dr, "Unitário"));
                                servico.unitario = servico.precoVenda;
                                servico.precoOriginal = servico.precoVenda;
                                servico.bruto = servico.precoVenda;
                                servico.cobraLocado = modalidade.Equals('V') || servico.forcaCobraLocado;
                            }
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Decodes a base64 image and writes it to the unit's file folder as
        /// "&lt;codOrcamento&gt;-Assinatura.jpg", creating the folder if needed and replacing any
        /// earlier file for the same quote; bad base64 or image data raises an exception that is
        /// logged and rethrown.
        /// </summary>
        public void GravaAssinatura(string encode, string codOrcamento, int unidade)
        {
            try
            {

                string pastaArquivos = Funcoes.RetornaPastaArquivos(unidade);

                if (!Directory.Exists(pastaArquivos))
                {
                    Directory.CreateDirectory(pastaArquivos);
                }

                // The path is built by plain concatenation, so the folder returned by
                // RetornaPastaArquivos must already end with a directory separator.
                string fileTextName = $"{pastaArquivos}{codOrcamento}-Assinatura.jpg";

                if (File.Exists(fileTextName))
                {
                    File.Delete(fileTextName);
                }

                var bitmap = new Bitmap(new MemoryStream(Convert.FromBase64String(encode)));
                bitmap.Save(fileTextName);
                // FileAttributes.Normal clears read-only, hidden and other flags on the saved
                // file.
                File.SetAttributes(fileTextName, FileAttributes.Normal);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                // The original exception is replaced by a new one whose message joins the original
                // message and Source with " - "; callers see only that text.
                throw new Exception($"{ex.Message} - {ex.Source}");
            }
        }

        /// <summary>
        /// Returns every Texto row tagged 'Orc' for the unit in reader order, or an empty list when
        /// there are none.
        /// </summary>
        public List<string> BuscaObservacoes(int unidade)
        {
            try
            {
                List<string> observacoes = new List<string>();

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand sqlCommand = new SqlCommand())
                    {
                        sqlCommand.CommandText = "Select Texto From Texto Where Unidade=@unidade And Identifica='Orc'";
                        sqlCommand.Parameters.Add("@unidade", SqlDbType.Int).Value = unidade;
                        sqlCommand.Connection = conn;
                        using (SqlDataReader rsOrcProdutos = sqlCommand.ExecuteReader())
                        {
                            while (rsOrcProdutos.Read())
                            {
                                string observacao = Convert.ToString(Funcoes.DbNull(rsOrcProdutos, "Texto"));
                                observacoes.Add(observacao);
                            }
                        }
                    }
                }

                return observacoes;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception($"{ex.Message} - {ex.Source}");
            }
        }

        /// <summary>
        /// Rebuilds produto.estoquePorEmpresa with one entry per pairing of a company of the unit
        /// with an active stock type of that unit or of unit 0, ordered by company and then stock
        /// type. Each entry's quantity is the sum of LocalizaProdutos.Estoque for the product in
        /// that company and stock code.
        /// </summary>
        public void BuscaListaEstoqueProduto(OrcamentosProdutos produto, int unidade)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand sqlCommand = new SqlCommand())
                    {
                        sqlCommand.Connection = conn;
                        // The list is replaced rather than appended to, so earlier entries on the
                        // product are dropped.
                        produto.estoquePorEmpresa = new List<EstoqueProduto>();
                        EstoqueProduto estoquePorEmpresa = new EstoqueProduto();
                        bool usaEmpresa = Convert.ToInt32(Funcoes.Pesquisa("Codigo", "DadosEntidades", "CodEntidade=83 AND Unidade = " + unidade, false)) == -1;
                        usaEmpresa = true;

                        // When usaEmpresa is true, the conciliating-company condition is left out
                        // and every company of the unit is listed; otherwise only companies that
                        // are their own conciliator remain.
                        sqlCommand.CommandText = $@"SELECT e.CodEmpresa, e.Conciliadora, e.Unidade, te.CodEstoque, te.TipoEstoque
                                    FROM Empresas e
                                    INNER JOIN TiposEstoque te ON ((te.Unidade = e.Unidade OR te.Unidade = 0) AND ISNULL(Inativo, 0) = 0)
                                    WHERE e.Unidade = @codUnidade {(!usaEmpresa ? "AND e.CodEmpresa = e.Conciliadora" : "")} ORDER BY e.CodEmpresa, te.TipoEstoque";

                        sqlCommand.Parameters.Clear();
                        sqlCommand.Parameters.Add("@codUnidade", SqlDbType.Int).Value = unidade;
                        using (SqlDataReader rsOrcProdutos = sqlCommand.ExecuteReader())
                        {
                            while (rsOrcProdutos.Read())
                            {
                                estoquePorEmpresa.codEmpresa = Convert.ToInt32(Funcoes.DbNull(rsOrcProdutos, "CodEmpresa"));
                                string filtroEmpresa = $"({estoquePorEmpresa.codEmpresa})";
                                usaEmpresa = true;
                                // In the other branch, the company filter is whatever
                                // RetornaConciliadas returns and the label is only the stock type
                                // name.
                                if (!usaEmpresa)
                                {
                                    filtroEmpresa = Funcoes.RetornaConciliadas(estoquePorEmpresa.codEmpresa);
                                    estoquePorEmpresa.tipoEstoque = Convert.ToString(Funcoes.DbNull(rsOrcProdutos, "TipoEstoque"));
                                }
                                else
                                {
                                    // The label joins stock code and type name: code 3 with type X
                                    // gives "3 - X".
                                    estoquePorEmpresa.tipoEstoque = Convert.ToString(Funcoes.DbNull(rsOrcProdutos, "CodEstoque")) + " - " + Convert.ToString(Funcoes.DbNull(rsOrcProdutos, "TipoEstoque"));
                                }
                                // dSUM aggregates Estoque over a text filter built from the
                                // product code, the company filter and CodEstoque.
                                estoquePorEmpresa.quantidade = Convert.ToDouble(Funcoes.dSUM("Estoque", "LocalizaProdutos", $"CodProduto = {produto.codProduto} AND CodEmpresa IN {filtroEmpresa} AND TipoEstoque = ${Convert.ToInt32(Funcoes.DbNull(rsOrcProdutos, "CodEstoque"))}"));
                                produto.estoquePorEmpresa.Add(estoquePorEmpresa);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                // Unlike the other methods, the rethrown message carries only the original
                // message, without Source.
                throw new Exception($"{ex.Message}");
            }
        }

        /// <summary>
        /// Loads full product records for a comma-separated list of codes through
        /// OrcamentosProdutos.RetornaProdutos, passing price table codTabela, the unit of the given
        /// company and that company's conciliating company.
        /// </summary>
        public List<OrcamentosProdutos> BuscarDadosProdutos(int empresa, int codTabela, string codProdutos)
        {
            try
            {
                // Each code is parsed as an integer and rejoined, so only numbers reach the IN
                // filter: " 12, 7,,30" becomes "12,7,30". A non-numeric code throws
                // FormatException, which is logged and rethrown.
                string listaProdutos = string.Join(",", codProdutos
                    .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(c => int.Parse(c.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture)));

                // Built with this instance's codUnidade, not the unit looked up from the company
                // below.
                OrcamentosProdutos prodOrc = new OrcamentosProdutos(codUnidade, false);
                return prodOrc.RetornaProdutos(
                    $"Produtos.CodProduto IN({listaProdutos})",
                    codTabela,
                    false,
                    Convert.ToInt32(Funcoes.Pesquisa("Unidade", "Empresas", $"CodEmpresa={empresa}", false)),
                    Funcoes.retornaEmpresaConcilidora(empresa),
                    "",
                    0,
                    false
                   );
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception($"{ex.Message} - {ex.Source}");
            }
        }

        /// <summary>
        /// Collects the condition ids saved for this quote's planilha and resolves them into
        /// condicoesPagamento for the current formaPagamento; with no rows, an empty id array is
        /// passed.
        /// </summary>
        private void ListaCondicoesPagamento()
        {
            List<int> ids = new List<int>();

            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                conn.Open();
                using (SqlCommand sqlCommand = new SqlCommand())
                {
                    sqlCommand.CommandText = @"SELECT Planílha, Condição FROM OrçamentosCondições WHERE Planílha = @planilha";
                    sqlCommand.Parameters.Add("@planilha", SqlDbType.Int).Value = this.planilha;

                    sqlCommand.Connection = conn;
                    using (SqlDataReader rsOrcProdutos = sqlCommand.ExecuteReader())
                    {
                        while (rsOrcProdutos.Read())
                        {
                            ids.Add(Convert.ToInt32(Funcoes.DbNull(rsOrcProdutos, "Condição")));
                        }
                    }
                }
            }

            this.condicoesPagamento = FormaPagamento.listaCondicoesPagamento(this.formaPagamento, "", ids.ToArray());
        }

        /// <summary>
        /// True when the Codigo stored for entity 215 of the unit is 0; Convert.ToInt16 throws if
        /// the value cannot be read as a 16-bit number.
        /// </summary>
        public static bool ExibeApenasModeloPadrao(int unidade)
        {
            int indicador = Convert.ToInt16(Funcoes.Pesquisa("Codigo", "DadosEntidades", $"CodEntidade = 215 AND Unidade = {unidade}", false));
            return indicador.Equals(0);
        }
        /// <summary>
        /// Reads the Descreve text of entity 239 as a 16-bit number, so a non-numeric Descreve
        /// throws; the result is true when that number is 0.
        /// </summary>
        public static bool NaoListarTodosModeloDirectorio(int unidade)
        {
            int indicador = Convert.ToInt16(Funcoes.Pesquisa("Descreve", "DadosEntidades", $"CodEntidade = 239 AND Unidade = {unidade}", false));
            return indicador.Equals(0);
        }

        /// <summary>
        /// True only when the unit's OrcDLL column equals 1.
        /// </summary>
        public static bool UtilizaDLL(int unidade)
        {
            int indicador = Convert.ToInt16(Funcoes.Pesquisa("OrcDLL", "Unidades", $"CodUnidade = {unidade}", false));
            return indicador.Equals(1);
        }

        /// <summary>
        /// Lists the files in the unit's quote-model directory whose extension appears in
        /// ExtensaoModelosOrc and that are not hidden. Any failure, such as a missing directory, is
        /// logged and yields an empty list instead of an exception.
        /// </summary>
        public static List<FileInfo> GetArquivosOrcamentos(int empresa, int unidade)
        {
            
            try
            {
                
                string strArquivos = Unidade.BuscarDiretorioModelosOrcamento(unidade);
                var terminaBarra = strArquivos.EndsWith("/");
                // When either unit setting restricts listing, a path that does not end with "/"
                // gives no files, while a path ending with "/" is still listed in full.
                if (ExibeApenasModeloPadrao(unidade) || NaoListarTodosModeloDirectorio(unidade))
                {
                    if (!terminaBarra)
                    {
                        return new List<FileInfo>();
                    }
                }

                DirectoryInfo diretorioArquivos = new DirectoryInfo(strArquivos);
                // FileInfo.Extension includes the leading dot, and each file is kept when Equals
                // matches it against any entry of ExtensaoModelosOrc.
                List<FileInfo> estrutura = new List<FileInfo>();

                // Primeiro retorna apenas arquivos que tenham uma extensão válida de modelo de orçamento
                estrutura.AddRange(diretorioArquivos.GetFiles()
                .Where(x => ExtensaoModelosOrc.Any(y => y.Equals(x.Extension)))
                .ToList());

                // Por ultimo remove arquivos que tenham atributos escondidos "Inativo"
                return estrutura
                .Where(x => !x.Attributes.HasFlag(FileAttributes.Hidden))
                .ToList();
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return new List<FileInfo>();
            }
        }

        /// <summary>
        /// Records a sales action on the prospect noting that the quote was emailed to
        /// destinatario, filled from the prospect's default contact, interest and seller.
        /// </summary>
        private static void GeraAcaoVendaOrcamento(int codProspect, int numOrcamento, string destinatario)
        {
            Prospect prospect = new Prospect().ListarProspectsById(codProspect);

            ProspectContato prospectContato = ProspectContato.ListarContatoPadraoProspect(prospect.codProspect);

            // data holds today at midnight and hora holds the current time of day on a fixed base
            // date, so each field carries only its own part. The description pads numOrcamento to
            // six digits, so 42 appears as "000042".
            AcaoDeVenda acaoVenda = new AcaoDeVenda
            {
                codProspect = prospect.codProspect,
                codContatoProspect = prospectContato.codContatoProspect,
                nomeContato = prospectContato.nome,
                data = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0),
                hora = new DateTime(1899, 12, 30, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second), //Horario padrão
                codDEAcao = 629, //ENVIO DE ORÇAMENTO
                descricao = $"Orçamento {numOrcamento.ToString().PadLeft(6, '0')} enviado por email para {destinatario}",
                codDEInteresse = prospect.codDEInteresse,
                descreveInteresse = prospect.descreveInteresse,
                codVendedor = prospect.codVendedor,
                nomeVendedor = prospect.nomeVendedor,
            };

            acaoVenda.gravarAcoesVendas(acaoVenda);
        }

        /// <summary>
        /// Returns products of the unit or of unit 0 with description, manufacturer code, brand,
        /// price, points and stock. Stock is summed over all companies whose Conciliadora equals
        /// the conciliating company of empresa. Errors are rethrown without logging.
        /// </summary>
        public static List<ProdutoOrcamentoDto> ListarProdutosOrcamento(int empresa, int unidade, string filtroProd)
        {
            try
            {
                List<ProdutoOrcamentoDto> produtos = new List<ProdutoOrcamentoDto>();

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    int empresaConciliadora = Funcoes.retornaEmpresaConcilidora(empresa);
                    // True when entity 178 of the unit has Codigo -1; in that case only products
                    // with Preço above zero are returned.
                    bool exibeProdutoZerado = Convert.ToInt32(Funcoes.Pesquisa("Codigo", "DadosEntidades", $"CodEntidade = 178 AND Unidade = {unidade}", false)).Equals(-1);

                    string parametroPesquisa = string.Empty;
                    if (!string.IsNullOrEmpty(filtroProd))
                    {
                        // The filter matches anywhere in description, code, brand name or barcode,
                        // with description and brand compared accent- and case-insensitively; for
                        // filtroProd "cam" the parameter becomes "%cam%".
                        parametroPesquisa = @"AND (p.Descriçao COLLATE Latin1_General_CI_AI LIKE @filtroProd 
                                        OR p.CodProduto LIKE @filtroProd 
                                        OR m.Descreve COLLATE Latin1_General_CI_AI LIKE @filtroProd 
                                        OR P.CodigoBarras LIKE @filtroProd)";
                    }

                    if (exibeProdutoZerado)
                    {
                        parametroPesquisa += " AND p.Preço > 0";
                    }


                    // The extra conditions are inserted as text, but the user's filter travels
                    // only as @filtroProd, which is added just when the clause that uses it is
                    // present.
                    using (SqlCommand sqlCommand = new SqlCommand($@"SELECT p.CodProduto,
	                                    p.Descriçao AS Descricao,
	                                    ISNULL(p.CodFabricante, '') AS CodFabricante,
	                                    m.Descreve AS Marca,
	                                    p.CobraLocado,
	                                    p.Pontos,
	                                    p.Preço AS Preco,
	                                    p.GrupoOrçamento AS GrupoOrcamento,
                                        (SELECT SUM(Estoque) 
	                                     FROM LocalizaProdutos 
	                                     WHERE CodProduto = p.CodProduto 
	                                           AND CodEmpresa IN (SELECT CodEmpresa FROM Empresas WHERE Conciliadora = @empresaConciliadora)) AS Quantidade
                                 FROM Produtos p
                                 LEFT JOIN DadosEntidades m ON (m.CodInterno = p.CodMarca)
                                 WHERE (p.CodUnidade = @unidade OR p.CodUnidade = 0)
                                  {parametroPesquisa}", conn))
                    {
                        sqlCommand.Parameters.AddWithValue("@unidade", unidade);
                        sqlCommand.Parameters.AddWithValue("@empresaConciliadora", empresaConciliadora);
                        if (!string.IsNullOrEmpty(filtroProd))
                            sqlCommand.Parameters.AddWithValue("@filtroProd", $"%{filtroProd}%");
                        using (SqlDataReader rsProduto = sqlCommand.ExecuteReader())
                        {
                            while (rsProduto.Read())
                            {
                                ProdutoOrcamentoDto produto = new ProdutoOrcamentoDto
                                {
                                    codProduto = Convert.ToInt32(Funcoes.DbNull(rsProduto, "CodProduto")),
                                    descricao = Convert.ToString(Funcoes.DbNull(rsProduto, "Descricao")).Trim(),
                                    codFabricante = Convert.ToString(Funcoes.DbNull(rsProduto, "CodFabricante")).Trim(),
                                    marca = Convert.ToString(Funcoes.DbNull(rsProduto, "Marca")).Trim(),
                                    cobraLocado = Convert.ToBoolean(Funcoes.DbNull(rsProduto, "CobraLocado")),
                                    pontos = Convert.ToDecimal(Funcoes.DbNull(rsProduto, "Pontos")),
                                    preco = Convert.ToDecimal(Funcoes.DbNull(rsProduto, "Preco")),
                                    grupoOrcamento = Convert.ToString(Funcoes.DbNull(rsProduto, "GrupoOrcamento")),
                                    quantidade = Convert.ToDecimal(Funcoes.DbNull(rsProduto, "Quantidade"))
                                };
                                produtos.Add(produto);
                            }
                        }
                    }
                }

                return produtos;
            }
            catch (Exception ex)
            {
                throw new Exception($"{ex.Message} - {ex.Source}");
            }
        }

        public static DocConfig ValidaConfiguracoesOrcamento(int unidade)
        {
            // Rejects zero or negative units before building the DocConfig for the unit.
            if (unidade <= 0)
                throw new ArgumentException("Unidade não informada ou inválida.");

            return new DocConfig(unidade);
        }
    }
}
