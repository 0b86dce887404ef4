/*
 * Minimizes a numeric objective with an evolution strategy that adapts a Gaussian search
 * distribution: a mean vector, a global step size, and a covariance matrix C kept alongside its
 * axes B and scales diagD. LoadNextJob binds the first batch's source and evaluator and builds the
 * state. Each StepGeneration then samples candidates into guess (PreIterationLoop), evaluates them
 * (EvaluateSamples), and ranks them to update the mean, evolution paths, covariance and step size
 * (AggData). m_phase records where the cycle stands (-1 not set up, 0 set up, 1 sampled, 3
 * updated), and cntIter counts generations; FinishGeneration writes the final mean into every
 * candidate slot and submits it, with lower fitness counting as better.
 */
using System;
using System.Linq;

public sealed class FrameSolver : BatchScheduler
{
    private DisposableBase m_evaluator;
    private IDoubleArrayProvider m_obj;

    /// <summary>
    /// Flat candidate buffer taken from the provider's GetDoubleValues; candidate k occupies
    /// indices k*dimension up to k*dimension+dimension-1.
    /// </summary>
    private double[] guess;
    private double[] fitnessValues;
    private int dimension;
    private long currentEvalCount;
    private long cntIter;
    private long bestEvalCount;
    private double[] bestParamsFound;
    private double stepSize;
    private double[] initialMean;
    private double[] mean;
    private double[] pathC;
    private double[] pathSigma;
    /// <summary>
    /// Only the lower triangle (j &lt;= i) is ever written after allocation; InitializeStrategy,
    /// AggData and CheckStepSize all loop with j &lt;= i.
    /// </summary>
    private double[][] C;
    private double maxSD;
    private double lowestSD;
    /// <summary>
    /// Sampling treats the columns of B as axes and diagD as per-axis scales; at start B is the
    /// identity and C[i][i] = diagD[i] squared, which makes the two consistent.
    /// </summary>
    private double[][] B;
    private double[] diagD;
    /// <summary>
    /// Chosen in AggData and used by that update and the next PreIterationLoop: when true, sampling
    /// ignores B and the covariance update touches only the diagonal of C.
    /// </summary>
    private bool diagonalOnly;
    private double[] sigma;
    private double[][] samples;
    private double[][] normSamples;
    private double[] oldMean;
    private double[] meanShift;
    private double[][] tmp;

    private StatisticsModel m_model = new StatisticsModel();

    private System.Random random = new System.Random();
    private double bestValueFound = double.MaxValue;
    private double m_phase = -1;
    private Ranking m_ranking = new Ranking();

    public FrameSolver(int dim, int pop) : base(dim, pop)
    {
        m_phase = -1;
    }
    
    public override GenerationCounter CreateBatch(int dim, int pop)
    {
        return new GenerationConfig(dim, pop);
    }

    /// <summary>
    /// Precondition for any generation: the first batch's source must provide doubles, otherwise an
    /// ApplicationException is thrown before any strategy state is built.
    /// </summary>
    protected override void LoadNextJob()
    {
        base.LoadNextJob();
        m_obj = GetFirst().GetSource() as IDoubleArrayProvider;
        m_evaluator = GetFirst().GetEvaluator();
        if (m_obj == null)
            throw new ApplicationException(ResourceStrings4.GetString(-194605895));

        guess = m_obj.GetDoubleValues();

        Initialization();
    }

    /// <summary>
    /// Dimension comes from the provider's parameter count, the mean starts at all zeros and every
    /// sigma at 0.2; these must be set first because InitializeStrategy reads sigma and mean.
    /// </summary>
    private void Initialization()
    {
        fitnessValues = new double[GenerationSize];
        m_phase = -1.0d;

        InitParameters(m_obj.GetParameterCount());
        InitCMA(0.0d);
        InitSigma(0.2d);
        InitializeStrategy();
    }

    /// <summary>
    /// Copies the mean (GetMean returns the live array) into each of the GenerationSize candidate
    /// slots, so the submitted values are the distribution centre rather than the last samples.
    /// </summary>
    public override void FinishGeneration()
    {
        double[] current = GetMean();
        for (int i = 0; i < GenerationSize; ++i)
        {
            for (int j = 0; j < dimension; ++j)
                guess[i * dimension + j] = current[j];
        }
        GetFirst().Submit();
    }

    /// <summary>
    /// Fitness is cleared before ApplyValues so no value from the previous generation survives;
    /// AggData then reads entry k as the fitness of samples[k].
    /// </summary>
    private void EvaluateSamples()
    {
        GetFirst().Execute();
        System.Array.Clear(fitnessValues, 0, fitnessValues.Length);
        m_evaluator.ApplyValues(fitnessValues);
    }

    /// <summary>
    /// Order matters: AggData ranks exactly the samples drawn by PreIterationLoop in this same
    /// call.
    /// </summary>
    protected override void StepGeneration()
    {
        PreIterationLoop();
        EvaluateSamples();
        AggData(fitnessValues);
        ++GenerationsDone;
    }

    private GenerationConfig GetConfig()
    {
        return (GenerationConfig)ActiveBatch;
    }

    /// <summary>
    /// Resets all strategy state from sigma and mean. stepSize becomes the largest sigma and diagD
    /// each sigma relative to it, so stepSize*diagD[i] equals sigma[i]; with every sigma at 0.2,
    /// stepSize is 0.2, diagD is all 1 and C is the identity.
    /// </summary>
    public void InitializeStrategy()
    {
        m_model.Configure(dimension, GenerationSize);
        diagD = new double[dimension];
        stepSize = sigma.Max();
        for (int i = 0; i < dimension; ++i)
        {
            diagD[i] = sigma[i] / stepSize;
            continue;
        }
        // A negative DiagonalIterations is replaced using integer division, e.g. dimension 10 with
        // 20 particles gives 150*10/20 = 75.
        if (GetConfig().DiagonalIterations < 0)
            GetConfig().DiagonalIterations = 150 * dimension / m_model.GetParticleCount();

        pathC = new double[dimension];
        pathSigma = new double[dimension];
        B = new double[dimension][];
        C = new double[dimension][];
        for (int i = 0; i < dimension; ++i)
        {
            B[i] = new double[dimension];
            C[i] = new double[dimension];
        }
        oldMean = new double[dimension];
        meanShift = new double[dimension];
        bestParamsFound = mean.Select(v => v).ToArray();

        int lambda = m_model.GetParticleCount();
        m_ranking.Fitness = new double[lambda];
        m_ranking.Order = new int[lambda];
        // Also integer arithmetic: dimension 10 and lambda 20 give 10 + 300/20 = 25 entries.
        m_ranking.BestHistory = new double[10 + 30 * dimension / lambda];
        samples = new double[lambda][];
        normSamples = new double[lambda][];
        tmp = new double[lambda][];
        for (int k = 0; k < lambda; ++k)
        {
            samples[k] = new double[dimension];
            normSamples[k] = new double[dimension];
            tmp[k] = new double[dimension];
        }

        for (int i = 0; i < dimension; ++i)
        {
            pathC[i] = 0.0d;
            pathSigma[i] = 0.0d;
            for (int j = 0; j < dimension; ++j)
                B[i][j] = 0.0d;
            for (int j = 0; j < i; ++j)
                C[i][j] = 0.0d;
            B[i][i] = 1.0d;
            C[i][i] = diagD[i] * diagD[i];
        }
        // maxSD and lowestSD are the square roots of what NumericalMath returns for C; AggData
        // recomputes them whenever it updates C.
        maxSD = System.Math.Sqrt(NumericalMath.MaxDiagonal(C));
        lowestSD = System.Math.Sqrt(NumericalMath.MaxDiagonalAlt(C));
        initialMean = mean.Select(v => v).ToArray();
        m_phase = 0.0d;
        cntIter = 0;
        currentEvalCount = 0;
    }

    /// <summary>
    /// The first generation builds the strategy instead of decomposing C; later ones decompose C
    /// into B and diagD first, so samples follow the covariance from the last AggData.
    /// </summary>
    private void PreIterationLoop()
    {
        if (m_phase < 0)
            InitializeStrategy();
        else
            NumericalMath.EigenDecompose(C, B, diagD, diagonalOnly, GetConfig().EigenMode > 0);

        // cntIter advances once per generation: phase is 0 or 3 on entry, and is set to 1 only
        // afterwards.
        if (m_phase != 1)
            ++cntIter;
        m_phase = 1;

        CheckStepSize();

        // Each candidate is mean + stepSize * B * (diagD times z) with z standard normal; diagonal
        // mode skips B. Every sample is also written into guess at k*dimension+i for the
        // evaluator.
        for (int k = 0; k < m_model.GetParticleCount(); ++k)
        {
            if (diagonalOnly)
            {
                for (int i = 0; i < dimension; ++i)
                {
                    samples[k][i] = mean[i] + stepSize * diagD[i] * NumericalMath.NextGaussian(random, 0.0d, 1.0d);
                    guess[k * dimension + i] = samples[k][i];
                }
            }
            else
            {
                for (int i = 0; i < dimension; ++i)
                    tmp[k][i] = diagD[i] * NumericalMath.NextGaussian(random, 0.0d, 1.0d);
                for (int i = 0; i < dimension; ++i)
                {
                    double sum = 0.0d;
                    for (int j = 0; j < dimension; ++j)
                        sum += B[i][j] * tmp[k][j];
                    samples[k][i] = mean[i] + stepSize * sum;
                    guess[k * dimension + i] = samples[k][i];
                }
            }
        }
    }

    /// <summary>
    /// From the second generation on, if the previous ranking's best fitness ties with a
    /// middle-ranked one, the step size is enlarged by exp(0.2 + beta/alpha). For lambda 10 the
    /// compared rank index is min(9, 6) - 1 = 5.
    /// </summary>
    private void CheckStepSize()
    {
        double factor;
        int lambda = m_model.GetParticleCount();
        if (cntIter > 1 || (cntIter == 1 && m_phase >= 3))
        {
            if (m_ranking.Fitness[m_ranking.Order[0]] == m_ranking.Fitness[m_ranking.Order[System.Math.Min(lambda - 1, lambda / 2 + 1) - 1]])
            {
                factor = System.Math.Exp(0.2 + m_model.GetBeta() / m_model.GetAlpha());
                stepSize *= factor;
            }
        }
        // When the largest scale is below 1e-6 or the smallest above 1e4, divides by it so that
        // scale becomes 1. Example: largest 1e-7 gives factor 1e7, diagD is multiplied and
        // stepSize divided by it, so stepSize*diagD is unchanged; pathC and C (by factor squared)
        // are scaled to match.
        factor = 1.0d;
        if (diagD.Max() < 1e-06)
            factor = 1.0d / diagD.Max();
        else if (diagD.Min() > 10000.0d)
            factor = 1.0d / diagD.Min();
        if (factor != 1.0d)
        {
            stepSize /= factor;
            for (int i = 0; i < dimension; ++i)
            {
                pathC[i] *= factor;
                diagD[i] *= factor;
                for (int j = 0; j <= i; ++j)
                    C[i][j] *= factor * factor;
            }
        }
    }

    /// <summary>
    /// Order is sorted so its fitness values ascend, making Order[0] the best sample. Math.Sign
    /// throws on a NaN difference, so a NaN fitness makes the sort throw.
    /// </summary>
    private void AggData(double[] fitness)
    {
        int lambda = m_model.GetParticleCount();
        for (int k = 0; k < lambda; ++k)
        {
            m_ranking.Fitness[k] = fitness[k];
            m_ranking.Order[k] = k;
            continue;
        }
        currentEvalCount += lambda;
        System.Array.Sort(m_ranking.Order, (x, y) => System.Math.Sign(m_ranking.Fitness[x] - m_ranking.Fitness[y]));

        // Shifts the history one slot toward the end, dropping the oldest, so index 0 holds this
        // generation's best.
        for (int k = m_ranking.BestHistory.Length - 1; k > 0; --k)
        {
            m_ranking.BestHistory[k] = m_ranking.BestHistory[k - 1];
            continue;
        }
        m_ranking.BestHistory[0] = m_ranking.Fitness[m_ranking.Order[0]];
        // The evaluation number is 1-based over the whole run: third generation, lambda 10, best
        // index 4 gives 30 - 10 + 4 + 1 = 25.
        UpdateBest(samples[m_ranking.Order[0]], m_ranking.Fitness[m_ranking.Order[0]], currentEvalCount - lambda + m_ranking.Order[0] + 1);

        // Diagonal mode holds while cntIter has not passed DiagonalIterations, or when it equals
        // 1; the value -1 uses the 150*dimension/lambda limit instead.
        diagonalOnly = GetConfig().DiagonalIterations == 1 || GetConfig().DiagonalIterations >= cntIter;
        if (GetConfig().DiagonalIterations == -1)
            diagonalOnly = cntIter <= 150 * dimension / lambda;

        double[] weights = m_model.GetWeights();
        double cs = m_model.GetBeta();
        double cc = m_model.GetGamma();
        double ccov = m_model.GetDelta();
        double mucov = m_model.GetKappa();
        double chiN = m_model.GetEpsilon();
        int mu = m_model.GetComponentCount();

        // The new mean is the weighted sum of the mu best samples; meanShift is that move times
        // sqrt(effective size) divided by stepSize, the input both evolution paths share.
        for (int i = 0; i < dimension; ++i)
        {
            oldMean[i] = mean[i];
            mean[i] = 0.0d;
            for (int k = 0; k < mu; ++k)
                mean[i] += weights[k] * samples[m_ranking.Order[k]][i];
            meanShift[i] = System.Math.Sqrt(m_model.GetEffectiveSize()) * (mean[i] - oldMean[i]) / stepSize;
        }

        // pathSigma accumulates meanShift whitened by the covariance: divided by diagD in diagonal
        // mode, otherwise B * diag(1/diagD) * B transposed * meanShift. The full-mode branch uses
        // tmp[0] as scratch, which the next full-mode sampling overwrites before reading.
        if (diagonalOnly)
        {
            for (int i = 0; i < dimension; ++i)
                pathSigma[i] = (1.0d - cs) * pathSigma[i] + System.Math.Sqrt(cs * (2.0d - cs)) * meanShift[i] / diagD[i];
        }
        else
        {
            for (int j = 0; j < dimension; ++j)
            {
                double sum = 0.0d;
                for (int i = 0; i < dimension; ++i)
                    sum += B[i][j] * meanShift[i];
                tmp[0][j] = sum / diagD[j];
            }
            for (int j = 0; j < dimension; ++j)
            {
                double sum = 0.0d;
                for (int i = 0; i < dimension; ++i)
                    sum += B[j][i] * tmp[0][i];
                pathSigma[j] = (1.0d - cs) * pathSigma[j] + System.Math.Sqrt(cs * (2.0d - cs)) * sum;
            }
        }

        double psNormSq = 0.0d;
        for (int i = 0; i < dimension; ++i)
            psNormSq += pathSigma[i] * pathSigma[i];

        // hsig is 1 while the pathSigma length, corrected for the few iterations done, stays below
        // (1.4 + 2/(dimension+1)) * chiN, e.g. 1.6 * chiN for dimension 9. When it is 0, pathC
        // only decays and the covariance update adds a cc*(2-cc) term instead.
        int hsig = 0;
        if (System.Math.Sqrt(psNormSq) / System.Math.Sqrt(1.0d - System.Math.Pow(1.0d - cs, 2.0d * cntIter)) / chiN < 1.4 + 2.0d / (dimension + 1.0d))
        {
            hsig = 1;
        }

        for (int i = 0; i < dimension; ++i)
            pathC[i] = (1.0d - cc) * pathC[i] + hsig * System.Math.Sqrt(cc * (2.0d - cc)) * meanShift[i];

        // Covers the lower triangle, or only the diagonal in diagonal mode. Each entry is decayed
        // by the model's selected rate, then gets a rank-one term from pathC weighted by 1/mucov
        // and a rank-mu term from the mu best samples' offsets from the old mean, divided by
        // stepSize squared. Skipped when ccov is not positive.
        if (ccov > 0)
        {
            for (int i = 0; i < dimension; ++i)
            {
                int j = diagonalOnly ? i : 0;
                for (; j <= i; ++j)
                {
                    C[i][j] = (1.0d - m_model.GetSelectedValue(diagonalOnly)) * C[i][j] + ccov * (1.0d / mucov) * (pathC[i] * pathC[j] + (1 - hsig) * cc * (2.0d - cc) * C[i][j]);
                    double rankFactor = ccov * (1.0d - 1.0d / mucov) / (stepSize * stepSize);
                    for (int k = 0; k < mu; ++k)
                        C[i][j] += rankFactor * weights[k] * (samples[m_ranking.Order[k]][i] - oldMean[i]) * (samples[m_ranking.Order[k]][j] - oldMean[j]);
                }
            }
            maxSD = System.Math.Sqrt(NumericalMath.MaxDiagonal(C));
            lowestSD = System.Math.Sqrt(NumericalMath.MaxDiagonalAlt(C));
        }

        // Step size grows when pathSigma is longer than chiN and shrinks when shorter; phase 3
        // then makes the next PreIterationLoop count a new iteration.
        stepSize *= System.Math.Exp((System.Math.Sqrt(psNormSq) / chiN - 1.0d) * cs / m_model.GetAlpha());
        m_phase = 3;
    }

    /// <summary>
    /// Keeps the lowest fitness seen over the run; on a tie the earlier point stays. Values are
    /// copied element by element, so later sampling does not change them.
    /// </summary>
    private void UpdateBest(double[] values, double fitness, long evalCount)
    {
        if (fitness < bestValueFound)
        {
            bestValueFound = fitness;
            bestEvalCount = evalCount;
            for (int i = 0; i < bestParamsFound.Length; ++i)
                bestParamsFound[i] = values[i];
        }
    }

    private double[] GetMean()
    {
        return mean;
    }

    private void InitParameters(int dim)
    {
        dimension = dim;
    }

    private void InitSigma(double priorUnc)
    {
        sigma = new double[dimension];
        int i;
        for (i = 0; i < dimension; ++i)
        {
            sigma[i] = priorUnc;
            continue;
        }
    }

    /// <summary>
    /// Select(...).ToArray() copies, so later changes to the caller's array do not reach sigma.
    /// </summary>
    private void InitSigma(double[] priorUnc)
    {
        double[] finalPriorUnc = priorUnc;
        sigma = finalPriorUnc.Select(d => d).ToArray();
    }

    private void InitCMA(double initialGuess)
    {
        mean = new double[dimension];
        int i;
        for (i = 0; i < dimension; ++i)
        {
            mean[i] = initialGuess;
            continue;
        }
    }

    /// <summary>
    /// Each entry is low + (high - low) times a standard normal value, so entries can fall outside
    /// [low, high].
    /// </summary>
    private void InitCMA(double low, double high)
    {
        mean = new double[dimension];
        for (int i = 0; i < mean.Length; ++i)
        {
            mean[i] = low + (high - low) * NumericalMath.NextGaussian(random, 0.0d, 1.0d);
        }
    }

    /// <summary>
    /// Dimension is set from lowExMed's length, and highExMed is indexed over that same range.
    /// </summary>
    private void InitCMA(double[] lowExMed, double[] highExMed)
    {
        InitParameters(lowExMed.Length);
        mean = new double[dimension];
        for (int i = 0; i < mean.Length; ++i)
        {
            mean[i] = lowExMed[i] + (highExMed[i] - lowExMed[i]) * NumericalMath.NextGaussian(random, 0.0d, 1.0d);
        }
    }

    /// <summary>
    /// A single-element array fills every coordinate with that value at the current dimension;
    /// otherwise the length must match a dimension already set, or defines it when dimension is
    /// still 0.
    /// </summary>
    private void InitCMA(double[] initialGuess)
    {
        if (initialGuess.Length == 1)
        {
            InitCMA(initialGuess[0]);
            return;
        }
        else if (dimension > 0 && dimension != initialGuess.Length)
        {
            throw new ApplicationException(ResourceStrings4.GetString(-194605847));
        }
        else if (dimension == 0)
        {
            InitParameters(initialGuess.Length);
        }
        mean = new double[dimension];
        for (int i = 0; i < dimension; ++i)
        {
            mean[i] = initialGuess[i];
        }
    }

    /// <summary>
    /// Order holds sample indices sorted by Fitness; BestHistory keeps recent generation-best
    /// fitness values, newest first.
    /// </summary>
    private sealed class Ranking
    {
        public double[] BestHistory;
        public double[] Fitness;
        public int[] Order;
    }
}
