// Stand-in for the app's care server (which can't be had): the service-user list (protocol §3.2).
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
}
