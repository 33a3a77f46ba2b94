/*
 * Tests of customer import, login, logout, inactivity time-out and area selection, run against the
 * test server that StartServer launches. StopServer makes the server unreachable so the failure
 * paths can be checked. Each Phone call replays commands on the same Harness, so settings and area
 * choices from one call carry into the next. Setup and LogIn provide shared prefixes of commands.
 */
using System.Linq;
using Xunit;

namespace CareLogger.Tests
{
    public class LoginTests
    {
        [Fact]
        public void ImportSettingsRefusesAnUnknownIdAndImportsTheCustomer()
        {
            using var h = new Harness();
            h.StartServer();
            // A customer with no settings PIN keeps the phone's own (0000).
            h.Sql("update tablet_setup set pin = '' where customer_id = 'CARE01'");
            // The unknown ID comes first, then the known one in the same run, so both alerts land
            // in one transcript.
            string output = h.Phone("tap Configure", "tap Import Settings", "type tbID NOPE99", "tap Save",
                "tap Configure", "tap Import Settings", "type tbID CARE01", "tap Save", "show",
                "tap Configure", "tap Settings", "type tbPIN 0000", "tap OK", "show");
            Assert.Contains("ALERT \"Customer ID\": \"This customer ID is not recognised\"", output);
            Assert.Contains("ALERT \"Customer ID\": \"Customer settings imported successfully\"", output);
            // The text after the last "tap Save" must show Home with the imported customer's name.
            string home = Harness.After(output, "tap Save");
            Assert.Contains("== Home ==", home);
            Assert.Contains("Label \"Maple House Care\"", home);
            // The last show is the Settings page, holding the server address the import brought
            // in.
            Assert.Contains("Entry tbIP = \"127.0.0.1:5000\"", Harness.After(output, "show"));

            // Enter with the registration service unreachable leaves the ID open to correct.
            h.StopServer();
            // Pressing Enter in the ID field starts the import just as Save does.
            string failed = h.Phone("tap Configure", "tap Import Settings", "type tbID CARE01", "enter tbID", "show");
            Assert.Contains("ALERT \"Communications Problem\": \"Customer server not found\"", failed);
            // After the failed import, nothing on the last screen is disabled.
            Assert.DoesNotContain("(disabled)", Harness.After(failed, "show"));
        }

        [Fact]
        public void LogInThroughEnterOpensTheMenuTheUserMayUse()
        {
            using var h = new Harness();
            h.StartServer();
            // The same credentials are submitted by the Login button and then by Enter in the
            // password field.
            string output = h.Phone(h.Setup().Concat(new[] { "tap Log In", "type tbName carol", "type tbPassword carol123", "tap Login",
                "enter tbPassword", "show" }).ToArray());
            // The licence alert is expected here, but the menu still opens after it.
            Assert.Contains("ALERT \"Licence\": \"Licence ID unavailable\"", output);
            string menu = Harness.After(output, "show");
            Assert.Contains("== Main ==", menu);
            Assert.Contains("Button \"Messages\"", menu);
            Assert.Contains("Button \"Call Log\"", menu);

            // A second user's menu lacks Messages and Call Log, so the buttons follow the user's
            // rights.
            string sam = h.Phone("tap Log In", "type tbName sam", "type tbPassword sam123", "enter tbPassword", "show");
            Assert.Contains("Button \"Service Users\"", sam);
            Assert.DoesNotContain("Button \"Messages\"", sam);
            Assert.DoesNotContain("Button \"Call Log\"", sam);
        }

        [Fact]
        public void WrongPasswordIsRefusedAndTheFieldsStayEnabled()
        {
            using var h = new Harness();
            h.StartServer();
            string output = h.Phone(h.LogIn("carol", "wrong").Concat(new[] { "show" }).ToArray());
            Assert.Contains("ALERT \"Password Authority\": \"Either your username or password has not been recognised", output);
            string login = Harness.After(output, "show");
            Assert.Contains("== Login ==", login);
            // Carriage returns are stripped so the "\n" after the name matches on any line ending.
            Assert.Contains("Entry tbName = \"carol\"\n", login.Replace("\r", ""));
            Assert.DoesNotContain("(disabled)", login);

            // A password longer than 8 characters (tom's) is taken whole, not by its start.
            Assert.Contains("ALERT \"Password Authority\"", h.Phone("tap Log In", "type tbName tom", "type tbPassword tomhughes20", "enter tbPassword"));
            Assert.Contains("== Main ==", Harness.After(h.Phone("tap Log In", "type tbName tom", "type tbPassword tomhughes2026", "enter tbPassword", "show"), "show"));

            // With the server gone the fields are enabled again, to try once more.
            h.StopServer();
            // The name is not typed again; only the password is entered before the failed attempt.
            string unreachable = h.Phone("tap Log In", "type tbPassword tomhughes2026", "enter tbPassword", "show");
            Assert.Contains("ALERT \"Communications Problem\": \"Server not found\"", unreachable);
            Assert.DoesNotContain("(disabled)", Harness.After(unreachable, "show"));
        }

        [Fact]
        public void LogOutReturnsHomeAndLogInAsksAgain()
        {
            using var h = new Harness();
            h.StartServer();
            string output = h.Phone(h.LogIn("carol", "carol123").Concat(new[] { "tap Log Out", "show", "tap Log In", "show" }).ToArray());
            Assert.Contains("== Home ==", Harness.After(output, "tap Log Out"));
            string login = Harness.After(output, "tap Log In");
            Assert.Contains("== Login ==", login);
            // After logout, the password field is empty when the login page reopens.
            Assert.Contains("Entry tbPassword = \"\"", login);
            Assert.DoesNotContain("(disabled)", login);
        }

        [Fact]
        public void InactivityTimeOutReturnsHomeAndClearsTheLogin()
        {
            using var h = new Harness();
            h.StartServer();
            // The time-out is set to 2, and the 3500 wait is meant to outlast it before the Areas
            // tap.
            string output = h.Phone(h.Setup().Concat(new[] { "tap Configure", "tap Settings", "type tbPIN 0000", "tap OK", "type tbTimeOut 2", "tap Save",
                "tap Log In", "type tbName carol", "type tbPassword carol123", "enter tbPassword", "wait 3500", "tap Areas", "show", "tap Log In", "show" }).ToArray());
            // The Areas tap fails because the app has already returned to Home.
            Assert.Contains("ERROR no element \"Areas\"", output);
            Assert.Contains("== Home ==", Harness.After(output, "tap Areas"));
            Assert.Contains("Entry tbPassword = \"\"", Harness.After(output, "tap Log In"));
        }

        [Fact]
        public void AreasAreToggledSelectedAllOrNoneAndKept()
        {
            using var h = new Harness();
            h.StartServer();
            // Shows(output)[1] follows toggling row 4, [3] follows Select All, and the last show
            // follows Deselect All.
            string output = h.Phone(h.LogIn("carol", "carol123").Concat(new[] { "tap Areas", "show", "tap 4", "tap Save", "tap Areas", "show",
                "tap Select All", "tap Save", "tap Service Users", "show", "back", "tap Areas", "show", "tap Deselect All", "show" }).ToArray());
            Assert.Contains("row \"Oak Wing | off\"", Harness.Shows(output)[1]);
            // With every area selected, all four service users are offered.
            Assert.Contains("Picker cbClients = \"Ann Smith\" (4 items)", Harness.After(output, "tap Service Users"));
            Assert.DoesNotContain("| off", Harness.Shows(output)[3]);
            Assert.DoesNotContain("| on", Harness.After(output, "tap Deselect All"));

            // A fresh login shows the saved selection kept; tapping 2 then turns that area off
            // again.
            string again = h.Phone("tap Log In", "type tbName carol", "type tbPassword carol123", "enter tbPassword", "tap Areas", "show",
                "tap 2", "tap Save", "tap Areas", "show");
            Assert.Contains("row \"Beech Wing | on\"", Harness.After(again, "enter tbPassword"));
            string kept = Harness.After(again, "tap Save");
            Assert.Contains("row \"Beech Wing | off\"", kept);
            Assert.Contains("row \"Oak Wing | on\"", kept);
        }

        [Fact]
        public void LogInKeepsOnlyTheAreasOfTheUser()
        {
            using var h = new Harness();
            h.StartServer();
            // The first user saves a two-area selection, then a second user logs in. The client
            // list holds two entries.
            string output = h.Phone(h.LogIn("carol", "carol123").Concat(new[] { "tap Areas", "tap Deselect All", "show", "tap 2", "tap 6", "tap Save",
                "tap Log Out", "tap Log In", "type tbName sam", "type tbPassword sam123", "enter tbPassword", "tap Service Users", "show" }).ToArray());
            Assert.Contains("Picker cbClients = \"Ann Smith\" (2 items)", Harness.After(output, "tap Service Users"));
        }
    }
}
