/*
 * Builds iTextSharp layout pieces for PDF reports: shared fonts, border flag constants, single
 * cells, header blocks and tables whose cells are filled from a string array. Every table builder
 * follows the same steps. It creates a PdfPTable, sets its relative column widths, then adds one
 * cell per text through a gerarCelula overload. Cells fill rows left to right, so the column count
 * decides where a new row starts. The Font fields are static instances, so a change made to one of
 * them shows in every table that uses it.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using System;

public class Relatorio : GeradorRelatoriosDLL.Relatorio
{
    /// <summary>
    /// Shared fonts are created once for the process: regular and bold at size 9, bold at 7 for
    /// header text, and bold at 16 for titles, all black.
    /// </summary>
    public static Font fontePadrao = FontFactory.GetFont("Arial", 9, Font.NORMAL, BaseColor.BLACK);
    public static Font fonteNegrito = FontFactory.GetFont("Arial", 9, Font.BOLD, BaseColor.BLACK);
    public static Font fonteCabecalhoN = FontFactory.GetFont("Arial", 7, Font.BOLD, BaseColor.BLACK);
    public static Font fonteTitulo = FontFactory.GetFont("Arial", 16, Font.BOLD, BaseColor.BLACK);
    /// <summary>
    /// These values follow iTextSharp's Rectangle border flags (top 1, bottom 2, left 4, right 8)
    /// and can be added together. borderBOX is 1+2+4+8=15, which draws all four sides, and
    /// no_BORDER is 0.
    /// </summary>
    public const int borderBotton = 2;
    public const int borderBOX = 15;
    public const int borderLEFT = 4;
    public const int no_BORDER = 0;
    public const int borderRIGHT = 8;
    public const int borderTOP = 1;

    /// <summary>
    /// Returns an empty paragraph whose only effect is SpacingAfter points of blank space, so
    /// adding it pushes the next element down.
    /// </summary>
    public static Paragraph espacoVertical(int SpacingAfter)
    {
        Paragraph p = new Paragraph();
        p.SpacingAfter = SpacingAfter;
        return p;
    }

    /// <summary>
    /// Builds a text cell whose phrase uses the given font. Horizontal alignment uses iTextSharp
    /// Element values (0 left, 1 center, 2 right), borda is a sum of the border flags above, and
    /// both paddings are in points. The other gerarCelula overloads repeat these steps and add one
    /// extra setting.
    /// </summary>
    public static PdfPCell gerarCelula(string texto, int h_alinhamento, int v_alinhamento, int paddingInf, int paddingSup, int borda, Font fontePadrao)
    {
        PdfPCell ret = new PdfPCell(new Phrase(texto, fontePadrao));
        ret.HorizontalAlignment = h_alinhamento;
        ret.Border = borda;
        ret.VerticalAlignment = v_alinhamento;
        ret.PaddingBottom = paddingInf;
        ret.PaddingTop = paddingSup;

        return ret;
    }

    /// <summary>
    /// Same cell with Colspan set, so it fills columnSpan column slots. For example, columnSpan 3
    /// in a 4-column table leaves one slot free in that row.
    /// </summary>
    public static PdfPCell gerarCelula(string texto, int h_alinhamento, int v_alinhamento, int paddingInf, int paddingSup, int borda, Font fontePadrao, int columnSpan)
    {
        PdfPCell ret = new PdfPCell(new Phrase(texto, fontePadrao));
        ret.HorizontalAlignment = h_alinhamento;
        ret.Border = borda;
        ret.VerticalAlignment = v_alinhamento;
        ret.PaddingBottom = paddingInf;
        ret.PaddingTop = paddingSup;
        ret.Colspan = columnSpan;

        return ret;
    }

    /// <summary>
    /// Same cell with a background built from three RGB components in 0–255. For example, 220, 220,
    /// 220 gives a light gray.
    /// </summary>
    public static PdfPCell gerarCelula(string texto, int h_alinhamento, int v_alinhamento, int paddingInf, int paddingSup, int borda, Font fontePadrao, int cora, int corb, int corc)
    {
        PdfPCell ret = new PdfPCell(new Phrase(texto, fontePadrao));
        ret.HorizontalAlignment = h_alinhamento;
        ret.Border = borda;
        ret.VerticalAlignment = v_alinhamento;
        ret.PaddingBottom = paddingInf;
        ret.PaddingTop = paddingSup;
        ret.BackgroundColor = new BaseColor(cora, corb, corc);

        return ret;
    }
    
    /// <summary>
    /// Builds the report header. An inner three-column table holds the emission date on the left,
    /// the title in the center and the emission time on the right. That table is wrapped in the
    /// single cell of a full-width outer table.
    /// </summary>
    public static PdfPTable gerarCabecalho(string titulo, Font fonteDoTitulo, Font fonteEmissao)
    {
        PdfPTable tabelaPrincipal = new PdfPTable(1);
        tabelaPrincipal.WidthPercentage = 100;
        // One relative width for the single column; SetWidths needs exactly one entry per column.
        tabelaPrincipal.SetWidths(new float[] { 1 });

        // Tamanho das colunas da segunda tabela(dentro da tabela que terá a borda).
        float[] tamanhoColunas;
        // Guarda o tamanho de cada coluna na tabela.
        tamanhoColunas = new float[] { 1f, 2f, 1f };
        // Tabela que terá o necessário para mandar dentro da tabela que terá a borda.
        PdfPTable tabelaTitulo = new PdfPTable(3);
        tabelaTitulo.WidthPercentage = 100;
        // Relative widths 1:2:1 over the full width give the title column half the width and each
        // side column a quarter.
        tabelaTitulo.SetWidths(tamanhoColunas);

        int aligVERTICAL = 0x00;//0

        // The date is written as dd/MM/yyyy and the time as 24-hour HH:mm. Each of the three cells
        // has 8 points of bottom padding and border 0x01, a top line.
        tabelaTitulo.AddCell(gerarCelula("Data de Emissão: " + string.Format("{0:dd/MM/yyyy}", DateTime.Now), 0, aligVERTICAL, 8, 0, 0x01, fonteEmissao));
        tabelaTitulo.AddCell(gerarCelula(titulo, 1, aligVERTICAL, 8, 0, 0x01, fonteDoTitulo));
        tabelaTitulo.AddCell(gerarCelula("Hora de Emissão: " + string.Format("{0:HH:mm}", DateTime.Now), 2, aligVERTICAL, 8, 0, 0x01, fonteEmissao));

        // Nesting the inner table in a cell lets the outer cell draw its own top border across the
        // whole header width.
        PdfPCell cell = new PdfPCell();
        cell.AddElement(tabelaTitulo);
        cell.Border = Relatorio.borderTOP;

        tabelaPrincipal.AddCell(cell);
        return tabelaPrincipal;
    }

    /// <summary>
    /// Builds a full-width, one-cell table that holds centered text with only a bottom border (flag
    /// 2).
    /// </summary>
    public static PdfPTable gerarComplementoCabecalho(string texto, Font fonte)
    {
        PdfPTable tabelaPrincipal = new PdfPTable(1);
        tabelaPrincipal.WidthPercentage = 100;
        tabelaPrincipal.SetWidths(new float[] { 1 });

        //Tabela que terá o necessário para mandar dentro da tabela que terá a borda.
        PdfPCell cell = new PdfPCell(new Phrase(texto, fonte));
        cell.PaddingBottom = 10;
        cell.HorizontalAlignment = Element.ALIGN_CENTER;
        cell.PaddingBottom = 3;
        cell.Border = 2;

        tabelaPrincipal.AddCell(cell);
        return tabelaPrincipal;
    }

    /// <summary>
    /// Builds a one-row table: titulos.Length columns, one cell per text in order, per-column
    /// horizontal alignment from arrH_alinhamento and the same RGB background on every cell.
    /// tamanhoColunas needs one entry per text and arrH_alinhamento at least as many, or the call
    /// fails.
    /// </summary>
    public static PdfPTable gerarTabela(string[] titulos, float[] tamanhoColunas, int[] arrH_alinhamento, int v_alinhamento, int paddingInf, int paddingSup, int borda, Font fonte, int cora, int corb, int corc)
    {
        PdfPTable tabela = new PdfPTable(titulos.Length);
        tabela.WidthPercentage = 100;
        tabela.SetWidths(tamanhoColunas);

        for (int i = 0; i < titulos.Length; i++)
        {
            string texto = titulos[i];
            tabela.AddCell(gerarCelula(texto, arrH_alinhamento[i], v_alinhamento, paddingInf, paddingSup, borda, fonte, cora, corb, corc));
        }

        return tabela;
    }

    /// <summary>
    /// Same one-row table, with a single horizontal alignment for every cell.
    /// </summary>
    public static PdfPTable gerarTabela(string[] titulos, float[] tamanhoColunas, int h_alinhamento, int v_alinhamento, int paddingInf, int paddingSup, int borda, Font fonte, int cora, int corb, int corc)
    {
        PdfPTable tabela = new PdfPTable(titulos.Length);
        tabela.WidthPercentage = 100;
        tabela.SetWidths(tamanhoColunas);

        for (int i = 0; i < titulos.Length; i++)
        {
            string texto = titulos[i];
            tabela.AddCell(gerarCelula(texto, h_alinhamento, v_alinhamento, paddingInf, paddingSup, borda, fonte, cora, corb, corc));
        }

        return tabela;
    }

    /// <summary>
    /// Same one-row table without a background color. The capital G makes this a separate method
    /// name from the gerarTabela overloads.
    /// </summary>
    public static PdfPTable GerarTabela(string[] titulos, float[] tamanhoColunas, int h_alinhamento, int v_alinhamento, int paddingInf, int paddingSup, int borda, Font fonte)
    {
        PdfPTable tabela = new PdfPTable(titulos.Length);
        tabela.WidthPercentage = 100;
        tabela.SetWidths(tamanhoColunas);

        for (int i = 0; i < titulos.Length; i++)
        {
            string texto = titulos[i];
            tabela.AddCell(gerarCelula(texto, h_alinhamento, v_alinhamento, paddingInf, paddingSup, borda, fonte));
        }

        return tabela;
    }

    /// <summary>
    /// Takes one font per cell from fonte[i], so fonte must be at least as long as titulos. For
    /// example, a bold first column can be followed by regular ones.
    /// </summary>
    public static PdfPTable gerarTabela(string[] titulos, float[] tamanhoColunas, int h_alinhamento, int v_alinhamento, int paddingInf, int paddingSup, int borda, Font[] fonte, int cora, int corb, int corc)
    {
        PdfPTable tabela = new PdfPTable(titulos.Length);
        tabela.WidthPercentage = 100;
        tabela.SetWidths(tamanhoColunas);

        for (int i = 0; i < titulos.Length; i++)
        {
            string texto = titulos[i];
            tabela.AddCell(gerarCelula(texto, h_alinhamento, v_alinhamento, paddingInf, paddingSup, borda, fonte[i], cora, corb, corc));
        }

        return tabela;
    }

    /// <summary>
    /// Per-cell alignment, one shared font and no background.
    /// </summary>
    public static PdfPTable gerarTabela(string[] titulos, float[] tamanhoColunas, int[] arrH_alinhamento, int v_alinhamento, int paddingInf, int paddingSup, int borda, Font fonte)
    {
        PdfPTable tabela = new PdfPTable(titulos.Length);
        tabela.WidthPercentage = 100;
        tabela.SetWidths(tamanhoColunas);

        for (int i = 0; i < titulos.Length; i++)
        {
            string texto = titulos[i];
            tabela.AddCell(gerarCelula(texto, arrH_alinhamento[i], v_alinhamento, paddingInf, paddingSup, borda, fonte));
        }

        return tabela;
    }

    /// <summary>
    /// Per-cell alignment and per-cell font, with no background.
    /// </summary>
    public static PdfPTable gerarTabela(string[] titulos, float[] tamanhoColunas, int[] arrH_alinhamento, int v_alinhamento, int paddingInf, int paddingSup, int borda, Font[] fonte)
    {
        PdfPTable tabela = new PdfPTable(titulos.Length);
        tabela.WidthPercentage = 100;
        tabela.SetWidths(tamanhoColunas);

        for (int i = 0; i < titulos.Length; i++)
        {
            string texto = titulos[i];
            tabela.AddCell(gerarCelula(texto, arrH_alinhamento[i], v_alinhamento, paddingInf, paddingSup, borda, fonte[i]));
        }

        return tabela;
    }

    /// <summary>
    /// One alignment for every cell, a font per cell and no background.
    /// </summary>
    public static PdfPTable gerarTabela(string[] titulos, float[] tamanhoColunas, int h_alinhamento, int v_alinhamento, int paddingInf, int paddingSup, int borda, Font[] fonte)
    {
        PdfPTable tabela = new PdfPTable(titulos.Length);
        tabela.WidthPercentage = 100;
        tabela.SetWidths(tamanhoColunas);

        for (int i = 0; i < titulos.Length; i++)
        {
            string texto = titulos[i];
            tabela.AddCell(gerarCelula(texto, h_alinhamento, v_alinhamento, paddingInf, paddingSup, borda, fonte[i]));
        }

        return tabela;
    }

    /// <summary>
    /// The table gets a fixed width of tamanhoTabela points (LockedWidth) instead of a percentage,
    /// and is centered (HorizontalAlignment 1). The relative widths are spread over that fixed
    /// width: 400 points with widths {1,3} gives columns of 100 and 300.
    /// </summary>
    public static PdfPTable gerarTabela(string[] titulos, float[] tamanhoColunas, int[] arrH_alinhamento, int v_alinhamento, int paddingInf, int paddingSup, int borda, Font fonte, int tamanhoTabela)
    {
        PdfPTable tabela = new PdfPTable(titulos.Length);
        tabela.HorizontalAlignment = 1;
        tabela.LockedWidth = true;
        tabela.TotalWidth = tamanhoTabela;
        tabela.SetWidths(tamanhoColunas);

        for (int i = 0; i < titulos.Length; i++)
        {
            string texto = titulos[i];
            tabela.AddCell(gerarCelula(texto, arrH_alinhamento[i], v_alinhamento, paddingInf, paddingSup, borda, fonte));
        }

        return tabela;
    }

    /// <summary>
    /// Fixed-width, centered table whose cells share one gray level. cor is used for red, green and
    /// blue alike, so 0 is black and 255 is white.
    /// </summary>
    public static PdfPTable gerarTabela(string[] titulos, float[] tamanhoColunas, int[] arrH_alinhamento, int v_alinhamento, int paddingInf, int paddingSup, int borda, Font fonte, int tamanhoTabela, int cor)
    {
        PdfPTable tabela = new PdfPTable(titulos.Length);
        tabela.HorizontalAlignment = 1;
        tabela.LockedWidth = true;
        tabela.TotalWidth = tamanhoTabela;
        tabela.SetWidths(tamanhoColunas);

        for (int i = 0; i < titulos.Length; i++)
        {
            string texto = titulos[i];
            tabela.AddCell(gerarCelula(texto, arrH_alinhamento[i], v_alinhamento, paddingInf, paddingSup, borda, fonte, cor, cor, cor));
        }

        return tabela;
    }

    /// <summary>
    /// Creates an empty table with the given column count, width percentage, alignment and relative
    /// widths, and adds no cells.
    /// </summary>
    public static PdfPTable criaTabela(int numColunas, int widthPercentage, int horizontalAlignment, float[] tamanhoColunas)
    {
        PdfPTable tabela = new PdfPTable(numColunas);
        tabela.WidthPercentage = widthPercentage;
        tabela.HorizontalAlignment = horizontalAlignment;
        tabela.SetWidths(tamanhoColunas);

        return tabela;
    }

    /// <summary>
    /// Creates an empty cell with zero left and right padding, so content added to it later sits
    /// flush against the cell edges.
    /// </summary>
    public static PdfPCell criaCelula(int h_alinhamento, int v_alinhamento, int paddingInf, int paddingSup, int borda)
    {
        PdfPCell ret = new PdfPCell();
        ret.HorizontalAlignment = h_alinhamento;
        ret.Border = borda;
        ret.VerticalAlignment = v_alinhamento;
        ret.PaddingBottom = paddingInf;
        ret.PaddingTop = paddingSup;
        ret.PaddingLeft = 0;
        ret.PaddingRight = 0;

        return ret;
    }

    /// <summary>
    /// Unlike gerarTabela, the column count is passed separately, so the texts wrap into rows of
    /// numColunas cells. For example, 6 texts with numColunas 3 give two rows of three.
    /// tamanhoColunas needs numColunas entries, while the per-cell arrays are indexed by text and
    /// need titulos.Length entries.
    /// </summary>
    public static PdfPTable gerarTabelaColunas(string[] titulos, int numColunas, float[] tamanhoColunas, int[] arrH_alinhamento, int v_alinhamento, int paddingInf, int paddingSup, int borda, Font fonte)
    {
        PdfPTable tabela = new PdfPTable(numColunas);
        tabela.HorizontalAlignment = 1;
        tabela.WidthPercentage = 100;
        tabela.SetWidths(tamanhoColunas);

        for (int i = 0; i < titulos.Length; i++)
        {
            string texto = titulos[i];
            tabela.AddCell(gerarCelula(texto, arrH_alinhamento[i], v_alinhamento, paddingInf, paddingSup, borda, fonte));
        }

        return tabela;
    }

    /// <summary>
    /// Per-cell border and font with one shared alignment. The capital G makes this a distinct
    /// method name.
    /// </summary>
    public static PdfPTable GerarTabelaColunas(string[] titulos, int numColunas, float[] tamanhoColunas, int h_alinhamento, int v_alinhamento, int paddingInf, int paddingSup, int[] borda, Font[] fonte)
    {
        PdfPTable tabela = new PdfPTable(numColunas);
        tabela.HorizontalAlignment = 1;
        tabela.WidthPercentage = 100;
        tabela.SetWidths(tamanhoColunas);

        for (int i = 0; i < titulos.Length; i++)
        {
            string texto = titulos[i];
            tabela.AddCell(gerarCelula(texto, h_alinhamento, v_alinhamento, paddingInf, paddingSup, borda[i], fonte[i]));
        }

        return tabela;
    }

    /// <summary>
    /// Per-cell alignment and border with one shared font.
    /// </summary>
    public static PdfPTable gerarTabelaColunas(string[] titulos, int numColunas, float[] tamanhoColunas, int[] arrH_alinhamento, int v_alinhamento, int paddingInf, int paddingSup, int[] borda, Font fonte)
    {
        PdfPTable tabela = new PdfPTable(numColunas);
        tabela.HorizontalAlignment = 1;
        tabela.WidthPercentage = 100;
        tabela.SetWidths(tamanhoColunas);

        for (int i = 0; i < titulos.Length; i++)
        {
            string texto = titulos[i];
            tabela.AddCell(gerarCelula(texto, arrH_alinhamento[i], v_alinhamento, paddingInf, paddingSup, borda[i], fonte));
        }

        return tabela;
    }

    /// <summary>
    /// Per-cell alignment, border and font, so each of the three arrays needs an entry for every
    /// text.
    /// </summary>
    public static PdfPTable gerarTabelaColunas(string[] titulos, int numColunas, float[] tamanhoColunas, int[] arrH_alinhamento, int v_alinhamento, int paddingInf, int paddingSup, int[] borda, Font[] fonte)
    {
        PdfPTable tabela = new PdfPTable(numColunas);
        tabela.HorizontalAlignment = 1;
        tabela.WidthPercentage = 100;
        tabela.SetWidths(tamanhoColunas);

        for (int i = 0; i < titulos.Length; i++)
        {
            string texto = titulos[i];
            tabela.AddCell(gerarCelula(texto, arrH_alinhamento[i], v_alinhamento, paddingInf, paddingSup, borda[i], fonte[i]));
        }

        return tabela;
    }

}
