/*
 * Tests the commodity product master page, which lists, adds, edits and exports products through a
 * callback panel and a grid. Insert seeds rows directly with a type and subtype, and Product reads
 * one row back as name,short name,subtype. Cp builds the client-property assignment that a
 * callback response carries. Panel arguments are tilde-separated: Add_Save~type~subtype,
 * Save~type~subtype and Edit~id. Open signs in to a segment and fetches the page before any
 * callback is posted.
 */
using ClosedXML.Excel;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

public class CommodityProductsTests
{
    const string Page = "management/Master/frmProductCommodity_iframe.aspx", Panel = "ASPxCallbackPanel1";

    static string NewShort() => "T" + Guid.NewGuid().ToString("N")[..8].ToUpper();

    static int Insert(string name, string shortName, int type = 10, int subType = 1) => Convert.ToInt32(Db.Scalar("insert into master_products (products_name, "
        + $"products_shortname, products_producttypeid, products_productsubtypeid) values ('{name}', '{shortName}', {type}, {subType}) returning products_id"));

    static object Product(int id) => Db.Scalar($"select products_name || ',' || products_shortname || ',' || products_productsubtypeid from master_products where products_id = {id}");

    /// <summary>
    /// For example, Cp("cpIsInsert", "Successfully Saved") gives s["cpIsInsert"]="Successfully
    /// Saved".
    /// </summary>
    static string Cp(string name, string value) => $"s[\"{name}\"]=\"{value}\"";

    static Web Open(string segment = "MCX-COMM")
    {
        var web = Web.SignIn(segment);
        web.Get(Page);
        return web;
    }

    [Fact]
    public void ListsTheSegmentsCommodityProductsNewestFirst()
    {
        string older = NewShort(), newer = NewShort(), equity = NewShort();
        Insert("Older", older);
        Insert("Newer", newer, subType: 0);
        // The type-1 row must not appear at all, while both type-10 rows are listed whatever their
        // subtype, 0 or 1.
        Insert("Equity", equity, type: 1, subType: 0);
        var web = Open();
        // Singleline lets .* span rows, so the pattern matches only when Newer comes before Older.
        var list = new Regex($"<td>Newer</td><td>{newer}</td>.*<td>Older</td><td>{older}</td>", RegexOptions.Singleline);
        Assert.Matches(list, web.Html);
        Assert.DoesNotContain(equity, web.Html);
        // A grid callback with CB|All must give the same list in the same order.
        web.Post(new(), target: "gridCommodities", argument: "CB|All");
        Assert.Matches(list, web.Html);
    }

    [Fact]
    public void AddsAProductOnceEachShortNameTypeAndSubType()
    {
        string shortName = NewShort();
        var web = Open();
        web.Post(new() { ["txtProductName"] = "Zinc Mini", ["txtShortName"] = shortName }, target: Panel, argument: "Add_Save~10~2");
        Assert.Contains(Cp("cpIsInsert", "Successfully Saved"), web.Html);
        Assert.Equal("2,1", Db.Scalar($"select products_productsubtypeid || ',' || products_createuser from master_products where products_shortname = '{shortName}'"));
        // Posting no fields resubmits the previous name and short name with type 10 and subtype 2,
        // which is refused. Changing only the subtype to 3 is accepted, leaving two rows with this
        // short name.
        web.Post(new(), target: Panel, argument: "Add_Save~10~2");
        Assert.Contains(Cp("cpIsInsert", "Product Already Exists"), web.Html);
        web.Post(new(), target: Panel, argument: "Add_Save~10~3");
        Assert.Contains(Cp("cpIsInsert", "Successfully Saved"), web.Html);
        Assert.Equal(2L, Db.Scalar($"select count(*) from master_products where products_shortname = '{shortName}'"));
        // A name made only of a space counts as empty.
        web.Post(new() { ["txtProductName"] = " " }, target: Panel, argument: "Add_Save~10~2");
        Assert.Contains(Cp("cpIsInsert", "Please Enter Product Name!!!"), web.Html);
    }

    [Fact]
    public void EditsAProductButNotOntoAnothersShortName()
    {
        string mine = NewShort(), other = NewShort();
        int id = Insert("Nickel", mine);
        Insert("Lead", other);
        var web = Open();
        // Edit~id fills the form from the row, including its id in hdnID and its subtype 1 in
        // ddlSubType.
        web.Post(new(), target: Panel, argument: "Edit~" + id);
        var form = Web.Fields(web.Html);
        Assert.Equal(("Nickel", mine, id.ToString(), "1"), (form["txtProductName"], form["txtShortName"], form["hdnID"], form["ddlSubType"]));
        // Saving with subtype null stores subtype 0, as Product then shows.
        web.Post(new() { ["txtProductName"] = "Nickel Mini" }, target: Panel, argument: "Save~10~null");
        Assert.Contains(Cp("cpIsExists", "Successfully Changed And Saved."), web.Html);
        Assert.Equal($"Nickel Mini,{mine},0", Product(id));
        // Moving onto another product's short name is refused, and the row keeps its earlier
        // values.
        web.Post(new() { ["txtShortName"] = other }, target: Panel, argument: "Save~10~1");
        Assert.Contains(Cp("cpIsExists", "Product Already Exists.Uable To Save Changes.Please Try Again."), web.Html);
        Assert.Equal($"Nickel Mini,{mine},0", Product(id));
    }

    [Fact]
    public void SubTypesFollowTheChosenType()
    {
        var web = Open("ACCOUNTS");
        // Type 8 hides the subtype list (flag H) and leaves it empty. Type 10 shows the list (flag
        // S) and fills it with options including Bullion and Base Metals.
        web.Post(new() { ["ddlType"] = "8" }, target: Panel, argument: "FillddlProductSubType");
        Assert.Contains(Cp("cpHideShowProductSubType", "H"), web.Html);
        Assert.Matches("<select name=\"ddlSubType\" id=\"ddlSubType\">\\s*</select>", web.Html);
        web.Post(new() { ["ddlType"] = "10" }, target: Panel, argument: "FillddlProductSubType");
        Assert.Contains(Cp("cpHideShowProductSubType", "S"), web.Html);
        Assert.Contains(">Bullion</option><option value=\"2\">Base Metals<", web.Html);
    }

    [Fact]
    public void ExportsTheGridAsPdfXlsRtfAndCsv()
    {
        string shortName = NewShort();
        Insert("Aluminium", shortName, subType: 2);
        var web = Open();
        // Each export reloads the page and then posts the cmbExport value. The file name's
        // extension is checked for each kind: 1 pdf, 2 xlsx, 3 rtf, 4 csv.
        byte[] Export(string kind, string ext)
        {
            web.Get(Page);
            web.Post(new() { ["cmbExport"] = kind }, target: "cmbExport");
            Assert.EndsWith("." + ext, web.Response.Content.Headers.ContentDisposition.FileName);
            return web.Bytes;
        }
        // The page texts are joined without separators, so the name, short name and subtype name
        // must appear as one run.
        using (var pdf = UglyToad.PdfPig.PdfDocument.Open(Export("1", "pdf")))
            Assert.Contains("Aluminium" + shortName + "Base Metals", string.Concat(pdf.GetPages().Select(p => p.Text)));
        // Finds the cell holding the name and checks that the cell to its right holds the short
        // name.
        using (var book = new XLWorkbook(new MemoryStream(Export("2", "xlsx"))))
            Assert.Equal(shortName, book.Worksheet(1).CellsUsed().First(c => c.GetString() == "Aluminium").CellRight().GetString());
        string rtf = Encoding.ASCII.GetString(Export("3", "rtf"));
        Assert.StartsWith(@"{\rtf1", rtf);
        // Each RTF table cell is written as \pard\intbl text\cell and the row is closed by \row,
        // so the three columns must sit in this order in one row.
        Assert.Contains(@"\pard\intbl Aluminium\cell \pard\intbl " + shortName + @"\cell \pard\intbl Base Metals\cell \row", rtf);
        // Rows of the CSV export end with CRLF.
        Assert.Contains($"Aluminium,{shortName},Base Metals\r\n", Encoding.UTF8.GetString(Export("4", "csv")));
    }
}
