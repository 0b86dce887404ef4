static partial class RangeSequences {
    internal sealed partial class ScrambledRangeEnumerator : IEnumerableSource<int>, IClipProvider, IValueSlot<int>, IResettable, ISlot {
        /// <summary>
        /// The three enumerators share these state codes: -2 is a fresh object not yet enumerated,
        /// 0 is ready to start, 1 means a value was just produced, -3 means running with inner
        /// held, and -1 means ended.
        /// </summary>
        int state;
        int current;
        int initialThreadId;
        int seed;
        /// <summary>
        /// Only GetEnumerator reads this, copying it into seed, so changing it later leaves a
        /// running enumerator alone.
        /// </summary>
        public int InitialSeed;
        int remaining;
        IValueSlot<int> inner;

        [System.Diagnostics.DebuggerHidden]
        public ScrambledRangeEnumerator(int initialState) {
            state = initialState;
            // GetEnumerator reuses this object only on this same thread, and only while it is
            // still in state -2.
            initialThreadId = System.Environment.CurrentManagedThreadId;
        }

        bool ISlot.IsEmpty() {
            bool completed = false;
            try {
                switch (state) {
                    case 0:
                        state = -1;
                        // This caps the output at seven values; fewer come out if inner ends
                        // first.
                        remaining = 7;
                        // inner yields seed values when seed is 1 or more, so seed 3 gives three
                        // outputs here, while seed 0 or less lets all seven through.
                        inner = ((IEnumerableSource<int>)new RangeSequences.OffsetRangeEnumerator(-2) { Count = seed }).GetEnumerator();
                        state = -3;
                        break;
                    case 1:
                        state = -3;
                        // remaining was decremented when the last value was produced, so the check
                        // comes before fetching the next one.
                        if (remaining == 0) {
                            ReleaseInner();
                            completed = true;
                            return false;
                        }
                        break;
                    default:
                        completed = true;
                        return false;
                }

                if (inner.IsEmpty()) {
                    // Each output is inner's value XOR seed, XORed again with a fixed constant
                    // when its low two bits are zero, and then with another when its low four bits
                    // are zero.
                    var value = inner.PeekValue() ^ seed;
                    if ((value & 3) == 0) value ^= 2005660044;
                    remaining--;
                    // This test sees the value after the earlier XOR, so swapping the two steps
                    // would change the results.
                    if ((value & 15) == 0) value ^= -1189707964;
                    current = value;
                    state = 1;
                    completed = true;
                    return true;
                }

                ReleaseInner();
                inner = null;
                completed = true;
                return false;
            } finally {
                // Reached only when an exception escapes; the reset releases inner before the
                // exception leaves.
                if (!completed)
                    ((IResettable)this).Reset();
            }
        }

        void ReleaseInner() {
            state = -1;
            // Resetting inner as well means a whole chain of enumerators is released from the
            // outermost one.
            inner?.Reset();
        }

        [System.Diagnostics.DebuggerHidden]
        void IResettable.Reset() {
            // This acts only while inner is held; in other states there is nothing to release.
            if (state == -3 || state == 1)
                ReleaseInner();
        }

        [System.Diagnostics.DebuggerHidden]
        int IValueSlot<int>.PeekValue() {
            return current;
        }

        [System.Diagnostics.DebuggerHidden]
        void ISlot.Clear() {
            throw new System.NotSupportedException();
        }

        [System.Diagnostics.DebuggerHidden]
        object ISlot.PeekValue() {
            return current;
        }

        [System.Diagnostics.DebuggerHidden]
        IValueSlot<int> IEnumerableSource<int>.GetEnumerator() {
            ScrambledRangeEnumerator enumerator;
            // A second GetEnumerator call, or one from another thread, gets a fresh object in
            // state 0, so every enumeration keeps its own state.
            if (state == -2 && initialThreadId == System.Environment.CurrentManagedThreadId) {
                state = 0;
                enumerator = this;
            } else enumerator = new ScrambledRangeEnumerator(0);

            enumerator.seed = InitialSeed;
            return enumerator;
        }

        [System.Diagnostics.DebuggerHidden]
        ISlot IClipProvider.GetAnimationData() {
            return ((IEnumerableSource<int>)this).GetEnumerator();
        }
    }

    internal sealed partial class OffsetRangeEnumerator : IEnumerableSource<int>, IClipProvider, IValueSlot<int>, IResettable, ISlot {
        int state;
        int current;
        int initialThreadId;
        int remaining;
        /// <summary>
        /// This is the number of values produced when it is 1 or more; GetEnumerator copies it into
        /// remaining.
        /// </summary>
        public int Count;
        int previous;
        int value;
        IValueSlot<int> inner;
        /// <summary>
        /// Holds the inner value read at the previous step, so each new value uses it one step
        /// late.
        /// </summary>
        int innerValue;

        [System.Diagnostics.DebuggerHidden]
        public OffsetRangeEnumerator(int initialState) {
            state = initialState;
            initialThreadId = System.Environment.CurrentManagedThreadId;
        }

        bool ISlot.IsEmpty() {
            bool completed = false;
            try {
                switch (state) {
                    case 0:
                        state = -1;
                        previous = 0;
                        value = 1;
                        inner = ((IEnumerableSource<int>)new RangeSequences.PowerOfTwoEnumerator(-2)).GetEnumerator();
                        state = -3;
                        break;
                    case 1:
                        state = -3;
                        // With Count 1 the sequence stops here, right after its first value. With
                        // 0 or less, remaining never reaches zero here, so output lasts as long as
                        // inner, which does not end by itself.
                        remaining--;
                        if (remaining == 0) {
                            ReleaseInner();
                            completed = true;
                            return false;
                        }
                        var last = value;
                        // Because + binds tighter than ^, this is (last + previous + remaining)
                        // XOR (-1358275320 + innerValue).
                        value = last + previous + remaining ^ -1358275320 + innerValue;
                        previous = last;
                        break;
                    default:
                        completed = true;
                        return false;
                }

                if (inner.IsEmpty()) {
                    innerValue = inner.PeekValue();
                    // The first value is always 1, since value starts there.
                    current = value;
                    state = 1;
                    completed = true;
                    return true;
                }

                ReleaseInner();
                inner = null;
                completed = true;
                return false;
            } finally {
                if (!completed)
                    ((IResettable)this).Reset();
            }
        }

        void ReleaseInner() {
            state = -1;
            inner?.Reset();
        }

        [System.Diagnostics.DebuggerHidden]
        void IResettable.Reset() {
            if (state == -3 || state == 1)
                ReleaseInner();
        }

        [System.Diagnostics.DebuggerHidden]
        int IValueSlot<int>.PeekValue() {
            return current;
        }

        [System.Diagnostics.DebuggerHidden]
        void ISlot.Clear() {
            throw new System.NotSupportedException();
        }

        [System.Diagnostics.DebuggerHidden]
        object ISlot.PeekValue() {
            return current;
        }

        [System.Diagnostics.DebuggerHidden]
        IValueSlot<int> IEnumerableSource<int>.GetEnumerator() {
            OffsetRangeEnumerator enumerator;
            if (state == -2 && initialThreadId == System.Environment.CurrentManagedThreadId) {
                state = 0;
                enumerator = this;
            } else enumerator = new OffsetRangeEnumerator(0);

            enumerator.remaining = Count;
            return enumerator;
        }

        [System.Diagnostics.DebuggerHidden]
        ISlot IClipProvider.GetAnimationData() {
            return ((IEnumerableSource<int>)this).GetEnumerator();
        }
    }

    internal sealed class PowerOfTwoEnumerator : IEnumerableSource<int>, IClipProvider, IValueSlot<int>, IResettable, ISlot {
        int state;
        int current;
        int initialThreadId;
        int value;

        [System.Diagnostics.DebuggerHidden]
        public PowerOfTwoEnumerator(int initialState) {
            state = initialState;
            initialThreadId = System.Environment.CurrentManagedThreadId;
        }

        [System.Diagnostics.DebuggerHidden]
        void IResettable.Reset() {
            // Unlike the other two enumerators, Reset returns to state -2. IsEmpty then reports no
            // value, and a later GetEnumerator on the same thread reuses this object from the
            // start.
            state = -2;
        }

        bool ISlot.IsEmpty() {
            switch (state) {
                case 0:
                    state = -1;
                    value = 1;
                    break;
                case 1:
                    state = -1;
                    // Doubles at each step: 1, 2, 4, 8, 16, 32, then 64 is replaced by 5, giving
                    // 5, 10, 20, 40, 80 and so on. 64 never recurs, so the swap happens once.
                    value += value;
                    if (value == 64)
                        value = 5;
                    break;
                default:
                    return false;
            }

            current = value;
            state = 1;
            return true;
        }

        [System.Diagnostics.DebuggerHidden]
        int IValueSlot<int>.PeekValue() {
            return current;
        }

        [System.Diagnostics.DebuggerHidden]
        void ISlot.Clear() {
            throw new System.NotSupportedException();
        }

        [System.Diagnostics.DebuggerHidden]
        object ISlot.PeekValue() {
            return current;
        }

        [System.Diagnostics.DebuggerHidden]
        IValueSlot<int> IEnumerableSource<int>.GetEnumerator() {
            PowerOfTwoEnumerator enumerator;
            if (state == -2 && initialThreadId == System.Environment.CurrentManagedThreadId) {
                state = 0;
                enumerator = this;
            } else enumerator = new PowerOfTwoEnumerator(0);

            // Nothing is copied here, because the sequence depends only on its own state.
            return enumerator;
        }

        [System.Diagnostics.DebuggerHidden]
        ISlot IClipProvider.GetAnimationData() {
            return ((IEnumerableSource<int>)this).GetEnumerator();
        }
    }
}
