using Newtonsoft.Json;

namespace TennisUmpire.DTO
{
    [JsonObject]
    public class PlayerInviteRequest
    {
        /// <summary>
        /// Id of the player to send the inviation for
        /// </summary>
        public string PlayerId { get; set; }

        /// <summary>
        /// True to let the invited user enter scores for the player.
        /// </summary>
        public bool AllowEnterScore { get; set; }
    }
}
