/*
 * Turns parameter strings of the form "name|type|size|value|direction" into a stored procedure
 * call. Procedure_DataSet binds them as typed SqlParameters on a connection from the
 * DBConnectionDefault app setting and fills a DataSet with every result set.
 * PrepareExecuteSpContent turns the same strings into exec text.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Text;

// Calls a stored procedure whose parameters are written "name|type|size|value|direction"
// (type a ParamDBType, size a number or ParamDBNull.Null for none, direction a ParamType).
public class GenericStoreProcedure
{
    public enum ParamDBType { String = SqlDbType.NVarChar, VarChar = SqlDbType.VarChar, Int = SqlDbType.Int }
    public enum ParamType { Input = ParameterDirection.Input, InputParameter = ParameterDirection.Input }
    public enum ParamDBNull { Null }

    public DataSet Procedure_DataSet(string[] parameters, string procedure)
    {
        DataSet ds = new DataSet();
        using (SqlConnection con = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"]))
        using (SqlDataAdapter da = new SqlDataAdapter(procedure, con))
        {
            da.SelectCommand.CommandType = CommandType.StoredProcedure;
            // A timeout of 0 lets the command run with no time limit.
            da.SelectCommand.CommandTimeout = 0;
            foreach (string parameter in parameters)
            {
                string[] p = parameter.Split('|');
                // The enum name in field 1 maps to the SqlDbType its member equals, so "Int" gives
                // SqlDbType.Int. An unknown name makes Enum.Parse throw, and a string with fewer
                // than five fields fails on indexing.
                SqlParameter sp = da.SelectCommand.Parameters.Add("@" + p[0], (SqlDbType)Convert.ToInt32(Enum.Parse(typeof(ParamDBType), p[1])));
                int size;
                // A size field such as "Null" does not parse, so the parameter keeps the size
                // SqlClient infers from its value.
                if (int.TryParse(p[2], out size))
                    sp.Size = size;
                sp.Value = p[3];
                sp.Direction = (ParameterDirection)Convert.ToInt32(Enum.Parse(typeof(ParamType), p[4]));
            }
            da.Fill(ds);
        }
        return ds;
    }

    // The T-SQL text of the call: exec procedure @name='value',...
    public string PrepareExecuteSpContent(string[] parameters, string procedure)
    {
        StringBuilder sql = new StringBuilder("exec " + procedure);
        for (int i = 0; i < parameters.Length; i++)
        {
            string[] p = parameters[i].Split('|');
            // For example, {"id|Int|Null|O'Neil|Input"} on procedure p gives exec p @id='O''Neil'.
            // The type, size and direction fields are not used here.
            sql.Append((i == 0 ? " @" : ", @") + p[0] + "='" + p[3].Replace("'", "''") + "'");
        }
        return sql.ToString();
    }
}
