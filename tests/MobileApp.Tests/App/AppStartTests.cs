using System.Threading.Tasks;
using Xunit;

namespace MobileApp.Tests.App
{
    /// <summary>
    /// Tests in the Phone collection don't run in parallel with each other.
    /// </summary>
    [Collection("Phone")]
    public class AppStartTests
    {
        [Fact]
        public async Task FirstStart_SetsUpAProfile_AndTheNextStartShowsTheLogin()
        {
            await using var app = await PhoneSession.StartAsync();
            app.See("WelcomePage");
            // An address with nothing answering gives the error path before the real server is
            // used.
            app.Do("tap Start", "type address https://127.0.0.1:1", "tap Connect");
            app.See("Error");
            app.Do("tap OK");
            Assert.Contains("FastConnectPage", app.Phone.Show());

            app.Do("type address " + app.Server.Address, "tap Connect");
            app.See("Certificate warning");
            app.Do("tap Allow this time");
            app.See("Archive");
            app.Do("tap Demo", "type User anna", "tap Log in");
            app.See("Privacy policy");
            app.Do("tap Accept");
            app.See("Enter password");
            // The certificate was allowed only this time at connect, so the login asks about it
            // again.
            app.Do("type password Wrong-1", "tap Confirm");
            app.See("Certificate warning");
            app.Do("tap Always allow");
            app.See("Wrong password");
            app.Do("tap OK", "type password Anna-1234", "tap Confirm");
            app.See("fingerprint", 60);
            app.Do("tap No");
            var lists = app.See("Team WiFi", 30);
            Assert.Contains("Mail", lists);

            // With a single profile, the start opens its login directly.
            app.Restart();
            app.See("LoginPage");
        }
    

        [Fact]
        public async Task ASecondProfile_ForTheTotpUser_MakesTheStartShowTheProfileList()
        {
            await using var app = await PhoneSession.StartAsync();
            app.SetUpProfile();
            // The first profile is set up and the second is added from the login page.
            app.Restart();
            app.See("LoginPage");

            app.Do("tap ImageAdd", "type address " + app.Server.Address, "tap Connect");
            app.See("Certificate warning");
            app.Do("tap Allow this time");
            app.See("Demo");
            app.Do("tap Demo", "type User ben", "tap Log in");
            app.See("Enter password");
            app.Do("type password Ben-1234", "tap Confirm");
            app.See("Certificate warning");
            app.Do("tap Always allow");
            app.See("authenticator");
            // This token is expected to be refused; then the current code from PhoneSession.Otp is
            // accepted.
            app.Do("type token 000000", "tap Confirm");
            app.See("Error");
            app.Do("tap OK", "type token " + PhoneSession.Otp(), "tap Confirm");
            app.See("fingerprint", 60);
            app.Do("tap No");
            app.See("Team WiFi", 30);

            // With two profiles, the start shows the list with both users.
            app.Restart();
            var start = app.See("ProfileSelectionPage");
            Assert.Contains("| anna", start);
            Assert.Contains("| ben", start);
        }

        [Fact]
        public async Task TheLogoOnTheWelcomePage_OpensTheLogFile()
        {
            await using var app = await PhoneSession.StartAsync();
            app.See("WelcomePage");
            // Two taps leave the welcome page in place; only the third opens the log.
            app.Do("tap ImageV8CombiInverted", "tap ImageV8CombiInverted");
            Assert.Contains("WelcomePage", app.Phone.Show());
            app.Do("tap ImageV8CombiInverted");
            app.See("LogfileViewPage");
        }
    }
}
