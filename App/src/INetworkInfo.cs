using System;

/// <summary>
/// ServiceEndPoint carries its own address and port, which need not match IPAddress.
/// </summary>
internal interface INetworkInfo
{
    Guid AdvertisingId { get; }
    string HostName { get; }
    System.Net.IPAddress IPAddress { get; }
    System.Net.IPEndPoint ServiceEndPoint { get; }
}
