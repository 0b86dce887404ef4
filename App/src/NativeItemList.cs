/*
 * Presents the node animations of a native animation object as a list of marker handles. The count
 * is read from native code once at construction and then kept in a field; only Add changes it
 * afterwards. The indexer asks native code for the element on every access and wraps the returned
 * handle, so nothing is cached per element. The enumerator walks indices through that indexer.
 */
using System;
using System.Collections;
using System.Collections.Generic;

internal sealed class NativeItemList : IReadOnlyList<MarkerHandle>, IReadOnlyCollection<MarkerHandle>, IEnumerable<MarkerHandle>, IEnumerable
{
	private readonly NativeHandle handle;

	private int count;

	internal NativeItemList(NativeHandle handle)
	{
		this.handle = handle;
		ErrorChecker.Verify(FbxNative.StbtFbxAnimationGetNodeAnimationCount(handle.GetNativeObject(), out UIntPtr length), ResourceStrings4.GetString(-194564699));
		// From here on Count changes only through Add.
		Count = (int)length.ToUInt32();
	}

	public MarkerHandle this[int index]
	{
		get
		{
			// Bounds are checked against the cached count, not the native one.
			if (index < 0 || index >= Count)
			{
				throw new IndexOutOfRangeException();
			}
			nuint index2 = new UIntPtr((uint)index);
			ErrorChecker.Verify(FbxNative.StbtFbxAnimationGetNodeAnimation(handle.GetNativeObject(), index2, out SafeNativeHandle2 element), ResourceStrings4.GetString(-194564646));
			// Each access wraps a freshly fetched native element.
			return MarkerHandle.Wrap(element);
		}
	}

	public int Count
	{
		get
		{
			return count;
		}
		private set
		{
			count = value;
		}
	}

	public IEnumerator<MarkerHandle> GetEnumerator()
	{
		return new NativeItemEnumerator(this);
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return new NativeItemEnumerator(this);
	}

	public void Add(MarkerHandle item)
	{
		if (item is null)
		{
			throw new ArgumentNullException(ResourceStrings4.GetString(-194564614));
		}
		ErrorChecker.Verify(FbxNative.StbtFbxAnimationAddNodeAnimation(handle.GetNativeObject(), item.GetNative()), ResourceStrings4.GetString(-194564619));
		// The cached count is kept in step with the native append.
		Count++;
	}

	private sealed class NativeItemEnumerator : IEnumerator, IEnumerator<MarkerHandle>, IDisposable
	{
		private readonly NativeItemList list;

		/// <summary>
		/// Starts before the first element, so MoveNext must be called before Current.
		/// </summary>
		private int index = -1;

		public NativeItemEnumerator(NativeItemList list)
		{
			this.list = list;
		}

		public void Dispose()
		{
		}

		public MarkerHandle Current
		{
			get
			{
				return list[index];
			}
		}

		object IEnumerator.Current
		{
			get
			{
				return list[index];
			}
		}

		public bool MoveNext()
		{
			index++;
			// Past the last element Current would throw IndexOutOfRangeException through the
			// indexer.
			return index < list.Count;
		}

		public void Reset()
		{
			index = -1;
		}
	}
}
