/// <summary>
/// Shared timeouts and binding for the TCP service; connect fails quickly while receive allows long
/// replies.
/// </summary>
internal static class NetworkDefaults
{
	public static readonly System.TimeSpan ConnectTimeout = System.TimeSpan.FromSeconds(2.0);
	public static readonly System.TimeSpan ReceiveTimeout = System.TimeSpan.FromSeconds(15.0);
	public static readonly System.TimeSpan SendTimeout = System.TimeSpan.FromSeconds(4.0);
	public static readonly int RetryCount = 2;

	public static string FormatEndpoint(System.Net.IPEndPoint endpoint)
	{
		return string.Format(ResourceStrings4.GetString(-194578599), endpoint);
	}

	/// <summary>
	/// Deflate-compressed binary messages over buffered TCP, so both ends must use this same
	/// binding to talk.
	/// </summary>
	public static System.ServiceModel.Channels.Binding CreateBinding()
	{
		return new System.ServiceModel.Channels.CustomBinding{Elements = {
			new System.ServiceModel.Channels.BinaryMessageEncodingBindingElement{CompressionFormat = System.ServiceModel.Channels.CompressionFormat.Deflate},
			new System.ServiceModel.Channels.TcpTransportBindingElement{TransferMode = System.ServiceModel.TransferMode.Buffered, PortSharingEnabled = false}}};
	}
}
