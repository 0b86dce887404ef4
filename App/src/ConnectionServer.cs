/*
 * Listens on a TCP port of one network adapter and keeps the first client that connects, exposing
 * its network stream to callers. TryStart picks and binds a port, then hands the listener to a
 * background task. That task waits for a client, stores the client and its stream and starts the
 * clock under ioLock, and then raises the connected event. Reads of the shared client, stream and
 * endpoint take ioLock, as does Dispose, which closes the client, stream and listener and resets
 * the clock. Handlers are added and removed without the lock, through a compare-and-swap loop.
 */
using cytaRia;
using System;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Diagnostics;
using System.Threading.Tasks;
using cymeRo.Communication;

internal sealed class ConnectionServer : IDisposable {

    private static readonly TraceWriter writer = new TraceWriter(ResourceStrings4.GetString(-194578909));
    /// <summary>
    /// Guards listener, gateClient, stream and endpoint, which the accept task writes while other
    /// threads read them.
    /// </summary>
    private readonly object ioLock = new object();
    /// <summary>
    /// Starts when a client is accepted, so GetElapsed reads zero before any connection and time
    /// since the connection after it.
    /// </summary>
    private readonly Stopwatch clock = new Stopwatch();

    private TcpListener listener;
    private TcpClient gateClient;
    private EventHandler connectedEvent;
    private NetworkStream stream;
    private IPEndPoint endpoint;

    public ConnectionServer() { }

    public void AddConnectedHandler(EventHandler eh) {
        EventHandler handler, ev;

        handler = this.connectedEvent;
        // Builds a combined delegate and publishes it only if the field still holds the value
        // read. If another thread changed the field meanwhile, the loop retries with the new
        // value, so no concurrent add or remove is lost.
        do {
            ev = handler;
            EventHandler note = (EventHandler)Delegate.Combine(ev, eh);
            handler = System.Threading.Interlocked.CompareExchange(ref this.connectedEvent, note, ev);
        } while (handler != ev);
    }

    public void RemoveConnectedHandler(EventHandler eh) {
        EventHandler handler, ev;

        handler = this.connectedEvent;
        // Uses the same retry loop as AddConnectedHandler. Removing a handler that was never added
        // leaves the delegate unchanged, so the first exchange succeeds and the loop ends.
        do {
            ev = handler;
            EventHandler note = (EventHandler)Delegate.Remove(ev, eh);
            handler = System.Threading.Interlocked.CompareExchange(ref this.connectedEvent, note, ev);
        } while (handler != ev);
    }

    public Stream GetStream() {
        lock (this.ioLock) {
            return this.stream;
        }
    }

    public IPEndPoint GetLocalEndPoint() {
        lock (this.ioLock) {
            return this.endpoint;
        }
    }

    public bool HasStream() {
        lock (this.ioLock) {
            return this.stream != null;
        }
    }

    public bool IsClientConnected() {
        lock (this.ioLock) {
            if (this.gateClient != null) {
                return this.gateClient.Connected;
            } else {
                return false;
            }
        }
    }

    public TimeSpan GetElapsed() {
        return this.clock.Elapsed;
    }

    /// <summary>
    /// With tryCount zero or less, the given port is tried exactly once. Otherwise each pass asks
    /// NetworkPortFinder for a free port between 1024 and 49151, passing port along.
    /// </summary>
    public bool TryStart(NetworkAdapterInfo info, int port, int tryCount) {
        writer.Information(ResourceStrings4.GetString(-194577260));

        lock (this.ioLock) {
            var count = tryCount;
            IPEndPoint tmpEndPoint;
            for (; ; ) {
                var number = tryCount <= 0 ? port : NetworkPortFinder.FindFreePort(info.IPAddress, 1024, 49151, port);
                // A negative result from the finder ends the attempt with false.
                if (number < 0) {
                    writer.Error(ResourceStrings4.GetString(-194577919));
                    return false;
                }

                tmpEndPoint = new IPEndPoint(info.IPAddress, number);

                var success = false;
                // Only AddressAlreadyInUse leads to another pass; any other exception is logged
                // and returns false at once.
                try {
                    this.listener = new TcpListener(tmpEndPoint);
                    this.listener.Start();
                    success = true;
                } catch (SocketException se) when (se.SocketErrorCode == SocketError.AddressAlreadyInUse) {
                    writer.Information(ResourceStrings4.GetString(-194578868), tmpEndPoint);
                } catch (Exception ex) {
                    writer.Error(ex, null);
                    return false;
                }

                if (success) {
                    break;
                }

                // Example: tryCount 3 allows three binding passes, and after the third in-use
                // failure count reaches 0 and false is returned. With tryCount 0, the first in-use
                // failure ends the attempt.
                if (!(--count > 0)) {
                    writer.Error(ResourceStrings4.GetString(-194577764), tryCount);
                    return false;
                }
            }

            // endpoint is set only after a successful Start, still under the lock.
            this.endpoint = tmpEndPoint;
            // The accept loop runs on a thread-pool task, so TryStart returns without waiting for
            // a client.
            Task.Run(() => {
                this.AcceptListenRequest(this.listener);
            });
            writer.Information(ResourceStrings4.GetString(-194577702), tmpEndPoint);

        }
        return true;
    }

    /// <summary>
    /// Waits until one client is accepted and logged without a SocketException, then leaves the
    /// loop, so clients connecting after that are not accepted here.
    /// </summary>
    private void AcceptListenRequest(TcpListener tcpListener) {
        while (true) {
            TcpClient client;
            try {
                client = tcpListener.AcceptTcpClient();
                lock (this.ioLock) {
                    this.gateClient = client;
                    this.stream = client.GetStream();
                    this.clock.Start();
                }

                writer.Information(string.Format(ResourceStrings4.GetString(-194578821), tcpListener.LocalEndpoint, client.Client.RemoteEndPoint));

                // Raised after the lock is released, once client and stream are stored, so
                // handlers calling GetStream receive the new stream.
                this.connectedEvent?.Invoke(this, new EventArgs());
            } catch (SocketException) {
                // A SocketException while accepting or logging goes back to waiting instead of
                // ending the task.
                continue;
            }
            break;
        }
    }

    public void Dispose() {
        writer.Information(ResourceStrings4.GetString(-194576601));

        lock (this.ioLock) {
            if (this.gateClient != null) {
                if (this.gateClient.Connected) {
                    // GetLocalEndPoint takes ioLock again on the same thread, and the lock is
                    // reentrant, so this does not block. It runs before endpoint is cleared below,
                    // so it still logs the bound endpoint.
                    writer.Information(ResourceStrings4.GetString(-194578795), this.GetLocalEndPoint());
                }
            }

            this.endpoint = null;

            if (this.gateClient != null) {
                this.gateClient.Close();
                this.gateClient.Dispose();
                this.gateClient = null;
            }

            if (this.stream != null) {
                this.stream.Close();
                this.stream = null;
            }

            if (this.listener != null) {
                this.listener.Stop();
                this.listener = null;
            }

            // Reset stops and zeroes the clock, so GetElapsed reads zero until another client is
            // accepted.
            this.clock.Reset();
        }

        writer.Information(ResourceStrings4.GetString(-194577212));
    }
}
