using System;
using System.Data;
using System.IO;
using System.Text;
using System.Web;

// Files the pages write, checks on procedure results, and scalar database functions.
public class GenericMethod
{
    // Each row's values, joined, as one line of the file at the page-relative path.
    public bool WriteFile(DataTable table, string path, bool append)
    {
        StringBuilder text = new StringBuilder();
        foreach (DataRow row in table.Rows)
            text.Append(string.Concat(row.ItemArray) + "\r\n");
        return WriteFile(text.ToString(), path, append);
    }

    public bool WriteFile(string text, string path, bool append)
    {
        try
        {
            string file = HttpContext.Current.Server.MapPath(path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            if (append)
                File.AppendAllText(file, text);
            else
                File.WriteAllText(file, text);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    // "DS": true when the DataSet lacks any of its first `tables` tables or one of them has no rows.
    public bool isObjNull(string kind, object obj, int tables)
    {
        DataSet ds = obj as DataSet;
        if (kind != "DS" || ds == null || ds.Tables.Count < tables)
            return true;
        for (int i = 0; i < tables; i++)
            if (ds.Tables[i].Rows.Count == 0)
                return true;
        return false;
    }

    object ScalarFunction(string function, string argument)
    {
        object value = new DBEngine(string.Empty).GetDataTable("select " + function + "('" + argument.Replace("'", "''") + "')").Rows[0][0];
        return value == DBNull.Value ? null : value;
    }

    public int CallGeneric_ScalerFunction_Int(string function, string argument)
    {
        return Convert.ToInt32(ScalarFunction(function, argument));
    }

    public string CallGeneric_ScalerFunction_String(string function, string argument)
    {
        return Convert.ToString(ScalarFunction(function, argument));
    }
}
