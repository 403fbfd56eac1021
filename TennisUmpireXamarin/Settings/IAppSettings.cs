namespace TennisUmpire.Client.Settings
{
    /// <summary>
    /// The app's settings, for the platform services that need them.
    /// </summary>
    public interface IAppSettings
    {
    }
}
