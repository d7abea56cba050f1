// Stand-in for Microsoft SQL Server (SQL Server can't be had here): the TDS wire format — packets, tokens, types.
using System.Buffers.Binary;
using System.Globalization;
using System.Numerics;
using System.Text;

// A TDS column / parameter type as far as this stand-in uses it.
sealed class ColType
{
    public byte Tds; public int Len; public byte Prec, Scale; public bool Max;
    public static ColType Of(byte tds, int len = 0) => new() { Tds = tds, Len = len };
    public static readonly ColType NVarChar = Of(0xE7);
}

// Reads and writes TDS packets on one client connection.
sealed class TdsPipe(Stream s)
{
    public int PacketSize = 4096;
    byte packetId;

    // One whole message: packet type, status of its first packet, payload. Null when the client has gone.
    public (byte Type, byte Status, byte[] Data)? Read()
    {
        var data = new MemoryStream(); byte type = 0, first = 0; var h = new byte[8]; bool start = true;
        while (true)
        {
            if (!Fill(h)) return null;
            int len = BinaryPrimitives.ReadUInt16BigEndian(h.AsSpan(2));
            var body = new byte[len - 8];
            if (!Fill(body)) return null;
            if (start) { type = h[0]; first = h[1]; start = false; }
            data.Write(body);
            if ((h[1] & 1) != 0) return (type, first, data.ToArray());
        }
    }

    bool Fill(byte[] b)
    {
        for (int n = 0; n < b.Length;) { int r = s.Read(b, n, b.Length - n); if (r <= 0) return false; n += r; }
        return true;
    }

    public void Send(byte type, byte[] data)
    {
        int max = PacketSize - 8, off = 0;
        do
        {
            int n = Math.Min(max, data.Length - off);
            var p = new byte[n + 8];
            p[0] = type; p[1] = (byte)(off + n >= data.Length ? 1 : 0);
            BinaryPrimitives.WriteUInt16BigEndian(p.AsSpan(2), (ushort)(n + 8));
            p[6] = ++packetId;
            Array.Copy(data, off, p, 8, n);
            s.Write(p); off += n;
        } while (off < data.Length);
        s.Flush();
    }
}

// Builds one response (a token stream).
sealed class TdsOut
{
    public readonly MemoryStream S = new();
    readonly List<long> dones = new();
    /// <summary>
    /// Every nvarchar column is announced with this one fixed collation, while SQL Server sends
    /// each column's own collation.
    /// </summary>
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    static readonly DateTime Base1900 = new(1900, 1, 1);

    public void B(int b) => S.WriteByte((byte)b);
    public void U16(int v) { Span<byte> b = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(b, (ushort)v); S.Write(b); }
    public void I32(int v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(b, v); S.Write(b); }
    public void I64(long v) { Span<byte> b = stackalloc byte[8]; BinaryPrimitives.WriteInt64LittleEndian(b, v); S.Write(b); }
    public void Bytes(byte[] b) => S.Write(b);
    public void BStr(string s) { B(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    public void UsStr(string s) { U16(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

    // A token with a 2-byte length before its body.
    public void Token(byte tok, Action<TdsOut> body)
    {
        var t = new TdsOut(); body(t); var b = t.S.ToArray();
        B(tok); U16(b.Length); Bytes(b);
    }

    public void EnvChange(int type, string nv, string ov) => Token(0xE3, t => { t.B(type); t.BStr(nv); t.BStr(ov); });
    public void EnvChangeBin(int type, byte[] nv, byte[] ov) =>
        Token(0xE3, t => { t.B(type); t.B(nv.Length); t.Bytes(nv); t.B(ov.Length); t.Bytes(ov); });

    // DONE (0xFD), DONEPROC (0xFE), DONEINPROC (0xFF); status 0x10 = count valid, 0x02 = error, 0x20 = attention.
    public void Done(byte tok, int status, int curCmd, long count)
    {
        B(tok); dones.Add(S.Position); U16(status); U16(curCmd); I64(count);
    }

    public void Error(string msg, int number = 50000, int cls = 16) => Token(0xAA, t =>
    {
        // The server name, procedure name, state and line number are fixed here, while SQL Server
        // fills them in from the error it raised.
        t.I32(number); t.B(1); t.B(cls); t.UsStr(msg); t.BStr("PGSTANDIN"); t.BStr(""); t.I32(1);
    });

    // All DONE tokens but the last get the MORE bit.
    public byte[] Finish()
    {
        var b = S.ToArray();
        for (int i = 0; i < dones.Count - 1; i++) b[dones[i]] |= 1;
        return b;
    }

    public void ColMetadata(IList<(string Name, ColType T)> cols)
    {
        B(0x81); U16(cols.Count);
        // User type and flags are the same for every column, whatever the column's real
        // nullability, while SQL Server sends each column's own flags.
        foreach (var (name, t) in cols) { I32(0); U16(1); TypeInfo(t); BStr(name); }
    }

    public void TypeInfo(ColType t)
    {
        B(t.Tds);
        switch (t.Tds)
        {
            case 0x26: case 0x6D: B(t.Len); break;
            case 0x68: B(1); break;
            // Decimal always uses the 17-byte form, while SQL Server picks 5, 9, 13 or 17 bytes
            // from the precision.
            case 0x6A: B(17); B(t.Prec); B(t.Scale); break;
            case 0x6F: B(8); break;
            case 0x24: B(16); break;
            case 0x29: B(7); break;
            case 0xE7: U16(t.Max ? 0xFFFF : 8000); Bytes(Collation); break;
            case 0xA5: U16(t.Max ? 0xFFFF : 8000); break;
        }
    }

    public void Value(ColType t, object v)
    {
        if (v == null || v is DBNull)
        {
            if (t.Tds is 0xE7 or 0xA5) { if (t.Max) I64(-1); else U16(0xFFFF); } else B(0);
            return;
        }
        switch (t.Tds)
        {
            case 0x26:
                long l = Convert.ToInt64(v, CultureInfo.InvariantCulture); B(t.Len);
                for (int i = 0; i < t.Len; i++) B((int)(l >> (8 * i)));
                break;
            case 0x68: B(1); B(ToBool(v) ? 1 : 0); break;
            case 0x6A:
                decimal d = Math.Round(Convert.ToDecimal(v, CultureInfo.InvariantCulture), t.Scale) + new decimal(0, 0, 0, false, t.Scale);
                var bits = decimal.GetBits(d);
                B(17); B(d < 0 ? 0 : 1); I32(bits[0]); I32(bits[1]); I32(bits[2]); I32(0);
                break;
            case 0x6D:
                double f = Convert.ToDouble(v, CultureInfo.InvariantCulture); B(t.Len);
                if (t.Len == 4) I32(BitConverter.SingleToInt32Bits((float)f)); else I64(BitConverter.DoubleToInt64Bits(f));
                break;
            case 0x6F:
                var dt = ToDate(v); int ticks = (int)Math.Round(dt.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
                int days = (dt.Date - Base1900).Days;
                if (ticks >= 300 * 86400) { days++; ticks = 0; }
                B(8); I32(days); I32(ticks);
                break;
            case 0x24: B(16); Bytes(v is Guid g ? g.ToByteArray() : Guid.Parse(v.ToString()).ToByteArray()); break;
            case 0x29:
                long tt = v is TimeOnly to ? to.Ticks : ((TimeSpan)v).Ticks; B(5);
                for (int i = 0; i < 5; i++) B((int)(tt >> (8 * i)));
                break;
            case 0xA5: Blob((byte[])v, t.Max); break;
            default: Blob(Encoding.Unicode.GetBytes(Str(v)), t.Max); break;
        }
    }

    void Blob(byte[] b, bool max)
    {
        if (!max) { U16(b.Length); Bytes(b); return; }
        I64(b.Length); if (b.Length > 0) { I32(b.Length); Bytes(b); } I32(0);
    }

    public static string Str(object v) => v switch
    {
        string s => s,
        bool b => b ? "1" : "0",
        DateTime d => d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture),
        byte[] a => "\\x" + Convert.ToHexString(a),
        _ => Convert.ToString(v, CultureInfo.InvariantCulture),
    };

    static bool ToBool(object v) => v is string s ? s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase) || s == "t"
        : v is bool b ? b : Convert.ToDecimal(v, CultureInfo.InvariantCulture) != 0;

    static DateTime ToDate(object v) => v switch
    {
        DateTime d => d,
        DateOnly d => d.ToDateTime(TimeOnly.MinValue),
        DateTimeOffset o => o.LocalDateTime,
        _ => DateTime.Parse(v.ToString(), CultureInfo.GetCultureInfo("en-US")),
    };
}

// Reads RPC parameters (name, status, type, value) from a request.
sealed class TdsIn(byte[] b, int p)
{
    public int P = p;
    public bool More => P < b.Length;
    public byte B() => b[P++];
    public int U16() { int v = BinaryPrimitives.ReadUInt16LittleEndian(b.AsSpan(P)); P += 2; return v; }
    public int I32() { int v = BinaryPrimitives.ReadInt32LittleEndian(b.AsSpan(P)); P += 4; return v; }
    public long I64() { long v = BinaryPrimitives.ReadInt64LittleEndian(b.AsSpan(P)); P += 8; return v; }
    public byte[] Take(int n) { var r = b.AsSpan(P, n).ToArray(); P += n; return r; }
    public string Chars(int n) => Encoding.Unicode.GetString(Take(2 * n));
    public string BStr() => Chars(B());
    ulong ULe(int n) { ulong v = 0; for (int i = 0; i < n; i++) v |= (ulong)b[P + i] << (8 * i); P += n; return v; }

    byte[] Plp()
    {
        if (I64() == -1) return null;
        var m = new MemoryStream();
        for (int n; (n = I32()) != 0;) m.Write(Take(n));
        return m.ToArray();
    }

    static object Text(byte[] v, bool unicode) => v == null ? null : unicode ? Encoding.Unicode.GetString(v) : Encoding.Latin1.GetString(v);

    public (string Name, byte Status, ColType T, object Value) Param()
    {
        string name = BStr(); byte status = B(); byte tds = B(); var t = ColType.Of(tds);
        object v = null; int l;
        switch (tds)
        {
            case 0x26: // INTN
                t.Len = B(); l = B();
                v = l switch { 1 => (object)(int)B(), 2 => (short)U16(), 4 => I32(), 8 => I64(), _ => null };
                break;
            case 0x68: t.Len = B(); l = B(); if (l > 0) v = B() != 0; break;
            case 0x6A: case 0x6C: // DECIMALN / NUMERICN
                t.Tds = 0x6A; B(); t.Prec = B(); t.Scale = B(); l = B();
                if (l > 0)
                {
                    bool pos = B() == 1; var mant = new BigInteger(Take(l - 1), isUnsigned: true);
                    var bytes = new byte[12]; mant.TryWriteBytes(bytes, out _, isUnsigned: true);
                    v = new decimal(BitConverter.ToInt32(bytes, 0), BitConverter.ToInt32(bytes, 4), BitConverter.ToInt32(bytes, 8), !pos, t.Scale);
                }
                break;
            case 0x6D: t.Len = B(); l = B(); v = l == 4 ? BitConverter.Int32BitsToSingle(I32()) : l == 8 ? BitConverter.Int64BitsToDouble(I64()) : null; break;
            case 0x6E: // MONEYN: sent back as decimal(19,4)
                t = new ColType { Tds = 0x6A, Prec = 19, Scale = 4 }; B(); l = B();
                if (l == 4) v = I32() / 10000m; else if (l == 8) { long hi = I32(); long lo = (uint)I32(); v = ((hi << 32) | lo) / 10000m; }
                break;
            case 0x6F: // DATETIMN
                t.Len = B(); l = B();
                if (l == 8) { int d = I32(); long tk = (uint)I32(); v = new DateTime(1900, 1, 1).AddDays(d).AddTicks((long)Math.Round(tk * TimeSpan.TicksPerSecond / 300.0)); }
                else if (l == 4) { int d = U16(); int mi = U16(); v = new DateTime(1900, 1, 1).AddDays(d).AddMinutes(mi); }
                t = ColType.Of(0x6F, 8);
                break;
            case 0x28: l = B(); if (l == 3) v = DateTime.MinValue.AddDays(ULe(3)); t = ColType.Of(0x6F, 8); break;
            case 0x29: case 0x2A: case 0x2B: // TIMEN, DATETIME2N, DATETIMEOFFSETN
                {
                    int sc = B(); l = B();
                    if (l > 0)
                    {
                        int tl = l - (tds == 0x29 ? 0 : tds == 0x2A ? 3 : 5);
                        long tk = (long)ULe(tl); for (int i = sc; i < 7; i++) tk *= 10;
                        if (tds == 0x29) v = new TimeSpan(tk);
                        else
                        {
                            var dt = DateTime.MinValue.AddDays(ULe(3)).AddTicks(tk);
                            if (tds == 0x2B) { short off = (short)U16(); dt = dt.AddMinutes(off); }
                            v = dt;
                        }
                    }
                    // Date, datetime2 and datetimeoffset parameters all come back typed as
                    // datetime. Fractions finer than datetime's 1/300-second steps and a
                    // datetimeoffset's offset are therefore not kept, while SQL Server keeps the
                    // declared type.
                    t = tds == 0x29 ? ColType.Of(0x29) : ColType.Of(0x6F, 8);
                    break;
                }
            case 0x24: t.Len = B(); l = B(); if (l == 16) v = new Guid(Take(16)); break;
            case 0xE7: case 0xEF: case 0xA7: case 0xAF: // (N)VARCHAR, (N)CHAR
                {
                    // The five collation bytes are skipped and non-Unicode text is read as
                    // Latin-1, while SQL Server decodes it with the code page of the sent
                    // collation.
                    int max = U16(); Take(5); bool uni = tds is 0xE7 or 0xEF;
                    if (max == 0xFFFF) v = Text(Plp(), uni);
                    else { l = U16(); if (l != 0xFFFF) v = Text(Take(l), uni); }
                    t = ColType.NVarChar;
                    break;
                }
            case 0x63: case 0x23: // NTEXT, TEXT
                I32(); Take(5); l = I32(); if (l != -1) v = Text(Take(l), tds == 0x63); t = ColType.NVarChar; break;
            case 0xA5: case 0xAD: // VARBINARY, BINARY
                {
                    int max = U16(); t = ColType.Of(0xA5);
                    if (max == 0xFFFF) { v = Plp(); t.Max = true; } else { l = U16(); if (l != 0xFFFF) v = Take(l); }
                    break;
                }
            case 0x22: I32(); l = I32(); if (l != -1) v = Take(l); t = ColType.Of(0xA5); break;
            case 0xF1: // XML
                if (B() == 1) { BStr(); BStr(); Chars(U16()); }
                v = Text(Plp(), true); t = ColType.NVarChar;
                break;
            default: throw new NotSupportedException("RPC parameter type 0x" + tds.ToString("X2") + " is not supported by the stand-in");
        }
        return (name, status, t, v);
    }
}
