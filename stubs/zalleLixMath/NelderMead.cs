// Stand-in for the maker's math library (zalleLixMath): the Nelder–Mead simplex minimizer, written from its callers.
using System;

namespace zalleLixMath
{
    /// <summary>
    /// Nelder–Mead simplex minimization (reflection 1, expansion 2, contraction 1/2, shrink 1/2).
    /// </summary>
    public static class NelderMead
    {
        /// <summary>
        /// Minimizes func over the plane from a starting triangle, until stop returns true for the
        /// current simplex (best vertex first); returns the best vertex.
        /// </summary>
        public static Vector2d Minimize2d(Func<Vector2d, double> func, Vector2d[] initialSimplex, Func<Vector2d[], bool> stop)
        {
            if (initialSimplex.Length != 3)
                throw new ArgumentException("A 2D simplex has three vertices.", nameof(initialSimplex));
            var simplex = (Vector2d[])initialSimplex.Clone();
            var values = new double[3];
            for (int i = 0; i < 3; i++)
                values[i] = func(simplex[i]);
            Array.Sort(values, simplex);
            while (!stop(simplex))
            {
                // Centroid of the two best vertices, and the step from the worst toward it.
                Vector2d centroid = (simplex[0] + simplex[1]) / 2;
                Vector2d step = centroid - simplex[2];
                Vector2d reflected = centroid + step;
                double reflectedValue = func(reflected);
                if (values[0] <= reflectedValue && reflectedValue < values[1])
                {
                    simplex[2] = reflected;
                    values[2] = reflectedValue;
                }
                else if (reflectedValue < values[0])
                {
                    Vector2d expanded = centroid + 2 * step;
                    double expandedValue = func(expanded);
                    simplex[2] = expandedValue < reflectedValue ? expanded : reflected;
                    values[2] = Math.Min(expandedValue, reflectedValue);
                }
                else
                {
                    Vector2d contracted = centroid - 0.5 * step;
                    double contractedValue = func(contracted);
                    if (contractedValue < values[2])
                    {
                        simplex[2] = contracted;
                        values[2] = contractedValue;
                    }
                    else
                    {
                        for (int i = 1; i < 3; i++)
                        {
                            simplex[i] = (simplex[0] + simplex[i]) / 2;
                            values[i] = func(simplex[i]);
                        }
                    }
                }
                Array.Sort(values, simplex);
            }
            return simplex[0];
        }
    }
}
