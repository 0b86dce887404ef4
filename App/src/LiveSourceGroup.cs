/*
 * Manages a set of live capture sources, keeping each controller and its TCP connection at
 * matching indices in two parallel lists. StartSources replaces the whole set and rolls back if
 * any connection fails, while StopSources disposes everything and raises the sources-changed and
 * status-changed events. Most other methods run one step on all sources in parallel, wait for
 * every task, and return true only if every source succeeded. In RunAllSources the first source is
 * prepared alone, and the timeout it reports is given to the rest. CollectResults turns the
 * connections into frame readers and merges several into one composite reader.
 */
using velveMex;
using cytaRia;
using evveTix.CharacterAnimation;
using evveTix.MotionCapture;
using evveTix.Video;
using zalleLixMath;
using cymeRo.Communication.Realtime;
using cymeRo.Communication.Realtime.MainOperations;
using zensaNix;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

internal sealed class LiveSourceGroup : IDisposable
{
	private readonly List<LiveSourceController> sources = new List<LiveSourceController>();

	private readonly List<TcpConnection> connections = new List<TcpConnection>();

	private EventHandler sourcesChanged;

	private EventHandler statusChanged;

	public LiveSourceGroup()
	{
	}

	public void StartSources(IEnumerable<LiveSourceInfo> sourceInfos)
	{
		// Any sources already running are disposed first, so a call replaces the set rather than
		// extending it.
		this.StopSources();
		try
		{
			foreach (LiveSourceInfo current in sourceInfos)
			{
				LiveSourceController controller = new LiveSourceController(current);
				TcpConnection connection = controller.Connect();
				// A null connection counts as failure. The controller is disposed here because it
				// is not yet in the list, and the catch below tears down the sources that were
				// already added.
				if (connection == null)
				{
					controller.Dispose();
					throw new ApplicationException("failed connect to live source on host " + current.HostName);
				}
				this.sources.Add(controller);
				this.connections.Add(connection);
				controller.AddFramesPerSecondChangedHandler(new EventHandler(this.OnSourceFramesPerSecondChanged));
			}
		}
		catch
		{
			this.StopSources();
			throw;
		}
		DelegateHelper.RaiseEvent(this, this.sourcesChanged);
	}

	public void StopSources()
	{
		// This flag records whether anything was torn down, so the events fire only when the set
		// actually changed; stopping an empty group raises nothing.
		bool flag = false;
		if (CollectionHelpers.HasItems(this.sources))
		{
			foreach (LiveSourceController current in this.sources)
			{
				// A fresh delegate instance still removes the earlier one, because delegate
				// equality compares the target and the method.
				current.RemoveFramesPerSecondChangedHandler(new EventHandler(this.OnSourceFramesPerSecondChanged));
				current.Dispose();
			}
			this.sources.Clear();
			flag = true;
		}
		if (CollectionHelpers.HasItems(this.connections))
		{
			foreach (TcpConnection current2 in this.connections)
			{
				current2.Dispose();
			}
			this.connections.Clear();
			flag = true;
		}
		if (flag)
		{
			DelegateHelper.RaiseEvent(this, this.sourcesChanged);
			DelegateHelper.RaiseEvent(this, this.statusChanged);
		}
	}

	public void Dispose()
	{
		this.StopSources();
	}

	/// <summary>
	/// Lock-free add: the combined delegate is published with CompareExchange, and the loop retries
	/// if another thread changed the field in between, so no concurrent add or remove is lost.
	/// </summary>
	public void AddSourcesChanged(EventHandler handler)
	{
		EventHandler eventHandler = this.sourcesChanged;
		EventHandler eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler value = (EventHandler)Delegate.Combine(eventHandler2, handler);
			eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.sourcesChanged, value, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	/// <summary>
	/// Same retry loop as AddSourcesChanged, but it removes the handler instead of combining it.
	/// </summary>
	public void RemoveSourcesChanged(EventHandler handler)
	{
		EventHandler eventHandler = this.sourcesChanged;
		EventHandler eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler value = (EventHandler)Delegate.Remove(eventHandler2, handler);
			eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.sourcesChanged, value, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	public bool AnyBindingReady()
	{
		// True as soon as any one connection has a stream; the other connections may still lack
		// one.
		return CollectionHelpers.HasItems(this.sources) && CollectionHelpers.HasItems(this.connections) && this.connections.Any((TcpConnection connection) => connection.GetStream() != null);
	}

	/// <summary>
	/// Returns the slowest source's frames per second, so sources at 30 and 60 report 30. An empty
	/// group reports 0 instead of letting Min throw.
	/// </summary>
	public float MinimumScore()
	{
		if (!CollectionHelpers.HasItems(this.sources))
		{
			return 0f;
		}
		return this.sources.Min((LiveSourceController source) => source.GetFramesPerSecond());
	}

	public void AddStatusChanged(EventHandler handler)
	{
		EventHandler eventHandler = this.statusChanged;
		EventHandler eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler value = (EventHandler)Delegate.Combine(eventHandler2, handler);
			eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.statusChanged, value, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	public void RemoveStatusChanged(EventHandler handler)
	{
		EventHandler eventHandler = this.statusChanged;
		EventHandler eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler value = (EventHandler)Delegate.Remove(eventHandler2, handler);
			eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.statusChanged, value, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	private void OnSourceFramesPerSecondChanged(object sender, EventArgs e)
	{
		DelegateHelper.RaiseEvent(this, this.statusChanged);
	}

	public bool RunAllSources(bool strictMode)
	{
	    if (!this.sources.Any())
		{
			return false;
		}
	    // The first source is prepared with no timeout. The timeout it reports is then passed to
	    // every remaining source.
	    if (!this.sources.First().PrepareBroadcasting(strictMode, null, out var timeout, out _))
			return false;
	    var enumerdle = this.sources.Skip(1);
	    var enumerable = enumerdle as LiveSourceController[] ?? enumerdle.ToArray();
	    if (! enumerable.Any())
        {
			return true;
		}
	    // Each task writes only its own slot, so no locking is needed. WaitAll rethrows any task's
	    // exception as an AggregateException.
	    var value = new bool[enumerable.Count()];
	    var array = (enumerable.Select((LiveSourceController source, int index) => Task.Run(() => value[index] = source.PrepareBroadcasting(strictMode, timeout, out _, out _)))).ToArray<Task<bool>>();
		Task.WaitAll(array);
		return value.All((bool passed) => passed);
	}

	public IFrameReader CollectResults()
	{
	   // One reader is built concurrently per connection, each in its own slot, so reader order
	   // matches connection order.
	   var list = new FrameStreamReader[connections.Count];
		var array = (connections.Select((TcpConnection connection, int index) => Task.Run(() => list[index] = new FrameStreamReader(connection.GetStream(), 10.0)))).ToArray();
		Task.WaitAll(array);
	    // A single connection's reader is returned directly; any other count is wrapped in a
	    // CompositeFrameReader.
	    return list.Length == 1 ? list[0] : new CompositeFrameReader(list, 1.0);
	}

	public bool AllAcceptStatus(LiveSourceStatus status)
	{
		bool result = true;
		// Sources are waited on one after another, not in parallel. A failure does not stop the
		// loop, so every source gets its wait.
		foreach (LiveSourceController current in this.sources)
		{
			if (!current.WaitForStatus(status, null, null))
			{
				result = false;
			}
		}
		return result;
	}

	public bool AllStatusEquals(LiveSourceStatus status)
	{
		return this.sources.All((LiveSourceController source) => source.Status == status);
	}

	public bool ApplyCalibration(TransformTriple[] transforms, float tolerance)
	{
		// The transforms array is a flat list across all sources' cameras, sliced in source order.
		// With camera counts 2 and 3, source 0 gets transforms[0..1] and source 1 gets
		// transforms[2..4], so the array must hold at least the total camera count.
		TransformTriple[][] array = new TransformTriple[this.sources.Count][];
		int i = 0;
		for (int j = 0; j < this.sources.Count; j++)
		{
			int cameraCount = this.sources[j].GetSourceInfo().CameraCount;
			array[j] = new TransformTriple[cameraCount];
			for (int k = 0; k < cameraCount; k++)
			{
				array[j][k] = transforms[i++];
			}
		}
		bool[] results = new bool[this.sources.Count];
		Task[] array2 = (from task in this.sources.Select((LiveSourceController source, int index) => Task.Run(() => results[index] = source.StartBroadcasting(array[index], tolerance)))
		select task).ToArray<Task>();
		Task.WaitAll(array2);
		return results.All((bool passed) => passed);
	}

	public void RefreshSources()
	{
		this.sources.ForEach(delegate(LiveSourceController source)
		{
			source.StopBroadcasting();
		});
	}

	public bool CheckSourcesWith(string key)
	{
		// A shared token is created only when there are several sources; a lone source gets null.
		string token = (this.sources.Count > 1) ? ProfileRecord.CreateToken(true) : null;
		bool[] results = new bool[this.sources.Count];
		Task[] array = (from task in this.sources.Select((LiveSourceController source, int index) => Task.Run(() => results[index] = source.PrepareRecording(key, token)))
		select task).ToArray<Task>();
		Task.WaitAll(array);
		return results.All((bool passed) => passed);
	}

	public bool AllSourcesReady()
	{
		bool[] results = new bool[this.sources.Count];
		Task[] array = (from task in this.sources.Select((LiveSourceController source, int index) => Task.Run(() => results[index] = source.StartRecording()))
		select task).ToArray<Task>();
		Task.WaitAll(array);
		return results.All((bool passed) => passed);
	}

	public void ResetSources()
	{
		this.sources.ForEach(delegate(LiveSourceController source)
		{
			source.StopRecording();
		});
	}
}
