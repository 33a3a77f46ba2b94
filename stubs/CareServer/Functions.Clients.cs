// Stand-in for the app's care server (which can't be had): the service-user list, notes and photo
// (protocol §3.2).
namespace CareServer;

public static partial class Functions
{
    // Active service users whose area (CAREROOMSSENSOR) is among the szAreas tokens, by name.
    public static string AndroidDataInArea(Req r)
    {
        var args = new List<object>();
        string areas = Sql.In(args, Areas.Tokens(r.Arg("szAreas")));
        if (areas == "")
        {
            return Reply.Empty;
        }
        return Reply.Rows(r.Db.Rows("select CAREROOMSName, DOC_ID from template_1005 where CAREROOMSFormerResident = 0 and DOC_ID > 0 " +
            $"and CAREROOMSSENSOR in ({areas}) order by CAREROOMSName", args.ToArray()));
    }

    // The service user's general notes, one line per row: the room, contacts and doctor lines from the
    // record that Edit Service User saves, then the other stored general lines.
    public static string WindowsCEGeneral(Req r)
    {
        int id = r.Int("nID");
        string Value(string type, string name) => r.Db.Value("select v.value from client_values v join client_fields f " +
            "on f.type = v.type and f.pos = v.pos where v.type = @p0 and v.record = @p1 and f.name = @p2", type, id, name).Trim();
        string Join(params string[] parts) => string.Join(" ", parts.Where(p => p != ""));

        var lines = new List<string[]>();
        string area = r.Db.Value("select CAREROOMSSENSOR from template_1005 where DOC_ID = @p0", id);
        string room = string.Join(", ", new[] { Value("clients", "Room"), area }.Where(p => p != ""));
        if (room != "")
        {
            lines.Add(["Room : " + room]);
        }
        for (int n = 1; n <= 3; n++)
        {
            string type = "clientcontact" + n, relationship = Value(type, "Relationship");
            string contact = Join(Value(type, "Name"), relationship == "" ? "" : "(" + relationship + ")", Value(type, "Phone"));
            if (contact != "")
            {
                lines.Add([$"Contact {n} : {contact}"]);
            }
        }
        string doctor = Join(Value("clientprofessionals", "GP"), Value("clientprofessionals", "GP_Phone"));
        if (doctor != "")
        {
            lines.Add(["Doctor : " + doctor]);
        }
        lines.AddRange(NoteLines(r, "general"));
        return Reply.Rows(lines);
    }

    // The service user's medical notes, one line per row.
    public static string WindowsCEMedical(Req r) => Reply.Rows(NoteLines(r, "medical"));

    static List<string[]> NoteLines(Req r, string kind) =>
        r.Db.Rows("select text from client_notes where client_id = @p0 and kind = @p1 order by line", r.Int("nID"), kind);

    // The service user's photo: [0] file name, [1] the image bytes as UPPERCASE hex; ∅ for none.
    public static string WindowsCEClientImageFile(Req r) =>
        Reply.Rows(r.Db.Rows("select file, image from client_photos where client_id = @p0", r.Int("nID")));
}
