// Stand-in for Microsoft SQL Server (SQL Server can't be had here): translates the T-SQL the project sends to PostgreSQL.
// Only: [names], top N, isnull, getdate(), month/year, dateadd, ltrim/rtrim, substring, convert, cast(.. as datetime),
// like (ilike: SQL Server's default collation ignores letter case).
using System.Text;
using System.Text.RegularExpressions;

static class TSql
{
    enum K { Ws, Str, Word, Num, Punct, Group }
    sealed class N { public K K; public string T; public List<N> Kids; }

    // One translated statement: PostgreSQL text and the @names that became $1, $2, ...
    public sealed record Stmt(string Sql, List<string> Params);

    // Splits the batch on ';' and translates each statement. names: lower-case name -> spelling in the text.
    public static List<Stmt> Translate(string sql, Dictionary<string, string> names)
    {
        var tree = Lex(sql, names); var res = new List<Stmt>(); var cur = new List<N>();
        foreach (var n in tree.Append(new N { K = K.Punct, T = ";" }))
        {
            if (n.K == K.Punct && n.T == ";")
            {
                if (cur.Any(x => x.K != K.Ws)) { var ps = new List<string>(); res.Add(new Stmt(Tr(cur, ps).Trim(), ps)); }
                cur = new List<N>();
            }
            else cur.Add(n);
        }
        return res;
    }

    // Collects names (identifiers, aliases) of a text without translating it.
    public static void Names(string sql, Dictionary<string, string> names) => Lex(sql, names);

    static List<N> Lex(string s, Dictionary<string, string> names)
    {
        var stack = new Stack<List<N>>(); var cur = new List<N>(); string prevWord = null;
        void Add(K k, string t) => cur.Add(new N { K = k, T = t });
        void Name(string orig, bool alias)
        {
            if (orig[0] == '@' || orig[0] == '#') return;
            var key = orig.ToLowerInvariant();
            if (alias || !names.ContainsKey(key)) names[key] = orig;
        }
        for (int i = 0; i < s.Length;)
        {
            char c = s[i]; int j = i + 1;
            if (char.IsWhiteSpace(c)) { while (j < s.Length && char.IsWhiteSpace(s[j])) j++; Add(K.Ws, s[i..j]); }
            else if (c == '-' && j < s.Length && s[j] == '-') { while (j < s.Length && s[j] != '\n') j++; Add(K.Ws, " "); }
            else if (c == '/' && j < s.Length && s[j] == '*') { int e = s.IndexOf("*/", j + 1); j = e < 0 ? s.Length : e + 2; Add(K.Ws, " "); }
            else if (c == '\'' || ((c == 'N' || c == 'n') && j < s.Length && s[j] == '\''))
            {
                int a = c == '\'' ? i : j; j = a + 1;
                while (j < s.Length) { if (s[j] == '\'') { if (j + 1 < s.Length && s[j + 1] == '\'') j += 2; else break; } else j++; }
                j = Math.Min(j + 1, s.Length); Add(K.Str, s[a..j]);
            }
            else if (c == '[' || c == '"')
            {
                // A bracketed or double-quoted name ends at its first closing mark, while SQL
                // Server reads ]] or "" inside it as one literal mark.
                int e = s.IndexOf(c == '[' ? ']' : '"', j); if (e < 0) e = s.Length;
                string name = s[j..e]; j = Math.Min(e + 1, s.Length);
                bool simple = Regex.IsMatch(name, @"^[A-Za-z_][A-Za-z0-9_$]*$");
                Add(K.Word, simple ? name.ToLowerInvariant() : "\"" + name + "\"");
                if (simple) Name(name, prevWord == "as");
                prevWord = null; i = j; continue;
            }
            else if (char.IsLetter(c) || c == '_' || c == '@' || c == '#')
            {
                while (j < s.Length && (char.IsLetterOrDigit(s[j]) || s[j] is '_' or '$' or '@' or '#')) j++;
                var w = s[i..j]; Add(K.Word, w); Name(w, prevWord == "as"); prevWord = w.ToLowerInvariant(); i = j; continue;
            }
            else if (char.IsDigit(c) || (c == '.' && j < s.Length && char.IsDigit(s[j])))
            {
                while (j < s.Length && (char.IsDigit(s[j]) || s[j] == '.')) j++;
                Add(K.Num, s[i..j]);
            }
            else if (c == '(') { stack.Push(cur); cur = new List<N>(); }
            else if (c == ')' && stack.Count > 0) { var g = new N { K = K.Group, Kids = cur }; cur = stack.Pop(); cur.Add(g); }
            else
            {
                if (j < s.Length && (s.Substring(i, 2) is "<>" or "<=" or ">=" or "!=" or "::" or "||")) j++;
                Add(K.Punct, s[i..j]);
            }
            if (cur.Count > 0 && cur[^1].K != K.Ws) prevWord = null;
            i = j;
        }
        while (stack.Count > 0) { var g = new N { K = K.Group, Kids = cur }; cur = stack.Pop(); cur.Add(g); }
        return cur;
    }

    static int Next(List<N> l, int i) { for (i++; i < l.Count; i++) if (l[i].K != K.Ws) return i; return -1; }
    static bool Is(List<N> l, int i, string w) => i >= 0 && l[i].K == K.Word && l[i].T.Equals(w, StringComparison.OrdinalIgnoreCase);

    static string Tr(List<N> l, List<string> ps)
    {
        var sb = new StringBuilder(); string limit = null;
        for (int i = 0; i < l.Count; i++)
        {
            var n = l[i];
            if (n.K == K.Group) { sb.Append('(').Append(Tr(n.Kids, ps)).Append(')'); continue; }
            if (n.K == K.Word)
            {
                string w = n.T.ToLowerInvariant(); int j = Next(l, i);
                if (w[0] == '@' && ps != null)
                {
                    int k = ps.IndexOf(w); if (k < 0) { ps.Add(w); k = ps.Count - 1; }
                    sb.Append('$').Append(k + 1); continue;
                }
                if (w == "like") { sb.Append("ilike"); continue; }
                if (w == "select")
                {
                    int k = j; bool distinct = Is(l, k, "distinct");
                    if (distinct) k = Next(l, k);
                    int m = Is(l, k, "top") ? Next(l, k) : -1;
                    if (m >= 0 && (l[m].K == K.Num || l[m].K == K.Group))
                    {
                        limit = l[m].K == K.Num ? l[m].T : "(" + Tr(l[m].Kids, ps) + ")";
                        sb.Append(distinct ? "select distinct" : "select"); i = m; continue;
                    }
                }
                bool dotted = i > 0 && l[i - 1].K == K.Punct && l[i - 1].T == ".";
                if (j >= 0 && l[j].K == K.Group && !dotted)
                {
                    var r = Func(w, l[j].Kids, ps);
                    if (r != null) { sb.Append(r); i = j; continue; }
                }
            }
            sb.Append(n.T);
        }
        if (limit != null) sb.Append(" limit ").Append(limit);
        return sb.ToString();
    }

    static List<List<N>> Args(List<N> kids)
    {
        var res = new List<List<N>> { new() };
        foreach (var n in kids) if (n.K == K.Punct && n.T == ",") res.Add(new()); else res[^1].Add(n);
        return res.Count == 1 && res[0].All(x => x.K == K.Ws) ? new() : res;
    }

    static readonly Dictionary<string, string> Units = new()
    {
        ["dd"] = "day", ["d"] = "day", ["day"] = "day", ["mm"] = "month", ["m"] = "month", ["month"] = "month",
        ["yy"] = "year", ["yyyy"] = "year", ["year"] = "year", ["hh"] = "hour", ["hour"] = "hour",
        ["mi"] = "minute", ["n"] = "minute", ["minute"] = "minute", ["ss"] = "second", ["s"] = "second", ["second"] = "second",
        ["wk"] = "week", ["ww"] = "week", ["week"] = "week",
    };
    static readonly Dictionary<string, string> Styles = new()
    {
        ["1"] = "MM/DD/YY", ["101"] = "MM/DD/YYYY", ["103"] = "DD/MM/YYYY", ["113"] = "DD Mon YYYY HH24:MI:SS:MS",
    };

    static string Func(string w, List<N> kids, List<string> ps)
    {
        var a = Args(kids); string A(int i) => Tr(a[i], ps).Trim();
        switch (w)
        {
            case "isnull" when a.Count == 2:
                // a bare number as the fallback is quoted, so it takes the first argument's type (isnull(textcol, 0))
                var sig = a[1].Where(x => x.K != K.Ws).ToList();
                bool num = sig.Count > 0 && sig[^1].K == K.Num && (sig.Count == 1 || (sig.Count == 2 && sig[0].T == "-"));
                return $"coalesce({A(0)}, {(num ? "'" + string.Concat(sig.Select(x => x.T)) + "'" : A(1))})";
            case "getdate" when a.Count == 0: return "localtimestamp";
            case "month" or "year" when a.Count == 1: return $"extract({w} from ({A(0)})::timestamp)::int";
            // A unit outside this table, such as quarter or millisecond, which SQL Server accepts,
            // leaves dateadd untranslated.
            case "dateadd" when a.Count == 3 && Units.TryGetValue(A(0).ToLowerInvariant(), out var u):
                return $"(({A(2)})::timestamp + ({A(1)}) * interval '1 {u}')";
            case "ltrim" or "rtrim" when a.Count == 1: return $"{w}(({A(0)})::text)";
            case "substring" when a.Count == 3: return $"substring(({A(0)})::text, {A(1)}, {A(2)})";
            case "convert" when a.Count is 2 or 3:
                {
                    string ty = A(0).ToLowerInvariant(), x = A(1);
                    var m = Regex.Match(ty, @"^n?(var)?char\s*(\(\s*(\d+|max)\s*\))?$");
                    if (m.Success)
                    {
                        string len = m.Groups[3].Value, target = len is "" or "max" ? "varchar" : $"varchar({len})";
                        bool lit = a[1].Count(n => n.K != K.Ws) == 1 && a[1].First(n => n.K != K.Ws).K == K.Str;
                        // Only styles 1, 101, 103 and 113 are mapped. Any other style number is
                        // dropped and the value is plainly cast, while SQL Server formats the
                        // value by that style.
                        if (a.Count == 3 && !lit && Styles.TryGetValue(A(2), out var fmt))
                        {
                            var s = $"to_char(({x})::timestamp, '{fmt}')";
                            return target == "varchar" ? s : $"left({s}, {len})";
                        }
                        return $"({x})::{target}";
                    }
                    return $"({x})::{Type(ty)}";
                }
            case "cast":
                {
                    int k = kids.FindLastIndex(n => n.K == K.Word && n.T.Equals("as", StringComparison.OrdinalIgnoreCase));
                    if (k < 0) return null;
                    return $"cast({Tr(kids[..k], ps).Trim()} as {Type(Tr(kids[(k + 1)..], ps).Trim().ToLowerInvariant())})";
                }
        }
        return null;
    }

    static string Type(string ty) =>
        ty is "datetime" or "smalldatetime" or "datetime2" ? "timestamp" : ty.StartsWith("nvarchar") || ty.StartsWith("nchar") ? ty[1..] : ty;
}
