using System.Net;
using SharpDX;
using evveTix.CharacterAnimation;

/// <summary>
///   Implements a no-op sink. Nothing is sent.
/// </summary>
internal sealed class NullMotionSink : IDataSink
{
    /// <summary>
    /// Shared instance; it holds only the bone count from the last Initialize.
    /// </summary>
    public static readonly NullMotionSink Instance = new NullMotionSink();
    private int mDataLength = 0;

    public int GetBufferCount()
    {
        return mDataLength;
    }

    /// <summary>
    ///   Records the number of bones.
    /// </summary>
    /// <param name="boneNames"></param>
    /// <param name="parentIds"></param>
    /// <param name="offsets"></param>
    public void SendSkeleton(string[] boneNames, int[] parentIds, Vector3[] offsets, int optimizationFlags)
    {
        // Throws if boneNames is null. Calling Initialize again overwrites the count, so the last
        // call wins.
        mDataLength = boneNames.Length;
    }

    /// <summary>
    ///   Perform no-op.
    /// </summary>
    /// <param name="terminateServerEndPoint"></param>
    public void Connect(IPEndPoint terminateServerEndPoint)
    {
    }

    /// <summary>
    ///   Perform no-op.
    /// </summary>
    /// <param name="resultPose"></param>
    public void SubmitPose(Pose3D resultPose)
    {
    }

    /// <summary>
    ///   Perform no-op.
    /// </summary>
    /// <param name="snapshot"></param>
    public void SubmitPose(PoseSnapshot2 snapshot)
    {
    }
}
