/*
 * Tests the employee attendance page by signing in, posting a date range and reading the grid rows
 * back from the HTML. Month resets a month's data first so each test sets up only what it asserts.
 * Show returns the live session, so a test can post again, to save or sort, on the same page
 * state.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Xunit;

// The signed-in employee's own attendance (EMA0000001, schedule Monday to Friday 09:30-18:30), each test in its own month.
public class AttendanceTests
{
    const string Page = "OMS_Management/management/frm_Attendance_EmployeeWise_fromMyPage.aspx", Emp = "EMA0000001";

    // Empties the employee's month (and that month's holidays, leaves and delays) and gives it an attendance row.
    static int Month(int y, int m)
    {
        // The same clause picks the month's row both in the subselect and in its own delete.
        string rows = $"from tbl_trans_attendance where atd_cntid='{Emp}' and atd_year={y} and atd_month={m}";
        // Detail rows go first, since they are found through the attendance rows. Holidays are
        // cleared for the whole month, whatever the employee.
        Db.Exec($"delete from tbl_trans_attendancedetail where atd_atdid in (select atd_id {rows}); delete {rows};"
            + $"delete from tbl_master_holiday where extract(year from hol_dateofholiday)={y} and extract(month from hol_dateofholiday)={m};"
            + $"delete from tbl_trans_leaveapplication where la_cntid='{Emp}' and extract(year from la_startdateapr)={y} and extract(month from la_startdateapr)={m};"
            + $"delete from tbl_trans_officialdelay where od_cntid='{Emp}' and extract(year from od_from)={y} and extract(month from od_from)={m}");
        // The new empty row's id is returned so tests can set day statuses and detail times on it.
        return Convert.ToInt32(Db.Scalar($"insert into tbl_trans_attendance (atd_cntid, atd_month, atd_year) values ('{Emp}', {m}, {y}) returning atd_id"));
    }

    static Web Show(string from, string to)
    {
        var web = Web.SignIn();
        web.Get(Page);
        // Dates are posted day first, as the page's boxes take them.
        web.Post(new() { ["cmbFromdate"] = from, ["cmbDate"] = to }, "btnShow");
        return web;
    }

    // The listed days in page order: date, chosen status, in and out times, and the row's field names.
    static List<(string Date, string Status, string In, string Out, string[] Names)> Days(string html) =>
        Regex.Matches(html, "<tr.*?</tr>", RegexOptions.Singleline).Where(m => m.Value.Contains("lblId")).Select(m =>
        {
            var f = Web.Fields(m.Value);
            // Grid fields carry a per-row prefix, so each is found by how its name ends.
            string Key(string id) => f.Keys.First(k => k.EndsWith(id));
            // The date is the lblId label's text, as in 03 Mar 2025.
            return (Regex.Match(m.Value, "lblId[^>]*>([^<]*)<").Groups[1].Value.Trim(), f[Key("cmbStatus")], f[Key("txtINtime")], f[Key("txtOUTtime")],
                new[] { Key("cmbStatus"), Key("txtINtime"), Key("txtOUTtime") });
        }).ToList();

    [Fact]
    public void ShowsEachDayOfAMonthWithItsStatus()
    {
        int atd = Month(2025, 3);
        Db.Exec("insert into tbl_master_holiday (hol_name, hol_dateofholiday) values ('Test', '2025-03-05');"
            + "insert into tbl_master_holiday_workingschdule (holw_hol_id, holw_workid) select max(hol_id), 1 from tbl_master_holiday;"
            + $"insert into tbl_trans_leaveapplication (la_cntid, la_apptype, la_startdateapr, la_enddateapr, la_joindatetime, la_consideration, la_appstatus) values ('{Emp}', 'SL', '2025-03-10', '2025-03-11', '2025-03-12', 'L', 'AP');"
            + $"insert into tbl_trans_officialdelay (od_cntid, od_type, od_from, od_to, od_reporttime) values ('{Emp}', 'OD', '2025-03-13', '2025-03-13', '11:15');"
            + "delete from tbl_trans_officialdelay where od_cntid='EMA0000999';" // another employee's delay, not the signed-in one's
            + "insert into tbl_trans_officialdelay (od_cntid, od_type, od_from, od_to, od_reporttime) values ('EMA0000999', 'OD', '2025-03-12', '2025-03-12', '12:34');"
            + $"update tbl_trans_attendance set atd_statusday14='A' where atd_id={atd};"
            + $"insert into tbl_trans_attendancedetail (atd_atdid, atd_dateofattendance, atd_intime, atd_outtime) values ({atd}, '2025-03-14', '10:05', '13:00')");
        // 3 to 16 March 2025 is 14 days. The 3rd is a Monday, so P with the 09:30-18:30 schedule.
        // The 5th is the holiday, the 8th a Saturday. The 11th is inside the 10 to 11 leave, and
        // the 12th is its join day.
        var days = Days(Show("03-03-2025", "16-03-2025").Html).ToDictionary(d => d.Date, d => (d.Status, d.In, d.Out));
        Assert.Equal(14, days.Count);
        Assert.Equal(("P", "09:30", "18:30"), days["03 Mar 2025"]);
        Assert.Equal(("PH", "", ""), days["05 Mar 2025"]);
        Assert.Equal(("WO", "", ""), days["08 Mar 2025"]);
        Assert.Equal(("SL", "", ""), days["11 Mar 2025"]);
        // Another employee's delay on this date must not show here.
        Assert.Equal(("P", "09:30", "18:30"), days["12 Mar 2025"]);
        // The delay's report time, 11:15, becomes the in time.
        Assert.Equal(("OD", "11:15", "18:30"), days["13 Mar 2025"]);
        // A stored status and detail times override the schedule.
        Assert.Equal(("A", "10:05", "13:00"), days["14 Mar 2025"]);
    }

    [Fact]
    public void ShowsARangeAcrossTwoMonths()
    {
        Month(2025, 4); Month(2025, 5);
        var days = Days(Show("28-04-2025", "03-05-2025").Html);
        Assert.Equal(new[] { "28 Apr 2025", "29 Apr 2025", "30 Apr 2025", "01 May 2025", "02 May 2025", "03 May 2025" }, days.Select(d => d.Date));
        // 28 April 2025 is a Monday, so only 3 May, a Saturday, is WO.
        Assert.Equal(new[] { "P", "P", "P", "P", "P", "WO" }, days.Select(d => d.Status));
    }

    [Fact]
    public void ShowsARangeAcrossAYearFromAndToMonthsWithoutARow()
    {
        Month(2025, 12); Month(2026, 1);
        // November and February keep no attendance row, yet their days must still be listed.
        Db.Exec($"delete from tbl_trans_attendance where atd_cntid='{Emp}' and atd_year*100+atd_month in (202511, 202602)");
        // 3 days of November, 31 of December, 31 of January and 2 of February make 67.
        Assert.Equal(Enumerable.Range(0, 67).Select(i => new DateTime(2025, 11, 28).AddDays(i).ToString("dd MMM yyyy", CultureInfo.InvariantCulture)),
            Days(Show("28-11-2025", "02-02-2026").Html).Select(d => d.Date));
    }

    [Fact]
    public void ShowsTheDefaultScheduleToAnEmployeeWithoutOne()
    {
        Month(2025, 9);
        // With no working hours the default schedule must still give holiday and leave statuses.
        Db.Exec("insert into tbl_master_holiday (hol_name, hol_dateofholiday) values ('Test', '2025-09-03');"
            + "insert into tbl_master_holiday_workingschdule (holw_hol_id, holw_workid) select max(hol_id), 1 from tbl_master_holiday;"
            + $"insert into tbl_trans_leaveapplication (la_cntid, la_apptype, la_startdateapr, la_enddateapr, la_joindatetime, la_consideration, la_appstatus) values ('{Emp}', 'CL', '2025-09-01', '2025-09-02', '2025-09-04', 'L', 'AP');"
            + $"update tbl_trans_employeectc set emp_workinghours=null where emp_cntid='{Emp}'");
        // 2 September 2025 is still in the CL leave, the 3rd is the holiday, and the 4th and 5th
        // are working days. The finally sets the hours back to 1 for the other tests.
        try { Assert.Equal(new[] { "CL", "PH", "P", "P" }, Days(Show("02-09-2025", "05-09-2025").Html).Select(d => d.Status)); }
        finally { Db.Exec($"update tbl_trans_employeectc set emp_workinghours=1 where emp_cntid='{Emp}'"); }
    }

    [Fact]
    public void ShowsAOneDayRangeWithItsLeave()
    {
        Month(2025, 8);
        // The leave's status is AM, not AP as elsewhere, and it still shows.
        Db.Exec($"insert into tbl_trans_leaveapplication (la_cntid, la_apptype, la_startdateapr, la_enddateapr, la_joindatetime, la_consideration, la_appstatus) values ('{Emp}', 'PL', '2025-08-05', '2025-08-05', '2025-08-06', 'L', 'AM')");
        Assert.Equal(("05 Aug 2025", "PL", "", ""), Days(Show("05-08-2025", "05-08-2025").Html).Select(d => (d.Date, d.Status, d.In, d.Out)).Single());
    }

    [Fact]
    public void SavesChangedStatusesAndTimes()
    {
        int atd = Month(2025, 6);
        var web = Show("02-06-2025", "03-06-2025");
        var n = Days(web.Html)[0].Names;
        // Only the first day, 2 June, is changed.
        web.Post(new() { [n[0]] = "OV", [n[1]] = "08:00", [n[2]] = "20:00" }, "btnSave");
        Assert.Equal("OV", Db.Scalar($"select atd_statusday2 from tbl_trans_attendance where atd_id={atd}"));
        Assert.Equal("08:00-20:00", Db.Scalar($"select atd_intime||'-'||atd_outtime from tbl_trans_attendancedetail where atd_atdid={atd} and atd_dateofattendance='2025-06-02'"));
        // The untouched 3 June is stored as P.
        Assert.Equal("P", Db.Scalar($"select atd_statusday3 from tbl_trans_attendance where atd_id={atd}"));
        // Posting no fields keeps the shown range, so the reload shows the saved values.
        web.Post(new(), "btnShow");
        Assert.Equal(("02 Jun 2025", "OV", "08:00", "20:00"), Days(web.Html).Select(d => (d.Date, d.Status, d.In, d.Out)).First());
    }

    [Fact]
    public void SortingOnTheDateReversesTheOrder()
    {
        Month(2025, 7);
        var web = Show("01-07-2025", "03-07-2025");
        Assert.Equal(new[] { "01 Jul 2025", "02 Jul 2025", "03 Jul 2025" }, Days(web.Html).Select(d => d.Date));
        // The grid's sort post-back on the datetime column, with no button pressed.
        web.Post(new(), null, "grdUserAttendace", "Sort$datetime");
        Assert.Equal(new[] { "03 Jul 2025", "02 Jul 2025", "01 Jul 2025" }, Days(web.Html).Select(d => d.Date));
    }
}
