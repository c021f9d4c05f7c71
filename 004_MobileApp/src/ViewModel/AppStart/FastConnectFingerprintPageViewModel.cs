using AppUtils.Extensions;
using MobileApp.NativeFeatures;
using MobileApp.Page.Password;
using MobileApp.Session;
using MobileApp.Utils;
using MobileApp.Utils.Extensions;
using MobileApp.ViewModel.Base;
using Plugin.Fingerprint.Abstractions;
using Xamarin.Forms;

namespace MobileApp.ViewModel.AppStart
{
    /// <summary>
    /// After a successful login: offers to unlock this profile with the device's biometrics from now on.
    /// </summary>
    public class FastConnectFingerprintPageViewModel : PageViewModelBase
    {
        #region Private Fields

        private readonly IFingerprint _fingerprintService;

        private DelegateCommand _setupBiometricAuthCommand;
        private DelegateCommand _doNotSetupBiometricAuthCommand;
        private DelegateCommand _continueToDataWrapperCommand;

        #endregion

        /// <summary>
        /// The page is opened only where the fingerprint service reports Available.
        /// </summary>
        public FastConnectFingerprintPageViewModel(AppSession session) : base(session)
        {
            _fingerprintService = DependencyService.Get<IFingerprint>();
            string authKey = _fingerprintService?.GetAuthMethodResourceKey() ?? "Settings.Fingerprint.Description.Fingerprint";

            FaceIdIconVisible = authKey == "Settings.Fingerprint.Description.FaceId";
            // The question names the method the device offers (Face ID, Touch ID or fingerprint).
            QuestionSecondLine = string.Format("FastConnectFingerprint.QuestionPart2".Instant(), authKey.Instant());
        }

        #region Public Properties

        public bool FaceIdIconVisible { get; }

        public string QuestionSecondLine { get; }

        #endregion

        #region Methods

        private async void SetupBiometricAuth()
        {
            FingerprintAuthenticationResult scanResult = await _fingerprintService.Authenticate("Settings.Fingerprint.AddScan".Instant());
            if (scanResult.Status != FingerprintAuthenticationResultStatus.Succeeded)
            {
                // A cancelled scan leaves the question open; other failures are shown.
                if (scanResult.Status != FingerprintAuthenticationResultStatus.Canceled)
                {
                    var errorMessage = string.IsNullOrWhiteSpace(scanResult.ErrorMessage)
                        ? string.Format("Global.Fingerprint.OtherScanError".Instant(), $"{nameof(FingerprintAuthenticationResultStatus)}.{scanResult.Status}")
                        : scanResult.ErrorMessage;
                    await PopupHelper.DisplayAlert("", errorMessage, "Global.Ok".Instant());
                }
                return;
            }

            // The password the session was opened with is kept encrypted by the device; the login page
            // decrypts it after a scan.
            var profile = Session.DataAccess.UserProfile;
            profile.FingerprintEncryptedPassword = _fingerprintService.EncryptPassword(profile.DatabaseName, Session.UsedPassword.GetBytes());
            Session.DbProfileChanged();

            await PopupHelper.DisplayAlert("", "Settings.Fingerprint.AddedSuccessfully", "Global.Ok", null, true);
            ContinueToDataWrapper();
        }

        private void DoNotSetupBiometricAuth()
        {
            Session.DataAccess.UserProfile.DoNotAskForFingerprintAgain = true;
            Session.DbProfileChanged();
            ContinueToDataWrapper();
        }

        private void ContinueToDataWrapper()
        {
            NavigateTo(new NavigationPage(new PasswordsListsWrapperPage(Session)), navigationRootPage: true);
        }

        #endregion

        #region Commands

        public DelegateCommand SetupBiometricAuthCommand => _setupBiometricAuthCommand ?? (_setupBiometricAuthCommand = new DelegateCommand(SetupBiometricAuth));

        public DelegateCommand DoNotSetupBiometricAuthCommand => _doNotSetupBiometricAuthCommand ?? (_doNotSetupBiometricAuthCommand = new DelegateCommand(DoNotSetupBiometricAuth));

        public DelegateCommand ContinueToDataWrapperCommand => _continueToDataWrapperCommand ?? (_continueToDataWrapperCommand = new DelegateCommand(ContinueToDataWrapper));

        #endregion
    }
}
