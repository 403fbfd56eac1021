using Newtonsoft.Json;

namespace TennisUmpire.DTO
{
    /// <summary>
    /// Accepts an invitation by its id.
    /// </summary>
    [JsonObject]
    public class PlayerAcceptInviteRequest
    {
        /// <summary>
        /// Id of the invitation
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// True to turn on notifications about the player
        /// </summary>
        public bool NotificationsOn { get; set; }
    }
}
