/*
 * Runs one SceneJobQueue per character in the session, one after another. Start subscribes to
 * every queue's completion but starts only the first queue, and each completion starts the next
 * one. The completion handler adds each finished queue's accumulated iterations to totalWeight and
 * records the elapsed time. After the last queue, or after any completion that follows Cancel, it
 * computes iterations per second and raises completed. currentIndex is the shared cursor that
 * pairs each completion with a queue, so the queues are expected to finish in start order.
 */
using cytaRia;
using evveTix.CharacterAnimation;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

internal sealed class CharacterPlayback
{
	/// <summary>
	/// Holds one queue per entry in session.CharacterMocaps, indexed like the characters.
	/// </summary>
	private readonly SceneJobQueue[] queues;

	private readonly MotionCaptureSession session;

	private EventHandler completed;

	private int currentIndex;

	private Stopwatch stopwatch;

	private bool cancelled;

	private int totalWeight;

	private TimeSpan elapsedTime;

	private double averageRate;

	public int GetTotalWeight()
	{
		return this.totalWeight;
	}

	protected void SetTotalWeight(int value)
	{
		this.totalWeight = value;
	}

	public TimeSpan GetElapsedTime()
	{
		return this.elapsedTime;
	}

	protected void SetElapsedTime(TimeSpan value)
	{
		this.elapsedTime = value;
	}

	public double GetAverageRate()
	{
		return this.averageRate;
	}

	protected void SetAverageRate(double value)
	{
		this.averageRate = value;
	}

	public double GetSelectedCharacterValue()
	{
		// SelectedCharacterIndex is used directly as an array index, so it must lie within the
		// queue array.
		return this.queues[this.session.SelectedCharacterIndex].GetLastResidual();
	}

	/// <summary>
	/// The factory is called once per queue, so each queue gets its own optimizer sequence; a null
	/// result leaves that queue unchanged.
	/// </summary>
	public void SendEventsToAll(Func<IEnumerable<PoseOptimizerBase>> optimizersFactory)
	{
		SceneJobQueue[] array = this.queues;
		for (int i = 0; i < array.Length; i++)
		{
			SceneJobQueue queue = array[i];
			IEnumerable<PoseOptimizerBase> enumerable = optimizersFactory();
			bool flag = enumerable != null;
			if (flag)
			{
				foreach (PoseOptimizerBase current in enumerable)
				{
					queue.Enqueue(current);
				}
			}
		}
	}

	/// <summary>
	/// Creates the stopwatch that OnQueueCompleted reads, so Start must run before any queue
	/// completes. It resets the weight and the cursor but leaves the cancelled flag as it is.
	/// </summary>
	public void Start()
	{
		this.stopwatch = new Stopwatch();
		this.stopwatch.Start();
		this.SetTotalWeight(0);
		this.currentIndex = 0;
		for (int i = 0; i < this.queues.Length; i++)
		{
			this.queues[i].AddCompleted(new EventHandler(this.OnQueueCompleted));
		}
		this.queues[0].Start();
	}

	public void Cancel()
	{
		// Setting the flag stops OnQueueCompleted from starting any further queue.
		this.cancelled = true;
		for (int i = 0; i < this.queues.Length; i++)
		{
			this.queues[i].Cancel();
		}
	}

	/// <summary>
	/// Lock-free subscribe: it retries Combine and CompareExchange until no other thread has
	/// changed the delegate in between.
	/// </summary>
	public void AddCompleted(EventHandler handler)
	{
		EventHandler eventHandler = this.completed;
		EventHandler eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler value = (EventHandler)Delegate.Combine(eventHandler2, handler);
			eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.completed, value, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	public void RemoveCompleted(EventHandler handler)
	{
		EventHandler eventHandler = this.completed;
		EventHandler eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler value = (EventHandler)Delegate.Remove(eventHandler2, handler);
			eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.completed, value, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	public PoseStore[] GetCharacterPoses()
	{
		return this.queues.Select(queue => queue.GetLastPose()).ToArray<PoseStore>();
	}

	public Pose3D[] GetRootPoses()
	{
		// Gives null for a queue that has no last pose yet.
		return this.queues.Select(queue => (queue.GetLastPose() != null) ? queue.GetLastPose().KeyPose1 : null).ToArray<Pose3D>();
	}

	private void OnQueueCompleted(object sender, EventArgs e)
	{
		((SceneJobQueue)sender).RemoveCompleted(new EventHandler(this.OnQueueCompleted));
		// The queue whose iterations are added is picked by currentIndex, not by sender.
		this.SetTotalWeight(this.GetTotalWeight() + this.queues[this.currentIndex].GetAccumulatedIterations());
		this.SetElapsedTime(this.stopwatch.Elapsed);
		this.currentIndex++;
		bool flag = this.currentIndex >= this.queues.Length;
		if (flag)
		{
			this.stopwatch.Stop();
			this.SetElapsedTime(this.stopwatch.Elapsed);
			// An int sum divided by a double gives a double rate, so there is no integer
			// truncation; for example, 12000 iterations over 4 seconds gives 3000.
			this.SetAverageRate(this.GetTotalWeight() / this.GetElapsedTime().TotalSeconds);
			DelegateHelper.RaiseEvent(this, this.completed);
		}
		else
		{
			bool flag2 = !this.cancelled;
			if (flag2)
			{
				this.queues[this.currentIndex].Start();
			}
			else
			{
				this.stopwatch.Stop();
				this.SetElapsedTime(this.stopwatch.Elapsed);
				this.SetAverageRate(this.GetTotalWeight() / this.GetElapsedTime().TotalSeconds);
				DelegateHelper.RaiseEvent(this, this.completed);
			}
		}
	}

	public CharacterPlayback(MotionCaptureSession session)
	{
		this.session = session;
		int characterMocaps = this.session.CharacterMocaps.Length;
		this.queues = Enumerable.Range(0, characterMocaps)
			.Select(index => new SceneJobQueue(session, index, session.Dispatcher)).ToArray<SceneJobQueue>();
	}
}
