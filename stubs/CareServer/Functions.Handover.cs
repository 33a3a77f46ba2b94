// Stand-in for the app's care server (which can't be had): the handover and alarm lists for the
// selected areas (protocol §3.10; handover.xaml.cs, alarms.xaml.cs).
namespace CareServer;

public static partial class Functions
{
    // Handover "Alarms": one line per care alarm, newest first.
    public static string AndroidAlarmsWithArea(Req r) => RowsInAreas(r,
        "select strftime('%d/%m/%Y %H:%M', a.dt_from) || ' ' || c.CAREROOMSName || ': ' || a.description || ' - ' || a.status " +
        "from care_alarms a join template_1005 c on c.DOC_ID = a.client_id where c.CAREROOMSSENSOR in ({0}) order by a.dt_from desc");

    // Handover "Evaluations": one line per handover evaluation, newest first.
    public static string AndroidHandoverWithArea(Req r) => RowsInAreas(r,
        "select strftime('%d/%m/%Y %H:%M', h.logged) || ' ' || c.CAREROOMSName || ': ' || h.evaluation || ' - ' || h.note " +
        "|| ' (' || s.CARERSSurname || ', ' || s.CARERSFirstName || ')' from handover h join template_1005 c on c.DOC_ID = h.client_id " +
        "join template_1006 s on s.DOC_ID = h.staff_id where c.CAREROOMSSENSOR in ({0}) order by h.logged desc");

    public static string AndroidFallsWithArea(Req r) => RowsInAreas(r,
        "select strftime('%d/%m/%Y %H:%M', f.occurred) || ' ' || c.CAREROOMSName || ': ' || f.note " +
        "|| ' (' || s.CARERSSurname || ', ' || s.CARERSFirstName || ')' from falls f join template_1005 c on c.DOC_ID = f.client_id " +
        "join template_1006 s on s.DOC_ID = f.staff_id where c.CAREROOMSSENSOR in ({0}) order by f.occurred desc");

    public static string AndroidCallLogWithArea(Req r) => RowsInAreas(r,
        "select strftime('%d/%m/%Y %H:%M', l.occurred) || ' ' || c.CAREROOMSName || ': ' || l.type || ' - ' || l.note || ' (' || l.staff || ')' " +
        "from call_log l join template_1005 c on c.DOC_ID = l.client_id where c.CAREROOMSSENSOR in ({0}) order by l.occurred desc");

    // Care alarms, 7 columns: employee, client, description, status, action, from, to.
    public static string AndroidCareAlarmsWithArea(Req r) => RowsInAreas(r,
        "select s.CARERSSurname || ', ' || s.CARERSFirstName, c.CAREROOMSName, a.description, a.status, a.action, a.dt_from, a.dt_to " +
        "from care_alarms a join template_1005 c on c.DOC_ID = a.client_id join template_1006 s on s.DOC_ID = a.staff_id " +
        "where c.CAREROOMSSENSOR in ({0}) order by a.dt_from desc");

    // Task alarms, 3 columns: client, action, due; soonest first.
    public static string AndroidTaskAlarmsWithArea(Req r) => RowsInAreas(r,
        "select c.CAREROOMSName, t.action, t.due from task_alarms t join template_1005 c on c.DOC_ID = t.client_id " +
        "where c.CAREROOMSSENSOR in ({0}) order by t.due");

    // The rows of sql, where {0} stands for the parameters of the szAreas area names; ∅ for no areas.
    static string RowsInAreas(Req r, string sql)
    {
        var args = new List<object>();
        string areas = Sql.In(args, Areas.Tokens(r.Arg("szAreas")));
        return areas == "" ? Reply.Empty : Reply.Rows(r.Db.Rows(string.Format(sql, areas), args.ToArray()));
    }
}
