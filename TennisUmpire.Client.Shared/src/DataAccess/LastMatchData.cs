/*
 * Serializable match data, with the index of the last activity and the ultimate flag added.
 */
using Newtonsoft.Json;
using TennisUmpire.Client.Shared.DataAccess.DataModel;
using TennisUmpire.DTO;

namespace TennisUmpire.Client.Shared.DataAccess
{
    [JsonObject]
    public class LastMatchData : MatchData
    {
        public int LastActivityIndex { get; set; }

        public bool IsUltimate { get; set; }
    }
}
