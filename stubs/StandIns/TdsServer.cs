// Stand-in for SQL Server, for running and testing AccompanyPC on Linux: speaks TDS 7.4 (the protocol
// System.Data.SqlClient uses) on 127.0.0.1 and hands each batch and sp_executesql / procedure RPC to MariaDB
// through MySqlConnector, one MariaDB connection per client connection. Results come back as TDS tokens
// (COLMETADATA, ROW, DONE); a MariaDB error comes back as an ERROR token, so the client raises SqlException.
using System.Data.Common;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace StandIns;

public sealed class TdsServer(int port, string mysqlConnectionString)
{
    TcpListener listener;
    int nextSpid = 51;
    internal readonly string MySqlConnectionString = Prepare(mysqlConnectionString);
    internal readonly ProcCatalog Catalog = new();

    public void Start()
    {
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        new Thread(AcceptLoop) { IsBackground = true, Name = "tds-accept" }.Start();
    }

    public void Stop() => listener?.Stop();

    void AcceptLoop()
    {
        while (true)
        {
            TcpClient client;
            try { client = listener.AcceptTcpClient(); }
            catch (Exception) { return; } // listener stopped
            var session = new TdsSession(this, client, (ushort)Interlocked.Increment(ref nextSpid));
            new Thread(session.Run) { IsBackground = true, Name = "tds-session" }.Start();
        }
    }

    // The options the stand-in relies on, whatever the given connection string says.
    static string Prepare(string cs)
    {
        var b = new MySqlConnectionStringBuilder(cs)
        {
            CharacterSet = "utf8mb4",
            AllowUserVariables = true,   // T-SQL @variables that are not parameters
            GuidFormat = MySqlGuidFormat.None,
            ConvertZeroDateTime = true,
            TreatTinyAsBoolean = true,
            NoBackslashEscapes = true,   // MySqlConnector reads literals as the session does (sql_mode below)
        };
        return b.ConnectionString;
    }
}

/// <summary>Procedures and their parameter names per database, read from information_schema and kept a few seconds.</summary>
sealed class ProcCatalog
{
    readonly object gate = new();
    readonly Dictionary<string, (DateTime Loaded, Dictionary<string, List<string>> Procs)> byDb = new();

    public void Invalidate() { lock (gate) byDb.Clear(); }

    public IReadOnlyList<string> Get(MySqlConnection conn, string proc)
    {
        string db = conn.Database ?? "";
        lock (gate)
        {
            if (byDb.TryGetValue(db, out var e))
            {
                var age = DateTime.UtcNow - e.Loaded;
                // A procedure created or altered outside this server may not be seen for up to
                // five seconds, where SQL Server sees the change at once.
                if (age < TimeSpan.FromSeconds(5) && e.Procs.TryGetValue(proc, out var known)) return known;
                if (age < TimeSpan.FromSeconds(1)) return null;
            }
        }
        var procs = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        using (var cmd = new MySqlCommand(
            "SELECT r.ROUTINE_NAME, p.PARAMETER_NAME FROM information_schema.ROUTINES r " +
            "LEFT JOIN information_schema.PARAMETERS p ON p.SPECIFIC_SCHEMA = r.ROUTINE_SCHEMA AND p.SPECIFIC_NAME = r.SPECIFIC_NAME " +
            "AND p.ROUTINE_TYPE = 'PROCEDURE' AND p.ORDINAL_POSITION > 0 " +
            "WHERE r.ROUTINE_SCHEMA = DATABASE() AND r.ROUTINE_TYPE = 'PROCEDURE' ORDER BY r.ROUTINE_NAME, p.ORDINAL_POSITION", conn))
        using (var r = cmd.ExecuteReader())
        {
            while (r.Read())
            {
                if (!procs.TryGetValue(r.GetString(0), out var list)) procs[r.GetString(0)] = list = new List<string>();
                if (!r.IsDBNull(1)) list.Add(r.GetString(1));
            }
        }
        lock (gate) byDb[db] = (DateTime.UtcNow, procs);
        return procs.TryGetValue(proc, out var found) ? found : null;
    }
}

enum ColType { Int, SmallInt, Bit, Float, Real, DateTime, NVarChar, NVarCharMax, VarBinary, VarBinaryMax }

sealed record RpcParam(string Name, object Value, bool Output);

sealed class TdsSession(TdsServer server, TcpClient client, ushort spid)
{
    const byte TokDone = 0xFD, TokDoneProc = 0xFE, TokDoneInProc = 0xFF;
    const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttn = 0x20;
    static readonly Regex Ddl = new(@"^\s*(CREATE|DROP|ALTER)\b", RegexOptions.IgnoreCase);

    readonly NetworkStream stream = client.GetStream();
    readonly object gate = new();
    int packetSize = 4096;
    MySqlConnection db;
    string database;
    SqlTranslator translator;
    Task exec = Task.CompletedTask;
    bool running;
    volatile bool attention;
    MySqlCommand current;

    public void Run()
    {
        try
        {
            client.NoDelay = true;
            while (true)
            {
                var (type, payload) = ReadMessage();
                if (payload == null) break;
                switch (type)
                {
                    case 0x12: SendPrelogin(); break;
                    case 0x10: Login(payload); break;
                    case 0x01: case 0x03:
                        exec.Wait();
                        lock (gate) { running = true; attention = false; }
                        exec = Task.Run(() => Execute(type, payload));
                        break;
                    case 0x06: Attention(); break;
                    default:
                        exec.Wait();
                        var w = new TdsWriter(stream, packetSize, spid);
                        w.Error(50000, $"The SQL Server stand-in does not handle TDS message type 0x{type:X2}.");
                        w.Done(TokDone, DoneError, 0, 0);
                        w.Finish();
                        break;
                }
            }
        }
        catch (Exception ex) when (ex is IOException or SocketException or ObjectDisposedException) { }
        catch (Exception ex) { Console.Error.WriteLine($"TDS session {spid}: {ex}"); }
        finally
        {
            attention = true;
            try { current?.Cancel(); } catch { }
            try { exec.Wait(); } catch { }
            db?.Dispose();
            client.Close();
        }
    }

    (byte, byte[]) ReadMessage()
    {
        var body = new MemoryStream();
        byte type = 0;
        var header = new byte[8];
        while (true)
        {
            if (!ReadFull(header)) return (0, null);
            type = header[0];
            int len = (header[2] << 8) | header[3];
            var part = new byte[Math.Max(0, len - 8)];
            if (!ReadFull(part)) return (0, null);
            body.Write(part);
            if ((header[1] & 0x01) != 0) return (type, body.ToArray());
        }
    }

    bool ReadFull(byte[] buf)
    {
        int n = 0;
        while (n < buf.Length)
        {
            int r = stream.Read(buf, n, buf.Length - n);
            if (r <= 0) return false;
            n += r;
        }
        return true;
    }

    // ---- PRELOGIN and LOGIN7 ----

    void SendPrelogin()
    {
        // Options: VERSION 15.0.2000, ENCRYPTION = ENCRYPT_NOT_SUP, INSTOPT, THREADID (empty), MARS off.
        var data = new List<byte[]> { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, Array.Empty<byte>(), new byte[] { 0 } };
        var body = new List<byte>();
        int offset = data.Count * 5 + 1;
        for (int i = 0; i < data.Count; i++)
        {
            body.Add((byte)i);
            body.Add((byte)(offset >> 8)); body.Add((byte)offset);
            body.Add((byte)(data[i].Length >> 8)); body.Add((byte)data[i].Length);
            offset += data[i].Length;
        }
        body.Add(0xFF);
        foreach (var d in data) body.AddRange(d);
        var w = new TdsWriter(stream, packetSize, spid);
        w.Bytes(body.ToArray());
        w.Finish();
    }

    void Login(byte[] p)
    {
        int requested = BitConverter.ToInt32(p, 8);
        string Field(int at) => Encoding.Unicode.GetString(p, BitConverter.ToUInt16(p, at), BitConverter.ToUInt16(p, at + 2) * 2);
        // Only the packet size and the database name are read from LOGIN7, so any login name and
        // password are accepted, where SQL Server rejects wrong credentials.
        string loginDb = Field(68);
        var w = new TdsWriter(stream, packetSize, spid);
        try
        {
            var b = new MySqlConnectionStringBuilder(server.MySqlConnectionString);
            if (!string.IsNullOrEmpty(loginDb)) b.Database = loginDb.ToLowerInvariant();
            db = new MySqlConnection(b.ConnectionString);
            OpenDb();
            database = string.IsNullOrEmpty(loginDb) ? db.Database : loginDb;
            translator = new SqlTranslator(name => server.Catalog.Get(db, name));
        }
        catch (Exception ex)
        {
            w.Error(ex is MySqlException me ? me.Number : 4060, $"Cannot open database \"{loginDb}\" requested by the login: {ex.Message}");
            w.Done(TokDone, DoneError, 0, 0);
            w.Finish();
            return;
        }
        if (requested >= 512 && requested <= 32767) packetSize = requested;
        w.EnvChange(1, database, "master");
        w.EnvCollation();
        w.EnvChange(2, "us_english", "");
        w.LoginAck();
        w.EnvChange(4, packetSize.ToString(CultureInfo.InvariantCulture), "4096");
        w.Done(TokDone, 0, 0, 0);
        w.Finish();
    }

    void OpenDb()
    {
        if (db.State == System.Data.ConnectionState.Open) return;
        if (db.State != System.Data.ConnectionState.Closed) db.Close();
        db.Open();
        // T-SQL reads backslashes as plain characters.
        using var cmd = new MySqlCommand("SET SESSION sql_mode = CONCAT(@@sql_mode, ',NO_BACKSLASH_ESCAPES')", db);
        cmd.ExecuteNonQuery();
    }

    // ---- attention (cancel) ----

    void Attention()
    {
        lock (gate)
        {
            if (running)
            {
                attention = true;
                try { current?.Cancel(); } catch { }
                return;
            }
        }
        var w = new TdsWriter(stream, packetSize, spid);
        w.Done(TokDone, DoneAttn, 0, 0);
        w.Finish();
    }

    // ---- SQLBatch and RPC ----

    void Execute(byte type, byte[] payload)
    {
        var w = new TdsWriter(stream, packetSize, spid);
        bool rpc = type == 0x03, failed = false;
        try
        {
            try
            {
                if (db == null) throw new TranslateException("Not logged in.");
                OpenDb();
                if (!rpc)
                {
                    var text = Encoding.Unicode.GetString(payload, SkipHeaders(payload), payload.Length - SkipHeaders(payload));
                    foreach (var sql in translator.Translate(text))
                        if (!attention) RunStatement(w, sql, TokDone);
                }
                else
                {
                    foreach (var (name, ps) in ParseRpc(payload))
                        if (!attention) RunRpc(w, name, ps);
                }
            }
            catch (Exception ex) when (ex is not (IOException or ObjectDisposedException or SocketException))
            {
                failed = true;
                // SqlException.Number carries MariaDB's error number, not the number SQL Server
                // gives for the same fault, so client code that checks SQL Server error numbers
                // will not match.
                if (!attention) w.Error(ex is MySqlException me ? me.Number : 50000, ex.Message);
            }
            lock (gate)
            {
                if (attention) w.Done(TokDone, DoneAttn, 0, 0);
                else if (rpc) { w.ReturnStatus(failed ? -6 : 0); w.Done(TokDoneProc, failed ? DoneError : (ushort)0, 0xE0, 0); }
                else if (failed || !w.HasPendingDone) w.Done(TokDone, failed ? DoneError : (ushort)0, 0, 0);
                w.Finish();
                running = false;
            }
        }
        catch (Exception ex)
        {
            lock (gate) running = false;
            if (ex is not (IOException or ObjectDisposedException)) Console.Error.WriteLine($"TDS session {spid}: {ex}");
            try { client.Close(); } catch { }
        }
    }

    void RunRpc(TdsWriter w, string name, List<RpcParam> ps)
    {
        if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
        {
            if (ps.Count == 0 || ps[0].Value is not string stmt) throw new TranslateException("sp_executesql needs a statement.");
            var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (var p in ps.Skip(2)) values[p.Name.StartsWith('@') ? p.Name : "@" + p.Name] = p.Value;
            foreach (var sql in translator.Translate(stmt, values))
                if (!attention) RunStatement(w, sql, TokDoneInProc);
            return;
        }
        if (name.StartsWith("sp_", StringComparison.OrdinalIgnoreCase) && name.Length > 3 && !name.Contains('.'))
        {
            // A system procedure (sp_prepare, sp_execute...) that the stand-in does not serve, unless the database has it.
            if (server.Catalog.Get(db, name) == null) throw new NotSupportedException($"The SQL Server stand-in does not handle {name}.");
        }
        // CommandType.StoredProcedure: CALL with the arguments placed by name.
        string proc = name.Split('.')[^1].Trim('[', ']');
        var callArgs = ps.Select(p => (Name: string.IsNullOrEmpty(p.Name) ? null : p.Name.TrimStart('@'), p.Value))
                         .Where(a => !"RETURN_VALUE".Equals(a.Name, StringComparison.OrdinalIgnoreCase));
        RunStatement(w, translator.BuildCall(proc, callArgs), TokDoneInProc);
    }

    // Parameter values are already written into sql as literals (see SqlTranslator.Literal): MySqlConnector's own
    // escaping assumes backslash escapes, which this session turns off.
    void RunStatement(TdsWriter w, string sql, byte doneToken)
    {
        if (Ddl.IsMatch(sql)) server.Catalog.Invalidate();
        using var cmd = new MySqlCommand(sql, db) { CommandTimeout = 0 };
        lock (gate) current = cmd;
        try
        {
            using var r = cmd.ExecuteReader();
            bool any = false;
            do
            {
                if (r.FieldCount > 0) { any = true; SendResultSet(w, r, doneToken); }
            } while (!attention && r.NextResult());
            if (!any)
            {
                int n = r.RecordsAffected;
                w.Done(doneToken, n >= 0 ? DoneCount : (ushort)0, 0xC3, Math.Max(n, 0));
            }
        }
        finally { lock (gate) current = null; }
    }

    void SendResultSet(TdsWriter w, MySqlDataReader r, byte doneToken)
    {
        var schema = r.GetColumnSchema();
        var types = schema.Select(c => Describe((MySqlDbColumn)c)).ToArray();
        var names = schema.Select(c => c.ColumnName).ToArray();
        w.ColMetadata(types, names);
        var vals = new object[types.Length];
        long rows = 0;
        while (!attention && r.Read())
        {
            for (int i = 0; i < types.Length; i++)
                vals[i] = r.IsDBNull(i) ? null : Convert(types[i], r.GetValue(i));
            w.Row(types, vals);
            rows++;
        }
        w.Done(doneToken, DoneCount, 0xC1, rows);
    }

    static ColType Describe(MySqlDbColumn c)
    {
        switch (c.ProviderType)
        {
            case MySqlDbType.Bool: return ColType.Bit;
            case MySqlDbType.Bit: return c.ColumnSize == 1 ? ColType.Bit : ColType.Int;
            case MySqlDbType.Int16: return ColType.SmallInt;
            case MySqlDbType.Byte: case MySqlDbType.UByte: case MySqlDbType.UInt16: case MySqlDbType.Int24: case MySqlDbType.UInt24:
            case MySqlDbType.Int32: case MySqlDbType.UInt32: case MySqlDbType.Int64: case MySqlDbType.UInt64: case MySqlDbType.Year:
                return ColType.Int;
            case MySqlDbType.Decimal: case MySqlDbType.NewDecimal:
                // Decimal columns come back as int when the scale is 0 and as float otherwise, so
                // the client gets int or double where SQL Server would give decimal.
                return (c.NumericScale ?? 0) == 0 ? ColType.Int : ColType.Float;
            case MySqlDbType.Float: return ColType.Real; // single precision, as SQL Server's real
            case MySqlDbType.Double: return ColType.Float;
            case MySqlDbType.DateTime: case MySqlDbType.Date: case MySqlDbType.Timestamp: case MySqlDbType.Newdate:
                return ColType.DateTime;
            case MySqlDbType.Binary: case MySqlDbType.VarBinary: case MySqlDbType.TinyBlob: case MySqlDbType.Blob:
            case MySqlDbType.MediumBlob: case MySqlDbType.LongBlob: case MySqlDbType.Geometry:
                return (c.ColumnSize ?? int.MaxValue) <= 8000 ? ColType.VarBinary : ColType.VarBinaryMax;
            // TIME values are sent as text, where SQL Server sends its time type.
            default: // text of every kind, JSON, ENUM, SET, TIME, NULL
                return (c.ColumnSize ?? int.MaxValue) <= 4000 ? ColType.NVarChar : ColType.NVarCharMax;
        }
    }

    static object Convert(ColType t, object v)
    {
        var inv = CultureInfo.InvariantCulture;
        switch (t)
        {
            case ColType.Int:
                long x = v is bool b ? (b ? 1 : 0) : System.Convert.ToInt64(v, inv);
                // MariaDB BIGINT columns are sent as int, so a value outside the int range fails
                // here, where SQL Server would return bigint.
                if (x < int.MinValue || x > int.MaxValue) throw new OverflowException($"Arithmetic overflow error converting {x} to data type int.");
                return (int)x;
            case ColType.SmallInt: return System.Convert.ToInt16(v, inv);
            case ColType.Bit: return System.Convert.ToBoolean(v, inv);
            case ColType.Float: return System.Convert.ToDouble(v, inv);
            case ColType.Real: return System.Convert.ToSingle(v, inv);
            case ColType.DateTime:
                return v switch { DateTime d => d, DateTimeOffset o => o.DateTime, MySqlDateTime m => m.GetDateTime(), _ => System.Convert.ToDateTime(v, inv) };
            case ColType.VarBinary: case ColType.VarBinaryMax:
                return v switch { byte[] bytes => bytes, Guid g => g.ToByteArray(), _ => Encoding.UTF8.GetBytes(System.Convert.ToString(v, inv)) };
            default:
                return v switch
                {
                    string s => s,
                    TimeSpan ts when ts >= TimeSpan.Zero && ts < TimeSpan.FromDays(1) => ts.ToString(ts.Ticks % TimeSpan.TicksPerSecond == 0 ? @"hh\:mm\:ss" : @"hh\:mm\:ss\.ffffff", inv),
                    DateTime d => d.ToString("yyyy-MM-dd HH:mm:ss", inv),
                    byte[] bytes => Encoding.UTF8.GetString(bytes),
                    IFormattable f => f.ToString(null, inv),
                    _ => v.ToString(),
                };
        }
    }

    // ---- request parsing ----

    static int SkipHeaders(byte[] p) => p.Length >= 4 && BitConverter.ToUInt32(p, 0) is var n && n >= 4 && n <= p.Length ? (int)n : 0;

    static List<(string, List<RpcParam>)> ParseRpc(byte[] payload)
    {
        var calls = new List<(string, List<RpcParam>)>();
        var rd = new TdsReader(payload, SkipHeaders(payload));
        while (!rd.End)
        {
            int nameLen = rd.UShort();
            string name;
            if (nameLen == 0xFFFF)
            {
                int id = rd.UShort();
                name = id switch
                {
                    1 => "sp_cursor", 2 => "sp_cursoropen", 3 => "sp_cursorprepare", 4 => "sp_cursorexecute", 5 => "sp_cursorprepexec",
                    6 => "sp_cursorunprepare", 7 => "sp_cursorfetch", 8 => "sp_cursoroption", 9 => "sp_cursorclose", 10 => "sp_executesql",
                    11 => "sp_prepare", 12 => "sp_execute", 13 => "sp_prepexec", 14 => "sp_prepexecrpc", 15 => "sp_unprepare", _ => "sp_" + id,
                };
            }
            else name = rd.Unicode(nameLen);
            rd.UShort(); // option flags
            var ps = new List<RpcParam>();
            while (!rd.End && rd.Peek() != 0xFF && rd.Peek() != 0xFE)
            {
                string pname = rd.Unicode(rd.Byte());
                byte status = rd.Byte();
                // The output flag is kept, but no RETURNVALUE token is ever written, so output
                // parameters get no value back, unlike SQL Server.
                ps.Add(new RpcParam(pname, rd.TypedValue(), (status & 0x01) != 0));
            }
            calls.Add((name, ps));
            if (!rd.End) rd.Byte(); // batch separator
        }
        return calls;
    }
}

/// <summary>Reads the values of an RPC request: TYPE_INFO followed by the value.</summary>
sealed class TdsReader(byte[] p, int pos)
{
    public bool End => pos >= p.Length;
    public byte Peek() => p[pos];
    public byte Byte() => p[pos++];
    public ushort UShort() { var v = BitConverter.ToUInt16(p, pos); pos += 2; return v; }
    public uint UInt() { var v = BitConverter.ToUInt32(p, pos); pos += 4; return v; }
    public ulong ULong() { var v = BitConverter.ToUInt64(p, pos); pos += 8; return v; }
    public byte[] Take(int n) { var v = p.AsSpan(pos, n).ToArray(); pos += n; return v; }
    public string Unicode(int chars) => Encoding.Unicode.GetString(Take(chars * 2));
    ulong UIntN(int n) { ulong v = 0; for (int i = 0; i < n; i++) v |= (ulong)p[pos + i] << (8 * i); pos += n; return v; }

    static readonly DateTime Base1900 = new(1900, 1, 1);

    public object TypedValue()
    {
        byte type = Byte();
        switch (type)
        {
            case 0x30: return Byte();                       // INT1
            case 0x34: return (short)UShort();              // INT2
            case 0x38: return (int)UInt();                  // INT4
            case 0x7F: return (long)ULong();                // INT8
            case 0x32: return Byte() != 0;                  // BIT
            case 0x3B: return BitConverter.ToSingle(Take(4)); // FLT4
            case 0x3E: return BitConverter.ToDouble(Take(8)); // FLT8
            case 0x3D: return DateTimeValue(8);             // DATETIME
            case 0x3A: return DateTimeValue(4);             // SMALLDATETIME
            case 0x3C: return MoneyValue(8);                // MONEY
            case 0x7A: return MoneyValue(4);                // SMALLMONEY
            case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x6E: case 0x24:
            {
                Byte(); // max length
                int len = Byte();
                if (len == 0) return null;
                return type switch
                {
                    0x26 => len switch { 1 => (object)Byte(), 2 => (short)UShort(), 4 => (int)UInt(), _ => (long)ULong() },
                    0x68 => Byte() != 0,
                    0x6D => len == 4 ? BitConverter.ToSingle(Take(4)) : BitConverter.ToDouble(Take(8)),
                    0x6F => DateTimeValue(len),
                    0x6E => MoneyValue(len),
                    _ => new Guid(Take(16)).ToString(),
                };
            }
            case 0x6A: case 0x6C: // DECIMALN, NUMERICN
            {
                Byte(); Byte(); int scale = Byte();
                int len = Byte();
                if (len == 0) return null;
                bool positive = Byte() == 1;
                var mag = new BigInteger(Take(len - 1), isUnsigned: true);
                var d = (decimal)mag / (decimal)BigInteger.Pow(10, scale);
                return positive ? d : -d;
            }
            case 0x28: // DATEN
            {
                int len = Byte();
                return len == 0 ? null : DateTime.MinValue.AddDays(UIntN(3));
            }
            case 0x29: case 0x2A: case 0x2B: // TIMEN, DATETIME2N, DATETIMEOFFSETN
            {
                int scale = Byte();
                int len = Byte();
                if (len == 0) return null;
                int timeLen = scale <= 2 ? 3 : scale <= 4 ? 4 : 5;
                var time = TimeSpan.FromTicks((long)UIntN(timeLen) * (long)Math.Pow(10, 7 - scale));
                if (type == 0x29) return time;
                var dt = DateTime.MinValue.AddDays(UIntN(3)).Add(time);
                if (type == 0x2A) return dt;
                short offset = (short)UShort();
                return dt.AddMinutes(offset); // local time of the offset
            }
            case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD:
            {
                int max = UShort();
                bool unicode = type is 0xE7 or 0xEF, binary = type is 0xA5 or 0xAD;
                if (!binary) Take(5); // collation
                byte[] data;
                if (max == 0xFFFF) data = Plp();
                else { int len = UShort(); data = len == 0xFFFF ? null : Take(len); }
                if (data == null || binary) return data;
                return unicode ? Encoding.Unicode.GetString(data) : Encoding.Latin1.GetString(data);
            }
            case 0x63: case 0x23: case 0x22: // NTEXT, TEXT, IMAGE
            {
                UInt();
                if (type != 0x22) Take(5);
                int len = (int)UInt();
                if (len < 0) return null;
                var data = Take(len);
                return type == 0x22 ? data : type == 0x63 ? Encoding.Unicode.GetString(data) : Encoding.Latin1.GetString(data);
            }
            case 0xF1: // XML
            {
                if (Byte() != 0) { Unicode(Byte()); Unicode(Byte()); Unicode(UShort()); }
                var data = Plp();
                return data == null ? null : Encoding.Unicode.GetString(data);
            }
            default:
                throw new NotSupportedException($"The SQL Server stand-in does not read parameters of TDS type 0x{type:X2}.");
        }
    }

    byte[] Plp()
    {
        ulong total = ULong();
        if (total == ulong.MaxValue) return null;
        var ms = new MemoryStream();
        while (true)
        {
            int chunk = (int)UInt();
            if (chunk == 0) break;
            ms.Write(Take(chunk));
        }
        return ms.ToArray();
    }

    object DateTimeValue(int len)
    {
        if (len == 4) { int days = UShort(), minutes = UShort(); return Base1900.AddDays(days).AddMinutes(minutes); }
        int d = (int)UInt();
        uint ticks = UInt();
        return Base1900.AddDays(d).AddTicks((long)Math.Round(ticks * (TimeSpan.TicksPerSecond / 300.0)));
    }

    object MoneyValue(int len)
    {
        if (len == 4) return (int)UInt() / 10000m;
        long hi = (int)UInt();
        long lo = UInt();
        return ((hi << 32) | lo) / 10000m;
    }
}

/// <summary>Builds a response: TDS tokens into packets of the agreed size, EOM on the last.</summary>
sealed class TdsWriter(Stream output, int packetSize, ushort spid)
{
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // LCID 1033, SQL_Latin1_General_CP1_CI_AS
    static readonly DateTime Base1900 = new(1900, 1, 1);
    readonly MemoryStream buf = new();
    byte packetId = 1;
    (byte Token, ushort Status, ushort Cmd, long Count)? pending;
    public int PacketSize { get; set; } = packetSize;
    public bool HasPendingDone => pending != null;

    public void Byte(byte b) => buf.WriteByte(b);
    public void Bytes(byte[] b) => buf.Write(b);
    public void UShort(int v) { buf.WriteByte((byte)v); buf.WriteByte((byte)(v >> 8)); }
    public void Int(int v) => buf.Write(BitConverter.GetBytes(v));
    public void Long(long v) => buf.Write(BitConverter.GetBytes(v));
    void BVarChar(string s) { s ??= ""; if (s.Length > 255) s = s[..255]; Byte((byte)s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    void UsVarChar(string s) { s ??= ""; if (s.Length > 4000) s = s[..4000]; UShort(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

    // DONE tokens wait until the next token shows whether more follows (DONE_MORE) or this one is the last.
    public void Done(byte token, ushort status, ushort cmd, long count)
    {
        FlushPending(true);
        pending = (token, status, cmd, count);
    }

    void FlushPending(bool more)
    {
        if (pending is not { } d) return;
        pending = null;
        Byte(d.Token); UShort(d.Status | (more ? 0x01 : 0)); UShort(d.Cmd); Long(d.Count);
        Spill();
    }

    public void Error(int number, string message)
    {
        FlushPending(true);
        message ??= "";
        if (message.Length > 4000) message = message[..4000];
        const string serverName = "STANDIN";
        Byte(0xAA);
        UShort(4 + 1 + 1 + 2 + message.Length * 2 + 1 + serverName.Length * 2 + 1 + 4);
        // Every error goes out with state 1 and class 16, where SQL Server sends the real state
        // and severity of each error.
        Int(number); Byte(1); Byte(16);
        UsVarChar(message); BVarChar(serverName); BVarChar(""); Int(1);
    }

    public void EnvChange(byte type, string newValue, string oldValue)
    {
        Byte(0xE3); UShort(1 + 1 + newValue.Length * 2 + 1 + oldValue.Length * 2);
        Byte(type); BVarChar(newValue); BVarChar(oldValue);
    }

    public void EnvCollation()
    {
        Byte(0xE3); UShort(1 + 1 + Collation.Length + 1);
        Byte(7); Byte((byte)Collation.Length); Bytes(Collation); Byte(0);
    }

    public void LoginAck()
    {
        const string prog = "Microsoft SQL Server";
        Byte(0xAD); UShort(1 + 4 + 1 + prog.Length * 2 + 4);
        Byte(1); Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 }); // TDS 7.4
        BVarChar(prog); Bytes(new byte[] { 15, 0, 0x07, 0xD0 }); // 15.0.2000
    }

    public void ReturnStatus(int value) { FlushPending(true); Byte(0x79); Int(value); }

    public void ColMetadata(ColType[] types, string[] names)
    {
        FlushPending(true);
        Byte(0x81); UShort(types.Length);
        for (int i = 0; i < types.Length; i++)
        {
            Int(0);            // user type
            UShort(0x0001);    // nullable
            switch (types[i])
            {
                case ColType.Int: Byte(0x26); Byte(4); break;
                case ColType.SmallInt: Byte(0x26); Byte(2); break;
                case ColType.Bit: Byte(0x68); Byte(1); break;
                case ColType.Float: Byte(0x6D); Byte(8); break;
                case ColType.Real: Byte(0x6D); Byte(4); break;
                case ColType.DateTime: Byte(0x6F); Byte(8); break;
                case ColType.NVarChar: Byte(0xE7); UShort(8000); Bytes(Collation); break;
                case ColType.NVarCharMax: Byte(0xE7); UShort(0xFFFF); Bytes(Collation); break;
                case ColType.VarBinary: Byte(0xA5); UShort(8000); break;
                case ColType.VarBinaryMax: Byte(0xA5); UShort(0xFFFF); break;
            }
            BVarChar(names[i]);
        }
        Spill();
    }

    public void Row(ColType[] types, object[] vals)
    {
        Byte(0xD1);
        for (int i = 0; i < types.Length; i++)
        {
            object v = vals[i];
            switch (types[i])
            {
                case ColType.Int: if (v == null) Byte(0); else { Byte(4); Int((int)v); } break;
                case ColType.SmallInt: if (v == null) Byte(0); else { Byte(2); UShort((short)v); } break;
                case ColType.Bit: if (v == null) Byte(0); else { Byte(1); Byte((bool)v ? (byte)1 : (byte)0); } break;
                case ColType.Float: if (v == null) Byte(0); else { Byte(8); Bytes(BitConverter.GetBytes((double)v)); } break;
                case ColType.Real: if (v == null) Byte(0); else { Byte(4); Bytes(BitConverter.GetBytes((float)v)); } break;
                case ColType.DateTime:
                    if (v == null) { Byte(0); break; }
                    var dt = (DateTime)v;
                    int days = (int)Math.Floor((dt - Base1900).TotalDays);
                    long ticks = (long)Math.Round((dt - Base1900.AddDays(days)).Ticks * 300.0 / TimeSpan.TicksPerSecond);
                    if (ticks >= 300L * 86400) { days++; ticks = 0; }
                    Byte(8); Int(days); Int((int)(uint)ticks);
                    break;
                case ColType.NVarChar: case ColType.VarBinary:
                    if (v == null) { UShort(0xFFFF); break; }
                    var b = v is string s ? Encoding.Unicode.GetBytes(s) : (byte[])v;
                    if (b.Length > 0xFFFE) b = b[..(0xFFFE & ~1)];
                    UShort(b.Length); Bytes(b);
                    break;
                default: // PLP: total length, one chunk, terminator
                    if (v == null) { Long(-1); break; }
                    var data = v is string str ? Encoding.Unicode.GetBytes(str) : (byte[])v;
                    Long(data.Length);
                    if (data.Length > 0) { Int(data.Length); Bytes(data); }
                    Int(0);
                    break;
            }
        }
        Spill();
    }

    // Sends whole packets while more than one packet's worth is buffered.
    void Spill()
    {
        int body = PacketSize - 8;
        if (buf.Length <= body) return;
        var all = buf.ToArray();
        int sent = 0;
        while (all.Length - sent > body) { Packet(all, sent, body, false); sent += body; }
        buf.SetLength(0);
        buf.Write(all, sent, all.Length - sent);
    }

    /// <summary>Ends the message: the last DONE goes without DONE_MORE, the last packet with EOM.</summary>
    public void Finish()
    {
        FlushPending(false);
        var all = buf.ToArray();
        int body = PacketSize - 8, sent = 0;
        while (all.Length - sent > body) { Packet(all, sent, body, false); sent += body; }
        Packet(all, sent, all.Length - sent, true);
        buf.SetLength(0);
        output.Flush();
    }

    void Packet(byte[] data, int offset, int count, bool last)
    {
        var header = new byte[8];
        header[0] = 0x04;
        header[1] = (byte)(last ? 0x01 : 0x00);
        header[2] = (byte)((count + 8) >> 8); header[3] = (byte)(count + 8);
        header[4] = (byte)(spid >> 8); header[5] = (byte)spid;
        header[6] = packetId++;
        output.Write(header);
        output.Write(data, offset, count);
    }
}
