// Stand-in for the app's care server (which can't be had): database helpers. New SQL takes values as
// bound parameters @p0, @p1, ... in the order given.
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace CareServer;

public static class Sql
{
    public static string ConnectionString(string path, SqliteOpenMode mode = SqliteOpenMode.ReadWrite) =>
        new SqliteConnectionStringBuilder { DataSource = path, Mode = mode }.ToString();

    // Creates the database from schema.sql, schema.*.sql, seed.sql, seed.*.sql in folder, in one transaction.
    public static void Create(string path, string folder)
    {
        var files = new[] { "schema", "seed" }.SelectMany(kind =>
            new[] { Path.Combine(folder, kind + ".sql") }.Concat(
                Directory.GetFiles(folder, kind + ".*.sql").Order(StringComparer.Ordinal)));
        try
        {
            using var db = new SqliteConnection(ConnectionString(path, SqliteOpenMode.ReadWriteCreate));
            db.Open();
            db.Exec("PRAGMA journal_mode=WAL");
            using var transaction = db.BeginTransaction();
            foreach (string file in files)
            {
                db.Exec(File.ReadAllText(file));
            }
            transaction.Commit();
        }
        catch
        {
            SqliteConnection.ClearAllPools();
            File.Delete(path);
            throw;
        }
    }

    static SqliteCommand Command(SqliteConnection db, string sql, object[] args)
    {
        SqliteCommand command = db.CreateCommand();
        command.CommandText = sql;
        for (int i = 0; i < args.Length; i++)
        {
            command.Parameters.AddWithValue("@p" + i, args[i] ?? DBNull.Value);
        }
        return command;
    }

    // All rows of a query, every value as text (NULL -> "").
    public static List<string[]> Rows(this SqliteConnection db, string sql, params object[] args)
    {
        using SqliteCommand command = Command(db, sql, args);
        using SqliteDataReader reader = command.ExecuteReader();
        var rows = new List<string[]>();
        while (reader.Read())
        {
            var row = new string[reader.FieldCount];
            for (int i = 0; i < row.Length; i++)
            {
                row[i] = Text(reader.GetValue(i));
            }
            rows.Add(row);
        }
        return rows;
    }

    // The first column of the first row as text, or "" when there is none.
    public static string Value(this SqliteConnection db, string sql, params object[] args) =>
        db.Rows(sql, args).FirstOrDefault()?[0] ?? "";

    public static int Exec(this SqliteConnection db, string sql, params object[] args)
    {
        using SqliteCommand command = Command(db, sql, args);
        return command.ExecuteNonQuery();
    }

    // Adds values to args and returns their parameter names for an IN (...) list ("" for none).
    public static string In(List<object> args, IEnumerable<string> values) =>
        string.Join(",", values.Select(value =>
        {
            args.Add(value);
            return "@p" + (args.Count - 1);
        }));

    // Integers as plain decimals, blobs as UPPERCASE hex, NULL as "".
    public static string Text(object value) => value switch
    {
        null or DBNull => "",
        byte[] bytes => Convert.ToHexString(bytes),
        _ => Convert.ToString(value, CultureInfo.InvariantCulture),
    };
}
