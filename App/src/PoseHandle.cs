using System;

/// <summary>
/// Reference-counted wrapper over a native handle.
/// </summary>
internal sealed partial class PoseHandle
    : IDisposable
    , ISelfCopyable<PoseHandle>
    , IEquatable<PoseHandle>
{

    #region Constructors and Factory

    private readonly RefCountedHandle<NativeHandleWrapper> handle;

    private PoseHandle( NativeHandleWrapper arg )
    {

        // The wrapper is converted into a reference-counted handle, so Dispose on this instance
        // releases one reference rather than the native object outright.
        handle = (RefCountedHandle<NativeHandleWrapper>)arg;

    } // PoseHandle()


    /// <summary>
    /// Creates a new instance of the <see cref="PoseHandle"/> class.
    /// </summary>
    /// <param name="arg">An underlying object to be managed by the new instance.</param>
    /// <returns>A newly created object of the <see cref="PoseHandle"/> class.</returns>
    internal static PoseHandle Wrap( NativeHandleWrapper arg )
    {

        var ret = new PoseHandle( arg );

        return ret;

    } // Wrap ()

    #endregion

    #region Instance Disposal

    /// <summary>
    /// Releases the resources used by the native object.
    /// </summary>
    public void Dispose() => handle.Dispose();


    /// <summary>
    /// Creates a new instance over a copy of the acquired native handle.
    /// </summary>
    /// <returns>A new <see cref="PoseHandle"/> instance.</returns>
    public PoseHandle CloneSelf() => new PoseHandle( handle.Acquire().CloneSelf() );

    #endregion

    #region Handle Access

    /// <summary>
    /// Each access goes through Acquire on the reference-counted handle rather than a cached native
    /// value.
    /// </summary>
    internal NativeHandleWrapper GetCurrent() => handle.Acquire();

    #endregion

    #region Properties

    /// <summary>
    /// Gets the position of the mesh control point.
    /// </summary>
    public Vector3d2 Position
    {

        get
        {
            // The native call reports a status code, and Verify turns a failing status into an
            // error carrying the looked-up message; the position comes back through the out
            // parameter.
            ErrorChecker.Verify( FbxNative.StbtFbxMeshControlPointGetPosition( GetCurrent(), out var ret ), ResourceStrings4.GetString( -194572187 ) );
            return ret;
        }

    }

    #endregion

    #region Methods

    /// <summary>
    /// Copies the control point's blend node indices and gives their count.
    /// </summary>
    private unsafe void ReadUInts( uint[] values, out int count )
        => count = ErrorChecker.ReadArray( GetCurrent(), values, FbxNative.StbtFbxMeshControlPointGetNodeBlendIndices, nameof( FbxNative.StbtFbxMeshControlPointGetNodeBlendIndices ) );

    /// <summary>
    /// Copies the control point's blend weights and gives their count.
    /// </summary>
    private unsafe void ReadDoubles( double[] values, out int count )
        => count = ErrorChecker.ReadArray( GetCurrent(), values, FbxNative.StbtFbxMeshControlPointGetBlendWeights, nameof( FbxNative.StbtFbxMeshControlPointGetBlendWeights ) );

    /// <summary>
    /// Copies the native array of unsigned integers.
    /// </summary>
    /// <returns>Array of <see cref="uint"/> containing the copied values.</returns>
    public uint[] GetUInts()
    {

        // A first call with an empty buffer only asks the native side for the element count; the
        // second call fills a buffer of exactly that size.
        ReadUInts( new uint[0], out var len);

        var ret = new uint[len];
        // With a count of zero the second native call is skipped and an empty array is returned.
        if( ret.Length == 0 )
            return ret;

        ReadUInts( ret, out len );

        return ret;

    } // GetUInts ()


    /// <summary>
    /// Copies the native array of double values.
    /// </summary>
    /// <returns>Array of <see cref="double"/> containing the copied values.</returns>
    public double[] GetDoubles()
    {

        // Same two-pass protocol as GetUInts: query the length with an empty buffer, then copy
        // into an array of that length.
        ReadDoubles( new double[0], out var len );

        var ret = new double[len];
        if( ret.Length == 0 )
            return ret;

        ReadDoubles( ret, out len );

        return ret;

    } // GetDoubles()

    #endregion

    #region Equality Comparison

    /// <summary>
    /// Two instances are equal when their reference-counted handles are equal, which lets separate
    /// wrappers over the same native handle compare equal.
    /// </summary>
    public bool Equals( PoseHandle other ) => other is not null &&
        other.handle.Equals( handle );


    public override bool Equals( object other ) => Equals( other as PoseHandle );


    public override int GetHashCode() => handle.GetHashCode();


    public static bool operator ==( PoseHandle a, PoseHandle b ) =>
        ( a is null ) ? b is null : a.Equals( b );


    public static bool operator !=( PoseHandle a, PoseHandle b ) => !(a == b);

    #endregion

    #region Object Model

    public override string ToString() => handle.ToString();

    #endregion

} // class PoseHandle
