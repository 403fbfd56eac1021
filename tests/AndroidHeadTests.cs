/*
 * Starts the Android head through AppHost, each test on a new data folder, then drives its
 * platform entry points: launch intents, the link interceptor activity, permission results,
 * Firebase messages and tokens, the HTTP handler and the registered renderers. Each result is
 * checked in one of two places: app events, caught by lists from AppHost.Listen, or the stubs'
 * static records of started activities, posted notifications, contacts, permissions and hub
 * registrations. Those records are static and shared, so a test clears the ones it asserts on
 * before acting.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Ads;
using Android.Widget;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Firebase.Messaging;
using Prism.Events;
using TennisUmpire.Client.Shared.Events;
using TennisUmpire.Client.Shared.Services;
using TennisUmpireXamarin;
using TennisUmpireXamarin.Controls;
using TennisUmpireXamarin.Droid;
using TennisUmpireXamarin.Droid.DeepLinking;
using TennisUmpireXamarin.Droid.Services;
using TennisUmpireXamarin.Events;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Xunit;
using AndroidUri = Android.Net.Uri;

namespace TennisUmpire.Tests
{
    public class AndroidHeadTests
    {
        /// <summary>
        /// Subscribes to an app event as soon as MainActivity loads the app, before OnCreate goes on.
        /// </summary>
        static async Task<(App App, List<T> Received)> LaunchListeningAsync<TEvent, T>(Intent intent) where TEvent : PubSubEvent<T>, new()
        {
            // Stays null if ApplicationLoaded never fires, and the tuple then returns that null.
            // Subscribing inside the handler catches events the app raises during OnCreate, which
            // a Listen call made after LaunchAsync returns would miss.
            List<T> received = null;
            void Subscribe(Xamarin.Forms.Application app) => received = AppHost.Listen<TEvent, T>((App)app);
            FormsAppCompatActivity.ApplicationLoaded += Subscribe;
            try
            {
                return (await AppHost.LaunchAsync(intent), received);
            }
            finally
            {
                // ApplicationLoaded is a static event, so the handler is removed even when launch
                // throws. Otherwise later launches in other tests would keep subscribing to this
                // test's list.
                FormsAppCompatActivity.ApplicationLoaded -= Subscribe;
            }
        }

        [Fact]
        public async Task LaunchBuildsAppAndCreatesNotificationChannel()
        {
            AppHost.NewDataFolder();
            var app = await AppHost.LaunchAsync();

            // The launched app must also be the one Prism reports as current, and its container
            // must already resolve app services.
            Assert.Same(app, Prism.PrismApplicationBase.Current);
            Assert.NotNull(app.Container.Resolve<ICurrentMatchService>());
            Assert.True(NotificationManager.Channels.ContainsKey(MainActivity.PlayerUpdatesNotificationChannelId));
        }

        [Fact]
        public async Task MatchIdExtraInAnyCaseOpensLivePage()
        {
            AppHost.NewDataFolder();
            // The extra is put under "MATCHID" in capitals, and exactly one live-page navigation
            // carrying "m1" is expected.
            var (_, shown) = await LaunchListeningAsync<NavigateToLivePageEvent, string>(new Intent().PutExtra("MATCHID", "m1"));

            Assert.Equal(new[] { "m1" }, shown);
        }

        [Fact]
        public async Task IntentDataReachesAppOnceStarted()
        {
            AppHost.NewDataFolder();
            var link = "tennis-umpire://match/m2";
            var (app, shown) = await LaunchListeningAsync<NavigateToUrlEvent, Uri>(new Intent(Intent.ActionView, AndroidUri.Parse(link)));

            Assert.Equal(new[] { new Uri(link) }, shown);

            // After start-up, a deferred navigation goes straight through: the count is the launch
            // link plus this one, 1 + 1 = 2.
            app.DefferedNavigateToURLView(new Uri("tennis-umpire://player/p1"));
            Assert.Equal(2, shown.Count);
        }

        [Fact]
        public async Task LinkReachesMainActivityAndAppButSignInCallbackDoesNot()
        {
            AppHost.NewDataFolder();
            var app = await AppHost.LaunchAsync();
            var shown = AppHost.Listen<NavigateToUrlEvent, Uri>(app);
            // Emptied so that the single dequeue below can only see the activity the interceptor
            // starts.
            Context.StartedActivities.Clear();

            var link = "https://www.scorekeeper-app.example/match/live/m3";
            new UrlInterceptorActivity { Intent = new Intent(Intent.ActionView, AndroidUri.Parse(link)) }.PerformCreate(null);

            Assert.True(Context.StartedActivities.TryDequeue(out var started));
            Assert.Equal(typeof(MainActivity), started.ComponentType);
            Assert.Equal(link, started.Data.ToString());
            Assert.Equal(new[] { new Uri(link) }, shown);

            // A sign-in callback link must start no activity and raise no navigation, so the list
            // still holds only the earlier link.
            new UrlInterceptorActivity { Intent = new Intent(Intent.ActionView, AndroidUri.Parse("tennis-umpire://authentication-callback?access_token=t")) }.PerformCreate(null);
            Assert.Empty(Context.StartedActivities);
            Assert.Single(shown);
        }

        [Fact]
        public async Task ContactsNeedPermissionAndAreFilteredByName()
        {
            AppHost.NewDataFolder();
            var app = await AppHost.LaunchAsync();
            var contacts = app.Container.Resolve<IContactsService>();
            var granted = 0;
            app.Container.Resolve<IEventAggregator>().GetEvent<ContactsPermissionsGrantedEvent>().Subscribe(() => granted++);
            // These are static stub lists, filled fresh so the earlier tests' contacts and grants
            // don't leak in.
            Android.Provider.ContactsContract.Contacts.DisplayNames.Clear();
            Android.Provider.ContactsContract.Contacts.DisplayNames.AddRange(new[] { "Anna Smith", "Bob Jones", "Annette Lee" });
            ContextCompat.GrantedPermissions.Clear();
            ActivityCompat.PermissionRequests.Clear();

            // With no permission granted, search returns nothing, and the request returns false
            // and records a request for ReadContacts only.
            Assert.Empty(await contacts.FindContactsAsync("Ann"));
            Assert.False(contacts.RequestContactsPermission());
            Assert.True(ActivityCompat.PermissionRequests.TryDequeue(out var request));
            Assert.Equal(new[] { Manifest.Permission.ReadContacts }, request.Permissions);
            Assert.Equal(AndroidContactsService.ReadContactsRequestCode, request.RequestCode);

            // A denied result must not publish the granted event. Only the later granted result,
            // after the permission is really added, raises it once.
            request.Activity.OnRequestPermissionsResult(70, request.Permissions, new[] { Permission.Denied });
            Assert.Equal(0, granted);

            ContextCompat.GrantedPermissions.Add(Manifest.Permission.ReadContacts);
            request.Activity.OnRequestPermissionsResult(70, request.Permissions, new[] { Permission.Granted });
            Assert.Equal(1, granted);
            Assert.True(contacts.RequestContactsPermission());
            // "Ann" keeps "Anna Smith" and "Annette Lee" in their original order and drops "Bob
            // Jones", while the full list still has all 3.
            Assert.Equal(new[] { "Anna Smith", "Annette Lee" }, await contacts.FindContactsAsync("Ann"));
            Assert.Equal(3, (await contacts.GetContactsAsync()).Count);
        }

        [Fact]
        public async Task PushMessagesReachAppAndNotifications()
        {
            AppHost.NewDataFolder();
            var app = await AppHost.LaunchAsync();
            var updated = AppHost.Listen<LiveMatchUpdatedEvent, LiveMatchUpdatedData>(app);

            // A message with no MessageType is published as a live match update carrying its
            // MatchId.
            new FirebaseNotificationService().OnMessageReceived(new RemoteMessage(new Dictionary<string, string> { ["MatchId"] = "m4" }));
            Assert.Equal("m4", Assert.Single(updated).MatchId);

            // Cleared so that Last() is the notification posted for the MatchStarted message
            // below.
            NotificationManager.Posted.Clear();
            new FirebaseNotificationService().OnMessageReceived(new RemoteMessage(new Dictionary<string, string>
            {
                ["MessageType"] = "MatchStarted", ["MatchId"] = "m5", ["Title"] = "Started", ["Body"] = "A v B",
            }));
            var notification = NotificationManager.Posted.Last().Notification;
            Assert.Equal(("Started", "A v B"), (notification.ContentTitle, notification.ContentText));
            // The extra key is "matchId" here, so tapping the notification reopens MainActivity
            // with the match.
            Assert.Equal("m5", notification.ContentIntent.Intent.Extras.GetString("matchId"));
            Assert.Equal(typeof(MainActivity), notification.ContentIntent.Intent.ComponentType);
        }

        [Fact]
        public async Task SubscriptionsRegisterTemplatesOnceTokenExists()
        {
            AppHost.NewDataFolder();
            var app = await AppHost.LaunchAsync();
            // An empty stored token stands for having no push handle yet: both subscriptions must
            // still report success but register nothing.
            Xamarin.Essentials.Preferences.Set("GSMToken", string.Empty);
            var firebase = new FirebaseNotificationService();
            var push = app.Container.Resolve<IPushNotificationService>();

            Assert.True(await push.SubscribeToLiveMatchAsync("m6"));
            Assert.True(await push.SubscribeToUserIdAsync("u6"));
            // The pause gives any background registration time to appear before its absence is
            // asserted.
            await Task.Delay(200);
            Assert.DoesNotContain(WindowsAzure.Messaging.NotificationHub.Registrations, r => r.Tags.Contains("m6"));

            // Once a token arrives, the waiting subscriptions must register, one template per
            // subscription, so 2 registrations carry the new handle.
            firebase.OnNewToken("token-6");
            await AppHost.WaitUntilAsync(() => WindowsAzure.Messaging.NotificationHub.Registrations.Count(r => r.PNSHandle == "token-6") == 2);
            var registrations = WindowsAzure.Messaging.NotificationHub.Registrations.Where(r => r.PNSHandle == "token-6").ToList();
            Assert.Contains(registrations, r => r.Name == "live-update" && r.Tags.SequenceEqual(new[] { "m6" }));
            Assert.Contains(registrations, r => r.Name == "user-notifications" && r.Tags.SequenceEqual(new[] { "u6" }) && r.BodyTemplate.Contains("$(MatchId)"));
        }

        [Fact]
        public async Task HttpHandlerTurnsSocketErrorIntoNetworkConnectionException()
        {
            AppHost.NewDataFolder();
            var app = await AppHost.LaunchAsync();
            // The request to this port is expected to fail with a Java socket error that the
            // handler wraps as NetworkConnectionException.
            var port = AppHost.FreePort();

            using var client = new HttpClient(app.Container.Resolve<IHttpMessageHandlerFactory>().CreateHttpMessageHandler());
            var error = await Assert.ThrowsAsync<NetworkConnectionException>(() => client.GetAsync($"http://127.0.0.1:{port}/"));
            Assert.IsAssignableFrom<Java.Net.SocketException>(error.InnerException);
        }

        /// <summary>
        /// Builds the renderer registered for the element type with the application context. The
        /// cast throws if that renderer does not derive from TRenderer.
        /// </summary>
        static TRenderer Renderer<TRenderer>(Type elementType) =>
            (TRenderer)Activator.CreateInstance(Registrar.Registered.GetHandlerType(elementType), Android.App.Application.Context);

        [Fact]
        public async Task RenderersFollowTheirElements()
        {
            AppHost.NewDataFolder();
            await AppHost.LaunchAsync();

            var items = new ObservableCollection<string> { "Ann" };
            var box = new AutoCompleteTextBox { ItemsSource = items, Text = "A" };
            var autoComplete = Renderer<ViewRenderer<AutoCompleteTextBox, AutoCompleteTextView>>(typeof(AutoCompleteTextBox));
            autoComplete.SetElement(box);
            Assert.Equal("A", autoComplete.Control.Text);
            // Text syncs both ways: control edits reach the element and element changes reach the
            // control.
            autoComplete.Control.Text = "Bob";
            Assert.Equal("Bob", box.Text);
            box.Text = "Cy";
            Assert.Equal("Cy", autoComplete.Control.Text);
            // The adapter follows the ObservableCollection, so adding "Dan" shows in the list,
            // giving Ann and Dan.
            items.Add("Dan");
            var adapter = (ArrayAdapter<string>)autoComplete.Control.Adapter;
            Assert.Equal(new[] { "Ann", "Dan" }, Enumerable.Range(0, adapter.Count).Select(adapter.GetItem));
            // Detaching the element must also stop collection tracking: "Eve" is added afterwards,
            // yet the count stays at 2.
            autoComplete.SetElement(null);
            items.Add("Eve");
            Assert.Equal(2, adapter.Count);

            var ad = new AdMobControl { AdUnitId = "unit-1" };
            var adRenderer = Renderer<ViewRenderer<AdMobControl, AdView>>(typeof(AdMobControl));
            adRenderer.SetElement(ad);
            Assert.Equal("unit-1", adRenderer.Control.AdUnitId);
            // Changing AdUnitId on the element after attaching must update the live ad view too.
            ad.AdUnitId = "unit-2";
            Assert.Equal("unit-2", adRenderer.Control.AdUnitId);
            adRenderer.SetElement(null);

            var button = Renderer<ViewRenderer<Xamarin.Forms.Button, Android.Widget.Button>>(typeof(Xamarin.Forms.Button));
            button.SetElement(new Xamarin.Forms.Button());
            // The registered button renderer turns off Android's all-caps button text.
            Assert.False(button.Control.IsAllCaps);

            // Cell renderers are built without a context. GetCell gets null for both the recycled
            // view and the parent, and the test expects black text in the entry and switch cells.
            var entryCell = (EntryCellView)((CellRenderer)Activator.CreateInstance(Registrar.Registered.GetHandlerType(typeof(EntryCell)))).GetCell(new EntryCell(), null, null, Android.App.Application.Context);
            Assert.Equal(Color.Black.ToAndroid().ToArgb(), entryCell.EditText.CurrentTextColor);
            var switchCell = (SwitchCellView)((CellRenderer)Activator.CreateInstance(Registrar.Registered.GetHandlerType(typeof(SwitchCell)))).GetCell(new SwitchCell(), null, null, Android.App.Application.Context);
            Assert.Equal(Color.Black, switchCell.MainTextColor);
        }
    }
}
