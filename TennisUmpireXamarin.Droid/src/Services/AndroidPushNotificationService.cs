/*
 * Links the app's push features to FirebaseNotificationService. The constructor subscribes to that
 * service's static PushNotificationReceived event, and each payload is routed by its messageType.
 * LiveScore, which is also used when the key is missing, publishes LiveMatchUpdatedEvent.
 * MatchStarted and MatchCompleted show a local notification. Any other type is ignored. The
 * subscribe methods queue a template registration on a pool thread and return at once, so their
 * result tells only whether Play Services was available, not whether registration succeeded.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Prism.Events;
using Prism.Logging;
using TennisUmpire.Client.Settings;
using TennisUmpire.Client.Shared.Events;
using TennisUmpire.Client.Shared.Services;
using Xamarin.Forms;

namespace TennisUmpireXamarin.Droid.Services
{
    public class AndroidPushNotificationService : IPushNotificationService
    {
        /// <summary>
        /// Compared with the messageType value by exact, case-sensitive match.
        /// </summary>
        private const string _liveScoreMessageType = "LiveScore";
        private const string _matchStartedMessageType = "MatchStarted";
        private const string _matchCompletedMessageType = "MatchCompleted";

        private readonly ILogger _logger;
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Serializes to {"data":{"MatchId":"$(MatchId)"}}; Azure Notification Hubs fills each
        /// $(Name) expression from the sent message. A data-only payload is always delivered to
        /// OnMessageReceived.
        /// </summary>
        private readonly string _liveUpdateTemplate = Newtonsoft.Json.JsonConvert.SerializeObject(new
        {
            data = new { MatchId = "$(MatchId)" }
        });
        private const string _liveUpdateTemplateName = "live-update";
        /// <summary>
        /// Because this template has a notification block, FCM lets the system show it while the
        /// app is in the background; the data block repeats Title and Body for when the message
        /// reaches OnMessageReceived.
        /// </summary>
        private readonly string _userTemplate = Newtonsoft.Json.JsonConvert.SerializeObject(new
        {
            notification = new { title = "$(Title)", body = "$(Body)", icon = "ball_48" },
            data = new { UserId = "$(UserId)", MatchId = "$(MatchId)", MessageType = "$(MessageType)", Title = "$(Title)", Body = "$(Body)" }
        });
        private const string _userTemplateName = "user-notifications";
        public AndroidPushNotificationService(
            ILogger logger,
            IEventAggregator eventAggregator,
            IAppSettings appSettings)
        {
            _logger = logger;
            _eventAggregator = eventAggregator;
            // The static event keeps a reference to this instance for as long as the process runs.
            FirebaseNotificationService.PushNotificationReceived += FirebaseNotificationService_PushNotificationReceived;
        }
        public Task InitAsync()
        {
            return Task.CompletedTask;
        }

        private void FirebaseNotificationService_PushNotificationReceived(object sender, IDictionary<string, string> parameters)
        {
            // Live-update payloads carry only MatchId, so a missing type is read as LiveScore. The
            // lowercase keys still match MatchId and MessageType because OnMessageReceived builds
            // a case-insensitive dictionary.
            if (!parameters.TryGetValue("messageType", out var messageType))
                messageType = _liveScoreMessageType;
            switch (messageType)
            {
                case _liveScoreMessageType:
                    {
                        if (parameters.TryGetValue("matchId", out var matchId))
                        {
                            _eventAggregator.GetEvent<LiveMatchUpdatedEvent>().Publish(new LiveMatchUpdatedData
                            {
                                MatchId = matchId
                            });
                        }

                        break;
                    }

                case _matchStartedMessageType:
                case _matchCompletedMessageType:
                    {
                        // All three values must be present; if any is missing, no notification is
                        // shown.
                        if (parameters.TryGetValue("title", out var title) && parameters.TryGetValue("body", out var body) && parameters.TryGetValue("matchId", out var matchId))
                        {
                            FirebaseNotificationService.Instance.SendNotification(title, body, messageType, matchId);
                        }

                        break;
                    }
            }
        }
        public Task<bool> SubscribeToLiveMatchAsync(string matchId)
        {
            if (MainActivity.Instance.IsPlayServicesAvailable)
            {
                // Not awaited: the registration runs in the background and any failure only
                // reaches the logger.
                Task.Run(() =>
                {
                    try
                    {
                        // The match id is the only tag, so this device gets live updates sent to
                        // that match.
                        FirebaseNotificationService.Instance.SendRegistrationToServer(_liveUpdateTemplateName, _liveUpdateTemplate, new string[] { matchId });
                    }
                    catch (Exception ex)
                    {
                        _logger.Report(ex);
                    }
                });

                return Task.FromResult(true);
            }
            return Task.FromResult(false);
        }

        public Task<bool> SubscribeToUserIdAsync(string userId)
        {
            if (MainActivity.Instance.IsPlayServicesAvailable)
            {
                Task.Run(() =>
                {
                    try
                    {
                        FirebaseNotificationService.Instance.SendRegistrationToServer(_userTemplateName, _userTemplate, new string[] { userId });
                    }
                    catch (Exception ex)
                    {
                        _logger.Report(ex);
                    }
                });

                return Task.FromResult(true);
            }
            return Task.FromResult(false);
        }
    }
}
