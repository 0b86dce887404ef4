using cytaRia;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;

namespace cymeRo.Communication.AdvertisingAndDiscovery
{
	/// <summary>
	/// A class that can find remote hosts by listening for their hello messages.
	/// </summary>
	/// <typeparam name="THostInfo">the information about the remote host that would need to be understood
	/// to be able to communicate with it.</typeparam>
	sealed class RemoteHostDiscoverer<THostInfo> : IDisposable
		where THostInfo : INetworkInfo, IEquatable<THostInfo>
	{
		/// <summary>
		/// Logs under one shared category for every closed generic type, so discoverers for
		/// different host types share this writer.
		/// </summary>
		private static readonly TraceWriter tw = new TraceWriter("RemoteHostDiscoverer");
		private readonly IChronometer chronometer;
		private readonly AdapterHost[] receivers;
		private readonly object sync = new object();
		/// <summary>
		/// Guarded by sync; a host appears here at most once when it arrives through a hello, but
		/// UpdateHosts adds whatever it is given, duplicates included.
		/// </summary>
		private readonly List<HostEntry> lives = new List<HostEntry>();
		private readonly Timer livesCleanupTimer;
		private EventHandler changed;

		/// <summary>
		/// A null chronometer falls back to Chronometers.Default; tests can pass their own to
		/// control what counts as now.
		/// </summary>
		public RemoteHostDiscoverer(NetworkAdapterInfo[] networkAdapters, string endpoint,
            IChronometer chronometer = null) // mock-able chronometer
		{
			tw.Information("Entering RemoteHostDiscoverer constructor");
			this.chronometer = chronometer ?? Chronometers.Default;

			// Initialize the receivers list
			receivers = new AdapterHost[networkAdapters.Length];
			// One receiver per adapter; an empty adapter array leaves the discoverer with no
			// receivers, so UpdateHosts then always returns false.
			for (int i = 0; i < receivers.Length; i++)
				receivers[i] = new AdapterHost(networkAdapters[i], endpoint, heldEntity => updateHostIsAlive(heldEntity));

			// Prepare a cleanup timer that will occasionally delete hosts that have disappeared
			livesCleanupTimer = new Timer(cleanupLives, null, DiscoveryDefaults.aavb,
				DiscoveryDefaults.aavb);
			tw.Information("Leaving RemoteHostDiscoverer constructor");
		}

		/// <summary>
		/// Replaces the known hosts with the given ones (if any) and starts listening
		/// for hello messages on all network adapters.
		/// </summary>
		/// <param name="hostFilter">the hosts to start with; no hosts are added if null.</param>
		/// <returns>
		/// true if listening started on any adapter, false otherwise.
		/// </returns>
		public bool UpdateHosts(IEnumerable<THostInfo> hostFilter)
		{
			// Replaces the known hosts before any receiver starts, so under the lock no incoming
			// hello can be merged into the list that is about to be cleared.
			tw.Information("Entering Start");
			bool anyReceiverEnabled = false;
			lock (sync)
			{
				// Seeded hosts get the current time as last seen, so they survive at least one
				// cleanup period even if they never say hello.
				lives.Clear();
				if (hostFilter != null)
					lives.AddRange(hostFilter.Select(hi => new HostEntry(hi, chronometer.Value)));
				for (int i = 0; i < receivers.Length; i++)
					if (receivers[i].Start())
						anyReceiverEnabled = true;
			}
			tw.Information($"Leaving Discover (with return {anyReceiverEnabled})");
			return anyReceiverEnabled;
		}

		/// <summary>
		/// Disposes this <see cref="RemoteHostDiscoverer{THostInfo}" />.
		/// </summary>
		public void Dispose()
		{
			tw.Information("Disposing");
			lock (sync)
			{
				// The timer is disposed first so no cleanup pass runs against receivers that are
				// being torn down.
				livesCleanupTimer.Dispose();
				for (int i = 0; i < receivers.Length; i++)
					receivers[i].Dispose();
				lives.Clear();
			}
			tw.Information("Disposed");
		}

		/// <summary>
		/// Returns true if there is any receiver that is still listening.
		/// </summary>
		/// <returns>true if there is any receiver that is still listening</returns>
		public bool AnyAnnouncerListening()
		{
			lock (sync)
				return receivers.Any(r => r.IsListening());
		}

		/// <summary>
		/// Grabs the alive hosts.
		/// </summary>
		/// <returns>an isolated array of hosts</returns>
		public THostInfo[] GetHosts()
		{
            // grab the alive hosts.
            lock (sync)
				return lives.Select(lhc => lhc.GetHostInfo()).ToArray();
		}

		/// <summary>
		/// Subscribes a given action that gets called whenever the list of hosts
		/// changed.
		/// </summary>
		/// <param name = "action">
		/// the action that gets called.
		/// </param>
		public void AddHostsChanged(EventHandler action)
		{
			// Lock-free subscribe: the delegate is rebuilt from a snapshot and published only if
			// no other thread changed it meanwhile, otherwise the loop retries with the new value.
			while (true)
			{
				var curr = changed;
				var otherList = (EventHandler)Delegate.Combine(curr, action);
				var res = Interlocked.CompareExchange(ref changed, otherList, curr);
				if (res == curr)
					break;
				// If our non-atomic operation was contradicted, redo it until it's not contradicted,
				// e.g. loop 'til success.
			}
		}

		/// <summary>
		/// Unsubscribes a given action that gets called whenever the list of hosts
		/// changed.
		/// </summary>
		/// <param name = "action">
		/// the action that gets called.
		/// </param>
		public void RemoveHostsChanged(EventHandler action)
		{
			// Same compare-and-swap pattern as AddHostsChanged; removing a handler that was never
			// added leaves the list as it is and still ends the loop.
			while (true)
			{
				var curr = changed;
				var otherList = (EventHandler)Delegate.Remove(curr, action);
				var res = Interlocked.CompareExchange(ref changed, otherList, curr);
				if (res == curr)
					break;
				// If our non-atomic operation was contradicted, redo it until it's not contradicted,
				// e.g. loop 'til success.
			}
		}

		/// <summary>
		/// Called from the service threads of every receiver at once, because the service runs with
		/// ConcurrencyMode.Multiple.
		/// </summary>
		private void updateHostIsAlive(THostInfo host)
		{
			bool modified = false;
			HostEntry chrono;
			lock (sync)
			{
				// Matching uses THostInfo's Equals, so a host whose info changes in an
				// equality-relevant field is tracked as a new host, and the old entry expires
				// later.
				chrono = lives.FirstOrDefault(lhc => lhc.GetHostInfo().Equals(host));
				if (chrono == null)
				{
					tw.Information("New host started: {0}", host);
					chrono = new HostEntry(host, chronometer.Value);
					lives.Add(chrono);
					modified = true;
				}
				else
				{
                    chrono.Touch(chronometer.Value);
				}
			}
			// The event is raised outside the lock so handlers can call GetHosts without
			// deadlocking; a re-sighting of a known host only refreshes its time and raises
			// nothing.
			if (modified)
				DelegateHelper.RaiseEvent(this, changed);
		}

		private void cleanupLives(object state)
		{
			int i;
			bool modified = false;
			lock (sync)
			{
				// Hosts whose last sighting is older than now minus the timeout are dropped; e.g.
				// with a timeout of 10 s at time 60 s, anything last seen before 50 s goes.
				TimeSpan time = chronometer.Value - DiscoveryDefaults.aavc;
				for (i = 0; i < lives.Count; i++)
				{
					if (lives[i].GetLastSeen() < time)
					{
						tw.Information(string.Format("Host disappeared: {0}", lives[i].GetHostInfo()));
						lives.RemoveAt(i);
						// Steps back after RemoveAt so the element shifted into slot i is not
						// skipped.
						i--;
						modified = true;
					}
				}
			}
			if (modified)
				DelegateHelper.RaiseEvent(this, changed);
		}

		/// <summary>
		/// A receiver of hello messages on one network adapter.
		/// </summary>
		[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple,
            UseSynchronizationContext = false)]
		private sealed class AdapterHost : IHelloService<THostInfo>, IDisposable
		{
			private readonly TraceWriter tw;
			private readonly NetworkAdapterInfo networkAdapter;
			private readonly string endpoint;
			private readonly Action<THostInfo> helloCallback;
			private readonly object sync = new object();
			private ServiceHost host;

			/// <summary>
			/// Initializes a new instance of the <see cref="AdapterHost" /> class.
			/// </summary>
			/// <param name = "networkAdapter">Network adapter to initialize the receiver on.</param>
			/// <param name = "endpoint">endpoint</param>
			/// <param name = "helloCallback">A callback to invoke when any data is received.</param>
			public AdapterHost(NetworkAdapterInfo networkAdapter, string endpoint,
                Action<THostInfo> helloCallback)
			{
				tw = new TraceWriter(string.Format("{0}.{1} - {2}", "RemoteHostDiscoverer", "HelloServiceReceiver", networkAdapter));
				this.networkAdapter = networkAdapter;
				this.endpoint = endpoint;
				this.helloCallback = helloCallback;
			}


			/// <summary>
			/// Starts receiving.
			/// </summary>
			/// <returns>
			/// true if the receiver was opened, false otherwise.
			/// </returns>
			public bool Start()
			{
				tw.Information("Entering Start");
				// Restarting aborts any previous host first, so each adapter owns at most one open
				// ServiceHost.
				if (host != null)
					host.Abort();
				// The service is hosted on this instance, which is why the behavior is Single
				// instance mode.
				host = new ServiceHost(this);
				Binding binding = DiscoveryDefaults.aavd(networkAdapter);
				var contract = endpoint;
				host.AddServiceEndpoint(typeof(IHelloService<THostInfo>), binding, contract);
				try
				{
					host.Open();
				}
				catch (Exception ex)
				{
					// After a failed Open the host is cleared, so IsListening reports false for
					// this adapter.
					host = null;
					tw.Error(ex, null);
					return false;
				}
				tw.Information("Leaving Start");
				return true;
			}

			/// <summary>
			/// Disposes this <see cref="AdapterHost" />
			/// </summary>
			public void Dispose()
			{
				tw.Information("Disposing");
				if (host != null)
				{
					host.Abort();
					host = null;
				}
				tw.Information("Disposed");
			}

			/// <summary>
			/// Returns true if this receiver is currently on.
			/// </summary>
			/// <returns>true if this receiver is currently listening.</returns>
			public bool IsListening()
			{
				// Only a reference read; the value may be stale but is never torn.
				return host != null; // No need for locking
			}

			/// <summary>
			/// Called by a remote host to inform that it is available.
			/// </summary>
			/// <param name="value">The <typeparamref name="THostInfo" /> object corresponding to the sending host.</param>
			void IHelloService<THostInfo>.Hello(THostInfo value)
			{
				tw.Information(string.Format("Hello {0}", value));
				helloCallback.Invoke(value);
			}
		}

		/// <summary>
		/// An object that keeps track of the last time one device was seen.
		/// </summary>
		private sealed class HostEntry
		{
			private readonly THostInfo hostInfo;
			private TimeSpan lastSeen;

			/// <summary>
			/// Initializes a new instance of the <see cref="HostEntry" /> class.
			/// </summary>
			/// <param name = "hostInfo">the host info representing the host to keep track of.</param>
			/// <param name = "currentTime">the current time.</param>
			public HostEntry(THostInfo hostInfo, TimeSpan currentTime)
			{
				this.hostInfo = hostInfo;
				this.lastSeen = currentTime;
			}

			/// <summary>
			/// Gets the host info wrapped by this <see cref="HostEntry" />.
			/// </summary>
			public THostInfo GetHostInfo()
			{
				return hostInfo;
			}

			/// <summary>
			/// Gets the time at which this was last marked as up.
			/// </summary>
			public TimeSpan GetLastSeen()
			{
				return lastSeen;
			}

			/// <summary>
			/// Updates the saved logical time to match a given value.
			/// </summary>
			/// <param name="time">The new logical time to be matched.</param>
			public void Touch(TimeSpan time)
			{
				// Time only moves forward: an older timestamp arriving late never rolls lastSeen
				// back.
				if (lastSeen < time)
					lastSeen = time;
			}
		}
	}
}
