/*
 * Handles player operations for the client. Names of locally recorded players come from
 * PlayersDataAccess; lists, details, favorites, notifications, claims, merges, deletes,
 * head-to-head data and invite links go to the API client. Most calls that change server data
 * record a telemetry event through the logger after the API call returns, so a failed call records
 * nothing. Invite links come back as InviteLinkData whose Url joins the base address with the
 * invite id the server issued.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using TennisUmpire.Client.Shared.DataAccess;
using Prism.Logging;
using TennisUmpire.Client.Shared.Services;
using TennisUmpire.DTO;

namespace TennisUmpire.Client.Shared.Implementation
{
    public class PlayersService : IPlayersService
    {

        readonly PlayersDataAccess _playersDataAccess;
        readonly IApiClient _apiClient;
        readonly ILogger _logger;
        const string _baseUrl = "https://www.app-host.example";

        public PlayersService(PlayersDataAccess playersDataAccess, IApiClient apiClient, ILogger logger)
        {
            _playersDataAccess = playersDataAccess;
            _apiClient = apiClient;
            _logger = logger;
        }

        /// <summary>
        /// Stores the name with the match time locally; no server call is made.
        /// </summary>
        public async Task AddPlayerAsync(string playerName, DateTime matchTimeUtc)
        {
            await _playersDataAccess.AddPlayerAsync(playerName, matchTimeUtc);
        }

        /// <summary>
        /// Projects stored players to their names only, keeping the order the data access returns.
        /// </summary>
        public async Task<IReadOnlyList<string>> GetLocalPlayerNamesAsync()
        {
            var players = await _playersDataAccess.GetPlayersAsync();
            return players.Select(x => x.Name).ToList();
        }

        public async Task<PagedResponse<PlayerData>> GetServerUserPlayersAsync(int maxCount, PlayerSorting sorting, bool sortAsc, PlayerFilter filter, bool allowEnterScoreOnly, string name, string continuationToken)
        {
            // Passes null for the tournament id, the argument that GetServerTournamentPlayersAsync
            // fills instead.
            return await _apiClient.GetPlayers(maxCount, sorting, sortAsc, filter, allowEnterScoreOnly, null, name, continuationToken);
        }


        public async Task<PagedResponse<PlayerData>> GetServerTournamentPlayersAsync(int maxCount, string tournamentId, string name, string continuationToken)
        {
            // Fixes sorting to name ascending, PlayerFilter.All and allowEnterScoreOnly false;
            // only the tournament, name and paging token vary.
            return await _apiClient.GetPlayers(maxCount, PlayerSorting.Name, true, PlayerFilter.All, false, tournamentId, name, continuationToken);
        }

        public async Task<PlayerDetails> GetServerPlayerDetailsAsync(string playerId)
        {
            return await _apiClient.GetPlayerDetails(playerId);
        }

        /// <summary>
        /// A PlayerNotFoundException becomes null, so callers must check for null rather than
        /// catch; other exceptions still propagate.
        /// </summary>
        public async Task<PlayerDetails> GetServerSelfPlayerAsync()
        {
            try
            {
                return await _apiClient.GetSelfPlayerAsync();
            }
            catch (PlayerNotFoundException)
            {
                return null;
            }
		}

        public async Task UpdateSeverPlayerAsync(PlayerUpdateData player)
        {
            await _apiClient.AddOrUpdatePlayer(player);
            _logger.TrackEvent("Player updated");
        }

        /// <summary>
        /// Overwrites any PlayerId on the caller's object with a fresh GUID, then makes the same
        /// AddOrUpdatePlayer call that updates use. The caller sees the new id on its object
        /// afterwards.
        /// </summary>
        public async Task AddSeverPlayerAsync(PlayerUpdateData player)
        {
            player.PlayerId = Guid.NewGuid().ToString();
            await _apiClient.AddOrUpdatePlayer(player);
            _logger.TrackEvent("Player added");
        }


        public async Task SetServerPlayerFavoriteAsync(string playerId, bool favorite)
        {
            await _apiClient.SetPlayerFavoriteAsync(playerId, favorite);

			// The flag goes into the event as "True" or "False", the output of bool.ToString.
			var properties = new Dictionary<string, string>() {
				{ "Favorite", favorite.ToString() },
			};

			_logger.TrackEvent("Player favorite", properties);
        }

        public async Task SetServerPlayerNotificationsAsync(string playerId, bool notifications)
        {
            await _apiClient.SetPlayerNotificationsAsync(playerId, notifications);

			var properties = new Dictionary<string, string>() {
				{ "Notifications", notifications.ToString() },
			};

			_logger.TrackEvent("Player Notifications", properties);
        }

        public async Task SetServerPlayerClaimedAsync(string playerId, ClaimedRelationship relationship)
        {
            await _apiClient.SetPlayerClaimedAsync(playerId, relationship);
			// Enum ToString logs the relationship by its member name, or by its number when the
			// value matches no member.
			var properties = new Dictionary<string, string>() {
				{ "Relationship", relationship.ToString() },
			};
            _logger.TrackEvent("Player claimed", properties);
        }

        public async Task MergePlayersAsync(string fromPlayerId, string toPlayerId)
        {
            await _apiClient.MergePlayersAsync(fromPlayerId, toPlayerId);
            // Tracked only after the merge call returns; if it throws, no event is recorded.
            _logger.TrackEvent("Player merged");
        }

        public async Task DeletePlayersAsync(string playerId)
        {
            await _apiClient.DeletePlayerAsync(playerId);
            _logger.TrackEvent("Player deleted");
        }

        public async Task<HeadToHeadData> GetHeadToHeadDataAsync(string player1Id, string player2Id)
        {
            return await _apiClient.GetHeadToHeadDataAsync(player1Id, player2Id);
        }

        /// <summary>
        /// Example: an invite id of abc yields a Url ending in /player/invite/abc. AllowEnterScore
        /// echoes the argument, not a value returned by the server.
        /// </summary>
        public async Task<InviteLinkData> CreateInviteLinkAsync(string playerId, bool allowEnterScore)
        {
            var inviteId = await _apiClient.CreatePlayerInviteLinkAsync(playerId, allowEnterScore);
            _logger.TrackEvent("Invite link created");

            var inviteLink = new InviteLinkData()
            {
                Id = inviteId,
                Url = $"{_baseUrl}/player/invite/{inviteId}",
                AllowEnterScore = allowEnterScore
            };

            return inviteLink;
        }

        public async Task AcceptPlayerInviteLinkAsync(string playerInviteLinkId, bool notificationsOn)
        {
            await _apiClient.AcceptPlayerInviteLinkAsync(playerInviteLinkId, notificationsOn);
            _logger.TrackEvent("Player accepted");
        }

        public async Task TransferPlayerLinkAsync(string playerLinkId, string playerId)
        {
            await _apiClient.TransferPlayerLinkAsync(playerLinkId, playerId);
            _logger.TrackEvent("Player transferred");
        }

        public async Task<IReadOnlyList<PlayerLinkData>> GetPlayerLinks(string playerId)
        {
            return await _apiClient.GetPlayerLinksAsync(playerId);
        }

        public async Task<PlayerLinkData> GetPlayerInviteAsync(string playerLinkId)
        {
            return await _apiClient.GetPlayerInviteAsync(playerLinkId);
        }

        public async Task<PlayerLinkData> GetPlayerLinkAsync(string playerLinkId, string playerId)
        {
            return await _apiClient.GetPlayerLinkAsync(playerLinkId, playerId);
        }

        public async Task DeletePlayerLinkAsync(string linkId, string playerId)
        {
            await _apiClient.DeletePlayerLinkAsync(linkId, playerId);
            _logger.TrackEvent("Player link revoked");
        }

		public async Task UpdatePlayerLinkAsync(PlayerLinkUpdateData playerLink, string playerId)
		{
			await _apiClient.UpdatePlayerLinkAsync(playerLink, playerId);
		}
	}
}
