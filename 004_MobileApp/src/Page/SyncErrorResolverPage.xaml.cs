/*
 * Builds the page's XAML-defined view, then binds it to a view model created from the given
 * session.
 */
using MobileApp.Session;
using MobileApp.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileApp.Page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SyncErrorResolverPage : ContentPage
    {
        public SyncErrorResolverPage(AppSession session)
        {
            InitializeComponent();

            // The page's XAML bindings resolve against this view model.
            BindingContext = new SyncErrorResolverPageViewModel(session);
        }
    }
}
