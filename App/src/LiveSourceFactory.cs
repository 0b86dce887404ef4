/*
 * Builds the network announcement for a live source and the monitor that discovers such sources,
 * both using the same service type string. The announcement carries the local machine name, an
 * endpoint from the adapter's address and the given port, and protocol version 1.7.
 * IsCurrentVersion compares Version objects exactly, so 1.7.0 does not match 1.7, whose build part
 * is unset.
 */
using System;
using System.Net;
using cytaRia;
using cymeRo.Communication;
using cymeRo.Communication.Realtime;
using cymeRo.Communication.AdvertisingAndDiscovery;

internal static class LiveSourceFactory
{
	public static HelloRequest<LiveSourceInfo> CreateLiveSource(Guid sourceId, NetworkAdapterInfo adapter, int port, int sensorKind, int width, int height, bool isMaster, int frameRate, Guid? sessionId, int? deviceIndex)
	{
		LiveSourceInfo value = new LiveSourceInfo(sourceId, NetworkPortFinder.GetMachineName(), new IPEndPoint(adapter.IPAddress, port), sensorKind, width, height, isMaster, frameRate, sessionId, deviceIndex, LiveSourceFactory.ProtocolVersion);
		return new HelloRequest<LiveSourceInfo>(adapter, LiveSourceFactory.ServiceType, value);
	}

	public static LiveSourceMonitor<LiveSourceInfo> CreateSourceList(NetworkAdapterInfo[] adapters, IChronometer chronometer)
	{
		return new LiveSourceMonitor<LiveSourceInfo>(adapters, LiveSourceFactory.ServiceType, chronometer);
	}

	public static bool IsCurrentVersion(Version version)
	{
		return version == LiveSourceFactory.ProtocolVersion;
	}

	internal static readonly Version ProtocolVersion = new Version(1, 7);

	private static readonly string ServiceType = ResourceStrings4.GetString(-194576451);
}
