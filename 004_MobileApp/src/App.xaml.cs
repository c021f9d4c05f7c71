/*
 * Sets up the app at launch and picks its first page, then watches sleep and resume to close
 * pop-ups and end an idle session. The constructor runs in a fixed order: it redirects console
 * output, starts the UI thread helper, sets the storage path, platform info and database
 * factories, and then loads XAML, culture, shared aggregators and queues and a placeholder page.
 * Only after that does it route to a start page by the number of saved profiles. OnSleep stores a
 * timestamp that OnResume compares with the logout limit before clearing it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MobileApp.Background;
using MobileApp.Interfaces;
using MobileApp.Logging;
using MobileApp.NativeFeatures;
using MobileApp.Page;
using MobileApp.Page.AppStart;
using MobileApp.Page.Dialogs;
using MobileApp.Page.Password;
using MobileApp.Resources;
using MobileApp.Threading;
using MobileApp.Utils;
using MobileApp.ViewModel;
using OfflineAccessDataLayer.Database.Context;
using OfflineAccessDataLayer.Database.Context.GlobalDatabase;
using Plugin.Multilingual;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]

namespace MobileApp
{
    public partial class App
    {
        /// <summary>
        /// Static and shared by the whole app; assigned once in the constructor, so anything that
        /// reads it before then gets null.
        /// </summary>
        public static AppAggregators Aggregators { get; set; }

        public static AppBackgroundQueues BackgroundQueues { get; set; }

        public static bool HasPersonalTabOptionChanged { get; set; }

        public static bool HasSearchTabOptionChanged { get; set; }

        /// <summary>
        /// Set only while the app sleeps; null means no sleep is pending, which makes the resume
        /// check do nothing.
        /// </summary>
        private DateTime? _wentToSleepTimeStamp = null;

        public App()
        {
            // workaround found to fix console writeline
            // apparently Xamarin.Forms (Core, Xaml) makes some static corrections to Console.Out as its standard output
            // which we need as early as the App constructor
            // this sadly rectifies that

            if (Console.Out.GetType().GetField("_out", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance) is System.Reflection.FieldInfo _outField)
            {
                // Each reflection step is guarded by a pattern match, so if a private field is
                // missing Console.Out is simply left unchanged.
                if (_outField.GetValue(Console.Out) is object _out)
                {
                    if (_out.GetType().GetField("stdout", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance) is System.Reflection.FieldInfo stdoutField)
                    {
                        Console.SetOut((System.IO.TextWriter)stdoutField.GetValue(_out));
                        stdoutField.SetValue(_out, null);
                    }
                }
            }

            // Initialize must run before the factories and pages below, because
            // InitializeFactories reads the path and device type it sets.
            UiThread.Initialize();
            Initialize();
            InitializeComponent();
            AppResources.Culture = CrossMultilingual.Current.DeviceCultureInfo;
            Aggregators = new AppAggregators();
            BackgroundQueues = new AppBackgroundQueues();
            CrossLoggingService.Current.Info("Application starting up...");
            var statusBar = DependencyService.Get<IStatusBar>();
            statusBar.HideStatusBar();
            // A placeholder NavigationPage makes sure Current.MainPage is not null when
            // DetermineStartPage calls its Navigation.
            MainPage = new NavigationPage(new Xamarin.Forms.Page());
            DetermineStartPage();
        }

        public static void OnUnhandledException(object sender, System.UnhandledExceptionEventArgs args)
        {
            LogUnhandledException(args.ExceptionObject as Exception);
        }

        public static void UnobservedTaskException(object sender, System.Threading.Tasks.UnobservedTaskExceptionEventArgs args)
        {
            LogUnhandledException(args.Exception);
        }

        /// <summary>
        /// Routes by saved profile count. With 0 profiles it shows the welcome page, with 1 the
        /// login page, and with 2 or more the profile picker, on top of which a login page can also
        /// be pushed.
        /// </summary>
        public static void DetermineStartPage(bool navigateToLoginWhenMoreThanOneProfileExists = false)
        {
            // Not awaited and not animated; the MainPage is then replaced anyway.
            Current.MainPage.Navigation.PopToRootAsync(false);

            int profileCount = AppSettings.DatabaseProfiles.Count;
            if (profileCount == 0)
            {
                Current.MainPage = new NavigationPage(new WelcomePage());
            }
            else if (profileCount == 1)
            {
                Current.MainPage = new NavigationPage(new LoginPage(false));
            }
            else
            {
                Current.MainPage = new NavigationPage(new ProfileSelectionPage());
                if (navigateToLoginWhenMoreThanOneProfileExists)
                {
                    Current.MainPage.Navigation.PushAsync(new LoginPage(true));
                }
            }
        }


        protected override void OnStart()
        {

        }

        protected override void OnSleep()
        {
            _wentToSleepTimeStamp = DateTime.Now;
            // Passing true lets a multi-factor pop-up survive the sleep; the task is discarded, so
            // errors are not observed here.
            _ = CloseAllPopups(true);
        }

        protected override void OnResume()
        {
            CheckWentToSleepTime();
            // Cleared after the check so that a later resume without a matching sleep cannot reuse
            // an old timestamp.
            _wentToSleepTimeStamp = null;
        }

        static void LogUnhandledException(Exception ex)
        {
            // ExceptionObject may not be an Exception, and then the `as` cast gives null and
            // nothing is logged.
            if (ex != null)
            {
                CrossLoggingService.Current.Fatal(ex, "An unhandled exception occurred");
            }
        }

        private void Initialize()
        {
            // Null when no IAppGroupFilePath service is registered; the null is then stored as is.
            var filepath = DependencyService.Get<IAppGroupFilePath>()?.GetAppGroupFilePath();
            AppSettings.AppGroupFilePath = filepath;

            // Throws on any platform other than Android or iOS, which stops start-up before the
            // database factories are set up.
            AppInformation.Init();
            InitializeFactories();
        }

        void InitializeFactories()
        {
            // Both factories get the same SQLite settings, built from the device type and path
            // that Initialize has just set.
            var dbConfig = new DbContextConfig
            {
                ContextType = ContextType.Sqlite,
                DeviceType = AppInformation.AppDeviceType,
                AppGroupFilePath = AppSettings.AppGroupFilePath
            };

            MobileDbContextFactory.Initialize(dbConfig);
            GlobalDbContextFactory.Initialize(dbConfig);
        }

        void CheckWentToSleepTime()
        {
            // A LogoutMinutes of zero or less turns off the idle logout.
            if (_wentToSleepTimeStamp.HasValue && AppSettings.LogoutMinutes > 0)
            {
                var disconnectVal = DateTime.Now - _wentToSleepTimeStamp.Value;
                var elapsedSeconds = disconnectVal.TotalSeconds;
                // Long absences are capped, so the int cast cannot overflow. For example, 20 minutes
                // gives 1200.
                var cappedSeconds = elapsedSeconds > int.MaxValue ? int.MaxValue : (int)elapsedSeconds;

                // With a limit of 5, more than 300 seconds expires the session.
                if (cappedSeconds > AppSettings.LogoutMinutes * 60)
                {
                    // The session ends only when the root page is the passwords wrapper with its
                    // view model; on any other page a long absence has no effect.
                    if (Current.MainPage is NavigationPage nav
                        && nav.RootPage is PasswordsListsWrapperPage masterDetail
                        && masterDetail.BindingContext is PasswordsListsWrapperPageViewModel vm)
                    {
                        vm.SessionExpired();
                        _ = CloseAllPopups();
                    }
                }
            }
        }

        /// <summary>
        /// Works on a ToList copy because removing pages changes PopupStack while it is being
        /// walked.
        /// </summary>
        async Task CloseAllPopups(bool mfaStayOpen = false)
        {
            if (PopupNavigation.Instance?.PopupStack?.Count > 0)
            {
                foreach (var popup in PopupNavigation.Instance.PopupStack.ToList())
                {
                    // Break, not continue: once an MFA pop-up is reached, it and every pop-up
                    // after it in the list stay open.
                    if (mfaStayOpen && popup.Content is MultiFactorAuthPopup)
                    {
                        break;
                    }

                    // Pop-ups that implement IPopupContent close themselves; others are removed
                    // directly with no animation.
                    if (popup.Content is IPopupContent content)
                    {
                        content.ForceClose();
                    }
                    else
                    {
                        await PopupNavigation.Instance.RemovePageAsync(popup, false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Holds the platform, which is set once by Init and read by the database config.
    /// </summary>
    static class AppInformation
    {
        public static DeviceType AppDeviceType
        {
            get;
            private set;
        }

        public static void Init()
        {
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    AppDeviceType = DeviceType.Android;
                    break;
                case Device.iOS:
                    AppDeviceType = DeviceType.iOS;
                    break;
                default:
                    throw new NotSupportedException("Device.RuntimePlatform: " + Device.RuntimePlatform + " not supported");
            }

            // Also passes the app version and a fixed device type string to the client data layer.
            MobileClientLayer.Data.AppData.AppVersion = Xamarin.Essentials.AppInfo.Version;
            MobileClientLayer.Data.AppData.DeviceTypeString = "MobileApp";
        }
    }
}
