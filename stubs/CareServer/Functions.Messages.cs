// Stand-in for the app's care server (which can't be had): messages between staff and holiday
// requests (protocol §3.9; messages.xaml.cs, addmessage.xaml.cs).
using System.Globalization;

namespace CareServer;

public static partial class Functions
{
    // The messages nID sent or received and has not cleared, newest first, in the 9 columns of §3.9.
    public static string WindowsCEAllMessages(Req r) => MessagesOf(r, r.Int("nID"));

    // bCheck=1: nID actions a message it received that is still unactioned; bClear=1: the message
    // leaves nID's list. Then the list as WindowsCEAllMessages.
    public static string WindowsCEMessagesAndCheck(Req r)
    {
        int staff = r.Int("nID");
        int message = r.Int("nMessID");
        if (r.Int("bCheck") == 1)
        {
            r.Db.Exec("update messages set actioned = 1 where id = @p0 and recipient_id = @p1 and actioned = 0", message, staff);
        }
        if (r.Int("bClear") == 1)
        {
            r.Db.Exec("insert or ignore into message_cleared (message_id, staff_id) " +
                "select id, @p1 from messages where id = @p0 and @p1 in (sender_id, recipient_id)", message, staff);
        }
        return MessagesOf(r, staff);
    }

    static string MessagesOf(Req r, int staff) => Reply.Rows(r.Db.Rows(
        "select logged, sender_id, description, type, notes, actioned, id, sender, recipient from messages " +
        "where @p0 in (sender_id, recipient_id) and id not in (select message_id from message_cleared where staff_id = @p0) " +
        "order by logged desc, id desc", staff));

    // The active managers of employee empID, who get its holiday requests.
    public static string GetManagerTo(Req r) => Reply.Rows(r.Db.Rows(
        "select s.DOC_ID, s.CARERSSurname, s.CARERSFirstName from managers m join template_1006 s on s.DOC_ID = m.manager_id " +
        "where m.staff_id = @p0 and s.CARERSFormerResident = 0 order by s.CARERSSurname, s.CARERSFirstName", r.Int("empID")));

    // Stores a new, unactioned message. The description is made here: a holiday request names its
    // dates, any other message its sender.
    public static string AndroidSendMessage(Req r)
    {
        string sender = r.Dec("szSender");
        string type = r.Dec("szType");
        string description = type == "Holiday Request"
            ? $"Holiday {DateTime.Parse(r.Arg("dtFrom"), CultureInfo.InvariantCulture):dd/MM/yyyy} to {DateTime.Parse(r.Arg("dtTo"), CultureInfo.InvariantCulture):dd/MM/yyyy}"
            : "Message from " + sender;
        r.Db.Exec("insert into messages (logged, sender_id, sender, recipient_id, recipient, type, description, notes) " +
            "values (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)",
            r.Arg("TimeLogged"), r.Int("nID"), sender, r.Int("nRecipientID"), r.Dec("szRecipient"), type, description, r.Dec("szNotes"));
        return Reply.Enc("OK");
    }
}
