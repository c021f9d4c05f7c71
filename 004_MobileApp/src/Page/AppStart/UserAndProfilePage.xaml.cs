/*
 * Builds the page from its XAML, binds it to a view model made from the profile data and
 * back-navigation flag, and moves focus onward when user name entry completes.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using AlleRo.Data;

using MobileApp.ViewModel.AppStart;
using MobileApp.Utils.Design;

namespace MobileApp.Page.AppStart
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class UserAndProfilePage : ContentPage
	{
		public UserAndProfilePage (MobileProfileData mobileProfileData, bool backNavigationAllowed = false)
		{
			// This runs before the binding is set so the named controls exist.
			InitializeComponent ();

            BindingContext = new UserAndProfilePageViewModel(mobileProfileData, backNavigationAllowed);
		}

		void UserNameInputControl_OnCompleted(object sender, EventArgs e)
		{
			ProfileNameInput?.Focus ();
		}
	}
}
