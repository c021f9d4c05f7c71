/*
 * Drives the app on a simulated phone, with a test server behind it, through its login paths:
 * password and fingerprint login, choosing and editing profiles, logout, online re-authentication,
 * certificate warnings and the dialogs that follow a changed server password. Each test starts its
 * own PhoneSession and sets up a profile through it. It then alternates UI commands (Do) with
 * waits for text on screen (See), and checks AppSettings or the server's in-memory state, always
 * reading the server state under its Lock. Two helpers count a user's server sessions, so a test
 * can tell whether a login really reached the server, and move the app's recorded sleep time back
 * so the idle logout can be tested without waiting.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using MobileApp.Utils;
using PhoneHost;
using Xunit;

namespace MobileApp.Tests.App
{
    /// <summary>
    /// All tests in the "Phone" collection run one after another under xUnit, which matters because
    /// every test writes the static AppSettings.
    /// </summary>
    [Collection("Phone")]
    public class LoginTests
    {
        [Fact]
        public async Task PasswordLogin_RefusesEmptyWrongAndDeclined_AndSyncsAnExpiredDatabaseFirst()
        {
            await using var app = await PhoneSession.StartAsync();
            app.SetUpProfile();
            app.Restart();
            app.See("LoginPage");
            // The offline data was last synchronised longer ago than the server's 30 expiration days.
            var profiles = AppSettings.DatabaseProfiles;
            // 31 days is one past the 30 expiration days, so the next login with the server must
            // synchronise before the lists open; the list is assigned back through the setter and
            // the app restarted so the app starts from the stored value.
            profiles[0].LastOfflineSyncUtc = DateTime.UtcNow.AddDays(-31);
            AppSettings.DatabaseProfiles = profiles;
            app.Restart();
            // This is the baseline count of server sessions: the refused logins below must leave
            // it unchanged, and the successful one must raise it.
            var sessions = Sessions(app, "anna");

            // Logging in with the password field still empty is refused with a prompt.
            app.Do("tap Log in");
            app.See("Please enter your password");
            app.Do("tap OK");

            // A new version of the privacy policy is to be accepted first.
            AppSettings.AcceptedPrivacyPolicyVersion = -1;
            app.Do("type Password Anna-1234", "tap Log in");
            app.See("Privacy policy");
            app.Do("tap Decline");
            // Declining the policy leaves the app on the login page without logging in.
            Assert.Contains("LoginPage", app.Phone.Show());

            // This time the policy is accepted, so the wrong password reaches the question whether
            // it changed, and No cancels the whole login.
            app.Do("type Password Wrong-1", "tap Log in", "tap Accept");
            app.See("Has your password changed?");
            app.Do("tap No");
            app.See("cancelled");
            app.Do("tap OK");
            Assert.Contains("LoginPage", app.Phone.Show());
            Assert.Equal(sessions, Sessions(app, "anna"));

            // With the right password the expired data is reported and then synchronised, so the
            // lists page gets a longer wait.
            app.Do("type Password Anna-1234", "tap Log in");
            app.See("The offline database has expired");
            app.Do("tap OK");
            app.See("PasswordsListsWrapperPage", 30);
            // The sync time has been renewed within the last minute, and the server holds a new
            // session for the user.
            Assert.True(AppSettings.DatabaseProfiles[0].LastOfflineSyncUtc > DateTime.UtcNow.AddMinutes(-1));
            Assert.True(Sessions(app, "anna") > sessions);
        }

        [Fact]
        public async Task FingerprintLogin_LogsInWhenTheSensorAccepts_AndStaysWhenItRefuses()
        {
            await using var app = await PhoneSession.StartAsync();
            // With fingerprint set, the profile keeps a password for biometric login, so the login
            // page offers the fingerprint button.
            app.SetUpProfile(fingerprint: true);
            app.Restart();
            app.See("Log in with fingerprint");
            // With no sensor option set, the scan succeeds and logs in straight away.
            app.Do("tap Log in with fingerprint");
            app.See("PasswordsListsWrapperPage", 30);

            // Declining a new privacy policy after the scan leaves no password behind for the next login.
            app.Restart();
            AppSettings.AcceptedPrivacyPolicyVersion = -1;
            app.Do("tap Log in with fingerprint");
            app.See("Privacy policy");
            // After Decline, a password login with the empty field gets the empty-password prompt,
            // which shows that the scan filled in nothing.
            app.Do("tap Decline", "tap Log in");
            app.See("Please enter your password");
            app.Do("tap OK");

            app.Restart();
            // The simulated sensor now refuses the finger, so the app reports it and stays on the
            // login page.
            app.Phone.Options.Fingerprint = "refuse";
            app.Do("tap Log in with fingerprint");
            app.See("Fingerprint not recognised");
            app.Do("tap OK");
            Assert.Contains("LoginPage", app.Phone.Show());
        }

        [Fact]
        public async Task Profiles_AreChosenAddedEditedAndDeleted_AndTheStartPageFollows()
        {
            await using var app = await PhoneSession.StartAsync();
            app.SetUpProfile();
            app.Restart();
            // A second profile is added through the fast connect page; the server's certificate
            // causes a warning both when connecting and when logging in.
            app.Do("tap ImageAdd", "type address " + app.Server.Address, "tap Connect");
            app.See("Certificate warning");
            // Allow this time covers only the connection, so the login asks again, and this time
            // Always allow is chosen.
            app.Do("tap Allow this time", "tap Archive", "type User anna", "tap Log in", "type password Anna-1234", "tap Confirm");
            app.See("Certificate warning");
            app.Do("tap Always allow");
            app.See("fingerprint", 60);
            app.Do("tap No");
            app.See("Old server", 30);

            app.Restart();
            // With two profiles stored, a restart opens the profile list instead of a login page.
            app.See("ProfileSelectionPage");
            app.Do("tap ImageAdd");
            app.See("FastConnectPage");
            app.Do("back");
            app.See("ProfileSelectionPage");
            app.Do("tap Archive");
            app.See("->Archive");
            app.Do("type Password Anna-1234", "tap Log in");
            app.See("Old server", 30);
            // The idle logout returns to the login of the profile used last, over the profile list.
            app.Do("sleep");
            // Moving the sleep time back two minutes exceeds the one-minute logout, so resuming
            // logs out.
            ShiftSleepTime(app, TimeSpan.FromMinutes(-2));
            app.Do("resume");
            app.See("->Archive");
            // Renaming the profile changes the title of its login page, and its list entry then
            // shows the new name together with the user.
            app.Do("tap ImageEdit", "type #4 Old archive", "tap Save");
            app.See("Log in to profile / Old archive");
            app.Do("tap ImageArrowLeft");
            app.See("- Old archive | anna");

            // The new name is stored in AppSettings, and the profile's database file exists before
            // it is deleted.
            var archive = AppSettings.DatabaseProfiles.Single(p => p.DatabaseName == "Archive");
            Assert.Equal("Old archive", archive.ProfileName);
            Assert.True(File.Exists(archive.DatabasePath));
            // Deleting the profile removes its database file and its settings entry and returns to
            // the login page of the remaining Demo profile; with only one profile left, a restart
            // goes straight to that login page.
            app.Do("tap Old archive", "tap ImageEdit", "tap Delete");
            app.See("delete this profile");
            app.Do("tap Yes");
            app.See("LoginPage");
            Assert.Contains("->Demo", app.Phone.Show());
            Assert.False(File.Exists(archive.DatabasePath));
            Assert.Single(AppSettings.DatabaseProfiles);
            app.Restart();
            app.See("LoginPage");
        }

        [Fact]
        public async Task Logout_FromTheTabMenuAndAfterTheIdleTime_ReturnsToTheLogin()
        {
            await using var app = await PhoneSession.StartAsync();
            app.SetUpProfile();
            // Answering No to the logout question keeps the lists page.
            app.Do("tap ImageMenu", "tap Log out");
            app.See("Do you want to log out?");
            app.Do("tap No");
            Assert.Contains("PasswordsListsWrapperPage", app.Phone.Show());
            app.Do("tap ImageMenu", "tap Log out", "tap Yes");
            app.See("LoginPage");
            // The count is polled for up to 10 seconds rather than checked once, because it need
            // not drop at the moment the login page shows.
            Assert.True(SpinWait.SpinUntil(() => Sessions(app, "anna") == 0, 10000));

            app.Do("type Password Anna-1234", "tap Log in");
            app.See("Team WiFi", 30);
            // A short absence keeps the session; one longer than LogoutMinutes (1) ends it.
            app.Do("sleep", "resume");
            Assert.Contains("PasswordsListsWrapperPage", app.Phone.Show());
            app.Do("sleep");
            // 61 seconds back is just past the one minute, whereas the immediate sleep and resume
            // above kept the session.
            ShiftSleepTime(app, TimeSpan.FromSeconds(-61));
            app.Do("resume");
            app.See("LoginPage");
        }

        [Fact]
        public async Task OnlineReauthentication_RunsTheServersLoginFlowInTheLoginPopup()
        {
            await using (var app = await PhoneSession.StartAsync())
            {
                app.SetUpProfile("ben", "Ben-1234");
                // The server's session ends; the next sync asks to log in again: the known password, then the code.
                app.Do("tap ImageMenu", "tap Settings");
                // Clearing every server session under the server lock makes the app's session
                // invalid on the server.
                lock (app.Server.State.Lock)
                    app.Server.State.Sessions.Clear();
                app.Do("tap Synchronise now", "tap OK");
                app.See("Your session has expired. Log in again?");
                app.Do("tap Yes");
                app.See("Enter token");
                app.Do("type token " + PhoneSession.Otp(), "tap Confirm");
                // Exactly one session: the cleared one no longer exists, so only the new login is
                // counted.
                Assert.True(SpinWait.SpinUntil(() => Sessions(app, "ben") == 1, 10000));

                // A login that needs the server asks for the password the server declined; cancel ends it.
                app.Restart();
                // When the user confirms that the password changed, the app asks for the server
                // password, and Cancel there ends the whole login.
                app.Do("type Password Wrong-1", "tap Log in");
                app.See("Has your password changed?");
                app.Do("tap Yes");
                app.See("Enter password");
                app.Do("tap Cancel");
                app.See("cancelled");
                app.Do("tap OK");
                Assert.Contains("LoginPage", app.Phone.Show());
                // The second round enters the server password and then the one-time code, which
                // completes the login and opens the lists.
                app.Do("type Password Wrong-1", "tap Log in", "tap Yes");
                app.See("Enter password");
                app.Do("type password Ben-1234", "tap Confirm");
                app.See("Enter token");
                app.Do("type token " + PhoneSession.Otp(), "tap Confirm");
                app.See("PasswordsListsWrapperPage", 30);
            }

            // A separate session sets up a user whom the server requires to change the password at
            // the next login.
            await using (var app = await PhoneSession.StartAsync())
            {
                app.SetUpProfile("carl", "Carl-1234");
                app.Restart();
                app.Do("type Password Carl-1234", "tap Log in");
                app.See("You have to change your password.", 30);
                // The new password is entered in two fields; a weak one is refused by the server's
                // policy, then a stronger one is accepted.
                app.Do("type Current Carl-1234", "type #2 weakpass", "type #3 weakpass", "tap OK");
                app.See("does not meet the password policy");
                app.Do("type #2 Carl-5678!x", "type #3 Carl-5678!x", "tap OK");
                // The change popup closing is taken as the sign that the change went through; the
                // server's stored user is then checked under its lock.
                Assert.True(SpinWait.SpinUntil(() => !app.Phone.Show().Contains("ChangeUserPasswordPopup"), 10000));
                lock (app.Server.State.Lock)
                {
                    var carl = app.Server.State.Databases.Single(d => d.Name == "Demo").User("carl");
                    Assert.Equal("Carl-5678!x", carl.Password);
                    Assert.False(carl.Dto.HasToChangePasswordOnNextLogin);
                }
            }
        }

        [Fact]
        public async Task InvalidCertificate_DeniedForTheSession_AllowedOnce_OrAlwaysForTheProfile()
        {
            await using var app = await PhoneSession.StartAsync();
            // A fresh install shows the start page, so this test builds the Demo profile itself
            // instead of calling SetUpProfile.
            app.See("Start");
            app.Do("tap Start", "type address " + app.Server.Address, "tap Connect", "tap Allow this time", "tap Demo", "type User anna", "tap Log in",
                "tap Accept", "type password Anna-1234", "tap Confirm");
            app.See("Certificate warning");
            app.Do("tap Allow this time");
            app.See("fingerprint", 60);
            app.Do("tap No");
            app.See("Team WiFi", 30);

            app.Restart();
            var sessions = Sessions(app, "anna");
            app.Do("type Password Anna-1234", "tap Log in");
            app.See("Certificate warning", 30);
            // Cancelling the login after the warning still opens the offline lists, with no
            // session on the server; a manual sync in the same run shows no warning and adds no
            // session, so the refusal holds for the rest of the app session.
            app.Do("tap Cancel login");
            app.See("Team WiFi", 30);
            app.Do("tap ImageMenu", "tap Settings", "tap Synchronise now", "tap OK");
            // A fixed two-second pause gives the background sync time to show a warning if it were
            // going to.
            Thread.Sleep(2000);
            Assert.DoesNotContain("Certificate warning", app.Phone.Show());
            Assert.Equal(sessions, Sessions(app, "anna"));

            // Both answers let the login through; each round stores the new count, so the next
            // round must exceed it.
            foreach (var answer in new[] { "Allow this time", "Always allow" })
            {
                app.Restart();
                app.Do("type Password Anna-1234", "tap Log in");
                app.See("Certificate warning", 30);
                app.Do("tap " + answer);
                Assert.True(SpinWait.SpinUntil(() => Sessions(app, "anna") > sessions, 10000));
                sessions = Sessions(app, "anna");
            }

            // After Always allow, the profile logs in without asking, which gets a longer wait.
            app.Restart();
            app.Do("type Password Anna-1234", "tap Log in");
            Assert.True(SpinWait.SpinUntil(() => Sessions(app, "anna") > sessions, 20000));
            Assert.DoesNotContain("Certificate warning", app.Phone.Show());
        }

        [Fact]
        public async Task Dialogs_AnswerTheSyncQuestion_AndTheOldOfflinePasswordAfterTheServerChangedIt()
        {
            // The test starts on a cellular network, so the Wi-Fi only sync mode chosen below
            // holds automatic sync back.
            await using var app = await PhoneSession.StartAsync(new PhoneOptions { Network = "Cellular" });
            app.SetUpProfile();
            app.Do("tap ImageMenu", "tap Settings", "tap Automatic synchronisation");
            app.Do("tap Only", "back");
            Assert.Equal(global::MobileClientLayer.Enums.AutomaticSyncMode.OnlyWiFi, AppSettings.SyncMode);
            // The server is set up again: anna has a new password and a new key pair.
            var seed = Path.Combine(app.DataFolder, "seed.json");
            // The seed file is copied with the password text replaced, and the server is restarted
            // with that copy, while the app's offline data still uses the old password.
            File.WriteAllText(seed, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")).Replace("Anna-1234", "Anna-5678"));
            await app.RestartServer("--Seed=" + seed);
            app.Restart();

            // The new password does not open the offline data, so the app asks whether it changed;
            // Yes needs a sync, which asks first on cellular, and No cancels the login.
            app.Do("type Password Anna-5678", "tap Log in");
            app.See("Has your password changed?");
            app.Do("tap Yes");
            app.See("The offline data is outdated. Synchronise now?");
            app.Do("tap No");
            app.See("cancelled");
            app.Do("tap OK", "type Password Anna-5678", "tap Log in", "tap Yes");
            app.See("Synchronise now?");
            app.Do("tap Yes");
            app.See("Certificate warning", 30);
            app.Do("tap Always allow");
            // The app also needs the previous password; a wrong one is reported and can be entered
            // again.
            app.See("Previous password required", 30);
            app.Do("type #1 Anna-0000", "tap OK");
            app.See("The password entered was wrong.");
            app.Do("type #1 Anna-1234", "tap OK");
            app.See("PasswordsListsWrapperPage", 60);

            // After that, the new password opens the data directly.
            app.Restart();
            app.Do("type Password Anna-5678", "tap Log in");
            app.See("Team WiFi", 30);
        }

        /// <summary>
        /// The idle time is whole minutes (at least one): instead of waiting, the test moves the moment the app went to
        /// sleep back (App.OnSleep recorded it, App.OnResume compares it).
        /// </summary>
        private static void ShiftSleepTime(PhoneSession app, TimeSpan by)
        {
            // The private field is changed by reflection on the UI thread; it must already hold a
            // value, which the sleep command records, or .Value throws. For example, a sleep at
            // 10:00:00 shifted by -61 s reads as 09:58:59, which is 61 s idle.
            var field = typeof(MobileApp.App).GetField("_wentToSleepTimeStamp", BindingFlags.Instance | BindingFlags.NonPublic);
            app.Phone.Ui.Invoke(() => field.SetValue(app.Phone.App, ((DateTime?)field.GetValue(app.Phone.App)).Value + by));
        }

        /// <summary>
        /// Counts the server sessions whose user has the given user name, under the lock through
        /// which the server's state is shared.
        /// </summary>
        private static int Sessions(PhoneSession app, string user)
        {
            lock (app.Server.State.Lock)
                return app.Server.State.Sessions.Values.Count(s => s.User.Dto.UserName == user);
        }
    }
}
