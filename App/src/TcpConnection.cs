/*
 * Opens a blocking TCP connection to an endpoint as soon as it is constructed, keeps the client's
 * network stream for callers to use, and shuts the socket down and closes the client and stream on
 * disposal. A separate abstract base class holds a model's parameter array and the lowest loss
 * recorded so far.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using cytaRia;

#nullable enable
internal sealed class TcpConnection : IDisposable
{
  private static readonly TraceWriter Trace = new TraceWriter(ResourceStrings4.GetString(-194578519));
  private readonly IPEndPoint end;
  private readonly ManualResetEvent isConnectedEvent = new ManualResetEvent(false);
  private readonly string remoteName;
  private TcpClient? tcpClient;
  private Stream? stream;

  public TcpConnection(IPEndPoint endpoint, string? remoteName = null)
  {
    this.end = endpoint;
    // The remote name is used only in trace messages; it defaults to the address text.
    this.remoteName = remoteName ?? endpoint.Address.ToString();
    // Connecting inside the constructor means a failed connection throws from the constructor, so
    // no half-built instance reaches the caller.
    this.Connect();
  }

  private void Connect()
  {
    try
    {
      TcpConnection.Trace.Information(ResourceStrings4.GetString(-194578510), new object[2]
      {
        remoteName,
        end.Port
      });
      this.tcpClient = new TcpClient();
      this.tcpClient.Connect(this.end.Address, this.end.Port);
      TcpConnection.Trace.Information(ResourceStrings4.GetString(-194578455), new object[2]
      {
        remoteName,
        end.Port
      });
      this.SetStream(this.tcpClient.GetStream());
      if (this.GetStream() != null)
        return;
      TcpConnection.Trace.Warning(ResourceStrings4.GetString(-194578937));
    }
    catch (Exception ex)
    {
      // On failure, the client is disposed and the stream cleared before the original exception is
      // rethrown.
      DisposableHelper.SafeDispose((object) this.tcpClient);
      this.SetStream(null);
      TcpConnection.Trace.Error(ex, null);
      throw;
    }
  }

  public Stream? GetStream()
  {
    return this.stream;
  }

  private void SetStream(Stream? value)
  {
    this.stream = value;
  }

  public void Dispose()
  {
    TcpConnection.Trace.Information(ResourceStrings4.GetString(-194576601));
    if (this.tcpClient != null)
    {
      // Shutdown throws on a socket that isn't connected, so it runs only while one is.
      if (this.tcpClient.Client.Connected)
      {
        this.tcpClient.Client.Shutdown(SocketShutdown.Both);
        this.tcpClient.Client.Disconnect(true);
      }
      this.tcpClient.Close();
      this.tcpClient.Dispose();
      this.tcpClient = null;
    }
    if (this.GetStream() != null)
    {
      this.GetStream()!.Close();
      this.SetStream(null);
    }
    TcpConnection.Trace.Information(ResourceStrings4.GetString(-194577212));
  }
}

public abstract class ParameterizedModel
{
  private double[]? parameters;
  /// <summary>
  /// Starts at double.MaxValue so the first finite loss compares lower.
  /// </summary>
  public double BestLoss = double.MaxValue;

  public ParameterizedModel()
  {
    // Parameters stay null until a subclass sets them.
    this.SetParameters(null);
  }

  public abstract int GetFeatureCount();

  public abstract int GetOutputCount();

  public abstract bool IsTrained();

  public abstract double[] Evaluate(EvaluationContext context, double[][] inputs);

  public double[]? GetParameters()
  {
    return this.parameters;
  }

  protected void SetParameters(double[]? value)
  {
    this.parameters = value;
  }
}
