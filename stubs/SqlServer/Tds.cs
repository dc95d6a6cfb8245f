// Stand-in for SQL Server (for the CRM's tests and local runs): one TDS 7.4 connection — PRELOGIN (no encryption),
// LOGIN7, SQL batches, RPC sp_executesql, transaction-manager requests and attention, answered with SQL Server's tokens.
using System.Globalization;
using System.Net.Sockets;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn;

// Token stream writer (little-endian, as TDS tokens are).
sealed class W
{
    readonly MemoryStream m = new();
    public void U8(int v) => m.WriteByte((byte)v);
    public void U16(int v) { U8(v); U8(v >> 8); }
    public void I32(int v) { U16(v); U16(v >> 16); }
    public void I64(long v) { I32((int)v); I32((int)(v >> 32)); }
    public void Bytes(byte[] b) => m.Write(b);
    public void BVar(string s) { U8(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    public void UsVar(string s) { U16(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    public byte[] ToArray() => m.ToArray();
    public void Done(int token, int status, int curCmd, long count) { U8(token); U16(status); U16(curCmd); I64(count); }
    void Token(int token, W body) { var b = body.ToArray(); U8(token); U16(b.Length); Bytes(b); }
    public void Error(SqlError e)
    {
        var b = new W(); b.I32(e.Number); b.U8(1); b.U8(16); b.UsVar(e.Message); b.BVar("CRM"); b.BVar(""); b.I32(1);
        Token(0xAA, b);
    }
    public void EnvStr(int type, string nv, string ov) { var b = new W(); b.U8(type); b.BVar(nv); b.BVar(ov); Token(0xE3, b); }
    public void EnvBin(int type, byte[] nv, byte[] ov) { var b = new W(); b.U8(type); b.U8(nv.Length); b.Bytes(nv); b.U8(ov.Length); b.Bytes(ov); Token(0xE3, b); }
    public void LoginAck()
    {
        var b = new W(); b.U8(1); b.Bytes(new byte[] { 0x74, 0, 0, 4 }); b.BVar("Microsoft SQL Server"); b.Bytes(new byte[] { 11, 0, 0x0B, 0xB8 });
        Token(0xAD, b);
    }
}

// Reader over one request message.
sealed class Rd(byte[] b, int pos)
{
    public int Pos = pos;
    public bool More => Pos < b.Length;
    public byte Peek => b[Pos];
    public int U8() => b[Pos++];
    public int U16() { int v = b[Pos] | b[Pos + 1] << 8; Pos += 2; return v; }
    public int I32() { int v = BitConverter.ToInt32(b, Pos); Pos += 4; return v; }
    public long I64() { long v = BitConverter.ToInt64(b, Pos); Pos += 8; return v; }
    public byte[] Bytes(int n) { var r = b.AsSpan(Pos, n).ToArray(); Pos += n; return r; }
    public string Uni(int chars) => Encoding.Unicode.GetString(Bytes(chars * 2));
    public string BVar() => Uni(U8());
    public byte[] Plp()
    {
        if ((ulong)I64() == ulong.MaxValue) return null;
        var ms = new MemoryStream();
        for (int n; (n = I32()) != 0;) ms.Write(Bytes(n));
        return ms.ToArray();
    }
}

sealed class TdsConn(Socket sock, string dbPath)
{
    static readonly byte[] Collation = { 0x04, 0x08, 0xD0, 0x00, 0x00 };   // Chinese_PRC_CI_AS: LCID 0x0804, CI, AS, KI, WI
    static long txSeq;
    NetworkStream ns;
    int packetSize = 4096;
    Session db;
    long txId;

    public void Run()
    {
        ns = new NetworkStream(sock, true);
        try
        {
            while (ReadMessage(out int type, out int status) is byte[] msg)
            {
                var w = new W(); int newSize = 0;
                try
                {
                    if ((status & 0x08) != 0) db?.Rollback();   // RESETCONNECTION: the pooled connection starts afresh
                    switch (type)
                    {
                        case 0x12: PreLogin(w); break;
                        case 0x10: newSize = Login(msg, w); break;
                        case 0x01: { int h = BitConverter.ToInt32(msg, 0); Results(w, db.Run(Encoding.Unicode.GetString(msg, h, msg.Length - h), new(), out var err), err, false); break; }
                        case 0x03: Rpc(msg, w); break;
                        case 0x0E: Tm(msg, w); break;
                        case 0x06: w.Done(0xFD, 0x20, 0, 0); break;
                        default: throw new SqlError($"Unsupported TDS message type {type}.");
                    }
                }
                catch (Exception e) when (e is not IOException)
                {
                    w = new W(); w.Error(Session.Map(e)); w.Done(0xFD, 0x02, 0, 0);
                }
                Send(w.ToArray());
                if (newSize > 0) packetSize = newSize;
            }
        }
        catch (Exception e) when (e is IOException or SocketException or ObjectDisposedException) { }
        finally { db?.Dispose(); ns.Dispose(); }
    }

    byte[] ReadMessage(out int type, out int status)
    {
        var ms = new MemoryStream(); type = status = -1; var h = new byte[8];
        while (true)
        {
            if (!ReadFull(h)) return null;
            if (type < 0) { type = h[0]; status = h[1]; }
            var b = new byte[((h[2] << 8) | h[3]) - 8];
            if (!ReadFull(b)) return null;
            ms.Write(b);
            if ((h[1] & 1) != 0) return ms.ToArray();
        }
    }

    bool ReadFull(byte[] b)
    {
        for (int o = 0, n; o < b.Length; o += n) if ((n = ns.Read(b, o, b.Length - o)) == 0) return false;
        return true;
    }

    void Send(byte[] payload)
    {
        int max = packetSize - 8, off = 0; byte id = 1;
        do
        {
            int n = Math.Min(max, payload.Length - off); bool last = off + n >= payload.Length;
            var pk = new byte[n + 8];
            pk[0] = 4; pk[1] = (byte)(last ? 1 : 0); pk[2] = (byte)((n + 8) >> 8); pk[3] = (byte)(n + 8); pk[5] = 51; pk[6] = id++;
            Buffer.BlockCopy(payload, off, pk, 8, n);
            ns.Write(pk); off += n;
        } while (off < payload.Length);
    }

    static void PreLogin(W w)
    {
        // options VERSION, ENCRYPTION (2 = ENCRYPT_NOT_SUP), INSTOPT, THREADID, MARS, then their data
        var opts = new (int tok, byte[] data)[] { (0, new byte[] { 11, 0, 0x0B, 0xB8, 0, 0 }), (1, new byte[] { 2 }), (2, new byte[] { 0 }), (3, Array.Empty<byte>()), (4, new byte[] { 0 }) };
        int off = opts.Length * 5 + 1;
        foreach (var (tok, data) in opts) { w.U8(tok); w.U8(off >> 8); w.U8(off); w.U8(data.Length >> 8); w.U8(data.Length); off += data.Length; }
        w.U8(0xFF);
        foreach (var (_, data) in opts) w.Bytes(data);
    }

    int Login(byte[] msg, W w)
    {
        int size = Math.Clamp(BitConverter.ToInt32(msg, 8), 512, 32767);
        int ib = BitConverter.ToUInt16(msg, 68), cch = BitConverter.ToUInt16(msg, 70);
        string dbName = cch > 0 ? Encoding.Unicode.GetString(msg, ib, cch * 2) : "CRM";
        db?.Dispose();
        db = new Session(dbPath);
        w.EnvStr(1, dbName, "master");
        w.EnvBin(7, Collation, Array.Empty<byte>());
        w.EnvStr(2, "us_english", "");
        w.LoginAck();
        w.EnvStr(4, size.ToString(CultureInfo.InvariantCulture), "4096");
        w.Done(0xFD, 0, 0, 0);
        return size;
    }

    void Tm(byte[] msg, W w)
    {
        var r = new Rd(msg, BitConverter.ToInt32(msg, 0));
        var empty = Array.Empty<byte>();
        switch (r.U16())
        {
            case 5: db.Begin(); txId = Interlocked.Increment(ref txSeq); w.EnvBin(8, BitConverter.GetBytes(txId), empty); break;
            case 7: db.Commit(); w.EnvBin(9, empty, BitConverter.GetBytes(txId)); break;
            case 8: db.Rollback(); w.EnvBin(10, empty, BitConverter.GetBytes(txId)); break;
            case 9: break;
            default: throw new SqlError("Distributed transactions are not supported.", 8501);
        }
        w.Done(0xFD, 0, 0, 0);
    }

    void Rpc(byte[] msg, W w)
    {
        var r = new Rd(msg, BitConverter.ToInt32(msg, 0));
        int nameLen = r.U16(); string proc = nameLen == 0xFFFF ? null : r.Uni(nameLen); int procId = proc == null ? r.U16() : 0;
        r.U16();
        var pars = new List<(string Name, object V, string T)>();
        while (r.More && r.Peek is not (0x80 or 0xFF))
        {
            string name = r.BVar(); r.U8();
            var (v, t) = Value(r);
            pars.Add((name.ToLowerInvariant(), v, t));
        }
        if (procId == 10 || "sp_executesql".Equals(proc, StringComparison.OrdinalIgnoreCase))
        {
            var dict = new Dictionary<string, (object, string)>();
            foreach (var q in pars.Skip(2)) dict[q.Name] = (q.V, q.T);
            var res = db.Run(pars[0].V as string ?? "", dict, out var err);
            Results(w, res, err, true);
        }
        else if ("sp_reset_connection".Equals(proc, StringComparison.OrdinalIgnoreCase)) { db.Rollback(); w.U8(0x79); w.I32(0); w.Done(0xFE, 0, 0xE0, 0); }
        else throw new SqlError($"Could not find stored procedure '{proc ?? procId.ToString()}'.", 2812);
    }

    static Encoding Ansi(byte[] col)
    {
        int lcid = col[0] | col[1] << 8 | (col[2] & 0x0F) << 16;
        if (lcid is 0 or 0x0804) return Encoding.GetEncoding(936);
        try { return Encoding.GetEncoding(CultureInfo.GetCultureInfo(lcid).TextInfo.ANSICodePage); } catch (Exception) { return Encoding.GetEncoding(1252); }
    }

    // One parameter's TYPE_INFO and value, as the client sends them.
    static (object, string) Value(Rd r)
    {
        int ty = r.U8();
        switch (ty)
        {
            case 0x26: { r.U8(); int l = r.U8(); return (l switch { 0 => null, 1 => (object)(long)r.U8(), 2 => (long)(short)r.U16(), 4 => (long)r.I32(), _ => r.I64() }, l == 8 ? "bigint" : "int"); }
            case 0x68: { r.U8(); int l = r.U8(); return (l == 0 ? null : (long)r.U8(), "bit"); }
            case 0x6D: { r.U8(); int l = r.U8(); return (l == 0 ? null : l == 4 ? (double)BitConverter.ToSingle(r.Bytes(4)) : BitConverter.ToDouble(r.Bytes(8)), "float"); }
            case 0x6A or 0x6C:
                {
                    r.U8(); int prec = r.U8(), scale = r.U8(), l = r.U8(); string t = $"decimal({prec},{scale})";
                    if (l == 0) return (null, t);
                    bool pos = r.U8() == 1; var mag = new BigInteger(r.Bytes(l - 1), isUnsigned: true);
                    return ((double)(pos ? mag : -mag) / Math.Pow(10, scale), t);
                }
            case 0x6F:
                {
                    r.U8(); int l = r.U8(); if (l == 0) return (null, "datetime");
                    DateTime d = l == 4 ? new DateTime(1900, 1, 1).AddDays(r.U16()).AddMinutes(r.U16()) : Dates.FromTds(r.I32(), (uint)r.I32());
                    return (Dates.Format(Dates.Round(d)), "datetime");
                }
            case 0x28: { int l = r.U8(); return (l == 0 ? null : Dates.Format(DateTime.MinValue.AddDays(r.U16() | r.U8() << 16)), "datetime"); }
            case 0x2A:
                {
                    int scale = r.U8(), l = r.U8(); if (l == 0) return (null, "datetime");
                    var tb = r.Bytes(l - 3); long t = 0; for (int i = tb.Length - 1; i >= 0; i--) t = t << 8 | tb[i];
                    var d = DateTime.MinValue.AddDays(r.U16() | r.U8() << 16).AddTicks(t * (long)Math.Pow(10, 7 - scale));
                    return (Dates.Format(Dates.Round(d)), "datetime");
                }
            case 0xA7 or 0xAF or 0xE7 or 0xEF or 0xA5 or 0xAD:
                {
                    int max = r.U16(); bool bin = ty is 0xA5 or 0xAD;
                    Encoding enc = bin ? null : ty is 0xE7 or 0xEF ? Encoding.Unicode : Ansi(r.Bytes(5));
                    if (ty is 0xE7 or 0xEF) r.Bytes(5);
                    byte[] data = max == 0xFFFF ? r.Plp() : r.U16() is var n && n == 0xFFFF ? null : r.Bytes(n);
                    return (data == null ? null : bin ? data : enc.GetString(data), "str:-1");
                }
            case 0x23 or 0x63 or 0x22:
                {
                    r.I32(); Encoding enc = ty == 0x63 ? Encoding.Unicode : ty == 0x22 ? null : Ansi(r.Bytes(5));
                    if (ty == 0x63) r.Bytes(5);
                    int l = r.I32(); if (l < 0) return (null, "str:-1");
                    var data = r.Bytes(l); return (enc == null ? data : enc.GetString(data), "str:-1");
                }
        }
        throw new SqlError($"Unsupported parameter type 0x{ty:X2}.");
    }

    // Result sets, row counts and the error, as SQL Server sends them for a batch or an RPC.
    static void Results(W w, List<Result> res, SqlError err, bool rpc)
    {
        for (int i = 0; i < res.Count; i++)
        {
            var r = res[i];
            if (r.Cols != null) Rows(w, r);
            bool last = !rpc && err == null && i == res.Count - 1;
            int cmd = r.Kind switch { 'S' => 0xC1, 'I' => 0xC3, 'D' => 0xC4, 'U' => 0xC5, _ => 0xC6 };
            w.Done(rpc ? 0xFF : 0xFD, (last ? 0 : 1) | (r.Count >= 0 ? 0x10 : 0), cmd, Math.Max(r.Count, 0));
        }
        if (err != null) { w.Error(err); if (!rpc) w.Done(0xFD, 0x02, 0, 0); }
        if (rpc) { w.U8(0x79); w.I32(0); w.Done(0xFE, err != null ? 0x02 : 0, 0xE0, 0); }
        else if (res.Count == 0 && err == null) w.Done(0xFD, 0, 0, 0);
    }

    static void Rows(W w, Result r)
    {
        int n = r.Cols.Count;
        var plp = new bool[n];
        for (int i = 0; i < n; i++) plp[i] = r.Cols[i].T.StartsWith("str") && r.Rows.Any(x => Conv.Str(x[i]) is string s && s.Length > 4000);
        w.U8(0x81); w.U16(n);
        for (int i = 0; i < n; i++)
        {
            string t = r.Cols[i].T;
            w.I32(0); w.U16(0x0001);
            switch (t)
            {
                case "bigint": w.U8(0x26); w.U8(8); break;
                case "int": w.U8(0x26); w.U8(4); break;
                case "bit": w.U8(0x68); w.U8(1); break;
                case "datetime": w.U8(0x6F); w.U8(8); break;
                case "float": w.U8(0x6D); w.U8(8); break;
                default:
                    if (t.StartsWith("decimal")) { var ps = Conv.PrecScale(t); w.U8(0x6A); w.U8(17); w.U8(ps.p); w.U8(ps.s); }
                    else { w.U8(0xE7); w.U16(plp[i] ? 0xFFFF : 8000); w.Bytes(Collation); }
                    break;
            }
            var name = r.Cols[i].Name ?? ""; w.BVar(name.Length > 128 ? name[..128] : name);
        }
        foreach (var row in r.Rows)
        {
            w.U8(0xD1);
            for (int i = 0; i < n; i++)
            {
                object v = row[i]; string t = r.Cols[i].T; bool nul = v is null or DBNull;
                if (t.StartsWith("str"))
                {
                    var b = nul ? null : Encoding.Unicode.GetBytes(Conv.Str(v));
                    if (plp[i]) { if (b == null) w.I64(-1); else { w.I64(b.Length); if (b.Length > 0) { w.I32(b.Length); w.Bytes(b); } w.I32(0); } }
                    else if (b == null) w.U16(0xFFFF); else { w.U16(b.Length); w.Bytes(b); }
                    continue;
                }
                if (nul) { w.U8(0); continue; }
                switch (t)
                {
                    case "bigint": w.U8(8); w.I64(Conv.Long(v)); break;
                    case "int": w.U8(4); w.I32((int)Conv.Long(v)); break;
                    case "bit": w.U8(1); w.U8(Conv.Bool(v) ? 1 : 0); break;
                    case "datetime": { var (d, t3) = Dates.ToTds(Dates.FromValue(v) ?? new DateTime(1900, 1, 1)); w.U8(8); w.I32(d); w.I32(t3); break; }
                    case "float": w.U8(8); w.I64(BitConverter.DoubleToInt64Bits(Conv.Double(v))); break;
                    default:
                        {
                            var (_, s) = Conv.PrecScale(t);
                            decimal x = Math.Round(Conv.Dec(v), s, MidpointRounding.AwayFromZero);
                            var bits = decimal.GetBits(decimal.Truncate(Math.Abs(x) * (decimal)Math.Pow(10, s)));
                            w.U8(17); w.U8(x >= 0 ? 1 : 0); w.I32(bits[0]); w.I32(bits[1]); w.I32(bits[2]); w.I32(0);
                            break;
                        }
                }
            }
        }
    }
}

// SQLite values -> the .NET values of the column's SQL Server type (implicit conversions as SQL Server makes them).
static class Conv
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    public static (int p, int s) PrecScale(string t)
    {
        var a = t[8..^1].Split(','); return (int.Parse(a[0]), int.Parse(a[1]));
    }
    public static string Str(object v) => v switch
    {
        null or DBNull => null,
        string s => s,
        double d => d.ToString("R", Inv),
        byte[] b => Convert.ToHexString(b),
        _ => Convert.ToString(v, Inv)
    };
    public static long Long(object v) => v switch
    {
        long l => l,
        double d => (long)d,
        string s => long.TryParse(s.Trim(), NumberStyles.Integer, Inv, out var l) ? l : decimal.TryParse(s.Trim(), NumberStyles.Number, Inv, out var m) ? (long)m : 0,
        _ => 0
    };
    public static bool Bool(object v) => v is string s ? s.Trim() is "1" || s.Trim().Equals("true", StringComparison.OrdinalIgnoreCase) : Double(v) != 0;
    public static double Double(object v) => v switch
    {
        long l => l, double d => d,
        string s => double.TryParse(s.Trim(), NumberStyles.Float, Inv, out var d) ? d : 0,
        _ => 0
    };
    public static decimal Dec(object v) => v switch
    {
        long l => l, double d => (decimal)d,
        string s => decimal.TryParse(s.Trim(), NumberStyles.Float, Inv, out var m) ? m : 0,
        _ => 0
    };
}
