// Stands in for Xamarin.Essentials' web sign-in (WebAuthenticator, WebAuthenticatorResult,
// WebAuthenticatorCallbackActivity). AuthenticateAsync opens the sign-in page as a view intent
// (recorded in Context.StartedActivities) and waits; the callback activity completes it with the
// query and fragment values of the callback link the host delivers.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class WebAuthenticator
    {
        private static readonly object s_lock = new object();
        private static TaskCompletionSource<WebAuthenticatorResult> s_pending;
        private static Uri s_callbackUrl;

        /// <summary>A new call cancels one still waiting.</summary>
        public static Task<WebAuthenticatorResult> AuthenticateAsync(Uri url, Uri callbackUrl)
        {
            var pending = new TaskCompletionSource<WebAuthenticatorResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            lock (s_lock)
            {
                s_pending?.TrySetCanceled();
                s_pending = pending;
                s_callbackUrl = callbackUrl;
            }
            Application.Context.StartActivity(new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(url.AbsoluteUri)));
            return pending.Task;
        }

        /// <summary>Completes the waiting call when the link has the callback's scheme and host; ignores it otherwise.</summary>
        internal static void OnCallback(Uri uri)
        {
            TaskCompletionSource<WebAuthenticatorResult> pending;
            lock (s_lock)
            {
                if (s_pending == null
                    || !string.Equals(uri.Scheme, s_callbackUrl.Scheme, StringComparison.OrdinalIgnoreCase)
                    || !string.Equals(uri.Host, s_callbackUrl.Host, StringComparison.OrdinalIgnoreCase))
                    return;
                pending = s_pending;
                s_pending = null;
            }
            pending.TrySetResult(new WebAuthenticatorResult(uri));
        }
    }

    public class WebAuthenticatorResult
    {
        /// <summary>Takes the values of the query, then of the fragment.</summary>
        public WebAuthenticatorResult(Uri uri)
        {
            foreach (var part in new[] { uri.Query.TrimStart('?'), uri.Fragment.TrimStart('#') })
            {
                foreach (var pair in part.Split('&', StringSplitOptions.RemoveEmptyEntries))
                {
                    var separator = pair.IndexOf('=');
                    var key = Uri.UnescapeDataString(separator < 0 ? pair : pair.Substring(0, separator));
                    Properties[key] = separator < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(separator + 1));
                }
            }
        }

        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();

        public string AccessToken => Get("access_token");

        public string Get(string key) => Properties.TryGetValue(key, out var value) ? value : null;
    }

    /// <summary>The activity that receives the sign-in callback link.</summary>
    public abstract class WebAuthenticatorCallbackActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            if (Intent?.Data != null && Uri.TryCreate(Intent.Data.ToString(), UriKind.Absolute, out var uri))
                WebAuthenticator.OnCallback(uri);
            Finish();
        }
    }
}
