namespace cytaRia {
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Ring buffer implementation of generic <see cref="IList{T}"/> interface of fixed capacity.
    /// Its <see cref="Add"/>  operation rotates elements if is presently full,
    /// i.e. the oldest element gets dropped automatically.
    /// </summary>
    /// <typeparam name="T">The type of elements in the ring buffer.</typeparam>
    public sealed class RingBuffer<T> : IList<T> {
        /// <summary>
        /// The buffer containing <see cref="Capacity"/> positions for elements.
        /// Only the <see cref="Count"/> positions preceding <see cref="nextFreeElementIndex"/> (wrapping around) hold meaningful elements.
        /// </summary>
        private readonly T[] buffer;

        /// <summary>
        /// The position within the buffer where the next element should be inserted.
        /// </summary>
        private int nextFreeElementIndex;

        /// <summary>
        /// Number of elements presently stored in the ring buffer.
        /// </summary>
        private int elementCount;

        /// <summary>
        /// Initializes a new ring buffer instance with the given capacity..
        /// </summary>
        /// <param name="capacity">Maximum number of elements that can be stored in the buffer.</param>
        public RingBuffer(int capacity) {
            // The capacity must be positive: zero makes Add fail on the modulo, and a negative
            // value throws here.
            this.buffer = new T[capacity];
        }

        /// <summary>
        /// Maximum number of elements allowed to be stored in the buffer at the same time.
        /// </summary>
        public int Capacity {
            get { return this.buffer.Length; }
        }

        /// <summary>
        /// Gets the number of elements presently stored in the buffer.
        /// </summary>
        public int Count {
            get { return this.elementCount; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is full.
        /// </summary>
        public bool IsFull {
            get { return this.Capacity == this.Count; }
        }

        /// <summary>
        /// Gets a value indicating whether the collection is read-only; always false for <see cref="RingBuffer{T}"/>.
        /// </summary>
        public bool IsReadOnly {
            get { return false; }
        }

        /// <summary>
        /// Essential element of the <see cref="ICollection{T}"/> interface, which can be used as <see cref="Add"/> operation.
        /// If the current collection <see cref="IsFull"/>, it will rotate elements and discard the oldest element,
        /// as a characteristic of the <see cref="RingBuffer{T}"/> class.
        /// </summary>
        /// <param name="data">The data.</param>
        public void Add(T data) {
            this.buffer[this.nextFreeElementIndex] = data;
            // The write index wraps, for example capacity 3 and index 2 gives next index 0.
            this.nextFreeElementIndex = (this.nextFreeElementIndex + 1) % this.buffer.Length;

            // When the buffer is full the count stays at capacity, and the write above has already
            // overwritten the oldest element.
            if (!this.IsFull)
                this.elementCount++;
        }

        /// <summary>
        /// Removes the last element from the collection if it is not empty, otherwise does nothing.
        /// </summary>
        public void RemoveLast() {
            // This moves the index back by one with wraparound, for example from 0 to capacity -
            // 1, and clears that slot so the reference is released.
            this.nextFreeElementIndex = (this.buffer.Length + this.nextFreeElementIndex - 1) % this.buffer.Length;
            this.buffer[this.nextFreeElementIndex] = default(T);
            if (this.elementCount > 0)
                this.elementCount--;
        }

        /// <summary>
        /// Removes the first element from the collection if it is not empty, otherwise does nothing.
        /// </summary>
        public void RemoveFirst() {
            // Dropping the oldest element needs only a smaller count, because the index math
            // counts back from nextFreeElementIndex; the old slot is not cleared.
            if (this.elementCount > 0)
                this.elementCount--;
        }

        /// <summary>
        /// Gets or sets the <see cref="RingBuffer{T}"/> element at the specified index.
        /// It is target for reading and writing of elements.
        /// </summary>
        public T this[int index] {
            get {
                // The oldest element sits count slots before the next free slot; for example
                // capacity 4, next 1 and count 3 put index 0 at position 2.
                var bufferPos = (this.nextFreeElementIndex - this.elementCount + this.buffer.Length + index) % this.buffer.Length;
                return this.buffer[bufferPos];
            }

            set {
                var bufferPos = (this.nextFreeElementIndex - this.elementCount + this.buffer.Length + index) % this.buffer.Length;
                this.buffer[bufferPos] = value;
            }
        }

        /// <summary>
        /// Maps element index to the position in the internal <see cref="buffer"/> field.
        /// </summary>
        /// <param name="index">The index whose buffer position to find.</param>
        /// <returns>Position in the buffer containing the given element index.</returns>
        private int ElementIndexToBufferPosition(int index) {
            return (this.nextFreeElementIndex - this.elementCount + this.buffer.Length + index) % this.buffer.Length;
        }

        /// <summary>
        /// Removes all elements from the collection.
        /// </summary>
        public void Clear() {
            // Slots are not cleared here, so the old references stay reachable until they are
            // overwritten.
            this.nextFreeElementIndex = 0;
            this.elementCount = 0;
        }

        #region Implicit generic IList<> methods and properties

        /// <summary>
        /// Determines the index of a specific item in the <see cref="RingBuffer{T}"/>.
        /// </summary>
        /// <param name="item">The item to search for.</param>
        /// <returns>The index of the item or -1 if not found.</returns>
        /// <remarks>
        /// <see cref="IndexOf"/> is slow, but it doesn't matter,
        /// because the whole purpose of this class is that 
        /// the caller is not interested in this type of access,
        /// to avoid reordering of elements.
        /// </remarks>
        public int IndexOf(T item) {
            var pos = this.ElementIndexToBufferPosition(0);
            for (var i = 0; i < this.elementCount; i++) {
                if (Equals(item, this.buffer[pos]))
                    return i;

                pos++;
                if (pos >= this.buffer.Length)
                    pos -= this.buffer.Length;
            }

            return -1;
        }

        /// <summary>
        /// Instead of this operation, use <see cref="Add"/>, which doesn't require any index.
        /// This operation is not possible in a Ring Buffer, because elements cannot be shifted
        /// indefinitely to the right.
        /// </summary>
        /// <exception cref="NotSupportedException">Always thrown; operation not possible with <see cref="RingBuffer{T}"/>.</exception>
        public void Insert(int index, T item) {
            throw new NotSupportedException();
        }

        /// <summary>
        /// <see cref="RemoveAt"/> might have been possible if implemented by shifting elements,
        /// however this operation would be slow, in general; therefore, client code should use
        /// <see cref="RemoveFirst"/> or <see cref="RemoveLast"/> methods, which are fast.
        /// </summary>
        /// <param name="index">The index of the element to remove; only the first or the last index is supported.</param>
        /// <exception cref="NotSupportedException">Thrown if the index is in the middle of the given collection.</exception>
        public void RemoveAt(int index) {
            // On a one-element buffer index 0 takes the RemoveFirst branch, which leaves that slot
            // uncleared.
            if (index == 0)
                this.RemoveFirst();
            else if (index == Count - 1)
                this.RemoveLast();
            else
                throw new NotSupportedException();
        }

        /// <summary>
        /// Determines whether the <see cref="RingBuffer{T}"/> contains a specific value.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>True if the item is found in the buffer.</returns>
        public bool Contains(T item) {
            return this.IndexOf(item) >= 0;
        }

        /// <summary>
        /// Copies the elements of the <see cref="ICollection{T}"/> to an
        /// <see cref="T:System.Array"/> starting at a particular
        /// <see cref="T:System.Array"/> index.
        /// </summary>
        /// <param name="array">The one-dimensional <see cref="T:System.Array"/> that
        /// is the destination of the elements copied from
        /// <see cref="ICollection{T}"/>. The
        /// <see cref="T:System.Array"/> must have zero-based indocing.
        /// </param>
        /// <param name="arrayIndex">The zero-based index in array at which copying
        /// begins.
        /// </param>
        public void CopyTo(T[] array, int arrayIndex) {
            var pos = this.ElementIndexToBufferPosition(0);
            for (var i = 0; i < this.elementCount; i++) {
                // The caller must provide at least Count slots from arrayIndex on; no bounds check
                // is made before writing.
                array[arrayIndex + i] = this.buffer[pos];

                pos++;
                if (pos >= this.buffer.Length)
                    pos -= this.buffer.Length;
            }
        }

        /// <summary>
        /// Not supported; caller should rather use the <see cref="RemoveFirst"/> or <see cref="RemoveLast"/> methods.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <exception cref="NotSupportedException">Always thrown.</exception>
        public bool Remove(T item) {
            throw new NotSupportedException();
        }
        
        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.Collections.Generic.IEnumerator`1"/> that can be used to iterate through the collection.
        /// </returns>
        /// <remarks>
        /// Elements are returned from the oldest to the newest one, wrapping around the end of the internal buffer.
        /// </remarks>
        public IEnumerator<T> GetEnumerator() {
            var bufferPos = this.ElementIndexToBufferPosition(0);
            for (var i = 0; i < this.elementCount; i++) {
                // Each step reads the live buffer, so changing the buffer while enumerating gives
                // mixed results and no exception.
                yield return this.buffer[bufferPos];

                bufferPos++;
                if (bufferPos >= this.buffer.Length)
                    bufferPos -= this.buffer.Length;
            }
        }

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Collections.IEnumerator"/> object that can be used to iterate through the collection.
        /// </returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return this.GetEnumerator();
        }

        #endregion
    }
}
