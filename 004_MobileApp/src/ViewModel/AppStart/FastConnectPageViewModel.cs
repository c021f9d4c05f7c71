using System;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using AlleRo.Data;
using MobileApp.NativeFeatures;
using MobileApp.Page.AppStart;
using MobileApp.Page.Dialogs;
using MobileApp.Threading;
using MobileApp.Utils;
using MobileApp.Utils.Exception;
using MobileApp.ViewModel.Base;
using MobileClientLayer.Enums;
using MobileClientLayer.Session;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace MobileApp.ViewModel.AppStart
{
    /// <summary>
    /// Setup step 1: asks the server at the entered address for its databases and lists them on the next page.
    /// The QR-code panel has no command (there is no scanner in the app).
    /// </summary>
    public class FastConnectPageViewModel : PageViewModelBase
    {
        #region Private Fields

        private string _url;
        private bool _isLoadingDatabases;
        private bool _backNavigationAllowed;

        private DelegateCommand _requestDbsCommand;
        private DelegateCommand _backTappedCommand;

        #endregion

        public FastConnectPageViewModel(bool backNavigationAllowed) : base(null)
        {
            BackNavigationAllowed = backNavigationAllowed;
        }

        #region Public Properties

        public string Url
        {
            get => _url;
            set => SetProperty(ref _url, value, nameof(Url));
        }

        public bool IsLoadingDatabases
        {
            get => _isLoadingDatabases;
            private set => SetProperty(ref _isLoadingDatabases, value, nameof(IsLoadingDatabases));
        }

        public bool BackNavigationAllowed
        {
            get => _backNavigationAllowed;
            set => SetProperty(ref _backNavigationAllowed, value, nameof(BackNavigationAllowed));
        }

        #endregion

        #region Methods

        private async void RequestDatabases()
        {
            // The entry's Completed event and the button both start this; one request at a time.
            if (IsLoadingDatabases)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(Url))
            {
                await PopupHelper.DisplayAlert("", "Profile.NoServerAddress", "Global.Ok", null, true);
                return;
            }

            IsLoadingDatabases = true;
            try
            {
                var databases = await DataAccess.GetDatabaseInfoFromServer(Url.Trim(), CreateHttpHandler);
                if (databases.Count == 0)
                {
                    await PopupHelper.DisplayAlert("FastConnect.NoDatabaseFound", "FastConnect.NoDatabaseFoundDescription", "Global.Ok", null, true);
                    return;
                }

                NavigateTo(new DatabaseSelectionPage(databases.Select(db => new MobileProfileData { DatabaseName = db.Item1, ServerAddress = db.Item2 }).ToList(), true));
            }
            catch (Exception ex)
            {
                // No server answering at the address, or no valid answer: the user may correct the address.
                ExceptionNotificationHelper.ShowMessage(ex);
            }
            finally
            {
                IsLoadingDatabases = false;
            }
        }

        private static HttpMessageHandler CreateHttpHandler()
        {
            return DependencyService.Get<IHttpMessageHandlerFactory>().CreateHttpMessageHandler(AcceptInvalidCertificate);
        }

        /// <summary>
        /// Asks the user about a certificate that fails validation, with the popup AppSession shows. No profile
        /// exists yet to keep an "always" answer, so any allow holds for this request only.
        /// </summary>
        private static bool AcceptInvalidCertificate(X509Certificate2 certificate)
        {
            // Called on the handler's thread, which waits for the answer.
            return UiThread.ExecuteAsyncOnUi(async () =>
            {
                var warningPopup = new CertificateWarningPopup();
                var warningDlg = new AlertDialogBase<InvalidCertificateAction>(warningPopup) { Animation = PopupHelper.DefaultAnimation };
                warningPopup.ButtonEventHandler += (sender, args) =>
                {
                    if (warningPopup.Result.HasValue)
                        warningDlg.PageClosedTaskCompletionSource.TrySetResult(warningPopup.Result.Value);
                };

                await PopupNavigation.Instance.PushAsync(warningDlg);
                var action = await warningDlg.PageClosedTask;
                await PopupNavigation.Instance.PopAsync();
                return action != InvalidCertificateAction.Deny;
            }).GetAwaiter().GetResult();
        }

        private void OnBackArrowPressed()
        {
            if (BackNavigationAllowed)
            {
                NavigateBack();
            }
        }

        #endregion

        #region Commands

        public DelegateCommand RequestDbsCommand => _requestDbsCommand ?? (_requestDbsCommand = new DelegateCommand(RequestDatabases));

        public DelegateCommand BackTappedCommand => _backTappedCommand ?? (_backTappedCommand = new DelegateCommand(OnBackArrowPressed));

        #endregion
    }
}
