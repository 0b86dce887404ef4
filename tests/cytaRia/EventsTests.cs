using System;
using System.Collections.Generic;
using System.ComponentModel;
using cytaRia;
using Xunit;

namespace Tests.cytaRia
{
    public class EventBusTests
    {
        class Saved : EventArgs { }
        class Loaded : EventArgs { }

        [Fact]
        public void Publish_ReachesTheSubscribersOfThatTypeUntilDisposed()
        {
            var bus = new EventBus();
            var log = new List<string>();
            var first = bus.Subscribe<Saved>(e => log.Add("first"));
            bus.Subscribe<Saved>(e => log.Add("second"));
            bus.Subscribe<Loaded>(e => log.Add("loaded"));
            bus.Publish(new Saved());
            first.Dispose();
            first.Dispose();
            bus.Publish(new Saved());
            bus.Publish(new EventArgs());
            Assert.Equal(new[] { "first", "second", "second" }, log.ToArray());
            Assert.True(first.IsDisposed);
        }

        [Fact]
        public void Publish_LetsAHandlerUnsubscribeItself()
        {
            var bus = new EventBus();
            int calls = 0;
            EventBus.Subscription<Saved> subscription = null;
            subscription = bus.Subscribe<Saved>(e => { calls++; subscription.Dispose(); });
            bus.Publish(new Saved());
            bus.Publish(new Saved());
            Assert.Equal(1, calls);
        }
    }

    public class DelegateHelperTests
    {
        [Fact]
        public void RaiseEvent_CallsSubscribersWithTheSender_AndSkipsAMissingHandler()
        {
            object sender = new object();
            var seen = new List<object>();
            sender.RaiseEvent((EventHandler)((s, e) => seen.Add(s)));
            var args = new EventArgs();
            sender.RaiseEvent<EventArgs>((s, e) => seen.Add(e), args);
            sender.RaiseEvent((PropertyChangedEventHandler)((s, e) => seen.Add(e.PropertyName)), "Name");
            sender.RaiseEvent((EventHandler)null);
            sender.RaiseEvent((EventHandler<EventArgs>)null, () => throw new InvalidOperationException("factory ran"));
            Assert.Equal(new object[] { sender, args, "Name" }, seen.ToArray());

            Assert.Throws<InvalidOperationException>(() => sender.RaiseEvent((EventHandler<EventArgs>)((s, e) => seen.Add(e)), () => null));
            Assert.Equal(3, seen.Count);
        }
    }

    public class IntervalActionInvokerTests
    {
        class ManualChronometer : IChronometer
        {
            public TimeSpan Value { get; set; }
        }

        [Fact]
        public void Invoke_RunsAtMostOncePerInterval()
        {
            var clock = new ManualChronometer();
            int runs = 0;
            var invoker = new IntervalActionInvoker(() => runs++, clock) { Interval = TimeSpan.FromSeconds(10) };
            foreach (int second in new[] { 0, 5, 10, 19, 20 })
            {
                clock.Value = TimeSpan.FromSeconds(second);
                invoker.Invoke();
            }
            Assert.Equal(3, runs);

            invoker.Interval = TimeSpan.Zero;
            invoker.Invoke();
            invoker.Invoke();
            Assert.Equal(5, runs);
        }
    }
}
