/*
 * Extension methods that invoke an event delegate only when it is non-null, passing the sender
 * with empty, supplied or lazily built arguments.
 */
using System;

namespace cytaRia
{
    /// <summary>
    /// Metoda pomocnicza do uruchamiania zdarzeń.
    /// </summary>
    public static partial class DelegateHelper
    {
        public static void RaiseEvent(this object sender, EventHandler handler)
        {
            // A null handler has no subscribers, so the call does nothing.
            if (handler != null)
                handler(sender, EventArgs.Empty);
        }

        public static void RaiseEvent<TEventArgs>(this object sender, EventHandler<TEventArgs> handler,
                                                  TEventArgs args) where TEventArgs : EventArgs
        {
            if (handler != null)
                handler(sender, args);
        }

        public static void RaiseEvent<TEventArgs>(this object sender, EventHandler<TEventArgs> handler,
                                                  Func<TEventArgs> argsFactory) where TEventArgs : EventArgs
        {
            if (handler != null)
            {
                // The factory runs only when a handler exists, so no arguments are built without
                // subscribers.
                TEventArgs args = argsFactory();
                // A null from the factory throws rather than reaching handlers.
                if (args == null)
                    throw new InvalidOperationException("Event arguments factory has produced no object (null).");

                handler(sender, args);
            }
        }
    }
}
