// Stands in for the Android platform services behind Xamarin.Forms (Device.PlatformServices and the
// system resources): the UI thread is the caller's thread, timers run on the thread pool, named
// sizes are Android's usual ones, and Device.OpenUri starts a view intent.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    internal sealed class AndroidPlatformServices : IPlatformServices
    {
        private static readonly HttpClient s_http = new HttpClient();

        public bool IsInvokeRequired => false;

        /// <summary>
        /// Always Light in this stub, whereas Xamarin.Forms on Android reads the theme from the
        /// device's night mode setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Runs the action at once on the calling thread, unlike Xamarin.Forms on Android, which
        /// posts it to the main looper to run later.
        /// </summary>
        public void BeginInvokeOnMainThread(Action action) => action();

        public Ticker CreateTicker() => new TimerTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) =>
            Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 12,
            NamedSize.Large => 18,
            NamedSize.Body => 16,
            NamedSize.Caption => 12,
            NamedSize.Header => 96,
            NamedSize.Subtitle => 16,
            NamedSize.Title => 24,
            _ => 14,
        };

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await s_http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
        }

        public IIsolatedStorageFile GetUserStoreForApplication() =>
            throw new NotSupportedException("The stand-in has no isolated storage.");

        public void OpenUriAction(Uri uri) =>
            global::Android.App.Application.Context.StartActivity(new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(uri.AbsoluteUri)));

        /// <summary>Calls back after each interval until the callback returns false.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback) => _ = RunTimerAsync(interval, callback);

        private static async Task RunTimerAsync(TimeSpan interval, Func<bool> callback)
        {
            do
                await Task.Delay(interval).ConfigureAwait(false);
            while (callback());
        }

        public void QuitApplication()
        {
        }

        /// <summary>
        /// Always a zero size in this stub; Xamarin.Forms on Android measures the native view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(0, 0));

        /// <summary>Ticks about 60 times a second while animations run.</summary>
        private sealed class TimerTicker : Ticker
        {
            private Timer _timer;

            protected override void EnableTimer() => _timer = new Timer(_ => SendSignals(), null, 0, 16);

            protected override void DisableTimer()
            {
                _timer?.Dispose();
                _timer = null;
            }
        }
    }

    /// <summary>No device styles: an empty dictionary.</summary>
    internal sealed class AndroidSystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
