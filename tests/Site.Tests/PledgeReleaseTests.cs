/*
 * Tests the pledge release page: its opening state, listing pledged holdings for all clients, one
 * client or one group, and releasing part of a holding to another account. Pledged seeds a new
 * client with a new scrip and a pledge row of type 'P' in account 1. ShowClient picks that single
 * client through the page's radio choice and hidden field. The release tests read the grid row's
 * field prefix from the shown HTML and post that row's check box and quantity.
 */
using System.Text.RegularExpressions;
using Xunit;

public class PledgeReleaseTests
{
    /// <summary>
    /// The value of account 2 in the release-to list, in the same "~"-joined form the page uses for
    /// account 1.
    /// </summary>
    const string Acc2 = "2~IN300999~10000002~[MRGINP]~IN555501~61";

    /// <summary>
    /// Eight upper-case hex characters, which keep ids, ISINs and group types unique per test.
    /// </summary>
    static string U() => Guid.NewGuid().ToString("N")[..8].ToUpper();

    // A new client of branch 1 with `qty` of a new scrip pledged in margin pledge account 1; answers the client id.
    static string Pledged(decimal qty)
    {
        string c = "CT" + U();
        Db.Exec($"insert into tbl_master_contact (cnt_internalid, cnt_firstname, cnt_lastname, cnt_branchid, cnt_contacttype) values ('{c}', 'Test', '{c}', 1, 'CL')");
        var p = Db.Scalar($"insert into master_products (products_name, products_shortname, products_exchangesegmentid) values ('Scrip {c}', '{c}', 1) returning products_id");
        Db.Exec("insert into trans_pledgeholding (ph_companyid, ph_finyear, ph_accountid, ph_customerid, ph_productid, ph_isin, ph_segmentid, ph_reference, ph_clientdpid, ph_clientdp, ph_quantity, ph_type, ph_date)"
            + $" values ('COR0000001', '2026-2027', 1, '{c}', {p}, 'INE{U()}', 1, 'R{c}', 'IN300999', '10456781', {qty}, 'P', '2026-04-01')");
        return c;
    }

    static Web Open()
    {
        var web = Web.SignIn("NSDL");
        web.Get("POA/management/PledgeRelease.aspx");
        return web;
    }

    static string ShowClient(Web web, string client) =>
        web.Post(new() { ["Client"] = "rdbClientSelected", ["HiddenField_Client"] = "'" + client + "'" }, "btnshow");

    [Fact]
    public void OpensWithTodayAndTheAccounts()
    {
        var web = Open();
        // Today's date must be filled in, written day first with dashes.
        Assert.Matches("name=\"DtTransferDate\" value=\"" + DateTime.Today.ToString("dd-MM-yyyy") + "\"", web.Html);
        string from = Regex.Match(web.Html, "<select name=\"ddlReleaseFromAc\".*?</select>", RegexOptions.Singleline).Value;
        string to = Regex.Match(web.Html, "<select name=\"ddlReleaseToAc\".*?</select>", RegexOptions.Singleline).Value;
        Assert.Contains("selected=\"selected\" value=\"1~IN300999~10000001~[MRGINP]~IN555501~61\">Margin Pledge NSDL<", from);
        // The account picked in the release-from list must not appear in the release-to list.
        // Account 2 must appear there exactly once.
        Assert.DoesNotContain("value=\"1~", to);
        Assert.Single(Regex.Matches(to, Regex.Escape(Acc2)));
        Assert.Contains("SignOff();", new Web().Get("POA/management/PledgeRelease.aspx")); // signed out
    }

    [Fact]
    public void ShowsThePledgedHoldingsOfAllClients()
    {
        string c = Pledged(70);
        var web = Open();
        // No client choice is posted, so every pledged client is listed.
        web.Post(new(), "btnshow");
        Assert.Contains(">" + c + "</span>", web.Html);
        Assert.Contains("RecordDisplay();", web.Html);
    }

    [Fact]
    public void ShowsTheChosenClientOnly()
    {
        string c1 = Pledged(10), c2 = Pledged(20);
        string html = ShowClient(Open(), c1);
        Assert.Contains(">" + c1 + "</span>", html);
        Assert.DoesNotContain(c2, html);
    }

    [Fact]
    public void NothingPledgedSaysNoRecordFound()
    {
        // A fresh id has no pledge rows, so the page reports that nothing was found.
        Assert.Contains("alertstatus('No Record Found !! ');", ShowClient(Open(), "CT" + U()));
    }

    [Fact]
    public void ReleasesPartOfAHoldingToAnotherAccount()
    {
        string c = Pledged(100);
        var web = Open();
        ShowClient(web, c);
        // Captures the row's name prefix up to and including the last "$", so the check box and
        // quantity of the same row can be posted.
        string row = Regex.Match(web.Html, "name=\"(grdInterAcTransfer\\$\\w+\\$)txtReleaseQty\"").Groups[1].Value;
        web.Post(new() { [row + "chkSelected"] = "on", [row + "txtReleaseQty"] = "30", ["ddlReleaseToAc"] = Acc2, ["txtRemarks"] = "part" }, "btnProcessing1");
        Assert.Contains("alertstatus('Processing Successfully !!');", web.Html);
        Assert.Equal(30m, Db.Scalar($"select sum(ph_quantity) from trans_pledgeholding where ph_customerid = '{c}' and ph_accountid = 2 and ph_remarks = 'part'"));
        ShowClient(web, c);
        // After the release, the client shows 70 left pledged and 30 in account 2, both with three
        // decimals.
        Assert.Contains(">70.000</span>", web.Html);
        Assert.Contains(">30.000</span>", web.Html);
    }

    [Fact]
    public void RefusesToReleaseMoreThanIsPledged()
    {
        string c = Pledged(5);
        var web = Open();
        ShowClient(web, c);
        string row = Regex.Match(web.Html, "name=\"(grdInterAcTransfer\\$\\w+\\$)txtReleaseQty\"").Groups[1].Value;
        // The page is expected to fail the post, and Web.Post surfaces that as an Exception whose
        // message names the cause.
        var e = Assert.Throws<Exception>(() => web.Post(new() { [row + "chkSelected"] = "on", [row + "txtReleaseQty"] = "6", ["ddlReleaseToAc"] = Acc2 }, "btnProcessing2"));
        Assert.Contains("more than the pledged quantity", e.Message);
        // A refused release leaves only the original 'P' row.
        Assert.Equal(0L, Db.Scalar($"select count(*) from trans_pledgeholding where ph_customerid = '{c}' and ph_type <> 'P'"));
    }

    [Fact]
    public void ShowsTheHoldingsOfTheChosenGroup()
    {
        string c1 = Pledged(10), c2 = Pledged(20), type = "T" + U();
        var g1 = Db.Scalar($"insert into tbl_master_groupmaster (gpm_description, gpm_type) values ('G1', '{type}') returning gpm_id");
        var g2 = Db.Scalar($"insert into tbl_master_groupmaster (gpm_description, gpm_type) values ('G2', '{type}') returning gpm_id");
        Db.Exec($"insert into tbl_trans_group (grp_contactid, grp_groupmaster) values ('{c1}', {g1}), ('{c2}', {g2})");
        var web = Open();
        // btnhide with ddlGroup set to 1 fills the group type list, where the new type must
        // appear.
        web.Post(new() { ["ddlGroup"] = "1" }, "btnhide");
        Assert.Contains("<option value=\"" + type + "\">" + type + "</option>", web.Html);
        // Only group g1 is posted, and it holds c1 alone, so c2 must be missing.
        web.Post(new() { ["ddlgrouptype"] = type, ["GroupType"] = "rdddlgrouptypeSelected", ["HiddenField_Group"] = g1.ToString() }, "btnshow");
        Assert.Contains(">" + c1 + "</span>", web.Html);
        Assert.DoesNotContain(c2, web.Html);
    }
}
