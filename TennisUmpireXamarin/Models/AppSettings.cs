/*
 * Empty settings implementation, registered as the app's single settings instance.
 */
using TennisUmpire.Client.Settings;

namespace TennisUmpireXamarin.Models
{
    public class AppSettings : IAppSettings
    {
    }
}
