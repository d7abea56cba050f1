// Stand-in for Microsoft SQL Server (SQL Server can't be had here): a TDS listener that runs everything on PostgreSQL.
// Usage: SqlServer [listen address:port (127.0.0.1:1433)] [Npgsql connection string]
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

static class Program
{
    public static string PgConn = "Host=127.0.0.1;Port=5433;Username=postgres;Database=crm";

    static void Main(string[] args)
    {
        var listen = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("SQLSTANDIN_LISTEN") ?? "127.0.0.1:1433";
        PgConn = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("SQLSTANDIN_PG") ?? PgConn;
        var l = new TcpListener(IPEndPoint.Parse(listen));
        l.Start();
        Console.WriteLine($"SQL Server stand-in listening on {listen}, running on PostgreSQL ({PgConn})");
        while (true)
        {
            var c = l.AcceptTcpClient(); c.NoDelay = true;
            new Thread(() => { try { new Session(c).Run(); } catch (Exception e) { Console.Error.WriteLine(e.Message); } finally { c.Close(); } }) { IsBackground = true }.Start();
        }
    }
}

sealed class Session(TcpClient client)
{
    readonly TdsPipe pipe = new(client.GetStream());
    NpgsqlConnection pg;
    NpgsqlTransaction tx;
    static readonly Regex SkipSet = new(@"^\s*set\s+(nocount|ansi_\w+|arithabort|dateformat|quoted_identifier|concat_null_yields_null|textsize|xact_abort|numeric_roundabort|implicit_transactions|transaction\s+isolation|language|datefirst|lock_timeout|deadlock_priority)\b", RegexOptions.IgnoreCase);
    const string Setup = @"set DateStyle = 'ISO, MDY';
do $$ begin
  if not exists (select 1 from pg_operator where oprname = '+' and oprleft = 'text'::regtype and oprright = 'text'::regtype) then
    create operator + (leftarg = text, rightarg = text, function = textcat);
  end if;
exception when others then null; end $$;";

    public void Run()
    {
        try
        {
            while (pipe.Read() is var (type, status, data))
            {
                // sp_reset_connection here only rolls back an open transaction, whereas SQL Server
                // also resets session state such as SET options and temporary tables.
                if ((status & 0x18) != 0 && tx != null) { tx.Rollback(); tx = null; } // sp_reset_connection
                var o = new TdsOut();
                switch (type)
                {
                    case 18: PreLogin(o); break;
                    case 16: if (!Login(data, o)) { pipe.Send(4, o.Finish()); return; } break;
                    case 1: Batch(Encoding.Unicode.GetString(data, Skip(data), data.Length - Skip(data)), o); break;
                    case 3: Rpc(data, o); break;
                    case 14: Tm(data, o); break;
                    // An attention packet is acknowledged at once without cancelling anything,
                    // because each request here runs to completion before the next packet is read;
                    // SQL Server cancels the running request.
                    case 6: o.Done(0xFD, 0x20, 0, 0); break;
                    default: o.Error("unsupported TDS packet type " + type); o.Done(0xFD, 2, 0, 0); break;
                }
                pipe.Send(4, o.Finish());
            }
        }
        finally { pg?.Dispose(); }
    }

    static int Skip(byte[] d) => BitConverter.ToInt32(d, 0); // ALL_HEADERS

    /// <summary>
    /// Encryption is always answered as not supported, so no TLS is ever negotiated, while SQL
    /// Server can offer or require it.
    /// </summary>
    static void PreLogin(TdsOut o)
    {
        // options: VERSION, ENCRYPTION (2 = not supported), INSTOPT, MARS; then their data
        byte[][] vals = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[] { 0 } };
        int off = vals.Length * 5 + 1;
        for (int i = 0; i < vals.Length; i++)
        {
            o.B(i == 3 ? 4 : i); o.B(off >> 8); o.B(off); o.B(0); o.B(vals[i].Length); off += vals[i].Length;
        }
        o.B(0xFF);
        foreach (var v in vals) o.Bytes(v);
    }

    /// <summary>
    /// Credentials in the login packet are never checked, and the requested database only names the
    /// ENVCHANGE: every session opens the one PostgreSQL database in PgConn, whereas SQL Server
    /// authenticates the user and switches to that database.
    /// </summary>
    bool Login(byte[] d, TdsOut o)
    {
        var r = new TdsIn(d, 8); int size = r.I32();
        r.P = 68; int dbOff = r.U16(), dbLen = r.U16();
        string db = Encoding.Unicode.GetString(d, dbOff, dbLen * 2); if (db == "") db = "crm";
        try
        {
            pg = new NpgsqlConnection(Program.PgConn); pg.Open();
            using var c = new NpgsqlCommand(Setup, pg); c.ExecuteNonQuery();
        }
        catch (Exception e) { o.Error("Login failed: " + e.Message, 18456, 14); o.Done(0xFD, 2, 0, 0); return false; }
        o.EnvChange(1, db, "master");
        o.EnvChangeBin(7, new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 }, Array.Empty<byte>());
        o.Token(0xAD, t =>
        {
            t.B(1); t.B(0x74); t.B(0); t.B(0); t.B(4); t.BStr("Microsoft SQL Server"); t.B(15); t.B(0); t.B(0x07); t.B(0xD0);
        });
        if (size < 512 || size > 32767) size = 4096;
        o.EnvChange(4, size.ToString(), "4096");
        o.Done(0xFD, 0, 0, 0);
        pipe.PacketSize = size;
        return true;
    }

    // TM requests: begin (5), commit (7), rollback (8).
    void Tm(byte[] d, TdsOut o)
    {
        var r = new TdsIn(d, Skip(d)); int req = r.U16(); var id = new byte[] { 1, 0, 0, 0, 0, 0, 0, 0 };
        // A nested begin reuses the open transaction, and the descriptor is always the same fixed
        // value; in SQL Server nested begins raise the transaction count and only the outermost
        // commit ends the transaction.
        if (req == 5) { tx ??= pg.BeginTransaction(); o.EnvChangeBin(8, id, Array.Empty<byte>()); }
        else if (req is 7 or 8)
        {
            try { if (req == 7) tx?.Commit(); else tx?.Rollback(); }
            catch (PostgresException e) { o.Error(e.MessageText); }
            tx = null; o.EnvChangeBin(req == 7 ? 9 : 10, Array.Empty<byte>(), id);
        }
        o.Done(0xFD, 0, 0, 0);
    }

    void Batch(string sql, TdsOut o)
    {
        var names = new Dictionary<string, string>();
        try
        {
            foreach (var st in TSql.Translate(sql, names))
                if (!SkipSet.IsMatch(st.Sql)) Exec(st.Sql, new List<object>(), names, o, 0xFD);
            o.Done(0xFD, 0, 0, 0);
        }
        catch (Exception e) { o.Error(Msg(e)); o.Done(0xFD, 2, 0, 0); }
    }

    static string Msg(Exception e) => e is PostgresException p ? p.MessageText : e.Message;

    void Rpc(byte[] d, TdsOut o)
    {
        var r = new TdsIn(d, Skip(d)); int nl = r.U16();
        string proc = nl == 0xFFFF ? (r.U16() == 10 ? "sp_executesql" : "?") : r.Chars(nl);
        r.U16(); // option flags
        var ps = new List<(string Name, byte Status, ColType T, object Value)>();
        while (r.More && d[r.P] is not (0x80 or 0xFF)) ps.Add(r.Param());
        proc = Regex.Replace(proc.Replace("[", "").Replace("]", ""), @"^(dbo\.)", "", RegexOptions.IgnoreCase).ToLowerInvariant();
        var names = new Dictionary<string, string>();
        try
        {
            if (proc == "sp_executesql")
            {
                var byName = ps.Skip(1).Where(p => p.Name != "").ToDictionary(p => p.Name.ToLowerInvariant(), p => p.Value);
                foreach (var st in TSql.Translate((string)ps[0].Value, names))
                    if (!SkipSet.IsMatch(st.Sql))
                        Exec(st.Sql, st.Params.Select(n => byName.TryGetValue(n, out var v) ? v : null).ToList(), names, o, 0xFF);
                o.B(0x79); o.I32(0);
            }
            else Proc(proc, ps, names, o);
            o.Done(0xFE, 0, 0, 0);
        }
        catch (Exception e) { o.Error(Msg(e)); o.Done(0xFE, 2, 0, 0); }
    }

    // A stored procedure is a PL/pgSQL function: select * from name(p => $1, ...); refcursors are result sets,
    // the cursor named __out holds output parameters, return_value and rows_affected.
    void Proc(string proc, List<(string Name, byte Status, ColType T, object Value)> ps, Dictionary<string, string> names, TdsOut o)
    {
        var sent = ps.Where(p => (p.Status & 2) == 0).ToList();
        var sql = $"select * from {proc}({string.Join(", ", sent.Select((p, i) => $"{p.Name.TrimStart('@').ToLowerInvariant()} => ${i + 1}"))})";
        var vals = sent.Select(p => p.Value).ToList();
        using (var c = new NpgsqlCommand("select prosrc from pg_proc where proname = $1", pg, tx))
        {
            c.Parameters.Add(new NpgsqlParameter { Value = proc });
            foreach (var src in Read(c)) TSql.Names((string)src[0], names);
        }
        for (int attempt = 0; ; attempt++)
        {
            var mark = o.S.Length; bool own = tx == null; var t = tx ?? pg.BeginTransaction();
            try
            {
                Dictionary<string, object> outs = null;
                var cursors = new List<string>();
                using (var c = Cmd(sql, vals, t))
                using (var rd = c.ExecuteReader())
                {
                    if (rd.FieldCount == 1 && rd.GetDataTypeName(0) == "refcursor") { while (rd.Read()) if (!rd.IsDBNull(0)) cursors.Add(rd.GetString(0)); }
                    else if (!(rd.FieldCount == 1 && rd.GetDataTypeName(0) == "void")) Write(rd, sql, names, o, 0xFF);
                }
                foreach (var cur in cursors)
                {
                    using var c = new NpgsqlCommand($"fetch all from \"{cur.Replace("\"", "\"\"")}\"", pg, t);
                    if (cur == "__out")
                    {
                        using var rd = c.ExecuteReader();
                        if (rd.Read()) { outs = new(StringComparer.OrdinalIgnoreCase); for (int i = 0; i < rd.FieldCount; i++) outs[rd.GetName(i)] = rd.GetValue(i); }
                    }
                    else Exec(c, names, o, 0xFF);
                }
                if (own) t.Commit();
                if (outs != null && outs.TryGetValue("rows_affected", out var ra) && ra is not DBNull) o.Done(0xFF, 0x10, 0xC3, Convert.ToInt64(ra)); // rows the procedure wrote (ExecuteNonQuery)
                o.B(0x79); o.I32(outs != null && outs.TryGetValue("return_value", out var rv) && rv is not DBNull ? Convert.ToInt32(rv) : 0);
                for (int i = 0; i < ps.Count; i++)
                {
                    var p = ps[i]; if ((p.Status & 1) == 0) continue;
                    object v = p.Value; outs?.TryGetValue(p.Name.TrimStart('@'), out v);
                    o.B(0xAC); o.U16(i); o.BStr(p.Name); o.B(1); o.I32(0); o.U16(1); o.TypeInfo(p.T); o.Value(p.T, v);
                }
                return;
            }
            catch (PostgresException e) when (own && attempt < 20 && FixEmpty(e, ref sql, vals))
            {
                t.Rollback(); o.S.SetLength(mark);
            }
            catch { if (own) t.Rollback(); throw; }
        }
    }

    NpgsqlCommand Cmd(string sql, List<object> vals, NpgsqlTransaction t)
    {
        var c = new NpgsqlCommand(sql, pg, t);
        foreach (var v in vals)
            c.Parameters.Add(new NpgsqlParameter { NpgsqlDbType = NpgsqlDbType.Unknown, Value = v == null || v is DBNull ? DBNull.Value : TdsOut.Str(v) });
        return c;
    }

    // An empty string where PostgreSQL wanted a number counts as 0 (as in SQL Server): rewrite it and try again.
    static bool FixEmpty(PostgresException e, ref string sql, List<object> vals)
    {
        if (e.SqlState != "22P02" || !e.MessageText.EndsWith("\"\"")) return false;
        if (e.Position > 0 && sql.Length >= e.Position + 1 && sql.Substring(e.Position - 1, 2) == "''")
        {
            sql = sql.Remove(e.Position - 1, 2).Insert(e.Position - 1, "'0'"); return true;
        }
        var m = Regex.Match(e.Where ?? "", @"parameter \$(\d+)");
        if (m.Success && int.Parse(m.Groups[1].Value) - 1 is var k && k < vals.Count && vals[k] is "") { vals[k] = "0"; return true; }
        return false;
    }

    // Runs one statement and writes its result set (if any) and DONE/DONEINPROC.
    void Exec(string sql, List<object> vals, Dictionary<string, string> names, TdsOut o, byte done)
    {
        for (int attempt = 0; ; attempt++)
        {
            try { using var c = Cmd(sql, vals, tx); Exec(c, names, o, done); return; }
            catch (PostgresException e) when (tx == null && attempt < 20 && FixEmpty(e, ref sql, vals)) { }
        }
    }

    static IEnumerable<object[]> Read(NpgsqlCommand c)
    {
        using var rd = c.ExecuteReader();
        while (rd.Read()) { var row = new object[rd.FieldCount]; rd.GetValues(row); yield return row; }
    }

    static void Exec(NpgsqlCommand c, Dictionary<string, string> names, TdsOut o, byte done)
    {
        using var rd = c.ExecuteReader();
        Write(rd, c.CommandText, names, o, done);
    }

    static void Write(NpgsqlDataReader rd, string sql, Dictionary<string, string> names, TdsOut o, byte done)
    {
        if (rd.FieldCount == 0)
        {
            var verb = Regex.Match(sql, @"^\s*(\w+)").Groups[1].Value.ToLowerInvariant();
            int cmd = verb switch { "insert" => 0xC3, "update" => 0xC5, "delete" => 0xC4, _ => 0 };
            o.Done(done, cmd != 0 ? 0x10 : 0, cmd, Math.Max(rd.RecordsAffected, 0));
            return;
        }
        var schema = rd.GetColumnSchema();
        var rows = new List<object[]>();
        while (rd.Read()) { var row = new object[rd.FieldCount]; rd.GetValues(row); rows.Add(row); }
        var cols = new List<(string, ColType)>();
        for (int i = 0; i < rd.FieldCount; i++)
        {
            string name = rd.GetName(i);
            name = name == "?column?" ? "" : names.TryGetValue(name, out var orig) ? orig : name;
            cols.Add((name, TypeFor(rd.GetFieldType(i), schema[i].NumericScale, rows.Select(r => r[i]))));
        }
        o.ColMetadata(cols);
        foreach (var row in rows)
        {
            o.B(0xD1);
            for (int i = 0; i < row.Length; i++) o.Value(cols[i].Item2, row[i]);
        }
        o.Done(done, 0x10, 0xC1, rows.Count);
    }

    /// <summary>
    /// Column types come from the .NET type of each field and the values read, not from declared
    /// column types: decimals always carry precision 38, and any type not listed goes out as
    /// nvarchar, with Max set once any value passes 4000 characters.
    /// </summary>
    static ColType TypeFor(Type ft, int? scale, IEnumerable<object> vals)
    {
        if (ft == typeof(int)) return ColType.Of(0x26, 4);
        if (ft == typeof(long)) return ColType.Of(0x26, 8);
        if (ft == typeof(short)) return ColType.Of(0x26, 2);
        if (ft == typeof(byte)) return ColType.Of(0x26, 1);
        if (ft == typeof(bool)) return ColType.Of(0x68, 1);
        if (ft == typeof(double)) return ColType.Of(0x6D, 8);
        if (ft == typeof(float)) return ColType.Of(0x6D, 4);
        if (ft == typeof(DateTime) || ft == typeof(DateOnly) || ft == typeof(DateTimeOffset)) return ColType.Of(0x6F, 8);
        if (ft == typeof(Guid)) return ColType.Of(0x24, 16);
        if (ft == typeof(TimeSpan) || ft == typeof(TimeOnly)) return ColType.Of(0x29);
        if (ft == typeof(decimal))
            return new ColType { Tds = 0x6A, Prec = 38, Scale = (byte)Math.Min(28, scale ?? vals.OfType<decimal>().Select(d => (int)d.Scale).DefaultIfEmpty(0).Max()) };
        if (ft == typeof(byte[])) return new ColType { Tds = 0xA5, Max = vals.OfType<byte[]>().Any(b => b.Length > 8000) };
        return new ColType { Tds = 0xE7, Max = vals.Any(v => v is not DBNull && TdsOut.Str(v).Length > 4000) };
    }
}
