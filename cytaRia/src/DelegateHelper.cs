using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace cytaRia
{
    public static partial class DelegateHelper
    {
        public static void RaiseEvent(this object sender, PropertyChangedEventHandler handler, string propertyName)
        {
            if (handler != null)
                handler(sender, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises the event on a pool thread, so the caller does not wait for the handlers.
        /// </summary>
        public static void RaiseEventAsync<TEventArgs>(this object sender, EventHandler<TEventArgs> handler,
                                                       TEventArgs args) where TEventArgs : EventArgs
        {
            if (handler != null)
                Task.Run(() => handler(sender, args));
        }

        public static void RaiseEventAsync(this object sender, EventHandler handler)
        {
            if (handler != null)
                Task.Run(() => handler(sender, EventArgs.Empty));
        }

        /// <summary>
        /// Runs the action on a pool thread and returns at once.
        /// </summary>
        public static Task InvokeAsync(Action action)
        {
            return Task.Run(action);
        }
    }
}
