/*
 * Shared network settings: a half-second poll interval, a three-second discovery timeout, and UDP
 * bindings that encode text as UTF-8 and send multicast through the given adapter.
 */
using System;

static class NetworkBindings {
    public static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(0.5);
    public static readonly TimeSpan DiscoveryTimeout = TimeSpan.FromSeconds(3);

    public static System.ServiceModel.Channels.Binding CreateUdpBinding(cymeRo.Communication.NetworkAdapterInfo adapter) {
        var binding = new System.ServiceModel.UdpBinding() {
            TextEncoding = System.Text.Encoding.UTF8
        };
        binding.MulticastInterfaceId = adapter.Id;
        return binding;
    }
}
