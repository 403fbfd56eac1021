/*
 * Registers the shared client services and this app's own implementations in the Prism container,
 * then runs the app's life cycle against them. OnInitialized sets the colour resources and exposes
 * the container through ServiceLocator. OnStart opens the local database, starts push
 * notifications and the uploader, and only then marks the app as started. `_started` and
 * `_deferredUri`, guarded by `_startLock`, are shared between OnStart and
 * DefferedNavigateToURLView, so a link that comes in early is held until start finishes. Sleep and
 * resume suspend and resume the uploader, and navigation requests reach the pages as
 * event-aggregator events.
 */
using System;
using CommonServiceLocator;
using Prism;
using Prism.Events;
using Prism.Ioc;
using Prism.Logging;
using TennisUmpire.Client.Dialogs;
using TennisUmpire.Client.Settings;
using TennisUmpire.Client.Shared;
using TennisUmpire.Client.Shared.DataAccess;
using TennisUmpire.Client.Shared.Services;
using TennisUmpireXamarin.Events;
using TennisUmpireXamarin.Models;
using TennisUmpireXamarin.Services;
using Xamarin.Forms;

namespace TennisUmpireXamarin
{
    /// <summary>
    /// Composition root of the app: registers the shared client services and the app's own
    /// implementations, and starts the local store, push notifications and the uploader.
    /// </summary>
    public class App : PrismApplicationBase
    {
        /// <summary>
        /// Guards `_started` and `_deferredUri`, which OnStart and DefferedNavigateToURLView can
        /// reach from different threads.
        /// </summary>
        private readonly object _startLock = new object();
        /// <summary>
        /// Set only at the end of OnStart, after the database, push service and uploader are
        /// started; until then, links are held rather than published.
        /// </summary>
        private bool _started;
        /// <summary>
        /// Cleared by OnStart when it takes the held link, so that link is published once.
        /// </summary>
        private Uri _deferredUri;

        public App(IPlatformInitializer initializer) : base(initializer)
        {
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // The shared client registrations run first; the app's own registrations follow.
            ClientBootstrapper.Run(containerRegistry);

            // Singletons, so every data access class gets one connection and OnStart checks the
            // same DataSchema instance that it initialized.
            containerRegistry.RegisterSingleton<ISQLiteDbConnection, SQLiteDbConnection>();
            containerRegistry.RegisterSingleton<DataSchema>();
            containerRegistry.RegisterSingleton<LastMatchDataAccess>();
            containerRegistry.RegisterSingleton<MatchDataAccess>();
            containerRegistry.RegisterSingleton<MatchRulesDataAccess>();
            containerRegistry.RegisterSingleton<PendingRequestDataAccess>();
            containerRegistry.RegisterSingleton<PlayersDataAccess>();

            containerRegistry.RegisterSingleton<ILogger, ConsoleLogger>();
            containerRegistry.RegisterSingleton<IAuthenticatedIdentityService, AuthenticatedIdentityService>();
            containerRegistry.RegisterSingleton<IAuthenticationService, AuthenticationService>();
            containerRegistry.RegisterSingleton<IBackgroundUploader, BackgroundUploader>();
            containerRegistry.RegisterSingleton<IAppSettings, AppSettings>();
            // Not a singleton: each resolve builds a new dialog service.
            containerRegistry.Register<IAppDialogService, AppDialogService>();
        }

        protected override void OnInitialized()
        {
            // ThemeHelper.GetThemedColor appends "Dark" under the dark theme, so each colour needs
            // both keys; for example, "textColor" resolves to White in dark mode.
            Resources = new ResourceDictionary
            {
                ["textColor"] = Color.Black,
                ["textColorDark"] = Color.White
            };
            // Lets objects that the container does not build resolve services from it through
            // ServiceLocator.
            ServiceLocator.SetLocatorProvider(() => new ContainerServiceLocator(Container));
        }

        protected override async void OnStart()
        {
            var dataSchema = Container.Resolve<DataSchema>();
            await dataSchema.InitDatabaseAsync();
            // A failed initialization only logs a warning; start goes on to push and the uploader.
            if (!dataSchema.Initialized)
            {
                Container.Resolve<ILogger>().Warn("The local database could not be initialized");
            }

            await Container.Resolve<IPushNotificationService>().InitAsync();
            Container.Resolve<IBackgroundUploader>().Start();

            Uri deferredUri;
            // The flag is set and the held link taken in one locked step, so a link arriving
            // concurrently is either stored here first or sees `_started` and publishes itself; it
            // is neither lost nor published twice.
            lock (_startLock)
            {
                _started = true;
                deferredUri = _deferredUri;
                _deferredUri = null;
            }
            // Published outside the lock, so subscribers never run while the lock is held.
            if (deferredUri != null)
            {
                PublishNavigateToUrl(deferredUri);
            }
        }

        /// <summary>
        /// Uploads pause while the app is in the background and continue in OnResume.
        /// </summary>
        protected override void OnSleep()
        {
            Container.Resolve<IBackgroundUploader>().Suspend();
        }

        protected override void OnResume()
        {
            Container.Resolve<IBackgroundUploader>().Resume();
        }

        public void SendNavigateToLivePageEvent(string matchId)
        {
            Container.Resolve<IEventAggregator>().GetEvent<NavigateToLivePageEvent>().Publish(matchId);
        }

        /// <summary>
        /// A link that arrives before the app has started is kept and published once it has; only
        /// the latest one is kept.
        /// </summary>
        public void DefferedNavigateToURLView(Uri uri)
        {
            lock (_startLock)
            {
                // Before start, a new link overwrites any held one.
                if (!_started)
                {
                    _deferredUri = uri;
                    return;
                }
            }
            // Once started, the link is published at once, outside the lock.
            PublishNavigateToUrl(uri);
        }

        private void PublishNavigateToUrl(Uri uri)
        {
            Container.Resolve<IEventAggregator>().GetEvent<NavigateToUrlEvent>().Publish(uri);
        }
    }
}
