using System.Threading.Tasks;
using Xunit;

namespace MobileApp.Tests.App
{
    [Collection("Phone")]
    public class AppStartTests
    {
        [Fact]
        public async Task FirstStart_SetsUpAProfile_AndTheNextStartShowsTheLogin()
        {
            await using var app = await PhoneSession.StartAsync();
            app.See("WelcomePage");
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
            app.Do("type password Wrong-1", "tap Confirm");
            app.See("Certificate warning");
            app.Do("tap Always allow");
            app.See("Wrong password");
            app.Do("tap OK", "type password Anna-1234", "tap Confirm");
            app.See("fingerprint", 60);
            app.Do("tap No");
            var lists = app.See("Team WiFi", 30);
            Assert.Contains("Mail", lists);

            app.Restart();
            app.See("LoginPage");
        }
    }
}
