/*
 * ParticleSwarmUpdater nudges values toward expected targets in one circular pass, and
 * ParallelEvaluator runs the deformer on a thread-pool thread. Dispatch copies a slice of the
 * chain into its own PoseStore array and queues the work. CollectResults blocks until the worker
 * signals, then adds the results in.
 */
using System;


public sealed class ParticleSwarmUpdater : SolverBase
{
    public override void Integrate(double stiffness, double rigid, int length, double[] values, double[] expected, double[][] strain)
    {
        SeekFrame(length);

        // sampleIndex is compared before it is incremented, so the loop ends once it reaches
        // length.
        while (sampleIndex++ < length)
        {
            // A slot is updated when lookup.NextFraction() falls below rigid, and always on the last pass,
            // where sampleIndex has reached length.
            if (lookup.NextFraction() < rigid || sampleIndex == length)
            {
                // Adds stiffness times the gap to expected plus the strain difference; e.g.
                // stiffness 0.5, value 2, expected 4, strains 1 and 0 give 2 + 0.5·3 = 3.5.
                values[frameStart] += stiffness * (expected[frameStart] - values[frameStart] + (strain[0][frameStart] - strain[1][frameStart]));
            }

            // Wraps around, so with length 4 slot 3 is followed by slot 0.
            frameStart = (frameStart + 1) % length;
        }
    }
}
/// <summary>
/// Helperklasse für Mathe-Berechnung.
/// </summary>
internal  sealed class ParallelEvaluator
{
    private readonly object syncRoot = new object();
    private readonly System.Threading.AutoResetEvent completed = new System.Threading.AutoResetEvent(false);
    private DeformerBase deformer;
    private PoseStore[] poses;
    private double[] results;
    private int pendingCount;
    private bool busy;
    public ParallelEvaluator(DeformerBase calcSso)
    {
        deformer = calcSso;
    }
    /// <summary>
    /// Mathe-Berechnung.
    /// </summary>
    public void Dispatch(PoseStore[] chain, int offset, int count)
    {
        lock (syncRoot)
        {
            // Buffers are reallocated only when count changes; otherwise the previous run's
            // results are zeroed.
            if (poses == null || poses.Length != count)
            {
                poses = new PoseStore[count];
                results = new double[count];

                for (var index = 0; index < count; index++)
                {
                    poses[index] = new PoseStore();
                }
            }
            else
            {
                Array.Clear(results, 0, results.Length);
            }

            for (var index = 0; index < count; index++)
            {
                poses[index] = new PoseStore();
                poses[index].KeyPose1 = chain[offset + index].KeyPose1;
                poses[index].BoneMatrices = chain[offset + index].BoneMatrices;
            }

            pendingCount++;
            // The worker holds syncRoot while evaluating, so a later Dispatch or CollectResults
            // waits for Evaluate; the event is set after the lock is released.
            System.Threading.ThreadPool.QueueUserWorkItem(state =>
            {
                lock (syncRoot)
                {
                    busy = true;
                    deformer.Evaluate(poses, results);
                    busy = false;
                }

                completed.Set();
            });
        }
    }
    /// <summary>
    /// Rückgabe des Ergebnisses.
    /// </summary>
    public void CollectResults(double[] result, int offset, int count)
    {
        if (completed.WaitOne())
        {
            lock (syncRoot)
            {
                for (int i = 0; i < count; i++)
                {
                    // Adds rather than overwrites, so results accumulate into what result already
                    // holds.
                    result[offset + i] = result[offset + i] + results[i];
                }

                pendingCount--;
            }
        }
    }
}
