/// <summary>
/// Each member forwards to a runtime invoker, passing this instance and any arguments, and casts
/// the returned object to the declared type.
/// </summary>
internal sealed class ScriptObjectProxy2
    : IInputDevice
    , ISource
{

    private readonly IProjectStorage storage;

    public ScriptObjectProxy2( IProjectStorage mp ) => storage = mp;


    #region ISource Members

    /// <summary>
    /// The cast is unchecked, so a null or differently typed result from the invoker throws here.
    /// </summary>
    string ISource.Name => (string)ResourceLoader.GetInvoker().Invoke( ResourceLoader.GetResourceStream(), "5.%c-Yd(Ji", new object[] { this } );

    int ISource.GetIndex() => (int)ResourceLoader.GetInvoker().Invoke( ResourceLoader.GetResourceStream(), "#dh%LYd(JI", new object[] { this } );

    string ISource.GetDescription() => (string)ResourceLoader.GetInvoker().Invoke( ResourceLoader.GetResourceStream(), ">I:iJYd(Jk", new object[] { this } );

    AssetDescriptor ISource.GetResult() => (AssetDescriptor)ResourceLoader.GetInvoker().Invoke( ResourceLoader.GetResourceStream(), "f!MlpYd(JN", new object[] { this } );

    bool ISource.HasValue() => (bool)ResourceLoader.GetInvoker().Invoke( ResourceLoader.GetResourceStream(), "PI.d-Yd(JR", new object[] { this } );

    [System.Runtime.CompilerServices.SpecialName]
    public AssetCategory GetInfo() => (AssetCategory)ResourceLoader.GetInvoker().Invoke( ResourceLoader.GetResourceStream(), "rO')CYd(Ki", new object[] { this } );

    #endregion


    #region IInputDevice Members

    /// <summary>
    /// The playback timing is passed after this instance, in the same argument array.
    /// </summary>
    bool IInputDevice.WasKeyPressed( PlaybackTiming timing ) => (bool)ResourceLoader.GetInvoker().Invoke( ResourceLoader.GetResourceStream(), "*jrGcYd(Kr", new object[] { this, timing } );

    bool IInputDevice.IsKeyUp( PlaybackTiming timing ) => (bool)ResourceLoader.GetInvoker().Invoke( ResourceLoader.GetResourceStream(), "H*t)iYd(L%", new object[] { this, timing } );

    bool IInputDevice.IsKeyDown( PlaybackTiming timing ) => (bool)ResourceLoader.GetInvoker().Invoke( ResourceLoader.GetResourceStream(), "P-qa-Yd(Kh", new object[] { this, timing } );

    bool IInputDevice.IsConnected() => (bool)ResourceLoader.GetInvoker().Invoke( ResourceLoader.GetResourceStream(), "+gnbfYd(LA", new object[] { this } );

    bool IInputDevice.IsAvailable() => (bool)ResourceLoader.GetInvoker().Invoke( ResourceLoader.GetResourceStream(), "m^9L4Yd(L/", new object[] { this } );

    string IInputDevice.GetDeviceName() => (string)ResourceLoader.GetInvoker().Invoke( ResourceLoader.GetResourceStream(), "<4'*CYd(J`", new object[] { this } );

    #endregion
}
