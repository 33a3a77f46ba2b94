/*
 * Xunit checks of the app's home screen and settings page. Each test builds a fresh Harness,
 * replays scripted commands through Phone and searches the returned text transcript. None of these
 * tests starts the server, so they run with no back end.
 */
using Xunit;

namespace CareLogger.Tests
{
    public class HomeTests
    {
        [Fact]
        public void HomeOpensWithLogInAndNothingStored()
        {
            using var h = new Harness();
            string screen = h.Phone("show");
            Assert.Contains("== Home ==", screen);
            Assert.Contains("Button \"Log In\"", screen);
            Assert.Contains("Label \"No records to be downloaded\"", screen);
            Assert.DoesNotContain("CRASH", screen);
        }

        [Fact]
        public void WrongPinIsRefusedAndSettingsSurviveARestart()
        {
            using var h = new Harness();
            // The PIN 1234 is refused, so the Settings page must not appear anywhere in this
            // transcript.
            string wrong = h.Phone("tap Configure", "tap Settings", "type tbPIN 1234", "tap OK", "show");
            Assert.Contains("ALERT \"PIN Authority\": \"PIN incorrect\" [OK]", wrong);
            Assert.DoesNotContain("== Settings ==", wrong);

            string saved = h.Phone("tap Configure", "tap Settings", "type tbPIN 0000", "tap OK", "type tbIP 127.0.0.1:5000", "type tbTimeOut 45", "tap Save", "show");
            // Only the text from the last "> show" echo onward is searched, so the Home check
            // applies to the screen reached after Save and not to an earlier one.
            Assert.Contains("== Home ==", saved.Substring(saved.LastIndexOf("> show")));
            // A separate Phone run on the same Harness must still show the saved address and
            // time-out.
            string again = h.Phone("tap Configure", "tap Settings", "type tbPIN 0000", "tap OK", "show");
            Assert.Contains("Entry tbIP = \"127.0.0.1:5000\"", again);
            Assert.Contains("Entry tbTimeOut = \"45\"", again);
        }

        [Fact]
        public void SendStoredDataWithNothingStored()
        {
            using var h = new Harness();
            // With an empty store, sending raises no alert and the empty-store label stays in
            // place.
            string screen = h.Phone("tap Send stored data", "show");
            Assert.DoesNotContain("ALERT", screen);
            Assert.Contains("Label \"No records to be downloaded\"", screen);
        }
    }
}
