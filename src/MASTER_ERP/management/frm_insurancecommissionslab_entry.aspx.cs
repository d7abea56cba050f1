/*
 * Adds and edits insurance commission slab rows in Master_InsCommissionSlab, choosing the mode
 * from the "id" query string value: "ADD" or a numeric slab id. On first load ShowForm fills the
 * form. Saving in ADD mode inserts through the InsuranceCommissionSlab_Insert stored procedure.
 * Saving in edit mode builds an UPDATE from the form, then deletes or shifts later slabs that
 * share the code, type and PPT range so their amount bands follow on from the edited one. The
 * hidden LastInsert field carries state between postbacks: "1" makes the next save insert instead
 * of update. After an insert, the form is refilled with the next band so slabs can be entered one
 * after another.
 */
using System;
using System.Configuration;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

public partial class management_frm_insurancecommissionslab_entry : System.Web.UI.Page
{
    DataTable DT = new DataTable();
    /// <summary>
    /// Each page instance opens its database helper from the DBConnectionDefault app setting; every
    /// query below builds its SQL text by concatenation through this helper.
    /// </summary>
    DBEngine oDBEngine = new DBEngine(ConfigurationSettings.AppSettings["DBConnectionDefault"]);


    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            // Resetting LastInsert to "0" means a fresh visit always starts in update mode for an
            // existing id.
            LastInsert.Value = "0";
            ShowForm();

            txtslabcode.Attributes.Add("onkeyup", "makeupper()");
            txtrate.Attributes.Add("onkeyup", "disablefixedamt1()");
            txtfixedamt.Attributes.Add("onkeyup", "disableminrate()");
            // The "id" key must be present, because ToString on a missing value throws; the same
            // applies to every later read of it.
            if (Request.QueryString["id"].ToString().Trim() == "ADD")
            {
                this.Page.ClientScript.RegisterStartupScript(this.GetType(), "pageload", "<script>Page_Load();</script>");
            }
        }
        else
        {
            // From the first postback on, the minimum amount, minimum PPT and note boxes are
            // rendered read-only.
            txtmin.ReadOnly = true;
            txtmint.ReadOnly = true;
            txtNote.ReadOnly = true;
        }
    }

    /// <summary>
    /// Doubles each single quote so the result can sit inside a '...' SQL literal; a null value
    /// becomes an empty string.
    /// </summary>
    private static string SqlText(object value)
    {
        return Convert.ToString(value).Replace("'", "''");
    }

    /// <summary>
    /// Parses with the current culture and writes the number back in invariant form, so "12.50"
    /// stays "12.50". Non-numeric input throws FormatException before any SQL runs, which also
    /// keeps a non-numeric id out of the WHERE clause.
    /// </summary>
    private static string SqlNumber(string value)
    {
        return Convert.ToDecimal(value).ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    protected void ShowForm()
    {
        if (Request.QueryString["id"].ToString().Trim() != "ADD")
        {
            DataTable DT = oDBEngine.GetDataTable(" [Master_InsCommissionSlab] ", " [InsCommissionSlab_Code],[InsCommissionSlab_Type],[InsCommissionSlab_MinAmount],[InsCommissionSlab_MaxAmount],[InsCommissionSlab_MinPPT],[InsCommissionSlab_MaxPPT],[InsCommissionSlab_Rate],[InsCommissionSlab_FixedAmount],InsCommissionSlab_Notes,InsCommissionSlab_ORC", " InsCommissionSlab_ID=" + SqlNumber(Request.QueryString["id"].ToString().Trim()));
            if (DT.Rows.Count > 0)
            {
                txtslabcode.Text = DT.Rows[0]["InsCommissionSlab_Code"].ToString();
                this.ddltype.Value = DT.Rows[0]["InsCommissionSlab_Type"].ToString();
                txtmin.Text = DT.Rows[0]["InsCommissionSlab_MinAmount"].ToString();
                txtmax.Text = DT.Rows[0]["InsCommissionSlab_MaxAmount"].ToString();
                txtmint.Text = DT.Rows[0]["InsCommissionSlab_MinPPT"].ToString();
                txtmaxt.Text = DT.Rows[0]["InsCommissionSlab_MaxPPT"].ToString();

               // A stored zero fixed amount or rate is shown as a blank box, matching the save
               // paths, which store 0 when the box is blank.
               if (Decimal.Parse(DT.Rows[0]["InsCommissionSlab_FixedAmount"].ToString()) != 0)
                {
                    txtfixedamt.Text = DT.Rows[0]["InsCommissionSlab_FixedAmount"].ToString();
                }
                else
                {
                    txtfixedamt.Text = "";
                }

                if (Decimal.Parse(DT.Rows[0]["InsCommissionSlab_Rate"].ToString())  != 0)
                {
                    txtrate.Text = DT.Rows[0]["InsCommissionSlab_Rate"].ToString();
                }
                else
                {
                    txtrate.Text = "";
                }
                txtNote.Text = DT.Rows[0]["InsCommissionSlab_Notes"].ToString();
                txtORC.Text = DT.Rows[0]["InsCommissionSlab_ORC"].ToString();
                // The client-side Edit() script runs only when the row exists; an unknown id runs
                // EditClose() instead.
                this.Page.ClientScript.RegisterStartupScript(this.GetType(), "Edit", "<script>Edit();</script>");
            }
            else
            {
                this.Page.ClientScript.RegisterStartupScript(this.GetType(), "EditClose", "<script>EditClose();</script>");
            }
        }
        else
        {
            // New entries start with the full band: PPT 1 to 100, amount 0.01 to 999999999999,
            // type "B".
            Session["KeyVal"] = 0;
            ddltype.Value = "B";
            txtmint.Text = "1";
            txtmaxt.Text = "100";
            txtmin.Text = "0.01";
            txtmax.Text = "999999999999";
            txtrate.Text = "";
            txtfixedamt.Text = "";
            txtORC.Text = "";
           
        }
    }


    protected void btnSave_Click(object sender, EventArgs e)
    {
        if (Request.QueryString["id"].ToString().Trim() == "ADD")
        {
            InsertBrokerageSlab();   
        }
        else
        {
            // Equal bounds are rejected too, so min 100 with max 100 fails.
            if (Convert.ToDecimal(txtmin.Text.ToString()) >= Convert.ToDecimal(txtmax.Text.ToString()))
            {
                this.Page.ClientScript.RegisterStartupScript(this.GetType(), "Etestjs", "<script>alert('Maximum Range Should Be Greater Than Minimum Range')</script>");
                return;
            }

            if (Convert.ToDecimal(txtmax.Text.ToString()) > 999999999999)
            {
                this.Page.ClientScript.RegisterStartupScript(this.GetType(), "testj", "<script>alert('Maximum Range Should Be less OR equal to 99999999999.99')</script>");
                return;
            }
            // A previous edit save left a gap above its maximum and prefilled the form for it, so
            // this save inserts that gap instead of updating.
            if (LastInsert.Value == "1")
            {
                InsertBrokerageSlab();
                return;
            }
            string fieldrange = "";
            string maxvalue = "";
            string lastrecord = "";
            string nextrecord = "";
            txtmaxt.Enabled = false;
            fieldrange = " InsCommissionSlab_MaxAmount";
            maxvalue = "999999999999";
            nextrecord = "InsCommissionSlab_MinAmount";
            // Blank fixed amount and rate are stored as 0, while blank ORC and notes are stored as
            // NULL.
            string updatequery = fieldrange +"="+ SqlNumber(txtmax.Text);
            if (txtfixedamt.Text != "")
            {
                updatequery = updatequery + ",InsCommissionSlab_FixedAmount=" + SqlNumber(txtfixedamt.Text);
            }
            else
            {
                updatequery = updatequery + ",InsCommissionSlab_FixedAmount=0" ;
            }
            if (txtrate.Text != "")
            {
                updatequery = updatequery + ", InsCommissionSlab_Rate=" + SqlNumber(txtrate.Text);
            }
            else
            {
                updatequery = updatequery + ", InsCommissionSlab_Rate=0";
            }
            if (txtORC.Text == "")
	        {
                updatequery = updatequery + ", InsCommissionSlab_ORC=null";
	        }
            else
            {
                updatequery = updatequery + ", InsCommissionSlab_ORC=" + SqlNumber(txtORC.Text);
            }
            if (txtNote.Text == "")
	        {
                updatequery = updatequery + ", InsCommissionSlab_Notes=null";
	        }
            else
	        {
                updatequery = updatequery + ", InsCommissionSlab_Notes='" + SqlText(txtNote.Text) + "'";
	        }
            // The session "userid" is placed into the SQL unquoted, so it must be present and
            // numeric.
            updatequery = updatequery + ",InsCommissionSlab_ModifyUser=" + HttpContext.Current.Session["userid"].ToString() + ",InsCommissionSlab_ModifyDateTime=getdate() ";
            oDBEngine.SetFieldValue(" [Master_InsCommissionSlab]", updatequery, " InsCommissionSlab_ID=" + SqlNumber(Request.QueryString["id"].ToString().Trim()));

            // Casting to numeric(18,0) drops decimals, so a top slab stored as 999999999999.00
            // reads back as the text "999999999999" and matches maxvalue in the string comparison
            // below.
            string[,] lastrecordarray = oDBEngine.GetFieldValue(" Master_InsCommissionSlab ", " cast(" + fieldrange + " as numeric(18,0))", " InsCommissionSlab_Code='" + SqlText(txtslabcode.Text) + "' and InsCommissionSlab_Type='" + SqlText(ddltype.Value) + "' and InsCommissionSlab_MinPPT=" + SqlNumber(txtmint.Text) + " and InsCommissionSlab_MaxPPT=" + SqlNumber(txtmaxt.Text), 1, " InsCommissionSlab_MinPPT,InsCommissionSlab_MinAmount,InsCommissionSlab_MaxAmount ");
            int recordCount = lastrecordarray.Length;
            // The value checked is the last returned row. If it is already the top value, the
            // chain reaches the ceiling and only later slabs need adjusting; otherwise the user is
            // asked to insert the missing upper band.
            if (lastrecordarray[recordCount - 1, 0] == maxvalue)
            {
                int deflag = 0;
                // Two columns are requested, so Length / 2 gives the row count used by the loop.
                string[,] list_record = oDBEngine.GetFieldValue(" Master_InsCommissionSlab ", fieldrange + ",InsCommissionSlab_ID", " InsCommissionSlab_Code='" + SqlText(txtslabcode.Text) + "' and InsCommissionSlab_ID > " + SqlNumber(Request.QueryString["id"].ToString().Trim()) + " and InsCommissionSlab_Type='" + SqlText(ddltype.Value) + "' and InsCommissionSlab_MinPPT=" + SqlNumber(txtmint.Text) + " and InsCommissionSlab_MaxPPT=" + SqlNumber(txtmaxt.Text), 2);
                for (int k = 0; k < list_record.Length / 2; k++)
                {
                    // A later slab whose maximum is now covered by the new maximum is deleted. For
                    // example, a new max of 5000 removes a later slab with max 4000.
                    if (Convert.ToDecimal(txtmax.Text) >= Convert.ToDecimal(list_record[k, 0].ToString()))
                    {
                        oDBEngine.DeleteValue(" Master_InsCommissionSlab ", " InsCommissionSlab_ID=" + list_record[k, 1]);
                        deflag++;
                    }
                }
                {
                    // This lookup has no MaxPPT filter and takes a single row; its id becomes
                    // lastrecord, the slab whose minimum is moved. When the first cell is "n",
                    // lastrecord stays empty.
                    string[,] until_record = oDBEngine.GetFieldValue(" Master_InsCommissionSlab ", " Top 1 InsCommissionSlab_ID ", " InsCommissionSlab_Code='" + SqlText(txtslabcode.Text) + "' and InsCommissionSlab_ID > " + SqlNumber(Request.QueryString["id"].ToString().Trim()) + "  and InsCommissionSlab_Type='" + SqlText(ddltype.Value) + "' and InsCommissionSlab_MinPPT=" + SqlNumber(txtmint.Text), 1, " InsCommissionSlab_MinPPT,InsCommissionSlab_MinAmount,InsCommissionSlab_MaxAmount ");
                    if (until_record[0, 0] != "n")
                    {
                        lastrecord = until_record[0, 0];
                    }
                }

                // Sets the next slab's minimum to the new maximum plus 0.01, so a max of 5000
                // makes the next minimum 5000.01, written as a quoted string.
                string value_of_next_field = nextrecord + "='" + Convert.ToString(Convert.ToDecimal(txtmax.Text) + Convert.ToDecimal("0.01")) + "'";
                oDBEngine.SetFieldValue(" Master_InsCommissionSlab ", value_of_next_field, " InsCommissionSlab_ID='" + lastrecord + "'");
                
              this.Page.ClientScript.RegisterStartupScript(this.GetType(), "close", "<script>EditClose();</script>");
            }
            else
            {
                 this.Page.ClientScript.RegisterStartupScript(this.GetType(), "tjs", "<script>alert('Please insert')</script>");
                // Prefills the gap band, for example max 5000 gives 5000.01 to 999999999999, and
                // sets LastInsert so the next save goes through InsertBrokerageSlab.
                txtmin.Text = Convert.ToString(Convert.ToDecimal(txtmax.Text) + Convert.ToDecimal("0.01"));
                txtmax.Text = maxvalue;
                LastInsert.Value = "1";
            }
        }
        
    }

    public void InsertBrokerageSlab()
    {
        if (Convert.ToDecimal(txtmin.Text.ToString()) >= Convert.ToDecimal(txtmax.Text.ToString()))
        {
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "testjs", "<script>alert('Maximum Range Should Be Greater Than Minimum Range')</script>");
            return;
        }

        if (Convert.ToDecimal(txtmax.Text.ToString()) > 999999999999)
        {
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "testj", "<script>alert('Maximum Range Should Be less OR equal to 99999999999.99')</script>");
            return;
        }
        System.Data.SqlClient.SqlConnection con = new System.Data.SqlClient.SqlConnection(ConfigurationSettings.AppSettings["DBConnectionDefault"]);
        con.Open();
        System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("InsuranceCommissionSlab_Insert", con);
        cmd.CommandType = CommandType.StoredProcedure;
        System.Data.SqlClient.SqlParameter param = new System.Data.SqlClient.SqlParameter("@ResultSlab", SqlDbType.Char, 1);
        param.Direction = ParameterDirection.Output;
        cmd.Parameters.AddWithValue("@InsCommissionSlab_Code", txtslabcode.Text.ToString());
        cmd.Parameters.AddWithValue("@InsCommissionSlab_Type", ddltype.SelectedItem.Value);
        cmd.Parameters.AddWithValue("@InsCommissionSlab_MinAmount", txtmin.Text.ToString());
        cmd.Parameters.AddWithValue("@InsCommissionSlab_MaxAmount", Convert.ToDecimal(txtmax.Text.ToString()));
        cmd.Parameters.AddWithValue("@InsCommissionSlab_MinPPT", txtmint.Text);
        cmd.Parameters.AddWithValue("@InsCommissionSlab_MaxPPT", txtmaxt.Text);
        if (txtORC.Text == "")
        {
            // A blank ORC is sent as 0 here, while the update path stores NULL.
            cmd.Parameters.AddWithValue("@InsCommissionSlab_ORC", 0);
        }
        else
        {
            cmd.Parameters.AddWithValue("@InsCommissionSlab_ORC", txtORC.Text);
        }
        if (txtfixedamt.Text != "")
        {
            cmd.Parameters.AddWithValue("@InsCommissionSlab_FixedAmount", Convert.ToDecimal(txtfixedamt.Text));
        }
        else
        {
            cmd.Parameters.AddWithValue("@InsCommissionSlab_FixedAmount", 0m);
        }
        if (txtrate.Text != "")
        {
            cmd.Parameters.AddWithValue("@InsCommissionSlab_Rate", Convert.ToDecimal(txtrate.Text));
        }
        else
        {
            cmd.Parameters.AddWithValue("@InsCommissionSlab_Rate", 0m);
        }

        cmd.Parameters.AddWithValue("@InsCommissionSlab_CreateUser", Convert.ToInt32(HttpContext.Current.Session["userid"].ToString()));
        cmd.Parameters.AddWithValue("@InsCommissionSlab_Notes", txtNote.Text);
        if (Request.QueryString["id"].ToString().Trim() == "ADD")
        {
            cmd.Parameters.AddWithValue("@EntryType", "Add");
        }
        else
        {
            cmd.Parameters.AddWithValue("@EntryType", "Edit");
        }
        cmd.Parameters.Add(param);
        // The connection closes even if the procedure throws; the exception still propagates, so
        // no alert is registered. The output parameter is read after close, which works because
        // ExecuteNonQuery has already filled it.
        try { cmd.ExecuteNonQuery(); }
        finally { con.Close(); }

        string addper = "";
        // When the inserted band stops below the ceiling, the form moves to the next amount band
        // (min = max + 0.01, max = ceiling) and locks code, type and PPT; addper "S" tells
        // MessageAlert which kind of continuation this is.
        if (txtmax.Text != "999999999999")
        {
            txtmin.Text = Convert.ToString(Convert.ToDecimal(txtmax.Text) + Convert.ToDecimal("0.01"));
            txtmax.Text = "999999999999";
            txtmint.Enabled = false; txtmaxt.Enabled = false; addper = "S";
            txtslabcode.Enabled = false;
            ddltype.Enabled = false;
            txtrate.Text = "";
            txtfixedamt.Text = "";
            txtORC.Text = "";
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "JScript", "<script>MessageAlert('" + param.Value.ToString() + "','" + ddltype.SelectedItem.Value + "','" + addper + "')</script>");
            
        }
        else if (Request.QueryString["id"].ToString().Trim() == "ADD")
        {
            // Reached in ADD mode when the amount band already hit the ceiling. If the PPT range
            // ended before 100, the next PPT band starts one above it (max PPT 10 gives 11 to 100)
            // with the amount range reset to full, and addper becomes "P"; otherwise addper stays
            // empty.
            if (txtmaxt.Text != "100")
            {
                txtmint.Text = Convert.ToString(Convert.ToInt32(txtmaxt.Text) + 1);
                txtmaxt.Text = "100";
                txtmint.Enabled = false;
                txtmaxt.Enabled = true;
                txtmin.Text = "0.01";
                txtmax.Text = "999999999999";
                addper = "P";
            }
            txtslabcode.Enabled = false;
            ddltype.Enabled = false;
            txtrate.Text = "";
            txtfixedamt.Text = "";
            txtORC.Text = "";
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "1", "<script>MessageAlert('" + param.Value.ToString() + "','" + ddltype.SelectedItem.Value + "','" + addper + "')</script>");
            
        }
        else
        {
            // An edit follow-up that reached the ceiling passes the literal '2' to MessageAlert
            // instead of the procedure's result.
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "2", "<script>MessageAlert('2','" + ddltype.SelectedItem.Value + "','" + addper + "')</script>");
            
        }

    }

}
