using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Flex.Apps.Shared;

/// <summary>
/// In-process publish/subscribe keyed by event type. Each subscriber returns the event, possibly
/// changed, and PublishAsync hands back every subscriber's result in subscription order.
/// </summary>
public static class EventHub
{
    private static readonly Dictionary<Type, List<Delegate>> _subscribers = new();

    public static void Subscribe<T>(Func<T, Task<T>> handler)
    {
        lock (_subscribers)
        {
            if (!_subscribers.TryGetValue(typeof(T), out var handlers))
            {
                _subscribers[typeof(T)] = handlers = new List<Delegate>();
            }
            handlers.Add(handler);
        }
    }

    public static void Unsubscribe<T>(Func<T, Task<T>> handler)
    {
        lock (_subscribers)
        {
            if (_subscribers.TryGetValue(typeof(T), out var handlers))
            {
                handlers.Remove(handler);
            }
        }
    }

    /// <summary>
    /// Awaits all subscribers; with none, the result is empty.
    /// </summary>
    public static async Task<T[]> PublishAsync<T>(T eventData)
    {
        Func<T, Task<T>>[] handlers;
        lock (_subscribers)
        {
            handlers = _subscribers.TryGetValue(typeof(T), out var list) ? list.Cast<Func<T, Task<T>>>().ToArray() : Array.Empty<Func<T, Task<T>>>();
        }
        return await Task.WhenAll(handlers.Select(handler => handler(eventData)));
    }
}
