/*
 * Player access from two sources. Local player names are added with a UTC match time. Server
 * players carry details, favorites, notifications, claims, merging, deletion and head-to-head
 * data. A second group manages player links and invites. Server list calls return PagedResponse
 * pages that take a continuation token.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TennisUmpire.DTO;

namespace TennisUmpire.Client.Shared.Services
{
    public interface IPlayersService
    {
        Task<IReadOnlyList<string>> GetLocalPlayerNamesAsync();
        Task AddPlayerAsync(string playerName, System.DateTime matchTimeUtc);

        /// <summary>
        /// Has the same parameters as IApiClient.GetPlayers except tournamentId, which
        /// GetServerTournamentPlayersAsync takes instead, without sorting or filter.
        /// </summary>
        Task<PagedResponse<PlayerData>> GetServerUserPlayersAsync(int maxCount, PlayerSorting sorting, bool sortAsc, PlayerFilter filter, bool allowEnterScoreOnly, string name, string continuationToken);
        Task<PagedResponse<PlayerData>> GetServerTournamentPlayersAsync(int maxCount, string tournamentId, string name, string continuationToken);
        Task<PlayerDetails> GetServerPlayerDetailsAsync(string playerId);
        Task<PlayerDetails> GetServerSelfPlayerAsync();
        /// <summary>
        /// Update and add both take a PlayerUpdateData, where IApiClient has a single
        /// AddOrUpdatePlayer.
        /// </summary>
        Task UpdateSeverPlayerAsync(PlayerUpdateData player);
        Task AddSeverPlayerAsync(PlayerUpdateData player);
        Task SetServerPlayerFavoriteAsync(string playerId, bool favorite);
        Task SetServerPlayerNotificationsAsync(string playerId, bool notifications);
        Task SetServerPlayerClaimedAsync(string playerId, ClaimedRelationship relationship);
        Task MergePlayersAsync(string fromPlayerId, string toPlayerId);
        Task DeletePlayersAsync(string playerId);
        Task<HeadToHeadData> GetHeadToHeadDataAsync(string player1Id, string player2Id);

        /// <summary>
        /// Returns InviteLinkData, where IApiClient.CreatePlayerInviteLinkAsync returns a string.
        /// </summary>
        Task<InviteLinkData> CreateInviteLinkAsync(string playerId, bool allowEnterScore);
        Task AcceptPlayerInviteLinkAsync(string playerInviteLinkId, bool notificationsOn);
        Task<IReadOnlyList<PlayerLinkData>> GetPlayerLinks(string playerId);
        Task DeletePlayerLinkAsync(string playerLinkId, string playerId);
        Task TransferPlayerLinkAsync(string playerLinkId, string playerId);
        Task<PlayerLinkData> GetPlayerInviteAsync(string playerLinkId);
        Task<PlayerLinkData> GetPlayerLinkAsync(string playerLinkId, string playerId);
        Task UpdatePlayerLinkAsync(PlayerLinkUpdateData playerLink, string playerId);
    }
}
