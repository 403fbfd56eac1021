// Stands in for Android.Gms: the mobile services availability check (Android.Gms.Common; the
// stand-in device has the services) and the ads banner view (Android.Gms.Ads; no ad is fetched).
using Android.Content;
using Android.Views;

namespace Android.Gms.Common
{
    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        private GoogleApiAvailability()
        {
        }

        public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;

        public bool IsUserResolvableError(int errorCode) => false;

        public string GetErrorString(int errorCode) =>
            errorCode == ConnectionResult.Success ? "SUCCESS" : $"UNKNOWN_ERROR_CODE({errorCode})";
    }

    public class ConnectionResult : Java.Lang.Object
    {
        public const int Success = 0;
    }
}

namespace Android.Gms.Ads
{
    public class AdView : ViewGroup
    {
        public AdView(Context context) : base(context)
        {
        }

        public AdSize AdSize { get; set; }

        private string _adUnitId;

        /// <summary>As on a device, the ad unit id can be set only once.</summary>
        public string AdUnitId
        {
            get => _adUnitId;
            set => _adUnitId = _adUnitId == null ? value : throw new Java.Lang.IllegalStateException("The ad unit ID can only be set once on AdView.");
        }

        /// <summary>No ad network here: nothing is loaded.</summary>
        public void LoadAd(AdRequest request)
        {
        }
    }

    public sealed class AdSize : Java.Lang.Object
    {
        private AdSize()
        {
        }

        public static AdSize Banner { get; } = new AdSize();
    }

    public class AdRequest : Java.Lang.Object
    {
        private AdRequest()
        {
        }

        public class Builder : Java.Lang.Object
        {
            public AdRequest Build() => new AdRequest();
        }
    }
}
