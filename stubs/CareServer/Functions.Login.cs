// Stand-in for the app's care server (which can't be had): licence, service version and users
// (protocol §2, §3.1; login.xaml.cs).
using System.Xml.Linq;

namespace CareServer;

public static partial class Functions
{
    // A licence service: no licence is granted here, whatever the request. Licence id 0 makes the
    // app say "Licence ID unavailable" (login.xaml.cs HandleLicence); Enter in the password box skips it.
    public static string GetLicenceID(Req r) => Reply.Enc("0");

    // ";;;<service version>;;;<customer>;;;" from the settings table; a "Customer <project>" setting
    // names the customer of that project (nProject is "<project>" or "<project>;<login ID>").
    public static string GetVersion(Req r)
    {
        string customer = Setting(r, "Customer " + r.Arg("nProject").Split(';')[0]);
        return Reply.Enc(";;;" + Reply.Clean(Setting(r, "ServiceVersion")) + ";;;" + Reply.Clean(customer != "" ? customer : Setting(r, "Customer")) + ";;;");
    }

    // The named user (matched trimmed, case-insensitively) with its permission sets, as XML. The app
    // checks the password itself against PASSWORD (login.xaml.cs checkPassword).
    public static string W8NFCUsersByName(Req r)
    {
        var root = new XElement("USERS", "");
        string[] user = r.Db.Rows("select id, name, password, did from users where trim(name) = @p0 collate nocase",
            r.Dec("szName").Trim()).FirstOrDefault();
        if (user != null)
        {
            var sets = r.Db.Rows("select set_id from user_sets where user_id = @p0 order by set_id", user[0]).Select(s => s[0]).ToList();
            root.Add(new XElement("USER", new XAttribute("NAME", user[1]), new XAttribute("PASSWORD", user[2]),
                new XAttribute("ID", user[0]), new XAttribute("SETID", string.Join(",", sets)), new XAttribute("DID", user[3])));
            foreach (string set in sets)
            {
                root.Add(new XElement("SET", new XAttribute("ID", set),
                    new XElement("AREA", r.Db.Rows("select area, enabled from set_areas where set_id = @p0 order by area", set)
                        .Select(a => Permission(a[0], a[1] == "1" ? "true" : "false"))),
                    new XElement("JOBFUNCTION", r.Db.Rows("select name, value, id from set_jobfunctions where set_id = @p0 order by id", set)
                        .Select(j => Permission(j[0], j[1], new XAttribute("ID", j[2])))),
                    new XElement("PDA", r.Db.Rows("select name, value from set_rights where set_id = @p0 order by name", set)
                        .Select(p => Permission(p[0], p[1])))));
            }
        }
        return Reply.Enc(root.ToString(SaveOptions.DisableFormatting));
    }

    static XElement Permission(string name, string value, params object[] more) =>
        new("PERMISSION", new XAttribute("NAME", name), new XAttribute("VALUE", value), more);

    public static string Setting(Req r, string name) => r.Db.Value("select value from settings where name = @p0", name);
}
