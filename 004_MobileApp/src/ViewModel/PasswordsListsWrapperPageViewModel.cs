/*
 * Drives the tabbed password page, where each tab is a PasswordListViewBinding that pairs a view
 * with an optional organisation-unit id, held in PasswordLists. PageAppearing builds the tab set
 * once: the search tab, the personal tab, organisation-unit tabs taken from saved settings or from
 * the user's parent group, and then the trailing add tab. OnAppearing later adds or removes the
 * search and personal tabs when App flags report a changed option. OnAppearing, AddTab and
 * CloseCurrentTab persist the tab set through SaveTabs, and PageAppearing reads that string back
 * on the next build.
 */
using AppUtils;
using AppUtils.Exceptions;
using MobileApp.Logging;
using MobileApp.Page;
using MobileApp.Session;
using MobileApp.Utils;
using MobileApp.Utils.Extensions;
using MobileApp.View;
using MobileApp.ViewModel.Base;
using MobileClientLayer.Synchronisation;
using Newtonsoft.Json;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using OfflineAccessDataLayer.Database.MtoEntity;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

using DataObjectId = System.Guid;

namespace MobileApp.ViewModel
{
    public class PasswordsListsWrapperPageViewModel : PageViewModelBase
    {
        /// <summary>
        /// Number of days after the last offline sync, taken in local time, after which
        /// ShowOutdatedSyncWarning becomes true.
        /// </summary>
        private const int SyncWarningThresholdDays = 7;

        /// <summary>
        /// Set on the first PageAppearing run, so the tab list is built only once per view model
        /// even if the page appears again.
        /// </summary>
        private bool _appearingHandled;
        /// <summary>
        /// Saved tab entries equal to any of these strings are skipped when tabs are restored, so
        /// they never become organisation-unit tabs.
        /// </summary>
        private readonly ReadOnlyCollection<string> _unsupportedTabIdentifiers = new ReadOnlyCollection<string>(new List<string>{ "account", "trashcan", Guid.Empty.ToString() });
        private ObservableCollection<PasswordListViewBinding> _passwordLists;
        private PasswordListViewBinding _selectedPasswordList;
        private int _selectedPasswordListIndex;

        #region Properties

        public ObservableCollection<PasswordListViewBinding> PasswordLists
        {
            get { return _passwordLists; }
            set
            {
                SetProperty(ref _passwordLists, value);
            }
        }

        /// <summary>
        /// Selecting a tab also copies its title to the page Title and calls HandleAppearing on the
        /// tab's PasswordListPageViewModel, so every switch lets that list refresh. Tabs whose view
        /// binds to another type, like the add tab, only pass on their title.
        /// </summary>
        public PasswordListViewBinding SelectedPasswordList
        {
            get { return _selectedPasswordList; }
            set
            {
                SetProperty(ref _selectedPasswordList, value);

                Title = SelectedPasswordList.Title;

                var pwListPageViewModel = SelectedPasswordList?.View?.BindingContext as PasswordListPageViewModel;
                pwListPageViewModel?.HandleAppearing();
            }
        }

        public int SelectedPasswordListIndex
        {
            get { return _selectedPasswordListIndex; }
            set { SetProperty(ref _selectedPasswordListIndex, value); }
        }

        /// <summary>
        /// Adds SyncWarningThresholdDays to the last sync and compares the result with now. A sync
        /// eight days ago gives a date one day in the past, so the warning shows. With no recorded
        /// sync, the lifted comparison against null is false and no warning shows. The value is not
        /// cached, so raising its change makes bindings recompute it.
        /// </summary>
        public bool ShowOutdatedSyncWarning
        {
            get
            {
                var lastSync = Session.DataAccess.UserProfile.LastOfflineSyncUtc?.ToLocalTime().AddDays(SyncWarningThresholdDays);
                var now = DateTime.Now;

                return lastSync < now;
            }
        }

        #endregion

        #region Constructors

        public PasswordsListsWrapperPageViewModel(AppSession session)
            : base(session)
        {
            if (session == null)
                throw new ArgumentNullException(nameof(session), $"{nameof(session)} must not be null!");

            // Publishes this session through the static accessor that SessionExpired and Logout
            // use to queue the logout.
            AppSession.GetCurrentSession = () => Session;
            Session.PropertyChanged += OnSessionPropertyChanged;
        }

        private void OnSessionPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only the change to not-running matters here, because a finished sync may have moved
            // LastOfflineSyncUtc and the warning must be re-read.
            if (e.PropertyName == nameof(AppSession.IsSyncRunning) && !Session.IsSyncRunning)
            {
                // Show or hide warning when a sync is finished
                OnPropertyChanged(nameof(ShowOutdatedSyncWarning));
            }
        }

        #endregion

        #region Lifecycle

        /// <summary>
        /// Returns at once unless one of the App change flags is set. Each flag is cleared when it
        /// is handled, so the work runs once per change. The search tab goes back to index 0, and
        /// the personal tab to index 1 when the search tab is shown or to 0 otherwise. This keeps
        /// the search, personal, organisation-unit order that PageAppearing builds.
        /// </summary>
        public override void OnAppearing()
        {
            if (!App.HasPersonalTabOptionChanged && !App.HasSearchTabOptionChanged)
                return;

            var hasChangedTabs = false;
            var selectNextTab = false;

            if (App.HasSearchTabOptionChanged)
            {
                App.HasSearchTabOptionChanged = false;

                var searchTabViewModel = PasswordLists.FirstOrDefault(p => p.IsGlobalSearchTab);

                if (searchTabViewModel != null && !Session.DataAccess.UserProfile.ShowSearchTab)
                {
                    // The selection must move when the selected tab has no organisation-unit id,
                    // as the search tab does.
                    selectNextTab |= SelectedPasswordList.OrganisationUnitId == null;
                    PasswordLists.Remove(searchTabViewModel);
                    hasChangedTabs = true;
                }
                else if (searchTabViewModel == null && Session.DataAccess.UserProfile.ShowSearchTab)
                {
                    var searchTabBindings = GetGlobalSearchTab();
                    PasswordLists.Insert(0, searchTabBindings);
                    hasChangedTabs = true;
                }
            }

            if (App.HasPersonalTabOptionChanged)
            {
                App.HasPersonalTabOptionChanged = false;

                var currentUser = Session.DataAccess.Operations.OrganisationUnitOperations.GetCurrentUser();
                var userTabViewModel = PasswordLists.FirstOrDefault(p => p.OrganisationUnitId == currentUser.Id);

                if (userTabViewModel != null && Session.DataAccess.UserProfile.HidePersonalTab)
                {
                    // The same rule for the personal tab, which is matched by the current user's
                    // id.
                    selectNextTab |= SelectedPasswordList.OrganisationUnitId == currentUser.Id;
                    PasswordLists.Remove(userTabViewModel);
                    hasChangedTabs = true;
                }
                else if (userTabViewModel == null && !Session.DataAccess.UserProfile.HidePersonalTab)
                {
                    PasswordListViewBinding personalTabBindings = GetPersonalTab(currentUser);
                    PasswordLists.Insert(Session.DataAccess.UserProfile.ShowSearchTab ? 1 : 0, personalTabBindings);
                    hasChangedTabs = true;
                }
            }

            // Falls back to the first remaining tab, which is the add tab when no other tab is
            // left.
            if (selectNextTab)
            {
                // Let's switch to the first tab
                SelectedPasswordList = PasswordLists.FirstOrDefault();
            }

            if (hasChangedTabs)
            {
                // Let's save the new list order/tabs
                SaveTabs();
            }
        }

        #endregion

        #region External methods

        /// <summary>
        /// Queues a logout and lets App choose the start page again, rather than opening profile
        /// selection as Logout does.
        /// </summary>
        internal void SessionExpired()
        {
            AppSession.GetCurrentSession().DataAccess.BackgroundQueues.QueueLogout();
            App.DetermineStartPage(true);
        }

        #endregion

        #region Commands

        #region PageAppearingCommand

        #region DelegateCommand definition

        private DelegateCommand _pageAppearingCommand;
        public DelegateCommand PageAppearingCommand
        {
            get { return _pageAppearingCommand ?? (_pageAppearingCommand = new DelegateCommand(PageAppearing)); }
        }

        #endregion

        /// <summary>
        /// Checks the password-module right first and forces a logout without it, or when no
        /// current user can be found. Tabs are collected in a plain list and published in one step
        /// at the end.
        /// </summary>
        private async void PageAppearing()
        {
            if (_appearingHandled)
                return;

            _appearingHandled = true;

            var canAccessPasswordModule = await Session.DataAccess.Operations.OptionOperations.GetUserOptionBool("UserRightOptionModulPassword", false);

            if (!canAccessPasswordModule)
            {
                // The user no longer has the right to view the password module at all, so let's log out
                await PopupHelper.DisplayAlert("", "Global.NoRightForAnyModule", "Global.Logout", null, true);
                Logout(true);
                return;
            }

            var currentUser = Session.DataAccess.Operations.OrganisationUnitOperations.GetCurrentUser();

            if(currentUser == null)
            {
                Logout(true);
                return;
            }

            // Controls only whether the parent group's tab can be closed; the other
            // organisation-unit tabs built below are always closeable.
            var canCloseOwnTab = await Session.DataAccess.Operations.OptionOperations.GetUserOptionBool("UserRightOptionCanRemoveLightClientOuTab", false);

            var all = new List<PasswordListViewBinding>();

            // Add search tab
            var searchTabBindings = GetGlobalSearchTab();
            // Added when the profile shows it; OnAppearing adjusts it when the option changes.
            if (Session.DataAccess.UserProfile.ShowSearchTab)
                all.Add(searchTabBindings);

            if (!Session.DataAccess.UserProfile.HidePersonalTab) {
                // Add user tab
                var userTabBindings = GetPersonalTab(currentUser);
                all.Add(userTabBindings);
            }

            var currentProfile = Session.CurrentProfileId;
            // Per-profile string of organisation-unit ids joined with '|', in the format SaveTabs
            // writes, e.g. id1|id2.
            var savedTabs = AppSettings.GetTabSettingsForProfile(currentProfile.ToString());

            //Following searches for previously saved tabs and moves them to the new place
            if(string.IsNullOrWhiteSpace(savedTabs)){
                // load old settings from the stored options
                var savedTabsPath = await Session.DataAccess.Operations.OptionOperations.GetOption("LightClientOpenedTabs") as JalrotorOptionString;
                if (savedTabsPath != null)
                {
                    try
                    {
                        // Fallback when the profile has no tab setting. The option holds a JSON
                        // string array, which is rejoined with '|' to match the SaveTabs format.
                        // JSON that cannot be parsed leaves savedTabs empty.
                        var tabs = JsonConvert.DeserializeObject<string[]>(savedTabsPath.ValueString);
                        savedTabs = string.Join("|", tabs);
                    }
                    catch (Exception)
                    {

                    }
                }
            }

            // Needed in both branches: it seeds the default tabs, and for restored tabs it marks
            // the one whose closing depends on canCloseOwnTab.
            var parentId = await GetParentOrganisationUnitId(currentUser.Id);

            // With nothing saved, the page shows the parent group and each child group bound under
            // it. If there is no parent, or the parent group is unknown, only the search, personal
            // and add tabs remain.
            if (string.IsNullOrWhiteSpace(savedTabs))
            {
                // Add all child OUs
                if (parentId != null)
                {
                    var parentGroup = Session.DataAccess.Operations.OrganisationUnitOperations.GetOrganisationUnitGroup(parentId.Value);
                    if (parentGroup != null)
                    {
                        all.Add(CreatePasswordListForOu(parentGroup, canCloseOwnTab));

                        var children = (await Session.DataAccess.Operations.BindingOperations.GetDataBindingsByParent(parentGroup.Id, AlleRo.MtoEntityObjectType.OrganisationUnitGroup))?.ToList();
                        if (children != null)
                        {
                            foreach (var child in children)
                            {
                                // Add each related OU
                                var group = Session.DataAccess.Operations.OrganisationUnitOperations.GetOrganisationUnitGroup(child.DataId);

                                if (group != null)
                                {
                                    var vm = CreatePasswordListForOu(group, true);
                                    if (vm != null)
                                    {
                                        all.Add(vm);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                var addedTabs = savedTabs.Split('|');

                if (addedTabs.Any())
                {
                    foreach (var add in addedTabs
                        .Where(ou => !string.IsNullOrWhiteSpace(ou) && !_unsupportedTabIdentifiers.Contains(ou))
                    )
                    {
                        // The personal tab is already driven by HidePersonalTab above, and
                        // SaveTabs stores its id too, so the id is skipped here to avoid a
                        // duplicate tab.
                        if (add == currentUser.Id.ToString())
                            continue;

                        JalrotorOrganisationUnitGroup ou;
                        try
                        {
                            // An entry that is not a valid GUID makes the Guid constructor throw.
                            // That entry is logged and skipped, and the rest of the restore
                            // continues.
                            ou = Session.DataAccess.Operations.OrganisationUnitOperations.GetOrganisationUnitGroup(new Guid(add));
                        }
                        catch (Exception e)
                        {
                            CrossLoggingService.Current.Warn($"Exception while getting OU for Id '{add}': {e}");
                            continue;
                        }

                        if (ou != null)
                        {
                            // Every restored tab is closeable, except the parent group's tab when
                            // canCloseOwnTab is false.
                            var vm = CreatePasswordListForOu(ou, canCloseOwnTab || ou.Id != parentId);
                            if (vm != null)
                            {
                                all.Add(vm);
                            }
                        }
                    }
                }
            }

            // The add tab always goes last. It has no organisation-unit id, so SaveTabs ignores
            // it, and AddTab inserts new tabs just before it.
            all.Add(new PasswordListViewBinding
            {
                View = new AddPasswordListView(Session, AddTabCommand),
                Title = "Global.New".Instant()
            });

            // Replacing the whole collection raises a single property change for the bound tabs,
            // and the first tab then becomes the selection.
            PasswordLists = new ObservableCollection<PasswordListViewBinding>(all);
            SelectedPasswordList = PasswordLists.First();

            Title = SelectedPasswordList.Title;
        }

        private PasswordListViewBinding GetPersonalTab(MtoOrganisationUnitUser currentUser)
        {
            return new PasswordListViewBinding
            {
                View = new PasswordListView(Session, currentUser),
                Title = "Password.PersonalList".Instant(),
                OrganisationUnitId = currentUser.Id,
                AllowClose = false
            };
        }

        private PasswordListViewBinding GetGlobalSearchTab()
        {
            return new PasswordListViewBinding
            {
                View = new PasswordListView(Session, null),
                Title = "Password.AllList".Instant(),
                AllowClose = false,
                OrganisationUnitId = null,
                IsGlobalSearchTab = true
            };
        }

        /// <summary>
        /// Takes the ParentDataId of the first binding found for the user, or null when there are
        /// no bindings.
        /// </summary>
        private async Task<DataObjectId?> GetParentOrganisationUnitId(DataObjectId currentId)
        {
            var results = await Session.DataAccess.Operations.BindingOperations.GetDataBindingsByData(currentId, AlleRo.MtoEntityObjectType.OrganisationUnitGroup);

            var parentId = results?.FirstOrDefault()?.ParentDataId;

            return parentId;
        }


        #endregion

        #region LogoutCommand

        #region DelegateCommand definition

        private DelegateCommand _logoutCommand;
        public DelegateCommand LogoutCommand
        {
            get { return _logoutCommand ?? (_logoutCommand = new DelegateCommand(() => Logout(false))); }
        }

        #endregion

        /// <summary>
        /// Without force, the user is asked first and a false answer cancels. The forced logouts in
        /// PageAppearing skip the question.
        /// </summary>
        private async void Logout(bool force = false)
        {
            if (!force)
            {
                var logout = await PopupHelper.DisplayAlert("", "Global.LogoutQuestion", "Global.No", "Global.Yes", true);

                if (!logout)
                    return;
            }

            AppSession.GetCurrentSession().DataAccess.BackgroundQueues.QueueLogout();
            NavigateTo(new NavigationPage(new ProfileSelectionPage()), true);
        }

        #endregion

        #region ShowSettingsCommand

        #region DelegateCommand definition

        private DelegateCommand _showSettingsCommand;
        public DelegateCommand ShowSettingsCommand
        {
            get { return _showSettingsCommand ?? (_showSettingsCommand = new DelegateCommand(ShowSettings)); }
        }

        #endregion

        private void ShowSettings()
        {
            NavigateTo(new SettingsPage(Session));
        }

        #endregion

        #region ShowMenuCommand

        #region DelegateCommand definition

        private DelegateCommand _showMenuCommand;
        public DelegateCommand ShowMenuCommand
        {
            get { return _showMenuCommand ?? (_showMenuCommand = new DelegateCommand(ShowMenu)); }
        }

        #endregion

        /// <summary>
        /// The close entry appears only for closeable tabs. The chosen command then runs; a null
        /// result, such as the cancel entry with its null command, does nothing.
        /// </summary>
        private async void ShowMenu()
        {
            var buttons = new Dictionary<string, ICommand>
            {
                ["Global.OpenSettings"] = ShowSettingsCommand,
            };

            if (SelectedPasswordList.AllowClose)
                buttons.Add("Global.CloseTab", CloseCurrentTabCommand);

            buttons.Add("Global.Logout", LogoutCommand);

            var result = await PopupHelper.DisplayActionSheet("Global.Actions", new KeyValuePair<string, ICommand>("Global.Cancel", null), buttons, true);

            result?.Execute(null);
        }

        #endregion

        #region CreatePasswordCommand
        #region DelegateCommand definition
        private DelegateCommand _createPasswordCommand;
        public DelegateCommand CreatePasswordCommand
        {
            get { return _createPasswordCommand ?? (_createPasswordCommand = new DelegateCommand(CreatePassword)); }
        }
        #endregion
        /// <summary>
        /// Hands the request to the selected tab's list view model. It does nothing when that tab
        /// is not a PasswordListView, like the add tab.
        /// </summary>
        private void CreatePassword()
        {

            PasswordListView passwordListView = SelectedPasswordList.View as PasswordListView;
            PasswordListPageViewModel passwordListViewModel = passwordListView?.BindingContext as PasswordListPageViewModel;
            passwordListViewModel?.CreatePassword();         
        }


        #endregion

        #region AddTabCommand
        #region DelegateCommand definition
        private DelegateCommand<JalrotorOrganisationUnit> _addTabCommand;
        public DelegateCommand<JalrotorOrganisationUnit> AddTabCommand
        {
            get { return _addTabCommand ?? (_addTabCommand = new DelegateCommand<JalrotorOrganisationUnit>(AddTab)); }
        }
        #endregion

        /// <summary>
        /// If the organisation unit already has a tab, that tab is selected and then an
        /// MtoException is thrown. New tabs go at Count - 1, before the add tab: with [search,
        /// personal, A, New] the new tab lands at index 3. Math.Max keeps the index at 0 for an
        /// empty list.
        /// </summary>
        private void AddTab(JalrotorOrganisationUnit organisationUnit)
        {
            if (organisationUnit == null)
                return;

            var existingTabForOu = PasswordLists.FirstOrDefault(l => l.OrganisationUnitId == organisationUnit.Id);
            if (existingTabForOu != null)
            {
                SelectedPasswordList = existingTabForOu;
                throw new MtoException("Tab already exists");
            }

            var newTab = CreatePasswordListForOu(organisationUnit, true);

            PasswordLists.Insert(Math.Max(0, PasswordLists.Count - 1), newTab);
            SelectedPasswordList = newTab;

            SaveTabs();
        }
        #endregion

        #region CloseCurrentTabCommand
        #region DelegateCommand definition
        private DelegateCommand _closeCurrentTabCommand;

        public DelegateCommand CloseCurrentTabCommand => _closeCurrentTabCommand
            ?? (_closeCurrentTabCommand = new DelegateCommand(CloseCurrentTab));
        #endregion

        #region Helper methods
        /// <summary>
        /// Returns null for a null unit, which is why callers check the result before adding it.
        /// The title comes from the unit's DataName.
        /// </summary>
        private PasswordListViewBinding CreatePasswordListForOu(JalrotorOrganisationUnit organisationUnit, bool allowClose = true)
        {
            if (organisationUnit == null)
                return null;

            return new PasswordListViewBinding
            {
                View = new PasswordListView(Session, organisationUnit),
                Title = organisationUnit.DataName(),
                OrganisationUnitId = organisationUnit.Id,
                AllowClose = allowClose
            };

        }

        /// <summary>
        /// Removes the selected tab and persists the new set; the selection itself is not
        /// reassigned here.
        /// </summary>
        private void CloseCurrentTab()
        {
            if (SelectedPasswordList == null)
                return;

            PasswordLists.Remove(SelectedPasswordList);
            SaveTabs();
        }

        private void SaveTabs()
        {
            // Only tabs with an organisation-unit id are saved, so the add tab and the search tab
            // drop out while the personal tab's id stays in. PageAppearing skips that id on
            // restore. For example, tabs [search, personal U, A, New] store U|A.
            var ids = string.Join("|", PasswordLists
                .Where(p => p.OrganisationUnitId != null && !p.IsGlobalSearchTab)
                .Select(p => p.OrganisationUnitId)
            );

            AppSettings.SetTabSettingsForProfile(Session.CurrentProfileId.ToString(), ids);
        }

        #endregion

        #endregion

        #region SyncOutdatedTappedCommand
        public DelegateCommand _syncOutdatedTappedCommand;

        public DelegateCommand SyncOutdatedTappedCommand => _syncOutdatedTappedCommand
            ?? (_syncOutdatedTappedCommand = new DelegateCommand(SyncOutdatedTapped));

        /// <summary>
        /// Formats the last sync in the current culture; with no recorded sync, the format argument
        /// is null. The code continues only when the first alert returns true. It then shows the
        /// background-sync notice and queues a manual full sync.
        /// </summary>
        private async void SyncOutdatedTapped()
        {
            string synchronizedDate =
                Session.DataAccess.UserProfile.LastOfflineSyncUtc?
                .ToLocalTime()
                .ToString(Plugin.Multilingual.CrossMultilingual.Current.CurrentCultureInfo);

            var msg = string.Format("Global.SynchronisationOutdated".Instant(), synchronizedDate);
            var ok = "Global.SynchronizeNow".Instant();
            var cancel = "Global.Ok".Instant();

            if (!await PopupHelper.DisplayAlert(null, msg, cancel, ok, false))
                return;

            await PopupHelper.DisplayAlert("", "Sync.RunningInBackground", "Global.Ok", null, true);
            Session.DataAccess.BackgroundQueues.QueueFullSync(new FullSyncArgs { IsManualSync = true });
        }
        #endregion

        #endregion
    }

    /// <summary>
    /// One tab: its view, its title, an optional organisation-unit id, and whether it can be closed
    /// or is the search tab.
    /// </summary>
    public class PasswordListViewBinding
    {
        public Xamarin.Forms.View View { get; set; }
        public string Title { get; set; }
        public DataObjectId? OrganisationUnitId { get; set; }
        public bool AllowClose { get; set; }
        public bool IsGlobalSearchTab { get; set; }
        /// <summary>
        /// True for organisation-unit tabs and the search tab, false for the add tab.
        /// </summary>
        public bool ShowAddButton => OrganisationUnitId.HasValue || IsGlobalSearchTab;
    }
}
