/*
 * Drives the commission slab entry page, where the slab set under one code is a chain of amount
 * ranges. Each range starts 0.01 above the previous maximum, and the last range ends at
 * 999999999999. Tests seed ranges with Insert, post the form with btnSave and read the chain back
 * with Ranges, which joins each min-max pair in ascending order of the minimum. The page's answers
 * (MessageAlert, Edit, EditClose, alerts) are checked as strings in the returned HTML.
 */
using Xunit;

public class CommissionSlabTests
{
    const string Page = "MASTER_ERP/management/frm_insurancecommissionslab_entry.aspx";

    /// <summary>
    /// T plus eight upper-case hex digits, so every test works on a slab set of its own.
    /// </summary>
    static string NewCode() => "T" + Guid.NewGuid().ToString("N")[..8].ToUpper();

    // The slab set's amount ranges in order, "min-max,...".
    static object Ranges(string code) => Db.Scalar("select string_agg(inscommissionslab_minamount || '-' || inscommissionslab_maxamount, ',' order by inscommissionslab_minamount) "
        + $"from master_inscommissionslab where inscommissionslab_code = '{code}'");

    /// <summary>
    /// Seeds one range of type B with inscommissionslab_minppt 1, maxppt 100 and rate 5. It returns
    /// the new id so a test can open that row for editing.
    /// </summary>
    static int Insert(string code, string min, string max) => Convert.ToInt32(Db.Scalar("insert into master_inscommissionslab (inscommissionslab_code, inscommissionslab_type, "
        + "inscommissionslab_minamount, inscommissionslab_maxamount, inscommissionslab_minppt, inscommissionslab_maxppt, inscommissionslab_rate) "
        + $"values ('{code}', 'B', {min}, {max}, 1, 100, 5) returning inscommissionslab_id"));

    [Fact]
    public void AddsASlabSetRangeByRange()
    {
        string code = NewCode();
        var web = Web.SignIn("NSE-CM");
        Assert.Contains("Page_Load();", web.Get(Page + "?id=ADD"));
        // The maximum is sent with a thousands separator, and the stored range reads 0.01-1000.00,
        // so the comma is dropped and the first range starts at 0.01.
        web.Post(new() { ["txtslabcode"] = code, ["txtmax"] = "1,000", ["txtrate"] = "2.5", ["txtNote"] = "set" }, "btnSave");
        Assert.Contains("MessageAlert('1','B','S')", web.Html);
        var form = Web.Fields(web.Html);
        // After a save the form is refilled for the next range. Its minimum is the last maximum
        // plus 0.01 (1000 + 0.01 = 1000.01), and its maximum defaults to 999999999999.
        Assert.Equal(("1000.01", "999999999999"), (form["txtmin"], form["txtmax"]));
        Assert.Equal(2.5m, Db.Scalar($"select inscommissionslab_rate from master_inscommissionslab where inscommissionslab_code = '{code}' and inscommissionslab_createuser = 1"));
        // Only the fixed amount is posted; the second range still carries the code and the note
        // 'set', which come from the refilled form.
        web.Post(new() { ["txtfixedamt"] = "500" }, "btnSave");
        Assert.Contains("MessageAlert('1','B','')", web.Html);
        Assert.Equal("0.01-1000.00,1000.01-999999999999.00", Ranges(code));
        Assert.Equal(500m, Db.Scalar($"select inscommissionslab_fixedamount from master_inscommissionslab where inscommissionslab_code = '{code}' and inscommissionslab_minamount = 1000.01 and inscommissionslab_notes = 'set'"));
    }

    [Fact]
    public void EditsAMaximumRelinkingTheRanges()
    {
        string code = NewCode();
        int first = Insert(code, "0.01", "1000");
        Insert(code, "1000.01", "2000");
        int last = Insert(code, "2000.01", "999999999999");
        var web = Web.SignIn("NSE-CM");
        Assert.Contains("Edit();", web.Get(Page + "?id=" + first));
        // Raising the first maximum from 1000 to 3000 swallows the whole middle range
        // 1000.01-2000, and the last range then starts at 3000.01.
        web.Post(new() { ["txtmax"] = "3000", ["txtrate"] = "6" }, "btnSave");
        Assert.Contains("EditClose();", web.Html);
        Assert.Equal("0.01-3000.00,3000.01-999999999999.00", Ranges(code));
        Assert.Equal(6m, Db.Scalar($"select inscommissionslab_rate from master_inscommissionslab where inscommissionslab_id = {first} and inscommissionslab_modifyuser = 1"));

        // Ending the last range at 8000 leaves nothing up to 999999999999. The page asks for a new
        // range with its minimum prefilled as 8000.01, and posting a rate stores it as the third
        // range.
        web.Get(Page + "?id=" + last);
        web.Post(new() { ["txtmax"] = "8000" }, "btnSave");
        Assert.Contains("alert('Please insert')", web.Html);
        Assert.Equal("8000.01", Web.Fields(web.Html)["txtmin"]);
        web.Post(new() { ["txtrate"] = "7" }, "btnSave");
        Assert.Contains("MessageAlert('2','B','')", web.Html);
        Assert.Equal("0.01-3000.00,3000.01-8000.00,8000.01-999999999999.00", Ranges(code));
    }

    [Fact]
    public void EditingAMaximumBelowTheNextRangesEndMovesItsStart()
    {
        string code = NewCode();
        int first = Insert(code, "0.01", "1000");
        Insert(code, "1000.01", "999999999999");
        var web = Web.SignIn("NSE-CM");
        web.Get(Page + "?id=" + first);
        // 1,500 lies above the old maximum of 1000 but below the next range's end, so the next
        // range is kept and its start moves from 1000.01 to 1500.01.
        web.Post(new() { ["txtmax"] = "1,500" }, "btnSave");
        Assert.Equal("0.01-1500.00,1500.01-999999999999.00", Ranges(code));
    }

    [Fact]
    public void ARangeOverlappingTheSetIsNotStored()
    {
        string code = NewCode();
        // One range already spans 0.01 to 999999999999, so any new range for this code overlaps
        // it. The chain must stay unchanged.
        Insert(code, "0.01", "999999999999");
        var web = Web.SignIn("NSE-CM");
        web.Get(Page + "?id=ADD");
        web.Post(new() { ["txtslabcode"] = code, ["txtmax"] = "1000", ["txtrate"] = "1" }, "btnSave");
        Assert.Contains("MessageAlert('3','B','S')", web.Html);
        Assert.Equal("0.01-999999999999.00", Ranges(code));
    }

    [Fact]
    public void RefusesAMaximumNotAboveTheMinimum()
    {
        string code = NewCode();
        var web = Web.SignIn("NSE-CM");
        web.Get(Page + "?id=ADD");
        // 0.01 equals the first minimum of a new set, so it is refused. Ranges gives DBNull
        // because string_agg over no rows is null.
        web.Post(new() { ["txtslabcode"] = code, ["txtmax"] = "0.01", ["txtrate"] = "1" }, "btnSave");
        Assert.Contains("alert('Maximum Range Should Be Greater Than Minimum Range')", web.Html);
        Assert.Equal(DBNull.Value, Ranges(code));
    }
}
