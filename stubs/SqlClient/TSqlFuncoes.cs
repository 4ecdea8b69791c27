// Stand-in for SQL Server's built-in functions, collations and type conversions, for the System.Data.SqlClient
// stand-in of this folder: T-SQL functions registered on each SQLite connection (Mono.Data.Sqlite), the
// conversion of parameter values into what SQLite stores, and of stored values into the CLR types that
// SqlClient would return for the column's declared SQL Server type.
// Stored forms: datetime/date 'yyyy-MM-dd HH:mm:ss.fff', time 'HH:mm:ss.fffffff', bit 0/1, money/decimal REAL (declared "real money").
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlClient
{
    internal static class TSqlFuncoes
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly DateTime Base = new DateTime(1900, 1, 1);
        static readonly Regex FormaData = new Regex(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3}$");
        static readonly Regex FormaHora = new Regex(@"^\d\d:\d\d:\d\d\.\d{7}$");

        static readonly string[] Formatos =
        {
            "yyyy-M-d H:m:s.FFFFFFF", "yyyy-M-d'T'H:m:s.FFFFFFF", "yyyy-M-d H:m", "yyyy-M-d", "yyyyMMdd", "yyyyMMdd H:m:s", "yyyyMMdd H:m",
            "yyyy/M/d H:m:s.FFFFFFF", "yyyy/M/d H:m", "yyyy/M/d", "M/d/yyyy H:m:s.FFFFFFF", "M/d/yyyy H:m", "M/d/yyyy h:m:s tt", "M/d/yyyy h:m tt",
            "M/d/yyyy h:m:stt", "M/d/yyyy h:mtt", "M/d/yyyy", "M-d-yyyy", "M.d.yyyy", "MMM d yyyy h:mmtt", "MMM d yyyy H:m:s", "MMM d yyyy",
            "H:m:s.FFFFFFF", "H:m", "h:m:s tt", "h:mtt"
        };

        /// <summary>
        /// The milliseconds are kept as given, so a datetime is not rounded to SQL Server's
        /// 1/300-second steps. A datetime2, which SQL Server keeps to 100 nanoseconds, loses its
        /// digits past the millisecond.
        /// </summary>
        public static string Texto(DateTime d) => d.ToString("yyyy-MM-dd HH:mm:ss.fff", Inv);
        public static string Texto(TimeSpan t) => t.ToString(@"hh\:mm\:ss\.fffffff", Inv);

        /// <summary>A value as datetime, the way SQL Server converts it (us_english: month/day/year).</summary>
        public static DateTime? Data(object v, int estilo = 0)
        {
            switch (v)
            {
                case null: case DBNull _: return null;
                case DateTime d: return d;
                case TimeSpan t: return Base + t;
                case long _: case int _: case double _: case decimal _: return Base.AddDays(Convert.ToDouble(v, Inv));
            }
            string s = Convert.ToString(v, Inv).Trim();
            if (s.Length == 0) return Base;                 // '' converts to 1900-01-01
            if (FormaData.IsMatch(s)) return DateTime.ParseExact(s, "yyyy-MM-dd HH:mm:ss.fff", Inv);
            s = Regex.Replace(s, @"\s+", " ");
            // hh:mi:ss:mmm (style 114): after a colon the milliseconds are thousandths
            s = Regex.Replace(s, @"(\d{1,2}:\d{1,2}:\d{1,2}):(\d{1,3})$", x => x.Groups[1].Value + "." + x.Groups[2].Value.PadLeft(3, '0'));
            string[] formatos = estilo == 103 || estilo == 3 ? new[] { "d/M/yyyy H:m:s.FFFFFFF", "d/M/yyyy H:m", "d/M/yyyy", "d/M/yy" }
                : estilo == 104 || estilo == 4 ? new[] { "d.M.yyyy H:m:s.FFFFFFF", "d.M.yyyy", "d.M.yy" }
                : estilo == 105 ? new[] { "d-M-yyyy H:m:s.FFFFFFF", "d-M-yyyy" } : Formatos;
            if (!DateTime.TryParseExact(s, formatos, Inv, DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.NoCurrentDateDefault, out var r)) return null;
            return r.Date == DateTime.MinValue.Date ? Base + r.TimeOfDay : r;
        }

        static DateTime DataOuErro(object v) => Data(v) ?? throw new InvalidCastException("Conversion failed when converting date and/or time from character string.");

        static bool Nulo(object v) => v == null || v is DBNull;
        static string Str(object v) => v is double d ? d.ToString("0.################", Inv) : Convert.ToString(v, Inv);

        static bool Numero(object v, out double n)
        {
            n = 0;
            if (v is long || v is double) { n = Convert.ToDouble(v, Inv); return true; }
            return v is string s && double.TryParse(s.Trim(), NumberStyles.Float, Inv, out n);
        }

        // ---------- values: parameters in, columns out ----------

        /// <summary>A parameter value as SQLite stores it; tipo is the SqlDbType the code set, if any.</summary>
        public static object ParaSqlite(object v, SqlDbType? tipo)
        {
            // an untyped text value in a date form (AddWithValue("@d", "2024/03/10 00:00:00")): the stored ISO form, as the
            // date literals of the SQL text (TSql.Logicos), so that it compares with datetime columns as SQL Server converts it
            if (v is string u && tipo == null && (TSql.DataMdy.IsMatch(u.Trim()) || TSql.DataIso.IsMatch(u.Trim())) && Data(u) is DateTime ud) v = ud;
            if (v is string s && tipo != null)
                switch (tipo)
                {
                    case SqlDbType.DateTime: case SqlDbType.SmallDateTime: case SqlDbType.DateTime2: case SqlDbType.Date:
                        // as SqlClient converts a text value (Convert.ChangeType): in the thread's culture first
                        v = (DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.None, out var dc) ? dc : Data(s)) ?? (object)s; break;
                    case SqlDbType.Time: v = TimeSpan.TryParse(s, Inv, out var h) ? h : (object)s; break;
                    case SqlDbType.Bit: v = s.Trim() == "1" || s.Trim().Equals("true", StringComparison.OrdinalIgnoreCase); break;
                    case SqlDbType.Int: case SqlDbType.BigInt: case SqlDbType.SmallInt: case SqlDbType.TinyInt:
                        v = long.TryParse(s.Trim(), NumberStyles.Integer, Inv, out var l) ? l : (object)s; break;
                    case SqlDbType.Decimal: case SqlDbType.Money: case SqlDbType.SmallMoney: case SqlDbType.Float: case SqlDbType.Real:
                        // as SqlClient converts a text value (Convert.ChangeType): in the thread's culture
                        v = double.TryParse(s.Trim(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out var d) ? d : (object)s; break;
                }
            switch (v)
            {
                case null: case DBNull _: return DBNull.Value;
                case DateTime d:
                    if (d.Year < 1753 && tipo != SqlDbType.Date && tipo != SqlDbType.DateTime2)
                        throw new SqlTypes.SqlTypeException("SqlDateTime overflow. Must be between 1/1/1753 12:00:00 AM and 12/31/9999 11:59:59 PM.");
                    return Texto(tipo == SqlDbType.Date ? d.Date : d);
                case DateTimeOffset o: return Texto(o.DateTime);
                case SqlTypes.SqlDateTime sd: return sd.IsNull ? DBNull.Value : ParaSqlite(sd.Value, tipo);
                case TimeSpan t: return Texto(t);
                case bool b: return b ? 1L : 0L;
                case string _: case byte[] _: return v;
                case char c: return c.ToString();
                case Guid g: return g.ToString();
                // Decimal and money values go in as doubles, so past about 15 significant digits
                // they lose precision, where SQL Server stores them exactly.
                case decimal _: case double _: case float _: return Convert.ToDouble(v, Inv);
                case Enum _: case byte _: case sbyte _: case short _: case ushort _: case int _: case uint _: case long _: case ulong _:
                    return Convert.ToInt64(v, Inv);
                default: return Convert.ToString(v, Inv);
            }
        }

        /// <summary>The CLR type SqlClient returns for a declared SQL Server type; null when there is none (an expression).</summary>
        public static Type Tipo(string declarado, out int escala)
        {
            escala = 0;
            if (string.IsNullOrWhiteSpace(declarado)) return null;
            var m = Regex.Match(declarado.Trim().ToLowerInvariant(), @"^(?:real\s+)?(\w+)\s*(\(\s*\d+\s*(,\s*(\d+)\s*)?\))?");   // "real money": see TSql.Coluna
            if (m.Groups[4].Success) escala = int.Parse(m.Groups[4].Value, Inv);
            switch (m.Groups[1].Value)
            {
                case "bit": return typeof(bool);
                case "tinyint": return typeof(byte);
                case "smallint": return typeof(short);
                case "int": case "integer": return typeof(int);
                case "bigint": return typeof(long);
                case "money": case "smallmoney": escala = 4; return typeof(decimal);
                case "decimal": case "numeric": return typeof(decimal);
                case "float": return typeof(double);
                case "real": return typeof(float);
                case "date": case "datetime": case "datetime2": case "smalldatetime": case "datetimeoffset": return typeof(DateTime);
                case "time": return typeof(TimeSpan);
                case "char": case "varchar": case "nchar": case "nvarchar": case "text": case "ntext": case "sysname": case "xml": return typeof(string);
                case "uniqueidentifier": return typeof(Guid);
                case "binary": case "varbinary": case "image": case "timestamp": case "rowversion": case "blob": return typeof(byte[]);
                default: return null;
            }
        }

        /// <summary>A stored value as the CLR type of its column; tipo null: typed by the value (expressions).</summary>
        public static object ParaClr(object v, Type tipo, int escala)
        {
            if (Nulo(v)) return DBNull.Value;
            if (tipo == null)
            {
                switch (v)
                {
                    case long l: return l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : l;
                    case double d: return Math.Abs(d) < 7.9e27 ? (object)Convert.ToDecimal(d, Inv) : d;
                    case string s: return FormaData.IsMatch(s) ? Data(s) : FormaHora.IsMatch(s) ? TimeSpan.Parse(s, Inv) : (object)s;
                    default: return v;
                }
            }
            if (tipo == typeof(string)) return Str(v);
            if (tipo == typeof(DateTime)) return Data(v) ?? v;
            if (tipo == typeof(TimeSpan)) return v is string h && TimeSpan.TryParse(h, Inv, out var t) ? t : Data(v)?.TimeOfDay ?? v;
            if (tipo == typeof(bool)) return v is string b ? b.Trim() == "1" || b.Trim().Equals("true", StringComparison.OrdinalIgnoreCase) : Convert.ToDouble(v, Inv) != 0;
            if (tipo == typeof(Guid)) return v is byte[] g ? new Guid(g) : new Guid(Str(v));
            if (tipo == typeof(byte[])) return v as byte[] ?? Encoding.UTF8.GetBytes(Str(v));
            if (v is string n) { if (!Numero(n, out var x)) return v; v = x; }
            if (tipo != typeof(decimal)) return Convert.ChangeType(v, tipo, Inv);
            decimal valor = Math.Round(Convert.ToDecimal(v, Inv), escala, MidpointRounding.AwayFromZero);
            return decimal.Parse(valor.ToString("F" + escala, Inv), Inv);          // with the column's scale, as SqlClient gives it
        }

        // ---------- T-SQL functions ----------

        public static object Somar(object a, object b, int sinal)
        {
            if (Nulo(a) || Nulo(b)) return null;
            bool dataA = a is string sa && FormaData.IsMatch(sa), dataB = b is string sb && FormaData.IsMatch(sb);
            bool numA = a is long || a is double, numB = b is long || b is double;
            if ((dataA && (numB || dataB)) || (dataB && numA))
                return Texto(Base.AddDays((dataA ? (DataOuErro(a) - Base).TotalDays : Convert.ToDouble(a, Inv)) + sinal * (dataB ? (DataOuErro(b) - Base).TotalDays : Convert.ToDouble(b, Inv))));
            if ((numA || numB) && Numero(a, out var x) && Numero(b, out var y))
            {
                // Whole numbers add as 64-bit values, so an int sum past the int range gives a
                // long here instead of SQL Server's arithmetic overflow error.
                if (!(a is double) && !(b is double) && x % 1 == 0 && y % 1 == 0 && Math.Abs(x) < 9e15 && Math.Abs(y) < 9e15) return (long)x + sinal * (long)y;
                return x + sinal * y;
            }
            // Text that is not a number, added to a number, is concatenated here ('a' + 1 gives
            // 'a1'); SQL Server converts the text to int and raises a conversion error.
            if (sinal > 0) return Str(a) + Str(b);
            throw new InvalidCastException("Operand data type varchar is invalid for subtract operator.");
        }

        static int Unidade(string u, out long ticks)
        {
            ticks = 0;
            switch (u.ToLowerInvariant())
            {
                case "year": case "yy": case "yyyy": return 1;
                case "quarter": case "qq": case "q": return 2;
                case "month": case "mm": case "m": return 3;
                case "dayofyear": case "dy": case "y": return 4;
                case "day": case "dd": case "d": return 5;
                case "week": case "wk": case "ww": return 6;
                case "weekday": case "dw": case "w": return 7;
                case "hour": case "hh": ticks = TimeSpan.TicksPerHour; return 8;
                case "minute": case "mi": case "n": ticks = TimeSpan.TicksPerMinute; return 9;
                case "second": case "ss": case "s": ticks = TimeSpan.TicksPerSecond; return 10;
                case "millisecond": case "ms": ticks = TimeSpan.TicksPerMillisecond; return 11;
                default: throw new ArgumentException("'" + u + "' is not a recognized datepart option.");
            }
        }

        public static object DateAdd(object unidade, object n, object data)
        {
            if (Nulo(n) || Nulo(data)) return null;
            var d = DataOuErro(data);
            int q = (int)Math.Truncate(Convert.ToDouble(n, Inv));
            switch (Unidade(Str(unidade), out var ticks))
            {
                case 1: return Texto(d.AddYears(q));
                case 2: return Texto(d.AddMonths(3 * q));
                case 3: return Texto(d.AddMonths(q));
                case 6: return Texto(d.AddDays(7 * q));
                case 4: case 5: case 7: return Texto(d.AddDays(q));
                default: return Texto(d.AddTicks(ticks * q));
            }
        }

        // DATEDIFF counts the boundaries crossed, as T-SQL does.
        public static object DateDiff(object unidade, object inicio, object fim)
        {
            if (Nulo(inicio) || Nulo(fim)) return null;
            DateTime a = DataOuErro(inicio), b = DataOuErro(fim);
            switch (Unidade(Str(unidade), out var ticks))
            {
                case 1: return (long)(b.Year - a.Year);
                case 2: return (long)(b.Year * 4 + (b.Month - 1) / 3 - a.Year * 4 - (a.Month - 1) / 3);
                case 3: return (long)(b.Year * 12 + b.Month - a.Year * 12 - a.Month);
                case 6: return (long)(Math.Floor((b.Date - Base.AddDays(-1)).TotalDays / 7) - Math.Floor((a.Date - Base.AddDays(-1)).TotalDays / 7));
                case 4: case 5: case 7: return (long)(b.Date - a.Date).TotalDays;
                // The count is a long, so a span too wide for int (milliseconds over about 24
                // days) gives a number here instead of SQL Server's DATEDIFF overflow error.
                default: return b.Ticks / ticks - a.Ticks / ticks;
            }
        }

        public static object DatePart(object unidade, object data)
        {
            if (Nulo(data)) return null;
            var d = DataOuErro(data);
            switch (Unidade(Str(unidade), out _))
            {
                case 1: return (long)d.Year;
                case 2: return (long)((d.Month - 1) / 3 + 1);
                case 3: return (long)d.Month;
                case 4: return (long)d.DayOfYear;
                case 5: return (long)d.Day;
                case 6: return (long)((d.DayOfYear + (int)new DateTime(d.Year, 1, 1).DayOfWeek - 1) / 7 + 1);
                case 7: return (long)d.DayOfWeek + 1;          // DATEFIRST 7 (us_english): Sunday = 1
                case 8: return (long)d.Hour;
                case 9: return (long)d.Minute;
                case 10: return (long)d.Second;
                default: return (long)d.Millisecond;
            }
        }

        /// <summary>CONVERT(tipo, v, estilo) and CAST(v AS tipo).</summary>
        public static object Converter(string tipo, object v, int estilo)
        {
            if (Nulo(v)) return null;
            var m = Regex.Match(tipo.Trim().ToLowerInvariant(), @"^(\w+)\s*(\(\s*(\w+)\s*(,\s*(\d+)\s*)?\))?");
            string nome = m.Groups[1].Value;
            int? tamanho = m.Groups[3].Success && m.Groups[3].Value != "max" ? int.Parse(m.Groups[3].Value, Inv) : (int?)null;
            int escala = m.Groups[5].Success ? int.Parse(m.Groups[5].Value, Inv) : 0;
            switch (nome)
            {
                case "char": case "varchar": case "nchar": case "nvarchar": case "text": case "ntext": case "sysname":
                    string s;
                    if (v is string t && FormaData.IsMatch(t))
                        s = FormatarData(Data(v).Value, estilo);
                    else if (v is string h && FormaHora.IsMatch(h))
                        s = estilo == 108 || estilo == 8 ? h.Substring(0, 8) : h;
                    else s = Str(v);
                    int lim = tamanho ?? (m.Groups[2].Success ? int.MaxValue : 30);
                    return s.Length > lim ? s.Substring(0, lim) : s;
                case "date": return Texto(DataEstilo(v, estilo).Date);
                case "datetime": case "datetime2": case "datetimeoffset": return Texto(DataEstilo(v, estilo));
                // Rounding goes by whole seconds, so 29.999 seconds rounds down here; SQL Server
                // rounds up from 29.999 seconds.
                case "smalldatetime": var sd = DataEstilo(v, estilo); return Texto(sd.AddSeconds(sd.Second >= 30 ? 60 - sd.Second : -sd.Second).AddMilliseconds(-sd.Millisecond));
                case "time": return Texto(v is string th && TimeSpan.TryParse(th, Inv, out var ts) ? ts : DataEstilo(v, estilo).TimeOfDay);
                // Any text other than '0' or 'false' gives 1 here; SQL Server accepts only numeric
                // text and 'TRUE' or 'FALSE', and raises a conversion error for other text.
                case "bit": return v is string b ? (b.Trim() == "0" || b.Trim().Equals("false", StringComparison.OrdinalIgnoreCase) ? 0L : 1L) : Convert.ToDouble(v, Inv) != 0 ? 1L : 0L;
                case "int": case "bigint": case "smallint": case "tinyint":
                    // Text such as '1.5' truncates to 1 here, where SQL Server refuses to convert
                    // it to int. A stored datetime truncates to its day count, where SQL Server
                    // rounds up from noon. No range is checked, so CONVERT(tinyint, 300) gives 300
                    // instead of an overflow error.
                    return (long)Math.Truncate(v is string d && FormaData.IsMatch(d) ? (DataOuErro(d) - Base).TotalDays : Numero(v, out var x) ? x
                        : throw new InvalidCastException("Conversion failed when converting the varchar value '" + v + "' to data type int."));
                case "decimal": case "numeric": case "money": case "smallmoney": case "float": case "real":
                    if (!Numero(v, out var y)) throw new InvalidCastException("Error converting data type varchar to numeric.");
                    // Precision is not checked, so a value too large for decimal(p, s) is returned
                    // instead of raising SQL Server's arithmetic overflow error.
                    return nome == "float" || nome == "real" ? y : Math.Round(y, nome.EndsWith("money") ? 4 : escala, MidpointRounding.AwayFromZero);
                // Any other target type, uniqueidentifier and varbinary among them, returns the
                // value unconverted, where SQL Server converts it.
                default: return v;
            }
        }

        static DateTime DataEstilo(object v, int estilo) => (v is string s ? Data(s, estilo) : Data(v)) ?? throw new InvalidCastException("Conversion failed when converting date and/or time from character string.");

        static string FormatarData(DateTime d, int estilo)
        {
            switch (estilo)
            {
                case 1: return d.ToString("MM/dd/yy", Inv);
                case 101: return d.ToString("MM/dd/yyyy", Inv);
                case 2: return d.ToString("yy.MM.dd", Inv);
                case 102: return d.ToString("yyyy.MM.dd", Inv);
                case 3: return d.ToString("dd/MM/yy", Inv);
                case 103: return d.ToString("dd/MM/yyyy", Inv);
                case 4: return d.ToString("dd.MM.yy", Inv);
                case 104: return d.ToString("dd.MM.yyyy", Inv);
                case 105: return d.ToString("dd-MM-yyyy", Inv);
                case 106: return d.ToString("dd MMM yyyy", Inv);
                case 107: return d.ToString("MMM dd, yyyy", Inv);
                case 8: case 24: case 108: return d.ToString("HH:mm:ss", Inv);
                case 110: return d.ToString("MM-dd-yyyy", Inv);
                case 111: return d.ToString("yyyy/MM/dd", Inv);
                case 112: return d.ToString("yyyyMMdd", Inv);
                case 114: return d.ToString("HH:mm:ss:fff", Inv);
                case 20: case 120: return d.ToString("yyyy-MM-dd HH:mm:ss", Inv);
                case 21: case 25: case 121: return Texto(d);
                case 23: return d.ToString("yyyy-MM-dd", Inv);
                case 126: return d.ToString("yyyy-MM-dd'T'HH:mm:ss.fff", Inv);
                default:   // 0 / 100: "Jan  5 2024 10:30AM"
                    return d.ToString("MMM", Inv) + " " + d.Day.ToString(Inv).PadLeft(2) + " " + d.ToString("yyyy", Inv) + " "
                        + d.ToString("h:mm", Inv).PadLeft(5) + d.ToString("tt", Inv);
            }
        }

        public static object Substring(object v, object inicio, object tamanho)
        {
            if (Nulo(v) || Nulo(inicio) || Nulo(tamanho)) return null;
            string s = Str(v);
            long i = Convert.ToInt64(inicio, Inv), n = Convert.ToInt64(tamanho, Inv);
            if (n < 0) throw new ArgumentException("Invalid length parameter passed to the substring function.");
            if (i < 1) { n += i - 1; i = 1; }
            if (n <= 0 || i > s.Length) return "";
            return s.Substring((int)i - 1, (int)Math.Min(n, s.Length - i + 1));
        }

        public static object CharIndex(object procurado, object v, object inicio)
        {
            if (Nulo(procurado) || Nulo(v)) return null;
            string p = Str(procurado), s = Str(v);
            int de = Nulo(inicio) ? 0 : Math.Max(0, Convert.ToInt32(inicio, Inv) - 1);
            if (p.Length == 0 || de >= s.Length) return 0L;
            return (long)(Inv.CompareInfo.IndexOf(s, p, de, CompareOptions.IgnoreCase) + 1);
        }

        public static object StrFixo(object v, object tamanho, object decimais)
        {
            if (Nulo(v)) return null;
            int n = Nulo(tamanho) ? 10 : Convert.ToInt32(tamanho, Inv), c = Nulo(decimais) ? 0 : Math.Min(16, Convert.ToInt32(decimais, Inv));
            string s = Math.Round(Convert.ToDouble(v, Inv), c, MidpointRounding.AwayFromZero).ToString("F" + c, Inv);
            return s.Length > n ? new string('*', n) : s.PadLeft(n);
        }

        public static object Len(object v) => Nulo(v) ? null : (object)(long)Str(v).TrimEnd(' ').Length;
        public static object Esquerda(object v, object n) => Nulo(v) || Nulo(n) ? null : Substring(v, 1L, n);
        /// <summary>
        /// A negative count takes nothing and gives '', where SQL Server's RIGHT raises an invalid
        /// length error.
        /// </summary>
        public static object Direita(object v, object n) => Nulo(v) || Nulo(n) ? null : (object)new string(Str(v).Reverse().Take(Convert.ToInt32(n, Inv)).Reverse().ToArray());
        /// <summary>
        /// A negative count gives '' here; SQL Server's REPLICATE gives NULL.
        /// </summary>
        public static object Replicar(object v, object n) => Nulo(v) || Nulo(n) ? null : string.Concat(Enumerable.Repeat(Str(v), Math.Max(0, Convert.ToInt32(n, Inv))));
        /// <summary>
        /// Text with a dollar sign, such as '$12', gives 0 here because the invariant culture's
        /// currency sign is not '$'; SQL Server's ISNUMERIC gives 1.
        /// </summary>
        public static object EhNumero(object v) => v is long || v is double || v is string s && s.Trim().Length > 0 && decimal.TryParse(s, NumberStyles.Any, Inv, out _) ? 1L : 0L;
        /// <summary>
        /// Text always counts two bytes per character, as nvarchar does, and every number counts
        /// eight; SQL Server gives a varchar one byte per character and an int four.
        /// </summary>
        public static object DataLength(object v) => Nulo(v) ? null : v is byte[] b ? (long)b.Length : v is string s ? 2L * s.Length : (object)8L;
        public static object Concat(object[] a) => string.Concat(a.Select(x => Nulo(x) ? "" : Str(x)));

        /// <summary>STUFF(s, inicio, n, novo): s with n characters from inicio replaced by novo (NULL when inicio is outside s).</summary>
        public static object Stuff(object v, object inicio, object n, object novo)
        {
            if (Nulo(v) || Nulo(inicio) || Nulo(n)) return null;
            string s = Str(v);
            int i = Convert.ToInt32(inicio, Inv), q = Convert.ToInt32(n, Inv);
            if (i < 1 || i > s.Length || q < 0) return null;
            return s.Remove(i - 1, Math.Min(q, s.Length - i + 1)).Insert(i - 1, Nulo(novo) ? "" : Str(novo));
        }

        /// <summary>dbo.fn_extrairnumero(s), the database's own function: the digits of s (a CPF/CNPJ without its punctuation).</summary>
        public static object ExtrairNumero(object v) => Nulo(v) ? null : new string(Str(v).Where(char.IsDigit).ToArray());

        /// <summary>Information on a declared type for the INFORMATION_SCHEMA views: 0 DATA_TYPE, 1 length, 2 precision, 3 scale.</summary>
        public static object InfoTipo(object declarado, object parte)
        {
            var m = Regex.Match(Str(declarado).Trim().ToLowerInvariant(), @"^(?:real\s+)?(\w+)\s*(\(\s*(\w+)\s*(,\s*(\d+)\s*)?\))?");
            string nome = m.Groups[1].Value, a = m.Groups[3].Value;
            bool texto = Tipo(nome, out _) == typeof(string);
            switch (Convert.ToInt32(parte, Inv))
            {
                case 0: return nome == "integer" ? "int" : nome;   // the identity column (INTEGER PRIMARY KEY) is an int
                case 1: return !texto ? null : a == "max" || nome.EndsWith("text") ? -1L : a.Length > 0 ? (object)long.Parse(a, Inv) : 1L;
                case 2: return nome == "decimal" || nome == "numeric" ? (a.Length > 0 ? long.Parse(a, Inv) : 18L) : nome == "int" || nome == "integer" ? 10L : nome == "bigint" ? 19L
                        : nome == "smallint" ? 5L : nome == "tinyint" ? 3L : nome == "money" ? 19L : nome == "float" ? 53L : nome == "real" ? 24L : (object)null;
                default: return nome == "decimal" || nome == "numeric" ? (m.Groups[5].Success ? long.Parse(m.Groups[5].Value, Inv) : 0L)
                        : nome == "money" ? 4L : nome.Contains("int") ? 0L : (object)null;
            }
        }

        // ---------- LIKE and collations ----------

        static readonly ConcurrentDictionary<string, Regex> padroes = new ConcurrentDictionary<string, Regex>();

        public static string SemAcento(string s) =>
            new string(s.Normalize(NormalizationForm.FormD).Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark).ToArray());

        /// <summary>T-SQL LIKE (%, _, [set], [^set]), case-insensitive as the server's collation.</summary>
        public static object Like(object padrao, object v, object escape, bool semAcento)
        {
            if (Nulo(padrao) || Nulo(v)) return null;
            string p = Str(padrao), s = Str(v);
            if (semAcento) { p = SemAcento(p); s = SemAcento(s); }
            string esc = Nulo(escape) ? "" : Str(escape);
            var re = padroes.GetOrAdd(esc + "\u0001" + p, _ =>
            {
                var sb = new StringBuilder("^");
                for (int i = 0; i < p.Length; i++)
                {
                    char c = p[i];
                    if (esc.Length > 0 && c == esc[0] && i + 1 < p.Length) sb.Append(Regex.Escape(p[++i].ToString()));
                    else if (c == '%') sb.Append(".*");
                    else if (c == '_') sb.Append('.');
                    else if (c == '[' && p.IndexOf(']', i + 1) > i + 1)
                    {
                        int f = p.IndexOf(']', i + 1);
                        string dentro = p.Substring(i + 1, f - i - 1);
                        bool nao = dentro.StartsWith("^");
                        sb.Append('[').Append(nao ? "^" : "").Append(Regex.Escape(nao ? dentro.Substring(1) : dentro).Replace("\\-", "-").Replace("]", "\\]")).Append(']');
                        i = f;
                    }
                    else sb.Append(Regex.Escape(c.ToString()));
                }
                return new Regex(sb.Append('$').ToString(), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Singleline);
            });
            return re.IsMatch(s) ? 1L : 0L;
        }

        public static int Comparar(string a, string b, bool semAcento) =>
            string.Compare(a.TrimEnd(' '), b.TrimEnd(' '), Inv, CompareOptions.IgnoreCase | (semAcento ? CompareOptions.IgnoreNonSpace : 0));

        /// <summary>Collation TSQL (TSql.Comparacoes): a datetime (the stored form) against text compares as datetimes, the text
        /// converted as SQL Server converts it (datetime has the higher precedence); other text as NOCASE.</summary>
        public static int CompararValores(string a, string b)
        {
            bool da = a.Length == 23 && FormaData.IsMatch(a), db = b.Length == 23 && FormaData.IsMatch(b);
            if (da != db && Data(da ? b : a) is DateTime d)
                return da ? DateTime.Compare(Data(a).Value, d) : DateTime.Compare(d, Data(b).Value);
            return Comparar(a, b, false);
        }

        // Bound to each SQLite connection through the native library itself, with static callbacks (the function's index in
        // its table as the user data): Mono.Data.Sqlite's own binding (SqliteFunction) marshals instance delegates, which
        // Mono 6.8 aborts on (marshal.c, delegate_hash_table_add) once the web application's AppDomain has been recycled.
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate void Escalar(IntPtr contexto, int n, IntPtr argumentos);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate int Colacao(IntPtr indice, int n1, IntPtr s1, int n2, IntPtr s2);
        static readonly Escalar escalar = ChamarFuncao;
        static readonly Colacao colacao = ChamarColacao;
        static readonly IntPtr Transiente = new IntPtr(-1);    // SQLITE_TRANSIENT: SQLite copies the value
        static readonly FieldInfo CampoSql = typeof(SqliteConnection).GetField("_sql", BindingFlags.NonPublic | BindingFlags.Instance);
        static readonly FieldInfo CampoBanco = typeof(SqliteConnection).Assembly.GetType("Mono.Data.Sqlite.SQLite3").GetField("_sql", BindingFlags.NonPublic | BindingFlags.Instance);
        static readonly FieldInfo CampoPonteiro = typeof(CriticalHandle).GetField("handle", BindingFlags.NonPublic | BindingFlags.Instance);

        [DllImport("sqlite3", CallingConvention = CallingConvention.Cdecl)] static extern int sqlite3_create_function_v2(IntPtr db, byte[] nome, int n, int codificacao, IntPtr app, Escalar f, IntPtr passo, IntPtr fim, IntPtr destruir);
        [DllImport("sqlite3", CallingConvention = CallingConvention.Cdecl)] static extern int sqlite3_create_collation_v2(IntPtr db, byte[] nome, int codificacao, IntPtr app, Colacao f, IntPtr destruir);
        [DllImport("sqlite3", CallingConvention = CallingConvention.Cdecl)] static extern IntPtr sqlite3_user_data(IntPtr contexto);
        [DllImport("sqlite3", CallingConvention = CallingConvention.Cdecl)] static extern int sqlite3_value_type(IntPtr v);
        [DllImport("sqlite3", CallingConvention = CallingConvention.Cdecl)] static extern long sqlite3_value_int64(IntPtr v);
        [DllImport("sqlite3", CallingConvention = CallingConvention.Cdecl)] static extern double sqlite3_value_double(IntPtr v);
        [DllImport("sqlite3", CallingConvention = CallingConvention.Cdecl)] static extern IntPtr sqlite3_value_text(IntPtr v);
        [DllImport("sqlite3", CallingConvention = CallingConvention.Cdecl)] static extern IntPtr sqlite3_value_blob(IntPtr v);
        [DllImport("sqlite3", CallingConvention = CallingConvention.Cdecl)] static extern int sqlite3_value_bytes(IntPtr v);
        [DllImport("sqlite3", CallingConvention = CallingConvention.Cdecl)] static extern void sqlite3_result_null(IntPtr contexto);
        [DllImport("sqlite3", CallingConvention = CallingConvention.Cdecl)] static extern void sqlite3_result_int64(IntPtr contexto, long v);
        [DllImport("sqlite3", CallingConvention = CallingConvention.Cdecl)] static extern void sqlite3_result_double(IntPtr contexto, double v);
        [DllImport("sqlite3", CallingConvention = CallingConvention.Cdecl)] static extern void sqlite3_result_text(IntPtr contexto, byte[] v, int n, IntPtr destruir);
        [DllImport("sqlite3", CallingConvention = CallingConvention.Cdecl)] static extern void sqlite3_result_blob(IntPtr contexto, byte[] v, int n, IntPtr destruir);
        [DllImport("sqlite3", CallingConvention = CallingConvention.Cdecl)] static extern void sqlite3_result_error(IntPtr contexto, byte[] v, int n);

        static byte[] Utf8(string s) => Encoding.UTF8.GetBytes(s + "\0");
        static byte[] Bytes(IntPtr p, int n) { var b = new byte[n]; if (n > 0) Marshal.Copy(p, b, 0, n); return b; }

        /// <summary>Binds the functions and collations below to a SQLite connection just opened.</summary>
        public static void Registrar(SqliteConnection conexao)
        {
            var db = (IntPtr)CampoPonteiro.GetValue(CampoBanco.GetValue(CampoSql.GetValue(conexao)));   // its sqlite3*
            for (int i = 0; i < Funcoes.Length; i++)
            {
                int rc = sqlite3_create_function_v2(db, Utf8(Funcoes[i].Nome), Funcoes[i].Args, 1, (IntPtr)i, escalar, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
                if (rc != 0) throw new SqliteException(rc, "sqlite3_create_function_v2 " + Funcoes[i].Nome);
            }
            for (int i = 0; i < Colacoes.Length; i++)
            {
                int rc = sqlite3_create_collation_v2(db, Utf8(Colacoes[i].Nome), 1, (IntPtr)i, colacao, IntPtr.Zero);
                if (rc != 0) throw new SqliteException(rc, "sqlite3_create_collation_v2 " + Colacoes[i].Nome);
            }
        }

        // The arguments as Mono.Data.Sqlite gave them (long, double, string, byte[], DBNull); the result as it set it.
        static void ChamarFuncao(IntPtr contexto, int n, IntPtr argumentos)
        {
            var a = new object[n];
            for (int i = 0; i < n; i++)
            {
                IntPtr v = Marshal.ReadIntPtr(argumentos, i * IntPtr.Size);
                switch (sqlite3_value_type(v))
                {
                    case 1: a[i] = sqlite3_value_int64(v); break;
                    case 2: a[i] = sqlite3_value_double(v); break;
                    case 3: a[i] = Encoding.UTF8.GetString(Bytes(sqlite3_value_text(v), sqlite3_value_bytes(v))); break;
                    case 4: a[i] = Bytes(sqlite3_value_blob(v), sqlite3_value_bytes(v)); break;
                    default: a[i] = DBNull.Value; break;
                }
            }
            object r;
            try { r = Funcoes[(int)sqlite3_user_data(contexto)].Calcular(a); }
            catch (Exception e) { r = e; }      // the statement's error
            var tipo = Convert.GetTypeCode(r);
            if (r == null || r is DBNull) sqlite3_result_null(contexto);
            else if (r is Exception e) sqlite3_result_error(contexto, Utf8(e.Message), -1);
            else if (r is byte[] b) sqlite3_result_blob(contexto, b, b.Length, Transiente);
            else if (tipo >= TypeCode.Boolean && tipo <= TypeCode.UInt64) sqlite3_result_int64(contexto, Convert.ToInt64(r, Inv));
            else if (tipo >= TypeCode.Single && tipo <= TypeCode.Decimal) sqlite3_result_double(contexto, Convert.ToDouble(r, Inv));
            else { var s = Utf8(r.ToString()); sqlite3_result_text(contexto, s, s.Length - 1, Transiente); }
        }

        static int ChamarColacao(IntPtr indice, int n1, IntPtr s1, int n2, IntPtr s2) =>
            Colacoes[(int)indice].Comparar(Encoding.UTF8.GetString(Bytes(s1, n1)), Encoding.UTF8.GetString(Bytes(s2, n2)));

        /// <summary>
        /// OBJECT_NAME gives back its argument unchanged, where SQL Server looks up the name of the
        /// object with that id.
        /// </summary>
        static readonly (string Nome, int Args, Func<object[], object> Calcular)[] Funcoes =
        {
            ("GETDATE", 0, a => Texto(DateTime.Now)),
            ("YEAR", 1, a => DatePart("year", a[0])),
            ("MONTH", 1, a => DatePart("month", a[0])),
            ("DAY", 1, a => DatePart("day", a[0])),
            ("DATEADD", 3, a => DateAdd(a[0], a[1], a[2])),
            ("DATEDIFF", 3, a => DateDiff(a[0], a[1], a[2])),
            ("DATEPART", 2, a => DatePart(a[0], a[1])),
            ("CONVERT", 2, a => Converter(Str(a[0]), a[1], 0)),
            ("CONVERT", 3, a => Converter(Str(a[0]), a[1], Nulo(a[2]) ? 0 : Convert.ToInt32(a[2], Inv))),
            ("TSQL_CAST", 2, a => Converter(Str(a[1]), a[0], 0)),
            ("TSQL_ADD", 2, a => Somar(a[0], a[1], 1)),
            ("TSQL_SUB", 2, a => Somar(a[0], a[1], -1)),
            ("LEN", 1, a => Len(a[0])),
            ("TSQL_LEFT", 2, a => Esquerda(a[0], a[1])),
            ("TSQL_RIGHT", 2, a => Direita(a[0], a[1])),
            ("SUBSTRING", 3, a => Substring(a[0], a[1], a[2])),
            ("CHARINDEX", 2, a => CharIndex(a[0], a[1], null)),
            ("CHARINDEX", 3, a => CharIndex(a[0], a[1], a[2])),
            ("STR", 1, a => StrFixo(a[0], null, null)),
            ("STR", 2, a => StrFixo(a[0], a[1], null)),
            ("STR", 3, a => StrFixo(a[0], a[1], a[2])),
            ("REPLICATE", 2, a => Replicar(a[0], a[1])),
            ("SPACE", 1, a => Replicar(" ", a[0])),
            ("ISNUMERIC", 1, a => EhNumero(a[0])),
            ("DATALENGTH", 1, a => DataLength(a[0])),
            ("CONCAT", -1, a => Concat(a)),
            ("UPPER", 1, a => Nulo(a[0]) ? null : Str(a[0]).ToUpperInvariant()),
            ("LOWER", 1, a => Nulo(a[0]) ? null : Str(a[0]).ToLowerInvariant()),
            ("STUFF", 4, a => Stuff(a[0], a[1], a[2], a[3])),
            ("fn_extrairnumero", 1, a => ExtrairNumero(a[0])),
            ("OBJECT_NAME", 1, a => a[0]),
            ("TSQL_TIPO", 2, a => InfoTipo(a[0], a[1])),
            ("LIKE", 2, a => Like(a[0], a[1], null, false)),
            ("LIKE", 3, a => Like(a[0], a[1], a[2], false)),
            ("TSQL_LIKE_AI", 2, a => Like(a[1], a[0], null, true)),
        };

        static readonly (string Nome, Func<string, string, int> Comparar)[] Colacoes =
        {
            ("NOCASE", (a, b) => Comparar(a, b, false)),
            ("TSQL", CompararValores),
            ("CI_AI", (a, b) => Comparar(a, b, true)),
        };
    }
}
