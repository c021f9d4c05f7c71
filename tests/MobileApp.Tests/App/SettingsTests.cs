/*
 * Exercises the settings page and everything reached from it on the simulated phone: the general
 * options and the tabs, fingerprint login, automatic and manual sync, the Android device settings,
 * the developer tools and the resolver for uploads the server refused. Tests open the page through
 * OpenSettings and check the results on screen, in AppSettings read on the UI thread, or in the
 * server's Demo database read under its Lock. ChangeOnServer and EditUserName make the changes
 * that sync must carry in either direction. SyncAfter waits until a sync has finished, and
 * SleepFor moves the app's sleep time back so the automatic logout can be tested without waiting.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MobileApp.NativeFeatures;
using MobileApp.Utils;
using Newtonsoft.Json.Linq;
using PhoneHost;
using Plugin.Multilingual;
using VelrivikApi.Data.Enums;
using Xamarin.Forms;
using Xunit;

namespace MobileApp.Tests.App
{
    /// <summary>The settings page, the Android device settings, the developer tools and the sync error resolver.</summary>
    [Collection("Phone")]
    public class SettingsTests
    {
        /// <summary>
        /// The menu is awaited before Settings is tapped, so the second tap does not come before
        /// the menu shows; the method returns the text of the settings page and is internal so
        /// other test classes can use it.
        /// </summary>
        internal static string OpenSettings(PhoneSession app)
        {
            app.Do("tap ImageMenu");
            app.See("Log out");
            app.Do("tap Settings");
            return app.See("SettingsPage");
        }

        /// <summary>
        /// Takes no lock itself; every caller holds the server lock around it.
        /// </summary>
        private static VelrivikServer.Db Demo(PhoneSession app) => app.Server.State.Databases.Single(d => d.Name == "Demo");

        /// <summary>
        /// Single throws when a container or item name is missing or occurs twice, which fails the
        /// test.
        /// </summary>
        private static string ServerValue(PhoneSession app, string container, string item)
        {
            lock (app.Server.State.Lock)
            {
                var id = Demo(app).Containers.Values.Single(c => c.Name == container).Id;
                return Demo(app).Items.Values.Single(i => i.ContainerId == id && i.Name == item).Value;
            }
        }

        /// <summary>Changes an item on the server, as another user would (with a new time stamp) or as a silent fix (without).</summary>
        private static void ChangeOnServer(PhoneSession app, string container, string item, string value, bool newTimeStamp = true)
        {
            lock (app.Server.State.Lock)
            {
                var id = Demo(app).Containers.Values.Single(c => c.Name == container).Id;
                var row = Demo(app).Items.Values.Single(i => i.ContainerId == id && i.Name == item);
                row.Value = value;
                // Without a newer time stamp, the app's ordinary sync does not pick the change up;
                // the sync test below relies on this for its silent fix.
                if (newTimeStamp)
                    row.TimeStampUtc = DateTime.UtcNow;
            }
        }

        /// <summary>Edits the user name of a password on its detail page and saves it; saving queues an automatic sync.</summary>
        private static void EditUserName(PhoneSession app, string password, string value)
        {
            // The detail page is awaited before editing and again after saving, so the back tap
            // comes only after the save has finished.
            app.Do("tap " + password, "tap Open");
            app.See("<Edit>");
            app.Do("tap Edit", "type User " + value, "tap Save");
            app.See("<Edit>");
            app.Do("tap ImageArrowLeft");
            app.See("PasswordsListsWrapperPage");
        }

        /// <summary>The app goes to the background for the given time and comes back (the time is set back rather than waited).</summary>
        private static string SleepFor(PhoneSession app, TimeSpan time)
        {
            // The stamp is set to the current time minus the given time, through
            // Application.Current on the UI thread: for example, two minutes gives an idle time
            // above the one-minute logout and 30 seconds one below it; the text after resuming is
            // returned.
            app.Do("sleep");
            app.Phone.Ui.Invoke(() => typeof(MobileApp.App).GetField("_wentToSleepTimeStamp", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(Application.Current, DateTime.Now - time));
            return app.Do("resume");
        }

        [Fact]
        public async Task SettingsPage_StoresTheGeneralSettings_TheTabsFollow_AndTheInformationOpens()
        {
            await using var app = await PhoneSession.StartAsync();
            app.SetUpProfile();
            var settings = OpenSettings(app);
            // The profile starts with a one-minute automatic logout, and the version shown is the
            // app assembly's version cut to three parts.
            Assert.Contains("<Automatic logout After 1 minute>", settings);
            Assert.Contains($"<Version {typeof(MobileApp.App).Assembly.GetName().Version.ToString(3)}>", settings);

            // The tabs follow when the list page shows again: no search tab, no personal tab.
            app.Do("tap Show search tab", "tap Hide personal tab", "tap Show all passwords in the search tab");
            // The tab bar is rebuilt only when the list page shows again, so the settings taps
            // take effect here.
            var tabs = app.Do("tap ImageArrowLeft");
            Assert.Contains("- Team WiFi", tabs);
            Assert.DoesNotContain("AllPasswordsIndicator", tabs);
            Assert.DoesNotContain("Personal", tabs);
            // Back again: the search tab lists nothing until a search (all passwords are off), the personal tab is back.
            OpenSettings(app);
            app.Do("tap Show search tab", "tap Hide personal tab", "tap ImageArrowLeft");
            var search = app.Do("tap AllPasswordsIndicator");
            // List entries appear as "- name" in the screen text, so no "- " means the search tab
            // lists nothing before a search.
            Assert.DoesNotContain("- ", search);
            Assert.Contains("- Mail", app.Do("type Search Mail", "tap ImageSearchCombi"));
            Assert.Contains("Personal", app.Do("tap ImageClose", "tap Frame 2"));

            // At most one entry; a count above 300 asks first (No keeps the value).
            OpenSettings(app);
            // A maximum of 1 is taken without a question; 500 brings up the warning, and No keeps
            // the 1.
            app.Do("tap Show all passwords in the search tab", "tap Maximum number", "type #1 1", "tap OK");
            app.Do("tap Maximum number", "type #1 500", "tap OK");
            app.See("Showing many entries can slow the app down.");
            Assert.Contains("<Maximum number of entries shown 1>", app.Do("tap No"));
            app.Do("tap ImageArrowLeft", "tap AllPasswordsIndicator");
            app.See("Only the first 1 passwords are shown.");

            // Licences (the embedded HTML), online help, privacy policy.
            OpenSettings(app);
            // The page's length is compared with the embedded resource, which shows that the whole
            // file is displayed.
            using (var html = typeof(MobileApp.App).Assembly.GetManifestResourceStream("MobileApp.Resources.3rdpartylicenses.html"))
                Assert.Contains($"(web page, {new StreamReader(html).ReadToEnd().Length} characters)", app.Do("tap Open source licences"));
            app.Do("back", "tap Online help");
            // Online help hands exactly one https address to the phone, which records it in
            // OpenedUris.
            Assert.Contains("https://", app.Phone.OpenedUris.Single());
            app.Do("tap Privacy policy");
            app.See("No data is passed to third parties.");
            app.Do("tap Close");

            // Five quick taps on the version: developer mode, with a toast.
            for (var i = 0; i < 4; i++)
                app.Do("tap Version");
            Assert.DoesNotContain("Logging", app.Phone.Show());
            app.Do("tap Version");
            Assert.Contains("Developer mode activated", app.Phone.Toasts);
            app.See("<Clear database>");

            // Automatic logout: never, then after one minute in the background. The next login builds the tabs anew.
            app.Do("tap Show search tab", "tap Automatic logout", "tap Never", "tap ImageArrowLeft");
            // With the logout set to Never, two minutes away keep the session; with one minute, 30
            // seconds keep it and two minutes end it.
            Assert.Contains("PasswordsListsWrapperPage", SleepFor(app, TimeSpan.FromMinutes(2)));
            OpenSettings(app);
            app.Do("tap Automatic logout", "tap After 1 minute", "tap ImageArrowLeft");
            Assert.Contains("PasswordsListsWrapperPage", SleepFor(app, TimeSpan.FromSeconds(30)));
            SleepFor(app, TimeSpan.FromMinutes(2));
            app.See("LoginPage");
            app.Do("type Password Anna-1234", "tap Log in");
            Assert.DoesNotContain("AllPasswordsIndicator", app.See("Personal", 30));
        }

        [Fact]
        public async Task Fingerprint_OnAsksTheSensorAndStoresThePassword_OffRemovesIt()
        {
            await using var app = await PhoneSession.StartAsync();
            app.SetUpProfile(fingerprint: true);
            // Reads the stored encrypted password on the UI thread; null means biometric login is
            // off.
            byte[] Stored() => app.Phone.Ui.Invoke(() => AppSettings.DatabaseProfiles.Single().FingerprintEncryptedPassword);

            Assert.Contains("<fingerprint Activated>", OpenSettings(app));
            app.Do("tap fingerprint");
            app.See("Do you want to turn off biometric login?");
            Assert.Contains("<fingerprint Deactivated>", app.Do("tap Yes"));
            Assert.Null(Stored());

            // A finger the sensor does not know changes nothing.
            app.Phone.Options.Fingerprint = "refuse";
            app.Do("tap fingerprint");
            app.See("Fingerprint not recognised");
            Assert.Contains("<fingerprint Deactivated>", app.Do("tap OK"));
            Assert.Null(Stored());

            app.Phone.Options.Fingerprint = "accept";
            Assert.Contains("<fingerprint Activated>", app.Do("tap fingerprint"));
            // The stored bytes, decrypted through the fingerprint service under the profile's
            // database name, give the profile's password in UTF-8.
            var password = app.Phone.Ui.Invoke(() => DependencyService.Get<IFingerprint>().DecryptPassword("Demo", Stored()));
            Assert.Equal("Anna-1234", Encoding.UTF8.GetString(password));
        }

        [Fact]
        public async Task AutomaticSync_FollowsTheModeAndTheConnection_ManualAndFullSyncAlwaysRun()
        {
            await using var app = await PhoneSession.StartAsync();
            app.SetUpProfile();
            // Arrives polls the server value for up to 20 seconds, while StaysAway waits a fixed 3
            // seconds and then requires that the value has not arrived.
            void Arrives(string value) => Assert.True(SpinWait.SpinUntil(() => ServerValue(app, "Mail", "User") == value, 20000), "not synced: " + value);
            void StaysAway(string value)
            {
                Thread.Sleep(3000);
                Assert.NotEqual(value, ServerValue(app, "Mail", "User"));
            }

            OpenSettings(app);
            Assert.Contains("<Automatic synchronisation Only on Wi-Fi>", app.Do("tap Automatic synchronisation", "tap Only on Wi-Fi"));
            app.Do("tap ImageArrowLeft");
            // The network is switched after the mode is set: an edit on cellular stays local, and
            // the next edit on Wi-Fi is uploaded.
            app.Phone.Options.Network = "Cellular";
            EditUserName(app, "Mail", "one@example.org");
            StaysAway("one@example.org");
            app.Phone.Options.Network = "WiFi";
            EditUserName(app, "Mail", "two@example.org");
            Arrives("two@example.org");

            OpenSettings(app);
            app.Do("tap Automatic synchronisation", "tap Off", "tap ImageArrowLeft");
            EditUserName(app, "Mail", "three@example.org");
            StaysAway("three@example.org");
            // A manual sync runs whatever the mode; the settings page shows its time.
            OpenSettings(app);
            app.Do("tap Synchronise now");
            app.See("The synchronisation is running in the background.");
            // SyncAfter returns the stored sync time, which the settings page shows in local time
            // in the app's current culture.
            var synced = SyncAfter(app, "tap OK");
            Assert.Equal("three@example.org", ServerValue(app, "Mail", "User"));
            app.See($"<Last synchronisation {synced.ToLocalTime().ToString(CrossMultilingual.Current.CurrentCultureInfo)}>");

            // With On every connection selected, an edit is uploaded even on cellular.
            app.Do("tap Automatic synchronisation", "tap On every connection", "tap ImageArrowLeft");
            app.Phone.Options.Network = "Cellular";
            EditUserName(app, "Mail", "four@example.org");
            Arrives("four@example.org");

            // A silent fix on the server (same time stamp) comes only with the sync of all data.
            ChangeOnServer(app, "Team WiFi", "User", "fixed@example.org", newTimeStamp: false);
            OpenSettings(app);
            app.Do("tap Synchronise now");
            SyncAfter(app, "tap OK");
            // The ordinary sync leaves the silently fixed value out of the list, and only the sync
            // of all data brings it.
            Assert.DoesNotContain("fixed@example.org", app.Do("tap ImageArrowLeft"));
            OpenSettings(app);
            app.Do("tap Synchronise all data");
            SyncAfter(app, "tap OK");
            app.Do("tap ImageArrowLeft");
            app.See("Team WiFi | fixed@example.org");
        }

        /// <summary>Does the touch and waits until a sync from the server has finished after it; returns its time.</summary>
        internal static DateTime SyncAfter(PhoneSession app, string touch)
        {
            // The test requires both a newer sync time and no sync running, for up to 20 seconds,
            // so it does not return while a sync is still in progress.
            DateTime? LastSync() => app.Phone.Ui.Invoke(() => AppSettings.DatabaseProfiles.Single().LastOfflineSyncUtc);
            var before = LastSync();
            app.Do(touch);
            Assert.True(SpinWait.SpinUntil(() => LastSync() > before && !app.Phone.Ui.Invoke(() => MobileApp.Session.AppSession.GetCurrentSession().IsSyncRunning), 20000));
            return LastSync().Value;
        }

        [Fact]
        public async Task AndroidDeviceSettings_ShowThePhonesStateAndOpenItsSettings()
        {
            // The phone reports autofill as running and drawing over other apps as granted, which
            // the page shows as Activated; the accessibility service is off.
            await using var app = await PhoneSession.StartAsync(new PhoneOptions { AutofillRunning = true, CanDrawOverApps = true });
            app.SetUpProfile();
            // The Android head's accessibility service records the apps the user told it to leave alone.
            app.Phone.Ui.Invoke(() => AppSettings.BlacklistedAppsForAccessibilityService = new List<string> { "com.example.bank", "com.example.shop" });
            var settings = OpenSettings(app);
            Assert.Contains("<Autofill service Activated>", settings);
            Assert.Contains("<Accessibility service Deactivated>", settings);
            Assert.Contains("<Draw over other apps Activated>", settings);

            // Each of these settings opens the matching system settings page, and OpenedUris
            // records them in order.
            app.Do("tap Autofill service", "tap Draw over other apps");
            // The accessibility service needs the disclosure accepted once; declining opens nothing.
            app.Do("tap Accessibility service");
            app.See("Use of the accessibility service");
            // The disclosure comes back after Decline; Accept opens the settings page, and a later
            // tap opens it without asking, which gives two accessibility entries.
            app.Do("tap Decline", "tap Accessibility service", "tap Accept", "tap Accessibility service");
            Assert.Equal(new[] { "settings:autofill", "settings:draw-over-apps", "settings:accessibility", "settings:accessibility" }, app.Phone.OpenedUris);

            app.Do("tap Apps to ignore");
            app.See("[x] com.example.shop");
            // Unchecking one app and confirming with OK stores the remaining list.
            app.Do("tap com.example.bank", "tap OK");
            Assert.Equal(new[] { "com.example.shop" }, app.Phone.Ui.Invoke(() => AppSettings.BlacklistedAppsForAccessibilityService));

            app.Do("tap Allow screenshots");
            app.See("after restarting the app");
            // Screenshots take effect only after a restart, but the setting is stored at once.
            Assert.Contains("<Allow screenshots Activated>", app.Do("tap Ok"));
            Assert.True(app.Phone.Ui.Invoke(() => AppSettings.AllowScreenshots));
        }

        [Fact]
        public async Task DeveloperTools_LogFile_Database_SendToAnAddress_BackupRestoreClear()
        {
            await using var app = await PhoneSession.StartAsync();
            app.SetUpProfile();
            var received = new ConcurrentQueue<JObject>();
            // A loopback listener on port 8002 receives what the app sends: each connection
            // carries one JSON object, read to the end of the stream, with FileName and base64
            // FileData.
            var listener = new TcpListener(IPAddress.Loopback, 8002);
            listener.Start();
            _ = Task.Run(async () =>
            {
                while (true)
                    using (var client = await listener.AcceptTcpClientAsync())
                    using (var reader = new StreamReader(client.GetStream()))
                        received.Enqueue(JObject.Parse(await reader.ReadToEndAsync()));
            });
            try
            {
                OpenSettings(app);
                // Five taps turn on developer mode, which the log and database tools need.
                for (var i = 0; i < 5; i++)
                    app.Do("tap Version");
                app.Do("tap Delete log file");
                app.See("There is no log file to delete.");
                app.Do("tap OK", "tap Logging");

                // With logging on, the error of sending a log file that does not exist yet goes into the log file.
                app.Do("tap Send log file", "type #1 127.0.0.1", "tap OK");
                app.See("Could not find file");
                app.Do("tap OK");
                // Show log file displays the log, which now holds the exception from the failed
                // send.
                Assert.Contains("FileNotFoundException", app.Do("tap Show log file"));
                app.Do("tap Share");
                // Share hands the log file's path to the phone.
                Assert.EndsWith("/MobileApp.log", app.Phone.OpenedUris.Single());
                app.Do("back", "tap Send log file", "type #1 127.0.0.1", "tap OK");
                // The second send succeeds because the log file now exists, and its decoded data
                // holds the logged exception.
                Assert.True(SpinWait.SpinUntil(() => received.Any(f => (string)f["FileName"] == "MobileApp.log"), 10000));
                Assert.Contains("FileNotFoundException", Encoding.UTF8.GetString(Convert.FromBase64String((string)received.Single()["FileData"])));
                app.Do("tap Delete log file");
                app.See("The log file was deleted.");
                app.Do("tap OK", "tap Logging");
                Assert.Contains("<Logging Deactivated>", app.Phone.Show());

                // A query, its rows and their count; a malformed query shows its error.
                const string Passwords = "SELECT Discriminator FROM MtoData WHERE Discriminator = 'MtoContainer'";
                // Count runs the query and reads the screen: the line after Go holds the row count
                // and the next line holds the rows, whose MtoContainer occurrences must match it.
                // For example, a count of 3 with three occurrences splits into 4 parts, and 4 - 1
                // = 3.
                int Count()
                {
                    var lines = app.Do("tap Inspect database", "type \"DB Query\" " + Passwords, "tap Go").Split('\n');
                    app.Do("back");
                    var go = Array.FindIndex(lines, l => l.Contains("<Go>"));
                    var count = int.Parse(lines[go + 1]);
                    Assert.Equal(count, lines[go + 2].Split("MtoContainer").Length - 1);
                    return count;
                }
                var passwords = Count();
                Assert.True(passwords >= 3);
                // A malformed query shows the SQLite error instead of rows.
                Assert.Contains("SQLite Error 1", app.Do("tap Inspect database", "type \"DB Query\" SELEC nothing", "tap Go"));
                app.Do("back");

                // The database to the remote app service at an address.
                app.Do("tap Send database", "type #1 127.0.0.1", "tap OK");
                Assert.True(SpinWait.SpinUntil(() => received.Any(f => ((string)f["FileName"]).EndsWith(".db")), 10000));
                var database = Convert.FromBase64String((string)received.First(f => ((string)f["FileName"]).EndsWith(".db"))["FileData"]);
                // The first 15 bytes are the SQLite file header, which shows that a database file
                // arrived.
                Assert.Equal("SQLite format 3", Encoding.ASCII.GetString(database, 0, 15));

                // Back up, clear (no passwords left), restore (they are back).
                app.Do("tap Backup database");
                app.See("The database was backed up.");
                app.Do("tap OK", "tap Clear database");
                // After the clear, the query finds no rows; after the restore, it finds the same
                // count as before.
                Assert.Equal(0, Count());
                app.Do("tap Restore database");
                app.See("The database was restored.");
                app.Do("tap OK");
                Assert.Equal(passwords, Count());
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public async Task SyncErrorResolver_StepsThroughRefusedContainers_AndAppliesTheChoices()
        {
            await using var app = await PhoneSession.StartAsync();
            app.SetUpProfile();
            OpenSettings(app);
            app.Do("tap Resolve synchronisation errors");
            app.See("There are no synchronisation errors.");
            // Two back taps leave the resolver and then the settings page.
            app.Do("tap ImageArrowLeft", "tap ImageArrowLeft");

            // Ben changes Team WiFi on the server, and an administrator leaves anna only the right to read Mail; anna's
            // phone does not know yet and lets her edit both: the server refuses both uploads.
            ChangeOnServer(app, "Team WiFi", "User", "ben@example.org");
            lock (app.Server.State.Lock)
            {
                var mail = Demo(app).Containers.Values.Single(c => c.Name == "Mail").Id;
                Demo(app).Rights.Single(r => r.DataId == mail && r.LegitimateId == Demo(app).User("anna").Id).Rights = VelrivikRights.RightRead;
            }
            EditUserName(app, "Team WiFi", "anna-wifi@example.org");
            EditUserName(app, "Mail", "anna-mail@example.org");

            OpenSettings(app);
            app.Do("tap Resolve synchronisation errors");
            // The resolver lists both refused containers, Team WiFi with the conflict first and
            // Mail with the access denial second; Next after the last wraps round to the first,
            // and Previous wraps back.
            var first = app.See("1 of 2", 30);
            Assert.Contains("Team WiFi", first);
            Assert.Contains("User: Conflict: ContainerItem", first);
            var second = app.Do("tap Next");
            Assert.Contains("2 of 2", second);
            Assert.Contains("User: Access denied.", second);
            Assert.Contains("Team WiFi", app.Do("tap Next"));
            Assert.Contains("Mail", app.Do("tap Previous"));

            // Mail: try again (the default); Team WiFi: the server's data. Apply runs the full sync.
            app.Do("tap Previous", "tap Use the server's data", "tap Apply");
            app.See("The selected actions will be applied.");
            app.Do("tap OK");
            var left = app.See("1 of 1", 30);
            Assert.Contains("Mail", left);
            Assert.DoesNotContain("Team WiFi", left);
            app.Do("tap Use the server's data", "tap Apply", "tap OK");
            app.See("There are no synchronisation errors.", 30);
            app.Do("tap ImageArrowLeft", "tap ImageArrowLeft");
            // Taking the server's data dropped both local edits, so the lists show the server's
            // values.
            var lists = app.See("Team WiFi | ben@example.org");
            Assert.Contains("Mail | anna@example.org", lists);
        }
    }
}
