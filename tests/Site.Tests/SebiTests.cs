/*
 * Imports SEBI order workbooks through the report page's progress callback and checks which banned
 * entities are stored and which clients are listed as banned. Workbook builds a seven-column sheet
 * whose date cell can take any value. Import posts the file and then the finishing callback, and
 * Stored counts the rows kept for a PAN. ClientPan belongs to a seeded client, so importing it
 * makes that client show up in the list.
 */
using ClosedXML.Excel;
using Xunit;

public class SebiTests
{
    const string ClientPan = "AAAPM1234Q"; // seeded client Ravi K Mehta [RKM001]

    /// <summary>
    /// "T", eight hex characters and "Z" make a ten-character PAN that no seeded client has.
    /// </summary>
    static string NewPan() => "T" + Guid.NewGuid().ToString("N")[..8].ToUpper() + "Z";

    // A SEBI workbook: a header row, then per entity its order date, particulars, name, PAN, period, circular (linked) and its date.
    static byte[] Workbook(params (XLCellValue date, string name, string pan)[] rows)
    {
        using var book = new XLWorkbook();
        var s = book.AddWorksheet("Sheet1");
        string[] head = { "Date of Order", "Order Particulars", "Entity/Individual Name", "PAN", "Period", "NSE Circular No.", "Date of NSE Circular" };
        for (int c = 0; c < head.Length; c++) s.Cell(1, c + 1).Value = head[c];
        // Data starts on sheet row 2, under the header. Each row's circular number and link end in
        // the row index.
        for (int r = 0; r < rows.Length; r++)
        {
            var row = s.Row(r + 2);
            row.Cell(1).Value = rows[r].date;
            row.Cell(2).Value = "Order in the matter of Demo Ltd.";
            row.Cell(3).Value = rows[r].name;
            row.Cell(4).Value = rows[r].pan;
            row.Cell(5).Value = "3 years";
            row.Cell(6).Value = "NSE/INVG/" + r;
            row.Cell(6).SetHyperlink(new XLHyperlink("https://www.nseindia.com/c" + r + ".pdf"));
            row.Cell(7).Value = new DateTime(2026, 3, 20);
        }
        using var ms = new MemoryStream();
        book.SaveAs(ms);
        return ms.ToArray();
    }

    // As the page's script does: the panel's "start" with the progress task and the file, then, the bar at its end, "done".
    static Web Import(byte[] xlsx)
    {
        var web = Web.SignIn("NSE-CM");
        web.Get("Reports/management/frmSebi.aspx");
        web.Post(new() { ["CallbackPanel1"] = "start" }, target: "ProgressBar1", files: new() { ["flpImport"] = ("sebi.xlsx", xlsx) });
        Assert.Contains("Processing......", web.Html);
        // The back-reference makes data-max equal data-value, so the bar must be full when the
        // text reads "Updated Completed".
        Assert.Matches("data-value=\"(\\d+)\" data-max=\"\\1\" data-text=\"Updated Completed", web.Html);
        Assert.Contains("OnProgress(eo_GetObject('ProgressBar1'))", web.Html);
        web.Post(new() { ["CallbackPanel1"] = "done" });
        return web;
    }

    static long Stored(string pan) => (long)Db.Scalar($"select count(*) from master_bannedentity where bannedentity_pan = '{pan}'");

    [Fact]
    public void ImportStoresTheEntitiesAndListsTheBannedClient()
    {
        // Removing the PAN first makes the count of 1 below prove the import stored it exactly
        // once.
        Db.Exec($"delete from master_bannedentity where bannedentity_pan = '{ClientPan}'");
        string other = NewPan();
        var web = Import(Workbook((new DateTime(2026, 3, 15), "Ravi K Mehta", ClientPan), (new DateTime(2026, 3, 16), "Other Trading Co.", other),
            (new DateTime(2026, 3, 17), "No PAN Ltd", null)));
        Assert.Contains("Process Completed!", web.Html);
        Assert.Equal(1L, Stored(ClientPan));
        Assert.Equal(1L, Stored(other)); // not given to the row without a PAN
        // The client is shown as name[code], then the code, then the order date written as "15 Mar
        // 2026", then the period.
        Assert.Contains("<td>Ravi K Mehta[RKM001]</td><td>RKM001</td><td>15 Mar 2026</td><td>3 years</td>", web.Html);
        Assert.Contains("height();", web.Html);
    }

    [Fact]
    public void ImportingTheSameOrderAgainReplacesTheEntity()
    {
        string pan = NewPan();
        Import(Workbook((new DateTime(2025, 1, 2), "First Name", pan)));
        Import(Workbook((new DateTime(2025, 1, 2), "Second Name", pan)));
        // The second import keeps the order date and PAN. string_agg would give both names if the
        // first row were kept, so "Second Name" alone shows it was replaced.
        Assert.Equal("Second Name", Db.Scalar($"select string_agg(bannedentity_name, ',') from master_bannedentity where bannedentity_pan = '{pan}'"));
    }

    [Fact]
    public void WithNoClientBannedTheListSaysNoRecord()
    {
        // Removes every banned entity whose PAN matches a client registration number, so no client
        // is left banned.
        Db.Exec("delete from master_bannedentity where bannedentity_pan in (select crg_number from tbl_master_contactregistration)");
        string pan = NewPan();
        var web = Import(Workbook((new DateTime(2026, 4, 1), "Unknown Entity", pan)));
        Assert.Contains("Process Completed!", web.Html);
        Assert.Contains("No Record Found....", web.Html);
        Assert.Equal(1L, Stored(pan));
    }

    [Fact]
    public void RowsTheProcedureCannotStoreEndNotCompleted()
    {
        string pan = NewPan();
        // Text in the date cell makes the row fail, and nothing is stored for its PAN.
        var web = Import(Workbook(("not a date", "Bad Row Ltd", pan)));
        Assert.Contains("Process Not Completed!", web.Html);
        Assert.Equal(0L, Stored(pan));
    }
}
