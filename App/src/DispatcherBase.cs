/*
 * Runs work as steps on the dispatcher of the constructing thread: subclasses implement Execute
 * and queue steps with Post, each wrapped in an InvokeContext at Background priority. Run reads
 * the owner's continueOnError and exceptionFilter when the step executes, so later changes affect
 * steps already queued. WaitForDispatch pumps the queue until its own Background callback runs, so
 * earlier queued steps finish first.
 */
using System;
using System.Threading;
using System.Windows.Threading;

internal abstract partial class DispatcherBase
{
		protected readonly Dispatcher dispatcher;
		protected volatile bool isStopped;
		private EventHandler finished;
		protected bool continueOnError;
		protected Func<Exception, bool> exceptionFilter;

		public abstract void Execute();

		public DispatcherBase()
		{
			// Must be constructed on the thread that should run posted steps; CurrentDispatcher
			// creates a dispatcher for that thread if none exists.
			dispatcher = Dispatcher.CurrentDispatcher;
		}

		public void AddHandler(EventHandler h)
		{
			// Lock-free update: the new delegate is stored only if the field still holds the
			// snapshot; otherwise the loop retries with the value read back.
			EventHandler original, read = finished;
			do
			{
				original = read;
				EventHandler updated = (EventHandler)Delegate.Combine(original, h);
				read = Interlocked.CompareExchange(ref finished, updated, original);
			} while (read != original);
		}
		public void RemoveHandler(EventHandler h)
		{
			EventHandler original, read = finished;
			do
			{
				original = read;
				EventHandler updated = (EventHandler)Delegate.Remove(original, h);
				read = Interlocked.CompareExchange(ref finished, updated, original);
			} while (read != original);
		}

		protected void Post(Action action)
		{
			InvokeContext context = new InvokeContext();
			context.action = action;
			context.owner = this;
			dispatcher.BeginInvoke(new Action(context.Run), DispatcherPriority.Background);
		}

		protected virtual void NotifyHandlers()
		{
			if (finished != null)
			{
				finished(this, new EventArgs());
			}
		}

		public virtual void EnableRecovery()
		{
			continueOnError = true;
		}
		public virtual Func<Exception, bool> GetExceptionFilter()
		{
			return exceptionFilter;
		}
		public virtual void SetExceptionFilter(Func<Exception, bool> value)
		{
			exceptionFilter = value;
		}
		public virtual void Stop()
		{
			isStopped = true;
		}

		protected void WaitForDispatch()
		{
			DispatcherFrame frame = new DispatcherFrame();
			DispatcherOperation p = this.dispatcher.BeginInvoke(
				DispatcherPriority.Background,
				new DispatcherOperationCallback(ExitFrame),
				frame
				);
			Dispatcher.PushFrame(frame);

			// If the frame ended before ExitFrame ran, the queued callback is aborted so it cannot
			// fire later.
			if (p.Status != DispatcherOperationStatus.Completed)
			{
				p.Abort();
			}
		}

		private static object ExitFrame(object op)
		{
			((DispatcherFrame)op).Continue = false;
			return null;
		}

		private sealed partial class InvokeContext
		{
			public Action action;
			public DispatcherBase owner;

			/// <summary>
			/// Runs the posted step. A failing step goes on to the dispatcher unless recovery is
			/// enabled or the exception filter accepts the exception; then it is logged and dropped.
			/// </summary>
			internal void Run()
			{
				try
				{
					action();
				}
				catch (Exception e) when (owner.continueOnError || (owner.exceptionFilter != null && owner.exceptionFilter(e)))
				{
					TempLogger.Log("{0}", e);
				}
			}
		}
}
