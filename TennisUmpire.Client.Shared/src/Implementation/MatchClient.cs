/*
 * Handles client-side match operations along two paths. Creating a match and posting score updates
 * go into the pending-request queue, and then the background uploader is prompted. Deleting,
 * linking, reading details or full state, entering results and patching go straight to the API
 * client. Deleting or unlinking publishes MatchDeletedEvent through the event aggregator once the
 * server call finishes, and some calls record a telemetry event through the logger. The class
 * holds no state beyond its injected services.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Prism.Events;
using Prism.Logging;
using TennisUmpire.Client.Shared.Events;
using TennisUmpire.Client.Shared.Services;
using TennisUmpire.DTO;

namespace TennisUmpire.Client.Shared.Implementation
{
    public class MatchClient : IMatchClient
    {
        IApiClient _apiClient;
        IEventAggregator _eventAggregator;
        IBackgroundUploader _backgroundUploader;
        IPendingRequestService _pendingRequestService;
        ILogger _logger;

        public MatchClient(IApiClient apiClient, IEventAggregator eventAggregator, IBackgroundUploader backgroundUploader, IPendingRequestService pendingRequestService, ILogger logger)
        {
            _apiClient = apiClient;
            _eventAggregator = eventAggregator;
            _backgroundUploader = backgroundUploader;
            _pendingRequestService = pendingRequestService;
            _logger = logger;
        }

        /// <summary>
        /// Stores the match in the pending queue before prompting the uploader, so the request is
        /// kept even if sending fails. The uploader is signalled only after the row exists, so it
        /// can find it.
        /// </summary>
        public async Task RequestCreateMatchAsync(MatchData matchData)
        {
            await _pendingRequestService.AddCreateMatchRequestAsync(matchData);
            _backgroundUploader.ProcessNextRequest();
        }

        /// <summary>
        /// Sends the match at once, bypassing the queue, so any failure reaches the caller instead
        /// of being retried.
        /// </summary>
        public Task CreateMatchAsync(MatchData matchData)
        {
            return _apiClient.PutMatchAsync(matchData);
        }


        /// <summary>
        /// Builds the update from the arguments and queues it the same way as a create, so score
        /// changes wait in the queue until the uploader sends them.
        /// </summary>
        public async Task RequestUpdateMatchScoreAsync(string matchId, MatchScore score, MatchHistoryRecord activity, MatchState state, DateTimeOffset? startTime, DateTimeOffset modifiedTime, TimeSpan? matchDuration, string tournamentId)
        {
            var updateData = new MatchUpdateData
            {
                MatchId = matchId,
                TournamentId = tournamentId,
                Score = score,
                Activity = activity,
                StartTime = startTime,
                MatchState = state,
                ModifiedTime = modifiedTime
            };

            if (matchDuration.HasValue)
            {
                // Convert.ToInt32 rounds TotalSeconds to the nearest whole second, with halves
                // going to even: 90.5 s gives 90 and 91.5 s gives 92. With no duration,
                // MatchDurationSec keeps its default.
                updateData.MatchDurationSec = Convert.ToInt32(matchDuration.Value.TotalSeconds);
            }

            await _pendingRequestService.AddUpdateMatchScoreRequestAsync(updateData);
            _backgroundUploader.ProcessNextRequest();
        }

        public async Task DeleteMatchAsync(string matchId, string tournamentId)
        {
            await _apiClient.DeleteMatchAsync(matchId, tournamentId);
            // Published only after the server delete completes; if the API call throws, no event
            // goes out.
            _eventAggregator.GetEvent<MatchDeletedEvent>().Publish(new MatchDeletedEventData(matchId));
        }

        public Task<MatchDetails> GetMatchDetails(string matchId, string playerId, string tournamentId)
        {
            return _apiClient.GetMatchDetails(matchId, playerId, tournamentId);
        }

        public async Task LinkMatchAsync(string matchId)
        {
            await _apiClient.LinkMatch(matchId);
            _logger.TrackEvent("Match linked");
        }

        public async Task UnlinkMatchAsync(string matchId)
        {
            await _apiClient.UnlinkMatch(matchId);
            // Raises the same MatchDeletedEvent as a delete, carrying only the match id.
            _eventAggregator.GetEvent<MatchDeletedEvent>().Publish(new MatchDeletedEventData(matchId));
        }

        public Task<MatchFullState> GetFullMatchState(string matchId, string tournamentId)
        {
            return _apiClient.GetMatchFullState(matchId, tournamentId);
        }

        /// <summary>
        /// Records a finished result directly with the server, with status ResultEntered, without
        /// going through the queue. CreatedTime and ModifiedTime each read the local clock
        /// separately, so they may differ slightly.
        /// </summary>
        public async Task EnterMatchAsync(string matchId, string player1Id, string player1Name, string player2Id, string player2Name, MatchScore score, DateTimeOffset startTime)
        {
            var match = new MatchData()
            {
                MatchId = matchId,
                Player1Id = player1Id,
                Player1Name = player1Name,
                Player2Id = player2Id,
                Player2Name = player2Name,
                StartTime = startTime,
                CreatedTime = DateTimeOffset.Now,
                ModifiedTime = DateTimeOffset.Now,
                MatchStatus = MatchStatus.ResultEntered,
                Score = score
            };

            await _apiClient.PutMatchAsync(match);

            _logger.TrackEvent("Score entered");
        }

        public Task UpdateMatchAsync(string matchId, string tournamentId, IDictionary<string, object> matchData)
        {
            return _apiClient.PatchMatchAsync(matchId, tournamentId, matchData);
        }
    }
}
