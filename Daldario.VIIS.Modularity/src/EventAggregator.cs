/*
 * Delivers each published message to the handlers subscribed under the same type argument, and
 * keeps the latest message per type for later reads through GetMessage.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;

namespace Daldario.VIIS.Modularity;

public class EventAggregator : IEventAggregator
{
    private readonly ConcurrentDictionary<Type, EventData> _data;

    public EventAggregator()
    {
        _data = new ConcurrentDictionary<Type, EventData>();
    }

    public void Subscribe<T>(Action<T> action) where T : class
    {
        var data = _data.GetOrAdd(typeof(T), _ => new EventData());
        lock (data)
        {
            data.Actions.Add(action);
        }
    }

    public void Publish<T>(T message) where T : class
    {
        // Publishing with no subscribers still creates the entry, so the message stays readable
        // afterwards.
        var data = _data.GetOrAdd(typeof(T), _ => new EventData());
        data.Message = message;
        Action<T>[] actions;
        lock (data)
        {
            // The handlers are copied under the lock and then run unlocked, so a handler that
            // subscribes during delivery cannot change the list mid-enumeration.
            actions = data.Actions.OfType<Action<T>>().ToArray();
        }
        foreach (var action in actions)
        {
            action(message);
        }
    }

    public T GetMessage<T>() where T : class
    {
        _data.TryGetValue(typeof(T), out var data);
        // Returns null if nothing of type T was ever published.
        return (T?)data?.Message;
    }
}
