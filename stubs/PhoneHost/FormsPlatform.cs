// Stand-in for the phone's side of Xamarin.Forms (what the Android head's Forms.Init installs): a UI thread with
// a SynchronizationContext, the platform services (RuntimePlatform Android, timers, named sizes, hashing), the device
// info of a phone screen and the system styles. A host, not a renderer: nothing is drawn; Screen prints the pages.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PhoneHost
{
    /// <summary>The phone's UI thread: runs posted work one item at a time and knows when it has gone quiet.</summary>
    public sealed class UiLoop : SynchronizationContext
    {
        private readonly BlockingCollection<(SendOrPostCallback Callback, object State)> _queue = new BlockingCollection<(SendOrPostCallback, object)>();
        private readonly Thread _thread;
        private long _busyTicks;
        private int _running;

        /// <summary>Called with every exception that escapes a piece of UI work (the phone would crash).</summary>
        public Action<Exception> Crashed;

        public UiLoop()
        {
            _thread = new Thread(Run) { IsBackground = true, Name = "UI" };
            _thread.Start();
        }

        public bool IsUiThread => Thread.CurrentThread == _thread;

        public override void Post(SendOrPostCallback d, object state)
        {
            if (!_queue.IsAddingCompleted)
                _queue.Add((d, state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsUiThread)
            {
                d(state);
                return;
            }
            Invoke(() => d(state));
        }

        /// <summary>Runs the function on the UI thread and returns its result (exceptions are passed on).</summary>
        public T Invoke<T>(Func<T> func)
        {
            if (IsUiThread)
                return func();
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(_ =>
            {
                try { done.SetResult(func()); }
                catch (Exception ex) { done.SetException(ex); }
            }, null);
            return done.Task.GetAwaiter().GetResult();
        }

        public void Invoke(Action action) => Invoke(() => { action(); return true; });

        /// <summary>
        /// Waits until the UI thread has settled: nothing waiting, nothing running and, over <paramref name="quiet"/>,
        /// busy less than a tenth of the time (a ticking countdown does not keep it from settling); at most <paramref name="max"/>.
        /// </summary>
        public void WaitIdle(TimeSpan quiet, TimeSpan max)
        {
            var end = DateTime.UtcNow + max;
            var windowStart = DateTime.UtcNow;
            var windowBusy = Interlocked.Read(ref _busyTicks);
            while (DateTime.UtcNow < end)
            {
                Thread.Sleep(20);
                if (DateTime.UtcNow - windowStart < quiet)
                    continue;
                var busy = Interlocked.Read(ref _busyTicks) - windowBusy;
                if (_queue.Count == 0 && Volatile.Read(ref _running) == 0 && busy < quiet.Ticks / 10)
                    return;
                windowStart = DateTime.UtcNow;
                windowBusy = Interlocked.Read(ref _busyTicks);
            }
        }

        public void Stop() => _queue.CompleteAdding();

        private void Run()
        {
            SetSynchronizationContext(this);
            foreach (var (callback, state) in _queue.GetConsumingEnumerable())
            {
                Volatile.Write(ref _running, 1);
                var started = DateTime.UtcNow.Ticks;
                try
                {
                    callback(state);
                }
                catch (Exception ex)
                {
                    Crashed?.Invoke(ex);
                }
                finally
                {
                    Interlocked.Add(ref _busyTicks, DateTime.UtcNow.Ticks - started);
                    Volatile.Write(ref _running, 0);
                }
            }
        }
    }

    /// <summary>Xamarin.Forms' platform services as an Android phone answers them.</summary>
    internal sealed class PhonePlatformServices : IPlatformServices
    {
        private readonly Phone _phone;

        public PhonePlatformServices(Phone phone) => _phone = phone;

        public bool IsInvokeRequired => !_phone.Ui.IsUiThread;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// This is always Dark here. An Android phone reports the theme set on the device.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Dark;

        public void BeginInvokeOnMainThread(Action action) => _phone.Ui.Post(_ => action(), null);

        public Ticker CreateTicker() => new PhoneTicker(_phone.Ui);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", "").ToLowerInvariant();
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Medium: return 16;
                case NamedSize.Large: return 20;
                case NamedSize.Header: return 22;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 18;
                case NamedSize.Caption: return 12;
                default: return 14;
            }
        }

        /// <summary>
        /// Every name gives Color.Default. Android instead looks up its named system colors.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new HttpClient())
                return new MemoryStream(await client.GetByteArrayAsync(uri));
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new PhoneStorage(Path.Combine(_phone.DataFolder, ".isolated"));

        public void OpenUriAction(Uri uri) => _phone.Opened(uri.ToString());

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => _phone.Ui.Post(__ =>
            {
                if (callback())
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                else
                    timer.Dispose();
            }, null), null, interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication() => _phone.Print("(the app quits)");

        /// <summary>What the phone's native controls would measure: text by its length at the font size, controls at their usual size.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            var width = double.IsInfinity(widthConstraint) || widthConstraint <= 0 ? 360 : widthConstraint;
            switch (view)
            {
                case Label label:
                    return TextSize(label.FormattedText?.ToString() ?? label.Text, label.FontSize, width);
                case Button button:
                    var text = TextSize(button.Text, button.FontSize, width - 32);
                    return new SizeRequest(new Size(text.Request.Width + 32, Math.Max(44, text.Request.Height + 16)));
                case Editor _:
                    return new SizeRequest(new Size(width, 88));
                case Entry _:
                case Picker _:
                case DatePicker _:
                case SearchBar _:
                    return new SizeRequest(new Size(Math.Min(width, 240), 44));
                case Switch _:
                    return new SizeRequest(new Size(52, 32));
                case WebView _:
                    return new SizeRequest(new Size(width, 400));
                default:
                    return new SizeRequest(new Size(24, 24));
            }
        }

        private static SizeRequest TextSize(string text, double fontSize, double width)
        {
            fontSize = fontSize > 0 ? fontSize : 14;
            double charWidth = fontSize * 0.55, lineHeight = fontSize * 1.3, widest = 0, lines = 0;
            foreach (var paragraph in (text ?? "").Split('\n'))
            {
                var length = paragraph.Length * charWidth;
                widest = Math.Max(widest, Math.Min(length, width));
                lines += Math.Max(1, Math.Ceiling(length / Math.Max(width, charWidth)));
            }
            return new SizeRequest(new Size(Math.Ceiling(widest), Math.Ceiling(lines * lineHeight)));
        }
    }

    /// <summary>The app's isolated storage: a folder inside its data folder.</summary>
    internal sealed class PhoneStorage : IIsolatedStorageFile
    {
        private readonly string _root;

        public PhoneStorage(string root) => Directory.CreateDirectory(_root = root);

        private string Full(string path) => Path.Combine(_root, path.TrimStart('/', '\\'));

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }

    /// <summary>The animation ticker of a phone whose animations are switched off: every animation jumps to its end.</summary>
    internal sealed class PhoneTicker : Ticker
    {
        private readonly UiLoop _ui;
        private Timer _timer;

        public PhoneTicker(UiLoop ui) => _ui = ui;

        public override bool SystemEnabled => false;

        protected override void EnableTimer() => _timer = new Timer(_ => _ui.Post(__ => SendSignals(), null), null, 16, 16);

        protected override void DisableTimer()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }

    /// <summary>A 360 x 640 phone screen in portrait.</summary>
    internal sealed class PhoneDeviceInfo : DeviceInfo
    {
        public PhoneDeviceInfo() => CurrentOrientation = DeviceOrientation.Portrait;

        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 3;
    }

    /// <summary>The system styles that Xamarin.Forms looks up (Device.Styles).</summary>
    internal sealed class PhoneSystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var dictionary = new ResourceDictionary();
            foreach (var (key, size) in new[] { (Device.Styles.TitleStyleKey, 24.0), (Device.Styles.SubtitleStyleKey, 18.0),
                (Device.Styles.BodyStyleKey, 16.0), (Device.Styles.CaptionStyleKey, 12.0), (Device.Styles.ListItemTextStyleKey, 16.0),
                (Device.Styles.ListItemDetailTextStyleKey, 14.0) })
            {
                var style = new Style(typeof(Label));
                style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = size });
                dictionary[key] = style;
            }
            return dictionary;
        }
    }
}
