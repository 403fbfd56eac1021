using Newtonsoft.Json;

namespace TennisUmpire.DTO
{
    /// <summary>
    /// A reply of api/Players/Link request
    /// </summary>
    [JsonObject]
    public class PlayerInviteResponse
    {
        /// <summary>
        /// Id of the legacy player link row
        /// </summary>
        public string Id { get; set; }
    }
}
