using Newtonsoft.Json;

namespace TennisUmpire.DTO
{
    /// <summary>
    /// Pieces of information that could be updated in an existing link
    /// </summary>
    [JsonObject]
    public class PlayerLinkUpdateData
    {
        /// <summary>
        /// Id of the link to update
        /// </summary>
        public string Id { get; set; } 

        /// <summary>
        /// True if the owner could stand on behalf of a linked object
        /// </summary>
        public bool AllowEnterScore { get; set; }
    }
}
