/*
 * Shows a password detail screen whose state and logic live in a PasswordDetailPageViewModel set
 * as binding context; the page only builds that view model and hands the hardware back button to
 * it.
 */
using MobileApp.Page.Base;
using MobileApp.Utils.BindingObjects;
using MobileApp.ViewModel;
using OfflineAccessDataLayer.Database.JalrotorEntity;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileApp.Page.Password
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PasswordDetailPage : VelrivikContentPage
    {
        public PasswordDetailPage(ContainerListBinding container, MobileApp.Session.AppSession session)
        {
            InitializeComponent();

            this.BindingContext = new PasswordDetailPageViewModel(container, session);
        }

        /// <summary>
        /// Used when the view model needs an organisation unit for a new password alongside the
        /// container and session.
        /// </summary>
        public PasswordDetailPage(ContainerListBinding container, JalrotorOrganisationUnit newPasswordOrganisationUnit, MobileApp.Session.AppSession session)
        {
            InitializeComponent();

            this.BindingContext = new PasswordDetailPageViewModel(container, newPasswordOrganisationUnit, session);
        }

        protected override bool OnBackButtonPressed()
        {
            // The cast gives null if the binding context holds another type, and then the view
            // model call is skipped.
            PasswordDetailPageViewModel viewModel = BindingContext as PasswordDetailPageViewModel;
            if (viewModel != null)
            {
                viewModel.HardwareBackPressed();
            }

            // Returning true marks the back press as handled, so the platform does not pop the
            // page itself.
            return true;
        }
    }
}
