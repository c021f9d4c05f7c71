/*
 * Page that loads its compiled XAML layout and binds it to a view model built from the session and
 * organisation unit.
 */
using MobileApp.Resources;
using MobileApp.Session;
using MobileApp.ViewModel;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileApp.Page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FormSelectionPage : ContentPage
    {
        public FormSelectionPage(AppSession session, JalrotorOrganisationUnit organisationUnit)
        {
            InitializeComponent();

            // Both constructor arguments go straight to the view model, which serves as the page's
            // binding source.
            BindingContext = new FormSelectionPageViewModel(session, organisationUnit);
        }
    }
}
