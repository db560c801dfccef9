/*
 * Shared no-op delegates, cached in static properties so callers reuse one instance instead of
 * writing empty lambdas.
 */
using System;

namespace Daldario.Viis.Hypervisors.Common
{
    public static class Actions
    {
        public static Action DoNothing { get; } = (Action)(() => { });
    }

    public static class Actions<T>
    {
        public static Action<T> DoNothing { get; } = (Action<T>)(argument => { });
    }
}
