/*
 * Drives the phone app through scripted commands against a test server to check off-line use. A
 * carer synchronises the chosen areas while online, then logs in off-line, reads the synchronised
 * pages and saves records, which stay on the phone until "Send stored data" uploads them. The
 * Synchronise helper leaves the phone logged out. Each later h.Phone call in a test carries on
 * from the state the previous call left, so the order of calls within a test matters. Results are
 * read from alert text and from the snapshot each "show" command takes, and one test stops and
 * restarts the server to make a send fail.
 */
using System.Linq;
using Xunit;

namespace CareLogger.Tests
{
    /// <summary>Synchronise, log in offline, offline pages, stored records and Send stored data.</summary>
    public class OfflineTests
    {
        /// <summary>Logs in online as carol, runs the commands and synchronises the selected areas for offline use.</summary>
        static string Synchronise(Harness h, params string[] first) =>
            h.Phone(h.LogIn("carol", "carol123").Concat(first).Concat(new[] { "tap Areas", "tap Synchronise for offline use", "tap Save", "tap Log Out" }).ToArray());

        /// <summary>
        /// Off-line login script: opens the login page, types carol's name and password, taps
        /// "Login Off-line" and answers the dialog that follows with OK; tests append their own
        /// commands after it.
        /// </summary>
        static readonly string[] Offline = { "tap Log In", "type tbName carol", "type tbPassword carol123", "tap Login Off-line", "answer OK" };

        [Fact]
        public void SynchroniseThenLogInOfflineWithTheRightPasswordOnly()
        {
            using var h = new Harness();
            h.StartServer();
            // Synchronise returns the text of the whole run, so this passes only when the Areas
            // page synchronised and saved and the completion alert was raised.
            Assert.Contains("ALERT \"Synchronisation\": \"Synchronisation Complete\" [OK]", Synchronise(h));

            // Once off-line, Enter in the password box tries again off-line.
            string output = h.Phone("tap Log In", "type tbName carol", "type tbPassword nope", "tap Login Off-line", "answer OK", "show",
                "type tbPassword nope2", "enter tbPassword", "show", "type tbPassword carol123", "enter tbPassword", "show");
            // The first wrong password raises the "Password Authority" alert, which "answer OK"
            // dismisses; the second wrong attempt presses Enter in the password box instead of the
            // button.
            Assert.Contains("ALERT \"Password Authority\"", output);
            // The first two snapshots follow the two wrong passwords: each must still be the login
            // page with nothing disabled, so the user can try again.
            foreach (string wrong in Harness.Shows(output).Take(2))
            {
                Assert.Contains("== Login ==", wrong);
                Assert.DoesNotContain("(disabled)", wrong);
            }

            // The third snapshot follows the right password and is the off-line main menu.
            string menu = Harness.Shows(output)[2];
            Assert.Contains("OFFLINE MODE Last Sync:", menu);
            // Areas and Messages are shown disabled off-line.
            Assert.Contains("Button \"Areas\" (disabled)", menu);
            Assert.Contains("Button \"Messages\" (disabled)", menu);
            // The newline right after the closing quote matches only when nothing follows the
            // label on that line, which proves Service Users is not disabled.
            Assert.Contains("Button \"Service Users\"\n", menu);
        }

        [Fact]
        public void MessageAndCallLogAfterAnOfflineThenAnOnlineLogInAreSentAtOnce()
        {
            using var h = new Harness();
            h.StartServer();
            // The output is ignored; the call only prepares the synchronised data that the
            // off-line login needs.
            Synchronise(h);
            // After logging out of off-line mode, only the password is typed because the name
            // stays filled in. Enter with the server up then logs in online, so the message and
            // call log below go straight to the server.
            string output = h.Phone(Offline.Concat(new[] { "tap Service Users", "pick cbClients Ann Smith", "tap Care Notes", "back", "back",
                "tap Log Out", "tap Log In", "type tbPassword carol123", "enter tbPassword", "tap Messages", "tap Write Message",
                "pick cbRecipient Patel, Sam", "type Notes Please restock gloves", "tap Send", "show", "back", "tap Call Log",
                "pick cbClients Cathy Green", "pick cbEmployees Hughes, Tom", "pick cbType Complaint", "tap Save" }).ToArray());
            // With the server reachable, neither save falls back to storing, so no send failure
            // appears.
            Assert.DoesNotContain("Send Failure", output);
            // After keeps the text that follows the first "show", the message list after Send,
            // which must hold the new message.
            Assert.Contains("Label \"Please restock gloves\"", Harness.After(output, "show"));
            Assert.Contains("ALERT \"Call Log\": \"Entry Saved Successfully\" [OK]", output);
            // A further show must report nothing stored, so neither the message nor the call log
            // was kept for later.
            Assert.Contains("Label \"No records to be downloaded\"", h.Phone("show"));
        }

        [Fact]
        public void OfflinePagesShowTheSynchronisedData()
        {
            using var h = new Harness();
            h.StartServer();
            // Edits the service user's Main section online before synchronising, putting 7 in
            // field 3. The off-line page must then read "Room : 7, Beech Wing", where
            // ServiceUserTests shows the room as 4 before any edit.
            Synchronise(h, "tap Service Users", "pick cbClients Ann Smith", "tap Edit Service User", "tap Main", "show", "type 3 7", "tap Save", "back", "back");
            string output = h.Phone(Offline.Concat(new[] { "tap Service Users", "pick cbClients Ann Smith", "show", "tap Care Notes",
                "tap Notes", "show", "back", "tap Medication", "show", "back", "tap Risk Assessments", "show", "back",
                "tap Life Story", "show", "back", "tap Body Map", "show" }).ToArray());
            // Every page below must load from the synchronised data: a crash or a communications
            // alert anywhere in the run fails the test.
            Assert.DoesNotContain("CRASH", output);
            Assert.DoesNotContain("Communications Problem", output);
            // Each After call looks past the command that opened a page, so the check starts at
            // that page's snapshot.
            Assert.Contains("Allergic to penicillin.", Harness.After(output, "pick cbClients Ann Smith"));
            Assert.Contains("Room : 7, Beech Wing", Harness.After(output, "pick cbClients Ann Smith"));
            Assert.Contains("Picker cbEvaluations = \"Daily Notes\"", Harness.After(output, "tap Notes"));
            Assert.Contains("Picker cbMedications = \"Metformin 500mg\"", Harness.After(output, "tap Medication"));
            Assert.Contains("row \"Falls & Mobility\"", Harness.After(output, "tap Risk Assessments"));
            Assert.Contains("row \"Early Life\"", Harness.After(output, "tap Life Story"));
            Assert.Contains("#66FF0000", Harness.After(output, "tap Body Map"));
        }

        [Fact]
        public void CareNoteAndBodyMapCommentsSavedOfflineReturnOnceAndAreStoredOnce()
        {
            using var h = new Harness();
            h.StartServer();
            Synchronise(h);
            // [11] the right forearm, whose two notes each get a comment: two records, one return.
            string output = h.Phone(Offline.Concat(new[] { "tap Service Users", "pick cbClients Ann Smith", "tap Care Notes", "tap Notes",
                "tap btnSave", "type tbComment Slept well", "tap Save", "show",
                "tap Body Map", "show", "tap 11", "show", "type 3 Fading well", "type 4 Dressing changed", "tap Save Comments / Photo", "show" }).ToArray());
            // Saving off-line raises "Send Failure" and the record is kept on the phone instead,
            // as the count below shows.
            Assert.Contains("ALERT \"Send Failure\"", output);
            // The first snapshot follows the saved care note comment: the app is back on the care
            // page, not the Notes form.
            Assert.Contains("== Care Page ==", Harness.Shows(output)[0]);
            // Saving both forearm comments with one tap returns to the body map.
            Assert.Contains("== Body Map ==", Harness.After(output, "tap Save Comments / Photo"));
            // One care note plus the two forearm comments gives 3 stored records.
            Assert.Contains("Label \"3 offline records to be downloaded\"", h.Phone("show"));
        }

        [Fact]
        public void RecordsSavedOfflineAreSentOnceAndAFailedSendKeepsThem()
        {
            using var h = new Harness();
            h.StartServer();
            // Sets the settings ID to CARE01 through Configure before synchronising. This is the
            // only test here that does so.
            h.Phone("tap Configure", "tap Import Settings", "type tbID CARE01", "tap Save");
            Synchronise(h);
            // Fields such as cbWitnesses open a list: "show" snapshots it, "tap N" picks row N and
            // OK closes it.
            string saved = h.Phone(Offline.Concat(new[] { "tap Service Users", "pick cbClients Ann Smith", "tap Care Notes", "tap Readings",
                "type P1 93", "tap btnSaveP", "back", "tap Incidents", "tap Add", "type HourOccurred 9", "type MinuteOccurred 30",
                "pick cbDuration Under 5 minutes", "type tbNoofStaff 2", "tap cbWitnesses", "show", "tap 6", "tap OK",
                "tap cbType", "show", "tap 4", "tap OK", "tap cbAutismSpecificFactor", "show", "tap 2", "tap OK",
                "tap Description", "type tbEventsDescription Ann pushed a chair over", "tap Triggers",
                "tap cbTriggerAntecedent", "show", "tap 4", "tap OK", "type tbAntecedentDetails Loud music",
                "tap cbDeescalationTechniques", "show", "tap 2", "tap OK", "type tbDeescalationDetails Talked calmly",
                "tap Intervention", "type tbRestrictionFutureAvoidance Quieter room", "tap Save" }).ToArray());
            // Splitting on the alert text gives one more piece than there are matches, so Length -
            // 1 counts exactly two failures: one for the reading and one for the incident.
            Assert.Equal(2, saved.Split("ALERT \"Send Failure\"").Length - 1);
            Assert.Contains("Label \"2 offline records to be downloaded\"", h.Phone("show"));

            // With the server stopped, Send stored data must raise "Upload failed" and keep both
            // records.
            h.StopServer();
            string failed = h.Phone("tap Send stored data", "show");
            Assert.Contains("ALERT \"Upload failed\"", failed);
            Assert.Contains("Label \"2 offline records to be downloaded\"", Harness.After(failed, "show"));
            h.StartServer();

            // Logs in online and out again, then sends the stored records from the login screen.
            // Enter in the password box then logs back in to check that the records reached the
            // server.
            string sent = h.Phone(h.LogIn("carol", "carol123").Concat(new[] { "tap Log Out", "tap Send stored data", "show",
                "tap Log In", "type tbPassword carol123", "enter tbPassword", "tap Service Users", "pick cbClients Ann Smith",
                "tap Care Notes", "tap Readings", "show", "back", "tap Incidents", "show" }).ToArray());
            // No alert of any kind may appear, neither for the send nor for the login.
            Assert.DoesNotContain("ALERT", sent);
            Assert.Contains("Label \"No records to be downloaded\"", Harness.After(sent, "tap Send stored data"));
            // The reading saved off-line is now the latest pulse, 93.
            Assert.Contains("Entry P1 = \"93\"", Harness.After(sent, "tap Readings"));
            string incidents = Harness.After(sent, "tap Incidents");
            Assert.Contains("List cbIncidents (3 rows)", incidents);
            // The incident's time is built from HourOccurred 9 and MinuteOccurred 30 and shown as
            // 09:30, with carol's staff name.
            Assert.Contains("09:30 | 5 | Jones, Carol", incidents);
        }
    }
}
