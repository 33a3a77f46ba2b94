/*
 * Each test starts a server with a new database, builds one command list that logs in and opens
 * the care page through Care, runs the phone once on that list and then checks what it printed.
 * Harness.Shows cuts the output into the screens printed by each show command, in order, so
 * shows[i] is the screen of the (i+1)th show in the list. Harness.Sql reads the server's database
 * for what the phone does not print. Numbered commands such as "pick 9 High" act on the numbering
 * of the preceding show, so a layout change that moves elements renumbers them and breaks these
 * lists.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace CareLogger.Tests
{
    // Risk and health assessments, their attachments, policies and procedures, body map: Ann Smith's
    // care page, as carol (seed.assessments.sql, seed.attachments.sql, seed.bodymap.sql).
    public class AssessmentsBodyMapTests
    {
        /// <summary>
        /// Login commands come first, then the two taps that reach the care page, then the test's
        /// own commands; each tap acts on whatever screen the one before it left open.
        /// </summary>
        static string[] Care(Harness h, params string[] commands) =>
            h.LogIn("carol", "carol123").Concat(new[] { "tap Service Users", "tap Care Notes" }).Concat(commands).ToArray();

        [Fact]
        public void RiskAssessmentOpensWithTheLastAnswersSavesAndShowsThemNextTime()
        {
            using var h = new Harness();
            h.StartServer();
            // The shows here are, in order: the opened assessment, its Assessment text, the list
            // after saving, the reopened assessment and its Comments tab.
            string output = h.Phone(Care(h, "tap Risk Assessments", "tap Falls & Mobility", "show", "pick 9 High", "tap Comments",
                "type tbComments Reviewed with Ann", "tap Assessment", "show", "tap Back", "tap Save", "show",
                "tap Falls & Mobility", "show", "tap Comments", "show"));
            string[] shows = Harness.Shows(output);
            Assert.Contains("tab \"Mobility\" *", shows[0]);
            Assert.Contains("row \"on | Walking aid\"", shows[0]);
            Assert.Contains("Picker = \"Frame\" (3 items)", shows[0]);
            Assert.Contains("Label \"Ann walks with a frame and has fallen twice this year.\"", shows[1]);
            Assert.Contains("ALERT \"Review\": \"Record Saved Successfully\"", output);
            Assert.Contains("== Risk Assessments ==", shows[2]);
            Assert.Contains("row \"on | Transfers\"", shows[3]);
            // Both pickers are on the reopened screen: the one picked before saving now reads
            // High, and the one left alone still reads Medium.
            Assert.Contains("Picker = \"High\" (3 items)", shows[3]);
            Assert.Contains("Picker = \"Medium\" (3 items)", shows[3]);
            Assert.Contains("Editor tbComments = \"Reviewed with Ann\"", shows[4]);
        }

        [Fact]
        public void HealthAssessmentsAreListedApartAndOnlyRiskAssessmentsWithWordingOpenIt()
        {
            using var h = new Harness();
            h.StartServer();
            // The shows here are Moving and Handling, the health list, Nutrition, and Nutrition
            // again after saving; "pick 6" and "type 7" use the numbering of the Nutrition screen.
            string output = h.Phone(Care(h, "tap Risk Assessments", "tap Moving and Handling", "show", "tap Back", "tap Back",
                "tap Health Assessments", "show", "tap Nutrition", "show", "pick 6 Poor", "type 7 Eats half", "tap Save",
                "tap Nutrition", "show"));
            string[] shows = Harness.Shows(output);
            Assert.Contains("row \"off | Hoist needed\"", shows[0]);
            // This risk assessment shows a disabled Assessment button, while the health assessment
            // in shows[2] shows none at all.
            Assert.Contains("Button \"Assessment\" (disabled)", shows[0]);
            Assert.Contains("row \"Nutrition\"", shows[1]);
            Assert.DoesNotContain("Falls", shows[1]);
            Assert.DoesNotContain("Assessment\"", shows[2]);
            Assert.Contains("ALERT \"Review\": \"Record Saved Successfully\"", output);
            Assert.Contains("row \"on | Appetite | Eats half\"", shows[3]);
            Assert.Contains("Picker = \"Poor\" (3 items)", shows[3]);
        }

        [Fact]
        public void RiskAttachmentsAndPoliciesOpenTheServersFile()
        {
            using var h = new Harness();
            h.StartServer();
            // Only some customers see Risk Attachments (carepage.xaml.cs): project 3 is one.
            string output = h.Phone(new[] { "tap Configure", "tap Settings", "type tbPIN 0000", "tap OK", "type tbProduct 3", "tap Save" }
                .Concat(Care(h, "tap Risk Attachments", "show", "tap Falls & mobility plan", "tap Back", "tap Back", "tap Back",
                "tap Policies and Procedures", "show", "tap Fire safety & evacuation")).ToArray());
            string[] shows = Harness.Shows(output);
            Assert.Contains("Button \"Falls & mobility plan\"", shows[0]);
            Assert.Contains("Button \"Hoist check\"", shows[0]);
            Assert.Contains("Button \"Safeguarding adults\"", shows[1]);
            // The Launcher stub prints one OPEN line for each file it opens; the two groups
            // capture the path and the byte count, and the first match comes from the attachment
            // and the second from the policy.
            var opened = Regex.Matches(output, @"OPEN (.*) \((\d+) bytes\)");
            Assert.Equal(2, opened.Count);
            Assert.EndsWith("falls-risk-plan.txt", opened[0].Groups[1].Value);
            Assert.Equal("Falls risk plan for Ann Smith\nFrame within reach; night light on; rug removed.\n", File.ReadAllText(opened[0].Groups[1].Value));
            // The policy's byte count must equal the length of the bytes stored on the server.
            Assert.Equal(h.Sql("select length(bytes) from policies where description = 'Fire safety & evacuation'"), opened[1].Groups[2].Value);
            Assert.StartsWith("Fire safety\nRaise the alarm", File.ReadAllText(opened[1].Groups[1].Value));
        }

        [Fact]
        public void BodyMapMarksNotesAndSavesObservationsCommentsAndPhotos()
        {
            using var h = new Harness();
            h.StartServer();
            string photo = Path.Combine(Path.GetDirectoryName(h.PhoneData), "photo.jpg");
            File.WriteAllBytes(photo, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
            // [1] head (front), [11] right forearm (front): the first and eleventh areas the map shows.
            string output = h.Phone(Care(h, "tap Body Map", "show", "tap 1", "type tbObservation Small cut on the forehead",
                "tap Save Observation", "show", "tap 1", "show", "tap Back", "show", "tap 11", "show", "type 3 Fading well",
                "type 4 Dressing changed", $"camera {photo}", "tap Add Photo", "tap Save Comments / Photo", "show", "tap 11", "show"));
            string[] shows = Harness.Shows(output);
            Assert.Contains("[1] bodymapobject (3,0) #6600FF00", shows[0]);
            Assert.Contains("[11] bodymapobject (2,5) #66FF0000", shows[0]);
            Assert.Equal(40, Regex.Matches(shows[0], "bodymapobject").Count);
            // After the observation is saved, area 1 takes the colour that area 11 showed on the
            // first screen.
            Assert.Contains("[1] bodymapobject (3,0) #66FF0000", shows[1]);
            Assert.Contains("Label \"Small cut on the forehead\"", shows[2]);
            Assert.Contains("Label \"Ann Smith - Right forearm (front)\"", shows[4]);
            Assert.Contains("Label \"Bruise fading - 2026-12-01 09:30:00", shows[4]);
            Assert.DoesNotContain("No change", shows[4]);
            Assert.Contains("Label \"Skin tear near the elbow\"", shows[4]);
            Assert.Equal(3, Regex.Matches(output, "\"Comment successfully downloaded\"").Count);
            // Two notes, two replies: the page returns to the body map once.
            Assert.Contains("== Body Map ==", shows[5]);
            Assert.Contains("Fading well - ", shows[6]);
            Assert.Contains("Dressing changed - ", shows[6]);
            // Counts the saved comment rows whose photo column holds the value written for the
            // taken picture.
            Assert.Equal("2", h.Sql("select count(*) from bodymap_comments where photo = '/9j/2Q=='"));
        }

        [Fact]
        public void BodyMapSavesNothingWhenNothingWasEntered()
        {
            using var h = new Harness();
            h.StartServer();
            string photo = Path.Combine(Path.GetDirectoryName(h.PhoneData), "photo.jpg");
            File.WriteAllBytes(photo, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
            // The head has no notes: a photo alone has nothing to go with, the first time and the next.
            string output = h.Phone(Care(h, "tap Body Map", "show", "tap 1", "tap Save Observation", "tap Save Comments / Photo",
                $"camera {photo}", "tap Add Photo", "tap Save Comments / Photo", "tap Save Comments / Photo", "show"));
            // The four alerts are for an empty observation, empty comments, and twice for a photo
            // with no notes.
            Assert.Equal(4, Regex.Matches(output, "ALERT \"Body Map\": \"No Data to Save\"").Count);
            Assert.DoesNotContain("CRASH", output);
            // After with "show" gives the last screen shown: the notes page is still open after
            // the failed saves.
            Assert.Contains("== Body Map Notes ==", Harness.After(output, "show"));
            Assert.Equal("0", h.Sql("select count(*) from bodymap_notes where area_id = 1"));
        }
    }
}
