using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AppUtils.Extensions;
using MobileApp.Enums;
using MobileApp.NativeFeatures;
using MobileApp.Page;
using MobileApp.Page.Password;
using MobileApp.Session;
using MobileApp.Threading;
using MobileApp.Utils;
using MobileApp.Utils.BindingObjects;
using MobileApp.Utils.Exception;
using MobileApp.Utils.Extensions;
using MobileApp.ViewModel.Base;
using MobileClientLayer.Events;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using OfflineAccessDataLayer.Database.MtoEntity;
using OfflineAccessDataLayer.Filter;
using VelrivikApi.Managers;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MobileApp.ViewModel
{
    /// <summary>
    /// The passwords of one tab: those bound to the tab's organisational unit (the user for the personal tab), or
    /// all passwords for the search tab (organisational unit null). Shows at most AppSettings.MaxDataDisplayCount
    /// rows, narrowed by the search text and the tag filter.
    /// </summary>
    public class PasswordListPageViewModel : PageViewModelBase
    {
        private readonly JalrotorOrganisationUnit _organisationUnit;
        private readonly ContainerCommandCollection _containerCommands;
        private ObservableCollection<ContainerListBinding> _containers = new ObservableCollection<ContainerListBinding>();
        private string _searchText;
        private MtoTag _tagFilter;
        private bool _isLoading;
        private bool _hasLoaded;
        private int _loadCount;
        private int _totalCount;
        private bool _showEmptyState;

        #region Properties

        public ObservableCollection<ContainerListBinding> Containers
        {
            get => _containers;
            set => SetProperty(ref _containers, value);
        }

        public string SearchText
        {
            get => _searchText;
            set
            {
                SetProperty(ref _searchText, value);
                // IsSearchActive is computed from SearchText, so its bindings are only told about
                // the change through this explicit notification.
                OnPropertyChanged(nameof(IsSearchActive));
            }
        }

        /// <summary>
        /// Whitespace-only text counts as no search; CreateFilter trims the text before using it.
        /// </summary>
        public bool IsSearchActive => !string.IsNullOrWhiteSpace(SearchText);

        public MtoTag TagFilter
        {
            get => _tagFilter;
            set => SetProperty(ref _tagFilter, value);
        }

        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }

        /// <summary>
        /// A load found nothing: the list shows its empty hint.
        /// </summary>
        public bool ShowEmptyState
        {
            get => _showEmptyState;
            set => SetProperty(ref _showEmptyState, value);
        }

        /// <summary>
        /// The list is cut at MaxDataDisplayCount and more passwords match.
        /// </summary>
        public bool NotAllPasswordsDisplayed => Containers.Count >= AppSettings.MaxDataDisplayCount && _totalCount > AppSettings.MaxDataDisplayCount;

        /// <summary>
        /// The localised format receives the display limit as its only argument.
        /// </summary>
        public string NotAllPasswordsDisplayedText => string.Format("PasswordList.NotAllPasswordsDisplayed".Instant(), AppSettings.MaxDataDisplayCount);

        #endregion

        public PasswordListPageViewModel(AppSession session, JalrotorOrganisationUnit organisationUnit)
            : base(session)
        {
            _organisationUnit = organisationUnit;
            _containerCommands = new ContainerCommandCollection
            {
                OpenPasswordCommand = new DelegateCommand<ContainerListBinding>(OpenPassword),
                CopyUsernameCommand = new DelegateCommand<ContainerListBinding>(CopyUsername),
                CopyPasswordCommand = new DelegateCommand<ContainerListBinding>(CopyPassword),
                CopyOtpCommand = new DelegateCommand<ContainerListBinding>(CopyOtp),
                OpenWebsiteCommand = new DelegateCommand<ContainerListBinding>(OpenWebsite),
                CloseMenuCommand = new DelegateCommand<ContainerListBinding>(CloseMenu)
            };

            // Saves on the detail page arrive as container changes, syncs as "ContainerOrItemsChanged".
            Session.DataAccess.Distributor.SubscribeChanges<MtoContainer>(ContainerChanges);
            Session.DataAccess.Distributor.Subscribe("ContainerOrItemsChanged", ContainerOrItemsChanged);
        }

        #region External methods

        /// <summary>
        /// Called by the wrapper each time this tab becomes the current one.
        /// </summary>
        public void HandleAppearing()
        {
            LoadContainers();
        }

        /// <summary>
        /// Called by the wrapper's add button: a new password is created from a form in this tab's unit.
        /// </summary>
        public void CreatePassword()
        {
            NavigateTo(new FormSelectionPage(Session, _organisationUnit));
        }

        #endregion

        #region Loading

        private ContainerListFilter CreateFilter()
        {
            // Every filter is restricted to password containers, whatever the tab.
            var filter = new ContainerListFilter { ContainerType = MtoContainerType.ContainerPassword };

            // A null unit (the search tab) adds no parent restriction, so all passwords the data
            // layer returns can match.
            if (_organisationUnit != null)
                filter.AddParent(_organisationUnit.Id, false, true);

            if (IsSearchActive)
                filter.FilterGroups.Add(new ListFilterGroupContent { SearchList = { new ListFilterObjectContent { Search = SearchText.Trim(), FilterActive = true } } });

            if (TagFilter != null)
                filter.FilterGroups.Add(new ListFilterGroupTag { TagList = { new ListFilterObjectTag { Tag = TagFilter, FilterActive = true } } });

            return filter;
        }

        private async void LoadContainers()
        {
            // A newer load supersedes this one; only the newest one fills the list.
            var loadNumber = ++_loadCount;
            // Set before the early return, so that change notifications reload a tab that has
            // appeared once, even if it showed nothing.
            _hasLoaded = true;

            // The search tab lists everything only when the profile says so; otherwise it waits for a search.
            if (_organisationUnit == null && !Session.DataAccess.UserProfile.ShowAllPasswordsInSearchTab && !IsSearchActive && TagFilter == null)
            {
                // The search tab waiting for input shows an empty list without the empty hint,
                // since nothing was searched.
                Containers = new ObservableCollection<ContainerListBinding>();
                SetTotalCount(0);
                ShowEmptyState = false;
                return;
            }

            IsLoading = true;
            try
            {
                var operations = Session.DataAccess.Operations.ContainerOperations;
                var listFilter = CreateFilter();
                // Only the row query is cut at the limit; count and sync errors get a fresh filter
                // from CreateFilter, without the limit.
                listFilter.First = AppSettings.MaxDataDisplayCount;

                var containers = await operations.GetContainerList(MtoContainerType.ContainerPassword, listFilter);
                // The total counts every match, e.g. limit 100 with 250 matches gives 100 rows and
                // a total of 250, so NotAllPasswordsDisplayed is true.
                var count = await operations.GetContainerCount(MtoContainerType.ContainerPassword, CreateFilter());
                var syncErrors = await operations.GetContainerSyncErrors(CreateFilter());

                // A newer load started during the awaits; its results win and these are dropped.
                if (loadNumber != _loadCount)
                    return;

                // Sync errors are looked up by container id; rows without an entry get null.
                var bindings = containers.Select(c => new ContainerListBinding(c, null, null, null, Session.DataAccess.UserInformation)
                    {
                        Commands = _containerCommands,
                        SyncError = syncErrors.TryGetValue(c.Id, out var syncError) ? syncError : null
                    })
                    .OrderBy(b => b.ContainerName, StringComparer.CurrentCultureIgnoreCase);

                Containers = new ObservableCollection<ContainerListBinding>(bindings);
                // Must follow the Containers assignment, because NotAllPasswordsDisplayed reads
                // both and is only re-notified here.
                SetTotalCount(count);
                // The empty hint appears only when a real load found nothing.
                ShowEmptyState = Containers.Count == 0;
            }
            catch (Exception ex)
            {
                // On failure the list keeps its previous rows and count.
                ExceptionNotificationHelper.ShowMessage(ex);
            }
            finally
            {
                // Only the newest load clears the spinner, so a stale load cannot hide it while a
                // newer one is running.
                if (loadNumber == _loadCount)
                    IsLoading = false;
            }
        }

        private void SetTotalCount(int count)
        {
            _totalCount = count;
            OnPropertyChanged(nameof(NotAllPasswordsDisplayed));
            OnPropertyChanged(nameof(NotAllPasswordsDisplayedText));
        }

        private async void ContainerChanges(ChangedItems<MtoContainer> changes)
        {
            // LoadContainers replaces bound collections and properties, so the reload runs on the
            // UI thread.
            await UiThread.ExecuteOnUi(ReloadIfLoaded);
        }

        private async void ContainerOrItemsChanged()
        {
            await UiThread.ExecuteOnUi(ReloadIfLoaded);
        }

        /// <summary>
        /// Tabs that were never shown load when they first appear.
        /// </summary>
        private void ReloadIfLoaded()
        {
            if (_hasLoaded)
                LoadContainers();
        }

        #endregion

        #region Commands

        #region RefreshCommand

        private DelegateCommand _refreshCommand;
        /// <summary>
        /// Created on first access; the same instance is returned afterwards.
        /// </summary>
        public DelegateCommand RefreshCommand => _refreshCommand ?? (_refreshCommand = new DelegateCommand(LoadContainers));

        #endregion

        #region SearchCommand

        private DelegateCommand _searchCommand;
        public DelegateCommand SearchCommand => _searchCommand ?? (_searchCommand = new DelegateCommand(LoadContainers));

        private DelegateCommand _clearSearchCommand;
        public DelegateCommand ClearSearchCommand => _clearSearchCommand ?? (_clearSearchCommand = new DelegateCommand(() =>
        {
            SearchText = string.Empty;
            LoadContainers();
        }));

        #endregion

        #region Tag filter

        private DelegateCommand _selectTagFilterCommand;
        public DelegateCommand SelectTagFilterCommand => _selectTagFilterCommand ?? (_selectTagFilterCommand = new DelegateCommand(SelectTagFilter));

        private async void SelectTagFilter()
        {
            // System tags are left out and a null list from the cache counts as empty.
            var tags = (await Session.CachedData.TagCache.GetList())?.Where(t => !t.SystemTag).OrderBy(t => t.Name).ToList() ?? new List<MtoTag>();

            var buttons = new Dictionary<string, ICommand>();
            // Tags with empty names are skipped; when names repeat, the last tag with that name
            // replaces the earlier button.
            foreach (var tag in tags.Where(t => !string.IsNullOrEmpty(t.Name)))
            {
                buttons[tag.Name] = new DelegateCommand(() =>
                {
                    TagFilter = tag;
                    LoadContainers();
                });
            }

            // Cancel maps to a null command, so cancelling runs nothing.
            var result = await PopupHelper.DisplayActionSheet("Password.Edit.Tags".Instant(), new KeyValuePair<string, ICommand>("Global.Cancel".Instant(), null), buttons);
            result?.Execute(null);
        }

        private DelegateCommand _clearTagFilterCommand;
        public DelegateCommand ClearTagFilterCommand => _clearTagFilterCommand ?? (_clearTagFilterCommand = new DelegateCommand(() =>
        {
            TagFilter = null;
            LoadContainers();
        }));

        #endregion

        #region ItemTappedCommand

        private DelegateCommand<ItemTappedEventArgs> _itemTappedCommand;
        /// <summary>
        /// Tapped items that are not ContainerListBinding are ignored.
        /// </summary>
        public DelegateCommand<ItemTappedEventArgs> ItemTappedCommand => _itemTappedCommand ?? (_itemTappedCommand = new DelegateCommand<ItemTappedEventArgs>(args => ToggleMenu(args?.Item as ContainerListBinding)));

        /// <summary>
        /// A tapped row shows its actions; only one row shows them at a time.
        /// </summary>
        private void ToggleMenu(ContainerListBinding binding)
        {
            if (binding == null)
                return;

            // Read before the loop, which may close this row too; reading it afterwards would keep
            // an open row from ever closing.
            var show = !binding.ShowMenu;
            foreach (var other in Containers.Where(c => c.ShowMenu))
                other.ShowMenu = false;

            binding.ShowMenu = show;
        }

        #endregion

        #region Row commands

        private void OpenPassword(ContainerListBinding binding)
        {
            if (binding == null)
                return;

            // Closed before navigating, so the row is not left open on return.
            binding.ShowMenu = false;
            NavigateTo(new PasswordDetailPage(binding, Session));
        }

        private void CloseMenu(ContainerListBinding binding)
        {
            if (binding != null)
                binding.ShowMenu = false;
        }

        private async void CopyUsername(ContainerListBinding binding)
        {
            // The field taken is the one with the lowest Position that matches; the order of the
            // types gives no priority.
            var item = FindItem(binding, MtoContainerItemType.Username, MtoContainerItemType.Email);
            if (item == null)
                return;

            await CopyToClipboard(item, item.Value);
        }

        private async void CopyPassword(ContainerListBinding binding)
        {
            var item = FindItem(binding, MtoContainerItemType.Password, MtoContainerItemType.Passphrase);
            if (item == null)
                return;

            // Null means the reason prompt was cancelled or decryption failed, both already
            // handled, so it ends silently.
            var value = await GetItemValue(item);
            if (value == null)
                return;

            await CopyToClipboard(item, value);
        }

        private async void CopyOtp(ContainerListBinding binding)
        {
            var item = FindItem(binding, MtoContainerItemType.OneTimePassword);
            if (item == null)
                return;

            var secret = await GetItemValue(item);
            if (secret == null)
                return;

            // A blank secret means no secret is set up, which the user is told; null (cancel or
            // failure) stays silent.
            if (string.IsNullOrWhiteSpace(secret))
            {
                await PopupHelper.DisplayAlert(null, "Password.NoOtpSecretConfigured", "Global.Ok", null, true);
                return;
            }

            string otp;
            try
            {
                // The current one-time code is copied, not the stored secret.
                otp = OneTimePasswordManager.GenerateGoogleAuthenticatorOtp(secret).OneTimePassword;
            }
            catch (Exception ex)
            {
                // If the secret cannot produce a code, the error is shown and nothing is copied.
                ExceptionNotificationHelper.ShowMessage(ex);
                return;
            }

            await CopyToClipboard(item, otp);
        }

        private async void OpenWebsite(ContainerListBinding binding)
        {
            var item = FindItem(binding, MtoContainerItemType.Url);
            // Only an absolute URI is opened; a missing field or an unusable URL does nothing.
            if (Uri.TryCreate(item?.Value?.CheckAndCorrectUrl(), UriKind.Absolute, out var uri))
                await Launcher.OpenAsync(uri);
        }

        /// <summary>
        /// The first field of one of the given types; the row's actions close with the lookup.
        /// </summary>
        private static MtoContainerItem FindItem(ContainerListBinding binding, params MtoContainerItemType[] types)
        {
            if (binding == null)
                return null;

            // The row's actions close even when no matching field is found.
            binding.ShowMenu = false;
            // A null container or item list yields null.
            return binding.Container?.Items?.OrderBy(i => i.Position).FirstOrDefault(i => i.CompareType(types));
        }

        /// <summary>
        /// Secret fields are decrypted as on the detail page, after asking for a reason where the field requires one.
        /// Null when the reason was not given or decryption failed.
        /// </summary>
        private async Task<string> GetItemValue(MtoContainerItem item)
        {
            // Non-secret fields return their stored value without a prompt.
            if (!item.IsSecret())
                return item.Value;

            // The reason stays empty for fields that do not require one.
            var reason = string.Empty;
            if (item.SecretValueRequiredReason)
            {
                reason = await PopupHelper.DisplayInputDialog(InputType.Text, "", null, "Password.DecryptReason".Instant()) as string;
                // A blank reason is treated as a cancel.
                if (string.IsNullOrWhiteSpace(reason))
                    return null;
            }

            try
            {
                return Session.DataAccess.Operations.ContainerOperations.DecryptContainerItem(item, reason, true);
            }
            catch (Exception ex)
            {
                ExceptionNotificationHelper.ShowMessage(ex);
                return null;
            }
        }

        private async Task CopyToClipboard(MtoContainerItem item, string value)
        {
            // An empty value leaves the clipboard unchanged and shows an alert naming the field.
            if (string.IsNullOrEmpty(value))
            {
                await PopupHelper.DisplayAlert(null, string.Format("Password.PasswordFieldEmpty".Instant(), item.Name), "Global.Ok".Instant(), null, false);
                return;
            }

            await Clipboard.SetTextAsync(value);
            // The short confirmation appears only if a platform implementation is registered.
            DependencyService.Get<IMessageAlert>()?.ShortAlert(string.Format("Detail.CopiedToClipboard".Instant(), item.Name));
        }

        #endregion

        #endregion
    }
}
