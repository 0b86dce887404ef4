/*
 * Represents a single IPv4 unicast address on an active, non-loopback network adapter as an
 * immutable value, with equality based on adapter id, address and name. The static All property
 * queries the operating system each time it is read. It returns one instance per adapter-address
 * pair, sorted by adapter name.
 */
using System;
using System.Net.NetworkInformation;
using System.Net;
using System.Linq;
using System.Net.Sockets;



namespace cymeRo.Communication
{
  internal sealed class NetworkAdapterInfo : IEquatable<NetworkAdapterInfo>
  {
    readonly string           id;
    readonly IPAddress        ipAddress;
    /// <summary>
    /// Holds the interface's Name (not NetworkInterface.Description), as set when All builds the
    /// instance.
    /// </summary>
    readonly string           description;
    private NetworkAdapterInfo(string id, IPAddress ipAddress, string description)
    {
      this.id          = id;
      this.ipAddress   = ipAddress;
      this.description = description;
    }
    public string Id                              => this.id;

    public IPAddress IPAddress                    => this.ipAddress;

    public string Description                     => this.description;

    public override string ToString()
    {
      return string.Format(ResourceStrings4.GetString(-194576493), this.Description, this.IPAddress, this.Id);
    }

    public bool Equals(NetworkAdapterInfo other)
    {
      if (other is null)
      {
        return false;
      }

      // Compares all three fields by value, so instances from two separate reads of All can be
      // equal.
      return this.Id == other.Id
             && this.IPAddress.Equals(other.IPAddress)
             && this.Description == other.Description;
    }

    public override bool Equals(object obj)
    {
      return this.Equals(obj as NetworkAdapterInfo);
    }

    public override int GetHashCode()
    {
      return this.Id.GetHashCode()
             ^ this.IPAddress.GetHashCode()
             ^ (this.Description ?? string.Empty).GetHashCode();
    }

    public static bool operator ==(NetworkAdapterInfo left, NetworkAdapterInfo right)
    {
      // Two null operands are equal; a null left with a non-null right is not.
      if (left is null)
      {
        return right is null;
      }

      return left.Equals(right);
    }

    public static bool operator !=(NetworkAdapterInfo left, NetworkAdapterInfo right)
    {
      return !(left == right);
    }

    public static NetworkAdapterInfo[] All
    {
      get
      {
        var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
        // Skips adapters that are down or are the loopback interface.
        var validNetworkInterfaces = networkInterfaces.Where(_ => _.OperationalStatus == OperationalStatus.Up
                                                                  && _.NetworkInterfaceType != NetworkInterfaceType.Loopback);
        // Pairs each adapter with each of its unicast addresses. An adapter with two IPv4
        // addresses therefore yields two entries with the same Id.
        var addressesOfNetworkInterfaces = validNetworkInterfaces.SelectMany(_ => _.GetIPProperties().UnicastAddresses, (networkInterface, networkAddress) => new { NetworkInterface = networkInterface, NetworkAddress = networkAddress });
        // Keeps only IPv4 addresses; IPv6 addresses are dropped here.
        var filteredAddresses = addressesOfNetworkInterfaces.Where(_ => _.NetworkAddress.Address.AddressFamily == AddressFamily.InterNetwork).Select(_ => new { _.NetworkInterface, _.NetworkAddress.Address });
        var results = filteredAddresses.Select(_ => new NetworkAdapterInfo(_.NetworkInterface.Id, _.Address, _.NetworkInterface.Name)).OrderBy(_ => _.Description);
        return results.ToArray();
      }
    }
  }
}
