/*
 * Binds a new ProfileSelectionPageViewModel and, each time the page appears, pushes a LoginPage
 * when fewer than two database profiles exist.
 */
using MobileApp.Page.Base;
using MobileApp.Utils;
using MobileApp.ViewModel;
using Xamarin.Forms.Xaml;

namespace MobileApp.Page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileSelectionPage : VelrivikContentPage
    {
        public ProfileSelectionPage()
        {
            InitializeComponent();
            BindingContext = new ProfileSelectionPageViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Counts of 0 and 1 both push; the check reruns on every reappearance.
            if (AppSettings.DatabaseProfiles.Count < 2)
            {
                // The push task is not awaited, so OnAppearing returns before navigation finishes.
                Navigation.PushAsync(new LoginPage(backNavigationAllowed: false));
            }
        }
    }
}
