/*
 * An ASP.NET page that lists pledged holdings for a chosen release-from account and sends the rows
 * the user ticks, with release quantities, to a stored procedure. On first load it sets the
 * execution date and fills both account lists: AccountFetch fills the from-list, then calls
 * TransferTo to fill the to-list. The client CallServer callback turns "kind~value;text,..."
 * selections into comma lists prefixed with their kind. Show runs Procedure, which executes
 * Report_DeliveryProcessing and stores the result in ViewState as XML; btnshow_Click reads that
 * XML back and binds the grid. The processing buttons collect checked, non-zero rows into an XML
 * table, look up the menu id and call Process_PledgeRelease.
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
using DataAccessLayer;
using DevExpress.Web.ASPxClasses;
using DevExpress.Web.ASPxClasses.Internal;
using DevExpress.Web.ASPxEditors;
using System.Data.SqlClient;
using System.IO;

public partial class management_PledgeRelease : System.Web.UI.Page, System.Web.UI.ICallbackEventHandler
{
    /// <summary>
    /// Supplies the date edit format, the date text in the grid header and the DataTable-to-XML
    /// conversion used for the processing call.
    /// </summary>
    Converter oconverter = new Converter();
    /// <summary>
    /// Built from the DBConnectionDefault app setting; used for the server date and the
    /// GetDataTable lookups, while the two report and processing calls open their own SqlConnection
    /// on the same setting.
    /// </summary>
    DBEngine oDBEngine = new DBEngine(System.Configuration.ConfigurationManager.AppSettings["DBConnectionDefault"]);
    /// <summary>
    /// Shared by Procedure, which fills it, and btnshow_Click, which clears it and reloads it from
    /// the ViewState XML before binding.
    /// </summary>
    DataSet ds = new DataSet();

    /// <summary>
    /// InputName, InputType and InputValue are parallel one-element arrays handed to
    /// SQLProcedures.SelectProcedureArr; index 0 carries the single "Criteria" text parameter set
    /// in AccountFetch.
    /// </summary>
    public string[] InputName = new string[1];
    public string[] InputType = new string[1];
    public string[] InputValue = new string[1]; 

    protected void Page_Load(object sender, EventArgs e)
    {

        // Without a userid in session the page registers SignOff and returns early, so the
        // CallServer callback script below is not registered on that response.
        if (System.Web.HttpContext.Current.Session["userid"] == null)
        {
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "SighOff", "<script>SignOff();</script>");
            return;
        }
        // Only the first request sets the date and fills the lists; postbacks keep the controls'
        // posted state, so the user's account choices survive.
        if(!IsPostBack)
        {
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "JScript", "<script language='javascript'>Page_Load();</script>");
            DtTransferDate.EditFormatString = oconverter.GetDateFormat("Date");
            // The database date is cut to its short date text and parsed back, so the editor
            // starts at that day with a midnight time.
            DtTransferDate.Value = Convert.ToDateTime(oDBEngine.GetDate().ToShortDateString());
            // AccountFetch ends by calling TransferTo, so both account dropdowns are filled here.
            AccountFetch();
          }
        #region CallBack Script
        // Registered on every request so client code can call CallServer(arg, context) and get the
        // GetCallbackResult string in ReceiveServerData.
        string callbackReference = Page.ClientScript.GetCallbackEventReference(this, "arg", "ReceiveServerData", "context");
        string callbackScript = "function CallServer(arg, context){ " + callbackReference + ";}";
        Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "CallServer", callbackScript, true);
        #endregion
    }
    #region Call Back 
    /// <summary>
    /// Holds the reply between RaiseCallbackEvent and GetCallbackResult, which ASP.NET calls in
    /// that order within one callback request.
    /// </summary>
    private string data;
    void System.Web.UI.ICallbackEventHandler.RaiseCallbackEvent(string eventArgument)
    {
        // Expects "kind~item,item,..." where each item is "value;text"; an argument without '~',
        // or an item without ';', throws on the index access.
        string[] strSplitData = eventArgument.Split('~');
        string strSelected = "", strSelected2 = "";
        string[] items = strSplitData[1].Split(',');
        for (int j = 0; j <= items.Length - 1; j++)
        {
            // For kinds other than Clients the value before ';' is kept as is, e.g.
            // "Branch~12;North,15;South" yields "12,15".
            if (strSplitData[0] != "Clients")
            {
                string[] parts = items[j].Split(';');
                if (strSelected == "")
                {
                    strSelected = parts[0];
                    strSelected2 = parts[0] + ";" + parts[1];
                }
                else
                {
                    strSelected = strSelected + "," + parts[0];
                    strSelected2 = strSelected2 + "," + parts[0] + ";" + parts[1];
                }

            }
            else
            {
                string[] parts = items[j].Split(';');
                // Client values are cut at the first '-' and quoted, e.g.
                // "C001-Smith;Smith,C002-Rao;Rao" yields "'C001','C002'", a quoted list.
                string[] codeParts = parts[0].Split('-');
                if (strSelected == "")
                {
                    strSelected = "'" + codeParts[0] + "'";
                    strSelected2 = "'" + codeParts[0] + "';" + parts[1];
                }
                else
                {
                    strSelected = strSelected + ",'" + codeParts[0] + "'";
                    strSelected2 = strSelected2 + ",'" + codeParts[0] + "';" + parts[1];
                }
            }
        }

        // The reply repeats the kind so the client can tell which list it answers; a kind other
        // than these four leaves data unassigned.
        if (strSplitData[0] == "Clients")
        {
            data = "Clients~" + strSelected;
            return;
        }
        else if (strSplitData[0] == "ScripsExchange")
        {
            data = "ScripsExchange~" + strSelected;
            return;
        }
        else if (strSplitData[0] == "Group")
        {
            data = "Group~" + strSelected;
            return;
        }
        else if (strSplitData[0] == "Branch")
        {
            data = "Branch~" + strSelected;
            return;
        }
    }

    #endregion

    #region  Returning End Part
    string System.Web.UI.ICallbackEventHandler.GetCallbackResult()
    {
        return data;
    }
    #endregion

    /// <summary>
    /// Fills the group types only when group mode "1" is chosen and no group is held yet, so
    /// repopulating does not discard a selection already made.
    /// </summary>
    protected void btnhide_Click(object sender, EventArgs e)
    {
        if (ddlGroup.SelectedItem.Value.ToString() == "1" && HiddenField_Group.Value.ToString().Trim() == "")
        {
           
            BindGroup();
        }
    }
    /// <summary>
    /// Lists distinct gpm_Type values; a "Select GroupType" item with value "0" is put first
    /// whether or not rows came back.
    /// </summary>
    public void BindGroup()
    {
        ddlgrouptype.Items.Clear();
        DataTable DT = oDBEngine.GetDataTable("tbl_master_groupmaster", "distinct gpm_Type", null);
        if (DT.Rows.Count > 0)
        {
            ddlgrouptype.DataSource = DT;
            ddlgrouptype.DataTextField = "gpm_Type";
            ddlgrouptype.DataValueField = "gpm_Type";
            ddlgrouptype.DataBind();
            ddlgrouptype.Items.Insert(0, new ListItem("Select GroupType", "0"));
            DT.Dispose();
        }
        else
        {
            ddlgrouptype.Items.Insert(0, new ListItem("Select GroupType", "0"));
        }
    }
    /// <summary>
    /// Builds the criteria text for Fetch_AccountName: company from the LastCompany session value
    /// and closed accounts excluded (a null IsClosed counts as 'O', so it passes).
    /// </summary>
    private void AccountFetch()
    {
        InputName[0] = "Criteria";
        InputType[0] = "V"; 
        ddlReleaseFromAc.Items.Clear();
        if (ddlAccountType.SelectedItem.Value.ToString().Trim() == "M")
        {
            InputValue[0] = " where rtrim(DPACCounts_AccountType) in ('[MRGINP]') and DPACCounts_CompanyID='" + Session["LastCompany"].ToString() + "' and isnull(DpAccounts_IsClosed,'O')<>'C'";

        }
        else
        {
            InputValue[0] = " where rtrim(DPACCounts_AccountType)='[MRGINP]' and DPACCounts_CompanyID='" + Session["LastCompany"].ToString() + "' and isnull(DpAccounts_IsClosed,'O')<>'C'"; 
        }
        // The procedure's ShortName and ID columns fill the from-list; TransferTo later treats the
        // first '~' field of the chosen ID as the account id.
        DataTable DTable = SQLProcedures.SelectProcedureArr("[Fetch_AccountName]", InputName, InputType, InputValue);
         ddlReleaseFromAc.DataTextField = "ShortName";
        ddlReleaseFromAc.DataValueField = "ID";
        ddlReleaseFromAc.DataSource = DTable;
        ddlReleaseFromAc.DataBind();
        DTable.Dispose(); 
        // After DataBind the first from-account is selected; TransferTo reads SelectedItem, so an
        // empty from-list makes that call fail.
        TransferTo();
        
    }

    /// <summary>
    /// Procedure leaves its result as XML in ViewState; the dataset is cleared and refilled from
    /// that XML, and only its first table is checked and bound.
    /// </summary>
    protected void btnshow_Click(object sender, EventArgs e)
    {
        Procedure();
        ds.Clear();
        StringReader swrite = new StringReader((string)ViewState["dataset"]);
        ds.ReadXml(swrite);
        // With rows, the grid and header are shown and the client RecordDisplay function runs;
        // otherwise an alert reports no records.
        if (ds.Tables[0].Rows.Count > 0)
        {
            gridbind(ds);
            ScriptManager.RegisterStartupScript(this, this.GetType(), "RecordDisplay", "RecordDisplay();", true);
        }
        else
        {
            ScriptManager.RegisterStartupScript(this, this.GetType(), "alertstatus", "alertstatus('No Record Found !! ');", true);
        }
    }
    /// <summary>
    /// Executes Report_DeliveryProcessing with filters from session and the page; each "All" radio
    /// sends the literal "ALL", otherwise the matching hidden field's value is sent.
    /// </summary>
    private void Procedure()
    {
         using (SqlConnection connection = new SqlConnection(System.Configuration.ConfigurationManager.AppSettings["DBConnectionDefault"]))
        {
            SqlCommand objSqlCommand = new SqlCommand();
            objSqlCommand.Connection = connection;
            objSqlCommand.CommandText = "[Report_DeliveryProcessing]";
            objSqlCommand.CommandType = CommandType.StoredProcedure;
            #region  InsertParameter
            objSqlCommand.Parameters.AddWithValue("@Finyear", System.Web.HttpContext.Current.Session["LastFinYear"].ToString().Trim());
            objSqlCommand.Parameters.AddWithValue("@CompanyID", Session["LastCompany"].ToString().Trim());

            // SegmentID and PayoutDate are fixed at "NA", like ActType below; Type "PR" selects
            // the variant of the report used here.
            objSqlCommand.Parameters.AddWithValue("@SegmentID", "NA");
            objSqlCommand.Parameters.AddWithValue("@PayoutDate", "NA");

            if (rdbClientALL.Checked)
            {
                objSqlCommand.Parameters.AddWithValue("@Client", "ALL");
            }
            else
            {
                objSqlCommand.Parameters.AddWithValue("@Client", HiddenField_Client.Value);
            }
            objSqlCommand.Parameters.AddWithValue("@branchhiearchy", System.Web.HttpContext.Current.Session["userbranchHierarchy"].ToString().Trim());
            if (rdbScripAll.Checked)
            {
                objSqlCommand.Parameters.AddWithValue("@Scrip", "ALL");
            }
            else
            {
                objSqlCommand.Parameters.AddWithValue("@Scrip", HiddenField_Scrip.Value);
            }
            // Group value "0" means branch grouping: GrpType is "BRANCH" and GrpId comes from the
            // branch selection; any other value sends the chosen group type text and the group
            // selection.
            if (ddlGroup.SelectedItem.Value.ToString() == "0")
            {

                if (rdbranchAll.Checked)
                {
                    objSqlCommand.Parameters.AddWithValue("@GrpId", "ALL");
                }
                else
                {
                    objSqlCommand.Parameters.AddWithValue("@GrpId", HiddenField_Branch.Value);
                }
                objSqlCommand.Parameters.AddWithValue("@GrpType", "BRANCH");
            }
            else
            {

                if (rdddlgrouptypeAll.Checked)
                {
                    objSqlCommand.Parameters.AddWithValue("@GrpId", "ALL");
                }
                else
                {
                    objSqlCommand.Parameters.AddWithValue("@GrpId", HiddenField_Group.Value);
                }
                objSqlCommand.Parameters.AddWithValue("@GrpType", ddlgrouptype.SelectedItem.Text.ToString().Trim());
            }
            objSqlCommand.Parameters.AddWithValue("@Type", "PR");
            // Sends the whole '~'-joined ID of the from-account, not only its leading account id.
            objSqlCommand.Parameters.AddWithValue("@ReleaseAcDetails", ddlReleaseFromAc.SelectedItem.Value.ToString().Trim());
            objSqlCommand.Parameters.AddWithValue("@ActType", "NA");
          
            #endregion
            String str = "Exec " + objSqlCommand.CommandText.ToString();
            for (int i = 0; i < objSqlCommand.Parameters.Count; i++)
            {
                str = str + " " + Convert.ToString(objSqlCommand.Parameters[i].ParameterName) + "='" + Convert.ToString(objSqlCommand.Parameters[i].SqlValue) + "',\n";
            }
            str = str.Substring(0, str.Length - 1);
            SqlDataAdapter adp = new SqlDataAdapter();
            adp.SelectCommand = objSqlCommand;
            // A timeout of 0 lets the report run without a time limit.
            objSqlCommand.CommandTimeout = 0;
            // Reset drops tables and schema from any earlier fill so the new result does not merge
            // with them; Fill opens and closes the connection itself.
            ds.Reset();
            ds.Clear();
            adp.Fill(ds);
            adp.Dispose();
            StringWriter sw = new StringWriter();
            // The rows are kept as XML text in ViewState, where btnshow_Click reads them back.
            ds.WriteXml(sw);
            ViewState["dataset"] = sw.ToString();
        }
    }
    /// <summary>
    /// Binds the first table and writes a one-row header into divdisplay; Convert.ToChar(34) is the
    /// double-quote character used around attribute values.
    /// </summary>
    private void gridbind(DataSet ds)
    {
        grdInterAcTransfer.DataSource = ds.Tables[0];
        grdInterAcTransfer.DataBind();
        string strGrid = "<table width=" + Convert.ToChar(34) + "50%" + Convert.ToChar(34) + " border=" + Convert.ToChar(34) + 1 + Convert.ToChar(34) + " cellpadding=" + 0 + " cellspacing=" + 0 + " class=" + Convert.ToChar(34) + "gridcellleft" + Convert.ToChar(34) + ">";
        
            strGrid = strGrid + "<tr style=" + Convert.ToChar(34) + "background-color:lavender ;text-align:left" + Convert.ToChar(34) + ">";
            strGrid = strGrid + "<td align=" + Convert.ToChar(34) + "left" + Convert.ToChar(34) + " nowrap=" + Convert.ToChar(34) + "nowrap;" + Convert.ToChar(34) + ">";
            // Shows the editor's date through ArrangeDate2 and the from-account's display text.
            strGrid = strGrid + " <b>Execution Date : </b> " + oconverter.ArrangeDate2(DtTransferDate.Value.ToString());
            strGrid = strGrid + " ;<b>UnPledge/Invoke From : </b> " + ddlReleaseFromAc.SelectedItem.Text.ToString().Trim();
            strGrid = strGrid + "</tr>";
        strGrid = strGrid + "</table>";
        divdisplay.InnerHtml = strGrid;
    }
    /// <summary>
    /// Each data row gets the id "row" plus its index, e.g. "row3", and a click handler that passes
    /// that id and the grid's current Rows.Count to ChangeRowColor.
    /// </summary>
    protected void grdInterAcTransfer_RowCreated(object sender, GridViewRowEventArgs e)
    {
        string ID = string.Empty;
        if (e.Row.RowType == DataControlRowType.DataRow)
        {
            ID = "row" + e.Row.RowIndex.ToString();
            e.Row.Attributes.Add("id", "row" + e.Row.RowIndex.ToString());
            e.Row.Attributes.Add("onclick", "ChangeRowColor('" + ID + "','" + grdInterAcTransfer.Rows.Count + "')");

        }
    }
    /// <summary>
    /// The release box gets a focus-out handler that passes fn_Releaseqty the balance label text,
    /// the typed value and the release label text; the three named template controls must exist in
    /// each row.
    /// </summary>
    protected void grdInterAcTransfer_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        if (e.Row.RowType == DataControlRowType.DataRow)
        {
            Label lblBalanceQty = (Label)e.Row.FindControl("lblQuantity");
            Label lblReleaseQty = (Label)e.Row.FindControl("lblReleaseQty");
            TextBox txtReleaseQty = (TextBox)e.Row.FindControl("txtReleaseQty");
            txtReleaseQty.Attributes.Add("onfocusout", "javascript:fn_Releaseqty(this,'" + lblBalanceQty.Text.ToString().Trim() + "',this.value,'" + lblReleaseQty.Text.ToString().Trim() + "')");            
        }
    }
    /// <summary>
    /// Both processing buttons run the same ProcessingSpCall.
    /// </summary>
    protected void btnProcessing2_Click(object sender, EventArgs e)
    {
        ProcessingSpCall();
    }
    protected void btnProcessing1_Click(object sender, EventArgs e)
    {
        ProcessingSpCall();
    }
    /// <summary>
    /// Builds a table of the rows to release; its column order must match the index writes 0 to 7
    /// below.
    /// </summary>
    private void ProcessingSpCall()
    {
       
        int Count=0;
        #region ReportingSP

        System.Data.DataTable dt_AccountTable = new DataTable();
        dt_AccountTable.Columns.Add(new DataColumn("CustomerID", typeof(string)));
        dt_AccountTable.Columns.Add(new DataColumn("Productid", typeof(string)));
        dt_AccountTable.Columns.Add(new DataColumn("Isin", typeof(string)));
        dt_AccountTable.Columns.Add(new DataColumn("Quantity", typeof(decimal)));
        dt_AccountTable.Columns.Add(new DataColumn("SegID", typeof(string)));
        dt_AccountTable.Columns.Add(new DataColumn("Reference", typeof(string)));
        dt_AccountTable.Columns.Add(new DataColumn("ClientdPdID", typeof(string)));
        dt_AccountTable.Columns.Add(new DataColumn("ClientDP", typeof(string)));
        foreach (GridViewRow grid in grdInterAcTransfer.Rows)
        {
            Label lblCustomerID = (Label)grid.FindControl("lblCustomerID");
            Label lblProduct = (Label)grid.FindControl("lblProductid");
            Label lblISINcode = (Label)grid.FindControl("lblIsin");
            TextBox txtReleaseQty = (TextBox)grid.FindControl("txtReleaseQty");
            Label lblSegID = (Label)grid.FindControl("lblSegID");
            Label lblReference = (Label)grid.FindControl("lblReference");
            Label lblClientdPdID = (Label)grid.FindControl("lblClientdPdID");
            Label lblClientDP = (Label)grid.FindControl("lblClientDP");
            System.Web.UI.WebControls.CheckBox chkSelected = (System.Web.UI.WebControls.CheckBox)grid.FindControl("chkSelected");
            decimal releaseQty;
            // A row is kept only when ticked and its text parses to a non-zero decimal: "25" is
            // kept as 25, while "0", "" and "abc" are skipped; negative numbers pass.
            if (chkSelected.Checked == true && decimal.TryParse(txtReleaseQty.Text.Trim(), out releaseQty) && releaseQty != 0)
            {
                            DataRow row_tblOrder = dt_AccountTable.NewRow();
                            row_tblOrder[0] = lblCustomerID.Text.ToString().Trim();
                            row_tblOrder[1] = lblProduct.Text.ToString().Trim();
                            row_tblOrder[2] = lblISINcode.Text.ToString().Trim();
                            row_tblOrder[3] = releaseQty;
                            row_tblOrder[4] = lblSegID.Text.ToString().Trim();
                            row_tblOrder[5] = lblReference.Text.ToString().Trim();
                            row_tblOrder[6] = lblClientdPdID.Text.ToString().Trim();
                            row_tblOrder[7] = lblClientDP.Text.ToString().Trim();
                            dt_AccountTable.Rows.Add(row_tblOrder);

            }
        }
        // The menu id is looked up by the request URL's sixth '/'-separated piece (index 5, the
        // page name when scheme, host and two folders come first) and the user's last segment,
        // with quotes doubled; with no match nothing is processed and no message is shown.
        DataTable dt_Permission = oDBEngine.GetDataTable("tbl_trans_menu ", "mnu_id ", " mnu_menuLink like '%/"+Request.Url.ToString().Split('/')[5].Replace("'", "''")+"' and mnu_segmentid='"+Convert.ToString(HttpContext.Current.Session["userlastsegment"]).Replace("'", "''")+"'");
       if (dt_Permission.Rows.Count > 0)
        {
        // The table goes to the procedure as XML even when no row was selected.
        string ReportingDatavalue = oconverter.ConvertDataTableToXML(dt_AccountTable);
        string connString = System.Configuration.ConfigurationManager.AppSettings["DBConnectionDefault"];
        using (SqlConnection sqlConn = new SqlConnection(connString))
        {
        sqlConn.Open();
        SqlCommand cmdProcedure = new SqlCommand("[Process_PledgeRelease]", sqlConn);
        cmdProcedure.CommandType = CommandType.StoredProcedure;
        cmdProcedure.Parameters.AddWithValue("@TABLEReport", ReportingDatavalue);
        
        cmdProcedure.Parameters.AddWithValue("@Finyear", Session["LastFinYear"].ToString().Trim());
        cmdProcedure.Parameters.AddWithValue("@CompanyID", Session["LastCompany"].ToString());                
        // The posting date comes from the execution date editor.
        cmdProcedure.Parameters.AddWithValue("@PositingDate", Convert.ToDateTime(DtTransferDate.Value));  
        
        cmdProcedure.Parameters.AddWithValue("@MenuId", dt_Permission.Rows[0]["mnu_id"].ToString().Trim());
        // Blank remarks are sent as "NA".
        if (txtRemarks.Text.ToString().Trim() == "")
        {
            cmdProcedure.Parameters.AddWithValue("@Remarks", "NA");
        }
        else
        {
            cmdProcedure.Parameters.AddWithValue("@Remarks", txtRemarks.Text.ToString().Trim());
        }

        cmdProcedure.Parameters.AddWithValue("@Createuser", Session["userid"].ToString());
        cmdProcedure.Parameters.AddWithValue("@ReleaseFromAcDetails", ddlReleaseFromAc.SelectedItem.Value.ToString().Trim());
        // The destination is the full '~'-joined ID chosen in the to-list.
        cmdProcedure.Parameters.AddWithValue("@ReleaseToAcDetails", ddlReleaseToAc.SelectedItem.Value.ToString().Trim());
        cmdProcedure.Parameters.AddWithValue("@Segmentid", Session["usersegid"].ToString().Trim());
        cmdProcedure.Parameters.AddWithValue("@ReleaseType", ddlAccountType.SelectedItem.Value.ToString().Trim());

        cmdProcedure.CommandTimeout = 0;
        // ExecuteNonQuery returns the affected row count, or -1 when the procedure turns counting
        // off; the success alert appears only for a positive count.
        Count = cmdProcedure.ExecuteNonQuery();
        sqlConn.Close();
        }
        if (Count > 0)
        {
                                ScriptManager.RegisterStartupScript(this, this.GetType(), "alertstatus", "alertstatus('Processing Successfully !!');", true);
        }}
        #endregion
        
        
      }
    protected void btnTrsferTo_Click(object sender, EventArgs e)
    {
        TransferTo();
    }
    /// <summary>
    /// Fills the to-list with the company's open accounts of the listed type, leaving out the
    /// account whose id is the first '~' field of the from-list value.
    /// </summary>
    private void TransferTo()
    {
         string  script = ddlReleaseFromAc.SelectedItem.Value;
        string[] Id2 = script.Split('~');
        DataTable DTable = null;
        // Each query text forms a derived table T1 whose ID joins account id, DPID, client id,
        // account type, CMBPID and exchange segment with '~', nulls becoming '', e.g.
        // "7~A~B~T~~3"; rows are ordered by the Case expression on ID.
        if (ddlAccountType.SelectedItem.Value.ToString().Trim() == "M")
        {
           DTable= oDBEngine.GetDataTable
                 ("(Select cast(DPAccounts_ID as varchar)+'~'+rtrim(DPACCounts_DPID)+'~'+rtrim(DPACCounts_ClientID)+'~'+rtrim(DPACCounts_AccountType)\r\n            +'~'+rtrim(isnull(DPACCounts_CMBPID,''))+'~'+rtrim(isnull(cast(DPACCounts_ExchangeSegmentID as varchar),'')) as ID,\r\n            rtrim(DPACCounts_ShortName) as ShortName  from master_dpaccounts\r\n            where rtrim(DPACCounts_AccountType) in ('[MRGINP]') and DPACCounts_CompanyID='" + Session["LastCompany"].ToString() + "' \r\n            and isnull(DpAccounts_IsClosed,'0')<>'C' and dpaccounts_id<>'" + ddlReleaseFromAc.SelectedValue.Split('~')[0].Trim() + "'\r\n            union\r\n            SELECT cast(DPAccounts_ID as varchar)+'~'+rtrim(DPACCounts_DPID)+'~'+rtrim(DPACCounts_ClientID)+'~'+rtrim(DPACCounts_AccountType)\r\n            +'~'+rtrim(isnull(DPACCounts_CMBPID,''))+'~'+rtrim(isnull(cast(DPACCounts_ExchangeSegmentID as varchar),'')) as ID,\r\n            rtrim(DPACCounts_ShortName) as ShortName From master_dpaccounts"
                   , "*", "rtrim(DPACCounts_AccountType)='[MRGINP]' and DPACCounts_CompanyID='" + Session["LastCompany"].ToString() + "'\r\n            and isnull(DpAccounts_IsClosed,'0')<>'C' and dpaccounts_id<>'" + ddlReleaseFromAc.SelectedValue.Split('~')[0].Trim() + "') as T1", "Case \r\n                When ID like '%MRGINP%' Then 1\r\n             End");
        }
        else
        {
            // Here the two selects are joined with union all, which keeps duplicate rows, while
            // the "M" branch uses union, which removes them.
            DTable = oDBEngine.GetDataTable("( SELECT cast(DPAccounts_ID as varchar)+'~'+rtrim(DPACCounts_DPID)+'~'+rtrim(DPACCounts_ClientID)+'~'+rtrim(DPACCounts_AccountType)\r\n            +'~'+rtrim(isnull(DPACCounts_CMBPID,''))+'~'+rtrim(isnull(cast(DPACCounts_ExchangeSegmentID as varchar),'')) as ID,\r\n            rtrim(DPACCounts_ShortName) as ShortName From master_dpaccounts"
                   , "*", "rtrim(DPACCounts_AccountType)='[MRGINP]' and DPACCounts_CompanyID='" + Session["LastCompany"].ToString() + "'\r\n            and isnull(DpAccounts_IsClosed,'0')<>'C' and dpaccounts_id<>'" + ddlReleaseFromAc.SelectedValue.Split('~')[0].Trim() + "'\r\n            union all\r\n             Select cast(DPAccounts_ID as varchar)+'~'+rtrim(DPACCounts_DPID)+'~'+rtrim(DPACCounts_ClientID)+'~'+rtrim(DPACCounts_AccountType)\r\n            +'~'+rtrim(isnull(DPACCounts_CMBPID,''))+'~'+rtrim(isnull(cast(DPACCounts_ExchangeSegmentID as varchar),'')) as ID,\r\n            rtrim(DPACCounts_ShortName) as ShortName  from master_dpaccounts\r\n            where rtrim(DPACCounts_AccountType) in ('[MRGINP]') and DPACCounts_CompanyID='" + Session["LastCompany"].ToString() + "' \r\n            and isnull(DpAccounts_IsClosed,'0')<>'C') as T1", "Case \r\n                When ID like '%MRGINP%' Then 1\r\n             End");
        }
        // The to-list shows ShortName and posts the full ID, which ProcessingSpCall sends as the
        // release-to account.
        ddlReleaseToAc.DataTextField = "ShortName";
        ddlReleaseToAc.DataValueField = "ID";                
        ddlReleaseToAc.DataSource = DTable;
        ddlReleaseToAc.DataBind();
    }
    /// <summary>
    /// A change of account type refills the from-list and, through it, the to-list.
    /// </summary>
    protected void btnAcoountTypeCHk_Click(object sender, EventArgs e)
    {
        AccountFetch();
    }
}
