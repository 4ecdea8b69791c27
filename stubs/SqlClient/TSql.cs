// Stand-in for SQL Server's T-SQL dialect, used by the System.Data.SqlClient stand-in of this folder:
// rewrites each batch of T-SQL that the code sends into SQLite SQL, statement by statement.
// Handled: table hints, [brackets], dbo., N'..', ISNULL (of a date column: its type), LEFT/RIGHT, TOP n (also in subqueries
// and UNION branches), + and - (TSQL_ADD/TSQL_SUB decide at run time: numbers, dates or text), CAST (to a number: with a
// number's affinity)/CONVERT,
// DATEADD/DATEDIFF/DATEPART units, SCOPE_IDENTITY()/@@IDENTITY, CURRENT_TIMESTAMP, COLLATE, 'true'/'false'
// compared with bit columns, date literals (mdy and ISO) -> the stored ISO form, COL_LENGTH,
// INFORMATION_SCHEMA/sys catalog views, OUTPUT INSERTED -> RETURNING (also INTO a table variable),
// DECLARE @t TABLE, IF [NOT] EXISTS ... [BEGIN ... END] [ELSE ...], several statements per batch,
// SET NOCOUNT etc., DELETE without FROM and DELETE alias FROM ... JOIN, UPDATE ... FROM, INSERT ... (SELECT ...),
// OUTER/CROSS APPLY (SELECT [TOP 1] ...), (SELECT ... FOR XML PATH('')[, TYPE]).value(...), the database's own
// scalar functions (FuncoesDoBanco), AVG (SUM / COUNT), 'true'/'false' in VALUES, identifiers spelled with other accented capitals
// than the database's (Grafias), CREATE TABLE / ALTER TABLE ADD (IDENTITY, (MAX), COLLATE NOCASE on text columns),
// TRUNCATE TABLE -> DELETE FROM, comparisons of datetime with text as datetimes (COLLATE TSQL).
// Refused as SQL Server refuses it: an empty IN () list, a column given twice in one UPDATE's SET list.
// The SQL functions live in TSqlFuncoes.cs.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Data.SqlClient
{
    /// <summary>
    /// Batches are translated token by token, with no full parser of T-SQL: statements are split by
    /// guessing which keyword starts a new one, and constructs that no rewrite here recognises
    /// reach SQLite as they stand, so their errors come from SQLite and keep its wording unless the
    /// command's error mapping rewords them.
    /// </summary>
    internal enum TipoToken { Nome, NomeCitado, Texto, Numero, Parametro, Simbolo }

    internal sealed class Token
    {
        public readonly TipoToken Tipo;
        public readonly string Texto;

        public Token(TipoToken tipo, string texto) { Tipo = tipo; Texto = texto; }

        public bool E(string s) => Tipo != TipoToken.Texto && Tipo != TipoToken.NomeCitado && string.Equals(Texto, s, StringComparison.OrdinalIgnoreCase);
        public bool Nome => Tipo == TipoToken.Nome || Tipo == TipoToken.NomeCitado;

        public override string ToString()
        {
            switch (Tipo)
            {
                case TipoToken.NomeCitado: return "\"" + Texto.Replace("\"", "\"\"") + "\"";
                case TipoToken.Texto: return "'" + Texto.Replace("'", "''") + "'";
                default: return Texto;
            }
        }
    }

    /// <summary>One statement of a batch in SQLite SQL; or an IF (Condicao) with its branches; or a BEGIN..END group.</summary>
    internal sealed class Instrucao
    {
        public string Sql;
        public bool Dml;                   // INSERT, UPDATE or DELETE
        public string SaidaPara;           // OUTPUT ... INTO @t: the table that receives the RETURNING rows
        public string Condicao;            // IF: a SELECT giving 1 or 0
        public List<Instrucao> Entao, Senao;
        public List<string> Parametros = new List<string>();
    }

    internal sealed class Lote
    {
        public List<Instrucao> Instrucoes;
        public bool Catalogo;              // uses the INFORMATION_SCHEMA / sys views
    }

    internal static class TSql
    {
        static readonly ConcurrentDictionary<string, Lote> cache = new ConcurrentDictionary<string, Lote>();

        /// <summary>The database's names that hold accented letters, by their upper-case form: SQLite ignores the case
        /// of ASCII letters only (TÉCNICO is not Técnico), SQL Server of all letters.</summary>
        static readonly ConcurrentDictionary<string, string> grafias = new ConcurrentDictionary<string, string>();

        /// <summary>The date columns' declared types, by TABELA.COLUNA, and by COLUNA where every table that has one so named
        /// declares it with that type (ISNULL takes the type of its first argument).</summary>
        static readonly ConcurrentDictionary<string, string> datas = new ConcurrentDictionary<string, string>();

        public static void Grafias(IEnumerable<string> nomes, IEnumerable<(string Tabela, string Coluna, string Tipo)> colunas)
        {
            bool nova = false;
            foreach (var n in nomes.Where(n => n.Any(c => c > 127)))
                if (!grafias.TryGetValue(n.ToUpperInvariant(), out var g) || g != n) { grafias[n.ToUpperInvariant()] = n; nova = true; }
            foreach (var c in colunas.Where(c => TipoData.IsMatch(c.Tipo)))
                nova |= Anotar((c.Tabela + "." + c.Coluna).ToUpperInvariant(), c.Tipo.ToLowerInvariant());
            foreach (var c in colunas.GroupBy(c => c.Coluna.ToUpperInvariant()))
                if (c.Select(x => x.Tipo.ToLowerInvariant()).Distinct().ToList() is var tipos && tipos.Count == 1 && TipoData.IsMatch(tipos[0]))
                    nova |= Anotar(c.Key, tipos[0]);
            if (nova) cache.Clear();
        }

        static bool Anotar(string chave, string tipo)
        {
            if (datas.TryGetValue(chave, out var t) && t == tipo) return false;
            datas[chave] = tipo;
            return true;
        }

        static readonly Regex TipoData = new Regex("^(date|datetime|datetime2|smalldatetime)$", RegexOptions.IgnoreCase);

        // The declared type of a date column named by a (Coluna or Tabela.Coluna), else null.
        static string TipoDeData(List<Token> a)
        {
            if (a.Count == 1 && a[0].Nome) return datas.TryGetValue(a[0].Texto.ToUpperInvariant(), out var t) ? t : null;
            if (a.Count != 3 || !a[0].Nome || !a[1].E(".") || !a[2].Nome) return null;
            return datas.TryGetValue((a[0].Texto + "." + a[2].Texto).ToUpperInvariant(), out var u) || datas.TryGetValue(a[2].Texto.ToUpperInvariant(), out u) ? u : null;
        }

        public static Lote Traduzir(string tsql)
        {
            if (cache.Count > 5000) cache.Clear();
            return cache.GetOrAdd(tsql ?? "", s =>
            {
                var lote = new Lote();
                var tokens = Tokenizar(s);
                // an empty IN () list: SQLite takes it as false, SQL Server refuses the batch
                for (int j = 2; j < tokens.Count; j++)
                    if (tokens[j].E(")") && tokens[j - 1].E("(") && tokens[j - 2].E("IN")) throw new SqlException("Incorrect syntax near ')'.", null, 102);
                var instrucoes = Separar(tokens);
                int i = 0;
                lote.Instrucoes = Bloco(instrucoes, ref i, false, lote, new HashSet<string>(StringComparer.OrdinalIgnoreCase));
                return lote;
            });
        }

        // ---------- tokens ----------

        public static List<Token> Tokenizar(string s)
        {
            var r = new List<Token>();
            int i = 0, n = s.Length;
            while (i < n)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; continue; }
                if (c == '/' && i + 1 < n && s[i + 1] == '*') { int f = s.IndexOf("*/", i + 2, StringComparison.Ordinal); i = f < 0 ? n : f + 2; continue; }
                if ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\'') { i++; c = '\''; }
                if (c == '\'' || c == '[' || c == '"')
                {
                    char fim = c == '[' ? ']' : c;
                    var sb = new StringBuilder();
                    for (i++; i < n; i++)
                    {
                        if (s[i] != fim) { sb.Append(s[i]); continue; }
                        if (i + 1 < n && s[i + 1] == fim) { sb.Append(fim); i++; continue; }
                        i++;
                        break;
                    }
                    r.Add(new Token(c == '\'' ? TipoToken.Texto : TipoToken.NomeCitado, sb.ToString()));
                    continue;
                }
                if (c == '$' && i + 1 < n && char.IsDigit(s[i + 1])) { c = s[++i]; }   // a money literal ($12.50): its number
                int ini = i;
                if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
                {
                    while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    if (i < n && (s[i] == 'e' || s[i] == 'E') && i + 1 < n && (char.IsDigit(s[i + 1]) || ((s[i + 1] == '+' || s[i + 1] == '-') && i + 2 < n && char.IsDigit(s[i + 2]))))
                        for (i += 2; i < n && char.IsDigit(s[i]); i++) { }
                    r.Add(new Token(TipoToken.Numero, s.Substring(ini, i - ini)));
                    continue;
                }
                if (c == '@' || char.IsLetter(c) || c == '_' || c == '#')
                {
                    for (i++; i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '@' || s[i] == '#' || s[i] == '$'); i++) { }
                    r.Add(new Token(c == '@' ? TipoToken.Parametro : TipoToken.Nome, s.Substring(ini, i - ini)));
                    continue;
                }
                int k = i + 1;   // T-SQL also takes a compound comparison with blanks inside ("> =")
                if (c == '<' || c == '>' || c == '!') while (k < n && char.IsWhiteSpace(s[k])) k++;
                string dois = k < n ? c.ToString() + s[k] : "";
                bool duplo = dois == "<=" || dois == ">=" || dois == "<>" || dois == "!=" || dois == "!<" || dois == "!>" || dois == "||";
                r.Add(new Token(TipoToken.Simbolo, duplo ? dois : c.ToString()));
                i = duplo ? k + 1 : i + 1;
            }
            return r;
        }

        static Token N(string s) => new Token(TipoToken.Nome, s);
        static Token S(string s) => new Token(TipoToken.Simbolo, s);
        static Token T(string s) => new Token(TipoToken.Texto, s);

        static string Juntar(IEnumerable<Token> t)
        {
            var sb = new StringBuilder();
            Token ant = null;
            foreach (var x in t)
            {
                if (ant != null && !(x.E(".") || x.E(",") || x.E(")") || ant.E(".") || ant.E("(") || (x.E("(") && ant.Tipo == TipoToken.Nome))) sb.Append(' ');
                sb.Append(x.Nome && grafias.TryGetValue(x.Texto.ToUpperInvariant(), out var g) ? new Token(x.Tipo, g) : x);
                ant = x;
            }
            return sb.ToString();
        }

        // Index of the parenthesis matching t[i] ("(" forwards, ")" backwards).
        static int Par(List<Token> t, int i)
        {
            int passo = t[i].E("(") ? 1 : -1, prof = 0;
            for (int j = i; j >= 0 && j < t.Count; j += passo)
            {
                if (t[j].E("(")) prof += passo;
                else if (t[j].E(")")) prof -= passo;
                if (prof == 0) return j;
            }
            return -1;
        }

        // Index of the END matching the CASE at t[i] (forwards) or of the CASE matching the END at t[i] (backwards).
        static int Caso(List<Token> t, int i)
        {
            int passo = t[i].E("CASE") ? 1 : -1, prof = 0;
            for (int j = i; j >= 0 && j < t.Count; j += passo)
            {
                if (t[j].E("CASE")) prof += passo;
                else if (t[j].E("END")) prof -= passo;
                if (prof == 0) return j;
            }
            return -1;
        }

        // Splits at the commas of depth 0.
        static List<List<Token>> Virgulas(List<Token> t)
        {
            var r = new List<List<Token>> { new List<Token>() };
            int prof = 0;
            foreach (var x in t)
            {
                if (x.E("(")) prof++;
                else if (x.E(")")) prof--;
                if (prof == 0 && x.E(",")) { r.Add(new List<Token>()); continue; }
                r[r.Count - 1].Add(x);
            }
            return r;
        }

        // ---------- statements and blocks ----------

        static List<List<Token>> Separar(List<Token> t)
        {
            var lista = new List<List<Token>>();
            var atual = new List<Token>();
            int prof = 0, casos = 0;
            bool values = false;
            string verbo = null;
            Action fechar = () => { if (atual.Count > 0) lista.Add(atual); atual = new List<Token>(); values = false; verbo = null; };
            for (int i = 0; i < t.Count; i++)
            {
                var x = t[i];
                if (prof == 0 && x.E(";")) { fechar(); continue; }
                if (prof == 0 && x.Tipo == TipoToken.Nome && atual.Count > 0 && Comeca(t, i, atual, casos, values, verbo)) fechar();
                atual.Add(x);
                if (x.E("(")) prof++;
                else if (x.E(")")) prof--;
                else if (x.E("CASE")) casos++;
                else if (x.E("END") && casos > 0) casos--;
                else if (prof == 0 && x.E("VALUES")) values = true;
                else if (prof == 0 && verbo == null && (x.E("SELECT") || x.E("INSERT") || x.E("UPDATE") || x.E("DELETE"))) verbo = x.Texto.ToUpperInvariant();
                if (atual.Count == 1 && prof == 0 && (x.E("END") && casos == 0 || x.E("ELSE") || x.E("BEGIN") && !(i + 1 < t.Count && (t[i + 1].E("TRAN") || t[i + 1].E("TRANSACTION"))))) fechar();
            }
            fechar();
            return lista;
        }

        // Does the word t[i] (at depth 0) start a new statement, given the statement read so far?
        static bool Comeca(List<Token> t, int i, List<Token> atual, int casos, bool values, string verbo)
        {
            string cab = atual[0].Texto.ToUpperInvariant();
            var ant = atual[atual.Count - 1];
            switch (t[i].Texto.ToUpperInvariant())
            {
                case "END": case "ELSE": return casos == 0;
                case "IF": case "BEGIN": case "DECLARE": case "EXEC": case "EXECUTE": case "PRINT": case "RETURN":
                case "TRUNCATE": case "CREATE": return true;
                case "ALTER": return cab != "ALTER";
                case "DROP": return cab != "ALTER";
                case "INSERT": case "UPDATE": case "DELETE": return cab != "ALTER" && cab != "CREATE" && !(cab == "WITH" && verbo == null);
                case "SET": return verbo != "UPDATE";
                case "SELECT":
                    if (ant.E("UNION") || ant.E("ALL") || ant.E("EXCEPT") || ant.E("INTERSECT")) return false;
                    if (cab == "INSERT" && !values) return false;
                    return !(cab == "WITH" && verbo == null);
                case "WITH": return i + 2 < t.Count && t[i + 1].Nome && (t[i + 2].E("AS") || t[i + 2].E("("));
                default: return false;
            }
        }

        static List<Instrucao> Bloco(List<List<Token>> st, ref int i, bool ateEnd, Lote lote, HashSet<string> tabelas)
        {
            var r = new List<Instrucao>();
            while (i < st.Count)
            {
                if (st[i][0].E("END") && st[i].Count == 1) { i++; if (ateEnd) break; continue; }
                r.AddRange(Uma(st, ref i, lote, tabelas));
            }
            return r;
        }

        static List<Instrucao> Uma(List<List<Token>> st, ref int i, Lote lote, HashSet<string> tabelas)
        {
            var s = st[i++];
            if (s[0].E("BEGIN") && s.Count == 1)
                return new List<Instrucao> { new Instrucao { Entao = Bloco(st, ref i, true, lote, tabelas) } };
            if (s[0].E("IF"))
            {
                var cond = Expressao(s.GetRange(1, s.Count - 1), lote, tabelas);
                Comparacoes(cond);
                var se = new Instrucao { Condicao = "SELECT CASE WHEN " + Juntar(cond) + " THEN 1 ELSE 0 END", Senao = new List<Instrucao>() };
                se.Parametros.AddRange(Parametros(cond));
                se.Entao = i < st.Count ? Uma(st, ref i, lote, tabelas) : new List<Instrucao>();
                if (i < st.Count && st[i][0].E("ELSE") && st[i].Count == 1) { i++; se.Senao = Uma(st, ref i, lote, tabelas); }
                return new List<Instrucao> { se };
            }
            return Simples(s, lote, tabelas);
        }

        /// <summary>
        /// These SET options are dropped and have no effect: SET ROWCOUNT n limits no later
        /// statement, SET DATEFORMAT and SET LANGUAGE leave date literals read as month/day/year or
        /// ISO, and SET XACT_ABORT does not roll anything back.
        /// </summary>
        static readonly HashSet<string> SetsIgnorados = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "NOCOUNT", "DATEFORMAT", "LANGUAGE", "ANSI_NULLS", "ANSI_PADDING", "ANSI_WARNINGS", "ARITHABORT", "QUOTED_IDENTIFIER",
            "TRANSACTION", "XACT_ABORT", "LOCK_TIMEOUT", "DEADLOCK_PRIORITY", "CONCAT_NULL_YIELDS_NULL", "DATEFIRST", "ROWCOUNT"
        };

        static List<Instrucao> Simples(List<Token> s, Lote lote, HashSet<string> tabelas)
        {
            var r = new List<Instrucao>();
            string cab = s[0].Texto.ToUpperInvariant();
            if (cab == "SET" && s.Count > 1 && SetsIgnorados.Contains(s[1].Texto)) return r;
            if (cab == "ALTER" && s.Count > 3 && s[1].E("TABLE"))
            {
                int k = 3;
                while (k < s.Count && s[k].E(".")) k += 2;           // schema.table
                var tabela = Juntar(s.GetRange(2, k - 2).Where(x => !x.Texto.Equals("dbo", StringComparison.OrdinalIgnoreCase) && !x.E(".")));
                if (k < s.Count && s[k].E("ADD"))
                {
                    foreach (var def in Virgulas(s.GetRange(k + 1, s.Count - k - 1)))
                        if (def.Count > 0 && !Restricao(def[0]))
                            r.Add(Nova("ALTER TABLE " + tabela + " ADD COLUMN " + Juntar(Coluna(Expressao(def, lote, tabelas))), s, false));
                    return r;
                }
                if (k < s.Count && (s[k].E("ALTER") || s[k].E("DROP") && k + 1 < s.Count && s[k + 1].E("CONSTRAINT")))
                    return r;                                             // SQLite keeps declared types loosely: nothing to change
            }
            if (cab == "DECLARE" && s.Count > 3 && s[1].Tipo == TipoToken.Parametro && s[2].E("TABLE"))
            {
                tabelas.Add(s[1].Texto);
                var nome = new Token(TipoToken.NomeCitado, s[1].Texto).ToString();
                // A table variable becomes a temporary table of the SQLite connection, dropped
                // only when a later DECLARE of the same name runs; in SQL Server a table variable
                // ends with its batch.
                r.Add(Nova("DROP TABLE IF EXISTS temp." + nome, new List<Token>(), false));
                r.Add(Nova("CREATE TEMP TABLE " + nome + " (" + Juntar(Colunas(Expressao(s.GetRange(4, s.Count - 5), lote, tabelas))) + ")", new List<Token>(), false));
                return r;
            }
            // SQLite's DELETE does not reset the AUTOINCREMENT counter, so after this TRUNCATE new
            // identity values go on from the last one, whereas SQL Server's TRUNCATE TABLE
            // restarts them at the seed.
            if (cab == "TRUNCATE" && s.Count > 2 && s[1].E("TABLE"))     // SQLite has no TRUNCATE: DELETE FROM the table
            {
                s = new List<Token> { new Token(TipoToken.Nome, "DELETE"), new Token(TipoToken.Nome, "FROM") }.Concat(s.Skip(2)).ToList();
                cab = "DELETE";
            }
            if (cab == "UPDATE") SetUmaVez(s);
            var t = Expressao(s, lote, tabelas);
            if (cab != "CREATE") Comparacoes(t);
            if (cab == "CREATE" && t.Count > 3 && t[1].E("TABLE"))
            {
                int a = t.FindIndex(x => x.E("("));
                return new List<Instrucao> { Nova(Juntar(t.GetRange(0, a + 1)) + Juntar(Colunas(t.GetRange(a + 1, Par(t, a) - a - 1))) + ")", s, false) };
            }
            if (cab == "DELETE") Excluir(t);
            if (cab == "UPDATE") Atualizar(t);
            if (cab == "INSERT" && t[t.Count - 1].E(")") && Par(t, t.Count - 1) is int a1 && a1 > 0 && t[a1 - 1].E(")") && (t[a1 + 1].E("SELECT") || t[a1 + 1].E("WITH")))
            {
                t.RemoveAt(t.Count - 1);                                  // INSERT INTO t (cols) (SELECT ...)
                t.RemoveAt(a1);
            }
            var ins = Nova(null, t, cab == "INSERT" || cab == "UPDATE" || cab == "DELETE" || cab == "WITH" && t.Any(x => x.E("INSERT") || x.E("UPDATE") || x.E("DELETE")));
            ins.SaidaPara = Saida(t);
            ins.Sql = Juntar(t);
            r.Add(ins);
            return r;
        }

        static Instrucao Nova(string sql, List<Token> t, bool dml)
        {
            var i = new Instrucao { Sql = sql, Dml = dml };
            i.Parametros.AddRange(Parametros(t));
            return i;
        }

        static IEnumerable<string> Parametros(List<Token> t) =>
            t.Where(x => x.Tipo == TipoToken.Parametro && !x.Texto.StartsWith("@@")).Select(x => x.Texto).Distinct(StringComparer.OrdinalIgnoreCase);

        static bool Restricao(Token x) => x.E("CONSTRAINT") || x.E("PRIMARY") || x.E("FOREIGN") || x.E("UNIQUE") || x.E("CHECK") || x.E("INDEX");

        // ---------- DDL ----------

        // The column list of CREATE TABLE / DECLARE TABLE.
        static List<Token> Colunas(List<Token> defs)
        {
            string identidade = null;
            var partes = Virgulas(defs).Where(d => d.Count > 0).Select(d => Restricao(d[0]) ? d : Coluna(d)).ToList();
            foreach (var d in Virgulas(defs)) if (d.Any(x => x.E("IDENTITY"))) identidade = d[0].Texto;
            var r = new List<Token>();
            foreach (var d in partes)
            {
                // the primary key of the identity column is already on the column (INTEGER PRIMARY KEY)
                int pk = d.FindIndex(x => x.E("PRIMARY"));
                if (identidade != null && Restricao(d[0]) && pk >= 0)
                {
                    var cols = d.Skip(pk).Where(x => x.Nome && !x.E("PRIMARY") && !x.E("KEY") && !x.E("CLUSTERED") && !x.E("ASC") && !x.E("DESC")).ToList();
                    if (cols.Count == 1 && string.Equals(cols[0].Texto, identidade, StringComparison.OrdinalIgnoreCase)) continue;
                }
                if (r.Count > 0) r.Add(S(","));
                r.AddRange(d.Where(x => !x.E("CLUSTERED") && !x.E("NONCLUSTERED")));
            }
            return r;
        }

        static readonly Regex TipoTexto = new Regex("^(n?(var)?char|n?text|sysname|xml)$", RegexOptions.IgnoreCase);
        static readonly Regex TipoDecimal = new Regex("^(decimal|numeric|money|smallmoney)$", RegexOptions.IgnoreCase);

        // One column definition: IDENTITY -> INTEGER PRIMARY KEY AUTOINCREMENT, (MAX) dropped, text columns COLLATE NOCASE,
        // decimal/numeric/money "real money" (REAL affinity: a whole 40 stays 40.0, so 40 / 100 is 0.4; start.sh does so for db/*.sql).
        static List<Token> Coluna(List<Token> d)
        {
            var r = new List<Token> { d[0] };
            int i = 1;
            if (d.Any(x => x.E("IDENTITY")))
            {
                // Any seed and increment are dropped with the IDENTITY arguments, so numbering
                // starts at 1 and steps by 1; with IDENTITY(100, 5), SQL Server would give 100,
                // 105 and so on.
                r.AddRange(new[] { N("INTEGER"), N("PRIMARY"), N("KEY"), N("AUTOINCREMENT") });
                for (; i < d.Count; i++)
                {
                    if (d[i].E("IDENTITY") && i + 1 < d.Count && d[i + 1].E("(")) { i = Par(d, i + 1); continue; }
                    if (i == 1 || d[i].E("PRIMARY") || d[i].E("KEY") || d[i].E("CLUSTERED") || d[i].E("IDENTITY")) continue;
                    if (i == 2 && d[i].E("(")) { i = Par(d, i); continue; }           // the size of the declared type
                    r.Add(d[i]);
                }
                return r;
            }
            if (i < d.Count)
            {
                var tipo = d[i++];
                if (TipoDecimal.IsMatch(tipo.Texto)) r.Add(N("real"));
                r.Add(tipo);
                if (i < d.Count && d[i].E("("))
                {
                    int f = Par(d, i);
                    // A declared length such as varchar(20) is kept but SQLite does not enforce
                    // it, so a longer value is stored whole where SQL Server refuses it as
                    // truncated data.
                    if (!d[i + 1].E("MAX")) r.AddRange(d.GetRange(i, f - i + 1));
                    i = f + 1;
                }
                r.AddRange(d.Skip(i));
                if (TipoTexto.IsMatch(tipo.Texto) && !d.Any(x => x.E("COLLATE"))) { r.Add(N("COLLATE")); r.Add(N("NOCASE")); }
            }
            return r;
        }

        // ---------- expressions ----------

        static readonly HashSet<string> Dicas = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "NOLOCK", "ROWLOCK", "UPDLOCK", "HOLDLOCK", "READPAST", "NOWAIT", "TABLOCK", "TABLOCKX", "PAGLOCK", "XLOCK", "READUNCOMMITTED", "READCOMMITTED", "REPEATABLEREAD", "SERIALIZABLE", "INDEX" };

        static readonly HashSet<string> Palavras = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "SELECT", "FROM", "WHERE", "AND", "OR", "NOT", "ON", "AS", "THEN", "ELSE", "WHEN", "CASE", "END", "IN", "IS", "LIKE", "BETWEEN",
            "BY", "UNION", "ALL", "JOIN", "INNER", "LEFT", "RIGHT", "OUTER", "CROSS", "GROUP", "ORDER", "HAVING", "SET", "VALUES", "INTO",
            "DISTINCT", "TOP", "EXISTS", "ESCAPE", "COLLATE", "ASC", "DESC", "OVER", "PARTITION", "RETURNING", "LIMIT", "RETURN", "IF", "WITH", "APPLY"
        };

        static bool Funcao(Token x) => x.Tipo == TipoToken.Nome && !Palavras.Contains(x.Texto);

        static List<Token> Expressao(List<Token> entrada, Lote lote, HashSet<string> tabelas)
        {
            var t = new List<Token>(entrada.Count);
            for (int i = 0; i < entrada.Count; i++)
            {
                var x = entrada[i];
                Token prox = i + 1 < entrada.Count ? entrada[i + 1] : null;
                if (x.Tipo == TipoToken.Parametro && tabelas.Contains(x.Texto)) { t.Add(new Token(TipoToken.NomeCitado, x.Texto)); continue; }
                // Table hints are dropped and take no locks or isolation level; SQLite locks the
                // whole database file when it writes.
                if (x.E("WITH") && prox != null && prox.E("(") && i + 2 < entrada.Count && Dicas.Contains(entrada[i + 2].Texto)) { i = Par(entrada, i + 1); continue; }
                if (x.Nome && x.Texto.Equals("dbo", StringComparison.OrdinalIgnoreCase) && prox != null && prox.E(".")) { i++; continue; }
                if (x.Nome && prox != null && prox.E(".") && i + 2 < entrada.Count && (x.Texto.Equals("INFORMATION_SCHEMA", StringComparison.OrdinalIgnoreCase) || x.Texto.Equals("sys", StringComparison.OrdinalIgnoreCase)))
                {
                    t.Add(N(x.Texto + "_" + entrada[i + 2].Texto.ToUpperInvariant()));
                    lote.Catalogo = true;
                    i += 2;
                    continue;
                }
                // last_insert_rowid() is the last rowid that this SQLite connection inserted into
                // any table, and 0 if it has inserted none, whereas SCOPE_IDENTITY() is limited to
                // the current scope and gives NULL when that scope inserted nothing.
                if (x.E("@@IDENTITY") || (x.E("SCOPE_IDENTITY") && prox != null && prox.E("(")))
                {
                    t.AddRange(new[] { N("last_insert_rowid"), S("("), S(")") });
                    if (!x.E("@@IDENTITY")) i += 2;
                    continue;
                }
                if (x.E("CURRENT_TIMESTAMP")) { t.AddRange(new[] { N("GETDATE"), S("("), S(")") }); continue; }
                if (x.E("COLLATE") && prox != null)
                {
                    string c = prox.Texto.ToUpperInvariant();
                    t.Add(x);
                    // A case-sensitive or other non-CI collation becomes BINARY, which orders by
                    // code point and not by the collation's language rules.
                    t.Add(N(c.Contains("_CI_AI") ? "CI_AI" : c.Contains("_CI_") || c == "NOCASE" ? "NOCASE" : c == "CI_AI" ? c : "BINARY"));
                    i++;
                    continue;
                }
                if (x.Tipo == TipoToken.Nome && prox != null && prox.E("("))
                {
                    string f = x.Texto.ToUpperInvariant();
                    if (FuncoesDoBanco.TryGetValue(f, out var corpo))
                    {
                        int fim = Par(entrada, i + 1);
                        var args = Virgulas(entrada.GetRange(i + 2, fim - i - 2));
                        var expansao = Tokenizar(corpo).SelectMany(y => y.Tipo == TipoToken.Parametro && y.Texto.StartsWith("@arg") ? args[y.Texto[4] - '0'] : new List<Token> { y });
                        entrada = new List<Token>(entrada);
                        entrada.RemoveRange(i, fim - i + 1);
                        entrada.InsertRange(i, expansao);
                        i--;
                        continue;
                    }
                    if (f == "ISNULL")
                    {
                        // ISNULL gives the type of its first argument: ISNULL(<date column>, '') is 1900-01-01, so the second is cast to it
                        int fim = Par(entrada, i + 1);
                        var args = fim < 0 ? null : Virgulas(entrada.GetRange(i + 2, fim - i - 2));
                        if (args?.Count == 2 && TipoDeData(args[0]) is string tipo)
                        {
                            entrada = new List<Token>(entrada);
                            // a number compared with it converts to the date too: ISNULL(Reativação, 0) = 0 holds for a NULL
                            if (fim + 2 < entrada.Count && Operadores.Contains(entrada[fim + 1].Texto) && entrada[fim + 2].Tipo == TipoToken.Numero)
                            {
                                var numero = entrada[fim + 2];
                                entrada.RemoveAt(fim + 2);
                                entrada.InsertRange(fim + 2, new[] { N("CAST"), S("("), numero, N("AS"), N(tipo), S(")") });
                            }
                            entrada.InsertRange(fim, new[] { N("AS"), N(tipo), S(")") });
                            entrada.InsertRange(fim - args[1].Count, new[] { N("CAST"), S("(") });
                        }
                        t.Add(N("IFNULL"));
                        continue;
                    }
                    if (f == "AVG")
                    {
                        // AVG(x) -> (SUM(x) / COUNT(x)): of whole numbers (int) it truncates, as SQL Server's AVG of an int does
                        int fim = Par(entrada, i + 1);
                        var arg = entrada.GetRange(i + 1, fim - i);
                        entrada = new List<Token>(entrada);
                        entrada.RemoveRange(i, fim - i + 1);
                        entrada.InsertRange(i, new[] { S("("), N("SUM") }.Concat(arg).Concat(new[] { S("/"), N("COUNT") }).Concat(arg).Concat(new[] { S(")") }));
                        i--;
                        continue;
                    }
                    if (f == "LEFT" || f == "RIGHT") { t.Add(N("TSQL_" + f)); continue; }
                    if ((f == "DATEADD" || f == "DATEDIFF" || f == "DATEPART" || f == "DATENAME") && i + 2 < entrada.Count && entrada[i + 2].Tipo == TipoToken.Nome)
                    {
                        t.AddRange(new[] { x, prox, T(entrada[i + 2].Texto.ToLowerInvariant()) });
                        i += 2;
                        continue;
                    }
                    if (f == "CONVERT")
                    {
                        int v = i + 2, prof = 0;
                        for (; v < entrada.Count && !(prof == 0 && (entrada[v].E(",") || entrada[v].E(")"))); v++)
                            prof += entrada[v].E("(") ? 1 : entrada[v].E(")") ? -1 : 0;
                        t.AddRange(new[] { x, prox, T(string.Concat(entrada.Skip(i + 2).Take(v - i - 2).Select(y => y.Texto)).ToLowerInvariant()) });
                        i = v - 1;
                        continue;
                    }
                    if (f == "COL_LENGTH" && i + 5 < entrada.Count)
                    {
                        // This gives 1 when the column exists and NULL when it does not, whereas
                        // SQL Server's COL_LENGTH gives the column's defined length in bytes, e.g.
                        // 100 for varchar(100).
                        t.AddRange(Tokenizar("(SELECT 1 FROM pragma_table_info(" + entrada[i + 2] + ") WHERE name = " + entrada[i + 4] + " COLLATE NOCASE)"));
                        i = Par(entrada, i + 1);
                        continue;
                    }
                }
                t.Add(x);
            }
            Cast(t);
            Logicos(t);
            ParaXml(t);
            Somas(t);
            SemAcento(t);
            Top(t);
            Aplicar(t);
            return t;
        }

        // The database's own scalar functions (dbo.fn_...), as the code uses them: SQL with @arg0, @arg1...
        static readonly Dictionary<string, string> FuncoesDoBanco = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["fn_RetornaUltimaDataAcaoProspect"] = "(SELECT MAX(Data) FROM ProspectsAçãoVendas WHERE CodProspect = @arg0)",   // date of the prospect's last action
        };

        // Index of the first of the words at depth 0 in t[de..], or t.Count.
        static int Nivel0(List<Token> t, int de, params string[] palavras)
        {
            int prof = 0;
            for (int j = de; j < t.Count; j++)
            {
                if (t[j].E("(")) prof++;
                else if (t[j].E(")")) { if (--prof < 0) return j; }
                else if (prof == 0 && palavras.Any(p => t[j].E(p))) return j;
            }
            return t.Count;
        }

        // (SELECT x FROM ... FOR XML PATH('')[, TYPE])[.value(...)] -> (SELECT group_concat(tsql_x, '') FROM (SELECT x AS tsql_x FROM ...))
        static void ParaXml(List<Token> t)
        {
            for (int k = t.FindIndex(x => x.E("FOR")); k > 0; k = t.FindIndex(k + 1, x => x.E("FOR")))
            {
                if (!(k + 3 < t.Count && t[k + 1].E("XML") && t[k + 2].E("PATH"))) continue;
                int abre = k - 1, prof = 0;
                for (; abre >= 0 && !(t[abre].E("(") && prof == 0); abre--) prof += t[abre].E(")") ? 1 : t[abre].E("(") ? -1 : 0;
                int fecha = Par(t, abre), fim = fecha;
                if (abre < 0 || !t[abre + 1].E("SELECT")) continue;
                if (fim + 2 < t.Count && t[fim + 1].E(".") && t[fim + 2].E("value")) fim = Par(t, fim + 3);
                int de = Nivel0(t, abre + 2, "FROM");
                // group_concat joins the text as it stands, whereas SQL Server's FOR XML PATH('')
                // writes &, < and > as entities unless .value() reads them back.
                var novo = Tokenizar("(SELECT group_concat(tsql_x, '') FROM (SELECT");
                novo.AddRange(t.GetRange(abre + 2, de - abre - 2));
                novo.AddRange(Tokenizar("AS tsql_x"));
                novo.AddRange(t.GetRange(de, k - de));
                novo.AddRange(Tokenizar("))"));
                t.RemoveRange(abre, fim - abre + 1);
                t.InsertRange(abre, novo);
                k = abre;
            }
        }

        // {OUTER|CROSS} APPLY (SELECT a, b AS c FROM ... LIMIT 1) [AS] x: each x.a becomes (SELECT a FROM ... LIMIT 1),
        // a row each (TOP 1, aggregates); CROSS keeps the outer rows that have one (EXISTS in the WHERE).
        static void Aplicar(List<Token> t)
        {
            for (int i = 0; i + 3 < t.Count; i++)
            {
                if (!((t[i].E("OUTER") || t[i].E("CROSS")) && t[i + 1].E("APPLY") && t[i + 2].E("(") && t[i + 3].E("SELECT"))) continue;
                int f = Par(t, i + 2), a = f + 1 < t.Count && t[f + 1].E("AS") ? f + 2 : f + 1;
                string nome = t[a].Texto;
                var sub = t.GetRange(i + 4, f - i - 4);
                int de = Nivel0(sub, 0, "FROM");
                var resto = sub.GetRange(de, sub.Count - de);
                var colunas = new Dictionary<string, List<Token>>(StringComparer.OrdinalIgnoreCase);
                foreach (var item in Virgulas(sub.GetRange(sub[0].E("DISTINCT") ? 1 : 0, de - (sub[0].E("DISTINCT") ? 1 : 0))))
                {
                    var ult = item[item.Count - 1];
                    bool apelido = item.Count > 1 && ult.Nome && !Palavras.Contains(ult.Texto) && !item[item.Count - 2].E(".");
                    int n = !apelido ? item.Count : item[item.Count - 2].E("AS") ? item.Count - 2 : item.Count - 1;
                    colunas[ult.Texto] = item.GetRange(0, n);
                }
                bool cruzado = t[i].E("CROSS");
                var novo = new List<Token>();
                int marca = -1;
                for (int j = 0; j < t.Count; j++)
                {
                    if (j == i) { marca = novo.Count; j = a; continue; }
                    if (j + 2 < t.Count && t[j].Nome && t[j].Texto.Equals(nome, StringComparison.OrdinalIgnoreCase) && t[j + 1].E(".") && colunas.TryGetValue(t[j + 2].Texto, out var e))
                    {
                        novo.Add(S("("));
                        novo.Add(N("SELECT"));
                        novo.AddRange(e);
                        novo.AddRange(resto);
                        novo.Add(S(")"));
                        if (j + 3 < t.Count && (t[j + 3].E(",") || t[j + 3].E("FROM")) && NaLista(novo, novo.Count - e.Count - resto.Count - 3))
                            novo.AddRange(new[] { N("AS"), t[j + 2] });            // a column of the select list keeps its name
                        j += 2;
                        continue;
                    }
                    novo.Add(t[j]);
                }
                if (cruzado)
                {
                    int w = Nivel0(novo, marca, "WHERE", "GROUP", "ORDER", "HAVING", "UNION", "EXCEPT", "INTERSECT", "LIMIT");
                    var existe = new List<Token> { N("EXISTS"), S("("), N("SELECT"), new Token(TipoToken.Numero, "1") };
                    existe.AddRange(resto);
                    existe.Add(S(")"));
                    if (w < novo.Count && novo[w].E("WHERE")) { existe.Add(N("AND")); novo.InsertRange(w + 1, existe); }
                    else { existe.Insert(0, N("WHERE")); novo.InsertRange(w, existe); }
                }
                t.Clear();
                t.AddRange(novo);
                i = marca - 1;
            }
        }

        static readonly Regex TipoNumero = new Regex(@"^(decimal|numeric|money|smallmoney|float|real|(big|small|tiny)?int)\b");

        // CAST(x AS type) -> TSQL_CAST(x, 'type'); to a number: CAST(TSQL_CAST(x, 'type') AS REAL or INTEGER), whose affinity makes
        // SQLite compare it with text as a number, as SQL Server converts the text to the number's type
        static void Cast(List<Token> t)
        {
            for (int i = t.Count - 2; i >= 0; i--)
            {
                if (!(t[i].E("CAST") && t[i].Tipo == TipoToken.Nome && t[i + 1].E("("))) continue;
                int f = Par(t, i + 1), prof = 0, como = -1;
                for (int j = i + 2; j < f; j++)
                {
                    prof += t[j].E("(") ? 1 : t[j].E(")") ? -1 : 0;
                    if (prof == 0 && t[j].E("AS")) como = j;
                }
                if (f < 0 || como < 0) continue;
                var tipo = T(string.Concat(t.Skip(como + 1).Take(f - como - 1).Select(y => y.Texto)).ToLowerInvariant());
                t.RemoveRange(como, f - como);
                t.InsertRange(como, new[] { S(","), tipo });
                t[i] = N("TSQL_CAST");
                if (!TipoNumero.IsMatch(tipo.Texto)) continue;
                t.InsertRange(como + 3, new[] { N("AS"), N(tipo.Texto.Contains("int") ? "INTEGER" : "REAL"), S(")") });
                t.InsertRange(i, new[] { N("CAST"), S("(") });
            }
        }

        internal static readonly Regex DataMdy = new Regex(@"^\d{1,2}/\d{1,2}/\d{4}( \d{1,2}:\d{2}(:\d{2}(\.\d+)?)?( ?[AP]M)?)?$", RegexOptions.IgnoreCase);
        internal static readonly Regex DataIso = new Regex(@"^\d{4}[-/]\d{1,2}[-/]\d{1,2}([ T]\d{1,2}:\d{2}(:\d{2}(\.\d+)?)?)?$");

        // 'true'/'false' next to a comparison, in IFNULL(x, 'false') or a VALUES list -> 1/0; date literals -> the stored ISO form.
        static void Logicos(List<Token> t)
        {
            int valores = t.FindIndex(x => x.E("VALUES"));
            for (int i = 0; i < t.Count; i++)
            {
                if (t[i].Tipo != TipoToken.Texto) continue;
                string v = t[i].Texto.Trim();
                bool comparado = i > 0 && (t[i - 1].E("=") || t[i - 1].E("<>") || t[i - 1].E("!=")) || i + 1 < t.Count && (t[i + 1].E("=") || t[i + 1].E("<>") || t[i + 1].E("!="))
                    || i > 0 && i + 1 < t.Count && t[i - 1].E(",") && t[i + 1].E(")") && Par(t, i + 1) is int p && p > 0 && t[p - 1].E("IFNULL")
                    || valores >= 0 && i > valores && (t[i - 1].E(",") || t[i - 1].E("(")) && i + 1 < t.Count && (t[i + 1].E(",") || t[i + 1].E(")"));
                if (comparado && (v.Equals("true", StringComparison.OrdinalIgnoreCase) || v.Equals("false", StringComparison.OrdinalIgnoreCase)))
                    t[i] = new Token(TipoToken.Numero, v.Length == 4 ? "1" : "0");
                else if ((DataMdy.IsMatch(v) || DataIso.IsMatch(v)) && TSqlFuncoes.Data(v) is DateTime d)
                    t[i] = T(TSqlFuncoes.Texto(d));
            }
        }

        // a + b -> TSQL_ADD(a, b) and a - b -> TSQL_SUB(a, b): T-SQL decides by the operands' types (numbers, dates, text).
        static void Somas(List<Token> t)
        {
            for (int k = 1; k < t.Count - 1; k++)
            {
                if (!(t[k].E("+") || t[k].E("-")) || !Operando(t[k - 1])) continue;
                int ini = InicioTermo(t, k - 1), fim = FimTermo(t, k + 1);
                if (ini < 0 || fim < 0) continue;
                if (t.Skip(ini).Take(fim - ini + 1).All(x => x.Tipo == TipoToken.Numero || x.E("+") || x.E("-"))) continue;
                var novo = new List<Token> { N(t[k].E("+") ? "TSQL_ADD" : "TSQL_SUB"), S("(") };
                novo.AddRange(t.GetRange(ini, k - ini));
                novo.Add(S(","));
                novo.AddRange(t.GetRange(k + 1, fim - k));
                novo.Add(S(")"));
                t.RemoveRange(ini, fim - ini + 1);
                t.InsertRange(ini, novo);
                k = ini + 1;
            }
        }

        // Can this token end an operand (so that a following + or - is binary)?
        static bool Operando(Token x) =>
            x.Tipo == TipoToken.Texto || x.Tipo == TipoToken.Numero || x.Tipo == TipoToken.Parametro || x.Tipo == TipoToken.NomeCitado
            || x.E(")") || x.E("END") || x.Tipo == TipoToken.Nome && (!Palavras.Contains(x.Texto) || x.E("NULL"));

        static int InicioPrimario(List<Token> t, int f)
        {
            if (f < 0) return -1;
            var x = t[f];
            if (x.E(")")) { int j = Par(t, f); return j > 0 && Funcao(t[j - 1]) ? j - 1 : j; }
            if (x.E("END")) return Caso(t, f);
            if (x.Nome) { while (f >= 2 && t[f - 1].E(".") && t[f - 2].Nome) f -= 2; return Palavras.Contains(t[f].Texto) && !t[f].E("NULL") && t[f].Tipo == TipoToken.Nome ? -1 : f; }
            return x.Tipo == TipoToken.Texto || x.Tipo == TipoToken.Numero || x.Tipo == TipoToken.Parametro ? f : -1;
        }

        static int InicioTermo(List<Token> t, int f)
        {
            int i = InicioPrimario(t, f);
            while (i >= 2 && (t[i - 1].E("*") || t[i - 1].E("/") || t[i - 1].E("%")))
            {
                int j = InicioPrimario(t, i - 2);
                if (j < 0) break;
                i = j;
            }
            if (i >= 1 && (t[i - 1].E("-") || t[i - 1].E("+")) && (i == 1 || !Operando(t[i - 2]))) i--;
            return i;
        }

        static int FimPrimario(List<Token> t, int i)
        {
            if (i >= t.Count) return -1;
            var x = t[i];
            if (x.E("-") || x.E("+")) return FimPrimario(t, i + 1);
            if (x.E("(")) return Par(t, i);
            if (x.E("CASE")) return Caso(t, i);
            if (x.Nome)
            {
                if (x.Tipo == TipoToken.Nome && Palavras.Contains(x.Texto) && !x.E("NULL")) return -1;
                while (i + 2 < t.Count && t[i + 1].E(".") && t[i + 2].Nome) i += 2;
                return i + 1 < t.Count && t[i + 1].E("(") ? Par(t, i + 1) : i;
            }
            return x.Tipo == TipoToken.Texto || x.Tipo == TipoToken.Numero || x.Tipo == TipoToken.Parametro ? i : -1;
        }

        static int FimTermo(List<Token> t, int i)
        {
            int f = FimPrimario(t, i);
            while (f >= 0 && f + 2 < t.Count && (t[f + 1].E("*") || t[f + 1].E("/") || t[f + 1].E("%")))
            {
                int g = FimPrimario(t, f + 2);
                if (g < 0) break;
                f = g;
            }
            return f;
        }

        static readonly HashSet<string> Operadores = new HashSet<string> { "=", "<>", "!=", "<", ">", "<=", ">=" };

        // a <op> b -> a <op> b COLLATE TSQL (and x BETWEEN a COLLATE TSQL AND b COLLATE TSQL) unless both sides are columns:
        // that collation compares a datetime with text as datetimes, as SQL Server converts the text side (datetime has the
        // higher precedence), e.g. CONVERT(VARCHAR(10), Data, 23) = @Data with @Data a DateTime.
        static void Comparacoes(List<Token> t)
        {
            for (int k = t.Count - 2; k >= 1; k--)
            {
                bool entre = t[k].E("BETWEEN");
                if (!entre && !(t[k].Tipo == TipoToken.Simbolo && Operadores.Contains(t[k].Texto)) || k >= 2 && t[k - 2].E("COLLATE")) continue;
                int ini = InicioTermo(t, k - 1), fim = FimTermo(t, k + 1), fim2 = -1;
                if (fim < 0) continue;
                if (entre && (fim + 2 >= t.Count || !t[fim + 1].E("AND") || (fim2 = FimTermo(t, fim + 2)) < 0)) continue;
                if (ini >= 0 && SoColuna(t, ini, k - 1) && SoColuna(t, k + 1, fim) && (fim2 < 0 || SoColuna(t, fim + 2, fim2))) continue;
                if (fim2 >= 0 && Comparavel(t, fim + 2, fim2)) t.InsertRange(fim2 + 1, new[] { N("COLLATE"), N("TSQL") });
                if (Comparavel(t, k + 1, fim)) t.InsertRange(fim + 1, new[] { N("COLLATE"), N("TSQL") });
            }
        }

        static bool SoColuna(List<Token> t, int ini, int fim)
        {
            for (int j = ini; j <= fim; j++)
                if (!(t[j].E(".") || t[j].Nome && !(t[j].Tipo == TipoToken.Nome && Palavras.Contains(t[j].Texto)))) return false;
            return true;
        }

        // Can t[ini..fim] be text (not a number, NULL or a product) without a collation of its own?
        static bool Comparavel(List<Token> t, int ini, int fim)
        {
            if (fim + 1 < t.Count && t[fim + 1].E("COLLATE") || t[ini].E("NULL")) return false;
            if (t.Skip(ini).Take(fim - ini + 1).All(x => x.Tipo == TipoToken.Numero || x.E("-") || x.E("+"))) return false;
            for (int j = ini, prof = 0; j <= fim; j++)
            {
                prof += t[j].E("(") ? 1 : t[j].E(")") ? -1 : 0;
                if (prof == 0 && (t[j].E("*") || t[j].E("/") || t[j].E("%"))) return false;
            }
            return true;
        }

        // x COLLATE CI_AI LIKE y (or x LIKE y COLLATE CI_AI) -> TSQL_LIKE_AI(x, y) (SQLite's LIKE ignores collations)
        static void SemAcento(List<Token> t)
        {
            for (int k = 1; k + 1 < t.Count; k++)
            {
                if (!t[k].E("LIKE")) continue;
                int fim = FimTermo(t, k + 1);
                if (fim < 0 || fim + 2 >= t.Count || !t[fim + 1].E("COLLATE") || !t[fim + 2].E("CI_AI")) continue;
                var colacao = t.GetRange(fim + 1, 2);
                t.RemoveRange(fim + 1, 2);
                t.InsertRange(t[k - 1].E("NOT") ? k - 1 : k, colacao);
                k += 2;
            }
            for (int k = 1; k + 3 < t.Count; k++)
            {
                if (!(t[k].E("COLLATE") && t[k + 1].E("CI_AI") && (t[k + 2].E("LIKE") || t[k + 2].E("NOT") && t[k + 3].E("LIKE")))) continue;
                bool nao = t[k + 2].E("NOT");
                int ini = InicioTermo(t, k - 1), fim = FimTermo(t, k + (nao ? 4 : 3));
                if (ini < 0 || fim < 0) continue;
                var novo = new List<Token>();
                if (nao) novo.Add(N("NOT"));
                novo.AddRange(new[] { N("TSQL_LIKE_AI"), S("(") });
                novo.AddRange(t.GetRange(ini, k - ini));
                novo.Add(S(","));
                novo.AddRange(t.GetRange(k + (nao ? 4 : 3), fim - k - (nao ? 3 : 2)));
                novo.Add(S(")"));
                t.RemoveRange(ini, fim - ini + 1);
                t.InsertRange(ini, novo);
            }
        }

        // SELECT [DISTINCT] TOP n ... -> SELECT [DISTINCT] ... LIMIT n, at the end of that same SELECT.
        static void Top(List<Token> t)
        {
            for (int i = 1; i < t.Count - 1; i++)
            {
                if (!t[i].E("TOP")) continue;
                int s = t[i - 1].E("DISTINCT") || t[i - 1].E("ALL") ? i - 2 : i - 1;
                if (s < 0 || !t[s].E("SELECT")) continue;
                int fimN = t[i + 1].E("(") ? Par(t, i + 1) : i + 1;
                var lim = new List<Token> { N("LIMIT") };
                lim.AddRange(t.GetRange(i + 1, fimN - i));
                t.RemoveRange(i, fimN - i + 1);
                bool composto = s > 0 && (t[s - 1].E("UNION") || t[s - 1].E("ALL") || t[s - 1].E("EXCEPT") || t[s - 1].E("INTERSECT"));
                int j = i, prof = 0;
                for (; j < t.Count; j++)
                {
                    if (t[j].E("(")) prof++;
                    else if (t[j].E(")")) { if (prof == 0) break; prof--; }
                    else if (prof == 0 && (t[j].E("UNION") || t[j].E("EXCEPT") || t[j].E("INTERSECT"))) { composto = true; break; }
                }
                if (composto) lim.Add(S(")"));
                t.InsertRange(j, lim);
                if (composto) t.InsertRange(s, Tokenizar("SELECT * FROM ("));
            }
        }

        // DELETE t WHERE ... -> DELETE FROM t WHERE ...; DELETE a FROM t a JOIN ... -> DELETE FROM t WHERE rowid IN (SELECT a.rowid FROM t a JOIN ...)
        static void Excluir(List<Token> t)
        {
            if (t.Count < 2 || !t[1].Nome || t[1].E("FROM")) return;
            if (t.Count > 2 && t[2].E("FROM"))
            {
                var alvo = t[1];
                var resto = t.GetRange(3, t.Count - 3);
                int k = resto.FindIndex(x => x.Nome && string.Equals(x.Texto, alvo.Texto, StringComparison.OrdinalIgnoreCase));
                var tabela = k > 1 && resto[k - 1].E("AS") ? resto[k - 2] : k > 0 && resto[k - 1].Nome ? resto[k - 1] : alvo;
                var novo = new List<Token> { t[0], N("FROM"), tabela, N("WHERE"), N("rowid"), N("IN"), S("("), N("SELECT"), alvo, S("."), N("rowid"), N("FROM") };
                novo.AddRange(resto);
                novo.Add(S(")"));
                t.Clear();
                t.AddRange(novo);
            }
            else t.Insert(1, N("FROM"));
        }

        // Is t[i] the start of an item of a select list?
        static bool NaLista(List<Token> t, int i)
        {
            for (int j = i - 1, prof = 0; j >= 0; j--)
            {
                if (t[j].E(")")) prof++;
                else if (t[j].E("(") && --prof < 0) return false;
                else if (prof == 0 && t[j].Tipo == TipoToken.Nome && Palavras.Contains(t[j].Texto) && !t[j].E("AS") && !t[j].E("DISTINCT") && !t[j].E("NULL") && !t[j].E("ALL"))
                    return t[j].E("SELECT") && (t[i - 1].E(",") || t[i - 1].E("SELECT") || t[i - 1].E("DISTINCT"));
                else if (prof == 0 && t[j].E("CASE")) return false;
            }
            return false;
        }

        // UPDATE x SET a = e, ... FROM <tables, x among them> [WHERE w] -> UPDATE t AS tsql_alvo SET (a, ...) =
        // (SELECT e, ... FROM <tables> WHERE x.rowid = tsql_alvo.rowid [AND (w)]) WHERE tsql_alvo.rowid IN (SELECT x.rowid FROM <tables> [WHERE w])
        static void Atualizar(List<Token> t)
        {
            int set = Nivel0(t, 0, "SET"), de = Nivel0(t, set, "FROM");
            if (set != 2 || de == t.Count) return;
            string alvo = t[1].Texto;
            int w = Nivel0(t, de, "WHERE"), k = t.FindIndex(de, x => x.Nome && x.Texto.Equals(alvo, StringComparison.OrdinalIgnoreCase));
            if (k < 0 || k > w) return;
            var tabela = k > de + 1 && t[k - 1].E("AS") ? t[k - 2] : k > de + 1 && t[k - 1].Nome && !Palavras.Contains(t[k - 1].Texto) ? t[k - 1] : t[k];
            var cols = new List<Token>();
            var exprs = new List<Token>();
            foreach (var a in Virgulas(t.GetRange(set + 1, de - set - 1)))
            {
                int igual = a.FindIndex(x => x.E("="));
                if (cols.Count > 0) { cols.Add(S(",")); exprs.Add(S(",")); }
                cols.Add(a[igual - 1]);                                       // x.a -> a
                exprs.AddRange(a.GetRange(igual + 1, a.Count - igual - 1));
            }
            var origem = t.GetRange(de, w - de);
            var filtro = t.GetRange(Math.Min(w + 1, t.Count), t.Count - Math.Min(w + 1, t.Count));
            var novo = new List<Token> { t[0], tabela, N("AS"), N("tsql_alvo"), N("SET"), S("(") };
            novo.AddRange(cols);
            novo.AddRange(new[] { S(")"), S("="), S("("), N("SELECT") });
            novo.AddRange(exprs);
            novo.AddRange(origem);
            novo.AddRange(Tokenizar("WHERE " + t[1] + ".rowid = tsql_alvo.rowid"));
            if (filtro.Count > 0) { novo.AddRange(new[] { N("AND"), S("(") }); novo.AddRange(filtro); novo.Add(S(")")); }
            novo.AddRange(Tokenizar(") WHERE tsql_alvo.rowid IN (SELECT " + t[1] + ".rowid"));
            novo.AddRange(t.GetRange(de, t.Count - de));
            novo.Add(S(")"));
            t.Clear();
            t.AddRange(novo);
        }

        // UPDATE ... SET a = .., a = ..: SQLite keeps the last value, SQL Server refuses the statement (error 264).
        static void SetUmaVez(List<Token> t)
        {
            int set = Nivel0(t, 0, "SET");
            if (set == t.Count) return;
            var colunas = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var a in Virgulas(t.GetRange(set + 1, Nivel0(t, set + 1, "FROM", "WHERE", "OUTPUT") - set - 1)))
            {
                var coluna = a.Take(Math.Max(0, a.FindIndex(x => x.E("=")))).LastOrDefault(x => x.Nome);   // x.a = .. and a += .. -> a
                if (coluna != null && !colunas.Add(coluna.Texto))
                    throw new SqlException("The column name '" + coluna.Texto + "' is specified more than once in the SET clause or column list of an INSERT. " +
                                           "A column cannot be assigned more than one value in the same clause.", null, 264);
            }
        }

        // OUTPUT INSERTED.a, ... [INTO @t] -> RETURNING a, ...; gives the table that receives the rows.
        static string Saida(List<Token> t)
        {
            int prof = 0, o = -1;
            for (int i = 0; i < t.Count && o < 0; i++)
            {
                prof += t[i].E("(") ? 1 : t[i].E(")") ? -1 : 0;
                if (prof == 0 && t[i].E("OUTPUT")) o = i;
            }
            if (o < 0) return null;
            int f = o + 1;
            while (f < t.Count && !(t[f].E("INTO") || t[f].E("VALUES") || t[f].E("SELECT") || t[f].E("WHERE") || t[f].E("FROM") || t[f].E("DEFAULT"))) f++;
            var cols = new List<Token>();
            for (int i = o + 1; i < f; i++)
            {
                // The INSERTED/DELETED prefix is dropped, and SQLite's RETURNING gives a row's
                // values after an UPDATE, so OUTPUT DELETED.x on an UPDATE returns the new value
                // here, where SQL Server returns the value from before the change.
                if ((t[i].E("INSERTED") || t[i].E("DELETED")) && i + 1 < f && t[i + 1].E(".")) { i++; continue; }
                cols.Add(t[i]);
            }
            string destino = null;
            if (f < t.Count && t[f].E("INTO"))
            {
                destino = t[f + 1].ToString();
                f += 2;
                // A column list after INTO @t is skipped; the command then inserts each row into
                // the table's columns in declared order, whereas SQL Server fills the listed
                // columns.
                if (f < t.Count && t[f].E("(")) f = Par(t, f) + 1;
            }
            t.RemoveRange(o, f - o);
            t.Add(N("RETURNING"));
            t.AddRange(cols);
            return destino;
        }
    }
}
