using System;
using System.Linq;
using MobileApp.Page.Debug;
using MobileApp.Session;
using MobileApp.Utils;
using Xamarin.Forms;

namespace MobileApp.ViewModel.Base
{
    /// <summary>
    /// Base of the page view models: the session (null before login), the title, property change
    /// notification, the page lifecycle, navigation on the app's navigation stack and the start pages' taps that open the
    /// log file.
    /// </summary>
    public abstract class PageViewModelBase : BindableBase
    {
        private const int LogFileRequiredTime = 1000; // milliseconds
        private const int RequiredTapsForLogFile = 3;
        private DateTime? _logFileLastTap = null;
        private int _logFileTapsCount = 0;
        private string _title;

        protected PageViewModelBase(AppSession session)
        {
            Session = session;
        }

        public AppSession Session { get; }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public virtual void OnAppearing()
        {
        }

        public virtual void OnDisappearing()
        {
        }

        /// <summary>
        /// Counts the taps on a start page's logo; the third quick one opens the log file view.
        /// </summary>
        protected void ShowLogFile()
        {
            // Taps count as a series only while each comes within LogFileRequiredTime (1000 ms) of
            // the last one. For example, taps at 0, 600 and 1100 ms open the log view on the third
            // tap, while a gap of 1000 ms or more starts counting again from 1.
            if (_logFileLastTap == null || (DateTime.Now - _logFileLastTap.Value).TotalMilliseconds < LogFileRequiredTime)
            {
                _logFileTapsCount += 1;
                _logFileLastTap = DateTime.Now;

                if (_logFileTapsCount >= RequiredTapsForLogFile)
                {
                    NavigateTo(new LogfileViewPage(null));

                    // The count is reset after opening, so a fourth quick tap starts a new series
                    // instead of opening the view again.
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

        /// <summary>
        /// Pushes the page, or makes it the app's main page when navigationRootPage is set (a page that is not a
        /// NavigationPage is then wrapped in one).
        /// </summary>
        public void NavigateTo(Xamarin.Forms.Page page, bool navigationRootPage = false)
        {
            if (navigationRootPage)
            {
                Application.Current.MainPage = page as NavigationPage ?? new NavigationPage(page);
                return;
            }
            Application.Current.MainPage.Navigation.PushAsync(page);
        }

        /// <summary>
        /// Goes back one page, or, with a target page type, back until a page of that type is on top.
        /// </summary>
        public async void NavigateBack(Type targetPage = null)
        {
            var navigation = Application.Current.MainPage.Navigation;
            if (targetPage == null)
            {
                if (navigation.NavigationStack.Count > 1)
                    await navigation.PopAsync();
                return;
            }
            while (navigation.NavigationStack.Count > 1 && !targetPage.IsInstanceOfType(navigation.NavigationStack.Last()))
            {
                await navigation.PopAsync(false);
            }
        }
    }
}
