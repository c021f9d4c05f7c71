/*
 * Runs a login inside a popup view. Login builds a SharedLoginViewModel for the given session and
 * registers ShowPopup as its callback for when UI is needed, then awaits the view model's Login.
 * ShowPopup wraps this view in an AlertDialogBase with a scale animation and pushes it onto the
 * popup stack. Confirm, cancel, ForceClose and DiscardChangesCommand all end in the confirm or
 * cancel events.
 */
using System;
using System.Threading.Tasks;

using MobileApp.Interfaces;
using MobileApp.Session;
using MobileApp.Utils;
using MobileApp.ViewModel;

using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileApp.Page.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPopup : ContentView, IPopupContent
    {
        private SharedLoginViewModel _sharedLoginViewModel;
        public SharedLoginViewModel SharedLoginViewModel { 
            get { return this._sharedLoginViewModel; }
            set
            {
                this._sharedLoginViewModel = value;
                // Raises the change notification so bindings re-read the property when Login
                // replaces the view model.
                this.OnPropertyChanged(nameof(SharedLoginViewModel));
            }
        }

		public LoginPopup()
		{
            // Set before InitializeComponent so the XAML bindings resolve against this view's own
            // properties.
            BindingContext = this;
            InitializeComponent();
        }

        public event EventHandler ConfirmButtonEventHandler;
        public event EventHandler CancelButtonEventHandler;

        /// <summary>
        /// Reads through the view model, so it throws if used before Login has assigned one.
        /// </summary>
        public bool UiDisplayed => this.SharedLoginViewModel.UiDisplayed;

        public async Task Login(AppSession session)
        {
            this.SharedLoginViewModel = new SharedLoginViewModel(session);
            // The callback is assigned before Login runs, so the view model can request the popup
            // during login.
            this.SharedLoginViewModel.UiRequiredCallback = ShowPopup;
            await this.SharedLoginViewModel.Login();
        }

        private async Task ShowPopup()
        {
            var mfaDialog = new AlertDialogBase<System.Collections.Generic.IReadOnlyCollection<VelrivikApi.Data.VelrivikMultiFactorAuthenticationField>>(this)
            {
                Animation = new ScaleAnimation
                {
                    PositionIn = MoveAnimationOptions.Center,
                    DurationIn = 200,
                    ScaleIn = 1.4,
                    EasingIn = Easing.SinOut,
                    PositionOut = MoveAnimationOptions.Center,
                    DurationOut = 100,
                    ScaleOut = .6,
                    EasingOut = Easing.SinIn,
                    HasBackgroundAnimation = true
                }
            };

            await PopupNavigation.Instance.PushAsync(mfaDialog);
        }

        public void ForceClose()
        {
            // Goes through the cancel path, so subscribers see a forced close as an ordinary
            // cancel.
            CancelButton_Clicked(this, EventArgs.Empty);
        }

        void ConfirmButton_Clicked(object sender, EventArgs e)
        {
            ConfirmButtonEventHandler?.Invoke(this, e);
        }

        void CancelButton_Clicked(object sender, EventArgs e)
        {
            CancelButtonEventHandler?.Invoke(this, e);
        }

        private DelegateCommand _discardChangesCommand;

        /// <summary>
        /// Built on first access and cached. The null arguments are ignored, because the handler
        /// passes this and null to the cancel event.
        /// </summary>
        public DelegateCommand DiscardChangesCommand => _discardChangesCommand ??
                                                        (_discardChangesCommand = new DelegateCommand(() => { CancelButton_Clicked(null, null); }));
    }
}
