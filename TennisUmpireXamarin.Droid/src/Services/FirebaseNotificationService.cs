/*
 * An Android Firebase messaging service that receives FCM messages and token updates and registers
 * message templates with an Azure Notification Hub. Incoming message data is copied into a
 * case-insensitive dictionary and raised through the static PushNotificationReceived event. The
 * token is stored in Preferences and reloaded by each new instance. Template subscriptions build
 * up in a static shared list, and under a lock on that list each send registers the entries the
 * list returns as new, but only once a token exists. The static Instance is set by the
 * constructor, so Android's own instance or one built on demand serves callers.
 */
using Android.App;
using Android.Content;
using Android.Util;
using Firebase.Messaging;
using System;
using System.Collections.Generic;
using TennisUmpire.Client.Shared;
using Xamarin.Essentials;
using NotificationCompat = AndroidX.Core.App.NotificationCompat;

namespace TennisUmpireXamarin.Droid.Services
{
    public delegate void PushNotificationReceivedHandler(object sender, IDictionary<string, string> parameters);


    [Service(Exported = false)]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class FirebaseNotificationService : FirebaseMessagingService
    {
        const string _tag = "FirebaseNotificationService";

        public const string ListenConnectionString = "Endpoint=sb://your-namespace.servicebus.windows.net/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=<your-listen-access-key>";
        public const string NotificationHubName = "<your-notification-hub-name>";

        // Shared by all instances and also used as the lock object for every registration pass.
        private static readonly NotificationHubRegistrations _registrations = new NotificationHubRegistrations();

        // Created on the first registration pass that has a token, then reused.
        private static WindowsAzure.Messaging.NotificationHub _hub = null;


        private static FirebaseNotificationService _instance;
        public static FirebaseNotificationService Instance
        {
            get
            {
                if (_instance == null)
                    new FirebaseNotificationService();

                return _instance;
            }
        }

        string _token;

        public FirebaseNotificationService()
        {
            _instance = this;
            // Starts empty until OnNewToken has stored a token at least once.
            _token = Preferences.Get("GSMToken", string.Empty);
        }

        public override void OnMessageReceived(RemoteMessage message)
        {
            Log.Debug(_tag, "OnMessageReceived");
            // The templates send MatchId, MessageType, Title and Body; readers look them up in any case.
            var data = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (message.Data != null)
            {
                foreach (var d in message.Data)
                {
                    // Keys that differ only by case are duplicates in this dictionary, and Add
                    // throws ArgumentException for a duplicate.
                    data.Add(d.Key, d.Value);
                }
            }

            // Raised on the thread FCM uses for delivery, which is not the UI thread.
            OnPushNotificationReceived(data);
        }
        // Always uses notification id 0, so each new notification replaces the one before. Errors
        // are logged.
        public void SendNotification(string title, string messageBody, string messageType, string matchId)
        {
            try
            {
                var intent = new Intent(this, typeof(MainActivity));

                if (!string.IsNullOrEmpty(messageType))
                    intent.PutExtra("messageType", messageType);
                if (!string.IsNullOrEmpty(matchId))
                    intent.PutExtra("matchId", matchId);

                intent.AddFlags(ActivityFlags.ClearTop);

                // OneShot lets the pending intent fire only once; tapping the notification opens
                // MainActivity with the extras.
                var pendingIntent = PendingIntent.GetActivity(this, 0, intent, PendingIntentFlags.OneShot);

                // On Android 8 and later a notification is shown only if MainActivity has created
                // this channel.
                var notificationBuilder = new NotificationCompat.Builder(this, MainActivity.PlayerUpdatesNotificationChannelId)

                    .SetContentTitle(title)
                    .SetSmallIcon(Resource.Drawable.ball_48)
                    .SetContentText(messageBody)
                    .SetAutoCancel(true)
                    .SetShowWhen(false)
                    .SetContentIntent(pendingIntent);

                var notificationManager = NotificationManager.FromContext(this);

                notificationManager.Notify(0, notificationBuilder.Build());
            }
            catch (Exception ex)
            {
                Log.Debug(_tag, ex.ToString());
            }

        }
        public static event PushNotificationReceivedHandler PushNotificationReceived;

        private static void OnPushNotificationReceived(IDictionary<string, string> parameters)
        {
            // Passes Instance as sender, which creates an instance if none exists yet.
            PushNotificationReceived?.Invoke(Instance, parameters);
        }

        public override void OnNewToken(string token)
        {
            _token = token;
            // Stored so a later instance starts with this token, and then any pending templates
            // are registered.
            Preferences.Set("GSMToken", _token);
            lock (_registrations)
                SendRegistrationToServer();
        }
        // Callers must hold the lock on _registrations.
        void SendRegistrationToServer()
        {
            // Templates added before a token exists stay in the shared list; OnNewToken runs this
            // pass again once a token arrives.
            if (string.IsNullOrEmpty(_token))
            {
                var logger = CommonServiceLocator.ServiceLocator.Current.GetInstance<Prism.Logging.ILogger>();
                logger.Warn("FirebaseInstanceId token is null");
                return;
            }

            try
            {
                if (_hub == null)
                    _hub = new WindowsAzure.Messaging.NotificationHub(NotificationHubName, FirebaseNotificationService.ListenConnectionString, MainActivity.Instance);

                var newRegistrations = _registrations.GetNewRegistrations();
                foreach (var registrationData in newRegistrations)
                {
                    var azureNotificationId = _hub.RegisterTemplate(_token, registrationData.TemplateName, registrationData.Template, registrationData.Tags.ToArray()).RegistrationId;
                    // Set only after RegisterTemplate returns; an exception ends the loop, so
                    // later entries stay unmarked.
                    registrationData.Registerd = true;
                    Log.Debug(_tag, azureNotificationId);
                }
            }
            catch (Exception ex)
            {
                var logger = CommonServiceLocator.ServiceLocator.Current.GetInstance<Prism.Logging.ILogger>();
                logger.Report(ex);
            }
        }

        // Subscriptions call this from pool threads; one at a time keeps the shared list whole.
        public void SendRegistrationToServer(string templateName, string template, string[] tags)
        {
            lock (_registrations)
            {
                // Added first, so the template stays in the list even when this pass cannot
                // register it.
                _registrations.AddTemplate(templateName, template, tags);
                SendRegistrationToServer();
            }
        }
    }


}
