// Stands in for the notification part of Android.App: channels, the notification manager (which
// records what is posted, for the host), Notification and PendingIntent.
using System;
using System.Collections.Concurrent;
using Android.Content;

namespace Android.App
{
    public enum NotificationImportance
    {
        Default = 3,
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public string Description { get; set; }
    }

    /// <summary>What NotificationCompat.Builder built.</summary>
    public class Notification : Java.Lang.Object
    {
        public string ChannelId { get; internal set; }
        public string ContentTitle { get; internal set; }
        public string ContentText { get; internal set; }
        public int SmallIcon { get; internal set; }
        public bool AutoCancel { get; internal set; }
        public bool ShowWhen { get; internal set; }
        /// <summary>What tapping the notification sends.</summary>
        public PendingIntent ContentIntent { get; internal set; }
    }

    /// <summary>One manager for the whole device.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        private static readonly NotificationManager s_instance = new NotificationManager();

        private NotificationManager()
        {
        }

        /// <summary>Host hook: every Notify call, in order (a later post with the same id replaces the shown one on a device).</summary>
        public static ConcurrentQueue<(int Id, Notification Notification)> Posted { get; } = new ConcurrentQueue<(int Id, Notification Notification)>();

        /// <summary>Host hook: the channels created, by id.</summary>
        public static ConcurrentDictionary<string, NotificationChannel> Channels { get; } = new ConcurrentDictionary<string, NotificationChannel>();

        public static NotificationManager FromContext(Context context) => s_instance;

        public void Notify(int id, Notification notification) => Posted.Enqueue((id, notification));

        /// <summary>Creating a channel with an existing id updates it rather than adding another.</summary>
        public void CreateNotificationChannel(NotificationChannel channel) => Channels[channel.Id] = channel;
    }

    public sealed class PendingIntent : Java.Lang.Object
    {
        private readonly Context _context;

        private PendingIntent(Context context, Intent intent)
        {
            _context = context;
            Intent = intent;
        }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new PendingIntent(context, intent);

        /// <summary>Host hook: the intent a tap starts.</summary>
        public Intent Intent { get; }

        /// <summary>What a tap does: starts the activity.</summary>
        public void Send() => _context.StartActivity(Intent);
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 0x40000000,
    }
}
