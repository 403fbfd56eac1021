/*
 * Prism event whose payload wraps the MatchTimerData from the services layer.
 */
using Prism.Events;
using TennisUmpire.Client.Shared.Services;

namespace TennisUmpire.Client.Shared.Events
{
    public class TimerStateChangedEventData
    {
        public MatchTimerData TimerData { get; set; }
    }

    public class TimerStateChangedEvent : PubSubEvent<TimerStateChangedEventData>
    {
    }
}
