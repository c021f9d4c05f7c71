using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace MobileApp.Page.Dialogs
{
    public class AlertDialogBase<T> : PopupPage
    {
        public AlertDialogBase(Xamarin.Forms.View content)
        {
            Content = content;
            PageClosedTaskCompletionSource = new TaskCompletionSource<T>();
            base.BackgroundColor = new Color(0, 0, 0, 0.6);
        }

        /// <summary>
        /// Null when the public setter has cleared the completion source, so callers must check
        /// before awaiting.
        /// </summary>
        public Task<T> PageClosedTask => PageClosedTaskCompletionSource?.Task;

        public TaskCompletionSource<T> PageClosedTaskCompletionSource { get; set; }

        protected override Task OnAppearingAnimationBeginAsync()
        {
            // FadeTo starts from the content's current opacity, so the fade only shows if the
            // given view starts below 1.
            return Content.FadeTo(1);
        }

        protected override Task OnAppearingAnimationEndAsync()
        {
            return Content.FadeTo(1);
        }

        protected override bool OnBackButtonPressed()
        {
            // Return true if you don't want to close this popup page when a back button is pressed
            return true;
        }

        // Invoked when background is clicked
        protected override bool OnBackgroundClicked()
        {
            // Return false if you don't want to close this popup page when a background of the popup page is clicked
            return false;
        }
    }
}
