/// <summary>
/// Controls a live capture source: connecting and disconnecting, status and latency, resolving an
/// endpoint from a host name and advertising id, preparing and stopping broadcasts with transforms
/// and actor height, recording to a named video file, and setting a label.
/// </summary>
internal interface ILiveSource
{
    cymeRo.Communication.Realtime.MainOperations.LiveSourceStatus Status { get; }
    float GetLatency();
    System.Net.IPEndPoint GetEndPoint(string hostName, System.Guid advertisingId);
    void Connect();
    void Disconnect();
    bool TryPrepareBroadcast(bool lowResolution, System.TimeSpan? suggestedTimeShift, out System.TimeSpan resultTimeShift, out string errorMessage);
    void SetTransforms(TransformTriple[] transforms, float actorHeight);
    void StopBroadcast();
    void PrepareRecording(string videoFileName, string recordingId);
    void StartRecording();
    void StopRecording();
    void SetLabel(string label);
}
