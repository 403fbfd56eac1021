/*
 * Runs read-only queries for match lists and per-match activity, each forwarding its arguments
 * unchanged to the API client and returning the collection it yields. Nothing is cached here, and
 * the authentication service passed to the constructor is not stored.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TennisUmpire.Client.Shared.Services;
using TennisUmpire.DTO;

namespace TennisUmpire.Client.Shared.Implementation
{
    public class MatchHistoryService : IMatchHistoryService
    {
        IApiClient _apiClient;

        public MatchHistoryService(IApiClient apiClient, IAuthenticationService authenticationService)
        {
            _apiClient = apiClient;
        }

        public async Task<IReadOnlyList<MatchDetails>> GetMatchesAsync(DateTime earlierThan, int count, string player1Id, string player2Id, bool excludeStats)
        {
            return await _apiClient.GetMatchesAsync(earlierThan, count, player1Id, player2Id, excludeStats);
        }

        public async Task<IReadOnlyList<MatchDetails>> GetTournamentMatchesAsync(DateTime earlierThan, int count, string tournamentId, bool excludeStats)
        {
            return await _apiClient.GetTournamentMatchesAsync(earlierThan, count, tournamentId, excludeStats);
        }


        /// <summary>
        /// Returns a read-only collection rather than a list, so callers should not rely on
        /// indexing the activity records.
        /// </summary>
        public async Task<IReadOnlyCollection<MatchHistoryRecord>> GetMatchActivityAsync(string matchId, string playerId, string tournamentId)
        {
            return await _apiClient.GetMatchActivityAsync(matchId, playerId, tournamentId);
        }
    }
}
