// Stand-in for the app's care server (which can't be had): the szAreas fragments (protocol §1.7).
using System.Text.RegularExpressions;

namespace CareServer;

public static class Areas
{
    static readonly Regex Token = new("'((?:[^']|'')*)'");

    // The area names in a fragment such as '','A','B' or 'A','B': quoted tokens, '' turned into ',
    // empty tokens dropped. Match them with Sql.In, never by splicing the text into SQL.
    public static List<string> Tokens(string fragment) =>
        Token.Matches(fragment).Select(m => m.Groups[1].Value.Replace("''", "'")).Where(t => t != "").ToList();
}
