// Stand-in for the app's care server (which can't be had): care notes (evaluations), care plans,
// care-plan reports and the care-plan file (protocol §3.3).
using System.Globalization;
using System.Xml.Linq;

namespace CareServer;

public static partial class Functions
{
    // The note forms: [0] name, [1] ID, [3] "0" = time fixed to now, [5] "1" = comment required,
    // [6] / [7] "1" = don't show the last choices / texts; [2], [4] unused.
    public static string HCAndroidEvaluations(Req r) =>
        Reply.Rows(r.Db.Rows("select name, id, '', pick_time, '', comment, clear_choices, clear_text from evaluations order by name"));

    // The questions of one form with the service user's answers in the latest note of that form.
    public static string HCEvaluationsItemsFilled(Req r)
    {
        int client = r.Int("nID"), eval = r.Int("nEvalID");
        string[] last = r.Db.Rows("select id, phonetime, staff from evaluation_records where client_id = @p0 and eval_id = @p1 " +
            "order by phonetime desc, id desc limit 1", client, eval).FirstOrDefault() ?? ["0", "", ""];
        var root = new XElement("ITEMS", new XAttribute("LASTDATE", last[1]), new XAttribute("LASTSTAFF", last[2]), "");
        foreach (string[] item in r.Db.Rows("select id, description, dropdown from evaluation_items where eval_id = @p0 order by pos", eval))
        {
            string selection = r.Db.Value("select selection from evaluation_answers where record_id = @p0 and item_id = @p1", last[0], item[0]);
            var element = new XElement("ITEM", new XAttribute("DESCRIPTION", item[1]), new XAttribute("ID", item[0]), new XAttribute("EVALID", eval),
                // Alarm answers come back with the '*' the app adds; the app matches the bare option.
                new XAttribute("DROPDOWN", item[2]), new XAttribute("LASTSELECTION", item[2] == "1" ? selection.TrimEnd('*') : selection));
            if (item[2] == "1")
            {
                element.Add(new XElement("OPTIONS", r.Db.Rows("select description, alarm, relevant from evaluation_options where item_id = @p0 order by pos", item[0])
                    .Select(o => new XElement("OPTION", new XAttribute("DESCRIPTION", o[0]), new XAttribute("ALARM", o[1]), new XAttribute("RELEVANT", o[2])))));
            }
            root.Add(element);
        }
        return Reply.Enc(root.ToString(SaveOptions.DisableFormatting));
    }

    // The service user's care plan for a problem (the form's name with '/' sent as '_'): the active
    // one first, else the latest. [3] plan ID, [4] "1" active.
    public static string AndroidCarePlans(Req r) =>
        Reply.Rows(r.Db.Rows("select problem, date, staff, id, active from care_plans where client_id = @p0 and replace(problem, '/', '_') = @p1 " +
            "order by active desc, date desc, id desc", r.Int("nID"), r.Arg("szProblem")));

    // Stores a note: EvalItems = E(description):::E(selection):::E(item ID):::E(note);;; per question.
    public static string HCAndroidSaveEvalCommentDate(Req r)
    {
        r.Db.Exec("insert into evaluation_records (client_id, eval_id, eval_name, staff, phonetime, actualtime, plan_id, comment) " +
            "values (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)", r.Int("nNameID"), r.Int("nEvalID"), r.Dec("eval"), r.Dec("name"),
            r.Arg("phonetime"), r.Arg("actualtime"), r.Int("nPlanID"), r.Dec("szComment"));
        string record = r.Db.Value("select last_insert_rowid()");
        foreach (string item in r.Arg("EvalItems").Split(";;;", StringSplitOptions.RemoveEmptyEntries))
        {
            string[] part = item.Split(":::").Select(Crypto.Decrypt).ToArray();
            r.Db.Exec("insert into evaluation_answers (record_id, item_id, description, selection, note) values (@p0, @p1, @p2, @p3, @p4)",
                record, int.Parse(part[2]), part[0], part[1], part[3]);
        }
        return Reply.Enc("OK");
    }

    // Report as <body> tables: type 2 the notes of the period, 3 the latest note of each form,
    // 4 the care plans of the period, 5 the latest care plan of each problem. dateTo is the start of
    // the last day, which is included.
    public static string GetCarePlanReport(Req r)
    {
        int client = int.Parse(r.Dec("clientID"));
        string from = r.Dec("dateFrom");
        string to = DateTime.Parse(r.Dec("dateTo"), CultureInfo.InvariantCulture).AddDays(1).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        var body = new XElement("body", "");
        string type = r.Arg("type");
        if (type is "2" or "3")
        {
            string sql = type == "2"
                ? "select id, eval_name, phonetime, staff, comment from evaluation_records where client_id = @p0 and phonetime >= @p1 and phonetime < @p2 order by phonetime, id"
                : "select id, eval_name, phonetime, staff, comment from evaluation_records e where client_id = @p0 and id = (select id from evaluation_records " +
                  "where client_id = e.client_id and eval_id = e.eval_id order by phonetime desc, id desc limit 1) order by eval_name";
            foreach (string[] note in r.Db.Rows(sql, client, from, to))
            {
                body.Add(Table(["Evaluation", "Date", "Staff", "Comments"], [note[1..]]),
                    Table(["Question", "Answer", "Note"], r.Db.Rows("select description, selection, note from evaluation_answers where record_id = @p0 order by rowid", note[0])));
            }
        }
        else if (type is "4" or "5")
        {
            string sql = type == "4"
                ? "select problem, date, staff, need, goals, actions from care_plans where client_id = @p0 and date >= @p1 and date < @p2 order by date, id"
                : "select problem, date, staff, need, goals, actions from care_plans p where client_id = @p0 and id = (select id from care_plans " +
                  "where client_id = p.client_id and problem = p.problem order by active desc, date desc, id desc limit 1) order by problem";
            foreach (string[] plan in r.Db.Rows(sql, client, from, to))
            {
                body.Add(Table(["Care Plan: " + plan[0], "Date", "Staff"], [[plan[1], plan[2]]]),
                    Table(["Need", "Goals", "Actions"], [plan[3..]]));
            }
        }
        return Reply.Enc(body.ToString(SaveOptions.DisableFormatting));
    }

    // A table with a bold header row.
    static XElement Table(string[] header, IEnumerable<string[]> rows) =>
        new("table", new XElement("tr", header.Select(h => new XElement("td", new XAttribute("Column", "Column"), h))),
            rows.Select(row => new XElement("tr", row.Select(v => new XElement("td", v)))));

    // The service user's care-plan file: [0] the bytes as hex, [1] its path; ∅ when there is none.
    public static string CarePlanAttachments(Req r) =>
        Reply.Rows(r.Db.Rows("select data, path from care_plan_files where client_id = @p0", r.Int("id")));
}
