/*
 * Stages rows of an NSDL delivery slip in an XML file under ../Documents, named by the slip number
 * followed by "nsdl". On the first request, Page_Load reads session values (transaction type,
 * beneficiary account, slip number), looks up a source clearing id, and fills the exchange and
 * market drop-downs through bind_exchange, bind_market and bind_marketto. btnsave_Click appends
 * one row of form and session values to the XML file, creating the file with its 26 columns if
 * needed, then validquantity recomputes running balances for the new row's ISIN and settlement.
 * Button1_Click fetches a free holding through a stored procedure. Most text boxes also get
 * client-side lookup hooks.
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
using EO.Web;
using System.Data.OleDb;


public partial class management_display_signature_nsdl : System.Web.UI.Page
{
	int quantity = 1;

   /// <summary>
   /// Built from the DBConnectionDefault app setting. Every lookup here uses it, except
   /// Button1_Click, which opens its own SqlConnection on the same setting.
   /// </summary>
   DBEngine oDBEngine = new DBEngine(ConfigurationSettings.AppSettings["DBConnectionDefault"]);
   Converter Oconverter = new Converter();
   /// <summary>
   /// Filled by Button1_Click from the stored procedure. Because the page object is recreated on
   /// each request, it holds only that request's result.
   /// </summary>
   DataTable DT = new DataTable();
   /// <summary>
   /// validquantity reads the slip file into this set, writes balances into its first table and
   /// saves it back.
   /// </summary>
   DataSet datatemp = new DataSet(); 
   /// <summary>
   /// tran is the session transaction type as a string and is reread on every request.
   /// ServerVaraible1 holds the first three characters of usersegid. dpId is set only on the first
   /// load.
   /// </summary>
   public string ServerVaraible1, tran, dpId;	
   /// <summary>
   /// Associated clearing id found on the first load. It stays empty if the lookup throws, and an
   /// empty value disables the source market controls.
   /// </summary>
   public string sourceex = "";
	#region page Load
	protected void Page_Load(object sender, EventArgs e)
	{
        // Convert.ToString turns a missing session value into an empty string, so tran then
        // matches none of the type checks below.
        tran = Convert.ToString(Session["transactiontype"]);

        // Without a user id in session, only the SignOff script is registered and the rest of the
        // load is skipped.
        if (HttpContext.Current.Session["userid"] == null)
        {
            Page.ClientScript.RegisterStartupScript(GetType(), "SighOff", "<script>SignOff();</script>");
            return;
        }


        Page.ClientScript.RegisterStartupScript(GetType(), "heightL", "<script>height();</script>");
        ServerVaraible1 = Session["usersegid"].ToString().Substring(0, 3);
        // Each hook passes the text box, a lookup key and the key event to a client-side function.
        txtisin.Attributes.Add("onkeyup", "CallAjaxisin(this,'Searchslip',event)");
        TextBox3.Attributes.Add("onkeyup", "CallAjax(this,'Searchsettlementfrom',event)");
        TextBox4.Attributes.Add("onkeyup", "CallAjaxto(this,'Searchsettlementto',event)");
        txtdpid.Attributes.Add("onkeyup", "CallAjaxdpid(this,'Searchdpid',event)");
        txtdpid3.Text = Session["usersegid"].ToString().Substring(0, 3);
        txtclient.Attributes.Add("onkeyup", "CallAjaxclient(this,'Searchclientid',event)");
        
        // The txtcmb lookup depends on the type. Types 1 and 8 search CM BP ids, type 4 uses the
        // client search with its own key, and any other type gets no hook.
        if (tran == "1" || tran == "8")
        {
            txtcmb.Attributes.Add("onkeyup", "CallAjaxcmbpid(this,'Searchcmbpid',event)");
        }
        else if (tran == "4")
        {
            txtcmb.Attributes.Add("onkeyup", "CallAjaxclient(this,'Searchcmbpidcdsl',event)");
        }
        // The lookups and bindings below run only on the first request, not on postbacks.
        if (!IsPostBack)
        {
            dpId = HttpContext.Current.Session["usersegid"].ToString();
            // Takes the first column of the first row: the BP id linked to the session's
            // beneficiary account.
            string bpid = oDBEngine.GetDataTable("master_nsdlclients", "nsdlclients_correspondingbpid", "nsdlclients_benaccountid='" + Session["BenAccountNumber"].ToString() + "'").Rows[0][0].ToString();
            Page.ClientScript.RegisterStartupScript(GetType(), "SighOff1", "<script>PageLoad();</script>");

            string transactionName = string.Empty;
            // Maps the type code to the label shown in lbltype. For example, "4" shows
            // Inter-Depository, and an unknown code leaves the label empty.
            if (tran == "1") { transactionName = "Market"; }
            else if (tran == "2") { transactionName = "Off-Market"; }
            else if (tran == "3") { transactionName = "Early-Payin"; }
            else if (tran == "4") { transactionName = "Inter-Depository"; }
            else if (tran == "5") { transactionName = "Inter-Settlement"; }
            else if (tran == "6") { transactionName = "On-Market"; }
            else if (tran == "7") { transactionName = "Delivery-Out"; }
            else if (tran == "8") { transactionName = "CM pool to pool"; }

            // Shows the query-string id up to its first '[', HTML-encoded. For example, "Name
            // [12]" shows "Name ".
            lblname.Text = Server.HtmlEncode(Request.QueryString["id"].ToString().Split('[')[0]);
            lblid.Text = Session["BenAccountNumber"].ToString();
            // The session slip number has the form "slip~branch". The part before '~' names the
            // staging file. The part after it is saved as branchid.
            lblslip.Text = Session["slipno"].ToString().Split('~')[0];
            lbltype.Text = transactionName;

            try
            {
                // If the client has a linked BP id, that BP's associated CC id is used. Otherwise
                // the account number itself is tried as the BP id. Column 1 is the associated CC
                // id. Any exception, including no matching row, leaves sourceex empty.
                if (bpid != "")
                {
                     sourceex = oDBEngine.GetDataTable("master_nsdlbplist", "nsdlbplist_bpname as CdslExchange_Name,nsdlbplist_associatedccid as CdslExchange_ExchangeID", " NsdlBPList_BPRole=1 and nsdlbplist_bpid='" + bpid + "'").Rows[0][1].ToString();
                     
                }
                else
                {
                     sourceex = oDBEngine.GetDataTable("master_nsdlbplist", "nsdlbplist_bpname as CdslExchange_Name,nsdlbplist_associatedccid as CdslExchange_ExchangeID", " NsdlBPList_BPRole=1 and nsdlbplist_bpid='" + Session["BenAccountNumber"].ToString() + "'").Rows[0][1].ToString();

                   
                }
            }
            catch { }
            if (sourceex == "") 
            {
                ddlmkt.Enabled = false;
                ddlmkt.BackColor = System.Drawing.Color.LightGray;
                TextBox3.BackColor = System.Drawing.Color.LightGray;
                TextBox3.Enabled = false;
            }
            // Only types 5 and 7 copy sourceex into hiddenex, which bind_exchange then uses as its
            // filter.
            if (Session["transactiontype"].ToString() == "5" || Session["transactiontype"].ToString() == "7")
            {
                hiddenex.Value = sourceex;
            }
            // bind_exchange also fills the target market list through bind_marketto. bind_market
            // fills the source market list from sourceex, and showholding sets the ISIN count.
            bind_exchange();
            bind_market(sourceex);
            showholding(lblid.Text.Trim());
        }
	}
	#endregion
	#region Exchange
	/// <summary>
	/// Chooses the exchange list by transaction type. Type 4 reads CDSL exchanges filtered by
	/// hiddenex. Types 5, 7, 1 and 8 read role-1 NSDL BPs filtered by hiddenex, aliased to the
	/// CdslExchange column names so one text/value field pair serves every branch. Any other type
	/// lists all CDSL exchanges.
	/// </summary>
	public void bind_exchange()
	{
            if (Session["transactiontype"].ToString() == "4")
            {
                // Doubling single quotes keeps the hidden value inside the quoted SQL literal.
                ddlexchange.DataSource = oDBEngine.GetDataTable("master_cdslexchange", "CdslExchange_ExchangeID,CdslExchange_Name, CdslExchange_ClearingHouseID", "cdslexchange_exchangeid='" + hiddenex.Value.Replace("'", "''") + "'");
            }
        
            else if (Session["transactiontype"].ToString() == "5" || Session["transactiontype"].ToString() == "7")
            {
                ddlexchange.DataSource = oDBEngine.GetDataTable("master_nsdlbplist", "nsdlbplist_bpname as CdslExchange_Name,nsdlbplist_bpid as CdslExchange_ExchangeID", " NsdlBPList_BPRole=1 and nsdlbplist_bpid='" + hiddenex.Value.Trim().Replace("'", "''") + "'");
            }
            else if (Session["transactiontype"].ToString() == "1" || Session["transactiontype"].ToString() == "8")
            {
                // For types 1 and 8, a failed query is swallowed and no data source is set on this
                // request, so the list binds with only the placeholder.
                try
                {
                    ddlexchange.DataSource = oDBEngine.GetDataTable("master_nsdlbplist", "nsdlbplist_bpname as CdslExchange_Name,nsdlbplist_bpid as CdslExchange_ExchangeID", " NsdlBPList_BPRole=1 and nsdlbplist_bpid='" + hiddenex.Value.Trim().Replace("'", "''") + "'");                    
                }
                catch
                {
                }      
            }
            else
            {
                ddlexchange.DataSource = oDBEngine.GetDataTable("master_cdslexchange", "CdslExchange_ExchangeID,CdslExchange_Name, CdslExchange_ClearingHouseID", null);
            }

            ddlexchange.DataTextField = "CdslExchange_Name";
            ddlexchange.DataValueField = "CdslExchange_ExchangeID";
            ddlexchange.DataBind();
            // The placeholder goes in after binding. The selection then falls on it, so
            // bind_marketto runs with the value "Select".
            ddlexchange.Items.Insert(0, "Select");
            bind_marketto(ddlexchange.SelectedItem.Value.ToString());
	}
	#endregion
	#region Market

	/// <summary>
	/// Fills the source market list. If the slip file exists, the entries come from rows already
	/// saved (mkt as text, mkttype as value) with no placeholder, and settlement-from comes from
	/// the first saved row. Otherwise it lists market types for CC id s, with a placeholder.
	/// </summary>
	public void bind_market(string s)
	{
        DataTable dt = new DataTable();
        try
        {

            // For example, slip 12345 is staged in ../Documents/12345nsdl.
            if (System.IO.File.Exists(Server.MapPath("../Documents/" + lblslip.Text + "nsdl")))
            {
                DataSet d = new DataSet();
                d.ReadXml(Server.MapPath("../Documents/" + lblslip.Text + "nsdl"));
                // Binding a DataSet binds its first table, so each saved row adds an entry, and
                // repeated markets repeat.
                ddlmkt.DataSource = d;
                ddlmkt.DataTextField = "mkt";
                ddlmkt.DataValueField = "mkttype";
                ddlmkt.DataBind();

                TextBox3.Text = d.Tables[0].Rows[0]["settlefrom"].ToString();

            }
            else
            {
                
                    dt = oDBEngine.GetDataTable("Master_NsdlMarketTypes", "NsdlMarketType_dpmcode as CdslMarketTypes_TypeID, NsdlMarketType_Description as CdslMarketTypes_Description ", "NsdlMarketType_CCID='" + s.Replace("'", "''") + "'");
                
                ddlmkt.DataSource = dt;
                ddlmkt.DataTextField = "CdslMarketTypes_Description";
                ddlmkt.DataValueField = "CdslMarketTypes_TypeID";
                ddlmkt.DataBind();
                ddlmkt.Items.Insert(0, "Select");

            }
        }
        catch
        {
            // On any failure the list is reduced to the placeholder and settlement-from is
            // cleared.
            ddlmkt.Items.Clear();
            ddlmkt.DataBind();
            ddlmkt.Items.Insert(0, "Select");
            TextBox3.Text = "";

        }
		
	}

	#endregion
	#region Exchange to
	/// <summary>
	/// Fills the target market list for id s. For types other than 4, it lists NSDL market types by
	/// CC id, and a failed query leaves dt empty, giving only the placeholder. For type 4, it lists
	/// CDSL market types by exchange id, each description followed by its trimmed type in square
	/// brackets.
	/// </summary>
	public void bind_marketto(string s)
	{
        DataTable dt = new DataTable();
        try
        {
            if (Session["transactiontype"].ToString() != "4")
            {
                try
                {
                    dt = oDBEngine.GetDataTable("Master_NsdlMarketTypes", "NsdlMarketType_dpmcode as CdslMarketTypes_TypeID, NsdlMarketType_Description as CdslMarketTypes_Description ", "NsdlMarketType_CCID='" + s.Replace("'", "''") + "'");
                }
                catch
                {

                }
            }
            else
            {
                dt = oDBEngine.GetDataTable("Master_CdslMarketTypes", " CdslMarketTypes_TypeID, (CdslMarketTypes_Description+'['+rtrim(ltrim(CdslMarketTypes_Type))+']') as CdslMarketTypes_Description", "CdslMarketTypes_ExchangeID='" + s.Replace("'", "''") + "'");
            }
            ddlmktto.DataSource = dt;
            ddlmktto.DataTextField = "CdslMarketTypes_Description";
            ddlmktto.DataValueField = "CdslMarketTypes_TypeID";
            ddlmktto.DataBind();
            ddlmktto.Items.Insert(0, "Select");

        }
        catch
        {
            // On an outer failure the list is reset to the placeholder and settlement-to is
            // cleared.
            ddlmktto.Items.Clear();
            ddlmktto.DataBind();
            ddlmktto.Items.Insert(0, "Select");
            TextBox4.Text = "";

        }

		
	}
	#endregion
	#region exchangename

    /// <summary>
    /// Rebinds the target markets for the newly chosen exchange and reruns the client PageLoad
    /// script after the partial postback.
    /// </summary>
    protected void ddlexchange_SelectedIndexChanged(object sender, EventArgs e)
    {
        
        bind_marketto(ddlexchange.SelectedItem.Value.ToString());

        ScriptManager.RegisterStartupScript(this, GetType(), "LastCall", "PageLoad();", true);
    }
	#endregion
	#region Save
	/// <summary>
	/// Builds one slip row from the form and session, appends it to the staging file, updates
	/// balances, then clears the inputs.
	/// </summary>
	protected void btnsave_Click(object sender, EventArgs e)
    {
		string isin = txtisin.Text;
		string ISIN=isin.Split('[')[0];
		string holding=txtholding.Text;
        string qty = txtqty.Text;
        string dpid = "", clt="", combpid="";
        if(txtdpid.Text!="")
        {
            if (tran != "4")
            {
                // For types other than 4, the DP id is the text before '['. For type 4, the
                // literal "120" is put before the first five characters typed.
                dpid = txtdpid.Text.Split('[')[0];
                dpid = dpid.Trim();
            }
            else
            {
                dpid = "120" + txtdpid.Text.Substring(0, 5);
            }
        }
        clt = "";
		if(txtclient.Text!="")
		{
            // For example, "10012345 [Name]" gives client "10012345". Text without '[' is used as
            // is.
            if (txtclient.Text.Contains("["))
            {
                clt = txtclient.Text.Split('[')[0];
                clt = clt.Trim();
            }
            else
            {
                clt = txtclient.Text;
            }
		}

        // Placeholders become empty strings. The source market uses its text rather than its
        // value. Setting the placeholder's value to empty makes mkttype save as empty too.
        string exchange = ddlexchange.SelectedItem.Value.ToString();
        if (exchange == "Select") { exchange = ""; }
        string mkt = ddlmkt.SelectedItem.Text.ToString();
        if (mkt == "Select") { mkt = ""; ddlmkt.SelectedItem.Value = ""; }
        string mktto = ddlmktto.SelectedItem.Value.ToString();
        if (mktto == "Select") { mktto = ""; }

        DataSet	d=new DataSet();
		System.Data.DataTable dt= d.Tables.Add();
        // A market is kept only with its settlement number, so an empty settlement blanks the
        // matching market.
        if (TextBox4.Text == "")
        {
            mktto = "";
        }
        if (TextBox3.Text == "")
        {
            mkt = "";
        }
        string combpid1 = "";
        try
        {
            // Type 4 takes the first 16 characters of txtcmb: characters 1-8 replace dpid and 9-16
            // replace clt, and CMBPID is saved empty. For example, "1234567890123456" gives
            // counterclientid "1234567890123456". Other types keep the first 8 characters. Shorter
            // text throws, and the catch saves the whole text as CMBPID.
            if (tran == "4")
            {
                combpid1 = txtcmb.Text.Substring(0, 16);
                dpid = combpid1.Substring(0, 8);
                clt = combpid1.Substring(8, 8);
                combpid1 = "";
            }
            else
            {
                combpid1 = txtcmb.Text.Substring(0, 8);
            }
        }
        catch
        {
            
           combpid1= txtcmb.Text;
        }

        // For type 7, the session type is overwritten with 10 or 11 by the radio choice. The saved
        // row and later requests see the new value, but tran keeps "7" for this request.
        if(tran=="7")
        {
            if (RadioButtonList1.SelectedValue == "906")
            {
                Session["transactiontype"] = 10;
            }
            else
            {
                Session["transactiontype"] = 11;
            }
        }
        string hiddendpid = "";
        // otherdpid is filled only for types 1 and 8.
        if (tran == "1" || tran == "8")
        {
            hiddendpid = Hiddendpidm.Value;
        }
		
		// Values are added by position, so their order must match the column order fixed when the
		// file was first created below. Renaming the table keeps every row written as a
		// Transaction element.
		if(System.IO.File.Exists(Server.MapPath("../Documents/" + lblslip.Text + "nsdl")))
		{
			DataSet ds=new DataSet();
            ds.ReadXml(Server.MapPath("../Documents/" + lblslip.Text + "nsdl"));
			DataRowCollection rows=ds.Tables[0].Rows;
            rows.Add(ISIN, holding, qty, HttpContext.Current.Session["usersegid"].ToString(), Session["BenAccountNumber"].ToString(), exchange, mktto, TextBox4.Text, Session["transactiontype"].ToString(), Session["executiondate"].ToString(), Session["transactiondate"].ToString(), Session["LastFinYear"].ToString(), Session["EntryProfileType"].ToString(), Session["userid"].ToString(), dpid + clt, HttpContext.Current.Session["LastCompany"].ToString(), Session["slipno"].ToString().Split('~')[0], TextBox3.Text, combpid1, TextBox1.Text, Session["slipno"].ToString().Split('~')[1].Trim(), "1", "0", mkt, ddlmkt.SelectedItem.Value.ToString().Trim(), hiddendpid);
            ds.Tables[0].TableName = "Transaction";
            ds.WriteXml(Server.MapPath("../Documents/" + lblslip.Text + "nsdl"));
			validquantity("update");
		}
		else
		{						
			// A new file gets 26 string columns. EntryApplication is saved as "1", and balance
			// starts at "0" until validquantity sets it.
			dt.Columns.Add("isin",typeof(string));
			dt.Columns.Add("freehol",typeof(string));
			dt.Columns.Add("quantity",typeof(string));
			dt.Columns.Add("dpid",typeof(string));
			dt.Columns.Add("clientid",typeof(string));
			dt.Columns.Add("exchange",typeof(string));
			dt.Columns.Add("mktto",typeof(string));
			dt.Columns.Add("settleto",typeof(string));
			dt.Columns.Add("transactiontype",typeof(string));
			dt.Columns.Add("executiondate",typeof(string));
			dt.Columns.Add("transactiondate",typeof(string));
			dt.Columns.Add("LastFinYear",typeof(string));
			dt.Columns.Add("EntryProfileType",typeof(string));
			dt.Columns.Add("Entryuser",typeof(string));
			dt.Columns.Add("counterclientid",typeof(string));
			dt.Columns.Add("companyid",typeof(string));
			dt.Columns.Add("slipno",typeof(string));
			dt.Columns.Add("settlefrom",typeof(string));
			dt.Columns.Add("CMBPID",typeof(string));
			dt.Columns.Add("CMID",typeof(string));
			dt.Columns.Add("branchid",typeof(string));
			dt.Columns.Add("EntryApplication",typeof(string));
            dt.Columns.Add("balance", typeof(string));
            dt.Columns.Add("mkt", typeof(string));
            dt.Columns.Add("mkttype", typeof(string));
            dt.Columns.Add("otherdpid", typeof(string));
            DataRowCollection rows = dt.Rows;
           
            
            // Same positional order as the existing-file branch; keep the two calls in step with
            // the column list.
            rows.Add(ISIN, holding, qty, HttpContext.Current.Session["usersegid"].ToString(), Session["BenAccountNumber"].ToString(), exchange, mktto, TextBox4.Text, Session["transactiontype"].ToString(), Session["executiondate"].ToString(), Session["transactiondate"].ToString(), Session["LastFinYear"].ToString(), Session["EntryProfileType"].ToString(), Session["userid"].ToString(), dpid + clt, HttpContext.Current.Session["LastCompany"].ToString(), Session["slipno"].ToString().Split('~')[0], TextBox3.Text, combpid1, TextBox1.Text, Session["slipno"].ToString().Split('~')[1].Trim(), "1", "0", mkt, ddlmkt.SelectedItem.Value.ToString().Trim(), hiddendpid); 
            d.Tables[0].TableName = "Transaction";
            d.WriteXml(Server.MapPath("../Documents/" + lblslip.Text + "nsdl"));
			validquantity("insert");
		}
		// The inputs are cleared after saving, then PageLoad and pageclose run on the client.
		txtisin.Text="";
		txtholding.Text="";
		txtqty.Text="";
		txtdpid.Text="";
		txtcmb.Text="";
		txtclient.Text="";
		TextBox1.Text="";
		TextBox4.Text="";
        ScriptManager.RegisterStartupScript(this, GetType(), "LastCall", "PageLoad();", true);
        ScriptManager.RegisterStartupScript(this, GetType(), "pageclose", "pageclose();", true);
    }

	/// <summary>
	/// Rereads the slip file and treats its last row as the one just added. For each row with the
	/// same ISIN and settlement-from, the first match's balance is freehol minus quantity. A later
	/// match takes the balance of the last earlier matching row and subtracts its own quantity. For
	/// example, rows A(freehol 100, quantity 30) then A(100, 20) get balances 70 and 50.
	/// </summary>
	public int validquantity(string str)
	{
        decimal balan1 = 0;
        int previousRow = 0;
        int previousFound = 0;
        if (System.IO.File.Exists(Server.MapPath("../Documents/" + lblslip.Text + "nsdl")))
        {
            datatemp.ReadXml(Server.MapPath("../Documents/" + lblslip.Text + "nsdl"));

            if (datatemp.Tables[0].Rows.Count > 0)
            {
                for (int j = 0; j < datatemp.Tables[0].Rows.Count; j++)
                {
                    if (datatemp.Tables[0].Rows[j]["isin"].ToString() == datatemp.Tables[0].Rows[datatemp.Tables[0].Rows.Count - 1]["isin"].ToString() && datatemp.Tables[0].Rows[j]["settlefrom"].ToString() == datatemp.Tables[0].Rows[datatemp.Tables[0].Rows.Count - 1]["settlefrom"].ToString())
                    {
                        if(j==0)
                        {
                            balan1 = Convert.ToDecimal(datatemp.Tables[0].Rows[j]["freehol"]) - Convert.ToDecimal(datatemp.Tables[0].Rows[j]["quantity"]);
                            datatemp.Tables[0].Rows[j]["balance"] = balan1.ToString();
                        }
                        else
                        {
                            // previousRow ends as the last earlier row matching both ISIN and
                            // settlement-from. previousFound is not reset between rows.
                            for (int k = 0; k < j; k++)
                            {
                                if (datatemp.Tables[0].Rows[k]["isin"].ToString() == datatemp.Tables[0].Rows[j]["isin"].ToString() && datatemp.Tables[0].Rows[k]["settlefrom"].ToString() == datatemp.Tables[0].Rows[datatemp.Tables[0].Rows.Count - 1]["settlefrom"].ToString() )
                                {
                                    previousRow = k;
                                    previousFound = 1;
                                }
                
                            }
                            if (previousFound == 0)
                            {
                                balan1 = Convert.ToDecimal(datatemp.Tables[0].Rows[j]["freehol"]) - Convert.ToDecimal(datatemp.Tables[0].Rows[j]["quantity"]);
                                datatemp.Tables[0].Rows[j]["balance"] = balan1.ToString();
                            }
                            else
                            {
                                balan1 = Convert.ToDecimal(datatemp.Tables[0].Rows[previousRow]["balance"]);
                                balan1 = balan1 - Convert.ToDecimal(datatemp.Tables[0].Rows[j]["quantity"]);
                                datatemp.Tables[0].Rows[j]["balance"] = (balan1).ToString();
                            }
                        }
                    }
                }

              
                // The alert is registered for inserts and updates alike.
                ScriptManager.RegisterStartupScript((HttpContext.Current.Handler as Page), HttpContext.Current.GetType(), "di", "alert('Inserted successfully');", true);
                // Writes the recomputed balances back to the staging file.
                if (datatemp.Tables[0].Rows.Count > 0 || str == "update")
                {
                    datatemp.WriteXml(Server.MapPath("../Documents/" + lblslip.Text + "nsdl"));
                }
                else
                {
                    System.IO.File.Delete(Server.MapPath("../Documents/" + lblslip.Text + "nsdl"));
                }
            }

        }

		// Returns 1 in every case, and the callers shown ignore the result.
		return 1;
	}
	#endregion
	#region Cancel
	/// <summary>
	/// Nothing is saved; it only runs the client PageLoad and pageclose scripts.
	/// </summary>
	protected void btncancel_Click(object sender, EventArgs e)
    {
        ScriptManager.RegisterStartupScript(this, GetType(), "LastCall", "PageLoad();", true);
        ScriptManager.RegisterStartupScript(this, GetType(), "pageclose", "pageclose();", true);
	}
	#endregion
	#region holding
	/// <summary>
	/// When Hiddenhold is anything but a single space, the stored procedure is called with the
	/// search letter, account, DP id, session dp and settlement-from. The first column of the first
	/// row, up to '~', becomes the free holding. A single space rebinds the exchange list instead.
	/// </summary>
	protected void Button1_Click(object sender, EventArgs e)
    {

        if (Hiddenhold.Value != " ")
        {

            using (SqlConnection conn = new SqlConnection(ConfigurationSettings.AppSettings["DBConnectionDefault"]))
            {
            if (conn.State == System.Data.ConnectionState.Open)
            {
                conn.Close();
            }
            conn.Open();

            SqlCommand cmd = new SqlCommand("sp_edit_Searchslip", conn);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@letter", Hiddenhold.Value);
            cmd.Parameters.AddWithValue("@CdslHolding_BenAccountNumber", Session["BenAccountNumber"].ToString().Trim());
            cmd.Parameters.AddWithValue("@CdslHolding_dpid", Session["usersegid"].ToString());
            cmd.Parameters.AddWithValue("@dp", Session["dp"].ToString());
            cmd.Parameters.AddWithValue("@settlement", TextBox3.Text);
            SqlDataAdapter da = new SqlDataAdapter(cmd);
            da.Fill(DT);
            }
            try
            {
                // An empty result or no rows both show "0".
                txtholding.Text = DT.Rows[0][0].ToString().Split('~')[0];

                if (txtholding.Text == "")
                { txtholding.Text = "0"; }
            }
            catch
            {
                txtholding.Text = "0";
            }
        }
        else
        {
            bind_exchange();
        }
        ScriptManager.RegisterStartupScript(this, GetType(), "LastCall", "PageLoad();", true);
    }
	#endregion
	#region exchange for cdsl client
	/// <summary>
	/// Returns the exchange id of the CDSL client whose boid, from character 9 for 8 characters,
	/// equals the session account number.
	/// </summary>
	public string selex()
	{
		return oDBEngine.GetDataTable("Master_CdslClients","*","substring(CdslClients_boid,9,8)='" + Session["BenAccountNumber"].ToString().Trim()+ "'").Rows[0]["CdslClients_ExchangeID"].ToString();
	}
	#endregion

	#region holding

	/// <summary>
	/// Counts distinct ISINs held by account s in statements dated today. SQL Server style 1
	/// formats dates as mm/dd/yy, so the time part is ignored. A failed query leaves the label
	/// unchanged.
	/// </summary>
	public void showholding(string s)
	{
        try
        {
            lblhold.Text = oDBEngine.GetDataTable("trans_nsdlholding", "count(distinct nsdlholding_isin) ", "nsdlholding_benaccountnumber='" + s.Trim() + "' and convert(varchar(20),nsdlholding_statementdatetime,1) =convert(varchar(20),getdate(),1)").Rows[0][0].ToString();
        }
        catch { }
	}
	#endregion
}
