using MobileApp.Page.AppStart;
using MobileApp.Utils;
using MobileApp.ViewModel.Base;

namespace MobileApp.ViewModel.AppStart
{
    /// <summary>
    /// First start: the start button opens the connection setup, three quick taps on the logo open the log.
    /// </summary>
    public class WelcomePageViewModel : PageViewModelBase
    {
        #region Private Fields

        private DelegateCommand _tappedCommand;
        private DelegateCommand _showLogFileCommand;

        #endregion

        public WelcomePageViewModel() : base(null)
        {
        }

        #region Methods

        private void StartSetup()
        {
            // Nothing lies behind the welcome page, so the setup offers no way back.
            NavigateTo(new FastConnectPage(false));
        }

        #endregion

        #region Commands

        public DelegateCommand TappedCommand => _tappedCommand ?? (_tappedCommand = new DelegateCommand(StartSetup));

        public DelegateCommand ShowLogFileCommand => _showLogFileCommand ?? (_showLogFileCommand = new DelegateCommand(ShowLogFile));

        #endregion
    }
}
