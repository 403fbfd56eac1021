/*
 * Keeps a persistent queue of outgoing match requests and sends them one at a time. The add
 * methods serialize MatchData or MatchUpdateData to JSON and store it with a byte request type and
 * a model version. ProcessNextRequestAsync takes the next stored row, replays it through the API
 * client, and chooses from the exception type whether to keep the row for retry or delete it.
 * Network, service-unavailable and HTTP errors keep the row until MaxRetryTime has passed since
 * its first retry; every other outcome deletes it.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Prism.Logging;
using TennisUmpire.Client.Shared.DataAccess;
using TennisUmpire.Client.Shared.Services;
using TennisUmpire.DTO;

namespace TennisUmpire.Client.Shared.Implementation
{
    public class PendingRequestService : IPendingRequestService
    {
        /// <summary>
        /// Public and static, so one retry window is shared by every instance, and changing it
        /// affects requests already queued.
        /// </summary>
        public static TimeSpan MaxRetryTime = TimeSpan.FromDays(5);
        /// <summary>
        /// Written into each row as it is added.
        /// </summary>
        const int ModelVersion = 0;
        PendingRequestDataAccess _dataAccess;
        IApiClient _apiClient;
        ILogger _logger;

        public PendingRequestService(PendingRequestDataAccess dataAccess, IApiClient apiClient, ILogger logger)
        {
            _dataAccess = dataAccess;
            _apiClient = apiClient;
            _logger = logger;
        }

        /// <summary>
        /// Returns true when a row was consumed, whether it was sent or discarded. Returns false
        /// when the queue is empty or the row was kept for retry, so a caller can keep calling
        /// while it gets true.
        /// </summary>
        public async Task<bool> ProcessNextRequestAsync()
        {
            PendingRequest pendingRequest = await _dataAccess.GetNextPendingRequestAsync();

            if (pendingRequest != null)
            {
                bool temporaryError = false;
                bool success = false;

                try
                {

                    // The request type is stored as a byte and cast back to the enum here.
                    PendingRequestType requestType = (PendingRequestType)pendingRequest.Request;

                    switch (requestType)
                    {
                        case PendingRequestType.CreateMatch:
                            // SerializedModel holds the JSON that AddPendingRequestAsync wrote for
                            // this same request type.
                            var createRequest = JsonConvert.DeserializeObject<MatchData>(pendingRequest.SerializedModel);
                            await _apiClient.PutMatchAsync(createRequest);
                            break;

                        case PendingRequestType.UpdateScore:
                            var updateRequest = JsonConvert.DeserializeObject<MatchUpdateData>(pendingRequest.SerializedModel);
                            await _apiClient.UpdateScoreAsync(updateRequest);
                            break;
                    }

                    success = true;
                }
                catch (MatchNotFoundException ex)
                {
                    // These errors are not marked temporary, so the row is reported and then
                    // deleted below rather than retried.
                    _logger.Report(ex);
                }
                catch (BadRequestException ex)
                {
                    _logger.Report(ex);
                }
                catch (NetworkConnectionException)
                {
                    // Connectivity failures are not reported; they only mark the row for retry.
                    temporaryError = true;
                }
                catch (ServiceNotAvailableException)
                {
                    temporaryError = true;
                }
                catch (HttpRequestException ex)
                {
                    temporaryError = true;

                    _logger.Report(ex);
                }
                catch (Exception ex)
                {
                    _logger.Report(ex);
                }


                // Handle temporary errors
                if (temporaryError)
                {
                    // Example: the first failure sets RetryCount to 1 and stamps FirstRetryUtc.
                    // Further failures within 5 days increment the count. A failure 6 days after
                    // the stamp fails this test, so the row is deleted.
                    if (pendingRequest.RetryCount == 0 || DateTime.UtcNow - pendingRequest.FirstRetryUtc < MaxRetryTime)
                    {
                        // A time is taken only on the first retry, because the retry window is
                        // measured from that stamp.
                        if (pendingRequest.RetryCount == 0)
                        {
                            await _dataAccess.UpdateRetryCountAsync(pendingRequest.Id, pendingRequest.RetryCount + 1, DateTime.UtcNow);
                        }
                        else
                        {
                            await _dataAccess.UpdateRetryCountAsync(pendingRequest.Id, pendingRequest.RetryCount + 1, null);
                        }

                        return false;
                    }
                }

                // Reached on success, on any non-temporary error, and on a temporary error once
                // the retry window has passed.
                await _dataAccess.DeletePendingRequestAsync(pendingRequest.Id);

                // Warns only when a row that had already been retried is dropped without success.
                // A non-temporary failure on the first try is only reported above.
                if (!success && pendingRequest.RetryCount > 0)
                {
					_logger.Warn("Removed previous request", new Dictionary<string, string>()
					{
						{ "Retry Count", pendingRequest.RetryCount.ToString() },
						{ "Request type", Enum.GetName(typeof(PendingRequestType), pendingRequest.Request)}
					});
                }

                return true;
            }

            return false;
        }

        public async Task AddCreateMatchRequestAsync(MatchData matchData)
        {
            await AddPendingRequestAsync(PendingRequestType.CreateMatch, matchData);
        }

        public async Task AddUpdateMatchScoreRequestAsync(MatchUpdateData matchData)
        {
            await AddPendingRequestAsync(PendingRequestType.UpdateScore, matchData);
        }

        /// <summary>
        /// Convert.ToByte on the enum throws OverflowException for values above 255, which the byte
        /// column could not hold.
        /// </summary>
        async Task AddPendingRequestAsync<TRequest>(PendingRequestType requestType, TRequest requestData)
        {
            var request = new PendingRequest()
            {
                ModelVersion = ModelVersion,
                Request = Convert.ToByte(requestType),
                SerializedModel = JsonConvert.SerializeObject(requestData)
            };

            await _dataAccess.AddPendingRequestAsync(request);
        }
    }
}
