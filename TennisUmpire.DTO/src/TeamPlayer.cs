using Newtonsoft.Json;

namespace TennisUmpire.DTO
{
    /// <summary>
    /// Information about a team player
    /// </summary>
    [JsonObject]
    public class TeamPlayer
    {
        /// <summary>
        /// Id of the first player of a doubles team
        /// </summary>
        public string PlayerAId { get; set; }

        /// <summary>
        /// Name of the first player of a doubles team
        /// </summary>
        public string PlayerAName { get; set; }

        /// <summary>
        /// Id of the second player of a doubles team
        /// </summary>
        public string PlayerBId { get; set; }

        /// <summary>
        /// Name of the second player of a doubles team
        /// </summary>
        public string PlayerBName { get; set; }
    }
}
