/*
 * Supplies the device's connectivity check to BaseBackgroundUploader, which gets the
 * pending-request service, logger and schema from the container.
 */
using Prism.Logging;
using TennisUmpire.Client.Shared.DataAccess;
using TennisUmpire.Client.Shared.Implementation;
using TennisUmpire.Client.Shared.Services;
using Xamarin.Essentials;

namespace TennisUmpireXamarin.Services
{
    /// <summary>
    /// Uploads the queued requests whenever the device has internet access.
    /// </summary>
    public class BackgroundUploader : BaseBackgroundUploader
    {
        public BackgroundUploader(IPendingRequestService pendingRequestService, ILogger logger, DataSchema dataSchema)
            : base(pendingRequestService, logger, dataSchema)
        {
        }

        protected override bool IsInternetAvailable()
        {
            // Only full internet access counts; local-only, constrained or unknown access returns
            // false.
            return Connectivity.NetworkAccess == NetworkAccess.Internet;
        }
    }
}
