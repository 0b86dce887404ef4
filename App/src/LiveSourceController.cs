/*
 * Manages one client session with a remote live source service. Connect opens a channel proxy,
 * registers to get a session token and an endpoint, starts a periodic ping timer and returns a TCP
 * connection to that endpoint. Each ping stores the returned PingData (status and frames per
 * second) in a cached copy and raises status or FPS events when those values change; after
 * repeated failures the cache falls back to a NotConnected snapshot. Recording and broadcasting
 * commands go through DoExecute, which checks the cached status before calling the service and
 * then pings again. BeginSuspend tokens make timer pings discard their results while a caller runs
 * pings itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using System.Threading;
using cytaRia;
using cymeRo.Communication;
using cymeRo.Communication.Realtime;
using cymeRo.Communication.Realtime.MainOperations;


	internal sealed class LiveSourceController : IDisposable {
		/// <summary>
		/// Shared sentinel snapshot used before the first successful ping and after too many failed
		/// pings, so Status reads NotConnected in both cases.
		/// </summary>
		static readonly PingData noPingData = new PingData { LiveSourceStatus = LiveSourceStatus.NotConnected };

		readonly TraceWriter trace;
		/// <summary>
		/// Guards service, token and timer, and serialises command execution in DoExecute.
		/// </summary>
		readonly object criticalSection = new object();
		/// <summary>
		/// Guards the cached data, the updating flag, pingErrorCounter and statusTime, which the
		/// ping path and the timer callback share.
		/// </summary>
		readonly object syncObject = new object();
		readonly IChronometer chronometer = Chronometers.Default;

		readonly LiveSourceInfo liveSource;
		ILiveSourceService service;
		System.Threading.Timer timer;
		Guid token = Guid.Empty;
		bool updating;
		PingData data = noPingData;
		/// <summary>
		/// Default limit for WaitForStatus only; it is read and written without a lock.
		/// </summary>
		TimeSpan timeout = NetworkDefaults.ReceiveTimeout;
		/// <summary>
		/// Chronometer reading of the last successful ping (or of construction and connection); the
		/// timer callback uses it to skip a ping when one succeeded recently.
		/// </summary>
		TimeSpan statusTime;
		int pingErrorCounter;
		/// <summary>
		/// Counts concurrent PingSource calls so that only the first caller actually pings.
		/// </summary>
		volatile int reentrancy;
		EventHandler onStatusChanged;
		EventHandler onFpsChanged;
		IDisposable recordingLock;

		public LiveSourceController(LiveSourceInfo info)
		{
			this.trace = new TraceWriter(string.Format(ResourceStrings4.GetString(-194576780), info.IPAddress, info.HostName));
			this.liveSource = info;
			statusTime = chronometer.Value;
		}

		public TcpConnection Connect()
		{
			trace.Information(ResourceStrings4.GetString(-194577260));
			IPEndPoint ipep;
			lock (criticalSection)
			{
				// Returns null when a session already exists, so a second Connect call returns
				// null rather than reconnecting.
				ipep = ConnectToSource();
				if (ipep == null)
				{
					return null;
				}
				statusTime = chronometer.Value;
				// The due time and the period are both ConnectTimeout, and PingTimerCallback
				// throttles further against statusTime.
				timer = new System.Threading.Timer(PingTimerCallback, null, NetworkDefaults.ConnectTimeout, NetworkDefaults.ConnectTimeout);
			}
			var result = new TcpConnection(ipep, liveSource.HostName);
			// Immediate manual ping so Status and FPS are filled in before the caller uses the
			// connection, without waiting for the first timer tick.
			PingSource(false);
			trace.Information(ResourceStrings4.GetString(-194577245));
			return result;
		}

		private IPEndPoint ConnectToSource() {
		    // An existing proxy means a session is already open; the null result tells Connect to
		    // stop.
		    if (service != null) {
		        return null;
		    }

		    try {
		        var binding = NetworkDefaults.CreateBinding();

		        var address = NetworkDefaults.FormatEndpoint(liveSource.ServiceEndPoint);
		        var factory = new ChannelFactory<ILiveSourceService>(binding);
		        this.service = factory.CreateChannel(new EndpointAddress(address));
		        (this.service as IClientChannel).OperationTimeout = NetworkDefaults.SendTimeout;
		    }
		    catch (Exception ex) {
		        trace.Error(ex);
		        return null;
		    }

		    IPEndPoint ipep;
		    try {
		        // The service hands back the session token that every later call needs, and the
		        // endpoint that Connect wraps in a TcpConnection.
		        if (!service.Connect(NetworkPortFinder.GetMachineName(), liveSource.AdvertisingId, out this.token, out ipep)) {
		            trace.Warning(ResourceStrings4.GetString(-194576723));
		            StopService();
		            return null;
		        }
		    }
		    catch (Exception exception) {
		        trace.Error(exception);
		        StopService();
		        return null;
		    }

		    return ipep;
		}

		private void StopService() {
		    if (this.service != null) {
		        try {
		            (service as ICommunicationObject).Close();
		        }
		        catch (Exception ex) {
		            (service as ICommunicationObject).Abort();
		            trace.Warning(ex);
		        }

		        this.service = null;
		    }
		}

		public void Dispose() {
		    trace.Information(ResourceStrings4.GetString(-194576601));
		    // Holding a suspend token here makes any timer ping already in flight discard its
		    // results while the session is torn down.
		    using (BeginSuspend()) {
		        lock (this.criticalSection) {
		            if (this.timer != null) {
		                // The timer is disposed first so no new callback starts once the token and
		                // proxy are cleared.
		                this.timer.Dispose();
		                this.timer = null;
		            }

		            if (this.token != Guid.Empty) {
		                if (this.service != null) {
		                    try {
		                        if (this.service.Disconnect(this.token)) {
		                            this.trace.Warning(ResourceStrings4.GetString(-194576677), new object[] { this.token });
		                        }
		                    }
		                    catch (Exception ex) {
		                        this.trace.Warning(ex);
		                    }
		                }

		                this.token = Guid.Empty;
		            }

		            StopService();
		        }
		    }

		    trace.Information(ResourceStrings4.GetString(-194577212));
		}

		public LiveSourceInfo GetSourceInfo() {
			return liveSource;
		}

		public LiveSourceStatus Status {
			get {
				lock (syncObject) {
					return data.LiveSourceStatus;
				}
			}
		}

		public void AddStatusChangedHandler(EventHandler e) {
		    EventHandler original;
		    EventHandler combined;
		    EventHandler comparand;
		    // Lock-free add: the loop retries until no other thread replaced the delegate between
		    // the read and CompareExchange. Adding the same handler twice makes it run twice.
		    do {
		        original = onStatusChanged;
		        combined = (EventHandler)Delegate.Combine(original, e);
		        comparand = original;
		        original = System.Threading.Interlocked.CompareExchange<EventHandler>(ref onStatusChanged, combined, comparand);
		    } while (original != comparand);
		}

		public void RemoveStatusChangedHandler(EventHandler e) {
		    EventHandler original;
		    EventHandler removed;
		    EventHandler comparand;
		    do {
		        original = onStatusChanged;
		        removed = (EventHandler)Delegate.Remove(original, e);
		        comparand = original;
		        original = System.Threading.Interlocked.CompareExchange<EventHandler>(ref onStatusChanged, removed, comparand);
		    } while (original != comparand);
		}

		public float GetFramesPerSecond() {
			lock (syncObject) {
				return data.FramesPerSecond;
			}
		}

		public void AddFramesPerSecondChangedHandler(EventHandler e) {
		    EventHandler original;
		    EventHandler combined;
		    EventHandler comparand;
		    do {
		        original = onFpsChanged;
		        combined = (EventHandler)Delegate.Combine(original, e);
		        comparand = original;
		        original = System.Threading.Interlocked.CompareExchange<EventHandler>(ref onFpsChanged, combined, comparand);
		    } while (original != comparand);
		}

		public void RemoveFramesPerSecondChangedHandler(EventHandler e) {
		    EventHandler original;
		    EventHandler removed;
		    EventHandler comparand;
		    do {
		        original = onFpsChanged;
		        removed = (EventHandler)Delegate.Remove(original, e);
		        comparand = original;
		        original = System.Threading.Interlocked.CompareExchange<EventHandler>(ref onFpsChanged, removed, comparand);
		    } while (original != comparand);
		}

		public bool PrepareRecording(string recordingName, string recordingNote) {
		    trace.Information(ResourceStrings4.GetString(-194578175), recordingName);
		    string message = string.Format(ResourceStrings4.GetString(-194578144), token, recordingName, recordingNote);
		    // Allowed only while the cached status is Broadcasting; any other status throws
		    // InvalidOperationException from DoExecute.
		    return DoExecute(() => service.PrepareForRecording(token, recordingName, recordingNote), message, LiveSourceStatus.Broadcasting);
		}

		public bool StartRecording() {
		    trace.Information(ResourceStrings4.GetString(-194578055));
		    string message = string.Format(ResourceStrings4.GetString(-194578048), token);
		    return DoExecute(() => service.StartRecording(token), message, LiveSourceStatus.RecordingPrepared);
		}

		public bool StopRecording() {
		    trace.Information(ResourceStrings4.GetString(-194577974));
		    string message = string.Format(ResourceStrings4.GetString(-194577968), token);
		    return DoExecute(() => service.StopRecording(token), message, LiveSourceStatus.Recording);
		}

		public TimeSpan GetTimeout() {
			return timeout;
		}

		public void SetTimeout(TimeSpan t) {
			timeout = t;
		}

		public bool WaitForStatus(LiveSourceStatus status, TimeSpan? delay = null, TimeSpan? timeout = null) {
		    trace.Information($"WaitForStatus: {status}");
		    // Defaults to a 50 ms poll interval, and to the controller's timeout when no timeout
		    // is given.
		    TimeSpan timeSpan = delay.HasValue ? delay.GetValueOrDefault() : TimeSpan.FromSeconds(0.05);
		    TimeSpan timeSpan2 = timeout.HasValue ? timeout.GetValueOrDefault() : GetTimeout();

		    IChronometer chronometer1 = Chronometers.FromNow();
		    // Suspending timer pings keeps them from changing the cache while this loop runs its
		    // own pings.
		    using (BeginSuspend()) {
		        // The loop runs while the status still equals the given one, so true means it has
		        // moved to some other value. For example, with a 1 s timeout and a 50 ms delay
		        // there are roughly 20 polls before false is returned.
		        while (Status == status) {
		            if (chronometer1.Value > timeSpan2) {
		                trace.Warning(ResourceStrings4.GetString(-194578382), status);
		                return false;
		            }

		            Thread.Sleep(timeSpan);
		            PingSource(false);
		        }
		    }

		    return true;
		}

		public bool PrepareBroadcasting(bool isPublic, TimeSpan? timeout, out TimeSpan waitTime, out string errorMessage) {
		    trace.Information(ResourceStrings4.GetString(-194578333));
		    if (recordingLock != null) {
		        recordingLock = BeginSuspend();
		    }

		    TimeSpan preparedWaitTime = TimeSpan.Zero;
		    string preparedError = null;

		    // raisePingData is false, so no ping follows this call; the status is only checked to
		    // be Connecting beforehand.
		    bool b = DoExecute(() => service.PrepareForBroadcasting(token, isPublic, timeout, out preparedWaitTime, out preparedError),
						  string.Format(ResourceStrings4.GetString(-194578302), token),
						  LiveSourceStatus.Connecting, raisePingData: false
						  );

		    waitTime = preparedWaitTime;
		    errorMessage = preparedError;
		    // A successful call still counts as a failure when the service reports an error
		    // message.
		    return b && errorMessage == null;
		}

		public bool StartBroadcasting(TransformTriple[] cameras, float frameRate) {
		    trace.Information(ResourceStrings4.GetString(-194578236));
		    bool flag = DoExecute(() => service.StartBroadcasting(token, cameras.Select(CameraOrientationData.FromCameraOrientation).ToArray(), frameRate),
						  string.Format(ResourceStrings4.GetString(-194578194), token),
						  LiveSourceStatus.BroadcastingPrepared
						  );
		    // The lock is released whatever the outcome, which restores the previous updating
		    // flag.
		    if (recordingLock != null) {
		        recordingLock.Dispose();
		        recordingLock = null;
		    }

		    return flag;
		}

		public bool StopBroadcasting() {
		    trace.Information(ResourceStrings4.GetString(-194577621));
		    return DoExecute(() => service.StopBroadcasting(token), string.Format(ResourceStrings4.GetString(-194577612), token), LiveSourceStatus.Broadcasting);
		}

		bool DoExecute(Func<bool> action, string message, LiveSourceStatus? expectedStatus, bool raisePingData = true) {
			return DoExecute(action, message, (expectedStatus == null ? null : new LiveSourceStatus[] { expectedStatus.Value }), raisePingData);
		}

		bool DoExecute(Func<bool> action, string message, LiveSourceStatus[] expectedStatuses, bool raisePingData) {
		    lock (this.criticalSection) {
		        // A null or empty list skips the status check entirely.
		        if (expectedStatuses != null && expectedStatuses.Length != 0) {
		            LiveSourceStatus val = Status;
		            if (Array.IndexOf(expectedStatuses, val) < 0) {
		                throw new InvalidOperationException(ResourceStrings4.GetString(-194577552));
		            }
		        }

		        try {
		            // A false result or an exception is logged and turned into false; only success
		            // goes on to the ping outside the lock.
		            if (!action()) {
		                trace.Warning(message);
		                return false;
		            }
		        }
		        catch (Exception exception) {
		            trace.Warning(exception);
		            return false;
		        }
		    }

		    if (raisePingData) {
		        PingSource(false);
		    }

		    return true;
		}

		public IDisposable BeginSuspend() {
			return new PingSuspender(this);
		}

		sealed class PingSuspender : IDisposable {
		    readonly LiveSourceController owner;
		    readonly bool wasProcessing;

		    public PingSuspender(LiveSourceController livesource) {
		        lock (livesource.syncObject) {
		            this.owner = livesource;
		            // The previous flag is saved so nested suspensions restore correctly when they
		            // are disposed in reverse order.
		            wasProcessing = livesource.updating;
		            livesource.updating = true;
		        }
		    }

		     void IDisposable.Dispose() {
		        lock (this.owner.syncObject) {
		            this.owner.updating = this.wasProcessing;
		        }
		    }
		}

		void PingSource(bool wasTimer)
		{
			var flag = false;
			var statusFlag = false;
			int count = Interlocked.Increment(ref reentrancy);
			try {
				// Only the caller that raised the counter from 0 to 1 pings; any overlapping
				// caller returns at once and the finally block undoes its increment.
				if (count != 1) {
					return;
				}

				ILiveSourceService service;
				Guid token;
				lock (criticalSection)
				{
					service = this.service;
					token = this.token;
					if (service == null || token == Guid.Empty) {
						return;
					}
				}

				PingData data;
				if (service.Ping(token, out data))
				{
					lock (syncObject)
					{
						// A timer ping that finishes while a suspend token is held discards its
						// result and raises no events.
						if (wasTimer && updating)
						{
							return;
						}
						// FPS changes smaller than 0.01 are treated as no change, so tiny jitter
						// raises no event.
						flag = Math.Abs(data.FramesPerSecond - this.data.FramesPerSecond) >= 0.01f;
						statusFlag = data.LiveSourceStatus != this.data.LiveSourceStatus;
						this.data = data;
						statusTime = chronometer.Value;
						pingErrorCounter = 0;
					}
				}
				else
				{
					lock (syncObject)
					{
						if (wasTimer && updating)
						{
							return;
						}
						// A failed ping keeps the old cached data and only counts the failure;
						// HandlePingStatus decides when to drop the data.
						pingErrorCounter++;
					}
					trace.Warning(ResourceStrings4.GetString(-194577496));
				}
			}
			catch (Exception ex)
			{
				lock (syncObject)
				{
					if (wasTimer && updating)
					{
						return;
					}
					pingErrorCounter++;
				}
				trace.Warning(ex, ResourceStrings4.GetString(-194577487));
			}
			finally
			{
				Interlocked.Decrement(ref reentrancy);
			}

			// Events are raised after the reentrancy counter is released and outside every lock,
			// so handlers may call back into the controller.
			if (HandlePingStatus(wasTimer) || statusFlag)
			{
				trace.Information($"HandlePingStatus {Status}");
				DelegateHelper.RaiseEvent(this, onStatusChanged);
			}

			if (flag)
			{
				DelegateHelper.RaiseEvent(this, onFpsChanged);
			}
		}

		bool HandlePingStatus(bool wasTimer) {
			lock (syncObject) {
				if (wasTimer && updating) {
					return false;
				}

				// With RetryCount 3, the fourth failure in a row replaces the data with the
				// NotConnected sentinel, resets the counter and reports a status change; if the
				// status is already NotConnected, nothing changes.
				if (pingErrorCounter > NetworkDefaults.RetryCount && data.LiveSourceStatus != LiveSourceStatus.NotConnected) {
					data = noPingData;
					pingErrorCounter = 0;
					return true;
				}
			}

			return false;
		}

		void PingTimerCallback(object state) {
			lock (syncObject) {
				// Timer ticks do nothing while suspended or before a session reports any status
				// other than NotConnected.
				if (updating || Status == LiveSourceStatus.NotConnected) {
					return;
				}

				// A tick is skipped when the last successful ping is under half of ConnectTimeout
				// old. For example, with a 10 s timeout a ping that succeeded 3 s ago suppresses
				// the tick.
				if ((chronometer.Value - statusTime).Ticks < NetworkDefaults.ConnectTimeout.Ticks / 2) {
					return;
				}
			}

			PingSource(true);
		}
	}
