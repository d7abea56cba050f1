using System;
using System.Web.UI;

// The start of an NSDL slip: the client, transaction type, slip number and dates go into Session as the slip's
// context, and the slip line entry opens (in a window of its own: the form's target) for the client.
public partial class management_frm_NsdlSlipEntry : Page
{
    DBEngine oDBEngine = new DBEngine(string.Empty);

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            ddlClient.DataSource = oDBEngine.GetDataTable("master_nsdlclients", "nsdlclients_benaccountid, nsdlclients_benfirstholdername+'['+nsdlclients_benaccountid+']' as name",
                "nsdlclients_dpid='" + Convert.ToString(Session["usersegid"]).Replace("'", "''") + "'", "nsdlclients_benfirstholdername");
            ddlClient.DataBind();
            txtExecDate.Text = txtTranDate.Text = DateTime.Today.ToShortDateString();
        }
    }

    protected void btnOpen_Click(object sender, EventArgs e)
    {
        if (ddlClient.SelectedItem == null) return;
        string branch = oDBEngine.GetDataTable("master_nsdlclients", "nsdlclients_branchid", "nsdlclients_benaccountid='" + ddlClient.SelectedValue.Replace("'", "''") + "'").Rows[0][0].ToString();
        Session["transactiontype"] = ddlType.SelectedValue;
        Session["BenAccountNumber"] = ddlClient.SelectedValue;
        Session["slipno"] = txtSlip.Text.Trim() + "~" + branch;
        Session["executiondate"] = txtExecDate.Text.Trim();
        Session["transactiondate"] = txtTranDate.Text.Trim();
        Session["dp"] = "NSDL";
        Response.Redirect("display_signature_nsdl.aspx?id=" + Server.UrlEncode(ddlClient.SelectedItem.Text));
    }
}
