/*
 * Exports demat transaction batches for one account to files on the server and hands them to the
 * browser for download. ExportTransaction reads the account string and the two dates, picks a
 * stored procedure from the transaction drop-down, fills the shared DataSet, and writes the first
 * table to ExportFiles/DematBatch under the file name returned in the second table. For option "3"
 * the output is then rebuilt from the DataSet's XML by CreateXML_Format. A successful write stores
 * the file path in ViewState and registers the client Download() script, whose postback reaches
 * btnDownload_Click and SaveFile to stream the file. The summary grid lists batches and redirects
 * to frm_Download for printing, and when the segment's GS_CDSLENCRYPTION setting is "1" and the DP
 * id does not start with "IN", an external program encrypts the file and the encrypted name
 * replaces it for download and in the Insert_ExportFiles_Demat record.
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

public partial class management_frm_ExportNsdlMarginPledge_Old : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    #region Local variable declaration

    /// <summary>
    /// Result set shared by the methods of one request. ExportTransaction fills it from the export
    /// procedure, CreateXML_Format and WriteFile run their insert procedure through Fill on the
    /// same set, and BindGrid resets it first, so table indexes read after a Fill depend on what
    /// was already loaded in the request.
    /// </summary>
    DataSet ds = new DataSet();
    string ExportedFileName = "";
    /// <summary>
    /// Physical path of the last written export. Fields are rebuilt on every request, so it is
    /// copied to ViewState["ExportedFilePath"] for the later download postback to find.
    /// </summary>
    public string ExportedFilePath = "";
    /// <summary>
    /// Helper used for the page access check, the server date, single-column lookups and ad hoc
    /// queries; WriteFile and CreateXML_Format use it to read exchange codes and global settings.
    /// </summary>
    DBEngine oDBEngine = new DBEngine(string.Empty);
    GenericStoreProcedure oGenericStoreProcedure;
    GenericMethod oGenericMethod;
    string accid;
    string cmbpid;
    string SourceClientID;
    string dpid;
    string client_id;
    string trans_date;
    string exec_date;
    string batch_num;
    string param_batch;
    string operator_id;
    /// <summary>
    /// Parts of txtAccName_hidden split on '~': index 0 is the account id, 1 the DP id, 2 the
    /// client id and 3 the value kept as cmbpid. At least four parts are needed or the indexing
    /// throws.
    /// </summary>
    string[] strParams;
    public string ExportedFilePath_Download;
    /// <summary>
    /// Set by each export branch and by CreateXML_Format. It keeps its default false when no branch
    /// writes, and ExportTransaction then shows the error label.
    /// </summary>
    private bool FileWritten;
    string batch_print;
    string slip_print;
    string type;
    string seg;
    #endregion
    #region Page Events
    /// <summary>
    /// Runs the page access check against the requested URL on the first load only; postbacks skip
    /// it.
    /// </summary>
    protected void Page_PreInit(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            string PageUrl = System.Web.HttpContext.Current.Request.Url.ToString();
            oDBEngine.Call_CheckPageaccessebility(PageUrl);
        }
    }
    protected void Page_Load(object sender, EventArgs e)
    {
        // A missing user id only queues the client SignOff script; the rest of Page_Load still
        // runs on this request.
        if (System.Web.HttpContext.Current.Session["userid"] == null)
        {
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "SignOff", "<script>SignOff();</script>");
        }
        // The height script is queued on every request, postbacks included.
        this.Page.ClientScript.RegisterStartupScript(this.GetType(), "Ht", "<script>height();</script>");
        if (!IsPostBack)
        {
            // The IsStartupScriptRegistered guard keeps PageLoad() from being queued twice under
            // the same key.
            if (!ClientScript.IsStartupScriptRegistered("Today"))
            {
                ClientScript.RegisterStartupScript(typeof(System.Web.UI.Page), "Today", "<script>PageLoad();</script>");
            }
            txtAccName.Focus();

            // The date comes from DBEngine rather than the web server clock, and both the
            // transaction date and the execution date start at it.
            DateTime uDate = oDBEngine.GetDate();
            txtDate.Date = uDate;
            txtExecDate.Date = uDate;
            GenericMethod ogen = new GenericMethod();
            // The lookup key is the segment id joined to GS_CDSLOPERATORID by '~', e.g.
            // "7~GS_CDSLOPERATORID" for segment 7; the narration returned is kept in a hidden
            // field for the client.
            hdn_OperatorID.Value = ogen.CallGeneric_ScalerFunction_String("GetGlobalSettingsNarration", Session["UserSegID"].ToString() + "~GS_CDSLOPERATORID");
            
        }
    }
    #endregion
    #region Transaction & Summary Methods
    protected void btnExport_Click(object sender, EventArgs e)
    {
        // Both values come from hidden fields filled on the client. batch_num is later sent as
        // batch_number to Insert_ExportFiles_Demat, unless the option "3" path replaces it with
        // the BatchNo column.
        batch_num = hidNewBatchNum.Value.Trim();
        param_batch = hidBatchToGenerate.Value;
        ExportTransaction();
    }
    protected void ExportTransaction()
    {
        // Without a session user no branch runs, FileWritten stays false and the label below shows
        // "Error.".
        if (Session["userid"] != null)
        {
            strParams = txtAccName_hidden.Text.Split('~');
            accid = strParams[0];
            dpid = strParams[1];
            // The DP id is kept in ViewState because the encryption checks in WriteFile and
            // CreateXML_Format, and the download branch below, test whether it starts with "IN".
            this.ViewState["EncryptDPId"] = strParams[1];
            client_id = strParams[2];
            cmbpid = strParams[3];
            // The dates become strings here and are parsed back with Convert.ToDateTime below, so
            // both steps use the current culture before the value is sent as yyyy-MM-dd.
            trans_date = txtDate.Date.ToString();
            exec_date = txtExecDate.Date.ToString();
            // The parent folder is created before the nested DematBatch folder, and both checks
            // run on every export.
            if (!Directory.Exists(Server.MapPath("../ExportFiles")))
            {
                Directory.CreateDirectory(Server.MapPath("../ExportFiles"));
            }
            if (!Directory.Exists(Server.MapPath("../ExportFiles/DematBatch")))
            {
                Directory.CreateDirectory(Server.MapPath("../ExportFiles/DematBatch"));
            }
                // Each branch opens this connection only if it is still closed; the using block
                // disposes it when the branch ends.
                using (SqlConnection con = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"]))
                {
                    // Options "1", "2" and "3" need a slip number, while "4", "5" and "6" send
                    // txtEDIS as it is, even when blank. Any other value runs no procedure and
                    // leaves FileWritten false.
                    if (ddlTrans.SelectedValue == "1")   // POA NSDL
                    {
                        oGenericMethod = new GenericMethod();
                        if (txtEDIS.Text.Trim() != string.Empty)
                        {
                            using (SqlDataAdapter da = new SqlDataAdapter("Export_NSDLPOAMargin", con))
                            {
                                // The nine parameters are identical in every branch; only the
                                // procedure name differs between the options.
                                da.SelectCommand.Parameters.AddWithValue("CompanyID", Session["LastCompany"].ToString());
                                da.SelectCommand.Parameters.AddWithValue("FinYear", Session["LastFinYear"].ToString());
                                da.SelectCommand.Parameters.AddWithValue("SegmentID", Session["usersegid"].ToString());
                                da.SelectCommand.Parameters.AddWithValue("AccountID", accid);
                                da.SelectCommand.Parameters.AddWithValue("TrnDate", Convert.ToDateTime(trans_date).ToString("yyyy-MM-dd"));
                                da.SelectCommand.Parameters.AddWithValue("ExecDate", Convert.ToDateTime(exec_date).ToString("yyyy-MM-dd"));
                                da.SelectCommand.Parameters.AddWithValue("MasterSegID", Session["ExchangeSegmentID"].ToString().Trim());
                                da.SelectCommand.Parameters.AddWithValue("SlipNum", txtEDIS.Text);
                                da.SelectCommand.Parameters.AddWithValue("CreateUser", Session["userid"].ToString());
                                da.SelectCommand.CommandType = CommandType.StoredProcedure;
                                // A timeout of 0 lets the procedure run with no time limit.
                                da.SelectCommand.CommandTimeout = 0;
                                if (con.State == ConnectionState.Closed)
                                {
                                    con.Open();
                                }
                                da.Fill(ds);
                                // When isObjNull reports the filled set with these arguments, a
                                // "No Record Found" alert is queued and no file is written.
                                if (oGenericMethod.isObjNull("DS", ds, 1))
                                {
                                    FileWritten = false;
                                    System.Web.UI.ScriptManager.RegisterStartupScript((System.Web.UI.Page)System.Web.HttpContext.Current.Handler, System.Web.HttpContext.Current.GetType(), "edis", "alert('No Record Found!!!');", true);
                                }
                                else
                                {
                                    string path = string.Empty;
                                    // Table 1, row 0, column 0 holds the file name. Table 0 holds
                                    // the content lines, written by GenericMethod.WriteFile to the
                                    // relative path, and its return value becomes FileWritten.
                                    ExportedFileName = ds.Tables[1].Rows[0][0].ToString();
                                    path = "../ExportFiles/DematBatch/" + ExportedFileName;
                                    // The same folder as a physical path, kept so the download
                                    // step can locate the file.
                                    ExportedFilePath = Server.MapPath("../ExportFiles/DematBatch/") + ExportedFileName;
                                    FileWritten = oGenericMethod.WriteFile(ds.Tables[0], path, false);
                                }
                            }
                        }
                        else
                        {
                            // A blank slip number stops option "1" before any database call and
                            // queues the "Slip No Required" alert.
                            FileWritten = false;
                            System.Web.UI.ScriptManager.RegisterStartupScript((System.Web.UI.Page)System.Web.HttpContext.Current.Handler, System.Web.HttpContext.Current.GetType(), "edis", "alert('Slip No Required!!!');", true);
                        }
                    }
					else if (ddlTrans.SelectedValue == "2")
                    {
                        oGenericMethod = new GenericMethod();
                        if (txtEDIS.Text.Trim() != string.Empty)
                        {
                            // Option "2" follows option "1" step for step, with a different
                            // procedure.
                            using (SqlDataAdapter da = new SqlDataAdapter("Export_NSDLPOAMargin_EDPM_Old", con))
                            {
                                da.SelectCommand.Parameters.AddWithValue("CompanyID", Session["LastCompany"].ToString());
                                da.SelectCommand.Parameters.AddWithValue("FinYear", Session["LastFinYear"].ToString());
                                da.SelectCommand.Parameters.AddWithValue("SegmentID", Session["usersegid"].ToString());
                                da.SelectCommand.Parameters.AddWithValue("AccountID", accid);
                                da.SelectCommand.Parameters.AddWithValue("TrnDate", Convert.ToDateTime(trans_date).ToString("yyyy-MM-dd"));
                                da.SelectCommand.Parameters.AddWithValue("ExecDate", Convert.ToDateTime(exec_date).ToString("yyyy-MM-dd"));
                                da.SelectCommand.Parameters.AddWithValue("MasterSegID", Session["ExchangeSegmentID"].ToString().Trim());
                                da.SelectCommand.Parameters.AddWithValue("SlipNum", txtEDIS.Text);
                                da.SelectCommand.Parameters.AddWithValue("CreateUser", Session["userid"].ToString());
                                da.SelectCommand.CommandType = CommandType.StoredProcedure;
                                da.SelectCommand.CommandTimeout = 0;
                                if (con.State == ConnectionState.Closed)
                                {
                                    con.Open();
                                }
                                da.Fill(ds);
                                if (oGenericMethod.isObjNull("DS", ds, 1))
                                {
                                    FileWritten = false;
                                    System.Web.UI.ScriptManager.RegisterStartupScript((System.Web.UI.Page)System.Web.HttpContext.Current.Handler, System.Web.HttpContext.Current.GetType(), "edis", "alert('No Record Found!!!');", true);
                                }
                                else
                                {
                                    string path = string.Empty;
                                    ExportedFileName = ds.Tables[1].Rows[0][0].ToString();
                                    path = "../ExportFiles/DematBatch/" + ExportedFileName;
                                    ExportedFilePath = Server.MapPath("../ExportFiles/DematBatch/") + ExportedFileName;
                                    FileWritten = oGenericMethod.WriteFile(ds.Tables[0], path, false);
                                }
                            }
                        }
                        else
                        {
                            FileWritten = false;
                            System.Web.UI.ScriptManager.RegisterStartupScript((System.Web.UI.Page)System.Web.HttpContext.Current.Handler, System.Web.HttpContext.Current.GetType(), "edis", "alert('Slip No Required!!!');", true);
                        }
                    }
                  
                    else if (ddlTrans.SelectedValue == "4")   // Margin Re-Pledge NSDL
                    {
                        oGenericMethod = new GenericMethod();
                        // Option "4" runs with no slip number check; otherwise it follows the same
                        // fill and write steps.
                        using (SqlDataAdapter da = new SqlDataAdapter("Export_NSDLMarginRepledge_EDPM_Old", con))
                        {
                            da.SelectCommand.Parameters.AddWithValue("CompanyID", Session["LastCompany"].ToString());
                            da.SelectCommand.Parameters.AddWithValue("FinYear", Session["LastFinYear"].ToString());
                            da.SelectCommand.Parameters.AddWithValue("SegmentID", Session["usersegid"].ToString());
                            da.SelectCommand.Parameters.AddWithValue("AccountID", accid);
                            da.SelectCommand.Parameters.AddWithValue("TrnDate", Convert.ToDateTime(trans_date).ToString("yyyy-MM-dd"));
                            da.SelectCommand.Parameters.AddWithValue("ExecDate", Convert.ToDateTime(exec_date).ToString("yyyy-MM-dd"));
                            da.SelectCommand.Parameters.AddWithValue("MasterSegID", Session["ExchangeSegmentID"].ToString().Trim());
                            da.SelectCommand.Parameters.AddWithValue("SlipNum", txtEDIS.Text);
                            da.SelectCommand.Parameters.AddWithValue("CreateUser", Session["userid"].ToString());
                            da.SelectCommand.CommandType = CommandType.StoredProcedure;
                            da.SelectCommand.CommandTimeout = 0;
                            if (con.State == ConnectionState.Closed)
                            {
                                con.Open();
                            }
                            da.Fill(ds);
                            if (oGenericMethod.isObjNull("DS", ds, 1))
                            {
                                FileWritten = false;
                                System.Web.UI.ScriptManager.RegisterStartupScript((System.Web.UI.Page)System.Web.HttpContext.Current.Handler, System.Web.HttpContext.Current.GetType(), "edis", "alert('No Record Found!!!');", true);
                            }
                            else
                            {
                                string path = string.Empty;
                                ExportedFileName = ds.Tables[1].Rows[0][0].ToString();
                                path = "../ExportFiles/DematBatch/" + ExportedFileName;
                                ExportedFilePath = Server.MapPath("../ExportFiles/DematBatch/") + ExportedFileName;
                                FileWritten = oGenericMethod.WriteFile(ds.Tables[0], path, false);
                            }
                        }
                    }
                    
                    else if (ddlTrans.SelectedValue == "5")   // Margin Release NSDL
                    {
                        oGenericMethod = new GenericMethod();
                        // Option "5" has the same shape as option "4", with its own procedure.
                        using (SqlDataAdapter da = new SqlDataAdapter("Export_NSDLMarginRelease_EDPM_Old", con))
                        {
                            da.SelectCommand.Parameters.AddWithValue("CompanyID", Session["LastCompany"].ToString());
                            da.SelectCommand.Parameters.AddWithValue("FinYear", Session["LastFinYear"].ToString());
                            da.SelectCommand.Parameters.AddWithValue("SegmentID", Session["usersegid"].ToString());
                            da.SelectCommand.Parameters.AddWithValue("AccountID", accid);
                            da.SelectCommand.Parameters.AddWithValue("TrnDate", Convert.ToDateTime(trans_date).ToString("yyyy-MM-dd"));
                            da.SelectCommand.Parameters.AddWithValue("ExecDate", Convert.ToDateTime(exec_date).ToString("yyyy-MM-dd"));
                            da.SelectCommand.Parameters.AddWithValue("MasterSegID", Session["ExchangeSegmentID"].ToString().Trim());
                            da.SelectCommand.Parameters.AddWithValue("SlipNum", txtEDIS.Text);
                            da.SelectCommand.Parameters.AddWithValue("CreateUser", Session["userid"].ToString());
                            da.SelectCommand.CommandType = CommandType.StoredProcedure;
                            da.SelectCommand.CommandTimeout = 0;
                            if (con.State == ConnectionState.Closed)
                            {
                                con.Open();
                            }
                            da.Fill(ds);
                            if (oGenericMethod.isObjNull("DS", ds, 1))
                            {
                                FileWritten = false;
                                System.Web.UI.ScriptManager.RegisterStartupScript((System.Web.UI.Page)System.Web.HttpContext.Current.Handler, System.Web.HttpContext.Current.GetType(), "edis", "alert('No Record Found!!!');", true);
                            }
                            else
                            {
                                string path = string.Empty;
                                ExportedFileName = ds.Tables[1].Rows[0][0].ToString();
                                path = "../ExportFiles/DematBatch/" + ExportedFileName;
                                ExportedFilePath = Server.MapPath("../ExportFiles/DematBatch/") + ExportedFileName;
                                FileWritten = oGenericMethod.WriteFile(ds.Tables[0], path, false);
                            }
                        }
                    }
                   
                    else if (ddlTrans.SelectedValue == "6")   // Margin Release NSCCL
                    {
                        oGenericMethod = new GenericMethod();
                        // Option "6" has the same shape as options "4" and "5", with its own
                        // procedure.
                        using (SqlDataAdapter da = new SqlDataAdapter("Export_MarginRelease_NCL", con))
                        {
                            da.SelectCommand.Parameters.AddWithValue("CompanyID", Session["LastCompany"].ToString());
                            da.SelectCommand.Parameters.AddWithValue("FinYear", Session["LastFinYear"].ToString());
                            da.SelectCommand.Parameters.AddWithValue("SegmentID", Session["usersegid"].ToString());
                            da.SelectCommand.Parameters.AddWithValue("AccountID", accid);
                            da.SelectCommand.Parameters.AddWithValue("TrnDate", Convert.ToDateTime(trans_date).ToString("yyyy-MM-dd"));
                            da.SelectCommand.Parameters.AddWithValue("ExecDate", Convert.ToDateTime(exec_date).ToString("yyyy-MM-dd"));
                            da.SelectCommand.Parameters.AddWithValue("MasterSegID", Session["ExchangeSegmentID"].ToString().Trim());
                            da.SelectCommand.Parameters.AddWithValue("SlipNum", txtEDIS.Text);
                            da.SelectCommand.Parameters.AddWithValue("CreateUser", Session["userid"].ToString());
                            da.SelectCommand.CommandType = CommandType.StoredProcedure;
                            da.SelectCommand.CommandTimeout = 0;
                            if (con.State == ConnectionState.Closed)
                            {
                                con.Open();
                            }
                            da.Fill(ds);
                            if (oGenericMethod.isObjNull("DS", ds, 1))
                            {
                                FileWritten = false;
                                System.Web.UI.ScriptManager.RegisterStartupScript((System.Web.UI.Page)System.Web.HttpContext.Current.Handler, System.Web.HttpContext.Current.GetType(), "edis", "alert('No Record Found!!!');", true);
                            }
                            else
                            {
                                string path = string.Empty;
                                ExportedFileName = ds.Tables[1].Rows[0][0].ToString();
                                path = "../ExportFiles/DematBatch/" + ExportedFileName;
                                ExportedFilePath = Server.MapPath("../ExportFiles/DematBatch/") + ExportedFileName;
                                FileWritten = oGenericMethod.WriteFile(ds.Tables[0], path, false);
                            }
                        }
                    }
                    
                   
                    else if (ddlTrans.SelectedValue == "3")   // POA CDSL
                    {
                        // Option "3" adds a debug dump, splits the returned body from the file
                        // name, and rebuilds the file through CreateXML_Format.
                        oGenericMethod = new GenericMethod();
                        if (txtEDIS.Text.Trim() != string.Empty)
                        {
                            using (SqlDataAdapter da = new SqlDataAdapter("Export_CDSLPOAMargin", con))
                            {
                                da.SelectCommand.Parameters.AddWithValue("CompanyID", Session["LastCompany"].ToString());
                                da.SelectCommand.Parameters.AddWithValue("FinYear", Session["LastFinYear"].ToString());
                                da.SelectCommand.Parameters.AddWithValue("SegmentID", Session["usersegid"].ToString());
                                da.SelectCommand.Parameters.AddWithValue("AccountID", accid);
                                da.SelectCommand.Parameters.AddWithValue("TrnDate", Convert.ToDateTime(trans_date).ToString("yyyy-MM-dd"));
                                da.SelectCommand.Parameters.AddWithValue("ExecDate", Convert.ToDateTime(exec_date).ToString("yyyy-MM-dd"));
                                da.SelectCommand.Parameters.AddWithValue("MasterSegID", Session["ExchangeSegmentID"].ToString().Trim());
                                da.SelectCommand.Parameters.AddWithValue("SlipNum", txtEDIS.Text);
                                da.SelectCommand.Parameters.AddWithValue("CreateUser", Session["userid"].ToString());

                                // Each entry is name|db type|size|value|direction. The array is
                                // used only to write the debug script below, not to run the
                                // procedure, and its TrnDate and ExecDate carry the unformatted
                                // date strings.
                                string[] param ={
																"CompanyID"+"|"+ GenericStoreProcedure.ParamDBType.VarChar +"|"+ 10 +"|"+ Session["LastCompany"].ToString() +"|"+ GenericStoreProcedure.ParamType.Input,
                                                    "FinYear"+"|"+ GenericStoreProcedure.ParamDBType.VarChar +"|"+ 10 +"|"+ Session["LastFinYear"].ToString() +"|"+ GenericStoreProcedure.ParamType.Input,
                                                    "SegmentID"+"|"+ GenericStoreProcedure.ParamDBType.VarChar +"|"+ 10 +"|"+ Session["usersegid"].ToString() +"|"+ GenericStoreProcedure.ParamType.Input,
                                                    "AccountID"+"|"+ GenericStoreProcedure.ParamDBType.Int +"|"+ GenericStoreProcedure.ParamDBNull.Null +"|"+ accid +"|"+ GenericStoreProcedure.ParamType.Input,
                                                    "TrnDate"+"|"+ GenericStoreProcedure.ParamDBType.VarChar +"|"+ 30 +"|"+ trans_date +"|"+ GenericStoreProcedure.ParamType.Input,
                                                    "ExecDate"+"|"+ GenericStoreProcedure.ParamDBType.VarChar +"|"+ 30 +"|"+ exec_date +"|"+ GenericStoreProcedure.ParamType.Input,
                                                    "MasterSegID"+"|"+ GenericStoreProcedure.ParamDBType.VarChar +"|"+ 10 +"|"+ Session["ExchangeSegmentID"].ToString() +"|"+ GenericStoreProcedure.ParamType.Input,
                                                    "SlipNum"+"|"+ GenericStoreProcedure.ParamDBType.VarChar +"|"+ 50 +"|"+ txtEDIS.Text +"|"+ GenericStoreProcedure.ParamType.Input,
                                                    "CreateUser"+"|"+ GenericStoreProcedure.ParamDBType.VarChar +"|"+ 10 +"|"+ Session["userid"].ToString() +"|"+ GenericStoreProcedure.ParamType.Input
                                                };
                                oGenericStoreProcedure = new GenericStoreProcedure();
                                oGenericMethod = new GenericMethod();
                                // When the segment's GS_DEBUGSTATE setting is 1, the call text
                                // built from param is saved under ExportFiles/ServerDebugging as
                                // Export_CDSLPOAMargin plus a yyyyMMddHHmmss stamp and .txt,
                                // before the procedure itself runs.
                                if (oGenericMethod.CallGeneric_ScalerFunction_Int("GetGlobalSettingsValue", Session["UserSegID"].ToString() + "~GS_DEBUGSTATE") == 1)
                                {
                                    // A fresh DBEngine supplies the server time used for the debug
                                    // file stamp.
                                    oDBEngine = new DBEngine(string.Empty);
                                    DateTime DebugTime = oDBEngine.GetDate();
                                    string DebugformattedDate = DebugTime.ToString("yyyyMMddHHmmss");
                                    string ErrorfilePath = "../ExportFiles/ServerDebugging/" + "Export_CDSLPOAMargin" + DebugformattedDate + ".txt";
                                    oGenericMethod.WriteFile(oGenericStoreProcedure.PrepareExecuteSpContent(param, "Export_CDSLPOAMargin"), ErrorfilePath, false);
                                }

                                da.SelectCommand.CommandType = CommandType.StoredProcedure;
                                da.SelectCommand.CommandTimeout = 0;
                                if (con.State == ConnectionState.Closed)
                                {
                                    con.Open();
                                }
                                da.Fill(ds);
                                if (oGenericMethod.isObjNull("DS", ds, 1))
                                {
                                    FileWritten = false;
                                    System.Web.UI.ScriptManager.RegisterStartupScript((System.Web.UI.Page)System.Web.HttpContext.Current.Handler, System.Web.HttpContext.Current.GetType(), "edis", "alert('No Record Found!!!');", true);
                                }
                                else
                                {
                                    string path = string.Empty;
                                    // The name from table 1 is read but then replaced by the name
                                    // carried in table 0 a few lines below.
                                    ExportedFileName = ds.Tables[1].Rows[0][0].ToString();
                                    // The first cell of table 0 must hold body~filename: for
                                    // "ABC~F01.txt", OnlyBody is "ABC" and OnlyFileName is
                                    // "F01.txt". The cell is replaced by the body alone so the
                                    // name is not written into the file, and a cell without '~'
                                    // makes index 1 throw.
                                    string OnlyBody = ds.Tables[0].Rows[0][0].ToString().Split('~')[0];
                                    string OnlyFileName = ds.Tables[0].Rows[0][0].ToString().Split('~')[1];
                                    ds.Tables[0].Rows[0][0] = OnlyBody;
                                    // AcceptChanges commits the edited cell so the row state is
                                    // Unchanged again before the table is written and serialized.
                                    ds.AcceptChanges();
                                    ExportedFileName = OnlyFileName;

                                    path = "../ExportFiles/DematBatch/" + ExportedFileName;
                                    ExportedFilePath = Server.MapPath("../ExportFiles/DematBatch/") + ExportedFileName;
                                    FileWritten = oGenericMethod.WriteFile(ds.Tables[0], path, false);
                                    // Table 0 must have a BatchNo column; its first value replaces
                                    // the batch number from the hidden field for the registration
                                    // record.
                                    batch_num = ds.Tables[0].Rows[0]["BatchNo"].ToString();
                                    // CreateXML_Format rewrites the same file from the DataSet's
                                    // XML, so the plain write just above is overwritten. It also
                                    // registers the file and may encrypt it.
                                    CreateXML_Format(path, ExportedFileName, ds, "CDSL");
                                }
                            }
                        }
                        else
                        {
                            FileWritten = false;
                            System.Web.UI.ScriptManager.RegisterStartupScript((System.Web.UI.Page)System.Web.HttpContext.Current.Handler, System.Web.HttpContext.Current.GetType(), "edis", "alert('Slip No Required!!!');", true);
                        }
                    }
                
                }
        }
        if (FileWritten)
        {
            // WriteFile or CreateXML_Format set Session["CheckCDSL"] to "T" when they start
            // encryption, and EncryptFilefor_CDSL then stores the encrypted file's path in
            // ViewState. The branch for DP ids not starting with "IN" leaves that path in place,
            // while the other branches store the plain path.
            if (Session["CheckCDSL"] == "T")
            {
                if (this.ViewState["EncryptDPId"].ToString().StartsWith("IN"))
                {
                    this.ViewState["ExportedFilePath"] = ExportedFilePath;
                    // Download() on the client posts back to btnDownload_Click, which reads the
                    // path stored in ViewState.
                    System.Web.UI.ScriptManager.RegisterStartupScript((System.Web.UI.Page)System.Web.HttpContext.Current.Handler, System.Web.HttpContext.Current.GetType(), "d", "Download();", true);

                }
                else
                {
                    System.Web.UI.ScriptManager.RegisterStartupScript((System.Web.UI.Page)System.Web.HttpContext.Current.Handler, System.Web.HttpContext.Current.GetType(), "d", "Download();", true);
                }

            }
            else
            {
                this.ViewState["ExportedFilePath"] = ExportedFilePath;
                 System.Web.UI.ScriptManager.RegisterStartupScript((System.Web.UI.Page)System.Web.HttpContext.Current.Handler, System.Web.HttpContext.Current.GetType(), "d", "Download();", true);
            }
        }
        else
        {
            // This covers every failed case: no session user, a missing slip number, no records,
            // or a write that returned false.
            lblMessage.Text = "Error.";
        }
    }
    /// <summary>
    /// Writes the DataSet as a text file whose table order and line endings depend on type, then
    /// applies the encryption setting and records the file through Insert_ExportFiles_Demat. Any
    /// exception from the writing, the lookups or the insert is caught and returns false.
    /// </summary>
    protected bool WriteFile(DataSet ds, string ExportedFilePath, string type)
    {
        try
        {
            // This local dpid hides the field. Each type sets it, and it is sent as DpID in the
            // record below.
            string dpid = string.Empty;
            // The false argument overwrites any existing file at the path instead of appending to
            // it.
            using (System.IO.StreamWriter sw = new StreamWriter(ExportedFilePath, false))
            {
                if (type == "NSDL" || type == "NSDL-EKOOL")
                {
                    dpid = this.dpid;
                    // Index 1 of ddlselectfile wraps the NSDL output in "{}" lines at the start
                    // and at the end.
                    if (ddlselectfile.SelectedIndex == 1)
                    {
                        sw.Write("{}");
                        sw.Write(sw.NewLine);
                    }
                    // NSDL layout: header rows from the second-to-last table, detail rows from
                    // tables 0 to Count-3, then trailer rows from the last table, which NSDL-EKOOL
                    // leaves out. Null cells are skipped, not padded.
                    int columns = ds.Tables[ds.Tables.Count - 2].Columns.Count;
                    foreach (DataRow dr in ds.Tables[ds.Tables.Count - 2].Rows)
                    {
                        for (int i = 0; i < columns; i++)
                        {
                            if (!Convert.IsDBNull(dr[i]))
                            {
                                sw.Write(dr[i]);
                            }
                        }
                        sw.Write(sw.NewLine);
                    }
                    // opt2 is the zero prefix for the running order number: five zeros for
                    // DPM(Old), six for E-DPM, and none for any other version.
                    string opt2 = "";
                    if (ddlVersion.SelectedValue == "DPM(Old)")
                    {
                        opt2 = "00000";
                    }
                    else if (ddlVersion.SelectedValue == "E-DPM")
                    {
                        opt2 = "000000";
                    }
                    string rpt2 = "";
                    string finalOrderno;
                    // Ordercount runs across all detail tables, not per table, so numbering
                    // continues from one table to the next.
                    int Ordercount = 0;

                    for (int n = 0; n < (ds.Tables.Count - 2); n++)
                    {
                        columns = ds.Tables[n].Columns.Count;
                        foreach (DataRow dr in ds.Tables[n].Rows)
                        {
                            if (type != "NSDL-EKOOL")
                            {
                                // Only rows with a non-null first cell advance the counter. With
                                // DPM(Old) and a count of 7, finalOrderno is "000007" and its last
                                // five characters give "00007"; with E-DPM it is "0000007", giving
                                // "000007". At 123456 under DPM(Old) the result is "23456",
                                // because only the last five digits are kept.
                                if (!Convert.IsDBNull(dr[0]))
                                {
                                    Ordercount = Ordercount + 1;
                                    finalOrderno = opt2 + Ordercount;
                                    if (ddlVersion.SelectedValue == "DPM(Old)")
                                    {
                                        rpt2 = finalOrderno.Substring(finalOrderno.Length - 5, 5);
                                    }
                                    else if (ddlVersion.SelectedValue == "E-DPM")
                                    {
                                        rpt2 = finalOrderno.Substring(finalOrderno.Length - 6, 6);
                                    }
                                    // The first cell is written without the order number; the
                                    // number follows the second cell instead.
                                    sw.Write(dr[0]);
                                }
                            }
                            else
                            {
                                // rpt2 is assigned only in the non-EKOOL branch, so here it still
                                // holds its initial empty string and nothing is appended.
                                if (!Convert.IsDBNull(dr[0]))
                                {
                                    sw.Write(dr[0]);
                                    sw.Write(rpt2);
                                }
                            }
                            // The second cell is followed by the current order number, e.g.
                            // "00007". Every row must have at least two columns because dr[1] is
                            // read unconditionally.
                            if (!Convert.IsDBNull(dr[1]))
                            {
                                sw.Write(dr[1]);
                                sw.Write(rpt2);
                            }
                            // Cells from index 2 onward are written in column order with no
                            // separators.
                            for (int i = 2; i < columns; i++)
                            {
                                if (!Convert.IsDBNull(dr[i]))
                                {
                                    sw.Write(dr[i]);
                                }
                            }
                            sw.Write(sw.NewLine);
                        }
                    }
                    // The trailer comes from the last table and is written for NSDL only, not for
                    // NSDL-EKOOL.
                    if (type != "NSDL-EKOOL")
                    {
                        columns = ds.Tables[ds.Tables.Count - 1].Columns.Count;
                        foreach (DataRow dr in ds.Tables[ds.Tables.Count - 1].Rows)
                        {
                            for (int i = 0; i < columns; i++)
                            {
                                if (!Convert.IsDBNull(dr[i]))
                                {
                                    sw.Write(dr[i]);
                                }
                            }
                            sw.Write(sw.NewLine);
                        }
                    }

                    if (ddlselectfile.SelectedIndex == 1)
                    {
                        sw.Write("{}");
                        sw.Write(sw.NewLine);
                    }
                }
                else if (type == "CDSL")
                {
                    dpid = this.dpid;
                    // CDSL layout: tables from Count-2 down to 0, so with four tables the order is
                    // 2, 1, 0 and the last table is left out. Lines end with '\n' regardless of
                    // platform.
                    for (int n = ds.Tables.Count - 2; n >= 0; n--)
                    {
                        int columns = ds.Tables[n].Columns.Count;
                        foreach (DataRow dr in ds.Tables[n].Rows)
                        {
                            for (int i = 0; i < columns; i++)
                            {
                                if (!Convert.IsDBNull(dr[i]))
                                {
                                    sw.Write(dr[i]);
                                }
                            }
                            sw.Write('\n');
                        }
                    }
                }
                else if (type == "POA-NSDL")
                {
                    // POA-NSDL takes the DP id from the first cell of the company's NSDL TM code
                    // lookup and writes tables in the order 1, 0, 2, so at least three tables are
                    // required.
                    string[,] tmCode = oDBEngine.GetFieldValue("tbl_master_companyExchange", "Ltrim(Rtrim(exch_TMCode))", "exch_compId='" + Session["LastCompany"].ToString().Replace("'", "''") + "' and exch_membershipType='NSDL'", 1);
                    dpid = tmCode[0, 0];
                    foreach (int n in new int[] { 1, 0, 2 })
                    {
                        int columns = ds.Tables[n].Columns.Count;
                        foreach (DataRow dr in ds.Tables[n].Rows)
                        {
                            for (int i = 0; i < columns; i++)
                            {
                                if (!Convert.IsDBNull(dr[i]))
                                {
                                    sw.Write(dr[i]);
                                }
                            }
                            sw.Write(sw.NewLine);
                        }
                    }
                }
                else if (type == "POA-CDSL")
                {
                    // POA-CDSL uses the CDSL TM code and writes table 1, then table 0, with '\n'
                    // line endings.
                    string[,] tmCode = oDBEngine.GetFieldValue("tbl_master_companyExchange", "Ltrim(Rtrim(exch_TMCode))", "exch_compId='" + Session["LastCompany"].ToString().Replace("'", "''") + "' and exch_membershipType='CDSL'", 1);
                    dpid = tmCode[0, 0];
                    for (int n = 1; n >= 0; n--)
                    {
                        int columns = ds.Tables[n].Columns.Count;
                        foreach (DataRow dr in ds.Tables[n].Rows)
                        {
                            for (int i = 0; i < columns; i++)
                            {
                                if (!Convert.IsDBNull(dr[i]))
                                {
                                    sw.Write(dr[i]);
                                }
                            }
                            sw.Write('\n');
                        }
                    }
                }
                else if (type == "SPICE")
                {
                    // SPICE writes the POA-NSDL layout between "{}" lines; the closing "{}" has no
                    // line break after it.
                    sw.Write("{}");
                    sw.Write(sw.NewLine);
                    string[,] tmCode = oDBEngine.GetFieldValue("tbl_master_companyExchange", "Ltrim(Rtrim(exch_TMCode))", "exch_compId='" + Session["LastCompany"].ToString().Replace("'", "''") + "' and exch_membershipType='NSDL'", 1);
                    dpid = tmCode[0, 0];
                    foreach (int n in new int[] { 1, 0, 2 })
                    {
                        int columns = ds.Tables[n].Columns.Count;
                        foreach (DataRow dr in ds.Tables[n].Rows)
                        {
                            for (int i = 0; i < columns; i++)
                            {
                                if (!Convert.IsDBNull(dr[i]))
                                {
                                    sw.Write(dr[i]);
                                }
                            }
                            sw.Write(sw.NewLine);
                        }
                    }
                    sw.Write("{}");
                }
            }
            // The flag is reset to "F" and becomes "T" only when the segment's GS_CDSLENCRYPTION
            // value is "1" and the DP id in ViewState does not start with "IN". The encrypted name
            // then replaces ExportedFileName for the record below.
            Session["CheckCDSL"] = "F";
            // isnull turns a null setting into 0, and a missing setting row leaves encryption off.
            DataTable CheckCDSL = oDBEngine.GetDataTable("select isnull(GlobalSettings_Value,0) from config_globalsettings where GlobalSettings_Name = 'GS_CDSLENCRYPTION' and  GlobalSettings_SegmentID='" + System.Web.HttpContext.Current.Session["usersegid"].ToString().Replace("'", "''") + "'");
            if (CheckCDSL.Rows.Count > 0)
            {
                if (CheckCDSL.Rows[0][0].ToString() == "1" && !this.ViewState["EncryptDPId"].ToString().StartsWith("IN"))
                {
                    Session["CheckCDSL"] = "T";
                    ExportedFileName = EncryptFilefor_CDSL(ExportedFileName);
                }
            }
            // Fill is used only to run Insert_ExportFiles_Demat; any result table it returns is
            // added to ds.
            using (SqlConnection con = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"]))
            {
                using (SqlDataAdapter da = new SqlDataAdapter("Insert_ExportFiles_Demat", con))
                {
                    da.SelectCommand.Parameters.AddWithValue("userid", Session["userid"].ToString());
                    da.SelectCommand.Parameters.AddWithValue("segid", System.Web.HttpContext.Current.Session["usersegid"].ToString());
                    da.SelectCommand.Parameters.AddWithValue("file_type", "Demat Batch");
                    da.SelectCommand.Parameters.AddWithValue("file_name", ExportedFileName);
                    da.SelectCommand.Parameters.AddWithValue("batch_number", batch_num);
                    da.SelectCommand.Parameters.AddWithValue("DpID", dpid);
                    // file_path is relative to the site root and built from the name after any
                    // encryption.
                    da.SelectCommand.Parameters.AddWithValue("file_path", "ExportFiles/DematBatch/" + ExportedFileName);
                    da.SelectCommand.CommandType = CommandType.StoredProcedure;
                    da.SelectCommand.CommandTimeout = 0;
                    if (con.State == ConnectionState.Closed)
                    {
                        con.Open();
                    }
                    da.Fill(ds);
                }
            }
            return true;
        }
        catch (Exception)
        {
            // Any exception is reduced to false, so the caller learns only that the write failed.
            return false;
        }
        
    }
    #endregion
    #region Batch Generation
    protected void btnDownload_Click(Object sender, EventArgs e)
    {
        // The path must already be in ViewState from an earlier export on this page; without it
        // ToString throws.
        ExportedFilePath = this.ViewState["ExportedFilePath"].ToString();
        SaveFile(ExportedFilePath);

    }
    /// <summary>
    /// Streams the file as an attachment, choosing the download name from ViewState["FileExt"]
    /// unless the name marks an encrypted file.
    /// </summary>
    protected void SaveFile(string ExportedFilePath)
    {
        string filePath = ExportedFilePath;
        FileInfo fileInfo = new FileInfo(filePath);
        string ext = string.Empty;
        // Names containing ".enc." come from EncryptFilefor_CDSL and are sent under their own
        // name.
        if (!ExportedFilePath.Contains(".enc."))
        {
            // For a file named "B01", FileExt "SPEED" gives "B01.spd", "CDAS" or "EASIEST" keep
            // "B01", any other value gives "B01.txt", and no FileExt keeps "B01".
            if (this.ViewState["FileExt"] != null)
            {
                if (this.ViewState["FileExt"].ToString() == "CDAS" || this.ViewState["FileExt"].ToString() == "EASIEST")
                {
                    ext = fileInfo.Name;
                }
                else if (this.ViewState["FileExt"].ToString() == "SPEED")
                {
                    ext = fileInfo.Name + ".spd";
                }
                else
                {
                    ext = fileInfo.Name + ".txt";
                }
            }
            else
            {
                ext = fileInfo.Name;
            }
            // If the file does not exist, nothing is streamed and the page renders normally.
            if (fileInfo.Exists)
            {
                Response.Clear();
                Response.AddHeader("Content-Disposition", "attachment;filename=" + ext);
                Response.AddHeader("Content-Length", fileInfo.Length.ToString());
                Response.ContentType = "application/unknown";
                // Flush sends the headers first, and Response.End stops the rest of the page once
                // the file content is written.
                Response.Flush();
                Response.WriteFile(fileInfo.FullName);
                Response.End();
            }
        }
        else
        {
            if (fileInfo.Exists)
            {
                Response.Clear();
                Response.AddHeader("Content-Disposition", "attachment;filename=" + fileInfo.Name);
                Response.AddHeader("Content-Length", fileInfo.Length.ToString());
                Response.ContentType = "application/unknown";
                Response.Flush();
                Response.WriteFile(fileInfo.FullName);
                Response.End();
            }
        }
    }
    #endregion
    #region Grid Related Code's
    /// <summary>
    /// Loads the batch summary for the account, DP id, date and type into the grid; option "1"
    /// skips it entirely.
    /// </summary>
    protected void BindGrid()
    {
        if (ddlTrans.SelectedValue != "1") //POA NSDL
        {
            using (SqlConnection con = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"]))
            {
                using (SqlDataAdapter da = new SqlDataAdapter("sp_Show_DematBatchSummary", con))
                {
                    da.SelectCommand.Parameters.AddWithValue("accid", accid);
                    da.SelectCommand.Parameters.AddWithValue("dpid", dpid);
                    da.SelectCommand.Parameters.AddWithValue("transdate", txtDate.Date.ToString());
                    da.SelectCommand.Parameters.AddWithValue("type", hidType.Value);
                    da.SelectCommand.CommandType = CommandType.StoredProcedure;
                    da.SelectCommand.CommandTimeout = 0;
                    if (con.State == ConnectionState.Closed)
                    {
                        con.Open();
                    }
                    // Reset drops tables loaded earlier in the request so the summary lands at
                    // index 0.
                    ds.Reset();
                    da.Fill(ds);
                }
            }
            // Table 0 feeds the grid. When it has rows, table 1 gives the next batch number and
            // table 2 the account type, so the procedure must return at least three tables.
            gridSummary.DataSource = ds.Tables[0];
            gridSummary.DataBind();
            if (ds.Tables[0].Rows.Count > 0)
            {
                System.Web.UI.ScriptManager.RegisterStartupScript((System.Web.UI.Page)System.Web.HttpContext.Current.Handler, System.Web.HttpContext.Current.GetType(), "e", "ShowTrTd(trNextBatch);", true);
                txtNextBatch.Text = ds.Tables[1].Rows[0][0].ToString();
                this.ViewState["AccountType"] = ds.Tables[2].Rows[0][0].ToString();
            }
            else
            {
                // With no summary rows, the next-batch row is hidden and its text cleared.
                System.Web.UI.ScriptManager.RegisterStartupScript((System.Web.UI.Page)System.Web.HttpContext.Current.Handler, System.Web.HttpContext.Current.GetType(), "f", "HideTrTd(trNextBatch);", true);
                txtNextBatch.Text = "";
            }
        }
    }
    protected void Button1_Click(object sender, EventArgs e)
    {
        // A "No Record" text means the account lookup found nothing. Otherwise the trimmed '~'
        // parts feed BindGrid, which reads the accid and dpid fields.
        if (!txtAccName_hidden.Text.Contains("No Record"))
        {
            strParams = txtAccName_hidden.Text.Split('~');
            accid = strParams[0].Trim();
            dpid = strParams[1].Trim();
            cmbpid = strParams[3].Trim();
            BindGrid();
        }
        else
        {
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "alert", "alert('No Record Found!!!.');", true);
        }
    }
    protected void gridSummary_RowCommand(object sender, GridViewCommandEventArgs e)
    {
        if (e.CommandName == "Select")
        {
            // CommandArgument is taken as the row index within the grid's current rows; cell 1
            // holds the batch and cell 2 the slip.
            int rowIndex = Convert.ToInt32(e.CommandArgument);
            batch_print = gridSummary.Rows[rowIndex].Cells[1].Text.Trim();
            slip_print = gridSummary.Rows[rowIndex].Cells[2].Text.Trim();
            type = hidType.Value;
            seg = System.Web.HttpContext.Current.Session["ExchangeSegmentID"].ToString().Trim();
            string accId = hidAccId.Value.Trim();
            string d = txtDate.Date.ToString();
            // For NSDL types, cell 4 refines type: Intra-Depository and PoolToPool Intra-DP both
            // map to IntraDP-NSDL, Inter-Depository to InterDP-NSDL, and Early PayIn to
            // EarlyPayIn. Cell 3 is checked for InterSettlement only when cell 4 matched none.
            // Other types pass through unchanged.
            if (type == "NSDL" || type == "NSDL-EKOOL")
            {
                if (gridSummary.Rows[rowIndex].Cells[4].Text.Trim() == "Intra-Depository")
                {
                    type = "IntraDP-NSDL";
                }
                else if (gridSummary.Rows[rowIndex].Cells[4].Text.Trim() == "PoolToPool Intra-DP")
                {
                    type = "IntraDP-NSDL";
                }
                else if (gridSummary.Rows[rowIndex].Cells[4].Text.Trim() == "Inter-Depository")
                {
                    type = "InterDP-NSDL";
                }
                else if (gridSummary.Rows[rowIndex].Cells[4].Text.Trim() == "Early PayIn")
                {
                    type = "EarlyPayIn";
                }
                else if (gridSummary.Rows[rowIndex].Cells[3].Text.Trim() == "InterSettlement")
                {
                    type = "InterSettlement-NSDL";
                }
            }
            // A row without a batch number cannot be printed, so an alert asks for batch
            // generation first.
            if (batch_print == "")
            {
                this.Page.ClientScript.RegisterStartupScript(this.GetType(), "batch", "alert('There is no batch generated for these instructions.\\nPlease generate batch, then print.');", true);
            }
            else
            {
                // Values are appended to the query string as they are, and partype carries its
                // quotes literally. The true argument ends this response after the redirect.
                Response.Redirect("frm_Download.aspx?f=download&b=" + batch_print + "&s=" + slip_print + "&t=" + type + "&seg=" + seg + "&partype='Other'" + "&ACID=" + accId + "&Date=" + d + "&ExecDate=" + txtExecDate.Value + "", true);
            }
        }

    }
    #endregion
    /// <summary>
    /// Turns the DataSet into tag text: it writes the XML, strips the table wrappers and
    /// whitespace, puts each "&lt;Tp&gt;" element on its own line, and drops empty elements other
    /// than "&lt;Arf&gt;&lt;/Arf&gt;". It then overwrites the file and applies the same encryption
    /// and registration steps as WriteFile.
    /// </summary>
    private void CreateXML_Format(string savepath, string filename, DataSet ds, string type)
    {
        // WriteXml replaces whatever WriteFile wrote at this path; the file is then read back as
        // text.
        ds.WriteXml(Server.MapPath(savepath));
        FileInfo fileInfo = new FileInfo(Server.MapPath(savepath));

        string body;
        using (StreamReader sr = new StreamReader(fileInfo.ToString()))
        {
            body = sr.ReadToEnd();

            // Removing the wrapper tags, the FileName tags, the empty Arf element and the XML
            // declaration leaves only the column elements with their values.
            body = body.Replace("<Table>", "");
            body = body.Replace("<FileName>", "");
            body = body.Replace("<Arf />", "");
            body = body.Replace("</Table>", "");
            body = body.Replace("</FileName>", "");
            body = body.Replace("<NewDataSet>", "");
            body = body.Replace("</NewDataSet>", "");
            body = body.Replace("</Table1>", "");
            body = body.Replace("<Table1>", "");
            body = body.Replace("<?xml version=\"1.0\" standalone=\"yes\"?>", "");
            // Line breaks are removed so the text is one line before it is split on spaces.
            body = body.Replace("\r\n", "").Replace("\n", "");
            body = body.Replace(" xml:space=\"preserve\"", "");

        }
        // Splitting on spaces and rejoining removes every space except one after the token at
        // index 6. Empty tokens from repeated spaces still count toward that index, so for "a b c
        // d e f g h" the result is "abcdefg h".
        string[] words = body.Split(' ');
        body = "";
        for (int a = 0; a < words.Length; a++)
        {
            if (words[a] != "")
            {
                if (a == 6)
                {
                    body = body + words[a] + " ";
                }
                else
                {
                    body = body + words[a];
                }
            }
        }
        // Collects the start of each "<Tp>" as a comma list that begins with an empty entry, e.g.
        // ",15,80". The loop ends when IndexOf finds no further match.
        int size = body.Length;
        int counter = 0;
        int trimIndex = 0;
        int index;
        string index1 = "";
        while (counter <= size && trimIndex > -1)
        {
            trimIndex = size - counter;
            index = body.IndexOf("<Tp>", counter, trimIndex);
            if (index == -1)
            {
                break;
            }
            else
            {
                counter = index + 1;
                index1 = index1 + ',' + index.ToString();
            }
        }
        string[] indexStr = index1.Split(',');
        // Breaks are inserted from the last position backwards so earlier positions stay valid; j
        // stops at 1 to skip the leading empty entry. Every "<Tp>", including the first, gets a
        // break before it.
        for (int j = (indexStr.Length - 1); j > 0; j--)
        {
            body = body.Insert(Convert.ToInt32(indexStr[j]), "\r\n");
        }
        // A second scan records each "></", where a closing tag follows directly after a '>'.
        counter = 0;
        trimIndex = 0;
        size = body.Length;
        int index2;
        index1 = "";
        while (counter <= size && trimIndex > -1)
        {
            trimIndex = size - counter;
            index2 = body.IndexOf("></", counter, trimIndex);
            if (index2 == -1)
            {
                break;
            }
            else
            {
                counter = index2 + 1;
                index1 = index1 + ',' + index2.ToString();
            }
        }
        string[] indexStr2 = index1.Split(',');
        for (int j = (indexStr2.Length - 1); j > 0; j--)
        {
            string str = "";
            int i = 0;
            // Walks back from the '>' to the '<' of the opening tag. For "<Ab></Ab>", i ends at 4,
            // the start is index-3 and the length is 2*3+3=9, which covers the whole element.
            while (str != "<")
            {
                str = body.Substring(Convert.ToInt32(indexStr2[j]) - i, 1);
                i++;
            }
            // Each such element is removed unless it is "<Arf></Arf>"; working from the end keeps
            // the earlier recorded positions valid.
            if (body.Substring(Convert.ToInt32(indexStr2[j]) - (i - 1), 2 * (i - 1) + 3) != "<Arf></Arf>")
            {
                body = body.Remove(Convert.ToInt32(indexStr2[j]) - (i - 1), 2 * (i - 1) + 3);
            }
        }

        // Line endings are normalized to '\n', and one more is added so the file ends with a line
        // break.
        body = body.Replace("\r\n", "\n");
        body = body + "\n";

        // The reshaped text overwrites the same file at the mapped path.
        StreamWriter w = new StreamWriter(Server.MapPath(savepath));
        w.Write(body);
        w.Close();

        // These assignments mark the rebuilt file as the export for the download step in
        // ExportTransaction.
        ExportedFilePath = Server.MapPath(savepath);
        FileWritten = true;

        string DpId = string.Empty;

        // Only type "POA-CDSL" looks up the CDSL TM code; ExportTransaction passes "CDSL", so the
        // dpid field is used.
        if (type == "POA-CDSL")
        {
            string[,] tmCode = oDBEngine.GetFieldValue("tbl_master_companyExchange", "Ltrim(Rtrim(exch_TMCode))", "exch_compId='" + Session["LastCompany"].ToString().Replace("'", "''") + "' and exch_membershipType='CDSL'", 1);
            DpId = tmCode[0, 0];
        }
        else
        {
            DpId = this.dpid;
        }
        // The same encryption rule as WriteFile: the flag is reset, then set to "T" only when
        // GS_CDSLENCRYPTION is "1" and the DP id does not start with "IN".
        Session["CheckCDSL"] = "F";
        DataTable CheckCDSL = oDBEngine.GetDataTable("select isnull(GlobalSettings_Value,0) from config_globalsettings where GlobalSettings_Name = 'GS_CDSLENCRYPTION' and  GlobalSettings_SegmentID='" + System.Web.HttpContext.Current.Session["usersegid"].ToString().Replace("'", "''") + "'");
        if (CheckCDSL.Rows.Count > 0)
        {
            if (CheckCDSL.Rows[0][0].ToString() == "1" && !this.ViewState["EncryptDPId"].ToString().StartsWith("IN"))
            {
                Session["CheckCDSL"] = "T";
                // The encrypted name replaces filename for the record, and EncryptFilefor_CDSL has
                // already put its path in ViewState.
                filename = EncryptFilefor_CDSL(filename);
            }
        }
        // Fill is used only to run Insert_ExportFiles_Demat, which records the name, batch number
        // and DP id.
        using (SqlConnection con = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"]))
        {
            using (SqlDataAdapter da = new SqlDataAdapter("Insert_ExportFiles_Demat", con))
            {
                da.SelectCommand.Parameters.AddWithValue("userid", Session["userid"].ToString());
                da.SelectCommand.Parameters.AddWithValue("segid", System.Web.HttpContext.Current.Session["usersegid"].ToString());
                da.SelectCommand.Parameters.AddWithValue("file_type", "Demat Batch");
                da.SelectCommand.Parameters.AddWithValue("file_name", filename);
                da.SelectCommand.Parameters.AddWithValue("batch_number", batch_num);
                da.SelectCommand.Parameters.AddWithValue("DpID", DpId);
                da.SelectCommand.Parameters.AddWithValue("file_path", "ExportFiles/DematBatch/" + filename);
                da.SelectCommand.CommandType = CommandType.StoredProcedure;
                da.SelectCommand.CommandTimeout = 0;
                if (con.State == ConnectionState.Closed)
                {
                    con.Open();
                }
                da.Fill(ds);
            }
        }
    }

    /// <summary>
    /// This handler has an empty body, so the selection change does no server work.
    /// </summary>
    protected void DropDownList1_SelectedIndexChanged(object sender, EventArgs e)
    {

    }
    /// <summary>
    /// Streams the file under its own name, without the extension choice that SaveFile makes.
    /// </summary>
    protected void SaveFileCDSL(string ExportedFilePath)
    {
        string filePath = ExportedFilePath;
        FileInfo fileInfo = new FileInfo(filePath);
        if (fileInfo.Exists)
        {
            Response.Clear();
            Response.AddHeader("Content-Disposition", "attachment;filename=" + fileInfo.Name);
            Response.AddHeader("Content-Length", fileInfo.Length.ToString());
            Response.ContentType = "application/unknown";
            Response.Flush();
            Response.WriteFile(fileInfo.FullName);
            Response.End();
        }
    }
    /// <summary>
    /// Runs the program named in Encryption_ExePath on the file in Encryption_FilePath, then finds
    /// the encrypted copy by name and stores its path in ViewState.
    /// </summary>
    private string EncryptFilefor_CDSL(string OnlyFileName)
    {
        // Both values come from appSettings; a missing key makes ToString throw.
        string EncryptionPath = System.Configuration.ConfigurationManager.AppSettings["Encryption_ExePath"].ToString().Trim();
        string EncryptionFilePath = System.Configuration.ConfigurationManager.AppSettings["Encryption_FilePath"].ToString().Trim();
        // Paths containing spaces are quoted so the program receives a single argument.
        if (EncryptionPath.Contains(" "))
        {
            EncryptionPath = "\"" + EncryptionPath + "\"";
        }
        // The name is appended directly, so the folder setting must end with a path separator.
        EncryptionFilePath += OnlyFileName;
        if (EncryptionFilePath.Contains(" "))
        {
            EncryptionFilePath = "\"" + EncryptionFilePath + "\"";
        }
        using (System.Diagnostics.Process ps = new System.Diagnostics.Process())
        {
        ps.StartInfo.FileName = EncryptionPath;
        ps.StartInfo.Arguments = EncryptionFilePath;
        // WaitForExit has no timeout, so the request waits until the program exits.
        ps.Start();
        ps.WaitForExit();
        }

        // Looks for a file whose name contains the original name followed by ".enc.": for
        // "F01.txt", any name containing "F01.txt.enc." matches. The first match in GetFiles order
        // wins, and its path goes into ViewState for SaveFile.
        string folderPath = System.Configuration.ConfigurationManager.AppSettings["Encryption_FilePath"].ToString().Trim();
        DirectoryInfo encryptionFolder = new DirectoryInfo(folderPath);
        FileInfo[] encryptionFiles = encryptionFolder.GetFiles("*.*");
        string compareString = OnlyFileName + ".enc.";
        string strFileName = "";
        foreach (FileInfo file in encryptionFiles)
        {
            if (file.Name.Contains(compareString))
            {
                strFileName = file.Name;
                this.ViewState["ExportedFilePath"] = folderPath + strFileName;
                break;
            }
        }
        // Returns an empty string when no file matches, leaving ViewState unchanged.
        return strFileName;
    }
}
