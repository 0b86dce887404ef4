/*
 * Request-reply service contract, with no message protection, for driving a remote live source.
 * Connect returns a connection id and a streaming endpoint, and every later call passes that id to
 * ping, record or broadcast. Each operation reports success as a bool.
 */
namespace cymeRo.Communication.Realtime.MainOperations;

[System.ServiceModel.ServiceContract(ProtectionLevel = System.Net.Security.ProtectionLevel.None)]
internal interface ILiveSourceService
{
    /// <summary>
    /// The connection id returned here is the key taken by every other operation.
    /// </summary>
    [System.ServiceModel.OperationContract]
    bool Connect(string studioHostName, System.Guid advertisingId, out System.Guid connectionId, out System.Net.IPEndPoint streamingServiceEndPoint);

    [System.ServiceModel.OperationContract]
    bool Disconnect(System.Guid connectionId);

    /// <summary>
    /// Status and frame rate come back through the PingData out value.
    /// </summary>
    [System.ServiceModel.OperationContract]
    bool Ping(System.Guid connectionId, out PingData pingData);

    [System.ServiceModel.OperationContract]
    bool PrepareForRecording(System.Guid connectionId, string videoFileName, string recordingId);

    [System.ServiceModel.OperationContract]
    bool StartRecording(System.Guid connectionId);

    [System.ServiceModel.OperationContract]
    bool StopRecording(System.Guid connectionId);

    /// <summary>
    /// A null suggestedTimeShift is allowed; the resulting shift and an error message come back as
    /// out values.
    /// </summary>
    [System.ServiceModel.OperationContract]
    bool PrepareForBroadcasting(System.Guid connectionId, bool lowResolution, System.TimeSpan? suggestedTimeShift, out System.TimeSpan resultTimeShift, out string errorMessage);

    /// <summary>
    /// Takes camera orientations and the actor height along with the connection id.
    /// </summary>
    [System.ServiceModel.OperationContract]
    bool StartBroadcasting(System.Guid connectionId, CameraOrientationData[] cameraOrientations, float actorHeight);

    [System.ServiceModel.OperationContract]
    bool StopBroadcasting(System.Guid connectionId);
}
