// Stand-in for the app's care server (which can't be had): readings, fluids, medications and
// accidents (protocol §3.5).
namespace CareServer;

public static partial class Functions
{
    static readonly string[] ReadingKinds = ["pulse", "bp", "sugar", "temperature", "weight"];

    // Exactly 5 rows: the latest pulse, BP, sugar, temperature and weight; "" where there is none.
    public static string WindowsCELatestReadings(Req r) =>
        Reply.Enc(Reply.Text(ReadingKinds.Select(kind => new[] { r.Db.Value("select value from readings where client_id = @p0 and kind = @p1 " +
            "order by dt desc, id desc limit 1", r.Int("nID"), kind) })));

    public static string AndroidSaveBP(Req r) => SaveReading(r, "bp");

    public static string AndroidSaveSugar(Req r) => SaveReading(r, "sugar");

    public static string AndroidSavePulse(Req r) => SaveReading(r, "pulse");

    public static string AndroidSaveTemperature(Req r) => SaveReading(r, "temperature");

    public static string AndroidSaveWeight(Req r) => SaveReading(r, "weight");

    public static string AndroidSaveFluid(Req r) => SaveReading(r, "fluid");

    static string SaveReading(Req r, string kind)
    {
        r.Db.Exec("insert into readings (client_id, kind, value, dt, user) values (@p0, @p1, @p2, @p3, @p4)",
            r.Int("nID"), kind, r.Arg("Reading"), r.Arg("dt"), r.Dec("user"));
        return Reply.Enc("OK");
    }

    // The service user's medications: [0] name, then one detail line per column.
    public static string WindowsCEMedication(Req r) =>
        Reply.Rows(r.Db.Rows("select name, 'Dose: ' || dose, 'When: ' || times, 'Notes: ' || notes from medications where client_id = @p0 order by name",
            r.Int("nID")));

    // The kinds of accident (one list for every service user).
    public static string WindowsCEAccidentDescriptions(Req r) =>
        Reply.Rows(r.Db.Rows("select description from accident_types order by description"));

    public static string AndroidSaveAccident(Req r)
    {
        r.Db.Exec("insert into accidents (client_id, description, dt, user) values (@p0, @p1, @p2, @p3)",
            r.Int("nID"), r.Dec("Reading"), r.Arg("dt"), r.Dec("user"));
        return Reply.Enc("OK");
    }
}
