using MobileApp.NativeFeatures;
using MobileApp.Page.Dialogs;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Services;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MobileApp.Utils
{
    public static class PrivacyPolicyHelper
    {
        private const int CurrentPrivacyPolicyVersion = 1;

        /// <summary>
        /// Shows the jalrotor privacy policy.
        /// </summary>
        /// <param name="showAsInfo">If true, the tracking service won't be enabled and the user won't be asked to accept. Closing the popup just closes the popup.</param>
        /// <returns>True, if acceptance is not required or the user accepted the policy.</returns>
        public static async Task<bool> CheckPrivacyPolicy(bool showAsInfo = false)
        {
            // The checks are skipped in info mode, so the popup is always shown then.
            if (!showAsInfo)
            {
                var privacyService = DependencyService.Get<IPrivacyPolicy>();
                // With no platform service registered, the check fails closed and returns false.
                if (privacyService == null)
                    return false;

                if (!privacyService.RequirePrivacyPolicyAcceptance())
                    return true;

                // Acceptance is remembered by version; raising CurrentPrivacyPolicyVersion asks
                // all users again.
                if (AppSettings.AcceptedPrivacyPolicyVersion >= CurrentPrivacyPolicyVersion)
                    return true;
            }

            var popup = new PrivacyPolicyPopup(showAsInfo);

            var popupDlg = new AlertDialogBase<bool>(popup)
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
                    HasBackgroundAnimation = true,
                }
            };

            popup.ButtonEventHandler += (sender, acceptIt) =>
            {
                popupDlg.PageClosedTaskCompletionSource.SetResult(acceptIt);
            };

            // Open Popup
            await PopupNavigation.Instance.PushAsync(popupDlg);

            //Wait for user
            var accept = await popupDlg.PageClosedTask;

            //Close Popup
            await PopupNavigation.Instance.PopAsync();

            // Info mode never records acceptance and always returns false.
            if (!showAsInfo && accept)
            {
                AppSettings.AcceptedPrivacyPolicyVersion = CurrentPrivacyPolicyVersion;
                return true;
            }

            return false;
        }
    }
}
