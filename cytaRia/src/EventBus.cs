/*
 * Provides in-process publish/subscribe keyed by the exact event-args type. Subscribe wraps a
 * handler in a Subscription and stores it in a per-type set. Publish snapshots that set's handlers
 * under the lock and then calls them on the caller's thread. Unsubscribe or disposing the
 * Subscription removes the entry again.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ConstrainedExecution;

namespace cytaRia {
  public class EventBus {
    public void Publish<TEventArgs>(TEventArgs eventArgs) where TEventArgs : EventArgs {
      Action<TEventArgs>[] subscribers;
      lock (sync) {
        if (subscriptions.TryGetValue(typeof (TEventArgs), out var subscribersObtained)) {
          // Copying to an array lets handlers run outside the lock, so a handler can subscribe or
          // unsubscribe without altering the set while it is being enumerated.
          subscribers = ((HashSet<Subscription<TEventArgs>>) subscribersObtained).Select(sub => sub.Handler).ToArray();
        }
        else {
          subscribers = new Action<TEventArgs>[0];
        }
      }

      if (subscribers.Length != 0) {
        foreach (var subscriber in subscribers) {
          // An exception thrown by one handler stops the remaining handlers from running.
          subscriber(eventArgs);
        }
      }
    }

    public Subscription<TEventArgs> Subscribe<TEventArgs>(Action<TEventArgs> handler) where TEventArgs : EventArgs {
      var eventType = typeof (TEventArgs);
      var result = new Subscription<TEventArgs>(this, handler);
      lock (sync) {
        HashSet<Subscription<TEventArgs>> registeredHandlers;
        if (subscriptions.TryGetValue(eventType, out var registeredHandlersObj)) {
          // This cast holds because Subscribe only stores HashSet<Subscription<TEventArgs>> under
          // typeof(TEventArgs).
          registeredHandlers = ((HashSet<Subscription<TEventArgs>>) registeredHandlersObj);
        }
        else {
          registeredHandlers = new HashSet<Subscription<TEventArgs>>();
          subscriptions.Add(eventType, registeredHandlers);
        }

        // Subscription does not override equality, so subscribing the same handler twice stores it
        // twice and it runs twice per Publish.
        registeredHandlers.Add(result);
      }

      return result;
    }

    public void Unsubscribe<TEventArgs>(Subscription<TEventArgs> subscription) where TEventArgs : EventArgs {
      if (subscription.IsDisposed) return;
      
      lock (sync) {
        if (subscriptions.TryGetValue(typeof (TEventArgs), out var objHashSet)) {
          ((HashSet<Subscription<TEventArgs>>) objHashSet).Remove(subscription);
        }
      }
    }

    public class Subscription<TEventArgs> : System.IDisposable where TEventArgs : EventArgs {
      public Subscription(EventBus bus, Action<TEventArgs> handler) {
        this.bus = bus;
        this.handler = handler;
      }

      public EventBus Bus => bus;

      public Action<TEventArgs> Handler => handler;

      public bool IsDisposed => isDisposed;
      
      public void Dispose() {
        if (isDisposed) return;

        // Unsubscribe must run before isDisposed is set, because Unsubscribe returns early for
        // disposed subscriptions.
        Bus.Unsubscribe(this);
        isDisposed = true;
      }

      private readonly EventBus bus;
      private readonly Action<TEventArgs> handler;
      private bool isDisposed;
    }

    /// <summary>
    /// Values are typed as object because each key maps to a HashSet of a different generic type.
    /// </summary>
    private readonly Dictionary<Type, object> subscriptions = new Dictionary<Type, object>();
    private readonly object sync = new object();
  }
}
