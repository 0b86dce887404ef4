/*
 * Throttles an action: Invoke runs it on the first call, then only when at least Interval has
 * passed on the chronometer since the last run. Calls inside the interval are dropped, not
 * deferred.
 */
using System;

namespace cytaRia
{
	public sealed class IntervalActionInvoker
	{
		public Action Action
		{
			get { return action; }
		}

		public TimeSpan Interval
		{
			get { lock( syncRoot ) { return interval; } }
			set { lock( syncRoot ) { interval = value; } }
		}

		readonly Action action;
		readonly IChronometer chronometer;

		TimeSpan interval = TimeSpan.Zero;
		TimeSpan? lastInvocation;
		readonly object syncRoot = new object();

		public IntervalActionInvoker( Action action, IChronometer chronometer = null )
		{
			this.action = action;
			this.chronometer = chronometer ?? Chronometers.Default;
		}

		public void Invoke()
		{
			TimeSpan now = chronometer.Value;

			bool isBlocked = true;
			lock( syncRoot )
			{
				if( !lastInvocation.HasValue || ( now - lastInvocation.Value >= interval ) )
				{
					isBlocked = false;
					// The time is recorded under the lock before the action runs, so concurrent
					// callers within one interval let only one through; the action itself runs
					// outside the lock.
					lastInvocation = now;
				}
			}

			if( !isBlocked )
			{
				action();
			}
		}
	}
}
