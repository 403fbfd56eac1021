/*
 * Match operations at client level: create, update fields, update score, delete, read details and
 * full state, link, unlink, and enter a match with a given score. RequestUpdateMatchScoreAsync
 * takes score, activity, state and times as separate arguments instead of one update object.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using TennisUmpire.DTO;
using System;

namespace TennisUmpire.Client.Shared.Services
{
    public interface IMatchClient
    {
        Task RequestCreateMatchAsync(MatchData matchData);
        Task CreateMatchAsync(MatchData matchData);
        Task UpdateMatchAsync(string matchId, string tournamentId, IDictionary<string, object> matchData);
        Task RequestUpdateMatchScoreAsync(string matchId, MatchScore score, MatchHistoryRecord activity, MatchState state, DateTimeOffset? startTime, DateTimeOffset modifiedTime, TimeSpan? matchDuration, string tournamentId);
        Task DeleteMatchAsync(string matchId, string tournamentId);
        Task<MatchDetails> GetMatchDetails(string matchId, string playerId, string tournamentId);
        Task<MatchFullState> GetFullMatchState(string matchId, string tournamentId);
        Task LinkMatchAsync(string matchId);
        Task UnlinkMatchAsync(string matchId);
        /// <summary>
        /// Takes the score and start time directly, with no rules or tournament.
        /// </summary>
        Task EnterMatchAsync(string matchId, string player1Id, string player1Name, string player2Id, string player2Name, MatchScore score, DateTimeOffset startTime);
    }
}
