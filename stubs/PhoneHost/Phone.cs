// The phone (a host, not rebuilt): boots a Xamarin.Forms Application on the phone's UI thread with the platform
// stand-in installed, and takes the user's touches as text lines. Part of the phone host stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PhoneHost
{
    /// <summary>How this phone is: what its fingerprint sensor does and which network it is on.</summary>
    public sealed class PhoneOptions
    {
        /// <summary>accept | refuse | absent</summary>
        public string Fingerprint = "accept";

        /// <summary>WiFi | Cellular | None</summary>
        public string Network = "WiFi";

        /// <summary>Accessibility and autofill services of the device (what the device settings say).</summary>
        public bool AutofillRunning, AccessibilityRunning, CanDrawOverApps;

        public static PhoneOptions Parse(IEnumerable<string> args)
        {
            var options = new PhoneOptions();
            foreach (var arg in args)
            {
                var parts = arg.TrimStart('-').Split(new[] { '=' }, 2);
                var value = parts.Length > 1 ? parts[1] : "true";
                switch (parts[0].ToLowerInvariant())
                {
                    case "fingerprint": options.Fingerprint = value.ToLowerInvariant(); break;
                    case "network": options.Network = value; break;
                    case "autofill": options.AutofillRunning = bool.Parse(value); break;
                    case "accessibility": options.AccessibilityRunning = bool.Parse(value); break;
                    case "drawoverapps": options.CanDrawOverApps = bool.Parse(value); break;
                    default: throw new ArgumentException("Unknown phone setting: " + arg);
                }
            }
            return options;
        }
    }

    public sealed class Phone : IDisposable
    {
        private static readonly TimeSpan Quiet = TimeSpan.FromMilliseconds(300);
        private readonly TextWriter _output;
        private readonly object _printLock = new object();

        /// <summary>The phone the app runs on (one at a time: Xamarin.Forms keeps its state in statics).</summary>
        public static Phone Current { get; private set; }

        public UiLoop Ui { get; }
        public string DataFolder { get; }
        public PhoneOptions Options { get; }
        public Application App { get; private set; }

        /// <summary>What the phone showed or did outside the app's pages: toasts, opened links, crashes.</summary>
        public List<string> Toasts { get; } = new List<string>();
        public List<string> OpenedUris { get; } = new List<string>();
        public List<Exception> Crashes { get; } = new List<Exception>();
        public string ClipboardText { get; set; }

        /// <summary>The platform's own alert dialog (Page.DisplayAlert) while it is open: it covers the app until a button or back closes it.</summary>
        public AlertArguments Alert { get; private set; }

        private Phone(string dataFolder, PhoneOptions options, TextWriter output)
        {
            DataFolder = Path.GetFullPath(dataFolder);
            Options = options ?? new PhoneOptions();
            _output = output;
            Ui = new UiLoop { Crashed = ex => { Crashes.Add(ex); Print("(crash) " + ex); } };
        }

        /// <summary>
        /// Switches the phone on with <paramref name="dataFolder"/> as the app's private folder (its home), installs the
        /// platform, lets <paramref name="register"/> register the phone's services, creates the app and starts it.
        /// </summary>
        public static Phone Boot(string dataFolder, Func<Application> createApp, Action<Phone> register, PhoneOptions options = null, TextWriter output = null)
        {
            Current?.Dispose();
            Directory.CreateDirectory(dataFolder);
            var phone = new Phone(dataFolder, options, output);
            Current = phone;
            // The app's private folder: its home, with the documents folder Android gives every app.
            Environment.SetEnvironmentVariable("HOME", phone.DataFolder);
            Directory.CreateDirectory(Path.Combine(phone.DataFolder, "Documents"));
            Device.PlatformServices = new PhonePlatformServices(phone);
            Device.Info = new PhoneDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, PhoneSystemResources>();
            // Loaded before DependencyService first looks for services: it brings the loader of XAML resources.
            _ = typeof(Xamarin.Forms.Xaml.Extensions).Assembly;
            register?.Invoke(phone);
            MessagingCenter.Subscribe<Xamarin.Forms.Page, AlertArguments>(phone, Xamarin.Forms.Page.AlertSignalName, (page, args) => phone.Alert = args);
            phone.Ui.Invoke(() =>
            {
                phone.App = createApp();
                // The screen shows the main page: it appears, and the one it replaces disappears.
                phone.App.PropertyChanging += (sender, e) => { if (e.PropertyName == nameof(Application.MainPage)) phone.App.MainPage?.SendDisappearing(); };
                phone.App.PropertyChanged += (sender, e) => { if (e.PropertyName == nameof(Application.MainPage)) { Show(phone.App.MainPage); phone.App.MainPage?.SendAppearing(); } };
                Show(phone.App.MainPage);
                phone.App.MainPage?.SendAppearing();
                phone.App.SendStart();
            });
            phone.Ui.WaitIdle(Quiet, TimeSpan.FromSeconds(10));
            return phone;
        }

        /// <summary>The screen shows the top page of the main navigation stack: a pushed page appears over the one it hides, a pop shows that one again.</summary>
        private static void Show(Xamarin.Forms.Page page)
        {
            if (page == null)
                return;
            page.IsPlatformEnabled = true;
            if (!(page is NavigationPage navigation))
                return;
            navigation.Pushed -= OnPushed;
            navigation.Pushed += OnPushed;
            navigation.Popped -= OnPopped;
            navigation.Popped += OnPopped;
            navigation.PoppedToRoot -= OnPopped;
            navigation.PoppedToRoot += OnPopped;
        }

        private static void OnPushed(object sender, NavigationEventArgs e)
        {
            var navigation = (NavigationPage)sender;
            var stack = navigation.Navigation.NavigationStack;
            if (Application.Current?.MainPage != navigation)
                return;
            if (stack.Count > 1)
                stack[stack.Count - 2].SendDisappearing();
            e.Page.SendAppearing();
        }

        private static void OnPopped(object sender, NavigationEventArgs e)
        {
            var navigation = (NavigationPage)sender;
            if (Application.Current?.MainPage != navigation)
                return;
            ((e as PoppedToRootEventArgs)?.PoppedPages.LastOrDefault() ?? e.Page).SendDisappearing();
            navigation.CurrentPage.SendAppearing();
        }

        public void Print(string text)
        {
            lock (_printLock)
                _output?.WriteLine(text);
        }

        public void Toast(string text)
        {
            lock (Toasts)
                Toasts.Add(text);
            Print("(toast) " + text);
        }

        public void Opened(string uri)
        {
            lock (OpenedUris)
                OpenedUris.Add(uri);
            Print("(opens) " + uri);
        }

        /// <summary>What the screen shows now.</summary>
        public Screen Look() => Ui.Invoke(() => Screen.Capture(App));

        public string Show() => Look().Text;

        /// <summary>
        /// Does one line of touch: `tap TEXT`, `type FIELD TEXT` (FIELD may be quoted or #n), `back`, `show`,
        /// `sleep`, `resume`. Waits until the app is quiet and returns what it answered (empty when it was done).
        /// </summary>
        public string Do(string line)
        {
            line = (line ?? "").Trim();
            var space = line.IndexOf(' ');
            var verb = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            string answer = Ui.Invoke(() =>
            {
                switch (verb)
                {
                    case "":
                    case "show":
                        return "";
                    case "tap":
                        var target = Screen.Capture(App).FindTarget(rest);
                        if (target == null)
                            return $"(nothing to tap called \"{rest}\")";
                        target.Activate();
                        return "";
                    case "type":
                        var (fieldName, text) = SplitField(rest);
                        var field = Screen.Capture(App).FindField(fieldName);
                        if (field == null)
                            return $"(no field called \"{fieldName}\")";
                        field.Set(text);
                        return "";
                    case "back":
                        Back();
                        return "";
                    case "sleep":
                        App.SendSleep();
                        return "";
                    case "resume":
                        App.SendResume();
                        return "";
                    default:
                        return "(say: tap TEXT | type FIELD TEXT | back | show | sleep | resume | quit)";
                }
            });
            Ui.WaitIdle(Quiet, TimeSpan.FromSeconds(15));
            return answer;
        }

        /// <summary>Waits until the screen shows <paramref name="text"/>; returns whether it did within the time.</summary>
        public bool WaitFor(string text, int seconds = 20) => WaitFor(screen => Screen.Matches(screen.Text, text, false), seconds);

        public bool WaitFor(Func<Screen, bool> condition, int seconds = 20)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (DateTime.UtcNow < end)
            {
                if (condition(Look()))
                    return true;
                Thread.Sleep(100);
            }
            return false;
        }

        /// <summary>Closes the open alert dialog with its accept (true) or cancel (false) button.</summary>
        public void CloseAlert(bool accept)
        {
            var alert = Alert;
            Alert = null;
            alert?.SetResult(accept);
        }

        /// <summary>The back key: an alert dialog first, then the top popup, then the page; at the root the phone would leave the app.</summary>
        private void Back()
        {
            if (Alert != null)
            {
                CloseAlert(false);
                return;
            }
            var popups = PopupNavigation.Instance.PopupStack;
            if (popups.Count > 0)
            {
                if (!popups.Last().SendBackButtonPressed())
                    _ = PopupNavigation.Instance.PopAsync();
                return;
            }
            if (!App.MainPage.SendBackButtonPressed())
                Print("(at the first page: back would leave the app)");
        }

        private static (string Field, string Text) SplitField(string rest)
        {
            if (rest.StartsWith("\""))
            {
                var end = rest.IndexOf('"', 1);
                if (end > 0)
                    return (rest.Substring(1, end - 1), rest.Substring(end + 1).Trim());
            }
            var space = rest.IndexOf(' ');
            return space < 0 ? (rest, "") : (rest.Substring(0, space), rest.Substring(space + 1));
        }

        public void Dispose()
        {
            if (Current == this)
                Current = null;
            MessagingCenter.Unsubscribe<Xamarin.Forms.Page, AlertArguments>(this, Xamarin.Forms.Page.AlertSignalName);
            try
            {
                Ui.Invoke(() =>
                {
                    while (PopupNavigation.Instance.PopupStack.Count > 0)
                        PopupNavigation.Instance.PopAsync(false);
                    Application.Current = null;
                });
            }
            catch (Exception ex)
            {
                Print("(while switching off) " + ex.Message);
            }
            Ui.Stop();
        }
    }
}
