/*
 * Registers the Android implementations of the app's platform services with the Prism container
 * used by App.
 */
using Billing;
using Prism.Ioc;
using TennisUmpire.Client.Shared.Services;
using TennisUmpireXamarin.Droid.Services;
using TennisUmpireXamarin.Services;

namespace TennisUmpireXamarin.Droid
{
    public class AndroidInitializer : global::Prism.IPlatformInitializer
    {
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // File and contacts helpers use Register, so each resolve gets a new instance; the
            // next three are singletons shared across the app.
            containerRegistry.Register<IFileHelper, AndroidFileHelper>();
            containerRegistry.Register<IContactsService, AndroidContactsService>();
            containerRegistry.RegisterSingleton<IPushNotificationService, AndroidPushNotificationService>();
            containerRegistry.RegisterSingleton<IHttpMessageHandlerFactory, AndroidHttpMessageHandlerFactory>();
            containerRegistry.RegisterSingleton<IUpgradeService, UpgradeService>();
        }
    }
}
