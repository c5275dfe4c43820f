// Stand-in for SQL Server: turns the T-SQL of the client database script and of Entity Framework's
// SQL Server provider into SQLite SQL. A plain working replacement, not Microsoft's code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServer
{
    /// <summary>
    /// Translates T-SQL to SQLite as text: Statements splits a batch at keywords that start
    /// statements, and ToSqlite hides string literals behind placeholders, rewrites functions,
    /// types and clauses with regexes, then puts the literals back.
    /// </summary>
    public static class TSql
    {
        /// <summary>The one text form of dates: parameters, literals and date arithmetic all use it, so text comparison orders them.</summary>
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";
        const string SqliteDate = "'%Y-%m-%d %H:%M:%f'";
        const RegexOptions Ic = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;
        const RegexOptions Ics = Ic | RegexOptions.Singleline;
        static readonly string[] DateTypes = { "datetime", "datetime2", "date", "smalldatetime", "datetimeoffset" };
        static readonly string[] TextTypes = { "char", "varchar", "nchar", "nvarchar", "text", "ntext", "uniqueidentifier", "sysname", "xml" };

        /// <summary>Splits a batch into its statements (T-SQL needs no separators). Comments are dropped.</summary>
        public static List<string> Statements(string batch)
        {
            var lits = new List<string>();
            string code = Protect(batch, lits);
            var result = new List<string>();
            int start = 0, depth = 0;
            string first = null, prev = null;
            bool ifOpen = false, values = false;
            for (int i = 0; i < code.Length; i++)
            {
                char c = code[i];
                if (c == '[') { i = SkipBracket(code, i); prev = "]"; continue; }
                if (c == '(') { depth++; continue; }
                if (c == ')') { depth--; continue; }
                if (c == ';' && depth == 0) { Add(result, code.Substring(start, i - start), lits); start = i + 1; first = null; continue; }
                if (!char.IsLetter(c) || (i > 0 && (char.IsLetterOrDigit(code[i - 1]) || code[i - 1] == '_' || code[i - 1] == '@' || code[i - 1] == '.'))) continue;
                int end = i;
                while (end < code.Length && (char.IsLetterOrDigit(code[end]) || code[end] == '_')) end++;
                string w = code.Substring(i, end - i).ToUpperInvariant();
                if (depth == 0)
                {
                    bool split;
                    switch (w)
                    {
                        case "INSERT": case "CREATE": case "USE": case "DECLARE": case "EXEC": case "EXECUTE": case "IF": case "PRINT": case "TRUNCATE": case "ALTER":
                            split = true; break;
                        case "DELETE": case "UPDATE": split = prev != "ON" && prev != "FOR" && prev != "AFTER" && prev != ","; break;
                        case "DROP": split = first != "ALTER"; break;
                        case "SET": split = first != "UPDATE" && first != "ALTER" && prev != "DELETE" && prev != "UPDATE"; break;
                        case "SELECT": split = first == "UPDATE" || first == "DELETE" || first == "SET" || first == "DECLARE" || (first == "INSERT" && values); break;
                        default: split = false; break;
                    }
                    if (split && first != null)
                    {
                        if (ifOpen) ifOpen = false;
                        else { Add(result, code.Substring(start, i - start), lits); start = i; first = null; }
                    }
                    if (first == null) { first = w; ifOpen = w == "IF"; values = false; }
                    if (w == "VALUES") values = true;
                }
                prev = w;
                i = end - 1;
            }
            Add(result, code.Substring(start), lits);
            return result;
        }

        static void Add(List<string> list, string code, List<string> lits)
        {
            code = Restore(code, lits).Trim().TrimEnd(';').Trim();
            if (code.Length > 0) list.Add(code);
        }

        /// <summary>Translates one T-SQL statement to SQLite; null when SQLite has nothing to do for it (SET options, foreign key checks, ...).</summary>
        public static string ToSqlite(string statement)
        {
            var lits = new List<string>();
            string s = Protect(statement, lits).Trim().TrimEnd(';');
            DateTime date;
            for (int i = 0; i < lits.Count; i++)
                if (Regex.IsMatch(lits[i], @"^\d{4}-\d\d-\d\d[ T]\d\d:\d\d(:\d\d(\.\d{1,7})?)?$") && DateTime.TryParse(lits[i], CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                    lits[i] = Date(date);
            // SET, PRINT, transaction statements, and ALTER TABLE foreign key and check
            // constraints all translate to nothing. Unlike SQL Server, a ROLLBACK here undoes no
            // work, PRINT sends no message, and no foreign key or check is enforced.
            if (Regex.IsMatch(s, @"^(SET|PRINT|EXEC|EXECUTE|GRANT|DENY|REVOKE|BEGIN\s+TRAN|COMMIT|ROLLBACK|ALTER\s+(DATABASE|AUTHORIZATION)|CREATE\s+(SCHEMA|USER|LOGIN|ROLE))\b", Ic)
                || Regex.IsMatch(s, @"^ALTER\s+TABLE\b.*\b(CHECK\s+CONSTRAINT|FOREIGN\s+KEY|ENABLE|DISABLE|CHECK\s*\()", Ics))
                return null;
            var key = Regex.Match(s, @"^ALTER\s+TABLE\s+(\S+)\s+(WITH\s+(NO)?CHECK\s+)?ADD\s+CONSTRAINT\s+(\S+)\s+(PRIMARY\s+KEY|UNIQUE)\s*((NON)?CLUSTERED)?\s*(\([^()]*\))", Ics);
            // A primary key added this way becomes only a unique index. Its columns are not made
            // NOT NULL as a SQL Server primary key would make them, and SQLite lets several NULLs
            // through a unique index.
            if (key.Success) s = "CREATE UNIQUE INDEX " + key.Groups[4].Value + " ON " + key.Groups[1].Value + " " + key.Groups[8].Value;
            s = Regex.Replace(s, @"(\[dbo\]|\bdbo)\s*\.\s*", "", Ic);
            s = Regex.Replace(s, @"^INSERT\s+(?!INTO\b)", "INSERT INTO ", Ic);
            s = Regex.Replace(s, @"^DELETE\s+(?!FROM\b)", "DELETE FROM ", Ic);
            s = Regex.Replace(s, @"^TRUNCATE\s+TABLE\b", "DELETE FROM", Ic);
            s = Regex.Replace(s, @"@@ROWCOUNT\b", "changes()", Ic);
            s = Regex.Replace(s, @"\bscope_identity\s*\(\s*\)|@@IDENTITY\b", "last_insert_rowid()", Ic);
            s = Regex.Replace(s, @"\b(SysDateTime|GetDate|SysDateTimeOffset)\s*\(\s*\)|\bCURRENT_TIMESTAMP\b", "strftime(" + SqliteDate + ", 'now', 'localtime')", Ic);
            s = Regex.Replace(s, @"\b(SysUtcDateTime|GetUtcDate)\s*\(\s*\)", "strftime(" + SqliteDate + ", 'now')", Ic);
            s = Regex.Replace(s, @"\bNEWID\s*\(\s*\)", "(lower(hex(randomblob(4))) || '-' || lower(hex(randomblob(2))) || '-4' || substr(lower(hex(randomblob(2))), 2) || '-' || substr('89ab', 1 + (abs(random()) % 4), 1) || substr(lower(hex(randomblob(2))), 2) || '-' || lower(hex(randomblob(6))))", Ic);
            // Unlike SQL Server's LEN, SQLite's length counts trailing spaces.
            s = Regex.Replace(s, @"\bLEN\s*\(", "length(", Ic);
            s = Regex.Replace(s, @"\bSUBSTRING\s*\(", "substr(", Ic);
            s = Regex.Replace(s, @"\bISNULL\s*\(", "ifnull(", Ic);
            s = Regex.Replace(s, @"\bCOUNT_BIG\s*\(", "count(", Ic);
            s = Regex.Replace(s, @"\bOFFSET\s+(\S+)\s+ROWS?\s+FETCH\s+(NEXT|FIRST)\s+(\S+)\s+ROWS?\s+ONLY\b", "LIMIT $3 OFFSET $1", Ic);
            s = Regex.Replace(s, @"\bOFFSET\s+(\S+)\s+ROWS?\b", "LIMIT -1 OFFSET $1", Ic);
            // CHARINDEX's optional start position is ignored.
            s = Calls(s, "CHARINDEX", a => "instr(" + a[1] + ", " + a[0] + ")");
            // Months and years go through SQLite's modifiers, which roll past the month's end. One
            // month after 2023-01-31 gives 2023-03-03, where SQL Server gives 2023-02-28.
            s = Calls(s, "DATEADD", a => "strftime(" + SqliteDate + ", " + a[2] + ", " + Interval(a[0], a[1]) + ")");
            // Units such as week, weekday, quarter and millisecond throw here, though SQL Server
            // accepts them.
            s = Calls(s, "DATEPART", a => "CAST(strftime('" + Part(a[0]) + "', " + a[1] + ") AS INTEGER)");
            // CONVERT's style argument is ignored, so styles that change SQL Server's date or
            // number text make no difference here.
            s = Calls(s, "CONVERT", a => Cast(a[1], a[0], lits));
            s = Calls(s, "CAST", a =>
            {
                var m = Regex.Match(a[0], @"^(.*)\s+AS\s+(.+)$", Ics);
                return m.Success ? Cast(m.Groups[1].Value.Trim(), m.Groups[2].Value.Trim(), lits) : null;
            });
            s = Top(s);
            if (Regex.IsMatch(s, @"^CREATE\s+TABLE\b", Ic)) s = CreateTable(s);
            else if (Regex.IsMatch(s, @"^CREATE\s+(UNIQUE\s+)?(NON)?CLUSTERED\s+INDEX|^CREATE\s+(UNIQUE\s+)?INDEX", Ic)) s = Tail(Regex.Replace(s, @"\b(NON)?CLUSTERED\s+", "", Ic));
            else if (Regex.IsMatch(s, @"^ALTER\s+TABLE\s+\S+\s+ADD\s+(?!CONSTRAINT\b|COLUMN\b|PRIMARY\b|UNIQUE\b|DEFAULT\b)", Ic))
            {
                var m = Regex.Match(s, @"^(ALTER\s+TABLE\s+\S+\s+ADD\s+)(.*)$", Ics);
                s = m.Groups[1].Value + "COLUMN " + Column(m.Groups[2].Value, false);
            }
            return Restore(s, lits);
        }

        /// <summary>Formats a date the way the stand-in stores dates.</summary>
        public static string Date(DateTime value) => value.ToString(DateFormat, CultureInfo.InvariantCulture);

        // Literals become \u0001n\u0002 placeholders (N prefix dropped), comments go; regexes then only see code.
        static string Protect(string sql, List<string> lits)
        {
            var sb = new StringBuilder(sql.Length);
            for (int i = 0; i < sql.Length; i++)
            {
                char c = sql[i];
                if (c == '[') { int e = Math.Min(SkipBracket(sql, i), sql.Length - 1); sb.Append(sql, i, e - i + 1); i = e; }
                else if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-') { while (i < sql.Length && sql[i] != '\n') i++; sb.Append('\n'); }
                else if (c == '/' && i + 1 < sql.Length && sql[i + 1] == '*') { int e = sql.IndexOf("*/", i + 2, StringComparison.Ordinal); i = e < 0 ? sql.Length : e + 1; sb.Append(' '); }
                else if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < sql.Length && sql[i + 1] == '\'' && (i == 0 || !char.IsLetterOrDigit(sql[i - 1]))))
                {
                    if (c != '\'') i++;
                    var lit = new StringBuilder();
                    for (i++; i < sql.Length; i++)
                    {
                        if (sql[i] == '\'') { if (i + 1 < sql.Length && sql[i + 1] == '\'') { lit.Append('\''); i++; } else break; }
                        else lit.Append(sql[i]);
                    }
                    sb.Append('\u0001').Append(lits.Count).Append('\u0002');
                    lits.Add(lit.ToString());
                }
                else sb.Append(c);
            }
            return sb.ToString();
        }

        static string Restore(string code, List<string> lits) =>
            Regex.Replace(code, "\u0001(\\d+)\u0002", m => "'" + lits[int.Parse(m.Groups[1].Value)].Replace("'", "''") + "'");

        static int SkipBracket(string s, int i)
        {
            for (i++; i < s.Length; i++)
                if (s[i] == ']') { if (i + 1 < s.Length && s[i + 1] == ']') i++; else break; }
            return i;
        }

        // Rewrites every call NAME(args...) (outermost first, nested calls inside the result are visited after).
        static string Calls(string s, string name, Func<string[], string> rewrite)
        {
            var re = new Regex(@"(?<![\w@.\]])" + name + @"\s*\(", Ic);
            for (int pos = 0; ;)
            {
                var m = re.Match(s, pos);
                if (!m.Success) return s;
                int close = Close(s, m.Index + m.Length - 1);
                string repl = close < 0 ? null : rewrite(Split(s.Substring(m.Index + m.Length, close - m.Index - m.Length)));
                if (repl != null) s = s.Substring(0, m.Index) + repl + s.Substring(close + 1);
                pos = m.Index + 1;
            }
        }

        static int Close(string s, int open)
        {
            for (int i = open, depth = 0; i < s.Length; i++)
            {
                if (s[i] == '[') i = SkipBracket(s, i);
                else if (s[i] == '(') depth++;
                else if (s[i] == ')' && --depth == 0) return i;
            }
            return -1;
        }

        static string[] Split(string s)
        {
            var parts = new List<string>();
            int start = 0;
            for (int i = 0, depth = 0; i < s.Length; i++)
            {
                if (s[i] == '[') i = SkipBracket(s, i);
                else if (s[i] == '(') depth++;
                else if (s[i] == ')') depth--;
                else if (s[i] == ',' && depth == 0) { parts.Add(s.Substring(start, i - start).Trim()); start = i + 1; }
            }
            parts.Add(s.Substring(start).Trim());
            return parts.ToArray();
        }

        static string Interval(string unit, string n)
        {
            switch (unit.Trim().ToLowerInvariant())
            {
                case "year": case "yy": case "yyyy": return "(" + n + ") || ' years'";
                case "quarter": case "qq": case "q": return "(3 * (" + n + ")) || ' months'";
                case "month": case "mm": case "m": return "(" + n + ") || ' months'";
                case "week": case "wk": case "ww": return "(7 * (" + n + ")) || ' days'";
                case "day": case "dd": case "d": case "dayofyear": case "dy": case "y": case "weekday": case "dw": return "(" + n + ") || ' days'";
                case "hour": case "hh": return "(" + n + ") || ' hours'";
                case "minute": case "mi": case "n": return "(" + n + ") || ' minutes'";
                case "second": case "ss": case "s": return "(" + n + ") || ' seconds'";
                case "millisecond": case "ms": return "((" + n + ") / 1000.0) || ' seconds'";
                default: throw new NotSupportedException("DATEADD unit " + unit);
            }
        }

        static string Part(string unit)
        {
            switch (unit.Trim().ToLowerInvariant())
            {
                case "year": case "yy": case "yyyy": return "%Y";
                case "month": case "mm": case "m": return "%m";
                case "day": case "dd": case "d": return "%d";
                case "hour": case "hh": return "%H";
                case "minute": case "mi": case "n": return "%M";
                case "second": case "ss": case "s": return "%S";
                case "dayofyear": case "dy": case "y": return "%j";
                default: throw new NotSupportedException("DATEPART unit " + unit);
            }
        }

        // CAST/CONVERT: bit and date literals become plain values, uniqueidentifier text stays text, (max) sizes go.
        static string Cast(string expr, string type, List<string> lits)
        {
            string t = Regex.Replace(type.Trim(), @"[\[\]]", "");
            string baseType = Regex.Match(t, @"^\w+").Value.ToLowerInvariant();
            var lit = Regex.Match(expr, "^\u0001(\\d+)\u0002$");
            if (baseType == "bit" && (expr == "0" || expr == "1")) return expr;
            if (DateTypes.Contains(baseType))
            {
                DateTime d;
                if (lit.Success && DateTime.TryParse(lits[int.Parse(lit.Groups[1].Value)], CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
                    lits[int.Parse(lit.Groups[1].Value)] = baseType == "date" ? d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : Date(d);
                return "(" + expr + ")";
            }
            if (baseType == "uniqueidentifier" || baseType == "time") return "(" + expr + ")";
            return "CAST(" + expr + " AS " + Regex.Replace(t, @"\(\s*max\s*\)", "", Ic) + ")";
        }

        // SELECT [DISTINCT] TOP (n) ... becomes SELECT [DISTINCT] ... LIMIT n at the end of that select's scope.
        static string Top(string s)
        {
            var re = new Regex(@"\bSELECT(\s+DISTINCT)?\s+TOP\s*(\(([^()]+)\)|(\d+))(\s+PERCENT)?", Ic);
            for (var m = re.Match(s); m.Success; m = re.Match(s))
            {
                // SQL Server supports TOP ... PERCENT; here it throws.
                if (m.Groups[5].Success) throw new NotSupportedException("TOP ... PERCENT");
                string n = m.Groups[3].Success ? m.Groups[3].Value.Trim() : m.Groups[4].Value;
                int end = m.Index + m.Length, depth = 0, i = end;
                for (; i < s.Length; i++)
                {
                    if (s[i] == '[') i = SkipBracket(s, i);
                    else if (s[i] == '(') depth++;
                    else if (s[i] == ')' && --depth < 0) break;
                }
                s = s.Substring(0, m.Index) + "SELECT" + m.Groups[1].Value + s.Substring(end, i - end).TrimEnd() + " LIMIT " + n + (i < s.Length ? " " : "") + s.Substring(i);
            }
            return s;
        }

        // CREATE TABLE: column types without brackets and (max), IDENTITY keys as INTEGER PRIMARY KEY AUTOINCREMENT,
        // text and uniqueidentifier columns case-insensitive like SQL Server's default collation, storage clauses dropped.
        static string CreateTable(string s)
        {
            int open = s.IndexOf('(');
            int close = Close(s, open);
            string[] items = Split(s.Substring(open + 1, close - open - 1));
            var isKey = new Regex(@"^(CONSTRAINT|PRIMARY|UNIQUE|FOREIGN|CHECK|INDEX)\b", Ic);
            string identity = items.Where(it => !isKey.IsMatch(it)).Select(it => Regex.Match(it, @"^(\[[^\]]+\]|\w+)\s.*\bIDENTITY\b", Ics)).Where(m => m.Success).Select(m => Unquote(m.Groups[1].Value)).FirstOrDefault();
            Func<string, string[]> pkColumns = item =>
            {
                var pk = Regex.Match(item, @"PRIMARY\s+KEY\s*((NON)?CLUSTERED)?\s*\(([^()]*)\)", Ics);
                return pk.Success ? Split(pk.Groups[3].Value).Select(c => Unquote(Regex.Replace(c, @"\s+(ASC|DESC)$", "", Ic))).ToArray() : null;
            };
            var keys = items.Where(it => isKey.IsMatch(it)).Select(pkColumns).Where(k => k != null).ToList();
            bool rowid = identity != null && (keys.Count == 0 || keys[0].SequenceEqual(new[] { identity }, StringComparer.OrdinalIgnoreCase));
            var result = new List<string>();
            foreach (string item in items)
            {
                if (isKey.IsMatch(item))
                {
                    if ((rowid && pkColumns(item) != null) || Regex.IsMatch(item, @"^INDEX\b", Ic)) continue;
                    result.Add(Tail(Regex.Replace(item, @"\b(NON)?CLUSTERED\b", "", Ic)));
                }
                else result.Add(Column(item, rowid && Unquote(Regex.Match(item, @"^(\[[^\]]+\]|\w+)").Value).Equals(identity, StringComparison.OrdinalIgnoreCase)));
            }
            return s.Substring(0, open).TrimEnd() + " (\n    " + string.Join(",\n    ", result) + "\n)";
        }

        static string Column(string item, bool identity)
        {
            var m = Regex.Match(item, @"^(\[[^\]]+\]|\w+)\s+(\[?\w+\]?)\s*(\(\s*(max|\d+\s*(,\s*\d+\s*)?)\s*\))?(.*)$", Ics);
            if (!m.Success) return item;
            string type = m.Groups[2].Value.Trim('[', ']').ToLowerInvariant();
            string rest = Regex.Replace(m.Groups[6].Value, @"\bIDENTITY\s*(\(\s*\d+\s*,\s*\d+\s*\))?|\bROWGUIDCOL\b|\bSPARSE\b|\bNOT\s+FOR\s+REPLICATION\b|\bCOLLATE\s+\w+", "", Ic);
            rest = Regex.Replace(Tail(Regex.Replace(rest, @"\b(NON)?CLUSTERED\b", "", Ic)), @"\s+", " ").Trim();
            if (identity) return m.Groups[1].Value + " INTEGER PRIMARY KEY AUTOINCREMENT" + (rest.Length > 0 ? " " + Regex.Replace(rest, @"\bPRIMARY\s+KEY\b(\s+(ASC|DESC))?", "", Ic).Trim() : "");
            // Dates are kept as text in DateFormat, which stops at milliseconds, so datetime2's
            // finer fractions are cut.
            if (type == "datetime2") type = "datetime";
            string size = m.Groups[3].Success && !Regex.IsMatch(m.Groups[3].Value, "max", Ic) && Regex.IsMatch(type, "char|binary|decimal|numeric") ? Regex.Replace(m.Groups[3].Value, @"\s+", "") : "";
            // NOCASE folds only ASCII letters. Unlike SQL Server's default case-insensitive
            // collation, accented letters still compare by case.
            string collate = TextTypes.Contains(type) ? " COLLATE NOCASE" : "";
            return (m.Groups[1].Value + " " + type + size + collate + " " + rest).Trim();
        }

        // Drops SQL Server storage clauses: WITH (...), ON [PRIMARY], TEXTIMAGE_ON, INCLUDE (...).
        static string Tail(string s)
        {
            s = Regex.Replace(s, @"\bWITH\s*\((?>[^()]+|\((?<d>)|\)(?<-d>))*(?(d)(?!))\)", "", Ic);
            s = Regex.Replace(s, @"\bINCLUDE\s*\([^()]*\)", "", Ic);
            s = Regex.Replace(s, @"\b(TEXTIMAGE_ON|FILESTREAM_ON|ON)\s+(\[PRIMARY\]|PRIMARY\b)", "", Ic);
            return s.Trim();
        }

        /// <summary>Removes SQL Server's brackets from a name.</summary>
        public static string Unquote(string name)
        {
            name = name.Trim();
            return name.StartsWith("[") && name.EndsWith("]") ? name.Substring(1, name.Length - 2).Replace("]]", "]") : name;
        }
    }
}
