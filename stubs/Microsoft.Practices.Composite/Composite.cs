// Stand-in for Prism 2 (Microsoft.Practices.Composite), which no package registry serves:
// the module contract and a working event aggregator, with only the members the module calls.
using System;
using System.Collections.Generic;
using Microsoft.Practices.Composite.Presentation.Events;

namespace Microsoft.Practices.Composite.Events
{
    public interface IEventAggregator
    {
        TEvent GetEvent<TEvent>() where TEvent : EventBase, new();
    }

    public abstract class EventBase
    {
    }

    /// <summary>
    /// Holds one instance of each event type, created on first request.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();

        public TEvent GetEvent<TEvent>() where TEvent : EventBase, new()
        {
            lock (_events)
            {
                EventBase existing;
                if (!_events.TryGetValue(typeof(TEvent), out existing))
                {
                    existing = new TEvent();
                    _events.Add(typeof(TEvent), existing);
                }
                return (TEvent)existing;
            }
        }
    }
}

namespace Microsoft.Practices.Composite.Presentation.Events
{
    /// <summary>
    /// An event whose subscribers receive each published payload, on the publisher's thread.
    /// </summary>
    public class CompositePresentationEvent<TPayload> : Microsoft.Practices.Composite.Events.EventBase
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

namespace Microsoft.Practices.Composite.Modularity
{
    public interface IModule
    {
        void Initialize();
    }
}

// The module imports these namespaces and uses nothing in them; a namespace of a referenced assembly exists only with a type in it.
namespace Microsoft.Practices.Composite.Regions
{
    internal static class NamespaceMarker
    {
    }
}

namespace Microsoft.Practices.Composite.Presentation.Regions
{
    internal static class NamespaceMarker
    {
    }
}
