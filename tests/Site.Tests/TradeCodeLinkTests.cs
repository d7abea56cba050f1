/*
 * Tests the trade code link page, which links a target client to a source client and a broker
 * across company segments. It adds, edits, deletes, searches and filters links through the page's
 * callback panel and grid. Contact and Link seed rows directly, and Unique keeps names distinct
 * per test. The results are read back from config_tradecodelink.
 */
using Xunit;

public class TradeCodeLinkTests
{
    const string Page = "TrainingGround/Managementmodule/management/frmTradeCodeLink.aspx", Panel = "ASPxCallbackPanel1";

    // A new client ('CL') or broker ('BO') named `name`; returns its id.
    static string Contact(string type, string name)
    {
        // The id is the type's first letter, "X" and eight digits, e.g. "CX12345678". The UCC is
        // always "U1", so names show as "name[U1]".
        string id = type[0] + "X" + Random.Shared.Next(10000000, 99999999);
        Db.Exec($"insert into tbl_master_contact (cnt_internalid, cnt_firstname, cnt_ucc, cnt_contacttype) values ('{id}', '{name}', 'U1', '{type}')");
        return id;
    }

    static string Link(string target, string source, string broker) => Db.Scalar(
        "insert into config_tradecodelink (tradecodelink_companyid, tradecodelink_segmentid, tradecodelink_customerid, tradecodelink_brokerid, tradecodelink_othercompanyid, tradecodelink_othersegmentid, tradecodelink_othercustomerid) " +
        $"values ('COR0000001', 1, '{target}', '{broker}', 'COR0000001', 2, '{source}') returning tradecodelink_id").ToString();

    static string Unique(string what) => what + Guid.NewGuid().ToString("N")[..6];

    static Web Open()
    {
        var web = Web.SignIn("NSE-CM");
        web.Get(Page);
        return web;
    }

    [Fact]
    public void AddsALink()
    {
        string name = Unique("Target"), target = Contact("CL", name), source = Contact("CL", Unique("Source")), broker = Contact("BO", Unique("Broker"));
        var web = Open();
        web.Post(new(), target: Panel, argument: "AddNew");
        var fields = new Dictionary<string, string> { ["txtTarget_hidden"] = target, ["txtSource_hidden"] = source, ["txtBroker_hidden"] = broker, ["cmbCompSeg"] = "0" };
        web.Post(fields, target: Panel, argument: "SaveNew"); // no company segment chosen: nothing saved
        Assert.Equal(0L, Db.Scalar($"select count(*) from config_tradecodelink where tradecodelink_customerid='{target}'"));
        fields["cmbCompSeg"] = "3";
        web.Post(fields, target: Panel, argument: "SaveNew");
        // The saved link keeps segment 1 for the target, takes segment 3 for the source and
        // records user 1 as its creator.
        Assert.Equal($"COR0000001|1|{source}|{broker}|COR0000001|3|1", Db.Scalar("select concat_ws('|', tradecodelink_companyid, tradecodelink_segmentid, tradecodelink_othercustomerid, " +
            $"tradecodelink_brokerid, tradecodelink_othercompanyid, tradecodelink_othersegmentid, tradecodelink_createuser) from config_tradecodelink where tradecodelink_customerid='{target}'"));
        Assert.Contains("<td>" + name + "[U1]</td>", Open().Html);
    }

    [Fact]
    public void EditsALink()
    {
        string name = Unique("Target"), id = Link(Contact("CL", name), Contact("CL", Unique("Source")), Contact("BO", Unique("Broker")));
        string broker = Contact("BO", Unique("Broker"));
        var web = Open();
        web.Post(new(), target: Panel, argument: "Edit~" + id);
        Assert.Contains("value=\"" + name + "[U1]\"", web.Html);
        // The edit form selects segment 2, the source segment Link stored.
        Assert.Contains("selected=\"selected\" value=\"2\"", web.Html);
        // Only the broker and segment are posted. The link keeps its clients, and user 1 is
        // recorded as modifier.
        web.Post(new() { ["txtBroker_hidden"] = broker, ["cmbCompSeg"] = "4" }, target: Panel, argument: "SaveOld~" + id);
        Assert.Equal(broker + "|4|1", Db.Scalar("select concat_ws('|', tradecodelink_brokerid, tradecodelink_othersegmentid, tradecodelink_modifyuser) " +
            $"from config_tradecodelink where tradecodelink_id={id}"));
    }

    [Fact]
    public void DeletesALink()
    {
        string name = Unique("Target"), id = Link(Contact("CL", name), Contact("CL", Unique("Source")), Contact("BO", Unique("Broker")));
        var web = Open();
        Assert.Contains(name, web.Html);
        // Deleting runs as a grid callback. The refreshed grid in the response must no longer list
        // the link.
        web.Post(new(), target: "gridContract", argument: "CB|Delete~" + id);
        Assert.DoesNotContain(name, web.Html);
        Assert.Equal(0L, Db.Scalar($"select count(*) from config_tradecodelink where tradecodelink_id={id}"));
    }

    [Fact]
    public void ClientSearchIgnoresLetterCase()
    {
        string name = Unique("Ravi"), id = Contact("CL", name);
        // The upper-cased query must still find the mixed-case name.
        Assert.Contains(id + "|" + name, Open().Get("Lookup.ashx?kind=ContactName&q=" + name.ToUpper()));
    }

    [Fact]
    public void FilterRowNarrowsTheList()
    {
        string source = Contact("CL", Unique("Source")), broker = Contact("BO", Unique("Broker")), kept = Unique("Kept"), other = Unique("Other");
        Link(Contact("CL", kept), source, broker);
        Link(Contact("CL", other), source, broker);
        var web = Open();
        // The grid first gets "CB|s", then the filter post with argument "F" on the TargeName
        // field, as the field is named.
        web.Post(new(), target: "gridContract", argument: "CB|s");
        web.Post(new() { ["gridContract$f$TargeName"] = kept }, target: "gridContract", argument: "F");
        Assert.Contains(kept, web.Html);
        Assert.DoesNotContain(other, web.Html);
        // "CB|All" clears the filter, so the other link comes back.
        web.Post(new(), target: "gridContract", argument: "CB|All");
        Assert.Contains(other, web.Html);
    }
}
