namespace cymeRo.Communication.AdvertisingAndDiscovery
{
    /// <summary>
    /// A hello that announces one host's information on one network adapter, to the address that
    /// the discoverers listen on.
    /// </summary>
    internal sealed class HelloRequest<TInfo> where TInfo : INetworkInfo
    {
        private readonly NetworkAdapterInfo networkAdapter;
        private readonly string address;
        private readonly TInfo info;

        public HelloRequest(NetworkAdapterInfo networkAdapter, string address, TInfo info)
        {
            this.networkAdapter = networkAdapter;
            this.address = address;
            this.info = info;
        }
    }
}
