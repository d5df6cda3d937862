// The TDS 7.4 side of the SQL Server stand-in: packets, PRELOGIN (no encryption, no MARS), LOGIN7,
// SQL batches, RPC sp_executesql with typed parameters, transaction-manager requests, ATTENTION,
// and the tokens of the replies (COLMETADATA, ROW, DONE, ERROR, ENVCHANGE, LOGINACK).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>Builds the token stream of one reply.</summary>
    sealed class TokenWriter
    {
        public const int DoneMore = 0x1, DoneError = 0x2, DoneCount = 0x10, DoneAttn = 0x20;
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS
        static readonly DateTime Base1900 = new DateTime(1900, 1, 1), Min1753 = new DateTime(1753, 1, 1);

        readonly MemoryStream m = new MemoryStream();
        int lastDone = -1;
        public bool InProc;       // inside sp_executesql: DONEINPROC instead of DONE
        public bool HadError;

        void B(int b) => m.WriteByte((byte)b);
        void U16(int v) { B(v); B(v >> 8); }
        void I32(int v) { B(v); B(v >> 8); B(v >> 16); B(v >> 24); }
        void I64(long v) { I32((int)v); I32((int)(v >> 32)); }
        void Bytes(byte[] b) => m.Write(b, 0, b.Length);
        void BVar(string s) { s = s ?? ""; if (s.Length > 255) s = s.Substring(0, 255); B(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
        void UsVar(string s) { s = s ?? ""; if (s.Length > 4000) s = s.Substring(0, 4000); U16(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

        public void Done(int status, int curCmd, long count, byte token = 0)
        {
            if (token == 0) token = (byte)(InProc ? 0xFF : 0xFD);
            lastDone = (int)m.Position;
            B(token); U16(status); U16(curCmd); I64(count);
        }

        public void ReturnStatus(int v) { B(0x79); I32(v); }

        public void Error(int number, string msg)
        {
            HadError = true;
            if (msg.Length > 4000) msg = msg.Substring(0, 4000);
            const string server = "SqlServerStandIn";
            B(0xAA);
            U16(4 + 1 + 1 + 2 + msg.Length * 2 + 1 + server.Length * 2 + 1 + 4);
            I32(number); B(1); B(16);
            UsVar(msg); BVar(server); BVar(""); I32(1);
        }

        public void EnvChange(int type, string newValue, string oldValue)
        {
            B(0xE3);
            U16(1 + 1 + newValue.Length * 2 + 1 + oldValue.Length * 2);
            B(type); BVar(newValue); BVar(oldValue);
        }

        public void EnvChangeBinary(int type, byte[] newValue, byte[] oldValue)
        {
            B(0xE3);
            U16(1 + 1 + newValue.Length + 1 + oldValue.Length);
            B(type); B(newValue.Length); Bytes(newValue); B(oldValue.Length); Bytes(oldValue);
        }

        public void Collations() => EnvChangeBinary(7, Collation, new byte[0]);

        public void LoginAck()
        {
            const string prog = "Microsoft SQL Server";
            B(0xAD);
            U16(1 + 4 + 1 + prog.Length * 2 + 4);
            B(1);                                   // SQL_TSQL
            B(0x74); B(0x00); B(0x00); B(0x04);     // TDS 7.4
            BVar(prog);
            B(15); B(0); B(0x07); B(0xD0);          // 15.0.2000
        }

        public void ColMetadata(List<Column> cols)
        {
            B(0x81);
            U16(cols.Count);
            foreach (var c in cols)
            {
                I32(0);                                              // user type
                // Always nullable: for a column without that flag SqlClient expects the fixed-length types (INT4, ..).
                U16(c.Type.Identity ? 0x11 : 0x09);                  // + identity, or + updateability unknown
                var t = c.Type;
                switch (t.K)
                {
                    case SK.TinyInt: B(0x26); B(1); break;
                    case SK.SmallInt: B(0x26); B(2); break;
                    case SK.Int: B(0x26); B(4); break;
                    case SK.BigInt: B(0x26); B(8); break;
                    case SK.Bit: B(0x68); B(1); break;
                    case SK.Float: B(0x6D); B(8); break;
                    case SK.Real: B(0x6D); B(4); break;
                    case SK.Decimal: B(0x6A); B(17); B(t.Prec); B(t.Scale); break;
                    case SK.DateTime: B(0x6F); B(8); break;
                    case SK.Guid: B(0x24); B(16); break;
                    case SK.NVarChar: B(0xE7); U16(t.Len * 2); Bytes(Collation); break;
                    case SK.NText: B(0x63); I32(0x7FFFFFFE); Bytes(Collation); B(0); break;
                    case SK.VarBinary: B(0xA5); U16(t.Len); break;
                    case SK.Image: B(0x22); I32(0x7FFFFFFF); B(0); break;
                }
                BVar(c.Name);
            }
        }

        public void Row(List<Column> cols, object[] values)
        {
            B(0xD1);
            for (int i = 0; i < cols.Count; i++) Value(cols[i].Type, values[i]);
        }

        void Value(ColType t, object v)
        {
            if (v is DBNull) v = null;
            DateTime dt = default;
            // A stored value that cannot be read as a date, or on the next line as a Guid, goes
            // out as NULL; a SQL Server column of these types holds only valid values.
            if (t.K == SK.DateTime && v != null && !Engine.TryDate(Convert.ToString(v, CultureInfo.InvariantCulture), out dt)) v = null;
            Guid g = default;
            if (t.K == SK.Guid && v != null && !(v is byte[] gb && gb.Length == 16 && (g = new Guid(gb)) != default) && !Guid.TryParse(Convert.ToString(v, CultureInfo.InvariantCulture), out g)) v = null;
            if (v == null)
            {
                if (t.K == SK.NVarChar || t.K == SK.VarBinary) U16(0xFFFF); else B(0);
                return;
            }
            switch (t.K)
            {
                case SK.TinyInt: B(1); B((int)ToLong(v)); break;
                case SK.SmallInt: B(2); U16((int)ToLong(v)); break;
                case SK.Int: B(4); I32((int)ToLong(v)); break;
                case SK.BigInt: B(8); I64(ToLong(v)); break;
                case SK.Bit: B(1); B(ToLong(v) != 0 ? 1 : 0); break;
                case SK.Float: B(8); I64(BitConverter.DoubleToInt64Bits(ToDouble(v))); break;
                case SK.Real: B(4); I32(BitConverter.SingleToInt32Bits((float)ToDouble(v))); break;
                case SK.Decimal:
                {
                    decimal d = Math.Round(ToDecimal(v), t.Scale, MidpointRounding.AwayFromZero);
                    int[] bits = decimal.GetBits(d);
                    var mantissa = (BigInteger)(uint)bits[0] | (BigInteger)(uint)bits[1] << 32 | (BigInteger)(uint)bits[2] << 64;
                    var mag = (mantissa * BigInteger.Pow(10, Math.Max(0, t.Scale - ((bits[3] >> 16) & 0xFF)))).ToByteArray();
                    B(17); B(d < 0 ? 0 : 1);
                    for (int i = 0; i < 16; i++) B(i < mag.Length ? mag[i] : 0);
                    break;
                }
                case SK.DateTime:
                {
                    // Dates before 1753-01-01 are clamped to that day; SQL Server's datetime
                    // cannot hold them and raises an out-of-range error.
                    if (dt < Min1753) dt = Min1753;
                    int days = (dt.Date - Base1900).Days;
                    long ticks = (long)Math.Round(dt.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
                    if (ticks >= 300L * 86400) { days++; ticks = 0; }
                    B(8); I32(days); I32((int)ticks);
                    break;
                }
                case SK.Guid: B(16); Bytes(g.ToByteArray()); break;
                case SK.NVarChar:
                {
                    var b = Encoding.Unicode.GetBytes(ToText(v));
                    U16(b.Length); Bytes(b);
                    break;
                }
                case SK.VarBinary:
                {
                    var b = v as byte[] ?? Encoding.UTF8.GetBytes(ToText(v));
                    U16(b.Length); Bytes(b);
                    break;
                }
                case SK.NText:
                case SK.Image:
                {
                    var b = t.K == SK.NText ? Encoding.Unicode.GetBytes(ToText(v)) : v as byte[] ?? Encoding.UTF8.GetBytes(ToText(v));
                    B(16); for (int i = 0; i < 16; i++) B(0xFF);   // text pointer
                    I64(0);                                         // timestamp
                    I32(b.Length); Bytes(b);
                    break;
                }
            }
        }

        static string ToText(object v) => v is byte[] b ? Encoding.UTF8.GetString(b) : Convert.ToString(v, CultureInfo.InvariantCulture);

        /// <summary>
        /// Text that is not a number gives 0 instead of SQL Server's conversion error, and a text
        /// such as '2.5' is rounded to even, giving 2.
        /// </summary>
        static long ToLong(object v)
        {
            switch (v)
            {
                case long l: return l;
                case double d: return (long)Math.Round(d);
                case string s:
                    if (long.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out long r)) return r;
                    return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double dd) ? (long)Math.Round(dd) : 0;
                default: return 0;
            }
        }

        static double ToDouble(object v)
        {
            switch (v)
            {
                case long l: return l;
                case double d: return d;
                case string s: return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double r) ? r : 0;
                default: return 0;
            }
        }

        static decimal ToDecimal(object v)
        {
            try
            {
                switch (v)
                {
                    case long l: return l;
                    case double d: return (decimal)d;
                    case string s: return decimal.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal r) ? r : 0;
                }
            }
            catch (OverflowException) { }
            return 0;
        }

        /// <summary>The reply bytes; the last DONE loses its MORE bit.</summary>
        public byte[] Finish(bool endBatch = true)
        {
            if (endBatch)
            {
                if (lastDone < 0) Done(0, 0, 0);
                else
                {
                    var buf = m.GetBuffer();
                    buf[lastDone + 1] &= unchecked((byte)~DoneMore);
                }
            }
            return m.ToArray();
        }
    }

    /// <summary>Reads the fields of a request payload.</summary>
    sealed class PayloadReader
    {
        readonly byte[] b;
        public int Pos;
        public PayloadReader(byte[] b, int pos = 0) { this.b = b; Pos = pos; }
        public bool More => Pos < b.Length;
        public byte Peek => b[Pos];
        public byte B() => b[Pos++];
        public int U16() { int v = b[Pos] | b[Pos + 1] << 8; Pos += 2; return v; }
        public int I32() { int v = BitConverter.ToInt32(b, Pos); Pos += 4; return v; }
        public long I64() { long v = BitConverter.ToInt64(b, Pos); Pos += 8; return v; }
        public byte[] Bytes(int n) { var r = new byte[n]; Array.Copy(b, Pos, r, 0, n); Pos += n; return r; }
        public string Chars(int n) { var s = Encoding.Unicode.GetString(b, Pos, n * 2); Pos += n * 2; return s; }
        public string BVar() => Chars(B());
        public void SkipAllHeaders() { if (b.Length >= 4) Pos += BitConverter.ToInt32(b, 0); }

        /// <summary>Little-endian unsigned integer of n bytes.</summary>
        public ulong UInt(int n) { ulong v = 0; for (int i = 0; i < n; i++) v |= (ulong)b[Pos + i] << (8 * i); Pos += n; return v; }

        byte[] Plp()
        {
            ulong total = (ulong)I64();
            if (total == ulong.MaxValue) return null;
            var ms = new MemoryStream();
            while (true)
            {
                int chunk = I32();
                if (chunk == 0) break;
                ms.Write(b, Pos, chunk);
                Pos += chunk;
            }
            return ms.ToArray();
        }

        static readonly DateTime Base1900 = new DateTime(1900, 1, 1);
        static string Fmt(DateTime d) => d.ToString(Engine.DateFormat, CultureInfo.InvariantCulture);

        static object Bin(byte[] data, byte type)
        {
            if (data == null) return DBNull.Value;
            switch (type)
            {
                case 0xE7: case 0xEF: case 0x63: return Encoding.Unicode.GetString(data);
                // Non-Unicode text is decoded as Latin-1 whatever collation the client sent (its
                // five bytes are skipped below); SQL Server uses the collation's code page, 1252
                // for the default one, which differs in 0x80-0x9F.
                case 0xA7: case 0xAF: case 0x23: return Encoding.Latin1.GetString(data);
                default: return data;
            }
        }

        /// <summary>One RPC parameter value (TYPE_INFO then data), as the value to bind in SQLite.</summary>
        public object ParamValue()
        {
            byte type = B();
            switch (type)
            {
                case 0x1F: return DBNull.Value;                                 // NULL
                case 0x30: return (long)B();                                    // tinyint
                case 0x32: return (long)B();                                    // bit
                case 0x34: return (long)(short)U16();                           // smallint
                case 0x38: return (long)I32();                                  // int
                case 0x7F: return I64();                                        // bigint
                case 0x3B: { double f = BitConverter.ToSingle(b, Pos); Pos += 4; return f; }
                case 0x3E: return BitConverter.Int64BitsToDouble(I64());
                case 0x3D: return Fmt(Base1900.AddDays(I32()).AddTicks((long)Math.Round((uint)I32() * (double)TimeSpan.TicksPerSecond / 300)));
                case 0x3A: { int days = U16(); int mins = U16(); return Fmt(Base1900.AddDays(days).AddMinutes(mins)); }
                case 0x3C: { long hi = I32(); long lo = (uint)I32(); return (double)((hi << 32 | lo) / 10000m); }
                case 0x7A: return (double)(I32() / 10000m);
                case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24:
                {
                    B();
                    int len = B();
                    if (len == 0) return DBNull.Value;
                    switch (type)
                    {
                        case 0x26: return len == 1 ? B() : len == 2 ? (short)U16() : len == 4 ? I32() : I64();
                        case 0x68: return (long)B();
                        case 0x6D: if (len == 4) { double f = BitConverter.ToSingle(b, Pos); Pos += 4; return f; } return BitConverter.Int64BitsToDouble(I64());
                        case 0x6E: if (len == 4) return (double)(I32() / 10000m); { long hi = I32(); long lo = (uint)I32(); return (double)((hi << 32 | lo) / 10000m); }
                        case 0x6F:
                            if (len == 4) { int days = U16(); int mins = U16(); return Fmt(Base1900.AddDays(days).AddMinutes(mins)); }
                            return Fmt(Base1900.AddDays(I32()).AddTicks((long)Math.Round((uint)I32() * (double)TimeSpan.TicksPerSecond / 300)));
                        default: return new Guid(Bytes(16)).ToString().ToUpperInvariant();
                    }
                }
                case 0x6A: case 0x6C: case 0x37: case 0x3F:                     // decimal / numeric
                {
                    B();
                    B();
                    int scale = B();
                    int len = B();
                    if (len == 0) return DBNull.Value;
                    bool positive = B() == 1;
                    var mag = new BigInteger(Bytes(len - 1).Concat(new byte[] { 0 }).ToArray());
                    // Decimal and numeric parameters, like money above, become double, losing
                    // digits beyond about 15 significant ones; SQL Server keeps the exact value.
                    double d = (double)mag / Math.Pow(10, scale);
                    return positive ? d : -d;
                }
                case 0x28:                                                      // date
                {
                    int len = B();
                    if (len == 0) return DBNull.Value;
                    return new DateTime(1, 1, 1).AddDays(UInt(3)).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                }
                case 0x29: case 0x2A: case 0x2B:                                // time, datetime2, datetimeoffset
                {
                    int scale = B();
                    int len = B();
                    if (len == 0) return DBNull.Value;
                    int timeLen = len - (type == 0x29 ? 0 : 3) - (type == 0x2B ? 2 : 0);
                    long ticks = (long)UInt(timeLen) * (long)Math.Pow(10, 7 - scale);
                    if (type == 0x29) return new TimeSpan(ticks).ToString(@"hh\:mm\:ss\.fff", CultureInfo.InvariantCulture);
                    var dt = new DateTime(1, 1, 1).AddDays(UInt(3)).AddTicks(ticks);
                    // For datetimeoffset the offset is added to the UTC time on the wire and then
                    // dropped, leaving local wall time, whereas SQL Server keeps both.
                    if (type == 0x2B) dt = dt.AddMinutes((short)U16());
                    return Fmt(dt);
                }
                case 0xA5: case 0xAD: case 0xA7: case 0xAF: case 0xE7: case 0xEF:
                {
                    int max = U16();
                    if (type == 0xA7 || type == 0xAF || type == 0xE7 || type == 0xEF) Pos += 5;
                    if (max == 0xFFFF) return Bin(Plp(), type);
                    int len = U16();
                    return Bin(len == 0xFFFF ? null : Bytes(len), type);
                }
                case 0x63: case 0x23: case 0x22:                                // ntext, text, image
                {
                    I32();
                    if (type != 0x22) Pos += 5;
                    int len = I32();
                    return Bin(len < 0 ? null : Bytes(len), type);
                }
                // Types without a case, such as xml, sql_variant or table-valued parameters, end
                // the request with this error; SQL Server accepts them.
                default:
                    throw new SqlError("The SQL Server stand-in does not support parameters of TDS type 0x" + type.ToString("X2") + ".");
            }
        }
    }

    /// <summary>One client connection.</summary>
    sealed class TdsSession
    {
        readonly TcpClient client;
        readonly NetworkStream net;
        readonly string folder;
        int packetSize = 4096;
        byte packetId;
        Engine engine;
        long txId, lastTxId;

        public TdsSession(TcpClient client, string folder)
        {
            this.client = client;
            this.folder = folder;
            client.NoDelay = true;
            net = client.GetStream();
        }

        public void Run()
        {
            try
            {
                while (true)
                {
                    var (type, status, payload) = ReadMessage();
                    if (payload == null) break;
                    switch (type)
                    {
                        // The client's PRELOGIN options are not read; the reply always declines
                        // encryption and MARS, where SQL Server negotiates them.
                        case 0x12: Send(Prelogin()); break;
                        // Any user name and password are accepted, since only packet size and
                        // database are read from LOGIN7; SQL Server checks them and answers 18456
                        // on failure.
                        case 0x10: Login(payload); break;
                        case 0x01: Request(status, w => engine.Run(BatchText(payload), null, w), false); break;
                        case 0x03: Request(status, w => Rpc(payload, w), true); break;
                        case 0x0E: Request(status, w => Transaction(payload, w), false); break;
                        case 0x06: { var w = new TokenWriter(); w.Done(TokenWriter.DoneAttn, 0, 0); Send(w.Finish(false)); break; }
                        default: return;
                    }
                }
            }
            catch (IOException) { }
            catch (Exception e) { Console.Error.WriteLine("connection error: " + e); }
            finally
            {
                engine?.Dispose();
                client.Close();
            }
        }

        /// <summary>The SQL text of a SQLBatch payload (after ALL_HEADERS).</summary>
        static string BatchText(byte[] payload)
        {
            var r = new PayloadReader(payload);
            r.SkipAllHeaders();
            return Encoding.Unicode.GetString(payload, r.Pos, payload.Length - r.Pos);
        }

        (byte type, byte status, byte[] payload) ReadMessage()
        {
            var ms = new MemoryStream();
            byte type = 0, status = 0;
            bool first = true;
            var header = new byte[8];
            while (true)
            {
                if (!ReadExactly(header, 8)) return (0, 0, null);
                int len = header[2] << 8 | header[3];
                var body = new byte[len - 8];
                if (!ReadExactly(body, body.Length)) return (0, 0, null);
                if (first) { type = header[0]; status = header[1]; first = false; }
                ms.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0) return (type, status, ms.ToArray());
            }
        }

        bool ReadExactly(byte[] buf, int n)
        {
            int got = 0;
            while (got < n)
            {
                int r = net.Read(buf, got, n - got);
                if (r <= 0) return false;
                got += r;
            }
            return true;
        }

        void Send(byte[] data)
        {
            int max = packetSize - 8, pos = 0;
            do
            {
                int n = Math.Min(max, data.Length - pos);
                bool last = pos + n >= data.Length;
                var pkt = new byte[n + 8];
                pkt[0] = 0x04;
                pkt[1] = (byte)(last ? 0x01 : 0x00);
                pkt[2] = (byte)((n + 8) >> 8);
                pkt[3] = (byte)(n + 8);
                pkt[5] = 51;
                pkt[6] = ++packetId;
                Array.Copy(data, pos, pkt, 8, n);
                net.Write(pkt, 0, pkt.Length);
                pos += n;
            } while (pos < data.Length);
        }

        static byte[] Prelogin()
        {
            // VERSION, ENCRYPTION = ENCRYPT_NOT_SUP, INSTOPT, MARS = off, TERMINATOR
            var opts = new (byte token, byte[] data)[]
            {
                (0x00, new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }),
                (0x01, new byte[] { 0x02 }),
                (0x02, new byte[] { 0x00 }),
                (0x04, new byte[] { 0x00 }),
            };
            var ms = new MemoryStream();
            int offset = opts.Length * 5 + 1;
            foreach (var o in opts)
            {
                ms.WriteByte(o.token);
                ms.WriteByte((byte)(offset >> 8)); ms.WriteByte((byte)offset);
                ms.WriteByte(0); ms.WriteByte((byte)o.data.Length);
                offset += o.data.Length;
            }
            ms.WriteByte(0xFF);
            foreach (var o in opts) ms.Write(o.data, 0, o.data.Length);
            return ms.ToArray();
        }

        void Login(byte[] p)
        {
            int requested = BitConverter.ToInt32(p, 8);
            int dbOffset = BitConverter.ToUInt16(p, 68), dbLength = BitConverter.ToUInt16(p, 70);
            // Without a database in the login, master is used; SQL Server would use the login's
            // default database.
            string db = dbLength > 0 ? Encoding.Unicode.GetString(p, dbOffset, dbLength * 2) : "master";
            var w = new TokenWriter();
            try
            {
                engine = new Engine(folder, db);
            }
            catch (Exception e)
            {
                w.Error(4060, "Cannot open database \"" + db + "\" requested by the login. " + e.Message);
                w.Done(TokenWriter.DoneError, 0, 0);
                Send(w.Finish());
                return;
            }
            int size = requested >= 512 && requested <= 32767 ? requested : 4096;
            w.EnvChange(1, db, "master");
            w.Collations();
            w.EnvChange(2, "us_english", "");
            w.LoginAck();
            w.EnvChange(4, size.ToString(CultureInfo.InvariantCulture), "4096");
            w.Done(0, 0, 0);
            Send(w.Finish());
            packetSize = size;
        }

        /// <summary>Runs one request; a RESETCONNECTION flag first resets the session as SQL Server does for pooled connections.</summary>
        void Request(byte status, Action<TokenWriter> work, bool rpc)
        {
            var w = new TokenWriter { InProc = rpc };
            if (engine == null) { w.Error(18456, "Login failed."); w.Done(TokenWriter.DoneError, 0, 0); Send(w.Finish()); return; }
            if ((status & 0x18) != 0)
            {
                bool keepTx = (status & 0x10) != 0;
                if (!keepTx) txId = 0;
                string db = engine.Db;
                if (engine.Reset(keepTx)) w.EnvChange(1, engine.Db, db);
            }
            try { work(w); }
            catch (Exception e)
            {
                Console.Error.WriteLine("request error: " + e.Message);
                // Every failure becomes error 50000 with the exception text, so client code
                // testing SQL Server's specific error numbers sees 50000.
                w.Error(50000, e.Message);
                w.Done(TokenWriter.DoneError | TokenWriter.DoneMore, 0, 0);
            }
            if (rpc)
            {
                w.ReturnStatus(w.HadError ? 1 : 0);
                w.Done(w.HadError ? TokenWriter.DoneError : 0, 0, 0, 0xFE);
                Send(w.Finish(false));
            }
            else Send(w.Finish());
        }

        void Rpc(byte[] payload, TokenWriter w)
        {
            var r = new PayloadReader(payload);
            r.SkipAllHeaders();
            int nameLen = r.U16();
            // A procedure given by id is recognised only for 10, sp_executesql; other ids SQL
            // Server knows, such as sp_prepare, become "?" and are rejected below.
            string proc = nameLen == 0xFFFF ? (r.U16() == 10 ? "sp_executesql" : "?") : r.Chars(nameLen);
            r.U16(); // option flags
            var values = new List<KeyValuePair<string, object>>();
            while (r.More && r.Peek != 0x80 && r.Peek != 0xFF && r.Peek != 0xFE)
            {
                string name = r.BVar();
                // Status flags are skipped, so output parameters get no value back, unlike SQL
                // Server.
                r.B(); // status flags
                values.Add(new KeyValuePair<string, object>(name, r.ParamValue()));
            }
            if (!proc.EndsWith("sp_executesql", StringComparison.OrdinalIgnoreCase) || values.Count == 0)
                throw new SqlError("The SQL Server stand-in only runs sp_executesql, not '" + proc + "'.");
            var prms = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            // The parameter declarations in the second value are not read, so types come from each
            // value's TDS type, and SQL Server's check against the declarations does not happen.
            foreach (var kv in values.Skip(2)) prms[kv.Key.StartsWith("@") ? kv.Key : "@" + kv.Key] = kv.Value;
            engine.Run(values[0].Value as string ?? "", prms, w);
        }

        void Transaction(byte[] payload, TokenWriter w)
        {
            var r = new PayloadReader(payload);
            r.SkipAllHeaders();
            int request = r.U16();
            switch (request)
            {
                case 5: // begin
                    engine.Begin();
                    txId = ++lastTxId;
                    w.EnvChangeBinary(8, BitConverter.GetBytes(txId), new byte[0]);
                    break;
                case 7: // commit
                case 8: // rollback
                {
                    var old = BitConverter.GetBytes(txId);
                    if (request == 7) engine.Commit(); else engine.Rollback();
                    txId = 0;
                    w.EnvChangeBinary(request == 7 ? 9 : 10, new byte[0], old);
                    // The name is read and dropped, so rolling back to a named savepoint rolls
                    // back the whole transaction here, whereas SQL Server rolls back only to that
                    // savepoint.
                    if (r.More) { r.BVar(); }
                    if (r.More && (r.B() & 0x01) != 0)
                    {
                        engine.Begin();
                        txId = ++lastTxId;
                        w.EnvChangeBinary(8, BitConverter.GetBytes(txId), new byte[0]);
                    }
                    break;
                }
                case 9: // save point
                    // Save points are acknowledged but not created; SQL Server records them for a
                    // later partial rollback.
                    break;
                default:
                    throw new SqlError("Distributed transactions are not supported by the SQL Server stand-in.");
            }
            w.Done(0, 0, 0);
        }
    }

}
