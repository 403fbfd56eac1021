/*
 * Prism event with no payload, raised when a match starts.
 */
using Prism.Events;

namespace TennisUmpire.Client.Shared.Events
{
    public class MatchStartedEvent : PubSubEvent
    {
    }
}
