using System;
using System.Threading;
using System.Windows.Threading;

/// <summary>
/// A background STA thread running its own dispatcher, for WPF objects (JPEG encoders, the sound
/// output) that must be made and used on one thread. InvokeAndWait runs an action there and blocks
/// until it has run; Dispose shuts the dispatcher down.
/// </summary>
internal sealed class DispatcherThread : IDisposable
{
    private readonly Dispatcher dispatcher;

    public DispatcherThread()
    {
        using (ManualResetEventSlim started = new ManualResetEventSlim())
        {
            Dispatcher threadDispatcher = null;
            Thread thread = new Thread(() =>
            {
                threadDispatcher = Dispatcher.CurrentDispatcher;
                started.Set();
                Dispatcher.Run();
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            started.Wait();
            dispatcher = threadDispatcher;
        }
    }

    public void InvokeAndWait(Action action)
    {
        dispatcher.Invoke(action);
    }

    public void Dispose()
    {
        dispatcher.InvokeShutdown();
    }
}
