/*
 * Lists the machine's usable network adapters and gives each one value equality. The All property
 * is the only way to build instances, since the constructor is private. It yields one entry per
 * IPv4 unicast address on every adapter that is up and is not loopback. Two entries count as equal
 * when their id, address and description all match, and the == and != operators use that same
 * test.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace cymeRo.Communication.Realtime
{
    /// <summary>
    /// Multicast network adapter details.
    /// </summary>
    internal sealed class NetworkAdapterInfo : IEquatable<NetworkAdapterInfo>
    {
        private readonly String id;
        private readonly IPAddress ipAddress;
        private readonly String description;

        /// <summary>
        /// Private, so instances come only from the All property.
        /// </summary>
        private NetworkAdapterInfo(String id, IPAddress ipAddress, String description)
        {
            this.id = id;
            this.ipAddress = ipAddress;
            this.description = description;
        }

        /// <summary>
        /// Gets the adapter Id.
        /// </summary>
        public String Id { get { return this.id; } }
        /// <summary>
        /// Gets the IP address of the adapter.
        /// </summary>
        public IPAddress IPAddress { get { return this.ipAddress; } }
        /// <summary>
        /// Gets the adapter user-friendly description.
        /// </summary>
        public String Description { get { return this.description; } }

        public override String ToString()
        {
            return String.Format(Localization.Resources.FormatAdapterNameAndIPString, this.Description, this.IPAddress, this.Id);
        }

        #region IEquatable and Equals/GetHashCode overrides
        public bool Equals(NetworkAdapterInfo other)
        {
            // The cast to object makes this a reference null check and avoids calling the
            // overloaded == operator, which would recurse back into this method.
            if ((object)other == null)
            {
                return false;
            }
            return this.Id == other.Id && this.IPAddress.Equals(other.IPAddress) && this.Description == other.Description;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as NetworkAdapterInfo);
        }

        public override int GetHashCode()
        {
            // Hashes the same three fields that Equals compares, so equal instances give equal
            // hashes. A null Description is hashed as an empty string.
            return this.Id.GetHashCode() ^ this.IPAddress.GetHashCode() ^ (this.Description ?? String.Empty).GetHashCode();
        }
        #endregion

        #region == and != operators
        public static Boolean operator ==(NetworkAdapterInfo left, NetworkAdapterInfo right)
        {
            // If both sides are null the result is true. If only left is null it is false.
            // Otherwise Equals decides, and Equals returns false for a null right side.
            return (object)left != null ? left.Equals(right) : (object)right == null;
        }

        public static Boolean operator !=(NetworkAdapterInfo left, NetworkAdapterInfo right)
        {
            return !(left == right);
        }
        #endregion

        /// <summary>
        /// Returns details about all network adapters, that are conected an have a valid IP.
        /// </summary>
        public static NetworkAdapterInfo[] All
        {
            get
            {
                // Pairs each interface with each of its unicast addresses, then keeps only the
                // IPv4 (InterNetwork) ones. An adapter with two IPv4 addresses and one IPv6
                // address therefore gives two entries. Description is filled from the interface
                // Name, and the list is sorted by it. A new array is built on each read.
                return NetworkInterface.GetAllNetworkInterfaces()
                    .Where(networkInterface => networkInterface.OperationalStatus == OperationalStatus.Up && networkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    .SelectMany(networkInterface => networkInterface.GetIPProperties().UnicastAddresses, (networkInterface, unicastAddress) => new { networkInterface, unicastAddress })
                    .Select(netInterfaceWithAddress => new { NetworkInterface = netInterfaceWithAddress.networkInterface, IPAddress = netInterfaceWithAddress.unicastAddress.Address })
                    .Where(netInterfaceWithAddress => netInterfaceWithAddress.IPAddress.AddressFamily == AddressFamily.InterNetwork)
                    .Select(netInterfaceWithAddress => new NetworkAdapterInfo(netInterfaceWithAddress.NetworkInterface.Id, netInterfaceWithAddress.IPAddress,
                        netInterfaceWithAddress.NetworkInterface.Name))
                    .OrderBy(adapter => adapter.Description)
                    .ToArray();
            }
        }
    }
}
