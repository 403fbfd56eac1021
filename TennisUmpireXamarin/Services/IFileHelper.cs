namespace TennisUmpireXamarin.Services
{
    /// <summary>
    /// Tells where the platform keeps the local database.
    /// </summary>
    public interface IFileHelper
    {
        /// <summary>
        /// The folder that holds the database file.
        /// </summary>
        string GetDbPath();
    }
}
