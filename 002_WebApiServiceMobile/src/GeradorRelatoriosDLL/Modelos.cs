using iTextSharp.text;
using iTextSharp.text.pdf;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace GeradorRelatoriosDLL
{
    /// <summary>
    /// A column of a report: coluna is "Tabela.Coluna" (or a SQL expression when formula is set),
    /// descricao its header; formato ("moeda", "numero", "data", "dataHora") and substituicoes
    /// ("valor=texto;valor=texto") say how its values are printed.
    /// </summary>
    public class Campos
    {
        public string coluna;
        public string descricao;
        public string tipo;
        public string formato;
        public float largura = 1;
        public bool totalizar;
        public bool formula;
        public string substituicoes;

        /// <summary>
        /// The columns of a table, read from the database's catalog.
        /// </summary>
        public static List<Campos> listarCamposDLL(string connString, string tabela)
        {
            List<Campos> lista = new List<Campos>();
            foreach (GeradorRelatorio.TabelasEntidadesFlex campo in GeradorRelatorio.listarCamposDLL(connString, tabela))
            {
                lista.Add(new Campos { coluna = campo.tabela + "." + campo.campo, descricao = campo.descricao, tipo = campo.tipo });
            }
            return lista;
        }

        public static List<Tabelas> listarTabelasCamposDLL(string connString, List<Tabelas> arrTabelas)
        {
            foreach (Tabelas tabela in arrTabelas)
            {
                tabela.campos = listarCamposDLL(connString, tabela.tabela);
            }
            return arrTabelas;
        }

        /// <summary>
        /// The SQL text of the column: the expression itself for a formula, else the qualified name.
        /// </summary>
        public string expressaoSql()
        {
            return formula ? "(" + coluna + ")" : coluna;
        }
    }

    /// <summary>
    /// A table of the report. Every table but the main one is joined (tipoJuncao INNER or LEFT) by
    /// tabela.campo = tabelaVinculo.campoVinculo.
    /// </summary>
    public class Tabelas
    {
        public string tabela;
        public string descricao;
        public string tabelaVinculo;
        public string campo;
        public string campoVinculo;
        public string tipoJuncao = "INNER";
        public List<Campos> campos;
    }

    /// <summary>
    /// A condition on a column: operador is one of =, &lt;&gt;, &gt;, &gt;=, &lt;, &lt;=, CONTEM or ENTRE (valor
    /// and valorFinal). tabelaPesquisa, campoCodigo and campoDescricao name the lookup that offers
    /// the values the user picks from.
    /// </summary>
    public class Filtros
    {
        public string coluna;
        public string operador = "=";
        public string valor;
        public string valorFinal;
        public string conector = "AND";
        public string tabelaPesquisa;
        public string campoCodigo;
        public string campoDescricao;

        /// <summary>
        /// SQL that lists code and description of the lookup, narrowed to one code when txtCodigo
        /// is given and to the rows linked to the parent filter's value when a link is given.
        /// </summary>
        public String gerarSqlSelecionaObjetoDLL(Filtros filtro, string txtCodigo, Object vinculoValorCodigo, string vinculoCampoCodigo)
        {
            List<string> condicoes = new List<string>();
            if (!string.IsNullOrEmpty(txtCodigo))
            {
                condicoes.Add(filtro.campoCodigo + " = " + textoSql(txtCodigo));
            }
            if (!string.IsNullOrEmpty(vinculoCampoCodigo) && vinculoValorCodigo != null)
            {
                condicoes.Add(vinculoCampoCodigo + " = " + textoSql(vinculoValorCodigo.ToString()));
            }
            return "SELECT " + filtro.campoCodigo + " AS codigo, " + filtro.campoDescricao + " AS descricao FROM " + filtro.tabelaPesquisa +
                   (condicoes.Count > 0 ? " WHERE " + string.Join(" AND ", condicoes) : "") + " ORDER BY " + filtro.campoDescricao;
        }

        public List<Object> pesquisaListaCodigoDescricaoDLL(string connString, string sql)
        {
            List<Object> lista = new List<Object>();
            using (SqlConnection conn = new SqlConnection(connString))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand(sql, conn))
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        lista.Add(new Dictionary<string, object> { { "codigo", dr["codigo"] }, { "descricao", dr["descricao"] } });
                    }
                }
            }
            return lista;
        }

        private static string textoSql(string valor)
        {
            return "'" + valor.Replace("'", "''") + "'";
        }
    }

    public class Grupo
    {
        public string coluna;
        public string descricao;
    }

    public class Ordenacao
    {
        public string coluna;
        public bool decrescente;
    }

    /// <summary>
    /// A report definition as it is stored and exported.
    /// </summary>
    public class RelatorioSerialize
    {
        public GeradorRelatorio relatorio;
        public List<Campos> listaCampos;
        public string tabelaPrincipal;
        public List<Tabelas> arrTabelas;
    }

    public class SubstituiValor
    {
        /// <summary>
        /// Swaps a value for the text the column's substituicoes give it ("S=Sim;N=Não" turns "S"
        /// into "Sim"); any other value stays as it is.
        /// </summary>
        public static string substituiTextosDLL(Campos campo, string texto)
        {
            if (string.IsNullOrEmpty(campo.substituicoes))
            {
                return texto;
            }
            foreach (string par in campo.substituicoes.Split(';'))
            {
                int igual = par.IndexOf('=');
                if (igual > 0 && par.Substring(0, igual).Trim() == (texto ?? "").Trim())
                {
                    return par.Substring(igual + 1);
                }
            }
            return texto;
        }
    }

    public class Relatorio
    {
        /// <summary>
        /// Height the table takes on an A4 page (between the default 36pt margins) when it has no
        /// width of its own.
        /// </summary>
        public static float calculatePdfPTableHeightDLL(PdfPTable tabela)
        {
            if (tabela.TotalWidth <= 0)
            {
                tabela.TotalWidth = (PageSize.A4.Width - 72) * tabela.WidthPercentage / 100;
            }
            return tabela.TotalHeight;
        }
    }

    /// <summary>
    /// Page header (title) and footer (date and page number) of the generated reports.
    /// </summary>
    public class EventosRelatorios : PdfPageEventHelper
    {
        public string titulo;

        public override void OnStartPage(PdfWriter writer, Document document)
        {
            ColumnText.ShowTextAligned(writer.DirectContent, Element.ALIGN_CENTER, new Phrase(titulo ?? "", new Font(Font.HELVETICA, 12, Font.BOLD)),
                (document.Left + document.Right) / 2, document.Top + 15, 0);
        }

        public override void OnEndPage(PdfWriter writer, Document document)
        {
            Font fonte = new Font(Font.HELVETICA, 7);
            ColumnText.ShowTextAligned(writer.DirectContent, Element.ALIGN_LEFT, new Phrase(DateTime.Now.ToString("dd/MM/yyyy HH:mm"), fonte),
                document.Left, document.Bottom - 15, 0);
            ColumnText.ShowTextAligned(writer.DirectContent, Element.ALIGN_RIGHT, new Phrase("Página " + writer.PageNumber, fonte),
                document.Right, document.Bottom - 15, 0);
        }
    }
}
