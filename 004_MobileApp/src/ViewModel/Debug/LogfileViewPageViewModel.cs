using MobileApp.Logging;
using MobileApp.Session;
using MobileApp.Utils;
using MobileApp.ViewModel.Base;

namespace MobileApp.ViewModel.Debug
{
    /// <summary>
    /// Shows the app's log file as text and shares it. Needs no session (it is also opened from the start pages).
    /// </summary>
    public class LogfileViewPageViewModel : PageViewModelBase
    {
        private readonly LogfileAccess _logfileAccess = new LogfileAccess();
        private DelegateCommand _shareLogfileCommand;

        public LogfileViewPageViewModel(AppSession session) : base(session)
        {
            LogfileText = _logfileAccess.ReadLogfile();
        }

        public string LogfileText { get; }

        public DelegateCommand ShareLogfileCommand => _shareLogfileCommand ?? (_shareLogfileCommand = new DelegateCommand(async () => await _logfileAccess.ShareLogfile()));
    }
}
