/*
 * Code-behind for a compiled XAML view that loads its layout and binds it to a view model built
 * from the session and tab-adding command.
 */
using MobileApp.ViewModel;
using Xamarin.Forms.Xaml;

namespace MobileApp.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddPasswordListView
    {
        public AddPasswordListView(Session.AppSession session, Utils.DelegateCommand<OfflineAccessDataLayer.Database.JalrotorEntity.JalrotorOrganisationUnit> addTabCommand)
        {
            InitializeComponent();
            // Both constructor arguments are passed straight to the view model, which then serves
            // as the data source for this view's bindings.
            BindingContext = new AddPasswordListViewModel(session, addTabCommand);
        }
    }
}
