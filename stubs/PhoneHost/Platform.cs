// The stand-in phone's platform part: what a Xamarin.Forms platform backend (here the Android
// head) gives the shared code. One UI thread, platform services, device info, system resources
// and the store that keeps Application.Properties in a file. No app logic.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PhoneHost
{
    /// <summary>
    /// The phone's UI thread: runs every posted callback in order on one thread, and counts the
    /// app's running async void methods so the phone knows when the app has settled.
    /// </summary>
    sealed class UiThread : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback, object)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        readonly Thread thread;
        int queued;
        int operations;

        public UiThread()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
            thread.Start();
        }

        /// <summary>Runs after every callback on the UI thread.</summary>
        public Action AfterEach;

        /// <summary>An exception the app did not catch: on a phone, the app crashes.</summary>
        public Action<Exception> Crashed;

        public bool IsCurrent => Thread.CurrentThread == thread;

        public bool Idle => Volatile.Read(ref queued) == 0;

        public int Operations => Volatile.Read(ref operations);

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var (callback, state) in queue.GetConsumingEnumerable())
            {
                try
                {
                    callback(state);
                    AfterEach?.Invoke();
                }
                catch (Exception e)
                {
                    Crashed?.Invoke(e);
                }
                Interlocked.Decrement(ref queued);
            }
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            Interlocked.Increment(ref queued);
            queue.Add((d, state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrent)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Post(_ => { try { d(state); } finally { done.Set(); } }, null);
                done.Wait();
            }
        }

        /// <summary>Runs the action on the UI thread and waits for it.</summary>
        public void Run(Action action) => Send(_ => action(), null);

        public override SynchronizationContext CreateCopy() => this;

        public override void OperationStarted() => Interlocked.Increment(ref operations);

        public override void OperationCompleted() => Interlocked.Decrement(ref operations);
    }

    sealed class PlatformServices : IPlatformServices
    {
        readonly UiThread ui;

        public PlatformServices(UiThread ui)
        {
            this.ui = ui;
        }

        public bool IsInvokeRequired => !ui.IsCurrent;

        /// <summary>
        /// Always Light here, whereas the Android backend follows the device's dark-mode setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => ui.Post(_ => action(), null);

        public Ticker CreateTicker() => new PhoneTicker(ui);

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
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new HttpClient())
                return new MemoryStream(await client.GetByteArrayAsync(uri));
        }

        /// <summary>
        /// Throws here, whereas on Android the app gets its own isolated storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("no isolated storage on the stand-in phone");

        /// <summary>
        /// Only prints the URI; an Android phone hands it to another app to open.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine($"OPEN {uri}");

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => ui.Post(__ =>
            {
                if (!callback())
                    timer.Dispose();
            }, null), null, interval, interval);
        }

        public void QuitApplication() => Environment.Exit(0);

        /// <summary>
        /// Every view measures 100×20 whatever the view or constraints, whereas Android measures
        /// the native view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));
    }

    sealed class PhoneTicker : Ticker
    {
        readonly UiThread ui;
        Timer timer;

        public PhoneTicker(UiThread ui)
        {
            this.ui = ui;
        }

        protected override void EnableTimer() => timer = new Timer(_ => ui.Post(__ => SendSignals(), null), null, 16, 16);

        protected override void DisableTimer() => timer?.Dispose();
    }

    sealed class PhoneDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// One fixed 1080×1920 screen at scale 3, not a real device's metrics.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 3;
    }

    sealed class SystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// An empty dictionary, so the system styles the Android backend supplies (Device.Styles
        /// keys) are absent.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>Keeps Application.Properties in properties.json in the phone's data folder.</summary>
    sealed class PropertiesStore : IDeserializer
    {
        public static string File;

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            var properties = new Dictionary<string, object>();
            // Values come back as strings: a number or bool saved is read as its ToString text,
            // whereas the Xamarin.Forms store keeps each value's type.
            if (System.IO.File.Exists(File))
                foreach (var pair in JsonConvert.DeserializeObject<Dictionary<string, string>>(System.IO.File.ReadAllText(File)))
                    properties[pair.Key] = pair.Value;
            return Task.FromResult<IDictionary<string, object>>(properties);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            var values = new Dictionary<string, string>();
            foreach (var pair in properties)
                values[pair.Key] = pair.Value?.ToString();
            System.IO.File.WriteAllText(File, JsonConvert.SerializeObject(values, Formatting.Indented));
            return Task.CompletedTask;
        }
    }
}
