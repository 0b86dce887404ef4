/*
 * Ping result data contract carrying the live source status and a frames-per-second value.
 */
namespace cymeRo.Communication.Realtime.MainOperations;

[System.Runtime.Serialization.DataContract]
internal struct PingData
{
    [System.Runtime.Serialization.DataMember]
    public LiveSourceStatus LiveSourceStatus;

    [System.Runtime.Serialization.DataMember]
    public float FramesPerSecond;
}
