using System;
using System.Collections.Concurrent;
using System.Linq;

namespace Daldario.VIIS.Modularity;

/// <summary>
/// Keeps one entry per exact message type; handlers are matched on typeof(T), so a derived-type
/// publish won't reach base-type subscribers.
/// </summary>
public class EventAggregator : IEventAggregator
{
    private readonly ConcurrentDictionary<Type, EventData> _data;

    public EventAggregator()
    {
        _data = new ConcurrentDictionary<Type, EventData>();
    }

    public void Subscribe<T>(Action<T> action) where T : class
    {
        if (_data.TryGetValue(typeof(T), out var data))
        {
            data.Actions.Add(action);
        }
        else
        {
            var eventData = new EventData();
            eventData.Actions.Add(action);
            _data[typeof(T)] = eventData;
        }
    }

    public void Publish<T>(T message) where T : class
    {
        if (_data.TryGetValue(typeof(T), out var data))
        {
            data.Message = message;
            // OfType filters by the handler's Action<T> signature, skipping any entry whose type
            // argument differs.
            foreach (var action in data.Actions.OfType<Action<T>>())
            {
                action(message);
            }
        }
        else
        {
            // Publishing with no subscribers still records the message so GetMessage can return it
            // later.
            _data[typeof(T)] = new EventData() { Message = message };
        }
    }

    public T GetMessage<T>() where T : class
    {
        _data.TryGetValue(typeof(T), out var data);
        // Returns null when nothing of this type was ever published, despite the non-nullable
        // signature.
        return (T?)data?.Message;
    }
}
