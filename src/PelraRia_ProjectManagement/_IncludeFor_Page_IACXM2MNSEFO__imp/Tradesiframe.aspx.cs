/*
 * Imports an uploaded BSE F&O trade file into the database through one of several stored
 * procedures. It then turns the procedure's result sets into HTML summaries and offers follow-up
 * actions for the problems found. BtnSave_Click saves the upload, runs the procedure chosen by the
 * file-type list and hands the returned DataSet to ShowSummary. ShowSummary puts the trade date in
 * hdnDate and the unknown terminal IDs in hdnTerminalID. The later button handlers read those
 * hidden fields together with the session's user, segment and company, so an import must fill
 * hdnDate before they run, since they convert it to a date. Procedure parameters travel through
 * three parallel fixed-size arrays that every parameter-building method reuses.
 */
using System;
using System.Data;
using System.Configuration;
using System.IO ;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Text;

public partial class management_Tradesiframe : System.Web.UI.Page
{
    /// <summary>
    /// Formats the buy, sell and net obligation amounts in the import summary table.
    /// </summary>
    Converter oconverter = new Converter();
    #region SQL Parameters
    /// <summary>
    /// Parallel parameter buffers: slot i of InputName, InputType and InputValue together describe
    /// one stored procedure parameter, and each caller resets them with ClearArray and fills only
    /// the leading slots it needs.
    /// </summary>
    public string[] InputName = new string[20];
    public string[] InputType = new string[20];
    public string[] InputValue = new string[20];
    #endregion
    private FileInfo FFIXCSV;
    private FileInfo scriptxt;
    string path = "";
    string OutPut;
    string[] arrobj = new string[2];
    string[] farr = new string[2];
    string[] srrd = new string[4];
    string[] yy1 = new string[4];
    DataTable dt1 = new DataTable();
    private string UploadPath;
    string stringdate = "";
    DataTable dt = new DataTable();

    /// <summary>
    /// Runs the direct deletes and updates on trans_ExchangeTrades issued by the follow-up button
    /// handlers.
    /// </summary>
    private DBEngine oDBEngine = new DBEngine(System.String.Empty);

   
    #region Page Events
    protected void Page_Load(object sender, System.EventArgs e)
    {
        // On the first request the confirmation row for missing contracts starts empty and hidden;
        // ShowSummary reveals it when products are missing.
        if (!IsPostBack)
        {

            ScriptManager.RegisterStartupScript(this, this.GetType(), "JSct", "height();", true);
            lblYesNo.Text = "";
            trYesNo.Style["display"] = "none";
        }
        // These two scripts are registered on every request, postbacks included, so the
        // client-side height() and hide() run after each round trip.
        Page.ClientScript.RegisterStartupScript(this.GetType(), "heightL", "<script>height();</script>");
        Page.ClientScript.RegisterStartupScript(this.GetType(), "hide1", "<script>hide();</script>");
    }
    #endregion

    #region Save Event
    protected void BtnSave_Click(object sender, EventArgs e)
    {

        string UploadPath1 = "";
        try
        {
            FileInfo inf = new FileInfo(OFDSelectFile.FileName);
            if (OFDSelectFile.HasFile)
            {
                String FileName = Path.GetFullPath(OFDSelectFile.PostedFile.FileName);
                // The stored name is a new GUID plus the original extension, so two uploads with
                // the same client file name get distinct paths; for example trades.csv becomes a
                // 32-hex-digit name ending in .csv.
                string newFileName = Guid.NewGuid().ToString("N") + Path.GetExtension(OFDSelectFile.PostedFile.FileName);
                // The first copy goes to the web-relative folder from the SaveCSV setting, mapped
                // to a physical path.
                UploadPath = Server.MapPath(System.Configuration.ConfigurationManager.AppSettings["SaveCSV"].ToString() + newFileName);
                OFDSelectFile.PostedFile.SaveAs(UploadPath);
                // The second copy, in the SaveCSVsql folder, is the one whose path the stored
                // procedure receives as FilePath.
                UploadPath1 = System.Configuration.ConfigurationManager.AppSettings["SaveCSVsql"];
                UploadPath1 = Path.Combine(UploadPath1, newFileName);
                FFIXCSV = new FileInfo(UploadPath);
                File.Copy(UploadPath, UploadPath1, true);

                // With no user id in session nothing is imported, but the finally block still
                // removes both saved copies.
                if (Session["userid"] != null)
                {

                    #region Prepare SP Parameters
                    ClearArray();                    
                    InputName[0] = "ModifyUser";
                    InputName[1] = "ExcSegmt";
                    InputName[2] = "FilePath";
                    InputName[3] = "ExchangeTrades_CompanyID";
                    InputName[4] = "LckTradeDate";
                    InputName[5] = "ExpireDate";
                    
                    InputType[0] = "V";
                    InputType[1] = "I";
                    InputType[2] = "V";
                    InputType[3] = "C";
                    InputType[4] = "D";
                    InputType[5] = "D";

                    InputValue[0] = Session["userid"].ToString();
                    InputValue[1] = HttpContext.Current.Session["usersegid"].ToString();
                    InputValue[2] = UploadPath1.ToString().Trim();
                    InputValue[3] = HttpContext.Current.Session["LastCompany"].ToString().Trim();
                    // With no lock date in session, the fixed date 1900-01-01 is passed in its
                    // place.
                    if (Session["LCKTRADE"] != null)
                    {
                        InputValue[4] = Convert.ToDateTime(Session["LCKTRADE"]).ToString("yyyy-MM-dd");
                    }
                    else
                    {
                        InputValue[4] = "1900-01-01";
                    }
                    // A missing ExpireDate session value converts to DateTime.MinValue and is sent
                    // as 0001-01-01.
                    InputValue[5] = Convert.ToDateTime(Session["ExpireDate"]).ToString("yyyy-MM-dd");
                    #endregion
                   // ds stays null unless the selected file type is 1 to 8; each value picks a
                   // different import procedure, and all of them take the same six inputs plus the
                   // LockMsg output, whose text comes back in OutPut.
                   DataSet ds=null;
                   if (ddlFileList.SelectedValue == "1")
                   {
                       ds = SQLProcedures.SelectProcedureArrDS
                        ("[Import_BSEFOTrades_CSV]", InputName,
                        "LockMsg", InputType, "V", InputValue, ref OutPut);

                   }
                   else if (ddlFileList.SelectedValue == "2")
                   {
                       ds = SQLProcedures.SelectProcedureArrDS
                        ("[Import_BSEFOTrades_FOW]", InputName,
                        "LockMsg", InputType, "V", InputValue, ref OutPut);
                   }
                   else if (ddlFileList.SelectedValue == "3")
                   {
                       ds = SQLProcedures.SelectProcedureArrDS
                        ("[Import_BSEFOTrades_Dnld]", InputName,
                        "LockMsg", InputType, "V", InputValue, ref OutPut);
                   }
                   else if (ddlFileList.SelectedValue == "4")
                   {
                       ds = SQLProcedures.SelectProcedureArrDS
                        ("[Import_BSEFOTrades_Odin]", InputName,
                        "LockMsg", InputType, "V", InputValue, ref OutPut);
                   }
                   else if (ddlFileList.SelectedValue == "5")
                   {
                       ds = SQLProcedures.SelectProcedureArrDS
                        ("[Import_BSEFOTrades_OdinCSV]", InputName,
                        "LockMsg", InputType, "V", InputValue, ref OutPut);
                   }
                   else if (ddlFileList.SelectedValue == "6")
                   {
                       ds = SQLProcedures.SelectProcedureArrDS
                        ("[Import_BSEFOTrades_CSV2]", InputName,
                        "LockMsg", InputType, "V", InputValue, ref OutPut);
                   }
                   else if (ddlFileList.SelectedValue == "7")
                   {
                       ds = SQLProcedures.SelectProcedureArrDS
                        ("[Import_BSEFOTrades_Symphony]", InputName,
                        "LockMsg", InputType, "V", InputValue, ref OutPut);
                   }
                   else if (ddlFileList.SelectedValue == "8")
                   {
                       ds = SQLProcedures.SelectProcedureArrDS
                        ("[Import_BSEFOTrades_Emkay]", InputName,
                        "LockMsg", InputType, "V", InputValue, ref OutPut);
                   }

                     
                        // A non-empty LockMsg output is shown as the status and no summary is
                        // drawn; an empty one keeps the DataSet in session under ImportDetails and
                        // summarizes it.
                        if (OutPut != "")
                        {
                            importstatus.Text = OutPut.ToString();
                        }
                        else
                        {
                            Session["ImportDetails"] = null;
                            Session["ImportDetails"] = ds;
                            ShowSummary(ds);
                        }
                }
            }
        }
        catch (Exception ex)
        {

            // Any failure in the import lands here, including a missing session value, a failed
            // save or copy, or a bad value in the result tables; the message is HTML-encoded
            // before it goes into the status label.
            importstatus.Text = Server.HtmlEncode(ex.Message) + "<br>";
            importstatus.Text += "Error importing. Please try again";
        }
        finally
        {
            // Both copies are removed whatever the outcome, so the procedure must be done with the
            // file by the time its call above returns.
            if (File.Exists(UploadPath))
            {
                File.Delete(UploadPath);
            }
            if (File.Exists(UploadPath1))
            {
                File.Delete(UploadPath1);
            }
        }
    }
    #endregion

    /// <summary>
    /// Reads five tables by position: products missing from the contract master, unidentified
    /// client codes, per-settlement totals, unknown terminal IDs, and the trade date. Each block
    /// writes HTML into its own container and, where needed, registers a script that shows it.
    /// </summary>
    private void ShowSummary(DataSet ds)
    {
        // Missing products add a notice and reveal the Yes/No row; answering Yes runs
        // btnYes_Click, which creates the contracts from the trades.
        if (ds.Tables[0].Rows.Count > 0)
        {
            importstatus.Text += "Some ProductIds Are Missing.<br>";
            importstatus.Text += "Please import the Latest BSE-FO ContractMaster File <br>";
            importstatus.Text += "before running trade-processing routine<br>";
            lblYesNo.Text = "Add the missing contracts from the trades now?";
            trYesNo.Style["display"] = "";
        }

        #region UnIdentified Customers
        if (ds.Tables[1].Rows.Count > 0)
        {
            string stBuilder = string.Empty;


            // Header and footer cells span as many columns as there are clients; for example, 23
            // clients give colspan 23, although a data row holds at most 10 cells.
            int BeginColumnCount = ds.Tables[1].Rows.Count;

            stBuilder = "<table width=\"100%\" border=" + Convert.ToChar(34) +
            1 + Convert.ToChar(34) + " cellpadding=" + 0 +
            " cellspacing=" + 0 + " class=" + Convert.ToChar(34) +
            "gridcellleft" + Convert.ToChar(34) + ">";

            stBuilder += "<tr style=\"background-color: #DBEEF3;\">";
            stBuilder = stBuilder + "<td align=\"center\" colspan='" + BeginColumnCount + "' style=\"width:400px; \"style=\"Color:blue;\">Following Clients were not Identified.</td>";
            stBuilder += "</tr>";

            stBuilder += "<tr style=\"background-color: lavender ;text-align:left\">";
            // k counts cells in the current row, and at 10 the row is closed and a new one opened,
            // so 23 client codes lay out as rows of 10, 10 and 3.
            for (int i = 0, k = 0; i < ds.Tables[1].Rows.Count; i++)
            {
                if (k >= 10)
                {
                    stBuilder += "</tr>";
                    stBuilder += "<tr style=\"background-color: lavender ;text-align:left\">";
                    k = 0;
                }
                stBuilder = stBuilder + "<td>" + Server.HtmlEncode(ds.Tables[1].Rows[i]["EXCHANGETRADES_CUSTOMERUCC"].ToString()) + "</td>";
                k++;
            }
            stBuilder += "</tr>";

            stBuilder += "<tr style=\"background-color: white;\">";
            stBuilder = stBuilder + "<td align=\"center\" colspan=" + BeginColumnCount + " style=\"Color:blue;\">Please open these clients and re-import the trade file again..</td>";
            stBuilder += "</tr>";
            stBuilder += "</table>";

            divCust.InnerHtml = stBuilder;


            Page.ClientScript.RegisterStartupScript(this.GetType(), "showTr_Cust", "<script>showtr_Cust();</script>");

        }
        #endregion
        #region Import summary
        // The summary table is always built, even when the settlement table is empty, which leaves
        // just the header rows and the link that calls OnLinkButtonClick on the client.
        string stBuilder1 = string.Empty;


        int Columncount = ds.Tables[2].Rows.Count;

        stBuilder1 = "<table width=\"100%\" border=" + Convert.ToChar(34) +
        1 + Convert.ToChar(34) + " cellpadding=" + 0 +
        " cellspacing=" + 0 + " class=" + Convert.ToChar(34) +
        "gridcellleft" + Convert.ToChar(34) + ">";
        stBuilder1 += "<tr style=\"background-color: white;\">";
        stBuilder1 = stBuilder1 + "<td align=\"right\" colspan=2 style=\"width:400px; \"style=\"Color:blue;\">Import Summary:.</td>";
        stBuilder1 = stBuilder1 + "<td colspan=4><a href=javascript:void(0); style=\"Color:red;\" onClick=javascript:OnLinkButtonClick()>Click Here To Go To Import Details</a></td>";
        stBuilder1 += "</tr>";
        stBuilder1 += "<tr style=\"background-color: #DBEEF3;\">";
        stBuilder1 = stBuilder1 + "<td align=\"center\"  style=\"width:400px; \"style=\"Color:blue;\">Sett.No.</td>";
        stBuilder1 = stBuilder1 + "<td align=\"center\"  style=\"width:400px; \"style=\"Color:blue;\">Sett.Type</td>";
        stBuilder1 = stBuilder1 + "<td align=\"center\"  style=\"width:400px; \"style=\"Color:blue;\">Records</td>";
        stBuilder1 = stBuilder1 + "<td align=\"center\"  style=\"width:400px; \"style=\"Color:blue;\">Buy Obligation</td>";
        stBuilder1 = stBuilder1 + "<td align=\"center\"  style=\"width:400px; \"style=\"Color:blue;\">Sell Obligation</td>";
        stBuilder1 = stBuilder1 + "<td align=\"center\"  style=\"width:400px; \"style=\"Color:blue;\">Net Obligation</td>";
        stBuilder1 += "</tr>";
        for (int i = 0; i < ds.Tables[2].Rows.Count; i++)
        {
            stBuilder1 += "<tr style=\"background-color: lavender ;text-align:left\">";

            stBuilder1 = stBuilder1 + "<td align=\"left\">" + ds.Tables[2].Rows[i]["Sett.No"] + "</td>";
            stBuilder1 = stBuilder1 + "<td align=\"left\">" + ds.Tables[2].Rows[i]["Sett.Type"] + "</td>";
            stBuilder1 = stBuilder1 + "<td align=\"right\">" + ds.Tables[2].Rows[i]["Records"] + "</td>";
            // Buy, sell and net values must convert to decimal; a DBNull or non-numeric value
            // throws and is caught in BtnSave_Click.
            stBuilder1 = stBuilder1 + "<td align=\"right\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(ds.Tables[2].Rows[i]["Buy Obligation"])) + "</td>";
            stBuilder1 = stBuilder1 + "<td align=\"right\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(ds.Tables[2].Rows[i]["Sell Obligation"])) + "</td>";
            stBuilder1 = stBuilder1 + "<td align=\"right\" nowrap>" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(ds.Tables[2].Rows[i]["Net Obligation"])) + "</td>";
            stBuilder1 += "</tr>";
        }
        stBuilder1 += "</table>";

        divStatus.InnerHtml = stBuilder1;
        #endregion
        #region UnIdentified TerminalIDs
        if (ds.Tables[3].Rows.Count > 0)
        {
            string stBuilder = string.Empty;
            string TerminalIDList = string.Empty;

            // Builds a quoted list such as 'T1','T2', and then drops the trailing comma; the
            // hidden field carries the result to btnTerminalYes_Click, which re-quotes it through
            // QuoteSqlList.
            foreach (DataRow dr in ds.Tables[3].Rows)
            {
                TerminalIDList += "'" + dr["TerminalID"].ToString() + "',";
            }
            TerminalIDList = TerminalIDList.Substring(0, TerminalIDList.Length - 1);
            hdnTerminalID.Value = TerminalIDList;

            int BeginColumnCount = ds.Tables[3].Rows.Count;
            #region
            stBuilder = "<table width=\"100%\" border=" + Convert.ToChar(34) +
            1 + Convert.ToChar(34) + " cellpadding=" + 0 +
            " cellspacing=" + 0 + " class=" + Convert.ToChar(34) +
            "gridcellleft" + Convert.ToChar(34) + ">";

            stBuilder += "<tr style=\"background-color: #DBEEF3;\">";
            stBuilder = stBuilder + "<td align=\"center\" colspan='" + BeginColumnCount + "' style=\"width:400px; \"style=\"Color:blue;\">Following Terminal IDs Are Not Present In Table.</td>";
            stBuilder += "</tr>";
            #endregion
            stBuilder += "<tr style=\"background-color: lavender ;text-align:left\">";
            for (int i = 0, k = 0; i < ds.Tables[3].Rows.Count; i++)
            {
                if (k >= 10)
                {
                    stBuilder += "</tr>";
                    stBuilder += "<tr style=\"background-color: lavender ;text-align:left\">";
                    k = 0;
                }
                stBuilder = stBuilder + "<td>" + Server.HtmlEncode(ds.Tables[3].Rows[i]["TERMINALID"].ToString()) + "</td>";
                k++;
            }
            stBuilder += "</tr>";
            stBuilder += "<tr style=\"background-color: white;\">";
            stBuilder = stBuilder + "<td align=\"center\" colspan=" + BeginColumnCount + " style=\"Color:blue;\">Want To Remove Above Terminal IDs AND Re-import the The File ?</td>";
            stBuilder += "</tr>";
            stBuilder += "</table>";

            divterminalID.InnerHtml = stBuilder;


            Page.ClientScript.RegisterStartupScript(this.GetType(), "heightO", "<script>show();</script>");

        }
        #endregion

        // Only the first row is read, and the date is stored as yyyy-MM-dd; every later handler
        // filters trans_ExchangeTrades by it.
        if (ds.Tables[4].Rows.Count > 0)
        {
            hdnDate.Value = Convert.ToDateTime(ds.Tables[4].Rows[0]["TradeDate"]).ToString("yyyy-MM-dd");
        }
    }


    #region Functions
    /// <summary>
    /// Checks that a file name was given
    /// </summary>
    /// <param name="FICSV"></param>
    /// <returns></returns>
    
    private bool IsValidFile(FileInfo FICSV)
    {
        // Only an empty full name is rejected: it sets the No File Selected! status and returns
        // false.
        if (FICSV.FullName.Length <= 0)
        {
            importstatus.Text = "No File Selected!";
            return false;
        }
        return true;
    }

    /// <summary>
    /// Rebuilds a comma separated list of quoted values with each value escaped for SQL
    /// </summary>
    private static string QuoteSqlList(string list)
    {
        // Null or empty input comes back unchanged, so the caller's IN() clause then receives
        // nothing between its parentheses.
        if (string.IsNullOrEmpty(list))
        {
            return list;
        }
        string[] items = list.Split(',');
        for (int i = 0; i < items.Length; i++)
        {
            // Each item is trimmed, stripped of surrounding single quotes, has inner quotes
            // doubled and is wrapped again, so 'T1','O'B' becomes 'T1','O''B'.
            items[i] = "'" + items[i].Trim().Trim('\'').Replace("'", "''") + "'";
        }
        return string.Join(",", items);
    }

    #endregion
    #region Variables
    /// <summary>
    /// Clear previous input name, type and value entries before preparing
    /// the parameters of a stored procedure call
    /// </summary>
    public void ClearArray()
    {
        Array.Clear(InputName, 0, InputName.Length - 1);
        Array.Clear(InputType, 0, InputType.Length - 1);
        Array.Clear(InputValue, 0, InputValue.Length - 1);
    }
    #endregion
    #region SQLCSV Function
    /// <summary>
    /// Creates contracts for the hdnDate day's trades that have no product ID. It selects those
    /// trade rows through SP_SelectTradeProductBSE and calls BulkImportPID once per row, skipping
    /// rows whose security symbol is DBNull.
    /// </summary>
    public void ImportBSEScrip()
    {
        Path.GetFullPath(System.Configuration.ConfigurationManager.AppSettings["SaveCSVsql"].ToString() + "BSEFOscrip.csv");
        String FileName = Path.GetFullPath(System.Configuration.ConfigurationManager.AppSettings["SaveCSVsql"].ToString() + "BSEFOscrip.csv");
        scriptxt = new FileInfo(FileName);

        ClearArray();
        InputName[0] = "Module";
        InputName[1] = "Segment";
        InputName[2] = "tradedate";
        InputType[0] = "V";
        InputType[1] = "V";
        InputType[2] = "V";
        InputValue[0] = "SelectBSEFONullPId";
        InputValue[1] = HttpContext.Current.Session["usersegid"].ToString().Trim();
        InputValue[2] = hdnDate.Value;
        // Each returned row supplies the security code, symbol, type, expiry, series and strike
        // price passed on to BulkImportPID.
        dt1 = SQLProcedures.SelectProcedureArr
         ("SP_SelectTradeProductBSE", InputName, InputType, InputValue);
        StringBuilder txtOUT = new StringBuilder();

        foreach (DataRow myRow in dt1.Rows)
        {
            if (myRow["ExchangeTrades_SecuritySymbol"] != DBNull.Value)
            {
                BulkImportPID(myRow["exchangetrades_securityCode"].ToString(), myRow["ExchangeTrades_SecuritySymbol"].ToString(), myRow["ExchangeTrades_SecurityType"].ToString(), myRow["ExchangeTrades_SecurityExpiry"].ToString(), myRow["ExchangeTrades_SecuritySeries"].ToString(), myRow["ExchangeTrades_SecurityStrikePrice"].ToString());
            }
        }
        Path.GetFullPath(System.Configuration.ConfigurationManager.AppSettings["SaveCSVsql"].ToString() + "BSEFOscrip.csv");
    }
    /// <summary>
    /// Runs Import_BSEFOSCRIPT for one contract. ClearArray comes first because ImportBSEScrip has
    /// just filled the same shared arrays. Errors are caught per contract and appended to
    /// importstatus, so the loop carries on and btnYes_Click finds non-empty status.
    /// </summary>
    public void BulkImportPID(string strtickercode, string strSymbol, string strType, string strExpiry, string strSeries, string strStrikePrice)
    {
        ClearArray();
        // FilePath is the fixed BSEFOscrip.csv name under SaveCSVsql, not the uploaded trade file.
        path = Path.GetFullPath(System.Configuration.ConfigurationManager.AppSettings["SaveCSVsql"].ToString() + "BSEFOscrip.csv");
        try
        {
            #region SP prameters
            InputName[0] = "ModifyUser";
            InputName[1] = "ExcSegmt";
            InputName[2] = "FilePath";
            InputName[3] = "TickerCode";
            InputName[4] = "CompanyID";
            InputName[5] = "TradeDate";
            InputName[6] = "Symbol";
            InputName[7] = "SecurityType";
            InputName[8] = "Expiry";
            InputName[9] = "Series";
            InputName[10] = "StrikePrice";
            InputName[11] = "FileType";


            InputType[0] = "V";
            InputType[1] = "V";
            InputType[2] = "V";
            InputType[3] = "V";
            InputType[4] = "V";
            InputType[5] = "V";
            InputType[6] = "V";
            InputType[7] = "V";
            InputType[8] = "V";
            InputType[9] = "V";
            InputType[10] = "V";
            InputType[11] = "V";

            InputValue[0] = Session["userid"].ToString();
            InputValue[1] = HttpContext.Current.Session["usersegid"].ToString();
            InputValue[2] = path.ToString().Trim();
            // An empty ticker code is sent as null rather than as an empty string.
            if (strtickercode.ToString() == "")
            {
                InputValue[3] = null;
            }
            else
            {
                InputValue[3] = strtickercode.ToString().Trim();
            }
            InputValue[4] = HttpContext.Current.Session["LastCompany"].ToString().Trim();
            InputValue[5] = hdnDate.Value;
            InputValue[6] = strSymbol.ToString().Trim();
            InputValue[7] = strType.ToString().Trim();
            InputValue[8] = Convert.ToDateTime(strExpiry).ToString("yyy-MM-dd");
            InputValue[9] = strSeries.ToString().Trim();
            InputValue[10] = strStrikePrice.ToString().Trim();
            // FileType is whatever the dropdown holds when Yes is clicked, not necessarily the
            // value used for the import.
            InputValue[11] = ddlFileList.SelectedValue;             
            #endregion
            SQLProcedures.SelectProcedureArr
              ("Import_BSEFOSCRIPT", InputName, InputType, InputValue);

        }
        catch (Exception ex)
        {
            importstatus.Text += Server.HtmlEncode(ex.Message) + "<br>";
        }
    }

    
    #endregion
    protected void btnYes_Click(object sender, EventArgs e)
    {
        ImportBSEScrip();
        // An empty status after the run yields the success text; any text already in importstatus
        // gets the error line appended instead.
        importstatus.Text += importstatus.Text == "" ? "Data Updated Successfully" : "Error importing. Please try again";
        lblYesNo.Text = "";
        trYesNo.Style["display"] = "none";
    }
    /// <summary>
    /// Declining clears the status and hides the question row without touching any data.
    /// </summary>
    protected void btnNo_Click(object sender, EventArgs e)
    {
        importstatus.Text = "";
        lblYesNo.Text = "";
        trYesNo.Style["display"] = "none";
    }
    /// <summary>
    /// Deletes the hdnDate day's trades for the session company and segment whose customer is still
    /// unidentified, then shows an alert.
    /// </summary>
    protected void btnRemove_Click(object sender, EventArgs e)
    {
        oDBEngine.DeleteValue("trans_ExchangeTrades","ExchangeTrades_Tradedate='" + Convert.ToDateTime(hdnDate.Value).ToString("yyyy-MM-dd")+ "' AND ExchangeTrades_CompanyID='"+HttpContext.Current.Session["LastCompany"].ToString().Trim()+"' AND ExchangeTrades_Segment='"+HttpContext.Current.Session["usersegid"].ToString().Trim()+"'AND ExchangeTrades_CustomerID is null");
        Page.ClientScript.RegisterStartupScript
               (this.GetType(), "PageScript", "<script language='javascript'>alert('Removed Successfully!');</script>");
    }
    protected void btnTerminalYes_Click(object sender, EventArgs e)
    {
        // Deletes the hdnDate day's trades for the session company and segment whose terminal ID
        // is in the list that ShowSummary left in hdnTerminalID.
        oDBEngine.DeleteValue("trans_ExchangeTrades","ExchangeTrades_Tradedate='" + Convert.ToDateTime(hdnDate.Value).ToString("yyyy-MM-dd") + "' AND ExchangeTrades_CompanyID='" + HttpContext.Current.Session["LastCompany"].ToString().Trim() + "' AND ExchangeTrades_Segment='" + HttpContext.Current.Session["usersegid"].ToString().Trim() + "'AND ExchangeTrades_TerminalID IN("+QuoteSqlList(hdnTerminalID.Value)+")");
    }
    protected void btnTerminalNo_Click(object sender, EventArgs e)
    {

    }
    /// <summary>
    /// Assigns one client to every unidentified trade of the day, first the customer ID and then,
    /// for trades without a branch, that client's branch.
    /// </summary>
    protected void btnCust_Click(object sender, EventArgs e)
    {
        // The visible client box only gates the update; the ID itself comes from txtClient_hidden,
        // with single quotes doubled.
        if (txtClient.Text != "")
        {
            string clientID = txtClient_hidden.Text.Replace("'", "''");
            oDBEngine.SetFieldValue("trans_ExchangeTrades", "ExchangeTrades_CustomerID='"+clientID+"'", "ExchangeTrades_Tradedate='" + Convert.ToDateTime(hdnDate.Value).ToString("yyyy-MM-dd") + "' AND ExchangeTrades_CompanyID='" + HttpContext.Current.Session["LastCompany"].ToString().Trim() + "' AND ExchangeTrades_Segment='" + HttpContext.Current.Session["usersegid"].ToString().Trim() + "' and ExchangeTrades_CustomerID is null");
            // The SET argument carries FROM Tbl_master_Contact, so Cnt_BranchID and the
            // Cnt_InternalID condition refer to the chosen client's contact row.
            oDBEngine.SetFieldValue("trans_ExchangeTrades", "ExchangeTrades_BranchID=Cnt_BranchID from Tbl_master_Contact", "ExchangeTrades_Tradedate='" + Convert.ToDateTime(hdnDate.Value).ToString("yyyy-MM-dd") + "' AND ExchangeTrades_CompanyID='" + HttpContext.Current.Session["LastCompany"].ToString().Trim() + "' AND ExchangeTrades_Segment='" + HttpContext.Current.Session["usersegid"].ToString().Trim() + "' and ExchangeTrades_BranchID is null and Cnt_InternalID='" + clientID + "'");

            Page.ClientScript.RegisterStartupScript
                (this.GetType(), "PageScript", "<script language='javascript'>alert('Updated Successfully!');</script>");
        }
    }
}
