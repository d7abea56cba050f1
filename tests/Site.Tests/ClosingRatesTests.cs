/*
 * Exercises the closing-rates import page by posting a CSV upload from a signed-in Web client,
 * then checks the stored rate, the alert text, the grid of unknown products and the debug log.
 * Import seeds one product row for the known name in exchange segment 5, so only that CSV row can
 * match; the other row names a product that does not exist. The test snapshots the import folders
 * with MarginImportTests.Files before importing, so it can assert that no upload is left behind.
 */
using System.Text;
using Xunit;

public class ClosingRatesTests
{
    const string Page = "PelraRia_ProjectManagement/_IncludeFor_Page_IACXM2MNSEFO__imp/frm_IACXClosingRates.aspx";

    /// <summary>
    /// The page is fetched first so that the post that follows is made from its form. The first CSV
    /// row has the known name and an empty expiry; the second has the unknown name and an expiry.
    /// </summary>
    static Web Import(string known, string unknown, string name, string date = "2026-05-04")
    {
        Db.Exec($"insert into master_products (products_name, products_shortname, products_exchangesegmentid) values ('{known}', '{known}', 5)");
        var web = Web.SignIn("BSE-FO");
        web.Get(Page);
        var csv = $"Date,Symbol,ExpiryDate,ClosingRate\n{date},{known},,1234.5\n{date},{unknown},2026-06-25,99\n";
        web.Post(new(), "BtnSave", files: new() { ["OFDSelectFile"] = (name, Encoding.ASCII.GetBytes(csv)) });
        return web;
    }

    [Fact]
    public void StoresRatesAndListsUnknownProducts()
    {
        // Eight random hex digits after a one-letter prefix keep the names unique across runs, so
        // the rate lookup below matches only this test's row.
        string known = "K" + Guid.NewGuid().ToString("N")[..8], unknown = "U" + Guid.NewGuid().ToString("N")[..8];
        var files = MarginImportTests.Files();
        var web = Import(known, unknown, known + ".csv");
        Assert.Equal(1234.5m, Db.Scalar($"select closingrates_rate from trans_closingrates join master_products on products_id = closingrates_productid where products_shortname = '{known}' and closingrates_date = '2026-05-04'"));
        Assert.Contains("alert('Closing Rates Imported: 1 Rate(s) Stored, 1 Product(s) Not Found.')", web.Html);
        Assert.Contains($"<td>{unknown}</td>", web.Html);
        Assert.Contains("HideShowGrid('1')", web.Html);
        // A fresh known name with a day-first date makes the page report an import error.
        // Comparing Files with the snapshot shows that neither the good import nor the failed one
        // left an upload behind.
        web = Import(known + "F", unknown, known + ".csv", "31/05/2026"); // a date written day first
        Assert.Contains("alert('Error importing: ", web.Html);
        Assert.Equal(files, MarginImportTests.Files());
    }

    [Fact]
    public void DebugStateWritesTheCall()
    {
        string known = "D" + Guid.NewGuid().ToString("N")[..8], dir = "/tmp/crm/ExportFiles/ServerDebugging";
        var written = Directory.GetFiles(dir);
        // A GS_DEBUGSTATE row of value 1 makes the page write the call it runs into the debugging
        // folder. The finally block removes the row even if the import throws.
        var id = Db.Scalar("insert into config_globalsettings (globalsettings_name, globalsettings_value, globalsettings_segmentid) values ('GS_DEBUGSTATE', '1', '2') returning globalsettings_id");
        try { Import(known, known + "X", known + ".csv"); }
        finally { Db.Exec("delete from config_globalsettings where globalsettings_id = " + id); }
        // Only files that appeared after the first listing are searched. The pattern requires a
        // 32-hex-digit file name, so a file written under the uploaded name would not match.
        var file = Directory.GetFiles(dir).Except(written).FirstOrDefault(f => System.Text.RegularExpressions.Regex.IsMatch(File.ReadAllText(f),
            "^exec Import_IACXClosingRates @Module='IACXClosingRates', @FilePath='/tmp/crm/csvsql/[0-9a-f]{32}\\.csv'")); // the name the page gave the upload
        Assert.NotNull(file);
        File.Delete(file);
    }
}
