// Stand-in for SQL Server, for tests on machines without it: turns the T-SQL that Ralvenor writes
// into SQLite's by rewriting the text, one form at a time (Translate). IF ... ELSE is run by
// SqlCommand, statement by statement, with FindIf telling where each IF and its branches are.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Data.SqlClient
{
    internal static class TSql
    {
        // The schemas besides dbo, each a SQLite file attached beside the main one; dbo is main.
        public static readonly string[] Schemas = { "Delta", "Obledex" };

        const RegexOptions I = RegexOptions.IgnoreCase | RegexOptions.Singleline;

        // SQL Server's catalog views, answered from SQLite's (temp views made on each Open).
        // _tables and _columns list every table and view of main (as dbo) and the attached schemas.
        public static readonly string Catalog =
            "CREATE TEMP VIEW _tables AS " + string.Join(" UNION ALL ", new[] { "main" }.Concat(Schemas).Select(db =>
                $"SELECT '{(db == "main" ? "dbo" : db)}' AS TABLE_SCHEMA, name AS TABLE_NAME, '{db}' AS db FROM {db}.sqlite_master " +
                "WHERE type IN ('table', 'view') AND name NOT LIKE 'sqlite%' AND name <> '_synonyms'")) + @";
            CREATE TEMP VIEW _columns AS SELECT t.TABLE_SCHEMA, t.TABLE_NAME, c.cid, c.name AS COLUMN_NAME, c.type, c.""notnull"" AS nn,
                c.dflt_value, c.pk, lower(trim(CASE WHEN instr(c.type, '(') THEN substr(c.type, 1, instr(c.type, '(') - 1) ELSE c.type END)) AS base,
                CASE WHEN instr(c.type, '(') THEN CAST(substr(c.type, instr(c.type, '(') + 1) AS INTEGER) END AS len
                FROM _tables t JOIN pragma_table_info(t.TABLE_NAME, t.db) c;
            CREATE TEMP VIEW INFORMATION_SCHEMA_TABLES AS SELECT TABLE_SCHEMA, TABLE_NAME FROM _tables;
            CREATE TEMP VIEW INFORMATION_SCHEMA_COLUMNS AS SELECT TABLE_SCHEMA, TABLE_NAME, COLUMN_NAME, cid + 1 AS ORDINAL_POSITION,
                CASE base WHEN 'integer' THEN 'int' ELSE base END AS DATA_TYPE,
                CASE WHEN base LIKE '%char%' OR base LIKE '%binary%' THEN len END AS CHARACTER_MAXIMUM_LENGTH,
                CASE WHEN nn OR pk THEN 'NO' ELSE 'YES' END AS IS_NULLABLE, dflt_value AS COLUMN_DEFAULT FROM _columns;
            CREATE TEMP VIEW INFORMATION_SCHEMA_TABLE_CONSTRAINTS AS SELECT DISTINCT TABLE_SCHEMA, TABLE_NAME,
                'PK_' || TABLE_SCHEMA || '_' || TABLE_NAME AS CONSTRAINT_NAME, 'PRIMARY KEY' AS CONSTRAINT_TYPE FROM _columns WHERE pk > 0;
            CREATE TEMP VIEW INFORMATION_SCHEMA_KEY_COLUMN_USAGE AS SELECT TABLE_SCHEMA, TABLE_NAME, COLUMN_NAME,
                'PK_' || TABLE_SCHEMA || '_' || TABLE_NAME AS CONSTRAINT_NAME FROM _columns WHERE pk > 0;";

        // String literals become marks \u0001n\u0002 (and comments go) so that no rewrite touches
        // quoted text; Unmask puts them back. EXEC('...') is replaced by the batch it quotes.
        public static string Mask(string sql, List<string> lits)
        {
            sql = Regex.Replace(sql, @"\bEXEC(UTE)?\s*\(\s*N?'((?:[^']|'')*)'\s*\)", m => m.Groups[2].Value.Replace("''", "'"), I);
            var sb = new StringBuilder();
            for (int i = 0; i < sql.Length; i++)
            {
                char c = sql[i];
                int j;
                if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
                {
                    j = sql.IndexOf('\n', i);
                    i = (j < 0 ? sql.Length : j) - 1;
                }
                else if (c == '/' && i + 1 < sql.Length && sql[i + 1] == '*')
                {
                    j = sql.IndexOf("*/", i + 2);
                    i = j < 0 ? sql.Length : j + 1;
                    sb.Append(' ');
                }
                else if (c == '[')
                {
                    j = sql.IndexOf(']', i);
                    if (j < 0) j = sql.Length - 1;
                    sb.Append(sql, i, j - i + 1);
                    i = j;
                }
                else if (c == '\'')
                {
                    for (j = i + 1; j < sql.Length && !(sql[j] == '\'' && (j + 1 == sql.Length || sql[j + 1] != '\'')); j++)
                        if (sql[j] == '\'') j++;
                    if (j >= sql.Length) j = sql.Length - 1;
                    // N'...' (a Unicode literal) is a plain literal in SQLite.
                    if (sb.Length > 0 && char.ToUpperInvariant(sb[^1]) == 'N' && (sb.Length == 1 || !IsWord(sb[^2]))) sb.Length--;
                    sb.Append(Lit(lits, sql.Substring(i, j - i + 1)));
                    i = j;
                }
                else sb.Append(c);
            }
            return sb.ToString();
        }

        public static string Unmask(string m, List<string> lits) =>
            Regex.Replace(m, "\u0001(\\d+)\u0002", x => lits[int.Parse(x.Groups[1].Value)]);

        static string Lit(List<string> lits, string quoted)
        {
            lits.Add(quoted);
            return "\u0001" + (lits.Count - 1) + "\u0002";
        }

        static string Quote(string s) => "'" + s.Replace("'", "''") + "'";

        // The text of a literal mark, or null when the argument is not one literal.
        static string LitValue(string arg, List<string> lits)
        {
            var x = Regex.Match(arg.Trim(), "^\u0001(\\d+)\u0002$");
            return x.Success ? lits[int.Parse(x.Groups[1].Value)][1..^1].Replace("''", "'") : null;
        }

        // "[Delta].[Steps]" → "Delta.Steps"; an unqualified name is in dbo.
        static string Name(string s)
        {
            s = s.Replace("[", "").Replace("]", "").Trim();
            return s.Contains('.') ? s : "dbo." + s;
        }

        // Rewrites one plain batch (no IF) of masked T-SQL into SQLite's.
        public static string Translate(string m, List<string> lits, SqlParameterCollection ps, Dictionary<string, string> synonyms)
        {
            // Session settings, hints and schemas that SQLite has no use for (schemas are attached on Open).
            m = Regex.Replace(m, @"\bSET\s+(DATEFORMAT|NOCOUNT)\s+\w+\s*;?|\bSET\s+IDENTITY_INSERT\s+\S+\s+(ON|OFF)\s*;?|\bCREATE\s+SCHEMA\s+\S+\s*;?", "", I);
            m = Regex.Replace(m, @"\bWITH\s*\(\s*NOLOCK\s*\)", "", I);

            // EXEC sp_rename 'table', 'new name'; the arguments may be parameters.
            m = Regex.Replace(m, @"\bEXEC(UTE)?\s+sp_rename\s+([^\s,]+)\s*,\s*([^\s;]+)\s*;?", x =>
            {
                string Arg(string a) => a.StartsWith('@') ? ps[a].Value?.ToString() : LitValue(a, lits) ?? a;
                return $"ALTER TABLE {Arg(x.Groups[2].Value)} RENAME TO [{Arg(x.Groups[3].Value)}];";
            }, I);

            // MERGE ... WHEN MATCHED THEN UPDATE ... WHEN NOT MATCHED THEN INSERT → an UPDATE ... FROM and
            // an INSERT of the source rows that match no target row.
            m = Regex.Replace(m, @"\bMERGE\s+(INTO\s+)?(?<t>\S+)\s+(AS\s+)?(?<ta>\w+)\s+USING\s+(?<s>\(.*?\))\s*(AS\s+)?(?<sa>\w+)\s+ON\s+(?<on>.*?)" +
                @"\s+WHEN\s+MATCHED\s+THEN\s+UPDATE\s+SET\s+(?<set>.*?)\s+WHEN\s+NOT\s+MATCHED(\s+BY\s+TARGET)?\s+THEN\s+INSERT\s*(?<cols>\(.*?\))\s*VALUES\s*\((?<vals>.*?)\)\s*(;|$)", x =>
            {
                string t = x.Groups["t"].Value, ta = x.Groups["ta"].Value, s = x.Groups["s"].Value, sa = x.Groups["sa"].Value, on = x.Groups["on"].Value;
                string set = Regex.Replace(x.Groups["set"].Value, $@"\b{ta}\.(\w+)\s*=", "$1 =", I);
                return $"UPDATE {t} AS {ta} SET {set} FROM {s} AS {sa} WHERE {on}; " +
                       $"INSERT INTO {t} {x.Groups["cols"].Value} SELECT {x.Groups["vals"].Value} FROM {s} AS {sa} " +
                       $"WHERE NOT EXISTS (SELECT 1 FROM {t} AS {ta} WHERE {on});";
            }, I);

            // CREATE SYNONYM a FOR b: kept in main._synonyms; a is then written as b (a view in another
            // schema could not reach b, SQLite's views stay in their own file).
            m = Regex.Replace(m, @"\bCREATE\s+SYNONYM\s+(\S+)\s+FOR\s+([^\s;]+)\s*;?", x =>
            {
                string name = Name(x.Groups[1].Value), target = Name(x.Groups[2].Value);
                synonyms[name] = target;
                return "CREATE TABLE IF NOT EXISTS main._synonyms (Name TEXT PRIMARY KEY COLLATE NOCASE, Target TEXT); " +
                       $"INSERT OR REPLACE INTO main._synonyms VALUES ({Lit(lits, Quote(name))}, {Lit(lits, Quote(target))});";
            }, I);
            foreach (var s in synonyms)
            {
                var p = s.Key.Split('.');
                m = Regex.Replace(m, $@"\[?\b{Regex.Escape(p[0])}\]?\s*\.\s*\[?\b{Regex.Escape(p[1])}\b\]?", s.Value, I);
            }

            // Names: the catalog views, and dbo, which is main.
            m = Regex.Replace(m, @"\bINFORMATION_SCHEMA\s*\.\s*\[?(\w+)\]?", "INFORMATION_SCHEMA_$1", I);
            m = Regex.Replace(m, @"(\[dbo\]|\bdbo)\s*\.\s*", "", I);

            m = Regex.Replace(m, @"\bISNULL\s*\(", "IFNULL(", I);
            m = Regex.Replace(m, @"\bSCOPE_IDENTITY\s*\(\s*\)", "last_insert_rowid()", I);
            m = Regex.Replace(m, @"(?<!\bON\s+)\bDELETE\s+(?!FROM\b)", "DELETE FROM ", I);

            // DDL: an IDENTITY column is SQLite's INTEGER PRIMARY KEY (the rowid); (MAX) is kept as (-1),
            // the length SQL Server's catalog gives it; a function default needs parentheses.
            m = Regex.Replace(m, @"\b(BIG)?INT\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)", "INTEGER", I);
            m = Regex.Replace(m, @"\(\s*MAX\s*\)", "(-1)", I);
            m = Regex.Replace(m, @"\bDEFAULT\s+(\w+\s*\(\s*\))", "DEFAULT ($1)", I);

            // String concatenation: a + beside a string literal is SQLite's ||.
            m = Regex.Replace(m, "\u0002\\s*\\+", "\u0002 ||");
            m = Regex.Replace(m, "\\+\\s*\u0001", "|| \u0001");

            m = Top(m);

            m = Call(m, "COLUMNPROPERTY", a =>
                "(SELECT upper(k.type) = 'INTEGER' AND k.pk = 1 FROM _columns k WHERE k.TABLE_SCHEMA || '.' || k.TABLE_NAME = " +
                $"({a[0]}) COLLATE NOCASE AND k.COLUMN_NAME = ({a[1]}) COLLATE NOCASE)");
            m = Call(m, "OBJECT_ID", a =>
            {
                string n = LitValue(a[0], lits);
                if (n != null) n = Lit(lits, Quote(synonyms.TryGetValue(Name(n), out var t) ? t : Name(n)));
                return $"(SELECT o.TABLE_SCHEMA || '.' || o.TABLE_NAME FROM _tables o WHERE o.TABLE_SCHEMA || '.' || o.TABLE_NAME = ({n ?? a[0]}) COLLATE NOCASE)";
            });
            m = Call(m, "SCHEMA_ID", a =>
            {
                string n = LitValue(a[0], lits);
                n = n == null ? a[0] : Lit(lits, Quote(n.Equals("dbo", StringComparison.OrdinalIgnoreCase) ? "main" : n));
                return $"(SELECT seq FROM pragma_database_list WHERE name = ({n}) COLLATE NOCASE)";
            });

            // Parameter names: SQL Server matches them in any case, SQLite exactly.
            return Regex.Replace(m, @"@(\w+)", x =>
            {
                int i = ps.IndexOf(x.Groups[1].Value);
                return i < 0 ? x.Value : "@" + ps[i].ParameterName.TrimStart('@');
            });
        }

        // SELECT [DISTINCT] TOP n ... → SELECT [DISTINCT] ... LIMIT n, at the end of that SELECT.
        static string Top(string m)
        {
            var rx = new Regex(@"\bSELECT(\s+DISTINCT)?\s+TOP\s*\(?\s*(\d+)\s*\)?", I);
            for (var t = rx.Match(m); t.Success; t = rx.Match(m))
            {
                int depth = 0, end = t.Index + t.Length;
                for (; end < m.Length; end++)
                {
                    if (m[end] == '(') depth++;
                    else if ((m[end] == ')' && --depth < 0) || (m[end] == ';' && depth == 0)) break;
                }
                string body = m.Substring(t.Index + t.Length, end - t.Index - t.Length).TrimEnd();
                m = m[..t.Index] + "SELECT" + t.Groups[1].Value + " " + body + " LIMIT " + t.Groups[2].Value + m[end..];
            }
            return m;
        }

        // Replaces each call NAME(a, b, ...) with make(args).
        static string Call(string m, string name, Func<string[], string> make)
        {
            var rx = new Regex($@"\b{name}\s*\(", I);
            for (var c = rx.Match(m); c.Success; c = rx.Match(m))
            {
                var args = new List<string>();
                int depth = 0, start = c.Index + c.Length, i = start;
                for (; i < m.Length; i++)
                {
                    if (m[i] == '(') depth++;
                    else if (m[i] == ')' && depth-- == 0) break;
                    else if (m[i] == ',' && depth == 0) { args.Add(m[start..i]); start = i + 1; }
                }
                args.Add(m[start..i]);
                m = m[..c.Index] + make(args.ToArray()) + m[(i + 1)..];
            }
            return m;
        }

        static bool IsWord(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '@' || c == '#' || c == '$';

        // The words of the masked text (upper case, and ';') with their depth: inside parentheses,
        // BEGIN ... END and CASE ... END it grows (an END has its BEGIN's depth).
        static List<(int At, string W, int D)> Scan(string m, int from)
        {
            var list = new List<(int, string, int)>();
            int d = 0;
            for (int i = from; i < m.Length; i++)
            {
                char c = m[i];
                if (c == '[') { int j = m.IndexOf(']', i); i = j < 0 ? m.Length : j; }
                else if (c == '(') d++;
                else if (c == ')') d--;
                else if (c == ';') list.Add((i, ";", d));
                else if (IsWord(c))
                {
                    int j = i;
                    while (j < m.Length && IsWord(m[j])) j++;
                    string w = m[i..j].ToUpperInvariant();
                    if (w == "END") d--;
                    list.Add((i, w, d));
                    if (w == "BEGIN" || w == "CASE") d++;
                    i = j - 1;
                }
            }
            return list;
        }

        static readonly HashSet<string> Starts = new() { "BEGIN", "SELECT", "INSERT", "UPDATE", "DELETE", "MERGE", "CREATE", "DROP", "ALTER", "EXEC", "EXECUTE", "SET" };

        // Finds the first IF (control flow, not DROP TABLE IF EXISTS) in m from 'from': where it starts,
        // its condition, its branch, its ELSE branch (or null) and where the whole statement ends.
        // A branch is BEGIN ... END or one statement, which ends at ';', ELSE or the end of the batch.
        public static bool FindIf(string m, int from, out int at, out string cond, out string then, out string other, out int end)
        {
            var w = Scan(m, from);
            int k = w.FindIndex(x => x.W == "IF" && x.D == 0);
            while (k > 0 && (w[k - 1].W == "TABLE" || w[k - 1].W == "VIEW" || w[k - 1].W == "INDEX"))
                k = w.FindIndex(k + 1, x => x.W == "IF" && x.D == 0);
            at = end = 0;
            cond = then = other = null;
            if (k < 0) return false;
            at = w[k].At;
            int c = w.FindIndex(k + 1, x => x.D == 0 && Starts.Contains(x.W));
            cond = m[(at + 2)..w[c].At];
            int next = Branch(m, w, c, out then);
            if (next < w.Count && w[next].W == "ELSE") next = Branch(m, w, next + 1, out other);
            end = next < w.Count ? w[next].At : m.Length;
            return true;
        }

        static int Branch(string m, List<(int At, string W, int D)> w, int i, out string text)
        {
            int j;
            if (w[i].W == "BEGIN")
            {
                j = w.FindIndex(i + 1, x => x.W == "END" && x.D == 0);
                text = m[(w[i].At + 5)..w[j].At];
                j++;
            }
            else
            {
                j = w.FindIndex(i, x => x.D == 0 && (x.W == ";" || x.W == "ELSE"));
                if (j < 0) j = w.Count;
                text = m[w[i].At..(j < w.Count ? w[j].At : m.Length)];
            }
            return j < w.Count && w[j].W == ";" ? j + 1 : j;
        }
    }
}
