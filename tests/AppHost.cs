using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Android.Content;
using Prism.Events;
using TennisUmpire.Client.Shared.DataAccess;
using TennisUmpireXamarin;
using TennisUmpireXamarin.Droid;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TennisUmpire.Tests
{
    /// <summary>
    /// Does the host's part: launches MainActivity as Android does, on a database folder of the
    /// test's own, and waits until the app has started.
    /// </summary>
    static class AppHost
    {
        static App _current;

        /// <summary>
        /// No test reaches the API client's built-in address: unless a test points it at a server,
        /// it is a closed port on this machine.
        /// </summary>
        [ModuleInitializer]
        internal static void PointApiAtThisMachine()
        {
            Environment.SetEnvironmentVariable("TENNIS_UMPIRE_API_URL", $"http://127.0.0.1:{FreePort()}");
        }

        /// <summary>A port nothing listens on right now.</summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// The app keeps its database in the user's documents folder, HOME/Documents here.
        /// </summary>
        public static string NewDataFolder()
        {
            var home = Path.Combine(Path.GetTempPath(), "tennis-umpire-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", home);
            return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        }

        /// <summary>
        /// The app launched before goes to sleep, as when its activity leaves the screen.
        /// </summary>
        public static async Task<App> LaunchAsync(Intent intent = null)
        {
            _current?.SendSleep();
            var activity = new MainActivity { Intent = intent ?? new Intent() };
            activity.PerformCreate(null);
            activity.PerformResume();
            var app = (App)Prism.PrismApplicationBase.Current;
            await WaitUntilAsync(() => app.Container.Resolve<DataSchema>().Initialized);
            // The rest of the start (push notifications, uploader) follows the database at once.
            await Task.Delay(100);
            return _current = app;
        }

        /// <summary>
        /// Collects what the app publishes on the event from now on.
        /// </summary>
        public static List<T> Listen<TEvent, T>(App app) where TEvent : PubSubEvent<T>, new()
        {
            var received = new List<T>();
            app.Container.Resolve<IEventAggregator>().GetEvent<TEvent>().Subscribe(received.Add);
            return received;
        }

        public static async Task WaitUntilAsync(Func<bool> condition)
        {
            for (var i = 0; i < 200 && !condition(); i++)
                await Task.Delay(25);
            Assert.True(condition());
        }
    }
}
