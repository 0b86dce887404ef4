/*
 * Exposes an ILiveSource through a WCF service so that one remote client at a time can connect,
 * keep its session alive with pings, and drive recording and broadcasting. TryStart finds a free
 * port on the given adapter's address and opens a ServiceHost around this single instance, and
 * Dispose tears it down. Connect issues a connection Guid and starts a timer. Every later
 * operation must present that Guid, which CheckConnection compares with the stored one before the
 * call is forwarded to the provider. Ping resets a chronometer, and the timer callback disconnects
 * the provider once the time since the last reset exceeds the receive timeout. One lock guards the
 * shared connection state.
 */
using cytaRia;
using cymeRo.Communication;
using cymeRo.Communication.Realtime.MainOperations;
using System;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;

/// <summary>
/// Single instance mode means one object serves every incoming call, so the fields below are shared
/// across concurrent requests, which is why each operation takes m_lock. Exception details are sent
/// back to the client inside faults.
/// </summary>
[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, IncludeExceptionDetailInFaults = true)]
internal sealed class LiveSourceHost : IDisposable, ILiveSourceService
{
    private static readonly TraceWriter g_tw = new TraceWriter(ResourceStrings4.GetString(-194577414));

    /// <summary>
    /// Guards the connection id, chronometer, timer and host; every service operation and the timer
    /// callback take it before touching them.
    /// </summary>
    private readonly object m_lock = new object();

    private readonly ILiveSource m_documentProvider;

    private ServiceHost m_host;

    private System.Threading.Timer m_timer;

    private IPEndPoint m_endpoint;

    /// <summary>
    /// Guid.Empty means no client is connected; Connect sets it, and Disconnect and Dispose clear
    /// it.
    /// </summary>
    private Guid m_connectionId = Guid.Empty;

    /// <summary>
    /// Restarted by Connect and by each accepted Ping; CheckTimeout compares its elapsed value with
    /// the receive timeout.
    /// </summary>
    private IChronometer m_chrono = Chronometers.Zero;

    public LiveSourceHost(ILiveSource documentProvider)
    {
        this.m_documentProvider = documentProvider;
    }

    public static int DefaultPort()
    {
        return 31416;
    }

    /// <summary>
    /// Null until TryStart succeeds and again after Dispose; read without taking the lock.
    /// </summary>
    public IPEndPoint GetEndpoint()
    {
        return this.m_endpoint;
    }

    private void SetEndpoint(IPEndPoint value)
    {
        this.m_endpoint = value;
    }

    /// <summary>
    /// Makes up to three attempts. Each attempt asks NetworkPortFinder for a port between 1024 and
    /// 49151, builds a host whose only endpoint uses the shared binding, and opens it. If the port
    /// is taken between the search and Open, the AddressAlreadyInUseException is logged and another
    /// attempt follows. No free port (a negative result) or any other exception returns false at
    /// once. Only a host that opened is stored.
    /// </summary>
    public bool TryStart(NetworkAdapterInfo adapterInfo)
    {
        LiveSourceHost.g_tw.Information(ResourceStrings4.GetString(-194577260));
        object obj = this.m_lock;
        lock (obj)
        {
            Binding binding = NetworkDefaults.CreateBinding();
            bool flag2 = false;
            // The pre-decrement in the loop test caps the attempts at three: num goes 3→2 and 2→1
            // (loop again), then 1→0 (stop).
            int num = 3;
            ServiceHost serviceHost;
            IPEndPoint iPEndPoint;
            do
            {
                int num2 = NetworkPortFinder.FindFreePort(adapterInfo.IPAddress, 1024, 49151, 31415);
                if (num2 < 0)
                {
                    LiveSourceHost.g_tw.Error(ResourceStrings4.GetString(-194577919));
                    return false;
                }
                iPEndPoint = new IPEndPoint(adapterInfo.IPAddress, num2);
                string connectionString = NetworkDefaults.FormatEndpoint(iPEndPoint);
                // Passing this object, rather than a type, to ServiceHost requires the singleton
                // instance mode declared on the class.
                serviceHost = new ServiceHost(this, new Uri[0]);
                serviceHost.AddServiceEndpoint(typeof(ILiveSourceService), binding, new Uri(connectionString));
                try
                {
                    serviceHost.Open();
                    flag2 = true;
                }
                catch (AddressAlreadyInUseException)
                {
                    LiveSourceHost.g_tw.Information(ResourceStrings4.GetString(-194577846), new object[]
                    {
                        iPEndPoint
                    });
                }
                catch (Exception e)
                {
                    LiveSourceHost.g_tw.Error(e, ResourceStrings4.GetString(-194577798));
                    return false;
                }
                if (flag2)
                {
                    break;
                }
            }
            while (--num > 0);
            // All three attempts hit an address already in use.
            if (!flag2)
            {
                LiveSourceHost.g_tw.Error(ResourceStrings4.GetString(-194577764), new object[]
                {
                    3
                });
                return false;
            }
            this.m_host = serviceHost;
            this.SetEndpoint(iPEndPoint);
            LiveSourceHost.g_tw.Information(ResourceStrings4.GetString(-194577702), new object[]
            {
                iPEndPoint
            });
            return true;
        }
    }

    /// <summary>
    /// Stops the timer and forgets any connection without calling the provider. It then aborts the
    /// host rather than closing it, so calls in progress are not waited for, and clears the
    /// endpoint. Each step checks for null or Empty first, so a second call only logs.
    /// </summary>
    public void Dispose()
    {
        LiveSourceHost.g_tw.Information(ResourceStrings4.GetString(-194576601));
        lock (this.m_lock)
        {
            if (this.m_timer != null)
            {
                this.m_timer.Dispose();
                this.m_timer = null;
            }
            if (this.m_connectionId != Guid.Empty)
            {
                LiveSourceHost.g_tw.Information(ResourceStrings4.GetString(-194577681), new object[]
                {
                    this.m_connectionId
                });
                this.m_connectionId = Guid.Empty;
            }
            if (this.m_host != null)
            {
                try
                {
                    this.m_host.Abort();
                }
                catch (Exception e)
                {
                    // A failure here is logged as a warning so the remaining teardown still runs.
                    LiveSourceHost.g_tw.Warning(e);
                }
                this.m_host = null;
            }
            this.SetEndpoint(null);
        }
        LiveSourceHost.g_tw.Information(ResourceStrings4.GetString(-194577212));
    }

    /// <summary>
    /// Runs on a timer thread every ConnectTimeout. The elapsed time is read under the lock, but
    /// the provider's Disconnect is called after the lock is released. The connection id and timer
    /// are left untouched, so later ticks repeat the check.
    /// </summary>
    private void CheckTimeout(object state)
    {
        bool flag = false;
        lock (this.m_lock)
        {
            if (this.m_chrono.Value > NetworkDefaults.ReceiveTimeout)
            {
                LiveSourceHost.g_tw.Warning(ResourceStrings4.GetString(-194579200));
                flag = true;
            }
        }
        if (flag)
        {
            this.m_documentProvider.Disconnect();
        }
    }

    /// <summary>
    /// Accepts only one client at a time: a stored connection id makes it return false. The
    /// provider is asked for the output endpoint first. If that throws, it returns false with both
    /// outputs empty and no state changed. Otherwise it restarts the chronometer, starts the
    /// timeout timer with first tick and period both ConnectTimeout, and stores the new Guid and
    /// returns it to the caller.
    /// </summary>
    bool ILiveSourceService.Connect(string clientRevision, Guid userId, out Guid connectionId, out IPEndPoint outputEndpoint)
    {
        connectionId = Guid.Empty;
        outputEndpoint = null;
        LiveSourceHost.g_tw.Information(ResourceStrings4.GetString(-194579178), new object[]
        {
            clientRevision,
            userId
        });
        object obj = this.m_lock;
        bool result;
        lock (obj)
        {
            if (this.m_connectionId != Guid.Empty)
            {
                LiveSourceHost.g_tw.Warning(ResourceStrings4.GetString(-194579138));
                result = false;
            }
            else
            {
                try
                {
                    outputEndpoint = this.m_documentProvider.GetEndPoint(clientRevision, userId);
                }
                catch (Exception e)
                {
                    LiveSourceHost.g_tw.Error(e);
                    result = false;
                    return result;
                }
                this.m_chrono = Chronometers.FromNow();
                this.m_timer = new System.Threading.Timer(new System.Threading.TimerCallback(this.CheckTimeout), null, NetworkDefaults.ConnectTimeout, NetworkDefaults.ConnectTimeout);

                connectionId = (this.m_connectionId = Guid.NewGuid());
                result = true;
            }
        }
        return result;
    }

    /// <summary>
    /// After the id is validated, the timer is stopped, then the provider is disconnected. A
    /// provider exception is only logged, and the connection is still cleared and true returned.
    /// </summary>
    bool ILiveSourceService.Disconnect(Guid connectionId)
    {
        LiveSourceHost.g_tw.Information(ResourceStrings4.GetString(-194579064), new object[]
        {
            connectionId
        });
        object obj = this.m_lock;
        bool result;
        lock (obj)
        {
            if (!this.CheckConnection(connectionId, ResourceStrings4.GetString(-194579042)))
            {
                result = false;
            }
            else
            {
                if (this.m_timer != null)
                {
                    this.m_timer.Dispose();
                    this.m_timer = null;
                }
                try
                {
                    this.m_documentProvider.Disconnect();
                }
                catch (Exception e)
                {
                    LiveSourceHost.g_tw.Warning(e);
                }
                this.m_connectionId = Guid.Empty;
                result = true;
            }
        }
        return result;
    }

    bool ILiveSourceService.Ping(Guid sessionId, out PingData pingData)
    {
        // The out parameter gets a default value first, so the early false return still leaves it
        // assigned.
        PingData pingData2 = default(PingData);
        pingData = pingData2;
        lock (this.m_lock)
        {
            if (!this.CheckConnection(sessionId, ResourceStrings4.GetString(-194579025)))
            {
                return false;
            }
            // Restarting the chronometer is what keeps CheckTimeout from disconnecting an active
            // client.
            this.m_chrono = Chronometers.FromNow();
        }
        // The provider values are read after the lock is released.
        pingData.LiveSourceStatus = this.m_documentProvider.Status;
        pingData.FramesPerSecond = this.m_documentProvider.GetLatency();
        return true;
    }

    /// <summary>
    /// Same shape as StartRecording and StopRecording: validate the id under the lock, forward to
    /// the provider, and turn any provider exception into a logged warning and false.
    /// </summary>
    bool ILiveSourceService.PrepareForRecording(Guid connectionId, string outputDir, string outputFilenameToUse)
    {
        LiveSourceHost.g_tw.Information(ResourceStrings4.GetString(-194579014), new object[]
        {
            connectionId,
            outputDir,
            outputFilenameToUse
        });
        object obj = this.m_lock;
        bool result;
        lock (obj)
        {
            if (!this.CheckConnection(connectionId, ResourceStrings4.GetString(-194578989)))
            {
                result = false;
            }
            else
            {
                try
                {
                    this.m_documentProvider.PrepareRecording(outputDir, outputFilenameToUse);
                }
                catch (Exception e)
                {
                    LiveSourceHost.g_tw.Warning(e);
                    result = false;
                    return result;
                }
                result = true;
            }
        }
        return result;
    }

    bool ILiveSourceService.StartRecording(Guid connectionId)
    {
        LiveSourceHost.g_tw.Information(ResourceStrings4.GetString(-194578947), new object[]
        {
            connectionId
        });
        object obj = this.m_lock;
        bool result;
        lock (obj)
        {
            if (!this.CheckConnection(connectionId, ResourceStrings4.GetString(-194579449)))
            {
                result = false;
            }
            else
            {
                try
                {
                    this.m_documentProvider.StartRecording();
                }
                catch (Exception e)
                {
                    LiveSourceHost.g_tw.Warning(e);
                    result = false;
                    return result;
                }
                result = true;
            }
        }
        return result;
    }

    bool ILiveSourceService.StopRecording(Guid connectionId)
    {
        LiveSourceHost.g_tw.Information(ResourceStrings4.GetString(-194579412), new object[]
        {
            connectionId
        });
        object obj = this.m_lock;
        bool result;
        lock (obj)
        {
            if (!this.CheckConnection(connectionId, ResourceStrings4.GetString(-194579403)))
            {
                result = false;
            }
            else
            {
                try
                {
                    this.m_documentProvider.StopRecording();
                }
                catch (Exception e)
                {
                    LiveSourceHost.g_tw.Warning(e);
                    result = false;
                    return result;
                }
                result = true;
            }
        }
        return result;
    }

    /// <summary>
    /// Callers hold m_lock. Guid.Empty is rejected even when no client is connected: with
    /// m_connectionId empty and Guid.Empty passed, the first test is false but the second is true,
    /// so the call fails.
    /// </summary>
    private bool CheckConnection(Guid connectionId, string methodName)
    {
        if (this.m_connectionId != connectionId || connectionId == Guid.Empty)
        {
            LiveSourceHost.g_tw.Warning(ResourceStrings4.GetString(-194579367), new object[]
            {
                methodName,
                this.m_connectionId,
                connectionId
            });
            return false;
        }
        return true;
    }

    /// <summary>
    /// Both out parameters are assigned on every path. With an invalid id the path gets a resource
    /// string. If the provider throws, the path carries the exception message and the duration is
    /// zero. Otherwise the provider's own result and outputs are returned directly.
    /// </summary>
    bool ILiveSourceService.PrepareForBroadcasting(Guid connectionId, bool isRecording, TimeSpan? harvestingInterval, out TimeSpan harvestedSkipDuration, out string broadcastingPathWithSession)
    {
        LiveSourceHost.g_tw.Information(ResourceStrings4.GetString(-194579323), new object[]
        {
            connectionId
        });
        bool result = true;
        lock (this.m_lock)
        {
            if (!this.CheckConnection(connectionId, ResourceStrings4.GetString(-194579289)))
            {
                harvestedSkipDuration = TimeSpan.Zero;
                broadcastingPathWithSession = ResourceStrings4.GetString(-194579260);
                result = false;
            }
            else
            {
                try
                {
                    result = this.m_documentProvider.TryPrepareBroadcast(isRecording, harvestingInterval, out harvestedSkipDuration, out broadcastingPathWithSession);
                    return result;
                }
                catch (Exception e)
                {
                    LiveSourceHost.g_tw.Warning(e);
                    harvestedSkipDuration = TimeSpan.Zero;
                    broadcastingPathWithSession = e.Message;
                    result = false;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Each CameraOrientationData is converted with ToCameraOrientation and the resulting
    /// TransformTriple array is handed to SetTransforms with the error estimate. A null array makes
    /// the LINQ Select throw inside the try, so the call returns false.
    /// </summary>
    bool ILiveSourceService.StartBroadcasting(Guid connectionId, CameraOrientationData[] cameraOrientations, float estimatedStdError)
    {
        LiveSourceHost.g_tw.Information(ResourceStrings4.GetString(-194579231), new object[]
        {
            connectionId
        });
        object obj = this.m_lock;
        bool result;
        lock (obj)
        {
            if (!this.CheckConnection(connectionId, ResourceStrings4.GetString(-194578674)))
            {
                result = false;
            }
            else
            {
                try
                {
                    this.m_documentProvider.SetTransforms((from v in cameraOrientations
                                                           select v.ToCameraOrientation()).ToArray<TransformTriple>(), estimatedStdError);
                }
                catch (Exception e)
                {
                    LiveSourceHost.g_tw.Warning(e);
                    result = false;
                    return result;
                }
                result = true;
            }
        }
        return result;
    }

    /// <summary>
    /// Forwards to the provider's StopBroadcast; any exception is logged and reported as false.
    /// </summary>
    bool ILiveSourceService.StopBroadcasting(Guid connectionId)
    {
        LiveSourceHost.g_tw.Information(ResourceStrings4.GetString(-194578666), new object[]
        {
            connectionId
        });
        object obj = this.m_lock;
        bool result;
        lock (obj)
        {
            if (!this.CheckConnection(connectionId, ResourceStrings4.GetString(-194578638)))
            {
                result = false;
            }
            else
            {
                try
                {
                    this.m_documentProvider.StopBroadcast();
                }
                catch (Exception e)
                {
                    LiveSourceHost.g_tw.Warning(e);
                    result = false;
                    return result;
                }
                result = true;
            }
        }
        return result;
    }
}
