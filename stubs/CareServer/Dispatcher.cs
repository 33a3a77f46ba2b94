// Stand-in for the app's care server and registration service (which can't be had): the dispatcher.
//
// How a server function is added: in a file of its own (Functions.<Topic>.cs), write
//     static partial class Functions { public static string Name(Req r) { ... } }
// Name = the function as the app names it, without the "IncludeProject" the app appends.
// Read arguments with r.Arg("x") (raw), r.Dec("x") (E(x) args), r.Int("x"); use r.Db with the Sql
// helpers (bound parameters only). Return the payload: Reply.Enc(text), Reply.Rows(rows),
// Reply.Empty (∅) or Reply.Fail; the dispatcher wraps it as ;;;<payload>;;; (a payload that starts with
// "Sync;;;" is sent as the whole body). Registration-service functions go in static class Registration.
// Found by reflection: no list to edit. Unknown functions and exceptions are logged to stderr and
// answered with the failure form ;;;;;; so the app never waits for good.
using System.Collections.Concurrent;
using System.Net;
using System.Reflection;
using System.Text;
using Microsoft.Data.Sqlite;

namespace CareServer;

public static class Dispatcher
{
    static readonly ConcurrentDictionary<Type, Dictionary<string, MethodInfo>> Tables = new();

    static Dictionary<string, MethodInfo> Table(Type type) => Tables.GetOrAdd(type, t => t
        .GetMethods(BindingFlags.Public | BindingFlags.Static)
        .Where(m => m.ReturnType == typeof(string) && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType == typeof(Req))
        .ToDictionary(m => m.Name, StringComparer.OrdinalIgnoreCase));

    public static async Task Handle(HttpContext context, Type type, string function, string connection)
    {
        string name = function.EndsWith("IncludeProject", StringComparison.Ordinal) ? function[..^"IncludeProject".Length] : function;
        if (!Table(type).TryGetValue(name, out MethodInfo method))
        {
            await Unknown(context, function);
            return;
        }
        string payload = Reply.Fail;
        try
        {
            using var body = new MemoryStream();
            await context.Request.Body.CopyToAsync(body);
            using var db = new SqliteConnection(connection);
            db.Open();
            var r = new Req(name, ParseArgs(Encoding.Latin1.GetString(body.ToArray())), db);
            payload = (string)method.Invoke(null, [r]) ?? Reply.Fail;
        }
        catch (Exception e)
        {
            Console.Error.WriteLine($"ERROR {name}: {(e as TargetInvocationException)?.InnerException ?? e}");
            payload = Reply.Fail;
        }
        await Send(context, payload.StartsWith("Sync;;;", StringComparison.Ordinal) ? payload : ";;;" + payload + ";;;");
    }

    public static Task Unknown(HttpContext context, string what)
    {
        Console.Error.WriteLine($"UNKNOWN FUNCTION {what}");
        return Send(context, ";;;" + Reply.Fail + ";;;");
    }

    // The app's body: split on '&', then each part on its first '='; values URL-decoded, as a web
    // service reads a form post (the app escapes free text such as names; the rest has no '%' or '+').
    public static Dictionary<string, string> ParseArgs(string body)
    {
        var args = new Dictionary<string, string>();
        foreach (string part in body.Split('&'))
        {
            int eq = part.IndexOf('=');
            string key = eq < 0 ? part : part[..eq];
            if (key != "")
            {
                args.TryAdd(key, eq < 0 ? "" : WebUtility.UrlDecode(part[(eq + 1)..]));
            }
        }
        return args;
    }

    static Task Send(HttpContext context, string body)
    {
        context.Response.StatusCode = 200;
        context.Response.ContentType = "text/plain; charset=utf-8";
        return context.Response.WriteAsync(body, Encoding.UTF8);
    }
}
