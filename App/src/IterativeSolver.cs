/*
 * Runs a resumable loop that asks its caller for function values instead of calling them itself.
 * Each TryAdvance sets point and one of two flags; the caller then fills valueA from point with
 * the first function, or valueB from point with the second. The next TryAdvance continues from the
 * step stored in checkpoint. First, MaxOuterIterations random unit directions are tried and the
 * normalized valueB with the largest norm is kept; then MaxInnerIterations rounds feed the
 * normalized valueB back in as the next direction and record residual. Solve runs this to the end
 * with Gradients.Evaluate and EvaluateTransposed, after InitializeState has sized the buffers.
 */
using System;
using global::System.Diagnostics;
using global::System.Collections.Generic;
using global::System.Linq;
using global::System.Text;

/// <summary>
/// 関数の評価を呼び出し側に求めながら反復計算を行い、主方向ベクトルと残差を推定するソルバー。
/// </summary>
public sealed class IterativeSolver
{
    /// <summary>
    /// ソルバーの状態を初期化する。
    /// </summary>
    public static void InitializeState(int objectiveCount, int variableCount, int maxOuterIterations, int maxInnerIterations, SolverState state)
    {
        state.ObjectiveCount = objectiveCount;
        state.VariableCount = variableCount;
        state.MaxOuterIterations = maxOuterIterations;
        state.MaxInnerIterations = maxInnerIterations;
        // Order 11 is the default seed value; SetOrder can change it. A value of 0 or less makes
        // each run continue from the current random state instead of reseeding.
        state.Order = 11;
        RandomSource3.SeedDefault(state.randomState);
        state.directionVector = new double[state.VariableCount];
        state.workspace = new double[state.ObjectiveCount];
        state.gradient = new double[state.VariableCount];
        state.stepDirection = new double[state.VariableCount];
        // point holds either a direction (VariableCount long) or valueA (ObjectiveCount long), so
        // it takes the larger of the two sizes.
        state.point = new double[Math.Max(state.VariableCount, state.ObjectiveCount)];
        state.valueA = new double[state.ObjectiveCount];
        state.valueB = new double[state.VariableCount];
        state.checkpoint.indices = new int[4];
        state.checkpoint.weights = new double[3];
        // currentIndex -1 means no run is in progress, so TryAdvance starts from the beginning.
        state.checkpoint.currentIndex = -1;
    }

    /// <summary>
    /// 乱数のシードに使う値を設定する。
    /// </summary>
    public static void SetOrder(SolverState state, int order)
    {
        state.Order = order;
    }

    /// <summary>
    /// 計算を 1 段階進める。関数の評価が必要な場合は true を返す。
    /// </summary>
    public static bool TryAdvance(SolverState state)
    {
        int i;
        int variableCount;
        int objectiveCount;
        int k;
        int iteration;
        double sum;
        double norm;
        double bestNorm;
        // checkpoint.currentIndex encodes where to resume: -1 is the start; 0 and 1 follow the
        // requests for the first and second evaluation in the outer phase; 2 and 3 do the same in
        // the inner phase. The locals are saved into checkpoint at the end of every call that
        // returns true and are restored here.
        int step = state.checkpoint.currentIndex;
        if (step >= 0)
        {
            variableCount = state.checkpoint.indices[0];
            objectiveCount = state.checkpoint.indices[1];
            k = state.checkpoint.indices[2];
            iteration = state.checkpoint.indices[3];
            sum = state.checkpoint.weights[0];
            norm = state.checkpoint.weights[1];
            bestNorm = state.checkpoint.weights[2];
        }
        else
        {
            // With no run in progress, the start branch below sets variableCount, objectiveCount,
            // bestNorm and iteration before any of them is read.
            variableCount = -983;
            objectiveCount = -989;
            k = -834;
            iteration = 900;
            sum = -287.0;
            norm = 364.0;
            bestNorm = 214.0;
        }

        if (step == 0 || step == 2)
        {
            // 1 つ目の関数の値を入力にして 2 つ目の関数の評価を求める。
            for (i = 0; i <= objectiveCount - 1; i++)
            {
                // valueA from the first evaluation becomes the point for the second evaluation,
                // whose result arrives in valueB.
                state.point[i] = state.valueA[i];
            }
            state.useFirstObjective = false;
            state.useSecondObjective = true;
            state.checkpoint.currentIndex = step + 1;
        }
        else
        {
            bool innerPhase = step == 3;
            if (step == 1)
            {
                for (i = 0; i <= variableCount - 1; i++)
                {
                    state.gradient[i] = state.valueB[i];
                }
                sum = 0.0;
                for (k = 0; k <= variableCount - 1; k++)
                {
                    sum += RandomSource.Square(state.gradient[k]);
                }
                // norm is the fourth root of the sum of squares, that is, the square root of the
                // Euclidean length. Example: valueB = (3, 4) gives sum 25, norm about 2.236, and
                // stepDirection (0.6, 0.8) if 2.236 beats bestNorm.
                norm = Math.Sqrt(Math.Sqrt(sum));
                // bestNorm starts at 0, so an all-zero valueB never passes this test and the
                // division below never sees a zero sum.
                if (norm > bestNorm)
                {
                    sum = 1.0 / Math.Sqrt(sum);
                    for (i = 0; i <= variableCount - 1; i++)
                    {
                        state.stepDirection[i] = sum * state.gradient[i];
                    }
                    bestNorm = norm;
                }
                iteration++;
            }
            else if (step == 3)
            {
                for (i = 0; i <= variableCount - 1; i++)
                {
                    state.gradient[i] = state.valueB[i];
                }
                sum = 0.0;
                for (k = 0; k <= variableCount - 1; k++)
                {
                    sum += RandomSource.Square(state.gradient[k]);
                }
                // residual uses the same fourth-root measure. An all-zero valueB leaves
                // directionVector unchanged, so the next round evaluates the same direction again.
                state.residual = Math.Sqrt(Math.Sqrt(sum));
                if (sum != 0.0)
                {
                    sum = 1.0 / Math.Sqrt(sum);
                    for (i = 0; i <= variableCount - 1; i++)
                    {
                        state.directionVector[i] = sum * state.gradient[i];
                    }
                }
                iteration++;
            }
            else
            {
                variableCount = state.VariableCount;
                objectiveCount = state.ObjectiveCount;
                if (state.Order > 0)
                {
                    // Reseeding with Order and Order + 2 makes repeated runs with the same Order
                    // draw the same directions.
                    RandomSource3.SetSeeds(state.Order, state.Order + 2, state.randomState);
                }
                bestNorm = 0.0;
                // stepDirection starts as the first unit axis, which is what the inner phase uses
                // when MaxOuterIterations is 0 or less; this needs VariableCount of at least 1.
                state.stepDirection[0] = 1.0;
                for (k = 1; k <= variableCount - 1; k++)
                {
                    state.stepDirection[k] = 0.0;
                }
                iteration = 0;
            }

            if (!innerPhase)
            {
                if (iteration <= state.MaxOuterIterations - 1)
                {
                    // ランダムな方向ベクトルを作成して評価を求める。
                    do
                    {
                        // Components from NextNormal are scaled to unit length; the loop redraws
                        // when all of them are zero, since that vector cannot be normalized.
                        sum = 0.0;
                        for (k = 0; k <= variableCount - 1; k++)
                        {
                            state.directionVector[k] = RandomSource3.NextNormal(state.randomState);
                            sum += RandomSource.Square(state.directionVector[k]);
                        }
                    }
                    while (sum == 0.0);
                    sum = 1.0 / Math.Sqrt(sum);
                    for (i = 0; i <= variableCount - 1; i++)
                    {
                        state.directionVector[i] = sum * state.directionVector[i];
                    }
                    for (i = 0; i <= variableCount - 1; i++)
                    {
                        state.point[i] = state.directionVector[i];
                    }
                    state.useFirstObjective = true;
                    state.useSecondObjective = false;
                    state.checkpoint.currentIndex = 0;
                }
                else
                {
                    for (i = 0; i <= variableCount - 1; i++)
                    {
                        // After the last outer round, the best direction found becomes the start
                        // of the inner phase, and iteration restarts at 0.
                        state.directionVector[i] = state.stepDirection[i];
                    }
                    iteration = 0;
                    innerPhase = true;
                }
            }

            if (innerPhase)
            {
                // With MaxInnerIterations of 0 or less, this returns false before any inner
                // evaluation, and residual keeps its earlier value. Returning false also skips the
                // checkpoint save below.
                if (iteration > state.MaxInnerIterations - 1)
                {
                    return false;
                }
                for (i = 0; i <= variableCount - 1; i++)
                {
                    state.point[i] = state.directionVector[i];
                }
                state.useFirstObjective = true;
                state.useSecondObjective = false;
                state.checkpoint.currentIndex = 2;
            }
        }

        state.checkpoint.indices[0] = variableCount;
        state.checkpoint.indices[1] = objectiveCount;
        state.checkpoint.indices[2] = k;
        state.checkpoint.indices[3] = iteration;
        state.checkpoint.weights[0] = sum;
        state.checkpoint.weights[1] = norm;
        state.checkpoint.weights[2] = bestNorm;
        return true;
    }

    /// <summary>
    /// 関数を評価しながら計算を最後まで実行する。
    /// </summary>
    public static void Solve(SolverState state, Gradients.ObjectiveFunction function)
    {
        // Resetting first makes each call a fresh run, even if an earlier run stopped part way.
        ResetCheckpoint(state);
        while (TryAdvance(state))
        {
            // Each true return leaves exactly one flag set, so one evaluation happens per step.
            if (state.useFirstObjective)
            {
                Gradients.Evaluate(function, state.point, ref state.valueA);
                continue;
            }
            if (state.useSecondObjective)
            {
                Gradients.EvaluateTransposed(function, state.point, ref state.valueB);
                continue;
            }
        }
    }

    /// <summary>
    /// 推定した残差を取得する。
    /// </summary>
    public static void GetResidual(SolverState state, ref double residual)
    {
        residual = 0.0;
        residual = state.residual;
    }

    /// <summary>
    /// 計算の途中状態を初期化する。
    /// </summary>
    public static void ResetCheckpoint(SolverState state)
    {
        state.checkpoint.indices = new int[4];
        state.checkpoint.weights = new double[3];
        state.checkpoint.currentIndex = -1;
    }

    /// <summary>
    /// ソルバーの状態。
    /// </summary>
    public sealed class SolverState
    {
        /// <summary>
        /// 変数の数。
        /// </summary>
        public int VariableCount;

        /// <summary>
        /// 1 つ目の関数の出力数。
        /// </summary>
        public int ObjectiveCount;

        /// <summary>
        /// 外側の反復の回数。
        /// </summary>
        public int MaxOuterIterations;

        /// <summary>
        /// 内側の反復の回数。
        /// </summary>
        public int MaxInnerIterations;

        /// <summary>
        /// 乱数のシードに使う値。
        /// </summary>
        public int Order;

        /// <summary>
        /// 方向ベクトル。
        /// </summary>
        public double[] directionVector;

        /// <summary>
        /// 2 つ目の関数の値の写し。
        /// </summary>
        public double[] gradient;

        /// <summary>
        /// 作業領域。
        /// </summary>
        public double[] workspace;

        /// <summary>
        /// 最良の方向ベクトル。
        /// </summary>
        public double[] stepDirection;

        /// <summary>
        /// 乱数の状態。
        /// </summary>
        public RandomSource3.RandomState randomState;

        /// <summary>
        /// 評価する点。
        /// </summary>
        public double[] point;

        /// <summary>
        /// 1 つ目の関数の値。
        /// </summary>
        public double[] valueA;

        /// <summary>
        /// 2 つ目の関数の値。
        /// </summary>
        public double[] valueB;

        /// <summary>
        /// 1 つ目の関数の評価が必要か。
        /// </summary>
        public bool useFirstObjective;

        /// <summary>
        /// 2 つ目の関数の評価が必要か。
        /// </summary>
        public bool useSecondObjective;

        /// <summary>
        /// 残差。
        /// </summary>
        public double residual;

        /// <summary>
        /// 計算の途中状態。
        /// </summary>
        public TrackState checkpoint;

        /// <summary>
        /// コンストラクター。
        /// </summary>
        public SolverState()
        {
            this.ResetBuffers();
        }

        /// <summary>
        /// バッファーを初期化する。
        /// </summary>
        public void ResetBuffers()
        {
            // Zero-length buffers keep the fields non-null until InitializeState replaces them
            // with sized arrays.
            this.directionVector = new double[0];
            this.gradient = new double[0];
            this.workspace = new double[0];
            this.stepDirection = new double[0];
            this.randomState = new RandomSource3.RandomState();
            this.point = new double[0];
            this.valueA = new double[0];
            this.valueB = new double[0];
            this.checkpoint = new TrackState();
        }
    }
}
