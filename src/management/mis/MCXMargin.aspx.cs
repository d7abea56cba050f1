/*
 * Imports an uploaded margin CSV through a stored procedure. BtnSave_Click rejects an empty upload
 * or a non-.csv extension, then stores the file under a random name in the SaveCSV web folder. It
 * copies the file to the SaveCSVsql folder and passes that copy's path, with the session's
 * company, segment and user, to SP_INSUP_NSELMARGIN. The finally block deletes both copies
 * whatever the outcome, and every result reaches the user as a browser alert.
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
using System.IO;
using Microsoft.SqlServer.Server;
using System.Data.SqlClient;
using System.Configuration;

public partial class management_MCXMargin : System.Web.UI.Page
{
    FileInfo FIICXCSV;
    /// <summary>
    /// Parallel arrays for the procedure call: slot i of InputName, InputType and InputValue
    /// together describe one parameter.
    /// </summary>
    public string[] InputName = new string[20];
    public string[] InputType = new string[20];
    public string[] InputValue = new string[20];
    public string[] InputName1 = new string[20];
    public string[] InputType1 = new string[20];
    public string[] InputValue1 = new string[20];
    DataTable dt1 = new DataTable();
    public string path, FileName;
    protected void Page_Load(object sender, EventArgs e)
    {

        ScriptManager.RegisterStartupScript(Page, GetType(), "JSct", "height();", true);
    }
    protected void BtnSave_Click(object sender, EventArgs e)
    {
        string FilePath = "";
        try
        {

            // FileContent.Length is 0 both when no file was chosen and when the chosen file is
            // empty.
            if (MCXMarginSelectFile.FileContent.Length == 0)
            {

                Page.ClientScript.RegisterStartupScript(this.GetType(), "PageScript", "<script language='javascript'>alert('Selected File Cannot Be Blank!');</script>");
            }
            else
            {
                path = "";
                FileName = "";
                


                // Only the extension is checked, ignoring case; the early return still runs the
                // finally block, where the still-empty paths match no file.
                if (Path.GetExtension(MCXMarginSelectFile.FileName).ToLower() != ".csv")
                {
                    Page.ClientScript.RegisterStartupScript(this.GetType(), "PageScript", "<script language='javascript'>alert('Selected File Must Be A CSV File!');</script>");
                    return;
                }
                string FullPathDESCRIPTOR = Path.GetFullPath(MCXMarginSelectFile.PostedFile.FileName);
                // A 32-hex-digit GUID name keeps uploads from colliding; the original extension is
                // kept as typed, e.g. ".CSV".
                FileName = Guid.NewGuid().ToString("N") + Path.GetExtension(MCXMarginSelectFile.PostedFile.FileName);

                FilePath = Server.MapPath(ConfigurationManager.AppSettings["SaveCSV"].ToString() + FileName);
                MCXMarginSelectFile.PostedFile.SaveAs(FilePath);

                path = System.IO.Path.Combine(ConfigurationManager.AppSettings["SaveCSVsql"], FileName);

                FIICXCSV = new FileInfo(FilePath);
                File.Copy(FilePath, path, true);

                #region SP_INSUP_NSELMARGIN


                ClearArray();


                // Slots 0 to 4 are filled out of order, but each index pairs one name, type and
                // value: 2 is SegmentID with type I, and 3 is CompanyID with type V.
                InputName[0] = "Module";
                InputName[1] = "FilePath";
                InputName[3] = "CompanyID";
                InputName[2] = "SegmentID";
                InputName[4] = "ModifyUser";

                InputType[0] = "V";
                InputType[1] = "V";
                InputType[3] = "V";
                InputType[2] = "I";
                InputType[4] = "I";

                InputValue[0] = "InsertNSELMARGIN";
                InputValue[1] = path.ToString().Trim();
                // The session must hold LastCompany, usersegid and userid, or ToString throws and
                // the error alert is shown instead.
                InputValue[3] = System.Web.HttpContext.Current.Session["LastCompany"].ToString().Trim();
                InputValue[2] = System.Web.HttpContext.Current.Session["usersegid"].ToString();
                InputValue[4] = Session["userid"].ToString();
                SQLProcedures.SelectProcedureArr("[SP_INSUP_NSELMARGIN]", InputName, InputType, InputValue);




                #endregion SP_INSUP_NSELMARGIN

                Page.ClientScript.RegisterStartupScript(this.GetType(), "PageScript", "<script language='javascript'>alert('Import Successfully!');</script>");
            }

        }
        catch (Exception ex)
        {
            // The exception message is JavaScript-encoded so it can sit inside the alert's quoted
            // string.
            Page.ClientScript.RegisterStartupScript(this.GetType(), "PageScript", "<script language='javascript'>alert('Error importing: " + HttpUtility.JavaScriptStringEncode(ex.Message) + "');</script>");
        }
        finally
        {
            if (File.Exists(FilePath))
            {

                File.Delete(FilePath);
            }
            if (File.Exists(path))
            {

                File.Delete(path);
            }
        }

    }
    /// <summary>
    /// With a length of Length - 1, Array.Clear resets slots 0 to 18 of each 20-slot array and
    /// leaves slot 19 as it was.
    /// </summary>
    public void ClearArray()
    {
        Array.Clear(InputName, 0, InputName.Length - 1);
        Array.Clear(InputType, 0, InputType.Length - 1);
        Array.Clear(InputValue, 0, InputValue.Length - 1);

    }
}
