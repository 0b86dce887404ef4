using System;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Xml.Serialization;
using Modes;
using cymeRo.Communication.Realtime.LiveBroadcast;

namespace cymeRo.Communication.Realtime.MainOperations
{
    /// <summary>
    /// Slave status changes during master-slave interaction.
    /// </summary>
    enum SlaveStatus
    {
        /// <summary>
        /// The member order follows the recording and broadcasting sequence; values are implicit,
        /// so inserting a member renumbers the ones after it.
        /// </summary>
        NotConnected,
        Ready,
        RecordingPreparing,
        RecordingPrepared,
        Recording,
        RecordingStopping,
        RecordingStopped,
        BroadcastingPreparing,
        BroadcastingPrepared,
        Broadcasting,

    }

    /// <summary>
    /// Service contract used by Windows Communication Foundation
    /// </summary>
    [ServiceContract(ProtectionLevel = System.Net.Security.ProtectionLevel.None)]
    internal interface ISlaveService
    {
        /// <summary>
        /// Connects to a slave service if an operation originates from a hostName of a studio with which the slave is already connected or
        /// that studio advertising Id matches the provided one (provided hostName is for informational purposes only).
        /// This operation is called by Studio and handled by Recorder Live.
        /// </summary>
        /// <param name="studioHostName">Network name of the studio  trying to connect.</param>
        /// <param name="advertisingId">Advertising Id of the studio trying to connect.</param>
        /// <param name="connectionId">Unique Id of a connection.</param>
        /// <returns>Operation succeeded, slave is connected.</returns>
        [OperationContract]
        bool Connect(String studioHostName, Guid advertisingId, out Guid connectionId);

        /// <summary>
        /// Validates a connection to slave service.
        /// This operation is called by Studio and handled by Recorder Live.
        /// </summary>
        /// <param name="connectionId">Connection Id to validate.</param>
        /// <returns>Connection is valid.</returns>
        [OperationContract]
        bool Reconnect(Guid connectionId);

        /// <summary>
        /// Disconnects from a slave service.
        /// This operation is called by Studio and handled by Recorder Live.
        /// </summary>
        /// <param name="connectionId">Connection Id to disconnect.</param>
        /// <returns>Operation succeeded, slave is disconnected.</returns>
        [OperationContract]
        bool Disconnect(Guid connectionId);

        /// <summary>
        /// Pings a slave service.
        /// This operation is called by Studio and handled by Recorder Live.
        /// </summary>
        /// <param name="connectionId">Connection Id.</param>
        /// <param name="pingData">A collection of ping data specifics.</param>
        /// <returns>Operation succeeded, slave is operational.</returns>
        [OperationContract]
        bool Ping(Guid connectionId, out PingData pingData);

        /// <summary>
        /// Starts preparation of a recording.
        /// This operation is called by Studio and handled by Recorder Live.
        /// </summary>
        /// <param name="connectionId">Connection Id to operate under.</param>
        /// <param name="videoFileName">Video file name for a recording.</param>
        /// <returns>Operation completed successfully.</returns>
        [OperationContract]
        bool PrepareForRecording(Guid connectionId, String videoFileName);

        /// <summary>
        /// Starts a recording.
        /// This operation is called by Studio and handled by Recorder Live.
        /// After this operation and before StopRecording operation completes Studio can stop and start a recording on a slave.
        /// </summary>
        /// <param name="connectionId">Connection Id to operate under.</param>
        /// <param name="startTimeStamp">Timestamp of a time when first frame (key frame) of a recording has been captured.</param>
        /// <returns>Operation completed successfully.</returns>
        [OperationContract]
        bool StartRecording(Guid connectionId, TimeSpan startTimeStamp);

        /// <summary>
        /// Stops a recording.
        /// This operation is called by Studio and handled by Recorder Live.
        /// </summary>
        /// <param name="connectionId">Connection Id to operate under.</param>
        /// <returns>Operation completed successfully.</returns>
        [OperationContract]
        bool StopRecording(Guid connectionId);

        /// <summary>
        /// Starts a live transfer service for a slave.
        /// This operation is called by Studio and handled by Recorder Live.
        /// </summary>
        /// <param name="connectionId">Connection Id to operate under.</param>
        /// <param name="serviceEndPoint">Network endpoint for a transfer (network address of a slave where endpoint will be provided back will be picked up by Studio and provided as an argument to StartBroadcasing).</param>
        /// <returns>Operation completed successfully.</returns>
        [OperationContract]
        bool StartLiveBroadcastService(Guid connectionId, out IPEndPoint serviceEndPoint);

        /// <summary>
        /// Resets slave to prepare for a next recording.
        /// This operation is called by Studio and handled by Recorder Live.
        /// </summary>
        /// <param name="connectionId">Connection Id to operate under.</param>
        /// <returns>Operation completed successfully.</returns>
        [OperationContract]
        bool Reset(Guid connectionId);

        /// <summary>
        /// Starts operations required for a slave to be able to broadcast live data.
        /// This operation is called by Studio and handled by Recorder Live.
        /// </summary>
        /// <param name="connectionId">Connection Id to operate under.</param>
        /// <param name="errorMessage">An error message in a case of failure.</param>
        /// <returns>Operation completed successfully.</returns>
        [OperationContract]
        bool PrepareForBroadcasting(Guid connectionId, out String errorMessage);

        /// <summary>
        /// Starts live broadcasting for a slave.
        /// This operation is called by Studio and handled by Recorder Live.
        /// </summary>
        /// <param name="connectionId">Connection Id to operate under.</param>
        /// <param name="startTimeStamp">Timestamp of a time for which live data should be broadcast.</param>
        /// <param name="cameraOrientations">Camera orientations (Extrinsics).</param>
        /// <returns>Operation completed successfully.</returns>
        [OperationContract]
        bool StartBroadcasting(Guid connectionId, TimeSpan startTimeStamp, CameraOrientationData[] cameraOrientations, float actorHeight);

        /// <summary>
        /// Stops live broadcasting for a slave.
        /// This operation is called by Studio and handled by Recorder Live.
        /// </summary>
        /// <param name="connectionId">Connection Id to operate under.</param>
        /// <returns>Operation completed successfully.</returns>
        [OperationContract]
        bool StopBroadcasting(Guid connectionId);
    }
}
