// Stand-in for the app's care server (which can't be had): saving incidents with their child records,
// follow-ups, witness comments and signings (protocol §3.6). The app reads them back through GetSQLData.
namespace CareServer;

public static partial class Functions
{
    // The incident (60090), its cross references and e-mails; %%% in them is the new incident's ID.
    // The reply is the new ID, not encrypted.
    public static string AddIncidentEx(Req r) =>
        SaveIncidentRecords(r, 60090, [60091, 60093, 60094, 60095, 60104, 60105, 60106, 60107, 60118, 60119], null).ToString();

    // A follow-up (60109) and its e-mails; %%% in them is the incident's ID.
    public static string AddFollowUp(Req r)
    {
        SaveIncidentRecords(r, 60109, [60119], "IncidentFollowUpRefId");
        return Reply.Enc("OK");
    }

    // A witness comment (60116) and its e-mails; %%% in them is the incident's ID.
    public static string AddWitnessComments(Req r)
    {
        SaveIncidentRecords(r, 60116, [60119], "WitnessCommentsRefId");
        return Reply.Enc("OK");
    }

    // A signing (60111) and its statutory notifications (60115); %%% in them is the new signing's ID.
    public static string AddSigning(Req r)
    {
        SaveIncidentRecords(r, 60111, [60115], null);
        return Reply.Enc("OK");
    }

    // szSQL = <HEX main>[:::<TID>szSQL=<HEX child>]...:::;;; where each decrypts to Col:::value;;;...
    // Inserts the main record into template_<table>, then each child into template_<TID> (only the
    // tables given) with %%% replaced by the new main ID, or by the main record's refColumn value.
    static long SaveIncidentRecords(Req r, int table, int[] children, string refColumn)
    {
        string[] tokens = r.Arg("szSQL").Split(":::");
        using var transaction = r.Db.BeginTransaction();
        Dictionary<string, string> main = IncidentRecord(Crypto.Decrypt(tokens[0]));
        long id = InsertIncidentRecord(r, table, main);
        string replacement = refColumn == null ? id.ToString() : main.GetValueOrDefault(refColumn, "");
        foreach (string token in tokens.Skip(1).Where(t => t.Contains("szSQL=")))
        {
            int at = token.IndexOf("szSQL=");
            int child = int.Parse(token[..at]);
            if (!children.Contains(child))
            {
                throw new InvalidOperationException($"template_{child} is not a child of template_{table}");
            }
            InsertIncidentRecord(r, child, IncidentRecord(Crypto.Decrypt(token[(at + "szSQL=".Length)..]).Replace("%%%", replacement)));
        }
        transaction.Commit();
        return id;
    }

    // Col:::value;;;Col:::value;;; -> columns by name (case-insensitive).
    static Dictionary<string, string> IncidentRecord(string text)
    {
        var record = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (string part in text.Split(";;;"))
        {
            int at = part.IndexOf(":::");
            if (at > 0)
            {
                record[part[..at]] = part[(at + 3)..];
            }
        }
        return record;
    }

    // Inserts the record's values for the columns the table has (names from the table itself, values
    // bound) and returns the new DOC_ID.
    static long InsertIncidentRecord(Req r, int table, Dictionary<string, string> record)
    {
        List<string> columns = r.Db.Rows($"select name from pragma_table_info('template_{table}') where name <> 'DOC_ID'")
            .Select(row => row[0]).Where(record.ContainsKey).ToList();
        var args = new List<object>();
        string values = Sql.In(args, columns.Select(column => record[column]));
        r.Db.Exec($"insert into template_{table} ({string.Join(", ", columns)}) values ({values})", args.ToArray());
        return long.Parse(r.Db.Value("select last_insert_rowid()"));
    }
}
