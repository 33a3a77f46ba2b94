// Stand-in for the app's care server (which can't be had): the call log and its report
// (protocol §3.11; calllog.xaml.cs, calllogreport.xaml.cs, calllogreportpage.xaml.cs).
using System.Xml.Linq;

namespace CareServer;

public static partial class Functions
{
    // Active staff who work in any of the szAreas areas: "Surname, First", DOC_ID.
    public static string AndroidStaffDataInArea(Req r) => RowsInAreas(r,
        "select CARERSSurname || ', ' || CARERSFirstName, DOC_ID from template_1006 where CARERSFormerResident = 0 and DOC_ID > 0 " +
        "and DOC_ID in (select staff_id from staff_areas where area in ({0})) order by CARERSSurname, CARERSFirstName");

    public static string MultiInsertCallLog(Req r)
    {
        r.Db.Exec("insert into call_log (client_id, client, staff_id, staff, occurred, logged, note, actioned, user, type) " +
            "values (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9)",
            int.Parse(r.Dec("clientid")), r.Dec("client"), int.Parse(r.Dec("staffid")), r.Dec("staff"), r.Dec("dtOccurred"),
            r.Dec("dtLogged"), r.Dec("note"), r.Dec("actioned") == "1" ? 1 : 0, r.Dec("user"), r.Dec("type"));
        return Reply.Enc("OK");
    }

    // The entries that occurred from..to for clients in the areas, of staff empid and client clientid
    // (0 = all), as a <body> table: a bold header row, then one row per entry (the note 7th, widest).
    public static string MultiCallLogWithAreaClientEmp(Req r)
    {
        var args = new List<object> { r.Dec("from"), r.Dec("to"), r.Int("empid"), r.Int("clientid") };
        string areas = Sql.In(args, Areas.Tokens(r.Dec("area")));
        var body = new XElement("body", "");
        if (areas != "")
        {
            var rows = r.Db.Rows("select l.occurred, l.logged, l.client, l.staff, l.type, case l.actioned when 1 then 'Yes' else 'No' end, " +
                "l.note, l.user from call_log l join template_1005 c on c.DOC_ID = l.client_id where l.occurred between @p0 and @p1 " +
                $"and @p2 in (0, l.staff_id) and @p3 in (0, l.client_id) and c.CAREROOMSSENSOR in ({areas}) order by l.occurred", args.ToArray());
            if (rows.Count > 0)
            {
                string[] header = { "Occurred", "Logged", "Client", "Staff", "Type", "Actioned", "Note", "User" };
                body.Add(new XElement("table",
                    new XElement("tr", header.Select(h => new XElement("td", new XAttribute("Column", "Column"), h))),
                    rows.Select(row => new XElement("tr", row.Select(v => new XElement("td", v))))));
            }
        }
        return Reply.Enc(body.ToString(SaveOptions.DisableFormatting));
    }
}
