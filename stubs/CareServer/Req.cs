// Stand-in for the app's care server (which can't be had): one request to a server function.
using Microsoft.Data.Sqlite;

namespace CareServer;

public sealed class Req(string function, Dictionary<string, string> args, SqliteConnection db)
{
    public string Function { get; } = function;
    public Dictionary<string, string> Args { get; } = args;
    // Open read-write connection to the server's database, for this request only.
    public SqliteConnection Db { get; } = db;

    // A raw argument, URL-decoded; "" when it was not sent.
    public string Arg(string name) => Args.TryGetValue(name, out string value) ? value : "";

    // An E(x) argument: hex -> AES -> trailing NULs stripped -> Latin-1.
    public string Dec(string name) => Crypto.Decrypt(Arg(name));

    // A raw integer argument; 0 when missing or not a number.
    public int Int(string name) => int.TryParse(Arg(name), out int n) ? n : 0;
}
