using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Hands the depth tracking session its frames. A recording is read when a frame is taken; a live
/// source is read ahead on a worker task, which keeps only the newest frame and measures the rate at
/// which frames arrive.
/// </summary>
internal sealed class FrameRateSampler
{
    private readonly IFrameReader reader;
    private readonly bool isPlayback;
    private readonly object sync = new object();
    private readonly CancellationTokenSource cancellation = new CancellationTokenSource();
    private readonly cytaRia.SmoothVelocityCalculator rate = new cytaRia.SmoothVelocityCalculator(0.05, 100, 10);
    private readonly Stopwatch clock = Stopwatch.StartNew();
    private SkeletonFrameBuffer newest;
    private bool ended;
    private int received;

    public FrameRateSampler(IFrameReader reader, bool isPlayback)
    {
        this.reader = reader;
        this.isPlayback = isPlayback;
        if (!isPlayback)
            Task.Run(ReadAheadAsync);
    }

    private async Task ReadAheadAsync()
    {
        bool read;
        do
        {
            try
            {
                read = await reader.ReadNextAsync(cancellation.Token).ConfigureAwait(false);
            }
            catch (System.Exception)
            {
                read = false;
            }
            lock (sync)
            {
                if (read)
                {
                    newest = reader.CurrentFrame.Clone();
                    received++;
                    rate.RegisterValue(received, clock.Elapsed.TotalSeconds);
                }
                else
                {
                    ended = true;
                }
                Monitor.PulseAll(sync);
            }
        }
        while (read && !cancellation.IsCancellationRequested);
    }

    /// <summary>
    /// Returns the next frame, waiting for it from a live source, or null once the source has ended
    /// or failed.
    /// </summary>
    public SkeletonFrameBuffer TakeFrame()
    {
        if (isPlayback)
            return reader.ReadNextAsync(cancellation.Token).Result ? reader.CurrentFrame : null;

        lock (sync)
        {
            while (newest == null && !ended)
                Monitor.Wait(sync);
            SkeletonFrameBuffer frame = newest;
            newest = null;
            return frame;
        }
    }

    /// <summary>
    /// Frames per second received from a live source; -1 for a recording or before the rate has
    /// settled.
    /// </summary>
    public double GetFrameRate()
    {
        lock (sync)
            return !isPlayback && rate.IsWarmedUp ? rate.SmoothVelocity : -1;
    }

    public void Stop()
    {
        cancellation.Cancel();
        lock (sync)
        {
            ended = true;
            Monitor.PulseAll(sync);
        }
    }
}
