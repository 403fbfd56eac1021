/*
 * Keeps a row per player name with a count of matches played and the last play time. It returns
 * players ranked by that count, then by recency, either all of them or those whose name starts
 * with a given prefix.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using TennisUmpire.Client.Shared.DataAccess.DataModel;

namespace TennisUmpire.Client.Shared.DataAccess
{
    public class PlayersDataAccess
    {
        private ISQLiteDbConnection _connection;

        public PlayersDataAccess(ISQLiteDbConnection connection)
        {
            this._connection = connection;
        }

        /// <summary>
        /// Looks up the row using the name as key, or starts a new entity with default values, then
        /// increments the count and sets the last play time. The lookup runs outside
        /// RetryExecuteAsync; only the InsertOrReplaceAsync write runs inside it.
        /// </summary>
        public async Task AddPlayerAsync(string playerName, DateTime matchTimeUtc)
        {
            var connection = this._connection.GetAsyncConnection();
            var playerEntity = await connection.FindAsync<PlayersEntity>(playerName);
            playerEntity = playerEntity ?? new PlayersEntity { Name = playerName };
            playerEntity.MatchesPlayed++;
            playerEntity.LastPlayedUtc = matchTimeUtc;
            await DataAccessHelper.RetryExecuteAsync(async () =>
            {
                await connection.InsertOrReplaceAsync(playerEntity);
            });
        }

        public async Task<IList<PlayersEntity>> GetPlayersByNameAsync(string playerName)
        {
            var connection = this._connection.GetAsyncConnection();
            // Matching is by prefix: playerName "An" is bound as "An%", so "Andy" matches. Any %
            // or _ in the input also acts as a wildcard.
            var query = $"select * from Players where {nameof(PlayersEntity.Name)} like @playerName order by {nameof(PlayersEntity.MatchesPlayed)} desc, {nameof(PlayersEntity.LastPlayedUtc)} desc";
            return await connection.QueryAsync<PlayersEntity>(query, $"{playerName}%");
        }

        public async Task<IList<PlayersEntity>> GetPlayersAsync()
        {
            var connection = this._connection.GetAsyncConnection();
            var query = $"select * from Players order by {nameof(PlayersEntity.MatchesPlayed)} desc, {nameof(PlayersEntity.LastPlayedUtc)} desc";
            return await connection.QueryAsync<PlayersEntity>(query);
        }
    }
}
