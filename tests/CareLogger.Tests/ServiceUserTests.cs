/*
 * Drives the phone app against a test server through the Service Users page and a chosen service
 * user's care pages. Run logs in as carol, opens Service Users and fails any run that crashes.
 * Care builds on Run by picking a service user and opening Care Notes, so each test's commands
 * start there. Tests check alert text and the "show" snapshots in order, and some read the server
 * database through h.Sql to confirm what was stored. Many open a page, save, and open it again, so
 * that the values shown are the ones loaded back.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace CareLogger.Tests
{
    /// <summary>Main menu, Service Users and the service user's care pages.</summary>
    public class ServiceUserTests
    {
        /// <summary>Logs in as carol, opens Service Users and runs the commands.</summary>
        static string Run(Harness h, params string[] commands)
        {
            // The login, the Service Users tap and the test's commands run as one h.Phone call, so
            // the output covers the whole session.
            string output = h.Phone(h.LogIn("carol", "carol123").Concat(new[] { "tap Service Users" }).Concat(commands).ToArray());
            // Checked on every run, so no test using Run or Care can pass while the app crashes.
            Assert.DoesNotContain("CRASH", output);
            return output;
        }

        /// <summary>The same, on Ann Smith's care page.</summary>
        static string Care(Harness h, params string[] commands) =>
            Run(h, new[] { "pick cbClients Ann Smith", "tap Care Notes" }.Concat(commands).ToArray());

        [Fact]
        public void ServiceUsersShowNotesAndPhotoOfTheChosenOne()
        {
            using var h = new Harness();
            h.StartServer();
            string output = Run(h, "pick cbClients Ann Smith", "show", "pick cbClients Bill Brown", "show");
            string ann = Harness.Shows(output)[0], bill = Harness.Shows(output)[1];
            // carol sees four service users; the carer with fewer rights in the last test sees
            // three.
            Assert.Contains("Picker cbClients = \"Ann Smith\" (4 items)", ann);
            Assert.Contains("Allergic to penicillin.", ann);
            Assert.Contains("Room : 4, Beech Wing", ann);
            Assert.Contains("Image img \"(picture)\"", ann);
            Assert.Contains("Hypertension. Uses a walking frame.", bill);
            Assert.Contains("Room : 12, Oak Wing", bill);
            // The second user has no photo, so no image may remain from the first.
            Assert.DoesNotContain("Image img", bill);
        }

        [Fact]
        public void AddServiceUserNeedsAnAreaThenIsInTheList()
        {
            using var h = new Harness();
            h.StartServer();
            // The first Save has no area, so it is refused. After area 2 and date 4 are picked,
            // the second Save succeeds, and reopening Main reads back what was stored.
            string output = Run(h, "tap Add New Service User", "show", "type 1 Fred Green", "tap Save", "show",
                "pick 2 Oak Wing", "pick 4 1941-06-02", "tap Save", "pick cbClients Fred Green", "tap Edit Service User", "tap Main", "show");
            Assert.Contains("ALERT \"Must Complete\": \"The Area field must be completed\" [Close]", output);
            // The second snapshot, taken after the refused Save, is still the blank new-user form.
            Assert.Contains("Main - New Service User", Harness.Shows(output)[1]);
            // The third snapshot is Main reopened from the saved record.
            string saved = Harness.Shows(output)[2];
            Assert.Contains("Main - Fred Green", saved);
            Assert.Contains("Entry = \"Fred Green\"", saved);
            Assert.Contains("Picker = \"Oak Wing\" (3 items)", saved);
            Assert.Contains("DatePicker = 1941-06-02", saved);
        }

        [Fact]
        public void EditServiceUserSectionsLoadAndSave()
        {
            using var h = new Harness();
            h.StartServer();
            // Test pictures are written beside the phone's data file, where the "camera" command
            // picks them up.
            string photo = Path.Combine(Path.GetDirectoryName(h.PhoneData), "photo.png");
            File.WriteAllBytes(photo, Convert.FromHexString("89504E470D0A1A0A0000000D4948445200000001000000010802000000907753DE0000000C4944415478DA63F8CFC000000301010018DD8DB00000000049454E44AE426082"));
            string second = Path.Combine(Path.GetDirectoryName(h.PhoneData), "second.jpg");
            // A second, different picture; the database check at the end expects these bytes, not
            // the first file's.
            File.WriteAllBytes(second, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
            // Snapshots in order: [0] Contact 1 before editing, [1] Contact 1 reopened after its
            // save, [2] and [3] Leaving before and after tapping field 1, [4] Leaving reopened
            // after its save, [5] Professionals after a save with no edits, [6] the user's page
            // reloaded by picking another user and then this one again.
            string output = Run(h, "pick cbClients Bill Brown", "tap Edit Service User", "tap Picture", $"camera {photo}", "tap Photo", "tap Save",
                "tap Picture", $"camera {second}", "tap Photo", "tap Save",
                "tap Contact 1", "show", "type 1 Mary Brown", "type 3 0700 900123", "tap Save", "tap Contact 1", "show", "back",
                "tap Leaving", "show", "tap 1", "show", "pick 2 2026-11-30", "pick 3 Hospital", "tap Save", "tap Leaving", "show",
                "tap Professionals", "tap Save", "tap Professionals", "show",
                "back", "back", "pick cbClients Ann Smith", "pick cbClients Bill Brown", "show");
            // Contact 1 starts empty for this user.
            Assert.Contains("Entry = \"\"", Harness.Shows(output)[0]);
            Assert.Contains("Entry = \"0700 900123\"", Harness.Shows(output)[1]);
            Assert.Contains("Entry = \"Mary Brown\"", Harness.Shows(output)[1]);
            // Leaving, reopened after its save, keeps the ticked box, the date and the reason.
            string left = Harness.Shows(output)[4];
            Assert.Contains("CheckBox = on", left);
            Assert.Contains("DatePicker = 2026-11-30", left);
            Assert.Contains("Picker = \"Hospital\" (3 items)", left);
            // A date and time field keeps its time through a save.
            Assert.Contains("DatePicker = 2026-11-20\n[5] TimePicker = 14:30", Harness.Shows(output)[5]);
            Assert.Contains("Image img \"(picture)\"", Harness.Shows(output)[6]);
            // The reloaded page shows the new picture, and a contact line made from the saved name
            // and phone number.
            Assert.Contains("Contact 1 : Mary Brown 0700 900123", Harness.Shows(output)[6]);
            // The stored image must equal the second file's bytes, so the later photo replaced the
            // earlier one; the query returns the column as hex text.
            Assert.Equal("FFD8FFD9", h.Sql("select hex(image) from client_photos where client_id = 2"));
        }

        [Fact]
        public void OtherAddressesAddEditAndDeleteRows()
        {
            using var h = new Harness();
            h.StartServer();
            // Snapshots: [0] the address list, [1] the blank Add form, [2] the added row reopened,
            // [3] after a cancelled delete, [4] the list after a confirmed delete.
            string output = Run(h, "pick cbClients Ann Smith", "tap Edit Service User", "tap Other Addresses", "show",
                "tap Add", "show", "pick 1 Holiday", "type 2 Sea View, Whitby", "type 3 Summer week", "tap Save",
                "tap Sea View, Whitby", "show", "type 2 Sea View, Scarborough", "tap Save",
                "tap 22 High Street, Ashford", "tap Delete", "answer Cancel", "show", "tap Delete", "answer OK", "show");
            Assert.Contains("Label \"22 High Street, Ashford\"", Harness.Shows(output)[0]);
            // The Holiday type and Summer week note chosen on Add come back when the row is
            // opened, so they were saved.
            string row = Harness.Shows(output)[2];
            Assert.Contains("Picker = \"Holiday\" (3 items)", row);
            Assert.Contains("Editor = \"Summer week\"", row);
            Assert.Contains("ALERT \"Record Delete\": \"Do you wish to delete this reord?\" [OK, Cancel]", output);
            // Cancel leaves the row open with its Delete button.
            Assert.Contains("Button \"Delete\"", Harness.Shows(output)[3]);
            // The Whitby row now carries its edited text, and the confirmed delete removed the
            // High Street address.
            string list = Harness.Shows(output)[4];
            Assert.Contains("Label \"Sea View, Scarborough\"", list);
            Assert.DoesNotContain("Whitby", list);
            Assert.DoesNotContain("22 High Street", list);
        }

        [Fact]
        public void CareNoteIsSavedWithCommentAndNoteAndShowsNextTime()
        {
            using var h = new Harness();
            h.StartServer();
            // "tap Low*" asks for a comment, which is typed and saved. btnSave then saves the note
            // fields, and the next Save, with no comment typed, meets the comment alert before the
            // second comment is entered.
            string output = Care(h, "tap Notes", "show", "tap Low*", "type tbComment Tearful after a call", "tap Save",
                "pick 7 Ate half", "type 8 Bingo", "tap btnSave", "tap Save", "type tbComment Brighter later", "tap Save",
                "tap Notes", "show", "pick cbEvaluations Washing & Dressing", "tap btnSave",
                "tap Care Plans", "tap Evaluations (latest)", "tap Create", "show");
            string first = Harness.Shows(output)[0];
            // The first snapshot preloads the latest note on record, written by another carer,
            // with its answers.
            Assert.Contains("Label \"2024-05-01 09:00:00 - sam\"", first);
            Assert.Contains("Picker = \"Ate most\" (5 items)", first);
            Assert.Contains("ALERT \"Comments\": \"You must enter a comment.\" [Close]", output);
            Assert.Contains("ALERT \"Save\": \"Record successfully saved\" [Close]", output);
            string next = Harness.Shows(output)[1];
            // Reopening Notes loads carol's new note and its values.
            Assert.Contains("- carol\"", next);
            Assert.Contains("Picker = \"Ate half\" (5 items)", next);
            Assert.Contains("Entry = \"Bingo\"", next);
            // The latest evaluations report lists each comment under the answer it belongs to.
            string report = Harness.Shows(output)[2];
            Assert.Contains("Label \"Brighter later\"", report);
            Assert.Contains("Label \"Low*\"\nLabel \"Tearful after a call\"", report);
            // A note on a form whose name holds '&' goes with the form's care plan.
            Assert.Equal("2", h.Sql("select plan_id from evaluation_records where eval_name = 'Washing & Dressing'"));
        }

        [Fact]
        public void CarePlanReportsShowTheirTables()
        {
            using var h = new Harness();
            h.StartServer();
            // Snapshots: [0] the Care Plans menu, [1] evaluations from 2024-05-01, [2] the latest
            // care plans, [3] care plans for the single day 2024-04-01, [4] the same with DateTo
            // set before DateFrom.
            string output = Care(h, "tap Care Plans", "show", "tap Evaluations (over period)", "pick DateFrom 2024-05-01", "tap Create", "show", "back",
                "tap Care Plans (latest)", "tap Create", "show", "back",
                "tap Care Plans (over period)", "pick DateFrom 2024-04-01", "pick DateTo 2024-04-01", "tap Create", "show", "pick DateTo 2024-03-31", "tap Create", "show");
            // Attachments is absent here; the product 2 test below checks that it is offered.
            Assert.DoesNotContain("Attachments", Harness.Shows(output)[0]);
            string notes = Harness.Shows(output)[1];
            // The report's header row comes first, in this order, then the first evaluation's
            // name.
            Assert.Contains("Label \"Evaluation\"\nLabel \"Date\"\nLabel \"Staff\"\nLabel \"Comments\"\nLabel \"Daily Notes\"", notes);
            Assert.Contains("Label \"Quiet morning.\"", notes);
            Assert.Contains("Label \"Appetite\"\nLabel \"Ate most\"", notes);
            Assert.Contains("Label \"Care Plan: Washing & Dressing\"", Harness.Shows(output)[2]);
            Assert.Contains("Label \"Two staff for the bath; check skin\"", Harness.Shows(output)[3]);
            // With DateTo before DateFrom no care plan heading is listed.
            Assert.DoesNotContain("Care Plan:", Harness.Shows(output)[4]);
        }

        [Fact]
        public void CarePlanAttachmentOpensForProjectTwo()
        {
            using var h = new Harness();
            h.StartServer();
            // Replays the harness setup without its last command, sets product 2 and saves
            // instead, then logs in as carol by pressing Enter.
            var setup = h.Setup().SkipLast(1).Concat(new[] { "type tbProduct 2", "tap Save", "tap Log In", "type tbName carol", "type tbPassword carol123", "enter tbPassword", "tap Service Users" });
            string output = h.Phone(setup.Concat(new[] { "pick cbClients Ann Smith", "tap Care Notes", "tap Care Plans", "tap Attachments",
                "back", "back", "pick cbClients Bill Brown", "tap Care Notes", "tap Care Plans", "tap Attachments" }).ToArray());
            // The first user's attachment opens, and its name and size are shown.
            Assert.Contains("ann-smith-care-plan.txt (111 bytes)", output);
            // The second user has no attachment file.
            Assert.Contains("ALERT \"Care Plan\": \"File does not exist\" [Close]", output);
        }

        [Fact]
        public void CareTaskActionedOrPostponedLeavesToday()
        {
            using var h = new Harness();
            h.StartServer();
            // Due dates are written as dd/MM/yyyy, so the expected rows use today's date in that
            // form.
            string today = DateTime.Today.ToString("dd/MM/yyyy");
            // Once postponed, Check pressure areas comes first in the reply (by task) but not in Today.
            string output = Care(h, "tap Care Tasks", "show", "tap 1", "pick cbStatus Outstanding", "pick cbPostponement 1", "tap Save", "show",
                "tap 1", "show", "type ReviewNotes Linen changed", "tap Save", "show");
            // Snapshots: [0] the task list, [1] after postponing task 1, [2] the task opened next,
            // [3] after that task is reviewed and saved.
            Assert.Contains($"[2] row \"Due {today} 14:00 Change bed linen\"", Harness.Shows(output)[0]);
            Assert.Contains("ALERT \"Task\": \"Record Saved Successfully\" [OK]", output);
            string postponed = Harness.Shows(output)[1];
            // Postponing by 1 moves the task to tomorrow at 09:00, leaving one row in Today.
            Assert.Contains("List cbToday (1 rows)", postponed);
            Assert.Contains($"Due {DateTime.Today.AddDays(1):dd/MM/yyyy} 09:00 Check pressure areas", postponed);
            // Row 1 of Today is now the bed linen task.
            Assert.Contains("Entry CareTask = \"Change bed linen\"", Harness.Shows(output)[2]);
            string after = Harness.Shows(output)[3];
            // Saving review notes on the remaining task empties Today.
            Assert.Contains("List cbToday (0 rows)", after);
            Assert.DoesNotContain("Change bed linen", after);
        }

        [Fact]
        public void ReadingsSavedShowAsLatest()
        {
            using var h = new Harness();
            h.StartServer();
            // Each reading has its own save button, so five saves follow: blood pressure, weight,
            // pulse, blood sugar and temperature.
            string output = Care(h, "tap Readings", "show", "type BP1 125", "type BP2 82", "tap btnSaveBP", "type W1 62", "type W2 0", "tap btnSaveW",
                "type P1 80", "tap btnSaveP", "type BS1 5", "type BS2 4", "tap btnSaveBS", "type T1 37", "type T2 1", "tap btnSaveT", "back", "tap Readings", "show");
            // Before any save, the page already shows the latest stored reading, BP1 130.
            Assert.Contains("Entry BP1 = \"130\"", Harness.Shows(output)[0]);
            // Splitting on the alert text counts five successes, one for each save.
            Assert.Equal(5, output.Split("ALERT \"Reading\": \"Record Saved Successfully\"").Length - 1);
            // Readings reopened: every field holds the value just saved.
            string latest = Harness.Shows(output)[1];
            foreach (string entry in new[] { "BP1 = \"125\"", "BP2 = \"82\"", "W1 = \"62\"", "W2 = \"0\"", "P1 = \"80\"", "BS1 = \"5\"", "BS2 = \"4\"", "T1 = \"37\"", "T2 = \"1\"" })
                Assert.Contains("Entry " + entry, latest);
        }

        [Fact]
        public void MedicationDetailsOfTheChosenOne()
        {
            using var h = new Harness();
            h.StartServer();
            string output = Care(h, "tap Medication", "show", "pick cbMedications Paracetamol 500mg", "show");
            // The page opens on the first of two medications.
            Assert.Contains("Picker cbMedications = \"Metformin 500mg\" (2 items)", Harness.Shows(output)[0]);
            // The details label puts name, dose, timing and notes on separate lines, each ending
            // with a newline.
            Assert.Contains("Label \"Paracetamol 500mg\nDose: 2 tablets\nWhen: as required, up to 4 times a day\nNotes: PRN, 4 hours apart\n\"", Harness.Shows(output)[1]);
        }

        [Fact]
        public void LifeStoryAnswerIsSavedAndShownNextTime()
        {
            using var h = new Harness();
            h.StartServer();
            // Snapshots: [0] the topic list, [1] Early Life, [2] Early Life reopened after its
            // save.
            string output = Care(h, "tap Life Story", "show", "tap Early Life", "show", "type 2 Two brothers", "tap Save", "back", "tap Early Life", "show");
            Assert.Contains("[2] row \"Working Life\"", Harness.Shows(output)[0]);
            string topic = Harness.Shows(output)[1];
            // The header joins service user, topic and the date and time the topic was last saved.
            Assert.Contains("Label \"Ann Smith - Early Life - 20/04/2024 15:05\"", topic);
            Assert.Contains("Label \"Childhood\"\nLabel \"Where were you born?\"\n[1] Entry = \"Whitby\"", topic);
            Assert.Contains("Image \"(picture)\"", topic);
            Assert.Contains("ALERT \"Life Story\": \"Life Story successfully downloaded\" [Close]", output);
            string next = Harness.Shows(output)[2];
            Assert.Contains("[2] Entry = \"Two brothers\"", next);
            // After the save, the header carries today's date.
            Assert.Contains($"Early Life - {DateTime.Now:dd/MM/yyyy}", next);
        }

        [Fact]
        public void FluidAndAccidentAreSavedAndAnAccidentMustBeChosen()
        {
            using var h = new Harness();
            h.StartServer();
            // "tap Log Accident" appears three times: it opens the page, then presses the button
            // with no accident chosen, then presses it again after Fall is picked.
            string output = Care(h, "tap Record Fluid", "type tbAmount 250", "tap Save", "tap Back",
                "tap Log Accident", "show", "tap Log Accident", "pick cbAccidents Fall", "tap Log Accident");
            Assert.Contains("ALERT \"Fluid\": \"Record Saved Successfully\" [OK]", output);
            // The picker starts on a placeholder item.
            Assert.Contains("Picker cbAccidents = \"<Select Accident>\" (5 items)", Harness.Shows(output)[0]);
            Assert.Contains("ALERT \"Accident\": \"Please select an accident\" [Close]", output);
            Assert.Contains("ALERT \"Accident\": \"Record Saved Successfully\" [OK]", output);
        }

        [Fact]
        public void CarerWithFewerRightsCannotAddEditOrSaveLifeStory()
        {
            using var h = new Harness();
            h.StartServer();
            // Logs in as sam, the carer with fewer rights.
            string output = h.Phone(h.LogIn("sam", "sam123").Concat(new[] { "tap Service Users", "show", "pick cbClients Ann Smith", "tap Care Notes", "tap Life Story", "tap Early Life", "show" }).ToArray());
            string list = Harness.Shows(output)[0];
            Assert.Contains("Picker cbClients = \"Ann Smith\" (3 items)", list);
            Assert.DoesNotContain("Add New Service User", list);
            Assert.DoesNotContain("Edit Service User", list);
            // This carer can read a Life Story topic but finds its Save disabled.
            Assert.Contains("Button \"Save\" (disabled)", Harness.Shows(output)[1]);
        }
    }
}
