using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MobileApp.Session;
using MobileApp.Utils;
using MobileApp.Utils.Exception;
using MobileApp.Utils.Extensions;
using MobileApp.ViewModel.Base;
using MobileClientLayer.Synchronisation;
using OfflineAccessDataLayer.Database.MtoEntity;
using OfflineAccessDataLayer.Filter;
using OfflineAccessDataLayer.Sync;

namespace MobileApp.ViewModel
{
    /// <summary>
    /// Shows the containers whose last sync to the server failed, one at a time. For each the user
    /// chooses to try again or to take the server's data; Apply carries the choices out and runs a
    /// full sync.
    /// </summary>
    public class SyncErrorResolverPageViewModel : PageViewModelBase
    {
        private const string TryAgainAction = "TryAgain";
        private const string ForceSyncFromServerAction = "ForceSyncFromServer";

        private List<KeyValuePair<Guid, SyncErrorRootContainer>> _syncErrors = new List<KeyValuePair<Guid, SyncErrorRootContainer>>();
        private int _currentIndex;

        private bool _isLoading;
        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }

        private bool _isApplying;
        public bool IsApplying
        {
            get => _isApplying;
            set => SetProperty(ref _isApplying, value);
        }

        public bool HasSyncError => _syncErrors.Count > 0;

        public bool HasMoreThanOneSyncError => _syncErrors.Count > 1;

        public SyncErrorRootContainer CurrentSyncError => HasSyncError ? _syncErrors[_currentIndex].Value : null;

        public string CurrentErrorPositionText => HasSyncError
            ? string.Format(TranslateExtension.Instant("SyncErrorResolver.SyncErrorPosition"), _currentIndex + 1, _syncErrors.Count)
            : string.Empty;

        #region Commands

        private DelegateCommand _setCurrentErrorTryAgainCommand;
        private DelegateCommand _setCurrentErrorUseServerDataCommand;
        private DelegateCommand _previousSyncErrorCommand;
        private DelegateCommand _nextSyncErrorCommand;
        private DelegateCommand _applyCommand;
        private DelegateCommand _backCommand;

        public DelegateCommand SetCurrentErrorTryAgainCommand => _setCurrentErrorTryAgainCommand ?? (_setCurrentErrorTryAgainCommand = new DelegateCommand(() => SetCurrentErrorAction(TryAgainAction)));
        public DelegateCommand SetCurrentErrorUseServerDataCommand => _setCurrentErrorUseServerDataCommand ?? (_setCurrentErrorUseServerDataCommand = new DelegateCommand(() => SetCurrentErrorAction(ForceSyncFromServerAction)));
        public DelegateCommand PreviousSyncErrorCommand => _previousSyncErrorCommand ?? (_previousSyncErrorCommand = new DelegateCommand(() => MoveCurrentError(-1)));
        public DelegateCommand NextSyncErrorCommand => _nextSyncErrorCommand ?? (_nextSyncErrorCommand = new DelegateCommand(() => MoveCurrentError(1)));
        public DelegateCommand ApplyCommand => _applyCommand ?? (_applyCommand = new DelegateCommand(Apply));
        public DelegateCommand BackCommand => _backCommand ?? (_backCommand = new DelegateCommand(Back));

        #endregion

        public SyncErrorResolverPageViewModel(AppSession session) : base(session)
        {
            // The design-time locator builds this without a session; there is nothing to load then.
            if (session != null)
                _ = LoadSyncErrors();
        }

        #region Methods

        private async Task LoadSyncErrors()
        {
            IsLoading = true;

            try
            {
                var syncErrors = await Session.DataAccess.Operations.ContainerOperations.GetContainerSyncErrors(new ContainerListFilter { ContainerType = MtoContainerType.ContainerPassword });

                // Trying again is the default; only taking the server's data changes anything.
                foreach (var syncError in syncErrors.Values)
                    syncError.SelectedAction = TryAgainAction;

                _syncErrors = syncErrors.ToList();
                _currentIndex = 0;
            }
            catch (Exception ex)
            {
                ExceptionNotificationHelper.ShowMessage(ex);
            }
            finally
            {
                RaiseSyncErrorsChanged();
                IsLoading = false;
            }
        }

        private void SetCurrentErrorAction(string action)
        {
            if (CurrentSyncError == null)
                return;

            CurrentSyncError.SelectedAction = action;
            // The container raises no change itself, so the bindings on its SelectedAction are
            // refreshed through the parent property.
            OnPropertyChanged(nameof(CurrentSyncError));
        }

        private void MoveCurrentError(int step)
        {
            if (!HasSyncError)
                return;

            // Wraps around at both ends.
            _currentIndex = (_currentIndex + step + _syncErrors.Count) % _syncErrors.Count;
            OnPropertyChanged(nameof(CurrentSyncError));
            OnPropertyChanged(nameof(CurrentErrorPositionText));
        }

        private async void Apply()
        {
            if (IsApplying || !HasSyncError)
                return;

            IsApplying = true;

            await PopupHelper.DisplayAlert("", "SyncErrorResolver.ApplyMessage", "Global.Ok", null, true);

            try
            {
                // Containers set to the server's data are marked for a resync, so the following
                // sync replaces them with the server's version; the others are simply sent again.
                foreach (var syncError in _syncErrors.Where(x => x.Value.SelectedAction == ForceSyncFromServerAction))
                    await Session.DataAccess.Operations.ContainerOperations.ForceContainerResync(syncError.Key);

                await Session.DataAccess.BackgroundQueues.QueueFullSync(new FullSyncArgs
                {
                    IsManualSync = true
                });
            }
            catch (Exception ex)
            {
                ExceptionNotificationHelper.ShowMessage(ex);
            }
            finally
            {
                IsApplying = false;
            }

            // What is left after the sync are the errors the server still reports.
            await LoadSyncErrors();
        }

        private async void Back()
        {
            // Only a switch to the server's data would be lost; trying again is what the next sync
            // does anyway.
            if (_syncErrors.Any(x => x.Value.SelectedAction == ForceSyncFromServerAction)
                && !await PopupHelper.DisplayAlert("", "SyncErrorResolver.DiscardQuestion", "Global.No", "Global.Yes", true))
                return;

            NavigateBack();
        }

        private void RaiseSyncErrorsChanged()
        {
            OnPropertyChanged(nameof(HasSyncError));
            OnPropertyChanged(nameof(HasMoreThanOneSyncError));
            OnPropertyChanged(nameof(CurrentSyncError));
            OnPropertyChanged(nameof(CurrentErrorPositionText));
        }

        #endregion
    }
}
