/*
 * Lets the signed-in user view and edit their own day-by-day attendance over a chosen date range.
 * Page_Load finds the user's contact id, fills and locks the branch and company lists, and sets
 * the date pickers. BindGrid builds one SQL row per day from the monthly attendance rows, calls
 * AttendanceRelatedData to fill the page's DataTable fields, pads missing days with getAddedtable,
 * and binds the grid. grdUserAttendace_RowDataBound then uses those tables to show either the
 * stored status or a derived one (leave, holiday, official delay, present, weekly off), with times
 * from the working-hour schedule. btnSave_Click writes every row back, and the tables are filled
 * again on each bind, so AttendanceRelatedData must run before DataBind in the same request.
 */
using System;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;
using DataAccessLayer;

public partial class management_frm_Attendance_EmployeeWise_fromMyPage : System.Web.UI.Page
{
    /// <summary>
    /// These tables are filled by AttendanceRelatedData and read row by row in
    /// grdUserAttendace_RowDataBound. They belong to this page instance, so they hold data only
    /// when BindGrid has run earlier in the same request.
    /// </summary>
    DataTable DT_AttendanceDetail = new DataTable();//atd_dateOfAttendance
    DataTable DT_employeeWorkingShedule = new DataTable();
    DataTable DT_WorkingHour = new DataTable();
    DataTable DT_Employee = new DataTable();
    DataTable DT_Attendance = new DataTable();
    DataTable DT_Holiday = new DataTable();
    DataTable DT_LeaveApplication = new DataTable();
    DataTable DT_LeaveApplication_DayBefore = new DataTable();
    DataTable DT_LeaveApplication_DayAfter = new DataTable();
    DataTable DT_ODOV = new DataTable();
    DataTable DT_LeaveScheme = new DataTable();
    /// <summary>
    /// Scratch values for the row being bound. grdUserAttendace_RowDataBound resets or overwrites
    /// them for each row, because one page instance binds every row.
    /// </summary>
    string attendanceStatus = "";
    string inTime = "";
    string outTime="";
    string dayOfWeek = "";
    /// <summary>
    /// Column indexes into a working-hour row: statrNo picks the start-time column for the row's
    /// weekday, and endno, one higher, picks the end time.
    /// </summary>
    int statrNo;
    int endno;
    string LeaveType = "";
    string LeaveValue = "";
    /// <summary>
    /// Shared data helper built from the "DBConnectionDefault" app setting; BindGrid and Page_Load
    /// use it for lookups and the grid's main query.
    /// </summary>
    DBEngine oDBEngine = new DBEngine(ConfigurationSettings.AppSettings["DBConnectionDefault"]);
    Converter Oconverter = new Converter();
   public string pageAccess = "";
    protected void Page_PreInit(object sender, EventArgs e)
    {
        // Runs only on the first GET, not on postbacks, and passes the full request URL to
        // Call_CheckPageaccessebility.
        if (!IsPostBack)
        {
            string url = System.Web.HttpContext.Current.Request.Url.ToString();
            oDBEngine.Call_CheckPageaccessebility(url);
        }
    }
    protected void Page_Load(object sender, EventArgs e)
    {
        // With no user id in session, a client-side SignOff() call is registered and the rest of
        // loading is skipped, so nothing below runs for an anonymous visitor.
        if (System.Web.HttpContext.Current.Session["userid"] == null)
        {
            Page.ClientScript.RegisterStartupScript(this.GetType(), "SighOff", "<script>SignOff();</script>");
            return;
        }
        
        if (!IsPostBack)
        {
            // Contact id of the signed-in user, taken from the first row and first column of the
            // lookup. Every later query filters on it through txtName_hidden.
            string ContactID = oDBEngine.GetFieldValue("tbl_master_user", "user_contactid", "user_id='" + Session["userid"].ToString() + "'",1)[0,0];
            
            // Branches linked to the user's contact record, sorted by description, each shown as
            // description with the trimmed code in brackets.
            string[,] Data = oDBEngine.GetFieldValue(@" tbl_master_branch ", " branch_id,(branch_description+'['+ltrim(rtrim(branch_code))+']') as branch ", " branch_id in (select cnt_branchid from tbl_master_contact where cnt_internalid='" + ContactID.ToString().Trim() + "')", 2," branch_description ");
            oDBEngine.AddDataToDropDownList(Data, cmbBranch, "All");
            // Index 1 is chosen rather than 0, which skips the list's first entry; the list must
            // hold at least two entries or this assignment throws.
            cmbBranch.SelectedIndex = 1;

            // Companies from the user's CTC rows whose effective-until date is null or 1900-01-01,
            // both of which count here as still in force.
            Data = oDBEngine.GetFieldValue(@" (select emp_organization from tbl_trans_employeectc where emp_cntid='" + ContactID.ToString() + "' and (emp_effectiveuntil is null or emp_effectiveuntil='1900-01-01 00:00:00.000')) as a inner join tbl_master_company as com on com.cmp_id=a.emp_organization ", " com.cmp_id,com.cmp_name ", null, 2);
            oDBEngine.AddDataToDropDownList(Data, cmbCompany, "All");
            cmbCompany.SelectedIndex = 1;

            // Both lists are locked, so the page always works on the signed-in user's own branch
            // and company.
            cmbBranch.Enabled = false;
            cmbCompany.Enabled = false;

            cmbFromdate.EditFormatString = Oconverter.GetDateFormat("Date");
            cmbDate.EditFormatString = Oconverter.GetDateFormat("Date");
            // Default grid sort; "datetime" is the column alias produced by BindGrid's query and
            // by the placeholder rows from getAddedtable.
            ViewState["SortExpr"] = "datetime ASC";
            // Session["mode"] carries the row count of the last bound grid as text. btnSave_Click
            // loops that many times, so it is empty until a grid is shown.
            Session["mode"] = "";
            // Capping both pickers at the server's date keeps future days out of the range.
            cmbDate.MaxDate = oDBEngine.GetDate();
            cmbFromdate.MaxDate = oDBEngine.GetDate();
            cmbDate.Value = oDBEngine.GetDate();

            // The check stops a second PageLoad('n') registration under the same key.
            if (!ClientScript.IsStartupScriptRegistered("Today"))
            {
                ClientScript.RegisterStartupScript(typeof(System.Web.UI.Page), "Today", "<script>PageLoad('n');</script>");
            }

            // The hidden box holds the contact id. BindGrid, AttendanceRelatedData, the row
            // binding and saving all use it as the attendance owner key.
            txtName_hidden.Text = ContactID.ToString().Trim();
            txtName.Text = oDBEngine.GetFieldValue("tbl_master_contact", " isnull(cnt_firstname,'')+' '+isnull(cnt_middlename,'')+' '+isnull(cnt_lastname,'') as name", "cnt_internalid='" + ContactID.ToString().Trim() + "'", 1)[0, 0];
            txtName.Enabled = false;
            // Saving stays hidden until BindGrid has produced at least one row.
            btnSave.Visible = false;
        }
    }
    protected void btnShow_Click(object sender, EventArgs e)
    {
        BindGrid();
    }
    /// <summary>
    /// Builds the day-by-day grid. Both pickers must hold values DateTime.Parse can read. The
    /// method makes one SELECT per calendar day in the range and joins them with UNION ALL. Each
    /// SELECT reads that day's atd_statusdayN column from the employee's month row, with 'P' in
    /// place of null. It also returns the in and out times from the detail table, the day as
    /// style-113 text ("date"), and as a datetime ("datetime"). A day with no month row returns
    /// nothing and is added later by getAddedtable.
    /// </summary>
    void BindGrid()
    {
        if (txtName_hidden.Text != "")
        {
            string query = "";
            // Years run from the start year to the end year inclusive. If the start year is later
            // than the end year, no SELECT is built and the grid is not rebound.
            for (int year = DateTime.Parse(cmbFromdate.Value.ToString()).Year; year <= DateTime.Parse(cmbDate.Value.ToString()).Year; year++)
            {
                // Range inside a single month: one loop over days. For example, 5 March to 7 March
                // of the same year gives three SELECTs, for days 5, 6 and 7.
                if (DateTime.Parse(cmbFromdate.Value.ToString()).Month - DateTime.Parse(cmbDate.Value.ToString()).Month == 0 && DateTime.Parse(cmbFromdate.Value.ToString()).Year == DateTime.Parse(cmbDate.Value.ToString()).Year)
                {
                    int Month = DateTime.Parse(cmbFromdate.Value.ToString()).Month;
                    for (int day = DateTime.Parse(cmbFromdate.Value.ToString()).Day; day <= DateTime.Parse(cmbDate.Value.ToString()).Day; day++)
                    {
                        // Only the very first SELECT goes without the UNION ALL prefix, so the
                        // joined text stays valid SQL.
                        if (query == "")
                        {
                            // The date literal is built as month/day/year, for example "3/5/2024",
                            // and relies on the server reading it month-first. The day number also
                            // names the status column, for example atd_statusday5, so that column
                            // must exist for every day from 1 to 31.
                            query = "select convert(varchar(12),cast('" + Month.ToString() + "/" + day.ToString() + "/" + year.ToString() + "' as datetime),113) as date, *,(select atd_intime from tbl_trans_AttendanceDetail where atd_atdid=cast(D.atd_id as numeric) and convert(varchar(11),atd_dateofattendance,113)=convert(varchar(11),cast('" + Month.ToString() + "/" + day.ToString() + "/" + year.ToString() + "' as datetime),113)) as intime, (select atd_outtime from tbl_trans_AttendanceDetail where atd_atdid=D.atd_id and atd_dateofattendance='" + Month.ToString() + "/" + day.ToString() + "/" + year.ToString() + "') as outtime,cast('" + Month.ToString() + "/" + day.ToString() + "/" + year.ToString() + "' as datetime) as datetime  from (select atd_id,ISNULL(atd_statusday" + day + ",'P') as status from tbl_trans_attendance where atd_cntid='" + txtName_hidden.Text.Trim().Replace("'", "''") + "' and atd_month=month('" + Month.ToString() + "/" + day.ToString() + "/" + year.ToString() + "') and atd_year=year('" + Month.ToString() + "/" + day.ToString() + "/" + year.ToString() + "')) as D ";
                        }
                        else
                        {
                            query = query + " UNION ALL select convert(varchar(12),cast('" + Month.ToString() + "/" + day.ToString() + "/" + year.ToString() + "' as datetime),113) as date, *,(select atd_intime from tbl_trans_AttendanceDetail where atd_atdid=cast(D.atd_id as numeric) and convert(varchar(11),atd_dateofattendance,113)=convert(varchar(11),cast('" + Month.ToString() + "/" + day.ToString() + "/" + year.ToString() + "' as datetime),113)) as intime,(select atd_outtime from tbl_trans_AttendanceDetail where atd_atdid=D.atd_id and atd_dateofattendance='" + Month.ToString() + "/" + day.ToString() + "/" + year.ToString() + "') as outtime,cast('" + Month.ToString() + "/" + day.ToString() + "/" + year.ToString() + "' as datetime) as datetime  from (select atd_id,ISNULL(atd_statusday" + day + ",'P') as status from tbl_trans_attendance where atd_cntid='" + txtName_hidden.Text.Trim().Replace("'", "''") + "' and atd_month=month('" + Month.ToString() + "/" + day.ToString() + "/" + year.ToString() + "') and atd_year=year('" + Month.ToString() + "/" + day.ToString() + "/" + year.ToString() + "')) as D ";
                        }
                    }
                }
                else
                {
                    // Month bounds per year: the start year begins at the start month and later
                    // years at January; the end year stops at the end month and earlier years at
                    // December. For 20 Nov 2023 to 10 Feb 2024 this gives months 11–12 of 2023,
                    // then 1–2 of 2024.
                    for (int Month = (year == DateTime.Parse(cmbFromdate.Value.ToString()).Year ? DateTime.Parse(cmbFromdate.Value.ToString()).Month : 1); Month <= (year == DateTime.Parse(cmbDate.Value.ToString()).Year ? DateTime.Parse(cmbDate.Value.ToString()).Month : 12); Month++)
                    {
                        // The start month is covered from the start day to its last day.
                        if (Month == DateTime.Parse(cmbFromdate.Value.ToString()).Month && year == DateTime.Parse(cmbFromdate.Value.ToString()).Year)
                        {
                            // Last day of the start month: step back to the 1st, add one month,
                            // then subtract one day. For 10 Feb 2024 this gives 1 Feb, then 1 Mar,
                            // then 29 Feb, so the result is 29.
                            int xLastDay_f = DateTime.Parse(cmbFromdate.Value.ToString()).AddDays(-DateTime.Parse(cmbFromdate.Value.ToString()).Day + 1).AddMonths(1).AddDays(-1).Day;
                            for (int day = DateTime.Parse(cmbFromdate.Value.ToString()).Day; day <= xLastDay_f; day++)
                            {
                                // The query can still be empty here because the start month is
                                // always the first one processed.
                                if (query == "")
                                {
                                    query = "select convert(varchar(12),cast('" + Month.ToString() + "/" + day.ToString() + "/" + year.ToString() + "' as datetime),113) as date, *,(select atd_intime from tbl_trans_AttendanceDetail where atd_atdid=cast(D.atd_id as numeric) and convert(varchar(11),atd_dateofattendance,113)=convert(varchar(11),cast('" + Month.ToString() + "/" + day.ToString() + "/" + year.ToString() + "' as datetime),113)) as intime, (select atd_outtime from tbl_trans_AttendanceDetail where atd_atdid=D.atd_id and atd_dateofattendance='" + Month.ToString() + "/" + day.ToString() + "/" + year.ToString() + "') as outtime,cast('" + Month.ToString() + "/" + day.ToString() + "/" + year.ToString() + "' as datetime) as datetime  from (select atd_id,ISNULL(atd_statusday" + day + ",'P') as status from tbl_trans_attendance where atd_cntid='" + txtName_hidden.Text.Trim().Replace("'", "''") + "' and atd_month=month('" + Month.ToString() + "/" + day.ToString() + "/" + year.ToString() + "') and atd_year=year('" + Month.ToString() + "/" + day.ToString() + "/" + year.ToString() + "')) as D ";
                                }
                                else
                                {
                                    query = query + " UNION ALL select convert(varchar(12),cast('" + Month.ToString() + "/" + day.ToString() + "/" + year.ToString() + "' as datetime),113) as date, *,(select atd_intime from tbl_trans_AttendanceDetail where atd_atdid=cast(D.atd_id as numeric) and convert(varchar(11),atd_dateofattendance,113)=convert(varchar(11),cast('" + Month.ToString() + "/" + day.ToString() + "/" + year.ToString() + "' as datetime),113)) as intime,(select atd_outtime from tbl_trans_AttendanceDetail where atd_atdid=D.atd_id and atd_dateofattendance='" + Month.ToString() + "/" + day.ToString() + "/" + year.ToString() + "') as outtime,cast('" + Month.ToString() + "/" + day.ToString() + "/" + year.ToString() + "' as datetime) as datetime  from (select atd_id,ISNULL(atd_statusday" + day + ",'P') as status from tbl_trans_attendance where atd_cntid='" + txtName_hidden.Text.Trim().Replace("'", "''") + "' and atd_month=month('" + Month.ToString() + "/" + day.ToString() + "/" + year.ToString() + "') and atd_year=year('" + Month.ToString() + "/" + day.ToString() + "/" + year.ToString() + "')) as D ";
                                }
                            }
                        }
                        else if (Month < DateTime.Parse(cmbDate.Value.ToString()).Month || year < DateTime.Parse(cmbDate.Value.ToString()).Year)
                        {
                            // Whole months between the start month and the end month. The query is
                            // already non-empty here, because the start month came first and gave
                            // at least one day, so the UNION ALL prefix is valid. The "M/1/yyyy"
                            // text is parsed month-first by the current culture; for example
                            // "2/1/2024" gives 1 February.
                            DateTime monthStart = DateTime.Parse(Month.ToString() + "/1/" + year.ToString());
                            DateTime nextMonthStart = monthStart.AddMonths(1);
                            // Month end is the day before the next month's first day, so February
                            // 2024 gives 29 and April gives 30.
                            DateTime monthEnd = nextMonthStart.AddDays(-1);
                            int LastDay_f = monthEnd.Day;
                            for (int day = 1; day <= LastDay_f; day++)
                            {
                                query = query + " UNION ALL select convert(varchar(12),cast('" + Month.ToString() + "/" + day.ToString() + "/" + year.ToString() + "' as datetime),113) as date, *,(select atd_intime from tbl_trans_AttendanceDetail where atd_atdid=cast(D.atd_id as numeric) and convert(varchar(11),atd_dateofattendance,113)=convert(varchar(11),cast('" + Month.ToString() + "/" + day.ToString() + "/" + year.ToString() + "' as datetime),113)) as intime,(select atd_outtime from tbl_trans_AttendanceDetail where atd_atdid=D.atd_id and atd_dateofattendance='" + Month.ToString() + "/" + day.ToString() + "/" + year.ToString() + "') as outtime,cast('" + Month.ToString() + "/" + day.ToString() + "/" + year.ToString() + "' as datetime) as datetime  from (select atd_id,ISNULL(atd_statusday" + day + ",'P') as status from tbl_trans_attendance where atd_cntid='" + txtName_hidden.Text.Trim().Replace("'", "''") + "' and atd_month=month('" + Month.ToString() + "/" + day.ToString() + "/" + year.ToString() + "') and atd_year=year('" + Month.ToString() + "/" + day.ToString() + "/" + year.ToString() + "')) as D ";
                            }
                        }
                        else if (Month == DateTime.Parse(cmbDate.Value.ToString()).Month)
                        {
                            // End month of a multi-month range: days 1 through the end day.
                            for (int day = 1; day <= DateTime.Parse(cmbDate.Value.ToString()).Day; day++)
                            {
                                query = query + " UNION ALL select convert(varchar(12),cast('" + Month.ToString() + "/" + day.ToString() + "/" + year.ToString() + "' as datetime),113) as date, *,(select atd_intime from tbl_trans_AttendanceDetail where atd_atdid=cast(D.atd_id as numeric) and convert(varchar(11),atd_dateofattendance,113)=convert(varchar(11),cast('" + Month.ToString() + "/" + day.ToString() + "/" + year.ToString() + "' as datetime),113)) as intime,(select atd_outtime from tbl_trans_AttendanceDetail where atd_atdid=D.atd_id and atd_dateofattendance='" + Month.ToString() + "/" + day.ToString() + "/" + year.ToString() + "') as outtime,cast('" + Month.ToString() + "/" + day.ToString() + "/" + year.ToString() + "' as datetime) as datetime  from (select atd_id,ISNULL(atd_statusday" + day + ",'P') as status from tbl_trans_attendance where atd_cntid='" + txtName_hidden.Text.Trim().Replace("'", "''") + "' and atd_month=month('" + Month.ToString() + "/" + day.ToString() + "/" + year.ToString() + "') and atd_year=year('" + Month.ToString() + "/" + day.ToString() + "/" + year.ToString() + "')) as D ";
                            }
                        }
                    }
                }
            }
            
            // The lookup tables are filled before the grid binds, because
            // grdUserAttendace_RowDataBound reads them during DataBind. The using block disposes
            // the connection that AttendanceRelatedData opens and closes.
            using (SqlConnection myConnection = new SqlConnection(System.Configuration.ConfigurationSettings.AppSettings["DBConnectionDefault"]))
                AttendanceRelatedData(myConnection);

            // Skipped when no day was generated. The grid then keeps whatever it showed before.
            if (query != "")
            {
                btnSave.Visible = true;
                // The UNION text is wrapped as a derived table and read with all of its columns.
                DataTable DT = oDBEngine.GetDataTable(" (" + query + ") as D", " * ", null);
                // Adds placeholder rows for days that had no month row, so every day in the range
                // appears once.
                DT = getAddedtable(DT);
                // The row count is kept for btnSave_Click, which reads that many grid rows.
                Session["mode"] = DT.Rows.Count.ToString();
                // The sort goes on the table's DefaultView, which the GridView uses when bound to
                // a DataTable, so unpadded and padded rows are shown in date order.
                DT.DefaultView.Sort = this.ViewState["SortExpr"].ToString();
                grdUserAttendace.DataSource = DT;
                grdUserAttendace.DataBind();
                // The client PageLoad receives the number of rows shown.
                Page.ClientScript.RegisterStartupScript(this.GetType(), "test", "<script language='javascript'>PageLoad('" + DT.Rows.Count + "');</script>");
            }
        }
    }
    /// <summary>
    /// Opens the given connection, fills each DataTable field with the data for the selected
    /// employee and range, then closes it. The caller owns and disposes the connection. Most of the
    /// tables are appended to, not cleared, so each call assumes fresh tables from a new page
    /// instance.
    /// </summary>
    void AttendanceRelatedData( SqlConnection lcon)
    {
        lcon.Open();

        // One CTC row gives the working-hour schedule id, the leave scheme id (emp_totalLeavePA,
        // later matched to ls_id), and the contact id as "ID". Row binding looks this row up by
        // that ID.
        String query = " select top 1 emp_workinghours   as workingID, emp_totalLeavePA,emp_cntID as ID from tbl_trans_employeeCTC where emp_cntId='" + txtName_hidden.Text.Replace("'", "''") + "' ";
        SqlDataAdapter sda = new SqlDataAdapter(query, lcon);
        sda.Fill(DT_employeeWorkingShedule);

        // Only the working-hour table is cleared before it is refilled.
        DT_WorkingHour.Rows.Clear();

        // Every schedule is loaded; row binding picks the employee's own schedule or the one
        // flagged as default.
        query = " select * from tbl_master_WorkingHours";
        sda = new SqlDataAdapter(query, lcon);
        sda.Fill(DT_WorkingHour);

        // Builds a comma list of the covered years for an IN clause. For example, 2023 to 2024
        // gives "2023,2024".
        string years = "";
        for (int year = DateTime.Parse(cmbFromdate.Value.ToString()).Year; year <= DateTime.Parse(cmbDate.Value.ToString()).Year; year++)
        {
            if (years == "")
            {
                years = year.ToString();
            }
            else
            {
                years = years + "," + year.ToString();
            }
        }
        // All of the employee's month rows in those years; row binding then filters them by month
        // and year.
        query = " select * from tbl_trans_attendance where atd_cntId='" + txtName_hidden.Text.Replace("'", "''") + "' and atd_year in(" + years + ") ";
        sda = new SqlDataAdapter(query, lcon);
        sda.Fill(DT_Attendance);

        // Holidays in the range together with the working schedules they apply to. Row binding
        // keeps a holiday only when holw_workId equals the employee's wor_id.
        query = " select hol_id,holw_workId,h.hol_DateOfHoliday from tbl_master_holiday h,tbl_master_holiday_workingSchdule w where h.hol_id=w.holw_hol_id and h.hol_DateOfHoliday between cast('" + cmbFromdate.Value.ToString() + "' as datetime) and cast('" + cmbDate.Value.ToString() + "' as datetime) ";
        sda = new SqlDataAdapter(query, lcon);
        sda.Fill(DT_Holiday);

        // One SELECT per day, joined by UNION ALL, returning approved leave (status AP or AM)
        // whose span from start to join date covers that day. Each row carries the day in
        // "datetime" so rows can be picked by date. The from date must not be after the to date,
        // or the query text stays empty when the adapter runs.
        query = "";
        for (DateTime x = DateTime.Parse(cmbFromdate.Value.ToString()); x <= DateTime.Parse(cmbDate.Value.ToString()); x = x.AddDays(1))
        {
            if (query == "")
            {
                query = "select la_cntId,la_appType,la_startDateApr,la_EndDateApr,la_joinDateTime,la_consideration,cast('" + x + "' as datetime) as datetime from tbl_trans_LeaveApplication where cast('" + x + "' as datetime) between la_startDateApr and la_joinDateTime and la_appStatus in ('AP','AM') and la_cntId='" + txtName_hidden.Text.Replace("'", "''") + "' ";
            }
            else
            {
                query = query + "UNION ALL select la_cntId,la_appType,la_startDateApr,la_EndDateApr,la_joinDateTime,la_consideration,cast('" + x + "' as datetime) as datetime from tbl_trans_LeaveApplication where cast('" + x + "' as datetime) between la_startDateApr and la_joinDateTime and la_appStatus in ('AP','AM') and la_cntId='" + txtName_hidden.Text.Replace("'", "''") + "' ";
            }
        }
        sda = new SqlDataAdapter(query, lcon);
        sda.Fill(DT_LeaveApplication);

        // Leave whose approved end date is the day before each day in the range. Both dates are
        // compared as style-103 text, so only the calendar day counts.
        query = "";
        for (DateTime x = DateTime.Parse(cmbFromdate.Value.ToString()); x <= DateTime.Parse(cmbDate.Value.ToString()); x = x.AddDays(1))
        {
            if (query == "")
            {
                query = "select la_cntId,la_appType,cast('" + x.ToString() + "' as datetime) as datetime from tbl_trans_LeaveApplication where (convert(varchar(10),dateadd(dd,-1,cast('" + x.ToString() + "' as datetime)),103)=convert(varchar(10),la_enddateApr,103)) and la_appStatus in ('AP','AM') and la_cntId='" + txtName_hidden.Text.Trim().Replace("'", "''") + "'";
            }
            else
            {
                query = query + "UNION ALL select la_cntId,la_appType,cast('" + x.ToString() + "' as datetime) as datetime from tbl_trans_LeaveApplication where (convert(varchar(10),dateadd(dd,-1,cast('" + x.ToString() + "' as datetime)),103)=convert(varchar(10),la_enddateApr,103)) and la_appStatus in ('AP','AM') and la_cntId='" + txtName_hidden.Text.Trim().Replace("'", "''") + "'";
            }
        }
        sda = new SqlDataAdapter(query, lcon);
        sda.Fill(DT_LeaveApplication_DayBefore);

        // Leave whose approved span contains the day after each day in the range. Row binding uses
        // this together with the previous table to judge holidays next to leave.
        query = "";
        for (DateTime x = DateTime.Parse(cmbFromdate.Value.ToString()); x <= DateTime.Parse(cmbDate.Value.ToString()); x = x.AddDays(1))
        {
            if (query == "")
            {
                query = "select la_cntId,la_appType,cast('" + x.ToString() + "' as datetime) as datetime from tbl_trans_LeaveApplication where (dateadd(dd,1,cast('" + x.ToString() + "' as datetime)) between la_startDateApr and la_enddateApr)  and la_appStatus in ('AP','AM') and la_cntId='" + txtName_hidden.Text.Trim().Replace("'", "''") + "'";
            }
            else
            {
                query = query + "UNION ALL select la_cntId,la_appType,cast('" + x.ToString() + "' as datetime) as datetime from tbl_trans_LeaveApplication where (dateadd(dd,1,cast('" + x.ToString() + "' as datetime)) between la_startDateApr and la_enddateApr)  and la_appStatus in ('AP','AM') and la_cntId='" + txtName_hidden.Text.Trim().Replace("'", "''") + "'";
            }
        }
        sda = new SqlDataAdapter(query, lcon);
        sda.Fill(DT_LeaveApplication_DayAfter);

        // Official-delay rows for each day, where the day lies between od_from and od_to or
        // matches od_to by the style-103 text comparison. Row binding reads od_type and
        // od_reportTime from these rows.
        query = "";
        for (DateTime x = DateTime.Parse(cmbFromdate.Value.ToString()); x <= DateTime.Parse(cmbDate.Value.ToString()); x = x.AddDays(1))
        {
            if (query == "")
            {
                query = "select od_cntId,od_type,od_reportTime,cast('" + x.ToString() + "' as datetime) as datetime from tbl_trans_officialdelay where ((cast('" + x.ToString() + "' as datetime) between od_from and od_to) or (convert(varchar(10),'" + x.ToString() + "',103)=convert(varchar(10),od_to,103))) and od_cntId='" + txtName_hidden.Text.Trim().Replace("'", "''") + "'";
            }
            else
            {
                query = query + "UNION ALL select od_cntId,od_type,od_reportTime,cast('" + x.ToString() + "' as datetime) as datetime from tbl_trans_officialdelay where ((cast('" + x.ToString() + "' as datetime) between od_from and od_to) or (convert(varchar(10),'" + x.ToString() + "',103)=convert(varchar(10),od_to,103))) and od_cntId='" + txtName_hidden.Text.Trim().Replace("'", "''") + "'";
            }
        }
        sda = new SqlDataAdapter(query, lcon);
        sda.Fill(DT_ODOV);

        // Leave-scheme flags. Row binding reads them by position: column 1 for PL, 2 for CL and 3
        // for SL, where "Y" or "O" lets a holiday take the leave type.
        query = "select ls_id,ls_PLcount_PSWO_PH,ls_CLcount_PSWO_PH,ls_SLcount_PSWO_PH from tbl_master_LeaveScheme";
        sda = new SqlDataAdapter(query, lcon);
        sda.Fill(DT_LeaveScheme);

        // Attendance detail rows in the date range for every employee. Row binding narrows them to
        // one month row by atd_atdID and to one day by date.
        query = "SELECT     atd_atdID, atd_dateOfAttendance, atd_InTime, atd_OutTime FROM  tbl_trans_AttendanceDetail WHERE     cast(atd_dateOfAttendance as datetime)  between cast('" + cmbFromdate.Value.ToString() + "' as datetime) and  cast('" + cmbDate.Value.ToString() + "' as datetime)";
        sda = new SqlDataAdapter(query, lcon);
        sda.Fill(DT_AttendanceDetail);

        // The connection is closed here, and the adapter last assigned is disposed.
        lcon.Close();
        sda.Dispose();
    }
    /// <summary>
    /// Maps an English weekday name to the start-time column index of a working-hour row: Monday 2,
    /// Tuesday 4, and so on in steps of two up to Sunday 14. Each end-time column sits at the index
    /// plus one. Any other text returns 0. DayOfWeek.ToString always yields English names, so the
    /// match does not depend on culture.
    /// </summary>
    int returnfieldNo(string day)
    {
        int fieldno = 0;

        if (day == "Monday")
        {
            fieldno = 2;
        }
        if (day == "Tuesday")
        {
            fieldno = 4;
        }
        if (day == "Wednesday")
        {
            fieldno = 6;
        }
        if (day == "Thursday")
        {
            fieldno = 8;
        }
        if (day == "Friday")
        {
            fieldno = 10;
        }
        if (day == "Saturday")
        {
            fieldno = 12;
        }
        if (day == "Sunday")
        {
            fieldno = 14;
        }
        return fieldno;
    }
    /// <summary>
    /// Adds a placeholder row for every day in the range that has no row in dt. Rows are treated as
    /// consecutive dates; a virtual row at x = -1 stands for the day before the start, and the day
    /// after the end closes the last gap. Example for the range 1–5 with rows for days 2 and 4: the
    /// start-to-2 gap adds day 1, the 2-to-4 gap adds day 3, and the 4-to-end gap adds day 5. If dt
    /// is empty, every day from the start to the end is added.
    /// </summary>
    DataTable getAddedtable(DataTable dt)
    {
        // Clone copies only the schema, so new rows get the same columns as the query result.
        DataTable NewTable = dt.Clone();

        for (int x = -1; x < dt.Rows.Count; x++)
        {
            // The "date" text of each row is parsed back to a DateTime, so the style-113 text must
            // be readable by DateTime.Parse under the current culture.
            DateTime fromDay = x < 0 ? DateTime.Parse(cmbFromdate.Value.ToString()).Date.AddDays(-1) : DateTime.Parse(dt.Rows[x]["date"].ToString());
            DateTime toDay = x + 1 < dt.Rows.Count ? DateTime.Parse(dt.Rows[x + 1]["date"].ToString()) : DateTime.Parse(cmbDate.Value.ToString()).Date.AddDays(1);
            // Consecutive days leave no gap; any larger step fills every day strictly between the
            // two dates.
            if (fromDay.AddDays(1) != toDay)
            {
                for (DateTime y = fromDay.AddDays(1); y < toDay; y = y.AddDays(1))
                {
                    DataRow dr = NewTable.NewRow();
                    // The display date comes from the first 12 characters of
                    // Oconverter.ArrangeDate1's output.
                    dr["date"] = Oconverter.ArrangeDate1(y.ToString()).Substring(0, 12);
                    // Positions follow the query's column order: date, atd_id, status, intime,
                    // outtime, datetime. The id "0" marks a day with no month row, and column 5
                    // gets a real DateTime so sorting places the row correctly.
                    dr["atd_id"] = "0";
                    dr[2] = "";
                    dr[3] = "";
                    dr[4] = "";
                    dr[5] = y;//datetime
                    NewTable.Rows.Add(dr);
                }
            }

        }
        // Placeholders are appended after the real rows; the DefaultView sort set by BindGrid puts
        // them in date order.
        if (NewTable.Rows.Count > 0)
        {
            for (int y = 0; y < NewTable.Rows.Count; y++)
            {
                dt.ImportRow(NewTable.Rows[y]);
            }
        }
        return dt;
    }
    /// <summary>
    /// Writes every grid row back. For each row, it sets that day's status column in the employee's
    /// month row, inserting a month row when none was updated. It then looks up the month row's id
    /// and updates or inserts the day's detail row with the in and out times typed in the grid.
    /// </summary>
    protected void btnSave_Click(object sender, EventArgs e)
    {
        DBEngine myDBEngine = new DBEngine(ConfigurationSettings.AppSettings["DBConnectionDefault"]);
        // The loop count comes from Session["mode"], set by BindGrid, and must not exceed the
        // grid's row count, or Rows[z] throws.
        for (int z = 0; z < int.Parse(Session["mode"].ToString()); z++)
        {
            Label lbl = (Label)grdUserAttendace.Rows[z].FindControl("lblId");
            // Year and month come from the row's date label and select the month row.
            string year = Convert.ToDateTime(lbl.Text.ToString()).Year.ToString();
            string month = Convert.ToDateTime(lbl.Text.ToString()).Month.ToString();
            DropDownList drpdwn = (DropDownList)grdUserAttendace.Rows[z].FindControl("cmbStatus");

            TextBox intime = (TextBox)grdUserAttendace.Rows[z].FindControl("txtINtime");
            TextBox outime = (TextBox)grdUserAttendace.Rows[z].FindControl("txtOUTtime");
           

            // The day number picks the status column, for example atd_StatusDay15 for the 15th. A
            // returned count of 0 is taken to mean no month row exists yet.
            int count = myDBEngine.SetFieldValue(" tbl_trans_attendance ", " atd_StatusDay" + DateTime.Parse(lbl.Text.ToString()).Day.ToString() + "='" + drpdwn.SelectedValue.Replace("'", "''") + "'", " atd_cntId='" + txtName_hidden.Text.Replace("'", "''") + "' and atd_year='" + year.Trim() + "' and atd_Month='" + month.Trim() + "'");
            if (count == 0)
            {
                myDBEngine.InsurtFieldValue(" tbl_trans_attendance ", " atd_cntId,atd_year,atd_Month,atd_StatusDay" + DateTime.Parse(lbl.Text.ToString()).Day.ToString() + "", "'" + txtName_hidden.Text.Replace("'", "''") + "','" + year.Trim() + "','" + month.Trim() + "','" + drpdwn.SelectedValue.ToString().Trim().Replace("'", "''") + "'");
            }

            // Month row id. The code treats "n" in the first cell as no row found, and then skips
            // the detail write.
            string[,] data = myDBEngine.GetFieldValue(" tbl_trans_attendance ", " atd_id ", " atd_cntId='" + txtName_hidden.Text.Replace("'", "''") + "' and atd_Month='" + month + "' and atd_year='" + year + "'", 1);
            if (data[0, 0] != "n")
            {
                Converter converter = new Converter();
                // Day converted by DateConverterFromMMtoDD into the form used to match the detail
                // row's date.
                string oDate = converter.DateConverterFromMMtoDD(lbl.Text, "mm/dd/yyyy");

                // Updates the detail row whose date matches this day by style-101 text and whose
                // parent is this month row; a count of 0 leads to an insert.
                count = myDBEngine.SetFieldValue(" tbl_trans_AttendanceDetail ", " atd_InTime='" + intime.Text.Replace("'", "''") + "',atd_OutTime='" + outime.Text.Replace("'", "''") + "' ", " convert(varchar(10), atd_dateOfAttendance,101)=convert(varchar(10),'" + oDate + "',101) and atd_atdID="+data[0,0]);
                if (count == 0)
                {
                    // New detail rows record getdate() and the session user id as creator.
                    myDBEngine.InsurtFieldValue(" tbl_trans_AttendanceDetail ", " atd_atdId,atd_dateOfAttendance, atd_InTime,atd_OutTime,CreateDate,CreateUser ", data[0, 0] + ",'"+lbl.Text+"','" + intime.Text.Replace("'", "''") + "','" + outime.Text.Replace("'", "''")+ "',getdate(),"+System.Web.HttpContext.Current.Session["userid"].ToString());

                }
            }


        }
        // After saving, the mode count is cleared, the grid is emptied, Save is hidden and the
        // client gets PageLoad('n'), so a new Show is needed to see data again.
        Session["mode"] = "";
        DataTable dt = new DataTable();
        grdUserAttendace.DataSource = dt;
        grdUserAttendace.DataBind();
        btnSave.Visible = false;
        Page.ClientScript.RegisterStartupScript(this.GetType(), "test", "<script language='javascript'>PageLoad('n');</script>");
    }
    /// <summary>
    /// Fills one grid row's status and times. A non-empty stored status in the month row wins, with
    /// times from the matching detail row. Otherwise the status is derived in this order: leave
    /// covering the day, then a holiday on the employee's schedule, then an official-delay entry,
    /// and finally the schedule itself (present, or WO when no start time is set). The DataTables
    /// from AttendanceRelatedData must already be filled.
    /// </summary>
    protected void grdUserAttendace_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        // Reset for each row, since the fields are shared by all rows of the grid.
        attendanceStatus ="";
        inTime ="";
        outTime="";
        if (e.Row.RowType == DataControlRowType.DataRow)
        {
            LeaveType = "";
            LeaveValue = "";
            DBEngine myDBEngine = new DBEngine(ConfigurationManager.AppSettings["DBConnectionDefault"]);
            DropDownList cmbStatusNew = (DropDownList)e.Row.FindControl("cmbStatus");
            TextBox intimenew = (TextBox)e.Row.FindControl("txtINtime");
            TextBox outTimenew = (TextBox)e.Row.FindControl("txtOUTtime");
            Label lbl = (Label)e.Row.FindControl("lblId");

            // Weekday of the row's date picks the schedule columns. For example, Wednesday gives
            // statrNo 6 and endno 7.
            dayOfWeek = Convert.ToDateTime(lbl.Text.ToString()).DayOfWeek.ToString();
            statrNo = returnfieldNo(dayOfWeek);
            endno = statrNo + 1;


            // Month and year from the row's date pick its month row out of DT_Attendance.
            string filterExpresion = " atd_Month='" + DateTime.Parse(lbl.Text).Month.ToString() + "' and atd_year='" + DateTime.Parse(lbl.Text).Year.ToString() + "'";


            DataRow[] dr = DT_Attendance.Select(filterExpresion);//if exists
            // Column for this day, for example atd_StatusDay15 on the 15th.
            string statusColumn = "atd_StatusDay" + Convert.ToDateTime(lbl.Text).Day.ToString().Trim();

            // Derived only when there is no month row or that day's column is empty. BindGrid's
            // 'P' default does not apply to this raw table.
            if ((dr.Length <= 0) || (dr[0][statusColumn].ToString() == ""))
            {
                filterExpresion = " ID='" + txtName_hidden.Text.Trim() + "'";
                // The employee's CTC row; it must exist, because drEmp[0] is read without a length
                // check.
                DataRow[] drEmp = DT_employeeWorkingShedule.Select(filterExpresion);
                DataRow[] drWORK;

                // An empty schedule id means the employee follows the schedule flagged as default.
                if (drEmp[0]["workingID"].ToString() == "")//if default 
                {
                    filterExpresion = " wor_isThisTheDefaultWorkingHourSchedule='Y'";
     

                    drWORK = DT_WorkingHour.Select(filterExpresion);
                   
                }
                else//if not default
                {
                    // The employee's own schedule; when no row has that wor_id, the default
                    // schedule is used instead.
                    filterExpresion = "wor_id='" + drEmp[0]["workingID"].ToString().Trim() + "'";
                   

                    drWORK = DT_WorkingHour.Select(filterExpresion);
                    if (drWORK.Length > 0)
                    {
                        filterExpresion = "";
                    }
                    else
                    {
                        filterExpresion = " wor_isThisTheDefaultWorkingHourSchedule='Y'";
                        drWORK = DT_WorkingHour.Select(filterExpresion);
                        
                    }
                }

                // Approved leave rows tagged with this row's date; the label text must match the
                // "datetime" value for Select to find them.
                filterExpresion = " datetime='" + lbl.Text.Trim() + "'";
                DataRow[] drLP = DT_LeaveApplication.Select(filterExpresion);

                if (drLP.Length > 0)// leave part
                {
                    DateTime dt = DateTime.Parse(lbl.Text);
                    // Only calendar dates are compared. A day on or before the approved end date
                    // counts as leave, while a later day still before the join date goes to the
                    // holiday and delay checks below.
                    if (Convert.ToDateTime(dt.ToString("MM/dd/yyyy")) <= Convert.ToDateTime(Convert.ToDateTime(drLP[0]["la_EndDateApr"]).ToString("MM/dd/yyyy")))
                    {
                        // Consideration "L" shows the leave type as the status. Any other value
                        // marks the day present with schedule times, and keeps the leave type in
                        // LeaveValue with LeaveType "C".
                        if (drLP[0]["la_consideration"].ToString().Trim() == "L")
                        {
                            attendanceStatus = drLP[0]["la_appType"].ToString();
                            LeaveType = "L";
                        }
                        else
                        {
                            attendanceStatus = "P";
                            LeaveType = "C";
                            LeaveValue = drLP[0]["la_appType"].ToString();
                            inTime = drWORK[0][statrNo].ToString();
                            outTime = drWORK[0][endno].ToString();
                        }
                    }
                    else
                    {
                        // Holiday only when it is attached to the schedule chosen above for this
                        // employee.
                        filterExpresion = " holw_workId=" + drWORK[0]["wor_id"].ToString().Trim() + " and hol_DateOfHoliday='" + lbl.Text + "'";
                       
                        DataRow[] valueH = DT_Holiday.Select(filterExpresion);
                        if (valueH.Length > 0)//leavePart
                        {
                            filterExpresion = " datetime='" + lbl.Text + "'";
                            // Leave touching this day from either side: ending the day before, or
                            // covering the day after.
                            DataRow[] LvApl_Acc_Dby = DT_LeaveApplication_DayBefore.Select(filterExpresion); //Day before 
                            DataRow[] LvApl_Acc_Dfr = DT_LeaveApplication_DayAfter.Select(filterExpresion); //Day after 

                            // Leave scheme rows chosen by the employee's emp_totalLeavePA.
                            filterExpresion = "ls_id=" + drEmp[0]["emp_totalLeavePA"].ToString();
                            DataRow[] LeaveSchemeDay = DT_LeaveScheme.Select(filterExpresion);

                            // A holiday with no adjacent leave stays a paid holiday with no times.
                            if (LvApl_Acc_Dby.Length <= 0 && LvApl_Acc_Dfr.Length <= 0)
                            {
                                attendanceStatus = "PH";
                                inTime ="";
                                outTime="";
                            }
                            else if (LvApl_Acc_Dby.Length > 0 && LvApl_Acc_Dfr.Length > 0)
                            {
                                // Leave on both sides: the day-before leave type decides. If its
                                // scheme flag (PL column 1, CL 2, SL 3) is "Y" or "O", the holiday
                                // takes that type, otherwise it stays PH. For example, CL on both
                                // sides with CL flag "Y" shows "CL"; type "A" gives "A".
                                if (LvApl_Acc_Dby[0][1].ToString().Trim() == "PL")
                                {
                                    if (LeaveSchemeDay[0][1].ToString() == "Y")
                                    {
                                        attendanceStatus = LvApl_Acc_Dby[0][1].ToString();
                                    }
                                    else if (LeaveSchemeDay[0][1].ToString() == "O")
                                    {
                                        if (LvApl_Acc_Dby.Length > 0 && LvApl_Acc_Dfr.Length > 0)
                                        {
                                            attendanceStatus = LvApl_Acc_Dby[0][1].ToString();
                                        }
                                        else
                                        {
                                            attendanceStatus = "PH";
                                        }
                                    }
                                    else
                                    {
                                        attendanceStatus = "PH";
                                    }
                                }
                                else if (LvApl_Acc_Dby[0][1].ToString().Trim() == "CL")
                                {
                                    if (LeaveSchemeDay[0][2].ToString() == "Y")
                                    {
                                        attendanceStatus = LvApl_Acc_Dby[0][1].ToString();
                                    }
                                    else if (LeaveSchemeDay[0][2].ToString() == "O")
                                    {
                                        if (LvApl_Acc_Dby.Length > 0 && LvApl_Acc_Dfr.Length > 0)
                                        {
                                            attendanceStatus = LvApl_Acc_Dby[0][1].ToString();
                                        }
                                        else
                                        {
                                            attendanceStatus = "PH";
                                        }
                                    }
                                    else
                                    {
                                        attendanceStatus = "PH";
                                    }
                                }
                                else if (LvApl_Acc_Dby[0][1].ToString().Trim() == "SL")
                                {
                                    if (LeaveSchemeDay[0][3].ToString() == "Y")
                                    {
                                        attendanceStatus = LvApl_Acc_Dby[0][1].ToString();
                                    }
                                    else if (LeaveSchemeDay[0][3].ToString() == "O")
                                    {
                                        if (LvApl_Acc_Dby.Length > 0 && LvApl_Acc_Dfr.Length > 0)
                                        {
                                            attendanceStatus = LvApl_Acc_Dby[0][1].ToString();
                                        }
                                        else
                                        {
                                            attendanceStatus = "PH";
                                        }
                                    }
                                    else
                                    {
                                        attendanceStatus = "PH";
                                    }
                                }
                                else if (LvApl_Acc_Dby[0][1].ToString().Trim() == "A")
                                {
                                    attendanceStatus = "A";
                                }
                            }
                            else if (LvApl_Acc_Dby.Length > 0 && LvApl_Acc_Dfr.Length <= 0)
                            {
                                // Leave only the day before: the holiday takes that leave type
                                // only when its scheme flag is "Y", otherwise PH, and type "A"
                                // gives "A".
                                if (LvApl_Acc_Dby[0][1].ToString().Trim() == "PL")
                                {
                                    if (LeaveSchemeDay[0][1].ToString() == "Y")
                                    {
                                        attendanceStatus = LvApl_Acc_Dby[0][1].ToString();
                                    }
                                    else
                                    {
                                        attendanceStatus = "PH";
                                    }
                                }
                                if (LvApl_Acc_Dby[0][1].ToString().Trim() == "CL")
                                {
                                    if (LeaveSchemeDay[0][2].ToString() == "Y")
                                    {
                                        attendanceStatus = LvApl_Acc_Dby[0][1].ToString();
                                    }
                                    else
                                    {
                                        attendanceStatus = "PH";
                                    }
                                }
                                if (LvApl_Acc_Dby[0][1].ToString().Trim() == "SL")
                                {
                                    if (LeaveSchemeDay[0][3].ToString() == "Y")
                                    {
                                        attendanceStatus = LvApl_Acc_Dby[0][1].ToString();
                                    }
                                    else
                                    {
                                        attendanceStatus = "PH";
                                    }
                                }
                                else if (LvApl_Acc_Dby[0][1].ToString().Trim() == "A")
                                {
                                    attendanceStatus = "A";
                                }
                            }
                            else if (LvApl_Acc_Dby.Length <= 0 && LvApl_Acc_Dfr.Length > 0)
                            {
                                // Leave only the day after: the same rule as above, using the
                                // day-after leave type.
                                if (LvApl_Acc_Dfr[0][1].ToString().Trim() == "PL")
                                {
                                    if (LeaveSchemeDay[0][1].ToString() == "Y")
                                    {
                                        attendanceStatus = LvApl_Acc_Dfr[0][1].ToString();
                                    }
                                    else
                                    {
                                        attendanceStatus = "PH";
                                    }
                                }
                                if (LvApl_Acc_Dfr[0][1].ToString().Trim() == "CL")
                                {
                                    if (LeaveSchemeDay[0][2].ToString() == "Y")
                                    {
                                        attendanceStatus = LvApl_Acc_Dfr[0][1].ToString();
                                    }
                                    else
                                    {
                                        attendanceStatus = "PH";
                                    }
                                }
                                if (LvApl_Acc_Dfr[0][1].ToString().Trim() == "SL")
                                {
                                    if (LeaveSchemeDay[0][3].ToString() == "Y")
                                    {
                                        attendanceStatus = LvApl_Acc_Dfr[0][1].ToString();
                                    }
                                    else
                                    {
                                        attendanceStatus = "PH";
                                    }
                                }
                                else if (LvApl_Acc_Dfr[0][1].ToString().Trim() == "A")
                                {
                                    attendanceStatus = "A";
                                }
                            }
                        }
                        else// od or ov part
                        {
                            // No holiday: an official-delay entry on this day gives OD or OV.
                            filterExpresion = " datetime='" + lbl.Text + "'";
                            DataRow[] OD_OV = DT_ODOV.Select(filterExpresion);
                            if (OD_OV.Length > 0)
                            {
                                // OD takes its in-time from the reported time; OV uses the
                                // schedule's start time. Both use the schedule's end time.
                                if (OD_OV[0]["od_type"].ToString().Trim() == "OD")
                                {
                                    attendanceStatus = "OD";
                                    inTime = OD_OV[0]["od_reportTime"].ToString();
                                }
                                else
                                {
                                    attendanceStatus = "OV";
                                    inTime = drWORK[0][statrNo].ToString();
                                }
                                outTime = drWORK[0][endno].ToString();
                            }
                            else // present , W/O part
                            {
                                // Nothing else applies: schedule times are used, and an empty
                                // start time for this weekday marks a weekly off.
                                inTime = drWORK[0][statrNo].ToString();
                                outTime = drWORK[0][endno].ToString();

                                if (inTime == "")
                                    attendanceStatus = "WO";
                                else
                                    attendanceStatus = "P";
                            }

                        }
                    }
                }
                else
                {
                    // No leave covers the day: the same holiday, delay and schedule checks as
                    // above, applied directly.
                    filterExpresion = " holw_workId=" + drWORK[0]["wor_id"].ToString().Trim() + " and hol_DateOfHoliday='" + lbl.Text + "'";
                   
                    
                    DataRow[] valueH = DT_Holiday.Select(filterExpresion);
                    if (valueH.Length > 0)//leavePart
                    {
                        filterExpresion = " datetime='" + lbl.Text + "'";
                        DataRow[] LvApl_Acc_Dby = DT_LeaveApplication_DayBefore.Select(filterExpresion); //Day before 
                        DataRow[] LvApl_Acc_Dfr = DT_LeaveApplication_DayAfter.Select(filterExpresion); //Day after 

                        filterExpresion = "ls_id=" + drEmp[0]["emp_totalLeavePA"].ToString();
                        DataRow[] LeaveSchemeDay = DT_LeaveScheme.Select(filterExpresion);

                        if (LvApl_Acc_Dby.Length <= 0 && LvApl_Acc_Dfr.Length <= 0)
                        {
                            attendanceStatus = "PH";
                            inTime = "";
                            outTime = "";
                        }
                        else if (LvApl_Acc_Dby.Length > 0 && LvApl_Acc_Dfr.Length > 0)
                        {
                            if (LvApl_Acc_Dby[0][1].ToString().Trim() == "PL")
                            {
                                if (LeaveSchemeDay[0][1].ToString() == "Y")
                                {
                                    attendanceStatus = LvApl_Acc_Dby[0][1].ToString();
                                }
                                else if (LeaveSchemeDay[0][1].ToString() == "O")
                                {
                                    if (LvApl_Acc_Dby.Length > 0 && LvApl_Acc_Dfr.Length > 0)
                                    {
                                        attendanceStatus = LvApl_Acc_Dby[0][1].ToString();
                                    }
                                    else
                                    {
                                        attendanceStatus = "PH";
                                    }
                                }
                                else
                                {
                                    attendanceStatus = "PH";
                                }
                            }
                            else if (LvApl_Acc_Dby[0][1].ToString().Trim() == "CL")
                            {
                                if (LeaveSchemeDay[0][2].ToString() == "Y")
                                {
                                    attendanceStatus = LvApl_Acc_Dby[0][1].ToString();
                                }
                                else if (LeaveSchemeDay[0][2].ToString() == "O")
                                {
                                    if (LvApl_Acc_Dby.Length > 0 && LvApl_Acc_Dfr.Length > 0)
                                    {
                                        attendanceStatus = LvApl_Acc_Dby[0][1].ToString();
                                    }
                                    else
                                    {
                                        attendanceStatus = "PH";
                                    }
                                }
                                else
                                {
                                    attendanceStatus = "PH";
                                }
                            }
                            else if (LvApl_Acc_Dby[0][1].ToString().Trim() == "SL")
                            {
                                if (LeaveSchemeDay[0][3].ToString() == "Y")
                                {
                                    attendanceStatus = LvApl_Acc_Dby[0][1].ToString();
                                }
                                else if (LeaveSchemeDay[0][3].ToString() == "O")
                                {
                                    if (LvApl_Acc_Dby.Length > 0 && LvApl_Acc_Dfr.Length > 0)
                                    {
                                        attendanceStatus = LvApl_Acc_Dby[0][1].ToString();
                                    }
                                    else
                                    {
                                        attendanceStatus = "PH";
                                    }
                                }
                                else
                                {
                                    attendanceStatus = "PH";
                                }
                            }
                            else if (LvApl_Acc_Dby[0][1].ToString().Trim() == "A")
                            {
                                attendanceStatus = "A";
                            }
                        }
                        else if (LvApl_Acc_Dby.Length > 0 && LvApl_Acc_Dfr.Length <= 0)
                        {
                            if (LvApl_Acc_Dby[0][1].ToString().Trim() == "PL")
                            {
                                if (LeaveSchemeDay[0][1].ToString() == "Y")
                                {
                                    attendanceStatus = LvApl_Acc_Dby[0][1].ToString();
                                }
                                else
                                {
                                    attendanceStatus = "PH";
                                }
                            }
                            if (LvApl_Acc_Dby[0][1].ToString().Trim() == "CL")
                            {
                                if (LeaveSchemeDay[0][2].ToString() == "Y")
                                {
                                    attendanceStatus = LvApl_Acc_Dby[0][1].ToString();
                                }
                                else
                                {
                                    attendanceStatus = "PH";
                                }
                            }
                            if (LvApl_Acc_Dby[0][1].ToString().Trim() == "SL")
                            {
                                if (LeaveSchemeDay[0][3].ToString() == "Y")
                                {
                                    attendanceStatus = LvApl_Acc_Dby[0][1].ToString();
                                }
                                else
                                {
                                    attendanceStatus = "PH";
                                }
                            }
                            else if (LvApl_Acc_Dby[0][1].ToString().Trim() == "A")
                            {
                                attendanceStatus = "A";
                            }
                        }
                        else if (LvApl_Acc_Dby.Length <= 0 && LvApl_Acc_Dfr.Length > 0)
                        {
                            if (LvApl_Acc_Dfr[0][1].ToString().Trim() == "PL")
                            {
                                if (LeaveSchemeDay[0][1].ToString() == "Y")
                                {
                                    attendanceStatus = LvApl_Acc_Dfr[0][1].ToString();
                                }
                                else
                                {
                                    attendanceStatus = "PH";
                                }
                            }
                            if (LvApl_Acc_Dfr[0][1].ToString().Trim() == "CL")
                            {
                                if (LeaveSchemeDay[0][2].ToString() == "Y")
                                {
                                    attendanceStatus = LvApl_Acc_Dfr[0][1].ToString();
                                }
                                else
                                {
                                    attendanceStatus = "PH";
                                }
                            }
                            if (LvApl_Acc_Dfr[0][1].ToString().Trim() == "SL")
                            {
                                if (LeaveSchemeDay[0][3].ToString() == "Y")
                                {
                                    attendanceStatus = LvApl_Acc_Dfr[0][1].ToString();
                                }
                                else
                                {
                                    attendanceStatus = "PH";
                                }
                            }
                            else if (LvApl_Acc_Dfr[0][1].ToString().Trim() == "A")
                            {
                                attendanceStatus = "A";
                            }
                        }
                    }
                    else// od or ov part
                    {
                        filterExpresion = " datetime='" + lbl.Text + "'";
                        DataRow[] OD_OV = DT_ODOV.Select(filterExpresion);
                        if (OD_OV.Length > 0)
                        {
                            if (OD_OV[0]["od_type"].ToString().Trim() == "OD")
                            {
                                attendanceStatus = "OD";
                                inTime = OD_OV[0]["od_reportTime"].ToString();
                            }
                            else
                            {
                                attendanceStatus = "OV";
                                inTime = drWORK[0][statrNo].ToString();
                            }
                            outTime = drWORK[0][endno].ToString();
                        }
                        else // present , W/O part
                        {
                            inTime = drWORK[0][statrNo].ToString();
                            outTime = drWORK[0][endno].ToString();

                            if (inTime == "")
                                attendanceStatus = "WO";
                            else
                                attendanceStatus = "P";
                        }
                    }
                }

                // The derived status must be one of cmbStatus's item values; setting SelectedValue
                // to a value that is not in the list throws.
                cmbStatusNew.SelectedValue = attendanceStatus;
                intimenew.Text = inTime;
                outTimenew.Text = outTime;
            }
            else
            {
                // The stored status is read by position: Day + 3 assumes day 1's status is the
                // fifth column of tbl_trans_attendance. For example, the 15th reads index 18.
                cmbStatusNew.SelectedValue = dr[0][DateTime.Parse(lbl.Text).Day + 3].ToString().Trim();
                
                // Detail rows of this month row; the loop below keeps the times of the one dated
                // this day, and if several match, the last one wins.
                filterExpresion = "  atd_atdID='" + dr[0]["atd_id"].ToString() + "'";
                DataRow[] dr_AD = DT_AttendanceDetail.Select(filterExpresion);
               
               for (int zz = 0; zz < dr_AD.Length;zz++ )
               {
                   if (Convert.ToDateTime(dr_AD[zz]["atd_dateOfAttendance"].ToString()).ToString("MM/dd/yyyy") == DateTime.Parse(lbl.Text).ToString("MM/dd/yyyy"))
                   {
                       intimenew.Text = dr_AD[zz]["atd_InTime"].ToString();
                       outTimenew.Text = dr_AD[zz]["atd_OutTime"].ToString();
                   }
               }
            }
        }
    }
    /// <summary>
    /// Clicking the same column again flips ASC to DESC; any other column, or a second click after
    /// DESC, sorts ascending. BindGrid then reloads all data with the new sort.
    /// </summary>
    protected void grdUserAttendace_Sorting(object sender, GridViewSortEventArgs e)
    {
        if (this.ViewState["SortExpr"].ToString() == e.SortExpression.ToString() + " ASC")
        {
            this.ViewState["SortExpr"] = e.SortExpression + " DESC";
        }
        else
        {
            this.ViewState["SortExpr"] = e.SortExpression + " ASC";
        }
        BindGrid();
    }
}
