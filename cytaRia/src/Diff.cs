/*
 * Computes a diff between two lists as a sequence of Common, Removed and New run lengths. Compare
 * finds the longest contiguous run of equal elements in the current range. It emits sections for
 * the part before that run by recursing, then the run itself as Common, then recurses on the part
 * after it. A range with no shared element yields Removed for all its old elements, then New for
 * all its new ones. Results are produced lazily, so the work happens during enumeration and is
 * repeated on each enumeration.
 */
using System;
using System.Collections.Generic;

namespace cytaRia
{
	public static class Diff
	{
		#region Inner Classes

		public enum ChangeKind
		{
			Common, // i.e. no changes
			New,
			Removed
		}

		/// <summary>
		/// Carries no positions; Common and Removed lengths advance the old index, Common and New
		/// lengths advance the new index.
		/// </summary>
		public struct Section
		{
			public readonly ChangeKind ChangeKind;
			public readonly int Length;

			public Section( ChangeKind changeKind, int length )
			{
				this.ChangeKind = changeKind;
				this.Length = length;
			}

			public override string ToString()
			{
				return string.Format( "{0}({1})", this.ChangeKind, this.Length );
			}
		}

		private struct LongestCommonSequence
		{
			public readonly int OldIndex;
			public readonly int NewIndex;
			public readonly int Length;

			public LongestCommonSequence( int oldIndex, int newIndex, int length )
			{
				this.OldIndex = oldIndex;
				this.NewIndex = newIndex;
				this.Length = length;
			}

			public bool IsEmpty
			{
				get { return this.Length == 0; }
			}

			/// <summary>
			/// The default instance has Length 0, so IsEmpty is true until a match is found.
			/// </summary>
			public static readonly LongestCommonSequence Empty = new LongestCommonSequence();
		}

		#endregion

		public static IEnumerable< Section > Compare< T >( IList< T > oldCollection, IList< T > newCollection )
			where T : IEquatable< T >
		{
			return Compare( oldCollection, 0, oldCollection.Count, newCollection, 0, newCollection.Count );
		}

		/// <summary>
		/// Works on the ranges [oldIndex, oldIndex + oldLength) and [newIndex, newIndex +
		/// newLength). Example: old "abcd" and new "xbcy" share "bc" at 1/1, giving Removed(1),
		/// New(1), Common(2), Removed(1), New(1).
		/// </summary>
		public static IEnumerable< Section > Compare< T >( IList< T > oldCollection, int oldIndex, int oldLength, IList< T > newCollection, int newIndex, int newLength )
			where T : IEquatable< T >
		{
			int oldEnd = oldIndex + oldLength;
			int newEnd = newIndex + newLength;

			LongestCommonSequence lcs = FindLongestCommonSequence( oldCollection, oldIndex, oldEnd, newCollection, newIndex, newEnd );
			if( !lcs.IsEmpty )
			{
				int oldSubsequenceLengthBeforeLcs = lcs.OldIndex - oldIndex;
				int newSubsequenceLengthBeforeLcs = lcs.NewIndex - newIndex;
				IEnumerable< Section > sectionsBeforeCommon = Compare( oldCollection, oldIndex, oldSubsequenceLengthBeforeLcs, newCollection, newIndex, newSubsequenceLengthBeforeLcs );
				foreach( Section section in sectionsBeforeCommon )
				{
					yield return section;
				}

				yield return new Section( ChangeKind.Common, lcs.Length );

				int oldStartAfterLcs = lcs.OldIndex + lcs.Length;
				int oldLengthAfterLcs = oldEnd - oldStartAfterLcs;
				int newStartAfterLcs = lcs.NewIndex + lcs.Length;
				int newLengthAfterLcs = newEnd - newStartAfterLcs;
				IEnumerable< Section > sectionsAfterCommon = Compare( oldCollection, oldStartAfterLcs, oldLengthAfterLcs, newCollection, newStartAfterLcs, newLengthAfterLcs );
				foreach( Section section in sectionsAfterCommon )
				{
					yield return section;
				}
			}
			else
			{
				// Empty ranges emit nothing, so the recursion ends without zero-length sections.
				if( oldLength > 0 )
				{
					yield return new Section( ChangeKind.Removed, oldLength );
				}
				if( newLength > 0 )
				{
					yield return new Section( ChangeKind.New, newLength );
				}
			}
		}

		/// <summary>
		/// Brute-force search: every pair of equal positions starts a run that CountEqual measures.
		/// Only a strictly longer run replaces the current one, so ties go to the earliest old
		/// position, then the earliest new position.
		/// </summary>
		private static LongestCommonSequence FindLongestCommonSequence< T >( IList< T > oldCollection, int oldStart, int oldEnd, IList< T > newCollection, int newStart, int newEnd )
			where T : IEquatable< T >
		{
			LongestCommonSequence lcs = LongestCommonSequence.Empty;

			for( int i = oldStart; i < oldEnd; ++i )
			{
				for( int j = newStart; j < newEnd; ++j )
				{
					if( Equals( oldCollection[ i ], newCollection[ j ] ) )
					{
						int length = CountEqual( oldCollection, i, oldEnd, newCollection, j, newEnd );
						if( length > lcs.Length )
						{
							lcs = new LongestCommonSequence( i, j, length );
						}
					}
				}
			}

			return lcs;
		}

		/// <summary>
		/// Advances both indices in lockstep and stops at the first mismatch or at either range
		/// end.
		/// </summary>
		private static int CountEqual< T >( IList< T > oldCollection, int oldIndex, int oldEnd, IList< T > newCollection, int newIndex, int newEnd )
			where T : IEquatable< T >
		{
			int length = 0;
			while( oldIndex < oldEnd && newIndex < newEnd )
			{
				if( Equals( oldCollection[ oldIndex ], newCollection[ newIndex ] ) == false )
				{
					break;
				}

				oldIndex += 1;
				newIndex += 1;
				length += 1;
			}

			return length;
		}

		/// <summary>
		/// Picked by overload resolution over object.Equals inside this class. Two nulls are equal
		/// and a null left never equals a non-null right; otherwise IEquatable&lt;T&gt;.Equals
		/// decides.
		/// </summary>
		private static bool Equals< T >( T left, T right )
			where T : IEquatable< T >
		{
			if((object)left == null )
			{
				return (object)right == null;
			}

			return left.Equals( right );
		}
	}
}
