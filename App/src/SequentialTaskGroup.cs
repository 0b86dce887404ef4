/*
 * Runs a fixed list of task runners one after another, each started from the previous one's
 * completion callback. Run resets a cursor and passes a null error into OnItemCompleted. That
 * method either starts the next item or, after the last item or the first error, hands the group's
 * callback to the scheduler with that error. Start, IsRunning, Name and WaitForCompletion all act
 * on whichever item the cursor points at. Every cursor move or reset is raised again as the
 * group's stopped event.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal sealed class SequentialTaskGroup : ITaskRunner
    {
        private readonly IScheduler scheduler;

        private readonly TaskCursor cursor;

        private Action<Exception> completion;

        private EventHandler stopped;

        private readonly object syncRoot = new object();

        public SequentialTaskGroup(IScheduler scheduler, IEnumerable<ITaskRunner> tasks)
        {
            if (scheduler == null)
            {
                throw new ArgumentNullException(ResourceStrings4.GetString(-194562697));
            }

            if (tasks == null)
            {
                throw new ArgumentNullException(ResourceStrings4.GetString(-194562686));
            }

            // Null entries are rejected up front, so later code does not need to check items for
            // null.
            if (tasks.Any((ITaskRunner task) => task == null))
            {
                throw new ArgumentNullException(ResourceStrings4.GetString(-194562659));
            }

            this.scheduler = scheduler;
            // Copied into a private list, so later changes to the passed sequence do not affect
            // the group.
            cursor = new TaskCursor(new List<ITaskRunner>(tasks).AsReadOnly());
            cursor.AddMovedListener(delegate (object sender, EventArgs args)
            {
                EventHandler handler = stopped;
                if (handler != null)
                {
                    handler(this, args);
                }
            });
        }

        public void Run(Action<Exception> onCompleted)
        {
            lock (syncRoot)
            {
                // The group counts as running only while its current item reports running.
                if (IsRunning())
                {
                    throw new InvalidOperationException(ResourceStrings4.GetString(-194562655));
                }

                completion = onCompleted;
                cursor.Reset();
                // A null error makes the first MoveNext start item 0; with an empty list, the
                // group finishes at once with a null error.
                OnItemCompleted(null);
            }
        }

        private void OnItemCompleted(Exception error)
        {
            lock (syncRoot)
            {
                // Advances only on success; an error skips the remaining items and is passed to
                // the group callback. The lock is reentrant, so an item that completes
                // synchronously inside Run can re-enter here without blocking.
                if (error == null && cursor.MoveNext())
                {
                    cursor.Current().Run(OnItemCompleted);
                }
                else if (completion != null)
                {
                    Action<Exception> callback = completion;
                    // Cleared before scheduling, so this branch reports at most once per Run.
                    completion = null;
                    // Back to -1, so Current is null and IsRunning, Name and WaitForCompletion
                    // return their idle values.
                    cursor.Reset();
                    scheduler.ScheduleNow(delegate
                    {
                        callback(error);
                    });
                }
            }
        }

        public void Start()
        {
            lock (syncRoot)
            {
                ITaskRunner current = cursor.Current();
                if (current != null)
                {
                    // Forwarded only to the current item; before Run or after completion there is
                    // none, and nothing happens.
                    current.Start();
                }
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        public bool IsRunning()
        {
            lock (syncRoot)
            {
                ITaskRunner current = cursor.Current();
                if (current != null)
                {
                    return current.IsRunning();
                }

                return false;
            }
        }

        public string Name
        {
            get
            {
                lock (syncRoot)
                {
                    ITaskRunner current = cursor.Current();
                    if (current != null)
                    {
                        return current.Name;
                    }

                    // With no current item, the name is empty.
                    return string.Empty;
                }
            }
        }

        public bool WaitForCompletion(TimeSpan timeout)
        {
            lock (syncRoot)
            {
                ITaskRunner current = cursor.Current();
                if (current != null)
                {
                    return current.WaitForCompletion(timeout);
                }

                return false;
            }
        }

        public ITaskRunner CurrentItem()
        {
            lock (syncRoot)
            {
                return cursor.Current();
            }
        }

        public void AddStoppedListener(EventHandler handler)
        {
            EventHandler observed = stopped;
            EventHandler expected;
            do
            {
                expected = observed;
                EventHandler combined = (EventHandler)Delegate.Combine(expected, handler);
                observed = System.Threading.Interlocked.CompareExchange<EventHandler>(ref stopped, combined, expected);
            }
            while (observed != expected);
        }

        public void RemoveStoppedListener(EventHandler handler)
        {
            EventHandler observed = stopped;
            EventHandler expected;
            do
            {
                expected = observed;
                EventHandler remaining = (EventHandler)Delegate.Remove(expected, handler);
                observed = System.Threading.Interlocked.CompareExchange<EventHandler>(ref stopped, remaining, expected);
            }
            while (observed != expected);
        }

        private sealed class TaskCursor
        {
            private readonly IList<ITaskRunner> items;

            private int index;

            private EventHandler moved;

            public TaskCursor(IList<ITaskRunner> items)
            {
                this.items = items;
                Reset();
            }

            public ITaskRunner Current()
            {
                // Index -1 after Reset, and Count after the last MoveNext, both map to null.
                if (index >= 0 && index < items.Count)
                {
                    return items[index];
                }

                return null;
            }

            public bool MoveNext()
            {
                // Increments before checking, so two items go -1, 0, 1, 2 with MoveNext returning
                // true, true, false.
                index++;
                // Raised on every move, including the final one past the end.
                RaiseMoved();
                return index < items.Count;
            }

            public void Reset()
            {
                index = -1;
                RaiseMoved();
            }

            public void AddMovedListener(EventHandler handler)
            {
                EventHandler observed = moved;
                EventHandler expected;
                do
                {
                    expected = observed;
                    EventHandler combined = (EventHandler)Delegate.Combine(expected, handler);
                    observed = System.Threading.Interlocked.CompareExchange<EventHandler>(ref moved, combined, expected);
                }
                while (observed != expected);
            }

            public void RemoveMovedListener(EventHandler handler)
            {
                EventHandler observed = moved;
                EventHandler expected;
                do
                {
                    expected = observed;
                    EventHandler remaining = (EventHandler)Delegate.Remove(expected, handler);
                    observed = System.Threading.Interlocked.CompareExchange<EventHandler>(ref moved, remaining, expected);
                }
                while (observed != expected);
            }

            private void RaiseMoved()
            {
                EventHandler handler = moved;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
        }
    }
