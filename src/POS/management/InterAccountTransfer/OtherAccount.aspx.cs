/*
 * Builds an inter-account transfer as a journal voucher and stages it in two per-user XML files
 * before posting it to the database. Page_Load works out both file paths from the user id, the
 * segment and the selected date, and OnLoadBindGrid reloads the grid from them on every request.
 * Grid callbacks pass Add, Save and Discard commands to AddData_ToGrid, Save_Records and
 * Discard_All. AddData_ToGrid appends a debit and credit row pair to the detail file and one
 * summary row to the display file. The direction of each pair comes from Session["DrCr"], which
 * only the source-account balance callback sets, so that lookup must run before an Add. Row
 * deletion removes one summary row and the detail rows whose RefId matches its CashReportID.
 */
using System;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.IO;
using System.Collections.Generic;
using DevExpress.Web.ASPxGridView;
using DevExpress.Web.ASPxMenu;
using DevExpress.Web.ASPxTabControl;
using DevExpress.Web.ASPxClasses;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.ASPxPager;
using DevExpress.Web.ASPxCallbackPanel;
using DevExpress.Web.ASPxPopupControl;
using System.Data.SqlTypes;

public partial class management_InterAccountTransfer_OtherAccount : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    #region Property
    /// <summary>
    /// Next CashReportID to write into the detail XML file, kept in ViewState. The getter unboxes,
    /// so reading it before any value has been set throws instead of returning 0.
    /// </summary>
    public int PCounter
    {
        get
        {
            return (int)ViewState["Counter"];
        }
        set
        {
            ViewState["Counter"] = value;
        }
    }
    /// <summary>
    /// Branch counter kept in ViewState under "BranchCounter"; as with the other int and decimal
    /// properties here, reading it before it is set throws on the unboxing cast.
    /// </summary>
    public int PBranch
    {
        get
        {
            return (int)ViewState["BranchCounter"];
        }
        set
        {
            ViewState["BranchCounter"] = value;
        }
    }
    public int PNonBranch
    {
        get
        {
            return (int)ViewState["NonBranchCounter"];
        }
        set
        {
            ViewState["NonBranchCounter"] = value;
        }
    }
    /// <summary>
    /// Running debit total. Every BindGrid overload resets it to 0, and so does a row deletion, so
    /// it only covers work done later in the same request.
    /// </summary>
    public decimal TotalDebit
    {
        get
        {
            return (decimal)ViewState["TotalDebit"];
        }
        set
        {
            ViewState["TotalDebit"] = value;
        }
    }
    public decimal TotalCredit
    {
        get
        {
            return (decimal)ViewState["TotalCredit"];
        }
        set
        {
            ViewState["TotalCredit"] = value;
        }
    }
    /// <summary>
    /// Company id copied from Session["LastCompany"] on the first load. It survives postbacks in
    /// ViewState and feeds the balance lookups.
    /// </summary>
    public string PCompanyID
    {
        get
        {
            return (string)ViewState["CompanyID"];
        }
        set
        {
            ViewState["CompanyID"] = value;
        }
    }
    /// <summary>
    /// exch_internalId of the company's exchange segment, taken from the first row of the segment
    /// query on the first load. It is passed as the segment to the balance lookups.
    /// </summary>
    public string PCurrentSegment
    {
        get
        {
            return (string)ViewState["CurrentSegment"];
        }
        set
        {
            ViewState["CurrentSegment"] = value;
        }
    }
    public string PUserID
    {
        get
        {
            return (string)ViewState["UserID"];
        }
        set
        {
            ViewState["UserID"] = value;
        }
    }
    public string PFinYear
    {
        get
        {
            return (string)ViewState["FinYear"];
        }
        set
        {
            ViewState["FinYear"] = value;
        }
    }
    public string PBranchID
    {
        get
        {
            return (string)ViewState["BranchID"];
        }
        set
        {
            ViewState["BranchID"] = value;
        }
    }
    /// <summary>
    /// Unlike the other properties this one lives in Session, not ViewState, under the key that
    /// Page_RefreshAllSessionOrHiddenField nulls on the first load.
    /// </summary>
    public string PXMLPATH
    {
        get
        {
            return (string)Session["CashBankVoucherFile_XMLPATH"];
        }
        set
        {
            Session["CashBankVoucherFile_XMLPATH"] = value;
        }
    }
    /// <summary>
    /// Payment total kept in ViewState. The getter unboxes, so it must be set before it is read.
    /// </summary>
    public decimal TotalPayment
    {
        get
        {
            return (decimal)ViewState["TotalPayment"];
        }
        set
        {
            ViewState["TotalPayment"] = value;
        }
    }
    #endregion
    #region Connection Object
    /// <summary>
    /// Per-request working objects: a new page instance is built for each request, so these start
    /// empty every time.
    /// </summary>
    DataTable DtCurrentSegment = new DataTable();
    /// <summary>
    /// Database helper built from the DBConnectionDefault app setting. Save_Records opens its own
    /// SqlConnection from the same setting.
    /// </summary>
    DBEngine oDBEngine = new DBEngine(ConfigurationManager.AppSettings["DBConnectionDefault"]);
    Converter objConverter = new Converter();
    DataTable dtXML = new DataTable();
    DataTable DtTable = new DataTable();
    DataTable dtReport = new DataTable();
    DataTable TempDt = new DataTable();
    #endregion
    /// <summary>
    /// Clears the grid by binding a null source, which makes it render with no rows. Both totals
    /// are reset as well.
    /// </summary>
    private void BindGrid(ASPxGridView Grid)
    {
        TotalDebit = 0;
        TotalCredit = 0;
        Grid.DataSource = null;
        Grid.DataBind();
    }
    /// <summary>
    /// Binds the DataSet only when it holds at least one table; otherwise the grid is emptied as in
    /// the overload above.
    /// </summary>
    private void BindGrid(ASPxGridView Grid, DataSet Ds)
    {
        TotalCredit = 0;
        TotalDebit = 0;
        if (Ds.Tables.Count > 0)
        {
            Grid.DataSource = Ds;
            Grid.DataBind();
        }
        else
        {
            Grid.DataSource = null;
            Grid.DataBind();
        }
    }
    /// <summary>
    /// Binds the table only when it has rows, so an empty table and a missing source both leave the
    /// grid empty.
    /// </summary>
    private void BindGrid(ASPxGridView Grid, DataTable Dt)
    {
        TotalCredit = 0;
        TotalDebit = 0;
        if (Dt.Rows.Count > 0)
        {
            Grid.DataSource = Dt;
            Grid.DataBind();
        }
        else
        {
            Grid.DataSource = null;
            Grid.DataBind();
        }
    }
    /// <summary>
    /// Sorts the first table on EntryDateTime, so WhichSort must be a valid sort direction. For
    /// example, "DESC" gives the sort "EntryDateTime DESC", which lists the newest entry first.
    /// Both the detail and the display schemas have this column.
    /// </summary>
    private void BindGrid(ASPxGridView Grid, DataSet Ds, string WhichSort)
    {
        TotalCredit = 0;
        TotalDebit = 0;
        DataView dv = new DataView(Ds.Tables[0]);
        dv.Sort = "EntryDateTime " + WhichSort;
        Grid.DataSource = dv;
        Grid.DataBind();
    }
    /// <summary>
    /// Same sort as the DataSet overload, applied directly to a table.
    /// </summary>
    private void BindGrid(ASPxGridView Grid, DataTable Dt, string WhichSort)
    {
        TotalCredit = 0;
        TotalDebit = 0;
        DataView dv = new DataView(Dt);
        dv.Sort = "EntryDateTime " + WhichSort;
        Grid.DataSource = dv;
        Grid.DataBind();
    }
    /// <summary>
    /// Static, so one copy is shared by every instance of this page in the process. Page_Load sets
    /// both to 0 on each first load.
    /// </summary>
    private static int ReptID, ID;
    private string ForJournalDate;
    private string JournalEntryID;
    private int NoofRowsAffected;
    private string CurrentSegment;
    private string CompanyID;
    private bool Lock;
    /// <summary>
    /// Relative path of the detail XML file. It is recomputed in every Page_Load from the user, the
    /// segment and the selected date.
    /// </summary>
    private string JournalVoucherFile_XMLPATH;
    private string JournalVoucherFile_VALIDATEXMLPATH;
    /// <summary>
    /// Returns true only when Convert.ToInt32 accepts the text. "12" gives true; "12.5", "" and
    /// values outside the int range give false because they throw. A null string converts to 0 and
    /// so gives true.
    /// </summary>
    private bool IsNumeric(string value)
    {
        try
        {
            Convert.ToInt32(value);
            return true;
        }
        catch
        {
            return false;
        }
    }
    /// <summary>
    /// Checks page access only on the first request, using the full request URL.
    /// </summary>
    protected void Page_PreInit(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            string MyPageName = HttpContext.Current.Request.Url.ToString();
            oDBEngine.Call_CheckPageaccessebility(MyPageName);
        }
    }
    /// <summary>
    /// Sets up the page on every request and ends by rebuilding the grid from the staged XML files.
    /// The heavier setup (mode, company, default date, segment) runs only on the first load.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        // Without a logged-in user it only queues the client SignOff script and returns, so the
        // file paths are never computed and the grid is not bound.
        if (HttpContext.Current.Session["userid"] == null)
        {
            Page.ClientScript.RegisterStartupScript(GetType(), "SighOff", "<script>SignOff();</script>");
            return;
        }

        // Looks up the name of the user's last segment. Indexing [0] requires at least one value
        // to come back.
        String[] SegmentName = oDBEngine.GetFieldValue1("tbl_master_segment", "Seg_Name", "Seg_id=" + HttpContext.Current.Session["userlastsegment"], 1);

        ViewState["SegmentName"] = SegmentName[0];
        Page.ClientScript.RegisterStartupScript(GetType(), "heightL", "<script>height();</script>");
        // Edit-time amounts are cleared on every request, postbacks included.
        ViewState["DebitWhenEdit"] = null;
        ViewState["CreditWhenEdit"] = null;
        // Reads Session["PageAccess"] unconditionally, so that key must be present for any
        // logged-in request.
        String UserRight = HttpContext.Current.Session["PageAccess"].ToString();
        CurrentSegment = HttpContext.Current.Session["userlastsegment"].ToString();
        CompanyID = HttpContext.Current.Session["LastCompany"].ToString();
        if (!IsPostBack)
        {
            Page.ClientScript.RegisterStartupScript(GetType(), "heightL", "<script>height();</script>");
            // The reset runs before hdn_Mode is set because it nulls hdn_Mode itself; in the other
            // order, the mode would be wiped.
            Page_RefreshAllSessionOrHiddenField();
            hdn_Mode.Value = "Entry";
            PCompanyID = HttpContext.Current.Session["LastCompany"].ToString();
            PUserID = HttpContext.Current.Session["userid"].ToString();
            PFinYear = HttpContext.Current.Session["LastFinYear"].ToString();

            //Get Current Segment For Add (Segment Name and ID)
            DtCurrentSegment = oDBEngine.GetDataTable("(select exch_internalId, isnull((select exh_shortName from tbl_master_Exchange where exh_cntId=tbl_master_companyExchange.exch_exchId)+'-'+exch_segmentId,exch_membershiptype) as Segment from tbl_master_companyExchange where exch_compid in (select top 1 ls_lastCompany from tbl_trans_Lastsegment where ls_lastSegment=" + Session["userlastsegment"].ToString() + " and ls_userid=" + Session["UserID"].ToString() + ") and exch_compId='" + HttpContext.Current.Session["LastCompany"].ToString() + "') as D", "*", " Segment in(select seg_name from tbl_master_segment where seg_id=" + Session["userlastsegment"].ToString() + ")");
            // Rows[0] requires the segment query to return at least one row; with none, the first
            // load throws here.
            PCurrentSegment = DtCurrentSegment.Rows[0][0].ToString();
            hdn_CurrentSegment.Value = DtCurrentSegment.Rows[0][0].ToString();
            DataTable CompName = oDBEngine.GetDataTable("tbl_master_companyExchange", "isnull((select exh_shortName from tbl_master_Exchange where exh_cntId=tbl_master_companyExchange.exch_exchId)+'-'+exch_segmentId,exch_membershiptype) as CompSegmentName", "exch_compID='" + PCompanyID + "' and  exch_internalID=" + PCurrentSegment);
            // Hidden value in the form "id~name", with hyphens in the name padded by spaces. For
            // example, id 7 and name A-B become "7~A - B".
            hdn_SegID_SegmentName.Value = PCurrentSegment + "~" + CompName.Rows[0][0].ToString().Replace("-", " - ");
            if (Session["StrQuery"] != null)
            {
                Session["StrQuery"] = null;
            }
            // The date editor's format string comes from the shared converter.
            tDate.EditFormatString = objConverter.GetDateFormat("Date");
            String EndDates = null;
            // The default voucher date is the financial year end if that date is earlier than the
            // server date; otherwise it is the server date. The date is built as month/day/year
            // text and parsed back.
            ForJournalDate = Session["FinYearEnd"].ToString();
            if (Convert.ToDateTime(ForJournalDate).Date < oDBEngine.GetDate().Date)
            {
                EndDates = Convert.ToDateTime(ForJournalDate).Month.ToString() + "/" + Convert.ToDateTime(ForJournalDate).Day.ToString() + "/" + Convert.ToDateTime(ForJournalDate).Year.ToString();
            }
            else
            {
                EndDates = oDBEngine.GetDate().Month.ToString() + "/" + oDBEngine.GetDate().Day.ToString() + "/" + oDBEngine.GetDate().Year.ToString();
            }
            tDate.Value = Convert.ToDateTime(EndDates);

            // With an id in the query string, the segment is taken from PCurrentSegment and the
            // client narration field is switched off.
            if (Request.QueryString["id"] != null)
            {
                dtReport.Clear();
                ReptID = 0;
                ID = 0;
                ViewState["WhichSegment"] = PCurrentSegment;
                hdnSegmentid.Value = PCurrentSegment;
                Page.ClientScript.RegisterStartupScript(this.GetType(), "JSc", "<script language='javascript'>Narration_Off()</script>");
            }
            else
            {
                dtReport.Clear();
                ReptID = 0;
                ID = 0;
                // KeyVal "0" becomes the JournalVoucherDetail_ID of every row that AddData_ToGrid
                // writes.
                Session["KeyVal"] = "0";
                Page.ClientScript.RegisterStartupScript(this.GetType(), "JScript", "<script language='javascript'>Page_Load()</script>");
                DataTable DT = oDBEngine.GetDataTable("(select exch_internalId, isnull((select exh_shortName from tbl_master_Exchange where exh_cntId=tbl_master_companyExchange.exch_exchId)+'-'+exch_segmentId,exch_membershiptype) as Segment from tbl_master_companyExchange where exch_compid in (select  ls_lastCompany from tbl_trans_Lastsegment where ls_lastSegment=" + Session["userlastsegment"].ToString() + " and ls_UserID=" + Session["userid"] + ") and exch_compId='" + HttpContext.Current.Session["LastCompany"].ToString() + "') as D", "*", " Segment in(select seg_name from tbl_master_segment where seg_id=" + Session["userlastsegment"].ToString() + ")");
                if (DT.Rows.Count > 0)
                {
                    // The segment is the first exch_internalId found. With no match, WhichSegment
                    // is null, and the path building below would then fail on ToString.
                    ViewState["WhichSegment"] = DT.Rows[0][0].ToString();
                    hdnSegmentid.Value = ViewState["WhichSegment"].ToString();
                }
                else
                {
                    ViewState["WhichSegment"] = null;
                    hdnSegmentid.Value = null;
                }

            }
        }
        // This runs on every request, postbacks included, after the first-load block.
        Page.ClientScript.RegisterStartupScript(GetType(), "JS", "<script language='javascript'>Page_Load1()</script>");
        hdnCompanyid.Value = HttpContext.Current.Session["LastCompany"].ToString();
        // Detail file path in the form ../Documents/YG_<userid>_<segment>_<date as ddMMyyyy>, with
        // no extension. For user 5 and segment 3 it is "../Documents/YG_5_3_" followed by the
        // eight date digits. Changing the date or the segment therefore points the page at a
        // different staged voucher.
        JournalVoucherFile_XMLPATH = "../Documents/YG_" + Session["userid"].ToString() + "_" + this.ViewState["WhichSegment"].ToString().Trim() + "_" + Convert.ToDateTime(tDate.Value).ToString("dd/MM/yyyy").Replace("/", "") + "";
        // Display file path: the same name with "Validate" appended. It holds one summary row for
        // each transfer added.
        JournalVoucherFile_VALIDATEXMLPATH = "../Documents/YG_" + Session["userid"].ToString() + "_" + this.ViewState["WhichSegment"].ToString().Trim() + "_" + Convert.ToDateTime(tDate.Value).ToString("dd/MM/yyyy").Replace("/", "") + "Validate";
        // The grid is rebuilt from the files on every request, so the staged rows survive
        // postbacks without ViewState.
        OnLoadBindGrid();
    }
    DataSet DsSearchCallBack = new DataSet();
    SqlDataAdapter DaSearchCallBack = new SqlDataAdapter();
    /// <summary>
    /// Source-account balance callback. It expects
    /// "AcBalance~&lt;referenceId&gt;~&lt;subAccount&gt;", and the second part must be an integer.
    /// The account code is looked up from the reference id and passed quoted, with an empty
    /// sub-account sent as null, together with the financial year end, segment, company and the
    /// selected date. The result goes to the client as "&lt;formatted balance&gt;~Blue|Red".
    /// </summary>
    protected void CbpAcBalance_Callback(object source, CallbackEventArgsBase e)
    {
        string whichCall = e.Parameter.Split('~')[0];
        if (whichCall == "AcBalance" && IsNumeric(e.Parameter.Split('~')[1]))
        {
            string Ref_Id = e.Parameter.Split('~')[1];
            // With the first two parts valid but no third part, the [2] index throws.
            string SubAcc = (e.Parameter.Split('~')[2] != string.Empty) ? e.Parameter.Split('~')[2] : null;
            String[,] DetailsArr = oDBEngine.GetFieldValue("master_mainaccount", "MainAccount_Accountcode", "mainaccount_referenceid=" + Ref_Id, 1);
            DateTime FinYear = Convert.ToDateTime(Session["FinYearEnd"].ToString());
            DataTable dttrf1 = oDBEngine.OpeningBalanceJournal1("'" + DetailsArr[0, 0] + "'", SubAcc, FinYear, PCurrentSegment, PCompanyID, Convert.ToDateTime(tDate.Value));
            Converter objConvertor = new Converter();
            if ((dttrf1.Rows.Count > 0) && (dttrf1.Rows[0][0].ToString() != String.Empty))
            {
                // A positive balance shows in Blue. Zero and negative balances both show in Red.
                string ColorChange = (Convert.ToDecimal(dttrf1.Rows[0][0].ToString()) > 0) ? "Blue" : "Red";
                CbpAcBalance.JSProperties["cpAcBalance"] = objConvertor.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(dttrf1.Rows[0][0].ToString())) + '~' + ColorChange;
                // Records the balance direction for AddData_ToGrid: 0 gives "N.A", a positive
                // balance gives "Debit" and a negative one gives "Credit". For example, a balance
                // of -250 stores "Credit", so the next Add credits the source and debits the
                // target.
                if (Convert.ToDecimal(dttrf1.Rows[0][0].ToString()) == 0)
                    Session["DrCr"] = "N.A";
                else if (Convert.ToDecimal(dttrf1.Rows[0][0].ToString()) > 0)
                    Session["DrCr"] = "Debit";
                else if (Convert.ToDecimal(dttrf1.Rows[0][0].ToString()) < 0)
                    Session["DrCr"] = "Credit";
            }
            else
            {
                // With no row or an empty value, the client receives "undefined" and
                // Session["DrCr"] keeps whatever an earlier lookup stored.
                CbpAcBalance.JSProperties["cpAcBalance"] = "undefined";
            }
        }
    }
    /// <summary>
    /// Target-account balance callback. It does the same lookup as CbpAcBalance_Callback but writes
    /// cpAcBalanceT and never touches Session["DrCr"], so the transfer direction always follows the
    /// source account.
    /// </summary>
    protected void CbpAcBalanceT_Callback(object source, CallbackEventArgsBase e)
    {
        string whichCall = e.Parameter.Split('~')[0];
        if (whichCall == "AcBalance" && IsNumeric(e.Parameter.Split('~')[1]))
        {
            string Ref_Id = e.Parameter.Split('~')[1];
            string SubAcc = (e.Parameter.Split('~')[2] != string.Empty) ? e.Parameter.Split('~')[2] : null;
            String[,] DetailsArr = oDBEngine.GetFieldValue("master_mainaccount", "MainAccount_Accountcode", "mainaccount_referenceid=" + Ref_Id, 1);
            DateTime FinYear = Convert.ToDateTime(Session["FinYearEnd"].ToString());
            DataTable dttrf1 = oDBEngine.OpeningBalanceJournal1("'" + DetailsArr[0, 0] + "'", SubAcc, FinYear, PCurrentSegment, PCompanyID, Convert.ToDateTime(tDate.Value));
            Converter objConvertor = new Converter();
            if ((dttrf1.Rows.Count > 0) && (dttrf1.Rows[0][0].ToString() != String.Empty))
            {
                string ColorChange = (Convert.ToDecimal(dttrf1.Rows[0][0].ToString()) > 0) ? "Blue" : "Red";
                CbpAcBalanceT.JSProperties["cpAcBalanceT"] = objConvertor.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(dttrf1.Rows[0][0].ToString())) + '~' + ColorChange;
            }
            else
            {
                CbpAcBalanceT.JSProperties["cpAcBalanceT"] = "undefined";
            }
        }
    }
    /// <summary>
    /// Clears the search, mode and reference Session keys and every account and branch hidden
    /// field. Page_Load calls it only on the first load, before it sets any of them.
    /// </summary>
    private void Page_RefreshAllSessionOrHiddenField()
    {
        Session["strMainQuery"] = null;
        Session["strSearchBy"] = null;
        Session["strSearchByMainQuery"] = null;
        Session["IBRef"] = null;
        Session["Mode"] = null;
        Session["CashBankVoucherFile_XMLPATH"] = null;
        hdnDefaultBranch.Value = null;
        hdnType.Value = null;
        hdnAccountType.Value = null;
        txtMainAccount_hidden.Value = null;
        txtSubAccount_hidden.Value = null;
        txtMainTAccount_hidden.Value = null;
        txtSubTAccount_hidden.Value = null;
        hdn_Brch_NonBrch.Value = null;
        hdn_SubLedgerType.Value = null;
        hdn_MainAcc_Type.Value = null;
        hdn_SubAccountIDE.Value = null;
        txtBankAccounts_hidden.Value = null;
        hdn_Mode.Value = null;
        hdn_PayeeIDOnUpdate.Value = null;
        hdn_Brch_NonBrchE.Value = null;
    }
    /// <summary>
    /// Restores the grid from the staged files. If the display file exists, its rows are bound
    /// newest first, the bill number is read from display column 7, and the narration from detail
    /// column 21 (SubNarration). Otherwise the grid is emptied and the narration, branch and prefix
    /// ViewState values are cleared.
    /// </summary>
    public void OnLoadBindGrid()
    {
        DataSet Dataset = new DataSet();
        DataSet Dataset2 = new DataSet();
        if (File.Exists(Server.MapPath(JournalVoucherFile_VALIDATEXMLPATH)))
        {
            if (Dataset2.Tables.Count > 0)
            {
                Dataset2.Tables.Remove(Dataset.Tables[0]);
                Dataset2.Clear();
            }
            Dataset2.ReadXml(Server.MapPath(JournalVoucherFile_VALIDATEXMLPATH));
            BindGrid(DetailsGrid, Dataset2, "DESC");
            if (Dataset2.Tables.Count > 0)
                txtBillNo.Text = Dataset2.Tables[0].Rows[0][7].ToString();
            if (Dataset.Tables.Count > 0)
            {
                Dataset.Tables.Remove(Dataset.Tables[0]);
                Dataset.Clear();
            }
            // The detail file is read whenever the display file exists, so the two files are
            // expected to exist together.
            Dataset.ReadXml(Server.MapPath(JournalVoucherFile_XMLPATH));
            if (Dataset.Tables.Count > 0)
                txtNarration.Text = Dataset.Tables[0].Rows[0][21].ToString();
        }
        else
        {
            BindGrid(DetailsGrid);
            ViewState["JvNarration"] = null;
            ViewState["BranchSelectedValue"] = null;
            ViewState["Prefix"] = null;
        }
        Dataset.Dispose();
    }
    /// <summary>
    /// Cancelling an edit does nothing, so the staged files are left unchanged.
    /// </summary>
    protected void grdAdd_RowCancelingEdit(object sender, GridViewCancelEditEventArgs e)
    {
    }
    /// <summary>
    /// Dispatches on the first "~" token of the parameter: Add (followed by a branch id), Save,
    /// Discard or DiscardOnRefresh. Results go back through JSProperties, and each branch sets the
    /// properties it does not own to "undefined" so that the client does not act on stale values.
    /// </summary>
    protected void DetailsGrid_CustomCallback(object sender, ASPxGridViewCustomCallbackEventArgs e)
    {
        string whichcall = e.Parameters.Split('~')[0];


        // Reset on every callback, so a refusal shows only for the call that produced it.
        DetailsGrid.JSProperties["cpEntryNotAllow"] = "undefined";
        if (whichcall == "Add")
        {
            string BranchID = e.Parameters.Split('~')[1];
            // An Add is refused when the last source balance lookup found a zero balance.
            if (Session["DrCr"] == "N.A")
            {
                DetailsGrid.JSProperties["cpEntryNotAllow"] = "Can Not Transfer 0 balance";
            }
            else
            {
                AddData_ToGrid(BranchID);
                // "Empty" tells the client that the add was accepted.
                DetailsGrid.JSProperties["cpEntryNotAllow"] = "Empty";
                DetailsGrid.JSProperties["cpSaveSuccessOrFail"] = "undefined";
                DetailsGrid.JSProperties["cpSuccessDiscard"] = "undefined";
                DetailsGrid.JSProperties["cpEntryData"] = "undefined";
            }

        }
        if (whichcall == "Save")
        {
            // Save_Records returns "Success" or "Problem".
            DetailsGrid.JSProperties["cpSaveSuccessOrFail"] = Save_Records();
            DetailsGrid.JSProperties["cpEntryNotAllow"] = "undefined";
            DetailsGrid.JSProperties["cpSuccessDiscard"] = "undefined";
            DetailsGrid.JSProperties["cpEntryData"] = "undefined";
        }
        if (whichcall == "Discard")
        {
            DetailsGrid.JSProperties["cpSuccessDiscard"] = Discard_All();
            DetailsGrid.JSProperties["cpSaveSuccessOrFail"] = "undefined";
            DetailsGrid.JSProperties["cpEntryNotAllow"] = "undefined";
            DetailsGrid.JSProperties["cpEntryData"] = "undefined";
        }
        // Used when the page is refreshed: it clears the ViewState and Session state of the old
        // voucher and deletes the staged files. No result is reported to the client.
        if (whichcall == "DiscardOnRefresh")
        {
            ViewState["JvNarration"] = null;
            ViewState["BranchSelectedValue"] = null;
            ViewState["Prefix"] = null;
            Discard_All();
            Session["IBRef"] = null;
            Session["OldJVVoucherNumber"] = null;
            Session["OldWhichTypeItem"] = null;
        }
    }
    /// <summary>
    /// Adds one transfer. The source and target reference ids are taken from the hidden fields (the
    /// first "~" token, or the whole value). If either is not an integer, nothing is written. When
    /// the detail file exists, a debit row and then a credit row are appended, each getting the
    /// last CashReportID plus 1, and both get RefId equal to the debit row's id. One display row
    /// with that same id is then appended. When the file does not exist, it is created with ids 1
    /// and 2 and RefId 1.
    /// </summary>
    private void AddData_ToGrid(string BranchID)
    {
        DataSet Ds = new DataSet();
        
        string Debit = null;
        string[] splitvalD = txtMainAccount_hidden.Value.ToString().Split('~');
        // Splitting a value that has no "~" yields one element, so the else branch uses the whole
        // hidden value.
        if (splitvalD.Length > 1) //If it is an object of length 2, then the first element of the array would be the mainaccount_ReferenceID.
        {
            Debit = splitvalD[0];
        }
        else
        {
            Debit = txtMainAccount_hidden.Value.ToString();
        }
        string Credit = null;
        string[] splitvalC = txtMainTAccount_hidden.Value.ToString().Split('~');
        if (splitvalC.Length > 1) //If it is an object of length 2, then the first element of the array would be the mainaccount_ReferenceID.
        {
            Credit = splitvalC[0];
        }
        else
        {
            Credit = txtMainTAccount_hidden.Value.ToString();
        }
        if (!IsNumeric(Debit) || !IsNumeric(Credit))
            return;

        #region When any Item is Add Then XML File is Created

        if (File.Exists(Server.MapPath(JournalVoucherFile_XMLPATH)))
        {
            int BillID = 0;
            if (Ds.Tables.Count > 0)
            {
                Ds.Tables.Remove(Ds.Tables[0]);
                Ds.Clear();
            }
            Ds.ReadXml(Server.MapPath(JournalVoucherFile_XMLPATH));
            // Tables[0] requires the existing file to contain a table.
            if (Ds.Tables[0].Rows.Count > 0)
            {
                txtBillNo.Text = Ds.Tables[0].Rows[0]["BillNo"].ToString();
                // Takes the CashReportID of the last row and adds 1. For example, a file holding
                // rows 1 and 2 gives PCounter 3 and BillID 3.
                PCounter = Convert.ToInt32(Ds.Tables[0].Rows[Ds.Tables[0].Rows.Count - 1]["CashReportID"].ToString());
                PCounter = PCounter + 1;
                BillID = PCounter;
            }

            #region Debit Credit 2 Row is Inserted

            DataRow DrDB = Ds.Tables[0].NewRow();

            #region Debit

            // Debit row for the source account. Its amount column is chosen by Session["DrCr"].
            DrDB[0] = PCounter;
            DrDB[1] = Session["KeyVal"].ToString();
            DrDB[2] = ViewState["WhichSegment"].ToString();
            DrDB[3] = ddlBranch.SelectedItem.Value.ToString();
            DrDB[4] = Debit;
            // Column 5 is the first "~" token of the sub-account hidden value. Column 20 further
            // down uses the fourth token, so a non-empty value needs at least four parts.
            DrDB[5] = ((txtSubAccount_hidden.Value != string.Empty) ? txtSubAccount_hidden.Value.ToString().Split('~')[0] : string.Empty);
            // With DrCr "Debit" and an amount of 500, this row gets AmountDr 500 and AmountCr
            // "0.00", and the credit row below gets the opposite.
            DrDB[6] = ((Session["DrCr"].ToString() == "Debit") ? txtTAmount.Text : "0.00");
            DrDB[7] = ((Session["DrCr"].ToString() == "Credit") ? txtTAmount.Text : "0.00");
            DrDB[8] = "Narration N.A";
            DrDB[9] = txtMainAccount.Text.ToString();
            DrDB[10] = ((txtSubAccount_hidden.Value != "") ? txtSubAccount.Text.ToString() : string.Empty);
            DrDB[11] = (Session["DrCr"].ToString() == "Debit") ? objConverter.getFormattedvalue(Convert.ToDecimal(txtTAmount.Text)) : "0.00";
            DrDB[12] = (Session["DrCr"].ToString() == "Credit") ? objConverter.getFormattedvalue(Convert.ToDecimal(txtTAmount.Text)) : "0.00";
            DrDB[13] = tDate.Value;
            DrDB[14] = objConverter.ArrangeDate(Convert.ToDateTime(tDate.Value.ToString()).ToShortDateString());
            String[] splitsmain = txtMainAccount_hidden.Value.ToString().Split('~');
            DataTable dt = new DataTable();
            if (splitsmain.Length > 1)
                dt = oDBEngine.GetDataTable("master_mainaccount", "ltrim(rtrim(mainaccount_SubLedgerType))", " mainaccount_ReferenceID=" + splitsmain[0].ToString());
            else
                dt = oDBEngine.GetDataTable("master_mainaccount", "ltrim(rtrim(mainaccount_SubLedgerType))", " mainaccount_ReferenceID=" + txtMainAccount_hidden.Value.ToString());
            // Column 15 (Type) is the trimmed SubLedgerType of the account. Rows[0] requires the
            // reference id to exist in master_mainaccount.
            DrDB[15] = dt.Rows[0][0].ToString();
            DrDB[16] = Session["userid"].ToString();
            DrDB[17] = oDBEngine.GetDate();
            DrDB[18] = hdn_Brch_NonBrch.Value;
            DrDB[19] = "YG";
            DrDB[20] = ((txtSubAccount_hidden.Value != "") ? txtSubAccount_hidden.Value.ToString().Split('~')[3] : string.Empty);
            DrDB[21] = (txtNarration.Text != String.Empty) ? txtNarration.Text : "Inter Account Transfer";
            DrDB[22] = txtBillNo.Text;
            // Column 23 stores the dropdown's selected index, not its value.
            DrDB[23] = ddlBranch.SelectedIndex;
            // RefId links this row to its display row. Continuing the example, the debit row 3 and
            // the credit row 4 both get RefId 3.
            DrDB[24] = BillID;
            Ds.Tables[0].Rows.Add(DrDB);
            Ds.Tables[0].AcceptChanges();
            // The debit row is written before the file is read back, so the credit row's counter
            // comes from the file that now includes it.
            Ds.Tables[0].WriteXml(Server.MapPath(JournalVoucherFile_XMLPATH));

            #endregion
            Ds.Dispose();
            if (Ds.Tables.Count > 0)
            {
                Ds.Tables.Remove(Ds.Tables[0]);
                Ds.Clear();
            }
            Ds.ReadXml(Server.MapPath(JournalVoucherFile_XMLPATH));
            // Reset, then recomputed from the last row that was just written; for the example, 3 +
            // 1 gives 4.
            PCounter = 0;
            if (Ds.Tables[0].Rows.Count > 0)
            {
                PCounter = Convert.ToInt32(Ds.Tables[0].Rows[Ds.Tables[0].Rows.Count - 1]["CashReportID"].ToString());
                PCounter = PCounter + 1;
            }

            #region Credit

            DataRow DrCR = Ds.Tables[0].NewRow();
            // Credit row for the target account. Its Dr and Cr amounts are the mirror of the debit
            // row's, so the pair balances.
            DrCR[0] = PCounter;
            DrCR[1] = Session["KeyVal"].ToString();
            DrCR[2] = ViewState["WhichSegment"].ToString();
            DrCR[3] = ddlBranch.SelectedItem.Value.ToString();
            DrCR[4] = Credit;
            DrCR[5] = ((txtSubTAccount_hidden.Value != string.Empty) ? txtSubTAccount_hidden.Value.ToString().Split('~')[0] : string.Empty);
            DrCR[6] = ((Session["DrCr"].ToString() == "Credit") ? txtTAmount.Text : "0.00");
            DrCR[7] = ((Session["DrCr"].ToString() == "Debit") ? txtTAmount.Text : "0.00");
            DrCR[8] = "Narration N.A";
            DrCR[9] = txtMainTAccount.Text.ToString();
            DrCR[10] = ((txtSubTAccount_hidden.Value != "") ? txtSubTAccount.Text.ToString() : string.Empty);
            DrCR[11] = (Session["DrCr"].ToString() == "Credit") ? objConverter.getFormattedvalue(Convert.ToDecimal(txtTAmount.Text)) : "0.00";
            DrCR[12] = (Session["DrCr"].ToString() == "Debit") ? objConverter.getFormattedvalue(Convert.ToDecimal(txtTAmount.Text)) : "0.00";
            DrCR[13] = tDate.Value;
            DrCR[14] = objConverter.ArrangeDate(Convert.ToDateTime(tDate.Value.ToString()).ToShortDateString());
            String[] splitscr = txtMainTAccount_hidden.Value.ToString().Split('~');
            DataTable dt1 = new DataTable();
            if (splitscr.Length > 1)
                dt1 = oDBEngine.GetDataTable("master_mainaccount", "ltrim(rtrim(mainaccount_SubLedgerType))", " mainaccount_ReferenceID=" + splitscr[0].ToString());
            else
                dt1 = oDBEngine.GetDataTable("master_mainaccount", "ltrim(rtrim(mainaccount_SubLedgerType))", " mainaccount_ReferenceID=" + txtMainTAccount_hidden.Value.ToString());
            DrCR[15] = dt1.Rows[0][0].ToString();
            DrCR[16] = Session["userid"].ToString();
            DrCR[17] = oDBEngine.GetDate();
            DrCR[18] = hdn_Brch_NonBrch.Value;
            DrCR[19] = "YG";
            DrCR[20] = ((txtSubTAccount_hidden.Value != "") ? txtSubTAccount_hidden.Value.ToString().Split('~')[3] : string.Empty);
            DrCR[21] = (txtNarration.Text != String.Empty) ? txtNarration.Text : "Inter Account Transfer";
            DrCR[22] = txtBillNo.Text;
            DrCR[23] = ddlBranch.SelectedIndex;
            DrCR[24] = BillID;
            Ds.Tables[0].Rows.Add(DrCR);
            Ds.Tables[0].AcceptChanges();
            Ds.Tables[0].WriteXml(Server.MapPath(JournalVoucherFile_XMLPATH));

            #endregion

            #endregion

            Ds.Dispose();
            DataSet DsDisplay = new DataSet();
            if (DsDisplay.Tables.Count > 0)
            {
                DsDisplay.Tables.Remove(DsDisplay.Tables[0]);
                DsDisplay.Clear();
            }
            // Reads the display file, which is expected to exist whenever the detail file does.
            DsDisplay.ReadXml(Server.MapPath(JournalVoucherFile_VALIDATEXMLPATH));
            DataRow dr1 = DsDisplay.Tables[0].NewRow();

            #region Display
            dr1[0] = txtMainAccount.Text.ToString();
            dr1[1] = ((txtSubAccount_hidden.Value != "") ? txtSubAccount.Text.ToString() : string.Empty);
            dr1[2] = txtMainTAccount.Text.ToString();
            dr1[3] = ((txtSubTAccount_hidden.Value != "") ? txtSubTAccount.Text.ToString() : string.Empty);
            dr1[4] = ((Session["DrCr"].ToString() == "Debit") ? txtTAmount.Text : "0.00");
            dr1[5] = ((Session["DrCr"].ToString() == "Credit") ? txtTAmount.Text : "0.00");
            dr1[6] = oDBEngine.GetDate();
            dr1[7] = txtBillNo.Text;
            // The display row's CashReportID equals the pair's RefId; DetailsGrid_RowDeleting uses
            // this link to remove both detail rows.
            dr1[8] = BillID;

            #endregion
            DsDisplay.Tables[0].Rows.Add(dr1);
            DsDisplay.Tables[0].AcceptChanges();
            // The table is named "DsDisplay" so the XML element names match the file created in
            // the new-file branch.
            DsDisplay.Tables[0].TableName = "DsDisplay";
            DsDisplay.WriteXml(Server.MapPath(JournalVoucherFile_VALIDATEXMLPATH));
            BindGrid(DetailsGrid, DsDisplay, "DESC");


            DsDisplay.Dispose();
        }
        else
        {
            #region When File Not Exists
            if (Ds.Tables.Count > 0)
            {
                Ds.Tables.Remove(Ds.Tables[0]);
                Ds.Clear();
            }
            // Builds the detail schema of 28 columns, indexed 0 to 27. The numbered comments give
            // the positions that the row code writes by index. Columns 25 to 27 are not filled by
            // this page.
            dtReport = Ds.Tables.Add();
            dtReport.Columns.Add(new DataColumn("CashReportID", typeof(int)));//0
            dtReport.Columns.Add(new DataColumn("JournalVoucherDetail_ID", typeof(string)));//1
            dtReport.Columns.Add(new DataColumn("JournalVoucherDetail_ExchangeSegmentID", typeof(string)));//2
            dtReport.Columns.Add(new DataColumn("JournalVoucherDetail_BranchID", typeof(string)));//3
            dtReport.Columns.Add(new DataColumn("JournalVoucherDetail_MainAccountCode", typeof(string)));//4
            dtReport.Columns.Add(new DataColumn("JournalVoucherDetail_SubAccountCode", typeof(string)));//5
            dtReport.Columns.Add(new DataColumn("JournalVoucherDetail_AmountDr", typeof(decimal)));//6
            dtReport.Columns.Add(new DataColumn("JournalVoucherDetail_AmountCr", typeof(decimal)));//7
            dtReport.Columns.Add(new DataColumn("JournalVoucherDetail_Narration", typeof(string)));//8
            dtReport.Columns.Add(new DataColumn("MainAccount1", typeof(string)));//9
            dtReport.Columns.Add(new DataColumn("SubAccount1", typeof(string)));//10
            dtReport.Columns.Add(new DataColumn("WithDrawl", typeof(string)));//11
            dtReport.Columns.Add(new DataColumn("Receipt", typeof(string)));//12
            dtReport.Columns.Add(new DataColumn("JournalVoucherDetail_ValueDate", typeof(DateTime)));//13
            dtReport.Columns.Add(new DataColumn("JournalVoucherDetail_ValueDate1", typeof(string)));//14
            dtReport.Columns.Add(new DataColumn("Type", typeof(string)));//15
            dtReport.Columns.Add(new DataColumn("UserID", typeof(string)));//16
            dtReport.Columns.Add(new DataColumn("EntryDateTime", typeof(DateTime)));//17
            dtReport.Columns.Add(new DataColumn("BranchNonBranch", typeof(string)));//18
            dtReport.Columns.Add(new DataColumn("Prefix", typeof(string)));//19
            dtReport.Columns.Add(new DataColumn("SubAccountName", typeof(string)));//20
            dtReport.Columns.Add(new DataColumn("SubNarration", typeof(string)));//21
            dtReport.Columns.Add(new DataColumn("BillNo", typeof(string)));//22
            dtReport.Columns.Add(new DataColumn("DDLSelectedBranch", typeof(string)));//23
            dtReport.Columns.Add(new DataColumn("RefId", typeof(int)));//24
            dtReport.Columns.Add(new DataColumn("OldJVTranDate", typeof(string)));//25
            dtReport.Columns.Add(new DataColumn("OldJVVoucherNumber", typeof(string)));//26
            dtReport.Columns.Add(new DataColumn("OldWhichTypeItem", typeof(string)));//27

            #region Debit Credit Row is Inserted

            DataRow dr = dtReport.NewRow();

            #region Debit

            // The first transfer of a new voucher always gets id 1 for its debit row and 2 for its
            // credit row, with RefId 1 on both.
            dr[0] = 1;
            dr[1] = Session["KeyVal"].ToString();
            dr[2] = ViewState["WhichSegment"].ToString();
            dr[3] = ddlBranch.SelectedItem.Value.ToString();
            dr[4] = Debit;
            dr[5] = ((txtSubAccount_hidden.Value != string.Empty) ? txtSubAccount_hidden.Value.ToString().Split('~')[0] : string.Empty);
            dr[6] = ((Session["DrCr"].ToString() == "Debit") ? txtTAmount.Text : "0.00");
            dr[7] = ((Session["DrCr"].ToString() == "Credit") ? txtTAmount.Text : "0.00");
            dr[8] = "Narration N.A";
            dr[9] = txtMainAccount.Text.ToString();
            dr[10] = ((txtSubAccount_hidden.Value != "") ? txtSubAccount.Text.ToString() : string.Empty);
            dr[11] = (Session["DrCr"].ToString() == "Debit") ? objConverter.getFormattedvalue(Convert.ToDecimal(txtTAmount.Text)) : "0.00";
            dr[12] = (Session["DrCr"].ToString() == "Credit") ? objConverter.getFormattedvalue(Convert.ToDecimal(txtTAmount.Text)) : "0.00";
            dr[13] = tDate.Value;
            dr[14] = objConverter.ArrangeDate(Convert.ToDateTime(tDate.Value.ToString()).ToShortDateString());
            String[] splitsmain = txtMainAccount_hidden.Value.ToString().Split('~');
            DataTable dt = new DataTable();
            if (splitsmain.Length > 1)
                dt = oDBEngine.GetDataTable("master_mainaccount", "ltrim(rtrim(mainaccount_SubLedgerType))", " mainaccount_ReferenceID=" + splitsmain[0].ToString());
            else
                dt = oDBEngine.GetDataTable("master_mainaccount", "ltrim(rtrim(mainaccount_SubLedgerType))", " mainaccount_ReferenceID=" + txtMainAccount_hidden.Value.ToString());
            dr[15] = dt.Rows[0][0].ToString();
            dr[16] = Session["userid"].ToString();
            dr[17] = oDBEngine.GetDate();
            dr[18] = hdn_Brch_NonBrch.Value;
            dr[19] = "YG";
            dr[20] = ((txtSubAccount_hidden.Value != "") ? txtSubAccount_hidden.Value.ToString().Split('~')[3] : string.Empty);
            dr[21] = (txtNarration.Text != String.Empty) ? txtNarration.Text : "Inter Account Transfer";
            dr[22] = txtBillNo.Text;
            dr[23] = ddlBranch.SelectedIndex;
            dr[24] = 1;
            dtReport.Rows.Add(dr);
            dtReport.AcceptChanges();

            // The table is named "DtJournalVoucher", and the whole DataSet is written after each
            // row, so the file ends up holding both rows.
            Ds.Tables[0].TableName = "DtJournalVoucher";
            Ds.WriteXml(Server.MapPath(JournalVoucherFile_XMLPATH));
            #endregion

            #region Credit

            DataRow dr2 = dtReport.NewRow();
            // Credit row of the first pair.
            dr2[0] = 2;
            dr2[1] = Session["KeyVal"].ToString();
            dr2[2] = ViewState["WhichSegment"].ToString();
            dr2[3] = ddlBranch.SelectedItem.Value.ToString();
            dr2[4] = Credit;
            dr2[5] = ((txtSubTAccount_hidden.Value != string.Empty) ? txtSubTAccount_hidden.Value.ToString().Split('~')[0] : string.Empty);
            dr2[6] = ((Session["DrCr"].ToString() == "Credit") ? txtTAmount.Text : "0.00");
            dr2[7] = ((Session["DrCr"].ToString() == "Debit") ? txtTAmount.Text : "0.00");
            dr2[8] = "Narration N.A";
            dr2[9] = txtMainTAccount.Text.ToString();
            dr2[10] = ((txtSubTAccount_hidden.Value != "") ? txtSubTAccount.Text.ToString() : string.Empty);
            dr2[11] = (Session["DrCr"].ToString() == "Credit") ? objConverter.getFormattedvalue(Convert.ToDecimal(txtTAmount.Text)) : "0.00";
            dr2[12] = (Session["DrCr"].ToString() == "Debit") ? objConverter.getFormattedvalue(Convert.ToDecimal(txtTAmount.Text)) : "0.00";
            dr2[13] = tDate.Value;
            dr2[14] = objConverter.ArrangeDate(Convert.ToDateTime(tDate.Value.ToString()).ToShortDateString());
            String[] splitscr = txtMainTAccount_hidden.Value.ToString().Split('~');
            DataTable dt1 = new DataTable();
            if (splitscr.Length > 1)
                dt1 = oDBEngine.GetDataTable("master_mainaccount", "ltrim(rtrim(mainaccount_SubLedgerType))", " mainaccount_ReferenceID=" + splitscr[0].ToString());
            else
                dt1 = oDBEngine.GetDataTable("master_mainaccount", "ltrim(rtrim(mainaccount_SubLedgerType))", " mainaccount_ReferenceID=" + txtMainTAccount_hidden.Value.ToString());
            dr2[15] = dt1.Rows[0][0].ToString();
            dr2[16] = Session["userid"].ToString();
            dr2[17] = oDBEngine.GetDate();
            dr2[18] = hdn_Brch_NonBrch.Value;
            dr2[19] = "YG";
            dr2[20] = ((txtSubTAccount_hidden.Value != "") ? txtSubTAccount_hidden.Value.ToString().Split('~')[3] : string.Empty);
            dr2[21] = (txtNarration.Text != String.Empty) ? txtNarration.Text : "Inter Account Transfer";
            dr2[22] = txtBillNo.Text;
            dr2[23] = ddlBranch.SelectedIndex;
            dr2[24] = 1;
            dtReport.Rows.Add(dr2);
            dtReport.AcceptChanges();


            Ds.Tables[0].TableName = "DtJournalVoucher";
            Ds.WriteXml(Server.MapPath(JournalVoucherFile_XMLPATH));
            #endregion

            Ds.Dispose();
            // Display schema with nine columns: source and target account names, debit, credit,
            // entry time, bill number and CashReportID.
            DataSet dss = new DataSet();
            dss.Tables.Add();

            #endregion
            #region Row Add In valXML File
            dss.Tables[0].Columns.Add(new DataColumn("SourceMainAccount", typeof(string)));//0
            dss.Tables[0].Columns.Add(new DataColumn("SourceSubAccount", typeof(string)));//1
            dss.Tables[0].Columns.Add(new DataColumn("TargetMainAccount", typeof(string)));//2
            dss.Tables[0].Columns.Add(new DataColumn("TargetSubAccount", typeof(string)));//3
            dss.Tables[0].Columns.Add(new DataColumn("Debit", typeof(string)));//4
            dss.Tables[0].Columns.Add(new DataColumn("Credit", typeof(string)));//5
            dss.Tables[0].Columns.Add(new DataColumn("EntryDateTime", typeof(DateTime)));//6
            dss.Tables[0].Columns.Add(new DataColumn("BillNo", typeof(string)));//7
            dss.Tables[0].Columns.Add(new DataColumn("CashReportID", typeof(int)));//8
            DataRow dr1 = dss.Tables[0].NewRow();
            #region Display
            dr1[0] = txtMainAccount.Text.ToString();
            dr1[1] = ((txtSubAccount_hidden.Value != "") ? txtSubAccount.Text.ToString() : string.Empty);
            dr1[2] = txtMainTAccount.Text.ToString();
            dr1[3] = ((txtSubTAccount_hidden.Value != "") ? txtSubTAccount.Text.ToString() : string.Empty);
            dr1[4] = ((Session["DrCr"].ToString() == "Debit") ? txtTAmount.Text : "0.00");
            dr1[5] = ((Session["DrCr"].ToString() == "Credit") ? txtTAmount.Text : "0.00");
            dr1[6] = oDBEngine.GetDate();
            dr1[7] = txtBillNo.Text;
            // Id 1 matches the RefId of the first detail pair.
            dr1[8] = 1;

            #endregion
            dss.Tables[0].Rows.Add(dr1);
            dss.Tables[0].AcceptChanges();
            dss.Tables[0].TableName = "DsDisplay";
            dss.WriteXml(Server.MapPath(JournalVoucherFile_VALIDATEXMLPATH));
            BindGrid(DetailsGrid, dss, "DESC");
            dss.Dispose();
            #endregion
            #endregion
        }
        #endregion
        // The account selections are cleared after every add attempt that passes the numeric
        // check, so the next transfer needs fresh picks.
        txtSubAccount_hidden.Value = string.Empty;
        txtSubTAccount_hidden.Value = string.Empty;
        hdn_Brch_NonBrch.Value = string.Empty;
        txtMainAccount_hidden.Value = string.Empty;
        txtMainTAccount_hidden.Value = string.Empty;
    }
    /// <summary>
    /// Posts the staged voucher. It reads the detail file, writes the typed narration into every
    /// row, and sends the whole DataSet as XML to the Insert_JournalVoucherEntry stored procedure.
    /// Any row in the first result table counts as success: both files are deleted, the grid is
    /// cleared, the result is kept in Session["DSJournalReturn"] and "Success" is returned. In
    /// every other case the files are kept and "Problem" is returned.
    /// </summary>
    private String Save_Records()
    {
        DataSet Ds = new DataSet();
        DataSet DsDisplay = new DataSet();
        DataSet Ds2;
        SqlDataAdapter Da;
        // A new reference is generated on every save call, including calls that end in "Problem".
        string IBRef = oconverter.GetAutoGenerateNo();
        // Session["ActiveCurrency"] holds a "~"-separated value; only its first token is sent as
        // @CurrencyID.
        string CurrencyID = Session["ActiveCurrency"].ToString();
        if (File.Exists(Server.MapPath(JournalVoucherFile_XMLPATH)))
        {
            if (Ds.Tables.Count > 0)
            {
                Ds.Tables.Remove(Ds.Tables[0]);
                Ds.Clear();
            }
            Ds.ReadXml(Server.MapPath(JournalVoucherFile_XMLPATH));
            if (Ds.Tables.Count > 0 && Ds.Tables[0].Rows.Count > 0)
            {
                for (int c = 0; c < Ds.Tables[0].Rows.Count; c++)
                {
                    // Replaces each row's placeholder "Narration N.A" with the narration box text,
                    // or with an empty string when the box is blank or whitespace.
                    Ds.Tables[0].Rows[c]["JournalVoucherDetail_Narration"] = (txtNarration.Text.Trim() != String.Empty) ? txtNarration.Text : string.Empty;
                }
                Ds.AcceptChanges();

            }
        }
        if (Ds.Tables.Count > 0 && Ds.Tables[0].Rows.Count > 0)
        {
            // Without a segment in ViewState, nothing is sent and "Problem" is returned.
            if (ViewState["WhichSegment"] != null)
            {
                Ds2 = new DataSet();
                using (SqlConnection SqlCon = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"]))
                using (SqlCommand SqlCmd = new SqlCommand("Insert_JournalVoucherEntry", SqlCon))
                {
                    SqlCmd.CommandType = CommandType.StoredProcedure;

                    // GetXml serialises the whole DataSet, so the root and row element names come
                    // from the dataset and the "DtJournalVoucher" table name.
                    SqlCmd.Parameters.AddWithValue("@JournalVoucherXML", Ds.GetXml());
                    SqlCmd.Parameters.AddWithValue("@createuser", Session["userid"].ToString());
                    SqlCmd.Parameters.AddWithValue("@finyear", Session["LastFinYear"].ToString());
                    SqlCmd.Parameters.AddWithValue("@compID", CompanyID);
                    SqlCmd.Parameters.AddWithValue("@JournalVoucherDetail_TransactionDate", Convert.ToDateTime(tDate.Value));
                    SqlCmd.Parameters.AddWithValue("@JournalVoucher_SettlementNumber", SqlChars.Null);
                    SqlCmd.Parameters.AddWithValue("@JournalVoucher_SettlementType", SqlChars.Null);
                    SqlCmd.Parameters.AddWithValue("@JournalVoucher_BillNumber", txtBillNo.Text);
                    SqlCmd.Parameters.AddWithValue("@JournalVoucher_Prefix", "YG");
                    SqlCmd.Parameters.AddWithValue("@segmentid", this.ViewState["WhichSegment"].ToString().Trim());
                    // Fixed values for a new entry: item type "NB", form mode "0", and empty old
                    // reference, voucher number and item type.
                    SqlCmd.Parameters.AddWithValue("@WhichTypeItemsExist", "NB");
                    SqlCmd.Parameters.AddWithValue("@IBRef", IBRef);
                    SqlCmd.Parameters.AddWithValue("@EntryUserProfile", Session["EntryProfileType"].ToString());
                    SqlCmd.Parameters.AddWithValue("@FormMode", "0");
                    SqlCmd.Parameters.AddWithValue("@OldIBRef", string.Empty);
                    SqlCmd.Parameters.AddWithValue("@OldVoucherNumber", string.Empty);
                    SqlCmd.Parameters.AddWithValue("@OldWhichTypeItem", string.Empty);
                    SqlCmd.Parameters.AddWithValue("@CurrencyID", CurrencyID.Split('~')[0]);
                    // A CommandTimeout of 0 makes ADO.NET wait without a time limit.
                    SqlCmd.CommandTimeout = 0;

                    using (Da = new SqlDataAdapter(SqlCmd))
                    {
                        Ds2.Clear();
                        Da.Fill(Ds2);
                    }
                    if (Ds2.Tables.Count > 0)
                    {
                        if (Ds2.Tables[0].Rows.Count > 0)
                        {
                            try
                            {
                                // If the first delete attempt throws, the catch tries both deletes
                                // once more; an exception there propagates out of Save_Records.
                                File.Delete(Server.MapPath(JournalVoucherFile_XMLPATH));
                                File.Delete(Server.MapPath(JournalVoucherFile_VALIDATEXMLPATH));
                            }
                            catch
                            {
                                File.Delete(Server.MapPath(JournalVoucherFile_XMLPATH));
                                File.Delete(Server.MapPath(JournalVoucherFile_VALIDATEXMLPATH));
                            }
                            BindGrid(DetailsGrid);
                            Session["DSJournalReturn"] = Ds2;
                            Session["StrQuery"] = null;
                            Session["IBRef"] = null;
                            Session["OldJVVoucherNumber"] = null;
                            Session["OldWhichTypeItem"] = null;
                            return "Success";
                        }
                        else
                            return "Problem";
                    }
                    else
                        return "Problem";
                }

            }
            else
                return "Problem";
        }
        DsDisplay.Dispose();
        Ds.Dispose();
        return "Problem";
    }
    /// <summary>
    /// Deletes both staged files and clears the grid, but only when the detail file exists. It
    /// returns "SuccessDiscard", or "Problem" with no files touched.
    /// </summary>
    private String Discard_All()
    {
        if (File.Exists(Server.MapPath(JournalVoucherFile_XMLPATH)))
        {
            try
            {
                File.Delete(Server.MapPath(JournalVoucherFile_XMLPATH));
                File.Delete(Server.MapPath(JournalVoucherFile_VALIDATEXMLPATH));
            }
            catch
            {
                File.Delete(Server.MapPath(JournalVoucherFile_XMLPATH));
                File.Delete(Server.MapPath(JournalVoucherFile_VALIDATEXMLPATH));
            }
            BindGrid(DetailsGrid);
            return "SuccessDiscard";
        }
        return "Problem";
    }
    /// <summary>
    /// Deletes one transfer. The display row whose CashReportID matches the grid key is removed and
    /// the display file is rewritten. Then every detail row whose RefId equals that id is dropped.
    /// For example, deleting display row 3 removes detail rows 3 and 4, which both have RefId 3,
    /// and keeps rows 1 and 2.
    /// </summary>
    protected void DetailsGrid_RowDeleting(object sender, DevExpress.Web.Data.ASPxDataDeletingEventArgs e)
    {

        DataSet Ds = new DataSet();
        DataSet Ds1 = new DataSet();
        DataSet Ds2 = new DataSet();
        #region Old
        if (File.Exists(Server.MapPath(JournalVoucherFile_VALIDATEXMLPATH)))
        {
            if (Ds.Tables.Count > 0)
            {
                Ds.Tables.Remove(Ds.Tables[0]);
                Ds.Clear();
            }
            Ds.ReadXml(Server.MapPath(JournalVoucherFile_VALIDATEXMLPATH));
            DataTable dt4 = Ds.Tables[0];
            // A primary key is set on the table just read, so that Rows.Find can locate the row by
            // CashReportID.
            dt4.PrimaryKey = new DataColumn[] { Ds.Tables[0].Columns["CashReportID"] };
            DataRow row = Ds.Tables[0].Rows.Find(e.Keys["CashReportID"]);
            int RowID = Convert.ToInt32(row["CashReportID"].ToString());
            Ds.Tables[0].Rows.Remove(row);
            Ds.AcceptChanges();
            Ds.WriteXml(Server.MapPath(JournalVoucherFile_VALIDATEXMLPATH));
            BindGrid(DetailsGrid, Ds, "DESC");

            if (Ds.Tables.Count > 0)
            {
                Ds.Tables.Remove(Ds.Tables[0]);
                Ds.Clear();
            }
            Ds.ReadXml(Server.MapPath(JournalVoucherFile_XMLPATH));
            DataTable dt3 = Ds.Tables[0];
            // Keeps every detail row except those whose RefId matches the deleted row's id.
            DataRow[] rows = dt3.Select("RefId<>" + RowID);
            MemoryStream str = new MemoryStream();
            // The schema is copied through a memory stream so that Ds2 gets the same table
            // structure; ImportRow needs that structure to keep the column values.
            Ds.WriteXmlSchema(str);
            str.Position = 0;
            Ds2.ReadXmlSchema(str);

            foreach (var r in rows)
            {
                Ds2.Tables[0].ImportRow(r);
            }

            if (File.Exists(Server.MapPath(JournalVoucherFile_XMLPATH)))
            {
                File.Delete(Server.MapPath(JournalVoucherFile_XMLPATH));
                Ds2.WriteXml(Server.MapPath(JournalVoucherFile_XMLPATH));
            }


            // Cancels the grid's own delete, because the row has already been removed from the
            // files, which are the real data source.
            e.Cancel = true;
            try
            {
                if (File.Exists(Server.MapPath(JournalVoucherFile_XMLPATH)))
                {
                    File.Delete(Server.MapPath(JournalVoucherFile_XMLPATH));
                    // The detail file is rewritten only if rows remain, so deleting the last pair
                    // leaves no detail file behind.
                    if (Ds2.Tables.Count > 0)
                    {
                        if (Ds2.Tables[0].Rows.Count > 0)
                        {
                            Ds2.WriteXml(Server.MapPath(JournalVoucherFile_XMLPATH));
                        }
                    }
                }
                // When the grid shows no rows after rebinding, both files are removed so that the
                // next Add starts a new voucher with ids 1 and 2.
                if (DetailsGrid.VisibleRowCount == 0)
                {
                    if (File.Exists(Server.MapPath(JournalVoucherFile_XMLPATH)))
                    {
                        File.Delete(Server.MapPath(JournalVoucherFile_XMLPATH));
                    }
                    if (File.Exists(Server.MapPath(JournalVoucherFile_VALIDATEXMLPATH)))
                    {
                        File.Delete(Server.MapPath(JournalVoucherFile_VALIDATEXMLPATH));
                    }
                }
                // Totals are reset after a delete.
                TotalCredit = 0;
                TotalDebit = 0;
            }
            catch
            {
                Ds1.Dispose();
                Ds.Dispose();
                Ds2.Dispose();
            }
        }
        else
        {
            if (File.Exists(Server.MapPath(JournalVoucherFile_VALIDATEXMLPATH)))
            {
                File.Delete(Server.MapPath(JournalVoucherFile_VALIDATEXMLPATH));
            }
        }
        #endregion
        Ds1.Dispose();
        Ds.Dispose();
        Ds2.Dispose();
    }
    /// <summary>
    /// Exports the grid: value 1 writes XLS and value 2 writes CSV to the response. Any other
    /// integer does nothing, and a value that is not an integer makes int.Parse throw.
    /// </summary>
    protected void cmbExport_SelectedIndexChanged(object sender, EventArgs e)
    {
        int val = int.Parse((cmbExport.SelectedItem.Value).ToString());
        switch (val)
        {
            case 1:
                exporter.WriteXlsToResponse();
                break;
            case 2:
                exporter.WriteCsvToResponse();
                break;
        }
    }
    /// <summary>
    /// When Session["LCKJV"] holds a lock date and the selected date is earlier, each command
    /// button is hidden and the client is told via cpHideAddBtnOnLock "false". A date on or after
    /// the lock gives "true". With no lock date, the property is not set.
    /// </summary>
    protected void DetailsGrid_CommandButtonInitialize(object sender, ASPxGridViewCommandButtonEventArgs e)
    {
        if (Session["LCKJV"] != null)
        {
            DateTime LockDate = Convert.ToDateTime(Session["LCKJV"].ToString());
            if (Convert.ToDateTime(tDate.Value) < LockDate)
            {
                e.Visible = false;
                DetailsGrid.JSProperties["cpHideAddBtnOnLock"] = "false";
            }
            else
            {
                DetailsGrid.JSProperties["cpHideAddBtnOnLock"] = "true";
            }
        }
    }
    private Dictionary<string, object> values = new Dictionary<string, object>();
    /// <summary>
    /// Converter used by Save_Records to generate the new reference. Field initialisers run when
    /// the page object is built, so it is ready before any event handler runs.
    /// </summary>
    private Converter oconverter = new Converter();
}
