using MobileApp.ViewModel;
using MobileApp.ViewModel.AppStart;
using MobileApp.ViewModel.Debug;

namespace MobileApp.Utils.Design
{
    /// <summary>
    /// Design-time binding contexts named by the XAML pages. At run time each getter returns null:
    /// every page's code-behind sets its real view model.
    /// </summary>
    public static class ViewModelLocator
    {
        /// <summary>
        /// Each getter only gives the XAML a type to bind against. A new page's view model follows
        /// the same pattern and stays null at run time, because the code-behind sets the real
        /// context.
        /// </summary>
        public static WelcomePageViewModel WelcomePageViewModel => null;
        public static FastConnectPageViewModel FastConnectPageViewModel => null;
        public static FastConnectFingerprintPageViewModel FastConnectFingerprintPageViewModel => null;
        public static DatabaseSelectionPageViewModel DatabaseSelectionPageViewModel => null;
        public static UserAndProfilePageViewModel UserAndProfilePageViewModel => null;
        public static LoginPageViewModel LoginPageViewModel => null;
        public static ProfileSelectionPageViewModel ProfileSelectionPageViewModel => null;
        public static DatabaseProfileViewModel DatabaseProfileViewModel => null;
        public static PasswordsListsWrapperPageViewModel PasswordsListsWrapperPageViewModel => null;
        public static FormSelectionPageViewModel FormSelectionPageViewModel => null;
        public static AddPasswordListViewModel AddPasswordListViewModel => null;
        public static SharedLoginViewModel SharedLoginViewModel => null;
        public static DatabaseViewPageViewModel DatabaseViewPageViewModel => null;
        public static LogfileViewPageViewModel LogfileViewPageViewModel => null;
        public static SyncErrorResolverPageViewModel SyncErrorResolverPageViewModel => null;
    }
}
