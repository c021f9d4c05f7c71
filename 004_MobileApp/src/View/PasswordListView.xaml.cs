using MobileApp.Session;
using MobileApp.ViewModel;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileApp.View
{
    /// <summary>
    /// One tab of the password lists: the search tab (no unit), the personal tab (the user) or a unit's tab.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PasswordListView : ContentView
    {
        public PasswordListView(AppSession session, JalrotorOrganisationUnit organisationUnit)
        {
            InitializeComponent();
            BindingContext = new PasswordListPageViewModel(session, organisationUnit);
        }
    }
}
