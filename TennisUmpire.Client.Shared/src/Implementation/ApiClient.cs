/*
 * Sends the app's match, player, player-link, account, tournament and log requests to a JSON web
 * API, and turns error statuses into typed exceptions. Every public method except
 * AuthenticateAsync builds a relative path with GetUrl and hands a request lambda to
 * AuthorizedCallWithRefreshToken. That wrapper picks a bearer token, puts it in the AsyncLocal
 * _accessToken and runs the lambda on the one lazily built HttpClient, whose BearerTokenHandler
 * copies that token onto each outgoing request. When the lambda fails with
 * UnauthorizedAccessException, usually from ProcessesStatusCodes on a 401 or 403, the wrapper asks
 * GetNewApiToken to trade the stored refresh token for a new access token and runs the lambda once
 * more. Tokens live in _authenticatedIdentityService, which the wrapper reads before each call and
 * GetNewApiToken writes after each refresh.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Prism.Logging;
using TennisUmpire.Client.Shared.Services;
using TennisUmpire.DTO;

namespace TennisUmpire.Client.Shared.Implementation
{
    /// <summary>
    /// Holds one shared HttpClient for the lifetime of the instance. Each public method differs
    /// only in its path, verb, body and which status codes it maps itself before falling back to
    /// ProcessesStatusCodes.
    /// </summary>
    public class ApiClient : IApiClient
    {
        /// <summary>
        /// Every request on the shared client carries this header. Its value is "1", taken from
        /// _apiVersion when ResetHttpClient builds the client.
        /// </summary>
        const string _versionHeader = "X-Version";
        const int _apiVersion = 1;

        /// <summary>
        /// Used for the client-reset event in ResetHttpClient, and for the warnings and reported
        /// exceptions in GetNewApiToken.
        /// </summary>
        private readonly ILogger _logger;
        /// <summary>
        /// Store for the access and refresh tokens. Each wrapped call reads it first;
        /// GetNewApiToken overwrites both tokens, and a failed retry clears the access token to
        /// null.
        /// </summary>
        private readonly IAuthenticatedIdentityService _authenticatedIdentityService;

        /// <summary>
        /// Not readonly because ResetHttpClient swaps in a new Lazy after an
        /// ObjectDisposedException. The HttpClient inside is built on the first read of Value, so
        /// the handler factory is not called until the first request is sent.
        /// </summary>
        private Lazy<HttpClient> _httpClient;
        /// <summary>
        /// Supplies the innermost handler of the client's chain. When it returns null,
        /// ResetHttpClient falls back to a plain HttpClientHandler.
        /// </summary>
        private readonly IHttpMessageHandlerFactory _messageHandlerFactory;

        // Switch to http://10.0.0.162:5000 to use a local App Service or local Web Server
        private const string _local5000DebugUrl = "http://10.0.0.162:5000";
        /// <summary>
        /// Base address that GetUrl uses whenever the TENNIS_UMPIRE_API_URL environment variable is
        /// not set.
        /// </summary>
        private const string _productionUrl = "https://www.scorekeeper.example";

        /// <summary>
        /// The _accessToken field initializer runs before this body, so the factory lambda created
        /// by ResetHttpClient can capture a non-null AsyncLocal. Passing false keeps the startup
        /// setup out of the tracked events.
        /// </summary>
        public ApiClient(ILogger logger, IAuthenticatedIdentityService authenticatedIdentityService,
            IHttpMessageHandlerFactory messageHandlerFactory)
        {
            _logger = logger;
            _messageHandlerFactory = messageHandlerFactory;
            _authenticatedIdentityService = authenticatedIdentityService;
            ResetHttpClient(false);
        }

        /// <summary>
        /// The bearer token of the call in progress. Each call flows its own value to its requests,
        /// so calls running at the same time on the one shared HttpClient keep their own tokens.
        /// </summary>
        private readonly AsyncLocal<string> _accessToken = new AsyncLocal<string>();

        /// <summary>
        /// The value is set for the current execution flow only. Requests awaited after this in the
        /// same async method go out without Authorization. When an async method such as
        /// GetNewApiToken calls this, its caller gets its own token value back once that method
        /// returns.
        /// </summary>
        private HttpClient GetNotAuthorizedHttpClient()
        {
            // Requests that this call sends from here on carry no Authorization header.
            _accessToken.Value = null;
            return _httpClient.Value;
        }

        /// <summary>
        /// AuthorizedCallWithRefreshToken calls this right before each attempt, including the
        /// retry, so the lambda's requests carry the newest token through BearerTokenHandler.
        /// </summary>
        private HttpClient GetAuthorizedHttpClient(string accessToken)
        {
            // Requests that this call sends from here on carry this token.
            _accessToken.Value = accessToken;
            return _httpClient.Value;
        }

        /// <summary>
        /// Maps a non-success response to an exception: 401 and 403 give
        /// UnauthorizedAccessException, 400 and 409 give BadRequestException with the body text,
        /// and 500 or 503 and above give ServiceNotAvailableException. Every other non-success code
        /// reaches EnsureSuccessStatusCode, so no non-success response leaves this method without
        /// an exception. Callers check their own special codes, such as 404, before calling it.
        /// </summary>
        private static async Task ProcessesStatusCodes(HttpResponseMessage response)
        {
            if (response.StatusCode == HttpStatusCode.Forbidden || response.StatusCode == HttpStatusCode.Unauthorized)
            {
                // This is the exception type that AuthorizedCallWithRefreshToken catches to
                // refresh the token and retry, so a 403 starts a refresh just as a 401 does.
                throw new UnauthorizedAccessException();
            }

            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                // The raw body becomes the message. An empty body falls back to the reason phrase,
                // so an empty 400 usually yields a message ending in "Error: Bad Request".
                var error = await response.Content.ReadAsStringAsync();
                if (string.IsNullOrEmpty(error))
                {
                    error = response.ReasonPhrase;
                }
                throw new BadRequestException("Cannot complete opeartion.  Error: " + error);
            }
            if (response.StatusCode == HttpStatusCode.Conflict)
            {
                // A conflict is raised as the same BadRequestException type as a 400; only the
                // message prefix tells the two apart.
                var error = await response.Content.ReadAsStringAsync();
                if (string.IsNullOrEmpty(error))
                {
                    error = response.ReasonPhrase;
                }
                throw new BadRequestException("Conflict.  Error: " + error);
            }

            // Covers 500 and every code from 503 upward. Worked cases: 504 gives
            // ServiceNotAvailableException, while 501 and 502 fail this test and reach
            // EnsureSuccessStatusCode, which throws HttpRequestException.
            if (response.StatusCode == HttpStatusCode.InternalServerError || response.StatusCode >= HttpStatusCode.ServiceUnavailable)
            {
                throw new ServiceNotAvailableException();
            }

            // Reached for the remaining codes, for example 404 or 405 when the caller did not map
            // them first. For a success status it returns without throwing.
            response.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Runs a request lambda with the best available token and refreshes at most once per call.
        /// With a stored token, a 401 or 403 triggers one refresh and one repeat. With no stored
        /// token, a refresh is tried first; if that also fails, the call is either rejected or sent
        /// anonymously, depending on authenticationRequired.
        /// </summary>
        private async Task AuthorizedCallWithRefreshToken(Func<HttpClient, Task> request, bool authenticationRequired)
        {
            // retry stays true only when a stored token was found. A token that GetNewApiToken has
            // just produced is not refreshed again on a 401, which caps each call at one refresh.
            var retry = true;
            var accessToken = await _authenticatedIdentityService.GetAccessTokenAsync();

            if (accessToken == null)
            {
                retry = false;
                // No stored token: try the refresh token before deciding whether the call can go
                // ahead anonymously.
                accessToken = await GetNewApiToken();

                if (accessToken == null)
                {
                    // Methods where login is optional pass false; their request is still sent,
                    // with no Authorization header.
                    if (authenticationRequired)
                    {
                        throw new UnauthorizedAccessException("Could not get access token");
                    }

                    try
                    {
                        var httpClient = GetNotAuthorizedHttpClient();
                        await request(httpClient);
                    }
                    catch (ObjectDisposedException e)
                    {
                        // ObjectDisposedException means the shared client can no longer be used.
                        // Installing a new Lazy makes the next call build a fresh client, and the
                        // caller sees NetworkConnectionException.
                        ResetHttpClient(true);
                        throw new NetworkConnectionException(e);
                    }
                    return;
                }
            }

            // Reached with either the stored token or one just returned by GetNewApiToken. Only
            // UnauthorizedAccessException is caught around this first attempt;
            // ObjectDisposedException, HttpRequestException and the methods' own mapped exceptions
            // pass through unchanged.
            try
            {
                var httpClient = GetAuthorizedHttpClient(accessToken);
                await request(httpClient);
            }
            catch (UnauthorizedAccessException e)
            {
                // Example: the stored token has expired and the first attempt gets 401.
                // ProcessesStatusCodes throws, retry is true, GetNewApiToken stores and returns a
                // new token, and the second attempt completing ends the call.
                if (retry)
                {
                    accessToken = await GetNewApiToken();
                    if (accessToken != null)
                    {
                        try
                        {
                            var httpClient = GetAuthorizedHttpClient(accessToken);
                            await request(httpClient);
                            return;
                        }
                        catch (ObjectDisposedException e2)
                        {
                            ResetHttpClient(true);
                            throw new NetworkConnectionException(e2);
                        }
                        catch (UnauthorizedAccessException) { } // Swallow second exception and drop through
                    }
                }

                // Allow calling process to retry - token will be reset to prevent further retries
                await _authenticatedIdentityService.SetAccessTokenAsync(null);
                // The thrown exception wraps the first failure, not the one from the retry. With
                // the stored token now null, the next call takes the no-token branch and tries the
                // refresh token once with retry off.
                throw new UnauthorizedAccessException("Exception when accessing endpoint", e);
            }
        }

        /// <summary>
        /// Only replaces the Lazy; the previous HttpClient is not touched here. The new client,
        /// with its handler chain, timeout and version header, is built on the next Value read. log
        /// is false only for the call from the constructor.
        /// </summary>
        private void ResetHttpClient(bool log)
        {
            _httpClient = new Lazy<HttpClient>(() =>
            {
                // The chain is BearerTokenHandler wrapping the factory's handler, so the
                // Authorization header is set on each request before the inner handler sends it.
                var httpMessageHandler = _messageHandlerFactory.CreateHttpMessageHandler();
                HttpClient httpClient;
                if (httpMessageHandler != null)
                {
                    httpClient = new HttpClient(new BearerTokenHandler(_accessToken, httpMessageHandler));
                }
                else
                {
                    httpClient = new HttpClient(new BearerTokenHandler(_accessToken, new HttpClientHandler()));
                }

                // A request running past three minutes is cancelled by HttpClient. GetNewApiToken
                // swallows that like any other error, while the other methods pass the
                // cancellation exception on unchanged rather than as NetworkConnectionException.
                httpClient.Timeout = TimeSpan.FromMinutes(3);
                httpClient.DefaultRequestHeaders.Add(_versionHeader, _apiVersion.ToString());
                return httpClient;
            });

            if (log)
            {
                _logger.TrackEvent("RestHttpClient");
            }
        }

        /// <summary>
        /// Same token flow as the non-generic overload, but it returns the lambda's result. Any
        /// lambda that returns a value binds to this overload, even when the caller discards the
        /// result.
        /// </summary>
        private async Task<T> AuthorizedCallWithRefreshToken<T>(Func<HttpClient, Task<T>> request, bool authenticationRequired)
        {
            var retry = true;
            var accessToken = await _authenticatedIdentityService.GetAccessTokenAsync();

            if (accessToken == null)
            {
                // A refreshed token is used without a second refresh on 401, exactly as in the
                // non-generic overload.
                retry = false;
                accessToken = await GetNewApiToken();

                if (accessToken == null)
                {
                    if (authenticationRequired)
                    {
                        throw new UnauthorizedAccessException("Could not get access token");
                    }

                    try
                    {
                        var httpClient = GetNotAuthorizedHttpClient();
                        // Returns directly from the anonymous attempt, so the authorized block
                        // below is skipped.
                        return await request(httpClient);
                    }
                    catch (ObjectDisposedException e)
                    {
                        ResetHttpClient(true);
                        throw new NetworkConnectionException(e);
                    }
                }
            }

            try
            {
                // Only UnauthorizedAccessException is caught around this attempt; other exceptions
                // reach the caller as thrown.
                var httpClient = GetAuthorizedHttpClient(accessToken);
                return await request(httpClient);
            }
            catch (UnauthorizedAccessException e)
            {
                if (retry)
                {
                    // A successful retry returns its value straight to the caller. A second 401 or
                    // 403 is swallowed and ends in the clear-and-throw below.
                    accessToken = await GetNewApiToken();
                    if (accessToken != null)
                    {
                        try
                        {
                            var httpClient = GetAuthorizedHttpClient(accessToken);
                            return await request(httpClient);
                        }
                        catch (ObjectDisposedException e2)
                        {
                            ResetHttpClient(true);
                            throw new NetworkConnectionException(e2);
                        }
                        catch (UnauthorizedAccessException) { } // Swallow second exception and drop through
                    }
                }

                // Allow calling process to retry - token will be reset to prevent further retries
                await _authenticatedIdentityService.SetAccessTokenAsync(null);
                throw new UnauthorizedAccessException("Exception when accessing endpoint", e);
            }
        }

        private async Task<string> GetApiToken()
        {
            var accessToken = await _authenticatedIdentityService.GetAccessTokenAsync();
            if (string.IsNullOrEmpty(accessToken))
            {
                accessToken = await GetNewApiToken();
            }
            return accessToken;
        }

        /// <summary>
        /// Request body for both the ExternalLogin and linklogin posts. Provider is sent as the
        /// enum member name. LinkLoginAsync leaves Name unset, which Newtonsoft's default settings
        /// write as null.
        /// </summary>
        [JsonObject]
        public class ExternalLoginModel
        {
            public string Provider { get; set; }
            public string AccessToken { get; set; }
            public string Name { get; set; }
        }

        /// <summary>
        /// Posts straight on the shared client, with no refresh wrapper, and returns the tokens and
        /// user id without storing them in _authenticatedIdentityService. A 401 or 403 surfaces as
        /// UnauthorizedAccessException with no retry, and connection failures surface as
        /// HttpRequestException.
        /// </summary>
        public async Task<LoginResultsModel> AuthenticateAsync(ProviderEnum provider, string accessToken, string name)
        {
            // Clearing the flow's token first keeps any token set earlier in the same flow off
            // this login request.
            var httpClient = GetNotAuthorizedHttpClient();
            var address = GetUrl("api/v2/account/ExternalLogin");

            var model = new ExternalLoginModel
            {
                Provider = provider.ToString(),
                AccessToken = accessToken,
                Name = name
            };

            var body = JsonConvert.SerializeObject(model);
            var content = new StringContent(body, Encoding.UTF8, "application/json");

            var response = await httpClient.PostAsync(address, content);
            if (!response.IsSuccessStatusCode)
            {
                await ProcessesStatusCodes(response);
                return null;
            }

            var responseContent = await response.Content.ReadAsStringAsync();
            // A success response with an empty body deserializes to null, which is returned as is.
            var loginResults = JsonConvert.DeserializeObject<LoginResultsModel>(responseContent);
            return loginResults;
        }


        /// <summary>
        /// Sends the whole match as a PUT to that match's own id path. Login is optional, so with
        /// no usable token the match still goes out anonymously. A 404 becomes
        /// MatchNotFoundException before the shared mapping.
        /// </summary>
        public async Task PutMatchAsync(MatchData matchData)
        {
            try
            {
                await AuthorizedCallWithRefreshToken(async httpClient =>
                {
                    // MatchId is interpolated as is, so a null id yields a path ending in
                    // "match/".
                    var address = GetUrl($"api/v2/match/{matchData.MatchId}");

                    var body = JsonConvert.SerializeObject(matchData);
                    var content = new StringContent(body, Encoding.UTF8, "application/json");

                    var response = await httpClient.PutAsync(address, content);
                    if (!response.IsSuccessStatusCode)
                    {
                        if (response.StatusCode == HttpStatusCode.NotFound)
                        {
                            throw new MatchNotFoundException();
                        }
                        await ProcessesStatusCodes(response);
                    }
                }, false);

            }
            catch (HttpRequestException e)
            {
                // Catches connection failures and the HttpRequestException that
                // EnsureSuccessStatusCode throws for unmapped codes such as 502; both reach the
                // caller as NetworkConnectionException.
                throw new NetworkConnectionException(e);
            }
        }

        /// <summary>
        /// Sends only the entries of matchData as one flat JSON object, so a dictionary with a
        /// single entry gives a one-property body. TournamentId is added when tournamentId is
        /// non-empty. Error handling and rewrapping match PutMatchAsync.
        /// </summary>
        public async Task PatchMatchAsync(string matchId, string tournamentId, IDictionary<string, object> matchData)
        {
            try
            {
                await AuthorizedCallWithRefreshToken(async httpClient =>
                {
                    var address = GetUrl($"api/v2/match/{matchId}");
                    if (!string.IsNullOrEmpty(tournamentId))
                    {
                        // Writes into the caller's dictionary itself, so the tournament id stays
                        // in matchData after the call; a retried request sets it again.
                        matchData["TournamentId"] = tournamentId;
                    }

                    var body = JsonConvert.SerializeObject(matchData);
                    var content = new StringContent(body, Encoding.UTF8, "application/json");

                    var response = await httpClient.PatchAsync(address, content);
                    if (!response.IsSuccessStatusCode)
                    {
                        if (response.StatusCode == HttpStatusCode.NotFound)
                        {
                            throw new MatchNotFoundException();
                        }
                        await ProcessesStatusCodes(response);
                    }
                }, false);

            }
            catch (HttpRequestException e)
            {
                throw new NetworkConnectionException(e);
            }
        }

        /// <summary>
        /// The path carries no match id, so whatever identifies the match travels in updateData's
        /// serialized body. Errors map and are rewrapped as in PutMatchAsync.
        /// </summary>
        public async Task UpdateScoreAsync(MatchUpdateData updateData)
        {
            try
            {
                await AuthorizedCallWithRefreshToken(async httpClient =>
                {
                    var address = GetUrl($"api/v2/match/score");

                    var body = JsonConvert.SerializeObject(updateData);
                    var content = new StringContent(body, Encoding.UTF8, "application/json");

                    var response = await httpClient.PostAsync(address, content);
                    if (!response.IsSuccessStatusCode)
                    {
                        if (response.StatusCode == HttpStatusCode.NotFound)
                        {
                            throw new MatchNotFoundException();
                        }
                        await ProcessesStatusCodes(response);
                    }
                }, false);

            }
            catch (HttpRequestException e)
            {
                throw new NetworkConnectionException(e);
            }
        }

        /// <summary>
        /// Requires login, so with no token and a failed refresh the caller gets
        /// UnauthorizedAccessException before any request is made. HttpRequestException is not
        /// rewrapped here.
        /// </summary>
        public async Task<IReadOnlyList<MatchDetails>> GetMatchesAsync(DateTime earlierThan, int count, string player1Id, string player2Id, bool excludeStats)
        {
            return await AuthorizedCallWithRefreshToken(async httpClient =>
            {
                var address = GetUrl($"api/v2/history");
                // earlierThan is written from its own clock value, with no time-zone marker and no
                // conversion. A time of 14:05:03 gives the eight date digits followed by -140503.
                address += $"?earlierThan={earlierThan.ToString("yyyyMMdd-HHmmss")}&count={count}";
                if (!string.IsNullOrEmpty(player1Id))
                {
                    // Player ids are appended as given, without URL encoding, unlike the name
                    // filter and continuation token in GetPlayers.
                    address += "&player1Id=" + player1Id;
                }
                if (!string.IsNullOrEmpty(player2Id))
                {
                    address += "&player2Id=" + player2Id;
                }
                // Booleans interpolate as True or False, so the server receives excludeStats=True
                // or excludeStats=False.
                address += $"&excludeStats={excludeStats}";

                var response = await httpClient.GetAsync(address);
                if (!response.IsSuccessStatusCode)
                {
                    await ProcessesStatusCodes(response);
                }

                var responseContent = await response.Content.ReadAsStringAsync();
                var matches = JsonConvert.DeserializeObject<List<MatchDetails>>(responseContent);

                return matches;

            }, true);
        }

        /// <summary>
        /// Requires login. The tournament id travels in the query string here, whereas
        /// PatchMatchAsync puts it in the body. A 404 becomes MatchNotFoundException, and
        /// HttpRequestException is not rewrapped.
        /// </summary>
        public async Task DeleteMatchAsync(string matchId, string tournamentId)
        {
            await AuthorizedCallWithRefreshToken(async httpClient =>
            {
                var address = GetUrl($"api/v2/match/{matchId}");
                if (!string.IsNullOrEmpty(tournamentId))
                {
                    address += ("?tournamentId=" + tournamentId);
                }

                var response = await httpClient.DeleteAsync(address);
                if (!response.IsSuccessStatusCode)
                {
                    if (response.StatusCode == HttpStatusCode.NotFound)
                    {
                        throw new MatchNotFoundException();
                    }
                    await ProcessesStatusCodes(response);
                }
            }, true);
        }

        public async Task<IReadOnlyCollection<MatchHistoryRecord>> GetMatchActivityAsync(string matchId, string playerId, string tournamentId)
        {
            // Null out athentication token if login not confirmed - don't throw exception as login not mandatory
            return await AuthorizedCallWithRefreshToken(async httpClient =>
            {
                var address = GetUrl($"api/v2/match/activity/{matchId}");
                // Only one filter is sent: a non-empty playerId wins and tournamentId is then
                // ignored. With both empty, the path has no query string at all.
                if (!string.IsNullOrEmpty(playerId))
                {
                    address += ("?playerId=" + playerId);
                }
                else if (!string.IsNullOrEmpty(tournamentId))
                {
                    address += ("?tournamentId=" + tournamentId);
                }

                var response = await httpClient.GetAsync(address);
                if (!response.IsSuccessStatusCode)
                {
                    if (response.StatusCode == HttpStatusCode.NotFound)
                    {
                        throw new MatchNotFoundException();
                    }
                    await ProcessesStatusCodes(response);
                }

                var responseContent = await response.Content.ReadAsStringAsync();
                var matches = JsonConvert.DeserializeObject<List<MatchHistoryRecord>>(responseContent);

                return matches;

            }, false);
        }

        public async Task<MatchDetails> GetMatchDetails(string matchId, string playerId, string tournamentId)
        {
            // Null out athentication token if login not confirmed - don't throw exception as login not mandatory
            return await AuthorizedCallWithRefreshToken(async httpClient =>
            {
                // Same filter choice as GetMatchActivityAsync: a non-empty playerId takes
                // precedence over tournamentId. A 404 becomes MatchNotFoundException.
                var address = GetUrl($"api/v2/match/{matchId}");
                if (!string.IsNullOrEmpty(playerId))
                {
                    address += ("?playerId=" + playerId);
                }
                else if (!string.IsNullOrEmpty(tournamentId))
                {
                    address += ("?tournamentId=" + tournamentId);
                }

                var response = await httpClient.GetAsync(address);
                if (!response.IsSuccessStatusCode)
                {
                    if (response.StatusCode == HttpStatusCode.NotFound) 
                    {
                        throw new MatchNotFoundException();
                    }

                    await ProcessesStatusCodes(response);
                }

                var responseContent = await response.Content.ReadAsStringAsync();
                var matchDetails = JsonConvert.DeserializeObject<MatchDetails>(responseContent);

                return matchDetails;

            }, false);
        }
        
        public async Task<MatchFullState> GetMatchFullState(string matchId, string tournamentId)
        {
            // Null out athentication token if login not confirmed - don't throw exception as login not mandatory
            return await AuthorizedCallWithRefreshToken(async httpClient =>
            {
                // Only tournamentId can narrow this request; there is no player filter. A 404
                // becomes MatchNotFoundException.
                var address = GetUrl($"api/v2/match/state/{matchId}");
                if (!string.IsNullOrEmpty(tournamentId))
                {
                    address += ("?tournamentId=" + tournamentId);
                }


                var response = await httpClient.GetAsync(address);
                if (!response.IsSuccessStatusCode)
                {
                    if (response.StatusCode == HttpStatusCode.NotFound)
                    {
                        throw new MatchNotFoundException();
                    }
                    await ProcessesStatusCodes(response);
                }

                var responseContent = await response.Content.ReadAsStringAsync();
                var matchFullState = JsonConvert.DeserializeObject<MatchFullState>(responseContent);

                return matchFullState;

            }, false);
        }

        /// <summary>
        /// PUT with no body to the match's link path; UnlinkMatch sends DELETE to the same address.
        /// Both require login and map 404 to MatchNotFoundException.
        /// </summary>
        public async Task LinkMatch(string matchId)
        {
            await AuthorizedCallWithRefreshToken(async httpClient =>
            {
                var address = GetUrl($"api/v2/match/link/{matchId}");

                var response = await httpClient.PutAsync(address, null);
                if (!response.IsSuccessStatusCode)
                {
                    if (response.StatusCode == HttpStatusCode.NotFound)
                    {
                        throw new MatchNotFoundException();
                    }
                    await ProcessesStatusCodes(response);
                }
            }, true);
        }

        public async Task UnlinkMatch(string matchId)
        {
            await AuthorizedCallWithRefreshToken(async httpClient =>
            {
                var address = GetUrl($"api/v2/match/link/{matchId}");

                var response = await httpClient.DeleteAsync(address);
                if (!response.IsSuccessStatusCode)
                {
                    if (response.StatusCode == HttpStatusCode.NotFound)
                    {
                        throw new MatchNotFoundException();
                    }
                    await ProcessesStatusCodes(response);
                }
            }, true);
        }

        public async Task<PagedResponse<PlayerData>> GetPlayers(int maxCount, PlayerSorting sorting, bool sortAsc, PlayerFilter filter, bool allowEnterScoreOnly, string tournamentId, string name, string continuationToken)
        {
            return await AuthorizedCallWithRefreshToken(async httpClient =>
            {
                var queryString = string.Empty;
                // Enum values go in as ToString gives them. With maxCount 20, sortAsc true and
                // every option off, the query is sortBy=<member name>&sortAsc=True&maxCount=20.
                queryString += "sortBy=" + sorting.ToString();
                queryString += $"&sortAsc={sortAsc}";
                queryString += $"&maxCount={maxCount}";
                if (allowEnterScoreOnly)
                {
                    queryString += "&allowEnterScoreOnly=true";
                }
                if (!string.IsNullOrEmpty(name))
                {
                    // HttpUtility.UrlEncode turns spaces into '+' and escapes '&' as %26, so
                    // filter text containing either stays one parameter.
                    queryString += "&nameFilter=" + System.Web.HttpUtility.UrlEncode(name);
                }
                if (!string.IsNullOrEmpty(tournamentId))
                {
                    queryString += "&tournamentId=" + tournamentId;
                }

                // Only Favorites and Claimed add a flag; any other PlayerFilter value adds nothing
                // to the query.
                if (filter == PlayerFilter.Favorites)
                {
                    queryString += "&favoritesOnly=true";
                }
                else if (filter == PlayerFilter.Claimed)
                {
                    queryString += "&claimedOnly=true";
                }
                // For the next page, pass the ContinuationToken from the previous PagedResponse.
                // It is encoded so that reserved characters inside it survive the query string.
                if (!string.IsNullOrEmpty(continuationToken))
                {
                    queryString += "&continuationToken=" + System.Web.HttpUtility.UrlEncode(continuationToken);
                }

                var address = GetUrl($"api/v2/players?" + queryString);

                var response = await httpClient.GetAsync(address);
                if (!response.IsSuccessStatusCode)
                {
                    await ProcessesStatusCodes(response);
                }

                var responseContent = await response.Content.ReadAsStringAsync();
                var playersListResponse = JsonConvert.DeserializeObject<PlayersListResponse>(responseContent);

                // Repackages the server's list shape into PagedResponse. Records and
                // ContinuationToken are taken straight from the deserialized response.
                var collection = new PagedResponse<PlayerData>
                {
                    Records = playersListResponse.Players,
                    ContinuationToken = playersListResponse.ContinuationToken
                };

                return collection;
            }, true);
        }

        /// <summary>
        /// Requires login. The id is concatenated onto the path, and a 404 becomes
        /// PlayerNotFoundException.
        /// </summary>
        public async Task<PlayerDetails> GetPlayerDetails(string playerId)
        {
            return await AuthorizedCallWithRefreshToken(async httpClient =>
            {
                var address = GetUrl($"api/v2/players/" + playerId);

                var response = await httpClient.GetAsync(address);
                if (!response.IsSuccessStatusCode)
                {
                    if (response.StatusCode == HttpStatusCode.NotFound)
                    {
                        throw new PlayerNotFoundException();
                    }
                    await ProcessesStatusCodes(response);
                }

                var responseContent = await response.Content.ReadAsStringAsync();
                var player = JsonConvert.DeserializeObject<PlayerDetails>(responseContent);

                return player;
            }, true);
        }
        public async Task<PlayerDetails> GetSelfPlayerAsync()
        {
            return await AuthorizedCallWithRefreshToken(async httpClient =>
            {
                // The path carries no id and login is required. A 404 becomes
                // PlayerNotFoundException, as it does in GetPlayerDetails.
                var address = GetUrl($"api/v2/players/self");

                var response = await httpClient.GetAsync(address);
                if (!response.IsSuccessStatusCode)
                {
                    if (response.StatusCode == HttpStatusCode.NotFound)
                    {
                        throw new PlayerNotFoundException();
                    }
                    await ProcessesStatusCodes(response);
                }

                var responseContent = await response.Content.ReadAsStringAsync();
                var player = JsonConvert.DeserializeObject<PlayerDetails>(responseContent);

                return player;
            }, true);
        }


        /// <summary>
        /// The PUT address uses player.PlayerId, and the whole PlayerUpdateData is serialized as
        /// the body. A 404 becomes PlayerNotFoundException.
        /// </summary>
        public async Task AddOrUpdatePlayer(PlayerUpdateData player)
        {
            await AuthorizedCallWithRefreshToken(async httpClient =>
            {
                var address = GetUrl($"api/v2/players/" + player.PlayerId);

                var body = JsonConvert.SerializeObject(player);
                var writeContent = new StringContent(body, Encoding.UTF8, "application/json");

                var response = await httpClient.PutAsync(address, writeContent);
                if (!response.IsSuccessStatusCode)
                {
                    if (response.StatusCode == HttpStatusCode.NotFound)
                    {
                        throw new PlayerNotFoundException();
                    }
                    await ProcessesStatusCodes(response);
                }

            }, true);

        }

        /// <summary>
        /// true sends a PUT and false sends a DELETE to the same favorite address. A 404 on either
        /// verb becomes PlayerNotFoundException.
        /// </summary>
        public async Task SetPlayerFavoriteAsync(string playerId, bool favorite)
        {
            await AuthorizedCallWithRefreshToken(async httpClient =>
            {
                var address = GetUrl($"api/v2/players/favorite/{playerId}");

                HttpResponseMessage response;
                if (favorite)
                {
                    // An empty StringContent still gives the PUT an application/json content type
                    // along with an empty body.
                    var writeContent = new StringContent(string.Empty, Encoding.UTF8, "application/json");
                    response = await httpClient.PutAsync(address, writeContent);
                }
                else
                {
                    response = await httpClient.DeleteAsync(address);
                }

                if (!response.IsSuccessStatusCode)
                {
                    if (response.StatusCode == HttpStatusCode.NotFound)
                    {
                        throw new PlayerNotFoundException();
                    }
                    await ProcessesStatusCodes(response);
                }

            }, true);

        }

        /// <summary>
        /// PUT turns notifications on and DELETE turns them off.
        /// </summary>
        public async Task SetPlayerNotificationsAsync(string playerId, bool notifications)
        {
            // Login is required, and a 404 on either verb becomes PlayerNotFoundException, as in
            // SetPlayerFavoriteAsync.
            await AuthorizedCallWithRefreshToken(async httpClient =>
            {
                var address = GetUrl($"api/v2/players/notifications/{playerId}");

                HttpResponseMessage response;
                if (notifications)
                {
                    var writeContent = new StringContent(string.Empty, Encoding.UTF8, "application/json");
                    response = await httpClient.PutAsync(address, writeContent);
                }
                else
                {
                    response = await httpClient.DeleteAsync(address);
                }

                if (!response.IsSuccessStatusCode)
                {
                    if (response.StatusCode == HttpStatusCode.NotFound)
                    {
                        throw new PlayerNotFoundException();
                    }
                    await ProcessesStatusCodes(response);
                }

            }, true);

        }

        /// <summary>
        /// A conflict whose JSON body holds "self_player_exists" becomes SelfPlayerExists. Any other
        /// conflict gives a generic exception carrying the reason phrase.
        /// </summary>
        public async Task SetPlayerClaimedAsync(string playerId, ClaimedRelationship relationship)
        {
            await AuthorizedCallWithRefreshToken(async httpClient =>
            {
                var address = GetUrl($"api/v2/players/claimed/{playerId}");

                // The relationship travels wrapped in a ClaimedParameter object, not as a bare
                // value.
                var body = JsonConvert.SerializeObject(new ClaimedParameter { Relationship = relationship });
                var writeContent = new StringContent(body, Encoding.UTF8, "application/json");

                var response = await httpClient.PutAsync(address, writeContent);
                if (!response.IsSuccessStatusCode)
                {
                    if (response.StatusCode == HttpStatusCode.NotFound)
                    {
                        throw new PlayerNotFoundException();
                    }
                    else if (response.StatusCode == HttpStatusCode.Conflict)
                    {
                        var content = await response.Content.ReadAsStringAsync();
                        // An empty conflict body deserializes to null and falls through to the
                        // generic exception. A body that is not a JSON object of string values
                        // makes the deserializer throw instead.
                        var serverMessage = JsonConvert.DeserializeObject<Dictionary<string, string>>(content);
                        if (serverMessage != null)
                        {
                            if (serverMessage.ContainsKey(ErrorCodes.SelfPlayerExists))
                            {
                                throw new SelfPlayerExists();
                            }
                        }
                        throw new Exception("Conflict error: " + response.ReasonPhrase);
                    }
                    else
                    {
                        await ProcessesStatusCodes(response);
                    }
                }

            }, true);
        }

        /// <summary>
        /// Posts both ids in one MergePlayersData body to a fixed merge path. A 404 becomes
        /// PlayerNotFoundException.
        /// </summary>
        public async Task MergePlayersAsync(string fromPlayerId, string toPlayerId)
        {
            await AuthorizedCallWithRefreshToken(async httpClient =>
            {
                var address = GetUrl($"api/v2/players/merge");

                var body = JsonConvert.SerializeObject(new MergePlayersData { FromPlayerId = fromPlayerId, ToPlayerId = toPlayerId });
                var postContent = new StringContent(body, Encoding.UTF8, "application/json");

                var response = await httpClient.PostAsync(address, postContent);
                if (!response.IsSuccessStatusCode)
                {
                    if (response.StatusCode == HttpStatusCode.NotFound)
                    {
                        throw new PlayerNotFoundException();
                    }
                    await ProcessesStatusCodes(response);
                }

            }, true);
        }

        /// <summary>
        /// Checks 404, 401 and 400 itself before the shared mapping. Here 401 surfaces as
        /// UnauthorizedException instead of reaching ProcessesStatusCodes, while 403 still goes
        /// there and becomes UnauthorizedAccessException.
        /// </summary>
        public async Task DeletePlayerAsync(string playerId)
        {
            await AuthorizedCallWithRefreshToken(async httpClient =>
            {
                var address = GetUrl($"api/v2/players/" + playerId);

                var response = await httpClient.DeleteAsync(address);
                if (!response.IsSuccessStatusCode)
                {
                    if (response.StatusCode == HttpStatusCode.NotFound)
                    {
                        throw new PlayerNotFoundException();
                    }
                    else if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        throw new UnauthorizedException();
                    }
                    else if (response.StatusCode == HttpStatusCode.BadRequest )
                    {
                        // The error body is read as a flat string map. Only the key PlayerHasMatches
                        // marks a player that still has matches.
                        var responseContent = await response.Content.ReadAsStringAsync();
                        var serverMessage = JsonConvert.DeserializeObject<Dictionary<string, string>>(responseContent);
                        if ( serverMessage != null && serverMessage.ContainsKey(ErrorCodes.PlayerHasMatches))
                        {
                            throw new PlayerHasMatches();
                        }
                        else
                        {
                            // Any other 400 gives a BadRequestException with no server message.
                            // This includes an empty body, which deserializes to null.
                            throw new BadRequestException();
                        }
                    }
                    // Reached only for codes the branches above did not handle, such as 403 or
                    // 500.
                    await ProcessesStatusCodes(response);
                }

            }, true);
        }

        public async Task<string> CreatePlayerInviteLinkAsync(string playerId, bool allowEnterScore)
        {
            // Null out access token if login not confirmed - don't throw exception as login not mandatory
            return await AuthorizedCallWithRefreshToken(async httpClient =>
            {
                var address = GetUrl($"api/v2/players/invite");

                var body = JsonConvert.SerializeObject(new PlayerInviteRequest
                {
                    PlayerId = playerId,
                    AllowEnterScore = allowEnterScore
                });
                var postContent = new StringContent(body, Encoding.UTF8, "application/json");

                var response = await httpClient.PostAsync(address, postContent);
                // The success case is tested first here; the else branch exists only to raise the
                // mapped exception. Only the Id of the created invite is handed back.
                if (response.IsSuccessStatusCode)
                {
                    var responseContent = await response.Content.ReadAsStringAsync();
                    var result = JsonConvert.DeserializeObject<PlayerInviteResponse>(responseContent);

                    return result.Id;
                }
                else
                {
                    await ProcessesStatusCodes(response);
                    return null;
                }

            }, false);
        }

        /// <summary>
        /// No status is mapped locally, so a 404 reaches EnsureSuccessStatusCode and surfaces as
        /// HttpRequestException. Login is required.
        /// </summary>
        public async Task AcceptPlayerInviteLinkAsync(string playerInviteLinkId, bool notificationsOn)
        {
            await AuthorizedCallWithRefreshToken(async httpClient =>
            {
                var address = GetUrl($"api/v2/players/invite/accept");

                var body = JsonConvert.SerializeObject(new PlayerAcceptInviteRequest
                {
                    Id = playerInviteLinkId,
                    NotificationsOn = notificationsOn
                });
                var postContent = new StringContent(body, Encoding.UTF8, "application/json");

                var response = await httpClient.PostAsync(address, postContent);
                if (!response.IsSuccessStatusCode)
                {
                    await ProcessesStatusCodes(response);
                }

            }, true);
        }

        /// <summary>
        /// The link id and the player id both go in the body to a fixed transfer path, and no
        /// status is mapped locally.
        /// </summary>
        public async Task TransferPlayerLinkAsync(string playerLinkId, string playerId)
        {

            await AuthorizedCallWithRefreshToken(async httpClient =>
            {
                var address = GetUrl($"api/v2/players/transfer");

                var body = JsonConvert.SerializeObject(new PlayerTransferRequest
                {
                    PlayerId = playerId,
                    PlayerLinkId = playerLinkId
                });

                var writeContent = new StringContent(body, Encoding.UTF8, "application/json");

                var response = await httpClient.PostAsync(address, writeContent);
                if (!response.IsSuccessStatusCode)
                {
                    await ProcessesStatusCodes(response);
                }
            }, true);
        }

        public async Task<HeadToHeadData> GetHeadToHeadDataAsync(string player1Id, string player2Id)
        {
            return await AuthorizedCallWithRefreshToken(async httpClient =>
            {
                // Both ids are interpolated into the query unencoded. A 404 becomes
                // PlayerNotFoundException.
                var address = GetUrl($"api/v2/players/head2head?player1Id={player1Id}&player2Id={player2Id}");

                var response = await httpClient.GetAsync(address);
                if (!response.IsSuccessStatusCode)
                {
                    if (response.StatusCode == HttpStatusCode.NotFound)
                    {
                        throw new PlayerNotFoundException();
                    }
                    await ProcessesStatusCodes(response);
                }

                var responseContent = await response.Content.ReadAsStringAsync();
                var head2HeadData = JsonConvert.DeserializeObject<HeadToHeadData>(responseContent);

                return head2HeadData;
            }, true);
        }

        public async Task<IReadOnlyList<PlayerLinkData>> GetPlayerLinksAsync(string playerId)
        {
            return await AuthorizedCallWithRefreshToken(async httpClient =>
            {
                // Lists the links under one player. A 404 for that player becomes
                // PlayerNotFoundException.
                var address = GetUrl($"api/v2/players/" + playerId + "/links");

                var response = await httpClient.GetAsync(address);
                if (!response.IsSuccessStatusCode)
                {
                    if (response.StatusCode == HttpStatusCode.NotFound)
                    {
                        throw new PlayerNotFoundException();
                    }
                    await ProcessesStatusCodes(response);
                }

                var responseContent = await response.Content.ReadAsStringAsync();
                var playerLinks = JsonConvert.DeserializeObject<IReadOnlyList<PlayerLinkData>>(responseContent);

                return playerLinks;
            }, true);
        }

        public async Task<PlayerLinkData> GetPlayerInviteAsync(string playerLinkId)
        {
            // Get info on a player claim link from any user - basic info on player and claiminng user
            return await AuthorizedCallWithRefreshToken(async httpClient =>
            {
                // Login is optional here, unlike GetPlayerLinkAsync, and a 404 becomes
                // PlayerNotFoundException rather than PlayerLinkNotFoundException.
                var address = GetUrl($"api/v2/players/invite/" + playerLinkId);

                var response = await httpClient.GetAsync(address);
                if (!response.IsSuccessStatusCode)
                {
                    if (response.StatusCode == HttpStatusCode.NotFound)
                    {
                        throw new PlayerNotFoundException();
                    }
                    await ProcessesStatusCodes(response);
                }

                var responseContent = await response.Content.ReadAsStringAsync();
                var playerLink = JsonConvert.DeserializeObject<PlayerLinkData>(responseContent);

                return playerLink;
            }, false);
        }

        public async Task<PlayerLinkData> GetPlayerLinkAsync(string playerLinkId, string playerId)
        {
            // Examines a player claim link for an existing user
            return await AuthorizedCallWithRefreshToken(async httpClient =>
            {
                // Requires login. The link is addressed under its player, and a 404 becomes
                // PlayerLinkNotFoundException.
                var address = GetUrl($"api/v2/players/" + playerId + "/links/" + playerLinkId);

                var response = await httpClient.GetAsync(address);
                if (!response.IsSuccessStatusCode)
                {
                    if (response.StatusCode == HttpStatusCode.NotFound)
                    {
                        throw new PlayerLinkNotFoundException();
                    }
                    await ProcessesStatusCodes(response);
                }

                var responseContent = await response.Content.ReadAsStringAsync();
                var playerLink = JsonConvert.DeserializeObject<PlayerLinkData>(responseContent);

                return playerLink;
            }, true);
        }

        public async Task DeletePlayerLinkAsync(string playerLinkId, string playerId)
        {
            await AuthorizedCallWithRefreshToken(async httpClient =>
            {
                // Sends DELETE to the same nested address that GetPlayerLinkAsync reads; a 404
                // becomes PlayerLinkNotFoundException.
                var address = GetUrl($"api/v2/players/" + playerId + "/links/" + playerLinkId);

                var response = await httpClient.DeleteAsync(address);
                if (!response.IsSuccessStatusCode)
                {
                    if (response.StatusCode == HttpStatusCode.NotFound)
                    {
                        throw new PlayerLinkNotFoundException();
                    }
                    await ProcessesStatusCodes(response);
                }

            }, true);
        }


        public async Task UpdatePlayerLinkAsync(PlayerLinkUpdateData playerLink, string playerId)
        {
            await AuthorizedCallWithRefreshToken(async httpClient =>
            {
                // The link id in the path comes from playerLink.Id, and the whole
                // PlayerLinkUpdateData is serialized as the PUT body.
                var address = GetUrl($"api/v2/players/" + playerId + "/links/" + playerLink.Id);

                var ser = JsonConvert.SerializeObject(playerLink);
                var writeContent = new StringContent(ser, Encoding.UTF8, "application/json");

                var response = await httpClient.PutAsync(address, writeContent);
                if (!response.IsSuccessStatusCode)
                {
                    if (response.StatusCode == HttpStatusCode.NotFound)
                    {
                        throw new PlayerLinkNotFoundException();
                    }
                    await ProcessesStatusCodes(response);
                }

            }, true);
        }


        public async Task PostLogAsync(LogModel log)
        {
            // Null out athentication token if login not confirmed - don't throw exception as login not mandatory
            await AuthorizedCallWithRefreshToken(async httpClient =>
            {
                // Login is optional, and errors are not rewrapped, so the caller sees the mapped
                // exceptions or HttpRequestException.
                var address = GetUrl($"api/v2/logs");

                var ser = JsonConvert.SerializeObject(log);
                var writeContent = new StringContent(ser, Encoding.UTF8, "application/json");

                var response = await httpClient.PostAsync(address, writeContent);
                if (!response.IsSuccessStatusCode)
                {
                    await ProcessesStatusCodes(response);
                }

            }, false);
        }

        /// <summary>
        /// Response shape shared by ExternalLogin and ExtendLogin. GetNewApiToken stores
        /// AccessToken and RefreshToken from it, while AuthenticateAsync returns it to its caller.
        /// </summary>
        [JsonObject]
        public class LoginResultsModel
        {
            public string AccessToken { get; set; }
            public string RefreshToken { get; set; }
            public string UserId { get; set; }
        }


        /// <summary>
        /// Body posted to ExtendLogin; it holds only the stored refresh token.
        /// </summary>
        [JsonObject]
        public class ExtendLoginModel
        {
            public string RefreshToken { get; set; }
        }

        /// <summary>
        /// Trades the stored refresh token for new tokens and writes both back to
        /// _authenticatedIdentityService. It returns the new access token, or null on any failure.
        /// Because every error becomes null, AuthorizedCallWithRefreshToken only has to test for
        /// null to decide whether to throw, call anonymously or give up on the retry.
        /// </summary>
        private async Task<string> GetNewApiToken()
        {
            try
            {
                var refreshToken = await _authenticatedIdentityService.GetRefreshTokenAsync();
                // No stored refresh token means there is nothing to trade, so the method returns
                // null without a network call.
                if (!string.IsNullOrEmpty(refreshToken))
                {
                    // The refresh call must not carry the expired bearer token. Taking the
                    // unauthorized client sends the post with no Authorization header.
                    var httpClient = GetNotAuthorizedHttpClient();
                    var address = GetUrl("api/v2/account/ExtendLogin");

                    var body = JsonConvert.SerializeObject(new ExtendLoginModel { RefreshToken = refreshToken });
                    var content = new StringContent(body, Encoding.UTF8, "application/json");

                    var response = await httpClient.PostAsync(address, content);
                    // On a non-success status the stored tokens stay as they were, and only the
                    // status is logged.
                    if (!response.IsSuccessStatusCode)
                    {
                        _logger.Warn("api/v2/account/ExtendLogin unsuccesful", new Dictionary<string, string>
                        {
                            { "HTTP Status", response.StatusCode.ToString() }
                        });
                        return null;
                    }

                    var responseContent = await response.Content.ReadAsStringAsync();
                    var loginResults = JsonConvert.DeserializeObject<LoginResultsModel>(responseContent);

                    await _authenticatedIdentityService.SetAccessTokenAsync(loginResults.AccessToken);
                    // An empty RefreshToken is still stored after the warning. The next refresh
                    // then fails the check at the top and returns null without calling the server.
                    if (string.IsNullOrEmpty(loginResults.RefreshToken))
                    {
                        _logger.Warn("Refresh token is null after extending access token");
                    }
                    await _authenticatedIdentityService.SetRefreshTokenAsync(loginResults.RefreshToken);

                    return loginResults.AccessToken;
                }

                return null;
            }
            catch (Exception e)
            {
                // Any exception is reported and turned into null, so callers never see a refresh
                // error directly. This covers a network failure, a timeout, malformed JSON, or a
                // null response object when the fields are read.
                _logger.Report(e);
                return null;

            }
        }

        public async Task LinkLoginAsync(ProviderEnum provider, string accessToken)
        {
            await AuthorizedCallWithRefreshToken(async httpClient =>
            {
                // Requires login. Posts the provider and its token with Name left null.
                var address = GetUrl("api/v2/account/linklogin");

                var model = new ExternalLoginModel
                {
                    Provider = provider.ToString(),
                    AccessToken = accessToken
                };

                var body = JsonConvert.SerializeObject(model);
                var content = new StringContent(body, Encoding.UTF8, "application/json");

                var response = await httpClient.PostAsync(address, content);
                if (!response.IsSuccessStatusCode)
                {
                    if (response.StatusCode == HttpStatusCode.Conflict)
                    {
                        var responseContent = await response.Content.ReadAsStringAsync();

                        var serverMessage = JsonConvert.DeserializeObject<Dictionary<string, string>>(responseContent);
                        var messageBuilder = new StringBuilder();
                        if (serverMessage != null)
                        {
                            // Joins every value of the conflict JSON object in enumeration order
                            // with no separator, so {"error":"Already linked"} gives "Already
                            // linked". With an empty body or no values, the raw body text is
                            // passed on.
                            foreach (var next in serverMessage.Values)
                            {
                                messageBuilder.Append(next);
                            }
                            if (messageBuilder.Length > 0)
                            {
                                responseContent = messageBuilder.ToString();
                            }
                        }

                        throw new LoginLinkConflictException(responseContent);
                    }
                    await ProcessesStatusCodes(response);
                }
            }, true);
        }

        public async Task<UserData> GetUserDataAsync()
        {
            return await AuthorizedCallWithRefreshToken(async httpClient =>
            {
                // A 401 is raised as UnauthorizedException before ProcessesStatusCodes; a 403
                // still maps to UnauthorizedAccessException there.
                var address = GetUrl("api/v2/account/user");

                var response = await httpClient.GetAsync(address);
                if (!response.IsSuccessStatusCode)
                {
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        throw new UnauthorizedException();
                    }
                    await ProcessesStatusCodes(response);
                }

                var responseContent = await response.Content.ReadAsStringAsync();
                var userData = JsonConvert.DeserializeObject<UserData>(responseContent);

                return userData;
            }, true);
        }

        public async Task DeleteUserAsync()
        {
            // The lambda returns the deserialized UserData, so the generic overload is chosen, and
            // this method discards its result. A 401 is mapped as in GetUserDataAsync.
            await AuthorizedCallWithRefreshToken(async httpClient =>
            {
                var address = GetUrl("api/v2/account/user");

                var response = await httpClient.DeleteAsync(address);
                if (!response.IsSuccessStatusCode)
                {
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        throw new UnauthorizedException();
                    }
                    await ProcessesStatusCodes(response);
                }

                var responseContent = await response.Content.ReadAsStringAsync();
                var userData = JsonConvert.DeserializeObject<UserData>(responseContent);

                return userData;
            }, true);

        }


        public async Task<TournamentUpdateResponse> PutTournamentAsync(string tournamentId, TournamentUpdateData tournamentData)
        {
            try
            {
                return await AuthorizedCallWithRefreshToken(async httpClient =>
                {
                    // Login is optional. The server's TournamentUpdateResponse is returned, and
                    // HttpRequestException is rewrapped as NetworkConnectionException.
                    var address = GetUrl($"api/v2/tournaments/{tournamentId}");

                    var body = JsonConvert.SerializeObject(tournamentData);
                    var content = new StringContent(body, Encoding.UTF8, "application/json");

                    var response = await httpClient.PutAsync(address, content);
                    if (!response.IsSuccessStatusCode)
                    {
                        await ProcessesStatusCodes(response);
                    }

                    var responseContent = await response.Content.ReadAsStringAsync();
                    var tournamentResult = JsonConvert.DeserializeObject<TournamentUpdateResponse>(responseContent);
                    return tournamentResult;

                }, false);

            }
            catch (HttpRequestException e)
            {
                throw new NetworkConnectionException(e);
            }
        }

        public async Task<TournamentListResponse> GetTournaments(int count, string continuationToken)
        {
            try
            {
                return await AuthorizedCallWithRefreshToken(async httpClient =>
                {
                    var address = GetUrl($"api/v2/tournaments");
                    // Requires login. count is always sent, and the continuation token is sent
                    // only when non-empty, URL-encoded.
                    address += $"?count={count}";
                    if (!string.IsNullOrEmpty(continuationToken))
                    {
                        address += "&continuationToken=" + System.Web.HttpUtility.UrlEncode(continuationToken);
                    }

                    var response = await httpClient.GetAsync(address);
                    if (!response.IsSuccessStatusCode)
                    {
                        await ProcessesStatusCodes(response);
                    }

                    var responseContent = await response.Content.ReadAsStringAsync();
                    var tournamentResults = JsonConvert.DeserializeObject<TournamentListResponse>(responseContent);
                    return tournamentResults;

                }, true);

            }
            catch (HttpRequestException e)
            {
                throw new NetworkConnectionException(e);
            }
        }

        public async Task<TournamentReadData> GetTournament(string tournamentId)
        {
            try
            {
                // Null out access token if login not confirmed - don't throw exception as login not mandatory
                return await AuthorizedCallWithRefreshToken(async httpClient =>
                {
                    var address = GetUrl($"api/v2/tournaments/" + tournamentId);
                    // includeCode=true is always requested. A 404 becomes
                    // TournamentNotFoundException.
                    address += "?includeCode=true";

                    var response = await httpClient.GetAsync(address);
                    if (!response.IsSuccessStatusCode)
                    {
                        if (response.StatusCode == HttpStatusCode.NotFound)
                        {
                            throw new TournamentNotFoundException();
                        }
                        await ProcessesStatusCodes(response);
                    }

                    var responseContent = await response.Content.ReadAsStringAsync();
                    var tournament = JsonConvert.DeserializeObject<TournamentReadData>(responseContent);

                    return tournament;
                }, false);

            }
            catch (HttpRequestException e)
            {
                throw new NetworkConnectionException(e);
            }
        }

        public async Task MoveTournamentMatch(MoveMatchRequest request)
        {
            try
            {
                // Null out athentication token if login not confirmed - don't throw exception as login not mandatory
                await AuthorizedCallWithRefreshToken(async httpClient =>
                {
                    // Posts the whole MoveMatchRequest to a fixed path. A 404 becomes
                    // TournamentNotFoundException.
                    var address = GetUrl($"api/v2/tournaments/move-match");

                    var body = JsonConvert.SerializeObject(request);
                    var content = new StringContent(body, Encoding.UTF8, "application/json");

                    var response = await httpClient.PostAsync(address, content);
                    if (!response.IsSuccessStatusCode)
                    {
                        if (response.StatusCode == HttpStatusCode.NotFound)
                        {
                            throw new TournamentNotFoundException();
                        }
                        await ProcessesStatusCodes(response);
                    }
                }, false);

            }
            catch (HttpRequestException e)
            {
                throw new NetworkConnectionException(e);
            }
        }

        public async Task<IReadOnlyList<MatchDetails>> GetTournamentMatchesAsync(DateTime earlierThan, int count, string tournamentId, bool excludeStats)
        {
            return await AuthorizedCallWithRefreshToken(async httpClient =>
            {

                // SpecifyKind relabels the value as UTC without shifting the clock, so a local
                // 14:30 is sent as 14:30 UTC.
                var earlierThanUtc = DateTime.SpecifyKind(earlierThan, DateTimeKind.Utc);

                var address = GetUrl($"api/v2/tournaments/history/{tournamentId}");
                                // The "o" round-trip format writes ISO 8601 with fractional
                                // seconds and a trailing Z. This differs from the compact format
                                // that GetMatchesAsync sends.
                                address += $"?earlierThan={earlierThanUtc.ToString("o")}&count={count}";
                address += $"&excludeStats={excludeStats}";

                var response = await httpClient.GetAsync(address);
                if (!response.IsSuccessStatusCode)
                {
                    await ProcessesStatusCodes(response);
                }

                var responseContent = await response.Content.ReadAsStringAsync();
                var matches = JsonConvert.DeserializeObject<List<MatchDetails>>(responseContent);

                return matches;

            }, true);
        }

        /// <summary>
        /// Every path is joined after a single slash, so paths passed in must not start with "/".
        /// TENNIS_UMPIRE_API_URL, when set, points the client at another server.
        /// </summary>
        private string GetUrl(string path)
        {
            // The environment variable is read on every call, so changing it takes effect on the
            // next request. With it unset, GetUrl("api/v2/logs") gives the production base, a
            // slash, then api/v2/logs. Callers append their own query strings to the result.
            return $"{Environment.GetEnvironmentVariable("TENNIS_UMPIRE_API_URL") ?? _productionUrl}/{path}";
        }

        /// <summary>
        /// Puts the bearer token of the calling flow, when there is one, on each request.
        /// </summary>
        private class BearerTokenHandler : DelegatingHandler
        {
            /// <summary>
            /// This is the same AsyncLocal instance as the client's _accessToken, so the handler
            /// reads whatever value the sending flow set.
            /// </summary>
            private readonly AsyncLocal<string> _accessToken;

            public BearerTokenHandler(AsyncLocal<string> accessToken, HttpMessageHandler innerHandler) : base(innerHandler)
            {
                _accessToken = accessToken;
            }

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                // A null value leaves the request without an Authorization header, because the
                // client's default headers only hold the version header.
                if (_accessToken.Value != null)
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _accessToken.Value);
                }
                return base.SendAsync(request, cancellationToken);
            }
        }
    }
}
