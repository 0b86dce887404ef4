/*
 * Minimizes a function with the Nelder–Mead simplex method over any vector type, given
 * caller-supplied addition and scaling. Minimize keeps its n + 1 vertices sorted by error. Each
 * iteration replaces the worst vertex with a reflected, expanded or contracted point, or, if all
 * of those fail, shrinks every vertex toward the best. It stops when the callback says so or the
 * iteration limit is reached.
 */
using System;
using System.Linq;

public static class NelderMeadOptimizer
{
    public struct NelderMeadOptions
    {
        public static readonly NelderMeadOptions Default;

        public float reflection;

        public float expansion;

        public float contraction;

        public float shrink;

        public int maxIterations;

        static NelderMeadOptions()
        {
            Default = default(NelderMeadOptions);
            Default.reflection = 1f;
            Default.expansion = 2f;
            Default.contraction = -0.5f;
            Default.shrink = 0.5f;
            // A negative limit means no limit, so only the callback ends the loop.
            Default.maxIterations = -1;
        }
    }

    internal static TVector Minimize<TVector>(Func<TVector, float> functorFunc, TVector[] initialVertices, Func<TVector[], bool> iterationCompletedCallback, int n, Func<TVector, TVector, TVector> plusFunc, Func<TVector, float, TVector> scaleFunc, NelderMeadOptions options)
    {
        if (n < 2)
        {
            throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194548108));
        }
        if (initialVertices.Length != n + 1)
        {
            throw new ArgumentException(ResourceStrings4.GetString(-194548081));
        }
        // Works on a copy so the caller's array is neither reordered nor overwritten.
        TVector[] array = (TVector[])initialVertices.Clone();
        float[] array2 = array.Select((TVector value) => functorFunc(value)).ToArray();
        SortSimplex(array, array2);
        // The callback sees the sorted simplex before each iteration, including the first.
        for (int i = 0; (options.maxIterations < 0 || i < options.maxIterations) && !iterationCompletedCallback(array); i++)
        {
            // Centroid of all vertices except the worst, e.g. (0,2) and (2,0) give (1,1).
            TVector vector = scaleFunc(array.Take(n).Aggregate(plusFunc), 1f / n);
            // With the worst vertex at (0,0), this direction is (1,1); the default options then
            // try (2,2) to reflect, (3,3) to expand and (0.5,0.5) to contract.
            TVector val = plusFunc(vector, scaleFunc(array[n], -1f));
            TVector val2 = plusFunc(vector, scaleFunc(val, options.reflection));
            float num = functorFunc(val2);
            // The reflected point is kept outright when it is no better than the best but better
            // than the second-worst.
            if (array2[0] <= num && num < array2[n - 1])
            {
                array[n] = val2;
                array2[n] = num;
            }
            else if (num < array2[0])
            {
                TVector val3 = plusFunc(vector, scaleFunc(val, options.expansion));
                float num2 = functorFunc(val3);
                if (num2 < num)
                {
                    array[n] = val3;
                    array2[n] = num2;
                }
                else
                {
                    array[n] = val2;
                    array2[n] = num;
                }
            }
            else
            {
                TVector val4 = plusFunc(vector, scaleFunc(val, options.contraction));
                float num3 = functorFunc(val4);
                if (num3 < array2[n])
                {
                    array[n] = val4;
                    array2[n] = num3;
                }
                else
                {
                    for (int j = 1; j <= n; j++)
                    {
                        // Moves each vertex toward the best one; with shrink 0.5 it lands halfway
                        // between them.
                        array[j] = plusFunc(scaleFunc(array[0], 1f - options.shrink), scaleFunc(array[j], options.shrink));
                        array2[j] = functorFunc(array[j]);
                    }
                }
            }
            SortSimplex(array, array2);
        }
        return array[0];
    }

    private static void SortSimplex<TVector>(TVector[] array, float[] errors)
    {
        // Sorts the errors ascending and reorders the vertices in step, so index 0 holds the best
        // vertex and index n the worst.
        Array.Sort(errors, array);
    }

    private static float[] Add(float[] left, float[] right)
    {
        // Element-wise helpers for float[] vectors; the result length follows left, so right must
        // be at least as long.
        float[] array = new float[left.Length];
        for (int num = left.Length - 1; num >= 0; num--)
        {
            array[num] = left[num] + right[num];
        }
        return array;
    }

    private static float[] Scale(float[] array, float factor)
    {
        float[] array2 = new float[array.Length];
        for (int num = array.Length - 1; num >= 0; num--)
        {
            array2[num] = factor * array[num];
        }
        return array2;
    }
}
