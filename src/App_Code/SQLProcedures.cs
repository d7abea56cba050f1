using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using DataAccessLayer;

// Stored procedure calls with parallel arrays of parameter names, type codes (V varchar, I int, C char,
// D datetime) and values; a null name ends the list.
public static class SQLProcedures
{
    static SqlDbType DbType(string code)
    {
        switch (code)
        {
            case "I": return SqlDbType.Int;
            case "C": return SqlDbType.Char;
            case "D": return SqlDbType.DateTime;
            default: return SqlDbType.VarChar;
        }
    }

    static SqlCommand Command(string procedure, string[] names, string[] types, string[] values, string[] sizes)
    {
        SqlCommand cmd = new SqlCommand(procedure, new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"]));
        cmd.CommandType = CommandType.StoredProcedure;
        cmd.CommandTimeout = 0;
        for (int i = 0; i < names.Length && names[i] != null; i++)
        {
            SqlParameter p = cmd.Parameters.Add("@" + names[i], DbType(types[i]));
            int size;
            if (sizes != null && int.TryParse(sizes[i], out size))
                p.Size = size;
            p.Value = values[i] == null ? (object)DBNull.Value : values[i];
        }
        return cmd;
    }

    static DataSet Fill(SqlCommand cmd, DataSet ds)
    {
        using (cmd.Connection)
        using (SqlDataAdapter da = new SqlDataAdapter(cmd))
        {
            try { da.Fill(ds); }
            catch (SqlException e)
            {
                // Mono's SqlException.Message gives its errors' text twice (the joined text, then each error): pass them on once.
                string message = "";
                foreach (SqlError error in e.Errors)
                    message += (message == "" ? "" : "\n") + error.Message;
                throw new Exception(message, e);
            }
        }
        return ds;
    }

    // The procedure's result sets, taken as a DataSet, its first table, or that table's row count.
    public static ProcedureResult SelectProcedureArr(string procedure, string[] names, string[] types, string[] values)
    {
        return (ProcedureResult)Fill(Command(procedure, names, types, values, null), new ProcedureResult());
    }

    // The result sets, and the value of one output parameter.
    public static DataSet SelectProcedureArrDS(string procedure, string[] names, string outName, string[] types, string outType, string[] values, ref string output)
    {
        SqlCommand cmd = Command(procedure, names, types, values, null);
        SqlParameter p = cmd.Parameters.Add("@" + outName, DbType(outType), 8000);
        p.Direction = ParameterDirection.Output;
        DataSet ds = Fill(cmd, new DataSet());
        output = Convert.ToString(p.Value);
        return ds;
    }

    // The procedure's RETURN value.
    public static int Execute_Return_StoreProcedure(string procedure, string[] names, string[] types, string[] values, string[] sizes)
    {
        SqlCommand cmd = Command(procedure, names, types, values, sizes);
        SqlParameter p = cmd.Parameters.Add("@RETURN_VALUE", SqlDbType.Int);
        p.Direction = ParameterDirection.ReturnValue;
        using (cmd.Connection)
        {
            cmd.Connection.Open();
            cmd.ExecuteNonQuery();
        }
        return (p.Value as int?) ?? 0;
    }
}

namespace DataAccessLayer
{
    // What SelectProcedureArr answers: its callers take it as a DataSet, a DataTable or an int.
    public class ProcedureResult : DataSet
    {
        public static implicit operator DataTable(ProcedureResult result)
        {
            return result.Tables.Count > 0 ? result.Tables[0] : new DataTable();
        }

        public static implicit operator int(ProcedureResult result)
        {
            return result.Tables.Count > 0 ? result.Tables[0].Rows.Count : 0;
        }
    }
}
