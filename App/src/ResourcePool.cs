using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

/// <summary>
/// A pool of message server instances sharing the same specification.
/// </summary>
/// <remarks>
///     A new instance is added each time an instance connects, up to the maximum count.
///     When an instance disconnects, it is released, and a new one is added
///     if all remaining instances are running.
///     <para>
///         Upon disposal of the pool, instances are released in parallel.
///     </para>
/// </remarks>
internal sealed class ResourcePool
    : IDisposable
{

    /// <summary>
    /// Creates a new instance of the class.
    /// </summary>
    /// <param name="path">Path passed to each new instance.</param>
    /// <param name="creator">A function invoked to create the processor of each new instance.</param>
    /// <param name="log">Whether or not to create a log file.</param>
    /// <param name="max">Maximum number of instances to create. Default value is the maximum integer value.</param>
    public ResourcePool( string path, Func<IProcessor> creator, bool log, string logName, IChangeNotifier sysStats = null, int max = int.MaxValue )
    {

        dpRunConnectionUnderTheHood = path;
        this.creator = creator;
        this.sysStats = sysStats;
        this.maxConnectionsCount = max;
        logConnection = log;
        this.logName = logName;

        if (sysStats != null)
            sysStats.SubscribeChanged( new EventHandler<TargetEventArgs>( Stats_Changed ) );

        FillPool();

    } // ResourcePool ()


    /// <summary>
    /// Stops this instance and releases the resources, including all spawned instances.
    /// </summary>
    public void Dispose()
    {

        PipeMessageServer[] immutableConnections;
        // Taking the lock sets the frozen flag only after any FillPool that is under way has
        // finished, so no instance can be added after the snapshot is taken.
        lock( instances_lock ) // by design, wait until all attempts to create new connection exit
        {
            isFrozen = true;

            if( sysStats != null )
                sysStats.UnsubscribeChanged( new EventHandler<TargetEventArgs>( Stats_Changed ) );

            immutableConnections = instances.ToArray();
        }

        // The instances are released outside the lock; RemoveInstance takes the lock for each one,
        // so holding it here would serialise the parallel work.
        Parallel.ForEach( immutableConnections, DisposeInstance );

    } // Dispose ()


    /// <summary>
    /// Adds one instance to the pool using the stored <see cref="creator"/>,
    /// unless the pool is frozen or full.
    /// </summary>
    private void FillPool()
    {

        PipeMessageServer obj;

        lock( instances_lock ) // by design, wait until all attempts to create new connection exit
        {
            if( isFrozen )
                return;

            // The count is compared with equality, so it must never exceed the maximum; only this
            // locked path adds instances.
            if( instances.Count == maxConnectionsCount )
                return;


            var o = creator();

            // A null processor from the creator aborts the fill before any server is built or
            // registered.
            _ = o ?? throw new InvalidOperationException( ResourceStrings4.GetString( -194571221 ) );


            obj = new PipeMessageServer( dpRunConnectionUnderTheHood, o, logConnection, logName );

            obj.AddConnectedHandler( Instance_Connected );

            obj.AddDisconnectedHandler( Instance_Disconnected );

            instances.Add( obj );


        } // lock

        // Listening starts outside the lock, so a Connected event raised during start-up can call
        // FillPool again without waiting on this thread.
        obj.StartListening();

    } // FillPool ()


    /// <summary>
    /// Deregisters and releases given instance.
    /// </summary>
    /// <param name="pc">Instance to dispose.</param>
    private void RemoveInstance( PipeMessageServer pc )
    {

        lock( instances_lock )
        {
            pc.RemoveConnectedHandler( Instance_Connected );
            pc.RemoveDisconnectedHandler( Instance_Disconnected );

            instances.Remove( pc );
        }

        // The server is disposed after it leaves the list and its handlers are detached, so its
        // own events no longer reach the pool.
        pc.Dispose();

    } // RemoveInstance ()


    /// <summary>
    /// Subscribed to instance connection.
    /// </summary>
    private void Instance_Connected( object sender, EventArgs args ) => FillPool();

    /// <summary>
    /// Subscribed to instance disconnection.
    /// </summary>
    private void Instance_Disconnected( object sender, EventArgs args )
    {

        RemoveInstance( (PipeMessageServer)sender );

        bool immutableIsFull;
        // A replacement is added only when every remaining server is running and there is still
        // room; otherwise a server that is still waiting remains available for the next client.
        lock( instances_lock )
            immutableIsFull = instances.All( pc => pc.IsRunning() ) &&
                instances.Count < maxConnectionsCount;

        if( immutableIsFull )
            FillPool();

    } // Instance_Disconnected ()


    /// <summary>
    /// Subscribed to the change notifier,
    /// sends the target to all running instances in parallel.
    /// </summary>
    private void Stats_Changed( object sender, TargetEventArgs args )
    {

        PipeMessageServer[] immutableClients;
        lock( instances_lock ) // by design, wait until all attempts to create new connection exit
        {
            if( isFrozen )
                return; 

            // The snapshot holds only running servers, so idle listeners never receive a target.
            immutableClients = instances.Where( pc => pc.IsRunning() ).ToArray();
        }

        // Sending happens outside the lock and in parallel, so a slow client does not block
        // connections or other clients.
        Parallel.ForEach( immutableClients, pc => pc.SendResponse( args.Target() ) );

    } // Stats_Changed ()


    private void DisposeInstance( PipeMessageServer pc ) => RemoveInstance( pc );


    #region Members

    private readonly string dpRunConnectionUnderTheHood;

    private readonly Func<IProcessor> creator;

    private readonly IChangeNotifier sysStats;

    private readonly int maxConnectionsCount;

    private bool isFrozen;


    private readonly bool logConnection;

    private readonly string logName;


    private readonly object instances_lock = new object();


    private readonly List<PipeMessageServer> instances = new List<PipeMessageServer>();

    #endregion

} // class ResourcePool
