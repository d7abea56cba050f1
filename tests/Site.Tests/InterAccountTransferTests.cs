/*
 * Tests the inter-account transfer page, where lines that move an amount from one main account to
 * another build up in files until a save posts them as a journal voucher. Account seeds an
 * account, with an opening voucher when asked, and returns the id~code~type value that the search
 * boxes submit. Open signs in, loads the page and discards lines left in the day's files. Add
 * always requests the from account's balance before adding a line. File locates the line files so
 * tests can check what the page keeps between callbacks, and Rows counts the lines shown in
 * DetailsGrid.
 */
using System.Text.RegularExpressions;
using Xunit;

public class InterAccountTransferTests
{
    const string Page = "POS/management/InterAccountTransfer/OtherAccount.aspx";

    // The page's line files (user 1, segment 1, today): the voucher lines and the grid's lines.
    static string File(string suffix = "")
    {
        // Walks up from the test output until a folder holding src/POS is found. The file name
        // carries today's date as ddMMyyyy and an optional suffix such as Validate.
        string root = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(root, "src/POS"))) root = Path.GetDirectoryName(root);
        return Path.Combine(root, $"src/POS/management/Documents/YG_1_1_{DateTime.Today:ddMMyyyy}{suffix}");
    }

    // A new main account of the sub-ledger type with an opening (debit positive) on 1 April; its search-box value.
    static (string hidden, string code) Account(string type, decimal opening, string sub = null)
    {
        string code = "T" + Guid.NewGuid().ToString("N")[..9];
        // The nine-hex-digit code keeps accounts unique. The returned reference id is the part of
        // the hidden value that Balance sends.
        string id = Db.Scalar($"insert into master_mainaccount (mainaccount_accountcode, mainaccount_name, mainaccount_subledgertype) values ('{code}', 'Acc {code}', '{type}') returning mainaccount_referenceid").ToString();
        // A positive opening goes into the debit column and a negative one into credit: 1234.5
        // gives Dr 1234.5, Cr 0, and -99.125 gives Dr 0, Cr 99.125. A zero opening writes no
        // voucher.
        if (opening != 0)
            Db.Exec($"with v as (insert into trans_journalvoucher (journalvoucher_companyid, journalvoucher_exchangesegmentid, journalvoucher_transactiondate) values ('COR0000001', '1', '2026-04-01') returning journalvoucher_id)"
                + $" insert into trans_journalvoucherdetail (journalvoucherdetail_journalvoucherid, journalvoucherdetail_mainaccountcode, journalvoucherdetail_subaccountcode, journalvoucherdetail_amountdr, journalvoucherdetail_amountcr)"
                + $" select journalvoucher_id, '{code}', {(sub == null ? "null" : "'" + sub + "'")}, {Math.Max(opening, 0)}, {Math.Max(-opening, 0)} from v");
        // The hidden value takes the form id~code~type; Balance splits off only the id.
        return ($"{id}~{code}~{type}", code);
    }

    static Web Open()
    {
        var web = Web.SignIn();
        web.Get(Page);
        // Discarding first leaves every test with an empty grid, even when an earlier test wrote
        // lines to the same day's files.
        web.Post(new(), target: "DetailsGrid", argument: "CB|DiscardOnRefresh");
        return web;
    }

    static string Balance(Web web, string panel, string hidden, string sub = "")
    {
        // Calls the panel with AcBalance~id~sub. The T? in the pattern reads either cpAcBalance or
        // cpAcBalanceT, whose value is amount~colour.
        web.Post(new(), target: panel, argument: $"AcBalance~{hidden.Split('~')[0]}~{sub}");
        return Regex.Match(web.Html, "s\\[\"cpAcBalanceT?\"\\]=\"([^\"]*)\"").Groups[1].Value;
    }

    // Shows the from account's balance (which sets debit or credit), then adds a transfer of the amount to the other account.
    static void Add(Web web, string from, string to, string amount, string toSub = "", string narration = "")
    {
        Balance(web, "CbpAcBalance", from);
        // The sub-account box shows the fourth tilde part of toSub, so a value of the form
        // sub~code~0~Client sub shows 'Client sub'.
        web.Post(new() { ["txtMainAccount"] = "From " + from, ["txtMainAccount_hidden"] = from, ["txtMainTAccount"] = "To " + to, ["txtMainTAccount_hidden"] = to,
            ["txtSubTAccount_hidden"] = toSub, ["txtSubTAccount"] = toSub == "" ? "" : toSub.Split('~')[3], ["txtTAmount"] = amount, ["txtNarration"] = narration, ["txtBillNo"] = "B1" },
            target: "DetailsGrid", argument: "CB|Add~1");
    }

    /// <summary>
    /// Only the DetailsGrid table is searched, and each line's first cell starts with the 'From '
    /// that Add writes, so other text cannot raise the count.
    /// </summary>
    static int Rows(Web web) => Regex.Matches(Regex.Match(web.Html, "<table border=\"1\" id=\"DetailsGrid\">.*?</table>", RegexOptions.Singleline).Value, "<td>From ").Count;

    [Fact]
    public void BalanceShowsColouredAndZeroIsRefused()
    {
        var web = Open();
        // A debit balance shows as positive with thousands separators and Blue. A credit balance
        // shows as negative and Red, here with four decimals (-99.1250).
        Assert.Equal("1,234.50~Blue", Balance(web, "CbpAcBalance", Account("None", 1234.5m).hidden));
        Assert.Equal("-99.1250~Red", Balance(web, "CbpAcBalanceT", Account("None", -99.125m).hidden));
        var zero = Account("None", 0).hidden;
        // Neither account has an opening, so the from balance is zero and the transfer of 10 is
        // refused without adding a line.
        Add(web, zero, Account("None", 0).hidden, "10");
        Assert.Contains("s[\"cpEntryNotAllow\"]=\"Can Not Transfer 0 balance\"", web.Html);
        Assert.Equal(0, Rows(web));
        // Opening the page with an id turns narration off, and a client that has not signed in is
        // sent SignOff.
        Assert.Contains("Narration_Off()</script>", web.Get(Page + "?id=1")); // opened with an id
        Assert.Contains("SignOff();", new Web().Get(Page)); // signed out
    }

    [Fact]
    public void AddsTransfers()
    {
        var web = Open();
        var from = Account("None", 500).hidden;
        var to = Account("None", 0).hidden;
        Add(web, from, to, "100");
        Assert.Equal(1, Rows(web));
        // One transfer writes two voucher detail lines into the line file, and the second transfer
        // adds two more.
        Assert.Equal(2, Regex.Matches(System.IO.File.ReadAllText(File()), "<JournalVoucherDetail_MainAccountCode>").Count);
        Add(web, from, to, "50");
        Assert.Equal(2, Rows(web));
        string xml = System.IO.File.ReadAllText(File());
        Assert.Equal(4, Regex.Matches(xml, "<JournalVoucherDetail_MainAccountCode>").Count);
        Assert.Contains("<JournalVoucherDetail_AmountDr>50</JournalVoucherDetail_AmountDr>", xml);
    }

    [Fact]
    public void DeletesALine()
    {
        var web = Open();
        var from = Account("None", 500).hidden;
        Add(web, from, Account("None", 0).hidden, "100");
        Add(web, from, Account("None", 0).hidden, "70");
        // DEL|1 removes the transfer of 100 and its entries in both line files. DEL|3 removes the
        // remaining line, after which both files are gone.
        web.Post(new(), target: "DetailsGrid", argument: "DEL|1");
        Assert.Equal(1, Rows(web));
        Assert.DoesNotContain(">100<", web.Html);
        Assert.DoesNotContain("<RefId>1</RefId>", System.IO.File.ReadAllText(File()));
        Assert.DoesNotContain("<CashReportID>1</CashReportID>", System.IO.File.ReadAllText(File("Validate")));
        web.Post(new(), target: "DetailsGrid", argument: "DEL|3");
        Assert.Equal(0, Rows(web));
        Assert.False(System.IO.File.Exists(File()) || System.IO.File.Exists(File("Validate")));
    }

    [Fact]
    public void DiscardsTheLines()
    {
        var web = Open();
        Add(web, Account("None", 500).hidden, Account("None", 0).hidden, "100");
        // Discard empties the grid and deletes both line files.
        web.Post(new(), target: "DetailsGrid", argument: "CB|Discard");
        Assert.Contains("s[\"cpSuccessDiscard\"]=\"SuccessDiscard\"", web.Html);
        Assert.Equal(0, Rows(web));
        Assert.False(System.IO.File.Exists(File()) || System.IO.File.Exists(File("Validate")));
    }

    [Fact]
    public void SavesTheVoucher()
    {
        var web = Open();
        var (from, fromCode) = Account("None", 800);
        var (to, toCode) = Account("Customers", 0);
        // toSub has the form sub~code~0~display name, as the sub-account box submits it. The saved
        // line carries the sub-ledger type Customers.
        string sub = "S" + toCode, toSub = $"{sub}~{toCode}~0~Client {sub}";
        Add(web, from, to, "300", toSub, "Moved " + toCode);
        // Saving stores one voucher with prefix YG and bill number B1 holding two detail lines,
        // then empties the grid and removes the line files.
        web.Post(new(), target: "DetailsGrid", argument: "CB|Save");
        Assert.Contains("s[\"cpSaveSuccessOrFail\"]=\"Success\"", web.Html);
        Assert.Equal(0, Rows(web));
        Assert.False(System.IO.File.Exists(File()) || System.IO.File.Exists(File("Validate")));
        string v = $"(select journalvoucher_id from trans_journalvoucher where journalvoucher_narration = 'Moved {toCode}' and journalvoucher_prefix = 'YG' and journalvoucher_billnumber = 'B1')";
        Assert.Equal(2L, Db.Scalar($"select count(*) from trans_journalvoucherdetail where journalvoucherdetail_journalvoucherid = {v}"));
        Assert.Equal("Customers", Db.Scalar($"select journalvoucherdetail_subledgertype from trans_journalvoucherdetail where journalvoucherdetail_subaccountcode = '{sub}'"));
        // The from account's debit of 800 rises by the 300 to 1,100.00. The to account's
        // sub-account shows a credit of 300.
        Assert.Equal("1,100.00~Blue", Balance(web, "CbpAcBalance", from));
        Assert.Equal("-300.00~Red", Balance(web, "CbpAcBalanceT", to, sub));
    }

    [Fact]
    public void ExportsTheLines()
    {
        var web = Open();
        var from = Account("None", 500).hidden;
        Add(web, from, Account("None", 0).hidden, "100");
        string html = web.Html;
        web.Post(new() { ["cmbExport"] = "1" });
        // Export 1 answers with the xlsx media type. Html is then set back to the grid page before
        // export 2, whose CSV holds the From cell followed by an empty column.
        Assert.Equal("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", web.Response.Content.Headers.ContentType.MediaType);
        web.Html = html;
        web.Post(new() { ["cmbExport"] = "2" });
        Assert.Contains($"From {from},,To ", web.Html);
    }

    [Fact]
    public void HidesDeleteBeforeTheLockDate()
    {
        string lck = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");
        // A JV lock dated tomorrow puts today's lines before the lock date, so the grid shows them
        // without Delete. The finally block removes the lock row even when an assertion fails.
        Db.Exec($"insert into tbl_master_lock values ('COR0000001', 1, 'JV', '{lck}')");
        try
        {
            var web = Open();
            Add(web, Account("None", 500).hidden, Account("None", 0).hidden, "100");
            Assert.Equal(1, Rows(web));
            Assert.DoesNotContain(">Delete<", web.Html);
        }
        finally { Db.Exec($"delete from tbl_master_lock where lck_type = 'JV' and lck_date = '{lck}'"); }
    }
}
