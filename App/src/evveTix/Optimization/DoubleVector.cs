using System;
using System.Text;


using System.Collections;

namespace evveTix.Optimization
{
	/// <summary>
	/// Represents an array of <see cref="double"/> as Vector.
	/// </summary>
	[Serializable]
	public sealed class DoubleVector : ICloneable, IFormattable, IEnumerable, ICollection, IList {
		/// <summary>
		/// GetArray hands this array out without copying. Add, Insert and RemoveAt replace it, so
		/// an array fetched earlier no longer follows the vector after those calls.
		/// </summary>
		internal double[] data;

		/// <summary>
		/// Creates a new instance of vector with the specified length.
		/// </summary>
		/// <param name="length">Length of the vector to create.</param>
		public DoubleVector( int length ) {
			// Length must be at least 1 here. The array and IList constructors accept empty input
			// and produce a zero-length vector.
			if ( length < 1 ) throw new ArgumentException( Resources.ERROR_LengthMustBePositive, Resources.PARAM_Length );
			data = new double[ length ];
		}

		/// <summary>
		/// Creates a new instance of vector with the specified length and specified value assigned to all items.
		/// </summary>
		/// <param name="length">Length of the vector.</param>
		/// <param name="value">Value to assign to all items in the vector.</param>
		public DoubleVector( int length, double value ) {
			if ( length < 1 ) throw new ArgumentException( Resources.ERROR_LengthMustBePositive, Resources.PARAM_Length );
			data = new double[ length ];
			for ( int i = 0; i < data.Length; i++ ) data[ i ] = value;
		}

		/// <summary>
		/// Creates a new instance of vector using the specified array of items.
		/// </summary>
		/// <param name="items">Array of items to initialize vector.</param>
		public DoubleVector( double[] items ) {
			if ( items == null ) throw new ArgumentNullException( Resources.PARAM_Items );
			data = new double[ items.Length ];
			// Items are copied, so later changes to the caller's array do not reach this vector.
			for ( int i = 0; i < items.Length; i++ ) data[ i ] = items[ i ];
		}

		/// <summary>
		/// Creates a new instance of vector using the specified array of items.
		/// </summary>
		/// <param name="items">Array of items to initialize vector.</param>
		public DoubleVector( IList items ) {
			if ( items == null ) throw new ArgumentNullException( Resources.PARAM_Items );
			data = new double[ items.Count ];
			// Each item is unboxed straight to double, so a boxed int or float throws
			// InvalidCastException.
			for ( int i = 0; i < items.Count; i++ ) data[ i ] = (double) items[ i ];
		}

		public DoubleVector( DoubleVector vec ) {
			if ( vec == null ) throw new ArgumentNullException( Resources.PARAM_Vec );
			data = new double[ vec.data.Length ];
			Array.Copy( vec.data, 0, data, 0, data.Length );
		}
		#region Properties
		/// <summary>
		/// Gets the length of the vector.
		/// </summary>
		public int Length( ) {
			return data.Length;
		}

		/// <summary>
		/// Gets or sets reference to the item by the specified index.
		/// </summary>
		public double this[int index] {
			get { return data[ index ]; }
			set { data[ index ] = value; }
		}
		#endregion

		#region Standard methods
		/// <summary>
		/// Indicates whether the current object is equal to another object of the same type.
		/// </summary>
		/// <param name="obj">An object to compare with this object.</param>
		/// <returns></returns>
		public override bool Equals(object obj) {
			DoubleVector dv = obj as DoubleVector;
			if ( dv == null ) return false;
			if ( data.Length != dv.data.Length ) return false;
			// Items are compared exactly with !=. A NaN item never equals anything, so such a
			// vector is not equal to itself, while 0.0 and -0.0 compare equal.
			for ( int i = 0; i < data.Length; i++ ) if ( data[ i ] != dv.data[ i ] ) return false;
			return true;
		}

		/// <summary>
		/// Serves as a hash function for a particular type.
		/// </summary>
		/// <returns>A hash code for the current object.</returns>
		public override int GetHashCode( ) {
			// The hash is the L2 norm truncated to int, and it depends only on the contents, so
			// equal vectors hash alike. For example, {3, 4} hashes to 5, and every vector with
			// norm below 1 hashes to 0.
			return (int) Magnitude( );
		}
		#endregion

		/// <summary>
		/// Gets internal array of items.
		/// </summary>
		/// <returns></returns>
		public double[] GetArray( ) {
			// This is the live internal array, so writes through it change the vector.
			return data;
		}

		/// <summary>
		/// Gets copy of internal array of items.
		/// </summary>
		/// <returns>Copy of internal array of items.</returns>
		public double[] CopyToArray( ) {
			double[] copy = new double[ data.Length ];
			Array.Copy( data, copy, data.Length );
			return copy;
		}

		/// <summary>
		/// Both ends are inclusive, and each must lie in [0, Length-1] with start &lt;= end. For
		/// example, Slice(1, 3) on a length-5 vector returns the 3 items at indices 1, 2 and 3.
		/// </summary>
		public DoubleVector Slice( int startIndex, int endIndex ) {
			if ( startIndex > endIndex ) {
				throw new ArgumentException( Resources.ERROR_InvalidRange );
			}
			if ( startIndex < 0 || endIndex < 0 ||
				startIndex >= this.Length( ) || endIndex >= Length( ) ) {
				throw new ArgumentException(Resources.ERROR_InvalidRange);
			}
			int subLength = endIndex - startIndex + 1;
			DoubleVector res = new DoubleVector(subLength);
			for ( int i = 0; i < subLength; ++i ) {
				res[i] = this[i + startIndex];
			}
			return res;
		}

		/// <summary>
		/// Performs implicit conversion of float array to <see cref="DoubleVector"/>.
		/// </summary>
		/// <param name="arr"><see cref="float"/> array to convert.</param>
		/// <returns>Instance of <see cref="DoubleVector"/> with the corresponding data.</returns>
		public static implicit operator DoubleVector(float[] arr) {
			// A null array maps to null rather than throwing. Array.Copy widens each float to
			// double.
			if ( arr == null ) return null;
			DoubleVector res = new DoubleVector( new double[ arr.Length ] );
			Array.Copy( arr, res.data, arr.Length );
			return res;
		}

		/// <summary>
		/// Converts float array into <see cref="DoubleVector"/>.
		/// </summary>
		/// <param name="arr"><see cref="float"/> array to convert.</param>
		/// <returns>Instance of <see cref="DoubleVector"/> with the corresponding data.</returns>
        public static DoubleVector FromFloatArray( float[] arr) {
			if ( arr == null ) return null;
			DoubleVector res = new DoubleVector( new double[ arr.Length ] );
			Array.Copy( arr, res.data, arr.Length );
			return res;
		}

		/// <summary>
		/// Performs implicit conversion of double array to <see cref="DoubleVector"/>.
		/// </summary>
		/// <param name="arr"><see cref="double"/> array to convert.</param>
		/// <returns>Instance of <see cref="DoubleVector"/>.</returns>
		public static implicit operator DoubleVector(double[] arr) {
			// A null array reaches the constructor and throws ArgumentNullException, unlike the
			// float[] conversion, which returns null.
			return new DoubleVector( arr );
		}

		/// <summary>
		/// Converts double array into <see cref="DoubleVector"/>.
		/// </summary>
		/// <param name="arr"><see cref="double"/> array to convert.</param>
		/// <returns>Instance of <see cref="DoubleVector"/>.</returns>
        public static DoubleVector FromDoubleArray(double[] arr) {
			return new DoubleVector( arr );
		}

		/// <summary>
		/// Gets the L2 norm of vector.
		/// </summary>
		public double Magnitude( ) {
			double res = 0;
			for ( int i = 0; i < data.Length; i++ ) res += data[ i ] * data[ i ];
			return Math.Sqrt( res );
		}

		/// <summary>
		/// Gets the norm of the vector of the specified power.
		/// </summary>
		/// <param name="power">A value indicating power of the norm. Value 0 indicates maximum norm; a negative value is taken by its absolute value.</param>
		/// <returns></returns>
		public double Norm(double power) {
			// Power 0 selects the maximum norm, and a negative power is replaced by its absolute
			// value. For example, {3, -4} gives Norm(1) = 7, Norm(2) = 5, and Norm(0) =
			// Norm(-inf-like 0) = 4.
			if ( power == 0 ) {
				return MaxAbsValue( );
			}
			if ( power < 0 ) {
				power = -power;
			}
			double res = 0;
			for ( int i = 0; i < data.Length; i++ ) {
				res += Math.Pow( Math.Abs( data[ i ] ), power );
			}

			return Math.Pow( res, 1.0 / power );
		}

		/// <summary>
		/// Gets maximum (according to absolute number) value of the <see cref="DoubleVector"/>.
		/// </summary>
		public double MaxAbsValue( ) {
			// Starting from 0 means the result is never negative.
			double res = 0;
			for ( int i = 0; i < data.Length; i++ ) {
				double tmp = Math.Abs( data[i] );
				if ( tmp > res ) res = tmp;
			}
			return res;
		}

		/// <summary>
		/// Gets sum of all items of the vector.
		/// </summary>
		/// <returns></returns>
		public double Sum( ) {
			double res = 0;
			for ( int i = 0; i < data.Length; i++ ) {
				res += data[i];
			}
			return res;
		}

		/// <summary>
		/// Substracts one vector from another.
		/// </summary>
		/// <param name="v1">First vector.</param>
		/// <param name="v2">Second vector.</param>
		/// <returns>Result of vector substraction.</returns>
		public static DoubleVector operator -(DoubleVector v1, DoubleVector v2) {
			// The result takes v1's length. v2 must be at least that long or indexing throws, and
			// any extra items in v2 are ignored.
			DoubleVector res = new DoubleVector( v1 );
			for ( int i = 0; i < res.Count; i++ ) res.data[ i ] = v1.data[ i ] - v2.data[ i ];
			return res;
		}

		/// <summary>
		/// Adds one vector to another.
		/// </summary>
		/// <param name="v1">First vector.</param>
		/// <param name="v2">Second vector.</param>
		/// <returns>Sum of vectors.</returns>
		public static DoubleVector operator +(DoubleVector v1, DoubleVector v2) {
			DoubleVector res = new DoubleVector( v1 );
			for ( int i = 0; i < res.Count; i++ ) res.data[ i ] = v1.data[ i ] + v2.data[ i ];
			return res;
		}

		/// <summary>
		/// Performs a unary plus operator on the vector.
		/// </summary>
		/// <param name="v">Vector to apply unary plus</param>
		/// <returns>The result of applying unary plus to the vector.</returns>
		public static DoubleVector operator +(DoubleVector v) {
			// This returns the same instance, not a copy, so changing the result changes the
			// operand.
			return v;
		}

		/// <summary>
		/// Multiplies vector by a factor.
		/// </summary>
		/// <param name="m">Factor.</param>
		/// <param name="v">Vector.</param>
		/// <returns>Product of the vector and the specified factor.</returns>
		public static DoubleVector operator *(double m, DoubleVector v) {
			DoubleVector res = new DoubleVector( v );
			for ( int i = 0; i < v.data.Length; i++ ) res.data[ i ] = m * v.data[ i ];
			return res;
		}

		/// <summary>
		/// Multiplies vector by a factor.
		/// </summary>
		/// <param name="m">Factor.</param>
		/// <param name="v">Vector.</param>
		/// <returns>Product of the vector and the specified factor.</returns>
		public static DoubleVector Scale(double m, DoubleVector v) {
			return m * v;
		}

		/// <summary>
		/// Mulitiplies the vector by a factor.
		/// </summary>
		/// <param name="v">Vector to multiply.</param>
		/// <param name="m">Factor.</param>
		/// <returns>Product of the vector by the specified factor.</returns>
		public static DoubleVector operator *(DoubleVector v, double m) {
			return m * v;
		}

		/// <summary>
		/// Divides vector by a factor.
		/// </summary>
		/// <param name="v">Dividend.</param>
		/// <param name="m">Factor.</param>
		/// <returns>Quotient of the vector and the specified factor.</returns>
		public static DoubleVector operator /(DoubleVector v, double m) {
			DoubleVector res = new DoubleVector( v );
			// Division follows IEEE rules, so m = 0 yields infinities or NaN instead of throwing.
			for ( int i = 0; i < v.data.Length; i++ ) res[ i ] = v.data[ i ] / m;
			return res;
		}

		/// <summary>
		/// Divides vector by a factor.
		/// </summary>
		/// <param name="v">Dividend.</param>
		/// <param name="m">Factor.</param>
		/// <returns>Quotient of the vector and the specified factor.</returns>
		public static DoubleVector Divide(DoubleVector v, double m) {
			return v / m;
		}
		#region ICloneable Members
		/// <summary>
		/// Creates a new object that is a copy of the current instance.
		/// </summary>
		/// <returns></returns>
		public DoubleVector Duplicate( ) {
			return new DoubleVector( this );
		}

		object ICloneable.Clone( ) {
			return Duplicate( );
		}
		#endregion

		#region IFormattable Members
		/// <summary>
		/// Gets string representation of the vector.
		/// </summary>
		/// <returns>A <see cref="string"/> that represents the current <see cref="DoubleVector"/>.</returns>
		public override string ToString( ) {
			return ToString( null, null );
		}

		/// <summary>
		/// Gets string representation of the vector.
		/// </summary>
		/// <param name="format">A numeric format string.</param>
		/// <returns>A <see cref="string"/> that represents the current <see cref="DoubleVector"/>.</returns>
		public string ToFormattedString( string format ) {
			return ToString( format, null );
		}

		/// <summary>
		/// Gets string representation of the vector.
		/// </summary>
		/// <param name="provider">An object that supplies culture-specific formatting information.</param>
		/// <returns>A <see cref="string"/> that represents the current <see cref="DoubleVector"/>.</returns>
		public string ToFormattedString( IFormatProvider provider ) {
			return ToString( null, provider );
		}

		/// <summary>
		/// Gets string representation of the vector.
		/// </summary>
		/// <param name="format">A numeric format string.</param>
		/// <param name="provider">An object that supplies culture-specific formatting information.</param>
		/// <returns>A <see cref="string"/> that represents the current <see cref="DoubleVector"/>.</returns>
		public string ToString( string format, IFormatProvider provider ) {
			// Layout is the resource text and the item count, then each item on its own line with
			// no trailing newline. For example, {1, 2} becomes three lines: the header with "2",
			// then "1", then "2".
			StringBuilder s = new StringBuilder( Resources.TEXT_VectorOf );
			s.Append( data.Length ).Append( Environment.NewLine );
			for ( int i = 0; i < data.Length; i++ ) {
				s.Append( data[ i ].ToString( format, provider ) );

				if ( i != data.Length - 1 )
					s.Append(Environment.NewLine);
			}
			return s.ToString( );
		}
		#endregion

		#region IEnumerable Members
		/// <summary>
		/// Returns enumerator of the internal items collection.
		/// </summary>
		/// <returns>Enumerator of the internal items collection.</returns>
		public IEnumerator GetEnumerator( ) {
			return new DoubleVectorEnumerator( this );
		}
		#endregion
		
		#region ICollection Members
		/// <summary>
		/// Gets the number of elemenets contained in the vector.
		/// </summary>
		public int Count {
			get { return Length( ); }
		}

		/// <summary>
		/// The explicit interface members forward to the public ones, so behaviour matches through
		/// either route.
		/// </summary>
		int ICollection.Count {
			get { return Count; }
		}

		/// <summary>
		/// Gets a value indicating whether access to the vector is synchronized (thread-safe).
		/// </summary>
		public bool IsDataSynchronized( ) {
			return data.IsSynchronized;
		}

		bool ICollection.IsSynchronized {
			get { return IsDataSynchronized( ); }
		}

		object ICollection.SyncRoot {
			get { return data.SyncRoot; }
		}

		/// <summary>
		/// Copies the vector elements to an existing one-dimensional array, starting at the specified array index.
		/// </summary>
		/// <param name="array">The one-dimensional array that is the destination of the elements copied from vector.</param>
		/// <param name="index">The zero-based index in array at which copying begins.</param>
		public void CopyDataTo( System.Array array, int index ) {
			data.CopyTo( array, index );
		}

		void ICollection.CopyTo( System.Array array, int index ) {
			CopyDataTo( array, index );
		}
		#endregion
		
		#region IList Members
		/// <summary>
		/// Gets a value indicating whether the <see cref="T:System.Collections.IList"/> has a fixed size.
		/// </summary>
		public bool IsFixedSize {
			// The size is not fixed because Add, Insert and Remove reallocate the array. Each of
			// those calls copies every item.
			get { return false; }
		}

		/// <summary>
		/// Gets a value indicating whether the <see cref="T:System.Collections.IList"/> is read-only.
		/// </summary>
		public bool IsReadOnly {
			get { return false; }
		}

		object IList.this[int index] {
			get { return this[ index ]; }
			set { this[ index ] = (double) value; }
		}

		public int Add( object value ) {
			// The returned index is the old length, which is where the new item lands.
			double[] ndata = new double[ data.Length + 1 ];
			int index = ndata.Length - 1;
			Array.Copy( data, ndata, data.Length );
			ndata[ index ] = (double) value;
			data = ndata;
			return index;
		}

		public void Clear( ) {
			// Length is kept; only the values are reset to 0.
			for ( int i = 0; i < data.Length; i++ ) data[ i ] = 0;
		}

		public bool Contains( object value ) {
			// The value is unboxed to double, so null or a boxed non-double throws instead of
			// returning false.
			for ( int i = 0; i < data.Length; i++ ) if ( data[i] == (double) value ) return true;
			return false;
		}

		public int IndexOf( object value ) {
			for ( int i = 0; i < data.Length; i++ ) if ( data[i] == (double) value ) return i;
			return -1;
		}

		public void Insert( int index, object value ) {
			// Index equal to Length appends at the end.
			if ( index > data.Length ) throw new ArgumentOutOfRangeException( Resources.ERROR_InvalidIndex );
			double[] ndata = new double[ data.Length + 1 ];
			Array.Copy( data, ndata, index );
			ndata[ index ] = (double) value;
			Array.Copy( data, index, ndata, index + 1, data.Length - index );
			data = ndata;
		}

		public void Remove( object value ) {
			int index = IndexOf(value);
			// A value that is not found is ignored, and only the first match is removed.
			if ( index == -1 ) return;
			RemoveAt( index );
		}

		public void RemoveAt( int index ) {
			// Removal can leave a zero-length vector. For example, {1, 2, 3} with RemoveAt(1)
			// becomes {1, 3}.
			if ( index >= data.Length ) throw new ArgumentOutOfRangeException( Resources.ERROR_InvalidIndex );
			double[] ndata = new double[ data.Length - 1 ];
			Array.Copy( data, ndata, index );
			if ( index < data.Length ) Array.Copy( data, index + 1, ndata, index, ndata.Length - index );
			data = ndata;
		}
		#endregion
	}
}
