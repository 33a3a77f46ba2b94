// Stand-in for the app's care server (which can't be had): care tasks (protocol §3.4).
namespace CareServer;

public static partial class Functions
{
    // The service user's task checks due today or tomorrow and not yet actioned, by task, then due
    // time:
    // [0] "Due dd/MM/yyyy HH:mm <task>", [1] task, [2] due, [4] task ID, [5] check (review) ID,
    // [8] alarm ID (none: 0); [3], [6], [7] unused.
    public static string AndroidChecks(Req r) =>
        Reply.Rows(r.Db.Rows("select 'Due ' || strftime('%d/%m/%Y %H:%M', c.due) || ' ' || t.text, t.text, c.due, '', t.id, c.id, '', '', 0 " +
            "from task_checks c join care_tasks t on t.id = c.task_id where t.client_id = @p0 and c.status <> 'actioned' " +
            "and date(c.due) between date('now', 'localtime') and date('now', 'localtime', '+1 day') order by t.id, c.due, c.id", r.Int("nID")));

    // Records a review of a check: actioned, or outstanding and postponed by delay days.
    public static string AndroidTaskReview(Req r)
    {
        string status = r.Dec("status");
        r.Db.Exec("update task_checks set status = @p0, note = @p1, user = @p2, reviewed = @p3, " +
            "due = case when @p0 = 'outstanding' then datetime(due, '+' || @p4 || ' days') else due end where id = @p5 and task_id = @p6",
            status, r.Dec("note"), r.Dec("user"), r.Arg("dt"), r.Int("delay"), r.Int("reviewId"), r.Int("careTaskId"));
        return Reply.Enc("OK");
    }
}
