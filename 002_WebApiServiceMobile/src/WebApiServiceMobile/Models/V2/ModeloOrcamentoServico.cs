/*
 * Builds Word tables of a budget's services and returns each one paired with a fixed key.
 * criarTabelaServicos loads the services of one planilha and fills two tables in a single pass,
 * choosing for each service between a priced row and a fixed "Locado" row.
 * criarTabelasServicosAdicionais resets two per-thread static tables, then has the private row
 * builders append one row per additional service to each. The builders write straight into those
 * fields, so they rely on that reset having run. Every cell is made by WorkingWord.createCell with
 * a constant width.
 */
using DocumentFormat.OpenXml.Wordprocessing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WebApiServiceMobile.Models.V2
{
    class ModeloOrcamentoServico
    {
        public Table table { get; internal set;}
        public string key { get; internal set; }

        public ModeloOrcamentoServico(string key, Table table)
        {
            this.key = key;
            this.table = table;
        }

        /// <summary>
        /// Builds two tables from the same services: "listaServicos" with code, description,
        /// quantity and, when exibeValores is set, unit price and total; and
        /// "listaServicosFentera" with only description and total. Both tables always get one row
        /// per service.
        /// </summary>
        public static List<ModeloOrcamentoServico> criarTabelaServicos(int planilha, char modalidade, bool exibeValores)
        {
            try
            {
                var listaReturn = new List<ModeloOrcamentoServico>();

                var lista = new Table();
                var listaFentera = new Table();
                var listaServico = ServicoOrcamento.buscarServicosOrcamento(planilha);

                for (int i = 0; i < listaServico.Count; i++)
                {
                    var servico = listaServico[i];

                    // A service gets the priced layout when the modality is 'V' or its cobraLocado
                    // flag is true. Any other service gets the default row from
                    // retornaLinhaSevicoPadrao.
                    if (modalidade == 'V' || servico.cobraLocado)
                    {
                        var linha = new TableRow() { RsidTableRowMarkRevision = "00062BC5", RsidTableRowAddition = "00D166CD", RsidTableRowProperties = "00062BC5" };
                        linha.Append(WorkingWord.createCell(servico.codServico.ToString(), false, null, null, 1000));
                        linha.Append(WorkingWord.createCell(servico.descricao, false, null, null, 6000));
                        linha.Append(WorkingWord.createCell(servico.quantidade.ToString(), false, null, null, 1000));

                        // Without exibeValores, this row in listaServicos has only three cells,
                        // while the listaServicosFentera row below still shows the total.
                        if (exibeValores)
                        {
                            linha.Append(WorkingWord.createCell(servico.unitario.ToString("C2"), false, null, null, 2000));
                            linha.Append(WorkingWord.createCell((servico.total).ToString("C2"), false, null, null, 2000));
                        }

                        lista.Append(linha);

                        // The second table gets a two-cell row: the description at width 8000,
                        // which equals code, description and quantity combined (1000 + 6000 +
                        // 1000), then the total at 2000.
                        var linhaFentera = new TableRow() { RsidTableRowMarkRevision = "00062BC5", RsidTableRowAddition = "00D166CD", RsidTableRowProperties = "00062BC5" };
                        linhaFentera.Append(WorkingWord.createCell(servico.descricao, false, null, null, 8000));
                        linhaFentera.Append(WorkingWord.createCell((servico.total).ToString("C2"), false, null, null, 2000));
                        listaFentera.Append(linhaFentera);
                    }
                    else
                    {
                        // Each table gets its own row from a separate call, because one TableRow
                        // cannot be appended to two parents. Both tables receive the same
                        // five-cell default layout here.
                        listaFentera.Append(retornaLinhaSevicoPadrao(servico));
                        lista.Append(retornaLinhaSevicoPadrao(servico));
                    }
                }

                listaReturn.Add(new ModeloOrcamentoServico("listaServicos", lista));
                listaReturn.Add(new ModeloOrcamentoServico("listaServicosFentera", listaFentera));

                return listaReturn;
            }
            catch (Exception e)
            {
                // Any failure reaches the caller as a plain Exception whose message is the
                // original message and source joined by " - ".
                throw new Exception(e.Message + " - " + e.Source);
            }
        }

        /// <summary>
        /// The row for an unpriced service pads the code to six digits, so 42 becomes "000042". It
        /// puts "Locado" and three spaces in the two 2000-wide columns that priced rows use for
        /// unit price and total.
        /// </summary>
        private static TableRow retornaLinhaSevicoPadrao(ServicoOrcamento servico)
        {
            var linha = new TableRow() { RsidTableRowMarkRevision = "00062BC5", RsidTableRowAddition = "00D166CD", RsidTableRowProperties = "00062BC5" };
            linha.Append(WorkingWord.createCell(servico.codServico.ToString().PadLeft(6, '0'), false, null, null, 1000));
            linha.Append(WorkingWord.createCell(servico.descricao, false, null, null, 6000));
            linha.Append(WorkingWord.createCell(servico.quantidade.ToString(), false, null, null, 1000));
            linha.Append(WorkingWord.createCell("Locado", false, null, null, 2000));
            linha.Append(WorkingWord.createCell("   ", false, null, null, 2000));
            return linha;
        }
    }

    class ModeloOrcamentoServicoAdicional
    {
        public string key { get; internal set; }
        public Table table { get; internal set; }
        /// <summary>
        /// Static tables are kept per thread, so overlapping calls on different threads each write
        /// rows into their own tables.
        /// </summary>
        [ThreadStatic]
        static Table listaServCompleto = new Table();
        [ThreadStatic]
        static Table listaServAD = new Table();
        private ModeloOrcamentoServicoAdicional(string key, Table table)
        {
            this.key = key;
            this.table = table;
        }

        /// <summary>
        /// A [ThreadStatic] initializer runs only on the first thread that touches the type, so on
        /// other threads these fields start null. The reset below must therefore come before any
        /// row builder appends to them.
        /// </summary>
        public static List<ModeloOrcamentoServicoAdicional> criarTabelasServicosAdicionais(int planilha) 
        {
            // Resets this thread's tables so rows from an earlier call do not carry over.
            listaServCompleto = new Table();
            listaServAD = new Table();

            var ListaServicoAD = ServicoAdicionalOrcamento.GetAll(planilha);

            ListaServicoAD.ForEach(delegate (ServicoAdicionalOrcamento servicoAdicional) {
                criarTabelaServicoCompleto(servicoAdicional);
                criarTabelaSerAD(servicoAdicional);
            });

            // The returned objects hold the very tables stored in the thread-static fields. A
            // later call on this thread assigns new tables rather than clearing these, so earlier
            // results keep their rows.
            return new List<ModeloOrcamentoServicoAdicional>
            {
                new ModeloOrcamentoServicoAdicional("listaServCompleto",listaServCompleto),
                new ModeloOrcamentoServicoAdicional("listaServAD", listaServAD),
            };
        }

        private static void criarTabelaSerAD(ServicoAdicionalOrcamento servicoAdicional) 
        {
            var linha = new TableRow() { RsidTableRowMarkRevision = "00062BC5", RsidTableRowAddition = "00D166CD", RsidTableRowProperties = "00062BC5" };
            linha.Append(WorkingWord.createCell(servicoAdicional.nomeServico.ToString(), false, null, null, 6000));
            linha.Append(WorkingWord.createCell(servicoAdicional.valorServico.ToString("C2"), false, null, null, 1000));
            linha.Append(WorkingWord.createCell(servicoAdicional.observacao, false, null, null, 1000));
            listaServAD.Append(linha);
        }

        private static void criarTabelaServicoCompleto(ServicoAdicionalOrcamento servicoAdicional) 
        {
            var linha = new TableRow() { RsidTableRowMarkRevision = "00062BC5", RsidTableRowAddition = "00D166CD", RsidTableRowProperties = "00062BC5" };
            linha.Append(WorkingWord.createCell(servicoAdicional.nomeServico.ToString(), false, null, null, 6000));
            linha.Append(WorkingWord.createCell(validaQuantidade(servicoAdicional.quantidade).ToString(), false, null, null, 1000));
            // Unit price is valorServico divided by the quantity, with zero read as one. A
            // valorServico of 300 with quantidade 3 gives 100, and quantidade 0 gives 300 instead
            // of dividing by zero.
            linha.Append(WorkingWord.createCell($"{(servicoAdicional.valorServico / validaQuantidade(servicoAdicional.quantidade)).ToString("C2")}", false, null, null, 2000));            
            linha.Append(WorkingWord.createCell(servicoAdicional.valorServico.ToString("C2"), false, null, null, 1000));
            listaServCompleto.Append(linha);
        }

        private static int validaQuantidade(int quantidade) 
        {
            return quantidade.Equals(0) ? 1 : quantidade;
        }
    }
}
