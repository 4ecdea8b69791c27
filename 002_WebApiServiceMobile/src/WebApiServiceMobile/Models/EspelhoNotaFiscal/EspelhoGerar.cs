/*
 * Builds an A4 PDF mirror of one service invoice. It loads the invoice's data once through
 * EspelhoNotaDados, then writes a title and one full-width labelled cell per field into a file in
 * the mirror PDF folder. It returns only the file name; the file is already on disk by then, so
 * the caller reads it back by joining that name to Funcoes.RetornaPastaEspelhoPdf.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using System;
using System.IO;

namespace WebApiServiceMobile.Models.EspelhoNotaFiscal
{
    /// <summary>
    /// Mirror (espelho) of an NFS-e as a PDF. The company's DevExpress layout cannot be rendered here
    /// (DevExpress is a commercial renderer that is not rebuilt), so the mirror's data is printed in a
    /// plain fixed layout, under the name and in the folder the controller serves it from.
    /// </summary>
    public static class EspelhoGerar
    {
        public static string CriarLayoutDevExpress(int codEmpresa, int codUnidade, int numeroRPS, string serieRps, bool producao)
        {
            // Example: company 3, RPS 150 and series "A" give "Espelho_3_150_A.pdf". The unit has
            // no part in the name, and FileMode.Create below overwrites an earlier mirror of the
            // same RPS.
            string nomeArquivo = $"Espelho_{codEmpresa}_{numeroRPS}_{serieRps}.pdf";
            EspelhoNotaDados nota = EspelhoNotaDados.ListarEspelhoNotaDados(codEmpresa, codUnidade, numeroRPS, serieRps, producao, new EspelhoConfiguracaoEmpresa());

            // Labels print at 6 points and values at 8 points bold, so each cell reads as a small
            // caption above its value.
            Font rotulo = new Font(Font.HELVETICA, 6);
            Font valor = new Font(Font.HELVETICA, 8, Font.BOLD);
            Document doc = new Document(PageSize.A4, 25, 25, 25, 25);
            using (FileStream fs = new FileStream(Path.Combine(Funcoes.RetornaPastaEspelhoPdf(), nomeArquivo), FileMode.Create))
            {
                // The writer must be bound to the document before Open, since Open starts emitting
                // PDF into the stream.
                PdfWriter.GetInstance(doc, fs);
                doc.Open();
                doc.Add(new Paragraph("ESPELHO DA NOTA FISCAL DE SERVIÇOS ELETRÔNICA", new Font(Font.HELVETICA, 12, Font.BOLD)) { Alignment = Element.ALIGN_CENTER, SpacingAfter = 8 });

                // The table has two columns, but every cell spans both (Colspan = 2 below), so
                // each field fills one full-width row.
                PdfPTable tabela = new PdfPTable(2) { WidthPercentage = 100 };
                // Each row pairs a label with a value that is already formatted. PercentualISS is
                // multiplied by 100, so a stored 0.05 prints as 5.00 (with the current culture's
                // separators) followed by %. Money uses the culture's currency format.
                string[,] campos =
                {
                    { "NÚMERO DA NFS-e / RPS", (nota.NumeroNFSe ?? "") + " / " + nota.NumeroRPS + " - " + nota.SerieRPS },
                    { "DATA DE EMISSÃO / CÓDIGO DE VERIFICAÇÃO", nota.DataEmissao.ToString("dd/MM/yyyy") + " / " + nota.CodigoVerificacao },
                    { "PRESTADOR", nota.EmpresaRazaoSocial + " - CNPJ " + nota.EmpresaCNPJ + " - IM " + nota.EmpresaInscricaoMunicipal },
                    { "ENDEREÇO DO PRESTADOR", nota.EmpresaEndereco + " - " + nota.EmpresaBairro + " - " + nota.EmpresaCidade + "/" + nota.EmpresaEstado + " - CEP " + nota.EmpresaCEP },
                    { "TOMADOR", nota.ClienteRazao + " - CNPJ/CPF " + nota.NotaCGCCPF + " - IM " + nota.NotaInscricaoMunicipal },
                    { "ENDEREÇO DO TOMADOR", nota.NotaEndereco + ", " + nota.NotaEnderecoNumero + " - " + nota.NotaBairro + " - " + nota.NotaCidade + "/" + nota.NotaEstado + " - CEP " + nota.NotaCEP },
                    { "DISCRIMINAÇÃO DOS SERVIÇOS", nota.DiscriminacaoServicos },
                    { "ITEM DA LISTA DE SERVIÇOS", nota.ItemListaServico + " " + nota.ItemListaServicoDescricao },
                    { "VALOR TOTAL DA NOTA", nota.ValorTotalNota.ToString("C2") },
                    { "BASE DE CÁLCULO / ALÍQUOTA / VALOR DO ISS", nota.ValorBaseISS.ToString("C2") + " / " + (nota.PercentualISS * 100).ToString("N2") + "% / " + nota.ValorISS.ToString("C2") },
                    { "PIS / COFINS / CSLL / INSS / IR", string.Join(" / ", nota.ValorPIS.ToString("C2"), nota.ValorCOFINS.ToString("C2"), nota.ValorCSLL.ToString("C2"), nota.ValorINSS.ToString("C2"), nota.ValorIRPF.ToString("C2")) },
                    { "VALOR LÍQUIDO", nota.ValorTotalLiquido.ToString("C2") },
                    { "VENCIMENTO", nota.VencimentoNota },
                    { "OUTRAS INFORMAÇÕES", nota.MensagemTransparenciaFiscal }
                };
                for (int i = 0; i < campos.GetLength(0); i++)
                {
                    Phrase conteudo = new Phrase(campos[i, 0] + "\n", rotulo);
                    // Only the fields passed through unchanged can be null here; ?? turns them
                    // into an empty value instead of handing null to Chunk.
                    conteudo.Add(new Chunk(campos[i, 1] ?? "", valor));
                    tabela.AddCell(new PdfPCell(conteudo) { Colspan = 2, PaddingBottom = 4 });
                }
                doc.Add(tabela);
                // Close finishes the PDF inside the using block; it has to run before the
                // FileStream is disposed, or the file is left without its closing structures.
                doc.Close();
            }
            return nomeArquivo;
        }
    }
}
