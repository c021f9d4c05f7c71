using MobileApp.Utils;
using MobileApp.ViewModel.Base;
using MobileClientLayer.Data;
using MobileClientLayer.Session;

namespace MobileApp.ViewModel
{
    /// <summary>
    /// Edits a saved database profile (database, server, user, profile name) or deletes it with its offline database.
    /// </summary>
    public class DatabaseProfileViewModel : PageViewModelBase
    {
        #region Private Fields

        private readonly UserProfile _profile;
        private string _databaseName;
        private string _serverAddress;
        private string _userName;
        private string _profileName;

        private DelegateCommand _saveCommand;
        private DelegateCommand _deleteCommand;
        private DelegateCommand _backTappedCommand;

        #endregion

        /// <summary>
        /// Edits go to these fields and reach the profile only on Save. Going back discards them.
        /// </summary>
        public DatabaseProfileViewModel(UserProfile profile) : base(null)
        {
            _profile = profile;
            _databaseName = profile.DatabaseName;
            _serverAddress = profile.ServerAddress;
            _userName = profile.UserName;
            _profileName = profile.ProfileName;
        }

        #region Public Properties

        /// <summary>
        /// The title comes from the stored profile and does not follow unsaved edits.
        /// </summary>
        public string PageTitle => _profile.ProfileNameGenerated;

        public string DatabaseName
        {
            get => _databaseName;
            set
            {
                // The generated name depends on server and database, so a real change to either
                // also notifies it.
                if (SetProperty(ref _databaseName, value, nameof(DatabaseName)))
                    OnPropertyChanged(nameof(GeneratedProfileName));
            }
        }

        public string ServerAddress
        {
            get => _serverAddress;
            set
            {
                if (SetProperty(ref _serverAddress, value, nameof(ServerAddress)))
                    OnPropertyChanged(nameof(GeneratedProfileName));
            }
        }

        public string UserName
        {
            get => _userName;
            set => SetProperty(ref _userName, value, nameof(UserName));
        }

        public string ProfileName
        {
            get => _profileName;
            set => SetProperty(ref _profileName, value, nameof(ProfileName));
        }

        /// <summary>
        /// The name the profile has while ProfileName is empty (UserProfile.ProfileNameGenerated).
        /// </summary>
        public string GeneratedProfileName => ServerAddress + "->" + DatabaseName;

        #endregion

        #region Methods

        private async void Save()
        {
            // Only the first missing field is reported. ProfileName is optional.
            string missingKey = string.IsNullOrWhiteSpace(DatabaseName) ? "Profile.NoDatabaseName"
                : string.IsNullOrWhiteSpace(ServerAddress) ? "Profile.NoServerAddress"
                : string.IsNullOrWhiteSpace(UserName) ? "Profile.NoUserName"
                : null;
            if (missingKey != null)
            {
                await PopupHelper.DisplayAlert("", missingKey, "Global.Ok", null, true);
                return;
            }

            _profile.DatabaseName = DatabaseName.Trim();
            _profile.ServerAddress = ServerAddress.Trim();
            _profile.UserName = UserName.Trim();
            // A blank profile name is stored as null, so the generated name applies.
            _profile.ProfileName = string.IsNullOrWhiteSpace(ProfileName) ? null : ProfileName.Trim();

            var profiles = AppSettings.DatabaseProfiles;
            // A profile not in the list (index -1) is not added, but the edit event is still
            // published.
            int index = profiles.FindIndex(p => p.ProfileId == _profile.ProfileId);
            if (index >= 0)
            {
                // Copies keep the stored list and the event from sharing the instance being
                // edited. The list is assigned back so the settings property receives the change.
                profiles[index] = _profile.Copy();
                AppSettings.DatabaseProfiles = profiles;
            }

            App.Aggregators.PublishEditEvent(_profile.Copy());
            NavigateBack();
        }

        private async void Delete()
        {
            bool confirmed = await PopupHelper.DisplayAlert("", "Profile.DeleteQuestion", "Global.No", "Global.Yes", true);
            if (!confirmed)
            {
                return;
            }

            // The offline database is removed before the profile leaves the settings.
            DataAccess.DeleteOfflineDatabase(_profile);

            var profiles = AppSettings.DatabaseProfiles;
            profiles.RemoveAll(p => p.ProfileId == _profile.ProfileId);
            AppSettings.DatabaseProfiles = profiles;

            // Unlike Save, this publishes the edited instance itself, not a copy.
            App.Aggregators.PublishDeleteEvent(_profile);

            // With the profile gone the start page may change (welcome, login or profile selection).
            App.DetermineStartPage();
        }

        #endregion

        #region Commands

        public DelegateCommand SaveCommand => _saveCommand ?? (_saveCommand = new DelegateCommand(Save));

        public DelegateCommand DeleteCommand => _deleteCommand ?? (_deleteCommand = new DelegateCommand(Delete));

        public DelegateCommand BackTappedCommand => _backTappedCommand ?? (_backTappedCommand = new DelegateCommand(() => NavigateBack()));

        #endregion
    }
}
