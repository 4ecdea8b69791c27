/*
 * Builds an A4 PDF of monitoring alarm events with iTextSharp, saves it in the PDF folder and
 * returns its file name. gerarPDF adds a header whose title comes from retornaMonitoramento, then
 * a bold table of column titles from gerarEstrutura, then one table per event whose cells come
 * from gerarLinhaTabela, with the row shade alternating. The MONI type gets three columns and
 * every other value, unknown ones included, gets five. gerarEstrutura and gerarLinhaTabela must
 * therefore branch on the same test, or the cell counts stop matching the widths.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using System;
using System.Collections.Generic;
using System.IO;
using WebApiServiceMobile.Constants;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models;

namespace WebApiServiceMobile.Models.V2
{
    public class EventosMonitoramento
    {
        /// <summary>
        /// Three parallel arrays with one entry per column: titles (later replaced by each row's
        /// cells), relative widths and alignment codes. All three must have the same length.
        /// </summary>
        private struct EstruturaRelatorio
        {
            //Títulos da tabela
            //Tamanhos das colunas
            //Alinhamento das colunas
            public string[] dadosTabela;
            public float[] tamTabela;
            public Int32[] alinhamento;
            public EstruturaRelatorio(string[] dadosTabela, float[] tamTabela, Int32[] alinhamento)
            {
                this.dadosTabela = dadosTabela;
                this.tamTabela = tamTabela;
                this.alinhamento = alinhamento;
            }
        }

        public struct EventoMonitoramento
        {
            public string evento;
            public string aux;
            public string descricao;
            public Int32 empresaSigma;
            public string dataEvento;
            public string observacao;
        }

        /// <summary>
        /// The file name carries the current time to the second, and FileMode.Create overwrites any
        /// file of the same name in that folder.
        /// </summary>
        public static string gerarPDF(List<EventoMonitoramento> listaEventos, int tipoConexao = Aplicacoes.TipoMonitoramento.SIGMA)
        {
            try
            {
                //definição do novo PDF
                string nomeArquivo = $"EventoAlarme{DateTime.Now:ddMMyyyyhhmmss}.pdf";
                string caminhoPDF = Funcoes.RetornaPastaPDF() + nomeArquivo;

                Document doc = new Document(PageSize.A4, 10, 10, 10, 10);
                PdfWriter.GetInstance(doc, new FileStream(caminhoPDF, FileMode.Create));

                // Abrir o arquivo para escrever o conteúdo
                doc.Open();

                // Definição das fontes
                Font fonteTitulo = Relatorio.fonteTitulo;
                Font fonteCabecalhoN = Relatorio.fonteCabecalhoN;
                Font fonteNegrito = Relatorio.fonteNegrito;
                Font fontePadrao = Relatorio.fontePadrao;

                // adicionando cabeçalho
                doc.Add(Relatorio.gerarCabecalho($"Eventos Alarmes do {retornaMonitoramento(tipoConexao)}", fonteTitulo, fonteCabecalhoN));

                // Verifica se é monitoração MONI e carrega o array de dados de acordo
                // Obter os detalhes da estrutura da tabela
                EstruturaRelatorio estruturaTabela = gerarEstrutura(tipoConexao);

                // adicionando o titulo das colunas
                doc.Add(Relatorio.gerarTabela(estruturaTabela.dadosTabela, estruturaTabela.tamTabela, estruturaTabela.alinhamento, 1, 5, 12, 2, fonteNegrito));

                // adicionando os eventos
                Int32 corPadrao = 255;
                // An empty list still yields a PDF that holds only the header and the column
                // titles.
                foreach (EventoMonitoramento item in listaEventos)
                {
                    // Only the cell texts change for each row; the widths and alignments stay the
                    // ones gerarEstrutura chose for the same type.
                    estruturaTabela.dadosTabela = gerarLinhaTabela(tipoConexao, item);

                    doc.Add(Relatorio.gerarTabela(estruturaTabela.dadosTabela, estruturaTabela.tamTabela, estruturaTabela.alinhamento, 1, 5, 3, 0, fontePadrao, corPadrao, corPadrao, corPadrao));
                    // Flips the shade after each row, so rows 1, 3 and 5 get 255 and rows 2 and 4
                    // get 230.
                    corPadrao = corPadrao == 255 ? 230 : 255;
                }

                //Fecha o documento
                doc.Close();
                // Only the file name is returned, not the full path built from
                // Funcoes.RetornaPastaPDF.
                return nomeArquivo;
            }
            catch (Exception ex)
            {
                // Logs under this method's and class's names, then throws a plain Exception that
                // carries only the message.
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// SIGMA and SIGMA_CLOUD both give "Sigma". Any other value gives an empty string, so the
        /// title then ends in "do ".
        /// </summary>
        private static string retornaMonitoramento(Int32 tipoConexao)
        {
            switch (tipoConexao)
            {
                case Aplicacoes.TipoMonitoramento.SIGMA:
                    return "Sigma";
                case Aplicacoes.TipoMonitoramento.MONI:
                    return "Moni";
                case Aplicacoes.TipoMonitoramento.SIGMA_CLOUD:
                    return "Sigma";
                case Aplicacoes.TipoMonitoramento.REMOTY:
                    return "Remoty";
                default:
                    return string.Empty;
            }
        }


        /// <summary>
        /// The last three characters of dataEvento are dropped, so a time written as hh:mm:ss shows
        /// as hh:mm. A value shorter than three characters makes Substring throw, and gerarPDF logs
        /// and rethrows that error. MONI rows leave out the company and aux cells.
        /// </summary>
        private static string[] gerarLinhaTabela(Int32 tipoMonitoramento, EventoMonitoramento item)
        {
            if(tipoMonitoramento.Equals(Aplicacoes.TipoMonitoramento.MONI)) // Moni
            {
                return new string[] { item.evento, item.dataEvento.Substring(0, item.dataEvento.Length - 3), item.descricao };
            }
            return new string[] { item.evento, Funcoes.PadLeft(item.empresaSigma, 6), item.aux, item.dataEvento.Substring(0, item.dataEvento.Length - 3), item.descricao };
        }

        /// <summary>
        /// In both layouts the widths add up to 100 (10+20+70 and 8+8+6+15+63). Only the last
        /// column, Descrição, has alignment 0; the others use 1.
        /// </summary>
        private static EstruturaRelatorio gerarEstrutura(Int32 tipoMonitoramento)
        {
            if (tipoMonitoramento.Equals(Aplicacoes.TipoMonitoramento.MONI)) // Moni
            {
                return new EstruturaRelatorio(new string[] { "Evento", "Data/Hora", "Descrição" }, new float[] { 10f, 20f, 70f }, new Int32[] { 1, 1, 0 });
            }
            return new EstruturaRelatorio(new string[] { "Evento", "Empresa", "AUX", "Data/Hora", "Descrição" }, new float[] { 8f, 8f, 6f, 15f, 63f }, new Int32[] { 1, 1, 1, 1, 0 });
        }
    }
}
