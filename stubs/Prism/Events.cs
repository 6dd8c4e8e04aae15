// Stand-in for Prism.Events (not served): one event object per event class, whose subscribers are
// called on the thread that publishes and are held weakly, so a subscription keeps no subscriber alive.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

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
        private readonly Subscriptions _subscribers = new Subscriptions();

        public void Subscribe(Action action)
        {
            _subscribers.Add(action);
        }

        public void Publish()
        {
            _subscribers.Invoke();
        }
    }

    /// <summary>An event that hands a payload of type T to its subscribers.</summary>
    public class PubSubEvent<TPayload>
    {
        private readonly Subscriptions _subscribers = new Subscriptions();

        public void Subscribe(Action<TPayload> action)
        {
            _subscribers.Add(action);
        }

        public void Publish(TPayload payload)
        {
            _subscribers.Invoke(payload);
        }
    }

    /// <summary>
    /// The subscribers of one event: each delegate's target is held by a weak reference, and a
    /// subscription whose target was collected is dropped at the next publish.
    /// </summary>
    internal class Subscriptions
    {
        private readonly List<(WeakReference Target, MethodInfo Method)> _items = new List<(WeakReference, MethodInfo)>();

        public void Add(Delegate action)
        {
            lock (_items)
            {
                _items.Add((action.Target == null ? null : new WeakReference(action.Target), action.Method));
            }
        }

        public void Invoke(params object[] arguments)
        {
            var calls = new List<(object Target, MethodInfo Method)>();
            lock (_items)
            {
                _items.RemoveAll(i => i.Target != null && !i.Target.IsAlive);
                calls.AddRange(_items.Select(i => (i.Target?.Target, i.Method)));
            }

            foreach (var call in calls.Where(c => c.Target != null || c.Method.IsStatic))
            {
                try
                {
                    call.Method.Invoke(call.Target, arguments);
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }
    }
}
