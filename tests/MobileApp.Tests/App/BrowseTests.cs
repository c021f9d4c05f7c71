/*
 * UI tests for the passwords list wrapper page, covering its tabs, row limits, search and tag
 * filters, row menu, tab menu and outdated-sync handling. Each test starts a PhoneSession, sets up
 * a profile, drives the app with text commands through Do and See, and asserts on the rendered
 * text dump. Some tests also change or read server state, always under State.Lock, or change
 * AppSettings. Rows and Descendants walk the Xamarin.Forms logical tree of the top navigation page
 * to reach row views and labels. The "Phone" collection keeps these tests from running in parallel
 * with each other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using MobileApp.Controls;
using MobileApp.Session;
using MobileApp.Utils;
using MobileClientLayer.Enums;
using VelrivikApi.Data;
using VelrivikApi.Data.Enums;
using VelrivikServer;
using Xamarin.Forms;
using Xunit;

namespace MobileApp.Tests.App
{
    /// <summary>The tabs of PasswordsListsWrapperPage and the password list of each tab.</summary>
    [Collection("Phone")]
    public class BrowseTests
    {
        [Fact]
        public async Task Tabs_AreBuiltOnAppearing_AndTappingAnIndicatorShowsThatTab()
        {
            // With await using, the session is disposed when the test ends, even when an assertion
            // throws.
            await using var app = await PhoneSession.StartAsync();
            app.SetUpProfile();

            // Search tab (all passwords), personal tab, anna's unit Team, the new tab.
            var all = app.See("Help desk");
            Assert.Contains("Team WiFi", all);
            Assert.Contains("<AllPasswordsIndicator.Active>", all);
            Assert.Contains("<+>", all);
            // Frame N picks a tab indicator by position: 2 is the personal tab, 3 is the team tab.
            // Each tab's list must hold only that tab's rows.
            var personal = app.Do("tap Frame 2");
            Assert.Contains("Personal", personal);
            Assert.Contains("- Mail", personal);
            Assert.DoesNotContain("Team WiFi", personal);
            var team = app.Do("tap Frame 3");
            Assert.Contains("- Team WiFi", team);
            Assert.DoesNotContain("Mail", team);
            // The + indicator opens the unit picker for a new tab. Tapping AllPasswordsIndicator
            // from there must bring back the search tab's full list.
            app.Do("tap +");
            app.See("Search all organisational units");
            Assert.Contains("- Help desk", app.Do("tap AllPasswordsIndicator"));
        }

        [Fact]
        public async Task TabList_ShowsItsRows_SearchAndTagNarrowIt_AndACutListSaysSo()
        {
            await using var app = await PhoneSession.StartAsync();
            // The limit is set through Phone.Ui.Invoke before SetUpProfile, so the first list is
            // already built with a one-row limit.
            app.Phone.Ui.Invoke(() => AppSettings.MaxDataDisplayCount = 1);
            app.SetUpProfile();

            // More passwords than the list may show: one shown, and a hint; a search for one of them shows it alone.
            var cut = app.See("Only the first 1 passwords are shown");
            // Row lines in the text dump start with "- ". Exactly one row is allowed when the
            // limit is 1.
            Assert.Equal(1, cut.Split('\n').Count(l => l.TrimStart().StartsWith("- ")));
            // An upper-case "DESK" still finds the Help desk row. Only that one result fits under
            // the limit, so the truncation hint disappears.
            app.Do("type Search DESK", "tap ImageSearchCombi");
            var found = app.See("- Help desk | help@example.org");
            Assert.DoesNotContain("Only the first", found);
            // A search with no match shows the empty-list message instead of any rows.
            app.Do("type Search nothing-like-this", "tap ImageSearchCombi");
            app.See("No passwords found.");

            // The limit goes back to 100 so the tag filter's result is not cut. The taps then
            // select the Work tag as the filter.
            app.Phone.Ui.Invoke(() => AppSettings.MaxDataDisplayCount = 100);
            app.Do("tap ImageClose", "tap Tags", "tap Work");
            var tagged = app.See("- Team WiFi");
            Assert.Contains("- Mail | anna@example.org", tagged);
            Assert.DoesNotContain("Help desk", tagged);

            // Each row: the icon of its website (the server's data image for example.org) and one stripe per tag.
            var work = TagHelper.ConvertTagColor(3381759).Value;
            // SpinUntil polls for up to 10000 ms, so an icon or stripe set after the text appears
            // is still seen. Each check reads the views through Ui.Invoke.
            Assert.True(SpinWait.SpinUntil(() => app.Phone.Ui.Invoke(() =>
            {
                var mail = Rows(app).Single(r => r.Texts.Contains("Mail")).View;
                var icon = Descendants(mail).OfType<DataImageControl>().Single();
                var stripes = Descendants(mail).OfType<CompactListTagControl>().SelectMany(Descendants).OfType<BoxView>().Select(b => b.BackgroundColor);
                // The check passes only when the icon is a file under icons and the row has
                // exactly one stripe, in the Work colour.
                return (icon.ImageSrc as FileImageSource)?.File.Contains("icons") == true && stripes.SequenceEqual(new[] { work });
            }), 10000));
        }

        [Fact]
        public async Task RowMenu_CopiesDecryptedValues_OpensTheWebsite_ClosesAndOpensThePassword()
        {
            await using var app = await PhoneSession.StartAsync();
            app.SetUpProfile();
            app.See("- Mail");

            // Tapping a row opens its menu. Each copy action must put the plain, decrypted value
            // on the clipboard.
            app.Do("tap Mail", "tap Copy user name");
            Assert.Equal("anna@example.org", app.Phone.ClipboardText);
            app.Do("tap Mail", "tap Copy password");
            Assert.Equal("mail-secret-1", app.Phone.ClipboardText);
            // Server room's login code is a TOTP secret (the same as ben's): the current code is copied, not the secret.
            var codeBefore = PhoneSession.Otp();
            app.Do("tap Server room", "tap Copy one-time password");
            Assert.Contains(app.Phone.ClipboardText, new[] { codeBefore, PhoneSession.Otp() });
            // Toasts build up in order, one for each copy action so far.
            Assert.Equal(new[] { "User copied to the clipboard.", "Password copied to the clipboard.", "Login code copied to the clipboard." }, app.Phone.Toasts);
            // Help desk's rights go to Support: anna opens it with the key of Support's role.
            app.Do("tap Help desk", "tap Copy password");
            Assert.Equal("desk-secret-4", app.Phone.ClipboardText);
            app.Do("tap Mail", "tap Open website");
            Assert.Equal(new[] { "https://mail.example.org/" }, app.Phone.OpenedUris);

            // Tapping a row shows its menu, and ImageCloseWhite hides it again.
            Assert.Contains("<Copy password>", app.Do("tap Mail"));
            Assert.DoesNotContain("<Copy password>", app.Do("tap ImageCloseWhite"));
            // Open navigates to PasswordDetailPage for the tapped row.
            app.Do("tap Mail", "tap Open");
            var detail = app.See("PasswordDetailPage");
            Assert.Contains("Mail", detail);
        }

        [Fact]
        public async Task Tabs_ComeFromTheServersOption_AddAndCloseTabs_AndTheChoiceIsKeptAtTheNextLogin()
        {
            await using var app = await PhoneSession.StartAsync();
            // Opened before in another client: Support only; the parent unit's tab may not be closed.
            Db db = app.Server.State.Databases[0];
            Guid support = db.Group("Support").Id;
            lock (app.Server.State.Lock)
            {
                // LightClientOpenedTabs holds a JSON array of unit group ids; here it holds only
                // Support's id.
                db.Options.OfType<VelrivikOptionString>().Single(o => o.Name == "LightClientOpenedTabs").ValueString = $"[\"{support}\"]";
                // With this right off, unit tabs should offer no Close tab.
                db.Options.OfType<VelrivikOptionBoolean>().Single(o => o.Name == "UserRightOptionCanRemoveLightClientOuTab").ValueBoolean = false;
            }
            app.SetUpProfile();

            // Frame 3 is the Support tab taken from the option. No fourth tab exists yet, and the
            // personal tab's menu has no Close tab.
            Assert.Contains("- Help desk", app.Do("tap Frame 3"));
            Assert.DoesNotContain("<Frame 4>", app.Phone.Show());
            Assert.DoesNotContain("Close tab", app.Do("tap Frame 2", "tap ImageMenu"));

            // The new tab: browse the units, search them, pick Team.
            app.Do("tap Cancel", "tap +", "tap Team");
            // Tapping Team in the picker steps into it, and it has no sub-units. The arrow goes
            // back, and a lower-case partial search finds Team.
            app.See("No organisational units found.");
            app.Do("tap ImageArrowLeft", "type Search tea", "tap ImageSearchCombi");
            app.See("- Team");
            // Choosing Team adds a fourth tab that shows only Team's passwords.
            app.Do("tap Team", "tap Choose");
            var added = app.See("- Team WiFi");
            Assert.Contains("<Frame 4>", added);
            Assert.DoesNotContain("Help desk", added);

            // Support is closed; the next login opens the tabs as they were left (not the option's).
            app.Do("tap Frame 3", "tap ImageMenu", "tap Close tab");
            // Closing the Support tab removes it, which leaves three indicators.
            Assert.DoesNotContain("<Frame 4>", app.Phone.Show());
            // Restart ends the app session, so logging in again is needed, with a longer wait for
            // the tab bar.
            app.Restart();
            app.Do("type Password Anna-1234", "tap Log in");
            // Three tabs come back although the server option still lists Support. The saved tabs
            // win over the option.
            Assert.DoesNotContain("<Frame 4>", app.See("<+>", 30));
            Assert.Contains("- Team WiFi", app.Do("tap Frame 3"));
            // Team, anna's own unit, restored from the saved tabs, may not be closed without the right.
            Assert.DoesNotContain("Close tab", app.Do("tap ImageMenu"));
        }

        [Fact]
        public async Task TabMenu_OpensSettings_CreatesAPassword_AndLogsOut()
        {
            await using var app = await PhoneSession.StartAsync();
            app.SetUpProfile();

            app.Do("tap ImageMenu", "tap Settings");
            app.See("SettingsPage");
            app.Do("back");
            app.See("PasswordsListsWrapperPage");
            app.Do("tap ImageAdd.DarkBlue");
            // ImageAdd opens the form selection page, which lists templates such as Web login.
            Assert.Contains("- Web login", app.See("FormSelectionPage"));
            // Answering No keeps the user logged in on the list page.
            app.Do("back", "tap ImageMenu", "tap Log out", "tap No");
            app.See("PasswordsListsWrapperPage");
            // This is the server's session count before logout. Answering Yes must end exactly one
            // session, polled for up to 10000 ms.
            int sessions = Sessions(app);
            app.Do("tap ImageMenu", "tap Log out", "tap Yes");
            app.See("LoginPage");
            Assert.True(SpinWait.SpinUntil(() => Sessions(app) == sessions - 1, 10000));
        }

        [Fact]
        public async Task OutdatedSync_TapSyncsWhileTheIndicatorShows_AndTheOpenListGetsTheServersChanges()
        {
            await using var app = await PhoneSession.StartAsync();
            app.SetUpProfile();
            app.See("- Team WiFi");
            // The test waits for the first sync indicator to go away before it changes any
            // settings.
            Assert.True(app.Phone.WaitFor(s => !s.Text.Contains("(ImageSync)")));
            // No automatic sync, and the last one was 8 days ago.
            var profiles = AppSettings.DatabaseProfiles;
            // The profiles list is edited and then assigned back, so the change goes through the
            // setter.
            profiles[0].LastOfflineSyncUtc = DateTime.UtcNow.AddDays(-8);
            AppSettings.DatabaseProfiles = profiles;
            AppSettings.SyncMode = AutomaticSyncMode.Disabled;
            // A restart plus a new login picks up the old sync time and the disabled mode, so the
            // outdated hint appears.
            app.Restart();
            app.Do("type Password Anna-1234", "tap Log in");
            app.See("not been synchronised", 30);

            // Meanwhile ben adds Copier to Team and renames Team WiFi; then anna renames it too (offline, not sent yet).
            Db db = app.Server.State.Databases[0];
            // This id serves both the server-side rename and the client's offline rename of the
            // same container.
            Guid wifi = db.Containers.Values.Single(c => c.Name == "Team WiFi").Id;
            lock (app.Server.State.Lock)
            {
                var now = DateTime.UtcNow;
                db.Containers[wifi].Name = "Team WiFi (ben)";
                db.Containers[wifi].TimeStampUtc = now;
                // The new container is bound to Team and given full rights for both users, so
                // after a sync it shows in the team tab.
                var copier = new VelrivikContainer { Id = Guid.NewGuid(), Name = "Copier", ContainerType = VelrivikContainerType.Container, TimeStampUtc = now, DataStates = VelrivikDataStates.Valid };
                db.Containers[copier.Id] = copier;
                db.Bind(copier.Id, VelrivikEntityObjectType.Container, db.Group("Team").Id, VelrivikEntityObjectType.OrganisationUnitGroup, now);
                foreach (var user in new[] { db.User("anna"), db.User("ben") })
                    db.Rights.Add(new VelrivikDataRight { DataId = copier.Id, LegitimateId = user.Id, LegitimatePublicKey = user.Dto.PublicKey, Rights = VelrivikRights.RightAll, TimeStampUtc = now });
            }
            // The client rename goes straight through the current session's container operations,
            // bypassing the UI. It stays local until a sync sends it.
            var operations = AppSession.GetCurrentSession().DataAccess.Operations.ContainerOperations;
            var container = await operations.GetContainer(wifi);
            container.Name = "Team WiFi (anna)";
            await operations.UpdateContainer(container);
            // Without a sync, the container added on the server is not listed yet.
            Assert.DoesNotContain("Copier", app.Phone.Show());

            app.Do("tap not been synchronised", "tap Synchronise now");
            // The server answers once the test lets go of its state: until then the sync runs.
            lock (app.Server.State.Lock)
            {
                // OK and the indicator check both run while the lock is still held. Leaving the
                // block lets the server answer and the sync finish.
                app.Do("tap OK");
                app.See("(ImageSync)");
            }
            var synced = app.See("- Copier");
            // The second argument is the screen dump, shown if the wait fails.
            Assert.True(app.Phone.WaitFor(s => !s.Text.Contains("(ImageSync)") && !s.Text.Contains("not been synchronised")), app.Phone.Show());
            // The conflicting rename carries the sync-error marker; the others do not.
            var markers = app.Phone.Ui.Invoke(() => Rows(app).ToDictionary(r => r.Texts[1 % r.Texts.Count],
                r => Descendants(r.View).OfType<CachedImage>().Any(i => i.IsVisible && i.Source?.ToString().Contains("ImagePlausiErrorSignal") == true)));
            // The team row, renamed on both sides, must carry the marker. The personal row must
            // not.
            Assert.True(markers["team@example.org"], synced);
            Assert.False(markers["anna@example.org"]);
        }

        /// <summary>The password rows of the open tab: each row's view and its texts.</summary>
        private static List<(Xamarin.Forms.View View, List<string> Texts)> Rows(PhoneSession app)
        {
            // Rows come from the first ListView under the top page of the navigation stack.
            var list = Descendants(app.Phone.App.MainPage.Navigation.NavigationStack.Last()).OfType<ListView>().First();
            // Only ViewCells are read. A row's texts are its visible, non-blank labels in tree
            // order.
            return ((ITemplatedItemsList<Cell>)list.TemplatedItems).OfType<ViewCell>()
                .Select(c => (c.View, Descendants(c.View).OfType<Label>().Where(l => l.IsVisible && !string.IsNullOrWhiteSpace(l.Text)).Select(l => l.Text).ToList()))
                .ToList();
        }

        private static int Sessions(PhoneSession app)
        {
            // Sessions is read under the state lock, the same lock the tests use for every other
            // server state access.
            lock (app.Server.State.Lock)
                return app.Server.State.Sessions.Count;
        }

        /// <summary>
        /// The walk is depth-first: each child comes before its own descendants, and the starting
        /// element itself is left out.
        /// </summary>
        private static IEnumerable<Element> Descendants(Element element) =>
            element.LogicalChildren.SelectMany(child => Descendants(child).Prepend(child));
    }
}
