/*
 * Shows a debug page whose XAML bindings read from a view model built from the session passed to
 * the constructor.
 */
using MobileApp.Session;
using MobileApp.ViewModel.Debug;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileApp.Page.Debug
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DatabaseViewPage : ContentPage
    {
        public DatabaseViewPage (AppSession session)
        {
            InitializeComponent();
            // Each page instance builds its own view model from the given session.
            BindingContext = new DatabaseViewPageViewModel(session);
        }
    }
}
