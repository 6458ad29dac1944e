using System;
using System.Collections.Generic;

namespace AppAndDevice
{
    /// <summary>
    /// A list of event handlers that a publisher keeps for one event. Unlike a C# event, all
    /// handlers can be dropped at once (<see cref="UnregisterAll"/>), and handlers may be added or
    /// removed from any thread, also while the event is being raised.
    /// </summary>
    /// <typeparam name="TEventArgs">Type of the event data.</typeparam>
    public class EventSubscribers<TEventArgs> where TEventArgs : EventArgs
    {
        private readonly object syncRoot = new object();
        private readonly List<EventHandler<TEventArgs>> handlers = new List<EventHandler<TEventArgs>>();

        /// <summary>
        /// Adds <paramref name="handler"/>; a handler already in the list is not added twice.
        /// </summary>
        public void Register(EventHandler<TEventArgs> handler)
        {
            if (handler == null)
            {
                return;
            }

            lock (syncRoot)
            {
                if (!handlers.Contains(handler))
                {
                    handlers.Add(handler);
                }
            }
        }

        /// <summary>
        /// Removes <paramref name="handler"/>. Delegates are compared by target and method, so a
        /// new delegate for the same method of the same object removes the registered one.
        /// </summary>
        public void Unregister(EventHandler<TEventArgs> handler)
        {
            if (handler == null)
            {
                return;
            }

            lock (syncRoot)
            {
                handlers.Remove(handler);
            }
        }

        /// <summary>
        /// Removes every handler.
        /// </summary>
        public void UnregisterAll()
        {
            lock (syncRoot)
            {
                handlers.Clear();
            }
        }

        /// <summary>
        /// Calls every registered handler, in the order they were registered, on the calling
        /// thread. The handlers are copied first, so a handler may unregister itself.
        /// </summary>
        public void Raise(object sender, TEventArgs args)
        {
            EventHandler<TEventArgs>[] current;
            lock (syncRoot)
            {
                current = handlers.ToArray();
            }

            foreach (var handler in current)
            {
                handler(sender, args);
            }
        }
    }
}
