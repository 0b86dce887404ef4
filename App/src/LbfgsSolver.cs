/*
 * Minimizes a function of n variables with limited-memory BFGS through reverse communication: the
 * caller calls Step in a loop and, whenever it returns true, evaluates at Position and writes
 * CurrentValue (and Gradient when NeedsEvaluation is set) back into the LbfgsState. Setup or
 * Initialize sizes the arrays and resets the run, and the Set* methods then adjust tolerances,
 * scales and preconditioning before the first Step. Step keeps its progress in ResumeState between
 * calls, builds gradients by finite differences when LineStep is nonzero, and drives
 * LineSearch.Search for each step. CopyResult or GetPosition read out the point, counters and
 * StatusCode once Step returns false.
 */
using System;

public sealed class LbfgsSolver
{
	/// <summary>
	/// Holds the settings, the circular history of correction pairs and the resume point of Step;
	/// one instance serves one run and is read and written by the static methods of LbfgsSolver.
	/// </summary>
	public sealed class LbfgsState
	{
		public int VariableCount = 0;
		public int HistoryLength = 0;
		public double GradientTolerance = 0f;
		public double RelativeTolerance = 0f;
		public double StepTolerance = 0f;
		public int MaxIterations = 0;
		public bool ReportProgress = false;
		public double InitialStepLimit = 0f;
		public double[] Scale = null;
		public double LineStep = 0f;
		public int StepCount = 0;
		public int LineSearchPending = 0;
		public int Iteration = 0;
		public int HistoryDepth = 0;
		public int HistoryIndex = 0;
		public double[] RhoHistory = null;
		/// <summary>
		/// Row HistoryIndex ends up holding the gradient change over the last accepted step (new
		/// minus old): -Gradient is stored before the line search and the new Gradient is added
		/// after it. YHistory holds the matching change in Position the same way.
		/// </summary>
		public double[,] SHistory = null;
		public double[,] YHistory = null;
		public double[] AlphaHistory = null;
		public double[] Direction = null;
		public double StepLength = 0f;
		public double[] TempVector = null;
		public double PreviousValue = 0f;
		public double FunctionValue = 0f;
		public int PreconditionerKind = 0;
		public double ScaleFactor = 0f;
		public double[,] Preconditioner = null;
		public double[] DiagonalScaling = null;
		/// <summary>
		/// Function value at the unperturbed point, kept while the finite-difference probes
		/// overwrite CurrentValue and restored once every coordinate is done.
		/// </summary>
		public double SavedPoint = 0f;
		/// <summary>
		/// The four Bracket fields are scratch slots: during finite differences BracketLowSlope,
		/// BracketLowPoint, BracketHighPoint and BracketHighSlope hold f at -h, -h/2, +h/2 and +h;
		/// during the coordinate probe they hold value and gradient at the two probe points.
		/// </summary>
		public double BracketLowSlope = 0f;
		public double BracketLowPoint = 0f;
		public double BracketHighPoint = 0f;
		public double BracketHighSlope = 0f;
		public double[] WorkVector = null;
		public double[] Position = null;
		public double CurrentValue = 0f;
		public double[] Gradient = null;
		/// <summary>
		/// IsEvaluating asks the caller for the function value only (Step then differentiates
		/// numerically), NeedsEvaluation asks for value and Gradient, and IsAccepted reports an
		/// accepted point; Step sets exactly one of them before each true return.
		/// </summary>
		public bool IsEvaluating = false;
		public bool NeedsEvaluation = false;
		public bool IsAccepted = false;
		public double TrustRadius = 0f;
		/// <summary>
		/// currentIndex is the stage 0..16 at which the next Step call resumes, or -1 for a fresh
		/// run; indices and weights carry Step's local variables across calls.
		/// </summary>
		public TrackState ResumeState = null;
		public int IterationCount = 0;
		public int TotalCost = 0;
		public int FailedIndex = 0;
		/// <summary>
		/// Set by Step when it returns false: 4 small scaled gradient, 5 iteration limit, 1 small
		/// relative decrease, 2 small scaled step, -2 zero curvature product, -7 a probed
		/// coordinate failed IsInterpolationAccurate; Start resets it to 0.
		/// </summary>
		public int StatusCode = 0;
		public LineSearch.LineSearchConfig LineSearchConfig = null;

		public LbfgsState()
		{
			InitializeArrays();
		}

		/// <summary>
		/// Gives each array a zero length instead of null, so length checks such as those in
		/// SetPreconditioner and EnsureLength can read them before Initialize allocates.
		/// </summary>
		public void InitializeArrays()
		{
			Scale = new double[0];
			RhoHistory = new double[0];
			SHistory = new double[0, 0];
			YHistory = new double[0, 0];
			AlphaHistory = new double[0];
			Direction = new double[0];
			TempVector = new double[0];
			Preconditioner = new double[0, 0];
			DiagonalScaling = new double[0];
			WorkVector = new double[0];
			Position = new double[0];
			Gradient = new double[0];
			ResumeState = new TrackState();
			LineSearchConfig = new LineSearch.LineSearchConfig();
		}
	}

	public sealed class LbfgsResult
	{
		public int Iterations = 0;
		public int Evaluations = 0;
		public int FailedIndex = 0;
		public int Status = 0;

		public LbfgsResult()
		{
			Reset();
		}

		public void Reset()
		{
		}
	}

	/// <summary>
	/// Passes diagco 0, so Initialize allocates fresh arrays, and LineStep 0, so the caller must
	/// supply the gradient at each evaluation.
	/// </summary>
	public static void Setup(int val0, int field, double[] slope, LbfgsState state)
	{
		Initialize(val0, field, slope, 0, 0.0f, state);
	}

	/// <summary>
	/// A nonzero result becomes LineStep, which switches Step to value-only requests and numerical
	/// gradients with step result*Scale[i].
	/// </summary>
	public static void SetupWithStep(int val, int field, double[] slope, double result, LbfgsState state)
	{
		Initialize(val, field, slope, 0, result, state);
	}

	public static void SetTolerances(LbfgsState state, double gradientTolerance, double relativeTolerance, double stepTolerance, int maxIterations)
	{
		// All four zero means no stopping test was chosen, so a step tolerance of 1e-6 is
		// substituted; MaxIterations 0 otherwise means no iteration limit, because Step tests it
		// only when positive.
		if (0.0f == gradientTolerance && 0.0f == relativeTolerance && 0.0f == stepTolerance && 0 == maxIterations)
		{
			stepTolerance = 1e-6;
		}
		state.GradientTolerance = gradientTolerance;
		state.RelativeTolerance = relativeTolerance;
		state.StepTolerance = stepTolerance;
		state.MaxIterations = maxIterations;
	}

	public static void SetVerbose(LbfgsState state, bool lype)
	{
		state.ReportProgress = lype;
	}

	/// <summary>
	/// Stores InitialStepLimit, the cap on the first step length when no preconditioner is set (0
	/// means a cap of 1); LineSearch.Search also receives it.
	/// </summary>
	public static void SetTrustRadius(LbfgsState state, double z)
	{
		state.InitialStepLimit = z;
	}

	/// <summary>
	/// Call after Initialize, which resets every scale to 1. Scales multiply gradient components in
	/// the gradient-norm tests and divide position changes in the step-size test.
	/// </summary>
	public static void SetAbsoluteScale(LbfgsState state, double[] slope)
	{
		int i = 0;
		for (i = 0; i <= state.VariableCount - 1; i++)
		{
			state.Scale[i] = Math.Abs(slope[i]);
		}
	}

	/// <summary>
	/// When bit 0 of diagco is set the arrays are not reallocated, so they must already hold n and
	/// m entries. Defaults follow: tolerances via SetTolerances, no progress reports, no step cap,
	/// unit scales and no preconditioner; TrustRadius is cleared and SetInitialPoint resets the
	/// resume point, so the next Step starts a new run from x.
	/// </summary>
	public static void Initialize(int n, int m, double[] x, int diagco, double tol0, LbfgsState state)
	{
		int i = 0;

		state.TrustRadius = 0.0f;
		// Initialize control variables.
		state.LineStep = tol0;
		state.VariableCount = n;
		state.HistoryLength = m;
		bool vt0 = (diagco & 1) == 0;
		if (vt0)
		{
			// Allocate the work arrays
			state.RhoHistory = new double[m];
			state.AlphaHistory = new double[m];
			state.SHistory = new double[m, n];
			state.YHistory = new double[m, n];
			state.Direction = new double[n];
			state.Position = new double[n];
			state.Scale = new double[n];
			state.Gradient = new double[n];
			state.TempVector = new double[n];
		}

		SetTolerances(state, 0.0f, 0.0f, 0.0f, 0);
		SetVerbose(state, false);
		SetTrustRadius(state, 0.0f);
		SetInitialPoint(state, x);
		for (i = 0; i <= n - 1; i++)
		{
			state.Scale[i] = 1.0f;
		}
		state.PreconditionerKind = 0;
	}

	/// <summary>
	/// Only drops preconditioning back to kind 0; the run and its history are left as they are.
	/// </summary>
	public static void Restart(LbfgsState state)
	{
		state.PreconditionerKind = 0;
	}

	/// <summary>
	/// Selects kind 1: the first direction and each two-loop result go through CholeskySolver.Solve
	/// with this n-by-n matrix. The buffer is reallocated only when smaller than n-by-n; isUpper
	/// picks a plain copy, otherwise a transposed copy.
	/// </summary>
	public static void SetPreconditioner(LbfgsState state, double[,] a, bool isUpper)
	{
		int i = 0;
		double v = 0.0f;
		v = 0.0f;
		i = 0;
		for (; i <= state.VariableCount - 1; i++)
		{
			v = Math.Max(v, Math.Abs(a[i, i]));
		}
		if (ArrayUtils.GetRowCount(state.Preconditioner) < state.VariableCount || ArrayUtils.GetColumnCount(state.Preconditioner) < state.VariableCount)
		{
			state.Preconditioner = new double[state.VariableCount, state.VariableCount];
		}
		state.PreconditionerKind = 1;
		if (isUpper)
		{
			MatrixHelper.CopyMatrix(state.VariableCount, state.VariableCount, a, 0, 0, ref state.Preconditioner, 0, 0);
		}
		else
		{
			MatrixHelper.TransposeMatrix(state.VariableCount, state.VariableCount, a, 0, 0, ref state.Preconditioner, 0, 0);
		}
	}

	/// <summary>
	/// Selects kind 2: direction components are divided by these entries, so each must be nonzero
	/// for a finite direction.
	/// </summary>
	public static void SetDiagonalScaling(LbfgsState state, double[] x)
	{
		int i = 0;
		CounterUtil.EnsureLength(ref state.DiagonalScaling, state.VariableCount);
		state.PreconditionerKind = 2;
		i = 0;
		for (; i <= state.VariableCount - 1; i++)
		{
			state.DiagonalScaling[i] = x[i];
		}
	}

	/// <summary>
	/// Selects kind 3, which multiplies direction components by Scale[i] squared instead of using a
	/// stored matrix.
	/// </summary>
	public static void RequestEvaluation(LbfgsState state)
	{
		state.PreconditionerKind = 3;
	}

	// Reverse-communication step: returns true when the caller has to evaluate
	// the function (and gradient) at Position, false when the run has finished.
	public static bool Step(LbfgsState state)
	{
		// Stages above 16 are internal; 0..16 are the points where Step resumes after returning
		// true, and they are the values stored in ResumeState.currentIndex.
		const int Start = -1;
		const int ProbeGradient = 17;
		const int Evaluate = 18;
		const int Differentiate = 19;
		const int Evaluated = 20;
		const int FirstIteration = 21;
		const int NextIteration = 22;
		const int SearchLoop = 23;
		const int SearchDifferentiate = 24;
		const int SearchEvaluated = 25;
		const int SearchDone = 26;
		const int StepAccepted = 27;
		const int Suspend = 28;

		int varCount;
		int historyLength;
		int index;
		int reserved;
		int slot;
		int searchInfo;
		double temp;
		double temp2;
		int j;

		// Each call starts with fresh local variables, so on resume the values Suspend saved are
		// restored first.
		if (state.ResumeState.currentIndex >= 0)
		{
			varCount = state.ResumeState.indices[0];
			historyLength = state.ResumeState.indices[1];
			index = state.ResumeState.indices[2];
			reserved = state.ResumeState.indices[3];
			slot = state.ResumeState.indices[4];
			searchInfo = state.ResumeState.indices[5];
			temp = state.ResumeState.weights[0];
			temp2 = state.ResumeState.weights[1];
		}
		else
		{
			varCount = -983;
			historyLength = -989;
			index = -834;
			reserved = 900;
			slot = -287;
			searchInfo = 364;
			temp = 214.0;
			temp2 = -338.0;
		}

		int stage = state.ResumeState.currentIndex;
		// Any value outside 0..16, including the -1 set by SetInitialPoint, starts a new run.
		if (stage < 0 || stage > 16)
		{
			stage = Start;
		}

		while (true)
		{
			switch (stage)
			{
				case Start:
					varCount = state.VariableCount;
					historyLength = state.HistoryLength;
					state.StatusCode = 0;
					state.IterationCount = 0;
					state.FailedIndex = -1;
					state.TotalCost = 0;
					ClearFlags(state);
					// With caller-supplied gradients and a nonzero TrustRadius, each coordinate is
					// probed before optimization begins.
					if (0.0 == state.LineStep && state.TrustRadius > 0.0)
					{
						state.NeedsEvaluation = true;
						index = 0;
						stage = ProbeGradient;
					}
					else
					{
						stage = Evaluate;
					}
					break;

				case ProbeGradient:
					if (index > varCount - 1)
					{
						state.NeedsEvaluation = false;
						stage = Evaluate;
						break;
					}
					// Evaluate at x-r*s, then x+r*s, then back at x (stages 0, 1, 2), with r =
					// TrustRadius and s = Scale[index]; temp keeps the original coordinate for the
					// restore.
					temp = state.Position[index];
					state.Position[index] = temp - state.TrustRadius * state.Scale[index];
					state.ResumeState.currentIndex = 0;
					stage = Suspend;
					break;

				case 0:
					state.BracketLowPoint = state.CurrentValue;
					state.BracketHighPoint = state.Gradient[index];
					state.Position[index] = temp + state.TrustRadius * state.Scale[index];
					state.ResumeState.currentIndex = 1;
					stage = Suspend;
					break;

				case 1:
					state.BracketLowSlope = state.CurrentValue;
					state.BracketHighSlope = state.Gradient[index];
					state.Position[index] = temp;
					state.ResumeState.currentIndex = 2;
					stage = Suspend;
					break;

				case 2:
					// The values and gradients at both probe points and at the center are checked
					// over the width 2r; a failure ends the run with FailedIndex naming the
					// coordinate.
					if (!ConstrainedSolver.IsInterpolationAccurate(state.BracketLowPoint, state.BracketHighPoint, state.BracketLowSlope, state.BracketHighSlope, state.CurrentValue, state.Gradient[index], 2.0 * state.TrustRadius))
					{
						state.FailedIndex = index;
						state.StatusCode = -7;
						return false;
					}
					index++;
					stage = ProbeGradient;
					break;

				case Evaluate:
					ClearFlags(state);
					// LineStep 0: the caller returns value and gradient (stage 3); otherwise only
					// the value (stage 4), and the gradient is built by central differences.
					if (0.0 == state.LineStep)
					{
						state.NeedsEvaluation = true;
						state.ResumeState.currentIndex = 3;
					}
					else
					{
						state.IsEvaluating = true;
						state.ResumeState.currentIndex = 4;
					}
					stage = Suspend;
					break;

				case 3:
					state.NeedsEvaluation = false;
					stage = Evaluated;
					break;

				case 4:
					state.SavedPoint = state.CurrentValue;
					index = 0;
					stage = Differentiate;
					break;

				case Differentiate:
					if (index > varCount - 1)
					{
						// The last probe left f(x+h) in CurrentValue, so the value at the
						// unperturbed point is put back.
						state.CurrentValue = state.SavedPoint;
						state.IsEvaluating = false;
						stage = Evaluated;
						break;
					}
					temp = state.Position[index];
					state.Position[index] = temp - state.LineStep * state.Scale[index];
					state.ResumeState.currentIndex = 5;
					stage = Suspend;
					break;

				case 5:
					state.BracketLowSlope = state.CurrentValue;
					state.Position[index] = temp - 0.5 * state.LineStep * state.Scale[index];
					state.ResumeState.currentIndex = 6;
					stage = Suspend;
					break;

				case 6:
					state.BracketLowPoint = state.CurrentValue;
					state.Position[index] = temp + 0.5 * state.LineStep * state.Scale[index];
					state.ResumeState.currentIndex = 7;
					stage = Suspend;
					break;

				case 7:
					state.BracketHighPoint = state.CurrentValue;
					state.Position[index] = temp + state.LineStep * state.Scale[index];
					state.ResumeState.currentIndex = 8;
					stage = Suspend;
					break;

				case 8:
					state.BracketHighSlope = state.CurrentValue;
					state.Position[index] = temp;
					// Fourth-order central difference with h = LineStep*Scale[i]:
					// (8(f(+h/2)-f(-h/2)) - (f(+h)-f(-h)))/(6h). For f=x² at x=1, h=0.2:
					// 8(1.21-0.81)=3.2, 1.44-0.64=0.8, (3.2-0.8)/1.2=2, the exact slope.
					state.Gradient[index] = (8.0 * (state.BracketHighPoint - state.BracketLowPoint) - (state.BracketHighSlope - state.BracketLowSlope)) / (6.0 * state.LineStep * state.Scale[index]);
					index++;
					stage = Differentiate;
					break;

				case Evaluated:
					// FunctionValue is derived here from the starting value and later passed to
					// ClampAndZeroBound on each line-search evaluation.
					ConstrainedSolver.ScaleTolerance(state.CurrentValue, ref state.FunctionValue);
					if (state.ReportProgress)
					{
						ClearFlags(state);
						state.IsAccepted = true;
						state.ResumeState.currentIndex = 9;
						stage = Suspend;
						break;
					}
					stage = FirstIteration;
					break;

				case 9:
					state.IsAccepted = false;
					stage = FirstIteration;
					break;

				case FirstIteration:
					// Counts the starting evaluation; each accepted step then adds the line
					// search's StepCount.
					state.TotalCost = 1;
					state.PreviousValue = state.CurrentValue;
					temp = 0.0;
					for (index = 0; index <= varCount - 1; index++)
					{
						temp = temp + RandomSource.Square(state.Gradient[index] * state.Scale[index]);
					}
					// The norm uses g_i*Scale[i], so scales weight the components; a small enough
					// starting gradient ends with status 4 before any step.
					if (Math.Sqrt(temp) <= state.GradientTolerance)
					{
						state.StatusCode = 4;
						return false;
					}
					for (j = 0; j <= varCount - 1; j++)
					{
						state.Direction[j] = -state.Gradient[j];
					}
					if (state.PreconditionerKind == 0)
					{
						temp = 0.0;
						for (j = 0; j <= varCount - 1; j++)
						{
							temp = temp + state.Gradient[j] * state.Gradient[j];
						}
						temp = Math.Sqrt(temp);
						// Without preconditioning the first step is 1/||g|| with the unscaled
						// gradient, capped at 1 or InitialStepLimit: ||g||=4 gives 0.25, while
						// ||g||=0.5 gives 2, cut to 1.
						if (0.0 == state.InitialStepLimit)
						{
							state.StepLength = Math.Min(1.0 / temp, 1.0);
						}
						else
						{
							state.StepLength = Math.Min(1.0 / temp, state.InitialStepLimit);
						}
					}
					if (state.PreconditionerKind == 1)
					{
						CholeskySolver.Solve(state.Preconditioner, 1.0, varCount, true, ref state.Direction, ref state.WorkVector);
						state.StepLength = 1.0;
					}
					if (state.PreconditionerKind == 2)
					{
						for (index = 0; index <= varCount - 1; index++)
						{
							state.Direction[index] = state.Direction[index] / state.DiagonalScaling[index];
						}
						state.StepLength = 1.0;
					}
					if (state.PreconditionerKind == 3)
					{
						for (index = 0; index <= varCount - 1; index++)
						{
							state.Direction[index] = state.Direction[index] * state.Scale[index] * state.Scale[index];
						}
						state.StepLength = 1.0;
					}
					state.Iteration = 0;
					stage = NextIteration;
					break;

				case NextIteration:
					// The history is circular: with m=5 and Iteration 7, slot 2 is written, and
					// HistoryDepth 4 makes the two-loop recursion read iterations 3 to 7.
					state.HistoryIndex = state.Iteration % historyLength;
					state.HistoryDepth = Math.Min(state.Iteration, historyLength - 1);
					// Store -Position and -Gradient before the search; StepAccepted adds the new
					// values, leaving the position change in YHistory and the gradient change in
					// SHistory.
					for (j = 0; j <= varCount - 1; j++)
					{
						state.YHistory[state.HistoryIndex, j] = -state.Position[j];
					}
					for (j = 0; j <= varCount - 1; j++)
					{
						state.SHistory[state.HistoryIndex, j] = -state.Gradient[j];
					}
					state.LineSearchPending = 0;
					// Later iterations start the search from a unit step; the first keeps the
					// length chosen in FirstIteration.
					if (state.Iteration != 0)
					{
						state.StepLength = 1.0;
					}
					LineSearch.NormalizeDirection(ref state.Direction, ref state.StepLength, varCount);
					// The search starts with LineSearchPending 0 and keeps it nonzero while it
					// needs the function at a new Position; searchInfo carries its outcome to
					// StepAccepted.
					LineSearch.Search(varCount, ref state.Position, ref state.CurrentValue, ref state.Gradient, state.Direction, ref state.StepLength, state.InitialStepLimit, 0.4, ref searchInfo, ref state.StepCount, ref state.TempVector, state.LineSearchConfig, ref state.LineSearchPending);
					stage = SearchLoop;
					break;

				case SearchLoop:
					if (state.LineSearchPending == 0)
					{
						stage = SearchDone;
						break;
					}
					ClearFlags(state);
					if (0.0 == state.LineStep)
					{
						state.NeedsEvaluation = true;
						state.ResumeState.currentIndex = 10;
					}
					else
					{
						state.IsEvaluating = true;
						state.ResumeState.currentIndex = 11;
					}
					stage = Suspend;
					break;

				case 10:
					state.NeedsEvaluation = false;
					stage = SearchEvaluated;
					break;

				case 11:
					state.SavedPoint = state.CurrentValue;
					index = 0;
					stage = SearchDifferentiate;
					break;

				case SearchDifferentiate:
					if (index > varCount - 1)
					{
						state.CurrentValue = state.SavedPoint;
						state.IsEvaluating = false;
						stage = SearchEvaluated;
						break;
					}
					temp = state.Position[index];
					state.Position[index] = temp - state.LineStep * state.Scale[index];
					state.ResumeState.currentIndex = 12;
					stage = Suspend;
					break;

				case 12:
					state.BracketLowSlope = state.CurrentValue;
					state.Position[index] = temp - 0.5 * state.LineStep * state.Scale[index];
					state.ResumeState.currentIndex = 13;
					stage = Suspend;
					break;

				case 13:
					state.BracketLowPoint = state.CurrentValue;
					state.Position[index] = temp + 0.5 * state.LineStep * state.Scale[index];
					state.ResumeState.currentIndex = 14;
					stage = Suspend;
					break;

				case 14:
					state.BracketHighPoint = state.CurrentValue;
					state.Position[index] = temp + state.LineStep * state.Scale[index];
					state.ResumeState.currentIndex = 15;
					stage = Suspend;
					break;

				case 15:
					state.BracketHighSlope = state.CurrentValue;
					state.Position[index] = temp;
					state.Gradient[index] = (8.0 * (state.BracketHighPoint - state.BracketLowPoint) - (state.BracketHighSlope - state.BracketLowSlope)) / (6.0 * state.LineStep * state.Scale[index]);
					index++;
					stage = SearchDifferentiate;
					break;

				case SearchEvaluated:
					// Each line-search evaluation passes through ClampAndZeroBound with
					// FunctionValue before Search sees it.
					ConstrainedSolver.ClampAndZeroBound(ref state.CurrentValue, ref state.Gradient, varCount, state.FunctionValue);
					LineSearch.Search(varCount, ref state.Position, ref state.CurrentValue, ref state.Gradient, state.Direction, ref state.StepLength, state.InitialStepLimit, 0.4, ref searchInfo, ref state.StepCount, ref state.TempVector, state.LineSearchConfig, ref state.LineSearchPending);
					stage = SearchLoop;
					break;

				case SearchDone:
					if (state.ReportProgress)
					{
						ClearFlags(state);
						state.IsAccepted = true;
						state.ResumeState.currentIndex = 16;
						stage = Suspend;
						break;
					}
					stage = StepAccepted;
					break;

				case 16:
					state.IsAccepted = false;
					stage = StepAccepted;
					break;

				case StepAccepted:
					// The stopping tests run in this order, so when several hold the first one
					// sets StatusCode: iteration limit (5), scaled gradient (4), relative decrease
					// (1), scaled step (2).
					state.TotalCost = state.TotalCost + state.StepCount;
					state.IterationCount = state.IterationCount + 1;
					for (j = 0; j <= varCount - 1; j++)
					{
						state.YHistory[state.HistoryIndex, j] = state.YHistory[state.HistoryIndex, j] + state.Position[j];
					}
					for (j = 0; j <= varCount - 1; j++)
					{
						state.SHistory[state.HistoryIndex, j] = state.SHistory[state.HistoryIndex, j] + state.Gradient[j];
					}
					if (state.IterationCount >= state.MaxIterations && state.MaxIterations > 0)
					{
						state.StatusCode = 5;
						return false;
					}
					temp = 0.0;
					for (index = 0; index <= varCount - 1; index++)
					{
						temp = temp + RandomSource.Square(state.Gradient[index] * state.Scale[index]);
					}
					if (Math.Sqrt(temp) <= state.GradientTolerance)
					{
						state.StatusCode = 4;
						return false;
					}
					// With previous 10, current 9.99999 and RelativeTolerance 1e-6, the decrease
					// 1e-5 equals 1e-6*10, so the run stops; the floor of 1 makes the threshold
					// absolute when both values are below 1 in size.
					if (state.PreviousValue - state.CurrentValue <= state.RelativeTolerance * Math.Max(Math.Abs(state.PreviousValue), Math.Max(Math.Abs(state.CurrentValue), 1.0)))
					{
						state.StatusCode = 1;
						return false;
					}
					temp = 0.0;
					for (index = 0; index <= varCount - 1; index++)
					{
						// Step length is measured in Position units divided by Scale[i].
						temp = temp + RandomSource.Square(state.YHistory[state.HistoryIndex, index] / state.Scale[index]);
					}
					if (Math.Sqrt(temp) <= state.StepTolerance)
					{
						state.StatusCode = 2;
						return false;
					}
					// Any search outcome other than 1 skips the curvature update: the direction
					// resets to steepest descent and Iteration is not advanced, so the same
					// history slot is overwritten next.
					if (searchInfo != 1)
					{
						state.PreviousValue = state.CurrentValue;
						for (j = 0; j <= varCount - 1; j++)
						{
							state.Direction[j] = -state.Gradient[j];
						}
						stage = NextIteration;
						break;
					}

					temp = 0.0;
					for (j = 0; j <= varCount - 1; j++)
					{
						temp = temp + state.SHistory[state.HistoryIndex, j] * state.YHistory[state.HistoryIndex, j];
					}
					temp2 = 0.0;
					for (j = 0; j <= varCount - 1; j++)
					{
						temp2 = temp2 + state.SHistory[state.HistoryIndex, j] * state.SHistory[state.HistoryIndex, j];
					}
					// temp is gradient change dot position change, temp2 is gradient change dot
					// itself; either being zero would divide by zero below, so the run ends with
					// status -2.
					if (temp == 0.0 || temp2 == 0.0)
					{
						state.StatusCode = -2;
						return false;
					}
					state.RhoHistory[state.HistoryIndex] = 1.0 / temp;
					// ScaleFactor = (Δg·Δx)/(Δg·Δg) scales the initial inverse Hessian when no
					// preconditioner is set.
					state.ScaleFactor = temp / temp2;
					for (j = 0; j <= varCount - 1; j++)
					{
						state.TempVector[j] = state.Gradient[j];
					}
					// Two-loop recursion, newest pair first: AlphaHistory keeps Δx·q without rho,
					// and q loses rho times that multiple of Δg.
					for (index = state.Iteration; index >= state.Iteration - state.HistoryDepth; index--)
					{
						slot = index % historyLength;
						temp = 0.0;
						for (j = 0; j <= varCount - 1; j++)
						{
							temp = temp + state.YHistory[slot, j] * state.TempVector[j];
						}
						state.AlphaHistory[slot] = temp;
						temp2 = temp * state.RhoHistory[slot];
						for (j = 0; j <= varCount - 1; j++)
						{
							state.TempVector[j] = state.TempVector[j] - temp2 * state.SHistory[slot, j];
						}
					}
					if (state.PreconditionerKind == 0)
					{
						temp = state.ScaleFactor;
						for (j = 0; j <= varCount - 1; j++)
						{
							state.TempVector[j] = temp * state.TempVector[j];
						}
					}
					if (state.PreconditionerKind == 1)
					{
						CholeskySolver.Solve(state.Preconditioner, 1.0, varCount, true, ref state.TempVector, ref state.WorkVector);
					}
					if (state.PreconditionerKind == 2)
					{
						for (index = 0; index <= varCount - 1; index++)
						{
							state.TempVector[index] = state.TempVector[index] / state.DiagonalScaling[index];
						}
					}
					if (state.PreconditionerKind == 3)
					{
						for (index = 0; index <= varCount - 1; index++)
						{
							state.TempVector[index] = state.TempVector[index] * state.Scale[index] * state.Scale[index];
						}
					}
					// Second loop, oldest pair first: adds rho*(alpha - Δg·r) times Δx, which
					// completes the approximate inverse Hessian applied to the gradient.
					for (index = state.Iteration - state.HistoryDepth; index <= state.Iteration; index++)
					{
						slot = index % historyLength;
						temp = 0.0;
						for (j = 0; j <= varCount - 1; j++)
						{
							temp = temp + state.SHistory[slot, j] * state.TempVector[j];
						}
						temp2 = state.RhoHistory[slot] * (-temp + state.AlphaHistory[slot]);
						for (j = 0; j <= varCount - 1; j++)
						{
							state.TempVector[j] = state.TempVector[j] + temp2 * state.YHistory[slot, j];
						}
					}
					// Negating gives the descent direction; Iteration then moves the next pair to
					// a new slot.
					for (j = 0; j <= varCount - 1; j++)
					{
						state.Direction[j] = -state.TempVector[j];
					}
					state.PreviousValue = state.CurrentValue;
					state.Iteration = state.Iteration + 1;
					stage = NextIteration;
					break;

				// Save the local variables for the next call; the caller evaluates before calling
				// Step again.
				case Suspend:
					state.ResumeState.indices[0] = varCount;
					state.ResumeState.indices[1] = historyLength;
					state.ResumeState.indices[2] = index;
					state.ResumeState.indices[3] = reserved;
					state.ResumeState.indices[4] = slot;
					state.ResumeState.indices[5] = searchInfo;
					state.ResumeState.weights[0] = temp;
					state.ResumeState.weights[1] = temp2;
					return true;
			}
		}
	}

	/// <summary>
	/// CopyResult receives an empty array here, so a new array of VariableCount entries is
	/// returned.
	/// </summary>
	public static void GetPosition(LbfgsState state, ref double[] z, LbfgsResult result)
	{
		z = new double[0];
		CopyResult(state, ref z, result);
	}

	/// <summary>
	/// Reuses x when it is long enough, leaving entries past VariableCount untouched; the counters
	/// and StatusCode are those left by the last Step.
	/// </summary>
	public static void CopyResult(LbfgsState state, ref double[] x, LbfgsResult result)
	{
		int v;
		if (x.Length < state.VariableCount)
		{
			x = new double[state.VariableCount];
		}
		v = 0;
		while (v <= state.VariableCount - 1)
		{
			x[v] = state.Position[v];
			v++;
		}
		result.Iterations = state.IterationCount;
		result.Evaluations = state.TotalCost;
		result.FailedIndex = state.FailedIndex;
		result.Status = state.StatusCode;
	}

	/// <summary>
	/// Position must already hold VariableCount entries. Setting currentIndex to -1 makes the next
	/// Step start a new run from x, and the resume arrays are sized for the six ints and two
	/// doubles that Suspend saves.
	/// </summary>
	public static void SetInitialPoint(LbfgsState state, double[] x)
	{
		int i = 0;
		i = 0;
		while (i <= state.VariableCount - 1)
		{
			state.Position[i] = x[i];
			i = i + 1;
		}
		state.ResumeState.indices = new int[6];
		state.ResumeState.weights = new double[2];
		state.ResumeState.currentIndex = 0 - 1;
		ClearFlags(state);
	}

	/// <summary>
	/// Sets TrustRadius, the probe offset for the coordinate check that Step runs first when
	/// LineStep is 0; Initialize clears it, so call this afterwards.
	/// </summary>
	public static void SetStepSize(LbfgsState state, double step0)
	{
		state.TrustRadius = step0;
	}

	private static void ClearFlags(LbfgsState state)
	{
		state.IsEvaluating = false;
		state.NeedsEvaluation = false;
		state.IsAccepted = false;
	}
}
