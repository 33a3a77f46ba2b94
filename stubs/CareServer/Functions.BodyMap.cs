// Stand-in for the app's care server (which can't be had): the body map (protocol §3.8, §5.6;
// bodymap, bodymapnotes).
namespace CareServer;

public static partial class Functions
{
    // The 40 areas in their fixed order: [0] name, [1] area ID.
    public static string AndroidBodyMapAreas(Req r) =>
        Reply.Rows(r.Db.Rows("select name, id from bodymap_areas order by position"));

    // The service user's notes: [0] text, [1] area ID, [2] sequence number, [3] note ID.
    public static string AndroidBodyMapNotes(Req r) =>
        Reply.Rows(r.Db.Rows("select text, area_id, seq, id from bodymap_notes where client_id = @p0 order by area_id, seq, id", r.Int("nID")));

    // nNoteID is an area ID: the comments on every note in that area (the app keeps its client's):
    // [0] text, [1] user, [2] time, [3] note ID.
    public static string AndroidBodyMapCommentsFromItem(Req r) =>
        Reply.Rows(r.Db.Rows("select c.text, c.user, c.time, c.note_id from bodymap_comments c join bodymap_notes n on n.id = c.note_id " +
            "where n.area_id = @p0 order by c.time, c.id", r.Int("nNoteID")));

    // szNotes = "text:::areaId:::seq;;;".
    public static string AndroidBodyMapSaveNotesEx(Req r)
    {
        string[] f = r.Dec("szNotes").Split(";;;")[0].Split(":::");
        if (f.Length != 3 || f[0] == "")
        {
            return Reply.Fail;
        }
        r.Db.Exec("insert into bodymap_notes (client_id, area_id, seq, text, user, time) values (@p0, @p1, @p2, @p3, @p4, @p5)",
            r.Int("nID"), f[1], f[2], f[0], r.Dec("szUser"), Now());
        return Reply.Enc("OK");
    }

    // nID = note ID; szComments = "text:::user:::yyyy-MM-dd HH:mm:ss;;;" or "", szPhoto = base64 JPEG or "".
    public static string AndroidBodyMapSaveComments2(Req r)
    {
        string[] f = r.Dec("szComments").Split(";;;")[0].Split(":::");
        string photo = r.Dec("szPhoto");
        if (f.Length != 3 && photo == "")
        {
            return Reply.Fail;
        }
        r.Db.Exec("insert into bodymap_comments (note_id, text, user, time, photo) values (@p0, @p1, @p2, @p3, @p4)",
            r.Int("nID"), f.Length == 3 ? f[0] : "", f.Length == 3 ? f[1] : "", f.Length == 3 ? f[2] : Now(), photo);
        return Reply.Enc("OK");
    }

    static string Now() => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
}
