// Stand-in for Prism's event aggregator (Prism is not served): only the members this project calls.
using System;
using System.Collections.Generic;

namespace Prism.Events
{
    public interface IEventAggregator
    {
        TEvent GetEvent<TEvent>() where TEvent : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new();

        public TEvent GetEvent<TEvent>() where TEvent : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEvent), out var found))
                {
                    found = new TEvent();
                    _events[typeof(TEvent)] = found;
                }
                return (TEvent)found;
            }
        }
    }

    public abstract class EventBase
    {
        private readonly List<Delegate> _subscribers = new();

        protected void Add(Delegate action)
        {
            lock (_subscribers)
                _subscribers.Add(action);
        }

        protected Delegate[] Subscribers()
        {
            lock (_subscribers)
                return _subscribers.ToArray();
        }
    }

    public class PubSubEvent : EventBase
    {
        /// <summary>
        /// Returns nothing and holds the delegate strongly, with no Unsubscribe; Prism's Subscribe
        /// returns a SubscriptionToken and by default holds the subscriber weakly.
        /// </summary>
        public void Subscribe(Action action) => Add(action);

        public void Publish()
        {
            foreach (Action action in Subscribers())
                action();
        }
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        public void Subscribe(Action<TPayload> action) => Add(action);

        public void Publish(TPayload payload)
        {
            foreach (Action<TPayload> action in Subscribers())
                action(payload);
        }
    }
}
