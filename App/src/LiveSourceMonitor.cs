/*
 * Tracks which network items of type T are currently announcing themselves, by hosting one WCF
 * hello endpoint per network adapter. Each incoming Hello either adds an unseen item or refreshes
 * the last-seen time of a known one. A timer that fires every NetworkBindings.PollInterval drops
 * items not heard from within NetworkBindings.DiscoveryTimeout. Hosts are opened only by
 * ReplaceEntries, which also seeds the list, so listening begins with that call and not at
 * construction. Every read and write of the entry list happens under one lock, and Changed is
 * raised after that lock is released whenever an item appears or expires.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using cymeRo.Communication;
using cymeRo.Communication.AdvertisingAndDiscovery;
using cytaRia;

sealed class LiveSourceMonitor<T> : IDisposable where T : INetworkInfo, IEquatable<T>
{
    /// <summary>
    /// Because it is static in a generic class, one writer exists per closed type T and is shared
    /// by all monitors of that T.
    /// </summary>
    static readonly TraceWriter log
        = new TraceWriter(ResourceStrings4.GetString(-194577178));

    /// <summary>
    /// Supplies the TimeSpan timestamps that are stored in entries and compared against the expiry
    /// threshold.
    /// </summary>
    readonly IChronometer chronometer;
    readonly HelloHost[] hosts;
    readonly object syncRoot = new object();
    /// <summary>
    /// Guarded by syncRoot, because WCF call threads, the timer thread and public callers all read
    /// and write it.
    /// </summary>
    readonly List<CacheEntry> entries = new List<CacheEntry>();
    readonly System.Threading.Timer timer;

    /// <summary>
    /// Raised only when OnHello adds an item or OnTimer removes one; ReplaceEntries and Dispose
    /// never raise it.
    /// </summary>
    event EventHandler Changed;

    /// <summary>
    /// networkAdapters must not be null, and a null chronometer falls back to Chronometers.Default.
    /// The timer starts here, with its first tick after one PollInterval, before any host is open.
    /// </summary>
    public LiveSourceMonitor(NetworkAdapterInfo[] networkAdapters, string address, IChronometer chronometer = null)
    {
        log.Information(ResourceStrings4.GetString(-194620056));

        this.chronometer = chronometer ?? Chronometers.Default;
        this.hosts = new HelloHost[networkAdapters.Length];
        for (int i = 0; i < hosts.Length; i++)
        {
            this.hosts[i] = new HelloHost(networkAdapters[i], address, this.OnHello);
        }
        timer = new System.Threading.Timer(this.OnTimer, null, NetworkBindings.PollInterval, NetworkBindings.PollInterval);

        log.Information(ResourceStrings4.GetString(-194576552));
    }

    /// <summary>
    /// Returns true when at least one adapter's host opened. A null newItems just empties the list.
    /// Each seeded item is stamped with the current time, so it survives one DiscoveryTimeout even
    /// if it never says hello. No Changed event is raised.
    /// </summary>
    public bool ReplaceEntries(IEnumerable<T> newItems)
    {
        log.Information(ResourceStrings4.GetString(-194576619));
        bool anyStarted = false;
        lock (this.syncRoot)
        {
            // 替换已知的设备，并重置其在线时间
            this.entries.Clear();
            if (newItems != null)
            {
                this.entries.AddRange(newItems.Select(item => new CacheEntry(item, chronometer.Value)));
            }

            // 在每个网络适配器上重新启动监听
            foreach (HelloHost host in hosts)
            {
                // Start aborts any host that is already open before reopening, so calling
                // ReplaceEntries again restarts listening on every adapter.
                if (host.Start())
                {
                    anyStarted = true;
                }
            }
        }

        log.Information(string.Format(ResourceStrings4.GetString(-194576534), anyStarted));
        return anyStarted;
    }

    public void Dispose()
    {
        log.Information(ResourceStrings4.GetString(-194576601));
        lock (this.syncRoot)
        {
            this.timer.Dispose();
            for (int i = 0; i < hosts.Length; i++)
            {
                hosts[i].Dispose();
            }
            this.entries.Clear();
        }
        log.Information(ResourceStrings4.GetString(-194577212));
    }

    /// <summary>
    /// True while at least one host's last Start succeeded and that host has not been disposed
    /// since.
    /// </summary>
    public bool HasOpenHost()
    {
        lock (this.syncRoot)
        {
            return this.hosts.Any(host => host.IsRunning());
        }
    }

    public T[] GetEntryItems()
    {
        lock (this.syncRoot)
        {
            // Copies the items into a new array under the lock, so callers can iterate it while
            // the callbacks keep changing the list.
            return this.entries.Select(entry => entry.GetItem()).ToArray();
        }
    }

    public void SubscribeChanged(EventHandler handler)
    {
        Changed += handler;
    }

    public void UnsubscribeChanged(EventHandler handler)
    {
        Changed -= handler;
    }

    /// <summary>
    /// Several calls, from one or more adapters, can run here at once because the hosts allow
    /// concurrent calls; the lock serializes the list work. Items are matched with Equals in a
    /// linear scan, and a repeat hello only refreshes the time and raises no event.
    /// </summary>
    void OnHello(T item)
    {
        CacheEntry entry;
        bool hasChange = false;
        lock (this.syncRoot)
        {
            entry = this.entries.FirstOrDefault(e => e.GetItem().Equals(item));
            if (entry == null)
            {
                // 新设备上线，加入列表
                log.Information(ResourceStrings4.GetString(-194576526), item);
                entry = new CacheEntry(item, chronometer.Value);
                this.entries.Add(entry);
                hasChange = true;
            }
            else
            {
                // 更新设备在线时间
                entry.Touch(chronometer.Value);
            }
        }

        if (hasChange)
        {
            // 这里不能放锁
            DelegateHelper.RaiseEvent(this, this.Changed);
        }
    }

    void OnTimer(object state)
    {
        int i;
        bool hasChange = false;
        lock (this.syncRoot)
        {
            // Example: with the clock at 100 s and a 30 s timeout, the threshold is 70 s, so an
            // entry last seen at 65 s is removed and one seen at 75 s is kept.
            TimeSpan threshold = chronometer.Value - NetworkBindings.DiscoveryTimeout;
            for (i = 0; i < entries.Count; i++)
            {
                if (entries[i].GetLastSeen() < threshold)
                {
                    // 设备已掉线
                    log.Information(string.Format(ResourceStrings4.GetString(-194576511), entries[i].GetItem()));

                    entries.RemoveAt(i);
                    // RemoveAt shifts the next entry into slot i, so stepping back keeps that
                    // entry from being skipped.
                    i--;
                    hasChange = true;
                }
            }
        }

        if (hasChange)
        {
            // 这里不能放锁
            DelegateHelper.RaiseEvent(this, this.Changed);
        }
    }

    /// <summary>
    /// Passing this instance to ServiceHost requires InstanceContextMode.Single. Multiple lets
    /// Hello calls overlap, and with UseSynchronizationContext false they are not posted to the
    /// opening thread's synchronization context.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    sealed class HelloHost : IHelloService<T>, IDisposable
    {
        readonly TraceWriter trace;
        readonly NetworkAdapterInfo adapter;
        readonly string address;
        readonly Action<T> onHello;
        /// <summary>
        /// Null whenever the host is not listening, and IsRunning reports exactly this.
        /// </summary>
        ServiceHost host;

        public HelloHost(NetworkAdapterInfo adapter, string address, Action<T> onHello)
        {
            trace = new TraceWriter(string.Format(ResourceStrings4.GetString(-194577197), ResourceStrings4.GetString(-194577178), ResourceStrings4.GetString(-194576639), adapter));
            this.adapter = adapter;
            this.address = address;
            this.onHello = onHello;
        }

        /// <summary>
        /// Builds a fresh host on each call, with a UDP binding tied to this adapter. If Open
        /// throws, the error is logged, the host reference is dropped and false is returned.
        /// </summary>
        public bool Start()
        {
            trace.Information(ResourceStrings4.GetString(-194576619));
            if (host != null)
            {
                host.Abort();
            }
            host = new ServiceHost(this);
            Binding binding = NetworkBindings.CreateUdpBinding(adapter);
            host.AddServiceEndpoint(typeof(IHelloService<T>), binding, address);
            try
            {
                host.Open();
            }
            catch (Exception ex)
            {
                host = null;
                trace.Error(ex, null);
                return false;
            }
            trace.Information(ResourceStrings4.GetString(-194577245));
            return true;
        }

        /// <summary>
        /// Abort ends the host at once, without the graceful wait that Close would perform.
        /// </summary>
        public void Dispose()
        {
            trace.Information(ResourceStrings4.GetString(-194576601));
            if (host != null)
            {
                host.Abort();
                host = null;
            }
            trace.Information(ResourceStrings4.GetString(-194577212));
        }

        public bool IsRunning()
        {
            return host != null;
        }

        /// <summary>
        /// This explicit interface implementation is reached only through the WCF endpoint; it logs
        /// the item and forwards it to the monitor's OnHello.
        /// </summary>
        void IHelloService<T>.Hello(T item)
        {
            trace.Information(string.Format(ResourceStrings4.GetString(-194576585), item));
            onHello(item);
        }
    }

    sealed class CacheEntry
    {
        readonly T item;
        TimeSpan lastSeen;

        public CacheEntry(T item, TimeSpan lastSeen)
        {
            this.item = item;
            this.lastSeen = lastSeen;
        }

        public T GetItem()
        {
            return item;
        }

        public TimeSpan GetLastSeen()
        {
            return lastSeen;
        }

        /// <summary>
        /// The time only moves forward: with lastSeen at 50 s, Touch(40 s) leaves it at 50 s.
        /// </summary>
        public void Touch(TimeSpan time)
        {
            if (lastSeen < time)
            {
                lastSeen = time;
            }
        }
    }
}
