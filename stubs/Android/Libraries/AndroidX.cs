// Stands in for the AndroidX support calls: permission checks and requests (answered from what the
// host granted, requests recorded for the host), the notification builder, and the cursor loader
// that queries the contacts provider.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Database;
using Android.Provider;

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        /// <summary>Host hook: the permissions the user has granted the app.</summary>
        public static HashSet<string> GrantedPermissions { get; } = new HashSet<string>();

        public static Permission CheckSelfPermission(Context context, string permission) =>
            GrantedPermissions.Contains(permission) ? Permission.Granted : Permission.Denied;
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        /// <summary>
        /// Host hook: every permission request, in order. The host answers one by calling the
        /// activity's OnRequestPermissionsResult (and granting in ContextCompat.GrantedPermissions).
        /// </summary>
        public static ConcurrentQueue<(Activity Activity, string[] Permissions, int RequestCode)> PermissionRequests { get; } =
            new ConcurrentQueue<(Activity Activity, string[] Permissions, int RequestCode)>();

        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) =>
            PermissionRequests.Enqueue((activity, permissions, requestCode));
    }

    public static class NotificationCompat
    {
        public class Builder : Java.Lang.Object
        {
            private readonly string _channelId;
            private string _title;
            private string _text;
            private int _smallIcon;
            private bool _autoCancel;
            private bool _showWhen = true;
            private PendingIntent _contentIntent;

            public Builder(Context context, string channelId)
            {
                _channelId = channelId;
            }

            public Builder SetContentTitle(string title)
            {
                _title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                _text = text;
                return this;
            }

            public Builder SetSmallIcon(int icon)
            {
                _smallIcon = icon;
                return this;
            }

            public Builder SetAutoCancel(bool autoCancel)
            {
                _autoCancel = autoCancel;
                return this;
            }

            public Builder SetShowWhen(bool show)
            {
                _showWhen = show;
                return this;
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                _contentIntent = intent;
                return this;
            }

            public Notification Build() => new Notification
            {
                ChannelId = _channelId,
                ContentTitle = _title,
                ContentText = _text,
                SmallIcon = _smallIcon,
                AutoCancel = _autoCancel,
                ShowWhen = _showWhen,
                ContentIntent = _contentIntent,
            };
        }
    }
}

namespace AndroidX.Loader.Content
{
    /// <summary>Answers queries on the contacts URIs from ContactsContract.Contacts.DisplayNames.</summary>
    public class CursorLoader : Java.Lang.Object
    {
        private readonly Android.Net.Uri _uri;
        private readonly string[] _projection;

        public CursorLoader(Context context, Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            _uri = uri;
            _projection = projection ?? new[] { ContactsContract.Contacts.InterfaceConsts.DisplayName };
        }

        /// <summary>
        /// The contacts URI gives every contact; the filter URI plus a segment gives the contacts
        /// whose name, or a word of it, starts with the decoded segment (ignoring case). Any other
        /// URI gives no rows. The result is an ICursor.
        /// </summary>
        public Java.Lang.Object LoadInBackground()
        {
            var uri = _uri.ToString();
            var all = ContactsContract.Contacts.DisplayNames.Where(n => n != null).ToList();
            var filterUri = ContactsContract.Contacts.ContentFilterUri.ToString();
            IEnumerable<string> rows;
            if (uri == ContactsContract.Contacts.ContentUri.ToString())
                rows = all;
            else if (uri.StartsWith(filterUri, StringComparison.Ordinal))
            {
                var filter = Uri.UnescapeDataString(uri.Substring(filterUri.Length).TrimStart('/'));
                rows = all.Where(name => Matches(name, filter));
            }
            else
                rows = Enumerable.Empty<string>();
            return new NamesCursor(_projection, rows.ToList());
        }

        private static bool Matches(string name, string filter) =>
            filter.Length == 0
            || name.StartsWith(filter, StringComparison.OrdinalIgnoreCase)
            || name.Split(' ', StringSplitOptions.RemoveEmptyEntries).Any(word => word.StartsWith(filter, StringComparison.OrdinalIgnoreCase));

        /// <summary>One row per display name; columns other than the display name read as null.</summary>
        private sealed class NamesCursor : Java.Lang.Object, ICursor
        {
            private readonly string[] _columns;
            private readonly List<string> _names;
            private int _position = -1;

            public NamesCursor(string[] columns, List<string> names)
            {
                _columns = columns;
                _names = names;
            }

            public bool MoveToFirst()
            {
                _position = 0;
                return _names.Count > 0;
            }

            public bool MoveToNext()
            {
                _position++;
                return _position < _names.Count;
            }

            public int GetColumnIndex(string columnName) => Array.IndexOf(_columns, columnName);

            public string GetString(int columnIndex) =>
                _columns[columnIndex] == ContactsContract.Contacts.InterfaceConsts.DisplayName ? _names[_position] : null;

            public void Close()
            {
            }
        }
    }
}
