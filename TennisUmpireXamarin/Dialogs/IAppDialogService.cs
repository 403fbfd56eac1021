namespace TennisUmpire.Client.Dialogs
{
    /// <summary>
    /// The app's dialogs, for the platform services that need them.
    /// </summary>
    public interface IAppDialogService
    {
    }
}
