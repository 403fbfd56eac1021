// Stands in for the push messaging client (Firebase.Messaging: the service base and RemoteMessage)
// and the notification hub client (WindowsAzure.Messaging.NotificationHub), which records each
// template registration for the host and hands back a generated registration id.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Android.App;
using Android.Content;

namespace Firebase.Messaging
{
    /// <summary>The host delivers messages and tokens by calling OnMessageReceived and OnNewToken.</summary>
    public class FirebaseMessagingService : Service
    {
        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }

        public virtual void OnNewToken(string token)
        {
        }
    }

    public class RemoteMessage : Java.Lang.Object
    {
        public RemoteMessage(IDictionary<string, string> data)
        {
            Data = data;
        }

        public IDictionary<string, string> Data { get; }
    }
}

namespace WindowsAzure.Messaging
{
    public class NotificationHub : Java.Lang.Object
    {
        public NotificationHub(string notificationHubPath, string connectionString, Context context)
        {
        }

        /// <summary>Host hook: every template registration made, in order.</summary>
        public static ConcurrentQueue<TemplateRegistration> Registrations { get; } = new ConcurrentQueue<TemplateRegistration>();

        public TemplateRegistration RegisterTemplate(string pnsHandle, string templateName, string template, params string[] tags)
        {
            var registration = new TemplateRegistration(Guid.NewGuid().ToString("N"), pnsHandle, templateName, template, tags);
            Registrations.Enqueue(registration);
            return registration;
        }
    }

    public class TemplateRegistration : Java.Lang.Object
    {
        internal TemplateRegistration(string registrationId, string pnsHandle, string name, string bodyTemplate, string[] tags)
        {
            RegistrationId = registrationId;
            PNSHandle = pnsHandle;
            Name = name;
            BodyTemplate = bodyTemplate;
            Tags = tags;
        }

        public string RegistrationId { get; }
        public string PNSHandle { get; }
        public string Name { get; }
        public string BodyTemplate { get; }
        public string[] Tags { get; }
    }
}
