/*
 * Lists, adds and edits commodity product master records for the exchange segment held in the
 * session. Page_Load maps the segment to a comma-separated list of product type IDs in
 * Products_ID. Both the grid query and the product type combo splice that list into an IN (...)
 * clause, so the mapping must run before FillGridData or any fetch. Edits and inserts arrive as
 * '~'-separated commands on ASPxCallbackPanel1's callback. Results go back to the browser through
 * cp-prefixed JSProperties such as cpIsInsert, cpIsExists and cpHideShowProductSubType, where "H"
 * or "S" tells client script to hide or show the subtype combo. hdnID carries the product being
 * edited from the Edit command to the Save command.
 */
using System;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.ASPxGridView;
using DevExpress.Web.Demos;
using DataAccessLayer;

public partial class management_frmProductCommodity_iframe : System.Web.UI.Page
{
    /// <summary>
    /// Database access built from the DBConnectionDefault app setting; every fetch and the update
    /// on Save go through it.
    /// </summary>
    DBEngine oDBEngine = new DBEngine(System.Configuration.ConfigurationManager.AppSettings["DBConnectionDefault"]);
    Converter objConverter = new Converter();
    /// <summary>
    /// Comma-separated product type IDs for the current segment, set in Page_Load on every request;
    /// it stays empty for a segment matched by none of the cases below.
    /// </summary>
    string Products_ID = string.Empty;
    protected void Page_Load(object sender, EventArgs e)
    {
        // Throws when the session has no ExchangeSegmentID or it is not an integer. The case sets
        // below do not overlap, so at most one assignment to Products_ID takes effect: segment 6
        // yields "8", 14 yields "10", 22 yields "1,5,8,10,21" and 50 yields "10".
        int SegmentID = Convert.ToInt32(Session["ExchangeSegmentID"].ToString());
        switch (SegmentID)
        {
            #region All Commodity
            case 3:
            case 6:
            case 8:
            case 13:
                Products_ID = "8";
                break;
            #endregion
        }
        if (SegmentID == 14)
        {
            Products_ID = "10";
        }

        switch (SegmentID)
        {
            case 10:
            case 18:
            case 21:
            case 22:
            case 23:
            case 25:
            case 26:
            case 27:
            case 29:
            case 30:
            case 31:
            case 32:
            case 33:
            case 34:
            case 35:
            case 36:
            case 37:
            case 38:
            case 39:
            case 40:
            case 41:
            case 42:
            case 43:
            case 44:
            case 45:
            case 46:
            case 47:
            case 48:
            case 49:
            case 52:
            case 53:
            case 54:
            case 55:
            case 56:
            case 57:
            case 58:
                Products_ID = "1,5,8,10,21";
                break;
            case 7:
            case 9:
            case 11:
            case 12:
            case 17:
            case 24:
            case 50:
            case 51:
                Products_ID = "10";
                break;
        }

        // Registers a client call to height() to run when the page renders.
        ScriptManager.RegisterStartupScript(Page, GetType(), "JSct", "height();", true);

        // The grid is rebound on every request, callbacks included, so its query always uses the
        // current Products_ID; on the first request this runs before the combos below are bound.
        FillGridData();

        if (!IsPostBack && !IsCallback)
        {
            // Fills the type combo, then loads subtypes for its first item, and tells the client
            // to hide the subtype combo when that type has none. Items[0] needs at least one
            // product type row for Products_ID, or indexing throws.
            BindCombo(ddlType, FetchProductType(), "ProductTypeName", "ProductTypeID", 0);
            BindCombo(ddlSubType, FetchProductSubType(Convert.ToInt32(ddlType.Items[0].Value)), "ProductSubTypeName", "ProductSubTypeID", 0);
            if (ddlSubType.Items.Count == 0)
            {
                ASPxCallbackPanel1.JSProperties["cpHideShowProductSubType"] = "H";
            }

        }

    }
    /// <summary>
    /// Builds the grid's select for products whose type is in Products_ID, highest ID first, and
    /// rebinds gridCommodities through sqlCommodity. When the subtype combo has items, the query
    /// joins Master_ProductSubTypes for SubTypeName. Otherwise it returns an empty SubTypeName
    /// column, so the grid sees the same columns either way.
    /// </summary>
    public void FillGridData()
    {
        string strGrd = string.Empty;
        if (ddlSubType.Items.Count > 0)
        {
            strGrd = "select P.Products_ID,P.Products_Name,P.Products_ShortName,P.Products_ProductTypeID,PS.ProductSubType_Name As SubTypeName,P.Products_SectorID,P.Products_DerivedFromID,P.Products_OptionType,P.Products_IndexID From Master_Products P Left Outer Join Master_ProductSubTypes PS On PS.ProductSubType_ID=P.Products_ProductSubTypeID Where P.Products_ProductTypeID IN (" + Products_ID + ") Order By P.Products_ID Desc";
        }
        else
        {

            strGrd = "select P.Products_ID,P.Products_Name,P.Products_ShortName,P.Products_ProductTypeID,'' As SubTypeName,\r\n            P.Products_SectorID,P.Products_DerivedFromID,P.Products_OptionType,P.Products_IndexID From Master_Products P\r\n            Where P.Products_ProductTypeID IN (" + Products_ID + ") Order By P.Products_ID Desc";
        }
        sqlCommodity.SelectCommand = strGrd;
        gridCommodities.DataBind();
    }
    #region Bind Combo
    public void BindCombo(ASPxComboBox DDL, DataTable DT, string Text, string Value)
    {
        DDL.DataSource = DT;
        DDL.TextField = Text;
        DDL.ValueField = Value;
        DDL.DataBind();
    }
    /// <summary>
    /// Same binding as the four-argument overload, then selects the item at SetIndex; every call in
    /// this page passes 0, so the first row becomes the default.
    /// </summary>
    public void BindCombo(ASPxComboBox DDL, DataTable DT, string Text, string Value, int SetIndex)
    {
        DDL.DataSource = DT;
        DDL.TextField = Text;
        DDL.ValueField = Value;
        DDL.DataBind();
        DDL.SelectedIndex = SetIndex;
    }
    /// <summary>
    /// Empties a combo by binding it to no data.
    /// </summary>
    public void BindCombo(ASPxComboBox DDL)
    {
        DDL.DataSource = null;
        DDL.DataBind();
    }
    #endregion

    #region Fill Product Type
    /// <summary>
    /// Product types whose ID is in Products_ID, with trimmed names as ProductTypeName and IDs as
    /// ProductTypeID, the column names passed to BindCombo.
    /// </summary>
    public DataTable FetchProductType()
    {
        return oDBEngine.GetDataTable("Master_ProductTypes", "LTRIM(Rtrim(ProductType_Name)) ProductTypeName,ProductType_ID ProductTypeID", "ProductType_ID in (" + Products_ID + ")");
    }
    #endregion

    #region Fill Product SubType
    /// <summary>
    /// Subtypes applicable to the given product type, as ProductSubTypeName and ProductSubTypeID;
    /// an empty table means the type has no subtypes, and callers then hide the subtype combo.
    /// </summary>
    public DataTable FetchProductSubType(int ProductID)
    {
        return oDBEngine.GetDataTable("Master_ProductSubTypes", "LTRIM(Rtrim(ProductSubType_Name)) ProductSubTypeName,ProductSubType_ID ProductSubTypeID", "ProductSubType_ApplicableType=" + ProductID);
    }
    #endregion

    #region Sql Values
    /// <summary>
    /// Doubles single quotes so a value can sit inside a quoted SQL literal, e.g. O'Neil becomes
    /// O''Neil; null becomes an empty string.
    /// </summary>
    private static string ToSqlText(string value)
    {
        return value == null ? string.Empty : value.Replace("'", "''");
    }
    /// <summary>
    /// Reduces input to an integer string for splicing into SQL: "42" stays "42", while null, "" or
    /// "12abc" fail TryParse and yield "0".
    /// </summary>
    private static string ToSqlNumber(string value)
    {
        int number;
        int.TryParse(value, out number);
        return number.ToString();
    }
    #endregion

    #region Grid Events
    //For Export in different formats
    protected void cmbExport_SelectedIndexChanged(object sender, EventArgs e)
    {
        // cmbExport values 1 to 4 choose PDF, XLS, RTF or CSV output from the grid exporter; any
        // other number does nothing, and a non-numeric value makes int.Parse throw.
        int FileType = int.Parse(cmbExport.SelectedItem.Value.ToString());
        switch (FileType)
        {
            case 1:
                exporter.WritePdfToResponse();
                break;
            case 2:
                exporter.WriteXlsToResponse();
                break;
            case 3:
                exporter.WriteRtfToResponse();
                break;
            case 4:
                exporter.WriteCsvToResponse();
                break;
        }
    }
    protected void gridCommodities_CustomCallback(object sender, ASPxGridViewCustomCallbackEventArgs e)
    {
        // Parameter "s" turns on the filter row and "All" clears the current filter; the data is
        // reloaded in every case.
        if (e.Parameters == "s")
        {
            gridCommodities.Settings.ShowFilterRow = true;
        }
        if (e.Parameters == "All")
        {
            gridCommodities.FilterExpression = string.Empty;
        }
        FillGridData();
    }
    protected void gridCommodities_CustomJSProperties(object sender, ASPxGridViewClientJSPropertiesEventArgs e)
    {
        // Every grid callback returns cpheight set to "error" for the client script to read.
        e.Properties["cpheight"] = "error";
    }
    #endregion
    protected void ASPxCallbackPanel1_Callback(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
    {
        // Resets the result flags first, so a value from an earlier callback is not sent back
        // again.
        ASPxCallbackPanel1.JSProperties["cpIsInsert"] = null;
        ASPxCallbackPanel1.JSProperties["cpHideShowProductSubType"] = null;
        ASPxCallbackPanel1.JSProperties["cpIsExists"] = null;
        DataTable DT = new DataTable();
        string Param = e.Parameter;
        // The parameter has the form command~arg1~arg2, e.g. "Edit~125", "Save~8~3" or
        // "Add_Save~8~null", where "null" means no subtype is selected.
        string[] str = Param.Split('~');
        string CallType = string.Empty;
        if (str.Length > 1)
        {

            if (str[1] != "")
            {
                CallType = str[1];
            }
        }
        if (str[0] == "Edit")
        {

            // Loads one product with its trimmed names, its type name from a subquery and its
            // subtype name from a left join, so a product without a subtype still comes back, with
            // a null SubTypeName. The ID passes through ToSqlNumber, so a non-numeric ID looks up
            // product 0.
            DT = oDBEngine.GetDataTable("(Select Products_ID,Ltrim(Rtrim(Products_Name)) Products_Name,Ltrim(Rtrim(Products_ShortName)) \r\n                Products_ShortName,Products_ProductTypeID,\r\n                (Select Ltrim(Rtrim(ProductType_Name)) from Master_ProductTypes Where ProductType_ID=Products_ProductTypeID) ProductTypeName,\r\n                Products_ProductSubTypeID,Products_SectorID,Products_DerivedFromID,Products_OptionType,\r\n                Products_IndexID From Master_Products Where Products_ID=" + ToSqlNumber(str[1]) + ") T1\r\n                Left Outer Join\r\n                (Select ProductSubType_ID,Ltrim(Rtrim(ProductSubType_Name)) as SubTypeName From Master_ProductSubTypes) T2\r\n                On ProductSubType_ID=Products_ProductSubTypeID", "*");
            if (DT.Rows.Count > 0)
            {
                txtProductName.Text = DT.Rows[0]["Products_Name"].ToString();
                txtShortName.Text = DT.Rows[0]["Products_ShortName"].ToString();
                string ProductTypeID = DT.Rows[0]["Products_ProductTypeID"].ToString();
                string ProductSubTypeID = DT.Rows[0]["Products_ProductSubTypeID"].ToString();
                // A missing subtype reads as blank from DBNull, or as "0" or the text "null"; any
                // of these hides the subtype combo.
                if (ProductSubTypeID == "null" || ProductSubTypeID == "0" || ProductSubTypeID.Trim() == "")
                {
                    ASPxCallbackPanel1.JSProperties["cpHideShowProductSubType"] = "H";
                }
                else
                {
                    ASPxCallbackPanel1.JSProperties["cpHideShowProductSubType"] = "S";
                }
                // The subtype list is rebuilt for the product's own type before its subtype name
                // is put into the combo text.
                BindCombo(ddlSubType, FetchProductSubType(Convert.ToInt32(ProductTypeID)), "ProductSubTypeName", "ProductSubTypeID", 0);
                ddlSubType.Text = DT.Rows[0]["SubTypeName"].ToString();
                ddlType.Text = DT.Rows[0]["ProductTypeName"].ToString();
                // Storing the ID here is what lets a later Save run; Save does nothing while hdnID
                // is empty.
                hdnID.Value = str[1].ToString();
            }
        }
        else if (str[0] == "Save")
        {
            if (hdnID.Value != "")
            {
                // str[1] is the type ID and str[2] is the subtype ID or "null". The edited short
                // name must be unique among other products of the same type, and also of the same
                // subtype when one is given. The comparison uses trimmed text and excludes the
                // product's own row through Products_ID<>hdnID.
                string productTypeID = ToSqlNumber(str[1]);
                string productSubTypeID = string.Empty;
                bool IsExist = false;
                if (str[2] != "null")
                {
                    productSubTypeID = ToSqlNumber(str[2]);
                    DataTable DT2 = oDBEngine.GetDataTable("Master_Products", "*", "Ltrim(Rtrim(Products_ShortName))=Ltrim(Rtrim('" + ToSqlText(txtShortName.Text.Trim()) + "'))\r\n\t\t            AND Products_ProductTypeID=" + productTypeID + " And Products_ProductSubTypeID=" + productSubTypeID + " And Products_ID<>" + ToSqlNumber(hdnID.Value));
                    if (DT2.Rows.Count > 0)
                    {
                        IsExist = true;
                    }
                }
                else
                {
                    DataTable DT2 = oDBEngine.GetDataTable("Master_Products", "*", "Ltrim(Rtrim(Products_ShortName))=Ltrim(Rtrim('" + ToSqlText(txtShortName.Text.Trim()) + "'))\r\n\t\t            AND Products_ProductTypeID=" + productTypeID + " And Products_ID<>" + ToSqlNumber(hdnID.Value));
                    if (DT2.Rows.Count > 0)
                    {
                        IsExist = true;
                    }
                }


                if (!IsExist)
                {
                    // Writes the names, type and subtype to the row named by hdnID; when no
                    // subtype was given, productSubTypeID is still empty and the subtype column is
                    // written as ''.
                    oDBEngine.SetFieldValue("Master_Products", "Products_Name='" + ToSqlText(txtProductName.Text) + "',Products_ShortName='" + ToSqlText(txtShortName.Text.Trim()) + "',\r\n                    Products_ProductTypeID=" + productTypeID + ",Products_ProductSubTypeID='" + productSubTypeID + "'", "Products_ID='" + ToSqlText(hdnID.Value) + "'");
                    ASPxCallbackPanel1.JSProperties["cpIsExists"] = "Successfully Changed And Saved.";



                }
                else
                {
                    ASPxCallbackPanel1.JSProperties["cpIsExists"] = "Product Already Exists.Uable To Save Changes.Please Try Again.";
                }


            }
        }
        else if (str[0] == "Add")
        {

            // Clears the form and rebinds the type and subtype combos the same way as the first
            // page load.
            ASPxCallbackPanel1.JSProperties["cpHideShowProductSubType"] = null;
            txtProductName.Text = string.Empty;
            txtShortName.Text = string.Empty;

            BindCombo(ddlType, FetchProductType(), "ProductTypeName", "ProductTypeID", 0);
            BindCombo(ddlSubType, FetchProductSubType(Convert.ToInt32(ddlType.Items[0].Value)), "ProductSubTypeName", "ProductSubTypeID", 0);
            if (ddlSubType.Items.Count == 0)
            {
                ASPxCallbackPanel1.JSProperties["cpHideShowProductSubType"] = "H";
            }
        }
        else if (str[0] == "Add_Save")
        {
            // Both names must be non-blank after trimming; otherwise the first missing one is
            // reported in cpIsInsert and nothing is saved.
            if (txtProductName.Text.Trim() != string.Empty && txtShortName.Text.Trim() != string.Empty)
            {
                #region SP_Insert_ProductCommodity_Derivative
                // Parallel arrays with one slot per procedure parameter: name, type code "V" or
                // "I", value, and a size that is given only for the "V" parameters.
                String[] paramName = new string[10];
                String[] paramType = new string[10];
                String[] paramValue = new string[10];
                String[] paramSize = new string[10];

                String ProductTypeID = str[1];
                String ProductSubTypeID = str[2];

                paramName[0] = "ProductName";
                paramValue[0] = txtProductName.Text.Trim();
                paramType[0] = "V";
                paramSize[0] = "1000";

                paramName[1] = "ProductShortName";
                paramValue[1] = txtShortName.Text.Trim();
                paramType[1] = "V";
                paramSize[1] = "200";

                paramName[2] = "ProductSubTypeID";
                // A "null" subtype from the client is sent as 0.
                paramValue[2] = ProductSubTypeID != "null" ? ProductSubTypeID : "0";
                paramType[2] = "I";
                paramSize[2] = "";

                paramName[3] = "ProductDerivedFromID";
                // Derived-from, option type, exercise style and commodity XML have no input on
                // this page, so they are sent as 0 or empty; CommOrDerive is fixed to COMMODITY.
                paramValue[3] = "0";
                paramType[3] = "I";
                paramSize[3] = "";

                paramName[4] = "ProductOptionType";
                paramValue[4] = "0";
                paramType[4] = "I";
                paramSize[4] = "";

                paramName[5] = "ProductExerciseStyle";
                paramValue[5] = string.Empty;
                paramType[5] = "V";
                paramSize[5] = "100";

                paramName[6] = "CommodityXML";
                paramValue[6] = string.Empty;
                paramType[6] = "V";
                paramSize[6] = "8000";

                paramName[7] = "CommOrDerive";
                paramValue[7] = "COMMODITY";
                paramType[7] = "V";
                paramSize[7] = "12";

                paramName[8] = "CreateUser";
                // Throws if the session holds no UserID.
                paramValue[8] = Session["UserID"].ToString();
                paramType[8] = "I";
                paramSize[8] = "";


                paramName[9] = "ProductTypeID";
                paramValue[9] = ProductTypeID;
                paramType[9] = "I";
                paramSize[9] = "";

                // Response Values 2-Successfully Saved, 3-Already Exists
                int InserResponse = SQLProcedures.Execute_Return_StoreProcedure("Insert_ProductCommodity_Derivative", paramName, paramType, paramValue, paramSize);
                // Any return value other than 2 or 3 is reported as a generic failure.
                if (InserResponse == 2)
                {
                    ASPxCallbackPanel1.JSProperties["cpIsInsert"] = "Successfully Saved";
                }
                else if (InserResponse == 3)
                {
                    ASPxCallbackPanel1.JSProperties["cpIsInsert"] = "Product Already Exists";
                }
                else
                {
                    ASPxCallbackPanel1.JSProperties["cpIsInsert"] = "There is a Problem To Saving Data..Please Try Again..!!!";
                }
                #endregion
            }
            else
            {
                if (txtProductName.Text.Trim() == string.Empty)
                {
                    ASPxCallbackPanel1.JSProperties["cpIsInsert"] = "Please Enter Product Name!!!";
                }
                else if (txtShortName.Text.Trim() == string.Empty)
                {
                    ASPxCallbackPanel1.JSProperties["cpIsInsert"] = "Please Enter Short Name!!!";
                }
            }
        }
        else if (str[0] == "FillddlProductSubType")
        {
            // Runs when the type combo changes: reloads subtypes for the type selected in the
            // posted combo, and tells the client to show the subtype combo only if some exist.
            ASPxCallbackPanel1.JSProperties["cpHideShowProductSubType"] = null;
            ddlSubType.Items.Clear();
            int ProductTypeID = Convert.ToInt32(ddlType.SelectedItem.Value);

            BindCombo(ddlSubType, FetchProductSubType(ProductTypeID), "ProductSubTypeName", "ProductSubTypeID", 0);
            if (ddlSubType.Items.Count > 0)
            {
                ASPxCallbackPanel1.JSProperties["cpHideShowProductSubType"] = "S";
            }
            else
            {
                ASPxCallbackPanel1.JSProperties["cpHideShowProductSubType"] = "H";
            }
        }
    }
    protected void ddlSubType_Callback(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
    {

    }
}
