/*
 * Reads past matches, either overall or for one tournament, paged by an earlierThan time and a
 * count, plus one match's activity records, using the same signatures as IApiClient.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TennisUmpire.DTO;

namespace TennisUmpire.Client.Shared.Services
{
    public interface IMatchHistoryService
    {
        Task<IReadOnlyList<MatchDetails>> GetMatchesAsync(System.DateTime earlierThan, int count, string player1Id, string player2Id, bool excludeStats);
        Task<IReadOnlyList<MatchDetails>> GetTournamentMatchesAsync(System.DateTime earlierThan, int count, string tournamentId, bool excludeStats);
        Task<IReadOnlyCollection<MatchHistoryRecord>> GetMatchActivityAsync(string matchId, string playerId, string tournamentId);
    }
}
