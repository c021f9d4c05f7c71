/*
 * Builds the welcome page from its compiled XAML and binds it to a new view model.
 */
using MobileApp.ViewModel.AppStart;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MobileApp.Utils.Design;

namespace MobileApp.Page.AppStart
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WelcomePage
    {
        public WelcomePage()
        {
            InitializeComponent();
            // Each page instance gets its own view model, which the XAML bindings resolve against.
            BindingContext = new WelcomePageViewModel();
        }
    }
}
