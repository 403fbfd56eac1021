/*
 * Creates tournaments with a string result, lists them in continuation-token pages, reads one, and
 * moves a match between courts.
 */
using System.Threading.Tasks;

namespace TennisUmpire.Client.Shared.Services
{
    public interface ITournamentsService
    {
        Task<string> CreateTournamentAsync(TournamentUpdateModel tournament);
        Task<PagedResponse<TournamentListItemModel>> GetTournamentsAsync(int count, string continuationToken);
        Task<TournamentReadModel> GetTournamentAsync(string tournamentId);

        Task MoveMatch(string tournamentId, string fromCourtId, string toCourtId, string matchId);
    }
}
