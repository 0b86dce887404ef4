using System;
using System.Linq;
using evveTix.Optimization;

/// <summary>
/// Downhill-simplex (Nelder-Mead) minimizer over an ObjectiveFunction, run by NelderMeadOptimizer.
/// The best point found is written into the function's parameters and its error into BestError.
/// </summary>
public sealed class SimplexOptimizer2
{
    private readonly ObjectiveFunction function;

    private readonly int maximumIterations;

    // The search stops once every vertex lies within this distance of the best one; the first
    // simplex is built with edges ten times as long.
    private double minimumStep = 0.001;

    public SimplexOptimizer2(ObjectiveFunction function, int maximumIterations)
    {
        this.function = function;
        this.maximumIterations = maximumIterations;
    }

    public void SetMinimumStep(double step)
    {
        this.minimumStep = step;
    }

    public void Minimize(DoubleVector start)
    {
        int n = start.Length();
        // NelderMeadOptimizer needs two coordinates at least: a one-parameter search (a joint
        // angle, a single body measure) runs with a second coordinate the function never sees.
        int m = Math.Max(n, 2);
        double[][] vertices = new double[m + 1][];
        for (int i = 0; i <= m; i++)
        {
            vertices[i] = start.CopyToArray();
            Array.Resize(ref vertices[i], m);
            if (i > 0)
            {
                vertices[i][i - 1] += 10.0 * this.minimumStep;
            }
        }

        NelderMeadOptimizer.NelderMeadOptions options = NelderMeadOptimizer.NelderMeadOptions.Default;
        options.maxIterations = this.maximumIterations;
        double[] best = NelderMeadOptimizer.Minimize(
            values => (float)this.function.ComputeError(values.Take(n).ToArray()), vertices, simplex => Spread(simplex) < this.minimumStep, m,
            (left, right) => left.Select((value, i) => value + right[i]).ToArray(),
            (values, factor) => values.Select(value => factor * value).ToArray(),
            options);
        Array.Resize(ref best, n);

        double[] parameters = this.function.GetParameters();
        if (parameters != null && parameters.Length == n)
        {
            Array.Copy(best, parameters, n);
        }
        this.function.BestError = this.function.ComputeError(best);
    }

    // The largest distance along any axis from the best vertex to another.
    private static double Spread(double[][] vertices)
    {
        double spread = 0.0;
        for (int i = 1; i < vertices.Length; i++)
        {
            for (int j = 0; j < vertices[0].Length; j++)
            {
                spread = Math.Max(spread, Math.Abs(vertices[i][j] - vertices[0][j]));
            }
        }
        return spread;
    }
}
