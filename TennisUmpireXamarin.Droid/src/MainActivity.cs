/*
 * Runs the Xamarin.Forms app as the Android launcher activity. OnCreate sets layouts and theme,
 * hooks process-wide exception logging, initializes Forms, Essentials and Syncfusion popups,
 * checks Google Play Services, builds App with the Android registrations, creates the notification
 * channel and loads the app. It then routes a matchId extra or a data URI to navigation. OnDestroy
 * unhooks the exception handlers. Permission results go to Essentials and, for the contacts
 * request, are published as an event through the container kept in OnCreate, so OnCreate must have
 * run first.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Common;
using Android.Gms.Common.Apis;
using Android.OS;
using Android.Provider;
using Android.Util;
using Firebase.Messaging;
using Newtonsoft.Json;
using Plugin.CurrentActivity;
using Prism;
using Prism.Ioc;
using System;
using Prism.Events;
using TennisUmpireXamarin;
using TennisUmpireXamarin.Events;
using TennisUmpireXamarin.Models;
using TennisUmpireXamarin.Services;
using TennisUmpireXamarin.Droid.Services;
using System.Threading.Tasks;
using Xamarin.Forms;
using Android.Widget;
using System.Text;
using Android.Media;
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms.Platform.Android;
using Android.Runtime;
using Java.Interop;
using System.ComponentModel;
using System.Linq.Expressions;
using TennisUmpire.Client.Shared.Services;

namespace TennisUmpireXamarin.Droid
{
    /// <summary>
    /// Portrait only; listing ScreenSize and Orientation in ConfigurationChanges makes Android hand
    /// those changes to the running activity instead of recreating it.
    /// </summary>
    [Activity(Label = "Tennis Umpire", Icon = "@mipmap/icon", Theme = "@style/SplashScreen", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : FormsAppCompatActivity
    {
        /// <summary>
        /// Set in OnCreate from the App's container; read when a contacts permission result
        /// arrives.
        /// </summary>
        private IContainerProvider _containerProvider;
        public const string _notificationTag = "MainActivity";
        /// <summary>
        /// Id of the channel created in CreateNotificationChannels.
        /// </summary>
        public const String PlayerUpdatesNotificationChannelId = "player_notifications";
        /// <summary>
        /// Set first thing in OnCreate, so it points at the most recently created activity.
        /// </summary>
        internal static MainActivity Instance { get; private set; }

        protected override void OnCreate(Bundle bundle)
        {
            Instance = this;
            // Tab bar and toolbar layouts must be assigned before base.OnCreate, which inflates
            // them; SetTheme replaces the SplashScreen theme named in the Activity attribute.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;
            base.SetTitle(Resource.String.application_name);
            base.SetTheme(Resource.Style.MainTheme);
            base.OnCreate(bundle);

            var domain = AppDomain.CurrentDomain;
            // The handlers below only write exceptions to the console, until OnDestroy removes them;
            // FirstChanceException logs every thrown exception, including ones caught later.
            domain.UnhandledException += Domain_UnhandledException;
            domain.FirstChanceException += Domain_FirstChanceException;

            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;

            Android.Runtime.AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironment_UnhandledExceptionRaiser;

            // Registers this activity with the current-activity plugin before Forms and App are
            // initialized.
            CrossCurrentActivity.Current.Init(this, bundle);

            // Flags only take effect when set before Forms.Init.
            Forms.SetFlags("AppTheme_Experimental");
            Forms.Init(this, bundle);
            global::Xamarin.Essentials.Platform.Init(this, bundle);

            Syncfusion.XForms.Android.PopupLayout.SfPopupLayoutRenderer.Init();

            // Checked before App is built; on a non-resolvable error the check also calls Finish,
            // but OnCreate carries on.
            IsPlayServicesAvailable = GetIsPlayServicesAvailable();

            PreventLinkerFromStrippingCommonLocalizationReferences();

            var app = new App(new AndroidInitializer());
            _containerProvider = app.Container;

            CreateNotificationChannels();

            LoadApplication(app);

            // Extras are scanned case-insensitively, so "matchId" and "MATCHID" both match; if
            // several keys match, the last one visited wins.
            string redirectToMatchId = null;
            if (Intent.Extras != null)
            {
                foreach (var key in Intent.Extras.KeySet())
                {
                    if (key != null)
                        if (string.Equals(key, "matchId", StringComparison.OrdinalIgnoreCase))
                        {
                            redirectToMatchId = Intent.Extras.GetString(key);
                        }
                }
            }

            // A match id takes precedence over a data URI, so at most one navigation is started.
            if (redirectToMatchId != null)
            {
                app.SendNavigateToLivePageEvent(redirectToMatchId);
                return;
            }
            else if (Intent.Data != null)
            {
                // The launch data is converted to a System.Uri and handed to App for deferred
                // navigation.
                var uri = new Uri(Intent.Data.ToString());
                app.DefferedNavigateToURLView(uri);
                return;
            }
        }

        /// <summary>
        /// Instantiates each System.Globalization calendar so the linker keeps these types; the
        /// variable's values are never read.
        /// </summary>
        private void PreventLinkerFromStrippingCommonLocalizationReferences()
        {
            System.Globalization.Calendar stringLocalizationReferencesToPreventStripping = new System.Globalization.ChineseLunisolarCalendar();
            stringLocalizationReferencesToPreventStripping = new System.Globalization.GregorianCalendar();
            stringLocalizationReferencesToPreventStripping = new System.Globalization.HebrewCalendar();
            stringLocalizationReferencesToPreventStripping = new System.Globalization.HijriCalendar();
            stringLocalizationReferencesToPreventStripping = new System.Globalization.JapaneseCalendar();
            stringLocalizationReferencesToPreventStripping = new System.Globalization.JapaneseLunisolarCalendar();
            stringLocalizationReferencesToPreventStripping = new System.Globalization.JulianCalendar();
            stringLocalizationReferencesToPreventStripping = new System.Globalization.KoreanCalendar();
            stringLocalizationReferencesToPreventStripping = new System.Globalization.KoreanLunisolarCalendar();
            stringLocalizationReferencesToPreventStripping = new System.Globalization.PersianCalendar();
            stringLocalizationReferencesToPreventStripping = new System.Globalization.TaiwanCalendar();
            stringLocalizationReferencesToPreventStripping = new System.Globalization.TaiwanLunisolarCalendar();
            stringLocalizationReferencesToPreventStripping = new System.Globalization.ThaiBuddhistCalendar();
            stringLocalizationReferencesToPreventStripping = new System.Globalization.UmAlQuraCalendar();
            // don't delete any lines above
        }

        /// <summary>
        /// Logs Java-side unhandled throwables; Handled is left unset, so default handling still
        /// follows.
        /// </summary>
        private void AndroidEnvironment_UnhandledExceptionRaiser(object sender, Android.Runtime.RaiseThrowableEventArgs e)
        {
            Console.WriteLine(e.Exception);
        }

        /// <summary>
        /// Only logs; SetObserved is not called.
        /// </summary>
        private void TaskScheduler_UnobservedTaskException(object sender, System.Threading.Tasks.UnobservedTaskExceptionEventArgs e)
        {
            Console.WriteLine(e.Exception);
        }

        /// <summary>
        /// Fires for every thrown exception, including those later caught, so output can be noisy.
        /// </summary>
        private void Domain_FirstChanceException(object sender, System.Runtime.ExceptionServices.FirstChanceExceptionEventArgs e)
        {
            Console.WriteLine(e.Exception);
        }

        private void Domain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Console.WriteLine(e.ExceptionObject);
        }

        protected override void OnResume()
        {
            base.OnResume();
            Xamarin.Essentials.Platform.OnResume();
        }

        protected override void OnDestroy()
        {
            // These are static events holding references to this activity; unsubscribing lets a
            // destroyed activity be collected and avoids double logging when a new instance
            // subscribes again in OnCreate.
            AppDomain.CurrentDomain.UnhandledException -= Domain_UnhandledException;
            AppDomain.CurrentDomain.FirstChanceException -= Domain_FirstChanceException;
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException -= TaskScheduler_UnobservedTaskException;
            Android.Runtime.AndroidEnvironment.UnhandledExceptionRaiser -= AndroidEnvironment_UnhandledExceptionRaiser;
            base.OnDestroy();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Essentials needs the result to complete permission requests it started itself.
            global::Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            // The request code must match the one used when contacts permission is asked.
            if (requestCode == AndroidContactsService.ReadContactsRequestCode)
            {
                // True when at least one entry is Granted; for example results [Denied, Granted]
                // still publish the event, while an empty array publishes nothing.
                var permissionsGranted = false;
                foreach(var result in grantResults)
                {
                    if (result == Android.Content.PM.Permission.Granted)
                        permissionsGranted = true;
                }

                if (permissionsGranted)
                {
                    // Depends on _containerProvider having been set in OnCreate.
                    IEventAggregator eventAggregator = _containerProvider.Resolve<IEventAggregator>();
                    eventAggregator.GetEvent<ContactsPermissionsGrantedEvent>().Publish();
                }
            }
        }

        public bool IsPlayServicesAvailable { get; private set; }

        /// <summary>
        /// Returns true only for ConnectionResult.Success. A user-resolvable error is only logged;
        /// any other error is logged and the activity is finished, yet false is still returned.
        /// </summary>
        private bool GetIsPlayServicesAvailable()
        {
            int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
            if (resultCode != ConnectionResult.Success)
            {
                if (GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
                    Log.Debug(_notificationTag, GoogleApiAvailability.Instance.GetErrorString(resultCode));
                else
                {
                    Log.Debug(_notificationTag, "This device is not supported");
                    Finish();
                }
                return false;
            }
            else
            {
                Log.Debug(_notificationTag, "Google Play Services is available.");
                return true;
            }
        }

        void CreateNotificationChannels()
        {
            // Notification channels exist from API 26 (Android 8.0); earlier versions skip this.
            if ((int)Build.VERSION.SdkInt < 26)
                return;

            var playerChannelName = "Player";
            var playerChannelDescription = "Notifications about followed players";
            var playerChannel = new NotificationChannel(PlayerUpdatesNotificationChannelId, playerChannelName, NotificationImportance.Default)
            {
                Description = playerChannelDescription
            };
            // Creating a channel whose id already exists does not duplicate it, so running this on
            // every OnCreate is harmless.
            var notificationManager = (NotificationManager)GetSystemService(Android.Content.Context.NotificationService);
            notificationManager.CreateNotificationChannel(playerChannel);
        }
    }
}
