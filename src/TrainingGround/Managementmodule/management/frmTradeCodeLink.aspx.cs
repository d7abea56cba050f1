/*
 * Lists and edits CONFIG_TRADECODELINK rows for the session's company (LastCompany) and segment
 * (usersegid). Each row links a target customer and broker to a source customer under another
 * company-exchange segment. A DevExpress callback panel loads a row into the edit fields (Edit),
 * clears them (AddNew), inserts (SaveNew) or updates (SaveOld). The grid's own callback deletes
 * rows and switches filtering. Both callbacks take '~'-separated strings whose first part names
 * the action and whose second part, when present, is a TradeCodeLink_ID. The visible text boxes
 * show names, while their hidden companions hold the ids that get saved; values from controls and
 * callback arguments pass through Quote before entering SQL text.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.ASPxGridView;
using DevExpress.Web.ASPxGridView.Rendering;
using DevExpress.Web.ASPxClasses;
using DevExpress.Web.ASPxClasses.Internal;
using DevExpress.Web.Data;

public partial class management_frmTradeCodeLink : System.Web.UI.Page
{
    DBEngine oDBEngine = new DBEngine(string.Empty);
    Converter OConvert = new Converter();
    /// <summary>
    /// Runs on every request, so KeyVal is "n" and KeyVal_InternalID is empty at the start of each
    /// one; the page-access check runs only on a first load.
    /// </summary>
    protected void Page_PreInit(object sender, EventArgs e)
    {
        Session["KeyVal_InternalID"] = "";
        Session["KeyVal"] = "n";
        if (!IsPostBack)
        {
            string pagename = HttpContext.Current.Request.Url.ToString();
            oDBEngine.Call_CheckPageaccessebility(pagename);
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        // Asks the client to run height() after load so the layout is resized.
        Page.ClientScript.RegisterStartupScript(this.GetType(), "height44", "<script>height();</script>");
        // Target and source boxes search contacts; the broker box uses the SearchBroker list.
        txtTarget.Attributes.Add("onkeyup", "CallList(this,'ContactName',event)");
        txtSource.Attributes.Add("onkeyup", "CallList(this,'ContactName',event)");
        txtBroker.Attributes.Add("onkeyup", "CallList(this,'SearchBroker',event)");
        if (HttpContext.Current.Session["userid"] == null)
        {
            Page.ClientScript.RegisterStartupScript(GetType(), "SighOff", "<script>SignOff();</script>");
        }
        if (!IsPostBack)
        {
            // Builds "Company [EXCHANGE-SEGMENT]" labels keyed by exch_internalid. A pair the CASE
            // does not list yields null and, under SQL Server's default null concatenation, a null
            // label. The list is filled only on a first load; later postbacks rely on view state
            // to keep the items and the selection.
            string[,] DropSource = oDBEngine.GetFieldValue("tbl_master_companyexchange ", "exch_internalid,(select cmp_name from tbl_master_company where cmp_internalid=exch_compid) +' ['+  CASE WHEN EXCH_EXCHID='EXN0000002' AND EXCH_SEGMENTID='CM' THEN 'NSE-CM' WHEN EXCH_EXCHID='EXB0000001' AND EXCH_SEGMENTID='CM' THEN 'BSE-CM' WHEN EXCH_SEGMENTID='COMM' AND EXCH_EXCHID='EXM0000001' THEN 'MCX-COMM' WHEN EXCH_SEGMENTID='COMM' AND EXCH_EXCHID='EXI0000001' THEN 'ICEX-COMM' WHEN EXCH_SEGMENTID='COMM' AND EXCH_EXCHID='EXN0000004' THEN 'NCDEX-COMM' WHEN EXCH_SEGMENTID='COMM' AND EXCH_EXCHID='EXN0000005' THEN 'NMCE-COMM' WHEN EXCH_SEGMENTID='COMM' AND EXCH_EXCHID='EXD0000001' THEN 'DGCX-COMM' WHEN EXCH_SEGMENTID='CDX' AND EXCH_EXCHID='EXM0000002' THEN 'MCXSX-CDX' WHEN EXCH_SEGMENTID='CDX' AND EXCH_EXCHID='EXU0000001' THEN 'USE-CDX' WHEN EXCH_SEGMENTID='CDX' AND EXCH_EXCHID='EXB0000001' THEN 'BSE-CDX' WHEN EXCH_SEGMENTID='CDX' AND EXCH_EXCHID='EXN0000002' THEN 'NSE-CDX' WHEN EXCH_SEGMENTID='SPOT' AND EXCH_EXCHID='EXN0000006' THEN 'NSEL-SPOT' WHEN EXCH_EXCHID='EXN0000002' AND  EXCH_SEGMENTID='FO' THEN 'NSE-FO' WHEN EXCH_EXCHID='EXB0000001' AND EXCH_SEGMENTID='FO' THEN 'BSE-FO' WHEN EXCH_EXCHID='EXC0000001' AND EXCH_SEGMENTID='CM' THEN 'CSE-CM'  else null  end +']'", " exch_exchID is not null ", 2, "exch_internalid");
            oDBEngine.AddDataToDropDownList(DropSource, cmbCompSeg, 0);
            // Puts "--Select--" with value "0" at the top so no real segment is chosen by default.
            cmbCompSeg.Items.Insert(0, new ListItem("--Select--", "0"));
        }
        // Rebinds on every request, callbacks included, because the grid's select command is only
        // ever assigned in code.
        fillGrid();
    }


    protected void gridStatus_CustomCallback(object sender, ASPxGridViewCustomCallbackEventArgs e)
    {
        if (e.Parameters != null)
        {
            // Examples: "Delete~42" removes row 42, "s" shows the filter row, "All" clears the
            // current filter expression; a null parameter only refreshes the grid.
            string[] param = e.Parameters.Split('~');
            if (param[0] == "Delete")
            {
                // Needs the "Delete~id" form; "Delete" with no id leaves param one element long.
                oDBEngine.DeleteValue(" CONFIG_TRADECODELINK", " TradeCodeLink_ID='" + Quote(param[1]) + "'");
            }
            else if (param[0].ToString() == "s")
            {
                gridContract.Settings.ShowFilterRow = true;
            }
            else if (param[0].ToString() == "All")
            {
                gridContract.FilterExpression = string.Empty;
            }
        }
        // Rebinding after every command makes a deletion or filter change visible in the
        // callback's response.
        fillGrid();
        Page.ClientScript.RegisterStartupScript(this.GetType(), "height4454", "<script>height();</script>");
    }


    public void fillGrid()
    {
        // Each contact name is first, middle and last name joined with no separator, followed by
        // the trimmed UCC in brackets, e.g. "A", null, "B" with UCC " X1 " gives "AB[X1]".
        // SourceCompany comes from a derived table that must match both the stored segment id and
        // company id. Rows are limited to the session's company and segment.
        gridStatusDataSource.SelectCommand = "SELECT  TradeCodeLink_ID,(select isnull(cnt_firstName,'')+''+isnull(cnt_middleName,'')+''+isnull(cnt_lastName,'')+'['+ ltrim(rtrim(isnull(cnt_ucc,'')))+']' from tbl_master_contact where cnt_internalid=TradeCodeLink_CustomerId) AS TargeName,(select isnull(cnt_firstName,'')+''+isnull(cnt_middleName,'')+''+isnull(cnt_lastName,'') +'['+ ltrim(rtrim(isnull(cnt_ucc,'')))+']' from tbl_master_contact where cnt_internalid=TradeCodeLink_OtherCustomerId) AS SourceName,(select A.Company +'['+A.Segment +']' from (select CASE WHEN  EXCH_EXCHID='EXN0000002' AND EXCH_SEGMENTID='CM' THEN 'NSE-CM'  WHEN EXCH_EXCHID='EXB0000001'  AND EXCH_SEGMENTID='CM' THEN 'BSE-CM' WHEN EXCH_SEGMENTID='COMM' AND EXCH_EXCHID='EXM0000001' THEN 'MCX-COMM'  WHEN EXCH_SEGMENTID='COMM' AND EXCH_EXCHID='EXI0000001' THEN 'ICEX-COMM'  WHEN EXCH_SEGMENTID='COMM' AND EXCH_EXCHID='EXN0000004' THEN 'NCDEX-COMM' WHEN EXCH_SEGMENTID='COMM' AND EXCH_EXCHID='EXN0000005' THEN 'NMCE-COMM' WHEN EXCH_SEGMENTID='COMM' AND EXCH_EXCHID='EXD0000001' THEN 'DGCX-COMM' WHEN EXCH_SEGMENTID='CDX' AND EXCH_EXCHID='EXM0000002' THEN 'MCXSX-CDX' WHEN EXCH_SEGMENTID='CDX' AND EXCH_EXCHID='EXU0000001' THEN 'USE-CDX' WHEN EXCH_SEGMENTID='CDX' AND EXCH_EXCHID='EXB0000001' THEN 'BSE-CDX' WHEN EXCH_SEGMENTID='CDX' AND EXCH_EXCHID='EXN0000002' THEN 'NSE-CDX' WHEN EXCH_SEGMENTID='SPOT' AND EXCH_EXCHID='EXN0000006' THEN 'NSEL-SPOT' WHEN EXCH_EXCHID='EXN0000002' AND  EXCH_SEGMENTID='FO' THEN 'NSE-FO' WHEN EXCH_EXCHID='EXC0000001' AND EXCH_SEGMENTID='CM' THEN 'CSE-CM'  WHEN EXCH_EXCHID='EXB0000001' AND  EXCH_SEGMENTID='FO' THEN 'BSE-FO'   else null  end  as Segment,exch_internalid,(select cmp_name from tbl_master_company where cmp_internalid=exch_compid) as Company ,exch_compid  from tbl_master_companyexchange) as A where A.exch_internalid=TradeCodeLink_OtherSegmentId and A.exch_compid=TradeCodeLink_OtherCompanyId)as SourceCompany, (select isnull(cnt_firstName,'')+''+isnull(cnt_middleName,'')+''+isnull(cnt_lastName,'')+'['+ltrim(rtrim(isnull(cnt_ucc,'')))+']' from tbl_master_contact where cnt_internalid=TradeCodeLink_BrokerID) AS BrokerAc   FROM CONFIG_TRADECODELINK   where TradeCodeLink_CompanyID='" + HttpContext.Current.Session["LastCompany"] + "'  and  TradeCodeLink_SegmentID='" + HttpContext.Current.Session["usersegid"].ToString() + "' ";
        // Binding after setting SelectCommand makes the grid query with the command just built.
        gridContract.DataBind();
        Page.ClientScript.RegisterStartupScript(this.GetType(), "height477", "<script>height();</script>");
    }

    protected void ASPxCallbackPanel1_CustomJSProperties(object sender, DevExpress.Web.ASPxClasses.CustomJSPropertiesEventArgs e)
    {
        // Sends the session's KeyVal to the client as cpLast after each panel callback.
        e.Properties["cpLast"] = Session["KeyVal"].ToString();
    }
    protected void ASPxCallbackPanel1_Callback(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
    {
        DataTable dt = new DataTable();
        string strSplitCommand = e.Parameter;
        // Data[0] selects the action; Edit and SaveOld also need Data[1], the row's
        // TradeCodeLink_ID.
        string[] Data = strSplitCommand.Split('~');
        if (Data[0] == "Edit")
        {
            // Fetches display names and raw ids in one query so both each text box and its hidden
            // id field can be filled.
            dt = oDBEngine.GetDataTable("CONFIG_TRADECODELINK", "(select isnull(cnt_firstName,'')+''+isnull(cnt_middleName,'')+''+isnull(cnt_lastName,'')+'['+ ltrim(rtrim(isnull(cnt_ucc,'')))+']' from tbl_master_contact where cnt_internalid=TradeCodeLink_CustomerId) AS TargeName,TradeCodeLink_CustomerId,(select isnull(cnt_firstName,'')+''+isnull(cnt_middleName,'')+''+isnull(cnt_lastName,'') +'['+ ltrim(rtrim(isnull(cnt_ucc,'')))+']' from tbl_master_contact where cnt_internalid=TradeCodeLink_OtherCustomerId) AS SourceName,TradeCodeLink_OtherCustomerId,(select A.Company +'['+A.Segment +']' from (select  CASE WHEN EXCH_EXCHID='EXN0000002' THEN 'NSE-CM' WHEN EXCH_EXCHID='EXB0000001' THEN 'BSE-CM' WHEN EXCH_SEGMENTID='COMM' AND EXCH_EXCHID='EXM0000001' THEN 'MCX-COMM' WHEN EXCH_SEGMENTID='COMM' AND EXCH_EXCHID='EXI0000001' THEN 'ICEX-COMM' WHEN EXCH_SEGMENTID='COMM' AND EXCH_EXCHID='EXN0000004' THEN 'NCDEX-COMM' WHEN EXCH_SEGMENTID='COMM' AND EXCH_EXCHID='EXN0000005' THEN 'NMCE-COMM' WHEN EXCH_SEGMENTID='COMM' AND EXCH_EXCHID='EXD0000001' THEN 'DGCX-COMM' WHEN EXCH_SEGMENTID='CDX' AND EXCH_EXCHID='EXM0000002' THEN 'MCXSX-CDX' WHEN EXCH_SEGMENTID='CDX' AND EXCH_EXCHID='EXU0000001' THEN 'USE-CDX' WHEN EXCH_SEGMENTID='CDX' AND EXCH_EXCHID='EXB0000001' THEN 'BSE-CDX' WHEN EXCH_SEGMENTID='CDX' AND EXCH_EXCHID='EXN0000002' THEN 'NSE-CDX' WHEN EXCH_SEGMENTID='SPOT' AND EXCH_EXCHID='EXN0000006' THEN 'NSEL-SPOT' WHEN EXCH_EXCHID='EXN0000002' THEN 'NSE-FO' WHEN EXCH_EXCHID='EXB0000001' THEN 'BSE-FO' else null  end  as Segment,exch_internalid,(select cmp_name from tbl_master_company where cmp_internalid=exch_compid) as Company ,exch_compid from tbl_master_companyexchange) as A where A.exch_internalid=TradeCodeLink_OtherSegmentId and A.exch_compid=TradeCodeLink_OtherCompanyId)as SourceCompany,TradeCodeLink_OtherSegmentID, (select isnull(cnt_firstName,'')+''+isnull(cnt_middleName,'')+''+isnull(cnt_lastName,'')+'['+ltrim(rtrim(isnull(cnt_ucc,'')))+']' from tbl_master_contact where cnt_internalid=TradeCodeLink_BrokerID) AS BrokerAc,TradeCodeLink_BrokerID  ", "TradeCodeLink_ID='" + Quote(Data[1]) + "'");
            // An id that matches no row leaves the fields as they were.
            if (dt.Rows.Count > 0)
            {
                txtTarget.Text = dt.Rows[0]["TargeName"].ToString();
                txtTarget_hidden.Value = dt.Rows[0]["TradeCodeLink_CustomerId"].ToString();
                txtSource.Text = dt.Rows[0]["SourceName"].ToString();
                txtSource_hidden.Value = dt.Rows[0]["TradeCodeLink_OtherCustomerId"].ToString();
                txtBroker.Text = dt.Rows[0]["BrokerAc"].ToString();
                txtBroker_hidden.Value = dt.Rows[0]["TradeCodeLink_BrokerID"].ToString();
                // Selects the stored other-segment entry in the drop-down.
                cmbCompSeg.SelectedValue = dt.Rows[0]["TradeCodeLink_OtherSegmentID"].ToString();
            }
        }
        else if (Data[0] == "AddNew")
        {
            // Resets the edit fields and reloads the segment list before a new entry.
            clearField();
            Session["KeyVal"] = "n";
        }
        else if (Data[0] == "SaveNew")
        {
            // The company id is read from the chosen segment's row rather than from the form. If
            // no row matches the selected value, nothing is inserted and the client gets no
            // message.
            DataTable DT = oDBEngine.GetDataTable("tbl_master_companyexchange", "exch_compID", "exch_internalid='" + Quote(cmbCompSeg.SelectedItem.Value) + "'");
            if (DT.Rows.Count > 0)
                oDBEngine.InsurtFieldValue("Config_TradeCodeLink", " TradeCodeLink_CompanyID,TradeCodeLink_SegmentID,TradeCodeLink_CustomerID,TradeCodeLink_BrokerID,TradeCodeLink_OtherCompanyID,TradeCodeLink_OtherSegmentID,TradeCodeLink_OtherCustomerID,TradeCodeLink_CreateUser,TradeCodeLink_CreateDateTime ", " '" + HttpContext.Current.Session["LastCompany"] + "','" + HttpContext.Current.Session["usersegid"].ToString() + "','" + Quote(txtTarget_hidden.Value) + "','" + Quote(txtBroker_hidden.Value) + "','" + DT.Rows[0]["exch_compID"].ToString().Trim() + "','" + Quote(cmbCompSeg.SelectedItem.Value) + "','" + Quote(txtSource_hidden.Value) + "','" + Session["userid"].ToString() + "','" + System.DateTime.Now.ToString() + "'");

        }
        else if (Data[0] == "SaveOld")
        {
            // Same company lookup as SaveNew; without a match the row is left unchanged.
            DataTable DT = oDBEngine.GetDataTable("tbl_master_companyexchange", "exch_compID", "exch_internalid='" + Quote(cmbCompSeg.SelectedItem.Value) + "'");
            if (DT.Rows.Count > 0)
                oDBEngine.SetFieldValue("Config_TradeCodeLink", "TradeCodeLink_CustomerID='" + Quote(txtTarget_hidden.Value) + "',TradeCodeLink_BrokerID='" + Quote(txtBroker_hidden.Value) + "',TradeCodeLink_OtherCompanyID='" + DT.Rows[0]["exch_compID"].ToString().Trim() + "',TradeCodeLink_OtherSegmentID='" + Quote(cmbCompSeg.SelectedItem.Value) + "', TradeCodeLink_OtherCustomerID='" + Quote(txtSource_hidden.Value) + "' , TradeCodeLink_ModifyUser='" + Session["userid"].ToString() + "',TradeCodeLink_ModifyDateTime='" + System.DateTime.Now.ToString() + "'", " TradeCodeLink_ID='" + Quote(Data[1]) + "' ");
        }
    }

    /// <summary>
    /// Besides blanking all three name boxes and their hidden ids, re-queries the segment list and
    /// re-adds the "--Select--" entry.
    /// </summary>
    private void clearField()
    {
        string[,] DropSource = oDBEngine.GetFieldValue("tbl_master_companyexchange ", "exch_internalid,(select cmp_name from tbl_master_company where cmp_internalid=exch_compid) +' ['+  CASE WHEN EXCH_EXCHID='EXN0000002' AND EXCH_SEGMENTID='CM' THEN 'NSE-CM' WHEN EXCH_EXCHID='EXB0000001' AND EXCH_SEGMENTID='CM' THEN 'BSE-CM' WHEN EXCH_SEGMENTID='COMM' AND EXCH_EXCHID='EXM0000001' THEN 'MCX-COMM' WHEN EXCH_SEGMENTID='COMM' AND EXCH_EXCHID='EXI0000001' THEN 'ICEX-COMM' WHEN EXCH_SEGMENTID='COMM' AND EXCH_EXCHID='EXN0000004' THEN 'NCDEX-COMM' WHEN EXCH_SEGMENTID='COMM' AND EXCH_EXCHID='EXN0000005' THEN 'NMCE-COMM' WHEN EXCH_SEGMENTID='COMM' AND EXCH_EXCHID='EXD0000001' THEN 'DGCX-COMM' WHEN EXCH_SEGMENTID='CDX' AND EXCH_EXCHID='EXM0000002' THEN 'MCXSX-CDX' WHEN EXCH_SEGMENTID='CDX' AND EXCH_EXCHID='EXU0000001' THEN 'USE-CDX' WHEN EXCH_SEGMENTID='CDX' AND EXCH_EXCHID='EXB0000001' THEN 'BSE-CDX' WHEN EXCH_SEGMENTID='CDX' AND EXCH_EXCHID='EXN0000002' THEN 'NSE-CDX' WHEN EXCH_SEGMENTID='SPOT' AND EXCH_EXCHID='EXN0000006' THEN 'NSEL-SPOT' WHEN EXCH_EXCHID='EXN0000002' AND  EXCH_SEGMENTID='FO' THEN 'NSE-FO' WHEN EXCH_EXCHID='EXB0000001' AND EXCH_SEGMENTID='FO' THEN 'BSE-FO' WHEN EXCH_EXCHID='EXC0000001' AND EXCH_SEGMENTID='CM' THEN 'CSE-CM'  else null  end +']'", " exch_exchID is not null ", 2, "exch_internalid");
        oDBEngine.AddDataToDropDownList(DropSource, cmbCompSeg, 0);
        cmbCompSeg.Items.Insert(0, new ListItem("--Select--", "0"));
        txtBroker.Text = "";
        txtSource.Text = "";
        txtTarget.Text = "";
        txtTarget_hidden.Value = "";
        txtSource_hidden.Value = "";
        txtBroker_hidden.Value = "";
    }

    /// <summary>
    /// Doubles each single quote so the value can sit inside a quoted SQL literal, e.g. a'b becomes
    /// a''b; null is returned as null.
    /// </summary>
    private static string Quote(string value)
    {
        return value == null ? null : value.Replace("'", "''");
    }

}
