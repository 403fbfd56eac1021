/*
 * Each property and method goes to the device store on every call, and nothing is cached in
 * memory. Sign-in state depends only on a stored non-empty user id, not on the tokens. Passing
 * null for a token deletes its entry instead of writing a value, which is how sign-out clears the
 * tokens.
 */
using System.Threading.Tasks;
using TennisUmpire.Client.Shared.Services;
using Xamarin.Essentials;

namespace TennisUmpireXamarin.Services
{
    /// <summary>
    /// Keeps the tokens in secure storage and the user's id and name in the preferences.
    /// </summary>
    public class AuthenticatedIdentityService : IAuthenticatedIdentityService
    {
        private const string _accessTokenKey = "AccessToken";
        private const string _refreshTokenKey = "RefreshToken";
        private const string _userIdKey = "UserId";
        private const string _userNameKey = "UserName";

        /// <summary>
        /// An empty stored id counts as signed out, the same as a missing one.
        /// </summary>
        public bool IsAuhtenticated => !string.IsNullOrEmpty(UserId);

        /// <summary>
        /// Null when the id was never set or has been removed by ClearUser.
        /// </summary>
        public string UserId => Preferences.Get(_userIdKey, null);

        public string UserName => Preferences.Get(_userNameKey, null);

        public Task<string> GetAccessTokenAsync()
        {
            return SecureStorage.GetAsync(_accessTokenKey);
        }

        public Task<string> GetRefreshTokenAsync()
        {
            return SecureStorage.GetAsync(_refreshTokenKey);
        }

        public Task SetAccessTokenAsync(string accessToken)
        {
            return SetTokenAsync(_accessTokenKey, accessToken);
        }

        public Task SetRefreshTokenAsync(string refreshToken)
        {
            return SetTokenAsync(_refreshTokenKey, refreshToken);
        }

        public void SetUser(string userId, string userName)
        {
            Preferences.Set(_userIdKey, userId);
            Preferences.Set(_userNameKey, userName);
        }

        public void ClearUser()
        {
            // Leaves the tokens in place; SignOutAsync clears them separately before calling this.
            Preferences.Remove(_userIdKey);
            Preferences.Remove(_userNameKey);
        }

        private static async Task SetTokenAsync(string key, string token)
        {
            // Null removes the entry synchronously, so the returned task is already complete.
            if (token == null)
            {
                SecureStorage.Remove(key);
                return;
            }
            await SecureStorage.SetAsync(key, token);
        }
    }
}
