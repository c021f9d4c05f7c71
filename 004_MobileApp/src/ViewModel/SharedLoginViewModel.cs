using System;
using System.Linq;
using System.Threading.Tasks;
using AppUtils.Exceptions;
using MobileApp.NativeFeatures;
using MobileApp.Session;
using MobileApp.Threading;
using MobileApp.Utils;
using MobileApp.Utils.BindingObjects.Login;
using MobileApp.Utils.Exception;
using MobileApp.Utils.Extensions;
using MobileApp.ViewModel.Base;
using Plugin.Fingerprint.Abstractions;
using VelrivikApi;
using VelrivikApi.Data.Authentication.Enums;
using VelrivikApi.Internals.AuthFlow;
using VelrivikApi.Internals.AuthFlow.Data;
using Xamarin.Forms;

namespace MobileApp.ViewModel
{
    /// <summary>
    /// Runs the server's login flow for a session, requirement by requirement. The last valid password is
    /// tried without asking; the UI (UiRequiredCallback) is shown only when the user has to fill, choose or
    /// set up something. Cancelling ends the login with an MtoException (Canceled).
    /// </summary>
    public class SharedLoginViewModel : PageViewModelBase
    {
        #region Private Fields

        private IAuthenticationFlow _authenticationFlow;
        private TaskCompletionSource<FillableAuthentication> _userAnswer;
        private string _foundUser;
        private string _selectionType;
        private bool _selectionIsShown;
        private AuthenticationRequirements _currentlyShownSelection;
        private FillableAuthentication _currentAuthentication;
        private bool _isLoggingIn;
        private bool _canProceedLogin;
        private string _lockedText;

        private DelegateCommand _authenticateCommand;
        private DelegateCommand _cancelCommand;
        private DelegateCommand<FillableAuthentication> _selectRequirementCommand;
        private DelegateCommand<string> _copyToClipboardCommand;

        #endregion

        public SharedLoginViewModel(AppSession session) : base(session)
        {
        }

        #region Public Properties

        /// <summary>
        /// Set once UiRequiredCallback has been called; the caller then closes the UI again.
        /// </summary>
        public bool UiDisplayed { get; private set; }

        public Func<Task> UiRequiredCallback { get; set; }

        public string FoundUser
        {
            get => _foundUser;
            private set => SetProperty(ref _foundUser, value, nameof(FoundUser));
        }

        /// <summary>
        /// Resource name (under "Login.") of the question above the shown selection.
        /// </summary>
        public string SelectionType
        {
            get => _selectionType;
            private set => SetProperty(ref _selectionType, value, nameof(SelectionType));
        }

        public bool SelectionIsShown
        {
            get => _selectionIsShown;
            private set => SetProperty(ref _selectionIsShown, value, nameof(SelectionIsShown));
        }

        public AuthenticationRequirements CurrentlyShownSelection
        {
            get => _currentlyShownSelection;
            private set => SetProperty(ref _currentlyShownSelection, value, nameof(CurrentlyShownSelection));
        }

        public FillableAuthentication CurrentAuthentication
        {
            get => _currentAuthentication;
            private set
            {
                if (SetProperty(ref _currentAuthentication, value, nameof(CurrentAuthentication)))
                    OnPropertyChanged(nameof(IsSupportedAuthType));
            }
        }

        /// <summary>
        /// The app can show a requirement that has fields to fill, or one of the steps it has a template for.
        /// Others (external providers, security keys) can only be cancelled.
        /// </summary>
        public bool IsSupportedAuthType => CurrentAuthentication == null
                                           || CurrentAuthentication.Fields.Count > 0
                                           || CurrentAuthentication is FillableGoogleAuthConfiguration
                                           || CurrentAuthentication is BindableChangePasswordAuthentication
                                           || CurrentAuthentication is SetupNewOfflineDbPasswordAuthentication
                                           || CurrentAuthentication is SetupBiometricAuthentication;

        /// <summary>
        /// The login flow has no requirement that is completed outside the app, so no external login is shown.
        /// </summary>
        public bool IsExternalLogin => false;

        public string ExternalLoginText => null;

        public bool IsLoggingIn
        {
            get => _isLoggingIn;
            private set => SetProperty(ref _isLoggingIn, value, nameof(IsLoggingIn));
        }

        public bool CanProceedLogin
        {
            get => _canProceedLogin;
            private set => SetProperty(ref _canProceedLogin, value, nameof(CanProceedLogin));
        }

        public string LockedText
        {
            get => _lockedText;
            private set => SetProperty(ref _lockedText, value, nameof(LockedText));
        }

        #endregion

        #region Methods

        public async Task Login()
        {
            _authenticationFlow = Session.DataAccess.StartNewAuthentication();
            await _authenticationFlow.StartLogin();
            FoundUser = _authenticationFlow.GetNameOfUser();

            string knownPassword = Session.UsedPassword;
            string enteredPassword = null;
            AuthenticationRequirements requirements;
            while ((requirements = _authenticationFlow.GetNextRequirement()) != null)
            {
                FillableAuthentication requirement = requirements.PossibleRequirements.Count == 1
                    ? requirements.PossibleRequirements[0]
                    : await SelectRequirement("SelectAuthType", requirements);

                AuthenticationField passwordField = requirement.Fields.FirstOrDefault(f => f.FieldType == AuthenticationFieldType.Password);
                if (passwordField != null && knownPassword != null)
                {
                    // tried once; when the server declines it the user is asked
                    passwordField.Value = knownPassword;
                    knownPassword = null;
                }
                else
                {
                    await RequestUserInput(requirement);
                }

                bool uiDisplayed = UiDisplayed;
                try
                {
                    IsLoggingIn = true;
                    LockedText = null;
                    await _authenticationFlow.Authenticate(requirement);
                    if (passwordField != null)
                        enteredPassword = passwordField.Value;
                }
                catch (Exception ex) when (uiDisplayed || ex is VelrivikServiceException)
                {
                    // The server declined (or could not be reached while the user is asked): the same step is
                    // asked again.
                    if (ex.HasLoginLock(out LoginLockInfo lockInfo))
                        LockedText = string.Format("Input.LockedUntilTime".Instant(), lockInfo.LockedUntilUtc.ToLocalTime());
                    else if (uiDisplayed)
                        ExceptionNotificationHelper.ShowMessage(ex);
                }
                finally
                {
                    IsLoggingIn = false;
                }
            }

            FoundUser = _authenticationFlow.GetNameOfUser();

            // Without any password in the login (and none known) the offline database needs one of its own.
            if (enteredPassword == null && Session.UsedPassword == null)
                enteredPassword = await SetupOfflineDbPassword();

            if (enteredPassword != null)
                Session.UsedPassword = enteredPassword;
        }

        /// <summary>
        /// A new offline database password, or a generated one kept for biometric unlock where the device has it.
        /// </summary>
        private async Task<string> SetupOfflineDbPassword()
        {
            var requirements = new AuthenticationRequirements();
            requirements.PossibleRequirements.Add(new SetupNewOfflineDbPasswordAuthentication(canProceed => CanProceedLogin = canProceed));

            IFingerprint fingerprintService = DependencyService.Get<IFingerprint>();
            if (fingerprintService != null && await fingerprintService.GetAvailabilityAsync() == FingerprintAvailability.Available)
            {
                requirements.PossibleRequirements.Add(new SetupBiometricAuthentication(Session.DataAccess.UserProfile.DatabaseName)
                {
                    Name = fingerprintService.GetAuthMethodResourceKey().Instant()
                });
            }

            FillableAuthentication setup = requirements.PossibleRequirements.Count == 1
                ? requirements.PossibleRequirements[0]
                : await SelectRequirement("SelectAuthType", requirements);
            await RequestUserInput(setup);

            if (setup is SetupBiometricAuthentication biometric)
            {
                Session.DataAccess.UserProfile.FingerprintEncryptedPassword = biometric.EncryptedPassword;
                Session.DbProfileChanged();
                return biometric.NewPassword;
            }
            return ((SetupNewOfflineDbPasswordAuthentication)setup).NewPassword;
        }

        private async Task<FillableAuthentication> SelectRequirement(string selectionType, AuthenticationRequirements requirements)
        {
            SelectionType = selectionType;
            CurrentlyShownSelection = requirements;
            SelectionIsShown = true;
            try
            {
                return await WaitForUser();
            }
            finally
            {
                SelectionIsShown = false;
            }
        }

        private async Task RequestUserInput(FillableAuthentication requirement)
        {
            // A new offline password starts empty and reports its own state; fields are sent as they are.
            CanProceedLogin = !(requirement is SetupNewOfflineDbPasswordAuthentication);

            if (requirement is SetupNewOfflineDbPasswordAuthentication newOfflinePassword)
            {
                newOfflinePassword.PropertyChanged += (sender, args) =>
                {
                    if (args.PropertyName != nameof(SetupNewOfflineDbPasswordAuthentication.NewPassword))
                        return;
                    // The check ran before the quality of the new password was known; the repetition runs it again.
                    newOfflinePassword.Quality = VelrivikApi.Managers.PasswordManager.GetPasswordStrengthStatic(newOfflinePassword.NewPassword);
                    newOfflinePassword.NewPasswordRepetition = newOfflinePassword.NewPasswordRepetition;
                };
            }

            // A password change is filled in through its bindable wrapper; the flow gets the original.
            CurrentAuthentication = requirement is FillableChangePasswordAuthentication changePassword
                ? new BindableChangePasswordAuthentication(changePassword, canProceed => CanProceedLogin = canProceed) { AuthType = changePassword.AuthType, Name = changePassword.Name }
                : requirement;

            await WaitForUser();
        }

        /// <summary>
        /// Shows the UI the first time it is needed, then waits for the user's answer (null = cancelled).
        /// </summary>
        private async Task<FillableAuthentication> WaitForUser()
        {
            _userAnswer = new TaskCompletionSource<FillableAuthentication>();
            if (!UiDisplayed)
            {
                UiDisplayed = true;
                await UiThread.ExecuteAsyncOnUi(UiRequiredCallback);
            }

            var answer = await _userAnswer.Task;
            if (answer == null)
                throw new MtoException("Login cancelled by user", VelrivikApiExceptionCode.Canceled);
            return answer;
        }

        private async void Authenticate()
        {
            if (!CanProceedLogin || IsLoggingIn || _userAnswer == null)
                return;

            // Biometric setup needs the scan before the step is done.
            if (CurrentAuthentication is SetupBiometricAuthentication biometric && !await biometric.SetupBiometricAuth())
                return;

            _userAnswer.TrySetResult(CurrentAuthentication);
        }

        private async void CopyToClipboard(string value)
        {
            await Xamarin.Essentials.Clipboard.SetTextAsync(value);
            DependencyService.Get<IMessageAlert>()?.ShortAlert("Login.AuthenticatorApp.Copied".Instant());
        }

        #endregion

        #region Commands

        public DelegateCommand AuthenticateCommand => _authenticateCommand ?? (_authenticateCommand = new DelegateCommand(Authenticate));

        public DelegateCommand CancelCommand => _cancelCommand ?? (_cancelCommand = new DelegateCommand(() => _userAnswer?.TrySetResult(null)));

        public DelegateCommand<FillableAuthentication> SelectRequirementCommand => _selectRequirementCommand ?? (_selectRequirementCommand =
            new DelegateCommand<FillableAuthentication>(requirement => _userAnswer?.TrySetResult(requirement)));

        /// <summary>
        /// Copies a shown value (the authenticator secret of a QR-code field).
        /// </summary>
        public DelegateCommand<string> CopyToClipboardCommand => _copyToClipboardCommand ?? (_copyToClipboardCommand = new DelegateCommand<string>(CopyToClipboard));

        #endregion
    }
}
