/*
 * Runs a WPF Dispatcher message loop on its own background thread so that other threads can send
 * work and timers to it. The constructor starts the thread and blocks until the loop thread has
 * stored its dispatcher. The dispatcher field is shared state guarded by syncRoot: Invoke,
 * BeginInvoke and CreateTimer read it under the lock, and they throw ObjectDisposedException once
 * Dispose has set it to null. Dispose then shuts the loop down and joins the thread.
 */
using System;
using System.Threading;
using System.Windows.Threading;
using cytaRia;

namespace zensaNix
{
  public class DispatcherThread : IDisposable
  {
    private const string ObjName = "Dispatcher thread";

    private readonly TraceWriter trace;
    private readonly object syncRoot = new object();
    private Thread thread;
    private ManualResetEvent dispatcherCreatedSignal = new ManualResetEvent(false);
    private Dispatcher dispatcher;

    public DispatcherThread()
    {
      trace = new TraceWriter(typeof(DispatcherThread));

      trace.Information("Dispatcher loop thread starting");
      thread = new Thread(ThreadLoop) { IsBackground = true, Name = ObjName };
      thread.Start();
      trace.Information("Dispatcher loop thread started");

      trace.Information("Wait for dispatcher creation...");
      // Blocks until ThreadLoop sets the signal; without this wait, a call made right after
      // construction could find the dispatcher still null and throw ObjectDisposedException.
      dispatcherCreatedSignal.WaitOne();
      trace.Information("Wait for dispatcher creation - DONE");
    }


    public void Dispose()
    {
      Dispatcher dispatcherCopy;
      Thread threadCopy;
      lock (syncRoot)
      {
        trace.Information("Disposing");
        // Nulling the fields makes IsDisposed true and later calls throw ObjectDisposedException,
        // and a second Dispose skips the blocks below.
        dispatcherCopy = dispatcher;
        dispatcher = null;
        threadCopy = thread;
        thread = null;
      }

      if (dispatcherCopy != null)
      {
        trace.Information("dispatcher.InvokeShutdown()...");
        // Ends Dispatcher.Run on the loop thread.
        dispatcherCopy.InvokeShutdown();
        trace.Information("dispatcher.InvokeShutdown() - DONE");
      }

      if (threadCopy != null)
      {
        // A thread that never started cannot be joined; Join waits for Dispatcher.Run to return
        // after the shutdown requested above.
        if (threadCopy.ThreadState != System.Threading.ThreadState.Unstarted)
        {
          trace.Information("thread.Join()...");
          threadCopy.Join();
          trace.Information("thread.Join() - DONE");
        }
      }
      trace.Information("Disposed");
    }

    public DispatcherTimer CreateTimer(TimeSpan interval, DispatcherPriority priority, EventHandler callback)
    {
      lock (syncRoot)
      {
        if (dispatcher == null)
          throw new ObjectDisposedException(ObjName);

        // Binding the timer to the loop dispatcher makes its callback run on the loop thread.
        return new DispatcherTimer(interval, priority, callback, dispatcher);
      }
    }

    public bool IsDisposed
    {
      get
      {
        lock (syncRoot)
        {
          return (dispatcher == null);
        }
      }
    }

    public void Invoke(Action action)
    {
      Dispatcher dispatcherCopy;
      lock (syncRoot)
      {
        dispatcherCopy = dispatcher;
        if (dispatcherCopy == null)
        {
          trace.Warning("Dispatcher has been disposed. Can't invoke action");
          throw new ObjectDisposedException(ObjName);
        }
      }

      // Called outside the lock because Invoke waits for the action to finish on the loop thread;
      // if the action used this object's lock, holding it here would deadlock.
      dispatcherCopy.Invoke(action);
    }

    public void BeginInvoke(Action action)
    {
      Dispatcher dispatcherCopy;
      lock (syncRoot)
      {
        dispatcherCopy = dispatcher;
        if (dispatcherCopy == null)
        {
          trace.Warning("Dispatcher has been disposed. Can't invoke action");
          throw new ObjectDisposedException(ObjName);
        }
      }

      dispatcherCopy.BeginInvoke(action);
    }


    private void ThreadLoop()
    {
      trace.Information("Loop begin");
      lock (syncRoot)
      {
        trace.Information("Dispatcher creation");
        // CurrentDispatcher creates the dispatcher for the calling thread, so it belongs to this
        // loop thread; storing it under the lock publishes it to the other methods.
        dispatcher = Dispatcher.CurrentDispatcher;
        trace.Information("Dispatcher created");
        dispatcherCreatedSignal.Set();
      }

      Dispatcher.Run();
      trace.Information("Loop end");
    }
  }
}
