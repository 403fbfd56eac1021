/*
 * Sign-in opens the browser at the service's sign-in address for the chosen provider and waits for
 * the app's callback. It then hands the provider's access token and display name to the API client
 * and saves the returned tokens and user id. The identity properties are read straight from
 * IAuthenticatedIdentityService, so they change as soon as it stores or clears the user.
 */
using System;
using System.Threading.Tasks;
using TennisUmpire.Client.Shared.Services;
using Xamarin.Essentials;

namespace TennisUmpireXamarin.Services
{
    /// <summary>
    /// Signs in with the provider in the browser, exchanges the provider's token for the service's
    /// tokens and stores them with the user.
    /// </summary>
    public class AuthenticationService : IAuthenticationService
    {
        /// <summary>
        /// The provider enum's name is appended directly to this address to form the sign-in page.
        /// </summary>
        private const string _signInUrl = "https://www.scorekeeper.example/mobileauth/";
        /// <summary>
        /// WebAuthenticator completes when the browser navigates to this address, so it must match
        /// the scheme the app handles.
        /// </summary>
        private const string _callbackUrl = "tennis-umpire://authentication-callback";

        private readonly IApiClient _apiClient;
        private readonly IAuthenticatedIdentityService _identityService;

        public AuthenticationService(IApiClient apiClient, IAuthenticatedIdentityService identityService)
        {
            _apiClient = apiClient;
            _identityService = identityService;
        }

        public bool IsAuthenticated => _identityService.IsAuhtenticated;

        public string UserName => _identityService.UserName;

        public string UserId => _identityService.UserId;

        public async Task SignInAsync(ProviderEnum provider)
        {
            var result = await WebAuthenticator.AuthenticateAsync(new Uri(_signInUrl + provider), new Uri(_callbackUrl));
            // A missing "name" property leaves `name` null, which is sent to the API and stored as
            // the user name.
            result.Properties.TryGetValue("name", out var name);

            // If the browser step or this call throws, nothing has been stored yet.
            var login = await _apiClient.AuthenticateAsync(provider, result.AccessToken, name);

            // Tokens are saved before the user id, so IsAuthenticated becomes true only after the
            // tokens are stored.
            await _identityService.SetAccessTokenAsync(login.AccessToken);
            await _identityService.SetRefreshTokenAsync(login.RefreshToken);
            _identityService.SetUser(login.UserId, name);
        }

        public async Task SignOutAsync()
        {
            await _identityService.SetAccessTokenAsync(null);
            await _identityService.SetRefreshTokenAsync(null);
            _identityService.ClearUser();
        }
    }
}
