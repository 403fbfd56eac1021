/*
 * Prism event with no payload, raised when a match completes.
 */
using Prism.Events;

namespace TennisUmpire.Client.Shared.Events
{
    public class MatchCompletedEvent : PubSubEvent
    {
    }
}
