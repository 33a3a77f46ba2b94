// Stand-in for the app's care server (which can't be had): risk and health assessments
// (protocol §3.7; RiskAssessmentList, RiskAssessments, RiskAssessmentTab, RiskAssessmentComments).
namespace CareServer;

public static partial class Functions
{
    public static string AndroidRiskAssessmentsWithFilter(Req r) => Assessments(r, 0);

    public static string AndroidHealthAssessmentsWithFilter(Req r) => Assessments(r, 1);

    // The assessments of one kind that apply to the service user: [0] name, [1] eval ID.
    static string Assessments(Req r, int kind) =>
        Reply.Rows(r.Db.Rows("select a.name, a.id from assessments a join assessment_clients c on c.assessment_id = a.id " +
            "where c.client_id = @p0 and a.kind = @p1 order by a.name", r.Int("clientId"), kind));

    // One row a tab: [0] title, [1] item lines (LF), [2] "1" = comment box a line, [3] section ID.
    public static string AndroidRAItems(Req r) =>
        Reply.Rows(r.Db.Rows("select title, lines, comments, id from assessment_sections where assessment_id = @p0 order by position",
            r.Int("nEvalID")));

    // The latest saved assessment: header row [0] card name, [1] staff, [2] date, [3] comment, then one
    // row a ticked line: [0] section ID, [1] description, [2] option, [3] comment.
    public static string AndroidRAClientItems(Req r)
    {
        string[] record = r.Db.Rows("select id, card_name, staff, date, comment from assessment_records " +
            "where client_id = @p0 and assessment_id = @p1 order by id desc limit 1", r.Int("nID"), r.Int("nEvalID")).FirstOrDefault();
        if (record == null)
        {
            return Reply.Empty;
        }
        var rows = new List<string[]> { record[1..] };
        rows.AddRange(r.Db.Rows("select section_id, description, option, comment from assessment_record_lines where record_id = @p0 order by rowid",
            record[0]));
        return Reply.Rows(rows);
    }

    // The wording of the service user's risk assessment named szProblem, one paragraph a row.
    public static string AndroidRAAssessments(Req r) =>
        Reply.Rows(r.Db.Rows("select w.text from assessment_wording w join assessments a on a.id = w.assessment_id " +
            "where w.client_id = @p0 and a.name = @p1 and a.kind = 0 order by w.id", r.Int("nID"), r.Arg("szProblem")));

    // A new assessment record; Items = "sectionId:::description:::option:::comment;;;" a ticked line.
    public static string AndroidRASave(Req r)
    {
        using var transaction = r.Db.BeginTransaction();
        r.Db.Exec("insert into assessment_records (client_id, assessment_id, card_name, staff, date, comment) values (@p0, @p1, @p2, @p3, @p4, @p5)",
            r.Int("nID"), r.Int("CardRef"), r.Dec("CardName"), r.Dec("StaffName"), r.Dec("Date"), r.Dec("Comment"));
        string id = r.Db.Value("select last_insert_rowid()");
        foreach (string item in r.Dec("Items").Split(";;;", StringSplitOptions.RemoveEmptyEntries))
        {
            string[] f = item.Split(":::");
            if (f.Length == 4)
            {
                r.Db.Exec("insert into assessment_record_lines (record_id, section_id, description, option, comment) values (@p0, @p1, @p2, @p3, @p4)",
                    id, f[0], f[1], f[2], f[3]);
            }
        }
        transaction.Commit();
        return Reply.Enc("OK");
    }
}
