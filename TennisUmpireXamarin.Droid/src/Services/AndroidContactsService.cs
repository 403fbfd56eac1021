/*
 * Reads display names from the Android contacts provider, always after checking the READ_CONTACTS
 * permission. RequestContactsPermission returns true only when permission is already granted.
 * Otherwise it starts the system request on MainActivity and returns false at once, and the user's
 * answer goes to the activity's permission callback, not to the caller. Both lookups run
 * synchronously and hand back a completed task. They return an empty list when permission is
 * missing, and when any exception occurs they write its message to the console.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Database;
using Android.Provider;
using TennisUmpire.Client.Shared.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TennisUmpire.Client.Dialogs;
using AndroidX.Core.Content;
using AndroidX.Core.App;
using AndroidX.Loader.Content;
using AndroidApp = Android.App.Application;

namespace TennisUmpireXamarin.Droid.Services
{
    public class AndroidContactsService : IContactsService
    {
        private readonly IAppDialogService _dialogService;

        /// <summary>
        /// Passed as the request code so the permission result can be matched to this request.
        /// </summary>
        public const int ReadContactsRequestCode = 70;

        public AndroidContactsService(IAppDialogService dialogService)
        {
            _dialogService = dialogService;
        }
        public bool RequestContactsPermission()
        {
            var hasPermission = ContextCompat.CheckSelfPermission(AndroidApp.Context, Manifest.Permission.ReadContacts);
            if (hasPermission == Permission.Granted)
                return true;

            //Need to request access
            ActivityCompat.RequestPermissions(MainActivity.Instance, new string[]
            {
                Manifest.Permission.ReadContacts
            }, ReadContactsRequestCode);

            // False means not granted yet, not refused; the caller learns the outcome only from a
            // later check.
            return false;
        }

        public Task<List<string>> FindContactsAsync(string searchText)
        {
            var result = new List<string>();
            try
            {
                var hasPermission = ContextCompat.CheckSelfPermission(AndroidApp.Context, Manifest.Permission.ReadContacts);
                if (hasPermission == Permission.Granted)
                {
                    var uri = ContactsContract.Contacts.ContentFilterUri;
                    // Encoding keeps the search text as one path segment, for example "Ann Lee/x"
                    // becomes "Ann%20Lee%2Fx"; the provider then filters contacts by that text.
                    var uriString = Android.Net.Uri.Encode(searchText);
                    uri = Android.Net.Uri.WithAppendedPath(uri, uriString);
                    PopulateContacts(result, uri);
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }

            // The query has already run on the calling thread, so the returned task is already
            // complete.
            return Task.FromResult(result);
        }

        public Task<List<string>> GetContactsAsync()
        {
            var result = new List<string>();
            try
            {
                var hasPermission = ContextCompat.CheckSelfPermission(AndroidApp.Context, Manifest.Permission.ReadContacts);
                if (hasPermission == Permission.Granted)
                {
                    var uri = ContactsContract.Contacts.ContentUri;
                    PopulateContacts(result, uri);
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }

            return Task.FromResult(result);
        }

        /// <summary>
        /// Appends the display name of each row the URI returns to result, in cursor order, and may
        /// add null names.
        /// </summary>
        private static void PopulateContacts(List<string> result, Android.Net.Uri uri)
        {
            var projection = new[] { ContactsContract.Contacts.InterfaceConsts.DisplayName };
            var loader = new CursorLoader(AndroidApp.Context, uri, projection, null, null, null);
            // Calling LoadInBackground directly runs the query synchronously on the current
            // thread.
            var cursor = (ICursor)loader.LoadInBackground();
            // MoveToFirst is false when no rows match, so result is left unchanged.
            if (cursor.MoveToFirst())
            {
                do
                {
                    var name = cursor.GetString(cursor.GetColumnIndex(projection[0]));
                    result.Add(name);
                } while (cursor.MoveToNext());
            }
            cursor.Close();
        }
    }
}
