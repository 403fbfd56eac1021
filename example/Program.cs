// Does Android's part for the app: launches MainActivity as the launcher, a notification tap or a link
// does, then delivers the host events read from standard input, one a line, and prints what the host
// shows (log lines, started activities, posted notifications, permission requests) and what the app is
// asked to show.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Firebase.Messaging;
using Prism.Events;
using TennisUmpire.Client.Shared.DataAccess;
using TennisUmpire.Client.Shared.Events;
using TennisUmpireXamarin;
using TennisUmpireXamarin.Droid;
using TennisUmpireXamarin.Droid.DeepLinking;
using TennisUmpireXamarin.Droid.Services;
using TennisUmpireXamarin.Events;
using Xamarin.Forms.Platform.Android;

// Subscribed when the application is loaded, before MainActivity starts it, so events published
// during start, such as a link held until start, are printed.
FormsAppCompatActivity.ApplicationLoaded += application =>
{
    var events = ((App)application).Container.Resolve<IEventAggregator>();
    events.GetEvent<NavigateToLivePageEvent>().Subscribe(id => Console.WriteLine($"app: live page of match {id}"));
    events.GetEvent<NavigateToUrlEvent>().Subscribe(uri => Console.WriteLine($"app: link {uri}"));
    events.GetEvent<LiveMatchUpdatedEvent>().Subscribe(data => Console.WriteLine($"app: live match {data.MatchId} updated"));
    events.GetEvent<ContactsPermissionsGrantedEvent>().Subscribe(() => Console.WriteLine("app: contacts permission granted"));
};

var launch = new Intent();
// "matchId=42" puts an extra "matchId" with value "42", and the prefix is matched
// case-insensitively; any other argument becomes the intent data, and no argument gives a plain
// launcher intent.
if (args.Length > 0 && args[0].StartsWith("matchId=", StringComparison.OrdinalIgnoreCase))
    launch.PutExtra("matchId", args[0].Substring("matchId=".Length));
else if (args.Length > 0)
    launch.SetData(Android.Net.Uri.Parse(args[0]));

// The intent must be set before PerformCreate, which reads it.
var mainActivity = new MainActivity { Intent = launch };
// Null means no saved state, as on a fresh launch.
mainActivity.PerformCreate(null);
mainActivity.PerformResume();
// Host events are delivered once the app is up: its start opens the database, then the push service.
var app = (App)Prism.PrismApplicationBase.Current;
// Polls until OnStart has finished its first step on the same singleton schema.
while (!app.Container.Resolve<DataSchema>().Initialized)
    Thread.Sleep(25);
// Gives the rest of OnStart (push service, uploader and held link) time to run, since nothing
// signals when it ends.
Thread.Sleep(100);
// Prints whatever launch and start have already produced.
ShowHost();

string line;
while ((line = Console.ReadLine()) != null)
{
    // Each event needs a name and at least one argument; a bare "link" line is skipped without
    // output.
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length < 2)
        continue;
    switch (words[0])
    {
        case "link":
            // Each link gets a new interceptor activity, created with a VIEW intent as a browser
            // would send it.
            new UrlInterceptorActivity { Intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(words[1])) }.PerformCreate(null);
            break;
        case "token":
            new FirebaseNotificationService().OnNewToken(words[1]);
            break;
        case "push":
            // "push title=Hi matchId=3" gives {title: Hi, matchId: 3}; each word splits at its
            // first '=', a word without '=' maps to an empty string, and a repeated key makes
            // ToDictionary throw.
            var data = words.Skip(1).Select(w => w.Split('=', 2)).ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : string.Empty);
            new FirebaseNotificationService().OnMessageReceived(new RemoteMessage(data));
            break;
        case "permission":
            // "permission 5 granted" grants; any other third word, or none, denies.
            var granted = words.Length > 2 && words[2] == "granted";
            // Recorded before the callback, so a permission check made inside it sees the grant; a
            // denial leaves earlier grants in place.
            if (granted)
                ContextCompat.GrantedPermissions.Add(Manifest.Permission.ReadContacts);
            // A request code that is not a number makes int.Parse throw and ends the loop.
            mainActivity.OnRequestPermissionsResult(int.Parse(words[1]), new[] { Manifest.Permission.ReadContacts }, new[] { granted ? Permission.Granted : Permission.Denied });
            break;
        default:
            // An unknown event is reported, and the host queues are still printed after it.
            Console.WriteLine($"host: unknown event {words[0]}");
            break;
    }
    ShowHost();
}

// Drains each queue, so each record prints once, grouped by kind rather than in the order it
// happened.
static void ShowHost()
{
    while (Context.StartedActivities.TryDequeue(out var intent))
        Console.WriteLine($"host: started {intent.ComponentType?.Name ?? intent.Action} {intent.Data}{Extras(intent)}");
    while (NotificationManager.Posted.TryDequeue(out var posted))
        Console.WriteLine($"host: notification {posted.Id} \"{posted.Notification.ContentTitle}\" \"{posted.Notification.ContentText}\", tap opens {posted.Notification.ContentIntent.Intent.ComponentType.Name}{Extras(posted.Notification.ContentIntent.Intent)}");
    while (ActivityCompat.PermissionRequests.TryDequeue(out var request))
        Console.WriteLine($"host: permission request {request.RequestCode} for {string.Join(", ", request.Permissions)}");
    while (WindowsAzure.Messaging.NotificationHub.Registrations.TryDequeue(out var registration))
        Console.WriteLine($"host: hub registration {registration.RegistrationId} {registration.Name} [{string.Join(", ", registration.Tags)}]");
}

// Empty when the intent has no extras; otherwise it gives " key=value" pairs joined by spaces,
// such as " matchId=42".
static string Extras(Intent intent) =>
    intent.Extras == null ? string.Empty : " " + string.Join(" ", intent.Extras.KeySet().Select(k => $"{k}={intent.Extras.GetString(k)}"));
