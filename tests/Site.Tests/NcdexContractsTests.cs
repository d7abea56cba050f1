/*
 * Imports an NCDEX contract CSV through the import page and checks that only rows not already in
 * master_products are added. The existing contract is seeded first with the same short name,
 * expiry date and segment 9. The CSV repeats that row and adds one whose quoted name contains a
 * comma. A second file, with a day-first date, must be refused. MarginImportTests.Files() is read
 * before either upload and compared after both, so the test expects its result to be the same.
 */
using System.Text;
using Xunit;

public class NcdexContractsTests
{
    [Fact]
    public void ImportsNewContractsOnly()
    {
        string sym = "N" + Guid.NewGuid().ToString("N")[..8];
        Db.Exec($"insert into master_products (products_name, products_shortname, products_expirydate, products_exchangesegmentid) values ('Old', '{sym}', '2026-06-19', 9)");
        var files = MarginImportTests.Files();
        var web = Web.SignIn("NCDEX-COMM");
        web.Get("TrainingGround/Managementmodule/management/frmImportContractsNCDEX.aspx");
        var csv = $"Symbol,Name,ExpiryDate\n{sym},Old,2026-06-19\n{sym},\"Chana, Delhi\",2026-07-20\n";
        web.Post(new(), "BtnSave", files: new() { ["NCDEXSelectFile"] = (sym + ".csv", Encoding.ASCII.GetBytes(csv)) });
        Assert.Contains("alert('Import Successfully')", web.Html);
        // The repeated row must not be inserted a second time.
        Assert.Equal(1L, Db.Scalar($"select count(*) from master_products where products_shortname = '{sym}' and products_expirydate = '2026-06-19'"));
        // The new row keeps the comma inside its quoted name, takes segment 9 and records user 1
        // as its creator.
        Assert.Equal("Chana, Delhi|9|1", Db.Scalar($"select products_name || '|' || products_exchangesegmentid || '|' || products_createuser from master_products where products_shortname = '{sym}' and products_expirydate = '2026-07-20'"));
        web.Post(new(), "BtnSave", files: new() { ["NCDEXSelectFile"] = (sym + ".csv", Encoding.ASCII.GetBytes($"Symbol,Name,ExpiryDate\n{sym}X,New,20/07/2026\n")) });
        Assert.Contains("alert('Error importing: ", web.Html); // a date written day first
        Assert.Equal(files, MarginImportTests.Files());
    }
}
