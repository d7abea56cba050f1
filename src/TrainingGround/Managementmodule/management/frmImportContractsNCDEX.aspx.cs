/*
 * Accepts an uploaded .csv file and saves it under a fresh GUID name in the folder named by the
 * SaveCSV setting. It copies that file into the folder named by SaveCSVsql and calls
 * SP_INSUP_NCDEXContractsCSV, passing the copy's path, the session user and the exchange segment.
 * The procedure's arguments travel as three parallel arrays of names, type codes and values, which
 * SQLProcedures.SelectProcedureArr receives together. The finally block removes both files
 * whatever the outcome, and each result reaches the user as an alert script.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.IO;

public partial class management_frmImportContractsNCDEX : System.Web.UI.Page
{
    /// <summary>
    /// Slot i of InputName, InputType and InputValue together describe one procedure parameter;
    /// this page fills slots 0 to 3 with type codes V and I.
    /// </summary>
    public string[] InputName = new string[20];
    public string[] InputType = new string[20];
    public string[] InputValue = new string[20];
    string path;
    string path1;
    string FileName;
    string s;
    string time;
    string cannotParse;
    DataTable dt1 = new DataTable();
    protected void Page_Load(object sender, EventArgs e)
    {
        // Without a signed-in user the page still renders, but the client runs SignOff on load.
        if (Session["userid"] == null)
        {
            Page.ClientScript.RegisterStartupScript(GetType(), "SighOff", "<script>SignOff();</script>");
        }
    }
    protected void BtnSave_Click(object sender, EventArgs e)
    {
        string Fpath = "";
        try
        {

            // A missing or zero-byte upload falls through to the blank-file alert.
            if (NCDEXSelectFile.FileContent.Length != 0)
            {
                path = string.Empty;
                path1 = string.Empty;
                FileName = string.Empty;
                s = string.Empty;
                time = string.Empty;
                cannotParse = string.Empty;
                // The extension is lowered before comparing, so "DATA.CSV" passes while "data.txt"
                // alerts and returns; the finally block still runs with an empty Fpath and path,
                // so nothing is deleted.
                if (Path.GetExtension(NCDEXSelectFile.FileName).ToLower() != ".csv")
                {
                    Page.ClientScript.RegisterStartupScript(GetType(), "PageScript", "<script language='javascript'>alert('Selected File Must Be A CSV File!');</script>");
                    return;
                }
                Path.GetFullPath(NCDEXSelectFile.PostedFile.FileName);
                // The "N" format gives 32 hex digits with no hyphens, so two uploads of the same
                // file name get distinct stored names; only the original extension is kept.
                FileName = Guid.NewGuid().ToString("N") + Path.GetExtension(NCDEXSelectFile.PostedFile.FileName);
                // The setting is joined by plain concatenation, so its value must end with a path
                // separator for the file to land inside that folder.
                Fpath = Server.MapPath(ConfigurationManager.AppSettings["SaveCSV"].ToString() + FileName);
                NCDEXSelectFile.PostedFile.SaveAs(Fpath);
                // Only this second copy's path is passed to the procedure; Fpath exists just to
                // receive the upload.
                path = Path.Combine(ConfigurationManager.AppSettings["SaveCSVsql"], FileName);
                // Overwrite is allowed because the GUID name is new, so any clash is only a
                // leftover file.
                File.Copy(Fpath, path, true);
                // Blanks the shared arrays before the four import parameters are written.
                ClearArray();
                InputName[0] = "Module";
                InputName[1] = "FilePath";
                InputName[2] = "ModifyUser";
                InputName[3] = "CommodityExchangeID";
                InputType[0] = "V";
                InputType[1] = "V";
                InputType[2] = "I";
                InputType[3] = "I";
                InputValue[0] = "InsertNCDEXCSV";
                InputValue[1] = path.ToString().Trim();
                // If the session has expired, this throws, and the catch turns it into an error
                // alert instead of an import.
                InputValue[2] = Session["userid"].ToString();
                InputValue[3] = System.Web.HttpContext.Current.Session["ExchangeSegmentID"].ToString().Trim();
                SQLProcedures.SelectProcedureArr("SP_INSUP_NCDEXContractsCSV", InputName, InputType, InputValue);
                Page.ClientScript.RegisterStartupScript(GetType(), "PageScript", "<script language='javascript'>alert('Import Successfully');</script>");
            }
            else
            {
                Page.ClientScript.RegisterStartupScript(GetType(), "PageScript", "<script language='javascript'>alert('Selected File Cannot Be Blank!');</script>");
            }

        }
        catch (Exception ex)
        {
            // The message is JavaScript-encoded so quotes or line breaks in it cannot end the
            // alert's string literal.
            Page.ClientScript.RegisterStartupScript(GetType(), "PageScript", "<script language='javascript'>alert('Error importing: " + HttpUtility.JavaScriptStringEncode(ex.Message) + "');</script>");
        }
        finally
        {
            // Runs after success, failure or the early return, so neither the upload nor its copy
            // stays on disk.
            if (System.IO.File.Exists(Fpath))
            {
                System.IO.File.Delete(Fpath);
            }
            if (System.IO.File.Exists(path))
            {
                System.IO.File.Delete(path);
            }
        }
    }
    public void ClearArray()
    {
        Array.Clear(InputName, 0, InputName.Length - 1);
        Array.Clear(InputType, 0, InputType.Length - 1);
        Array.Clear(InputValue, 0, InputValue.Length - 1);
    }
}
