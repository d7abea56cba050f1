using System.Net;
using System.Text.RegularExpressions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A browser-like client of the running site: signs in, opens pages and posts them back with their form fields.
public class Web
{
    public static readonly Uri Root = new Uri("http://127.0.0.1:8080/");
    /// <summary>
    /// The cookie container holds this client's session; every new Web starts signed out.
    /// </summary>
    readonly HttpClient http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = Root };
    public string Html = "", Url = "";
    public HttpResponseMessage Response;

    // Signs in as the seeded user in the named segment (NSE-CM, BSE-FO, MCX-COMM, NCDEX-COMM, ACCOUNTS, ICEX-COMM, NSDL, CDSL),
    // from the sign-in page at `page` (in the browser `web`, else a new one).
    public static Web SignIn(string segment = "NSE-CM", string password = "admin", Web web = null, string page = "Login.aspx")
    {
        web ??= new Web();
        web.Get(page);
        // Picks the segment's option value by its visible text; an unlisted segment yields "".
        string seg = Regex.Match(web.Html, "<option[^>]*value=\"(\\d+)\">" + Regex.Escape(segment) + "<").Groups[1].Value;
        web.Post(new() { ["txtUser"] = "admin", ["txtPassword"] = password, ["ddlSegment"] = seg }, "btnLogin");
        return web;
    }

    public string Get(string url)
    {
        Url = url;
        return Read(http.GetAsync(url).Result);
    }

    // Posts the current page back: its own fields, then `fields` (by control name), the button (a submit name) or an
    // __EVENTTARGET/__EVENTARGUMENT pair, and files as field name → (file name, bytes).
    public string Post(Dictionary<string, string> fields, string button = null, string target = null, string argument = null,
        Dictionary<string, (string, byte[])> files = null)
    {
        // Starts from the page's own fields, so hidden state such as the view state is posted
        // back; caller fields override.
        var form = Fields(Html);
        foreach (var f in fields) form[f.Key] = f.Value;
        // Fields skips submit inputs, so only this button is posted, as a browser posts only the
        // one clicked.
        if (button != null) form[button] = "x";
        // Always set, even when empty, so a target left in the page's hidden fields isn't sent
        // again.
        form["__EVENTTARGET"] = target ?? "";
        form["__EVENTARGUMENT"] = argument ?? "";
        string action = Regex.Match(Html, "<form[^>]*action=\"([^\"]*)\"").Groups[1].Value;
        // The action is HTML-decoded and resolved against the current page's URL, since it may be
        // relative and contain &amp;.
        var url = new Uri(new Uri(Root, Url), WebUtility.HtmlDecode(action)).ToString();
        HttpContent body;
        // URL-encoded without files; multipart once any file is posted.
        if (files == null) body = new FormUrlEncodedContent(form);
        else
        {
            var multi = new MultipartFormDataContent();
            foreach (var f in form) multi.Add(new StringContent(f.Value), f.Key);
            foreach (var f in files) multi.Add(new ByteArrayContent(f.Value.Item2), f.Key, f.Value.Item1);
            body = multi;
        }
        // The post's URL becomes the base for resolving the next form action.
        Url = url;
        return Read(http.PostAsync(url, body).Result);
    }

    // Types `text` into the field `id` as a browser does: the field takes it and its oninput script runs, with the page's
    // own scripts, on the form's fields (Jint). Answers the fields as they then stand, to post.
    public Dictionary<string, string> Type(string id, string text)
    {
        var form = Fields(Html);
        form[id] = text;
        var elements = new Dictionary<string, Element>();
        // Elements are cached so values set by the script are kept and copied back into the form.
        Element Get(string i) => elements.TryGetValue(i, out var e) ? e : elements[i] = new Element { value = form.GetValueOrDefault(i, "") };
        var js = new Jint.Engine().SetValue("document", new { getElementById = new Func<string, Element>(Get) });
        // Page scripts run first so oninput can call the functions they define; scripts that fail
        // are skipped.
        foreach (Match m in Regex.Matches(Html, "<script type=\"text/javascript\">(.*?)</script>", RegexOptions.Singleline))
            try { js.Execute(m.Groups[1].Value); } catch (Jint.Runtime.JavaScriptException) { } // the ScriptManager's, which need its library
        // The oninput body runs as a function with `this` bound to the typed field.
        js.SetValue("field", Get(id)).Execute("(function () {" + Attr(Regex.Match(Html, "<input\\b[^>]*id=\"" + id + "\"[^>]*>").Value, "oninput") + "}).call(field)");
        foreach (var e in elements) form[e.Key] = e.Value.value;
        return form;
    }

    public class Element { public string value; }

    string Read(HttpResponseMessage r)
    {
        Response = r;
        Html = r.Content.ReadAsStringAsync().Result;
        // Only 5xx throws; the message includes the body, which tests match on. Other statuses
        // return the page.
        if ((int)r.StatusCode >= 500) throw new Exception("Server error " + r.StatusCode + ": " + Html);
        return Html;
    }

    public byte[] Bytes => Response.Content.ReadAsByteArrayAsync().Result;

    // The values a browser would post from the page's form: inputs, checked boxes, selected options, text areas.
    public static Dictionary<string, string> Fields(string html)
    {
        var form = new Dictionary<string, string>();
        foreach (Match m in Regex.Matches(html, "<input\\b[^>]*>", RegexOptions.IgnoreCase))
        {
            string tag = m.Value, name = Attr(tag, "name"), type = Attr(tag, "type").ToLower();
            // Unnamed inputs, buttons and file inputs are left out; files go through Post's
            // `files`.
            if (name == "" || type is "submit" or "button" or "image" or "file") continue;
            if ((type is "checkbox" or "radio") && !Regex.IsMatch(tag, "\\bchecked\\b", RegexOptions.IgnoreCase)) continue;
            // A checked box with no value attribute posts "on", as browsers do.
            form[name] = type is "checkbox" && !tag.Contains("value=") ? "on" : Attr(tag, "value");
        }
        foreach (Match m in Regex.Matches(html, "<select\\b([^>]*)>(.*?)</select>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
        {
            var options = Regex.Matches(m.Groups[2].Value, "<option\\b[^>]*>", RegexOptions.IgnoreCase);
            // The first option containing "selected", else the first option, as a browser picks.
            var chosen = options.FirstOrDefault(o => o.Value.Contains("selected")) ?? options.FirstOrDefault();
            // Selects without options or without a name post nothing.
            if (chosen != null && Attr(m.Groups[1].Value, "name") != "") form[Attr(m.Groups[1].Value, "name")] = Attr(chosen.Value, "value");
        }
        foreach (Match m in Regex.Matches(html, "<textarea\\b([^>]*)>(.*?)</textarea>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
            form[Attr(m.Groups[1].Value, "name")] = Regex.Replace(WebUtility.HtmlDecode(m.Groups[2].Value), "^\r?\n", ""); // a browser drops the newline after <textarea>
        return form;
    }

    /// <summary>
    /// Reads double- or single-quoted values only, HTML-decoded; answers "" when the attribute is
    /// absent.
    /// </summary>
    static string Attr(string tag, string name) =>
        WebUtility.HtmlDecode(Regex.Match(tag, "\\b" + name + "\\s*=\\s*(\"([^\"]*)\"|'([^']*)')", RegexOptions.IgnoreCase) is var m && m.Success
            ? m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value : "");
}
