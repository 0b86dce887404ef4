/*
 * A window base class that carries a change event, a base name and an active flag. Handlers are
 * added and removed with a lock-free compare-and-swap loop, and OnChanged raises the event through
 * a helper. The name and flag are plain fields with accessors.
 */
using System;
using System.Threading;

namespace App.Views
{
    public class ExportWindow : System.Windows.Window
    {
        private EventHandler changed;

        private string baseName;

        private bool isActive;

        /// <summary>
        /// Delegate.Combine builds a new invocation list, and CompareExchange installs it only if
        /// the field still holds the list that was read. If another thread swapped in a different
        /// list meanwhile, the loop retries with that list, so no handler is lost.
        /// </summary>
        public void AddChangedHandler(EventHandler handler)
        {
            EventHandler eventHandler = this.changed;
            EventHandler eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, handler);
                eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.changed, value2, eventHandler2);
            }
            while (eventHandler != eventHandler2);
        }

        /// <summary>
        /// Uses the same retry loop as adding. Delegate.Remove returns the list unchanged when the
        /// handler is not in it.
        /// </summary>
        public void RemoveChangedHandler(EventHandler handler)
        {
            EventHandler eventHandler = this.changed;
            EventHandler eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler2, handler);
                eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.changed, value2, eventHandler2);
            }
            while (eventHandler != eventHandler2);
        }

        protected virtual void OnChanged()
        {
            cytaRia.DelegateHelper.RaiseEvent(this, this.changed);
        }

        internal string GetBaseName()
        {
            return this.baseName;
        }

        internal void SetBaseName(string value)
        {
            this.baseName = value;
        }

        internal bool GetIsActive()
        {
            return this.isActive;
        }

        internal void SetIsActive(bool value)
        {
            this.isActive = value;
        }
    }
}
