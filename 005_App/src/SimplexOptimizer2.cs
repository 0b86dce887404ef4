using System;
using evveTix.Optimization;

/// <summary>
/// Downhill-simplex (Nelder-Mead) minimizer over an ObjectiveFunction. The best point found is
/// written into the function's parameters and its error into BestError.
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
        double[][] vertices = new double[n + 1][];
        double[] values = new double[n + 1];
        for (int i = 0; i <= n; i++)
        {
            vertices[i] = start.CopyToArray();
            if (i > 0)
            {
                vertices[i][i - 1] += 10.0 * this.minimumStep;
            }
            values[i] = this.function.ComputeError(vertices[i]);
        }

        for (int iteration = 0; iteration < this.maximumIterations; iteration++)
        {
            Array.Sort(values, vertices);
            if (Spread(vertices) < this.minimumStep)
            {
                break;
            }

            double[] centroid = new double[n];
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < n; j++)
                {
                    centroid[j] += vertices[i][j] / n;
                }
            }

            double[] reflected = Along(centroid, vertices[n], -1.0);
            double reflectedValue = this.function.ComputeError(reflected);
            if (reflectedValue < values[0])
            {
                double[] expanded = Along(centroid, vertices[n], -2.0);
                double expandedValue = this.function.ComputeError(expanded);
                if (expandedValue < reflectedValue)
                {
                    vertices[n] = expanded;
                    values[n] = expandedValue;
                }
                else
                {
                    vertices[n] = reflected;
                    values[n] = reflectedValue;
                }
            }
            else if (reflectedValue < values[n - 1])
            {
                vertices[n] = reflected;
                values[n] = reflectedValue;
            }
            else
            {
                double[] contracted = reflectedValue < values[n] ? Along(centroid, vertices[n], -0.5) : Along(centroid, vertices[n], 0.5);
                double contractedValue = this.function.ComputeError(contracted);
                if (contractedValue < Math.Min(reflectedValue, values[n]))
                {
                    vertices[n] = contracted;
                    values[n] = contractedValue;
                }
                else
                {
                    // Shrink every vertex halfway towards the best one.
                    for (int i = 1; i <= n; i++)
                    {
                        vertices[i] = Along(vertices[0], vertices[i], 0.5);
                        values[i] = this.function.ComputeError(vertices[i]);
                    }
                }
            }
        }

        Array.Sort(values, vertices);
        double[] parameters = this.function.GetParameters();
        if (parameters != null && parameters.Length == n)
        {
            Array.Copy(vertices[0], parameters, n);
        }
        this.function.BestError = values[0];
    }

    // The point origin + t * (target - origin).
    private static double[] Along(double[] origin, double[] target, double t)
    {
        double[] result = new double[origin.Length];
        for (int i = 0; i < result.Length; i++)
        {
            result[i] = origin[i] + t * (target[i] - origin[i]);
        }
        return result;
    }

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
