/*
 * Settings screen that wraps the given session in a SettingsPageViewModel as its binding context,
 * then tells that view model when the page appears or disappears.
 */
using MobileApp.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace MobileApp.Page
{
    using Session;
    using static App;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        public SettingsPage(AppSession session)
        {
            InitializeComponent();
            BindingContext = new SettingsPageViewModel(session);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The as-cast gives null if BindingContext has been replaced by another type, so the
            // call below is skipped instead of throwing.
            var viewModel = BindingContext as SettingsPageViewModel;
            viewModel?.PageAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Base handling runs first, then the view model is notified.
            var viewModel = BindingContext as SettingsPageViewModel;
            viewModel?.PageDisappearing();
        }
    }
}
