// Runs the statements of one TDS connection on SQLite for the SQL Server stand-in: one database file
// per catalog, SQL Server DDL (IDENTITY, named DEFAULT constraints, ALTER COLUMN, sp_rename, ..)
// emulated with table rebuilds, and result columns typed by the declared SQL Server type.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace SqlServerStandIn
{
    /// <summary>A SQL Server error raised by the stand-in itself (sent as a TDS ERROR token).</summary>
    sealed class SqlError : Exception { public SqlError(string m) : base(m) { } }

    enum SK { TinyInt, SmallInt, Int, BigInt, Bit, Float, Real, Decimal, DateTime, NVarChar, NText, Guid, VarBinary, Image }

    sealed class ColType
    {
        public SK K;
        public int Len;          // characters for NVarChar, bytes for VarBinary
        public byte Prec = 18, Scale;
        public bool Identity;
        public ColType(SK k, int len = 0) { K = k; Len = len; }
    }

    sealed class Column { public string Name; public ColType Type; }

    sealed class ColDef
    {
        public string Name, Type, Default, DefaultName;
        public bool NotNull, Identity;
    }

    sealed class TableDef
    {
        public string Name;
        public List<ColDef> Cols = new List<ColDef>();
        public List<string> Pk = new List<string>();
        public ColDef Col(string n) => Cols.FirstOrDefault(c => c.Name.Equals(n, StringComparison.OrdinalIgnoreCase));
    }

    sealed class Engine : IDisposable
    {
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";
        const StringComparison OIC = StringComparison.OrdinalIgnoreCase;

        /// <summary>
        /// The sysobjects view lists only user tables (xtype U) and named defaults (xtype D), with
        /// ids taken from SQLite root pages and from 1000000000 plus the __defaults row id. In SQL
        /// Server, sysobjects also holds views, procedures, keys and other objects, and syscolumns
        /// here has only id, name, colid and cdefault.
        /// </summary>
        const string InitSql = @"
CREATE TABLE IF NOT EXISTS __defaults(name TEXT COLLATE NOCASE, tbl TEXT COLLATE NOCASE, col TEXT COLLATE NOCASE);
CREATE VIEW IF NOT EXISTS sysobjects AS
  SELECT rootpage AS id, name COLLATE NOCASE AS name, 'U' AS xtype, 'U' AS type FROM sqlite_master
   WHERE type = 'table' AND name NOT LIKE 'sqlite!_%' ESCAPE '!' AND name NOT LIKE '!_!_%' ESCAPE '!'
  UNION ALL SELECT 1000000000 + rowid, name, 'D', 'D' FROM __defaults;
CREATE VIEW IF NOT EXISTS syscolumns AS
  SELECT m.rootpage AS id, p.name COLLATE NOCASE AS name, p.cid + 1 AS colid,
         (SELECT 1000000000 + d.rowid FROM __defaults d WHERE d.tbl = m.name AND d.col = p.name) AS cdefault
    FROM sqlite_master m JOIN pragma_table_info(m.name) p WHERE m.type = 'table';";

        readonly string folder;
        public readonly string LoginDb;
        public string Db { get; private set; }
        public bool InTx { get; private set; }
        SqliteConnection conn;
        bool fmtOnly, noCount;
        Dictionary<string, object> prms;
        TokenWriter w;

        public Engine(string folder, string db)
        {
            this.folder = folder;
            LoginDb = db;
            Open(db);
        }

        public void Dispose() => conn?.Dispose();

        string FileOf(string db)
        {
            var chars = db.Select(c => char.IsLetterOrDigit(c) || c == '_' || c == '-' || c == '.' ? c : '_').ToArray();
            return Path.Combine(folder, new string(chars) + ".db");
        }

        void Open(string db)
        {
            conn?.Dispose();
            InTx = false;
            var c = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = FileOf(db), Pooling = false, DefaultTimeout = 10 }.ToString());
            c.Open();
            conn = c;
            Db = db;
            Exec("PRAGMA busy_timeout=10000");
            Exec("PRAGMA journal_mode=WAL");
            Exec("PRAGMA synchronous=NORMAL");
            Exec(InitSql);
        }

        /// <summary>Session reset of a pooled connection (RESETCONNECTION). True when the database changed back.</summary>
        public bool Reset(bool keepTx)
        {
            fmtOnly = noCount = false;
            if (!keepTx) Rollback();
            if (Db.Equals(LoginDb, OIC)) return false;
            Open(LoginDb);
            return true;
        }

        public void Begin() { if (!InTx) { Exec("BEGIN IMMEDIATE"); InTx = true; } }
        public void Commit() { if (InTx) { InTx = false; if (!conn.AutoCommit()) Exec("COMMIT"); } }
        public void Rollback() { if (InTx) { InTx = false; if (!conn.AutoCommit()) Exec("ROLLBACK"); } }

        // ------------------------------------------------------------------ batches

        public void Run(string sql, Dictionary<string, object> parameters, TokenWriter writer)
        {
            prms = parameters ?? new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            w = writer;
            try
            {
                foreach (var s in Sql.Parse(Sql.Tokenize(sql))) Run(s);
            }
            catch (Exception e)
            {
                string msg = e is SqliteException se ? se.Message : e.Message;
                Console.Error.WriteLine("sql error: " + msg + "\n  in: " + (sql.Length > 300 ? sql.Substring(0, 300) + ".." : sql));
                w.Error(e is SqlError ? 50000 : 8180, msg);
                w.Done(TokenWriter.DoneError | TokenWriter.DoneMore, 0, 0);
            }
        }

        void Run(Stmt s)
        {
            switch (s)
            {
                case BlockStmt b:
                    foreach (var x in b.Body) Run(x);
                    break;
                case IfStmt f:
                    var cond = new List<Tok> { Sql.W("SELECT"), Sql.W("CASE"), Sql.W("WHEN") };
                    cond.AddRange(f.Cond);
                    cond.Add(Sql.Raw("THEN 1 ELSE 0 END"));
                    var tr = Sql.Translate(cond);
                    object v;
                    using (var cmd = Command(Sql.Join(tr), tr)) v = cmd.ExecuteScalar();
                    var branch = Convert.ToInt64(v) != 0 ? f.Then : f.Else;
                    if (branch != null) Run(branch);
                    break;
                case SimpleStmt m:
                    Simple(new List<Tok>(m.T));
                    break;
            }
        }

        void Done(int curCmd = 0, long count = -1)
        {
            int status = TokenWriter.DoneMore | (count >= 0 && !noCount ? TokenWriter.DoneCount : 0);
            w.Done(status, curCmd, Math.Max(count, 0));
        }

        void Simple(List<Tok> t)
        {
            string kw = t[0].K == TK.Word ? t[0].T.ToLowerInvariant() : "";
            if (fmtOnly && kw != "select" && kw != "set" && kw != "use") { Done(); return; }
            switch (kw)
            {
                case "select":
                    if (IndexAtTop(t, "INTO") > 0) SelectInto(t); else Query(t, 0xC1);
                    return;
                case "insert":
                    if (t.Count > 1 && !t[1].Is("INTO")) t.Insert(1, Sql.W("INTO"));
                    Query(t, 0xC3);
                    return;
                case "update":
                    Query(t, 0xC5);
                    return;
                case "delete":
                    if (t.Count > 1 && !t[1].Is("FROM")) t.Insert(1, Sql.W("FROM"));
                    Query(t, 0xC4);
                    return;
                case "create":
                    if (t.Count > 1 && t[1].Is("TABLE")) { CreateTable(NoDbo(t)); Done(); return; }
                    break;
                case "alter":
                    // ALTER DATABASE is accepted and does nothing, and so are DBCC, CHECKPOINT and
                    // PRINT below, so PRINT sends no message as SQL Server would.
                    if (t.Count > 1 && t[1].Is("DATABASE")) { Done(); return; }
                    if (t.Count > 1 && t[1].Is("TABLE")) { AlterTable(NoDbo(t)); Done(); return; }
                    break;
                case "drop":
                    if (t.Count > 1 && t[1].Is("TABLE")) { DropTable(NoDbo(t)); Done(); return; }
                    break;
                case "exec":
                case "execute":
                    Procedure(NoDbo(t));
                    Done();
                    return;
                case "use":
                    if (t.Count > 1) UseDb(t[1].T);
                    Done();
                    return;
                case "backup":
                    Backup(t);
                    Done();
                    return;
                case "set":
                    SetOption(t);
                    Done();
                    return;
                case "dbcc":
                case "checkpoint":
                case "print":
                    Done();
                    return;
                case "truncate":
                    if (t.Count > 2)
                    {
                        string name = NoDbo(t)[2].T;
                        Exec("DELETE FROM " + Q(name));
                        Exec("DELETE FROM sqlite_sequence WHERE name = " + Lit(name) + " COLLATE NOCASE");
                    }
                    Done();
                    return;
            }
            Query(t, 0);
        }

        static List<Tok> NoDbo(List<Tok> t)
        {
            var o = new List<Tok>();
            for (int i = 0; i < t.Count; i++)
            {
                if (t[i].IsName && t[i].T.Equals("dbo", OIC) && i + 1 < t.Count && t[i + 1].IsSym(".")) { i++; continue; }
                o.Add(t[i]);
            }
            return o;
        }

        static int IndexAtTop(List<Tok> t, string word)
        {
            int d = 0;
            for (int i = 0; i < t.Count; i++)
            {
                if (t[i].IsSym("(")) d++;
                else if (t[i].IsSym(")")) d--;
                else if (d == 0 && t[i].Is(word)) return i;
            }
            return -1;
        }

        void SetOption(List<Tok> t)
        {
            if (t.Count < 2) return;
            // SET @variable is refused here, though T-SQL allows it. IDENTITY_INSERT is ignored,
            // so an INSERT can give an identity column an explicit value even with it off, which
            // SQL Server rejects.
            if (t[1].K == TK.Var) throw new SqlError("Variables are not supported by the SQL Server stand-in.");
            bool on = t[t.Count - 1].Is("ON");
            if (t[1].Is("FMTONLY")) fmtOnly = on;
            else if (t[1].Is("NOCOUNT")) noCount = on;
            // Everything else (ANSI options, TEXTSIZE, NO_BROWSETABLE, IDENTITY_INSERT, ..) is accepted as is.
        }

        /// <summary>
        /// An unknown name opens, and so creates, a new empty database file, because Open uses the
        /// default read-write-create mode; SQL Server raises an error for a database that does not
        /// exist.
        /// </summary>
        void UseDb(string db)
        {
            if (db.Equals(Db, OIC)) return;
            string old = Db;
            Open(db);
            w.EnvChange(1, db, old);
        }

        // ------------------------------------------------------------------ queries

        SqliteCommand Command(string sql, List<Tok> tokens)
        {
            var cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            foreach (var k in tokens)
            {
                if (k.K != TK.Var || k.T.StartsWith("@@") || cmd.Parameters.Contains(k.T)) continue;
                if (!prms.TryGetValue(k.T, out var v)) throw new SqlError("Must declare the scalar variable \"" + k.T + "\".");
                cmd.Parameters.AddWithValue(k.T, v ?? DBNull.Value);
            }
            return cmd;
        }

        void Query(List<Tok> t, int curCmd)
        {
            var tr = Sql.Translate(t);
            string sql = Sql.Join(tr);
            if (fmtOnly) { Metadata(sql); return; }
            using (var cmd = Command(sql, tr))
            using (var r = cmd.ExecuteReader())
            {
                if (r.FieldCount == 0) { Done(curCmd, curCmd != 0 ? r.RecordsAffected : -1); return; }
                var rows = new List<object[]>();
                while (r.Read())
                {
                    var a = new object[r.FieldCount];
                    r.GetValues(a);
                    rows.Add(a);
                }
                var decls = DeclTypes(sql, r.FieldCount);
                var cols = new List<Column>();
                for (int i = 0; i < r.FieldCount; i++)
                    cols.Add(new Column { Name = r.GetName(i), Type = FromDecl(decls[i]) ?? Infer(rows, i) });
                foreach (var c in cols.Where(c => c.Type.K == SK.NVarChar))
                {
                    int i = cols.IndexOf(c);
                    if (rows.Any(x => x[i] is string s && s.Length > 4000)) c.Type = new ColType(SK.NText);
                }
                w.ColMetadata(cols);
                foreach (var row in rows) w.Row(cols, row);
                Done(0xC1, rows.Count);
            }
        }

        /// <summary>SET FMTONLY ON: the columns of the statement, no rows.</summary>
        void Metadata(string sql)
        {
            if (raw.sqlite3_prepare_v2(conn.Handle, sql, out sqlite3_stmt stmt) != raw.SQLITE_OK)
                throw new SqlError(raw.sqlite3_errmsg(conn.Handle).utf8_to_string());
            using (stmt)
            {
                int n = raw.sqlite3_column_count(stmt);
                if (n == 0) { Done(); return; }
                var cols = new List<Column>();
                for (int i = 0; i < n; i++)
                    cols.Add(new Column
                    {
                        Name = raw.sqlite3_column_name(stmt, i).utf8_to_string(),
                        Type = FromDecl(raw.sqlite3_column_decltype(stmt, i).utf8_to_string()) ?? new ColType(SK.NVarChar, 4000)
                    });
                w.ColMetadata(cols);
                Done(0xC1, 0);
            }
        }

        /// <summary>The declared type of each result column, with its length ("nvarchar(50)"), or null for expressions.</summary>
        string[] DeclTypes(string sql, int n)
        {
            var a = new string[n];
            if (raw.sqlite3_prepare_v2(conn.Handle, sql, out sqlite3_stmt stmt) == raw.SQLITE_OK)
                using (stmt)
                    for (int i = 0; i < n && i < raw.sqlite3_column_count(stmt); i++)
                        a[i] = raw.sqlite3_column_decltype(stmt, i).utf8_to_string();
            return a;
        }

        static ColType FromDecl(string decl)
        {
            if (string.IsNullOrEmpty(decl)) return null;
            string d = decl.ToLowerInvariant().Replace(" ", "").Replace("[", "").Replace("]", "");
            string name = d, arg = null;
            int p = d.IndexOf('(');
            if (p >= 0) { name = d.Substring(0, p); arg = d.Substring(p + 1).TrimEnd(')'); }
            var args = arg?.Split(',');
            int Len(int dflt) => arg == null ? dflt : arg == "max" ? -1 : int.TryParse(args[0], out int l) ? l : dflt;
            switch (name)
            {
                case "integer": return new ColType(SK.Int) { Identity = true };
                case "int": return new ColType(SK.Int);
                case "tinyint": return new ColType(SK.TinyInt);
                case "smallint": return new ColType(SK.SmallInt);
                case "bigint": return new ColType(SK.BigInt);
                case "bit": return new ColType(SK.Bit);
                case "float": case "double": return new ColType(SK.Float);
                case "real": return new ColType(SK.Real);
                case "money": return new ColType(SK.Decimal) { Prec = 19, Scale = 4 };
                case "smallmoney": return new ColType(SK.Decimal) { Prec = 10, Scale = 4 };
                case "decimal":
                case "numeric":
                    var ct = new ColType(SK.Decimal);
                    if (args != null && byte.TryParse(args[0], out byte pr)) ct.Prec = Math.Min(pr, (byte)38);
                    if (args != null && args.Length > 1 && byte.TryParse(args[1], out byte sc)) ct.Scale = Math.Min(sc, (byte)28);
                    return ct;
                // datetime2, date, datetimeoffset and smalldatetime all reach the client as
                // datetime, time as nvarchar(16) and xml as ntext, whereas SQL Server reports each
                // as its own type.
                case "datetime": case "smalldatetime": case "datetime2": case "date": case "datetimeoffset":
                    return new ColType(SK.DateTime);
                case "nvarchar": case "varchar": case "nchar": case "char": case "sysname":
                    int n = Len(4000);
                    // nvarchar(max) and any length over 4000 are reported as ntext rather than
                    // nvarchar(max), and varbinary(max) below as image, which SQL Server does not
                    // do.
                    return n < 0 || n > 4000 ? new ColType(SK.NText) : new ColType(SK.NVarChar, Math.Max(n, 1));
                case "ntext": case "text": case "xml":
                    return new ColType(SK.NText);
                case "time":
                    return new ColType(SK.NVarChar, 16);
                case "uniqueidentifier":
                    return new ColType(SK.Guid);
                case "varbinary": case "binary": case "timestamp": case "rowversion":
                    int b = Len(8000);
                    return b < 0 || b > 8000 ? new ColType(SK.Image) : new ColType(SK.VarBinary, Math.Max(b, 1));
                case "image":
                    return new ColType(SK.Image);
            }
            return null;
        }

        /// <summary>Type of an expression column, from its values: whole numbers that fit are int, like SQL Server's count(*).</summary>
        static ColType Infer(List<object[]> rows, int c)
        {
            bool str = false, dbl = false, lng = false, blob = false, big = false;
            foreach (var row in rows)
            {
                switch (row[c])
                {
                    case long l: lng = true; big |= l < int.MinValue || l > int.MaxValue; break;
                    case double _: dbl = true; break;
                    case string _: str = true; break;
                    case byte[] _: blob = true; break;
                }
            }
            if (str) return new ColType(SK.NVarChar, 4000);
            if (blob) return new ColType(SK.Image);
            if (dbl) return new ColType(SK.Float);
            return new ColType(lng && big ? SK.BigInt : SK.Int);
        }

        // ------------------------------------------------------------------ helpers

        static string Q(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";
        static string Lit(string s) => "'" + s.Replace("'", "''") + "'";

        void Exec(string sql)
        {
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }
        }

        object Scalar(string sql)
        {
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>An object name as the catalog procedures take it: "[dbo].[t]" and "dbo.t" become "t".</summary>
        static string Bare(string name)
        {
            name = (name ?? "").Trim().Replace("[", "").Replace("]", "");
            return name.StartsWith("dbo.", OIC) ? name.Substring(4) : name;
        }

        string Value(Tok k)
        {
            if (k.K == TK.Var) return prms.TryGetValue(k.T, out var v) && v != null && v != DBNull.Value ? Convert.ToString(v, CultureInfo.InvariantCulture) : null;
            return k.T;
        }

        // ------------------------------------------------------------------ DDL

        static bool IsText(string type)
        {
            string t = type.ToLowerInvariant();
            return t.Contains("char") || t.Contains("text") || t == "sysname" || t == "xml" || t == "uniqueidentifier";
        }

        static bool IsDate(string type) => type.ToLowerInvariant().StartsWith("date") || type.ToLowerInvariant().StartsWith("smalldatetime");

        static string EmitCreate(TableDef def, string name)
        {
            var parts = new List<string>();
            foreach (var c in def.Cols)
            {
                string s = Q(c.Name) + " " + (c.Identity ? "integer PRIMARY KEY AUTOINCREMENT" : c.Type);
                if (c.NotNull && !c.Identity) s += " NOT NULL";
                if (c.Default != null) s += " DEFAULT (" + c.Default + ")";
                if (!c.Identity && IsText(c.Type)) s += " COLLATE NOCASE";
                parts.Add(s);
            }
            if (def.Pk.Count > 0)
                parts.Add((def.Cols.Any(c => c.Identity) ? "UNIQUE (" : "PRIMARY KEY (") + string.Join(", ", def.Pk.Select(Q)) + ")");
            return "CREATE TABLE " + Q(name) + " (" + string.Join(", ", parts) + ")";
        }

        /// <summary>The columns of an existing table, read back from SQLite and __defaults.</summary>
        TableDef ReadTable(string name)
        {
            string bare = Bare(name);
            var def = new TableDef();
            string sql = null;
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "SELECT name, sql FROM sqlite_master WHERE type = 'table' AND name = @n COLLATE NOCASE";
                cmd.Parameters.AddWithValue("@n", bare);
                using (var r = cmd.ExecuteReader())
                    if (r.Read()) { def.Name = r.GetString(0); sql = r.GetString(1); }
            }
            if (def.Name == null) throw new SqlError("Cannot find the object \"" + bare + "\" because it does not exist or you do not have permissions.");
            bool autoinc = sql.IndexOf("AUTOINCREMENT", OIC) >= 0;
            var pk = new SortedDictionary<long, string>();
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "SELECT p.name, p.type, p.\"notnull\", p.dflt_value, p.pk, d.name FROM pragma_table_info(@n) p "
                                  + "LEFT JOIN __defaults d ON d.tbl = @n AND d.col = p.name ORDER BY p.cid";
                cmd.Parameters.AddWithValue("@n", def.Name);
                using (var r = cmd.ExecuteReader())
                    while (r.Read())
                    {
                        var c = new ColDef
                        {
                            Name = r.GetString(0),
                            Type = r.GetString(1),
                            NotNull = r.GetInt64(2) != 0,
                            Default = r.IsDBNull(3) ? null : r.GetString(3),
                            DefaultName = r.IsDBNull(5) ? null : r.GetString(5)
                        };
                        long pkIndex = r.GetInt64(4);
                        c.Identity = pkIndex > 0 && autoinc && c.Type.Equals("integer", OIC);
                        if (pkIndex > 0 && !c.Identity) pk[pkIndex] = c.Name;
                        if (c.Default != null && c.DefaultName == null) c.DefaultName = AutoDefaultName(def.Name, c.Name);
                        if (c.Default == null) c.DefaultName = null;
                        def.Cols.Add(c);
                    }
            }
            def.Pk.AddRange(pk.Values);
            return def;
        }

        /// <summary>
        /// Gives exactly DF__table__col, while SQL Server shortens the parts of a system-generated
        /// default name and appends a hexadecimal suffix, so names seen here can differ from a real
        /// server's.
        /// </summary>
        static string AutoDefaultName(string table, string col) => "DF__" + table + "__" + col;

        /// <summary>Keeps __defaults (the named DEFAULT constraints that sysobjects/syscolumns show) in step with the table.</summary>
        void SaveDefaults(TableDef def)
        {
            Exec("DELETE FROM __defaults WHERE tbl = " + Lit(def.Name));
            foreach (var c in def.Cols.Where(c => c.Default != null))
                Exec("INSERT INTO __defaults(name, tbl, col) VALUES (" + Lit(c.DefaultName ?? AutoDefaultName(def.Name, c.Name)) + ", " + Lit(def.Name) + ", " + Lit(c.Name) + ")");
        }

        /// <summary>Runs work inside a savepoint, so that it is atomic within or without a transaction.</summary>
        void Atomic(Action work)
        {
            Exec("SAVEPOINT ddl");
            try { work(); Exec("RELEASE ddl"); }
            catch { Exec("ROLLBACK TO ddl"); Exec("RELEASE ddl"); throw; }
        }

        /// <summary>SQLite cannot change a column in place: build the changed table anew and copy the rows over.</summary>
        void Rebuild(string table, Action<TableDef> change)
        {
            var def = ReadTable(table);
            var oldCols = def.Cols.Select(c => c.Name).ToList();
            change(def);
            var keep = def.Cols.Where(c => oldCols.Contains(c.Name, StringComparer.OrdinalIgnoreCase)).Select(c => Q(c.Name)).ToList();
            string tmp = "__rebuild_" + def.Name;
            Atomic(() =>
            {
                var indexes = new List<string>();
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "SELECT sql FROM sqlite_master WHERE type = 'index' AND tbl_name = @n AND sql IS NOT NULL";
                    cmd.Parameters.AddWithValue("@n", def.Name);
                    using (var r = cmd.ExecuteReader()) while (r.Read()) indexes.Add(r.GetString(0));
                }
                object seq = Scalar("SELECT seq FROM sqlite_sequence WHERE name = " + Lit(def.Name));
                Exec(EmitCreate(def, tmp));
                if (keep.Count > 0)
                    Exec("INSERT INTO " + Q(tmp) + " (" + string.Join(", ", keep) + ") SELECT " + string.Join(", ", keep) + " FROM " + Q(def.Name));
                Exec("PRAGMA legacy_alter_table=ON");
                try
                {
                    Exec("DROP TABLE " + Q(def.Name));
                    Exec("ALTER TABLE " + Q(tmp) + " RENAME TO " + Q(def.Name));
                }
                finally { Exec("PRAGMA legacy_alter_table=OFF"); }
                if (seq != null && seq != DBNull.Value && def.Cols.Any(c => c.Identity))
                {
                    Exec("DELETE FROM sqlite_sequence WHERE name = " + Lit(tmp));
                    Exec("UPDATE sqlite_sequence SET seq = max(seq, " + Convert.ToInt64(seq) + ") WHERE name = " + Lit(def.Name));
                    if (Convert.ToInt64(Scalar("SELECT count(*) FROM sqlite_sequence WHERE name = " + Lit(def.Name))) == 0)
                        Exec("INSERT INTO sqlite_sequence(name, seq) VALUES (" + Lit(def.Name) + ", " + Convert.ToInt64(seq) + ")");
                }
                // An index whose column was dropped is lost silently, whereas SQL Server refuses
                // DROP COLUMN while an index depends on the column.
                foreach (var ix in indexes)
                {
                    try { Exec(ix); } catch (SqliteException) { /* the indexed column is gone */ }
                }
                SaveDefaults(def);
            });
        }

        void CreateTable(List<Tok> t)
        {
            int i = 2;
            string name = t[i++].T;
            if (i + 1 < t.Count && t[i].IsSym(".")) { name = t[i + 1].T; i += 2; }
            if (i >= t.Count || !t[i].IsSym("(")) throw new SqlError("Incorrect syntax near the table name '" + name + "'.");
            int close = Sql.Close(t, i);
            var def = new TableDef { Name = name };
            foreach (var item in Sql.SplitCommas(t, i + 1, close))
            {
                if (item.Count == 0) continue;
                var rest = item[0].Is("CONSTRAINT") && item.Count > 2 ? item.GetRange(2, item.Count - 2) : item;
                if (rest[0].Is("PRIMARY")) { def.Pk = Names(rest); continue; }
                // UNIQUE, FOREIGN KEY, CHECK and INDEX items are dropped, so those rules are not
                // enforced as SQL Server enforces them. A PRIMARY KEY is kept but becomes UNIQUE
                // when the table has an identity column.
                if (rest[0].Is("UNIQUE") || rest[0].Is("FOREIGN") || rest[0].Is("CHECK") || rest[0].Is("INDEX")) continue;
                var col = ParseColumn(item, out bool pk);
                if (col.Default != null && col.DefaultName == null) col.DefaultName = AutoDefaultName(name, col.Name);
                def.Cols.Add(col);
                if (pk) def.Pk = new List<string> { col.Name };
            }
            var ident = def.Cols.FirstOrDefault(c => c.Identity);
            if (ident != null && def.Pk.Count == 1 && def.Pk[0].Equals(ident.Name, OIC)) def.Pk.Clear();
            foreach (var c in def.Cols.Where(c => c.Identity && c != ident)) c.Identity = false;
            Atomic(() =>
            {
                Exec(EmitCreate(def, name));
                def.Name = name;
                SaveDefaults(def);
            });
        }

        /// <summary>The column names in the first parenthesised list of a constraint.</summary>
        static List<string> Names(List<Tok> t)
        {
            var r = new List<string>();
            int open = t.FindIndex(k => k.IsSym("("));
            if (open < 0) return r;
            int close = Sql.Close(t, open);
            foreach (var part in Sql.SplitCommas(t, open + 1, close))
                if (part.Count > 0) r.Add(part[0].T);
            return r;
        }

        /// <summary>A T-SQL column definition: [c] [nvarchar](50) IDENTITY(1,1) NOT NULL CONSTRAINT [DF] DEFAULT (N'x') ..</summary>
        static ColDef ParseColumn(List<Tok> c, out bool pk)
        {
            pk = false;
            var col = new ColDef { Name = c[0].T, Type = "sql_variant" };
            int i = 1;
            if (i < c.Count && c[i].IsName && !c[i].Is("CONSTRAINT") && !c[i].Is("DEFAULT") && !c[i].Is("NOT") && !c[i].Is("NULL") && !c[i].Is("AS"))
            {
                string tn = c[i++].T.ToLowerInvariant();
                if (tn == "double" && i < c.Count && c[i].Is("PRECISION")) { tn = "float"; i++; }
                if (i < c.Count && c[i].IsSym("("))
                {
                    int cl = Sql.Close(c, i);
                    tn += "(" + string.Join(",", c.GetRange(i + 1, cl - i - 1).Where(k => !k.IsSym(",")).Select(k => k.Is("MAX") ? "-1" : k.T.ToLowerInvariant())) + ")"; // SQLite takes only numbers here
                    i = cl + 1;
                }
                col.Type = tn;
            }
            string pendingName = null;
            while (i < c.Count)
            {
                var k = c[i];
                if (k.Is("IDENTITY"))
                {
                    col.Identity = true;
                    i++;
                    if (i < c.Count && c[i].IsSym("(")) i = Sql.Close(c, i) + 1;
                }
                else if (k.Is("NOT") && i + 1 < c.Count && c[i + 1].Is("NULL")) { col.NotNull = true; i += 2; }
                else if (k.Is("NULL")) { col.NotNull = false; i++; }
                else if (k.Is("CONSTRAINT") && i + 1 < c.Count) { pendingName = c[i + 1].T; i += 2; }
                else if (k.Is("DEFAULT"))
                {
                    i++;
                    col.Default = DefaultSql(ReadExpr(c, ref i), col.Type);
                    col.DefaultName = pendingName;
                    pendingName = null;
                }
                else if (k.Is("PRIMARY")) { pk = true; i++; }
                else if (k.IsSym("(")) i = Sql.Close(c, i) + 1;
                else i++;
            }
            return col;
        }

        /// <summary>A DEFAULT value: a parenthesised expression, a signed number or one token.</summary>
        static List<Tok> ReadExpr(List<Tok> c, ref int i)
        {
            int start = i;
            if (i >= c.Count) return new List<Tok>();
            if (c[i].IsSym("(")) i = Sql.Close(c, i) + 1;
            else if ((c[i].IsSym("-") || c[i].IsSym("+")) && i + 1 < c.Count) i += 2;
            else i++;
            return c.GetRange(start, i - start);
        }

        /// <summary>The SQLite text of a T-SQL default; date literals in any usual format become yyyy-MM-dd HH:mm:ss.fff.</summary>
        static string DefaultSql(List<Tok> expr, string type)
        {
            var e = expr;
            while (e.Count > 2 && e[0].IsSym("(") && Sql.Close(e, 0) == e.Count - 1) e = e.GetRange(1, e.Count - 2);
            if (e.Count == 1 && e[0].K == TK.Str && IsDate(type) && TryDate(e[0].T, out DateTime dt))
                return Lit(dt.ToString(DateFormat, CultureInfo.InvariantCulture));
            return Sql.Join(Sql.Translate(expr));
        }

        public static bool TryDate(string s, out DateTime dt)
        {
            string[] formats = { DateFormat, "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy-MM-dd HH:mm:ss.FFFFFFF" };
            // The invariant parse also reads the culture-formatted dates the project may write (12/13/2026 10:00:00 AM, 2026/12/13 10:00:00).
            return DateTime.TryParseExact(s, formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt)
                   || DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt);
        }

        void AlterTable(List<Tok> t)
        {
            string table = t[2].T;
            int i = 3;
            if (i < t.Count && (t[i].Is("WITH") || t[i].Is("NOCHECK") || t[i].Is("CHECK")) && !(i + 1 < t.Count && t[i + 1].Is("ADD"))) return;
            if (i < t.Count && t[i].Is("WITH")) i += 2;
            if (i >= t.Count) return;
            var verb = t[i++];
            if (verb.Is("ADD"))
            {
                foreach (var item in Sql.SplitCommas(t, i, t.Count))
                {
                    if (item.Count == 0) continue;
                    string cname = item[0].Is("CONSTRAINT") && item.Count > 2 ? item[1].T : null;
                    var rest = cname != null ? item.GetRange(2, item.Count - 2) : item;
                    if (rest[0].Is("DEFAULT"))
                    {
                        int j = 1;
                        var expr = ReadExpr(rest, ref j);
                        if (j + 1 >= rest.Count || !rest[j].Is("FOR")) throw new SqlError("Incorrect syntax near 'DEFAULT'.");
                        string colName = rest[j + 1].T;
                        Rebuild(table, def =>
                        {
                            var c = def.Col(colName) ?? throw new SqlError("Invalid column name '" + colName + "'.");
                            c.Default = DefaultSql(expr, c.Type);
                            c.DefaultName = cname ?? AutoDefaultName(def.Name, c.Name);
                        });
                    }
                    else if (rest[0].Is("PRIMARY") || rest[0].Is("UNIQUE") || rest[0].Is("FOREIGN") || rest[0].Is("CHECK"))
                    {
                        // Keys and checks are not enforced by the stand-in.
                    }
                    else
                    {
                        var colToks = item[0].Is("COLUMN") ? item.GetRange(1, item.Count - 1) : item;
                        var col = ParseColumn(colToks, out _);
                        Rebuild(table, def =>
                        {
                            if (def.Col(col.Name) != null)
                                throw new SqlError("Column names in each table must be unique. Column name '" + col.Name + "' in table '" + def.Name + "' is specified more than once.");
                            if (col.Default != null && col.DefaultName == null) col.DefaultName = AutoDefaultName(def.Name, col.Name);
                            def.Cols.Add(col);
                        });
                    }
                }
            }
            else if (verb.Is("DROP"))
            {
                bool constraint = false;
                if (i < t.Count && t[i].Is("CONSTRAINT")) { constraint = true; i++; }
                else if (i < t.Count && t[i].Is("COLUMN")) i++;
                if (i + 1 < t.Count && t[i].Is("IF") && t[i + 1].Is("EXISTS")) i += 2;
                foreach (var item in Sql.SplitCommas(t, i, t.Count))
                {
                    if (item.Count == 0) continue;
                    string name = item[item.Count - 1].T;
                    if (constraint) DropConstraint(name);
                    else
                        Rebuild(table, def =>
                        {
                            var c = def.Col(name) ?? throw new SqlError("ALTER TABLE DROP COLUMN failed because column '" + name + "' does not exist in table '" + def.Name + "'.");
                            def.Cols.Remove(c);
                            def.Pk.RemoveAll(p => p.Equals(name, OIC));
                        });
                }
            }
            else if (verb.Is("ALTER"))
            {
                if (i < t.Count && t[i].Is("COLUMN")) i++;
                var col = ParseColumn(t.GetRange(i, t.Count - i), out _);
                Rebuild(table, def =>
                {
                    var c = def.Col(col.Name) ?? throw new SqlError("Invalid column name '" + col.Name + "'.");
                    if (!c.Identity) c.Type = col.Type;
                    c.NotNull = col.NotNull;
                });
            }
        }

        void DropConstraint(string name)
        {
            string tbl = null, col = null;
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "SELECT tbl, col FROM __defaults WHERE name = @n";
                cmd.Parameters.AddWithValue("@n", name);
                using (var r = cmd.ExecuteReader())
                    if (r.Read()) { tbl = r.GetString(0); col = r.GetString(1); }
            }
            // An unknown constraint name also returns without an error, unlike SQL Server, which
            // fails when asked to drop a constraint that does not exist.
            if (tbl == null) return; // a key or check constraint: nothing to do
            Rebuild(tbl, def =>
            {
                var c = def.Col(col);
                if (c != null) { c.Default = null; c.DefaultName = null; }
            });
        }

        void DropTable(List<Tok> t)
        {
            int i = 2;
            bool ifExists = false;
            if (i + 1 < t.Count && t[i].Is("IF") && t[i + 1].Is("EXISTS")) { ifExists = true; i += 2; }
            foreach (var item in Sql.SplitCommas(t, i, t.Count))
            {
                if (item.Count == 0) continue;
                string name = item[item.Count - 1].T;
                Atomic(() =>
                {
                    Exec("DROP TABLE " + (ifExists ? "IF EXISTS " : "") + Q(name));
                    Exec("DELETE FROM __defaults WHERE tbl = " + Lit(name));
                });
            }
        }

        void SelectInto(List<Tok> t)
        {
            var nt = NoDbo(t);
            int into = IndexAtTop(nt, "INTO");
            string target = nt[into + 1].T;
            var rest = nt.GetRange(into + 2, nt.Count - into - 2); // FROM ...
            var select = nt.GetRange(0, into);
            select.AddRange(rest);
            bool star = into == 2 && nt[1].IsSym("*");
            bool simpleSource = rest.Count >= 2 && rest[0].Is("FROM") && rest[1].IsName && (rest.Count == 2 || rest[2].Is("WHERE"));
            Atomic(() =>
            {
                if (star && simpleSource)
                {
                    var def = ReadTable(rest[1].T);
                    foreach (var c in def.Cols) { c.Default = null; c.DefaultName = null; }
                    Exec(EmitCreate(def, target));
                    var tr = Sql.Translate(new List<Tok> { Sql.W("INSERT"), Sql.W("INTO"), Sql.Id(target) }.Concat(select).ToList());
                    using (var cmd = Command(Sql.Join(tr), tr)) cmd.ExecuteNonQuery();
                }
                else
                {
                    var tr = Sql.Translate(select);
                    // Any other SELECT INTO uses SQLite's CREATE TABLE AS, so the new columns get
                    // only SQLite affinity types, with no identity and no NOT NULL. SQL Server
                    // keeps the source types and the identity.
                    using (var cmd = Command("CREATE TABLE " + Q(target) + " AS " + Sql.Join(tr), tr)) cmd.ExecuteNonQuery();
                }
            });
            Done(0xC1, Convert.ToInt64(Scalar("SELECT count(*) FROM " + Q(target))));
        }

        void Procedure(List<Tok> t)
        {
            if (t.Count < 2) return;
            string proc = t[1].T;
            // sp_rename is the only procedure; any other name fails here even where SQL Server has
            // a system procedure of that name.
            if (!proc.Equals("sp_rename", OIC) && !proc.Equals("sys.sp_rename", OIC))
                throw new SqlError("Could not find stored procedure '" + proc + "'.");
            var args = new List<string>();
            foreach (var a in Sql.SplitCommas(t, 2, t.Count))
            {
                if (a.Count == 0) continue;
                var v = a.Count >= 3 && a[0].K == TK.Var && a[1].IsSym("=") ? a[2] : a[0]; // @objname = 'x'
                args.Add(Value(v));
            }
            if (args.Count < 2 || args[0] == null || args[1] == null) throw new SqlError("Procedure sp_rename expects @objname and @newname.");
            string obj = args[0], newName = args[1], type = args.Count > 2 ? args[2] : null;
            if (type != null && type.Equals("COLUMN", OIC))
            {
                int dot = obj.LastIndexOf('.');
                if (dot < 0) throw new SqlError("Either the parameter @objname is ambiguous or the claimed @objtype (COLUMN) is wrong.");
                var def = ReadTable(obj.Substring(0, dot));
                var col = def.Col(Bare(obj.Substring(dot + 1))) ?? throw new SqlError("Either the parameter @objname is ambiguous or the claimed @objtype (COLUMN) is wrong.");
                Atomic(() =>
                {
                    Exec("ALTER TABLE " + Q(def.Name) + " RENAME COLUMN " + Q(col.Name) + " TO " + Q(newName));
                    Exec("UPDATE __defaults SET col = " + Lit(newName) + " WHERE tbl = " + Lit(def.Name) + " AND col = " + Lit(col.Name));
                });
            }
            else if (type == null || type.Equals("OBJECT", OIC))
            {
                string bare = Bare(obj);
                if (Convert.ToInt64(Scalar("SELECT count(*) FROM __defaults WHERE name = " + Lit(bare))) > 0)
                {
                    Exec("UPDATE __defaults SET name = " + Lit(newName) + " WHERE name = " + Lit(bare));
                    return;
                }
                var def = ReadTable(bare);
                Atomic(() =>
                {
                    Exec("ALTER TABLE " + Q(def.Name) + " RENAME TO " + Q(newName));
                    Exec("UPDATE __defaults SET tbl = " + Lit(newName) + " WHERE tbl = " + Lit(def.Name));
                });
            }
        }

        /// <summary>BACKUP DATABASE [db] TO DISK = N'path': a copy of the database file at path.</summary>
        void Backup(List<Tok> t)
        {
            if (t.Count < 3 || !t[1].Is("DATABASE")) throw new SqlError("Only BACKUP DATABASE is supported.");
            string db = Value(t[2]);
            int disk = t.FindIndex(k => k.Is("DISK"));
            if (disk < 0 || disk + 2 >= t.Count) throw new SqlError("BACKUP DATABASE needs TO DISK = 'path'.");
            string path = Value(t[disk + 2]);
            string file = FileOf(db);
            if (!File.Exists(file)) throw new SqlError("Could not locate entry in sysdatabases for database '" + db + "'.");
            if (File.Exists(path)) File.Delete(path);
            using (var src = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = file, Pooling = false, DefaultTimeout = 10 }.ToString()))
            {
                src.Open();
                using (var cmd = src.CreateCommand())
                {
                    // Writes a SQLite database file with VACUUM INTO and replaces any file already
                    // there. SQL Server writes its own backup format and by default appends to
                    // existing media.
                    cmd.CommandText = "PRAGMA busy_timeout=10000; VACUUM INTO " + Lit(path);
                    cmd.ExecuteNonQuery();
                }
            }
        }
    }

    static class SqliteExtensions
    {
        /// <summary>True when the SQLite connection has no open transaction.</summary>
        public static bool AutoCommit(this SqliteConnection c) => raw.sqlite3_get_autocommit(c.Handle) != 0;
    }
}
