/*
 * Keeps one combined delegate per event name. Handlers added under a name are chained, and all of
 * them run when that name is triggered.
 */
using System;
using System.Collections.Generic;

namespace Zero.Plugins.Common
{
    public static class EventDispatcher
    {
        private static Dictionary<string, Delegate> _listeners = new Dictionary<string, Delegate>();

        public static void AddEventListener<T1, T2>(string eventType, Action<T1, T2> handler)
        {
            Delegate old;
            _listeners.TryGetValue(eventType, out old);
            _listeners[eventType] = Delegate.Combine(old, handler);
        }

        public static void TriggerEvent<T1, T2>(string eventType, T1 arg1, T2 arg2)
        {
            Delegate d;
            if (_listeners.TryGetValue(eventType, out d))
            {
                // If the stored handlers have other type arguments, the cast gives null and the
                // event is ignored without any error.
                Action<T1, T2> handler = d as Action<T1, T2>;
                if (handler != null) handler(arg1, arg2);
            }
        }
    }
}
