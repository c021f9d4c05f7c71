/*
 * Builds the page's compiled XAML view, then binds it to a LogfileViewPageViewModel created from
 * the session passed to the constructor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MobileApp.Session;
using MobileApp.ViewModel.Debug;
using MobileApp.Utils.Design;

namespace MobileApp.Page.Debug
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LogfileViewPage
    {
        public LogfileViewPage(AppSession session)
        {
            InitializeComponent();
            BindingContext = new LogfileViewPageViewModel(session);
        }
    }
}
