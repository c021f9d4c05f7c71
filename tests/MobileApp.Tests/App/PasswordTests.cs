using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VelrivikApi.Data;
using VelrivikServer;
using Xunit;

namespace MobileApp.Tests.App
{
    /// <summary>One password: view it on PasswordDetailPage, edit and save it, create one from a form, generate a password.</summary>
    [Collection("Phone")]
    public class PasswordTests
    {
        /// <summary>
        /// The shown one-time code may belong to the time step before or after the one read here,
        /// so the test accepts either of the two generated codes.
        /// </summary>
        [Fact]
        public async Task View_ShowsEachItemByItsKind_RevealsCopiesAndShowsTheOneTimeCode()
        {
            await using var app = await PhoneSession.StartAsync();
            app.SetUpProfile();
            app.Do("tap Server room", "tap Open");
            var page = app.See("Login code");
            foreach (var shown in new[] { "Berg, Anna (anna)", "[Rack: R4]", "[Notes: Key at the desk]", "[Console: https://console.example.org]",
                         "[Admin: admin@example.org]", "[Serviced: 2026-03-15]", "<(on) Alarm>", "[Floor: Basement]", "[Valid until: 2030-06-30]", "Work" })
                Assert.Contains(shown, page);
            Assert.DoesNotContain("room-secret-5", page);

            // The first Show reveals the password without asking. The second Show belongs to an
            // item that asks for a reason before its value appears.
            Assert.Contains("[Password: room-secret-5]", app.Do("tap Show"));
            app.Do("tap Show");
            app.See("give a reason");
            Assert.Contains("[Safe PIN: 2468]", app.Do("type reason Audit", "tap OK"));
            // Both revealed items have to be hidden again, so Hide is tapped twice.
            page = app.Do("tap Hide", "tap Hide");
            Assert.DoesNotContain("room-secret-5", page);
            Assert.DoesNotContain("2468", page);

            app.Do("tap Console");
            Assert.Equal("https://console.example.org", app.Phone.ClipboardText);
            Assert.Contains("Console copied to the clipboard.", app.Phone.Toasts);
            app.Do("tap Password", "tap Typing aid");
            Assert.Contains("TypingAidPopup", app.See("13"));
            app.Do("tap Close");

            var before = PhoneSession.Otp();
            page = app.Do("tap ImageContainerItemTypeOtp");
            // The code is read from the field whose label is the dashed placeholder, and the
            // spaces that group its digits are stripped before it is compared.
            Assert.Contains(Value(page, "-  -  -    -  -  -").Replace(" ", ""), new[] { before, PhoneSession.Otp() });
            // The search starts at the Login code element, so the progress marker found belongs to
            // the one-time code and not to something higher on the screen.
            Assert.Contains("(progress 0.", page.Substring(page.IndexOf("<Login code>", StringComparison.Ordinal)));
            // Tapped again, the code is hidden and its countdown stops.
            Assert.Contains("[-  -  -    -  -  -: ]", app.Do("tap ImageContainerItemTypeOtp"));
        }

        [Fact]
        public async Task Edit_ChangesItemsValidityTagsAndUnit_AndTheSaveReachesTheListAndTheServer()
        {
            await using var app = await PhoneSession.StartAsync();
            app.SetUpProfile();
            string oldCipher = null;
            // The stored cipher is kept here so the check after saving can tell that a new
            // password was uploaded, not merely that some value exists.
            AssertOnServer(app, db => (oldCipher = Item(db, "Mail", "Password").ValueMemo) != null);
            app.Do("tap Mail", "tap Open", "tap Edit", "type User anna.berg@example.org", "type \"Valid until\" 2031-01-31");
            // The existing tag is removed here, which is why Work must be gone after saving.
            app.Do("tap ImageClose", "tap Add");
            app.See("TagSelectionPage");
            app.Do("tap Home", "tap Create new tag", "type #1 Banking", "tap OK", "tap Add");
            // The preview is read before Use so the password that is shown, and later synced, can
            // be compared with it.
            var generated = Value(app.Do("tap Generate new"), "Preview");
            app.Do("tap Use", "tap Select organisational unit", "tap Team", "tap Choose the organisational unit");
            Assert.Contains("[Password: " + generated + "]", app.Do("tap Show"));

            app.Do("tap Save");
            var page = app.See("<Edit>");
            Assert.Contains("[User: anna.berg@example.org]", page);
            Assert.Contains("[Valid until: 2031-01-31]", page);
            Assert.Contains("Banking", page);
            Assert.Contains("Home", page);
            Assert.DoesNotContain("Work", page);
            Assert.Contains("Mail | anna.berg@example.org", app.Do("tap ImageArrowLeft"));

            AssertOnServer(app, db =>
            {
                var mail = db.Containers.Values.First(c => c.Name == "Mail");
                // The tag names are sorted so the comparison does not depend on the order the
                // server stores them in.
                var tags = db.DataTags.Where(t => t.DataId == mail.Id).Select(t => db.Tags[t.TagId].Name).OrderBy(n => n).ToList();
                // The validity date is compared as a local date because the form takes a local day
                // and converting from UTC could shift it.
                return Item(db, "Mail", "User").Value == "anna.berg@example.org" && mail.ValidTimeStampUtc?.ToLocalTime().Date == new DateTime(2031, 1, 31)
                       && tags.SequenceEqual(new[] { "Banking", "Home" }) && Item(db, "Mail", "Password").ValueMemo != oldCipher
                       && db.Bindings.Where(b => b.DataId == mail.Id).Select(b => b.ParentDataId).SequenceEqual(new[] { db.Group("Team").Id });
            });

            // The changed password still opens once the sync of all data has brought back the keys the server holds.
            SettingsTests.OpenSettings(app);
            app.Do("tap Synchronise all data");
            // The test waits until the sync has finished before reopening the password, so the
            // keys are in place when it is shown.
            SettingsTests.SyncAfter(app, "tap OK");
            app.Do("tap ImageArrowLeft", "tap Mail", "tap Open");
            Assert.Contains("[Password: " + generated + "]", app.Do("tap Show"));
        }

        [Fact]
        public async Task Edit_RefusesWhatItMayNotSave_DiscardsAndShowsASyncError()
        {
            await using var app = await PhoneSession.StartAsync();
            app.SetUpProfile();

            // A value longer than the form allows is shown as an error and not saved; discarding brings the stored one back.
            app.Do("tap Mail", "tap Open", "tap Edit", "type User " + new string('a', 30) + "@example.org");
            Assert.Contains("is too long.", app.Phone.Show());
            app.Do("tap Save");
            app.See("Error");
            // OK closes the error. Cancel with unsaved changes asks before discarding them.
            app.Do("tap OK", "tap Cancel");
            app.See("Discard your changes?");
            app.Do("tap Yes");
            Assert.Contains("[User: anna@example.org]", app.See("<Edit>"));

            // The OTP secret must be base32.
            string oldSecret = null;
            AssertOnServer(app, db => (oldSecret = Item(db, "Server room", "Login code").ValueMemo) != null);
            app.Do("tap ImageArrowLeft", "tap Server room", "tap Open", "tap Edit", "tap ImageProperties", "type secret not-base32!", "tap Save");
            Assert.Contains("The secret is not a valid Base32 key.", app.Phone.Show());
            app.Do("type secret GEZDGNBVGY3TQOJQ", "tap Save");
            Assert.Contains("[Changed: ]", app.Phone.Show());
            app.Do("type Floor Ground", "tap Save");
            Assert.Contains("[Floor: Ground]", app.See("<Edit>"));
            // Both changes are checked in one condition, so the retry in AssertOnServer waits
            // until both have reached the server.
            AssertOnServer(app, db => Item(db, "Server room", "Login code").ValueMemo != oldSecret && Item(db, "Server room", "Floor").Value == "Ground");

            // Without the move right the change is saved, the move is not.
            app.Do("tap ImageArrowLeft", "tap Printer", "tap Open", "tap Edit", "type User printer@example.org",
                "tap Select organisational unit", "tap Support", "tap Choose the organisational unit", "tap Save");
            // Without the move right on Printer the value change is still uploaded, but the
            // binding below stays on Team.
            app.See("could not be moved");
            app.Do("tap OK");
            AssertOnServer(app, db => Item(db, "Printer", "User").Value == "printer@example.org");
            // The server row is changed under the same lock the server state uses, so the app's
            // background sync never reads it half-written.
            lock (app.Server.State.Lock)
            {
                var db = app.Server.State.Databases.First(d => d.Name == "Demo");
                Assert.Equal(db.Group("Team").Id, db.Bindings.Single(b => b.DataId == db.Containers.Values.First(c => c.Name == "Printer").Id).ParentDataId);

                // Meanwhile another user changes the Team WiFi user name on the server: saving over it is a conflict.
                var user = Item(db, "Team WiFi", "User");
                user.Value = "ben@example.org";
                // The fresh time stamp marks the row as changed by someone else, which turns the
                // later save from the phone into a conflict.
                user.TimeStampUtc = DateTime.UtcNow;
            }
            app.Do("tap ImageArrowLeft", "tap Team WiFi", "tap Open", "tap Edit", "type User wifi@example.org", "tap Save");
            app.See("<Edit>");
            // The list knows the error once the background sync is done.
            Assert.True(app.Phone.WaitFor(_ => app.Do("tap ImageArrowLeft", "tap Team WiFi", "tap Open").Contains("<Synchronisation error>"), 30));
            app.Do("tap Synchronisation error");
            app.See("User: Conflict");
        }

        [Fact]
        public async Task Edit_IsNotOfferedWithoutTheEditRight()
        {
            await using var app = await PhoneSession.StartAsync();
            app.SetUpProfile("ben", "Ben-1234");
            // This profile may only read Printer, so Edit is missing while the values are still
            // shown. On Team WiFi it may edit.
            Assert.DoesNotContain("<Edit>", app.Do("tap Printer", "tap Open"));
            Assert.Contains("[User: print@example.org]", app.Phone.Show());
            Assert.Contains("<Edit>", app.Do("tap ImageArrowLeft", "tap Team WiFi", "tap Open"));
        }

        [Fact]
        public async Task Create_FromAFormInASharedUnit_WithAPreset_ReachesTheListAndTheServer()
        {
            await using var app = await PhoneSession.StartAsync();
            app.SetUpProfile();
            app.Do("tap ImageAdd.DarkBlue");
            app.See("Web login");
            app.Do("tap Web login");
            app.See("Select organisational unit");
            app.Do("tap Select organisational unit", "tap Team", "tap Choose the organisational unit", "tap Select rights template");
            app.See("Team data");
            app.Do("tap Team data", "type Name Office", "type User office@example.org", "tap Generate new", "tap Use", "tap Save");
            Assert.Contains("Office | office@example.org", app.See("PasswordsListsWrapperPage"));

            AssertOnServer(app, db =>
            {
                // FirstOrDefault and the null check keep the condition false until the new
                // container reaches the server. Item throws when the container is absent.
                var office = db.Containers.Values.FirstOrDefault(c => c.Name == "Office");
                return office != null && office.BaseContainerId == db.Containers.Values.First(c => c.Name == "Web login").Id
                       && Item(db, "Office", "User").Value == "office@example.org" && Item(db, "Office", "Password").ValueMemo != null
                       && db.Bindings.Any(b => b.DataId == office.Id && b.ParentDataId == db.Group("Team").Id)
                       && db.Rights.Any(r => r.DataId == office.Id && r.LegitimateId == db.Group("Team").Role.Id);
            });
        }

        [Fact]
        public async Task Generator_MakesCustomPhoneticAndPolicyPasswords_TakeOverWritesThemCloseDoesNot()
        {
            await using var app = await PhoneSession.StartAsync();
            app.SetUpProfile();
            app.Do("tap Mail", "tap Open", "tap Edit", "tap Generate new");
            // With upper case, numbers and special characters off, only lower case letters remain,
            // and excluding a to f leaves g to z, hence the pattern below.
            var page = app.Do("tap (on) Upper case letters", "tap (on) Numbers", "tap (on) Special characters", "type Exclude abcdef", "type Length 20");
            var custom = Value(page, "Preview");
            Assert.Matches("^[g-z]{20}$", custom);
            Assert.Contains("(progress 0.", page.Substring(page.IndexOf("[Preview", StringComparison.Ordinal)));

            page = app.Do("type \"Password generator\" Phonetic", "type syllables 2", "type Separator Hyphen", "tap (off) Use leetspeak", "type Length 14");
            var phonetic = Value(page, "Preview");
            Assert.Equal(14, phonetic.Length);
            Assert.Equal('-', phonetic[4]);
            // Leetspeak was switched on above, so these letters never appear in the phonetic
            // password.
            Assert.DoesNotMatch("[aeiost]", phonetic);

            page = app.Do("type \"Password generator\" Policy", "type policy Users");
            var policy = Value(page, "Preview");
            Assert.Equal(8, policy.Length);
            // Cancel closes the generator without writing, so the old password is still stored.
            // Only Use below replaces it.
            app.Do("tap Cancel", "tap Show");
            Assert.Contains("[Password: mail-secret-1]", app.Phone.Show());
            app.Do("tap Generate new", "type \"Password generator\" Policy", "type policy Users");
            var taken = Value(app.Phone.Show(), "Preview");
            Assert.Contains("[Password: " + taken + "]", app.Do("tap Use"));
        }

        private static VelrivikContainerItem Item(Db db, string container, string item)
        {
            var id = db.Containers.Values.First(c => c.Name == container).Id;
            return db.Items.Values.First(i => i.ContainerId == id && i.Name == item);
        }

        /// <summary>The value of the screen's field [name: value].</summary>
        private static string Value(string screen, string field)
        {
            // Three is added to skip the opening bracket, the colon and the space. For "[User:
            // x]\n", start lands on x, and the value ends at the first "]\n" after it.
            var start = screen.IndexOf("[" + field + ": ", StringComparison.Ordinal) + field.Length + 3;
            return screen.Substring(start, screen.IndexOf("]\n", start, StringComparison.Ordinal) - start);
        }

        /// <summary>Waits until the Demo database of the server satisfies the condition (the app syncs in the background).</summary>
        private static void AssertOnServer(PhoneSession app, Func<Db, bool> condition, int seconds = 30)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (true)
            {
                // The condition runs under the server lock and is retried every 200 ms. The
                // assertion fails only once the deadline has passed.
                lock (app.Server.State.Lock)
                    if (condition(app.Server.State.Databases.First(d => d.Name == "Demo")))
                        return;
                Assert.True(DateTime.UtcNow < end, "The server did not get the change.");
                Thread.Sleep(200);
            }
        }
    }
}
