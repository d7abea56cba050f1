/*
 * Tests the NSDL slip entry pages for a fresh client. Opening the line entry shows the client and
 * its choices, ISINs are looked up by free balance, and saving lines writes them with a running
 * balance. NewClient seeds the client with two ISINs on today's statement. Open passes it through
 * the slip entry form, and Select cuts one drop-down out of the returned HTML.
 */
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

public class NsdlSlipTests
{
    const string Dir = "Web_Source/people/management_historical/";

    // A client of the NSDL DP (IN300999) whose clearing corporation is NSCCL, with two ISINs on today's statement.
    static string NewClient()
    {
        // The upper bound of Next is exclusive, so the id always has eight digits, from 20000000
        // to 99999998.
        string ben = Random.Shared.Next(20000000, 99999999).ToString();
        Db.Exec("insert into master_nsdlclients (nsdlclients_dpid, nsdlclients_benaccountid, nsdlclients_benfirstholdername, nsdlclients_correspondingbpid, nsdlclients_branchid)"
            + $" values ('IN300999', '{ben}', 'Test & Co {ben}', 'IN001002', 1)");
        Db.Exec("insert into trans_nsdlholding (nsdlholding_dpid, nsdlholding_benaccountnumber, nsdlholding_isin, nsdlholding_isinname, nsdlholding_freebalance, nsdlholding_statementdatetime)"
            + $" values ('IN300999', '{ben}', 'INE100A01011', 'ALPHA', 100, localtimestamp), ('IN300999', '{ben}', 'INE200A01011', 'BETA', 40, localtimestamp)");
        return ben;
    }

    // Signs in to NSDL and opens the slip's line entry for the client from the slip entry form.
    static Web Open(string ben, string type)
    {
        var web = Web.SignIn("NSDL");
        web.Get(Dir + "frm_NsdlSlipEntry.aspx");
        web.Post(new() { ["ddlClient"] = ben, ["ddlType"] = type, ["txtSlip"] = "S" + ben }, "btnOpen");
        return web;
    }

    /// <summary>
    /// Singleline lets the lazy .*? run across lines, but it still stops at the first closing tag
    /// after the matched id.
    /// </summary>
    static string Select(Web web, string id) => Regex.Match(web.Html, "<select[^>]*id=\"" + id + "\".*?</select>", RegexOptions.Singleline).Value;

    [Fact]
    public void OpensTheEntryForAClient()
    {
        string ben = NewClient();
        var web = Open(ben, "5");
        Assert.Contains($"id=\"lblname\">Test &amp; Co {ben}<", web.Html);
        Assert.Contains($"id=\"lblid\">{ben}<", web.Html);
        Assert.Contains($"id=\"lblslip\">S{ben}<", web.Html);
        Assert.Contains("id=\"lbltype\">Inter-Settlement<", web.Html);
        // The holding count is the two ISINs seeded by NewClient.
        Assert.Contains("id=\"lblhold\">2<", web.Html);
        // The exchange choices come from the client's corresponding BP id, which is IN001002 for
        // every client from NewClient.
        Assert.Contains("value=\"IN001002\">NSCCL<", Select(web, "ddlexchange"));
        Assert.Contains("value=\"03\">Trade for Trade<", Select(web, "ddlmkt"));
        Assert.Contains("SignOff();", new Web().Get(Dir + "display_signature_nsdl.aspx?id=X")); // signed out
    }

    [Fact]
    public void LooksUpTheFreeHoldingOfAnIsin()
    {
        string ben = NewClient();
        var web = Open(ben, "2");
        web.Post(new() { ["Hiddenhold"] = "INE100A01011" }, "Button1");
        // The two alternatives accept the id and value attributes in either order.
        Assert.Matches("id=\"txtholding\"[^>]*value=\"100\"|value=\"100\"[^>]*id=\"txtholding\"", web.Html);
        web.Post(web.Type("txtisin", "INE200A01011"), "Button1"); // typed, not picked
        Assert.Matches("id=\"txtholding\"[^>]*value=\"40\"|value=\"40\"[^>]*id=\"txtholding\"", web.Html);
        // An ISIN the client does not hold shows a free balance of 0 rather than an error.
        web.Post(new() { ["Hiddenhold"] = "INE999Z01019" }, "Button1");
        Assert.Matches("id=\"txtholding\"[^>]*value=\"0\"|value=\"0\"[^>]*id=\"txtholding\"", web.Html);
        // Each suggestion has the form "ISIN|ISIN[name]", so "INE" matches both seeded ISINs.
        string list = web.Get("Lookup.ashx?kind=Searchslip&q=INE");
        Assert.Contains("INE100A01011|INE100A01011[ALPHA]", list);
        Assert.Contains("INE200A01011|INE200A01011[BETA]", list);
    }

    [Fact]
    public void AddsLinesKeepingTheBalancePerIsin()
    {
        string ben = NewClient();
        var web = Open(ben, "2");
        // The balance is kept per ISIN from the seeded free balance. ALPHA goes 100 − 30 = 70 and
        // then 70 − 20 = 50, and BETA goes 40 − 10 = 30.
        foreach (var (isin, held, qty, dp) in new[] { ("INE100A01011[ALPHA]", "100", "30", ""), ("INE200A01011[BETA]", "40", "10", ""), ("INE100A01011[ALPHA]", "100", "20", "IN300888") })
        {
            web.Post(new() { ["txtisin"] = isin, ["txtholding"] = held, ["txtqty"] = qty, ["txtdpid"] = dp }, "btnsave"); // the DP id typed, not picked
            Assert.Contains("alert('Inserted successfully')", web.Html);
        }
        string root = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(root, "src/Web_Source"))) root = Path.GetDirectoryName(root);
        var lines = XDocument.Load(Path.Combine(root, $"src/Web_Source/people/Documents/S{ben}nsdl")).Root.Elements("Transaction").ToList();
        Assert.Equal(3, lines.Count);
        Assert.Equal(new[] { "70", "30", "50" }, lines.Select(l => (string)l.Element("balance")));
        // Only the third line names a counter client, the DP id typed for it.
        Assert.Equal(new[] { "INE100A01011", ben, "2", "IN300888" }, new[] { "isin", "clientid", "transactiontype", "counterclientid" }.Select(c => (string)lines[2].Element(c)));
    }

    [Fact]
    public void ChoosingAnExchangeListsItsMarketTypes()
    {
        string ben = NewClient();
        var web = Open(ben, "5");
        // The target market list has no Normal choice until an exchange is chosen.
        Assert.DoesNotContain("Normal", Select(web, "ddlmktto"));
        // Posting with ddlexchange as the target fires the drop-down's change handler, which fills
        // the target market types.
        web.Post(new() { ["ddlexchange"] = "IN001002" }, target: "ddlexchange");
        Assert.Contains("value=\"01\">Normal<", Select(web, "ddlmktto"));
        Assert.Contains("value=\"03\">Trade for Trade<", Select(web, "ddlmktto"));
    }
}
