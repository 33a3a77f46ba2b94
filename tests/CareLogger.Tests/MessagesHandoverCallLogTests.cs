/*
 * End-to-end tests of messages, handover, alarms and tasks, and the call log and its report, on
 * the seeded sample data. Run logs in the all-areas user before each script and fails on any crash
 * or communications alert. Its result puts the whole transcript at index 0 and each shown screen
 * after it, so o[1] is the first show. Some tests also read or change the database directly
 * through h.Sql.
 */
using System.Linq;
using Xunit;

namespace CareLogger.Tests
{
    /// <summary>
    /// Messages, handover, alarms and tasks, the call log and its report, as carol (staff 1, all areas),
    /// on the sample data of seed.messages.sql, seed.handover.sql and seed.calllog.sql.
    /// </summary>
    public class MessagesHandoverCallLogTests
    {
        /// <summary>
        /// Prepend makes the indices one-based for screens, which every o[n] below relies on.
        /// </summary>
        static string[] Run(Harness h, params string[] commands)
        {
            string output = h.Phone(h.LogIn("carol", "carol123").Concat(commands).ToArray());
            Assert.DoesNotContain("CRASH", output);
            Assert.DoesNotContain("Communications Problem", output);
            return Harness.Shows(output).Prepend(output).ToArray();
        }

        [Fact]
        public void MessagesListsTheUsersOwnAndActionThenClearChangeAReceivedOne()
        {
            using var h = new Harness();
            h.StartServer();
            // [6] Action and [7] Clear belong to sam's general message, the last row.
            string[] o = Run(h, "tap Messages", "show", "tap 6", "show", "tap 6", "show");
            // Each message is listed as labels for text, an actioned flag and sender, followed by
            // its own numbered buttons.
            Assert.Contains("Label \"Ann Smith has run out of night cream\"\nLabel \"No\"\nLabel \"sam\"\n[6] Button \"Action\"\n[7] Button \"Clear\"", o[1]);
            Assert.Contains("Label \"Can you cover the late shift on Friday?\"\nLabel \"No\"\nLabel \"Hughes, Tom\"\nLabel \"11/12/2026\"", o[1]);
            Assert.DoesNotContain("GP called back", o[1]);
            // Once actioned, the flag reads Yes and only Clear is left at 6.
            Assert.Contains("Label \"Ann Smith has run out of night cream\"\nLabel \"Yes\"\nLabel \"sam\"\n[6] Button \"Clear\"", o[2]);
            // After Clear, the message is gone while other messages stay listed.
            Assert.DoesNotContain("night cream", o[3]);
            Assert.Contains("Please check the Christmas rota", o[3]);
        }

        [Fact]
        public void WriteMessageSendsAGeneralMessageAndAHolidayRequestToAManager()
        {
            using var h = new Harness();
            h.StartServer();
            // Two staff of one name are listed once; the picked recipient still gets the message.
            h.Sql("insert into template_1006 (DOC_ID, CARERSSurname, CARERSFirstName, CARERSFormerResident) values (6, 'Evans', 'Mary', 0)");
            string[] o = Run(h, "tap Messages", "tap Write Message", "show", "pick cbRecipient Patel, Sam", "type Notes Please restock gloves", "tap Send",
                "tap Write Message", "pick cbType Holiday Request", "show", "pick cbRecipient Hughes, Tom", "pick HolidayTo 2027-02-05",
                "pick HolidayFrom 2027-02-01", "type Notes Half term", "tap Send", "show");
            // The duplicate name is listed once, so the picker shows four items counting the
            // placeholder.
            Assert.Contains("Picker cbRecipient = \"<Select Employee>\" (4 items)", o[1]);
            // Switching to Holiday Request narrows the recipients to three items.
            Assert.Contains("Picker cbRecipient = \"<Select Employee>\" (3 items)", o[2]);
            Assert.Contains("Label \"Holiday 01/02/2027 to 05/02/2027\"\nLabel \"Holiday Request\"\nLabel \"Half term\"\nLabel \"No\"\nLabel \"Hughes, Tom\"", o[3]);
            Assert.Contains("Label \"Message from carol\"\nLabel \"General Message\"\nLabel \"Please restock gloves\"\nLabel \"No\"\nLabel \"Patel, Sam\"", o[3]);
            // The stored recipient is staff 2, the one picked by name.
            Assert.Equal("2", h.Sql("select recipient_id from messages where notes = 'Please restock gloves'"));
        }

        [Fact]
        public void MessagesRefuseASendWithoutRecipientAndActionOrClearOfAHolidayRequest()
        {
            using var h = new Harness();
            h.StartServer();
            // [3] Action and [4] Clear belong to sam's holiday request, the first row.
            string[] o = Run(h, "tap Messages", "tap Write Message", "type Notes Hello", "tap Send", "tap Back", "show", "tap 3", "tap 4", "show");
            Assert.Contains("ALERT \"Problem sending message\": \"Please select an employee\" [Close]", o[0]);
            Assert.Contains("ALERT \"Messaging\": \"You cannot action this type of message from the app\" [Close]", o[0]);
            Assert.Contains("ALERT \"Messaging\": \"You cannot clear this type of message from the app\" [Close]", o[0]);
            // The refused "Hello" message was never stored or listed.
            Assert.DoesNotContain("Hello", o[2]);
            Assert.Contains("Label \"Family visit\"\nLabel \"No\"\nLabel \"sam\"\n[3] Button \"Action\"", o[2]);
        }

        [Fact]
        public void HandoverShowsAlarmsEvaluationsFallsAndCallLogOfTheSelectedAreas()
        {
            using var h = new Harness();
            h.StartServer();
            // Areas: [6] is Willow Wing's switch (Cathy Green).
            string[] o = Run(h, "tap Areas", "show", "tap 6", "tap Save", "tap Handover", "show", "tap Evaluations", "show", "tap Falls", "show", "tap Call Log", "show");
            // Entries are newest first, each as time, service user, text and status.
            Assert.Contains("lblNotes = \"14/12/2026 08:00 Ann Smith: Missed medication - Open\n13/12/2026 15:00 Bill Brown: Fluid intake low - Actioned\n\"", o[2]);
            Assert.Contains("lblNotes = \"14/12/2026 07:15 Bill Brown: Mood - Unsettled after breakfast (Patel, Sam)\n" +
                "14/12/2026 07:00 Ann Smith: Night check - Slept well, no concerns (Jones, Carol)\n\"", o[3]);
            Assert.Contains("lblNotes = \"12/12/2026 19:20 David Jones: Found on bedroom floor, no injury (Patel, Sam)\n\"", o[4]);
            Assert.Contains("lblNotes = \"13/12/2026 14:00 Bill Brown: GP visit - Dr Shah reviewed medication (Patel, Sam)\n" +
                "12/12/2026 10:30 Ann Smith: Phone call - Daughter asked about visiting times (Jones, Carol)\n\"", o[5]);
        }

        [Fact]
        public void AlarmsAndCareTasksOfTheSelectedAreas()
        {
            using var h = new Harness();
            h.StartServer();
            // Areas: [2] is Beech Wing's switch (Ann Smith, David Jones).
            string[] o = Run(h, "tap Areas", "show", "tap 2", "tap Save", "tap Alarms / Tasks", "show", "tap Care Tasks", "show");
            // With row 2's area off, only alarms for residents of the remaining areas are listed.
            Assert.Contains("List cbAreas (2 rows)\n  [3] row \"Evans, Mary | Cathy Green | Care task overdue | Open | 2026-12-14 07:30:00\"\n" +
                "  [4] row \"Jones, Carol | Bill Brown | Fluid intake low | Actioned | Drinks offered hourly | 2026-12-13 15:00:00 | 2026-12-13 18:00:00\"", o[2]);
            // The Care Tasks button is disabled while its own list is shown.
            Assert.Contains("[2] Button \"Care Tasks\" (disabled)\nList cbAreas (1 rows)\n  [3] row \"Cathy Green | Hearing aid battery | 2026-12-14 10:00:00\"", o[3]);
        }

        [Fact]
        public void CallLogSavesAnEntryPickedThroughTheMagnifiers()
        {
            using var h = new Harness();
            h.StartServer();
            // Each magnifier searches by the typed start of a name, and Select fills the picker
            // with the match.
            string[] o = Run(h, "tap Call Log", "tap btnClient", "type tbID cath", "tap Select", "tap btnEmployee", "type tbID hug", "tap Select",
                "pick cbType Complaint", "type tbNotes Noise at night", "tap swActioned", "show", "tap Save", "tap Report", "tap Create", "show");
            Assert.Contains("Picker cbClients = \"Cathy Green\" (4 items)", o[1]);
            Assert.Contains("Picker cbEmployees = \"Hughes, Tom\" (4 items)", o[1]);
            Assert.Contains("ALERT \"Call Log\": \"Entry Saved Successfully\" [OK]", o[0]);
            // The report preselects the last entry's client and employee.
            Assert.Contains("Label \"All Areas : Cathy Green : Hughes, Tom\"", o[2]);
            Assert.Contains("Label \"Cathy Green\"\nLabel \"Hughes, Tom\"\nLabel \"Complaint\"\nLabel \"Yes\"\nLabel \"Noise at night\"\nLabel \"carol\"", o[2]);
        }

        [Fact]
        public void CallLogReportShowsTheEntriesOfTheDatesAreaStaffAndClient()
        {
            using var h = new Harness();
            h.StartServer();
            // Four reports run in turn, narrowing by dates, then area, then staff, then client.
            // Each is followed by Back.
            string[] o = Run(h, "tap Call Log", "tap Report", "pick DateFrom 2026-12-11", "pick DateTo 2026-12-12", "tap Create", "show", "tap Back",
                "pick DateFrom 2026-12-01", "pick DateTo 2026-12-13", "pick cbArea Willow Wing", "tap Create", "show", "tap Back",
                "pick cbArea All Areas", "pick cbEmp Patel, Sam", "tap Create", "show", "tap Back", "pick cbEmp All Staff", "pick cbClient Ann Smith", "tap Create", "show");
            // Each report's expected client set is found by testing which of these names its
            // screen contains.
            string[] seen = { "Ann Smith", "Bill Brown", "Cathy Green" };
            // The first date range leaves one entry, shown under the column headings.
            Assert.Equal(new[] { "Ann Smith" }, seen.Where(o[1].Contains));
            Assert.Contains("Label \"Occurred\"\nLabel \"Logged\"\nLabel \"Client\"\nLabel \"Staff\"\nLabel \"Type\"\nLabel \"Actioned\"\nLabel \"Note\"\nLabel \"User\"\n" +
                "Label \"2026-12-12 10:30:00\"\nLabel \"2026-12-12 10:45:00\"\nLabel \"Ann Smith\"\nLabel \"Jones, Carol\"\nLabel \"Phone call\"\nLabel \"Yes\"\n" +
                "Label \"Daughter asked about visiting times\"\nLabel \"carol\"\n[1] Button \"Back\"", o[1]);
            Assert.Equal(new[] { "Cathy Green" }, seen.Where(o[2].Contains));
            // Choosing a single area is reflected in the heading, with client and staff left at
            // All.
            Assert.Contains("Label \"Willow Wing : All Clients : All Staff\"", o[2]);
            Assert.Equal(new[] { "Bill Brown" }, seen.Where(o[3].Contains));
            Assert.Equal(new[] { "Ann Smith" }, seen.Where(o[4].Contains));
            Assert.Contains("Label \"All Areas : Ann Smith : All Staff\"", o[4]);
        }
    }
}
