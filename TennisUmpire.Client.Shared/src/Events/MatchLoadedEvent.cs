/*
 * Prism event with no payload, raised when a match is loaded.
 */
using Prism.Events;

namespace TennisUmpire.Client.Shared.Events
{
    public class MatchLoadedEvent : PubSubEvent
    {
    }
}
