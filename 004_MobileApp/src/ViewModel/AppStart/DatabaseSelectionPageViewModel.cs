/*
 * Backs a page that lists mobile profiles for the user to choose from. The constructor copies the
 * given list into an observable collection for binding. Tapping an item casts it to a profile and
 * opens the user-and-profile page, and the back command navigates back. Both commands are created
 * on first read and then reused.
 */
using MobileApp.Page.AppStart;
using MobileApp.Utils;
using MobileApp.ViewModel.Base;
using AlleRo.Data;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace MobileApp.ViewModel.AppStart
{
    public class DatabaseSelectionPageViewModel : PageViewModelBase
    {
        /// <summary>
        /// Only stored and announced to bindings here; OnBackArrowPressed does not check it.
        /// </summary>
        private bool _backNavigationAllowed;
        private ObservableCollection<MobileProfileData> _mobileProfileDataList;

        private DelegateCommand<ItemTappedEventArgs> _dbItemTappedCommand;
        private DelegateCommand _backTappedCommand;

        public bool BackNavigationAllowed
        {
            get => _backNavigationAllowed;
            set
            {
                _backNavigationAllowed = value;
                OnPropertyChanged(nameof(BackNavigationAllowed));
            }
        }

        public ObservableCollection<MobileProfileData> MobileProfileDataList
        {
            get => _mobileProfileDataList;
            set
            {
                _mobileProfileDataList = value;
                OnPropertyChanged(nameof(MobileProfileDataList));
            }
        }


        public DatabaseSelectionPageViewModel(List<MobileProfileData> list, bool backNavigationAllowed) : base(null)
        {
            // Copies the caller's list, so later changes to that list do not show here; a null
            // list throws.
            MobileProfileDataList = new ObservableCollection<MobileProfileData>(list);
            BackNavigationAllowed = backNavigationAllowed;
        }


        private void DbItemSelected(MobileProfileData mobileProfileData)
        {
            // A tapped item that is not a MobileProfileData becomes null after the as-cast and is
            // ignored.
            if (mobileProfileData == null)
                return;

            NavigateTo(new UserAndProfilePage(mobileProfileData, true), false);
        }



        private void OnBackArrowPressed()
        {
            NavigateBack(null);
        }




        /// <summary>
        /// Built on first access and cached in the field, so every binding gets the same instance.
        /// </summary>
        public DelegateCommand<ItemTappedEventArgs> DbItemTappedCommand => _dbItemTappedCommand ?? (_dbItemTappedCommand = new DelegateCommand<ItemTappedEventArgs>((mobileProfileData) =>
        {
            DbItemSelected(mobileProfileData.Item as MobileProfileData);
        }, null));

        public DelegateCommand BackTappedCommand => _backTappedCommand ?? (_backTappedCommand = new DelegateCommand(OnBackArrowPressed, null));
    }
}
