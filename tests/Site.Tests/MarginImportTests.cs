/*
 * Imports margin CSV files on the MCX and ICEX margin pages and checks the rows stored in the
 * matching trans table, the alerts shown and that the import folders end as they began. Import
 * signs in, fetches the page and posts the rows under the page's file field. Files is public
 * because the closing-rates tests use it for the same check.
 */
using System.Text;
using Xunit;

public class MarginImportTests
{
    /// <summary>
    /// Climbs five folders up from the test output to the site's src/ImportFiles folder.
    /// </summary>
    static readonly string Saved = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../src/ImportFiles/"));

    // The uploads the import pages keep: the saved file and its copy for the database.
    public static string[] Files() => Directory.GetFiles(Saved).Concat(Directory.GetFiles("/tmp/crm/csvsql")).ToArray();

    // Posts a margin file of the given rows (Date,Symbol,ExpiryDate,InitialMargin,AdditionalMargin) on the page.
    static Web Import(string segment, string page, string field, string name, params string[] rows)
    {
        var web = Web.SignIn(segment);
        web.Get(page);
        var csv = "Date,Symbol,ExpiryDate,InitialMargin,AdditionalMargin\n" + string.Join("\n", rows) + "\n";
        web.Post(new(), "BtnSave", files: new() { [field] = (name, Encoding.ASCII.GetBytes(csv)) });
        return web;
    }

    [Theory]
    [InlineData("MCX-COMM", "management/mis/MCXMargin.aspx", "MCXMarginSelectFile", "mcxmargin")]
    [InlineData("ICEX-COMM", "management/mis/icexmargin.aspx", "ICEXMarginSelectFile", "icexmargin")]
    public void ImportsTheMarginFile(string segment, string page, string field, string table)
    {
        string sym = "M" + Guid.NewGuid().ToString("N")[..8], name = sym + ".csv";
        var files = Files();
        // The second row has an empty additional margin and is still stored, giving two rows for
        // the symbol prefix. The table parameter forms both the table name and its column prefix.
        var web = Import(segment, page, field, name, $"2026-05-04,{sym},2026-06-30,6.5,1.25", $"2026-05-04,{sym}B,2026-07-31,7,");
        Assert.Contains("alert('Import Successfully!')", web.Html);
        Assert.Equal(2L, Db.Scalar($"select count(*) from trans_{table} where {table}_symbol like '{sym}%' and {table}_companyid = 'COR0000001' and {table}_createuser = 1"));
        Assert.Equal(6.5m, Db.Scalar($"select {table}_initialmargin from trans_{table} where {table}_symbol = '{sym}'"));
        Assert.Equal(files, Files());
        // The same file name is reused, and a failed import must still leave the folders
        // unchanged.
        web = Import(segment, page, field, name, $"31/05/2026,{sym}C,,5,1"); // a date written day first
        Assert.Contains("alert('Error importing: ", web.Html);
        Assert.DoesNotContain("Import Successfully", web.Html);
        Assert.Equal(files, Files());
    }

    [Fact]
    public void ReimportOfADateReplacesItsRows()
    {
        // A random day from 2001 up to about 9000 days later keeps runs from sharing a date.
        // substr from position 10 drops the nine-character symbol, leaving only each row's suffix
        // letter (empty, B or C).
        string sym = "R" + Guid.NewGuid().ToString("N")[..8], day = new DateTime(2001, 1, 1).AddDays(Random.Shared.Next(9000)).ToString("yyyy-MM-dd");
        Import("MCX-COMM", "management/mis/MCXMargin.aspx", "MCXMarginSelectFile", sym + ".csv", $"{day},{sym},,5,1", $"{day},{sym}B,,5,1");
        Import("MCX-COMM", "management/mis/MCXMargin.aspx", "MCXMarginSelectFile", sym + ".csv", $"{day},{sym}C,,9,1");
        // Only C is left, so the second import of that day replaced both earlier rows.
        Assert.Equal("C", Db.Scalar($"select string_agg(substr(mcxmargin_symbol, 10), ',') from trans_mcxmargin where mcxmargin_date = '{day}' and mcxmargin_symbol like '{sym}%'"));
    }

    [Fact]
    public void NoFileIsRefused()
    {
        var web = Web.SignIn("MCX-COMM");
        web.Get("management/mis/MCXMargin.aspx");
        // A post with no file is refused first. An upload named margin.xlsx is then refused as not
        // being a CSV file.
        web.Post(new(), "BtnSave");
        Assert.Contains("alert('Selected File Cannot Be Blank!')", web.Html);
        web.Post(new(), "BtnSave", files: new() { ["MCXMarginSelectFile"] = ("margin.xlsx", new byte[] { 80, 75, 3, 4 }) });
        Assert.Contains("alert('Selected File Must Be A CSV File!')", web.Html);
    }
}
