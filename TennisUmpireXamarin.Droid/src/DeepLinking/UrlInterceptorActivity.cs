/*
 * Receives deep links for the app's custom scheme and for live-match web links. Authentication
 * callbacks are completed by the Xamarin.Essentials WebAuthenticatorCallbackActivity base class.
 * Every other link is forwarded to MainActivity along with its data, and the App also receives it
 * for navigation.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Media;
using Android.OS;
using Xamarin.Essentials;

namespace TennisUmpireXamarin.Droid.DeepLinking
{
    /// <summary>
    /// NoHistory keeps this activity off the back stack once it hands control on.
    /// </summary>
    [Activity(Label = "Tennis Umpire App", NoHistory = true, LaunchMode = LaunchMode.SingleTop, Exported = true)]
    [IntentFilter(
           new[] { Android.Content.Intent.ActionView },
           Categories = new[]
           {
                Android.Content.Intent.CategoryDefault,
                Android.Content.Intent.CategoryBrowsable
            },
            DataScheme = "tennis-umpire",
            DataHosts = new[] { "match", "player", "authentication-callback" })]
    [IntentFilter(
            new[] { Android.Content.Intent.ActionView },
            DataSchemes = new[] { "https", "http" },
            DataHost = "www.scorekeeper-app.example",
            DataPathPrefix = "/match/live/",
            Categories = new[]
            {
                Android.Content.Intent.CategoryDefault,
                Android.Content.Intent.CategoryBrowsable
            })]
    public class UrlInterceptorActivity : WebAuthenticatorCallbackActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            Android.Util.Log.Debug(nameof(UrlInterceptorActivity), $"{nameof(UrlInterceptorActivity)}.OnCreate");
            base.OnCreate(savedInstanceState);

            var uri = new Uri(Intent.Data.ToString());
            // Only the custom scheme uses authentication-callback as a host; web links carry the
            // site host and are always forwarded.
            if(uri.Host != "authentication-callback")
            {
                var intent = new Intent(this, typeof(MainActivity));
                // SingleTop with ClearTop reuses a running MainActivity and closes any activities
                // above it, so no second copy is started.
                intent.SetFlags(ActivityFlags.SingleTop | ActivityFlags.ClearTop);
                intent.SetData(Intent.Data);
                StartActivity(intent);

                var app = Prism.PrismApplicationBase.Current as App;
                // If Current is not an App, the cast gives null and only the forwarded intent
                // carries the link.
                app?.DefferedNavigateToURLView(uri);
            }
        }
    }
}
