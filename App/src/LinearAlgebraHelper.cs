/// <summary>
/// Elementary complex Householder reflections (1-based vectors).
/// </summary>
public sealed class LinearAlgebraHelper
{
    /// <summary>
    /// Builds an elementary reflector H = I - tau·v·v^H such that H^H maps (x[1], x[2..n]) to
    /// (beta, 0, …). On return, x[1] holds beta and x[2..n] holds v's tail, where v[1] is
    /// implicitly 1. When n is 0 or less, tau is 0 and x is unchanged.
    /// </summary>
    public static void ComputeHouseholder(ref ComplexNumber[] x, int n, ref ComplexNumber tau)
    {
        tau = (ComplexNumber)0.0;
        if (n <= 0)
        {
            return;
        }

        double maxAbs = 0.0;
        for (int i = 1; i <= n; i++)
        {
            maxAbs = System.Math.Max(RandomSource.ComplexAbs(x[i]), maxAbs);
        }

        double scale = 1.0;
        if (maxAbs != 0.0)
        {
            // The vector is divided by sqrt(1e-300) or sqrt(1e+300). Neither v's tail nor tau
            // depends on this scale, and only x[1] is multiplied back by it.
            scale = maxAbs < 1.0 ? System.Math.Sqrt(1e-300) : System.Math.Sqrt(1e+300);
            ComplexNumber factor = (ComplexNumber)(1.0 / scale);
            for (int i = 1; i <= n; i++)
            {
                x[i] = factor * x[i];
            }
        }

        ComplexNumber alpha = x[1];
        maxAbs = 0.0;
        for (int i = 2; i <= n; i++)
        {
            maxAbs = System.Math.Max(RandomSource.ComplexAbs(x[i]), maxAbs);
        }

        double tailNorm = 0.0;
        if (maxAbs != 0.0)
        {
            for (int i = 2; i <= n; i++)
            {
                // Each element is divided by the largest magnitude before squaring; for a tail of
                // (3, 4), this gives 0.75² + 1² = 1.5625, and sqrt(1.5625) × 4 = 5.
                ComplexNumber scaled = x[i] / (ComplexNumber)maxAbs;
                tailNorm += (scaled * RandomSource.ComplexConjugate(scaled)).Real;
            }
            tailNorm = System.Math.Sqrt(tailNorm) * maxAbs;
        }

        double alphaRe = alpha.Real;
        double alphaIm = alpha.Imaginary;
        // When the tail is zero and alpha is real, H is the identity, so tau stays 0 and only x[1]
        // is rescaled back.
        if (tailNorm == 0.0 && alphaIm == 0.0)
        {
            tau = (ComplexNumber)0.0;
            x[1] = x[1] * (ComplexNumber)scale;
            return;
        }

        maxAbs = System.Math.Max(System.Math.Abs(alphaRe), System.Math.Abs(alphaIm));
        maxAbs = System.Math.Max(maxAbs, System.Math.Abs(tailNorm));
        // beta is the norm of (alpha, tail) with the opposite sign to alpha's real part. For alpha
        // = 3 and a tail norm of 4, beta = -5, tau = 1.6, and the tail is scaled by 1/8.
        double beta = -(maxAbs * System.Math.Sqrt(RandomSource.Square(alphaRe / maxAbs) + RandomSource.Square(alphaIm / maxAbs) + RandomSource.Square(tailNorm / maxAbs)));
        if (alphaRe < 0.0)
        {
            beta = -beta;
        }

        tau.Real = (beta - alphaRe) / beta;
        tau.Imaginary = -(alphaIm / beta);
        alpha = (ComplexNumber)1.0 / (alpha - (ComplexNumber)beta);
        if (n > 1)
        {
            for (int i = 2; i <= n; i++)
            {
                x[i] = alpha * x[i];
            }
        }

        x[1] = (ComplexNumber)beta;
        x[1] = x[1] * (ComplexNumber)scale;
    }

    public static void ApplyReflectorLeft(ref ComplexNumber[,] c, ComplexNumber tau, ComplexNumber[] v, int m1, int m2, int n1, int n2, ref ComplexNumber[] work)
    {
        // Computes C := C - tau·v·(v^H·C) over rows m1..m2 and columns n1..n2, where v[1] matches
        // row m1. It returns without change when tau is 0 or either range is empty.
        if (tau == (ComplexNumber)0.0 || n1 > n2 || m1 > m2)
        {
            return;
        }

        // work is indexed by column, so it must cover n1..n2; it collects v^H·C.
        for (int j = n1; j <= n2; j++)
        {
            work[j] = (ComplexNumber)0.0;
        }

        for (int i = m1; i <= m2; i++)
        {
            ComplexNumber factor = RandomSource.ComplexConjugate(v[i + 1 - m1]);
            for (int j = n1; j <= n2; j++)
            {
                work[j] = work[j] + factor * c[i, j];
            }
        }

        for (int i = m1; i <= m2; i++)
        {
            ComplexNumber factor = v[i - m1 + 1] * tau;
            for (int j = n1; j <= n2; j++)
            {
                c[i, j] = c[i, j] - factor * work[j];
            }
        }
    }

    public static void ApplyReflectorRight(ref ComplexNumber[,] c, ComplexNumber tau, ref ComplexNumber[] v, int m1, int m2, int n1, int n2, ref ComplexNumber[] work)
    {
        if (tau == (ComplexNumber)0.0 || n1 > n2 || m1 > m2)
        {
            return;
        }

        // Computes C := C - tau·(C·v)·v^H over the given block. Here work is indexed by row, so it
        // must cover m1..m2.
        int length = n2 - n1 + 1;
        int offset = 1 - n1;

        for (int i = m1; i <= m2; i++)
        {
            ComplexNumber sum = (ComplexNumber)0.0;
            for (int j = n1; j <= n2; j++)
            {
                sum += c[i, j] * v[j + offset];
            }
            work[i] = sum;
        }

        for (int j = 1; j <= length; j++)
        {
            // v is conjugated in place so that the update uses v^H, and the final loop restores
            // it, so callers get v back as it was.
            v[j] = RandomSource.ComplexConjugate(v[j]);
        }

        for (int i = m1; i <= m2; i++)
        {
            ComplexNumber factor = work[i] * tau;
            for (int j = n1; j <= n2; j++)
            {
                c[i, j] = c[i, j] - factor * v[j + offset];
            }
        }

        for (int j = 1; j <= length; j++)
        {
            v[j] = RandomSource.ComplexConjugate(v[j]);
        }
    }
}
