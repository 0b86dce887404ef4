using System;
using System.Configuration;
using System.Net;
using System.Net.Sockets;

internal sealed class BroadcastSender
    : IByteSink
    , IDisposable
{

    private readonly UdpClient client;

    public BroadcastSender( int port )
    {

        client = new UdpClient();

        try
        {

            // Broadcast must be enabled before connecting to the broadcast address, or the socket
            // refuses the endpoint.
            client.EnableBroadcast = true;

            var remote_ep = new IPEndPoint( GetDestination(), port );

            // Connecting fixes the default destination, so Write can send without naming an
            // endpoint.
            client.Connect( remote_ep );

        }
        catch
        {
            // If setup fails, the socket is released before the exception is rethrown, because no
            // constructed object will exist to dispose it.
            client.Dispose();
            throw;
        }

    } // BroadcastSender ()


    /// <summary>
    /// The address the stream goes to is the setting "AnimationStreamingAddress"; without it the
    /// stream stays on this machine.
    /// </summary>
    private static IPAddress GetDestination()
    {
        string address = ConfigurationManager.AppSettings[ "AnimationStreamingAddress" ];
        return string.IsNullOrEmpty( address ) ? IPAddress.Loopback : IPAddress.Parse( address );
    }


    public void Dispose() => client.Dispose();


    public void Write( byte[] data, int count ) => client.Send( data, count );

} // class BroadcastSender
