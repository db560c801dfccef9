/*
 * Holds one message type's handlers, stored untyped, and its last published message.
 */
using System.Collections.Generic;

namespace Daldario.VIIS.Modularity;

internal class EventData
{
    public EventData()
    {
        Actions = new List<object>();
    }

    public object? Message { get; set; }

    public List<object> Actions { get; }
}
