/*
 * Runs queued pose optimizer jobs one after another, each in a fresh OptimizationRunner, and
 * totals their iterations and time. Start needs at least one queued job. Each runner's completion
 * handler copies the result and adds its counts, then starts the next job unless the queue is
 * empty or Cancel was called. After the last job it computes iterations per second and raises the
 * completed event. Cost function generation size changes are suppressed on the scene while a
 * runner works.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using cytaRia;

internal sealed class SceneJobQueue
{
    private readonly MotionCaptureSession session;
    private readonly CharacterViewport scene;
    private readonly int runnerMode;
    private readonly Dispatcher dispatcher;
    private OptimizationRunner runner;
    private DateTime startTime;
    private bool cancelled;
    /// <summary>
    /// Raised once, after the last job finishes or a cancellation stops the queue.
    /// </summary>
    private event EventHandler completed;
    private int accumulatedIterations;
    private TimeSpan accumulatedTime;
    private double iterationsPerSecond;
    private double lastResidual;
    private PoseStore lastPose;
    private readonly Queue<PoseOptimizerBase> jobs = new Queue<PoseOptimizerBase>();

    public SceneJobQueue(MotionCaptureSession session, int runnerMode, Dispatcher dispatcher)
    {
        this.session = session;
        scene = session.Scene;
        this.runnerMode = runnerMode;
        this.dispatcher = dispatcher;
        lastResidual = double.NaN;
    }

    public void AddCompleted(EventHandler handler)
    {
        completed += handler;
    }

    public void RemoveCompleted(EventHandler handler)
    {
        completed -= handler;
    }

    public int GetAccumulatedIterations()
    {
        return accumulatedIterations;
    }

    public TimeSpan GetAccumulatedTime()
    {
        return accumulatedTime;
    }

    public double GetIterationsPerSecond()
    {
        return iterationsPerSecond;
    }

    public double GetLastResidual()
    {
        return lastResidual;
    }

    public PoseStore GetLastPose()
    {
        return lastPose;
    }

    /// <summary>
    /// Sets the flag that stops further jobs and cancels the running one; queued jobs stay in the
    /// queue.
    /// </summary>
    public void Cancel()
    {
        cancelled = true;
        if (runner != null)
        {
            runner.Cancel();
        }
    }

    public void Enqueue(PoseOptimizerBase job)
    {
        jobs.Enqueue(job);
    }

    public void Start()
    {
        if (jobs.Count == 0)
        {
            throw new InvalidOperationException(ResourceStrings4.GetString(-194620916));
        }
        startTime = DateTime.UtcNow;
        accumulatedIterations = 0;
        RunNext();
    }

    /// <summary>
    /// Suppression is switched on before each runner and back off in OnRunnerCompleted.
    /// </summary>
    private void RunNext()
    {
        session.Scene.SuppressCostFunctionGenerationSizeChange = true;
        PoseOptimizerBase job = jobs.Dequeue();
        runner = new OptimizationRunner(session, runnerMode, job, dispatcher);
        runner.AddCompleted(OnRunnerCompleted);
        runner.Start();
    }

    /// <summary>
    /// A runner that reports cancellation cancels the whole queue, so no later job starts. The rate
    /// uses totals over all finished jobs; for example, 300 iterations in 2 seconds gives 150.
    /// </summary>
    private void OnRunnerCompleted(object sender, EventArgs e)
    {
        lastPose = runner.GetResult()?.DeepClone();
        lastResidual = runner.GetSpeed();
        accumulatedIterations = GetAccumulatedIterations() + runner.GetIterationCount();
        accumulatedTime = GetAccumulatedTime() + runner.GetElapsedTime();
        session.Scene.SuppressCostFunctionGenerationSizeChange = false;
        if (runner.IsCancelled())
        {
            Cancel();
        }
        if (jobs.Count > 0 && !cancelled)
        {
            RunNext();
            return;
        }
        iterationsPerSecond = GetAccumulatedIterations() / GetAccumulatedTime().TotalSeconds;
        DelegateHelper.RaiseEvent(this, completed);
    }
}
