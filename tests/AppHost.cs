using System;
using System.IO;
using System.Threading.Tasks;
using Android.Content;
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

        public static async Task<App> LaunchAsync(Intent intent = null)
        {
            var activity = new MainActivity { Intent = intent ?? new Intent() };
            activity.PerformCreate(null);
            activity.PerformResume();
            var app = (App)Prism.PrismApplicationBase.Current;
            await WaitUntilAsync(() => app.Container.Resolve<DataSchema>().Initialized);
            // The rest of the start (push notifications, uploader) follows the database at once.
            await Task.Delay(100);
            return app;
        }

        public static async Task WaitUntilAsync(Func<bool> condition)
        {
            for (var i = 0; i < 200 && !condition(); i++)
                await Task.Delay(25);
            Assert.True(condition());
        }
    }
}
