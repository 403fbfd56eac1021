/*
 * JSON request carrying a player link id and a player id.
 */
using Newtonsoft.Json;

namespace TennisUmpire.DTO
{
    [JsonObject]
    public class PlayerTransferRequest
    {
        public string PlayerLinkId { get; set; }

        public string PlayerId { get; set; }
    }
}
