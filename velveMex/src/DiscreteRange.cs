/*
 * Describes an evenly spaced sequence of Count values that starts at Start and advances by Step.
 * It converts indices, including fractional ones, to values and rounds values back to the nearest
 * index. It also tests membership. FloorDetector builds these ranges as the angle and distance
 * axes of its Hough transforms.
 */
using System;
using System.Runtime.CompilerServices;

namespace velveMex
{
    public struct DiscreteRange
    {
        public readonly double Start;
        public readonly double Step;
        public readonly int Count;

        public double Range
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                // This equals End - Start, and it is 0 when Count is 1.
                return (this.Count - 1) * this.Step;
            }
        }

        public double End
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                // End is the last grid value computed from Count, which is not necessarily the end
                // passed to the second constructor.
                return this.Start + (this.Count - 1) * this.Step;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public double IndexToValue(int index)
        {
            return this.Start + this.Step * index;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public double IndexToValue(double subpixelIndex)
        {
            return this.Start + this.Step * subpixelIndex;
        }

        public double this[int index]
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                return this.Start + this.Step * index;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int ValueToNearestIndex(double value)
        {
            // Rounds with Math.Round's default to-even rule, so a quotient of 2.5 gives 2. The
            // result is not clamped and may fall outside [0, Count), so check it with IsIndexIn.
            return (int)Math.Round((value - this.Start) / this.Step);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IsIndexIn(int index)
        {
            return index >= 0 && index < this.Count;
        }

        public bool IsInnerIndex(int index)
        {
            // Excludes both the first and the last index, so a range with Count 2 has no inner
            // index.
            return index > 0 && index < this.Count - 1;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IsValueIn(double value, double precision = 1e-6)
        {
            // Inclusive at both grid ends, widened by the precision tolerance on each side.
            return value >= this.Start - precision && value <= this.End + precision;
        }

        public DiscreteRange(double start, double step, int count)
        {
            this.Start = start;
            this.Step = step;
            this.Count = count;
        }

        public DiscreteRange(double start, double end, double step)
        {
            this.Start = start;
            this.Step = step;
            // End is included only when it lies on the grid. For example, start 0, end 1 and step
            // 0.3 give floor(3.33) + 1 = 4 values, 0, 0.3, 0.6 and 0.9. A quotient that rounding
            // pushes just below an integer drops one value.
            this.Count = (int)Math.Floor((end - start) / step) + 1;
        }
    }
}
