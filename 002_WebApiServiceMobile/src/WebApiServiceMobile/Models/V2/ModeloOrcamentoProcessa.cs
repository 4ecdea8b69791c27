using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using WebApiServiceMobile.Handlers;
using static WebApiServiceMobile.Models.V2.FormaPagamento;
using static WebApiServiceMobile.Models.V2.WorkingWord;
namespace WebApiServiceMobile.Models.V2
{
    /// <summary>
    /// Holds only static methods plus small data types. No instance state is shared, so each call
    /// works on its own copied file and its own database connections.
    /// </summary>
    public class ModeloOrcamentoProcessa
    {
        /// <summary>
        /// Returns the string result of GerarOrcamentoWord on success. When an ODT conversion
        /// fails, it returns a Portuguese error message instead of throwing. A missing template
        /// throws. The template path may be swapped for an S3 result or a .docx sibling before the
        /// copy, so the file read is not always the one passed in.
        /// </summary>
        public static async Task<string> GerarOrcamento(Orcamento orcamento, bool exibeValores, string diretorioArquivoModeloOrc, Unidade.UnidadeModel unidade)
        {
            // The temporary folder must exist before File.Copy writes into it. Creating it here
            // keeps the copy from failing on a fresh server.
            Funcoes.ValidaDiretorio(ArquivoPortal.DIRETORIO_TEMPORARIO_ORCAMENTOS_LOCAL);
            var fileName = Path.GetFileName(diretorioArquivoModeloOrc);
            // The comparison is an exact, case-sensitive string match. A template named "x.ODT" is
            // treated as Word, not ODT.
            var odt = Path.GetExtension(fileName) == ".odt";
            // The directory constant is concatenated with no separator, so it must end with one.
            // For budget number 1520 and a Word template the copy is named "Orc1520.docx" in that
            // folder.
            string newFile = ArquivoPortal.DIRETORIO_TEMPORARIO_ORCAMENTOS_LOCAL + "Orc" + orcamento.numOrcamento + (odt ? ".odt" : ".docx");
            if (unidade.S3Ativo)
            {
                ArquivoPortal arquivoPortal = new ArquivoPortal();
                // The folder stored for the unit is rewritten as a forward-slash key. For example,
                // "\\Modelos\\Orc" collapses double backslashes to "\Modelos\Orc", then becomes
                // "/Modelos/Orc", and the leading slash is removed below to give "Modelos/Orc".
                string diretorioS3 = Unidade.BuscarDiretorioModelosOrcamento(unidade.CodUnidade)
                                                        .Replace(@"\\", @"\")
                                                        .Replace(@"\", "/");
                if (diretorioS3.StartsWith("/"))
                {
                    diretorioS3 = diretorioS3.Substring(1);
                }
                // Only the first match of the listing is used. A null result from FirstOrDefault
                // is caught by the whitespace check that follows, the same as an empty name.
                string procurarArquivo = (await arquivoPortal.ObterArquivosPastaS3(unidade.CodUnidade, diretorioS3, fileName, true)).FirstOrDefault();
                if(String.IsNullOrWhiteSpace(procurarArquivo))
                {
                    throw new Exception("Arquivo modelo no formato docx ou odt não encontrado na S3");
                }
                else
                {
                    // The found file may have a different extension from the requested name, so
                    // the ODT flag and the target copy name are derived again from it. The found
                    // value also becomes the source path for File.Copy below, so it must be a path
                    // File.Copy can open.
                    fileName = procurarArquivo;
                    odt = Path.GetExtension(fileName) == ".odt";
                    newFile = ArquivoPortal.DIRETORIO_TEMPORARIO_ORCAMENTOS_LOCAL + "Orc" + orcamento.numOrcamento + (odt ? ".odt" : ".docx");
                    diretorioArquivoModeloOrc = procurarArquivo;

                }
            }
            else if (!odt)
            {
                // A legacy .doc template is not opened. The code looks for a .docx file of the
                // same name instead. "Modelo.doc" becomes "Modelo.docx", because LastIndexOf(".")
                // + 1 keeps the dot and swaps only the extension. If that file is absent,
                // generation stops with an exception.
                if (Path.GetExtension(fileName) == ".doc")
                {
                    diretorioArquivoModeloOrc = diretorioArquivoModeloOrc.Substring(0, diretorioArquivoModeloOrc.LastIndexOf(".") + 1) + "docx";
                    if (!File.Exists(diretorioArquivoModeloOrc))
                    {
                        throw new Exception("Arquivo modelo no formato docx ou odt não encontrado");
                    }
                }
            }

            // Overwrite is enabled, so a previous copy for the same budget number is replaced. All
            // later edits go to this copy, and the template itself is never opened for writing.
            File.Copy(diretorioArquivoModeloOrc, newFile, true);

            if (orcamento != null)
            {
                if (odt == false)
                {
                    // Word templates go straight to placeholder filling. convertFile is false
                    // because no converted text needs to be stripped.
                    return GerarOrcamentoWord(orcamento, newFile, false, exibeValores);
                }
                if (odt == true)
                {
                    try
                    {
                        // ODT files cannot be opened by the OpenXml SDK. The copy is uploaded to
                        // the conversion service at SERVER_CONVERTER, a constant that comes in
                        // through one of the static usings, and a .docx is fetched back.
                        var client = new RestClient(SERVER_CONVERTER + "api/WordFiles");

                        RestRequest request = new RestRequest(Method.POST);
                        request.AddHeader("Accept", "application/json");
                        request.AddHeader("Content-Type", "multipart/form-data");
                        request.AddFile("file", newFile);
                        IRestResponse response = client.Execute(request);
                        // Any status other than 200 gives the error message string, and no
                        // exception reaches the caller.
                        if (response.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            dynamic json = Newtonsoft.Json.JsonConvert.DeserializeObject(response.Content);
                            // Replace changes every "odt" substring in the full path, not just the
                            // extension. "Orc1520.odt" becomes "Orc1520.docx", and the downloaded
                            // file is saved under that name beside the uploaded copy.
                            newFile = newFile.Replace("odt", "docx");
                            WebClient myWebClient = new WebClient();
                            string fileUrl = json.file.Value as string;
                            // The JSON "file" value is cut at its first "Arquivos" and appended to
                            // the service base address. If the returned text has no "Arquivos",
                            // IndexOf gives -1 and Substring throws. The catch below then turns
                            // that into the same error message.
                            myWebClient.DownloadFile(SERVER_CONVERTER + fileUrl.Substring(fileUrl.IndexOf("Arquivos")), newFile);
                            return GerarOrcamentoWord(orcamento, newFile, true, exibeValores);
                        }
                        else
                        {
                            return "Ops, houve um problema ao converter o arquivo odt";
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only the exception message is logged, and the caller gets the generic
                        // conversion-failure text.
                        LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                        return "Ops, houve um problema ao converter o arquivo odt";
                    }
                }
            }
            // Reached only when orcamento is null after the template copy has already been made.
            return "Orçamento não encontrado";
        }
        /// <summary>
        /// Does the same ODT-to-DOCX round trip as the ODT branch of GerarOrcamento. The
        /// differences are that the copy path comes from
        /// ArquivoPortal.FormataDiretorioOrcamentoLocal and that the directory check and copy are
        /// inside the try. Any failure here, including a missing template, becomes the conversion
        /// error string.
        /// </summary>
        public static string GerarOrcamentoOdt(Orcamento orc, bool exibeValores, string caminhoModeloOrc)
        {
            try
            {
                Funcoes.ValidaDiretorio(ArquivoPortal.DIRETORIO_TEMPORARIO_ORCAMENTOS_LOCAL);

                string newFile = ArquivoPortal.FormataDiretorioOrcamentoLocal(orc.numOrcamento, ".odt");

                File.Copy(caminhoModeloOrc, newFile, true);
                #region CONVERTE ARQUIVO .ODT PARA .DOCX PARA ADIAÇÃO DA TAG

                var client = new RestClient(SERVER_CONVERTER + "api/WordFiles");

                RestRequest request = new RestRequest(Method.POST);
                request.AddHeader("Accept", "application/json");
                request.AddHeader("Content-Type", "multipart/form-data");
                request.AddFile("file", newFile);

                IRestResponse response = client.Execute(request);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    dynamic json = Newtonsoft.Json.JsonConvert.DeserializeObject(response.Content);
                    newFile = newFile.Replace("odt", "docx");
                    WebClient myWebClient = new WebClient();
                    string fileUrl = json.file.Value as string;
                    myWebClient.DownloadFile(SERVER_CONVERTER + fileUrl.Substring(fileUrl.IndexOf("Arquivos")), newFile);
                    // convertFile is true, so GerarOrcamentoWord first strips the evaluation
                    // banner text that the conversion leaves in the document.
                    return GerarOrcamentoWord(orc, newFile, true, exibeValores);
                }
                else
                {
                    return "Ops, houve um problema ao converter o arquivo odt";
                }
                #endregion
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return "Ops, houve um problema ao converter o arquivo odt";
            }

        }
        /// <summary>
        /// Opens the .docx at newFile for editing and fills every known placeholder. Each
        /// placeholder is either replaced with text, given a generated table, or cleared with an
        /// empty string. When the using block ends, the package is saved and closed; only then is
        /// the file passed to ConverterToPDF. The return value is that conversion's result, so this
        /// method does disk, database and document work in one call.
        /// </summary>
        public static string GerarOrcamentoWord(Orcamento orc, string newFile, bool convertFile = false, bool exibeValores = true)
        {
            #region VARIÁVEIS DO DOCUMENTO DA TABELA DE TABULAÇÃO

            //Abre documento de Word do OpenXml
            using (WordprocessingDocument document = WordprocessingDocument.Open(newFile, true))
            {
                //TROCA A VARIAVEL PELA STRING VAZIA PARA RETIRAR O TEXTO "EVALUATION" PRESENTE NO ARQUIVO. 
                if (convertFile == true) WorkingWord.ReplaceText(document, "Evaluation Warning: The document was created with Spire.Doc for .NET.", "");

                //Calcula CREA do orçamento
                Decimal valorCrea = Convert.ToDecimal(Funcoes.Pesquisa("ValorCrea", "Orçamentos", "planílha =" + orc.planilha.ToString(), false));

                #region VARIAVEIS DE ORÇAMENTOS
                // valorCrea was read just above from the Orçamentos row of this planilha. It is
                // added to the budget total in the CREA placeholders.
                WorkingWord.ReplaceText(document, "orc.cliente", orc.codCliente.ToString());
                WorkingWord.ReplaceText(document, "orc.número", orc.numCasa);
                WorkingWord.ReplaceText(document, "orc.uf", orc.estado);
                WorkingWord.ReplaceText(document, "orc.vendedor", orc.codVendedor.ToString());
                // This placeholder uses totalOrcamentos as it arrived on orc. Further down,
                // vTotalComCrea uses totalOrcamentos after it has been recomputed from the
                // discounted totals, so the two can differ.
                WorkingWord.ReplaceText(document, "orc.ValorCREA", (valorCrea + orc.totalOrcamentos).ToString("C2"));
                WorkingWord.ReplaceText(document, "orc.fone", orc.telefone);
                WorkingWord.ReplaceText(document, "orc.observ", orc.observacoes);
                // A value with no time part prints as day/month/year only. Any other time of day
                // adds the time pattern after the date.
                DateTime dtEmissao = Convert.ToDateTime(orc.emissao);
                WorkingWord.ReplaceText(document, "orc.emissao", dtEmissao.ToString(dtEmissao.TimeOfDay == new TimeSpan(0, 0, 0) ? "dd/MM/yyyy" : "dd/MM/yyyy hh:mm:sss"));
                DateTime dtValidade = Convert.ToDateTime(orc.validade);
                WorkingWord.ReplaceText(document, "orc.validade", dtValidade.ToString(dtValidade.TimeOfDay == new TimeSpan(0, 0, 0) ? "dd/MM/yyyy" : "dd/MM/yyyy hh:mm:sss"));
                // The product and service totals are reduced by their discounts here, before
                // ReplaceAllVariables. So the generic "orc" pass and every later placeholder see
                // net totals. These fields of orc are overwritten, not copied.
                orc.totalProdutos = orc.totalProdutos - orc.desconto;
                orc.totalServicos = orc.totalServicos - orc.descontoServ;
                WorkingWord.ReplaceAllVariables("orc", document, orc);
                #endregion

                #region VARIAVEIS PERSONALIZADAS DO ORÇAMENTO
                WorkingWord.ReplaceText(document, "vValorComodato", orc.valorComodato.ToString("C2"));
                // 'V' maps to "Venda" and 'L' to "Locação". Any other modality character falls
                // through to "Rastreamento".
                WorkingWord.ReplaceText(document, "vModalidade", orc.modalidade.ToString() == "V" ? "Venda" : orc.modalidade.ToString() == "L" ? "Locação" : "Rastreamento");
                WorkingWord.ReplaceText(document, "vNomeCliente", orc.clienteNome);
                WorkingWord.ReplaceText(document, "vContatoNome", orc.nomeContato);
                // Both totals already have their discounts removed, so this is the net sum without
                // the CREA value.
                WorkingWord.ReplaceText(document, "vTotalSemCrea", (orc.totalProdutos + orc.totalServicos).ToString("C2"));
                // totalOrcamentos is reassigned to the discounted sum. vTotalComCrea and
                // vTotalBruto below read this new value.
                orc.totalOrcamentos = orc.totalProdutos + orc.totalServicos;
                WorkingWord.ReplaceText(document, "vTotalComCrea", (valorCrea + orc.totalOrcamentos).ToString("C2"));
                WorkingWord.ReplaceText(document, "vTotalDescontos", (orc.desconto + orc.descontoServ).ToString("C2"));
                // Adding the discounts back to the net totals gives the gross base. With net
                // products 800, net services 100 and discounts 50 + 50, the result is 100 / 1000,
                // printed as 10% with two decimals in the current culture's percent format. A zero
                // or negative base prints the fixed text "0,00%" to avoid dividing by zero.
                WorkingWord.ReplaceText(document, "vPercTotalDescontos", ((orc.totalProdutos + orc.totalServicos + orc.desconto + orc.descontoServ) > 0 ? ((orc.desconto + orc.descontoServ) / (orc.totalProdutos + orc.totalServicos + orc.desconto + orc.descontoServ)).ToString("P2") : "0,00%"));
                WorkingWord.ReplaceText(document, "vTotalBruto", orc.totalOrcamentos.ToString("C2"));
                WorkingWord.ReplaceText(document, "vTotalMensal", orc.totalRecorrentes.ToString("C2"));
                // Sums the monitoring value, recurring total and the client's valorNF, so
                // orc.cliente must be set.
                WorkingWord.ReplaceText(document, "vNovoMensal", (orc.valorMonitoramento + orc.totalRecorrentes + orc.cliente.valorNF).ToString("C2"));
                // Each seller field is a separate Funcoes.Pesquisa lookup on Clientes, keyed by
                // codVendedor, so this block makes five queries.
                WorkingWord.ReplaceText(document, "vVendedorNome", Convert.ToString(Funcoes.Pesquisa("Nome", "Clientes", "codCliente =" + orc.codVendedor, false)));
                WorkingWord.ReplaceText(document, "vGecomNome", orc.gecomNome);
                WorkingWord.ReplaceText(document, "vVendedorEmail", Convert.ToString(Funcoes.Pesquisa("email", "Clientes", "codCliente =" + orc.codVendedor, false)));
                WorkingWord.ReplaceText(document, "vVendedorFone", Convert.ToString(Funcoes.Pesquisa("fone1", "Clientes", "codCliente =" + orc.codVendedor, false)));
                WorkingWord.ReplaceText(document, "vVendedorFone2", Convert.ToString(Funcoes.Pesquisa("fone2", "Clientes", "codCliente =" + orc.codVendedor, false)));
                WorkingWord.ReplaceText(document, "vVendedorCelular", Convert.ToString(Funcoes.Pesquisa("celular", "Clientes", "codCliente =" + orc.codVendedor, false)));
                WorkingWord.ReplaceText(document, "vServiçosTotal", orc.totalServicos.ToString("C2"));
                WorkingWord.ReplaceText(document, "vServiçosDesconto", orc.descontoServ.ToString("C2"));
                WorkingWord.ReplaceText(document, "vPServiçosDesconto", orc.pDescontoServ.ToString("C2"));
                WorkingWord.ReplaceText(document, "vProdutosTotal", orc.totalProdutos.ToString("C2"));
                WorkingWord.ReplaceText(document, "vProdutosDesconto", orc.pDesconto.ToString("C2"));
                WorkingWord.ReplaceText(document, "vFormaPgto", orc.formaPagamentoDescreve);
                WorkingWord.ReplaceText(document, "vFormaPagto", orc.formaPagamentoDescreve);
                WorkingWord.ReplaceText(document, "vTextoMoni", orc.valorMonitoramento > 0 ? "Monitoramento de Alarme" : "");
                // The type text is looked up in DadosEntidades with a fixed entity code combined
                // with orc.tipoServico.
                WorkingWord.ReplaceText(document, "vTipoOrc", Convert.ToString(Funcoes.Pesquisa("Descreve", "DadosEntidades", "CodEntidade=249 And Codigo=" + orc.tipoServico, false)));
                // GerarDataExtenso writes the emission date with a Portuguese month name.
                WorkingWord.ReplaceText(document, "vEmissaoExtenso", GerarDataExtenso(orc.emissao));
                WorkingWord.ReplaceText(document, "vVlrComodato", orc.valorComodato.ToString("C2"));

                #region VARIAVEIS FIDELIZAÇÃO 12/24/36 MESES, SÓ PARA MODELO PORTAL
                // A non-zero origem points at another Orçamentos row. Its number, title and
                // payment conditions are copied into the three "OrcOrigem" placeholders. Zero
                // clears them.
                if (orc.cliente.origem != 0)
                {
                    // Funcoes.Pesquisa fetches the origin budget's condition code.
                    // ListaFormasPagto then expands it into the condition list.
                    Int32 condPagto = Convert.ToInt32(Funcoes.Pesquisa("CondiçãoPagto", "Orçamentos", "planílha =" + orc.cliente.origem, false));
                    List<FormaPagamento> listaCond = new FormaPagamento().ListaFormasPagto(condPagto, 0);
                    string strCond = "";
                    foreach (FormaPagamento lst in listaCond)
                    {
                        // Every description is followed by "\n", so the resulting text ends with a
                        // trailing line break. An empty list gives "".
                        strCond += lst.descreve + "\n";
                    }
                    WorkingWord.ReplaceText(document, "vNumOrcOrigem", Convert.ToString(Funcoes.Pesquisa("NumOrçamento", "Orçamentos", "planílha =" + orc.cliente.origem, false)));
                    WorkingWord.ReplaceText(document, "vTitOrcOrigem", Convert.ToString(Funcoes.Pesquisa("Titulo", "Orçamentos", "planílha =" + orc.cliente.origem, false)));
                    WorkingWord.ReplaceText(document, "vFormaPagtoOrcOrigem", strCond);
                }
                else
                {
                    // The placeholders are replaced with empty text so the raw tags do not show in
                    // documents without an origin budget.
                    WorkingWord.ReplaceText(document, "vNumOrcOrigem", "");
                    WorkingWord.ReplaceText(document, "vTitOrcOrigem", "");
                    WorkingWord.ReplaceText(document, "vFormaPagtoOrcOrigem", "");
                }
                //CONTADORES PARA PULO DE PÁGINA NA GERAÇÃO DE ORÇAMENTOS - PORTAL
                WorkingWord.ReplaceText(document, "vQtProdutoTotal", Convert.ToDecimal(Funcoes.dSUM("Quantidade", "OrçamentosProdutos", "Planílha=" + orc.planilha)).ToString("C2"));
                // Sums Quantidade over the planilha's service rows through Funcoes.dSUM. The
                // product sum above does the same over product rows.
                WorkingWord.ReplaceText(document, "vQtServicoTotal", Convert.ToDecimal(Funcoes.dSUM("Quantidade", "OrçamentoServiços", "Planílha=" + orc.planilha)).ToString("C2"));
                // For non-sale modalities the comodato value is the TotalLíquido sum of product
                // rows whose CobraLocado is null or 0. Sales print the fixed text "0,00".
                if (orc.modalidade != 'V')
                {
                    WorkingWord.ReplaceText(document, "vProdutosComodato", Convert.ToDecimal(Funcoes.dSUM("TotalLíquido", "OrçamentosProdutos", "Isnull(CobraLocado,0)=0 AND Planílha=" + orc.planilha)).ToString("C2"));
                }
                else
                {
                    WorkingWord.ReplaceText(document, "vProdutosComodato", "0,00");
                }
                // HasVariable gates the ListarIndices query, so templates without this tag do not
                // cost a database round trip. Index 0 of the returned list is the 24-month total.
                if (WorkingWord.HasVariable(document, "vTotal24"))
                {
                    List<Decimal> list24_36 = ListarIndices(orc.planilha, orc.modalidade);
                    WorkingWord.ReplaceText(document, "vTotal24", list24_36[0].ToString("C2"));
                }

                if (WorkingWord.HasVariable(document, "vTotal36"))
                {
                    // ListarIndices is queried again when both tags exist. Index 1 is the 36-month
                    // total.
                    List<Decimal> list24_36 = ListarIndices(orc.planilha, orc.modalidade);
                    WorkingWord.ReplaceText(document, "vTotal36", list24_36[1].ToString("C2"));
                }
                // Sums ValorServiço over the planilha's additional-service rows. The result passes
                // through Funcoes.Nz with a "0" fallback before Convert.ToDecimal.
                decimal somaServAdicionais = Convert.ToDecimal(Funcoes.Nz(Funcoes.Pesquisa("Sum(ValorServiço)", "OrçamentosServiçosAdicionais", "Planílha=" + orc.planilha, false), "0"));
                WorkingWord.ReplaceText(document, "vFideliza12", somaServAdicionais.ToString("C2"));
                // The 24- and 36-month values add a fixed 5 and 10 to that sum. With a sum of 30
                // and totalRecorrentes of 100, vFideliza24 is 35 and vTotFideliza24 is 135, while
                // vFideliza36 is 40 and vTotFideliza36 is 140.
                WorkingWord.ReplaceText(document, "vFideliza24", (somaServAdicionais + 5).ToString("C2"));
                WorkingWord.ReplaceText(document, "vTotFideliza24", ((somaServAdicionais + 5) + orc.totalRecorrentes).ToString("C2"));
                WorkingWord.ReplaceText(document, "vFideliza36", (somaServAdicionais + 10).ToString("C2"));
                WorkingWord.ReplaceText(document, "vTotFideliza36", ((somaServAdicionais + 10) + orc.totalRecorrentes).ToString("C2"));
                #endregion

                #endregion

                #region VARIÁVEIS DE CLIENTE E EMPRESA
                //VARIÁVEIS DE RELAÇÃO DE CLIENTE
                WorkingWord.ReplaceAllVariablesDatabase("Clientes", string.Format("CodCliente = {0}", orc.codCliente), "Cli.", document);
                // The company row is read by codEmpresa and passed to ReplaceAllVariables under
                // the "emp" prefix. If no row exists, a default Empresa with null strings is used.
                Empresa empresa = ListaDadosEmpresa(orc.codEmpresa);
                WorkingWord.ReplaceAllVariables("emp", document, empresa);
                #endregion

                // Adds the valor of every additional service on orc. An empty list gives 0.
                decimal totalServAdicional = 0;
                foreach (global::ServicosAdicionais sa in orc.servicosAdicionais)
                {
                    totalServAdicional += sa.valor;
                }
                WorkingWord.ReplaceText(document, "vTotalServAd", totalServAdicional.ToString("C2"));

                #region VARIÁVEIS DE CADA ITEM DO ORÇAMENTO

                #region GERACÃO SIMPLIFICADA DE EQUIPAMENTOS
                // These two counters are shared by every table section below. Each section resets
                // colunaCount and sets contaIndice to colunaCount, so filling starts after the
                // header row.
                int contaIndice = 0, colunaCount = 0;
                //EQUIPAMENTOS
                if (orc.produtos.Count > 0)
                {
                    // The flat array holds row-major cells with one extra row for the header. Four
                    // products with three columns give 15 cells: indexes 0–2 are the header and
                    // 3–14 are the four item rows.
                    colunaCount = 3;
                    contaIndice = colunaCount;
                    var arr = new string[orc.produtos.Count * colunaCount + colunaCount];
                    arr[0] = "Quantidade";
                    arr[1] = "Unidade";
                    arr[2] = "Descrição";
                    for (int i = 0; i < orc.produtos.Count; i++)
                    {
                        arr[contaIndice] = orc.produtos[i].quantidade.ToString();
                        // The unit column is left as an empty string for every product row.
                        arr[contaIndice + 1] = "";
                        arr[contaIndice + 2] = orc.produtos[i].descricao;
                        contaIndice += colunaCount;
                    }
                    // Column widths are given as relative values, one per column, so the array
                    // length must match colunaCount.
                    var widthCollumns = new int[] { 15, 15, 70 };
                    // Font and size are looked up by the placeholder name and passed to
                    // createTable.
                    string font = WorkingWord.RetornaFonte(document, "vEquipamentosQuantidade");
                    string fontSize = WorkingWord.RetornaFonteSize(document, "vEquipamentosQuantidade");
                    // InsertElement puts the built table at the placeholder inside the document
                    // body.
                    WorkingWord.InsertElement(document.MainDocumentPart.Document.Body, "vEquipamentosQuantidade", WorkingWord.createTable(colunaCount, widthCollumns, arr, true, font, fontSize, null, true));
                }
                else
                {
                    // With no products, the tag is replaced by empty text.
                    WorkingWord.ReplaceText(document, "vEquipamentosQuantidade", "");
                }

                //SERVIÇOS
                if (orc.servicos.Count > 0)
                {
                    colunaCount = 3;
                    contaIndice = colunaCount;
                    // Only item cells are filled here: code padded by Funcoes.PadLeft, description
                    // and quantity. Indexes 0–2 are never assigned, so the first row reaches
                    // createTable with null cells.
                    var arr = new string[orc.servicos.Count * colunaCount + colunaCount];
                    for (int i = 0; i < orc.servicos.Count; i++)
                    {
                        arr[contaIndice] = Funcoes.PadLeft(orc.servicos[i].codServico, 6);
                        arr[contaIndice + 1] = orc.servicos[i].descricao;
                        arr[contaIndice + 2] = orc.servicos[i].quantidade.ToString();
                        contaIndice += colunaCount;
                    }
                    var widthCollumns = new int[] { 10, 45, 20 };
                    string font = WorkingWord.RetornaFonte(document, "vServiçosSemValor");
                    string fontSize = WorkingWord.RetornaFonteSize(document, "vServiçosSemValor");
                    // The column count is written as the literal 3 here instead of colunaCount,
                    // which has the same value in this block.
                    WorkingWord.InsertElement(document.MainDocumentPart.Document.Body, "vServiçosSemValor", WorkingWord.createTable(3, widthCollumns, arr, true, font, fontSize, null, true));
                }
                else
                {
                    WorkingWord.ReplaceText(document, "vServiçosSemValor", "");
                }

                //SERVIÇOS ADICIONAIS
                if (orc.servicosAdicionais.Count > 0)
                {
                    colunaCount = 2;
                    contaIndice = colunaCount;
                    var arr = new string[orc.servicosAdicionais.Count * colunaCount + colunaCount];
                    for (int i = 0; i < orc.servicosAdicionais.Count; i++)
                    {
                        arr[contaIndice] = orc.servicosAdicionais[i].descreve;
                        arr[contaIndice + 1] = orc.servicosAdicionais[i].quantidade.ToString();
                        contaIndice += colunaCount;
                    }
                    var widthCollumns = new int[] { 55, 20 };
                    string font = WorkingWord.RetornaFonte(document, "vServADQuantidade");
                    string fontSize = WorkingWord.RetornaFonteSize(document, "vServADQuantidade");
                    WorkingWord.InsertElement(document.MainDocumentPart.Document.Body, "vServADQuantidade", WorkingWord.createTable(2, widthCollumns, arr, true, font, fontSize, null, true));
                }
                else
                {
                    WorkingWord.ReplaceText(document, "vServADQuantidade", "");
                }
                #endregion

                #region GERAÇÃO DE LISTAS E TABELAS PARA PRODUTOS, SERVIÇOS ADICIONAIS E CONDIÇÕES
                //SERVIÇOS - CRIAÇÃO DE TABELA DINÂMICA
                if (orc.servicos.Count > 0)
                {
                    // Builds a services table with a header, items sorted by group and a subtotal
                    // row after each group. Its five columns are code, service, quantity, unit and
                    // total.
                    colunaCount = 5;
                    contaIndice = colunaCount;

                    // Each group's subtotal is quantidade × unitario over all its services,
                    // including those that print "Locado".
                    var totalGeral = (from g in orc.servicos
                                      group g by g.grupoOrcamento into x
                                      select new { grupoOrcamento = x.Key, total = x.Sum(y => y.quantidade * y.unitario) }).ToList();

                    // There is one extra row per group for its subtotal. Services A, A, B give (3
                    // + 2) × 5 + 5 = 30 cells: the header, A1, A2, "Total de A", B1 and "Total de
                    // B". The bold array has the same shape.
                    var arr = new string[(orc.servicos.Count + totalGeral.Count) * colunaCount + colunaCount];
                    var bold = new bool[(orc.servicos.Count + totalGeral.Count) * colunaCount + colunaCount];

                    arr[0] = "Código";
                    arr[1] = "Serviço";
                    arr[2] = "Quantidade";
                    arr[3] = "Unitário";
                    arr[4] = "Total";

                    // OrderBy is a stable sort, so services in the same group keep their incoming
                    // order. orc.servicos is replaced by the sorted list.
                    orc.servicos = orc.servicos.OrderBy(x => x.grupoOrcamento).ToList();

                    for (int i = 0; i < orc.servicos.Count; i++)
                    {
                        OrcamentoServicos servico = orc.servicos[i];

                        // A group change writes the previous group's subtotal row before the
                        // current item. Only columns 1 and 4 are filled, and both are set to bold.
                        if (i > 0 && servico.grupoOrcamento != orc.servicos[i - 1].grupoOrcamento)
                        {
                            var total = totalGeral.Find(x => x.grupoOrcamento == orc.servicos[i - 1].grupoOrcamento);
                            // On this path, a group key that is exactly "" is labelled "Outros".
                            arr[contaIndice + 1] = "Total de " + (total.grupoOrcamento == "" ? "Outros"
                                                                                    : total.grupoOrcamento);
                            bold[contaIndice + 1] = true;
                            arr[contaIndice + 4] = total.total.ToString("C2");
                            bold[contaIndice + 4] = true;
                            contaIndice += colunaCount;
                        }
                        // The code is left-padded with zeros to six digits, so 42 becomes
                        // "000042".
                        arr[contaIndice] = servico.codServico.ToString().PadLeft(6, '0');
                        arr[contaIndice + 1] = servico.descricao;
                        arr[contaIndice + 2] = servico.quantidade.ToString();

                        // In non-sale modalities, a service that is not charged shows "Locado"
                        // with an empty total cell.
                        if (orc.modalidade != 'V' && !servico.cobraLocado)
                        {
                            arr[contaIndice + 3] = "Locado";
                            arr[contaIndice + 4] = "";
                        }
                        else
                        {
                            arr[contaIndice + 3] = servico.unitario.ToString("C2");
                            arr[contaIndice + 4] = (servico.quantidade * servico.unitario).ToString("C2");
                        }

                        contaIndice += colunaCount;

                        // After the last item, the final group's subtotal is written into the row
                        // reserved at the end of the array. Here the "Outros" label is used when
                        // the key is a single space.
                        if (i + 1 == orc.servicos.Count)
                        {
                            var total = totalGeral.Find(x => x.grupoOrcamento == servico.grupoOrcamento);
                            arr[contaIndice + 1] = "Total de " + (total.grupoOrcamento == " " ? "Outros"
                                                                                    : total.grupoOrcamento);
                            bold[contaIndice + 1] = true;
                            arr[contaIndice + 4] = total.total.ToString("C2");
                            bold[contaIndice + 4] = true;
                        }
                    }

                    int[] widthCollumns = new int[] { 10, 50, 15, 10, 15 };
                    string font = RetornaFonte(document, "vServiçosTabela");
                    string fontSize = RetornaFonteSize(document, "vServiçosTabela");

                    // The bold array is passed so the subtotal cells marked above render bold.
                    InsertElement(document.MainDocumentPart.Document.Body, "vServiçosTabela",
                                         createTable(colunaCount, widthCollumns, arr, true, font, fontSize, bold, true));
                }
                else
                {
                    WorkingWord.ReplaceText(document, "vServiçosTabela", "");
                }

                //CONDIÇÕES COM  VALOR
                List<CondicoesPagamento> listCondicoesValor = new FormaPagamento().listaCondicoesPagto(orc, true, true);

                // Only the first header cell is set to "Produtos". Indexes 1 and 2 stay null, and
                // each condition fills description, installment value and final value.
                if (listCondicoesValor.Count > 0)
                {
                    colunaCount = 3;
                    contaIndice = colunaCount;
                    var arr = new string[listCondicoesValor.Count * colunaCount + colunaCount];

                    arr[0] = "Produtos";

                    for (int i = 0; i < listCondicoesValor.Count; i++)
                    {
                        arr[contaIndice] = listCondicoesValor[i].descricao;
                        arr[contaIndice + 1] = listCondicoesValor[i].valorParcela.ToString("C2");
                        arr[contaIndice + 2] = listCondicoesValor[i].valorFinal.ToString("C2");
                        contaIndice += colunaCount;
                    }

                    var widthCollumns = new int[] { 50, 25, 25 };
                    string font = WorkingWord.RetornaFonte(document, "vCondiçõesProdutos");
                    string fontSize = WorkingWord.RetornaFonteSize(document, "vCondiçõesProdutos");
                    WorkingWord.InsertElement(document.MainDocumentPart.Document.Body, "vCondiçõesProdutos", WorkingWord.createTable(colunaCount, widthCollumns, arr, true, font, fontSize, null, true));
                }
                else
                {
                    WorkingWord.ReplaceText(document, "vCondiçõesProdutos", "");
                }

                //CONDIÇÕES METODO PARA SOMAR TODA A LISTA O RETORNO DÁ O TOTAL
                List<CondicoesPagamento> listCondicoesValor2 = new FormaPagamento().listaCondicoesPagto(orc, true, false);
                // The total is the sum of valorFinal over the conditions returned with the second
                // flag false. An empty list gives 0.
                WorkingWord.ReplaceText(document, "vValorParcelamento", listCondicoesValor2.Sum(x => x.valorFinal).ToString("C2"));


                //CONDIÇÕES SEM VALOR
                if (listCondicoesValor2.Count > 0)
                {
                    // A single-column list of condition descriptions. The same list feeds the
                    // three-column table that follows it.
                    colunaCount = 1;
                    contaIndice = colunaCount;
                    var arr = new string[listCondicoesValor2.Count * colunaCount + colunaCount];

                    for (int i = 0; i < listCondicoesValor2.Count; i++)
                    {
                        arr[contaIndice] = listCondicoesValor2[i].descricao;
                        contaIndice += colunaCount;
                    }

                    var widthCollumns = new int[] { 100 };
                    string font = WorkingWord.RetornaFonte(document, "vCondiçõesSemValor");
                    string fontSize = WorkingWord.RetornaFonteSize(document, "vCondiçõesSemValor");
                    WorkingWord.InsertElement(document.MainDocumentPart.Document.Body, "vCondiçõesSemValor", WorkingWord.createTable(colunaCount, widthCollumns, arr, true, font, fontSize, null, true));
                }
                else
                {
                    WorkingWord.ReplaceText(document, "vCondiçõesSemValor", "");
                }

                //CONDIÇÕES COM VALOR ANTIGA
                if (listCondicoesValor2.Count > 0)
                {
                    // This table passes false as createTable's last argument, whereas the other
                    // tables in this method pass true.
                    colunaCount = 3;
                    contaIndice = colunaCount;
                    var arr = new string[listCondicoesValor2.Count * colunaCount + colunaCount];

                    for (int i = 0; i < listCondicoesValor2.Count; i++)
                    {
                        arr[contaIndice] = listCondicoesValor2[i].descricao;
                        arr[contaIndice + 1] = listCondicoesValor2[i].valorParcela.ToString("C2");
                        arr[contaIndice + 2] = listCondicoesValor2[i].valorFinal.ToString("C2");
                        contaIndice += colunaCount;
                    }

                    var widthCollumns = new int[] { 30, 25, 25 };
                    string font = WorkingWord.RetornaFonte(document, "vCondições");
                    string fontSize = WorkingWord.RetornaFonteSize(document, "vCondições");
                    WorkingWord.InsertElement(document.MainDocumentPart.Document.Body, "vCondições", WorkingWord.createTable(colunaCount, widthCollumns, arr, true, font, fontSize, null, false));
                }
                else
                {
                    WorkingWord.ReplaceText(document, "vCondições", "");
                }
                #endregion

                #region GERAÇÃO ORÇAMENTO AGRUPADO E TOTALIZADO, PRODUTOS, CONDIÇÕES, SERVIÇOS E SERVIÇOS ADICIONAIS
                //GERAÇÃO ORÇAMENTOS AGRUPADOS E TOTALIZADOS

                #region Função para geração de tabela de orçamento sem valores
                if (WorkingWord.HasVariable(document, "vEquipamentosTabelaSemValor") && orc.produtos.Count > 0)
                {
                    // A products table without prices. Group label rows carry only the group name
                    // in column 1, in bold, placed after each group's items. The custo totals
                    // computed below are not printed in this table.
                    colunaCount = 3;
                    contaIndice = colunaCount;

                    var totalGeral = (from g in orc.produtos
                                      group g by g.grupoOrcamento into x
                                      select new { grupoOrcamento = x.Key, total = x.Sum(y => y.quantidade * y.custo) }).ToList();

                    var arr = new string[(orc.produtos.Count + totalGeral.Count) * colunaCount + colunaCount];
                    var bold = new bool[(orc.produtos.Count + totalGeral.Count) * colunaCount + colunaCount];

                    arr[0] = "Código";
                    arr[1] = "Produto";
                    arr[2] = "Quantidade";

                    orc.produtos = orc.produtos.OrderBy(x => x.grupoOrcamento).ToList();

                    for (int i = 0; i < orc.produtos.Count; i++)
                    {
                        OrcamentosProdutos produto = orc.produtos[i];

                        // A group change writes the previous group's name as a bold row. It has no
                        // total, unlike the service subtotals.
                        if (i > 0 && produto.grupoOrcamento != orc.produtos[i - 1].grupoOrcamento)
                        {
                            var total = totalGeral.Find(x => x.grupoOrcamento == orc.produtos[i - 1].grupoOrcamento);
                            // Only a key that is a single space is labelled "Outros" here.
                            arr[contaIndice + 1] = total.grupoOrcamento == " " ? "Outros" : total.grupoOrcamento;
                            bold[contaIndice + 1] = true;
                            contaIndice += colunaCount;
                        }

                        arr[contaIndice] = produto.codProduto.ToString().PadLeft(6, '0');
                        arr[contaIndice + 1] = produto.descricao;
                        arr[contaIndice + 2] = produto.quantidade.ToString();

                        contaIndice += colunaCount;

                        if (i + 1 == orc.produtos.Count)
                        {
                            var total = totalGeral.Find(x => x.grupoOrcamento == produto.grupoOrcamento);
                            // The last group's label row fills the spare row reserved at the end
                            // of the arrays.
                            arr[contaIndice + 1] = total.grupoOrcamento == " " ? "Outros" : total.grupoOrcamento;
                            bold[contaIndice + 1] = true;
                        }
                    }

                    int[] widthCollumns = new int[] { 10, 50, 15 };
                    string font = RetornaFonte(document, "vEquipamentosTabelaSemValor");
                    string fontSize = RetornaFonteSize(document, "vEquipamentosTabelaSemValor");

                    InsertElement(document.MainDocumentPart.Document.Body, "vEquipamentosTabelaSemValor",
                                         createTable(colunaCount, widthCollumns, arr, true, font, fontSize, bold, true));
                }
                else
                {
                    WorkingWord.ReplaceText(document, "vEquipamentosTabelaSemValor", "");
                }

                #endregion

                #region Função para geração de tabela de orçamento com tabela especifica

                // The rows come from ListarTabelasEspcificas, which returns an empty list on any
                // database error. So a failed query clears the tag instead of stopping generation.
                if (WorkingWord.HasVariable(document, "vEquipamentosTabelaEspecifica"))
                {
                    var listEquipamentosTabelaEspecificas = ListarTabelasEspcificas(orc.planilha);

                    if (listEquipamentosTabelaEspecificas.Count > 0)
                    {
                        colunaCount = 4;
                        contaIndice = colunaCount;

                        // Grouping is only used to count groups, which sizes the arrays with one
                        // label row per group plus the header row.
                        var grupoOrcamento = (from g in listEquipamentosTabelaEspecificas
                                              group g by g.grupoOrcamento).ToList();

                        var bold = new bool[(listEquipamentosTabelaEspecificas.Count + grupoOrcamento.Count) * colunaCount + colunaCount];
                        var arr = new string[(listEquipamentosTabelaEspecificas.Count + grupoOrcamento.Count) * colunaCount + colunaCount];

                        arr[0] = "Descrição";
                        arr[1] = "Especificação";
                        arr[2] = "Unidade";
                        arr[3] = "Quantidade";

                        // The list is re-sorted by group with a stable sort, so the SQL's
                        // CodInterno order is kept within each group.
                        listEquipamentosTabelaEspecificas = listEquipamentosTabelaEspecificas.OrderBy(x => x.grupoOrcamento).ToList();

                        for (int i = 0; i < listEquipamentosTabelaEspecificas.Count; i++)
                        {
                            // Here the bold group label goes in column 0, not column 1 as in the
                            // other grouped tables, and again follows the group's items.
                            if (i > 0 && listEquipamentosTabelaEspecificas[i].grupoOrcamento != listEquipamentosTabelaEspecificas[i - 1].grupoOrcamento)
                            {
                                var total = grupoOrcamento.Find(x => x.Key == listEquipamentosTabelaEspecificas[i - 1].grupoOrcamento);

                                arr[contaIndice] = total.Key;

                                bold[contaIndice] = true;

                                contaIndice += colunaCount;
                            }

                            arr[contaIndice] = listEquipamentosTabelaEspecificas[i].descricao;
                            // The Especificação column shows the product's Aplicaçao value and the
                            // Unidade column shows its unit, both read by subqueries in
                            // ListarTabelasEspcificas.
                            arr[contaIndice + 1] = listEquipamentosTabelaEspecificas[i].proAplica;
                            arr[contaIndice + 2] = listEquipamentosTabelaEspecificas[i].proUnidade;
                            arr[contaIndice + 3] = listEquipamentosTabelaEspecificas[i].quantidade.ToString();

                            contaIndice += colunaCount;

                            if (i + 1 == listEquipamentosTabelaEspecificas.Count)
                            {
                                var total = grupoOrcamento.Find(x => x.Key == listEquipamentosTabelaEspecificas[i].grupoOrcamento);

                                arr[contaIndice] = total.Key;

                                bold[contaIndice] = true;
                            }
                        }

                        int[] widthCollumns = new int[] { 55, 20, 10, 15 };
                        string font = RetornaFonte(document, "vEquipamentosTabelaEspecifica");
                        string fontSize = RetornaFonteSize(document, "vEquipamentosTabelaEspecifica");

                        InsertElement(document.MainDocumentPart.Document.Body, "vEquipamentosTabelaEspecifica",
                                             createTable(colunaCount, widthCollumns, arr, true, font, fontSize, bold, true));
                    }
                    else
                    {
                        WorkingWord.ReplaceText(document, "vEquipamentosTabelaEspecifica", "");
                    }
                }
                else
                {
                    WorkingWord.ReplaceText(document, "vEquipamentosTabelaEspecifica", "");
                }

                #endregion

                #region Função para geração de tabela de orçamento com informações de NCM do produto
                //GERAÇÃO DE TABELA DE PRODUTO COM NCM DE IMPOSTOS
                if (WorkingWord.HasVariable(document, "vEquipamentosTabelaNCM") && orc.produtos.Count > 0)
                {
                    // A six-column products table that adds each product's NCM code. Subtotal rows
                    // sum quantidade × custo, while item rows show preco.
                    colunaCount = 6;
                    contaIndice = colunaCount;

                    var totalGeral = (from g in orc.produtos
                                      group g by g.grupoOrcamento into x
                                      select new { grupoOrcamento = x.Key, total = x.Sum(y => y.quantidade * y.custo) }).ToList();

                    var arr = new string[(orc.produtos.Count + totalGeral.Count) * colunaCount + colunaCount];
                    var bold = new bool[(orc.produtos.Count + totalGeral.Count) * colunaCount + colunaCount];

                    arr[0] = "Código";
                    arr[1] = "Produto";
                    arr[2] = "Qtde";
                    arr[3] = "NCM";
                    arr[4] = "Unitário";
                    arr[5] = "Total";

                    orc.produtos = orc.produtos.OrderBy(x => x.grupoOrcamento).ToList();

                    for (int i = 0; i < orc.produtos.Count; i++)
                    {
                        OrcamentosProdutos produto = orc.produtos[i];

                        if (i > 0 && produto.grupoOrcamento != orc.produtos[i - 1].grupoOrcamento)
                        {
                            var total = totalGeral.Find(x => x.grupoOrcamento == orc.produtos[i - 1].grupoOrcamento);
                            arr[contaIndice + 1] = "Total de " + (total.grupoOrcamento == "" ? "Outros" : total.grupoOrcamento);
                            bold[contaIndice + 1] = true;
                            arr[contaIndice + 5] = total.total.ToString("C2");
                            bold[contaIndice + 5] = true;
                            contaIndice += colunaCount;
                        }

                        arr[contaIndice] = produto.codProduto.ToString().PadLeft(6, '0');
                        arr[contaIndice + 1] = produto.descricao;
                        arr[contaIndice + 2] = produto.quantidade.ToString();
                        // The NCM code is looked up once per product with Funcoes.Pesquisa, so
                        // large budgets make one query per row.
                        arr[contaIndice + 3] = Convert.ToString(Funcoes.Pesquisa("NCM", "Produtos", "CodProduto=" + produto.codProduto, false));

                        if (orc.modalidade != 'V' && !produto.cobraLocado)
                        {
                            arr[contaIndice + 4] = "Locado";
                            arr[contaIndice + 5] = "";
                        }
                        else
                        {
                            // Charged or sold items show preco as the unit price and quantidade ×
                            // preco as the total.
                            arr[contaIndice + 4] = produto.preco.ToString("C2");
                            arr[contaIndice + 5] = (produto.quantidade * produto.preco).ToString("C2");
                        }

                        contaIndice += colunaCount;

                        if (i + 1 == orc.produtos.Count)
                        {
                            var total = totalGeral.Find(x => x.grupoOrcamento == produto.grupoOrcamento);
                            arr[contaIndice + 1] = "Total de " + (total.grupoOrcamento == " " ? "Outros"
                                                                                    : total.grupoOrcamento);
                            bold[contaIndice + 1] = true;
                            arr[contaIndice + 5] = total.total.ToString("C2");
                            bold[contaIndice + 5] = true;
                        }
                    }

                    int[] widthCollumns = new int[] { 10, 50, 10, 10, 10, 10 };
                    string font = RetornaFonte(document, "vEquipamentosTabelaNCM");
                    string fontSize = RetornaFonteSize(document, "vEquipamentosTabelaNCM");

                    InsertElement(document.MainDocumentPart.Document.Body, "vEquipamentosTabelaNCM",
                                         createTable(colunaCount, widthCollumns, arr, true, font, fontSize, bold, true));
                }
                else
                {
                    WorkingWord.ReplaceText(document, "vEquipamentosTabelaNCM", "");
                }
                #endregion

                #region Função para geração de tabela de orçamento com informações alternativas do produto
                // Tabela cadastrada com uma descrição alternativa

                if (WorkingWord.HasVariable(document, "vEquipamentosDescrAlternativa") && orc.produtos.Count > 0)
                {
                    // Item rows show precoVenda. The group subtotals below may use unitario
                    // instead, so a subtotal can differ from the sum of its printed rows.
                    colunaCount = 5;
                    contaIndice = colunaCount;

                    var totalGeral = (from g in orc.produtos
                                      group g by g.grupoOrcamento into x
                                      select new
                                      {
                                          // For sold or charged items, the unit used is unitario
                                          // when it is positive and above precoVenda, otherwise
                                          // precoVenda. Uncharged loans count as 0. With quantity
                                          // 2, unitario 120 and precoVenda 100, the item adds 240;
                                          // with unitario 0 it adds 200.
                                          grupoOrcamento = x.Key,
                                          total = x.Sum(y => (orc.modalidade == 'V' || y.cobraLocado)
                                                                ? y.quantidade * (y.unitario > 0 && y.unitario > y.precoVenda ? y.unitario : y.precoVenda)
                                                                : 0)
                                      }).ToList();

                    // No header texts are assigned, so the first row of this table has null cells.
                    var arr = new string[(orc.produtos.Count + totalGeral.Count) * colunaCount + colunaCount];
                    var bold = new bool[(orc.produtos.Count + totalGeral.Count) * colunaCount + colunaCount];


                    orc.produtos = orc.produtos.OrderBy(x => x.grupoOrcamento).ToList();

                    for (int i = 0; i < orc.produtos.Count; i++)
                    {
                        OrcamentosProdutos produto = orc.produtos[i];

                        if (i > 0 && produto.grupoOrcamento != orc.produtos[i - 1].grupoOrcamento)
                        {
                            var total = totalGeral.Find(x => x.grupoOrcamento == orc.produtos[i - 1].grupoOrcamento);
                            arr[contaIndice + 1] = "Total de " + (total.grupoOrcamento == "" ? "Outros"
                                                                                    : total.grupoOrcamento);
                            bold[contaIndice + 1] = true;
                            arr[contaIndice + 4] = total.total.ToString("C2");
                            bold[contaIndice + 4] = true;
                            contaIndice += colunaCount;
                        }

                        arr[contaIndice] = produto.codProduto.ToString().PadLeft(6, '0');
                        arr[contaIndice + 1] = produto.descricao;
                        arr[contaIndice + 2] = produto.quantidade.ToString();

                        if (orc.modalidade != 'V' && !produto.cobraLocado)
                        {
                            arr[contaIndice + 3] = "Locado";
                            arr[contaIndice + 4] = "";
                        }
                        else
                        {
                            arr[contaIndice + 3] = produto.precoVenda.ToString("C2");
                            arr[contaIndice + 4] = (produto.quantidade * produto.precoVenda).ToString("C2");
                        }

                        contaIndice += colunaCount;

                        if (i + 1 == orc.produtos.Count)
                        {
                            var total = totalGeral.Find(x => x.grupoOrcamento == produto.grupoOrcamento);
                            arr[contaIndice + 1] = "Total de " + (total.grupoOrcamento == " " ? "Outros"
                                                                                    : total.grupoOrcamento);
                            bold[contaIndice + 1] = true;
                            arr[contaIndice + 4] = total.total.ToString("C2");
                            bold[contaIndice + 4] = true;
                        }
                    }

                    int[] widthCollumns = new int[] { 10, 50, 10, 10, 10 };
                    string font = RetornaFonte(document, "vEquipamentosDescrAlternativa");
                    string fontSize = RetornaFonteSize(document, "vEquipamentosDescrAlternativa");

                    // The bold array is filled in the loop, but null is passed to createTable
                    // here, so the subtotal cells are not styled from it.
                    InsertElement(document.MainDocumentPart.Document.Body, "vEquipamentosDescrAlternativa",
                                         createTable(colunaCount, widthCollumns, arr, true, font, fontSize, null, true));
                }

                #endregion

                #region Função para geração de tabela de orçamento com valores e modalidade

                // Item rows show liquido and totalLiquido, while the group subtotals sum
                // quantidade × custo.
                if (WorkingWord.HasVariable(document, "vEquipamentosTabela") && orc.produtos.Count > 0)
                {
                    colunaCount = 5;
                    contaIndice = colunaCount;

                    var totalGeral = (from g in orc.produtos
                                      group g by g.grupoOrcamento into x
                                      select new { grupoOrcamento = x.Key, total = x.Sum(y => y.quantidade * y.custo) }).ToList();

                    var arr = new string[(orc.produtos.Count + totalGeral.Count) * colunaCount + colunaCount];
                    var bold = new bool[(orc.produtos.Count + totalGeral.Count) * colunaCount + colunaCount];

                    arr[0] = "Código";
                    arr[1] = "Produto";
                    arr[2] = "Qtde";
                    arr[3] = "Unitário";
                    arr[4] = "Total";

                    orc.produtos = orc.produtos.OrderBy(x => x.grupoOrcamento).ToList();
                    for (int i = 0; i < orc.produtos.Count; i++)
                    {
                        OrcamentosProdutos produto = orc.produtos[i];

                        if (i > 0 && produto.grupoOrcamento != orc.produtos[i - 1].grupoOrcamento)
                        {
                            var total = totalGeral.Find(x => x.grupoOrcamento == orc.produtos[i - 1].grupoOrcamento);
                            arr[contaIndice + 1] = "Total de " + (total.grupoOrcamento == "" ? "Outros"
                                                                                    : total.grupoOrcamento);
                            bold[contaIndice + 1] = true;
                            arr[contaIndice + 4] = total.total.ToString("C2");
                            bold[contaIndice + 4] = true;
                            contaIndice += colunaCount;
                        }

                        arr[contaIndice] = produto.codProduto.ToString().PadLeft(6, '0');
                        arr[contaIndice + 1] = produto.descricao;
                        arr[contaIndice + 2] = produto.quantidade.ToString();

                        if (orc.modalidade != 'V' && !produto.cobraLocado)
                        {
                            arr[contaIndice + 3] = "Locado";
                            arr[contaIndice + 4] = "";
                        }
                        else
                        {
                            arr[contaIndice + 3] = produto.liquido.ToString("C2");
                            arr[contaIndice + 4] = produto.totalLiquido.ToString("C2");
                        }

                        contaIndice += colunaCount;
                        if (i + 1 == orc.produtos.Count)
                        {
                            var total = totalGeral.Find(x => x.grupoOrcamento == produto.grupoOrcamento);
                            arr[contaIndice + 1] = "Total de " + (total.grupoOrcamento == " " ? "Outros"
                                                                                    : total.grupoOrcamento);
                            bold[contaIndice + 1] = true;
                            arr[contaIndice + 4] = total.total.ToString("C2");
                            bold[contaIndice + 4] = true;
                        }
                    }

                    int[] widthCollumns = new int[] { 10, 50, 10, 10, 10 };
                    string font = RetornaFonte(document, "vEquipamentosTabela");
                    string fontSize = RetornaFonteSize(document, "vEquipamentosTabela");

                    InsertElement(document.MainDocumentPart.Document.Body, "vEquipamentosTabela",
                                         createTable(colunaCount, widthCollumns, arr, true, font, fontSize, bold, true));
                }
                else
                {
                    WorkingWord.ReplaceText(document, "vEquipamentosTabelaNCM", "");
                }
                #endregion

                #region VEÍCULOS
                // ListaTabulacaoVeiculos returns two tab-separated line lists. The placeholders
                // are filled through ReplaceTabText, one line per vehicle.
                var listaTabulacaoVeiculos = ListaTabulacaoVeiculos(orc.planilha);

                // Find returns null when a key is missing, and reading .item would then throw. The
                // keys looked up here must match the strings added in ListaTabulacaoVeiculos
                // exactly.
                var listaVeiculos2 = listaTabulacaoVeiculos.Find(x => x.key == "listaVeiculos2").item;
                WorkingWord.ReplaceTabText(document, "vVeículosOrçamento2", listaVeiculos2.ToList());

                var listaVeiculos = listaTabulacaoVeiculos.Find(x => x.key == "listaVeiculos").item;
                WorkingWord.ReplaceTabText(document, "vVeículosOrçamento", listaVeiculos.ToList());
                #endregion

                //EQUIPAMENTOS

                #region Função de controle de itens de produto no orçamento

                var listaTabulacaoProdutos = ListaTabulacaoProdutos(orc.planilha, orc.modalidade, exibeValores);
                // Two product sources are used: tab-separated line lists from
                // ListaTabulacaoProdutos for ReplaceTabText, and OpenXml tables from
                // CriaTabelaProdutos for InsertElement. Each is looked up by key below.
                var tabelasProdutos = CriaTabelaProdutos(orc.planilha, orc.modalidade, exibeValores);

                // The list stored under "listaProdutosTotais", which ends with a "Total Geral"
                // line, fills the vEquipamentosOcultaValor tag.
                var listaProdutosOcultaValor = listaTabulacaoProdutos.Find(x => x.key == "listaProdutosTotais").item;
                WorkingWord.ReplaceTabText(document, "vEquipamentosOcultaValor", listaProdutosOcultaValor.ToList());

                // The tables from CriaTabelaProdutos are inserted whole at their placeholders.
                var listaProdutosProtal = tabelasProdutos.Find(x => x.key == "listaProdutosProtal").table;
                WorkingWord.InsertElement(document.MainDocumentPart.Document.Body, "vEquipamentosProtal", listaProdutosProtal);

                var listaProdutosCalletra2 = listaTabulacaoProdutos.Find(x => x.key == "listaProdutosCalletra2").item;
                WorkingWord.ReplaceTabText(document, "vEquipamentosVendidoLocado2", listaProdutosCalletra2.ToList());

                var listaProdutosCalletra = tabelasProdutos.Find(x => x.key == "listaProdutosCalletra").table;
                WorkingWord.InsertElement(document.MainDocumentPart.Document.Body, "vEquipamentosVendidoLocado", listaProdutosCalletra);

                var listaProdutosNCM = listaTabulacaoProdutos.Find(x => x.key == "listaProdutosNCM").item;
                WorkingWord.ReplaceTabText(document, "vEquipamentosNCM", listaProdutosNCM.ToList());

                var listaProdutosSemValor = tabelasProdutos.Find(x => x.key == "listaProdutosSemValor").table;
                WorkingWord.InsertElement(document.MainDocumentPart.Document.Body, "vEquipamentosSemValor", listaProdutosSemValor);

                var listaProdutosAll = listaTabulacaoProdutos.Find(x => x.key == "listaProdutosAll").item;
                WorkingWord.ReplaceTabText(document, "vEquipamentosBellaVan", listaProdutosAll.ToList());

                var listaProdutosBruto = listaTabulacaoProdutos.Find(x => x.key == "listaProdutosBruto").item;
                WorkingWord.ReplaceTabText(document, "vEquipamentosBruto", listaProdutosBruto.ToList());

                var listaProdutosMarcaBruto = listaTabulacaoProdutos.Find(x => x.key == "listaProdutosMarcaBruto").item;
                WorkingWord.ReplaceTabText(document, "vEquipamentosMarcaBruto", listaProdutosMarcaBruto.ToList());

                var listaProdutosMarca = listaTabulacaoProdutos.Find(x => x.key == "listaProdutosMarca").item;
                WorkingWord.ReplaceTabText(document, "vEquipamentosMarca", listaProdutosMarca.ToList());

                var listaProdutosSemCodigo = listaTabulacaoProdutos.Find(x => x.key == "listaProdutosSemCodigo").item;
                WorkingWord.ReplaceTabText(document, "vEquipamentosSemCodigo", listaProdutosSemCodigo.ToList());

                var listaProdutosDesconto3 = listaTabulacaoProdutos.Find(x => x.key == "listaProdutosDesconto3").item;
                WorkingWord.ReplaceTabText(document, "vEquipamentosDesc3", listaProdutosDesconto3.ToList());

                var listaProdutosDesconto = listaTabulacaoProdutos.Find(x => x.key == "listaProdutosDesconto").item;
                WorkingWord.ReplaceTabText(document, "vEquipamentosDesc", listaProdutosDesconto.ToList());

                var listaProdutosNF2 = tabelasProdutos.Find(x => x.key == "listaProdutosNF2").table;
                WorkingWord.InsertElement(document.MainDocumentPart.Document.Body, "vEquipamentosNF2", listaProdutosNF2);

                var listaProdutos = tabelasProdutos.Find(x => x.key == "listaProdutos").table;
                WorkingWord.InsertElement(document.MainDocumentPart.Document.Body, "vEquipamentos", listaProdutos);

                var listaProdutosNF = listaTabulacaoProdutos.Find(x => x.key == "listaProdutosNF").item;
                WorkingWord.ReplaceTabText(document, "vEquipamentosNF", listaProdutosNF.ToList());

                // Each uncharged loan item gets its share of the budget's comodato value, split in
                // proportion to its net total.
                var listaComodatoProporcional = listaTabulacaoProdutos.Find(x => x.key == "listaComodatoProporcional").item;
                WorkingWord.ReplaceTabText(document, "vLocadosProporcional", listaComodatoProporcional.ToList());

                var listaProdutosLocados2 = listaTabulacaoProdutos.Find(x => x.key == "listaProdutosLocados2").item;
                WorkingWord.ReplaceTabText(document, "vLocadosOrçamento3", listaProdutosLocados2.ToList());

                var listaProdutosLocados = listaTabulacaoProdutos.Find(x => x.key == "listaProdutosLocados").item;
                WorkingWord.ReplaceTabText(document, "vLocadosOrçamento2", listaProdutosLocados.ToList());

                var listaProdutosVendidos2 = listaTabulacaoProdutos.Find(x => x.key == "listaProdutosVendidos2").item;
                WorkingWord.ReplaceTabText(document, "vVendidosOrçamento3", listaProdutosVendidos2.ToList());

                var listaProdutosVendidos = listaTabulacaoProdutos.Find(x => x.key == "listaProdutosVendidos").item;
                WorkingWord.ReplaceTabText(document, "vVendidosOrçamento2", listaProdutosVendidos.ToList());

                var listaProdutosServis = listaTabulacaoProdutos.Find(x => x.key == "listaProdutosServis").item;
                WorkingWord.ReplaceTabText(document, "vEquipamentosServis2", listaProdutosServis.ToList());

                #endregion

                //SERVIÇOS

                #region Função de controle de itens de serviço no orçamento

                var listaTabulacaoServicos = ListaTabulacaoServicos(orc.planilha, orc.modalidade, exibeValores);
                // Service tables come from ModeloOrcamentoServico.criarTabelaServicos. The line
                // lists come from ListaTabulacaoServicos and are fetched by the same key-lookup
                // pattern as the products.
                var tabelasServicos = ModeloOrcamentoServico.criarTabelaServicos(orc.planilha, orc.modalidade, exibeValores);

                var listaServicosOcultaValor = listaTabulacaoServicos.Find(x => x.key == "listaServicosSemValor2").item;
                WorkingWord.ReplaceTabText(document, "vServiçosSemValor2", listaServicosOcultaValor.ToList());

                var listaServicosSemValor = listaTabulacaoServicos.Find(x => x.key == "listaServicosSemValor").item;
                WorkingWord.ReplaceTabText(document, "vServiçosSemValor", listaServicosSemValor.ToList());

                var listaServicosBruto2 = listaTabulacaoServicos.Find(x => x.key == "listaServicosBruto2").item;
                WorkingWord.ReplaceTabText(document, "vServiçosBruto2", listaServicosBruto2.ToList());

                var listaServicosBruto = listaTabulacaoServicos.Find(x => x.key == "listaServicosBruto").item;
                WorkingWord.ReplaceTabText(document, "vServiçosBruto", listaServicosBruto.ToList());

                // The "vServiços2" placeholder takes the table stored under
                // "listaServicosFentera".
                var listaServicos2 = tabelasServicos.Find(x => x.key == "listaServicosFentera").table;
                WorkingWord.InsertElement(document.MainDocumentPart.Document.Body, "vServiços2", listaServicos2);

                var listaServicos = tabelasServicos.Find(x => x.key == "listaServicos").table;
                WorkingWord.InsertElement(document.MainDocumentPart.Document.Body, "vServiços", listaServicos);

                #endregion

                //SERVIÇOS ADICIONAIS

                #region Função de controle de itens adicionais de serviços de Orçamento

                var listaTabulacaoServAdicionais = ListaTabulacaoServicosAdicionais(orc.planilha);
                // Additional-service tables come from
                // ModeloOrcamentoServicoAdicional.criarTabelasServicosAdicionais. Its keys
                // "listaServAD" and "listaServCompleto" are looked up next to the line-list keys
                // from ListaTabulacaoServicosAdicionais.
                var tabelasServAdicionais = ModeloOrcamentoServicoAdicional.criarTabelasServicosAdicionais(orc.planilha);

                var listaSAddBruto = listaTabulacaoServAdicionais.Find(x => x.key == "listaServBruto").item;
                WorkingWord.ReplaceTabText(document, "vServADBruto", listaSAddBruto.ToList());

                // The table under "listaServAD" is fetched here for vServADTabelaQuantObs and
                // again further down for vServAD, so both tags ask for the same key.
                var listaSAddQuant = tabelasServAdicionais.Find(x => x.key == "listaServAD").table;
                WorkingWord.InsertElement(document.MainDocumentPart.Document.Body, "vServADTabelaQuantObs", listaSAddQuant);

                var listaSAddComplet = tabelasServAdicionais.Find(x => x.key == "listaServCompleto").table;
                WorkingWord.InsertElement(document.MainDocumentPart.Document.Body, "vServADCompleto", listaSAddComplet);

                var listaSADDesc = listaTabulacaoServAdicionais.Find(x => x.key == "listaServDesc").item;
                WorkingWord.ReplaceTabText(document, "vServADDesc", listaSADDesc.ToList());

                var listaSerAD3 = listaTabulacaoServAdicionais.Find(x => x.key == "listaServAd3").item;
                WorkingWord.ReplaceTabText(document, "vServAD3", listaSerAD3.ToList());

                var listaSerAD2 = listaTabulacaoServAdicionais.Find(x => x.key == "listaServAd2").item;
                WorkingWord.ReplaceTabText(document, "vServAD2", listaSerAD2.ToList());

                var listaSADRodape = tabelasServAdicionais.Find(x => x.key == "listaServAD").table;
                WorkingWord.InsertElement(document.MainDocumentPart.Document.Body, "vServAD", listaSADRodape);
                #endregion

                #endregion
                #endregion
            }
            #endregion
            // The folder is checked again before conversion because ConverterToPDF works in the
            // same temporary directory.
            Funcoes.ValidaDiretorio(ArquivoPortal.DIRETORIO_TEMPORARIO_ORCAMENTOS_LOCAL);

            // This runs after the using block, so the document has been saved and closed before
            // conversion. Only the file name is passed, together with the folder and the unit
            // found for the budget's company.
            return ConverterToPDF(ArquivoPortal.DIRETORIO_TEMPORARIO_ORCAMENTOS_LOCAL, Path.GetFileName(newFile), Unidade.BuscarUnidadePorEmpresa(orc.codEmpresa));
        }

        /// <summary>
        /// The month name comes from the pt-BR culture and the day has no zero padding. The output
        /// reads as the day, "de", the Portuguese month name, "de", then the year.
        /// </summary>
        private static string GerarDataExtenso(DateTime emissao)
        {
            return string.Format("{0} de {1} de {2}", emissao.Day, new CultureInfo("pt-BR").DateTimeFormat.GetMonthName(emissao.Month), emissao.Year);
        }

        /// <summary>
        /// Returns two totals for the planilha's product rows: index 0 for the 24-month table and
        /// index 1 for the 36-month table. Callers index the list directly.
        /// </summary>
        public static List<Decimal> ListarIndices(int planilha, Char modalidade)
        {
            try
            {
                List<Decimal> listaIndices = new List<Decimal>();
                using (SqlConnection connection = new SqlConnection(Funcoes.ConnString(false)))
                {
                    connection.Open();
                    using (SqlCommand command = new SqlCommand("", connection))
                    {
                        // For each row the index comes from ProdutosTabelasItens. Type 'V', or no
                        // type, adds a flat value; any other type adds a percentage. Each row is
                        // rounded to two places before summing. With Líquido 100 and quantity 2, a
                        // 'V' value of 5 gives 210 and a percent value of 10 gives 220. For
                        // non-sale modalities only rows with a non-zero CobraLocado count.
                        command.CommandText = @"Select  Sum(Round(Case Isnull(TpIndice24, 'V') When 'V' Then(Líquido + Isnull(VlrIndice24, 0)) * Quantidade Else(Líquido + (Líquido * Isnull(VlrIndice24, 0) / 100)) * Quantidade End, 2)) As Valor24,
                                        Sum(Round(Case Isnull(TpIndice36, 'V') When 'V' Then(Líquido + Isnull(VlrIndice36, 0)) * Quantidade Else(Líquido + (Líquido * Isnull(VlrIndice36, 0) / 100)) * Quantidade End, 2)) As Valor36
                                            From OrçamentosProdutos
                                            Left Join(Select CodProduto, TipoIndice As TPIndice24, ValorIndice As VlrIndice24 From ProdutosTabelasItens Where CodTabela= 23) Tabela24 On Tabela24.CodProduto = OrçamentosProdutos.CodProduto
                                            Left Join(Select CodProduto, TipoIndice As TPIndice36, ValorIndice As VlrIndice36 From ProdutosTabelasItens Where CodTabela= 24) Tabela36 On Tabela36.CodProduto = OrçamentosProdutos.CodProduto
                                            Where Planílha = @Planilha " + (modalidade != 'V' ? " And Isnull(CobraLocado,0)<>0" : "");
                        // The planilha is passed as a typed parameter, while only the fixed
                        // modality clause is concatenated into the SQL text.
                        command.Parameters.Add("Planilha", System.Data.SqlDbType.Int).Value = planilha;
                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            // An aggregate query returns one row, so both values are added.
                            // Funcoes.DbNull is applied before conversion for the case where no
                            // product row matches.
                            if (reader.Read())
                            {
                                listaIndices.Add(Convert.ToDecimal(Funcoes.DbNull(reader, "Valor24")));
                                listaIndices.Add(Convert.ToDecimal(Funcoes.DbNull(reader, "Valor36")));
                            }
                        }
                    }
                    return listaIndices;
                }
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                // The original exception is logged and replaced by a plain Exception whose message
                // joins its message and source, so the caller loses the original type.
                throw new Exception("" + e.Message + " - " + e.Source + "");
            }
        }
        /// <summary>
        /// Fills an Empresa from the Empresas row for codEmpresa. With no matching row it returns
        /// the default struct, with codEmpresa 0 and null strings. inscricao, complEndereco and
        /// numCasa are never set here.
        /// </summary>
        public static Empresa ListaDadosEmpresa(int codEmpresa)
        {
            try
            {
                using (SqlConnection connection = new SqlConnection(Funcoes.ConnString(false)))
                {
                    Empresa empresa = new Empresa();
                    connection.Open();
                    using (SqlCommand command = new SqlCommand())
                    {
                        command.CommandText = "SELECT CodEmpresa, RazãoSocial, Fantasia, CGC, InscriçãoEstadual, Endereço, Bairro, Município, Uf, Telefone, CEP, Gerente, InscriçãoMunicipal, Email From Empresas Where CodEmpresa=@CodEmpresa";
                        command.Parameters.Add("CodEmpresa", System.Data.SqlDbType.Int).Value = codEmpresa;
                        command.Connection = connection;
                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                // Unlike the other readers in this file, these columns are read
                                // directly without Funcoes.DbNull. Only the string columns pass
                                // through Convert.ToString.
                                empresa.codEmpresa = Convert.ToInt32(reader["CodEmpresa"]);
                                empresa.razaoSocial = Convert.ToString(reader["RazãoSocial"]);
                                empresa.fantasia = Convert.ToString(reader["Fantasia"]);
                                empresa.CGC = Convert.ToString(reader["CGC"]);
                                empresa.inscricaoEstadual = Convert.ToString(reader["InscriçãoEstadual"]);
                                empresa.inscricaoMunicipal = Convert.ToString(reader["InscriçãoMunicipal"]);
                                empresa.endereco = Convert.ToString(reader["Endereço"]);
                                empresa.bairro = Convert.ToString(reader["Bairro"]);
                                empresa.municipio = Convert.ToString(reader["Município"]);
                                empresa.uf = Convert.ToString(reader["Uf"]);
                                empresa.telefone = Convert.ToString(reader["Telefone"]);
                                empresa.cep = Convert.ToString(reader["CEP"]);
                                empresa.gerente = Convert.ToString(reader["Gerente"]);
                                empresa.email = Convert.ToString(reader["Email"]);
                            }
                        }
                    }
                    return empresa;
                }
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception("" + e.Message + "-" + e.Source + "");
            }
        }
        /// <summary>
        /// A value type filled by ListaDadosEmpresa and handed to ReplaceAllVariables under the
        /// "emp" prefix.
        /// </summary>
        public struct Empresa
        {
            public int codEmpresa;
            public string razaoSocial, CGC, fantasia, inscricao, inscricaoMunicipal, inscricaoEstadual,
                          endereco, complEndereco, numCasa, bairro, municipio, uf, telefone, gerente, email, cep;
        }
        /// <summary>
        /// Errors are logged and swallowed. The method returns whatever rows were read before the
        /// failure, possibly none, and never throws to GerarOrcamentoWord.
        /// </summary>
        public static List<EquipamentosTabelaEspecifica> ListarTabelasEspcificas(int planilha)
        {
            List<EquipamentosTabelaEspecifica> listEquipamentosTabelaEspecifica = new List<EquipamentosTabelaEspecifica>();

            try
            {
                using (SqlConnection connection = new SqlConnection(Funcoes.ConnString(false)))
                {
                    connection.Open();
                    using (SqlCommand command = new SqlCommand())
                    {
                        // Rows with zero or null quantity are skipped, blank groups are renamed
                        // 'OUTROS', and results are ordered by group then CodInterno. Unit and
                        // application text come from correlated subqueries on Produtos.
                        command.CommandText = @"Select CodInterno,CodProduto, Descrição,  Quantidade , Case Isnull(GrupoOrçamento,'') When '' Then 'OUTROS' Else Isnull(GrupoOrçamento,'') End As GrupoOrçamento, 
                                            (Select Unidade From Produtos Where CodProduto=OrçamentosProdutos.CodProduto) As ProUnidade,
                                            (Select Aplicaçao From Produtos Where CodProduto=OrçamentosProdutos.CodProduto) As ProAplica 
                                         From OrçamentosProdutos 
                                            Where Isnull(Quantidade,0)<>0 And Planílha=@Planílha 
                                            Order By Case Isnull(GrupoOrçamento,'') When '' Then 'OUTROS' Else Isnull(GrupoOrçamento,'') End, CodInterno";
                        command.Connection = connection;
                        command.Parameters.Add("Planílha", System.Data.SqlDbType.Int).Value = planilha;
                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                EquipamentosTabelaEspecifica equipamentosTabelaEspecifica = new EquipamentosTabelaEspecifica();
                                equipamentosTabelaEspecifica.codInterno = Convert.ToInt32(Funcoes.DbNull(reader, "CodInterno"));
                                equipamentosTabelaEspecifica.codProduto = Convert.ToInt32(Funcoes.DbNull(reader, "CodProduto"));
                                equipamentosTabelaEspecifica.descricao = Convert.ToString(Funcoes.DbNull(reader, "Descrição"));
                                equipamentosTabelaEspecifica.quantidade = Convert.ToDecimal(Funcoes.DbNull(reader, "Quantidade"));
                                equipamentosTabelaEspecifica.grupoOrcamento = Convert.ToString(Funcoes.DbNull(reader, "GrupoOrçamento"));
                                equipamentosTabelaEspecifica.proUnidade = Convert.ToString(Funcoes.DbNull(reader, "ProUnidade"));
                                equipamentosTabelaEspecifica.proAplica = Convert.ToString(Funcoes.DbNull(reader, "ProAplica"));


                                listEquipamentosTabelaEspecifica.Add(equipamentosTabelaEspecifica);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
            }

            return listEquipamentosTabelaEspecifica;
        }
        /// <summary>
        /// One row of the specific-table listing. grupoOrcamento is never blank because the query
        /// replaces blanks with 'OUTROS'.
        /// </summary>
        public struct EquipamentosTabelaEspecifica
        {
            public int codInterno;
            public int codProduto;
            public string descricao;
            public decimal quantidade;
            public string grupoOrcamento;

            public string proUnidade;
            public string proAplica;
        }
        /// <summary>
        /// Reads the planilha's products once and builds many tab-separated line lists, one per
        /// template style, returned under fixed keys. With more than one group, each list can get
        /// group-name lines before each group and, for non-sale modalities with values shown,
        /// subtotal lines after it. Many lines trigger extra lookups per product.
        /// </summary>
        public static List<TabProdutos> ListaTabulacaoProdutos(int planilha, char modalidade, bool exibeValores = true)
        {
            try
            {
                var listaModeloProdutos = new List<Produtos>();

                List<TabProdutos> listaTabulacao = new List<TabProdutos>();
                List<string> listaProdutos = new List<string>();
                List<string> listaProdutosNCM = new List<string>();
                List<string> listaProdutosSemValor = new List<string>();
                List<string> listaProdutosSemCodigo = new List<string>();
                List<string> listaProdutosMarca = new List<string>();
                List<string> listaProdutosMarcaBruto = new List<string>();
                List<string> listaProdutosCalletra = new List<string>();
                List<string> listaProdutosCalletra2 = new List<string>();
                List<string> listaProdutosAll = new List<string>();
                List<string> listaProdutosBruto = new List<string>();
                List<string> listaProdutosNF = new List<string>();
                List<string> listaProdutosNF2 = new List<string>();
                List<string> listaProdutosLocados = new List<string>();
                List<string> listaProdutosLocados2 = new List<string>();
                List<string> listaProdutosVendidos = new List<string>();
                List<string> listaProdutosVendidos2 = new List<string>();
                List<string> listaProdutosServis = new List<string>();
                List<string> listaProdutosProtal = new List<string>();
                List<string> listaProdutosDesconto = new List<string>();
                List<string> listaProdutosDesconto3 = new List<string>();
                List<string> listaComodatoProporcional = new List<string>();
                List<string> listaProdutosTotais = new List<string>();
                decimal totalLiq = default(decimal);
                // This is the sum of TotalLíquido over the non-charged (comodato) items. It is the
                // denominator of the proportional split below.
                decimal totalGeral = System.Convert.ToDecimal(Funcoes.dSUM("TotalLíquido", "OrçamentosProdutos", "Isnull(CobraLocado,0)=0 And Planílha=" + planilha));
                var meses = Convert.ToInt32(Funcoes.Pesquisa("MesesRetornoLocação", "Orçamentos", "Planílha=" + planilha, false));
                // The budget's ValorComodato is the amount that listaComodatoProporcional splits
                // across uncharged items.
                decimal comodato = Convert.ToInt32(Funcoes.Pesquisa("ValorComodato", "Orçamentos", "Planílha=" + planilha, false));
                using (SqlConnection connection = new SqlConnection(Funcoes.ConnString(false)))
                {
                    connection.Open();
                    using (SqlCommand command = new SqlCommand("", connection))
                    {
                        // The computed GrupoOrcamento column, without the cedilla, replaces blanks
                        // with 'OUTROS'. The reader below uses that alias, not the raw
                        // GrupoOrçamento column.
                        command.CommandText = @"Select *, Case Isnull(GrupoOrçamento,'') When '' Then 'OUTROS' Else Isnull(GrupoOrçamento,'') End As GrupoOrcamento 
                                From OrçamentosProdutos Where Isnull(Quantidade,0)<>0 And Planílha=@Planilha Order By Case Isnull(GrupoOrçamento,'') When '' Then 'OUTROS' Else Isnull(GrupoOrçamento,'') END, CodInterno";

                        command.Parameters.Add("@Planilha", System.Data.SqlDbType.Int).Value = planilha;
                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                Produtos produtos = new Produtos();

                                produtos.codProduto = Convert.ToInt32(Funcoes.DbNull(reader, "CodProduto"));
                                // Quantity is converted with Convert.ToInt32 before being stored
                                // in the decimal field.
                                produtos.quantidade = Convert.ToInt32(Funcoes.DbNull(reader, "Quantidade"));
                                produtos.unitario = Convert.ToDecimal(Funcoes.DbNull(reader, "Unitário"));
                                produtos.total = Convert.ToDecimal(Funcoes.DbNull(reader, "Total"));
                                produtos.liquido = Convert.ToDecimal(Funcoes.DbNull(reader, "Líquido"));
                                produtos.totalLiquido = Convert.ToDecimal(Funcoes.DbNull(reader, "TotalLíquido"));
                                produtos.cobraLocado = Convert.ToInt32(Funcoes.DbNull(reader, "CobraLocado")) != 0;
                                produtos.custoGerencial = Convert.ToDecimal(Funcoes.DbNull(reader, "CustoGerencial"));
                                produtos.planilha = Convert.ToInt32(Funcoes.DbNull(reader, "Planílha"));
                                produtos.descricao = Convert.ToString(Funcoes.DbNull(reader, "Descrição"));
                                produtos.contaPontos = Convert.ToInt32(Funcoes.DbNull(reader, "ContaPontos")) != 0;
                                produtos.quantidadePontos = Convert.ToInt32(Funcoes.DbNull(reader, "QuantidadePontos"));
                                produtos.quantidadeSugerida = Convert.ToInt32(Funcoes.DbNull(reader, "QtdadeSugerida"));
                                produtos.valorInstalacao = Convert.ToDecimal(Funcoes.DbNull(reader, "VlrInstalação"));

                                produtos.valorMensal = Convert.ToDecimal(Funcoes.DbNull(reader, "VlrMensal"));
                                produtos.importadoPedido = Convert.ToInt32(Funcoes.DbNull(reader, "ImportadoPedido"));
                                produtos.precoReal = Convert.ToDecimal(Funcoes.DbNull(reader, "PreçoReal"));
                                produtos.grupoOrcamento = Convert.ToString(Funcoes.DbNull(reader, "GrupoOrcamento"));

                                listaModeloProdutos.Add(produtos);
                            }
                        }
                    }
                }

                // Per-group sums of total and totalLiquido feed the subtotal lines. The group
                // count decides whether any group lines are written.
                var grupoOrc = listaModeloProdutos.GroupBy(x => x.grupoOrcamento)
                .Select(x => new { grupoOrcamento = x.Key, total = x.Sum(y => y.total), totalLiquido = x.Sum(y => y.totalLiquido) })
                .ToList();

                for (int i = 0; i < listaModeloProdutos.Count; i++)
                {
                    Produtos produto = listaModeloProdutos[i];

                    // Group-name lines are written only when there are at least two groups: before
                    // the first product and at each group change. With a single group, the lists
                    // contain product lines only.
                    if ((i == 0 && grupoOrc.Count > 1) || (grupoOrc.Count > 1 && i > 0 && produto.grupoOrcamento != listaModeloProdutos[i - 1].grupoOrcamento))
                    {
                        listaProdutos.Add(produto.grupoOrcamento);
                        listaProdutosNF.Add(produto.grupoOrcamento);
                        listaProdutosNF2.Add(produto.grupoOrcamento);
                        listaProdutosTotais.Add(produto.grupoOrcamento);
                        listaProdutosDesconto.Add(produto.grupoOrcamento);
                        listaProdutosDesconto3.Add(produto.grupoOrcamento);
                        listaProdutosProtal.Add(produto.grupoOrcamento);
                        listaProdutosNCM.Add(produto.grupoOrcamento);
                        listaProdutosSemCodigo.Add(produto.grupoOrcamento);
                        listaProdutosMarca.Add(produto.grupoOrcamento);
                        listaProdutosMarcaBruto.Add(produto.grupoOrcamento);
                        listaProdutosBruto.Add(produto.grupoOrcamento);
                        listaProdutosCalletra.Add(produto.grupoOrcamento);
                        listaProdutosCalletra2.Add(produto.grupoOrcamento);
                        listaProdutosServis.Add(produto.grupoOrcamento);
                    }

                    //OBS: NCM só exibe valor corretamente se se atentar às regras do cliente de CREDITO FORNECEDOR, pode ocasionar problema futuro, MANTER ISSO EM MENTE
                    //A REGRA PARA AGORA SE BASEIA EM VALORES SEM IMPOSTOS
                    if (modalidade != 'V' && !produto.cobraLocado)
                    {
                        // The description is padded to 55 characters, cut to 55 and trimmed. A
                        // 70-character name keeps its first 55 characters, and a 10-character name
                        // stays as it is.
                        listaProdutos.Add(produto.codProduto.ToString().PadLeft(6, '0') + "\t" + produto.descricao.PadRight(55).Substring(0, 55).Trim() + "\t" +
                                                                                                produto.quantidade + "\t" + "Locado \t");

                        // The NF variant replaces the description with the product's DescriçaoNF,
                        // fetched by a separate query per product.
                        listaProdutosNF.Add(produto.codProduto.ToString().PadLeft(6, '0') + "\t" +
                                                System.Convert.ToString(Funcoes.Pesquisa("DescriçaoNF", "Produtos", "CodProduto=" + produto.codProduto, false)) + "\t" +
                                                                                                        produto.quantidade + "\t" + "Locado \t");

                        listaProdutosDesconto.Add(produto.codProduto.ToString().PadLeft(6, '0') + "\t" +
                                                produto.descricao + "\t" +
                                                produto.quantidade + "\t" + "Locado");

                        listaProdutosDesconto3.Add(produto.codProduto.ToString().PadLeft(6, '0') + "\t" +
                                                  produto.descricao + "\t" +
                                                  produto.quantidade + "\t" + "Locado");

                        listaProdutosProtal.Add(produto.codProduto.ToString().PadLeft(6, '0') + "\t" +
                                                  produto.descricao + "\t" +
                                                  produto.quantidadeSugerida + "\t" + produto.quantidade + "\t" + "Locado \t");

                        listaProdutosNCM.Add(produto.codProduto.ToString().PadLeft(6, '0') + "\t" +
                                             produto.descricao + "\t" +
                                             System.Convert.ToString(Funcoes.Pesquisa("NCM", "Produtos", "CodProduto=" + produto.codProduto, false)) + "\t" +
                                             produto.quantidade + "\t" + "Locado \t");

                        listaProdutosSemCodigo.Add(produto.descricao + "\t" + produto.quantidade + "\t" + "Locado \t");

                        // The brand name needs two lookups: CodMarca from Produtos, then Descreve
                        // from DadosEntidades for that code.
                        listaProdutosMarca.Add(produto.codProduto.ToString().PadLeft(6, '0') + "\t" + produto.descricao + "\t" +
                                               System.Convert.ToString(Funcoes.Pesquisa("Descreve", "DadosEntidades", "CodInterno=" + System.Convert.ToInt32(Funcoes.Pesquisa("CodMarca", "Produtos", "CodProduto=" + produto.codProduto, false)), false)) + "\t" +
                                               produto.quantidade + "\t" + "Locado");

                        listaProdutosMarcaBruto.Add(produto.codProduto.ToString().PadLeft(6, '0') + "\t" + produto.descricao + "\t" +
                                               System.Convert.ToString(Funcoes.Pesquisa("Descreve", "DadosEntidades", "CodInterno=" + System.Convert.ToInt32(Funcoes.Pesquisa("CodMarca", "Produtos", "CodProduto=" + produto.codProduto, false)), false)) + "\t" +
                                               produto.quantidade + "\t" + "Locado");

                        listaProdutosBruto.Add(produto.codProduto.ToString().PadLeft(6, '0') + "\t" +
                                            produto.descricao + "\t" +
                                            produto.quantidade + "\t" + "Locado");

                        listaProdutosAll.Add(
                                            produto.codProduto.ToString().PadLeft(6, '0') + "\t" + produto.descricao + "\t" +                                            
                                            System.Convert.ToString(Funcoes.Pesquisa("Descreve", "DadosEntidades", "CodInterno=" + System.Convert.ToInt32(Funcoes.Pesquisa("CodMarca", "Produtos", "CodProduto=" + produto.codProduto, false)), false)) + "\t" +
                                            produto.quantidade + "\t" + "Locado \t");

                        // Uncharged loan items go to the "Locados" lists and everything else goes
                        // to the "Vendidos" lists, so each product appears in only one of the two.
                        listaProdutosLocados.Add(produto.descricao + "\t" + produto.quantidade + "\t" +
                                            System.Convert.ToString(Funcoes.Pesquisa("Unidade", "Produtos", "CodProduto=" + produto.codProduto, false)));

                        listaProdutosLocados2.Add(produto.codProduto.ToString().PadLeft(6, '0') + "\t" + produto.descricao + "\t" +
                                                                System.Convert.ToString(Funcoes.Pesquisa("Descreve", "DadosEntidades", "CodInterno=" + System.Convert.ToInt32(Funcoes.Pesquisa("CodMarca", "Produtos", "CodProduto=" + produto.codProduto, false)), false)) + "\t" +
                                                                                                        produto.quantidade + "\t" + (exibeValores ? produto.liquido.ToString("C2") + "\t" + produto.totalLiquido.ToString("C2") : ""));

                        // An item's share is comodato × its totalLiquido ÷ totalGeral. With
                        // comodato 300, an item net of 200 and totalGeral 600, the line shows 100.
                        // When totalGeral is 0, every item prints zero to avoid dividing by zero.
                        if (totalGeral > 0)
                            listaComodatoProporcional.Add(produto.codProduto.ToString().PadLeft(6, '0') + "\t" + produto.descricao + "\t" + produto.quantidade + "\t" + ((comodato * (Convert.ToDecimal(Funcoes.Nz(produto.totalLiquido, "0")) / totalGeral)).ToString("C2")));
                        else
                            listaComodatoProporcional.Add(produto.codProduto.ToString().PadLeft(6, '0') + "\t" + produto.descricao + "\t" + produto.quantidade + "\t" + (decimal.Zero).ToString("C2"));
                    }
                    else
                    {
                        listaProdutos.Add(produto.codProduto.ToString().PadLeft(6, '0') + "\t" + produto.descricao.PadRight(55).Substring(0, 55).Trim() + "\t" +
                                                                                                            produto.quantidade + "\t" + (exibeValores ? produto.liquido.ToString("C2") + "\t" + produto.totalLiquido.ToString("C2") : ""));

                        listaProdutosNF.Add(produto.codProduto.ToString().PadLeft(6, '0') + "\t" +
                                                System.Convert.ToString(Funcoes.Pesquisa("DescriçaoNF", "Produtos", "CodProduto=" + produto.codProduto, false)) + "\t" +
                                                                                                    produto.quantidade + "\t" + (exibeValores ? produto.liquido.ToString("C2") + "\t" + produto.totalLiquido.ToString("C2") : ""));

                        // The discount style shows unit price, net unit, gross total and net total
                        // when values are shown. With values hidden, the line ends after the
                        // quantity.
                        listaProdutosDesconto.Add(produto.codProduto.ToString().PadLeft(6, '0') + "\t" +
                                                produto.descricao + "\t" + produto.quantidade + "\t" +
                                                (exibeValores ? produto.unitario.ToString("C2") + "\t" + produto.liquido.ToString("C2") + "\t" + produto.total.ToString("C2") + "\t" + produto.totalLiquido.ToString("C2") : ""));

                        // The third discount style prints the discount as total − totalLiquido. A
                        // gross 500 with a net 450 shows 50.
                        listaProdutosDesconto3.Add(produto.codProduto.ToString().PadLeft(6, '0') + "\t" +
                                                produto.descricao + "\t" + produto.quantidade + "\t" +
                                                (exibeValores ? produto.unitario.ToString("C2") + "\t" + produto.total.ToString("C2") + "\t" + (produto.total - produto.totalLiquido).ToString("C2") + "\t" + produto.totalLiquido.ToString("C2") : ""));

                        listaProdutosProtal.Add(produto.codProduto.ToString().PadLeft(6, '0') + "\t" +
                                                  produto.descricao + "\t" +
                                                  produto.quantidadeSugerida + "\t" + produto.quantidade + "\t" + (exibeValores ? produto.liquido.ToString("C2") + "\t" + produto.totalLiquido.ToString("C2") : ""));

                        listaProdutosNCM.Add(produto.codProduto.ToString().PadLeft(6, '0') + "\t" +
                                             produto.descricao + "\t" +
                                             System.Convert.ToString(Funcoes.Pesquisa("NCM", "Produtos", "CodProduto=" + produto.codProduto, false)) + "\t" +
                                             produto.quantidade + "\t" + (exibeValores ? produto.liquido.ToString("C2") + "\t" + produto.totalLiquido.ToString("C2") : ""));

                        listaProdutosSemCodigo.Add(produto.descricao + "\t" + produto.quantidade + "\t" + (exibeValores ? produto.liquido.ToString("C2") + "\t" + produto.totalLiquido.ToString("C2") : ""));

                        listaProdutosMarca.Add(produto.codProduto.ToString().PadLeft(6, '0') + "\t" + produto.descricao + "\t" +
                                               System.Convert.ToString(Funcoes.Pesquisa("Descreve", "DadosEntidades", "CodInterno=" + System.Convert.ToInt32(Funcoes.Pesquisa("CodMarca", "Produtos", "CodProduto=" + produto.codProduto, false)), false)) + "\t" +
                                               produto.quantidade + "\t" + (exibeValores ? produto.totalLiquido.ToString("C2") : ""));

                        listaProdutosMarcaBruto.Add(
                                            produto.codProduto.ToString().PadLeft(6, '0') + "\t" +
                                            produto.descricao + "\t" +
                                            System.Convert.ToString(Funcoes.Pesquisa("Descreve", "DadosEntidades", "CodInterno=" + System.Convert.ToInt32(Funcoes.Pesquisa("CodMarca", "Produtos", "CodProduto=" + produto.codProduto, false)), false)) + "\t" +
                                            produto.quantidade + "\t" + (exibeValores ? produto.total.ToString("C2") : ""));

                        // The gross list always prints unitario and total, whatever exibeValores
                        // is.
                        listaProdutosBruto.Add(
                                            produto.codProduto.ToString().PadLeft(6, '0') + "\t" + produto.descricao + "\t" +
                                            produto.quantidade + "\t" + produto.unitario.ToString("C2") + "\t" + produto.total.ToString("C2"));

                        listaProdutosAll.Add(produto.codProduto.ToString().PadLeft(6, '0') + "\t" + produto.descricao + "\t" +
                                            System.Convert.ToString(Funcoes.Pesquisa("Descreve", "DadosEntidades", "CodInterno=" + System.Convert.ToInt32(Funcoes.Pesquisa("CodMarca", "Produtos", "CodProduto=" + produto.codProduto, false)), false)) + "\t" +
                                            produto.quantidade + "\t" + (exibeValores ? produto.liquido.ToString("C2") + "\t" + produto.totalLiquido.ToString("C2") : ""));

                        listaProdutosVendidos.Add(produto.descricao + "\t" + produto.quantidade + "\t" +
                                            System.Convert.ToString(Funcoes.Pesquisa("Unidade", "Produtos", "CodProduto=" + produto.codProduto, false)));

                        listaProdutosVendidos2.Add(produto.codProduto.ToString().PadLeft(6, '0') + "\t" + produto.descricao + "\t" +
                                                                                                        produto.quantidade + "\t" + (exibeValores ? produto.liquido.ToString("C2") + "\t" + produto.totalLiquido.ToString("C2") : ""));
                    }
                    // The Calletra lists are filled for every product, outside the locado branch.
                    // The last column reads "Comodato" for uncharged items in non-sale modalities
                    // and "Venda" otherwise.
                    listaProdutosCalletra.Add(produto.codProduto.ToString().PadLeft(6, '0') + "\t" + produto.descricao + "\t" + produto.quantidade + "\t" + produto.liquido.ToString("C2") + "\t" + produto.totalLiquido.ToString("C2") + "\t" + (modalidade != 'V' && System.Convert.ToInt32(Funcoes.Nz(produto.cobraLocado, "0")) == 0 ? "Comodato" : "Venda"));

                    // For comodato items, both price columns are the literal "R$ 0,00" instead of
                    // the item's values.
                    listaProdutosCalletra2.Add(produto.codProduto.ToString().PadLeft(6, '0') + "\t" + produto.descricao + "\t" + produto.quantidade + "\t" + (modalidade != 'V' && System.Convert.ToInt32(Funcoes.Nz(produto.cobraLocado, "0")) == 0 ? "R$ 0,00" : produto.liquido.ToString("C2")) + "\t" + (modalidade != 'V' && System.Convert.ToInt32(Funcoes.Nz(produto.cobraLocado, "0")) == 0 ? "R$ 0,00" : produto.totalLiquido.ToString("C2")) + "\t" + (modalidade != 'V' && System.Convert.ToInt32(Funcoes.Nz(produto.cobraLocado, "0")) == 0 ? "Comodato" : "Venda"));

                    listaProdutosSemValor.Add(produto.codProduto.ToString().PadLeft(6, '0') + "\t" + produto.descricao + "\t" + produto.quantidade);

                    listaProdutosServis.Add(produto.descricao + "\t" + produto.quantidade + "\t" + produto.liquido.ToString("C2") + "\t" + produto.totalLiquido.ToString("C2") + "\t" + (modalidade != 'V' && System.Convert.ToInt32(Funcoes.Nz(produto.cobraLocado, "0")) == 0 ? "Comodato" : "Venda"));

                    listaProdutosTotais.Add(produto.codProduto.ToString().PadLeft(6, '0') + "\t" + produto.descricao + "\t " + produto.quantidade);

                    // The zero-padded code is then padded on the right to 15 characters, so the NF
                    // description starts at a fixed column.
                    listaProdutosNF2.Add(produto.codProduto.ToString().PadLeft(6, '0').PadRight(15) + System.Convert.ToString(Funcoes.Pesquisa("DescriçaoNF", "Produtos", "CodProduto=" + produto.codProduto, false)) + "\t " + produto.quantidade);

                    // A subtotal line follows the last item of a group: the next item's group
                    // differs, or this is the last product. With groups A, A, B, a subtotal for A
                    // follows index 1 and one for B follows index 2. It needs more than one group,
                    // a non-sale modality and exibeValores.
                    if (grupoOrc.Count > 1 && modalidade != 'V' && (i > 0 && produto.grupoOrcamento != listaModeloProdutos[(i < listaModeloProdutos.Count - 1 ? (i + 1) : i)].grupoOrcamento || i + 1 == listaModeloProdutos.Count) && exibeValores)
                    {
                        var grupo = grupoOrc.Find(x => x.grupoOrcamento == listaModeloProdutos[i].grupoOrcamento);
                        // aux sums totalLiquido only over charged items of this group. Only the
                        // main list uses it, and only when the modality is 'L'.
                        decimal aux = listaModeloProdutos.Where(x => x.cobraLocado && x.grupoOrcamento == grupo.grupoOrcamento).Sum(x => x.totalLiquido);
                        listaProdutos.Add("\t Total de " + grupo.grupoOrcamento + "\t\t\t " + (modalidade == 'L' ? aux.ToString("C2") : grupo.totalLiquido.ToString("C2")) + "\n");
                        listaProdutosNF.Add("\t Total de " + grupo.grupoOrcamento + "\t\t\t " + (grupo.totalLiquido).ToString("C2") + "\n");
                        listaProdutosNF2.Add("\t Total de " + grupo.grupoOrcamento + "\t\t " + (grupo.totalLiquido).ToString("C2") + "\n");
                        listaProdutosTotais.Add("\t Total de " + grupo.grupoOrcamento + "\t " + (grupo.totalLiquido).ToString("C2") + "\n");
                        listaProdutosDesconto.Add("\t Total de " + grupo.grupoOrcamento + "\t\t\t\t " + (grupo.total).ToString("C2") + "\t" + grupo.totalLiquido.ToString("C2") + "\n");
                        listaProdutosDesconto3.Add("\t Total de " + grupo.grupoOrcamento + "\t\t\t\t " + (grupo.total).ToString("C2") + "\t" + grupo.totalLiquido.ToString("C2") + "\n");
                        listaProdutosProtal.Add("\t Total de " + grupo.grupoOrcamento + "\t\t\t " + grupo.totalLiquido.ToString("C2") + "\n");
                        listaProdutosNCM.Add("\t Total de " + grupo.grupoOrcamento + "\t\t\t\t " + grupo.totalLiquido.ToString("C2") + "\n");
                        listaProdutosSemCodigo.Add("Total de " + grupo.grupoOrcamento + "\t\t\t " + grupo.totalLiquido.ToString("C2") + "\n");
                        listaProdutosMarca.Add("\t Total de " + grupo.grupoOrcamento + "\t\t\t " + grupo.totalLiquido.ToString("C2") + "\n");
                        listaProdutosMarcaBruto.Add("\t Total de " + grupo.grupoOrcamento + "\t\t\t " + (grupo.total).ToString("C2") + "\n");
                        listaProdutosBruto.Add("\t Total de " + grupo.grupoOrcamento + "\t\t\t " + (grupo.total).ToString("C2") + "\n");
                        listaProdutosCalletra.Add("\t Total de " + grupo.grupoOrcamento + "\t\t\t " + (grupo.totalLiquido).ToString("C2") + "\t\n");
                        listaProdutosCalletra2.Add("\t Total de " + grupo.grupoOrcamento + "\t\t\t " + (grupo.totalLiquido).ToString("C2") + "\t\n");
                        listaProdutosServis.Add("\t Total de " + grupo.grupoOrcamento + "\t\t\t " + (grupo.totalLiquido).ToString("C2") + "\t\n");
                    }

                    // Each net total is added with its cents. The result is the "Total Geral" row
                    // appended after the loop.
                    totalLiq += System.Convert.ToDecimal(Funcoes.Nz(produto.totalLiquido, "0"));
                }
                // The grand total line is appended even when there are no products; it then shows
                // 0.
                listaProdutosTotais.Add("\t Total Geral \t" + totalLiq.ToString("C2"));
                // The key strings must match the lookups in GerarOrcamentoWord exactly, because
                // Find returns null for an unknown key.
                listaTabulacao.Add(new TabProdutos("listaProdutos", listaProdutos));
                listaTabulacao.Add(new TabProdutos("listaProdutosNCM", listaProdutosNCM));
                listaTabulacao.Add(new TabProdutos("listaProdutosSemValor", listaProdutosSemValor));
                listaTabulacao.Add(new TabProdutos("listaProdutosSemCodigo", listaProdutosSemCodigo));
                listaTabulacao.Add(new TabProdutos("listaProdutosMarca", listaProdutosMarca));
                listaTabulacao.Add(new TabProdutos("listaProdutosMarcaBruto", listaProdutosMarcaBruto));
                listaTabulacao.Add(new TabProdutos("listaProdutosCalletra", listaProdutosCalletra));
                listaTabulacao.Add(new TabProdutos("listaProdutosCalletra2", listaProdutosCalletra2));
                listaTabulacao.Add(new TabProdutos("listaProdutosAll", listaProdutosAll));
                listaTabulacao.Add(new TabProdutos("listaProdutosBruto", listaProdutosBruto));
                listaTabulacao.Add(new TabProdutos("listaProdutosNF", listaProdutosNF));
                listaTabulacao.Add(new TabProdutos("listaProdutosNF2", listaProdutosNF2));
                listaTabulacao.Add(new TabProdutos("listaProdutosLocados", listaProdutosLocados));
                listaTabulacao.Add(new TabProdutos("listaProdutosLocados2", listaProdutosLocados2));
                listaTabulacao.Add(new TabProdutos("listaProdutosVendidos", listaProdutosVendidos));
                listaTabulacao.Add(new TabProdutos("listaProdutosVendidos2", listaProdutosVendidos2));
                listaTabulacao.Add(new TabProdutos("listaProdutosServis", listaProdutosServis));
                listaTabulacao.Add(new TabProdutos("listaProdutosProtal", listaProdutosProtal));
                listaTabulacao.Add(new TabProdutos("listaProdutosDesconto", listaProdutosDesconto));
                listaTabulacao.Add(new TabProdutos("listaProdutosDesconto3", listaProdutosDesconto3));
                listaTabulacao.Add(new TabProdutos("listaComodatoProporcional", listaComodatoProporcional));
                listaTabulacao.Add(new TabProdutos("listaProdutosTotais", listaProdutosTotais));

                return listaTabulacao;
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception("" + e.Message + " - " + e.Source + "");
            }
        }
        /// <summary>
        /// Reads the planilha's vehicles ordered by CodInterno and returns two line lists. One
        /// holds identification fields; the other holds per-vehicle charges.
        /// </summary>
        public static List<TabVeiculos> ListaTabulacaoVeiculos(int planilha)
        {
            try
            {
                List<TabVeiculos> listaTabulacao = new List<TabVeiculos>();
                List<string> listaVeiculos = new List<string>();
                List<string> listaVeiculos2 = new List<string>();
                List<Veiculos> List = new List<Veiculos>();
                using (SqlConnection connection = new SqlConnection(Funcoes.ConnString(false)))
                {
                    connection.Open();
                    using (SqlCommand command = new SqlCommand("", connection))
                    {
                        command.CommandText = "Select * From OrçamentosVeículos Where Planílha=@Planilha Order By CodInterno";
                        command.Parameters.Add("Planilha", System.Data.SqlDbType.Int).Value = planilha;
                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                Veiculos veiculos = new Veiculos();
                                veiculos.placa = Convert.ToString(Funcoes.DbNull(reader, "Placa"));
                                veiculos.modelo = Convert.ToString(Funcoes.DbNull(reader, "Modelo"));
                                veiculos.chassis = Convert.ToString(Funcoes.DbNull(reader, "Chassis"));
                                veiculos.cor = Convert.ToString(Funcoes.DbNull(reader, "Cor"));
                                veiculos.ano = Convert.ToString(Funcoes.DbNull(reader, "Ano"));
                                veiculos.valorRastreamento = Convert.ToDecimal(Funcoes.DbNull(reader, "ValorRastreamento"));
                                veiculos.valorSeguro = Convert.ToDecimal(Funcoes.DbNull(reader, "ValorSeguro"));
                                veiculos.valorAssistencia = Convert.ToDecimal(Funcoes.DbNull(reader, "ValorAssistência"));
                                veiculos.valorBloqueio = Convert.ToDecimal(Funcoes.DbNull(reader, "ValorBloqueio"));
                                veiculos.valorLocacao = Convert.ToDecimal(Funcoes.DbNull(reader, "ValorLocação"));
                                List.Add(veiculos);
                            }
                        }
                    }
                }
                for (int i = 0; i < List.Count; i++)
                {
                    Veiculos veiculo = List[i];
                    // The seventh column is the sum of tracking, insurance, assistance and
                    // blocking. 50 + 30 + 20 + 10 prints 110, followed by the rental value, which
                    // is not part of that sum.
                    listaVeiculos.Add(veiculo.placa + "\t" + veiculo.modelo + "\t" + veiculo.valorRastreamento.ToString("C2") + "\t" +
                    veiculo.valorSeguro.ToString("C2") + "\t" + veiculo.valorAssistencia.ToString("C2") + "\t" +
                    veiculo.valorBloqueio.ToString("C2") + "\t" + (veiculo.valorRastreamento + veiculo.valorSeguro + veiculo.valorAssistencia + veiculo.valorBloqueio).ToString("C2") + "\t" +
                    veiculo.valorLocacao.ToString("C2"));
                    // The identification line has plate, colour, year, model and chassis, with no
                    // monetary values.
                    listaVeiculos2.Add(veiculo.placa + "\t" + veiculo.cor + "\t" + veiculo.ano + "\t" + veiculo.modelo + "\t" + veiculo.chassis);
                }
                listaTabulacao.Add(new TabVeiculos("listaVeiculos2", listaVeiculos2));
                listaTabulacao.Add(new TabVeiculos("listaVeiculos", listaVeiculos));
                return listaTabulacao;
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception("" + e.Message + " - " + e.Source + "");
            }
        }
        /// <summary>
        /// Builds OpenXml tables instead of text lines from the product rows of
        /// BuscaProdutosOrcamento, so products without a Produtos row are left out. Group totals
        /// here count charged items only.
        /// </summary>
        public static List<TabelaProdutos> CriaTabelaProdutos(int planilha, char modalidade, bool exibeValores = true)
        {
            try
            {
                var produtosOrcamento = BuscaProdutosOrcamento(planilha);

                List<TabelaProdutos> listaTabela = new List<TabelaProdutos>();

                Table listaProdutos = new Table();
                Table listaProdutosNF2 = new Table();
                Table listaProdutosSemValor = new Table();
                Table listaProdutosProtal = new Table();
                Table listaProdutosCalletra = new Table();

                decimal totalGeral = default(decimal);
                decimal totalGeralAux = System.Convert.ToDecimal(Funcoes.Pesquisa("TotalLíquido", "OrçamentosProdutos", "Isnull(CobraLocado,0)=0 And Planílha=" + planilha, false));
                var meses = Convert.ToInt32(Funcoes.Pesquisa("MesesRetornoLocação", "Orçamentos", "Planílha=" + planilha, false));
                decimal comodato = Convert.ToInt32(Funcoes.Pesquisa("ValorComodato", "Orçamentos", "Planílha=" + planilha, false));


                // Items that are not charged add 0 to both sums, so a group made only of loan
                // items has a subtotal of 0.
                var grupoOrc = (from g in produtosOrcamento
                                group g by g.grupoOrcamento into x
                                select new { grupoOrcamento = x.Key, total = x.Sum(y => y.cobraLocado ? y.total : 0), totalLiquido = x.Sum(y => y.cobraLocado ? y.totalLiquido : 0) }).ToList();

                for (int i = 0; i < produtosOrcamento.Count; i++)
                {
                    Produtos produto = produtosOrcamento[i];

                    if ((i == 0 && grupoOrc.Count > 1) || ((grupoOrc.Count > 1 && i > 0) && (produto.grupoOrcamento != produtosOrcamento[i - 1].grupoOrcamento)))
                    {
                        // Group-name rows are made with CreateRow and are not bold. The width
                        // argument is 180 for the main and NF tables and 100 for Protal and
                        // Calletra.
                        listaProdutos.Append(CreateRow(produto.grupoOrcamento, false, 180));

                        listaProdutosNF2.Append(CreateRow(produto.grupoOrcamento, false, 180));

                        listaProdutosProtal.Append(CreateRow(produto.grupoOrcamento, false, 100));

                        listaProdutosCalletra.Append(CreateRow(produto.grupoOrcamento, false, 100));
                    }

                    //OBS: NCM só exibe valor corretamente se se atentar às regras do cliente de CREDITO FORNECEDOR, pode ocasionar problema futuro, MANTER ISSO EM MENTE
                    //A REGRA PARA AGORA SE BASEIA EM VALORES SEM IMPOSTOS
                    if ((produto.cobraLocado == false && modalidade != 'V'))
                    {
                        // Every row in this file uses the same fixed revision attributes.
                        TableRow tr1 = new TableRow() { RsidTableRowMarkRevision = "00062BC5", RsidTableRowAddition = "00D166CD", RsidTableRowProperties = "00062BC5" };

                        // Loan rows have four cells while value rows have five, so the main
                        // table's rows are not all the same length.
                        tr1.Append(
                            createCell(produto.codProduto.ToString().PadLeft(6, '0'), width: 1000),
                            createCell(produto.descricao, width: 6000),
                            createCell(produto.quantidade.ToString(), width: 1000),
                            createCell("Locado", width: 2000));

                        listaProdutos.Append(tr1);
                    }
                    else
                    {
                        TableRow tr1 = new TableRow() { RsidTableRowMarkRevision = "00062BC5", RsidTableRowAddition = "00D166CD", RsidTableRowProperties = "00062BC5" };

                        tr1.Append(
                            createCell(produto.codProduto.ToString().PadLeft(6, '0'), width: 1000),
                            createCell(produto.descricao, width: 6000),
                            createCell(produto.quantidade.ToString(), width: 1000));

                        if (exibeValores)
                        {
                            tr1.Append(
                                createCell(produto.liquido.ToString("C2"), width: 2000),
                                createCell(produto.totalLiquido.ToString("C2"), width: 2000));
                        }
                        else
                        {
                            // With values hidden, two cells of three spaces are appended so the
                            // row keeps the same cell count as when values are shown.
                            tr1.Append(
                                createCell("   ", width: 2000),
                                createCell("   ", width: 2000));
                        }


                        listaProdutos.Append(tr1);
                    }

                    // The Protal row shows the suggested quantity before the quantity.
                    // RetornaValorProduto blanks prices when exibeValores is false.
                    TableRow trProtal = new TableRow() { RsidTableRowMarkRevision = "00062BC5", RsidTableRowAddition = "00D166CD", RsidTableRowProperties = "00062BC5" };

                    trProtal.Append(
                        createCell(produto.codProduto.ToString().PadLeft(6, '0'), width: 1000),
                        createCell(produto.descricao, width: 6000),
                        createCell(produto.quantidadeSugerida.ToString(), width: 500),
                        createCell(produto.quantidade.ToString(), width: 500),
                        createCell(!modalidade.Equals('V') && !produto.cobraLocado ? "Locado" : RetornaValorProduto(exibeValores, produto.liquido), width: 2000),
                        createCell(!modalidade.Equals('V') && !produto.cobraLocado ? "" : RetornaValorProduto(exibeValores, produto.totalLiquido), width: 2000)
                        );

                    listaProdutosProtal.Append(trProtal);

                    // The NF table uses descricaoNF, which only BuscaProdutosOrcamento fills.
                    TableRow tr1NF2 = new TableRow() { RsidTableRowMarkRevision = "00062BC5", RsidTableRowAddition = "00D166CD", RsidTableRowProperties = "00062BC5" };

                    tr1NF2.Append(
                        createCell(produto.codProduto.ToString().PadLeft(6, '0'), width: 1000),
                        createCell(produto.descricaoNF, width: 7000),
                        createCell(produto.quantidade.ToString(), width: 2000)
                        );

                    listaProdutosNF2.Append(tr1NF2);

                    TableRow tr1Semprice = new TableRow() { RsidTableRowMarkRevision = "00062BC5", RsidTableRowAddition = "00D166CD", RsidTableRowProperties = "00062BC5" };
                    tr1Semprice.Append(
                        createCell(produto.codProduto.ToString().PadLeft(6, '0'), width: 1000),
                        createCell(produto.descricao, width: 6000),
                        createCell(produto.quantidade.ToString(), width: 1000));

                    listaProdutosSemValor.Append(tr1Semprice);

                    // Calletra rows always show liquido and totalLiquido, whatever exibeValores
                    // is.
                    TableRow tr1Calletra = new TableRow() { RsidTableRowMarkRevision = "00062BC5", RsidTableRowAddition = "00D166CD", RsidTableRowProperties = "00062BC5" };

                    tr1Calletra.Append(
                        createCell(produto.codProduto.ToString().PadLeft(6, '0'), width: 1000),
                        createCell(produto.descricao, width: 6000),
                        createCell(produto.quantidade.ToString(), width: 1000),
                        createCell(produto.liquido.ToString("C2"), width: 1000),
                        createCell(produto.totalLiquido.ToString("C2"), width: 1000),
                        createCell(!modalidade.Equals('V') && Convert.ToInt32(Funcoes.Nz(produto.cobraLocado, "0")) == 0 ? "Comodato" : "Venda", width: 1000));

                    listaProdutosCalletra.Append(tr1Calletra);

                    // Same end-of-group test as the line lists, but with no modality check, so
                    // sales with several groups also get bold subtotal rows.
                    if (grupoOrc.Count > 1 && (i > 0 && produto.grupoOrcamento != produtosOrcamento[(i < produtosOrcamento.Count - 1 ? (i + 1) : i)].grupoOrcamento || i + 1 == produtosOrcamento.Count) && exibeValores)
                    {
                        var grupo = grupoOrc.Find(x => x.grupoOrcamento == produto.grupoOrcamento);

                        decimal aux = produtosOrcamento.Where(x => x.cobraLocado && x.grupoOrcamento == grupo.grupoOrcamento).Sum(x => x.totalLiquido);

                        // For modality 'L', the main table's subtotal uses the charged-item sum.
                        // Otherwise it uses the group's totalLiquido, which already counts only
                        // charged items here.
                        listaProdutos.Append(CreateRow($"Total de {grupo.grupoOrcamento} {(modalidade == 'L' ? aux.ToString("C2") : grupo.totalLiquido.ToString("C2"))}", true, 80));

                        listaProdutosNF2.Append(CreateRow($"Total de {grupo.grupoOrcamento} {grupo.totalLiquido.ToString("C2")}", true, 80));

                        listaProdutosProtal.Append(CreateRow($"Total de {grupo.grupoOrcamento} {grupo.totalLiquido.ToString("C2")}", true, 80));

                        listaProdutosCalletra.Append(CreateRow($"Total de {grupo.grupoOrcamento} {grupo.totalLiquido.ToString("C2")}", true, 80));

                    }

                    totalGeral += (decimal)Convert.ToInt32(Funcoes.Nz(produto.totalLiquido, "0"));
                }

                // The keys must match the lookups in GerarOrcamentoWord. The text list from
                // ListaTabulacaoProdutos also has a "listaProdutosSemValor" key, but the document
                // takes the table from here.
                listaTabela.Add(new TabelaProdutos("listaProdutos", listaProdutos));
                listaTabela.Add(new TabelaProdutos("listaProdutosNF2", listaProdutosNF2));
                listaTabela.Add(new TabelaProdutos("listaProdutosSemValor", listaProdutosSemValor));
                listaTabela.Add(new TabelaProdutos("listaProdutosProtal", listaProdutosProtal));
                listaTabela.Add(new TabelaProdutos("listaProdutosCalletra", listaProdutosCalletra));

                return listaTabela;
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception("" + e.Message + " - " + e.Source + "");
            }
        }
        /// <summary>
        /// Reads the planilha's services with non-zero quantity, ordered by CodInterno, and builds
        /// six tab-separated lists for the service placeholders.
        /// </summary>
        public static List<TabServicos> ListaTabulacaoServicos(int planilha, char modalidade, bool exibeValores)
        {
            try
            {
                List<TabServicos> listaTabulacao = new List<TabServicos>();
                List<string> listaServicos = new List<string>();
                List<string> listaServicosFentera = new List<string>();
                List<string> listaServicosSemValor = new List<string>();
                List<string> listaServicosBruto = new List<string>();
                List<string> listaServicosBruto2 = new List<string>();
                List<string> listaServicos2Colunas = new List<string>();
                List<Servicos> List = new List<Servicos>();
                using (SqlConnection connection = new SqlConnection(Funcoes.ConnString(false)))
                {
                    connection.Open();
                    using (SqlCommand command = new SqlCommand("", connection))
                    {
                        command.CommandText = "Select * From OrçamentoServiços Where Isnull(Quantidade,0)<>0 And Planílha=@Planilha Order By CodInterno";
                        command.Parameters.Add("Planilha", System.Data.SqlDbType.Int).Value = planilha;
                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                Servicos servico = new Servicos();

                                servico.codServico = Convert.ToInt32(Funcoes.DbNull(reader, "CodServiço"));
                                servico.quantidade = Convert.ToInt32(Funcoes.DbNull(reader, "Quantidade"));
                                servico.unitario = Convert.ToDecimal(Funcoes.DbNull(reader, "Unitário"));
                                servico.total = Convert.ToDecimal(Funcoes.DbNull(reader, "Total"));
                                servico.cobraLocado = Convert.ToInt32(Funcoes.DbNull(reader, "CobraLocado")) != 0;
                                servico.planilha = Convert.ToInt32(Funcoes.DbNull(reader, "Planílha"));
                                servico.descricao = Convert.ToString(Funcoes.DbNull(reader, "Descrição"));
                                servico.contaPontos = Convert.ToInt32(Funcoes.DbNull(reader, "ContaPontos")) != 0;
                                servico.custo = Convert.ToDecimal(Funcoes.DbNull(reader, "Custo"));
                                servico.custoTotal = Convert.ToDecimal(Funcoes.DbNull(reader, "CustoTotal"));
                                servico.bruto = Convert.ToDecimal(Funcoes.DbNull(reader, "Bruto"));
                                servico.totalBruto = Convert.ToDecimal(Funcoes.DbNull(reader, "TotalBruto"));
                                servico.grupoOrcamento = Convert.ToString(Funcoes.DbNull(reader, "GrupoOrçamento"));

                                List.Add(servico);
                            }
                        }
                    }
                }
                var grupoOrc = List.GroupBy(x => x.grupoOrcamento)
                        .Select(x => new { grupoOrcamento = x.Key, total = x.Sum(y => y.total) })
                        .ToList();

                for (int i = 0; i < List.Count; i++)
                {
                    Servicos servico = List[i];

                    // In non-sale modalities, uncharged services print "Locado" with no price in
                    // every priced list.
                    if (modalidade != 'V' && !servico.cobraLocado)
                    {
                        listaServicos.Add(servico.codServico.ToString().PadLeft(6, '0') + "\t" + servico.descricao + "\t" + servico.quantidade + "\tLocado \t");
                        listaServicosFentera.Add(servico.codServico.ToString().PadLeft(6, '0') + "\t" + servico.descricao + "\t" + servico.quantidade + "\tLocado \t");
                        listaServicosBruto.Add(servico.codServico.ToString().PadLeft(6, '0') + "\t" + servico.descricao + "\t" + servico.quantidade + "\tLocado \t");
                        listaServicosBruto2.Add(servico.descricao + "\t" + " Locado ");
                    }
                    else
                    {
                        listaServicos.Add(servico.codServico.ToString().PadLeft(6, '0') + "\t" + servico.descricao + "\t" + servico.quantidade + "\t" + (exibeValores ? servico.unitario.ToString("C2") + "\t" + servico.total.ToString("C2") : ""));
                        // The Fentera line keeps only description and total, and prints the total
                        // even when exibeValores is false.
                        listaServicosFentera.Add(servico.descricao + "\t" + servico.total.ToString("C2"));
                        listaServicosBruto.Add(servico.codServico.ToString().PadLeft(6, '0') + "\t" + servico.descricao + "\t" + servico.quantidade + "\t" + (exibeValores ? servico.bruto.ToString("C2") + "\t" + servico.totalBruto.ToString("C2") : ""));
                        // The short gross list shows the service's totalBruto, or nothing after
                        // the tab when values are hidden.
                        listaServicosBruto2.Add(servico.descricao + "\t" + (exibeValores ? servico.totalBruto.ToString("C2") : ""));
                    }
                    listaServicosSemValor.Add(servico.codServico.ToString().PadLeft(6, '0') + "\t" + servico.descricao + "\t" + servico.quantidade);

                    listaServicos2Colunas.Add(servico.descricao + "\t" + servico.quantidade);
                }
                listaTabulacao.Add(new TabServicos("listaServicos", listaServicos));
                listaTabulacao.Add(new TabServicos("listaServicosFentera", listaServicosFentera));
                listaTabulacao.Add(new TabServicos("listaServicosBruto", listaServicosBruto));
                listaTabulacao.Add(new TabServicos("listaServicosBruto2", listaServicosBruto2));
                listaTabulacao.Add(new TabServicos("listaServicosSemValor", listaServicosSemValor));
                // The two-column list of description and quantity is stored under the key
                // "listaServicosSemValor2". GerarOrcamentoWord looks it up by that key.
                listaTabulacao.Add(new TabServicos("listaServicosSemValor2", listaServicos2Colunas));
                return listaTabulacao;
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception("" + e.Message + " - " + e.Source + "");
            }
        }
        /// <summary>
        /// Builds line lists from ServicoAdicionalOrcamento.GetAll for the planilha. A quantity of
        /// 0 is shown as 1 in every column that prints it.
        /// </summary>
        public static List<TabServicosAdicionais> ListaTabulacaoServicosAdicionais(int planilha)
        {
            try
            {
                List<TabServicosAdicionais> listaTabulacao = new List<TabServicosAdicionais>();
                List<string> listaServAdicionais = new List<string>();
                List<string> listaServAdicionais2 = new List<string>();
                List<string> listaServAdicionaisObs = new List<string>();
                List<string> listaServAdicionaisDesc = new List<string>();
                List<string> listaServAdicionaisCompleto = new List<string>();
                List<string> listaServAdicionaisQuant = new List<string>();
                List<string> listaServAdicionaisBruto = new List<string>();
                List<ServicoAdicionalOrcamento> List = ServicoAdicionalOrcamento.GetAll(planilha);
                for (int i = 0; i < List.Count; i++)
                {
                    ServicoAdicionalOrcamento servicoAdicionalOrcamento = List[i];
                    listaServAdicionais.Add(servicoAdicionalOrcamento.nomeServico + "\t" + servicoAdicionalOrcamento.valorServico.ToString("C2") + "\t" + servicoAdicionalOrcamento.observacao);
                    listaServAdicionais2.Add(servicoAdicionalOrcamento.nomeServico + "\t" + servicoAdicionalOrcamento.observacao + "\t" + servicoAdicionalOrcamento.valorServico.ToString("C2"));
                    listaServAdicionaisObs.Add(servicoAdicionalOrcamento.nomeServico + "\t" + servicoAdicionalOrcamento.observacao);
                    listaServAdicionaisDesc.Add(servicoAdicionalOrcamento.nomeServico);
                    // The full line is name, quantity, value "/" quantity and value, with the
                    // quantity after the slash also currency-formatted. For value 90 and quantity
                    // 0, the quantity printed is 1.
                    listaServAdicionaisCompleto.Add(servicoAdicionalOrcamento.nomeServico + "\t" +
                                                            (Convert.ToInt32(Funcoes.Nz(servicoAdicionalOrcamento.quantidade, "0")) == 0 ? 1 : Convert.ToInt32(Funcoes.Nz(servicoAdicionalOrcamento.quantidade, "0"))) + "\t" + servicoAdicionalOrcamento.valorServico.ToString("C2") + "/" + (Convert.ToInt32(Funcoes.Nz(servicoAdicionalOrcamento.quantidade, "0")) == 0 ? 1 : Convert.ToInt32(Funcoes.Nz(servicoAdicionalOrcamento.quantidade, "0"))).ToString("C2") + "\t" + servicoAdicionalOrcamento.valorServico.ToString("C2"));
                    listaServAdicionaisQuant.Add(servicoAdicionalOrcamento.nomeServico + "\t" + (Convert.ToInt32(Funcoes.Nz(servicoAdicionalOrcamento.quantidade, "0")) == 0 ? 1 : Convert.ToInt32(Funcoes.Nz(servicoAdicionalOrcamento.quantidade, "0"))));
                    listaServAdicionaisBruto.Add(servicoAdicionalOrcamento.nomeServico + "\t" + (Convert.ToInt32(Funcoes.Nz(servicoAdicionalOrcamento.quantidade, "0")) == 0 ? 1 : Convert.ToInt32(Funcoes.Nz(servicoAdicionalOrcamento.quantidade, "0"))) + "\t" + servicoAdicionalOrcamento.valorServico.ToString("C2") + "\t" + servicoAdicionalOrcamento.descontoTotal.ToString("C2"));
                }
                // Each list is returned under a fixed key. GerarOrcamentoWord reads
                // listaServBruto, listaServDesc, listaServAd3 and listaServAd2 from this result.
                listaTabulacao.Add(new TabServicosAdicionais("listaServAD", listaServAdicionais));
                listaTabulacao.Add(new TabServicosAdicionais("listaServAd2", listaServAdicionais2));
                listaTabulacao.Add(new TabServicosAdicionais("listaServAd3", listaServAdicionaisObs));
                listaTabulacao.Add(new TabServicosAdicionais("listaServDesc", listaServAdicionaisDesc));
                listaTabulacao.Add(new TabServicosAdicionais("listaServCompleto", listaServAdicionaisCompleto));
                listaTabulacao.Add(new TabServicosAdicionais("listaServQuant", listaServAdicionaisQuant));
                listaTabulacao.Add(new TabServicosAdicionais("listaServBruto", listaServAdicionaisBruto));

                return listaTabulacao;
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception("" + e.Message + " - " + e.Source + "");
            }
        }
        /// <summary>
        /// One row of OrçamentosVeículos as read by ListaTabulacaoVeiculos.
        /// </summary>
        public struct Veiculos
        {
            public string placa, modelo, cor, chassis, ano;
            public decimal valorRastreamento, valorSeguro, valorAssistencia, valorBloqueio, valorLocacao;
        }
        /// <summary>
        /// One row of OrçamentosProdutos. descricaoNF is filled only by BuscaProdutosOrcamento, not
        /// by ListaTabulacaoProdutos.
        /// </summary>
        public struct Produtos
        {
            public int codProduto;
            public decimal quantidade;
            public decimal unitario;
            public decimal total;
            public decimal liquido;
            public decimal totalLiquido;
            public bool cobraLocado;
            public decimal custoGerencial;
            public int planilha;
            public string descricao;
            public bool contaPontos;
            public int quantidadePontos;
            public int quantidadeSugerida;
            public decimal valorInstalacao;
            public decimal valorMensal;
            public int importadoPedido;
            public decimal precoReal;
            public string grupoOrcamento;
            public string descricaoNF;
        }
        /// <summary>
        /// One row of OrçamentoServiços as read by ListaTabulacaoServicos. bruto and totalBruto
        /// feed the gross lists.
        /// </summary>
        public struct Servicos
        {
            public int codServico;
            public int quantidade;
            public decimal unitario;
            public decimal total;
            public bool cobraLocado;
            public decimal planilha;
            public string descricao;
            public bool contaPontos;
            public decimal custo;
            public decimal custoTotal;
            public decimal bruto;
            public decimal totalBruto;
            public string grupoOrcamento;
        }
        /// <summary>
        /// This nested struct is a different type from global::ServicosAdicionais, the type used to
        /// sum orc.servicosAdicionais.
        /// </summary>
        public struct ServicosAdicionais
        {
            public int codServico;
            public decimal valorServico;
            public bool manutencao;
            public string observacao;
            public int quantidade;
            public decimal descontoTotal;
            public string nomeServico;
        }
        /// <summary>
        /// A key paired with a list of tab-separated lines. GerarOrcamentoWord finds the list by
        /// key and passes it to ReplaceTabText.
        /// </summary>
        public class TabVeiculos
        {
            public string key;
            public List<string> item;

            public TabVeiculos(string key, List<string> item)
            {
                this.key = key;
                this.item = item;
            }
        }
        /// <summary>
        /// Same key/list pairing for product lines. The key must match a lookup string exactly.
        /// </summary>
        public class TabProdutos
        {
            public string key;
            public List<string> item;

            public TabProdutos(string key, List<string> item)
            {
                this.key = key;
                this.item = item;
            }
        }
        /// <summary>
        /// Pairs a key with a ready OpenXml table that GerarOrcamentoWord inserts at a placeholder.
        /// </summary>
        public class TabelaProdutos
        {
            public string key;
            public Table table;

            public TabelaProdutos(string key, Table table)
            {
                this.key = key;
                this.table = table;
            }
        }
        /// <summary>
        /// Pairs a key with a service table in the same way TabelaProdutos does for products.
        /// </summary>
        public class TabelaServicos
        {
            public string key;
            public Table table;

            public TabelaServicos(string key, Table table)
            {
                this.key = key;
                this.table = table;
            }
        }
        /// <summary>
        /// Key/list pair for the service line lists from ListaTabulacaoServicos.
        /// </summary>
        public class TabServicos
        {
            public string key;
            public List<string> item;

            public TabServicos(string key, List<string> item)
            {
                this.key = key;
                this.item = item;
            }
        }
        /// <summary>
        /// Key/list pair for the additional-service line lists.
        /// </summary>
        public class TabServicosAdicionais
        {
            public string key;
            public List<string> item;

            public TabServicosAdicionais(string key, List<string> item)
            {
                this.key = key;
                this.item = item;
            }
        }
        /// <summary>
        /// Makes a one-cell row used for group names and subtotals. The text, the bold flag, two
        /// nulls, the fixed 10000 and the width argument are passed to createCell in that order.
        /// </summary>
        private static TableRow CreateRow(string texto, bool negrito, decimal width = 0, decimal heigth = 0)
        {
            TableRow tr = new TableRow() { RsidTableRowMarkRevision = "00062BC5", RsidTableRowAddition = "00D166CD", RsidTableRowProperties = "00062BC5" };

            // The height is cast to uint with no bounds check. The default of 0 is what callers in
            // this file use.
            TableRowHeight trh = new TableRowHeight() { Val = (uint)heigth };
            tr.Append(trh);

            tr.Append(
                createCell(texto, negrito, null, null, 10000, width));

            return tr;
        }
        /// <summary>
        /// Reads products with non-zero quantity for the planilha, joined with Produtos to get
        /// DescriçaoNF. The inner join drops budget rows whose product code has no Produtos row.
        /// </summary>
        private static List<Produtos> BuscaProdutosOrcamento(int planilha)
        {
            try
            {
                var listaModeloProdutos = new List<Produtos>();

                using (SqlConnection connection = new SqlConnection(Funcoes.ConnString(false)))
                {
                    connection.Open();
                    using (SqlCommand command = new SqlCommand("", connection))
                    {
                        // Ordering by the 'OUTROS'-normalised group and then CodInterno keeps each
                        // group's rows contiguous, which the group-change checks in
                        // CriaTabelaProdutos need.
                        command.CommandText = @"SELECT 
	                                            OrçamentosProdutos.CodProduto,
	                                            OrçamentosProdutos.Quantidade,
	                                            OrçamentosProdutos.Unitário,
	                                            OrçamentosProdutos.Total,
	                                            OrçamentosProdutos.Líquido,
	                                            OrçamentosProdutos.TotalLíquido,
	                                            OrçamentosProdutos.CobraLocado,
	                                            OrçamentosProdutos.CustoGerencial,
	                                            OrçamentosProdutos.Planílha,
	                                            OrçamentosProdutos.Descrição,
	                                            OrçamentosProdutos.ContaPontos,
	                                            OrçamentosProdutos.QuantidadePontos,
	                                            OrçamentosProdutos.QtdadeSugerida,
	                                            OrçamentosProdutos.VlrInstalação,
	                                            OrçamentosProdutos.VlrMensal,
	                                            OrçamentosProdutos.ImportadoPedido,
	                                            OrçamentosProdutos.PreçoReal,	
	                                            CASE ISNULL(OrçamentosProdutos.GrupoOrçamento, '') WHEN '' THEN 'OUTROS' ELSE ISNULL(OrçamentosProdutos.GrupoOrçamento,'') END AS GrupoOrcamento,
	                                            Produtos.DescriçaoNF
                                            FROM OrçamentosProdutos 
	                                            INNER JOIN Produtos ON Produtos.CodProduto = OrçamentosProdutos.CodProduto
	                                            WHERE ISNULL(OrçamentosProdutos.Quantidade, 0) <> 0 
                                                AND Planílha = @Planilha
                                            ORDER BY CASE ISNULL(OrçamentosProdutos.GrupoOrçamento,'') WHEN '' THEN 
                                                            'OUTROS'
                                                     ELSE ISNULL(OrçamentosProdutos.GrupoOrçamento, '') END, CodInterno";

                        command.Parameters.Add("@Planilha", System.Data.SqlDbType.Int).Value = planilha;
                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                Produtos produtos = new Produtos();

                                produtos.codProduto = Convert.ToInt32(Funcoes.DbNull(reader, "CodProduto"));
                                produtos.quantidade = Convert.ToDecimal(Funcoes.DbNull(reader, "Quantidade"));
                                produtos.unitario = Convert.ToDecimal(Funcoes.DbNull(reader, "Unitário"));
                                produtos.total = Convert.ToDecimal(Funcoes.DbNull(reader, "Total"));
                                produtos.liquido = Convert.ToDecimal(Funcoes.DbNull(reader, "Líquido"));
                                produtos.totalLiquido = Convert.ToDecimal(Funcoes.DbNull(reader, "TotalLíquido"));
                                produtos.cobraLocado = Convert.ToInt32(Funcoes.DbNull(reader, "CobraLocado")) != 0;
                                produtos.custoGerencial = Convert.ToDecimal(Funcoes.DbNull(reader, "CustoGerencial"));
                                produtos.planilha = Convert.ToInt32(Funcoes.DbNull(reader, "Planílha"));
                                produtos.descricao = Convert.ToString(Funcoes.DbNull(reader, "Descrição"));
                                produtos.contaPontos = Convert.ToInt32(Funcoes.DbNull(reader, "ContaPontos")) != 0;
                                produtos.quantidadePontos = Convert.ToInt32(Funcoes.DbNull(reader, "QuantidadePontos"));
                                produtos.quantidadeSugerida = Convert.ToInt32(Funcoes.DbNull(reader, "QtdadeSugerida"));
                                produtos.valorInstalacao = Convert.ToDecimal(Funcoes.DbNull(reader, "VlrInstalação"));

                                produtos.valorMensal = Convert.ToDecimal(Funcoes.DbNull(reader, "VlrMensal"));
                                produtos.importadoPedido = Convert.ToInt32(Funcoes.DbNull(reader, "ImportadoPedido"));
                                produtos.precoReal = Convert.ToDecimal(Funcoes.DbNull(reader, "PreçoReal"));
                                produtos.grupoOrcamento = Convert.ToString(Funcoes.DbNull(reader, "GrupoOrcamento"));
                                produtos.descricaoNF = Convert.ToString(Funcoes.DbNull(reader, "DescriçaoNF"));

                                listaModeloProdutos.Add(produtos);
                            }
                        }
                    }
                }
                return listaModeloProdutos;
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                // The original exception is logged and replaced by one with only its message, so
                // its type and stack are lost to the caller.
                throw new Exception(e.Message);
            }
        }
        /// <summary>
        /// Hidden values become an empty string. Otherwise the value is formatted as currency with
        /// two decimals in the current culture.
        /// </summary>
        private static string RetornaValorProduto(bool exibeValores, decimal valor)
        {
            if (!exibeValores)
            {
                return string.Empty;
            }

            return valor.ToString("C2");
        }
    }
}
