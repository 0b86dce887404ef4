/*
 * One-way service contract through which a node announces its network info, sent without message
 * signing or encryption.
 */
namespace cymeRo.Communication.AdvertisingAndDiscovery;

[System.ServiceModel.ServiceContract(ProtectionLevel = System.Net.Security.ProtectionLevel.None)]
internal interface IHelloService<TInfo> where TInfo : INetworkInfo
{
    [System.ServiceModel.OperationContract(IsOneWay = true)]
    void Hello(TInfo slaveInfo);
}
