/*
 * Runs a subclass job against a MotionCaptureSession, tracking running and paused state with two
 * stopwatches and reporting progress and completion through ticked and completed events that carry
 * the item count and total elapsed time. Subclasses provide Initialize, OnStart, Run and
 * GetItemCount. SetRunning(true) clears hasStopped and starts both stopwatches, SetPaused(true)
 * stops them, and Stop pauses, marks hasStopped and raises completed. Frame work goes to a
 * KeyframeBaker, either directly or through InvokeOnDispatcher, which shows a StatusWindow while
 * the action runs on the session's dispatcher.
 */
using App.Views;
using cytaRia;
using System;
using System.Diagnostics;
using System.Windows.Threading;

public abstract class TimedProcess
{
	protected readonly MotionCaptureSession context;
	private readonly KeyframeBaker keyframeBaker;
	protected readonly Action runAction;
	protected readonly Stopwatch runStopwatch = new Stopwatch();
	protected readonly Stopwatch totalStopwatch = new Stopwatch();
	/// <summary>
	/// Set by Stop and cleared by SetRunning(true); while set, RaiseTickedIfRunning raises nothing.
	/// </summary>
	protected Boolean hasStopped;
	private Boolean running;
	private Boolean paused;
	private Boolean enabled;
	private EventHandler<FramesPerSecondEventArgs> ticked;
	private EventHandler<FramesPerSecondEventArgs> completed;

	public abstract void Initialize();
	protected abstract void OnStart();
	protected abstract void Run();

	protected abstract Int32 GetItemCount();

	public TimedProcess(MotionCaptureSession session,
			  Boolean isEnabled)
	{
		this.context = session;
		this.SetEnabled(isEnabled);
		this.keyframeBaker = new KeyframeBaker(session);
		// Bound once here; since Run is abstract, the delegate calls the subclass implementation.
		this.runAction = Run;
		return;
	}
	public Boolean IsRunning()
	{
		return this.running;
	}
	protected void SetRunning(Boolean value)
	{
		this.running = value;
		// Setting false leaves the stopwatches alone, and SetPaused(false) does not restart them;
		// they resume only through SetRunning(true).
		if (value) {
			this.hasStopped = false;
			this.runStopwatch.Start();
			this.totalStopwatch.Start();
		}
		return;
	}
	public Boolean IsPaused()
	{
		return this.paused;
	}
	protected void SetPaused(Boolean value)
	{
		this.paused = value;
		if (value) {
			this.runStopwatch.Stop();
			this.totalStopwatch.Stop();
		}
		return;
	}
	public Boolean IsActive()
	{
		// Active means running and not paused; after Stop it is false because Stop pauses but
		// leaves running set.
		if (this.IsRunning()) {
			return !this.IsPaused();
		}
		return false;
	}
	public Boolean IsEnabled()
	{
		return this.enabled;
	}
	private void SetEnabled(Boolean value)
	{
		this.enabled = value;
		return;
	}
	public void AddTicked(EventHandler<FramesPerSecondEventArgs> handler)
	{
		// Lock-free add: if another thread replaced ticked between the read and CompareExchange,
		// the returned list differs from expected and the combine is retried on it. The other
		// three accessors use the same loop.
		EventHandler<FramesPerSecondEventArgs> current = ticked;
		while (true) {
			EventHandler<FramesPerSecondEventArgs> expected = current;
			EventHandler<FramesPerSecondEventArgs> combined = (EventHandler<FramesPerSecondEventArgs>)Delegate.Combine(expected,
																		 handler);
			current = System.Threading.Interlocked.CompareExchange(ref ticked,
																combined,
																expected);
			if (current == (Object)expected) {
				return;
			}
		}
	}
	public void RemoveTicked(EventHandler<FramesPerSecondEventArgs> handler)
	{
		EventHandler<FramesPerSecondEventArgs> current = ticked;
		while (true) {
			EventHandler<FramesPerSecondEventArgs> expected = current;
			// Removing a handler that is not subscribed leaves the list unchanged.
			EventHandler<FramesPerSecondEventArgs> remaining = (EventHandler<FramesPerSecondEventArgs>)Delegate.Remove(expected,
																		handler);
			current = System.Threading.Interlocked.CompareExchange(ref ticked,
																remaining,
																expected);
			if (current == (Object)expected) {
				return;
			}
		}
	}
	public void AddCompleted(EventHandler<FramesPerSecondEventArgs> handler)
	{
		EventHandler<FramesPerSecondEventArgs> current = completed;
		while (true) {
			EventHandler<FramesPerSecondEventArgs> expected = current;
			EventHandler<FramesPerSecondEventArgs> combined = (EventHandler<FramesPerSecondEventArgs>)Delegate.Combine(expected,
																		 handler);
			current = System.Threading.Interlocked.CompareExchange<EventHandler<FramesPerSecondEventArgs>>(ref completed,
																				   combined,
																				   expected);
			if (current == (Object)expected) {
				return;
			}
		}
	}
	public void RemoveCompleted(EventHandler<FramesPerSecondEventArgs> handler)
	{
		EventHandler<FramesPerSecondEventArgs> current = completed;
		while (true) {
			EventHandler<FramesPerSecondEventArgs> expected = current;
			EventHandler<FramesPerSecondEventArgs> remaining = (EventHandler<FramesPerSecondEventArgs>)Delegate.Remove(expected,
																		handler);
			current = System.Threading.Interlocked.CompareExchange<EventHandler<FramesPerSecondEventArgs>>(ref completed,
																				   remaining,
																				   expected);
			if (current == (Object)expected) {
				return;
			}
		}
	}
	public virtual void Flush()
	{
		// Clears the baker's cache; subclasses overriding Flush keep this only by calling the
		// base.
		this.keyframeBaker.ResetCache();
		return;
	}
	public virtual void Stop()
	{
		this.SetPaused(true);
		this.hasStopped = true;
		this.RaiseCompleted();
		return;
	}
	protected void RaiseCompleted()
	{
		FramesPerSecondEventArgs args = new FramesPerSecondEventArgs();

		// The count comes from the subclass at raise time; elapsed time is from totalStopwatch
		// only.
		args.SetFrameCount(this.GetItemCount());
		args.SetElapsed(this.totalStopwatch.Elapsed);
		FramesPerSecondEventArgs eventArgs = args;
		DelegateHelper.RaiseEvent(this,
								  completed,
								  eventArgs);
		return;
	}
	protected virtual void OnStarted()
	{
		// By default this only pauses, stopping both stopwatches.
		this.SetPaused(true);
		return;
	}
	protected virtual DispatcherPriority GetDispatcherPriority()
	{
		return DispatcherPriority.SystemIdle;
	}
	protected void RaiseTickedIfRunning()
	{
		if (!this.hasStopped) {
			this.RaiseTicked();
		}
		return;
	}
	protected void RaiseTicked()
	{
		FramesPerSecondEventArgs args = new FramesPerSecondEventArgs();

		args.SetFrameCount(this.GetItemCount());
		args.SetElapsed(this.totalStopwatch.Elapsed);
		FramesPerSecondEventArgs eventArgs = args;
		DelegateHelper.RaiseEvent<FramesPerSecondEventArgs>(this,
														 ticked,
														 eventArgs);
		return;
	}
	internal virtual Int32 GetExtraCount()
	{
		return 0;
	}
	protected void ScheduleFrames(Int32 first,
					   Int32 second,
					   Int32 third)
	{
		// The baker is handed InvokeOnDispatcher, so any work it passes through runs under a
		// StatusWindow on the session's dispatcher.
		KeyframeBaker baker = this.keyframeBaker;
		int firstValue = first;
		int secondValue = second;
		int thirdValue = third;
		Action<Action> invoker = new Action<Action>(this.InvokeOnDispatcher);

		baker.InvokeWithDispatcher(firstValue, secondValue, thirdValue, invoker);
	}
	protected void ScheduleFrame(Int32 first,
					   Int32 second,
					   Int32 third,
					   Boolean flag)
	{
		KeyframeBaker baker = this.keyframeBaker;
		int firstValue = first;
		int secondValue = second;
		int thirdValue = third;
		bool flagValue = flag;

		// Unlike ScheduleFrames, this calls the baker directly on the caller's thread with no
		// status window.
		baker.ApplyToAll(firstValue, secondValue, thirdValue, flagValue);
	}
	private void InvokeOnDispatcher(Action action)
	{
		DispatcherInvoker invoker = new DispatcherInvoker();
		invoker.Owner = this;
		invoker.Action = action;
		// The status window is shown around invoker.Invoke, which waits for the action.
		StatusWindow.ShowAndInvoke(new Action(invoker.Invoke),
								   ResourceStrings4.GetString(-194613762),
								   false,
								   true);
		return;
	}

	private sealed class DispatcherInvoker {
		public Action Action;
		public TimedProcess Owner;


		internal void Invoke()
		{
			// InvokeAsync queues the action on the session's dispatcher and Wait blocks until it
			// completes or is aborted; the returned status is not used.
			DispatcherOperationStatus status = this.Owner.context.Dispatcher.InvokeAsync(this.Action).Wait();
			return;
		}
	}
}
