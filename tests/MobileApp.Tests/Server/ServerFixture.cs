using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using MobileClientLayer.Callbacks;
using MobileClientLayer.Data;
using MobileClientLayer.Enums;
using MobileClientLayer.Session;
using MobileClientLayer.TaskScheduling;
using OfflineAccessDataLayer.Database.Context;
using OfflineAccessDataLayer.Database.Context.GlobalDatabase;
using VelrivikApi;
using VelrivikApi.Data;
using VelrivikApi.Data.Authentication.Enums;
using VelrivikApi.Managers;
using VelrivikServer;

namespace MobileApp.Tests.Server
{
    /// <summary>The server stand-in on a free 127.0.0.1 port (HTTPS, self-signed) with a small test seed, and profiles on it.</summary>
    internal sealed class TestServer : IAsyncDisposable
    {
        /// <summary>
        /// Must equal ben's TotpSecret in Seed, which is a separate copy of the same text.
        /// </summary>
        public const string BenTotp = "JBFHX9CSUMMI2IFV";
        /// <summary>
        /// The passwords here must match those the tests pass. Mail's parent is anna, so only she
        /// gets it, and Second has no users.
        /// </summary>
        private const string Seed = """
            { "Databases": [
              { "Name": "Main",
                "Users": [ { "UserName": "anna", "Password": "Anna-1234", "FirstName": "Anna" },
                           { "UserName": "ben", "Password": "Ben-1234", "FirstName": "Ben", "TotpSecret": "JBFHX9CSUMMI2IFV" } ],
                "Groups": [ { "Name": "Team", "Members": [ "anna", "ben" ] } ],
                "Containers": [
                  { "Name": "Mail", "Parent": "anna", "Items": [ { "Name": "Password", "Type": "Password", "Value": "mail-secret" } ] },
                  { "Name": "Wifi", "Parent": "Team", "Rights": [ "anna", "ben" ], "Items": [ { "Name": "Password", "Type": "Password", "Value": "wifi-secret" } ] },
                  { "Name": "Printer", "Parent": "Team", "Rights": [ "anna", "ben" ] },
                  { "Name": "Old", "Parent": "Team", "Rights": [ "anna", "ben" ] } ],
                "Options": { "MobileDatabaseExpirationDays": 30 } },
              { "Name": "Second" } ] }
            """;

        private readonly string _folder = Directory.CreateTempSubdirectory("server-tests").FullName;
        public ServerHost Host { get; private set; }
        /// <summary>
        /// The first database in seed order.
        /// </summary>
        public Db Main => Host.State.Databases[0];

        public static async Task<TestServer> StartAsync()
        {
            // Both factories are process-wide and are set here, before any session opens on this
            // server.
            var phone = new DbContextConfig { ContextType = ContextType.Production, DeviceType = DeviceType.Android };
            MobileDbContextFactory.Initialize(phone);
            GlobalDbContextFactory.Initialize(phone);
            var server = new TestServer();
            File.WriteAllText(Path.Combine(server._folder, "seed.json"), Seed);
            // Port 0 lets the host pick a free port; Host.Address then includes it.
            server.Host = await ServerHost.StartAsync(new[] { "--Port=0", "--Seed=" + Path.Combine(server._folder, "seed.json") });
            return server;
        }

        public UserProfile NewProfile(string userName) => new UserProfile
        {
            ProfileId = Guid.NewGuid(), ServerAddress = Host.Address, DatabaseName = "Main", UserName = userName,
            DatabasePath = Path.Combine(_folder, Guid.NewGuid() + ".db")
        };

        /// <summary>A session on the profile, with the callback standing in for the app.</summary>
        public DataAccess Open(UserProfile profile, TestCallback callback)
        {
            var dataAccess = new DataAccess(profile, callback, new DataAccessConfiguration { ImagePath = _folder });
            // RequestOnlineLogin starts authentication through DataAccess, so the callback needs
            // it before any login.
            callback.DataAccess = dataAccess;
            return dataAccess;
        }

        /// <summary>Another client of the same server (VelrivikApi directly), logged in as ben: changes data on the server.</summary>
        public async Task<VelrivikApi.VelrivikApi> BenOnServerAsync()
        {
            // The API sits under "/api", and every request goes through a handler that accepts
            // only this host's certificate.
            var api = new VelrivikApi.VelrivikApi(Host.Address + "/api", new VelrivikApiOptions { HttpMessageHandlerFactoryCallback = TrustingHandler });
            await TestCallback.LoginAsync(api.AuthenticationManagerV2.StartNewAuthentication("Main", "ben"), "Ben-1234", BenTotp);
            return api;
        }

        public HttpMessageHandler TrustingHandler() => new HttpClientHandler
        {
            ServerCertificateCustomValidationCallback = (_, certificate, _, _) => certificate?.Thumbprint == Host.Certificate.Thumbprint
        };

        public async ValueTask DisposeAsync()
        {
            // The host goes first so its database files are released before the folder is deleted.
            await Host.DisposeAsync();
            try
            {
                Directory.Delete(_folder, true);
            }
            catch (IOException)
            {
                // SQLite may still hold a pooled connection on a database file.
            }
        }
    }

    /// <summary>What the app does for the client layer: logs in with the password it was given, answers certificate questions.</summary>
    internal class TestCallback : IDataAccessCallback
    {
        public DataAccess DataAccess;
        public readonly string Password;
        public readonly string TotpSecret;
        public readonly InvalidCertificateAction CertificateAction;
        public int CertificateQuestions;
        public int ProfileChanges;
        public readonly List<Exception> Errors = new List<Exception>();

        public TestCallback(string password, string totpSecret = null, InvalidCertificateAction certificateAction = InvalidCertificateAction.AllowThisSession)
        {
            Password = password;
            TotpSecret = totpSecret;
            CertificateAction = certificateAction;
        }

        public string UsedPassword { get; set; }
        public ITaskManagerCallback TaskManagerCallback => null;

        public static async Task LoginAsync(VelrivikApi.Internals.AuthFlow.IAuthenticationFlow flow, string password, string totpSecret)
        {
            await flow.StartLogin();
            // Runs until no requirement is left. It always takes the first possible requirement
            // and fills only its first field.
            for (var next = flow.GetNextRequirement(); next != null; next = flow.GetNextRequirement())
            {
                var requirement = next.PossibleRequirements[0];
                // An OTP field gets a code generated from the secret at that moment; any other
                // field gets the password.
                requirement.Fields[0].Value = requirement.Fields[0].FieldType == AuthenticationFieldType.OTP
                    ? OneTimePasswordManager.GenerateGoogleAuthenticatorOtp(totpSecret).OneTimePassword
                    : password;
                await flow.Authenticate(requirement);
            }
        }

        public async Task<bool> RequestOnlineLogin()
        {
            await LoginAsync(DataAccess.StartNewAuthentication(), Password, TotpSecret);
            // Set only after the whole flow succeeds; a throw leaves the previous value.
            UsedPassword = Password;
            return true;
        }

        public string GetLastValidOnlinePassword() => Password;

        public InvalidCertificateAction GetActionForInvalidCertificate()
        {
            // Counted on every question, because the tests assert how often a session asked.
            CertificateQuestions++;
            return CertificateAction;
        }

        public HttpMessageHandler CreateHttpHandler(Func<X509Certificate2, bool> funcShouldAcceptInvalidCertificate) => new HttpClientHandler
        {
            ServerCertificateCustomValidationCallback = (_, certificate, _, errors) => errors == SslPolicyErrors.None || funcShouldAcceptInvalidCertificate(certificate)
        };

        public void DbProfileChanged() => ProfileChanges++;
        public void HandleException(Exception ex, string context) => Errors.Add(ex);
        /// <summary>Only syncs the test asks for run (not the one a login queues).</summary>
        public bool ShouldExecuteSync(bool isManualSync) => isManualSync;
        public Task SyncStarted() => Task.CompletedTask;
        public Task SyncFinished() => Task.CompletedTask;
        public Task<bool> ShouldReconnectAfterSessionExpired() => Task.FromResult(true);
        public Task<bool> ShouldReconnectAfterCredentialsBecameInvalid() => Task.FromResult(false);
        public Task<ChangeUserPasswordResult> RequestNewUserPassword(VelrivikPolicy policy, bool userHasToChangePasswordOnNextLogin, DateTime userLastPasswordChange) =>
            Task.FromResult<ChangeUserPasswordResult>(null);
        public Task<IReadOnlyCollection<VelrivikMultiFactorAuthenticationField>> OnRequestMfa(VelrivikMultiFactorAuthenticationRequest request) =>
            Task.FromResult<IReadOnlyCollection<VelrivikMultiFactorAuthenticationField>>(null);
        public void OfflinePwChanged(string offlinePw) { }
        public Task<string> RequestOfflineDatabasePassword(int counter) => Task.FromResult<string>(null);
        public Task ShowMessage(string resourceName) => Task.CompletedTask;
        public Task<bool> ShowYesNoMessage(string resourceName) => Task.FromResult(true);
        public void SetIgnoreDbProfileChangedEvent(bool newValue) { }
        public void Info(string message) { }
        public void Error(Exception exception, string whatHappened) => Errors.Add(exception);
        public void Warning(string warning) { }
        public void Fatal(string message) { }
    }
}
