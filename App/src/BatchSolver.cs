/*
 * Fills indices start through start+count-1 of a shared results array by giving each sample and a
 * new PoseStore to the optimizer. Run works on the calling thread. RunAsync queues the work on the
 * thread pool and sets completed when the slice is done. Both arrays need at least start+count
 * entries.
 */
using System.Threading;

#pragma warning disable ALL

internal sealed class BatchSolver
{
  private PoseOptimizerBase optimizer;
  private int start;
  private int count;
  private double[][] samples;
  private PoseStore[] results;
  private bool busy;
  private object syncRoot = new object();

  /// <summary>
  /// Auto-reset: each Set releases one waiter, and then the event resets.
  /// </summary>
  public readonly AutoResetEvent completed = new AutoResetEvent(false);

  public BatchSolver(PoseOptimizerBase optimizer, int start, int count)
  {
    this.optimizer = optimizer;
    this.start = start;
    this.count = count;
  }

  /// <summary>
  /// Solves the batch on the calling thread.
  /// </summary>
  public void Run(double[][] samples, PoseStore[] results)
  {
    Prepare(samples, results);
    Solve();
  }

  /// <summary>
  /// Solves the batch on a pool thread and signals <see cref="completed"/> when done.
  /// </summary>
  public void RunAsync(double[][] samples, PoseStore[] results)
  {
    lock (syncRoot)
    {
      Prepare(samples, results);
      // The lock is still held here, so the pool thread waits in SolveAndSignal until RunAsync
      // returns.
      ThreadPool.QueueUserWorkItem(SolveAndSignal, new object[] { samples, results });
    }
  }

  private void SolveAndSignal(object state)
  {
    lock (syncRoot)
    {
      object[] args = (object[])state;
      Prepare((double[][])args[0], (PoseStore[])args[1]);
      Solve();
      completed.Set();
    }
  }

  private void Prepare(double[][] samples, PoseStore[] results)
  {
    busy = true;
    this.samples = samples;
    this.results = results;
  }

  private void Solve()
  {
    for (int i = start; i < start + count; i++)
    {
      results[i] = new PoseStore();
      optimizer.FillSample(samples[i], results[i]);
    }

    busy = false;
  }
}
