/*
 * Exports margin pledge instructions through the export page and checks the downloaded file, the
 * batch numbers stamped on the instructions and the rows kept for exported files. Each test first
 * asks NewDate for a transaction date that no earlier row uses, so the rows it adds with Add are
 * the only ones on that date. Open signs in to the "CDSL" sign-in for account 3 and to "NSDL"
 * otherwise. Fields fills the form the page posts back, and FileName works out the name the
 * download should carry. FileName reads the batch stamped by the export, so it can only be called
 * after an export has run.
 */
using Xunit;

public class MarginPledgeExportTests
{
    const string Page = "_Project/management/frm_ExportNsdlMarginPledge_Old.aspx";
    /// <summary>
    /// Both arrays are indexed by the page's kind number 1 to 6, so slot 0 is blank. Only kind 3 is
    /// tested on the CDSL account 3 and gives an XML file. All other kinds use NSDL account 1 and
    /// give a text file.
    /// </summary>
    static readonly string[] Types = { "", "Margin Pledge", "Margin Pledge", "Margin Pledge", "Margin Re-Pledge", "Margin Release", "Margin Release NSCCL" };
    static readonly string[] Codes = { "", "MPL", "MPL", "MPL", "MRP", "MRL", "MRN" };

    // A date no other instruction has, and `n` instructions of the type on it for the account (1 NSDL, 3 CDSL).
    static string NewDate() => (string)Db.Scalar("select (greatest(max(mp_transdate), date '2031-01-01') + 1)::text from trans_marginpledge");
    /// <summary>
    /// Row i gets the ISIN with i appended and quantity 10 + i, so n = 2 adds ISINs ending 0 and 1
    /// with quantities 10 and 11. The BO id depends only on whether acc is 3.
    /// </summary>
    static void Add(int acc, string type, string date, string slip, int n)
    {
        for (int i = 0; i < n; i++)
            Db.Exec($"insert into trans_marginpledge (mp_accountid, mp_type, mp_transdate, mp_execdate, mp_slipnumber, mp_settlement, mp_boid, mp_isin, mp_quantity) " +
                $"values ({acc}, '{type}', '{date}', '{date}', '{slip}', '2031001', '{(acc == 3 ? "1209990000001234" : "IN30099912345678")}', 'INE002A0101{i}', {10 + i})");
    }

    static Web Open(int acc)
    {
        var web = Web.SignIn(acc == 3 ? "CDSL" : "NSDL");
        web.Get(Page);
        return web;
    }

    static Dictionary<string, string> Fields(int acc, string date, string kind, string slip) => new()
    {
        ["txtAccName_hidden"] = acc == 3 ? "3~12099900~00000001~" : "1~IN300999~10000001~IN555501", ["hidAccId"] = acc.ToString(),
        ["hidType"] = acc == 3 ? "CDSL" : "NSDL", ["txtDate"] = date, ["txtExecDate"] = date, ["ddlTrans"] = kind, ["txtEDIS"] = slip
    };

    static string FileName(int acc, int kind, string date)
    {
        // Takes the largest batch stamped on the account's rows for the date. It must run after
        // the export has stamped them.
        var batch = Db.Scalar($"select max(mp_batchnumber) from trans_marginpledge where mp_accountid = {acc} and mp_transdate = '{date}'");
        // The batch is padded to five digits. Account 1, kind 5 and batch 42 give
        // "IN300999_10000001_MRL_00042.txt". Kind 3 on account 3 gives an ".xml" name with the
        // other prefix.
        return (acc == 3 ? "12099900_00000001_" : "IN300999_10000001_") + Codes[kind] + "_" + Convert.ToInt32(batch).ToString("00000") + (kind == 3 ? ".xml" : ".txt");
    }

    [Theory]
    [InlineData(1)] [InlineData(2)] [InlineData(3)] [InlineData(4)] [InlineData(5)] [InlineData(6)]
    public void ExportsTheKindsFileAndDownloadsIt(int kind)
    {
        int acc = kind == 3 ? 3 : 1;
        // Only kinds 1 to 3 get a slip, built from the date's digits: 2031-01-02 gives
        // "S20310102". Kinds 4 to 6 post an empty slip.
        string date = NewDate(), slip = kind <= 3 ? "S" + date.Replace("-", "") : "";
        Add(acc, Types[kind], date, slip, 2);
        var web = Open(acc);
        web.Post(Fields(acc, date, kind.ToString(), slip), "btnExport");
        // The export only leaves a Download() call in the page. The file itself comes from the
        // separate btnDownload post that follows.
        Assert.Contains("Download();", web.Html);
        string text = web.Post(new(), "btnDownload");
        Assert.Equal(FileName(acc, kind, date), web.Response.Content.Headers.ContentDisposition.FileName);
        var lines = text.Split('\n', StringSplitOptions.RemoveEmptyEntries);
        if (kind == 3)
        {
            // The XML file has one line per element. Characters 4 and 5 of each line are expected
            // to read 01 for the first line and 02 for each of the two instructions. The third
            // line must close the root element.
            Assert.Equal(new[] { "01", "02", "02" }, lines.Select(l => l.Substring(4, 2)));
            Assert.EndsWith("</Arf>", lines[2]);
        }
        else
            Assert.Equal(new[] { Codes[kind], Codes[kind] }, lines.Select(l => l.Substring(0, 3)));
        // The export must stamp a batch on every instruction of the date, leaving none null.
        Assert.Equal(0L, Db.Scalar($"select count(*) from trans_marginpledge where mp_transdate = '{date}' and mp_batchnumber is null"));
    }

    [Fact]
    public void RefusesAnAccountTypedButNotPickedAPoaExportWithoutSlipAndAnExportWithoutInstructions()
    {
        var web = Open(1);
        // Button1 looks up the picked account's instructions. The second post overwrites the
        // account name so it no longer matches the picked one.
        web.Post(Fields(1, NewDate(), "5", ""), "Button1");
        web.Post(web.Type("txtAccName", "Nobody"), "Button1"); // the picked account's name typed over
        Assert.Contains("alert('No Record Found!!!.');", web.Html);
        // Kind 1 without a slip is refused before any lookup.
        web.Post(Fields(1, NewDate(), "1", ""), "btnExport");
        Assert.Contains("Slip No Required!!!", web.Html);
        // Kind 5 needs no slip, but this fresh date has no instructions, so the export finds
        // nothing.
        web.Post(Fields(1, NewDate(), "5", ""), "btnExport");
        Assert.Contains("No Record Found!!!", web.Html);
    }

    [Fact]
    public void RecordsEachCdslExportOfThePageUnderItsOwnBatch()
    {
        // The two instructions share the date but have different slips ("…1" and "…2"), so each
        // export picks up exactly one of them.
        string date = NewDate(), slip = "C" + date.Replace("-", "");
        Add(3, "Margin Pledge", date, slip + "1", 1);
        Add(3, "Margin Pledge", date, slip + "2", 1);
        var web = Open(3);
        web.Post(Fields(3, date, "3", slip + "1"), "Button1");
        string next = Web.Fields(web.Html)["txtNextBatch"]; // the summary's next batch, which the page's SetBatch() posts with each export
        foreach (var n in new[] { "1", "2" })
        {
            var fields = Fields(3, date, "3", slip + n);
            // Both exports post the same next batch read once from the summary. The test expects
            // each file row to carry the batch that was actually stamped on its own instruction.
            fields["hidNewBatchNum"] = fields["hidBatchToGenerate"] = next;
            web.Post(fields, "btnExport");
            var batch = Db.Scalar($"select mp_batchnumber from trans_marginpledge where mp_slipnumber = '{slip + n}'");
            // The expected file name is built from the instruction's batch padded to five digits.
            // The file row must carry that same batch.
            Assert.Equal(batch, Db.Scalar($"select ef_batchnumber from trans_exportfiles_demat where ef_filename = '12099900_00000001_MPL_{batch:00000}.xml'"));
        }
    }

    [Fact]
    public void OffersTheEncryptedCdslFileAndRecordsIt()
    {
        string date = NewDate(), slip = "E" + date.Replace("-", "");
        Add(3, "Margin Pledge", date, slip, 1);
        // Turns on encrypted output for segment 12099900 only. The finally block turns it off
        // again.
        Db.Exec("update config_globalsettings set globalsettings_value = '1' where globalsettings_name = 'GS_CDSLENCRYPTION' and globalsettings_segmentid = '12099900'");
        const string key = "/tmp/crm/bin/cdslencrypt.key"; // the tool's key, handed over only after 4 s: a slow encryption
        // The key is a named pipe, so a reader opening it blocks until the writer task opens it
        // four seconds later. This keeps the export waiting on a slow encryption.
        System.Diagnostics.Process.Start("mkfifo", key).WaitForExit();
        var slow = Task.Run(() => { Thread.Sleep(4000); File.WriteAllText(key, "CDSL-DP-KEY"); });
        try
        {
            var web = Open(3);
            web.Post(Fields(3, date, "3", slip), "btnExport");
            Assert.Contains("Download();", web.Html);
            var bytes = web.Post(new(), "btnDownload");
            // The encrypted download keeps the plain file's name and adds ".enc.xml" to it.
            string name = FileName(3, 3, date) + ".enc.xml";
            Assert.Equal(name, web.Response.Content.Headers.ContentDisposition.FileName);
            // A tag from the plain XML must not appear in the encrypted bytes.
            Assert.DoesNotContain("<Tp>", bytes);
            // Exactly one file row must exist for the encrypted name, under the CDSL DP id and
            // with a positive batch.
            Assert.Equal(1L, Db.Scalar($"select count(*) from trans_exportfiles_demat where ef_filename = '{name}' and ef_dpid = '12099900' and ef_batchnumber > 0"));
        }
        finally
        {
            // Resets the setting for every segment, not only 12099900, even when an assertion
            // failed.
            Db.Exec("update config_globalsettings set globalsettings_value = '0' where globalsettings_name = 'GS_CDSLENCRYPTION'");
            // If the page never opened the pipe, the writer stays blocked in WriteAllText. The 10
            // s limit stops the test from hanging before it deletes the pipe.
            slow.Wait(10000);
            File.Delete(key);
        }
    }

    [Fact]
    public void ShowsTheBatchSummaryAndPrintsABatch()
    {
        string date = NewDate();
        Add(1, "Margin Release", date, "", 2);
        var web = Open(1);
        // The export stamps one batch on the first two releases. The third release, added
        // afterwards, stays without a batch.
        web.Post(Fields(1, date, "5", ""), "btnExport");
        Add(1, "Margin Release", date, "", 1);
        // The account prefix "IN300999_10000001_" and "MRL_" take 22 characters, so the next five
        // are the padded batch: "00042" becomes "42".
        string file = FileName(1, 5, date), batch = file.Substring(22, 5).TrimStart('0');
        web.Get(Page);
        // Reloading the page first gives a clean form before Button1 asks for the batch summary.
        web.Post(Fields(1, date, "5", ""), "Button1");
        // Three Print links are expected on the summary.
        Assert.Equal(3, System.Text.RegularExpressions.Regex.Matches(web.Html, ">Print<").Count);
        // The summary offers the exported batch + 1 as the next batch, so 42 gives 43.
        Assert.Contains($"value=\"{int.Parse(batch) + 1}\"", web.Html);
        // Summary row 0 is expected to be the instructions without a batch, which have no file to
        // print.
        web.Post(new(), target: "gridSummary", argument: "Select$0");
        Assert.Contains("There is no batch generated", web.Html);
        // Printing row 1 downloads the exported batch again, with one line for each of its two
        // instructions.
        string text = web.Post(new(), target: "gridSummary", argument: "Select$1");
        Assert.Equal(file, web.Response.Content.Headers.ContentDisposition.FileName);
        Assert.Equal(2, text.Split('\n', StringSplitOptions.RemoveEmptyEntries).Length);
    }
}
