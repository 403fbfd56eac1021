/*
 * Adds one MatchEntity as a new row with SQLite-net InsertAsync, which inserts rather than
 * replaces, run inside DataAccessHelper.RetryExecuteAsync on the async connection.
 */
using System;
using System.Threading.Tasks;
using TennisUmpire.Client.Shared.DataAccess.DataModel;

namespace TennisUmpire.Client.Shared.DataAccess
{
    public class MatchDataAccess
    {
        private ISQLiteDbConnection _connection;

        public MatchDataAccess(
            ISQLiteDbConnection connection)
        {
            this._connection = connection;
        }

        public async Task AddMatchAsync(MatchEntity match)
        {
            var connection = this._connection.GetAsyncConnection();
            await DataAccessHelper.RetryExecuteAsync(async () =>
            {
                await connection.InsertAsync(match);
            });
        }
    }
}
