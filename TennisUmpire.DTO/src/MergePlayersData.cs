/*
 * JSON request naming a source and a target player id.
 */
using Newtonsoft.Json;

namespace TennisUmpire.DTO
{
    [JsonObject]
    public class MergePlayersData
    {
        public string FromPlayerId { get; set; }
        public string ToPlayerId { get; set; }
    }
}
