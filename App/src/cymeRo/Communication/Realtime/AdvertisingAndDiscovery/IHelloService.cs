using System.ServiceModel;

namespace cymeRo.Communication.Realtime.AdvertisingAndDiscovery
{
    /// <summary>
    /// Service contract used by Windows Communication Foundation
    /// </summary>
    [ServiceContract(ProtectionLevel = System.Net.Security.ProtectionLevel.None)]
    internal interface IHelloService
    {
        /// <summary>
        /// Sends information about a slave.
        /// This operation is called by Recorder Live and handled by Studio host.
        /// </summary>
        /// <param name="slaveInfo">Information about a slave.</param>
        [OperationContract(IsOneWay = true)]
        void Hello(SlaveInfo slaveInfo);
    }
}
