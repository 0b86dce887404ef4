/*
 * Finds a TCP port at a given address that no listener or local connection end on this machine
 * already uses. It returns the preferred port if that is free, otherwise a random pick from an
 * inclusive range. Every check runs against one snapshot of the system's active listeners and
 * connections.
 */
using System;

static class NetworkPortFinder {
    public static string GetMachineName() {
        return Environment.MachineName;
    }

    public static int FindFreePort(System.Net.IPAddress address, int minPort, int maxPort, int preferredPort) {
        // The snapshot is taken once, so ports opened by others during the search are not seen.
        var properties = System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties();
        var listeners = properties.GetActiveTcpListeners();
        var connections = properties.GetActiveTcpConnections();
        System.Collections.Generic.List<int> candidates;
        // A negative preferredPort skips straight to the range.
        if (preferredPort >= 0 && IsPortAvailable(new System.Net.IPEndPoint(address, preferredPort), listeners, connections)) return preferredPort;
        // The range is inclusive: minPort 5000 and maxPort 5002 give the three candidates 5000,
        // 5001 and 5002.
        candidates = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Range(minPort, maxPort - minPort + 1));
        var random = new Random();
        do {
            var index = random.Next(candidates.Count);
            var port = candidates[index];
            // Removing each tried port means every candidate is checked at most once, in random
            // order.
            candidates.RemoveAt(index);
            if (IsPortAvailable(new System.Net.IPEndPoint(address, port), listeners, connections)) return port;
        } while (candidates.Count > 0);
        // Reached when every port in the range was taken at the time of the snapshot.
        return -1;
    }

    public static bool IsPortAvailable(System.Net.IPEndPoint endpoint) {
        var properties = System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties();
        var listeners = properties.GetActiveTcpListeners();
        var connections = properties.GetActiveTcpConnections();
        return IsPortAvailable(endpoint, listeners, connections);
    }

    static bool IsPortAvailable(System.Net.IPEndPoint endpoint, System.Net.IPEndPoint[] listeners, System.Net.NetworkInformation.TcpConnectionInformation[] connections) {
        // A port counts as taken if an endpoint on the same port, at the same address or where
        // either address is a wildcard, listens or is a connection's local end.
        return !System.Linq.Enumerable.Any(listeners, listener => Overlaps(listener, endpoint)) && !System.Linq.Enumerable.Any(connections, connection => Overlaps(connection.LocalEndPoint, endpoint));
    }

    static bool Overlaps(System.Net.IPEndPoint a, System.Net.IPEndPoint b) {
        if (a == null || b == null || a.Port != b.Port) return false;
        return a.Address.Equals(b.Address) || IsWildcard(a.Address) || IsWildcard(b.Address);
    }

    static bool IsWildcard(System.Net.IPAddress address) {
        return address.Equals(System.Net.IPAddress.Any) || address.Equals(System.Net.IPAddress.IPv6Any);
    }
}
