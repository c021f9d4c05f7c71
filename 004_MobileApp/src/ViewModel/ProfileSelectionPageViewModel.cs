/*
 * Backs the start page that lists the stored database profiles, reloading them from AppSettings
 * each time the page appears. Tapping a profile stores its ProfileId as LastDatabaseProfile and
 * then opens the login page, while the create command opens the fast-connect page instead. No
 * session exists yet at this point, so the base receives null.
 */
using MobileApp.Utils;
using MobileApp.ViewModel.Base;
using MobileClientLayer.Data;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace MobileApp.ViewModel
{
    public class ProfileSelectionPageViewModel : PageViewModelBase
    {
        #region fields
        private ObservableCollection<UserProfile> _userProfileList;
        #endregion

        public ProfileSelectionPageViewModel()
            : base(null) //Since this is the start page a session doesnt exist here
        {
        }

        public override void OnAppearing()
        {
            LoadUserProfiles();
        }

        #region Properties

        /// <summary>
        /// The setter always raises the change, even for the same instance, so each replacement
        /// from LoadUserProfiles reaches the bound list.
        /// </summary>
        public ObservableCollection<UserProfile> UserProfileList
        {
            get { return _userProfileList; }
            set
            {
                _userProfileList = value;
                OnPropertyChanged(nameof(UserProfileList));
            }
        }
        #endregion

        #region Commands

        #region CreateProfileCommand

        #region DelegateCommand definition
        private DelegateCommand _createProfileCommand;
        public DelegateCommand CreateProfileCommand
        {
            get
            {
                return _createProfileCommand ?? (_createProfileCommand =
                    new DelegateCommand(CreateProfile));
            }
        }
        #endregion
        private void CreateProfile()
        {
            NavigateTo(new Page.AppStart.FastConnectPage(true), false);
            
        }

        #endregion

        #region ProfileItemTappedCommand

        #region DelegateCommand definition
        private DelegateCommand<ItemTappedEventArgs> _profileItemTappedCommand;
        public DelegateCommand<ItemTappedEventArgs> ProfileItemTappedCommand
        {
            get
            {
                // The tapped item is cast to UserProfile before it is handed on.
                return _profileItemTappedCommand ?? (_profileItemTappedCommand =
                    new DelegateCommand<ItemTappedEventArgs>(userProfile => { ProfileSelected(userProfile.Item as UserProfile); }));
            }
        }
        #endregion

        private void ProfileSelected(UserProfile userProfile) 
        {
            AppSettings.LastDatabaseProfile = userProfile.ProfileId;

            NavigateTo(new Page.LoginPage(true), false);
        }

		/// <summary>
		/// Clears the previous collection, then replaces it with a new one built from
		/// AppSettings.DatabaseProfiles, so every appearance shows the profiles stored at that
		/// moment.
		/// </summary>
		private void LoadUserProfiles()
		{
            UserProfileList?.Clear();

            var profiles = AppSettings.DatabaseProfiles;
            UserProfileList = new ObservableCollection<UserProfile>(profiles);
		}

		#endregion
		#endregion
	}
}
