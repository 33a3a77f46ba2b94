/*
 * Tests of the incident screens for one service user, run against the test server. Incidents
 * prefixes every script with a customer import, a login and navigation to the incident list. Query
 * checks what the server stored but the phone never shows, such as child cross-reference rows and
 * queued e-mails. It sends SQL through the same encrypted form endpoint the app uses. The seed
 * holds four incidents, so the first one added gets ID 5, and the assertions depend on that.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace CareLogger.Tests
{
    // Service Users -> Ann Smith -> Care Notes -> Incidents, after Import Settings (CARE01 switches
    // incidents on). Seed: Ann has open incidents 2 (newest) and 1, signed incident 3; Bill Brown has 4.
    public class IncidentsTests
    {
        /// <summary>
        /// The order matters: the customer import must run before login, because the imported
        /// settings switch incidents on. The caller's commands run last, starting on the incident
        /// list.
        /// </summary>
        static string[] Incidents(Harness h, params string[] commands) =>
            new[] { "tap Configure", "tap Import Settings", "type tbID CARE01", "tap Save" }
                .Concat(h.LogIn("carol", "carol123"))
                .Concat(new[] { "tap Service Users", "tap Care Notes", "tap Incidents" })
                .Concat(commands).ToArray();

        // Rows of a SELECT on the server's tables, as the app's GetSQLData reads them: what the phone
        // never shows (the e-mail queue, cross references).
        static string Query(Harness h, string select)
        {
            // AES in ECB mode with no padding encrypts the request and decrypts the reply, both
            // carried as hex.
            using var aes = Aes.Create();
            aes.Key = Encoding.UTF8.GetBytes("REPLACE_WITH_32_CHAR_SECRET_KEY_");
            byte[] text = Encoding.Latin1.GetBytes(select);
            // Array.Resize zero-fills up to the next multiple of 32 bytes, which is also a whole
            // number of 16-byte AES blocks. A full extra block is added even when the length is
            // already a multiple: 40 bytes becomes 64, and 64 becomes 96. The decrypted reply's
            // trailing zero bytes are trimmed for the same reason.
            Array.Resize(ref text, text.Length / 32 * 32 + 32);
            // The SQL travels as uppercase hex of the ciphertext in a form field, with TID=0 and
            // nProject=1 beside it.
            string body = "TID=0&szSQL=" + Convert.ToHexString(aes.EncryptEcb(text, PaddingMode.None)) + "&nProject=1";
            using var http = new HttpClient();
            // The calls block on .Result, so the test waits synchronously for the server's reply.
            string reply = http.PostAsync($"http://{h.Server}/GPSService/Service1.asmx/GetSQLDataIncludeProject",
                new StringContent(body, Encoding.Latin1, "application/x-www-form-urlencoded")).Result.Content.ReadAsStringAsync().Result;
            // The reply's second ";;;" field is the encrypted result. Once decrypted, rows come
            // back joined by ";;;" with a trailing ";;;", which is the shape the assertions
            // compare against.
            return Encoding.UTF8.GetString(aes.DecryptEcb(Convert.FromHexString(reply.Split(";;;")[1]), PaddingMode.None)).TrimEnd('\0');
        }

        [Fact]
        public void ListShowsTheServiceUsersOpenIncidentsNewestFirst()
        {
            using var h = new Harness();
            h.StartServer();
            // Only the last shown screen is searched, after the list has loaded.
            string list = Harness.After(h.Phone(Incidents(h, "show")), "show");
            Assert.Contains("List cbIncidents (2 rows)", list);
            Assert.Contains("[1] row \"20/11/2026 08:45 | 2 | Evans, Mary\"", list);
            Assert.Contains("[2] row \"02/11/2026 14:15 | 1 | Patel, Sam\"", list);
        }

        [Fact]
        public void IncidentsButtonOnlyWhereImportedSettingsSwitchThemOn()
        {
            using var h = new Harness();
            h.StartServer();
            // No customer import runs here, so the care page must not offer Incidents.
            string page = Harness.After(h.Phone(h.LogIn("carol", "carol123").Concat(new[] { "tap Service Users", "tap Care Notes", "show" }).ToArray()), "show");
            Assert.Contains("== Care Page ==", page);
            Assert.DoesNotContain("Incidents", page);
        }

        [Fact]
        public void AddIncidentWithEveryTabStoresItsRecordsAndEmails()
        {
            using var h = new Harness();
            h.StartServer();
            // The first Save is expected to fail because an intervention is switched on but no
            // technique is picked. The script then picks a technique and saves again.
            string output = h.Phone(Incidents(h,
                "tap Add", "type HourOccurred 9", "type MinuteOccurred 30", "pick cbDuration Under 5 minutes",
                "pick cbLocation Lounge", "type tbNoofStaff 2",
                "tap cbWitnesses", "show", "tap 6", "tap OK", "tap cbType", "show", "tap 4", "tap OK",
                "tap cbAutismSpecificFactor", "show", "tap 2", "tap OK",
                "tap Description", "type tbEventsDescription Ann pushed a chair over",
                "tap Triggers", "tap cbTriggerAntecedent", "show", "tap 4", "tap OK", "type tbAntecedentDetails Loud music",
                "tap cbDeescalationTechniques", "show", "tap 2", "tap OK", "type tbDeescalationDetails Talked calmly",
                "tap Injuries", "tap cbInjuryCaused", "tap cbInjuredPerson", "show", "tap 2", "tap OK",
                "tap cbStaffInjured", "show", "tap 4", "tap OK",
                "tap Intervention", "tap cbPhysicalIntervention", "type tbInterventionJustification Risk to others",
                "type tbInterventionDetails Held left arm", "type tbRestraintDescription 30",
                "type tbRestrictionFutureAvoidance Quieter room", "tap Save", "show",
                "tap cbTechniquesEmployed", "show", "tap 2", "tap OK",
                "tap Medication", "tap cbPRN", "type tbPRNDetails One calming tablet",
                "tap Notifications", "tap cbOnCallInformed", "pick cbOnCallStaff Hughes, Tom", "tap cbManagerInformed",
                "pick cbManagerStaff Evans, Mary", "tap cbOtherPeopleInformed", "tap cbOtherStaff", "show", "tap 2", "tap OK",
                "tap Save", "show"));
            Assert.Contains("ALERT \"Unable to save\": \"If an intervention is selected, the techniques used must be filled in.\" [OK]", output);
            // The last screen shown before the technique is picked must still be Incident Details,
            // showing the refused save kept the form open.
            Assert.Contains("== Incident Details ==", Harness.After(output.Substring(0, output.IndexOf("> tap cbTechniquesEmployed")), "show"));
            // After the second Save, the list holds the two seeded open incidents plus the new
            // one.
            string list = Harness.After(output, "show");
            Assert.Contains("List cbIncidents (3 rows)", list);
            // The 5 is the new incident's ID, one past the four seeded incidents.
            Assert.Contains("09:30 | 5 | Jones, Carol\"", list);

            // Child records: witness Carol, type Physical aggression, cause Change of routine, trigger
            // Noise, de-escalation Calm talking, injured Ann and Tom, technique Guided escort, Family informed.
            Assert.Equal("1;;;2;;;1;;;2;;;1;;;1;;;4;;;1;;;1;;;", Query(h,
                "select WitnessesRefId from template_60091 where WitnessesNameId=5 union all " +
                "select IncidentTypeRefId from template_60093 where IncidentTypeNameId=5 union all " +
                "select AutismSpecificFactorXRefRefId from template_60104 where AutismSpecificFactorXRefNameId=5 union all " +
                "select TriggerAntecedentXRefRefId from template_60105 where TriggerAntecedentXRefNameId=5 union all " +
                "select DeescalationTechniquesXRefRefId from template_60106 where DeescalationTechniquesXRefNameId=5 union all " +
                "select IncidentClientsInjuredRefId from template_60094 where IncidentClientsInjuredNameId=5 union all " +
                "select IncidentStaffInjuredRefId from template_60095 where IncidentStaffInjuredNameId=5 union all " +
                "select InterventionTechniquesXRefRefId from template_60107 where InterventionTechniquesXRefNameId=5 union all " +
                "select IncidentInformXRefRefId from template_60118 where IncidentInformXRefNameId=5"));
            // E-mails with the new ID: Beech Wing's interested party, the on-call and manager staff, the witness.
            Assert.Equal("beech.lead@maplehouse.example;;;tom.hughes@maplehouse.example;;;mary.evans@maplehouse.example;;;carol.jones@maplehouse.example;;;",
                Query(h, "select EmailQueueTo from template_60119 where instr(EmailQueueBody, '<td>ID:</td><td>5</td>') " +
                    "and instr(EmailQueueAttachmentContents, '\"5\"') order by DOC_ID"));
        }

        [Fact]
        public void RequiredFieldsLeftEmptyStopTheSave()
        {
            using var h = new Harness();
            h.StartServer();
            // Only the staff count is filled in, so Save is refused and Cancel returns to the
            // list.
            string output = h.Phone(Incidents(h, "tap Add", "type tbNoofStaff 2", "tap Medication", "tap Save", "tap Cancel", "show"));
            Assert.Contains("ALERT \"Unable to save\": \"All red fields must be completed\" [OK]", output);
            Assert.Contains("List cbIncidents (2 rows)", Harness.After(output, "show"));
            // The table still holds only the four seeded rows, so the refused save wrote nothing.
            Assert.Equal("4;;;", Query(h, "select count(*) from template_60090"));
        }

        [Fact]
        public void ViewShowsEveryTabOfTheStoredIncidentReadOnly()
        {
            using var h = new Harness();
            h.StartServer();
            string output = h.Phone(Incidents(h, "tap cbIncidents", "show", "tap Description", "show", "tap Triggers", "show",
                "tap Injuries", "show", "tap Intervention", "show", "tap Medication", "show", "tap Notifications", "show"));
            // Each show captures one tab in order: tabs[0] is the first tab, then Description,
            // Triggers, Injuries, Intervention, Medication and Notifications.
            string[] tabs = Harness.Shows(output);
            // A stored incident opens read-only, so Save is disabled on every tab.
            Assert.All(tabs, tab => Assert.Contains("Button \"Save\" (disabled)", tab));
            Assert.Contains("DatePicker DateOccurred = 2026-11-20 (disabled)", tabs[0]);
            Assert.Contains("Picker cbReportingStaff = \"Evans, Mary\" (4 items) (disabled)", tabs[0]);
            Assert.Contains("row \"Hughes, Tom\" (disabled)", tabs[0]);
            Assert.Contains("row \"Verbal aggression\" (disabled)", tabs[0]);
            Assert.Contains("row \"Communication difficulty\" (disabled)", tabs[0]);
            Assert.Contains("Editor tbEventsDescription = \"Ann shouted at another resident\" (disabled)", tabs[1]);
            Assert.Contains("row \"Unfamiliar staff\" (disabled)", tabs[2]);
            Assert.Contains("row \"Offering choices\" (disabled)", tabs[2]);
            Assert.Contains("Switch cbInjuryCaused = on (disabled)", tabs[3]);
            Assert.Contains("row \"Ann Smith\" (disabled)", tabs[3]);
            Assert.Contains("Editor tbRestrictionFutureAvoidance = \"Keep her usual seat free\" (disabled)", tabs[4]);
            Assert.Contains("Switch cbPRN = on (disabled)", tabs[5]);
            Assert.Contains("Picker cbOnCallStaff = \"Hughes, Tom\" (4 items) (disabled)", tabs[6]);
            Assert.Contains("Picker cbManagerStaff = \"Jones, Carol\" (4 items) (disabled)", tabs[6]);
            Assert.Contains("row \"GP\" (disabled)", tabs[6]);
        }

        [Fact]
        public void WitnessCommentsFollowUpsAndSigningAreListedAndSaved()
        {
            using var h = new Harness();
            h.StartServer();
            string output = h.Phone(Incidents(h, "tap cbIncidents",
                "tap Witness Comments", "type tbWitnessComments She apologised later", "tap Save", "tap Witness Comments", "show", "tap Cancel",
                "tap Follow Up", "pick cbGrade Deputy Manager", "type tbAdviceGiven Keep the seat free", "type tbAction Tell the kitchen",
                "tap Save", "tap Follow Up", "show", "tap Cancel",
                "tap Sign", "tap cbStatutoryNotifications", "show", "tap 2", "tap OK", "tap Save", "tap Sign", "show",
                "tap Cancel", "tap Cancel", "back", "tap Incidents", "show"));
            // shown[0] is the witness comments after saving, shown[1] the follow-ups, shown[2] the
            // statutory notification choices, shown[3] the signatures and shown[4] the list
            // reopened.
            string[] shown = Harness.Shows(output);
            Assert.Contains("List cbFollow (2 rows)", shown[0]);
            Assert.Contains("| Hughes, Tom | Ann calmed down quickly\"", shown[0]);
            Assert.Contains("| Jones, Carol | She apologised later\"", shown[0]);
            Assert.Contains("List cbFollow (2 rows)", shown[1]);
            Assert.Contains("row \"2026-11-21 09:00 | Jones, Carol | Registered Manager | Talk to Ann about seating | Seating plan\"", shown[1]);
            Assert.Contains("| Jones, Carol | Deputy Manager | Keep the seat free | Tell the kitchen\"", shown[1]);
            // One signature row appears after the single Sign and Save.
            Assert.Contains("List cbSignatures (1 rows)", shown[3]);
            Assert.Contains("| Jones, Carol | Registered Manager | CQC\"", shown[3]);
            // Incident 2 has left the open list after signing, leaving only incident 1.
            Assert.Contains("List cbIncidents (1 rows)", shown[4]);
            Assert.Contains("| 1 | Patel, Sam\"", shown[4]);
            // Each comment and follow-up is mailed to the interested party, the on-call and manager staff, the witness.
            string mails = "beech.lead@maplehouse.example;;;tom.hughes@maplehouse.example;;;carol.jones@maplehouse.example;;;tom.hughes@maplehouse.example;;;";
            // The comment and the follow-up each queue the same four recipients, so the list
            // appears twice in DOC_ID order. Signing adds no mail that this query matches.
            Assert.Equal(mails + mails, Query(h, "select EmailQueueTo from template_60119 where instr(EmailQueueBody, '<td>ID:</td><td>2</td>') order by DOC_ID"));
        }

        [Fact]
        public void BodyMapOpensFromInjuries()
        {
            using var h = new Harness();
            h.StartServer();
            // The body map opens from a new, unsaved incident's Injuries tab and names the service
            // user the list belongs to.
            string screen = Harness.After(h.Phone(Incidents(h, "tap Add", "tap Injuries", "tap Body Map", "show")), "show");
            Assert.Contains("== Body Map ==", screen);
            Assert.Contains("Label \"Ann Smith\"", screen);
        }
    }
}
