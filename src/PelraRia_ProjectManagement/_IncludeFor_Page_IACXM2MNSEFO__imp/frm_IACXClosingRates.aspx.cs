/*
 * Imports a closing-rates CSV file through the Import_IACXClosingRates stored procedure and
 * reports the outcome in the browser. Page access is checked on the first request, and a missing
 * session user triggers the client-side sign-off script on each load. On upload, the file is
 * stored twice under a GUID name, the second path is passed to the procedure, and both copies are
 * deleted in the finally block whatever the result. The first returned table supplies an alert
 * message and the second fills the missing-products grid.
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
using System.Data.SqlClient;
public partial class management_frm_IACXClosingRates : System.Web.UI.Page
{
    private DBEngine oDBEngine = new DBEngine(System.String.Empty);
    GenericStoreProcedure oGenericStoreProcedure;
    GenericMethod oGenericMethod;
    private string FilePath = "";   
    protected void Page_PreInit(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            String PageUrl = HttpContext.Current.Request.Url.ToString();
            // The access check runs only on the first request and uses the full request URL.
            oDBEngine.Call_CheckPageaccessebility(PageUrl);
        }
    }
    protected void Page_Load(object sender, System.EventArgs e)
    {
        if (HttpContext.Current.Session["userid"] == null)
        {
            Page.ClientScript.RegisterStartupScript
                      (this.GetType(), "SighOff", "<script>SignOff();</script>");
        }

        Page.ClientScript.RegisterStartupScript
           (this.GetType(), "PageLoad", "<script>PageLoad();</script>");


    }
    #region Save Event
    protected void BtnSave_Click(object sender, EventArgs e)
    {
        string UploadPath = string.Empty, UploadPath1 = string.Empty;
        oGenericMethod = new GenericMethod();
        oGenericStoreProcedure = new GenericStoreProcedure();
        try
        {
            if (OFDSelectFile.HasFile)
            {
                // Only a .csv extension passes, compared case-insensitively, so Rates.CSV is
                // accepted; anything else gets an alert and returns before any file is written.
                if (Path.GetExtension(OFDSelectFile.FileName).ToLower() != ".csv")
                {
                    Page.ClientScript.RegisterStartupScript(this.GetType(), "PageScript", "<script language='javascript'>alert('Selected File Must Be A CSV File!');</script>");
                    return;
                }
                String FileName = Path.GetFullPath(OFDSelectFile.PostedFile.FileName);
                string newFileName = Guid.NewGuid().ToString("N") + Path.GetExtension(OFDSelectFile.PostedFile.FileName);
                UploadPath = Server.MapPath(System.Configuration.ConfigurationManager.AppSettings["SaveCSV"].ToString() + newFileName);
                OFDSelectFile.PostedFile.SaveAs(UploadPath);

                // The copy in the SaveCSVsql folder is the one whose path the procedure receives
                // as FilePath.
                UploadPath1 = System.Configuration.ConfigurationManager.AppSettings["SaveCSVsql"];
                UploadPath1 = Path.Combine(UploadPath1, newFileName);
                String[] InputParameter = new String[3];
                File.Copy(UploadPath, UploadPath1, true);

                // The engine is rebuilt with the DBConnectionDefault setting, replacing the
                // field's instance, and supplies the server date for the debug file name below.
                oDBEngine = new DBEngine(System.Configuration.ConfigurationManager.AppSettings["DBConnectionDefault"]);
                oGenericStoreProcedure = new GenericStoreProcedure();
                oGenericMethod = new GenericMethod();
                if (Session["userid"] != null)
                {
                    
                    // Each parameter is packed into one string as name|type|size|value|direction;
                    // for example, the FilePath entry carries size 250 and the copied file's path.
                    InputParameter[0] = "Module" + "|" + GenericStoreProcedure.ParamDBType.String + "|" + "100" + "|" + "IACXClosingRates" + "|" + GenericStoreProcedure.ParamType.InputParameter;
                    InputParameter[1] = "FilePath" + "|" + GenericStoreProcedure.ParamDBType.String + "|" + "250" + "|" + UploadPath1.ToString().Trim() + "|" + GenericStoreProcedure.ParamType.InputParameter;
                    InputParameter[2] = "ModifyUser" + "|" + GenericStoreProcedure.ParamDBType.String + "|" + "50" + "|" + Session["userid"].ToString() + "|" + GenericStoreProcedure.ParamType.InputParameter;
                    DataSet dsSelect = oGenericStoreProcedure.Procedure_DataSet(InputParameter, "Import_IACXClosingRates");
                    // The whole result DataSet is kept in ViewState, so it round-trips with the
                    // page on later postbacks.
                    ViewState["dataset"] = dsSelect;
                    // When the segment's GS_DEBUGSTATE global setting equals 1, the text from
                    // PrepareExecuteSpContent for this call is written to ServerDebugging under a
                    // name stamped with the database date as yyyyMMddHHmmss.
                    if (oGenericMethod.CallGeneric_ScalerFunction_Int("GetGlobalSettingsValue", Session["UserSegID"].ToString() + "~GS_DEBUGSTATE") == 1)
                    { 
                        string date = oDBEngine.GetDate().ToString("yyyyMMddHHmmss");
                        string filepath = "../ExportFiles/ServerDebugging/Import_EDF_Trades" + date + ".txt";
                        oGenericMethod.WriteFile(oGenericStoreProcedure.PrepareExecuteSpContent(InputParameter, "Import_IACXClosingRates"), filepath, false);
                    }
                    if (dsSelect.Tables.Count > 0)
                    {
                        // The first cell of the first table is shown as an alert message.
                        if (dsSelect.Tables[0].Rows.Count > 0)
                        {
                            Page.ClientScript.RegisterStartupScript
                                 (this.GetType(), "JScript14", "<script language='javascript'>alert('" + dsSelect.Tables[0].Rows[0][0].ToString() + "');</script>");
                        }

                        // Tables[1] is read whenever any table exists, so the procedure must
                        // return at least two result sets; HideShowGrid('1') then reveals the
                        // bound grid.
                        if (dsSelect.Tables[1].Rows.Count > 0)
                        {
                            GvMissingProducts.DataSource = dsSelect.Tables[1];
                            GvMissingProducts.DataBind();
                            Page.ClientScript.RegisterStartupScript
                                (this.GetType(), "JScript17", "<script language='javascript'>HideShowGrid('1');</script>");
                        }
                    }
                }

            }
        }
        catch (Exception ex)
        {          
            // The exception text is JavaScript-string-encoded before it is placed inside the
            // alert.
            Page.ClientScript.RegisterStartupScript(this.GetType(), "PageScript", "<script language='javascript'>alert('Error importing: " + HttpUtility.JavaScriptStringEncode(ex.Message) + "');</script>");
        }
        finally
        {
            // After the non-CSV return both paths are still empty, so nothing is deleted;
            // otherwise both copies go whatever the outcome.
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
}
