// Stand-in for the app's care server (which can't be had): reply payloads (protocol §1.2-1.5).
namespace CareServer;

public static class Reply
{
    // The failure form: an empty payload (;;;;;;) runs the app's fail handler.
    public const string Fail = "";

    // ∅: nothing found, i.e. success with no rows (one encrypted all-zero block).
    public static string Empty => Crypto.Encrypt("");

    public static string Enc(string text) => Crypto.Encrypt(text);

    // Encrypted row reply, or ∅ when there are no rows.
    public static string Rows(IEnumerable<IEnumerable<string>> rows)
    {
        string text = Text(rows);
        return text == "" ? Empty : Enc(text);
    }

    // Rows as "c0:::c1;;;" each (every row ends with ;;;), values cleaned.
    public static string Text(IEnumerable<IEnumerable<string>> rows) =>
        string.Concat(rows.Select(row => Row(row) + ";;;"));

    public static string Row(IEnumerable<string> values) => string.Join(":::", values.Select(Clean));

    // A value never holds ":::" or ";;;" and never ends with ':' or ';' (which would join a
    // following separator); such text gets a space inserted.
    public static string Clean(string value)
    {
        value ??= "";
        while (value.Contains(":::"))
        {
            value = value.Replace(":::", ": ::");
        }
        while (value.Contains(";;;"))
        {
            value = value.Replace(";;;", "; ;;");
        }
        return value.EndsWith(':') || value.EndsWith(';') ? value + " " : value;
    }
}
