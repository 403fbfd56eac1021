/*
 * Prism event published with the id of the live match that was updated.
 */
using Prism.Events;

namespace TennisUmpire.Client.Shared.Events
{
    public class LiveMatchUpdatedData
    {
        public string MatchId { get; set; }
    }

    public class LiveMatchUpdatedEvent : PubSubEvent<LiveMatchUpdatedData>
    {
    }
}
