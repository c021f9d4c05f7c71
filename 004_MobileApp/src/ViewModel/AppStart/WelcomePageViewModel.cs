using System;
using MobileApp.Page.AppStart;
using MobileApp.Page.Debug;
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

        private const int LogFileRequiredTime = 1000; // milliseconds
        private const int RequiredTapsForLogFile = 3;
        private DateTime? _logFileLastTap;
        private int _logFileTapsCount;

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

        private void ShowLogFile()
        {
            // Counted as on the login page: each tap within LogFileRequiredTime of the last one.
            if (_logFileLastTap == null || (DateTime.Now - _logFileLastTap.Value).TotalMilliseconds < LogFileRequiredTime)
            {
                _logFileTapsCount += 1;
                _logFileLastTap = DateTime.Now;

                if (_logFileTapsCount >= RequiredTapsForLogFile)
                {
                    NavigateTo(new LogfileViewPage(null));
                    _logFileTapsCount = 0;
                    _logFileLastTap = null;
                }
            }
            else
            {
                _logFileTapsCount = 1;
                _logFileLastTap = DateTime.Now;
            }
        }

        #endregion

        #region Commands

        public DelegateCommand TappedCommand => _tappedCommand ?? (_tappedCommand = new DelegateCommand(StartSetup));

        public DelegateCommand ShowLogFileCommand => _showLogFileCommand ?? (_showLogFileCommand = new DelegateCommand(ShowLogFile));

        #endregion
    }
}
