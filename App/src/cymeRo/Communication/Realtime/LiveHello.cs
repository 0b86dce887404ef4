using cytaRia;
using System;
using System.Net;
using cymeRo.Communication.AdvertisingAndDiscovery;

namespace cymeRo.Communication.Realtime
{
	/// <summary>
	/// A static class that groups tools for using LiveHello communication.
	/// </summary>
	static class LiveHello
	{
		/// <summary>
		/// The structure version.
		/// </summary>
		internal static readonly Version ProtocolVersion = new Version(1, 4);
		/// <summary>
		/// The contract's full type name serves as the endpoint address, so announcer and
		/// discoverer must agree on it to reach each other.
		/// </summary>
		private static readonly string endpoint = typeof(ILiveHelloService).FullName;

        /// <summary>
		/// Creates a <see cref="HelloRequest{TValue}" /> to advertise the given parameters.
		/// </summary>
		/// <param name = "id">The ID of the live source to be advertised.</param>
		/// <param name = "networkAdapter">The network adapter to use for advertising.</param>
		/// <param name = "streamTcpPortNumber">The real-time streaming port number.</param>
		/// <param name = "streamUdpPortNumber">The advertising port number.</param>
		/// <param name = "userIndex">The user owning this live source.</param>
		/// <param name = "markerNumber">The number of markers seen by this live source.</param>
		/// <param name = "markerConfigurationType">The current marker configuration.</param>
		/// <param name = "groupID">The ID of the group that this host belongs to.</param>
		/// <param name = "groupOrdinal">The ordinal of this host within the group.</param>
		/// <returns>
		/// A new <see cref="HelloRequest{TValue}" />.
		/// </returns>
		public static HelloRequest<LiveSourceInfo> CreateHello(Guid id, NetworkAdapterInfo networkAdapter,
			int streamTcpPortNumber, int streamUdpPortNumber, int userIndex, int markerNumber,
            int markerConfigurationType, Guid? groupID, int? groupOrdinal)
		{
			// The stream endpoint uses this adapter's own address, so a source advertised on
			// several adapters sends a different endpoint on each one.
			var hi = new LiveSourceInfo(id, SourceIds.okq(), new IPEndPoint(networkAdapter.IPAddress, streamTcpPortNumber),
				streamUdpPortNumber, userIndex, markerNumber, markerConfigurationType, groupID, groupOrdinal, ProtocolVersion);

			return new HelloRequest<LiveSourceInfo>(networkAdapter, endpoint, hi);
		}

		/// <summary>
		/// Uses the same endpoint as CreateHello, so it only hears LiveHello announcements.
		/// </summary>
		public static RemoteHostDiscoverer<LiveSourceInfo> CreateDiscoverer(NetworkAdapterInfo[] networkAdapters, IChronometer chronometer)
		{
            return new RemoteHostDiscoverer<LiveSourceInfo>(networkAdapters, endpoint, chronometer);
		}

		public static bool IsProtocolVersion(Version version)
		{
			// Needs an exact match on major and minor alike; version 1.4 only accepts 1.4.
			// Version's == compares by value, and a null argument yields false.
			return version == ProtocolVersion;
		}
	}
}
