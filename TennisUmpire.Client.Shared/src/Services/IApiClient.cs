/*
 * Declares the client's server calls, grouped as sign-in, matches, players, player links, user,
 * tournaments and logging, each returning a Task and exchanging TennisUmpire.DTO types. Match
 * lists are paged by an earlierThan time plus a count, while players and tournaments take a
 * continuation token and come back as paged responses. Most match calls carry a tournamentId
 * beside the match id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TennisUmpire.DTO;
using TennisUmpire.Client.Shared.Implementation;
using System;

namespace TennisUmpire.Client.Shared.Services
{
    public interface IApiClient
    {
        Task LinkLoginAsync(ProviderEnum provider, string accessToken);
        /// <summary>
        /// The result type is nested in the concrete ApiClient class, so this interface depends on
        /// that class.
        /// </summary>
        Task<ApiClient.LoginResultsModel> AuthenticateAsync(ProviderEnum provider, string accessToken, string name);

        Task PutMatchAsync(MatchData matchData);
        /// <summary>
        /// PatchMatchAsync takes a dictionary of field values in place of the full MatchData that
        /// PutMatchAsync takes.
        /// </summary>
        Task PatchMatchAsync(string matchId, string tournamentId, IDictionary<string, object> matchData);
        Task UpdateScoreAsync(MatchUpdateData updateData);
        /// <summary>
        /// Has the same parameters as IMatchHistoryService.GetMatchesAsync.
        /// </summary>
        Task<IReadOnlyList<MatchDetails>> GetMatchesAsync(DateTime earlierThan, int count, string player1Id, string player2Id, bool excludeStats);
        Task DeleteMatchAsync(string matchId, string tournamentId);
        Task<IReadOnlyCollection<MatchHistoryRecord>> GetMatchActivityAsync(string matchId, string playerId, string tournamentId);
        Task<MatchDetails> GetMatchDetails(string matchId, string playerId, string tournamentId);
        Task<MatchFullState> GetMatchFullState(string matchId, string tournamentId);
        Task LinkMatch(string matchId);
        Task UnlinkMatch(string matchId);

        /// <summary>
        /// IPlayersService has a user variant of this lookup without tournamentId, and a tournament
        /// variant with tournamentId but no sorting or filter.
        /// </summary>
        Task<PagedResponse<PlayerData>> GetPlayers(int maxCount, PlayerSorting sorting, bool sortAsc, PlayerFilter filter, bool allowEnterScoreOnly, string tournamentId, string name, string continuationToken);
        Task<PlayerDetails> GetPlayerDetails(string playerId);
        Task<PlayerDetails> GetSelfPlayerAsync();
        Task AddOrUpdatePlayer(PlayerUpdateData player);
        Task SetPlayerFavoriteAsync(string playerId, bool favorite);
        Task SetPlayerNotificationsAsync(string playerId, bool notifications);
        Task SetPlayerClaimedAsync(string playerId, ClaimedRelationship relationship);
        Task MergePlayersAsync(string fromPlayerId, string toPlayerId);
        Task DeletePlayerAsync(string playerId);
        Task<HeadToHeadData> GetHeadToHeadDataAsync(string player1Id, string player2Id);

        /// <summary>
        /// Returns the link as a string, while the invite methods below take an invite link id, and
        /// the link methods take a link id together with a playerId.
        /// </summary>
        Task<string> CreatePlayerInviteLinkAsync(string playerId, bool allowEnterScore);
        Task AcceptPlayerInviteLinkAsync(string playerInviteLinkId, bool notificationsOn);
        Task TransferPlayerLinkAsync(string playerLinkId, string playerId);
        Task<IReadOnlyList<PlayerLinkData>> GetPlayerLinksAsync(string playerId);
        Task<PlayerLinkData> GetPlayerInviteAsync(string playerLinkId);
        Task<PlayerLinkData> GetPlayerLinkAsync(string playerLinkId, string playerId);
        Task DeletePlayerLinkAsync(string playerLinkId, string playerId);
        Task UpdatePlayerLinkAsync(PlayerLinkUpdateData playerLink, string playerId);

        Task<UserData> GetUserDataAsync();
        Task DeleteUserAsync();

        Task<TournamentUpdateResponse> PutTournamentAsync(string tournamentId, TournamentUpdateData tournamentData);
        Task<TournamentListResponse> GetTournaments(int count, string continuationToken);
        Task<TournamentReadData> GetTournament(string tournamentId);
        Task MoveTournamentMatch(MoveMatchRequest request);

        /// <summary>
        /// Uses the same earlierThan and count paging as GetMatchesAsync, but takes a tournamentId
        /// in place of player ids.
        /// </summary>
        Task<IReadOnlyList<MatchDetails>> GetTournamentMatchesAsync(DateTime earlierThan, int count, string tournamentId, bool excludeStats);

        Task PostLogAsync(LogModel log);
    }
}
