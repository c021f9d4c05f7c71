/*
 * Drives a login screen where the user picks a saved database profile and unlocks it with a typed
 * password or with a password released by a fingerprint or face scan. On construction the model
 * reads the saved profiles from AppSettings, selects the last used one, sets up the biometric
 * button and subscribes to profile add and edit events so the selection follows changes made on
 * other pages. Both login paths end in ExecuteLogin, which opens an AppSession on a copy of the
 * profile and runs the login off the UI thread. On success it records the profile as last used,
 * drops the event subscriptions and moves on to either the fingerprint setup page or the password
 * list as the new navigation root.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using AppUtils;
using AppUtils.Exceptions;
using AppUtils.Extensions;
using MobileApp.NativeFeatures;
using MobileApp.Page;
using MobileApp.Page.AppStart;
using MobileApp.Page.Debug;
using MobileApp.Page.Password;
using MobileApp.Session;
using MobileApp.Threading;
using MobileApp.Utils;
using MobileApp.Utils.Extensions;
using MobileApp.ViewModel.Base;
using MobileClientLayer.Data;
using Plugin.Fingerprint.Abstractions;
using VelrivikApi;
using Xamarin.Forms;
using MobileApp.Utils.Exception;
using System.Threading;

namespace MobileApp.ViewModel
{
    /// <summary>
    /// View model for the login page; it has no model of its own and passes null to the base class.
    /// </summary>
    public class LoginPageViewModel : PageViewModelBase
    {
        #region Private Fields

        private bool _backNavigationAllowed;
        private UserProfile _selectedProfile;
        private bool _isAddVisible;
        private bool _isLoggingIn;
        private string _userPassword;
        private bool _biometricAuthPossible;
        private string _biometricDescriptionText;
        private bool _biometricAuthIsFaceId;
        private string _biometricAuthButtonText;
        
        private DelegateCommand _backTappedCommand;
        private DelegateCommand _editProfileCommand;
        private DelegateCommand _createProfileCommand;
        private DelegateCommand _loginCommand;
        private DelegateCommand _biometricAuthenticationCommand;
        private DelegateCommand _showLogFileCommand;

        #endregion

        #region Construction/Destruction

        /// <summary>
        /// Biometric setup runs before the profiles load, then runs again through the
        /// SelectedProfile setter once LoadDatabaseProfiles picks a profile; neither call is
        /// awaited, so the biometric properties fill in after the availability check completes.
        /// </summary>
        public LoginPageViewModel(bool backNavigationAllowed) : base(null)
        {
            BackNavigationAllowed = backNavigationAllowed;
            InitializeBiometricAuthButton();
            SubscribeAppEvents();
            LoadDatabaseProfiles();
        }

        #endregion

        #region Public Properties

        public bool BackNavigationAllowed
        {
            get => _backNavigationAllowed;
            set
            {
                _backNavigationAllowed = value;
                OnPropertyChanged(nameof(BackNavigationAllowed));
            }
        }
        
        /// <summary>
        /// Every change of selection re-evaluates the biometric button, because whether it can be
        /// used depends on the chosen profile's fingerprint setting.
        /// </summary>
        public UserProfile SelectedProfile
        {
            get => _selectedProfile;
            set
            {
                if (SetProperty(ref _selectedProfile, value, nameof(SelectedProfile)))
                {
                    InitializeBiometricAuthButton();
                }
            }
        }

        /// <summary>
        /// True only when exactly one profile is saved; LoadDatabaseProfiles sets it once, so it
        /// does not follow later additions.
        /// </summary>
        public bool IsAddVisible
        {
            get => _isAddVisible;
            private set => SetProperty(ref _isAddVisible, value, nameof(IsAddVisible));
        }

        /// <summary>
        /// Computed on each read from the saved profile count: with one profile it is false, with
        /// two or more it is true; no change notification is raised for it.
        /// </summary>
        public bool IsBackButtonEnabled
        {
            get => AppSettings.DatabaseProfiles.Count >= 2;
        }

        /// <summary>
        /// Besides notifying, the setter re-raises CanExecute on LoginCommand, whose predicate
        /// blocks logins while one is running.
        /// </summary>
        public bool IsLoggingIn
        {
            get => _isLoggingIn;
            private set
            {
                SetProperty(ref _isLoggingIn, value, nameof(IsLoggingIn));

                LoginCommand.RaiseCanExecuteChanged();
            }
        }

        public string UserPassword
        {
            get => _userPassword;
            set => SetProperty(ref _userPassword, value, nameof(UserPassword));
        }

        /// <summary>
        /// Only a real change re-raises CanExecute on the biometric command, whose predicate reads
        /// this value.
        /// </summary>
        public bool BiometricAuthPossible
        {
            get => _biometricAuthPossible;
            set
            {
                if (SetProperty(ref _biometricAuthPossible, value, nameof(BiometricAuthPossible)))
                {
                    BiometricAuthenticationCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public string BiometricDescriptionText
        {
            get => _biometricDescriptionText;
            private set => SetProperty(ref _biometricDescriptionText, value, nameof(BiometricDescriptionText));
        }

        public bool BiometricAuthIsFaceId
        {
            get => _biometricAuthIsFaceId;
            private set => SetProperty(ref _biometricAuthIsFaceId, value, nameof(BiometricAuthIsFaceId));
        }

        public string BiometricAuthButtonText
        {
            get => _biometricAuthButtonText;
            private set => SetProperty(ref _biometricAuthButtonText, value, nameof(BiometricAuthButtonText));
        }

        #endregion
        
        #region Methods

        /// <summary>
        /// Falls back to the first profile when the stored id matches none, and to null when no
        /// profiles are saved; for example, with profiles A and B and a stored id of neither, A is
        /// selected.
        /// </summary>
        private void LoadDatabaseProfiles()
        {
            var profiles = AppSettings.DatabaseProfiles;

            IsAddVisible = profiles.Count == 1;

            var lastSelectedId = GetLastSelectedProfileId();

            SelectedProfile = profiles.FirstOrDefault(p => p.ProfileId == lastSelectedId) ?? profiles.FirstOrDefault();
        }

        /// <summary>
        /// Get the lastSelectedProfileId
        /// </summary>
        private Guid GetLastSelectedProfileId()
        {
            return AppSettings.LastDatabaseProfile;
        }

        private void OnBackArrowPressed()
        {
            if (!BackNavigationAllowed)
            {
                // we do not want this page to be removed from the navigation stack because we would not have
                // access to our profiles anymore
                return;
            }
            
            NavigateBack();
        }

        /// <summary>
        /// Opens the profile editor for the current selection, which may be null if no profiles
        /// exist.
        /// </summary>
        private void EditProfile()
        {
            NavigateTo(new DatabaseProfilePage(SelectedProfile));
        }

        /// <summary>
        /// Opens the connection setup page to add another profile.
        /// </summary>
        private void CreateProfile()
        {
            NavigateTo(new FastConnectPage(true));
        }

        /// <summary>
        /// Checks run in order: a selected profile, a non-blank password, then the privacy policy;
        /// only after all pass is IsLoggingIn set, so the finally block below clears the password
        /// and the busy flag for every exit from the try, early returns included.
        /// </summary>
        private async void ExecuteLogin()
        {
            if (SelectedProfile == null)
            {
                await PopupHelper.DisplayAlert("", "Login.NoDatabaseProfile");
                return;
            }

            if (String.IsNullOrWhiteSpace(UserPassword))
            {
                await PopupHelper.DisplayAlert("", "Login.PasswordEmpty");
                return;
            }

            var acceptedPrivacyPolicy = await PrivacyPolicyHelper.CheckPrivacyPolicy();

            // user did not accept => we can not login
            if (!acceptedPrivacyPolicy)
            {
                // Declining the policy discards the entered password; the earlier validation
                // returns leave it in place.
                UserPassword = "";
                return;
            }
            
            IsLoggingIn = true;

            try
            {   
                // we create a copy because we don't want to have our saved profile changed by our login stuff
                UserProfile profile = SelectedProfile.Copy();

                // A missing database file ends the attempt before a session is created.
                if (!System.IO.File.Exists(profile.DatabasePath))
                {
                    await PopupHelper.DisplayAlert("", "Login.DatabaseFileNotExisting");
                    return;
                }

                AppSession session = new AppSession(profile, UserPassword);

                try
                {                        
                    // The caller's context is installed on the worker thread so that continuations
                    // inside Login post back to it rather than to the thread pool, while the call
                    // itself starts off the UI thread.
                    SynchronizationContext currentContext = SynchronizationContext.Current;

                    await Task.Run(async () =>
                    {
                        SynchronizationContext.SetSynchronizationContext(currentContext);
                        
                        // The password is read from the property again here; the session was
                        // already built with the same value.
                        await session.DataAccess.Login(UserPassword);
                    });
                }
                catch (WrongPasswordException)
                {
                    // Clearing the field forces the user to retype after a wrong password.
                    UserPassword = null;
            
                    await PopupHelper.DisplayAlert("Login.WrongPassword.Title", "Login.WrongPassword.Message");
                    return;
                }
                catch (MtoException mtoEx)
                {
                    // A database not subscribed to the core service fails the login without any
                    // message; every other error code of this type is shown.
                    if (mtoEx.ExceptionCode != VelrivikApiExceptionCode.DatabaseNotSubscribedToVelrivikCore)
                    {
                        ExceptionNotificationHelper.ShowMessage(mtoEx);
                    }
                    return;
                }
                catch (Exception exc)
                {
                    ExceptionNotificationHelper.ShowMessage(exc);
                    return;
                }
                
                // login was successful

                AppSettings.LastDatabaseProfile = SelectedProfile.ProfileId;

                // Once logged in, profile events from other pages must no longer change this view
                // model's selection.
                UnsubscribeAppEvents();
                
                // The fingerprint setup page is offered only when the profile has no fingerprint
                // login yet, the user has not opted out and the device reports biometrics as
                // available; otherwise, or if the service is missing, the password list opens.
                bool gotoFingerprintPage = false;

                if (!SelectedProfile.CanUseFingerprintAuth && !SelectedProfile.DoNotAskForFingerprintAgain)
                {
                    // ask for fingerprint unlock if the service says so
                    IFingerprint fpService = DependencyService.Get<IFingerprint>();
                    if (fpService != null)
                    {
                        FingerprintAvailability availability = await fpService.GetAvailabilityAsync();
                        if (availability == FingerprintAvailability.Available)
                        {
                            gotoFingerprintPage = true;
                        }
                    }
                }

                if (gotoFingerprintPage)
                {
                    NavigateTo(new FastConnectFingerprintPage(session));
                }
                else
                {
                    // The password list is wrapped in its own navigation page and made the root,
                    // so the login page leaves the stack.
                    NavigationPage velrivikPage = new NavigationPage(new PasswordsListsWrapperPage(session));
                    
                    NavigateTo(velrivikPage, navigationRootPage: true);
                }
            }
            finally
            {
                // Runs on success and failure alike, so no password stays in memory on this model
                // and the login command is re-enabled.
                UserPassword = "";
                IsLoggingIn = false;
            }
        }

        /// <summary>
        /// Check if fingerprint authentication is possible, and adjust button text.
        /// </summary>
        private async Task InitializeBiometricAuthButton()
        {
            // The button is hidden when the fingerprint service is missing or reports anything
            // other than Available.
            bool hideBiometricAuth = false;

            IFingerprint fpService = DependencyService.Get<IFingerprint>();
            if (fpService != null)
            {
                FingerprintAvailability availability = await fpService.GetAvailabilityAsync();
                if (availability != FingerprintAvailability.Available)
                {
                    // currently only show biometric auth button if we have the service and access rights work
                    hideBiometricAuth = true;
                }
            }
            else
            { 
                hideBiometricAuth = true;
            }
            
            // In the hidden case the description template receives an empty string in place of its
            // "or …" part, and the button text and face flag keep their previous values.
            if (SelectedProfile == null || !SelectedProfile.CanUseFingerprintAuth || hideBiometricAuth)
            {
                BiometricAuthPossible = false;
                BiometricDescriptionText = string.Format(TranslateExtension.Instant("Login.DescriptionPart3"), "");
                return;
            }

            // fpService is non-null here, because a null service sets hideBiometricAuth and
            // returns above.
            string authKey = fpService.GetAuthMethodResourceKey();

            // Face recognition is detected by comparing the service's resource key with the face
            // key, not by asking the platform directly.
            BiometricAuthIsFaceId = authKey.Equals("Settings.Fingerprint.Description.FaceId");

            string method = TranslateExtension.Instant(authKey);
            // If the key has no translation, a generic fingerprint label is used instead.
            if (string.IsNullOrWhiteSpace(method))
            {
                method = TranslateExtension.Instant("Login.UseFingerprint");
            }
            // The translated "or" plus the method name fills the placeholder of the description
            // template, and the method name alone fills the button text template.
            string orWithMethod = TranslateExtension.Instant("Login.DescriptionOr") + " " + method;
            BiometricDescriptionText = string.Format(TranslateExtension.Instant("Login.DescriptionPart3"), orWithMethod);
            BiometricAuthButtonText = string.Format(TranslateExtension.Instant("Login.BiometricAuthButtonText"), (method));
            
            BiometricAuthPossible = true;
        }

        /// <summary>
        /// Tries to login to current database using the fingerprint password.
        /// </summary>
        private async void UseBiometricAuthentication()
        {
            // Ignored while a login is already running, so a second scan cannot start a parallel
            // session.
            if (IsLoggingIn)
            {                
                return;
            }

            // Each precondition shows its own alert: no profile, no fingerprint password stored
            // for the profile, no service, or no biometrics available on the device.
            if (SelectedProfile == null)
            {
                await PopupHelper.DisplayAlert("", "Login.NoDatabaseProfile");
                return;
            }

            if (!SelectedProfile.CanUseFingerprintAuth)
            {
                await PopupHelper.DisplayAlert("Global.Error", "Login.NoFingerprintForProfile");
                return;
            }

            IFingerprint fpService = DependencyService.Get<IFingerprint>();
            if (fpService == null)
            {
                await PopupHelper.DisplayAlert("Global.Error", "Global.FingerprintServiceNotFound");
                return;
            }

            FingerprintAvailability availability = await fpService.GetAvailabilityAsync();
            if (availability != FingerprintAvailability.Available)
            {
                await PopupHelper.DisplayAlert("Global.Error", "Global.NoFingerprintsConfiguredOnSystem");
                return;
            }
            
            // The prompt text names the selected database; the second argument is passed as false.
            FingerprintAuthenticationResult scanResult = await fpService.Authenticate(
                string.Format(TranslateExtension.Instant("Login.FingerprintDatabase"), SelectedProfile.DatabaseName),
                false);
            if (scanResult.Status != FingerprintAuthenticationResultStatus.Succeeded)
            {
                // if the user presses a cancel button it is no error
                if (scanResult.Status != FingerprintAuthenticationResultStatus.Canceled)
                {
                    var errorMessage = scanResult.ErrorMessage;
                    if (string.IsNullOrWhiteSpace(errorMessage))
                    {
                        errorMessage = string.Format(TranslateExtension.Instant("Global.Fingerprint.OtherScanError"), $"{nameof(FingerprintAuthenticationResultStatus)}.{scanResult.Status}");
                    }
                    await PopupHelper.DisplayAlert("", errorMessage, TranslateExtension.Instant("Global.Ok"), null, false);
                }
                return;
            }

            // The stored encrypted password is decrypted with the database name; a null result
            // ends the attempt without any message.
            byte[] passwordBytes = fpService.DecryptPassword(SelectedProfile.DatabaseName,
                SelectedProfile.FingerprintEncryptedPassword);
            
            if (passwordBytes != null)
            {
                // Writing the backing field skips change notification, so the decrypted password
                // never appears in a bound entry; ExecuteLogin then reads it through UserPassword
                // and its finally block clears it.
                _userPassword = passwordBytes.GetText();
           
                ExecuteLogin();
            }
        }

        /// <summary>
        /// Handlers are registered by method group, so the matching unsubscribe below removes the
        /// same delegates.
        /// </summary>
        private void SubscribeAppEvents()
        {
            App.Aggregators.SubscribeAddEvent<UserProfile>(ProfileAdded);
            App.Aggregators.SubscribeEditEvent<UserProfile>(ProfileChanged);
            App.Aggregators.SubscribeDeleteEvent<UserProfile>(ProfileDeleted);
        }

        private void UnsubscribeAppEvents()
        {
            App.Aggregators.UnsubscribeAddEvent<UserProfile>(ProfileAdded);
            App.Aggregators.UnsubscribeEditEvent<UserProfile>(ProfileChanged);
            App.Aggregators.UnsubscribeDeleteEvent<UserProfile>(ProfileDeleted);
        }
        
        #endregion

        #region Commands

        /// <summary>
        /// Each command is created on first access and cached in its field, so bindings and the
        /// RaiseCanExecuteChanged calls all use the same instance.
        /// </summary>
        public DelegateCommand BackTappedCommand => _backTappedCommand ?? (_backTappedCommand = new DelegateCommand(OnBackArrowPressed));
        
        public DelegateCommand EditProfileCommand => _editProfileCommand ?? (_editProfileCommand = new DelegateCommand(EditProfile));

        public DelegateCommand CreateProfileCommand => _createProfileCommand ?? (_createProfileCommand = new DelegateCommand(CreateProfile));

        /// <summary>
        /// Login is allowed only with a selected profile and no login running; the IsLoggingIn
        /// setter refreshes this state.
        /// </summary>
        public DelegateCommand LoginCommand => _loginCommand ?? (_loginCommand = new DelegateCommand(ExecuteLogin, () => SelectedProfile != null && !IsLoggingIn));

        /// <summary>
        /// This command's CanExecute is re-raised by the BiometricAuthPossible setter when the value changes.
        /// </summary>
        public DelegateCommand BiometricAuthenticationCommand => _biometricAuthenticationCommand ?? (_biometricAuthenticationCommand = new DelegateCommand(UseBiometricAuthentication, () => BiometricAuthPossible));

        public DelegateCommand ShowLogFileCommand => _showLogFileCommand ?? (_showLogFileCommand = new DelegateCommand(ShowLogFile));

        #endregion


        #region EventHandler

        /// <summary>
        /// A newly added profile becomes the selection, which also refreshes the biometric button;
        /// a null argument is ignored.
        /// </summary>
        private void ProfileAdded(UserProfile addedProfile)
        {
            if (addedProfile == null)
            {
                return;
            }

            SelectedProfile = addedProfile;
        }

        /// <summary>
        /// The edited profile replaces the selection on the UI thread, since the edit event may be
        /// raised elsewhere and the setter updates bound properties.
        /// </summary>
        private async void ProfileChanged(UserProfile changedProfile)
        {
            if (changedProfile == null)
            {
                return;
            }

            await UiThread.ExecuteOnUi(() =>
            {
                SelectedProfile = changedProfile;
            });
        }

        private void ProfileDeleted(UserProfile deletedProfile)
        {
        }
        #endregion
    }
}
