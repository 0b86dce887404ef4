/// <summary>
/// Connects to an IPEndPoint, then sends skeletons as parallel arrays with a count, and poses.
/// </summary>
internal interface IDataSink
{
    int GetBufferCount();
    void SendSkeleton(string[] names, int[] parents, SharpDX.Vector3[] positions, int count);
    void Connect(System.Net.IPEndPoint endPoint);
    void SubmitPose(evveTix.CharacterAnimation.Pose3D p);
    void SubmitPose(PoseSnapshot2 p);
}
