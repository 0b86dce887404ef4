using System;

internal sealed partial class NativeArrayReader<T> where T : unmanaged
    {
    private readonly MarkerHandle handle;
    private readonly NativeArrayReader<T>.CountDelegate countFunction;
    private readonly string countFunctionName;
    private readonly NativeArrayReader<T>.FillDelegate fillFunction;
    private readonly string fillFunctionName;
    internal NativeArrayReader(MarkerHandle handle, NativeArrayReader<T>.CountDelegate countFunction, string countFunctionName, NativeArrayReader<T>.FillDelegate fillFunction, string fillFunctionName)
        {
        this.handle = handle;
        this.countFunction = countFunction;
        this.countFunctionName = countFunctionName;
        this.fillFunction = fillFunction;
        this.fillFunctionName = fillFunctionName;
        }
    public bool IsEmpty()
        {
        return GetCount() == 0;
        }
    /// <summary>
    /// Passes a null buffer to ask only for the element count. The native side reports
    /// BufferTooSmall for this query, so that result is accepted and other failures go to
    /// ErrorChecker.
    /// </summary>
    public unsafe int GetCount()
        {
        System.UIntPtr count = System.UIntPtr.Zero;
        NativeResult result = countFunction(handle.GetNative(), null, ref count);
        if (result != 0)
            {
            if (result != NativeResult.BufferTooSmall)
                {
                ErrorChecker.Verify(result, countFunctionName);
                }
            }
        // The count is narrowed to int. A native count above int.MaxValue would not fit.
        return (int) count.ToUInt32();
        }
    public T[] ReadArray()
        {
        // An empty result returns a zero-length array without calling the fill function.
        T[] items = new T[GetCount()];
        if (items.Length == 0)
            {
            return items;
            }
        int written;
        ReadBuffer(items, out written);
        return items;
        }
    /// <summary>
    /// Reads the whole array through the native count function, which fills a given buffer.
    /// </summary>
    private unsafe void ReadBuffer(T[] items, out int read)
        {
        nuint count = (nuint)items.Length;
        fixed (T* buffer = items)
            {
            ErrorChecker.Verify(countFunction(handle.GetNative(), buffer, ref count), countFunctionName);
            }
        read = (int)count;
        }
    /// <summary>
    /// Writes the values back to the native channel; a negative count writes the whole array.
    /// </summary>
    public void WriteArray(T[] items, int count)
        {
        if (count >= 0)
            {
            Array.Resize(ref items, count);
            }
        FillBuffer(items, out _);
        }
    /// <summary>
    /// Fills the whole array through the native fill function; the count written is the array's
    /// length.
    /// </summary>
    private unsafe void FillBuffer(T[] items, out int written)
        {
        fixed (T* buffer = items)
            {
            ErrorChecker.Verify(fillFunction(handle.GetNative(), buffer, (nuint)items.Length), fillFunctionName);
            }
        written = items.Length;
        }
    internal unsafe delegate NativeResult FillDelegate(SafeNativeHandle2 handle, T* buffer, nuint capacity);
    internal unsafe delegate NativeResult CountDelegate(
        SafeNativeHandle2 handle, 
        T* buffer, ref nuint count);
    }
