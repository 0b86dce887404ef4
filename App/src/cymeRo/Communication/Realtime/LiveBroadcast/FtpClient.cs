using System;
using System.ServiceModel;

namespace cymeRo.Communication.Realtime.LiveBroadcast
{
    /// <summary>
    /// Service contract used by Windows Communication Foundation
    /// </summary>
    [ServiceContract(ProtectionLevel = System.Net.Security.ProtectionLevel.None)]
    internal interface FtpClient
    {
        /// <summary>
        /// Opens a stream of live data for sending.
        /// This operation is called by Studio and handled by Recorder Live.
        /// </summary>
        /// <param name="transferId">Id of a stream to be used in subsequent stream operations.</param>
        /// <returns>A stream of live data was succesfully opened.</returns>
        [OperationContract]
        bool Open(out Guid transferId);

        /// <summary>
        /// (Re)Opens a stream of live data.
        /// This operation is called by Studio and handled by Recorder Live.
        /// </summary>
        /// <param name="transferId">Id of a stream to (re)open.</param>
        /// <returns>The operation succeeded.</returns>
        [OperationContract]
        bool Reopen(Guid transferId);

        /// <summary>
        /// Closes a stream of live data.
        /// This operation is called by Studio and handled by Recorder Live.
        /// </summary>
        /// <param name="transferId">Id of a stream to close.</param>
        /// <returns>The operation succeeded.</returns>
        [OperationContract]
        bool Close(Guid transferId);
    }
}
