using System;
using System.Threading;
using System.Threading.Tasks;
using AlleRo.Data;
using AppUtils.Exceptions;
using MobileApp.NativeFeatures;
using MobileApp.Page.AppStart;
using MobileApp.Page.Password;
using MobileApp.Session;
using MobileApp.Utils;
using MobileApp.Utils.Exception;
using MobileApp.Utils.Extensions;
using MobileApp.ViewModel.Base;
using MobileClientLayer.Data;
using MobileClientLayer.Session;
using OfflineAccessDataLayer.Database.Context;
using Plugin.Fingerprint.Abstractions;
using Rg.Plugins.Popup.Services;
using VelrivikApi;
using Xamarin.Forms;

namespace MobileApp.ViewModel.AppStart
{
    /// <summary>
    /// Setup step 3: user name and profile name for the chosen database; the first online login (through the
    /// session's login popup) downloads the database, then the profile is saved.
    /// </summary>
    public class UserAndProfilePageViewModel : PageViewModelBase
    {
        #region Private Fields

        private const int LongInitSyncHintDelay = 5; // seconds

        private readonly MobileProfileData _mobileProfileData;
        private string _userName;
        private string _profileName;
        private bool _isLoggingIn;
        private string _lockedText;
        private bool _showLongInitSyncHint;
        private bool _backNavigationAllowed;

        private DelegateCommand _connectWithProfileCommand;
        private DelegateCommand _backTappedCommand;

        #endregion

        public UserAndProfilePageViewModel(MobileProfileData mobileProfileData, bool backNavigationAllowed) : base(null)
        {
            _mobileProfileData = mobileProfileData;
            BackNavigationAllowed = backNavigationAllowed;
        }

        #region Public Properties

        public string UserName
        {
            get => _userName;
            set => SetProperty(ref _userName, value, nameof(UserName));
        }

        public string ProfileName
        {
            get => _profileName;
            set => SetProperty(ref _profileName, value, nameof(ProfileName));
        }

        /// <summary>
        /// The name a profile gets when none is entered (UserProfile.ProfileNameGenerated).
        /// </summary>
        public string ProfileNameDescription => _mobileProfileData.ServerAddress + "->" + _mobileProfileData.DatabaseName;

        public bool IsLoggingIn
        {
            get => _isLoggingIn;
            private set => SetProperty(ref _isLoggingIn, value, nameof(IsLoggingIn));
        }

        public string LockedText
        {
            get => _lockedText;
            private set => SetProperty(ref _lockedText, value, nameof(LockedText));
        }

        public bool ShowLongInitSyncHint
        {
            get => _showLongInitSyncHint;
            private set => SetProperty(ref _showLongInitSyncHint, value, nameof(ShowLongInitSyncHint));
        }

        public bool BackNavigationAllowed
        {
            get => _backNavigationAllowed;
            set => SetProperty(ref _backNavigationAllowed, value, nameof(BackNavigationAllowed));
        }

        #endregion

        #region Methods

        private async void ConnectWithProfile()
        {
            if (IsLoggingIn)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(UserName))
            {
                await PopupHelper.DisplayAlert("", "Profile.NoUserName", "Global.Ok", null, true);
                return;
            }

            if (!await PrivacyPolicyHelper.CheckPrivacyPolicy())
            {
                return;
            }

            IsLoggingIn = true;
            LockedText = null;
            ShowLongHintWhileLoggingIn();

            var profile = new UserProfile
            {
                ProfileId = Guid.NewGuid(),
                DatabaseName = _mobileProfileData.DatabaseName,
                ServerAddress = _mobileProfileData.ServerAddress,
                UserName = UserName.Trim(),
                ProfileName = string.IsNullOrWhiteSpace(ProfileName) ? null : ProfileName.Trim()
            };
            profile.DatabasePath = MobileDbContextFactory.Instance.GetDbPath(profile.GetOfflineDatabaseName(), AppSettings.AppGroupFilePath);

            // No offline database exists yet: Login asks for the online login (login popup), sets the session's
            // password from it and downloads the database.
            AppSession session = new AppSession(profile, null);
            try
            {
                SynchronizationContext currentContext = SynchronizationContext.Current;
                await Task.Run(async () =>
                {
                    SynchronizationContext.SetSynchronizationContext(currentContext);
                    await session.DataAccess.Login(null);
                });
            }
            catch (Exception ex)
            {
                session.Dispose();
                // A half-downloaded database is of no use; the next try starts with a new profile.
                DataAccess.DeleteOfflineDatabase(profile);

                if (ex.HasLoginLock(out LoginLockInfo lockInfo))
                {
                    LockedText = string.Format("Input.LockedUntilTime".Instant(), lockInfo.LockedUntilUtc.ToLocalTime());
                }
                else if (!(ex is MtoException mtoEx && mtoEx.ExceptionCode == VelrivikApiExceptionCode.Canceled))
                {
                    ExceptionNotificationHelper.ShowMessage(ex);
                }
                return;
            }
            finally
            {
                IsLoggingIn = false;
                ShowLongInitSyncHint = false;
            }

            // Stores the completed profile (user and database id filled in by the login) and announces it.
            session.DbProfileChanged();
            AppSettings.LastDatabaseProfile = profile.ProfileId;
            App.Aggregators.PublishAddEvent(session.DataAccess.UserProfile.Copy());

            // As after a password login: the biometric offer first, when the device has it available.
            bool gotoFingerprintPage = false;
            if (!profile.CanUseFingerprintAuth)
            {
                IFingerprint fpService = DependencyService.Get<IFingerprint>();
                gotoFingerprintPage = fpService != null && await fpService.GetAvailabilityAsync() == FingerprintAvailability.Available;
            }

            // The setup pages are done with, so the next page becomes the root.
            if (gotoFingerprintPage)
            {
                NavigateTo(new FastConnectFingerprintPage(session), navigationRootPage: true);
            }
            else
            {
                NavigateTo(new NavigationPage(new PasswordsListsWrapperPage(session)), navigationRootPage: true);
            }
        }

        /// <summary>
        /// The initial download can take long; after a while a hint says so. Only the time in which no popup
        /// (login, certificate question) waits for the user counts.
        /// </summary>
        private void ShowLongHintWhileLoggingIn()
        {
            int secondsWithoutPopup = 0;
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                secondsWithoutPopup = PopupNavigation.Instance.PopupStack.Count == 0 ? secondsWithoutPopup + 1 : 0;
                ShowLongInitSyncHint = IsLoggingIn && secondsWithoutPopup >= LongInitSyncHintDelay;
                return IsLoggingIn;
            });
        }

        private void OnBackArrowPressed()
        {
            if (BackNavigationAllowed && !IsLoggingIn)
            {
                NavigateBack();
            }
        }

        #endregion

        #region Commands

        public DelegateCommand ConnectWithProfileCommand => _connectWithProfileCommand ?? (_connectWithProfileCommand = new DelegateCommand(ConnectWithProfile));

        public DelegateCommand BackTappedCommand => _backTappedCommand ?? (_backTappedCommand = new DelegateCommand(OnBackArrowPressed));

        #endregion
    }
}
