/*
 * Prism event whose payload carries the id of the deleted match. The id is set through the
 * constructor but can also be changed afterwards.
 */
using Prism.Events;

namespace TennisUmpire.Client.Shared.Events
{
    public class MatchDeletedEventData
    {
        public MatchDeletedEventData(string matchId)
        {
            MatchId = matchId;
        }

        public string MatchId { get; set; }
    }

    public class MatchDeletedEvent : PubSubEvent<MatchDeletedEventData>
    {
    }
}
