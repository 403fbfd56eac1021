using System.IO;
using SQLite;
using TennisUmpire.Client.Shared.DataAccess;

namespace TennisUmpireXamarin.Services
{
    /// <summary>
    /// One connection, shared by every data access class, on the database file in the platform's
    /// database folder.
    /// </summary>
    public class SQLiteDbConnection : ISQLiteDbConnection
    {
        private const string _databaseFileName = "TennisUmpire.db3";
        private readonly SQLiteAsyncConnection _connection;

        public SQLiteDbConnection(IFileHelper fileHelper)
        {
            _connection = new SQLiteAsyncConnection(Path.Combine(fileHelper.GetDbPath(), _databaseFileName));
        }

        public SQLiteAsyncConnection GetAsyncConnection()
        {
            return _connection;
        }
    }
}
