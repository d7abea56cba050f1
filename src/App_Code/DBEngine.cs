using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Web;
using System.Web.UI.WebControls;

// The pages' access to the database: plain SQL built from a table, fields, a where clause and an order.
public class DBEngine
{
    string connectionString;

    public DBEngine(string connectionString)
    {
        // A null or empty argument falls back to the DBConnectionDefault app setting, so new
        // DBEngine(string.Empty) always uses that setting.
        this.connectionString = string.IsNullOrEmpty(connectionString) ? ConfigurationManager.AppSettings["DBConnectionDefault"] : connectionString;
    }

    public DataTable GetDataTable(string sql)
    {
        DataTable dt = new DataTable();
        // Fill opens and closes the adapter's own connection, so no connection stays open after
        // the call.
        using (SqlDataAdapter da = new SqlDataAdapter(sql, connectionString))
            da.Fill(dt);
        return dt;
    }

    public DataTable GetDataTable(string table, string fields)
    {
        return GetDataTable(table, fields, null, null);
    }

    public DataTable GetDataTable(string table, string fields, string where)
    {
        return GetDataTable(table, fields, where, null);
    }

    public DataTable GetDataTable(string table, string fields, string where, string orderBy)
    {
        // A null or empty where or orderBy drops its clause. For example, ("t", "a,b", "x=1",
        // null) gives "select a,b from t where x=1".
        return GetDataTable("select " + fields + " from " + table + (string.IsNullOrEmpty(where) ? "" : " where " + where)
            + (string.IsNullOrEmpty(orderBy) ? "" : " order by " + orderBy));
    }

    // Rows x the first `columns` columns; a single "n" when no row matches.
    public string[,] GetFieldValue(string table, string fields, string where, int columns)
    {
        return GetFieldValue(table, fields, where, columns, null);
    }

    public string[,] GetFieldValue(string table, string fields, string where, int columns, string orderBy)
    {
        DataTable dt = GetDataTable(table, fields, where, orderBy);
        // Callers such as AddItems and GetFieldValue1 test for this one-cell "n" instead of a row
        // count.
        if (dt.Rows.Count == 0)
            return new string[,] { { "n" } };
        // columns must not exceed the number of selected fields, or dt.Rows[r][c] throws.
        string[,] values = new string[dt.Rows.Count, columns];
        for (int r = 0; r < dt.Rows.Count; r++)
            for (int c = 0; c < columns; c++)
                values[r, c] = dt.Rows[r][c].ToString();
        return values;
    }

    // The first row's values; { "n" } when no row matches.
    public string[] GetFieldValue1(string table, string fields, string where, int columns)
    {
        string[,] values = GetFieldValue(table, fields, where, columns);
        // On no rows the width is 1, so the result is { "n" } whatever columns was.
        string[] row = new string[values.GetLength(1)];
        for (int c = 0; c < row.Length; c++)
            row[c] = values[0, c];
        return row;
    }

    // Replaces the items with those of value column 0 and text column 1, the given one selected.
    public void AddDataToDropDownList(string[,] data, DropDownList list, int selectedIndex)
    {
        list.Items.Clear();
        AddItems(data, list);
        // An index past the last item is ignored, and the list keeps its default selection.
        if (selectedIndex < list.Items.Count)
            list.SelectedIndex = selectedIndex;
    }

    // The same, after a first item such as "All".
    public void AddDataToDropDownList(string[,] data, DropDownList list, string firstItem)
    {
        // The items are not cleared here, so each call appends after what the list already holds.
        list.Items.Add(firstItem);
        AddItems(data, list);
    }

    void AddItems(string[,] data, DropDownList list)
    {
        // data needs at least two columns: column 0 gives each item's value and column 1 its text.
        if (data[0, 0] == "n")
            return;
        for (int r = 0; r < data.GetLength(0); r++)
            list.Items.Add(new ListItem(data[r, 1], data[r, 0]));
    }

    int Execute(string sql)
    {
        using (SqlConnection con = new SqlConnection(connectionString))
        using (SqlCommand cmd = new SqlCommand(sql, con))
        {
            con.Open();
            // Gives the number of rows affected. The using blocks close the connection even when
            // this throws.
            return cmd.ExecuteNonQuery();
        }
    }

    public int SetFieldValue(string table, string values, string where)
    {
        return Execute("update " + table + " set " + values + " where " + where);
    }

    public void InsurtFieldValue(string table, string columns, string values)
    {
        Execute("insert into " + table + " (" + columns + ") values (" + values + ")");
    }

    public void DeleteValue(string table, string where)
    {
        Execute("delete from " + table + " where " + where);
    }

    public DateTime GetDate()
    {
        // This is the database server's clock, not the web server's.
        return Convert.ToDateTime(GetDataTable("select getdate()").Rows[0][0]);
    }

    // Session["PageAccess"]: the signed-in user's right ("All", "Add", "Edit", "Delete", "DelAdd") on the menu entry of this page.
    public void Call_CheckPageaccessebility(string pageUrl)
    {
        System.Web.SessionState.HttpSessionState session = HttpContext.Current.Session;
        DataTable dt = new DataTable();
        // The page name is escaped for LIKE ... escape '\'. The quote is doubled for the literal,
        // and the backslash is escaped before %, _ and [ so their added backslashes aren't
        // doubled. For example, "my_page.aspx" becomes "my\_page.aspx".
        string page = Path.GetFileName(new Uri(pageUrl).AbsolutePath).Replace("'", "''").Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_").Replace("[", "\\[");
        // Without a userid, dt stays empty and PageAccess becomes "".
        if (session["userid"] != null)
            dt = GetDataTable("tbl_trans_access inner join tbl_trans_menu on mnu_id=acc_menuId", "acc_access",
                "acc_userId=" + Convert.ToInt32(session["userid"]) + " and (mnu_menuLink like '%/" + page + "' escape '\\' or mnu_menuLink like '%/" + page + "?%' escape '\\')");
        session["PageAccess"] = dt.Rows.Count > 0 ? dt.Rows[0][0].ToString().Trim() : "";
    }

    // The balance (debit positive) of the accounts (a quoted, comma separated list) and, when given, the sub-account,
    // from the journal up to the date (not past the financial year's end), for the company and segment.
    public DataTable OpeningBalanceJournal1(string accountCodes, string subAccount, DateTime finYearEnd, string segment, string company, DateTime date)
    {
        // The day after, used with "<", so every time on the last day counts. For example, 31 Mar
        // at 15:00 gives '2025-04-01'.
        DateTime upTo = (date < finYearEnd ? date : finYearEnd).Date.AddDays(1);
        // accountCodes goes in as given. isnull turns "no matching rows" into a balance of 0.
        return GetDataTable("trans_JournalVoucherDetail inner join trans_JournalVoucher on JournalVoucher_ID=JournalVoucherDetail_JournalVoucherID",
            "isnull(sum(JournalVoucherDetail_AmountDr-JournalVoucherDetail_AmountCr),0) as Balance",
            "JournalVoucherDetail_MainAccountCode in (" + accountCodes + ")"
            + (string.IsNullOrEmpty(subAccount) ? "" : " and JournalVoucherDetail_SubAccountCode='" + subAccount.Replace("'", "''") + "'")
            + " and JournalVoucher_CompanyID='" + company.Replace("'", "''") + "' and JournalVoucher_ExchangeSegmentID='" + segment.Replace("'", "''")
            + "' and JournalVoucher_TransactionDate<'" + upTo.ToString("yyyy-MM-dd") + "'");
    }
}
