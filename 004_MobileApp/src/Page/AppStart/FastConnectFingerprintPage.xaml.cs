/*
 * Builds the compiled XAML page and binds it to a new view model made from the given session.
 */
using MobileApp.Session;
using MobileApp.ViewModel.AppStart;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileApp.Page.AppStart
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FastConnectFingerprintPage : ContentPage
    {
        public FastConnectFingerprintPage(AppSession session)
        {
            InitializeComponent();
            // Set after InitializeComponent, so the page's XAML bindings resolve against this view
            // model.
            BindingContext = new FastConnectFingerprintPageViewModel(session);
        }
    }
}
