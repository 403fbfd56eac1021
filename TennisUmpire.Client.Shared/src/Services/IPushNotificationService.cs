/*
 * Initializes push notifications and subscribes to a live match or a user id, each with a bool
 * result.
 */
using System.Threading.Tasks;

namespace TennisUmpire.Client.Shared.Services
{
    public interface IPushNotificationService
    {
        Task InitAsync();

        Task<bool> SubscribeToLiveMatchAsync(string matchId);
        Task<bool> SubscribeToUserIdAsync(string userId);
    }
}
