/*
 * Drives the mutual fund product page through its ProductMF grid callbacks: listing, adding,
 * editing and deleting a fund, and checks the results in tbl_master_mutualfund. Funds get a random
 * eight-character suffix, so each test finds only its own rows. The last test changes the access
 * right of user 1 on this page's menu and restores it in a finally block.
 */
using Xunit;

public class MutualFundTests
{
    const string Page = "TrainingGround/Managementmodule/management/crmMutualFund.aspx";

    static string NewFund(string name) =>
        Db.Scalar($"insert into tbl_master_mutualfund (mf_name, mf_amc) values ('{name}', 'Test AMC') returning mf_id").ToString();

    static Web Open()
    {
        var web = Web.SignIn("NSE-CM");
        web.Get(Page);
        return web;
    }

    [Fact]
    public void ListsTheProducts()
    {
        string name = "List Fund " + Guid.NewGuid().ToString("N")[..8];
        NewFund(name);
        // The expected row has an empty cell between the fund name and the AMC.
        Assert.Contains("<td>" + name + "</td><td></td><td>Test AMC</td>", Open().Html);
    }

    [Fact]
    public void AddsAProduct()
    {
        string name = "New Fund " + Guid.NewGuid().ToString("N")[..8];
        var web = Open();
        // "NEW" opens an empty edit form. The "UPD" post then saves the form fields named under
        // ProductMF$ef$.
        web.Post(new(), target: "ProductMF", argument: "NEW");
        web.Post(new() { ["ProductMF$ef$txtName"] = name, ["ProductMF$ef$txtAmc"] = "Some AMC", ["ProductMF$ef$txtIsin"] = "INF123456789" },
            target: "ProductMF", argument: "UPD");
        Assert.Contains("<td>" + name + "</td>", web.Html);
        Assert.Equal("Some AMC|INF123456789", Db.Scalar($"select mf_amc||'|'||mf_isin from tbl_master_mutualfund where mf_name='{name}'"));
    }

    [Fact]
    public void EditsAProduct()
    {
        string name = "Edit Fund " + Guid.NewGuid().ToString("N")[..8], id = NewFund(name);
        var web = Open();
        web.Post(new(), target: "ProductMF", argument: "EDIT|" + id);
        Assert.Contains("value=\"" + name + "\"", web.Html);
        // Only the scheme type is posted. The name loaded by "EDIT" must survive, as the query
        // checks.
        web.Post(new() { ["ProductMF$ef$txtSchemeType"] = "Hybrid" }, target: "ProductMF", argument: "UPD");
        Assert.Equal(name + "|Hybrid", Db.Scalar($"select mf_name||'|'||mf_schemetype from tbl_master_mutualfund where mf_id={id}"));
    }

    [Fact]
    public void DeletesAProduct()
    {
        string id = NewFund("Gone Fund " + Guid.NewGuid().ToString("N")[..8]);
        var web = Open();
        web.Post(new(), target: "ProductMF", argument: "DEL|" + id);
        Assert.Equal(0L, Db.Scalar($"select count(*) from tbl_master_mutualfund where mf_id={id}"));
    }

    // "DelAdd" allows Delete but not Update; "Edit" the other way round.
    [Theory]
    [InlineData("DelAdd", true, false)]
    [InlineData("Edit", false, true)]
    public void AccessDecidesDeleteAndUpdate(string access, bool delete, bool update)
    {
        string id = NewFund("Access Fund " + Guid.NewGuid().ToString("N")[..8]);
        const string menu = "(select mnu_id from tbl_trans_menu where mnu_menulink like '%crmMutualFund.aspx')";
        // The menu is found by its link, and acc_access is set for user 1, the user the test signs
        // in as.
        Db.Exec($"update tbl_trans_access set acc_access='{access}' where acc_userid=1 and acc_menuid={menu}");
        try
        {
            var web = Open();
            // Looks for the grid's Delete link for this fund, with its quotes HTML-encoded.
            Assert.Equal(delete, web.Html.Contains("&quot;DEL|" + id + "&quot;)\">Delete</a>"));
            web.Post(new(), target: "ProductMF", argument: "EDIT|" + id);
            Assert.Equal(update, web.Html.Contains(">Update</a>"));
        }
        finally { Db.Exec($"update tbl_trans_access set acc_access='All' where acc_userid=1 and acc_menuid={menu}"); }
    }
}
