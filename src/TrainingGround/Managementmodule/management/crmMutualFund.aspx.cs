/*
 * Code-behind for a page whose DevExpress grid ProductMF has its Delete links and edit-form update
 * button shown or enabled according to the access level stored in Session["PageAccess"]. On the
 * first request PreInit runs a page-access check through DBEngine. Each load registers client
 * scripts. Grid row and edit-form events then read the session value as the grid renders.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using DevExpress.Web.ASPxGridView;
using DevExpress.Web.ASPxGridView.Rendering;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.ASPxClasses;
using DevExpress.Web.ASPxClasses.Internal;

public partial class management_crmMutualFund : System.Web.UI.Page
{
    /// <summary>
    /// Built with an empty string and used here only for the page-access check in Page_PreInit.
    /// </summary>
    DBEngine oDBEngine = new DBEngine(string.Empty);
    public string pageAccess = "";
    protected void Page_PreInit(object sender, EventArgs e)
    {
        // The check runs only on the first request, not on postbacks, and passes the full request
        // URL, query string included.
        if (!IsPostBack)
        {
            string pagename = HttpContext.Current.Request.Url.ToString();
            oDBEngine.Call_CheckPageaccessebility(pagename);
        }
    }
    protected void Page_Load(object sender, EventArgs e)
    {
        // A missing userid registers a SignOff() call, while height() is registered on every load,
        // postbacks included.
        if (HttpContext.Current.Session["userid"] == null)
        {
            Page.ClientScript.RegisterStartupScript(GetType(), "SighOff", "<script>SignOff();</script>");
        }
        Page.ClientScript.RegisterStartupScript(this.GetType(), "heightL", "<script>height();</script>");
    }
    protected void ProductMF_HtmlRowCreated(object sender, ASPxGridViewTableRowEventArgs e)
    {
        // Only data rows carry command buttons, so header, footer and other rows are left
        // unchanged.
        if (e.RowType == DevExpress.Web.ASPxGridView.GridViewRowType.Data)
        {
            int index = -1;
            // Finds the first command column, and a grid with none is left unchanged.
            for (int i = 0; i < ProductMF.Columns.Count; i++)
            {
                if (ProductMF.Columns[i] is GridViewCommandColumn)
                {
                    index = i;
                    break;
                }
            }
            if (index == -1)
                return;
            index--;
            GridViewTableCommandCell cell = e.Row.Cells[index] as GridViewTableCommandCell;
            // The loop stops at the first control that is not a command button, so later controls
            // are not checked.
            for (int j = 0; j < cell.Controls.Count; j++)
            {
                GridViewCommandColumnButtonControl button = cell.Controls[j] as GridViewCommandColumnButtonControl;
                if (button == null) return;
                InternalHyperLink hyperlink = button.Controls[0] as InternalHyperLink;
                if (hyperlink.Text == "Delete")
                {
                    // Convert.ToString turns a missing value into an empty string, which disables
                    // the link.
                    string access = Convert.ToString(Session["PageAccess"]);
                    if (access == "DelAdd" || access == "Delete" || access == "All")
                    {
                        hyperlink.Enabled = true;
                    }
                    else
                    {
                        hyperlink.Enabled = false;
                    }
                }
            }
        }
    }
    protected void ProductMF_HtmlEditFormCreated(object sender, ASPxGridViewEditFormEventArgs e)
    {
        // The new-row form keeps its update button whatever the access level.
        if (!ProductMF.IsNewRowEditing)
        {
            DevExpress.Web.ASPxGridView.ASPxGridViewTemplateReplacement UpdateButton = ProductMF.FindEditFormTemplateControl("UpdateButton") as ASPxGridViewTemplateReplacement;
            // After trimming, Add, Edit or All show the button, and any other value such as Delete
            // hides it.
            if (Session["PageAccess"].ToString().Trim() == "Add" || Session["PageAccess"].ToString().Trim() == "Edit" || Session["PageAccess"].ToString().Trim() == "All")
            {
                UpdateButton.Visible = true;
            }
            else
            {
                UpdateButton.Visible = false;
            }
        }
    }
}
