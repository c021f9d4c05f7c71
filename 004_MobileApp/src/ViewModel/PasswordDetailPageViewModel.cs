/*
 * Backs a page that shows one password container and lets the user edit, save, discard or tag it,
 * or create a new one under a chosen organisation unit. The view model binds to a deep copy of the
 * caller's container, then switches between read-only and edit mode. On entering edit mode it
 * snapshots field values, and later compares against that snapshot to decide whether discarding
 * needs a prompt and a reload. Saving goes through the data-access operations and then announces
 * the result through the change distributor with itself as sender, so its own change handler
 * ignores the echo. Changes from elsewhere arrive while the page is visible and either reload the
 * container or send the user back to the list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using OfflineAccessDataLayer.Database.Context;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using OfflineAccessDataLayer.Database.MtoEntity;
using OfflineAccessDataLayer.Extensions;
using MobileApp.Logging;
using MobileApp.Page.Dialogs;
using MobileApp.Page.Password;
using MobileApp.Session;
using MobileApp.Threading;
using MobileApp.Utils;
using MobileApp.Utils.BindingObjects;
using MobileApp.Utils.Exception;
using MobileApp.Utils.Extensions;
using MobileApp.View;
using MobileApp.ViewModel.Base;
using MobileClientLayer.Events;
using AlleRo;
using VelrivikApi;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace MobileApp.ViewModel
{
    /// <summary>
    /// View model behind the password detail page; every user action reaches it through the lazily
    /// created commands at the end of the class.
    /// </summary>
    public class PasswordDetailPageViewModel : PageViewModelBase
    {
        /// <summary>
        /// Snapshot taken when editing starts, keyed by item name: the string value of each
        /// non-secret item, null for secrets. An empty dictionary means there is no baseline, so
        /// HasPasswordDataChanged reports no change.
        /// </summary>
        private readonly Dictionary<string, string> _originalValues = new Dictionary<string, string>();
        /// <summary>
        /// Template groups loaded for the selected organisation unit; the list is filled in place
        /// and never reassigned.
        /// </summary>
        private readonly List<MtoTemplateGroup> _availableRightTemplates = new List<MtoTemplateGroup>();
        private bool _isReadOnly = true;
        /// <summary>
        /// Valid date captured at the start of editing; DiscardChanges restores it and
        /// HasPasswordDataChanged compares against it.
        /// </summary>
        private DateTime? _originalValidDateTime = null;
        /// <summary>
        /// Default template group id read from the unit's options, or Guid.Empty when it is missing
        /// or cannot be parsed; SelectRightTemplate compares the current selection against it.
        /// </summary>
        private Guid _currentOuDefaultTemplateId = Guid.Empty;
        /// <summary>
        /// User option flags loaded asynchronously by LoadRightTemplateUserRights; both stay false
        /// until that load finishes.
        /// </summary>
        private bool _canSeePresetSelection = false;
        private bool _canChangeDefaultPreset = false;

        private ContainerListBinding _containerBinding;

        public ContainerListBinding ContainerBinding
        {
            get => _containerBinding;
            // Each new binding resets the edit right first, so a stale right from the previous
            // container never carries over while the new one is checked.
            set
            {
                HasEditRight = false;
                SetProperty(ref _containerBinding, value, nameof(ContainerBinding));
                OnPropertyChanged(nameof(HasSyncError));
                FillDataTagProperties();

                // A container with an empty id has not been stored yet and has nothing to query
                // rights for; HasEditRight still returns true for it when IsNew is set.
                if (_containerBinding?.Container != null && _containerBinding.Container.Id != Guid.Empty)
                {
                    CheckEditRight(_containerBinding.Container.Id);
                }

                // True only when the id is Guid.Empty; a null binding or container yields a null
                // id, which does not equal Guid.Empty, so the result is false.
                AllowHiddenPasswordEntry = _containerBinding?.Container?.Id == Guid.Empty;
            }
        }

        public bool IsReadOnly
        {
            get => _isReadOnly;
            set
            {
                SetProperty(ref _isReadOnly, value, nameof(IsReadOnly));
                // Both visibility properties depend on IsReadOnly, so they are re-raised here to
                // make the view re-query them.
                OnPropertyChanged(nameof(ShowValidityDateField));
                OnPropertyChanged(nameof(ShowDataTagsField));
            }
        }

        private bool _allowHiddenPasswordEntry;
        public bool AllowHiddenPasswordEntry
        {
            get => _allowHiddenPasswordEntry;
            set => SetProperty(ref _allowHiddenPasswordEntry, value, nameof(AllowHiddenPasswordEntry));
        }

        public bool ShowValidityDateField
        {
            get
            {
                // In read-only mode the date row appears only if the container has a date; in edit
                // mode it is always shown so a date can be entered.
                if (IsReadOnly)
                {
                    return ContainerBinding?.Container?.ValidTimeStamp != null;
                }

                return true;
            }
        }

        public bool ShowDataTagsField
        {
            get
            {
                // Hidden only in read-only mode when there are no tags to show; a null tag list
                // compares as false, so the field is hidden then too.
                return !IsReadOnly || ContainerBinding?.DataTags?.Count > 0;
            }
        }

        private bool _isSaving = false;

        public bool IsSaving
        {
            get => _isSaving;
            set => SetProperty(ref _isSaving, value, nameof(IsSaving));
        }

        private bool _hasEditRight = false;
        public bool HasEditRight
        {
            // New passwords are always editable, whatever the stored flag says.
            get => IsNew || _hasEditRight;
            set => SetProperty(ref _hasEditRight, value, nameof(HasEditRight));
        }

        private bool _isNew;
        public bool IsNew
        {
            get => _isNew;
            set => SetProperty(ref _isNew, value, nameof(IsNew));
        }

        public DateTime? ContainerValidDate
        {
            // Reads and writes the container directly with no null checks, so ContainerBinding and
            // its Container must be set before this is used.
            get => ContainerBinding.Container.ValidTimeStamp;
            set
            {
                ContainerBinding.Container.ValidTimeStamp = value;
                OnPropertyChanged(nameof(ContainerValidDate));
            }
        }

        /// <summary>
        /// Preventing user from saving while password is not completed
        /// </summary>
        private bool _preventSaving = false;
        public bool PreventSaving
        {
            get => _preventSaving;
            set
            {
                // The save command's CanExecute reads this flag, so the command has to be told to
                // re-query it whenever the flag changes.
                SetProperty(ref _preventSaving, value, nameof(PreventSaving));
                SavePasswordCommand.RaiseCanExecuteChanged();
            }
        }

        private bool _forceUpdateTagsUi = false;
        /// <summary>
        /// Bound so the view rebuilds the tag list; ForceUpdateTagUi switches it on and straight
        /// back off.
        /// </summary>
        public bool ForceUpdateTagsUi
        {
            get => _forceUpdateTagsUi;
            set => SetProperty(ref _forceUpdateTagsUi, value, nameof(ForceUpdateTagsUi));
        }

        private bool _forceStopOtpRefresh = false;
        /// <summary>
        /// Switched on and straight back off by OnDisappearing so a bound OTP view sees a change
        /// and stops refreshing.
        /// </summary>
        public bool ForceStopOtpRefresh
        {
            get => _forceStopOtpRefresh;
            set => SetProperty(ref _forceStopOtpRefresh, value, nameof(ForceStopOtpRefresh));
        }

        /// <summary>
        /// Dereferences ContainerBinding directly, which the constructors always set.
        /// </summary>
        public bool HasSyncError => ContainerBinding.HasSyncError;

        private JalrotorOrganisationUnit _passwordParentOrganisationUnit;
        public JalrotorOrganisationUnit PasswordParentOrganisationUnit
        {
            get => _passwordParentOrganisationUnit;
            set
            {
                // Changing the unit changes both the displayed text and whether preset selection
                // can be shown.
                SetProperty(ref _passwordParentOrganisationUnit, value, nameof(PasswordParentOrganisationUnit));
                OnPropertyChanged(nameof(PasswordOrganisationUnitText));
                OnPropertyChanged(nameof(CanSeePresetSelection));

                // Only a new password picks a right template, so the template list is reloaded
                // only in that case; the load runs without being awaited.
                if (IsNew)
                {
                    LoadRightTemplates();
                }
            }
        }

        /// <summary>
        /// Shows the unit's name, or a localized prompt to choose one while no unit is set.
        /// </summary>
        public string PasswordOrganisationUnitText => PasswordParentOrganisationUnit != null ? PasswordParentOrganisationUnit.DataName() : "Password.Detail.SelectOrganisationUnit".Instant();
        public string SelectedRightTemplateText => SelectedRightTemplate != null ? SelectedRightTemplate.Name : "Password.Detail.SelectRightTemplate".Instant();

        private MtoTemplateGroup _selectedRightTemplate;
        public MtoTemplateGroup SelectedRightTemplate
        {
            get => _selectedRightTemplate;
            set
            {
                SetProperty(ref _selectedRightTemplate, value, nameof(SelectedRightTemplate));
                OnPropertyChanged(nameof(SelectedRightTemplateText));
            }
        }

        /// <summary>
        /// Visible only when the user option allows it, a unit is chosen and that unit actually has
        /// template groups.
        /// </summary>
        public bool CanSeePresetSelection =>
            (_canSeePresetSelection && PasswordParentOrganisationUnit != null && _availableRightTemplates.Count > 0);

        public PasswordDetailPageViewModel(ContainerListBinding containerBinding, AppSession session) : base(session)
        {
            if (session == null)
            {
                throw new ArgumentNullException(nameof(session), "session must not be null!");
            }

            // The page binds to the result of DeepCopy instead of the caller's container, carrying
            // over its quality levels, expiry days and sync error.
            var copy = containerBinding.Container.DeepCopy();
            ContainerBinding = new ContainerListBinding(copy, containerBinding.QualityLevel1, containerBinding.QualityLevel2,
                containerBinding.ExpiringSoonDays, Session.DataAccess.UserInformation)
            {
                SyncError = containerBinding.SyncError
            };

            // Existing OTP items get a "not changed" placeholder; the constructor for new
            // passwords overwrites it.
            ContainerBinding.Container.Items.Where(i => i.ContainerItemType == MtoContainerItemType.OtpRsa)
            .ForEach(i => i.OtpPlaceholder = "Password.Otp.NotChanged".Instant());
        }

        /// <summary>
        /// Creates a new password under the given unit by chaining the main constructor and then
        /// switching straight into edit mode.
        /// </summary>
        public PasswordDetailPageViewModel(ContainerListBinding containerBinding, JalrotorOrganisationUnit newPasswordOrganisationUnit, AppSession session) : this(containerBinding, session)
        {
            // IsNew has to be set before PasswordParentOrganisationUnit below, because that setter
            // loads the right templates only for new passwords.
            IsNew = true;
            AllowHiddenPasswordEntry = true;

            ContainerBinding.Container.Items.Where(i => i.ContainerItemType == MtoContainerItemType.OtpRsa)
                .ForEach(i => i.OtpPlaceholder = "Password.Otp.NotConfigured".Instant());

            // Fire-and-forget: the option flags arrive later and raise CanSeePresetSelection
            // themselves.
            LoadRightTemplateUserRights();
            PasswordParentOrganisationUnit = newPasswordOrganisationUnit;

            // Because IsNew is set, EditPassword skips the seal check and leaves the value
            // snapshot empty, so a later discard never asks for confirmation.
            EditPassword();
        }

        public void HardwareBackPressed()
        {
            BackTapped();
        }

        public override void OnAppearing()
        {
            // Listens for container changes only while the page is visible; OnDisappearing removes
            // the same handler.
            Session.DataAccess.Distributor.SubscribeChanges<MtoContainer>(ContainerChanges);
        }

        public override void OnDisappearing()
        {
            Session.DataAccess.Distributor.UnsubscribeChanges<MtoContainer>(ContainerChanges);
            /* stop otp refreshing */
            ForceStopOtpRefresh = true;
            ForceStopOtpRefresh = false;
        }

        /// <summary>
        /// Reads the two preset-related user options and then re-raises CanSeePresetSelection,
        /// which depends on the first flag.
        /// </summary>
        private async void LoadRightTemplateUserRights()
        {
            _canSeePresetSelection =
                await Session.DataAccess.Operations.OptionOperations.GetUserOptionBool("UserRightOptionCanShowPresetsInData", false);
            _canChangeDefaultPreset =
                await Session.DataAccess.Operations.OptionOperations.GetUserOptionBool("UserRightOptionSelectPresetTemplate", false);
            OnPropertyChanged(nameof(CanSeePresetSelection));
        }

        /// <summary>
        /// Loads the template groups for the current unit, then preselects the unit's default group
        /// if a valid one is configured.
        /// </summary>
        private async void LoadRightTemplates()
        {
            // Clears the old selection and list first, so a failed load or a null unit leaves
            // nothing selectable.
            SelectedRightTemplate = null;
            _availableRightTemplates.Clear();

            if (PasswordParentOrganisationUnit != null)
            {
                try
                {
                    var templateGroups = await Session.DataAccess.Operations.TemplateOperations.GetTemplateGroupList(PasswordParentOrganisationUnit.Id, true);
                    // Cleared again after the await so the list holds only this call's result.
                    _availableRightTemplates.Clear();
                    _availableRightTemplates.AddRange(templateGroups);
                    OnPropertyChanged(nameof(CanSeePresetSelection));
                }
                catch (Exception err)
                {
                    // If the group list fails to load, the default lookup is skipped because there
                    // would be no group to select.
                    ExceptionNotificationHelper.ShowMessage(err);
                    return;
                }

                try
                {
                    // The default group is stored as a string option whose key is
                    // "TemplateGroupDefault_" followed by the unit id.
                    var defaultOption = await Session.DataAccess.Operations.OptionOperations.GetOption($"{"TemplateGroupDefault_"}{PasswordParentOrganisationUnit.Id}");
                    if (Guid.TryParse((defaultOption as JalrotorOptionString)?.ValueString, out var defaultId))
                    {
                        _currentOuDefaultTemplateId = defaultId;
                        // Stays null if the default id names a group that is not in the loaded
                        // list.
                        SelectedRightTemplate = _availableRightTemplates.FirstOrDefault(group => group.Id == defaultId);
                    }
                    else
                    {
                        _currentOuDefaultTemplateId = Guid.Empty;
                    }
                }
                catch (Exception err)
                {
                    // A failure here is only logged; the loaded groups stay usable with no
                    // preselection.
                    CrossLoggingService.Current.Error(err, "Error loading default template group");
                }
            }
            else
            {
                OnPropertyChanged(nameof(CanSeePresetSelection));
            }
        }

        /// <summary>
        /// Reacts to container changes coming from elsewhere: it follows an id change, reloads when
        /// read-only, and leaves the page when editing or when the container was deleted.
        /// </summary>
        private async void ContainerChanges(ChangedItems<MtoContainer> containerChanges)
        {
            /* ignore changes triggered by the view model itself */
            if (containerChanges.Sender == this)
                return;

            /* check if this is an entry added while in edit mode */
            var currentId = ContainerBinding?.Container?.Id;
            // A new, unsaved container has no stored id, so no outside change can refer to it.
            if (currentId == null || currentId == Guid.Empty)
            {
                return;
            }

            await UiThread.ExecuteAsyncOnUi(async () =>
            {
                /* the list contains updated items */
                if (containerChanges.UpdatedItems.FirstOrDefault(c => c.Id == currentId) != null)
                {
                    /* only needed if item has been added */
                    if (containerChanges.IdChanges.ContainsKey(currentId.Value))
                    {
                        // Adopts the new id the change reports for this container, so later loads
                        // and saves use it.
                        ContainerBinding.Container.Id = containerChanges.IdChanges[currentId.Value];
                    }

                    if (IsReadOnly)
                    {
                        // In read-only mode nothing can be lost, so the container is reloaded
                        // silently; force skips the prompt and the read-only early return.
                        DiscardChanges(true);
                    }
                    else
                    {
                        // During editing the user is told the server changed the password and is
                        // sent back to the list; local edits are dropped.
                        await PopupHelper.DisplayAlert("", "Password.Detail.ChangedOnServer", "Global.Ok", null, true);
                        NavigateBack(typeof(PasswordsListsWrapperPage));
                    }
                }
                else
                {
                    if (containerChanges.DeletedItems.FirstOrDefault(c => c.Id == currentId) != null)
                    {
                        await PopupHelper.DisplayAlert(null, "Password.DeletedOnServer", "Global.Ok", null, true);
                        NavigateBack(typeof(PasswordsListsWrapperPage));
                    }
                }
            });
        }

        /// <summary>
        /// Compares the current state with the snapshot from EditPassword; returns true at the
        /// first difference it finds.
        /// </summary>
        private bool HasPasswordDataChanged()
        {
            // No snapshot means no edit session on an existing password, for example a new
            // password or a sealed one.
            if (_originalValues.Count == 0)
                return false;

            if (_originalValidDateTime != ContainerValidDate)
                return true;

            if (ContainerBinding?.Container?.Items != null)
            {
                foreach (var item in ContainerBinding.Container.Items)
                {
                    // Items whose names are not in the snapshot, such as ones added after editing
                    // began, are not compared.
                    if (_originalValues.TryGetValue(item.Name, out var originalValue))
                    {
                        if (item.IsSecret())
                        {
                            // Secrets are never compared by value; a secret counts as changed only
                            // when it has a new value and its change flag is set.
                            if (item.PasswordValue != null && item.IsPasswordValueChanged)
                            {
                                return true;
                            }
                        }
                        else
                        {
                            var newValue = item.GetValueAsString("");
                            // Example: an original of "alice" against a new value of "bob" is a
                            // change, and so is a null original against any non-null value.
                            if ((originalValue == null && newValue != null) || (originalValue != null && !originalValue.Equals(newValue)))
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        private void BackTapped()
        {
            // Back leaves the page straight away when read-only; in edit mode it goes through the
            // discard flow, which may prompt.
            if (IsReadOnly)
            {
                NavigateBack(typeof(PasswordsListsWrapperPage));
            }
            else
            {
                DiscardChanges();
            }
        }

        private async void EditPassword()
        {
            // The date is snapshotted even for new passwords, where DiscardChanges navigates away
            // before it would be restored.
            _originalValidDateTime = ContainerValidDate;

            _originalValues.Clear();

            if (!_isNew)
            {
                // A sealed container shows an alert and stays read-only, because the return comes
                // before IsReadOnly is cleared.
                if (await ContainerBinding.Container.IsSealed(GetItemDataRights))
                {
                    await PopupHelper.DisplayAlert("Password.Detail.Sealed.Title", "Password.Detail.Sealed", "Global.Ok", null, true);
                    return;
                }

                foreach (var item in ContainerBinding.Container.Items)
                {
                    // Dictionary.Add throws if two items share the same name, so item names are
                    // expected to be unique within a container.
                    // Secrets are compared by their change flag, so their value is not read here.
                    _originalValues.Add(item.Name, item.IsSecret() ? null : item.GetValueAsString(""));
                }
            }

            // Editing begins with saving allowed; the page can set PreventSaving again while a
            // password is incomplete.
            IsReadOnly = false;
            PreventSaving = false;
        }

        private Task<List<MtoDataRight>> GetItemDataRights(Guid id)
        {
            // Runs the rights query on the thread pool and turns it into a list, so the sealed
            // check can await it.
            return Task.Run(() => Session.DataAccess.Operations.RightOperations.GetLegitimateDataRights(id).ToList());
        }

        private void CheckEditRight(Guid id)
        {
            if (id == Guid.Empty)
            {
                HasEditRight = false;
                return;
            }

            var hasEditRight = false;
            try
            {
                // Any failure is logged and treated as having no write right.
                hasEditRight = Session.DataAccess.Operations.RightOperations.HasObjectRight(id, Rights.RightWrite);
            }
            catch (Exception ex)
            {
                CrossLoggingService.Current.Error(ex, $"Error checking edit right for password {id}");
            }

            HasEditRight = hasEditRight;
        }

        /// <summary>
        /// Leaves edit mode, asking first if something changed. With force, it skips the read-only
        /// guard and the prompt and always reloads the stored container.
        /// </summary>
        private async void DiscardChanges(bool force = false)
        {
            if (!force && IsReadOnly)
                return;

            var hasChanges = force || HasPasswordDataChanged();

            if (!force)
            {
                if (hasChanges)
                {
                    // A false result keeps the user in edit mode with their changes intact.
                    var discardChanges = await PopupHelper.DisplayAlert("", "Password.Edit.Discard", "Global.No", "Global.Yes", true);
                    if (!discardChanges)
                        return;
                }
            }

            if (IsNew)
            {
                // A new password has no stored version to go back to, so the page is simply left.
                NavigateBack(null);
                return;
            }

            // The date is restored before the reload, so it is reset even when nothing else
            // changed.
            ContainerValidDate = _originalValidDateTime;

            if (hasChanges)
            {
                /* fetch a clean copy */
                MtoContainer newContainer;
                try
                {
                    newContainer = await Session.DataAccess.Operations.ContainerOperations.GetContainer(ContainerBinding.Container.Id);
                }
                catch (Exception ex)
                {
                    CrossLoggingService.Current.Error(ex, "Error discarding password changes");
                    // If the clean copy cannot be loaded, the page is left instead of showing
                    // edited data as if it were saved.
                    NavigateBack(null);
                    return;
                }

                RefreshContainer(newContainer);
            }

            // Clearing the snapshot ends the edit session, so HasPasswordDataChanged reports no
            // change until the next edit.
            IsReadOnly = true;
            _originalValues.Clear();
        }

        /// <summary>
        /// Adds or updates the container, moves it if a new unit was chosen, queues syncs, then
        /// announces the change and, for new passwords, returns to the list.
        /// </summary>
        private async void SavePassword()
        {
            MtoContainer container = null;
            var navigateBack = false;
            var newContainer = false;

            IsSaving = true;

            try
            {
                // Copies the binding's tag changes into the container before it is sent.
                ContainerBinding.RefreshTagsInContainer();

                newContainer = IsNew;
                if (newContainer)
                {
                    if (PasswordParentOrganisationUnit == null)
                    {
                        // Not awaited; the early return still runs the finally block, and
                        // container stays null, so no change is announced and the page stays open.
                        PopupHelper.DisplayAlert("Global.Error", "Password.Detail.NoOrganisationUnitSelected", "Global.Ok", null, true);
                        return;
                    }

                    // A null selection stores no template group on the new container.
                    ContainerBinding.Container.RightTemplateGroupId = SelectedRightTemplate?.Id;
                    container = await Session.DataAccess.Operations.ContainerOperations.AddContainer(ContainerBinding.Container, PasswordParentOrganisationUnit.Id);
                    navigateBack = true;
                    // Cleared once the add succeeds, so the HasEditRight getter no longer treats
                    // the page as new.
                    IsNew = false;
                }
                else
                {
                    container = await Session.DataAccess.Operations.ContainerOperations.UpdateContainer(ContainerBinding.Container);
                    // For an existing password this is non-null only after the user picked a unit,
                    // since RefreshContainer resets it to null after every save or reload.
                    if (PasswordParentOrganisationUnit != null)
                    {
                        var executeMove = true;

                        //move only if user has the move right
                        if (await Task.Run(() => Session.DataAccess.Operations.RightOperations.HasObjectRight(ContainerBinding.Container.Id, Rights.RightMove)) == false)
                        {
                            executeMove = false;
                            await PopupHelper.DisplayAlert("Global.Warning", "Password.Detail.PasswordSavedButMovingNotPossible", "Global.Ok", null, true);
                        }

                        if (executeMove)
                        {
                            await Session.DataAccess.Operations.BindingOperations.MoveDataBinding(ContainerBinding.Container.Id, MtoEntityObjectType.Data, PasswordParentOrganisationUnit.Id, PasswordParentOrganisationUnit.DataType());
                        }
                    }
                }

                Session.DataAccess.BackgroundQueues.QueueFullSyncInBackground(new MobileClientLayer.Synchronisation.FullSyncArgs());

                if (AppInformation.AppDeviceType == DeviceType.MobileHandheldApp)
                {
                    // Credential store updates are queued only on the handheld app, with a further
                    // copy of the saved container.
                    QueueCredentialStoreUpdate(newContainer, container.DeepCopy());
                }

                if (!navigateBack)
                {
                    // The page shows the saved container and returns to read-only; for new
                    // passwords this is skipped because the page is left anyway.
                    RefreshContainer(container);
                    IsReadOnly = true;
                }
            }
            catch (Exception ex)
            {
                // If a later step fails after the add or update has already returned, container is
                // set and the change is still announced below.
                ExceptionNotificationHelper.ShowMessage(ex);
            }
            finally
            {
                IsSaving = false;
            }

            if (container != null)
            {
                await Task.Run(() =>
                {
                    // Sender = this makes ContainerChanges ignore this event; a new container is
                    // listed as added, an existing one as updated.
                    Session.DataAccess.Distributor.TriggerChanges(new ChangedItems<MtoContainer>
                        {
                            AddedItems = newContainer ? new List<MtoContainer> { container } : new List<MtoContainer>(),
                            UpdatedItems = newContainer ? new List<MtoContainer>() : new List<MtoContainer> { container },
                            DeletedItems = new List<MtoContainer>(),
                            Sender = this
                        });
                });
            }

            if (navigateBack)
            {
                NavigateBack(typeof(PasswordsListsWrapperPage));
            }
        }

        /// <summary>
        /// New containers are added to the credential store under the current profile; existing
        /// ones are updated.
        /// </summary>
        private void QueueCredentialStoreUpdate(bool isNew, MtoContainer jalrotorContainer)
        {
            if (isNew)
            {
                App.BackgroundQueues.QueueAddContainerToCredentialStore(jalrotorContainer, Session.DataAccess.UserProfile.ProfileId);
            }
            else
            {
                App.BackgroundQueues.QueueUpdateContainerToCredentialStore(jalrotorContainer);
            }
        }

        private void RefreshContainer(MtoContainer container)
        {
            // Swaps in the stored container and makes the binding recompute its derived properties
            // before the page is told to refresh.
            ContainerBinding.Container = container;
            ContainerBinding.UpdateProperties();
            ContainerValidDate = ContainerBinding.Container.ValidTimeStamp;
            // Resetting the unit means a later save of an existing password does not move it
            // again.
            PasswordParentOrganisationUnit = null;
            FillDataTagProperties();
            OnPropertyChanged(nameof(ContainerBinding));
        }

        /// <summary>
        /// Shows every sync error of the container in one alert; returns quietly when there is
        /// nothing to show.
        /// </summary>
        private async void ErrorTapped()
        {
            if (!HasSyncError)
                return;

            if (ContainerBinding.SyncError == null)
                return;

            var errors = ContainerBinding.SyncError.SyncErrors;
            if (errors == null || errors.Count < 1)
                return;

            var stringList = new List<string>();

            var hasManyErrors = errors.Count > 1;

            foreach (var error in errors)
            {
                var errorMessage = error.ErrorMessage;
                // An error message that parses as an API exception code name is replaced by that
                // code's text.
                if (Enum.TryParse(errorMessage, out VelrivikApiExceptionCode errorCode))
                {
                    errorMessage = ExceptionHelper.GetExceptionTextByExceptionCode(errorCode);
                }

                if (!string.IsNullOrWhiteSpace(errorMessage))
                {
                    // Blank messages are dropped, and bullets are used only when there is more
                    // than one error. Example: two errors give "- A: x" and "- B: y", with a blank
                    // line between them.
                    stringList.Add((hasManyErrors ? "- " : "") + $"{error.DataName}: {errorMessage}");
                }
            }

            await PopupHelper.DisplayAlert(hasManyErrors ? "Password.SyncError".Instant() : "Password.SyncErrorSingle".Instant(), string.Join(System.Environment.NewLine + System.Environment.NewLine, stringList), "Global.Ok".Instant(), null, false);
        }

        /// <summary>
        /// Resolves data tags whose Tag object is missing, first from the cached tag list and then
        /// by a single lookup, and refreshes the tag view if any were missing.
        /// </summary>
        private async void FillDataTagProperties()
        {
            if (ContainerBinding?.DataTags == null ||
                ContainerBinding.DataTags.Count == 0)
            {
                return;
            }

            var hasAnyNull = false;

            var allTags = await Session.CachedData.TagCache.GetList();

            foreach (var nullDataTag in ContainerBinding.DataTags.Where(dt => dt.Tag == null))
            {
                hasAnyNull = true;

                nullDataTag.Tag = allTags.FirstOrDefault(t => t.Id == nullDataTag.TagId);
                // A tag that is not in the cache is fetched one by one; the result can still be
                // null.
                if (nullDataTag.Tag == null)
                    nullDataTag.Tag = await Session.DataAccess.Operations.TagOperations.GetTag(nullDataTag.TagId);
            }

            // The view is refreshed even if some tags could not be resolved, as long as at least
            // one was missing.
            if (hasAnyNull)
            {
                ForceUpdateTagUi();
            }
        }

        /// <summary>
        /// Attaches one tag in edit mode by creating a new data tag with a fresh id, linked to the
        /// current container's id.
        /// </summary>
        private void AddDataTag(MtoTag tag)
        {
            if (IsReadOnly || ContainerBinding?.Container == null)
            {
                return;
            }

            var dataTag = new JalrotorDataTag
            {
                Id = Guid.NewGuid(),
                Tag = tag,
                TagId = tag.Id,
                DataId = ContainerBinding.Container.Id
            };

            // The same object goes into the binding's list and the container's list, which
            // RemoveDataTag relies on to remove it from both.
            ContainerBinding.DataTags.Add(dataTag);

            if (ContainerBinding.Container.DataTags == null)
            {
                ContainerBinding.Container.DataTags = new List<JalrotorDataTag>();
            }

            ContainerBinding.Container.DataTags.Add(dataTag);
        }

        private void RemoveDataTag(JalrotorDataTag dataTag)
        {
            if (IsReadOnly)
            {
                return;
            }

            // Removes by reference from both lists; null lists along the way are skipped.
            ContainerBinding?.DataTags?.Remove(dataTag);
            ContainerBinding?.Container?.DataTags?.Remove(dataTag);
        }

        /// <summary>
        /// Lets the user pick from tags not yet attached, through a popup that completes when its
        /// confirm button is pressed, and attaches each chosen tag.
        /// </summary>
        private async void AddDataTag()
        {
            if (IsReadOnly)
                return;

            // Lazy query, evaluated inside the filter below against the tags attached at that
            // moment.
            var currentTags = ContainerBinding.DataTags.Select(dt => dt.TagId);
            var availableTags = (await Session.CachedData.TagCache.GetList()).Where(t => !currentTags.Contains(t.Id)).ToList();

            var tagSelectionView = new TagSelectionPage(availableTags);

            var tagDlg = new AlertDialogBase<List<TagBinding>>(tagSelectionView)
            {
                Animation = new ScaleAnimation
                {
                    PositionIn = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Center,
                    DurationIn = 200,
                    ScaleIn = 1.4,
                    EasingIn = Easing.SinOut,
                    PositionOut = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Center,
                    DurationOut = 200,
                    ScaleOut = 0.6,
                    EasingOut = Easing.SinIn,
                    HasBackgroundAnimation = true
                }
            };

            tagSelectionView.ConfirmButtonEventHandler += (sender, args) =>
            {
                // Completing the task source resumes the await on PageClosedTask below with the
                // chosen tags.
                tagDlg.PageClosedTaskCompletionSource.SetResult(((TagSelectionPage)sender)?.SelectedTags);
            };

            await PopupNavigation.Instance.PushAsync(tagDlg);
            var selectedTags = await tagDlg.PageClosedTask;
            // The popup is closed here, after the result arrives, rather than by the page itself.
            await PopupNavigation.Instance.PopAsync();

            // A null or empty selection leaves the tags unchanged.
            if (selectedTags == null || selectedTags.Count < 1)
                return;

            foreach (var tag in selectedTags)
            {
                AddDataTag(tag.Tag);
            }
        }

        private void ForceUpdateTagUi()
        {
            // True and straight back to false, so every refresh is a change a bound view sees.
            ForceUpdateTagsUi = true;
            ForceUpdateTagsUi = false;
        }

        /// <summary>
        /// Shows the unit picker and waits for its button to complete the dialog task.
        /// </summary>
        private async void SelectOrganisationUnit()
        {
            var selectionPopup = new OrganisationUnitSelectionPopup {CanSelectUsers = true};

            var popupDlg = new AlertDialogBase<JalrotorOrganisationUnit>(selectionPopup)
            {
                Animation = new ScaleAnimation
                {
                    PositionIn = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Bottom,
                    DurationIn = 200,
                    ScaleIn = 1.4,
                    EasingIn = Easing.SinOut,
                    PositionOut = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Bottom,
                    DurationOut = 200,
                    ScaleOut = 0.6,
                    EasingOut = Easing.SinIn,
                    HasBackgroundAnimation = true
                }
            };

            selectionPopup.ButtonEventHandler += (sender, args) =>
            {
                if (sender is OrganisationUnitSelectionPopup orgUnitSelectionDlg)
                {
                    popupDlg.PageClosedTaskCompletionSource.SetResult(orgUnitSelectionDlg.Result);
                }
            };

            await PopupNavigation.Instance.PushAsync(popupDlg);
            var result = await popupDlg.PageClosedTask;
            await PopupNavigation.Instance.PopAsync();

            // A null result, meaning nothing was chosen, keeps the current unit.
            if (result == null)
                return;

            // Setting the unit reloads the template groups when the password is new.
            PasswordParentOrganisationUnit = result;
        }

        private async void SelectRightTemplate()
        {
            // Requires the option to see presets; without the right to change the default, the
            // picker opens only while the selection still equals the unit's default, where no
            // selection or no default both count as Guid.Empty.
            if (!_canSeePresetSelection ||
                (!_canChangeDefaultPreset && (SelectedRightTemplate?.Id ?? Guid.Empty) != _currentOuDefaultTemplateId))
            {
                return;
            }

            // One action per group name; ToDictionary throws if two groups share a name.
            var optionButtons = _availableRightTemplates.ToDictionary(
                group => group.Name,
                group => new DelegateCommand(() => UseGroup(group)) as System.Windows.Input.ICommand);

            // Cancel maps to a null command, so the null-conditional call below does nothing when
            // the user cancels.
            var selection = await PopupHelper.DisplayActionSheet("Password.Detail.SelectRightTemplate".Instant(), new KeyValuePair<string, System.Windows.Input.ICommand>("Global.Cancel".Instant(), null), optionButtons);
            selection?.Execute(null);
        }

        private void UseGroup(MtoTemplateGroup group)
        {
            if (group == null)
                return;

            SelectedRightTemplate = group;
        }

        #region Commands

        /// <summary>
        /// Each command is created on first access and then cached, so bindings always get the same
        /// instance.
        /// </summary>
        private DelegateCommand _backTappedCommand;
        public DelegateCommand BackTappedCommand => _backTappedCommand ?? (_backTappedCommand = new DelegateCommand(BackTapped));

        private DelegateCommand _editPasswordCommand;
        public DelegateCommand EditPasswordCommand => _editPasswordCommand ?? (_editPasswordCommand = new DelegateCommand(EditPassword));

        private DelegateCommand _discardChangesCommand;
        /// <summary>
        /// Wrapped in a lambda because DiscardChanges has an optional parameter; the command always
        /// runs it without force.
        /// </summary>
        public DelegateCommand DiscardChangesCommand => _discardChangesCommand ?? (_discardChangesCommand = new DelegateCommand(() => DiscardChanges()));

        private DelegateCommand _savePasswordCommand;
        /// <summary>
        /// Save can run only while PreventSaving is false; that setter re-queries this command.
        /// </summary>
        public DelegateCommand SavePasswordCommand => _savePasswordCommand ?? (_savePasswordCommand = new DelegateCommand(SavePassword, () => !PreventSaving));

        private DelegateCommand _errorTappedCommand;
        public DelegateCommand ErrorTappedCommand => _errorTappedCommand ?? (_errorTappedCommand = new DelegateCommand(ErrorTapped));

        private DelegateCommand<JalrotorDataTag> _removeDataTagCommand;
        public DelegateCommand<JalrotorDataTag> RemoveDataTagCommand => _removeDataTagCommand ?? (_removeDataTagCommand = new DelegateCommand<JalrotorDataTag>(RemoveDataTag));

        private DelegateCommand _addDataTagCommand;
        public DelegateCommand AddDataTagCommand => _addDataTagCommand ?? (_addDataTagCommand = new DelegateCommand(AddDataTag));

        private DelegateCommand _selectOrganisationUnitCommand;

        public DelegateCommand SelectOrganisationUnitCommand =>
            _selectOrganisationUnitCommand ?? (_selectOrganisationUnitCommand = new DelegateCommand(SelectOrganisationUnit));

        private DelegateCommand _selectRightTemplateCommand;

        public DelegateCommand SelectRightTemplateCommand =>
            _selectRightTemplateCommand ?? (_selectRightTemplateCommand = new DelegateCommand(SelectRightTemplate));
        #endregion
    }
}
