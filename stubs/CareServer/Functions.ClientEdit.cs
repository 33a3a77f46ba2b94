// Stand-in for the app's care server (which can't be had): adding and editing service users, the
// sections of Edit Service User and their list rows (protocol §3.2, form JSON).
using System.Globalization;
using System.Text.Json.Nodes;

namespace CareServer;

public static partial class Functions
{
    // The form of one section (client_fields) and, for a service user (DID not 0), its values.
    public static string GetDataTemplate(Req r)
    {
        string type = r.Arg("szType");
        int id = r.Int("DID");
        var fields = Fields(r, type);
        var data = new JsonArray();
        if (id != 0)
        {
            data.Add(Record(id, Values(r, type, id, fields)));
        }
        return Reply.Enc(Form(id, Controls(r, type, fields), data));
    }

    // A service user's rows of a list section (Other Addresses, External Services): one ListControl
    // whose ListColumns entry holds the column controls and the rows.
    public static string GetListControlTemplate(Req r)
    {
        string type = r.Arg("szType");
        int client = r.Int("baseID");
        var fields = Fields(r, type);
        var rows = new JsonArray(r.Db.Rows("select id from client_rows where type = @p0 and client_id = @p1 order by id", type, client)
            .Select(row => (JsonNode)Record(int.Parse(row[0]), Values(r, type, int.Parse(row[0]), fields))).ToArray());
        var list = new JsonObject { ["__DOC_ID"] = "", ["controls"] = Controls(r, type, fields), ["__Data"] = rows };
        var control = new JsonObject { ["Name"] = type, ["Type"] = "ListControl", ["ListColumns"] = new JsonArray(list) };
        return Reply.Enc(Form(client, new JsonArray(control), new JsonArray()));
    }

    // Saves one record: __DOC_ID "0" creates a service user (type clients) or a list row of the
    // service user refID; otherwise it is the service user (sections) or the row (lists) to update.
    public static string SaveRecordEx(Req r)
    {
        string type = r.Arg("type");
        JsonNode record = JsonNode.Parse(r.Dec("data"))[0];
        var names = record["Names"].AsArray().Select(n => (string)n ?? "").ToList();
        var fields = Fields(r, type);
        int id = int.Parse((string)record["__DOC_ID"]);
        if (id == 0 && type == "clients")
        {
            r.Db.Exec("insert into template_1005 (CAREROOMSName) values ('')");
            id = int.Parse(r.Db.Value("select last_insert_rowid()"));
        }
        else if (id == 0)
        {
            r.Db.Exec("insert into client_rows (type, client_id) values (@p0, @p1)", type, r.Int("refID"));
            id = int.Parse(r.Db.Value("select last_insert_rowid()"));
        }
        for (int i = 0; i < fields.Count && i < names.Count; i++)
        {
            Store(r, type, id, i, fields[i][2], names[i]);
        }
        return Reply.Enc("{}");
    }

    // Deletes a row of a list section.
    public static string DeleteRecordEx(Req r)
    {
        string type = r.Arg("type");
        int id = int.Parse((string)JsonNode.Parse(r.Dec("data"))[0]["__DOC_ID"]);
        if (r.Db.Exec("delete from client_rows where id = @p0 and type = @p1", id, type) > 0)
        {
            r.Db.Exec("delete from client_values where type = @p0 and record = @p1", type, id);
        }
        return Reply.Enc("{}");
    }

    // The section's fields in order: name, choices, control type, must complete, edit only.
    static List<string[]> Fields(Req r, string type) =>
        r.Db.Rows("select name, choices, control, must, edit_only from client_fields where type = @p0 order by pos", type);

    static JsonArray Controls(Req r, string type, List<string[]> fields) => new(fields.Select((f, i) =>
    {
        // The service user's area (field 1 of clients) is chosen from the areas.
        var choices = type == "clients" && i == 1
            ? r.Db.Rows("select AREASDESCRIPTION from template_1004 order by AREASDESCRIPTION").Select(a => a[0])
            : f[1].Split('|', StringSplitOptions.RemoveEmptyEntries);
        var control = new JsonObject { ["Name"] = f[0], ["Type"] = f[2], ["Data"] = new JsonArray(choices.Select(c => (JsonNode)c).ToArray()) };
        control["MustComplete"] = f[3] == "1" ? "Yes" : "";
        control["EditOnly"] = f[4] == "1" ? "Yes" : "";
        return (JsonNode)control;
    }).ToArray());

    // One value per field, as the app reads them: the name and area of a service user are its
    // template_1005 row, the photo is client_photos (hex), the rest client_values ("" when unset).
    static List<string> Values(Req r, string type, int id, List<string[]> fields)
    {
        var values = fields.Select((f, i) => r.Db.Value("select value from client_values where type = @p0 and record = @p1 and pos = @p2", type, id, i)).ToList();
        if (type == "clients" && values.Count > 1)
        {
            var row = r.Db.Rows("select CAREROOMSName, CAREROOMSSENSOR from template_1005 where DOC_ID = @p0", id).FirstOrDefault() ?? ["", ""];
            values[0] = row[0];
            values[1] = row[1];
        }
        if (type == "clientpicture" && values.Count > 0)
        {
            values[0] = r.Db.Value("select image from client_photos where client_id = @p0", id);
        }
        return values;
    }

    // Stores one value as it is read back: dates from dd/MM/yyyy to ISO, photos from E(base64) to bytes.
    static void Store(Req r, string type, int id, int pos, string control, string value)
    {
        if (control is "Date" or "CheckDate" or "DateTime" &&
            DateTime.TryParseExact(value.Trim(), ["dd/MM/yyyy", "dd/MM/yyyy HH:mm:ss"], CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
        {
            value = date.ToString(control == "DateTime" ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-dd", CultureInfo.InvariantCulture);
        }
        if (type == "clients" && pos < 2)
        {
            r.Db.Exec($"update template_1005 set {(pos == 0 ? "CAREROOMSName" : "CAREROOMSSENSOR")} = @p0 where DOC_ID = @p1", value, id);
        }
        else if (control == "Image")
        {
            byte[] image = Convert.FromBase64String(Crypto.Decrypt(value));
            r.Db.Exec("delete from client_photos where client_id = @p0", id);
            if (image.Length > 0)
            {
                r.Db.Exec("insert into client_photos (client_id, file, image) values (@p0, 'photo.jpg', @p1)", id, image);
            }
        }
        else
        {
            r.Db.Exec("insert or replace into client_values (type, record, pos, value) values (@p0, @p1, @p2, @p3)", type, id, pos, value);
        }
    }

    static JsonObject Record(int id, List<string> values) =>
        new() { ["__DOC_ID"] = id.ToString(), ["Names"] = new JsonArray(values.Select(v => (JsonNode)v).ToArray()) };

    static string Form(int id, JsonArray controls, JsonArray data) =>
        new JsonObject { ["__DOC_ID"] = id.ToString(), ["controls"] = controls, ["__Data"] = data }.ToJsonString();
}
