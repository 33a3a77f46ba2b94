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

    // The service user's general notes, one line per row.
    public static string WindowsCEGeneral(Req r) => Notes(r, "general");

    // The service user's medical notes, one line per row.
    public static string WindowsCEMedical(Req r) => Notes(r, "medical");

    static string Notes(Req r, string kind) =>
        Reply.Rows(r.Db.Rows("select text from client_notes where client_id = @p0 and kind = @p1 order by line", r.Int("nID"), kind));

    // The service user's photo: [0] file name, [1] the image bytes as UPPERCASE hex; ∅ for none.
    public static string WindowsCEClientImageFile(Req r) =>
        Reply.Rows(r.Db.Rows("select file, image from client_photos where client_id = @p0", r.Int("nID")));
}
