/*
 * Exposes the animations of a native scene as a read-only list, reaching the scene through the
 * document's native handle and FbxNative calls. The count is queried from native code once, in the
 * constructor, and is then kept locally: Add raises it and Clear zeroes it. Items are never stored
 * here; the indexer asks native code for each one and wraps the result, and the enumerator walks
 * indices through that indexer.
 */
using cytaRia;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using SharpDX.Toolkit.Content;
using SharpDX.Toolkit.Graphics;
using Color = SharpDX.Color;
using evveTix.Optics;
using SharpDX;
using SharpDX.Direct3D11;

internal sealed class NativeList : IReadOnlyList<NativeHandle>
{
  readonly SceneDocument document;
  int count;

  internal NativeList(SceneDocument document)
  {
    this.document = document;

    UIntPtr count;
    ErrorChecker.Verify(FbxNative.StbtFbxSceneGetAnimationCount(document.GetNativeHandle(), out count), ResourceStrings4.GetString(-194564353));
    Count = (int)count.ToUInt32();
  }

  public NativeHandle this[int index]
  {
    get
    {
      // Checks against the cached Count, not a fresh native count; index -1 also lands here when
      // Current is read before MoveNext.
      if (index < 0 || index >= Count)
        throw new IndexOutOfRangeException();

      var current = new UIntPtr((uint)index);
      SafeDeviceHandle handle;
      // Every read makes a native lookup, so nothing is cached on this side.
      ErrorChecker.Verify(FbxNative.StbtFbxSceneGetAnimation(document.GetNativeHandle(), current, out handle), ResourceStrings4.GetString(-194565860));
      return NativeHandle.Wrap(handle);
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

  public IEnumerator<NativeHandle> GetEnumerator()
  {
    return new NativeEnumerator(this);
  }
  IEnumerator IEnumerable.GetEnumerator()
  {
    return new NativeEnumerator(this);
  }

  public void Add(NativeHandle item)
  {
    if (item == null)
      throw new ArgumentNullException(ResourceStrings4.GetString(-194565852));

    ErrorChecker.Verify(FbxNative.StbtFbxSceneAddAnimation(document.GetNativeHandle(), item.GetNativeObject()), ResourceStrings4.GetString(-194565825));
    // The cached count only follows animations added through this list.
    Count++;
  }

  public void Clear()
  {
    ErrorChecker.Verify(FbxNative.StbtFbxSceneRemoveAllAnimations(document.GetNativeHandle()), ResourceStrings4.GetString(-194565817));
    Count = 0;
  }

  private sealed class NativeEnumerator : IEnumerator, IEnumerator<NativeHandle>
  {
    readonly NativeList owner;
    int index = -1;

    public NativeEnumerator(NativeList owner)
    {
      this.owner = owner;
    }

    public NativeHandle Current
    {
      get
      {
        return owner[index];
      }
    }
    object IEnumerator.Current
    {
      get
      {
        return owner[index];
      }
    }
    public void Dispose()
    {
    }
    /// <summary>
    /// With Count 2, successive calls give index 0 and 1 (true), then 2 (false).
    /// </summary>
    public bool MoveNext()
    {
      int next = index + 1;
      index = next;
      return next < owner.Count;
    }
    public void Reset()
    {
      // Back to -1 so the next MoveNext starts at index 0.
      index = -1;
    }
  }
}
