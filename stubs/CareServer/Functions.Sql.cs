// Stand-in for the app's care server (which can't be had): GetSQLData, the app's own SELECTs on the
// template_NNNN tables (protocol §3.1, §4.2).
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace CareServer;

public static partial class Functions
{
    // Runs the app's SELECT as given (TID is only a label) on a read-only connection that may read
    // template_NNNN tables and nothing else; anything but a read is refused with the failure form.
    public static string GetSQLData(Req r)
    {
        string sql = r.Dec("szSQL").Trim();
        if (!sql.StartsWith("select", StringComparison.OrdinalIgnoreCase))
        {
            Console.Error.WriteLine($"REFUSED GetSQLData: {sql}");
            return Reply.Fail;
        }
        var readOnly = new SqliteConnectionStringBuilder(r.Db.ConnectionString) { Mode = SqliteOpenMode.ReadOnly, Pooling = false };
        using var db = new SqliteConnection(readOnly.ToString());
        db.Open();
        raw.sqlite3_set_authorizer(db.Handle, (object _, int action, string table, string _, string _, string _) =>
            action is raw.SQLITE_SELECT or raw.SQLITE_FUNCTION
            || action == raw.SQLITE_READ && table.StartsWith("template_", StringComparison.OrdinalIgnoreCase)
                ? raw.SQLITE_OK : raw.SQLITE_DENY, null);
        return Reply.Rows(db.Rows(sql));
    }
}
