/*
 * Builds a Xamarin.Forms page for a list of mobile profiles and passes that list, with a
 * back-navigation flag, to its view model.
 */
using System.Collections.Generic;
using MobileApp.Utils.Design;
using MobileApp.ViewModel.AppStart;
using AlleRo.Data;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileApp.Page.AppStart
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DatabaseSelectionPage : ContentPage
    {
        /// <summary>
        /// Callers that pass only the list get back navigation turned off.
        /// </summary>
        public DatabaseSelectionPage(List<MobileProfileData> list, bool backNavigationAllowed = false)
        {
            InitializeComponent();
            // Set after InitializeComponent so the elements created from the XAML inherit this
            // view model as their binding context.
            BindingContext = new DatabaseSelectionPageViewModel(list, backNavigationAllowed);
        }
    }
}
