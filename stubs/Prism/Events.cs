// Stand-in for Prism.Events (not served): one event object per event class, whose subscribers are
// called on the thread that publishes.
using System;
using System.Collections.Generic;

namespace Prism.Events
{
    public interface IEventAggregator
    {
        TEvent GetEvent<TEvent>() where TEvent : new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, object> _events = new Dictionary<Type, object>();

        /// <summary>The same instance for every call with the same event class.</summary>
        public TEvent GetEvent<TEvent>() where TEvent : new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEvent), out var found))
                {
                    found = new TEvent();
                    _events.Add(typeof(TEvent), found);
                }

                return (TEvent)found;
            }
        }
    }

    /// <summary>An event without payload.</summary>
    public class PubSubEvent
    {
        private readonly List<Action> _subscribers = new List<Action>();

        public void Subscribe(Action action)
        {
            lock (_subscribers)
            {
                _subscribers.Add(action);
            }
        }

        public void Publish()
        {
            Action[] subscribers;
            lock (_subscribers)
            {
                subscribers = _subscribers.ToArray();
            }

            foreach (var subscriber in subscribers)
            {
                subscriber();
            }
        }
    }

    /// <summary>An event that hands a payload of type T to its subscribers.</summary>
    public class PubSubEvent<TPayload>
    {
        private readonly List<Action<TPayload>> _subscribers = new List<Action<TPayload>>();

        public void Subscribe(Action<TPayload> action)
        {
            lock (_subscribers)
            {
                _subscribers.Add(action);
            }
        }

        public void Publish(TPayload payload)
        {
            Action<TPayload>[] subscribers;
            lock (_subscribers)
            {
                subscribers = _subscribers.ToArray();
            }

            foreach (var subscriber in subscribers)
            {
                subscriber(payload);
            }
        }
    }
}
