// Stands in for Xamarin.Essentials.Connectivity: the network access is what the host sets
// (Internet unless told otherwise).
namespace Xamarin.Essentials
{
    public static class Connectivity
    {
        /// <summary>Host hook: set it to change what the app sees.</summary>
        public static NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;
    }

    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        ConstrainedInternet = 3,
        Internet = 4,
    }
}
