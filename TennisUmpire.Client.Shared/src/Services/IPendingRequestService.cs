/*
 * Queues create-match and score-update requests and processes the next one per call, returning a
 * bool.
 */
using System.Threading.Tasks;
using TennisUmpire.DTO;

namespace TennisUmpire.Client.Shared.Services
{
    public interface IPendingRequestService
    {
        Task<bool> ProcessNextRequestAsync();

        Task AddCreateMatchRequestAsync(MatchData matchData);
        Task AddUpdateMatchScoreRequestAsync(MatchUpdateData matchData);
    }
}
