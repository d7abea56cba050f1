using System;
using System.IO;
using System.Data;
using System.Text;
using System.Configuration;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using DevExpress.Web.ASPxGridView;
using Aspose.Cells;
 using EO.Web;

public partial class management_frmSebi : System.Web.UI.Page 
{
    protected void Page_PreInit(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {          
                    // This is registered only on the first request, so ShowProgress runs when the
                    // page opens, not after postbacks.
                    Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "ShowProgressScript", "<Script Language='JavaScript'>ShowProgress();</script> ");
        }
    }
    DataTable dt2 = new DataTable();
    string UploadPath = "";
    String readline = string.Empty;
    StringBuilder strBuilder = new StringBuilder();
    DataTable dt = new DataTable();
    DataTable dt1 = new DataTable();
    Converter oconverter = new Converter();
    DBEngine odbengine = new DBEngine(string.Empty);
    String path = "";
    string FilePath = "", FileName = "";
    FileInfo FFIXCSV, securitytxt, IXCSV;
    string[] arr;
    StreamReader strReader;
    string[] part;
    protected void Page_Load(object sender, EventArgs e)
    {
        if (flpImport.PostedFile != null && !string.IsNullOrEmpty(flpImport.PostedFile.FileName))
        {
            // The else branch of ProgressBar1_RunTask reads this value when building the save
            // path.
            hdnfilepath.Value = System.IO.Path.GetFullPath(flpImport.PostedFile.FileName);
        }
    }
  
    protected void btnDownload_Click(object sender, EventArgs e)
    {

    }

    protected void BtnSave_Click(object sender, EventArgs e)
    {
   
    }
    bool flag = false;

    protected void ProgressBar1_RunTask(object sender, ProgressTaskEventArgs e)
    {
          if (flpImport.PostedFile != null)
        {
            // flag is an instance field, so it only prevents saving the upload twice within the
            // same page object.
            if (flag == false)
            {
                if (flpImport.PostedFile.FileName != null)
                {
                    // GetFileName keeps only the bare name, for example "orders.xlsx", so the
                    // client's folder path never reaches the configured save folder.
                    FilePath = System.IO.Path.GetFullPath(flpImport.PostedFile.FileName);
                    FileName = System.IO.Path.GetFileName(FilePath);
                    // UploadPath is only checked and deleted at the end. The upload itself is
                    // written to path.
                    UploadPath = Server.MapPath(ConfigurationManager.AppSettings["SaveCSV"].ToString() + FileName);
                    path = Path.Combine(ConfigurationManager.AppSettings["SaveCSVsql"], FileName);
                    flpImport.PostedFile.SaveAs(path);
                    // hdnPath carries the saved file's location. The workbook below is opened and
                    // overwritten through it.
                    hdnPath.Value = path;
                }
                else
                {
                    // This falls back to the path that Page_Load stored in hdnfilepath.
                    FilePath = hdnfilepath.Value;
                    FileName = System.IO.Path.GetFileName(FilePath);
                    UploadPath = Server.MapPath(ConfigurationManager.AppSettings["SaveCSV"].ToString() + FileName);
                    path = Path.Combine(ConfigurationManager.AppSettings["SaveCSVsql"], FileName );
                    flpImport.PostedFile.SaveAs(path);
                    hdnPath.Value = path;
                }
            }
            flag = true;
            string URL = "", orderdate = "", EntityName = "", Pancard = "", Period = "", NSECircularNo = "", DateofNseCircular = "", OrderofParticulars = "", UrlLink="";
            int RowsInserted = -1; int maxcount = 0;
            Aspose.Cells.Workbook wb = new Aspose.Cells.Workbook(hdnPath.Value);
            Aspose.Cells.Worksheet sheet1 = wb.Worksheets[0];
            // This header rename must run before "." is turned into "," below. Otherwise the
            // header would become "NSE Circular No," and this pattern would no longer match.
            sheet1.Replace("NSE Circular No.", "NSE Circular No");
            sheet1.Replace("'", "");
            sheet1.Replace(">", "");
            sheet1.Replace("<", "");
            sheet1.Replace("&", "");
            sheet1.Replace("?", "");
            sheet1.Replace("/", "");
            sheet1.Replace(".", ",");
            // The cleaned workbook overwrites the saved upload, so every cell read below already
            // lacks these characters and has commas in place of dots.
            wb.Save(hdnPath.Value);
            
            DataTable ddt = new DataTable();
            ddt.Rows.Clear();
            ddt.Columns.Add(new DataColumn("DateofOrder", typeof(string)));
            ddt.Columns.Add(new DataColumn("OrderOfParticulars", typeof(string)));
            ddt.Columns.Add(new DataColumn("EntityIndividualName", typeof(string)));
            ddt.Columns.Add(new DataColumn("Pan", typeof(string)));
            ddt.Columns.Add(new DataColumn("Period", typeof(string)));
            ddt.Columns.Add(new DataColumn("NSECircularNo", typeof(string)));
            ddt.Columns.Add(new DataColumn("DateofNSECircular", typeof(string)));
            ddt.Columns.Add(new DataColumn("UrlLink", typeof(string)));
            // The progress step is one hundredth of the last row index. With MaxRow 1050, Minimum
            // and QResult are both 10, so progress is reported at rows 10, 20, 30 and so on. With
            // fewer than 100 rows the step is 0, and since i starts at 1, no intermediate update
            // fires.
            ProgressBar1.Minimum = sheet1.Cells.MaxRow / 100;
            int URLINDEX = 0;
            int QResult = ProgressBar1.Minimum;
            // Set the progress bar's Maximum property so EO.Web knows
            // when the task is done
            ProgressBar1.Maximum = sheet1.Cells.MaxRow;

            // Row 0 is the header row. MaxRow is the index of the last used row, so the bound is
            // inclusive.
            for (int i = 1; i <= sheet1.Cells.MaxRow; i++)
            {
                 // maxcount is captured once, at the first row, and is compared at the end to
                 // decide whether the saved files are deleted.
                 if (i == 1)
                {
                    maxcount = sheet1.Cells.MaxRow;
                }
                if (i > maxcount)
                {
                    break;
                }
                // All fields are reset for every row, so an empty cell never carries over the
                // value from the previous row.
                orderdate = OrderofParticulars = EntityName = Pancard = Period = NSECircularNo = DateofNseCircular = URL = "";
                if (sheet1.Cells[i, 0].Value != null)
                {
                    orderdate = sheet1.Cells[i, 0].Value.ToString();
                    orderdate = getRidOfUnprintablesAndUnicode(orderdate);
                    orderdate.Replace("'", "&apos;");
                    orderdate.Replace(">", "&gt;");
                    orderdate.Replace("<", "&lt;");
                    orderdate.Replace("&", "&amp;");
                    orderdate.Replace("?", "");
                    orderdate.Replace("/", "");
                    orderdate.Replace(".", ",");
                    orderdate.Replace("&#xA", "");
                    orderdate.Replace("&", "&amp;");
                    orderdate.Replace("<", "&lt;");
                    orderdate.Replace(">", "&gt;");
                    orderdate.Replace("&amp;#10", "");                   
                    orderdate.Replace("&amp;#13", "");                  
                    orderdate.Replace(char.ConvertFromUtf32(13), "");
                    orderdate.Replace(char.ConvertFromUtf32(10), "");
                    orderdate.Trim();
                    orderdate.Normalize();
                }
                if (sheet1.Cells[i, 1].Value != null)
                {
                    OrderofParticulars = sheet1.Cells[i, 1].Value.ToString();
                    OrderofParticulars = getRidOfUnprintablesAndUnicode(OrderofParticulars);
                    OrderofParticulars.Replace("'", "");
                    OrderofParticulars.Replace(">", "");
                    OrderofParticulars.Replace("<", "");
                    OrderofParticulars.Replace("&", "");
                    OrderofParticulars.Replace("?", "");
                    OrderofParticulars.Replace("/", "");
                    OrderofParticulars.Replace(".", ",");
                    OrderofParticulars.Replace("&#xA", "");
                    OrderofParticulars.Replace("&", "&amp;");
                    OrderofParticulars.Replace("<", "&lt;");
                    OrderofParticulars.Replace(">", "&gt;");
                    OrderofParticulars.Replace("&amp;#10", "");                  
                    OrderofParticulars.Replace("&amp;#13", "");                   
                    OrderofParticulars.Replace(char.ConvertFromUtf32(13), "");
                    OrderofParticulars.Replace(char.ConvertFromUtf32(10), "");
                    OrderofParticulars.Trim();
                    OrderofParticulars.Normalize();
                }
                if (sheet1.Cells[i, 2].Value != null)
                {
                    EntityName = sheet1.Cells[i, 2].Value.ToString();
                    EntityName = getRidOfUnprintablesAndUnicode(EntityName);
                    EntityName.Replace("'", "");
                    EntityName.Replace(">", "");
                    EntityName.Replace("<", "");
                    EntityName.Replace("&", "");
                    EntityName.Replace("?", "");
                    EntityName.Replace("/", "");
                    EntityName.Replace(".", ",");
                    EntityName.Replace("&#xA", "");
                    EntityName.Replace("&", "&amp;");
                    EntityName.Replace("<", "&lt;");
                    EntityName.Replace(">", "&gt;");
                    EntityName.Replace("&amp;#10", "");                  
                    EntityName.Replace("&amp;#13", "");                   
                    EntityName.Replace(char.ConvertFromUtf32(13), "");
                    EntityName.Replace(char.ConvertFromUtf32(10), "");
                    EntityName.Trim();
                    EntityName.Normalize();
                }
                if (sheet1.Cells[i, 3].Value != null)
                {
                    Pancard = sheet1.Cells[i, 3].Value.ToString();
                    Pancard = getRidOfUnprintablesAndUnicode(Pancard);
                    Pancard.Replace("'", "");
                    Pancard.Replace(">", "");
                    Pancard.Replace("<", "");
                    Pancard.Replace("&", "");
                    Pancard.Replace("?", "");
                    Pancard.Replace("/", "");
                    Pancard.Replace(".", ",");
                    Pancard.Replace("&#xA", "");
                    Pancard.Replace("&", "&amp;");
                    Pancard.Replace("<", "&lt;");
                    Pancard.Replace(">", "&gt;");
                    Pancard.Replace("&amp;#10", "");                   
                    Pancard.Replace("&amp;#13", "");                  
                    Pancard.Replace(char.ConvertFromUtf32(13), "");
                    Pancard.Replace(char.ConvertFromUtf32(10), "");
                    Pancard.Trim();
                    Pancard.Normalize();
                }
                if (sheet1.Cells[i, 4].Value != null)
                {
                    Period = sheet1.Cells[i, 4].Value.ToString();
                    Period = getRidOfUnprintablesAndUnicode(Period);
                    Period.Replace("'", "");
                    Period.Replace(">", "");
                    Period.Replace("<", "");
                    Period.Replace("&", "");
                    Period.Replace("?", "");
                    Period.Replace("/", "");
                    Period.Replace(".", ",");
                    Period.Replace("&#xA", "");
                    Period.Replace("&", "&amp;");
                    Period.Replace("<", "&lt;");
                    Period.Replace(">", "&gt;");
                    Period.Replace("&amp;#10", "");                  
                    Period.Replace("&amp;#13", "");                    
                    Period.Replace(char.ConvertFromUtf32(13), "");
                    Period.Replace(char.ConvertFromUtf32(10), "");
                    Period.Trim();
                    Period.Normalize();
                }
                if (sheet1.Cells[i, 5].Value != null)
                {
                    NSECircularNo = sheet1.Cells[i, 5].Value.ToString();
                    NSECircularNo = getRidOfUnprintablesAndUnicode(NSECircularNo);
                    NSECircularNo.Replace("'", "");
                    NSECircularNo.Replace(">", "");
                    NSECircularNo.Replace("<", "");
                    NSECircularNo.Replace("&", "");
                    NSECircularNo.Replace("?", "");
                    NSECircularNo.Replace("/", "");
                    NSECircularNo.Replace(".", ",");
                    NSECircularNo.Replace("&#xA", "");
                    NSECircularNo.Replace("&", "&amp;");
                    NSECircularNo.Replace("<", "&lt;");
                    NSECircularNo.Replace(">", "&gt;");
                    NSECircularNo.Replace("&amp;#10", "");                  
                    NSECircularNo.Replace("&amp;#13", "");                    
                    NSECircularNo.Replace(char.ConvertFromUtf32(13), "");
                    NSECircularNo.Replace(char.ConvertFromUtf32(10), "");
                    NSECircularNo.Trim();
                    NSECircularNo.Normalize();
                    // The URL is the display text of the last hyperlink whose area starts on this
                    // row. It is looked up only when the circular number cell has a value, so rows
                    // without one always get an empty URL.
                    for (URLINDEX = 0; URLINDEX < sheet1.Hyperlinks.Count; URLINDEX++)
                    {
                        if (sheet1.Hyperlinks[URLINDEX].Area.StartRow == i)
                        {
                            hdnLink.Value = sheet1.Hyperlinks[URLINDEX].TextToDisplay.ToString();
                            URL = hdnLink.Value.ToString();
                        }
                    }
                   
                   
                }
                if (sheet1.Cells[i, 6].Value != null)
                {
                    DateofNseCircular = sheet1.Cells[i, 6].Value.ToString();
                    DateofNseCircular = getRidOfUnprintablesAndUnicode(DateofNseCircular);
                    DateofNseCircular.Replace("'", "");
                    DateofNseCircular.Replace(">", "");
                    DateofNseCircular.Replace("<", "");
                    DateofNseCircular.Replace("&", "");
                    DateofNseCircular.Replace("?", "");
                    DateofNseCircular.Replace("/", "");
                    DateofNseCircular.Replace(".", ",");
                    DateofNseCircular.Replace("&#xA", "");
                    DateofNseCircular.Replace("&", "&amp;");
                    DateofNseCircular.Replace("<", "&lt;");
                    DateofNseCircular.Replace(">", "&gt;");
                    DateofNseCircular.Replace("&amp;#10", "");                   
                    DateofNseCircular.Replace("&amp;#13", "");                   
                    DateofNseCircular.Replace(char.ConvertFromUtf32(13), "");
                    DateofNseCircular.Replace(char.ConvertFromUtf32(10), "");
                    DateofNseCircular.Trim();
                    DateofNseCircular.Normalize();
                
                }
                // Rows with no entity name are dropped and never reach the XML sent to the
                // database.
                if (EntityName.ToString() != "")
                {
                    DataRow dr2 = ddt.NewRow();
                    dr2["DateofOrder"] = orderdate.ToString();
                    // These calls remove line feeds and the literal texts "Char(10)" and
                    // "Char(13)" before the value is stored.
                    OrderofParticulars = OrderofParticulars.Replace("\n", "").ToString();
                    OrderofParticulars = getRidOfUnprintablesAndUnicode(OrderofParticulars);
                    OrderofParticulars = OrderofParticulars.Replace("Char(10)", "").ToString();
                    OrderofParticulars = OrderofParticulars.Replace("Char(13)", "").ToString();
                    dr2["OrderOfParticulars"] = OrderofParticulars.ToString();
                    EntityName = getRidOfUnprintablesAndUnicode(EntityName);
                    dr2["EntityIndividualName"] = EntityName.ToString();
                    Pancard = getRidOfUnprintablesAndUnicode(Pancard);
                    dr2["Pan"] = Pancard.ToString();
                    Period = getRidOfUnprintablesAndUnicode(Period);
                    dr2["Period"] = Period.ToString();
                    NSECircularNo = getRidOfUnprintablesAndUnicode(NSECircularNo);
                    dr2["NSECircularNo"] = NSECircularNo.ToString();
                    DateofNseCircular = getRidOfUnprintablesAndUnicode(DateofNseCircular);
                    dr2["DateofNSECircular"] = DateofNseCircular.ToString();
                    dr2["UrlLink"] = URL;
                    ddt.Rows.Add(dr2);
                    ddt.AcceptChanges();
                }               
               

                if (i == ProgressBar1.Minimum)
                {

                    // Update progress
                    e.UpdateProgress(RowsInserted++, "Processing....");
                    ProgressBar1.Minimum = ProgressBar1.Minimum + QResult;
                }
            }

          
            SqlConnection objConnection = null;
            SqlCommand objCommand = null;
            // The whole sheet is sent in one call as a single XML parameter. The stored procedure
            // receives either all collected rows or nothing.
            String xmlData = oconverter.ConvertDataTableToXML(ddt);
                try
                {
                    objConnection = new SqlConnection(ConfigurationManager.ConnectionStrings["crmConnectionString"].ConnectionString.ToString());
                    objCommand = new SqlCommand("[xmlDataInsert]", objConnection);
                    objCommand.CommandType = CommandType.StoredProcedure;
                    objCommand.Parameters.AddWithValue("@Data", xmlData);
                    // A missing "userid" session entry throws here inside the try, so it is
                    // reported as "Problem In File!".
                    objCommand.Parameters.AddWithValue("@createuser", System.Web.HttpContext.Current.Session["userid"].ToString());
                    objConnection.Open();
                    // A timeout of 0 lets the command run with no time limit, however large the
                    // sheet is.
                    objCommand.CommandTimeout = 0;
                    objCommand.ExecuteNonQuery();                 
                }
                catch (Exception ex)
                {
                    // CallbackPanel1_Execute compares against this exact text to report failure,
                    // so both places must change together.
                    hdnStatus.Value = "Problem In File!";
                }
                finally
                {
                    objConnection.Close();
                    objConnection.Dispose();
                    objCommand.Dispose();
                }

                QResult = 0;
                e.UpdateProgress(ProgressBar1.Maximum, "Updated Completed.....");
                // Both values come from MaxRow of the same sheet, and only when they agree are the
                // saved files removed.
                if (maxcount == ProgressBar1.Maximum)
                {
                    if (File.Exists(UploadPath))
                    {
                        File.Delete(UploadPath);
                    }
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }
                }

        }
    }
 

    protected void CallbackPanel1_Execute(object sender, CallbackEventArgs e)
    {
        // The client drives the panel with "start" and then "done". Any other parameter changes
        // nothing.
        if (e.Parameter == "start")
        {
            e.Data = "start";
            Label2.Text = "Processing......";
        }
        else if (e.Parameter == "done")
        {
            e.Data = "done";

            // The grid is reloaded only when the import left no failure status.
            if (hdnStatus.Value == "Problem In File!")
            {
                Label2.Text = "Process Not Completed!";
            }
            else
            {
                Label2.Text = "Process Completed!";
                LoadData();
                // The "height();" script is only emitted after a successful import.
                CallbackPanel.Current.RenderScriptBlock("A", "height();", true);
            }
        }
    }

    private void LoadData()
    {
        // Only banned entities whose PAN matches a contact's registered 'Pancard' number are
        // listed. The name is shown as "first middle last[UCC]", and the order date uses style
        // 113.
        DataTable myDT = odbengine.GetDataTable("tbl_master_contactregistration,tbl_master_contact,Master_BannedEntity", "BannedEntity_ID,isnull(cnt_firstName,'')+' '+isnull(cnt_middleName,'')+' '+isnull(cnt_lastName,'')+'['+ isnull(cnt_UCC,'')+']' as CNAME,isnull(cnt_UCC,'') as UCC,Convert(varchar(11),BannedEntity_OrderDate,113) as BannedOrderDate,BannedEntity_BanPeriod as BanPeriod", "crg_cntID=cnt_internalID and crg_type='Pancard' and crg_Number=BannedEntity_PAN");
        // An empty result leaves the grid's previous binding in place and only sets the message.
        if (myDT.Rows.Count > 0)
        {
            GridView1.DataSource = myDT;
            GridView1.DataBind();
        }
        else
        {
            Label1.Text = "No Record Found....";
        }
    }

    protected void CallbackPanel1_DataBinding(object sender, EventArgs e)
    {

    }
    protected void CallbackPanel1_Disposed(object sender, EventArgs e)
    {

    }
    protected void CallbackPanel1_Unload(object sender, EventArgs e)
    {

    }
    protected void btnFire_Click(object sender, EventArgs e)
    {

    }

    /// <summary>
    /// This keeps only characters from 32 to 128 inclusive. Tabs, carriage returns, line feeds and
    /// anything above 128 are dropped, so "Café\n" becomes "Caf". An empty input returns an empty
    /// string.
    /// </summary>
    public string getRidOfUnprintablesAndUnicode(string inpString)
    {
        string outPutString = string.Empty;
        for (int i = 0; i < inpString.Length; i++)
        {
            char ch = inpString[i];
            if (ch >= 32 && ch <= 128)
                outPutString += ch;
        }
        return outPutString;
    }
    protected void GridView1_PageIndexChanging(object sender, GridViewPageEventArgs e)
    {
        // The grid holds no cached data, so every page change queries the database again.
        GridView1.PageIndex = e.NewPageIndex;
        LoadData();
    }
    protected void GridView1_PageIndexChanged(object sender, EventArgs e)
    {

    }
}
