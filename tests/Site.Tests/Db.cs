using Npgsql;

// Reads and writes the site's database directly (PostgreSQL behind the SQL Server stand-in), to check and prepare rows.
public static class Db
{
    /// <summary>
    /// With pooling off, every call opens and fully closes its own connection, so no connection is
    /// held between tests.
    /// </summary>
    const string Conn = "Host=127.0.0.1;Port=5433;Username=postgres;Database=crm;Pooling=false";

    /// <summary>
    /// Gives the first column of the first row, DBNull.Value for SQL NULL and null when there is no
    /// row.
    /// </summary>
    public static object Scalar(string sql)
    {
        using var c = new NpgsqlConnection(Conn);
        c.Open();
        return new NpgsqlCommand(sql, c).ExecuteScalar();
    }

    public static int Exec(string sql)
    {
        using var c = new NpgsqlConnection(Conn);
        c.Open();
        // The number of rows affected.
        return new NpgsqlCommand(sql, c).ExecuteNonQuery();
    }
}
