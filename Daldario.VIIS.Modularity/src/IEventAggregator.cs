/*
 * Declares type-keyed publish and subscribe messaging, with retrieval of the last message
 * published per type.
 */
using System;

namespace Daldario.VIIS.Modularity;

public interface IEventAggregator
{
    void Subscribe<T>(Action<T> action) where T : class;

    void Publish<T>(T message) where T : class;

    T GetMessage<T>() where T : class;
}
