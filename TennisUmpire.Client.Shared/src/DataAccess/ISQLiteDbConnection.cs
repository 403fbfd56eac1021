/*
 * Supplies an sqlite-net SQLiteAsyncConnection for database access.
 */
using SQLite;

namespace TennisUmpire.Client.Shared.DataAccess
{
    public interface ISQLiteDbConnection
    {
        SQLiteAsyncConnection GetAsyncConnection();
    }
}
