/*
 * Shows the password lists under a view model built from the session, and takes over the back
 * button: it pops the navigation stack when it can, or else runs the view model's logout command.
 */
using System;
using MobileApp.Page.Base;
using MobileApp.Session;
using MobileApp.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileApp.Page.Password
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PasswordsListsWrapperPage : VelrivikContentPage
    {
        public PasswordsListsWrapperPage(AppSession session)
        {
            this.InitializeComponent();
            this.BindingContext = new PasswordsListsWrapperPageViewModel(session);
        }

        protected override Boolean OnBackButtonPressed()
        {
            // Without a current application, false hands the press back to the platform's default
            // handling.
            if (Application.Current == null)
            {
                return false;
            }

            if (Application.Current.MainPage is NavigationPage navigationPage && navigationPage.Navigation.NavigationStack.Count > 1)
            {
                // The pop is not awaited.
                _ = navigationPage.Navigation.PopAsync();
                return true;
            }

            if (this.BindingContext is PasswordsListsWrapperPageViewModel vm && vm.LogoutCommand.CanExecute(null))
            {
                vm.LogoutCommand.Execute(null);
            }

            // True is returned even when logout cannot execute, so the press is consumed either
            // way.
            return true;
        }
    }
}
