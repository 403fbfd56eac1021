using System.Threading.Tasks;
using Android.App;
using TennisUmpire.Client.Shared.Services;
using TennisUmpireXamarin.Droid;
using Xunit;

namespace TennisUmpire.Tests
{
    public class AppStartTests
    {
        [Fact]
        public async Task LaunchBuildsAppAndCreatesNotificationChannel()
        {
            AppHost.NewDataFolder();
            var app = await AppHost.LaunchAsync();

            Assert.NotNull(app.Container.Resolve<ICurrentMatchService>());
            Assert.True(NotificationManager.Channels.ContainsKey(MainActivity.PlayerUpdatesNotificationChannelId));
        }
    }
}
