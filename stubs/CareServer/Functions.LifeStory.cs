// Stand-in for the app's care server (which can't be had): life story (protocol §3.5).
namespace CareServer;

public static partial class Functions
{
    // The topics: [0] text, [1] ID.
    public static string AndroidSocialCareItems(Req r) =>
        Reply.Rows(r.Db.Rows("select text, id from life_topics order by id"));

    // A topic's questions with the service user's answers, a section's rows together: [0] topic,
    // [1] section, [2] 1000 = photo else 0, [3] key, [4] question, [5] answer (photo: base64),
    // [6] who answered, [7] when ("" if unanswered).
    public static string AndroidSocialCareClientSections(Req r) =>
        Reply.Rows(r.Db.Rows("select q.topic_id, q.section, q.kind, q.key, q.question, coalesce(a.text, ''), coalesce(a.user, ''), coalesce(a.time, '') " +
            "from life_questions q left join life_answers a on a.key = q.key and a.client_id = @p0 where q.topic_id = @p1 order by q.pos",
            r.Int("nID"), r.Int("nItemID")));

    // szAnswers = key:::answer:::user:::time;;; for every text question shown: stores the answers
    // that changed (an empty answer to an unanswered question is not stored).
    public static string AndroidSocialCareSave(Req r)
    {
        foreach (string answer in r.Dec("szAnswers").Split(";;;", StringSplitOptions.RemoveEmptyEntries))
        {
            string[] part = answer.Split(":::");
            r.Db.Exec("insert into life_answers (client_id, key, text, user, time) select @p0, @p1, @p2, @p3, @p4 " +
                "where @p2 <> '' or exists (select 1 from life_answers where client_id = @p0 and key = @p1) " +
                "on conflict (client_id, key) do update set text = excluded.text, user = excluded.user, time = excluded.time where text <> excluded.text",
                r.Int("nID"), part[0], part[1], part[2], part[3]);
        }
        return Reply.Enc("OK");
    }
}
