// T-SQL text handling for the SQL Server stand-in: a tokenizer, a splitter that cuts a batch into
// statements (with IF .. ELSE and BEGIN .. END), and the rewrites that turn the T-SQL the project
// sends into SQLite SQL (TOP, OFFSET/FETCH, getdate(), CONVERT, SCOPE_IDENTITY(), object_id(), ..).
using System;
using System.Collections.Generic;
using System.Text;

namespace SqlServerStandIn
{
    enum TK { Word, Ident, Str, Num, Var, Sym, Raw }

    sealed class Tok
    {
        public readonly TK K;
        public readonly string T; // Ident and Str: the content without quotes
        public Tok(TK k, string t) { K = k; T = t; }
        public bool Is(string w) => K == TK.Word && string.Equals(T, w, StringComparison.OrdinalIgnoreCase);
        public bool IsSym(string s) => K == TK.Sym && T == s;
        public bool IsName => K == TK.Word || K == TK.Ident;
        public string Sql => K == TK.Ident ? "\"" + T.Replace("\"", "\"\"") + "\""
                           : K == TK.Str ? "'" + T.Replace("'", "''") + "'" : T;
        public override string ToString() => Sql;
    }

    abstract class Stmt { }
    sealed class SimpleStmt : Stmt { public List<Tok> T; }
    sealed class IfStmt : Stmt { public List<Tok> Cond; public Stmt Then, Else; }
    sealed class BlockStmt : Stmt { public List<Stmt> Body = new List<Stmt>(); }

    static class Sql
    {
        public const string Now = "strftime('%Y-%m-%d %H:%M:%f','now','localtime')";
        const StringComparison OIC = StringComparison.OrdinalIgnoreCase;

        public static Tok Raw(string s) => new Tok(TK.Raw, s);
        public static Tok W(string s) => new Tok(TK.Word, s);
        public static Tok Id(string s) => new Tok(TK.Ident, s);
        public static Tok S(string s) => new Tok(TK.Sym, s);

        public static List<Tok> Tokenize(string s)
        {
            var r = new List<Tok>();
            int i = 0, n = s.Length;
            while (i < n)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; continue; }
                if (c == '/' && i + 1 < n && s[i + 1] == '*') { int e = s.IndexOf("*/", i + 2, StringComparison.Ordinal); i = e < 0 ? n : e + 2; continue; }
                if ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\'') { i++; c = '\''; }
                if (c == '\'' || c == '[' || c == '"')
                {
                    char close = c == '[' ? ']' : c;
                    var sb = new StringBuilder();
                    i++;
                    while (i < n)
                    {
                        if (s[i] == close)
                        {
                            if (i + 1 < n && s[i + 1] == close) { sb.Append(close); i += 2; continue; }
                            i++;
                            break;
                        }
                        sb.Append(s[i++]);
                    }
                    r.Add(new Tok(c == '\'' ? TK.Str : TK.Ident, sb.ToString()));
                    continue;
                }
                if (c == '0' && i + 1 < n && (s[i + 1] == 'x' || s[i + 1] == 'X'))
                {
                    int st = i + 2;
                    i = st;
                    while (i < n && Uri.IsHexDigit(s[i])) i++;
                    string hex = s.Substring(st, i - st);
                    r.Add(Raw("X'" + (hex.Length % 2 == 1 ? "0" : "") + hex + "'"));
                    continue;
                }
                if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
                {
                    int st = i;
                    while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    if (i + 1 < n && (s[i] == 'e' || s[i] == 'E') && (char.IsDigit(s[i + 1]) || (i + 2 < n && (s[i + 1] == '+' || s[i + 1] == '-') && char.IsDigit(s[i + 2]))))
                    {
                        i += 2;
                        while (i < n && char.IsDigit(s[i])) i++;
                    }
                    r.Add(new Tok(TK.Num, s.Substring(st, i - st)));
                    continue;
                }
                if (c == '@' || c == '#' || c == '_' || char.IsLetter(c))
                {
                    int st = i++;
                    while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '@' || s[i] == '#' || s[i] == '$')) i++;
                    string w = s.Substring(st, i - st);
                    r.Add(new Tok(w[0] == '@' ? TK.Var : TK.Word, w));
                    continue;
                }
                string two = i + 1 < n ? s.Substring(i, 2) : "";
                if (two == "<=" || two == ">=" || two == "<>" || two == "!=" || two == "||") { r.Add(S(two)); i += 2; continue; }
                r.Add(S(c.ToString()));
                i++;
            }
            return r;
        }

        public static string Join(IEnumerable<Tok> toks)
        {
            var sb = new StringBuilder();
            Tok prev = null;
            foreach (var t in toks)
            {
                if (prev != null && !(prev.IsSym("(") || prev.IsSym(".") || t.IsSym(")") || t.IsSym(",") || t.IsSym(".")
                                      || (t.IsSym("(") && prev.IsName)))
                    sb.Append(' ');
                sb.Append(t.Sql);
                prev = t;
            }
            return sb.ToString();
        }

        /// <summary>Index of the ")" matching the "(" at index open (or the last index).</summary>
        public static int Close(List<Tok> t, int open)
        {
            int d = 0;
            for (int i = open; i < t.Count; i++)
            {
                if (t[i].IsSym("(")) d++;
                else if (t[i].IsSym(")") && --d == 0) return i;
            }
            return t.Count - 1;
        }

        /// <summary>Splits t[from..to) at commas outside parentheses.</summary>
        public static List<List<Tok>> SplitCommas(List<Tok> t, int from, int to)
        {
            var r = new List<List<Tok>>();
            var cur = new List<Tok>();
            int d = 0;
            for (int i = from; i < to; i++)
            {
                var k = t[i];
                if (k.IsSym("(")) d++;
                else if (k.IsSym(")")) d--;
                else if (d == 0 && k.IsSym(",")) { r.Add(cur); cur = new List<Tok>(); continue; }
                cur.Add(k);
            }
            if (cur.Count > 0 || r.Count > 0) r.Add(cur);
            return r;
        }

        // ---------------------------------------------------------------- statements

        static readonly HashSet<string> Starters = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "select", "insert", "update", "delete", "create", "alter", "drop", "exec", "execute", "use", "backup",
            "restore", "dbcc", "truncate", "declare", "print", "if", "begin", "set", "return", "while", "checkpoint",
            "commit", "rollback", "raiserror"
        };

        public static List<Stmt> Parse(List<Tok> t)
        {
            var list = new List<Stmt>();
            int i = 0;
            while (i < t.Count)
            {
                // GO is skipped here as a statement separator, while SQL Server itself does not
                // know GO, which only client tools treat as a batch separator.
                if (t[i].IsSym(";") || t[i].Is("GO")) { i++; continue; }
                list.Add(ParseStmt(t, ref i));
            }
            return list;
        }

        static Stmt ParseStmt(List<Tok> t, ref int i)
        {
            if (t[i].Is("IF"))
            {
                i++;
                var cond = new List<Tok>();
                int depth = 0;
                while (i < t.Count)
                {
                    var k = t[i];
                    if (k.IsSym("(")) depth++;
                    else if (k.IsSym(")")) depth--;
                    else if (depth == 0 && k.K == TK.Word && Starters.Contains(k.T)) break;
                    cond.Add(k);
                    i++;
                }
                var s = new IfStmt { Cond = cond };
                if (i < t.Count) s.Then = ParseStmt(t, ref i);
                int j = i;
                while (j < t.Count && t[j].IsSym(";")) j++;
                if (j < t.Count && t[j].Is("ELSE"))
                {
                    i = j + 1;
                    if (i < t.Count) s.Else = ParseStmt(t, ref i);
                }
                return s;
            }
            if (t[i].Is("BEGIN") && !(i + 1 < t.Count && (t[i + 1].Is("TRAN") || t[i + 1].Is("TRANSACTION") || t[i + 1].Is("DISTRIBUTED"))))
            {
                i++;
                var b = new BlockStmt();
                while (i < t.Count && !t[i].Is("END"))
                {
                    if (t[i].IsSym(";")) { i++; continue; }
                    b.Body.Add(ParseStmt(t, ref i));
                }
                i++;
                return b;
            }
            int start = i;
            string first = t[i].K == TK.Word ? t[i].T.ToLowerInvariant() : "";
            i++;
            int d = 0, cases = 0;
            bool seenSet = false;
            while (i < t.Count)
            {
                var k = t[i];
                if (k.IsSym("(")) d++;
                else if (k.IsSym(")")) d--;
                else if (d <= 0)
                {
                    if (k.IsSym(";")) break;
                    if (k.Is("CASE")) cases++;
                    else if (k.Is("END")) { if (cases > 0) cases--; else break; }
                    else if (cases == 0 && IsBoundary(first, k, t[i - 1], seenSet)) break;
                    if (k.Is("SET")) seenSet = true;
                }
                i++;
            }
            var st = new SimpleStmt { T = t.GetRange(start, i - start) };
            if (i < t.Count && t[i].IsSym(";")) i++;
            return st;
        }

        /// <summary>Whether keyword k (outside parentheses) starts a new statement inside a statement that began with first.</summary>
        static bool IsBoundary(string first, Tok k, Tok prev, bool seenSet)
        {
            if (k.K != TK.Word) return false;
            bool ddl = first == "create" || first == "alter";
            switch (k.T.ToLowerInvariant())
            {
                case "select":
                    return first != "insert" && first != "create" && first != "with" && first != "declare"
                           && !(prev.Is("UNION") || prev.Is("ALL") || prev.Is("EXCEPT") || prev.Is("INTERSECT"));
                case "insert":
                case "delete":
                case "update":
                    return !(ddl && (prev.Is("ON") || prev.Is("FOR"))); // FOREIGN KEY .. ON DELETE CASCADE
                case "set":
                    return !(first == "update" && !seenSet) && first != "alter" && !(ddl && (prev.Is("DELETE") || prev.Is("UPDATE")));
                case "drop":
                case "alter":
                    return first != "alter"; // ALTER TABLE t DROP COLUMN / ALTER COLUMN
                case "exec":
                case "execute":
                    return first != "insert";
                case "create": case "use": case "backup": case "restore": case "dbcc": case "truncate":
                case "declare": case "print": case "if": case "begin": case "else": case "while": case "return":
                case "go": case "checkpoint": case "commit": case "rollback": case "raiserror":
                    return true;
            }
            return false;
        }

        // ---------------------------------------------------------------- expression rewrites

        static readonly HashSet<string> Hints = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { "nolock", "readuncommitted", "rowlock", "updlock", "holdlock", "readpast", "tablock", "xlock", "paglock", "nowait" };

        /// <summary>Rewrites one T-SQL statement (or expression) into SQLite SQL tokens.</summary>
        public static List<Tok> Translate(List<Tok> t)
        {
            var o = new List<Tok>();
            for (int i = 0; i < t.Count; i++)
            {
                var k = t[i];
                // Only a dbo. prefix is removed; other schema prefixes pass through unchanged,
                // whereas SQL Server resolves any schema.
                if (k.IsName && k.T.Equals("dbo", OIC) && i + 1 < t.Count && t[i + 1].IsSym(".")) { i++; continue; }
                // Table hints such as NOLOCK are dropped and have no effect here, whereas SQL
                // Server applies their locking behaviour.
                if (k.Is("WITH") && i + 2 < t.Count && t[i + 1].IsSym("(") && t[i + 2].K == TK.Word && Hints.Contains(t[i + 2].T))
                {
                    i = Close(t, i + 1);
                    continue;
                }
                if (k.K == TK.Var && k.T.Equals("@@IDENTITY", OIC)) { o.Add(Raw("last_insert_rowid()")); continue; }
                if (k.Is("CURRENT_TIMESTAMP")) { o.Add(Raw(Now)); continue; }
                if (k.K == TK.Word && i + 1 < t.Count && t[i + 1].IsSym("("))
                {
                    int close = Close(t, i + 1);
                    var args = SplitCommas(t, i + 2, close);
                    switch (k.T.ToLowerInvariant())
                    {
                        case "getdate":
                        case "sysdatetime":
                            // The current time becomes local text with milliseconds from SQLite,
                            // not a datetime value as SQL Server returns, and sysdatetime gets the
                            // same text without datetime2 precision.
                            o.Add(Raw(Now)); i = close; continue;
                        case "getutcdate":
                        case "sysutcdatetime":
                            o.Add(Raw("strftime('%Y-%m-%d %H:%M:%f','now')")); i = close; continue;
                        case "scope_identity":
                            // SCOPE_IDENTITY() and @@IDENTITY both become last_insert_rowid(), the
                            // last rowid inserted on this SQLite connection, which is 0 when
                            // nothing was inserted; SQL Server tells the current scope from any
                            // scope (triggers included) and returns NULL in that case.
                            o.Add(Raw("last_insert_rowid()")); i = close; continue;
                        case "isnull":
                            o.Add(W("ifnull")); continue;
                        // LEN becomes SQLite length, which counts trailing spaces, whereas SQL
                        // Server's LEN ignores them: len('ab  ') is 4 here and 2 on SQL Server.
                        case "len":
                            o.Add(W("length")); continue;
                        case "objectproperty":
                            // OBJECTPROPERTY yields a fixed 1 whatever object and property are
                            // asked for; SQL Server evaluates the property and gives NULL for an
                            // unknown object.
                            o.Add(Raw("1")); i = close; continue;
                        case "object_id":
                            if (args.Count < 1) break;
                            // OBJECT_ID searches only SQLite tables, comparing the name
                            // case-insensitively after stripping brackets and any dbo., and
                            // returns the table's root page number; SQL Server also finds views,
                            // procedures and other objects and returns its own object id.
                            o.Add(Raw("(select rootpage from sqlite_master where type='table' and name=replace(replace(replace("));
                            o.AddRange(Translate(args[0]));
                            o.Add(Raw(",'[',''),']',''),'dbo.','') collate nocase)"));
                            i = close;
                            continue;
                        case "convert":
                            if (args.Count < 2 || args[0].Count == 0) break;
                            o.Add(W("CAST")); o.Add(S("("));
                            o.AddRange(Translate(args[1]));
                            // CONVERT keeps only the base type name and casts to a SQLite
                            // affinity, ignoring a length such as varchar(3) and any style
                            // argument, so unlike SQL Server nothing is truncated or formatted,
                            // and datetime becomes TEXT.
                            o.Add(W("AS")); o.Add(Raw(CastType(args[0][0].T)));
                            o.Add(S(")"));
                            i = close;
                            continue;
                    }
                }
                o.Add(k);
            }
            o = Limits(o);
            AliasColumns(o);
            return o;
        }

        static string CastType(string tsqlType)
        {
            switch (tsqlType.ToLowerInvariant())
            {
                case "int": case "bigint": case "smallint": case "tinyint": case "bit": return "INTEGER";
                case "float": case "real": return "REAL";
                case "decimal": case "numeric": case "money": case "smallmoney": return "NUMERIC";
                case "varbinary": case "binary": case "image": return "BLOB";
                default: return "TEXT";
            }
        }

        /// <summary>TOP n -> LIMIT n at the end of that SELECT; OFFSET n ROWS FETCH NEXT m ROWS ONLY -> LIMIT m OFFSET n.</summary>
        static List<Tok> Limits(List<Tok> t)
        {
            var o = new List<Tok>();
            var pending = new List<KeyValuePair<int, List<Tok>>>();
            int d = 0;
            for (int i = 0; i < t.Count; i++)
            {
                var k = t[i];
                if (k.IsSym("(")) { d++; o.Add(k); continue; }
                if (k.IsSym(")")) { Flush(o, pending, d); d--; o.Add(k); continue; }
                if (k.Is("SELECT"))
                {
                    o.Add(k);
                    int j = i + 1;
                    if (j < t.Count && (t[j].Is("DISTINCT") || t[j].Is("ALL"))) o.Add(t[j++]);
                    if (j + 1 < t.Count && t[j].Is("TOP"))
                    {
                        j++;
                        List<Tok> lim;
                        if (t[j].IsSym("(")) { int c = Close(t, j); lim = t.GetRange(j + 1, c - j - 1); j = c + 1; }
                        else lim = new List<Tok> { t[j++] };
                        // PERCENT and WITH TIES are dropped, so TOP 10 PERCENT returns 10 rows,
                        // whereas SQL Server returns a tenth of the rows and keeps ties.
                        if (j < t.Count && t[j].Is("PERCENT")) j++;
                        if (j + 1 < t.Count && t[j].Is("WITH") && t[j + 1].Is("TIES")) j += 2;
                        pending.Add(new KeyValuePair<int, List<Tok>>(d, lim));
                    }
                    i = j - 1;
                    continue;
                }
                if (k.Is("OFFSET") && i + 2 < t.Count && (t[i + 2].Is("ROWS") || t[i + 2].Is("ROW")))
                {
                    Tok off = t[i + 1], fetch = null;
                    int j = i + 3;
                    if (j + 4 < t.Count + 0 && t[j].Is("FETCH") && (t[j + 1].Is("NEXT") || t[j + 1].Is("FIRST"))
                        && (t[j + 3].Is("ROWS") || t[j + 3].Is("ROW")) && t[j + 4].Is("ONLY"))
                    {
                        fetch = t[j + 2];
                        j += 5;
                    }
                    o.Add(W("LIMIT")); o.Add(fetch ?? new Tok(TK.Num, "-1")); o.Add(W("OFFSET")); o.Add(off);
                    i = j - 1;
                    continue;
                }
                o.Add(k);
            }
            Flush(o, pending, 0);
            return o;
        }

        static void Flush(List<Tok> o, List<KeyValuePair<int, List<Tok>>> pending, int depth)
        {
            for (int x = pending.Count - 1; x >= 0; x--)
            {
                if (pending[x].Key < depth) continue;
                o.Add(W("LIMIT"));
                o.AddRange(pending[x].Value);
                pending.RemoveAt(x);
            }
        }

        static readonly HashSet<string> ListEnd = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { "from", "into", "where", "group", "order", "union", "except", "intersect", "having", "limit", "offset", "option", "for" };

        static readonly HashSet<string> NotColumns = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { "null", "true", "false", "case", "exists", "not", "distinct", "all" };

        /// <summary>
        /// SQL Server names a plain column of a select list as it is written there; SQLite uses the
        /// spelling from the table. "select isSuperAdmin" gets "AS [isSuperAdmin]" so the name matches.
        /// </summary>
        static void AliasColumns(List<Tok> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                if (!t[i].Is("SELECT")) continue;
                int j = i + 1;
                if (j < t.Count && (t[j].Is("DISTINCT") || t[j].Is("ALL"))) j++;
                var items = new List<KeyValuePair<int, int>>();
                int itemStart = j, d = 0, k = j;
                for (; k < t.Count; k++)
                {
                    var x = t[k];
                    if (x.IsSym("(")) d++;
                    else if (x.IsSym(")")) { if (d == 0) break; d--; }
                    else if (d == 0 && x.IsSym(",")) { items.Add(new KeyValuePair<int, int>(itemStart, k)); itemStart = k + 1; }
                    else if (d == 0 && (x.IsSym(";") || (x.K == TK.Word && ListEnd.Contains(x.T)))) break;
                }
                items.Add(new KeyValuePair<int, int>(itemStart, k));
                for (int e = items.Count - 1; e >= 0; e--)
                {
                    int s = items[e].Key, en = items[e].Value;
                    if (!IsColumnRef(t, s, en)) continue;
                    string name = t[en - 1].T;
                    t.Insert(en, W("AS"));
                    t.Insert(en + 1, Id(name));
                }
            }
        }

        static bool IsColumnRef(List<Tok> t, int s, int e)
        {
            int n = e - s;
            if (n < 1 || n % 2 == 0) return false;
            for (int i = 0; i < n; i++)
            {
                var k = t[s + i];
                if (i % 2 == 1) { if (!k.IsSym(".")) return false; continue; }
                if (!k.IsName || (k.K == TK.Word && NotColumns.Contains(k.T))) return false;
            }
            return true;
        }
    }
}
