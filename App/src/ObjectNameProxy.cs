/*
 * Describes a BVH or extended BVH5 export target. Most probe and source queries are forwarded to
 * an invoker obtained from ResourceLoader, which receives a string key, this object and the call's
 * arguments. The name, extension, index and notes are computed locally from the BVH5 flag.
 */
#region using

using System.Windows;
using zalleLixMath;
using evveTix;
using evveTix.CharacterAnimation;
using evveTix.Graphics2D;
using evveTix.Kinematics;
using evveTix.ModelData;
using evveTix.ModelData.St.Bontone;
using evveTix.Render;
using evveTix.Sensors;
using evveTix.Skeletons;
using SharpDX;
using SharpDX.Toolkit.Graphics;
using Point = System.Windows.Point;

#endregion

sealed class ObjectNameProxy : IDataProbe, ISource
{
    readonly IProjectStorage m_sr;
    readonly int m_frameIncrement;
    readonly bool m_isBVH5;
    public ObjectNameProxy(IProjectStorage sr, int frameIncrement, bool isBVH5)
    {
        m_sr = sr;
        m_frameIncrement = frameIncrement;
        m_isBVH5 = isBVH5;
    }
    /// <summary>
    /// Every forwarded call goes through here; it fetches the invoker and the resource stream on
    /// each call and returns an untyped result that the caller casts.
    /// </summary>
    static object invoke(string key, params object[] args) => ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), key, args);
    string getExtension() => m_isBVH5 ? ".iPi.bvh" : ".bvh";
    /// <summary>
    /// Yields "BVH files" or "BVH5 files" depending on the flag.
    /// </summary>
    string ISource.Name => "BVH" + (m_isBVH5 ? "5" : "")+" files";
    int ISource.GetIndex() => 0;
    string ISource.GetNotes() => m_isBVH5 ? "BVH5 is an extended exchange format that supports head tracking, muscle force generation and other features." : "BVH is a standard format used by Maya, 3D Studio Max and other 3D modeling and animation tools.";
    AssetDescriptor ISource.GetResult() => (AssetDescriptor)invoke("", this);
    bool ISource.HasValue() => (bool)invoke("", this);
    /// <summary>
    /// The out value travels in the argument array, and slot 2 is read back in finally so the out
    /// parameter is assigned even if the call throws.
    /// </summary>
    bool IDataProbe.TryFindEntry(ExportOptions options, out SemanticVersion version)
    {
        var args = new object[] { this, options, null };
        try
        {
            return (bool)invoke("4LMW,Yd(Jl", args);
        }
        finally
        {
            version = (SemanticVersion)args[2];
        }
    }
    /// <summary>
    /// Uses the same pattern; the slot starts as false, so the bool cast succeeds even if the
    /// invoked code leaves it untouched.
    /// </summary>
    bool IDataProbe.TryVerify(ExportOptions options, out bool verified)
    {
        var args = new object[] { this, options, false };
        try
        {
            return (bool)invoke("Up[Y?Yd(Jp", args);
        }
        finally
        {
            verified = (bool)args[2];
        }
    }
    bool IDataProbe.TryAccept(PlaybackTiming timing) => (bool)invoke("", this, timing);
    bool IDataProbe.TryGetState(out bool state)
    {
        var args = new object[] { this, false };
        try
        {
            return (bool)invoke("@(!GPYd(JV", args);
        }
        finally
        {
            state = (bool)args[1];
        }
    }
    bool IDataProbe.HasIndex(int? index) => (bool)invoke("", this, index);
    bool IDataProbe.IsOpen() => (bool)invoke("", this);
    byte[] IDataProbe.GetPayload() => (byte[])invoke("", this);
    int IDataProbe.GetCount() => (int)invoke("", this);
    public AssetCategory GetInfo() => (AssetCategory)invoke("", this);
}
