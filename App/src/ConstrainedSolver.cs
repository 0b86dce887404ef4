/*
 * Minimises the 2-norm of A·x − b, where A and b come packed as a rowCount×(count+1) augmented
 * matrix. In x, the first boundedCount entries may have a lower and/or upper bound and the
 * following nonNegativeCount entries must not go below zero. SolveBoundedLeastSquares works on one
 * shared x in three phases: a weighted gradient step with a doubling line search, a pseudo-inverse
 * step over the variables not on a bound, and projected gradient steps that decide whether the set
 * of variables on bounds has settled. The other helpers do the bound bookkeeping: clamping,
 * finding which bound a step hits first, snapping onto it and counting variables that enter or
 * leave a bound. IsInterpolationAccurate is separate and checks a cubic Hermite midpoint
 * prediction.
 */
using System;

public sealed class ConstrainedSolver
{
   /// <summary>
   /// Sets tolerance to ten times one plus the magnitude of value, so −2 gives 30 and 0 gives 10.
   /// The incoming tolerance is ignored.
   /// </summary>
   public static void ScaleTolerance(double value, ref double tolerance)
   {
      tolerance = 0.0;
      tolerance = 10.0 * (Math.Abs(value) + 1.0);
   }

   /// <summary>
   /// When value has reached or passed limit, caps it at limit and zeroes the first count entries
   /// of vector. Below limit neither is touched. vector must hold at least count entries.
   /// </summary>
   public static void ClampAndZeroBound(ref double value, ref double[] vector, int count, double limit)
   {
      int index;
      if (value >= limit)
      {
         value = limit;
         for (index = 0; index <= count - 1; index++)
         {
            vector[index] = 0.0;
         }
      }
   }

   /// <summary>
   /// Projects x onto the box: bounded entries are clipped to whichever bounds exist, and the
   /// trailing non-negative entries are raised to zero. Returns false as soon as a bounded entry
   /// has lower above upper, by which time the entries before it are already clipped. x must hold
   /// boundedCount + nonNegativeCount entries.
   /// </summary>
   public static bool ClampToBounds(ref double[] x, double[] lower, bool[] hasLower, double[] upper, bool[] hasUpper, int boundedCount, int nonNegativeCount)
   {
      bool result;
      int index;
      result = false;
      for (index = 0; index <= boundedCount - 1; index++)
      {
         if (hasLower[index] && hasUpper[index] && lower[index] > upper[index])
         {
            return result;
         }

         if (hasLower[index] && x[index] < lower[index])
         {
            x[index] = lower[index];
         }

         if (hasUpper[index] && x[index] > upper[index])
         {
            x[index] = upper[index];
         }
      }

      for (index = 0; index <= nonNegativeCount - 1; index++)
      {
         if (x[boundedCount + index] < 0.0)
         {
            x[boundedCount + index] = 0.0;
         }
      }

      result = true;
      return result;
   }

   /// <summary>
   /// Zeroes gradient components whose descent direction (−gradient) would push a variable further
   /// past a bound it already sits on: a positive gradient at a lower bound or at zero, or a
   /// negative gradient at an upper bound. Components pointing back into the feasible region are
   /// kept, so they can still free the variable.
   /// </summary>
   public static void ClearDualSigns(double[] x, ref double[] gradient, double[] lower, bool[] hasLower, double[] upper, bool[] hasUpper, int boundedCount, int nonNegativeCount)
   {
      int index;
      for (index = 0; index <= boundedCount - 1; index++)
      {
         if (hasLower[index] && x[index] <= lower[index] && gradient[index] > 0.0)
         {
            gradient[index] = 0.0;
         }

         if (hasUpper[index] && x[index] >= upper[index] && gradient[index] < 0.0)
         {
            gradient[index] = 0.0;
         }
      }

      for (index = 0; index <= nonNegativeCount - 1; index++)
      {
         if (x[boundedCount + index] <= 0.0 && gradient[boundedCount + index] > 0.0)
         {
            gradient[boundedCount + index] = 0.0;
         }
      }
   }

   /// <summary>
   /// Works out how far x can move along sign·direction before the first variable hits a bound, and
   /// reports that step, the variable and the bound value. Each gap-over-rate candidate is passed
   /// to CounterUtil.SafeMinRatio together with the current maxStep. The blocker is replaced only
   /// when the result drops strictly below the previous maxStep, so on a tie the earlier index is
   /// kept.
   /// </summary>
   public static void FindLeavingVariable(double[] x, double[] direction, double sign, double[] lower, bool[] hasLower, double[] upper, bool[] hasUpper, int boundedCount, int nonNegativeCount, ref int blockingIndex, ref double blockingValue, ref double maxStep)
   {
      int index;
      double previous;
      double infinity;
      blockingIndex = 0;
      blockingValue = 0.0;
      maxStep = 0.0;
      blockingIndex = -1;
      // 1e300 marks "no limit". If nothing along the direction is bounded, it survives the loops,
      // and the tail resets maxStep to 0 with blockingIndex left at −1. Callers therefore tell
      // "unbounded" from "blocked at once" by blockingIndex, since maxStep is 0 in both cases.
      infinity = 1.0E+300;
      maxStep = infinity;
      for (index = 0; index <= boundedCount - 1; index++)
      {
         // Only a component moving downward can reach the lower bound. The ratio is the gap over
         // the speed toward the bound: x 3, lower 1 and sign·direction −4 give 0.5.
         if (hasLower[index] && sign * direction[index] < 0.0)
         {
            previous = maxStep;
            maxStep = CounterUtil.SafeMinRatio(x[index] - lower[index], -(sign * direction[index]), maxStep);
            if (maxStep < previous)
            {
               blockingIndex = index;
               blockingValue = lower[index];
            }
         }

         if (hasUpper[index] && sign * direction[index] > 0.0)
         {
            previous = maxStep;
            maxStep = CounterUtil.SafeMinRatio(upper[index] - x[index], sign * direction[index], maxStep);
            if (maxStep < previous)
            {
               blockingIndex = index;
               blockingValue = upper[index];
            }
         }
      }

      for (index = 0; index <= nonNegativeCount - 1; index++)
      {
         // Non-negative entries have only the bound zero, so the gap is x itself.
         if (sign * direction[boundedCount + index] < 0.0)
         {
            previous = maxStep;
            maxStep = CounterUtil.SafeMinRatio(x[boundedCount + index], -(sign * direction[boundedCount + index]), maxStep);
            if (maxStep < previous)
            {
               blockingIndex = boundedCount + index;
               blockingValue = 0.0;
            }
         }
      }

      if (maxStep == infinity)
      {
         blockingValue = 0.0;
         maxStep = 0.0;
      }
   }

   /// <summary>
   /// Finalises the point after a step and returns how many variables ended on a bound. If the step
   /// equals maxStep exactly, the blocking variable is written straight onto blockingValue, so
   /// rounding in x + step·direction cannot leave it slightly off its bound. Every entry is then
   /// clipped again.
   /// </summary>
   public static int ApplyStepAndCount(ref double[] x, double[] previous, double[] lower, bool[] hasLower, double[] upper, bool[] hasUpper, int boundedCount, int nonNegativeCount, int blockingIndex, double blockingValue, double step, double maxStep)
   {
      int changed;
      int index;
      if (blockingIndex >= 0)
      {
         if (step == maxStep)
         {
            x[blockingIndex] = blockingValue;
         }
      }

      for (index = 0; index <= boundedCount - 1; index++)
      {
         if (hasLower[index] && x[index] < lower[index])
         {
            x[index] = lower[index];
         }

         if (hasUpper[index] && x[index] > upper[index])
         {
            x[index] = upper[index];
         }
      }

      for (index = 0; index <= nonNegativeCount - 1; index++)
      {
         // Uses <= rather than <, so a negative zero is replaced by 0.0 as well.
         if (x[boundedCount + index] <= 0.0)
         {
            x[boundedCount + index] = 0.0;
         }
      }

      // Counts a variable that moved and now rests on one of its bounds. blockingIndex is always
      // counted, whether or not it moved.
      changed = 0;
      for (index = 0; index <= boundedCount - 1; index++)
      {
         if (x[index] != previous[index] && (hasLower[index] && x[index] == lower[index] || hasUpper[index] && x[index] == upper[index]) || blockingIndex == index)
         {
            changed++;
         }
      }

      for (index = 0; index <= nonNegativeCount - 1; index++)
      {
         if (x[boundedCount + index] != previous[boundedCount + index] && x[boundedCount + index] == 0.0 || blockingIndex == boundedCount + index)
         {
            changed++;
         }
      }

      return changed;
   }

   /// <summary>
   /// For variables on a bound, zeroes gradient components whose scaled size is at most tolerance
   /// times the scaled 2-norm of the whole gradient. This stops roundoff-level leftovers from
   /// keeping a stuck variable looking movable. With tolerance 1e-9 and norm 2, scaled components
   /// up to 2e-9 are cleared. Free variables are never changed.
   /// </summary>
   public static void ZeroSmallComponents(ref double[] gradient, double[] x, double[] lower, bool[] hasLower, double[] upper, bool[] hasUpper, double[] scales, int boundedCount, int nonNegativeCount, double tolerance)
   {
      int index;
      double norm;
      norm = 0.0;
      for (index = 0; index <= boundedCount + nonNegativeCount - 1; index++)
      {
         norm = norm + RandomSource.Square(gradient[index] * scales[index]);
      }

      norm = Math.Sqrt(norm);
      for (index = 0; index <= boundedCount - 1; index++)
      {
         if (hasLower[index] && x[index] == lower[index] || hasUpper[index] && x[index] == upper[index])
         {
            if (Math.Abs(gradient[index] * scales[index]) <= tolerance * norm)
            {
               gradient[index] = 0.0;
            }
         }
      }

      for (index = 0; index <= nonNegativeCount - 1; index++)
      {
         if (x[boundedCount + index] == 0.0 && Math.Abs(gradient[boundedCount + index] * scales[boundedCount + index]) <= tolerance * norm)
         {
            gradient[boundedCount + index] = 0.0;
         }
      }
   }

   /// <summary>
   /// Counts variables that entered or left a bound between previous and x: the value must differ,
   /// and either the old or the new value must equal a bound. A non-negative entry going from 0 to
   /// 0.5 counts; one going from 0.5 to 0.7 does not.
   /// </summary>
   public static int CountChangedConstraints(double[] x, double[] previous, double[] lower, bool[] hasLower, double[] upper, bool[] hasUpper, int boundedCount, int nonNegativeCount)
   {
      int changed;
      int index;
      bool touchesBound;
      changed = 0;
      for (index = 0; index <= boundedCount - 1; index++)
      {
         if (x[index] != previous[index])
         {
            touchesBound = false;
            if (hasLower[index])
            {
               if (x[index] == lower[index] || previous[index] == lower[index])
               {
                  touchesBound = true;
               }
            }

            if (hasUpper[index])
            {
               if (x[index] == upper[index] || previous[index] == upper[index])
               {
                  touchesBound = true;
               }
            }

            if (touchesBound)
            {
               changed++;
            }
         }
      }

      for (index = 0; index <= nonNegativeCount - 1; index++)
      {
         if (x[boundedCount + index] != previous[boundedCount + index])
         {
            if (x[boundedCount + index] == 0.0 || previous[boundedCount + index] == 0.0)
            {
               changed++;
            }
         }
      }

      return changed;
   }

   /// <summary>
   /// Updates x in place from its given start to minimise the residual within the bounds, and
   /// returns true when the final residual is within tolerance. subspaceIterations counts
   /// pseudo-inverse steps and gradientIterations counts projected gradient steps. Returns false
   /// for lower above upper, for a failed decomposition, or when a projected gradient step is
   /// blocked at zero length; in the last two cases x may already have moved.
   /// </summary>
   public static bool SolveBoundedLeastSquares(ref double[] x, double[] lower, bool[] hasLower, double[] upper, bool[] hasUpper, int boundedCount, int nonNegativeCount, double[,] system, int rowCount, double tolerance, ref int subspaceIterations, ref int gradientIterations)
   {
      int i;
      int j;
      int k;
      int count;
      int swapFrom;
      int swapTo;
      int blockingIndex = 0;
      int activeCount;
      int freeCount;
      int rank;
      int convergedCount;
      int projectionStep;
      int maxConverged;
      int lineSearchSteps;
      double tmp;
      double residual = 0.0;
      double bestResidual = 0.0;
      double rowMax;
      double step = 0.0;
      double bestStep = 0.0;
      double maxStep = 0.0;
      double blockingValue = 0.0;
      double oldResidual;
      double newResidual;
      double gradientNorm;
      double numerator;
      double denominator;
      double optimalStep;
      bool allSatisfied;
      bool stepCompleted = false;
      bool activeSetChanged;
      double[] trial;
      double[] direction;
      double[] permutedX;
      double[] gradient;
      double[] activeFlags;
      double[] rowBuffer;
      double[,] reduced;
      double[] projected;
      double[] candidate;
      double[] scales;
      double[] columnWeights;
      double[] singularValues = new double[0];
      double[,] leftVectors = new double[0, 0];
      double[,] rightVectors = new double[0, 0];
      int[] auxiliary = new int[0];
      int[] permutation = new int[0];
      CounterUtil.SolverState state = new CounterUtil.SolverState();
      maxConverged = 3;
      lineSearchSteps = 5;
      // Rows are rescaled below, so working on a copy leaves the caller's matrix as given.
      system = (double[,])system.Clone();
      subspaceIterations = 0;
      gradientIterations = 0;
      // Starting from a feasible point lets every later step assume x is inside the bounds.
      if (!ClampToBounds(ref x, lower, hasLower, upper, hasUpper, boundedCount, nonNegativeCount))
      {
         return false;
      }

      // With no equations, any feasible x is optimal, so the clamped start is returned.
      if (rowCount == 0)
      {
         return true;
      }

      count = boundedCount + nonNegativeCount;
      // Divides each row, right-hand side included (j runs to count), by its largest coefficient
      // magnitude, so [2, −4 | 6] becomes [0.5, −1 | 1.5]. From here on, all residuals and the
      // tolerance test refer to this rescaled system. An all-zero row is left unchanged.
      for (i = 0; i <= rowCount - 1; i++)
      {
         tmp = 0.0;
         for (k = 0; k <= count - 1; k++)
         {
            tmp = Math.Max(tmp, Math.Abs(system[i, k]));
         }

         if (tmp != 0.0)
         {
            tmp = 1.0 / tmp;
            for (j = 0; j <= count; j++)
            {
               system[i, j] = tmp * system[i, j];
            }
         }
      }

      candidate = new double[count];
      trial = new double[count];
      permutedX = new double[count];
      gradient = new double[count];
      projected = new double[count];
      rowBuffer = new double[rowCount];
      reduced = new double[rowCount, count];
      activeFlags = new double[count];
      direction = new double[count];
      scales = new double[count];
      columnWeights = new double[count];
      // columnWeights holds each column's sum of squares and serves only as a per-variable
      // divisor. scales stays 1 and only weights the small-component test.
      for (i = 0; i <= count - 1; i++)
      {
         scales[i] = 1.0;
         columnWeights[i] = 0.0;
         for (k = 0; k <= rowCount - 1; k++)
         {
            columnWeights[i] = columnWeights[i] + RandomSource.Square(system[k, i]);
         }
      }

      convergedCount = 0;
      while (true)
      {
         // A row counts as solved when its residual is within 5e-14 of the largest term
         // a[i,k]·x[k], a relative test that tolerates roundoff in the sum. A row whose terms are
         // all zero needs an exact zero residual. If every row passes, the result is just the
         // tolerance check.
         allSatisfied = true;
         residual = 0.0;
         for (i = 0; i <= rowCount - 1; i++)
         {
            rowMax = 0.0;
            tmp = -system[i, count];
            for (k = 0; k <= count - 1; k++)
            {
               rowMax = Math.Max(rowMax, Math.Abs(system[i, k] * x[k]));
               tmp = tmp + system[i, k] * x[k];
            }

            residual = residual + RandomSource.Square(tmp);
            allSatisfied = allSatisfied && Math.Abs(tmp) <= 5E-14 * rowMax;
         }

         residual = Math.Sqrt(residual);
         if (allSatisfied)
         {
            return residual <= tolerance;
         }

         // Each pass does one weighted gradient step, then one pseudo-inverse step over the free
         // variables. It repeats while that second step keeps being cut short by a bound.
         do
         {
            bestStep = 0.0;
            bestResidual = 0.0;
            for (i = 0; i <= count - 1; i++)
            {
               gradient[i] = 0.0;
            }

            // gradient becomes Aᵀ(Ax − b) at the current x. bestResidual starts as the current
            // residual norm, so a line-search step is kept only if it beats standing still.
            for (i = 0; i <= rowCount - 1; i++)
            {
               tmp = 0.0;
               for (j = 0; j <= count - 1; j++)
               {
                  tmp = tmp + system[i, j] * x[j];
               }

               tmp = tmp - system[i, count];
               bestResidual = bestResidual + RandomSource.Square(tmp);
               for (j = 0; j <= count - 1; j++)
               {
                  gradient[j] = gradient[j] + tmp * system[i, j];
               }
            }

            bestResidual = Math.Sqrt(bestResidual);
            // Components of variables already on a bound are dropped, so this step moves only free
            // variables.
            for (i = 0; i <= boundedCount - 1; i++)
            {
               if (hasLower[i] && x[i] == lower[i])
               {
                  gradient[i] = 0.0;
               }

               if (hasUpper[i] && x[i] == upper[i])
               {
                  gradient[i] = 0.0;
               }
            }

            for (i = 0; i <= nonNegativeCount - 1; i++)
            {
               if (x[boundedCount + i] == 0.0)
               {
                  gradient[boundedCount + i] = 0.0;
               }
            }

            tmp = 0.0;
            for (i = 0; i <= count - 1; i++)
            {
               // A zero column weight gives a zero component instead of a division by zero.
               if (RandomSource.Square(columnWeights[i]) != 0.0)
               {
                  direction[i] = -(gradient[i] / RandomSource.Square(columnWeights[i]));
               }
               else
               {
                  direction[i] = 0.0;
               }

               tmp = tmp + RandomSource.Square(direction[i]);
            }

            // An all-zero direction means no free variable has a gradient, so this phase has
            // nothing to do.
            if (tmp == 0.0)
            {
               break;
            }

            FindLeavingVariable(x, direction, 1.0, lower, hasLower, upper, hasUpper, boundedCount, nonNegativeCount, ref blockingIndex, ref blockingValue, ref maxStep);
            if (blockingIndex >= 0 && maxStep == 0.0)
            {
               break;
            }

            // The first trial is the unit step unless a bound is closer; maxStep 0.3 starts the
            // search at 0.3.
            if (blockingIndex >= 0)
            {
               step = Math.Min(1.0, maxStep);
            }
            else
            {
               step = 1.0;
            }

            // Doubles the step while the clamped trial keeps strictly lowering the residual,
            // remembering the last improving step. Because trials are clamped, steps past the
            // blocking bound are allowed. If the first trial does not improve, bestStep stays 0
            // and x is unchanged.
            while (true)
            {
               for (j = 0; j <= count - 1; j++)
               {
                  trial[j] = x[j];
               }

               for (j = 0; j <= count - 1; j++)
               {
                  trial[j] = trial[j] + step * direction[j];
               }

               ClampToBounds(ref trial, lower, hasLower, upper, hasUpper, boundedCount, nonNegativeCount);
               residual = 0.0;
               for (i = 0; i <= rowCount - 1; i++)
               {
                  tmp = 0.0;
                  for (j = 0; j <= count - 1; j++)
                  {
                     tmp = tmp + system[i, j] * trial[j];
                  }

                  tmp = tmp - system[i, count];
                  residual = residual + RandomSource.Square(tmp);
               }

               residual = Math.Sqrt(residual);
               if (residual >= bestResidual)
               {
                  break;
               }

               bestResidual = residual;
               bestStep = step;
               step = 2.0 * step;
            }

            for (j = 0; j <= count - 1; j++)
            {
               x[j] = x[j] + bestStep * direction[j];
            }

            // The move uses the unclamped direction, so clamping again returns any overshooting
            // variable to its bound, matching the clamped trial.
            ClampToBounds(ref x, lower, hasLower, upper, hasUpper, boundedCount, nonNegativeCount);
            // Marks with 1.0 every variable now on a bound; these flags feed the permutation
            // below.
            activeCount = 0;
            for (i = 0; i <= boundedCount - 1; i++)
            {
               activeFlags[i] = 0.0;
               if (hasLower[i] && x[i] == lower[i])
               {
                  activeFlags[i] = 1.0;
               }

               if (hasUpper[i] && x[i] == upper[i])
               {
                  activeFlags[i] = 1.0;
               }

               if (activeFlags[i] > 0.0)
               {
                  activeCount++;
               }
            }

            for (i = 0; i <= nonNegativeCount - 1; i++)
            {
               activeFlags[boundedCount + i] = 0.0;
               if (x[boundedCount + i] == 0.0)
               {
                  activeFlags[boundedCount + i] = 1.0;
               }

               if (activeFlags[boundedCount + i] > 0.0)
               {
                  activeCount++;
               }
            }

            freeCount = count - activeCount;
            // With every variable on a bound there is no subspace to solve in, so the pass ends.
            if (freeCount == 0)
            {
               break;
            }

            subspaceIterations = subspaceIterations + 1;
            // The code after this call treats the first freeCount permuted columns as the free
            // variables. Each permutation[k] is applied as a swap of positions k and
            // permutation[k] for rising k, and is undone later by the same swaps in reverse order.
            PermutationBuilder.BuildPermutation(ref activeFlags, count, ref auxiliary, ref permutation, state);
            for (i = 0; i <= rowCount - 1; i++)
            {
               for (k = 0; k <= count - 1; k++)
               {
                  reduced[i, k] = system[i, k];
               }
            }

            for (k = 0; k <= count - 1; k++)
            {
               permutedX[k] = x[k];
            }

            for (k = 0; k <= count - 1; k++)
            {
               if (permutation[k] != k)
               {
                  swapFrom = permutation[k];
                  swapTo = k;
                  for (i = 0; i <= rowCount - 1; i++)
                  {
                     tmp = reduced[i, swapFrom];
                     reduced[i, swapFrom] = reduced[i, swapTo];
                     reduced[i, swapTo] = tmp;
                  }

                  tmp = permutedX[swapFrom];
                  permutedX[swapFrom] = permutedX[swapTo];
                  permutedX[swapTo] = tmp;
               }
            }

            // Gradient with respect to the free variables only. It uses the full residual, because
            // reduced still carries every column.
            for (i = 0; i <= freeCount - 1; i++)
            {
               gradient[i] = 0.0;
            }

            for (i = 0; i <= rowCount - 1; i++)
            {
               tmp = 0.0;
               for (j = 0; j <= count - 1; j++)
               {
                  tmp = tmp + reduced[i, j] * permutedX[j];
               }

               rowBuffer[i] = tmp - system[i, count];
            }

            for (i = 0; i <= rowCount - 1; i++)
            {
               tmp = rowBuffer[i];
               for (j = 0; j <= freeCount - 1; j++)
               {
                  gradient[j] = gradient[j] + tmp * reduced[i, j];
               }
            }

            rank = Math.Min(rowCount, freeCount);
            // Only the leading rowCount×freeCount block, the free columns, is decomposed; a
            // failure ends the solve with false.
            if (!MatrixDecomposition.DecomposeZeroBased(reduced, rowCount, freeCount, 0, 1, 2, ref singularValues, ref leftVectors, ref rightVectors))
            {
               return false;
            }

            // Taking rows of rightVectors as right singular vectors, the direction built here is
            // −V·Σ⁻²·Vᵀ·g, the least-squares step over the free variables.
            for (i = 0; i <= rank - 1; i++)
            {
               tmp = 0.0;
               for (j = 0; j <= freeCount - 1; j++)
               {
                  tmp = tmp + rightVectors[i, j] * gradient[j];
               }

               rowBuffer[i] = tmp;
            }

            for (i = 0; i <= rank - 1; i++)
            {
               // Singular values with σᵢ² at most σ₀²·count·5e-16 count as zero, so near-dependent
               // columns add nothing instead of a huge step. With count 4 the cutoff is σ₀²·2e-15.
               if (RandomSource.Square(singularValues[i]) > RandomSource.Square(singularValues[0]) * count * 5E-16)
               {
                  rowBuffer[i] = rowBuffer[i] / RandomSource.Square(singularValues[i]);
               }
               else
               {
                  rowBuffer[i] = 0.0;
               }
            }

            // Variables on bounds keep a zero component, since only the first freeCount entries
            // get filled.
            for (i = 0; i <= count - 1; i++)
            {
               direction[i] = 0.0;
            }

            for (i = 0; i <= rank - 1; i++)
            {
               tmp = rowBuffer[i];
               for (j = 0; j <= freeCount - 1; j++)
               {
                  direction[j] = direction[j] - tmp * rightVectors[i, j];
               }
            }

            // Reverses the swaps in opposite order so direction lines up with x's original
            // variable order.
            for (k = count - 1; k >= 0; k--)
            {
               if (permutation[k] != k)
               {
                  swapFrom = permutation[k];
                  swapTo = k;
                  tmp = direction[swapFrom];
                  direction[swapFrom] = direction[swapTo];
                  direction[swapTo] = tmp;
               }
            }

            FindLeavingVariable(x, direction, 1.0, lower, hasLower, upper, hasUpper, boundedCount, nonNegativeCount, ref blockingIndex, ref blockingValue, ref maxStep);
            if (blockingIndex >= 0 && maxStep == 0.0)
            {
               break;
            }

            // Takes the full step when it fits; otherwise it stops at the first bound, where
            // ApplyStepAndCount snaps that variable on because tmp equals maxStep.
            if (blockingIndex >= 0)
            {
               tmp = Math.Min(1.0, maxStep);
            }
            else
            {
               tmp = 1.0;
            }

            for (j = 0; j <= count - 1; j++)
            {
               candidate[j] = tmp * direction[j];
            }

            for (j = 0; j <= count - 1; j++)
            {
               candidate[j] = candidate[j] + x[j];
            }

            ApplyStepAndCount(ref candidate, x, lower, hasLower, upper, hasUpper, boundedCount, nonNegativeCount, blockingIndex, blockingValue, tmp, maxStep);
            // When a bound cut the step short, tries carrying on from the snapped point along the
            // same direction with the unused part of the step, halved five times. For maxStep 0.25
            // the tries are 0.75, 0.375, 0.1875, 0.09375 and 0.046875. The best clamped trial is
            // kept, or the snapped point itself if none improves.
            if (maxStep > 0.0 && maxStep < 1.0)
            {
               bestStep = 0.0;
               bestResidual = 0.0;
               for (i = 0; i <= rowCount - 1; i++)
               {
                  tmp = 0.0;
                  for (j = 0; j <= count - 1; j++)
                  {
                     tmp = tmp + system[i, j] * candidate[j];
                  }

                  tmp = tmp - system[i, count];
                  bestResidual = bestResidual + RandomSource.Square(tmp);
               }

               bestResidual = Math.Sqrt(bestResidual);
               step = 1.0 - maxStep;
               for (k = 0; k <= lineSearchSteps - 1; k++)
               {
                  for (j = 0; j <= count - 1; j++)
                  {
                     trial[j] = candidate[j];
                  }

                  for (j = 0; j <= count - 1; j++)
                  {
                     trial[j] = trial[j] + step * direction[j];
                  }

                  ClampToBounds(ref trial, lower, hasLower, upper, hasUpper, boundedCount, nonNegativeCount);
                  residual = 0.0;
                  for (i = 0; i <= rowCount - 1; i++)
                  {
                     tmp = 0.0;
                     for (j = 0; j <= count - 1; j++)
                     {
                        tmp = tmp + system[i, j] * trial[j];
                     }

                     tmp = tmp - system[i, count];
                     residual = residual + RandomSource.Square(tmp);
                  }

                  residual = Math.Sqrt(residual);
                  if (residual < bestResidual)
                  {
                     bestResidual = residual;
                     bestStep = step;
                  }

                  step = 0.5 * step;
               }

               for (j = 0; j <= count - 1; j++)
               {
                  trial[j] = candidate[j];
               }

               for (j = 0; j <= count - 1; j++)
               {
                  trial[j] = trial[j] + bestStep * direction[j];
               }

               ClampToBounds(ref trial, lower, hasLower, upper, hasUpper, boundedCount, nonNegativeCount);
            }
            else
            {
               for (j = 0; j <= count - 1; j++)
               {
                  trial[j] = candidate[j];
               }
            }

            // The pass counts as complete when the full step fitted or nothing blocked. maxStep 0
            // here can only mean no blocker, since an immediate block has already left the loop. A
            // step cut short leaves this false, so another pass runs with the new active set.
            stepCompleted = maxStep >= 1.0 || maxStep == 0.0;
            oldResidual = 0.0;
            newResidual = 0.0;
            for (i = 0; i <= rowCount - 1; i++)
            {
               tmp = 0.0;
               for (j = 0; j <= count - 1; j++)
               {
                  tmp = tmp + system[i, j] * x[j];
               }

               oldResidual = oldResidual + RandomSource.Square(tmp - system[i, count]);
               tmp = 0.0;
               for (j = 0; j <= count - 1; j++)
               {
                  tmp = tmp + system[i, j] * trial[j];
               }

               newResidual = newResidual + RandomSource.Square(tmp - system[i, count]);
            }

            oldResidual = Math.Sqrt(oldResidual);
            newResidual = Math.Sqrt(newResidual);
            // The move is accepted only if it strictly lowers the residual; otherwise x stays put
            // and the pass ends.
            if (newResidual >= oldResidual)
            {
               break;
            }

            for (j = 0; j <= count - 1; j++)
            {
               x[j] = trial[j];
            }
         } while (!stepCompleted);

         // Runs at most rowCount projected gradient steps to test whether variables on bounds
         // should stay there.
         activeSetChanged = false;
         for (projectionStep = 1; projectionStep <= rowCount; projectionStep++)
         {
            residual = 0.0;
            for (i = 0; i <= count - 1; i++)
            {
               gradient[i] = 0.0;
            }

            for (i = 0; i <= rowCount - 1; i++)
            {
               tmp = 0.0;
               for (j = 0; j <= count - 1; j++)
               {
                  tmp = tmp + system[i, j] * x[j];
               }

               tmp = tmp - system[i, count];
               residual = residual + RandomSource.Square(tmp);
               for (j = 0; j <= count - 1; j++)
               {
                  gradient[j] = gradient[j] + tmp * system[i, j];
               }
            }

            for (j = 0; j <= count - 1; j++)
            {
               projected[j] = gradient[j];
            }

            // Removes components that would push further into a bound and roundoff-sized ones,
            // then divides by the column weights as in the first phase.
            ClearDualSigns(x, ref projected, lower, hasLower, upper, hasUpper, boundedCount, nonNegativeCount);
            ZeroSmallComponents(ref projected, x, lower, hasLower, upper, hasUpper, scales, boundedCount, nonNegativeCount, 1E-09);
            for (i = 0; i <= count - 1; i++)
            {
               if (RandomSource.Square(columnWeights[i]) != 0.0)
               {
                  projected[i] = projected[i] / RandomSource.Square(columnWeights[i]);
               }
               else
               {
                  projected[i] = 0.0;
               }
            }

            gradientNorm = 0.0;
            for (j = 0; j <= count - 1; j++)
            {
               gradientNorm = gradientNorm + projected[j] * projected[j];
            }

            residual = Math.Sqrt(residual);
            gradientNorm = Math.Sqrt(gradientNorm);
            // A zero projected gradient leaves no feasible descent, so x is taken as optimal and
            // only the tolerance is checked.
            if (gradientNorm == 0.0)
            {
               return residual <= tolerance;
            }

            numerator = 0.0;
            for (j = 0; j <= count - 1; j++)
            {
               numerator = numerator + gradient[j] * projected[j];
            }

            denominator = 0.0;
            for (i = 0; i <= rowCount - 1; i++)
            {
               tmp = 0.0;
               for (j = 0; j <= count - 1; j++)
               {
                  tmp = tmp + system[i, j] * projected[j];
               }

               denominator = denominator + RandomSource.Square(tmp);
            }

            // (gradient·projected) / ‖A·projected‖² is the exact minimiser of the residual along
            // −projected; it is then capped by the first bound met.
            optimalStep = numerator / denominator;
            // sign −1 because the move is x − t·projected.
            FindLeavingVariable(x, projected, -1.0, lower, hasLower, upper, hasUpper, boundedCount, nonNegativeCount, ref blockingIndex, ref blockingValue, ref maxStep);
            if (blockingIndex >= 0 && maxStep == 0.0)
            {
               return false;
            }

            if (blockingIndex >= 0)
            {
               tmp = Math.Min(optimalStep, maxStep);
            }
            else
            {
               tmp = optimalStep;
            }

            for (j = 0; j <= count - 1; j++)
            {
               candidate[j] = x[j];
            }

            for (j = 0; j <= count - 1; j++)
            {
               candidate[j] = candidate[j] - tmp * projected[j];
            }

            ApplyStepAndCount(ref candidate, x, lower, hasLower, upper, hasUpper, boundedCount, nonNegativeCount, blockingIndex, blockingValue, tmp, maxStep);
            // Once any step changes which variables are on bounds, the flag stays set, so the loop
            // runs to rowCount steps unless it returns early. It stops after one step only when
            // that first step changes nothing.
            activeSetChanged = activeSetChanged || CountChangedConstraints(candidate, x, lower, hasLower, upper, hasUpper, boundedCount, nonNegativeCount) > 0;
            // The projected step is taken without any residual comparison.
            for (j = 0; j <= count - 1; j++)
            {
               x[j] = candidate[j];
            }

            gradientIterations = gradientIterations + 1;
            if (!activeSetChanged)
            {
               break;
            }
         }

         residual = 0.0;
         for (i = 0; i <= rowCount - 1; i++)
         {
            tmp = 0.0;
            for (j = 0; j <= count - 1; j++)
            {
               tmp = tmp + system[i, j] * x[j];
            }

            tmp = tmp - system[i, count];
            residual = residual + RandomSource.Square(tmp);
         }

         residual = Math.Sqrt(residual);
         // convergedCount counts consecutive outer passes within tolerance and resets on any pass
         // outside it.
         if (residual <= tolerance)
         {
            convergedCount = convergedCount + 1;
         }
         else
         {
            convergedCount = 0;
         }

         // The solve ends when the last projected phase left the active set unchanged, or after
         // three consecutive passes within tolerance.
         if (!activeSetChanged || convergedCount >= maxConverged)
         {
            return residual <= tolerance;
         }
      }
   }

   /// <summary>
   /// Checks a cubic Hermite fit on a unit interval: from the end values and slopes it predicts the
   /// value and slope at the midpoint, then compares them with midValue and midSlope. scale
   /// multiplies all three slopes, converting them to the unit parameter.
   /// </summary>
   public static bool IsInterpolationAccurate(double startValue, double startSlope, double endValue, double endSlope, double midValue, double midSlope, double scale)
   {
      double magnitude = 0.0;
      double predictedValue = 0.0;
      double predictedSlope = 0.0;
      midSlope = scale * midSlope;
      startSlope = scale * startSlope;
      endSlope = scale * endSlope;
      magnitude = Math.Max(Math.Max(Math.Abs(startSlope), Math.Abs(endSlope)), Math.Abs(endValue - startValue));
      // Hermite basis at t = 0.5 gives weights 0.5, 0.125, 0.5 and −0.125 for the value, and −1.5,
      // −0.25, 1.5 and −0.25 for the slope. Start 0 with slope 1 and end 1 with slope 1 predict
      // value 0.5 and slope 1.0.
      predictedValue = 0.5 * startValue + 0.125 * startSlope + 0.5 * endValue - 0.125 * endSlope;
      predictedSlope = -(1.5 * startValue) - 0.25 * startSlope + 1.5 * endValue - 0.25 * endSlope;
      // Errors are measured relative to the largest of the two end slopes and the value change,
      // with a 0.001 limit. If all three are zero, the prediction must match exactly.
      if (magnitude != 0.0)
      {
         if (Math.Abs(predictedValue - midValue) / magnitude > 0.001 || Math.Abs(predictedSlope - midSlope) / magnitude > 0.001)
         {
            return false;
         }
      }

      else
      {
         if (predictedValue - midValue != 0.0 || predictedSlope - midSlope != 0.0)
         {
            return false;
         }
      }

      return true;
   }
}
