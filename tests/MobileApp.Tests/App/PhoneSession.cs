using System;
using System.IO;
using System.Threading.Tasks;
using PhoneHost;
using VelrivikApi.Managers;
using VelrivikServer;
using Xunit;

namespace MobileApp.Tests.App
{
    /// <summary>The app's tests share Xamarin.Forms' statics and the phone's home folder: they run one at a time.</summary>
    [CollectionDefinition("Phone", DisableParallelization = true)]
    public class PhoneCollection
    {
    }

    /// <summary>
    /// The app on the phone stand-in (a fresh data folder) against the server stand-in with the demo seed on a free
    /// 127.0.0.1 port; touches as a user types them.
    /// </summary>
    internal sealed class PhoneSession : IAsyncDisposable
    {
        public const string BenTotp = "JBSWY3DPEHPK3PXP";
        private readonly PhoneOptions _options;

        public ServerHost Server { get; private set; }
        public Phone Phone { get; private set; }
        public string DataFolder { get; } = Directory.CreateTempSubdirectory("phone").FullName;

        private PhoneSession(PhoneOptions options) => _options = options ?? new PhoneOptions();

        public static async Task<PhoneSession> StartAsync(PhoneOptions options = null, params string[] serverSettings)
        {
            var session = new PhoneSession(options);
            var settings = new string[serverSettings.Length + 1];
            settings[0] = "--Port=0";
            serverSettings.CopyTo(settings, 1);
            session.Server = await ServerHost.StartAsync(settings);
            session.Phone = PhoneApp.Boot(session.DataFolder, session._options);
            return session;
        }

        /// <summary>Closes the app and starts it again on the same phone (its data stays).</summary>
        public void Restart()
        {
            Phone.Dispose();
            Phone = PhoneApp.Boot(DataFolder, _options);
        }

        /// <summary>Types each line at the phone; a touch that finds nothing fails the test.</summary>
        public string Do(params string[] lines)
        {
            foreach (var line in lines)
            {
                var answer = Phone.Do(line);
                Assert.True(answer.Length == 0, answer + Environment.NewLine + Phone.Show());
            }
            return Phone.Show();
        }

        /// <summary>Waits until the screen shows the text.</summary>
        public string See(string text, int seconds = 20)
        {
            Assert.True(Phone.WaitFor(text, seconds), $"Expected \"{text}\" on the screen:{Environment.NewLine}{Phone.Show()}");
            return Phone.Show();
        }

        /// <summary>Stops the server and starts it again on the same port (new state from the seed, new keys and certificate).</summary>
        public async Task RestartServer(params string[] serverSettings)
        {
            var port = new Uri(Server.Address).Port;
            await Server.DisposeAsync();
            var settings = new string[serverSettings.Length + 1];
            settings[0] = "--Port=" + port;
            serverSettings.CopyTo(settings, 1);
            Server = await ServerHost.StartAsync(settings);
        }

        public static string Otp() => OneTimePasswordManager.GenerateGoogleAuthenticatorOtp(BenTotp).OneTimePassword;

        /// <summary>The first start as a user does it: server address, certificate, database, user, password, fingerprint login or not.</summary>
        public void SetUpProfile(string user = "anna", string password = "Anna-1234", string database = "Demo", bool fingerprint = false)
        {
            See("Start");
            Do("tap Start", "type address " + Server.Address, "tap Connect");
            See("Certificate warning");
            Do("tap Allow this time");
            See(database);
            Do("tap " + database, "type User " + user, "tap Log in");
            See("Privacy policy");
            Do("tap Accept");
            See("Enter password");
            Do("type password " + password, "tap Confirm");
            See("Certificate warning");
            Do("tap Always allow");
            if (user == "ben")
            {
                See("authenticator");
                Do("type #1 " + Otp(), "tap Confirm");
            }
            See("fingerprint", 60);
            Do(fingerprint ? "tap Yes" : "tap No");
            if (fingerprint)
                Do("tap OK");
            See("PasswordsListsWrapperPage", 30);
        }

        public async ValueTask DisposeAsync()
        {
            Phone?.Dispose();
            await Server.DisposeAsync();
            try
            {
                Directory.Delete(DataFolder, true);
            }
            catch (IOException)
            {
                // SQLite may still hold a pooled connection on a database file.
            }
        }
    }
}
