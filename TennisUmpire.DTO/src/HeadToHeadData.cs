/*
 * JSON data pairing two player names with a win count for each.
 */
using Newtonsoft.Json;

namespace TennisUmpire.DTO
{
    [JsonObject]
    public class HeadToHeadData
    {
        public string Player1Name { get; set; }
        public string Player2Name { get; set; }
        public int Player1Wins { get; set; }
        public int Player2Wins { get; set; }
    }
}
