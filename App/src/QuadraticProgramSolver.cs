/// <summary>
/// Solves a least-squares problem with sign bounds: it minimizes half the squared norm of M·z − b.
/// The first VariableCount entries of z have identity columns, the last ConstraintCount entries
/// have columns from ConstraintMatrix, and each flagged entry must stay non-negative.
/// InitializeSolver sizes a SolverState, LoadProblem copies the data and flags every entry,
/// ClearNonNegativeFlag frees single entries, and Solve writes z into x. Solve alternates
/// projected-gradient steps that let entries reach zero with exact least-squares solves over the
/// free entries.
/// </summary>
public sealed class QuadraticProgramSolver {
    /// <summary>
    /// Leaves the counts at zero, so a Solve before LoadProblem returns at once. MaxIterations 0
    /// means no cap on the exact solves, and MaxRefinements 3 sets the refinement passes per exact
    /// solve.
    /// </summary>
    public static void InitializeSolver(int variableCount, int constraintCount, int rowCount, QuadraticProgramSolver.SolverState state) {
        state.VariableCount = 0;
        state.ConstraintCount = 0;
        state.RowCount = 0;
        CounterUtil.EnsureMatrixLength(ref state.ConstraintMatrix, rowCount, constraintCount);
        CounterUtil.EnsureMatrixLength(ref state.ActiveMatrix, rowCount, constraintCount);
        CounterUtil.EnsureMatrixLength(ref state.NormalMatrix, constraintCount, constraintCount);
        CounterUtil.EnsureVectorLength(ref state.RightHandSide, rowCount);
        CounterUtil.EnsureFlagLength(ref state.NonNegativeFlags, variableCount + constraintCount);
        state.OperationCount = 0d;
        state.MaxIterations = 0;
        state.MaxRefinements = 3;
    }
    /// <summary>
    /// matrix must be at least rowCount by constraintCount and rhs at least rowCount long. Every
    /// entry is flagged non-negative here, so ClearNonNegativeFlag calls must come afterwards.
    /// Solve reads rows below variableCount for the identity part, so rowCount must be at least
    /// variableCount.
    /// </summary>
    public static void LoadProblem(QuadraticProgramSolver.SolverState state, double[,] matrix, double[] rhs, int variableCount, int constraintCount, int rowCount) {
        state.VariableCount = variableCount;
        state.ConstraintCount = constraintCount;
        state.RowCount = rowCount;
        if (constraintCount > 0) {
            CounterUtil.EnsureMatrixLength(ref state.ConstraintMatrix, rowCount, constraintCount);
            for (int row = 0; row < rowCount; row++) {
                for (int column = 0; column < constraintCount; column++) {
                    state.ConstraintMatrix[row, column] = matrix[row, column];
                }
            }
        }
        CounterUtil.EnsureVectorLength(ref state.RightHandSide, rowCount);
        for (int i = 0; i < rowCount; i++) {
            state.RightHandSide[i] = rhs[i];
        }
        CounterUtil.EnsureFlagLength(ref state.NonNegativeFlags, variableCount + constraintCount);
        for (int i = 0; i < variableCount + constraintCount; i++) {
            state.NonNegativeFlags[i] = true;
        }
    }
    /// <summary>
    /// index counts over all VariableCount + ConstraintCount entries, identity entries first.
    /// </summary>
    public static void ClearNonNegativeFlag(QuadraticProgramSolver.SolverState state, int index) {
        state.NonNegativeFlags[index] = false;
    }
    public static void Solve(QuadraticProgramSolver.SolverState state, ref double[] x) {
        int variableCount = state.VariableCount;
        int constraintCount = state.ConstraintCount;
        int rowCount = state.RowCount;
        int total = variableCount + constraintCount;
        state.OperationCount = 0d;
        // With no unknowns, x is left as passed.
        if (total == 0) {
            return;
        }
        // With no matrix columns M is the identity, so the bounded minimum is b clamped at zero
        // for each flagged entry; e.g. b = (3, −2) with both flagged gives x = (3, 0).
        if (constraintCount == 0) {
            CounterUtil.EnsureVectorLength(ref x, variableCount);
            for (int i = 0; i < variableCount; i++) {
                x[i] = state.RightHandSide[i];
                if (state.NonNegativeFlags[i]) {
                    x[i] = System.Math.Max(x[i], 0d);
                }
            }
            return;
        }
        CounterUtil.EnsureVectorLength(ref x, total);
        CounterUtil.EnsureVectorLength(ref state.TrialPoint, total);
        CounterUtil.EnsureVectorLength(ref state.Residual, total);
        CounterUtil.EnsureVectorLength(ref state.SearchDirection, total);
        CounterUtil.EnsureVectorLength(ref state.Violation, rowCount);
        CounterUtil.EnsureVectorLength(ref state.Scaling, constraintCount);
        CounterUtil.EnsureVectorLength(ref state.Correction, total);
        // Starts from z = 0, which meets every bound.
        for (int i = 0; i < total; i++) {
            x[i] = 0d;
        }
        // epsilon is near double rounding, safetyFactor widens the stopping tests, and
        // regularization is the starting diagonal shift, which only grows in tenfold steps within
        // one Solve call.
        double epsilon = 1e-15;
        double safetyFactor = 10d;
        double regularization = 5e-10;
        int iterations = 0;
        bool done;
        do {
            done = false;
            bool activeSetChanged;
            do {
                // Violation is M·z − b; rows below VariableCount also add their identity entry.
                for (int i = 0; i < rowCount; i++) {
                    double sum = 0d;
                    for (int j = 0; j < constraintCount; j++) {
                        sum += state.ConstraintMatrix[i, j] * x[j + variableCount];
                    }
                    if (i < variableCount) {
                        sum += x[i];
                    }
                    state.Violation[i] = sum - state.RightHandSide[i];
                }
                // Residual is the gradient Mᵀ·Violation: its identity part equals the leading
                // Violation entries, and its matrix part is summed row by row.
                for (int i = 0; i < variableCount; i++) {
                    state.Residual[i] = state.Violation[i];
                }
                for (int i = variableCount; i < total; i++) {
                    state.Residual[i] = 0d;
                }
                for (int i = 0; i < rowCount; i++) {
                    double value = state.Violation[i];
                    for (int j = variableCount; j < total; j++) {
                        state.Residual[j] = state.Residual[j] + value * state.ConstraintMatrix[i, j - variableCount];
                    }
                }
                for (int i = 0; i < total; i++) {
                    // Projects the gradient: an entry held at zero with a positive gradient would
                    // go negative along −gradient, so its direction is set to zero.
                    if (state.NonNegativeFlags[i] && x[i] <= 0d && state.Residual[i] > 0d) {
                        state.SearchDirection[i] = 0d;
                    } else {
                        state.SearchDirection[i] = -state.Residual[i];
                    }
                }
                // OperationCount only tallies an estimate of work and does not affect the result.
                state.OperationCount = state.OperationCount + 4 * rowCount * constraintCount;
                double objective = 0d;
                for (int j = 0; j < rowCount; j++) {
                    objective += state.Violation[j] * state.Violation[j];
                }
                objective /= 2d;
                // tolerance estimates how far rounding alone could move the objective, from
                // epsilon-sized perturbations of each row's terms, and is at least epsilon times
                // the objective.
                double tolerance = 0d;
                for (int i = 0; i < rowCount; i++) {
                    double error = 0d;
                    if (i < variableCount) {
                        error = epsilon * x[i];
                    }
                    for (int j = 0; j < constraintCount; j++) {
                        error = System.Math.Max(error, epsilon * System.Math.Abs(state.ConstraintMatrix[i, j] * x[variableCount + j]));
                    }
                    error = 2d * System.Math.Abs(state.Violation[i] * error) + error * error;
                    tolerance += error;
                }
                tolerance = System.Math.Max(tolerance, epsilon * objective);
                // Along z + t·d the objective is objective + t·slope + t²·curvature, where
                // curvature is half the squared norm of M·d.
                double curvature = 0d;
                for (int i = 0; i < rowCount; i++) {
                    double sum = 0d;
                    for (int j = 0; j < constraintCount; j++) {
                        sum += state.ConstraintMatrix[i, j] * state.SearchDirection[j + variableCount];
                    }
                    if (i < variableCount) {
                        sum += state.SearchDirection[i];
                    }
                    curvature += 0.5 * RandomSource.Square(sum);
                }
                double slope = 0d;
                for (int j = 0; j < total; j++) {
                    slope += state.SearchDirection[j] * state.Residual[j];
                }
                double touched = objective;
                // No descent remains when the direction is flat under M or not downhill; Solve
                // then ends.
                if (curvature <= 0d || slope >= 0d) {
                    done = true;
                    break;
                }
                state.OperationCount = state.OperationCount + 2 * rowCount * constraintCount;
                CounterUtil.TouchValue(ref touched);
                // Exact minimizer of that quadratic in t; e.g. slope −4 and curvature 1 give a
                // step of 2.
                double step = -(slope / (2d * curvature));
                for (int j = 0; j < total; j++) {
                    state.TrialPoint[j] = x[j];
                }
                for (int j = 0; j < total; j++) {
                    state.TrialPoint[j] = state.TrialPoint[j] + step * state.SearchDirection[j];
                }
                double trialObjective = 0d;
                for (int i = 0; i < rowCount; i++) {
                    double sum = 0d;
                    for (int j = 0; j < constraintCount; j++) {
                        sum += state.ConstraintMatrix[i, j] * state.TrialPoint[j + variableCount];
                    }
                    if (i < variableCount) {
                        sum += state.TrialPoint[i];
                    }
                    trialObjective += 0.5 * RandomSource.Square(sum - state.RightHandSide[i]);
                }
                state.OperationCount = state.OperationCount + 2 * rowCount * constraintCount;
                // Ends Solve when the step gains less than ten times the rounding estimate.
                if (trialObjective >= objective - tolerance * safetyFactor) {
                    done = true;
                    break;
                }
                // Largest relative change over all entries; entries that are zero in both points
                // are skipped so no division by zero occurs.
                double change = 0d;
                for (int i = 0; i < total; i++) {
                    double current = System.Math.Abs(x[i]);
                    double trial = System.Math.Abs(state.TrialPoint[i]);
                    if (current != 0d || trial != 0d) {
                        change = System.Math.Max(change, System.Math.Abs(x[i] - state.TrialPoint[i]) / System.Math.Max(current, trial));
                    }
                }
                if (change <= epsilon * safetyFactor) {
                    done = true;
                    break;
                }
                // A true result means some entry reached zero, so the free set changed and another
                // gradient step follows; false moves on to the exact solve.
                activeSetChanged = TakeBoundedStep(x, state.TrialPoint, state.NonNegativeFlags, total);
                state.OperationCount = state.OperationCount + 2 * rowCount * constraintCount;
            } while (activeSetChanged);
            if (done) {
                break;
            }
            CounterUtil.EnsureVectorLength(ref state.ActiveSolution, total);
            CounterUtil.EnsureIndexLength(ref state.ActiveIndices, total);
            CounterUtil.EnsureIndexLength(ref state.PermutedIndices, rowCount);
            CounterUtil.EnsureMatrixLength(ref state.ActiveMatrix, rowCount, constraintCount);
            CounterUtil.EnsureMatrixLength(ref state.NormalMatrix, constraintCount, constraintCount);
            CounterUtil.EnsureVectorLength(ref state.ActiveRhs, rowCount);
            CounterUtil.EnsureVectorLength(ref state.ActiveResidual, rowCount);
            done = false;
            do {
                // Free entries are those that are unflagged or nonzero; ActiveIndices lists the
                // free identity entries first, then the free matrix entries.
                int freeSparse = 0;
                int freeDense = 0;
                for (int i = 0; i < variableCount; i++) {
                    if (!state.NonNegativeFlags[i] || x[i] != 0d) {
                        state.ActiveIndices[freeSparse] = i;
                        freeSparse++;
                    }
                }
                for (int i = variableCount; i < total; i++) {
                    if (!state.NonNegativeFlags[i] || x[i] != 0d) {
                        state.ActiveIndices[freeSparse + freeDense] = i;
                        freeDense++;
                    }
                }
                // PermutedIndices orders the rows: first the rows of free identity entries, then
                // the rows of identity entries held at zero, then the rows from VariableCount up
                // in order, covering all rowCount rows.
                for (int i = 0; i < freeSparse; i++) {
                    state.PermutedIndices[i] = state.ActiveIndices[i];
                }
                int next = freeSparse;
                for (int i = 0; i < variableCount; i++) {
                    if (state.NonNegativeFlags[i] && x[i] == 0d) {
                        state.PermutedIndices[next] = i;
                        next++;
                    }
                }
                for (int i = variableCount; i < rowCount; i++) {
                    state.PermutedIndices[i] = i;
                }
                for (int i = 0; i < freeSparse + freeDense; i++) {
                    state.ActiveSolution[i] = x[state.ActiveIndices[i]];
                }
                // ActiveMatrix keeps the free matrix columns with the rows permuted, and
                // ActiveResidual starts as the permuted b.
                for (int i = 0; i < rowCount; i++) {
                    for (int j = 0; j < freeDense; j++) {
                        state.ActiveMatrix[i, j] = state.ConstraintMatrix[state.PermutedIndices[i], state.ActiveIndices[freeSparse + j] - variableCount];
                    }
                    state.ActiveResidual[i] = state.RightHandSide[state.PermutedIndices[i]];
                }
                // With free matrix entries d, the free identity entries can be eliminated, since
                // on their own rows they equal b minus A·d. d then solves the normal equations
                // built from the rows from freeSparse on.
                if (freeDense > 0) {
                    for (int i = 0; i < rowCount; i++) {
                        state.ActiveRhs[i] = state.ActiveResidual[i];
                    }
                    for (int i = 0; i < freeDense; i++) {
                        state.Scaling[i] = 0d;
                    }
                    // Scaling holds each free column's squared norm, and an all-zero column gets 1
                    // so its diagonal still receives a positive shift.
                    for (int i = 0; i < rowCount; i++) {
                        for (int j = 0; j < freeDense; j++) {
                            state.Scaling[j] = state.Scaling[j] + RandomSource.Square(state.ActiveMatrix[i, j]);
                        }
                    }
                    for (int j = 0; j < freeDense; j++) {
                        if (state.Scaling[j] == 0d) {
                            state.Scaling[j] = 1d;
                        }
                    }
                    // Forms the normal matrix from rows freeSparse onward and adds the
                    // column-scaled shift, retrying with a tenfold larger shift until the Cholesky
                    // factorization succeeds.
                    while (true) {
                        state.OperationCount = state.OperationCount + 2 * (rowCount - freeSparse) * RandomSource.Square(freeDense) + System.Math.Pow(freeDense, 3d) / 3d;
                        for (int i = 0; i < freeDense; i++) {
                            for (int j = 0; j < freeDense; j++) {
                                state.NormalMatrix[i, j] = 0d;
                            }
                        }
                        MatrixHelper.SymmetricRankK(freeDense, rowCount - freeSparse, 1d, state.ActiveMatrix, freeSparse, 0, 2, 0d, state.NormalMatrix, 0, 0, true);
                        for (int i = 0; i < freeDense; i++) {
                            state.NormalMatrix[i, i] = state.NormalMatrix[i, i] + regularization * state.Scaling[i];
                        }
                        if (CholeskyFactorizer.FactorizeRecursive(ref state.NormalMatrix, 0, freeDense, true, ref state.CholeskyFactor)) {
                            break;
                        }
                        regularization *= 10d;
                    }
                    // Iterative refinement: each pass recomputes the subproblem residual, solves
                    // the normal equations for a correction to d, then resets the free identity
                    // entries to b minus A·d on their rows.
                    for (int refinement = 1; refinement <= state.MaxRefinements; refinement++) {
                        for (int i = 0; i < rowCount; i++) {
                            double sum = 0d;
                            for (int j = 0; j < freeDense; j++) {
                                sum += state.ActiveMatrix[i, j] * state.ActiveSolution[j + freeSparse];
                            }
                            state.ActiveResidual[i] = state.ActiveRhs[i] - sum;
                            // Rows of free identity entries also subtract that entry's current
                            // value.
                            if (i < freeSparse) {
                                state.ActiveResidual[i] = state.ActiveResidual[i] - state.ActiveSolution[i];
                            }
                        }
                        state.OperationCount = state.OperationCount + 2 * rowCount * freeDense;
                        for (int i = 0; i < freeDense; i++) {
                            state.Correction[i] = 0d;
                        }
                        for (int i = freeSparse; i < rowCount; i++) {
                            double value = state.ActiveResidual[i];
                            for (int j = 0; j < freeDense; j++) {
                                state.Correction[j] = state.Correction[j] + value * state.ActiveMatrix[i, j];
                            }
                        }
                        CholeskySolver.Solve(state.NormalMatrix, 1d, freeDense, true, ref state.Correction, ref state.CholeskyFactor);
                        state.OperationCount = state.OperationCount + 2 * freeDense * freeDense;
                        for (int j = freeSparse; j < freeSparse + freeDense; j++) {
                            state.ActiveSolution[j] = state.ActiveSolution[j] + state.Correction[j - freeSparse];
                        }
                        for (int i = 0; i < freeSparse; i++) {
                            double sum = 0d;
                            for (int j = 0; j < freeDense; j++) {
                                sum += state.ActiveMatrix[i, j] * state.Correction[j];
                            }
                            state.ActiveSolution[i] = state.ActiveSolution[i] + state.ActiveResidual[i] - sum;
                        }
                        state.OperationCount = state.OperationCount + 2 * freeSparse * freeDense;
                    }
                } else {
                    // With only free identity entries, each one equals b on its own row.
                    for (int i = 0; i < freeSparse; i++) {
                        state.ActiveSolution[i] = state.ActiveResidual[i];
                    }
                }
                // TrialPoint is z with the free entries replaced by the subproblem solution.
                for (int i = 0; i < total; i++) {
                    state.TrialPoint[i] = x[i];
                }
                for (int i = 0; i < freeSparse + freeDense; i++) {
                    state.TrialPoint[state.ActiveIndices[i]] = state.ActiveSolution[i];
                }
                iterations++;
                // Once MaxIterations is above zero and is reached, Solve ends. The exact solve
                // repeats while the bounded step keeps fixing entries at zero; otherwise control
                // returns to the gradient phase.
                done = state.MaxIterations > 0 && !(iterations < state.MaxIterations);
            } while (TakeBoundedStep(x, state.TrialPoint, state.NonNegativeFlags, total) && !done);
        } while (!done);
    }
    /// <summary>
    /// Moves x toward target by the largest fraction up to 1 that keeps flagged entries from
    /// crossing zero, using CounterUtil.SafeMinPositiveRatio of x to x minus target, and returns
    /// whether any entry was set to zero; e.g. x = 2, target = −2 gives fraction 0.5.
    /// </summary>
    private static bool TakeBoundedStep(double[] x, double[] target, bool[] nonNegative, int count) {
        bool activated = false;
        int limitingIndex = -1;
        double maxStep = 1e+300;
        for (int i = 0; i < count; i++) {
            if (nonNegative[i] && target[i] < x[i] && target[i] <= 0d) {
                double previous = maxStep;
                maxStep = CounterUtil.SafeMinPositiveRatio(x[i], x[i] - target[i], maxStep);
                if (maxStep < previous) {
                    limitingIndex = i;
                }
            }
        }
        double step = System.Math.Min(maxStep, 1d);
        for (int i = 0; i < count; i++) {
            x[i] = (1d - step) * x[i] + step * target[i];
        }
        // The entry that limited the step is set to exactly zero, so rounding cannot leave it
        // slightly off zero.
        if (limitingIndex >= 0) {
            x[limitingIndex] = 0d;
            activated = true;
        }
        // Any other flagged entry that rounding pushed below zero is clamped as well.
        for (int i = 0; i < count; i++) {
            if (nonNegative[i] && x[i] < 0d) {
                x[i] = 0d;
                activated = true;
            }
        }
        return activated;
    }
    /// <summary>
    /// Holds the problem data, limits and scratch buffers; Solve sizes its scratch buffers itself,
    /// so one state can be reused across problems.
    /// </summary>
    public sealed class SolverState {
        public int VariableCount;
        public int ConstraintCount;
        public int RowCount;
        public double[,] ConstraintMatrix;
        public double[] RightHandSide;
        public bool[] NonNegativeFlags;
        public int MaxRefinements;
        /// <summary>
        /// Estimated work for the last Solve, reset at its start.
        /// </summary>
        public double OperationCount;
        public int MaxIterations;
        public double[] TrialPoint;
        public double[,] NormalMatrix;
        public double[,] ActiveMatrix;
        public double[] Residual;
        public double[] SearchDirection;
        public double[] Correction;
        public double[] Scaling;
        public double[] ActiveResidual;
        public double[] ActiveSolution;
        public double[] ActiveRhs;
        public int[] ActiveIndices;
        public int[] PermutedIndices;
        public double[] CholeskyFactor;
        public double[] Violation;
        public SolverState() {
            ResetArrays();
        }
        /// <summary>
        /// Replaces every buffer with an empty array; counts and limits are untouched.
        /// </summary>
        public void ResetArrays() {
            ConstraintMatrix = new double[0, 0];
            RightHandSide = new double[0];
            NonNegativeFlags = new bool[0];
            TrialPoint = new double[0];
            NormalMatrix = new double[0, 0];
            ActiveMatrix = new double[0, 0];
            Residual = new double[0];
            SearchDirection = new double[0];
            Correction = new double[0];
            Scaling = new double[0];
            ActiveResidual = new double[0];
            ActiveSolution = new double[0];
            ActiveRhs = new double[0];
            ActiveIndices = new int[0];
            PermutedIndices = new int[0];
            CholeskyFactor = new double[0];
            Violation = new double[0];
        }
    }
}
