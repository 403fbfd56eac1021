/*
 * Match history record, serializable to JSON, with the match state attached.
 */
using TennisUmpire.DTO;
using Newtonsoft.Json;

namespace TennisUmpire.Client.Shared.DataAccess
{
    [JsonObject]
    public class StateMatchHistoryRecord : MatchHistoryRecord
    {
        public MatchState State { get; set; }
    }
}
