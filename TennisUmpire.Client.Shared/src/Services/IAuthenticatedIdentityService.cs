/*
 * Holds the signed-in user's id and name, which SetUser sets and ClearUser clears, and gets and
 * sets the access and refresh tokens asynchronously.
 */
using System.Threading.Tasks;

namespace TennisUmpire.Client.Shared.Services
{
    public interface IAuthenticatedIdentityService
    {
        bool IsAuhtenticated { get; }
        string UserId { get; }
        string UserName { get; }

        Task<string> GetAccessTokenAsync();
        Task<string> GetRefreshTokenAsync();

        Task SetAccessTokenAsync(string accessToken);
        Task SetRefreshTokenAsync(string refreshToken);

        void SetUser(string userId, string userName);
        void ClearUser();
    }
}
