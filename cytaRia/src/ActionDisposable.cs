/*
 * Runs the given action on the first Dispose only, setting the flag first so a throwing action
 * never reruns.
 */
using System;

namespace cytaRia {
	public class ActionDisposable : IDisposable {
		bool isDisposed;
		readonly Action action;

		public Action Action {
			get { return action; }
		}

		public ActionDisposable(Action action) {
			this.action = action;
		}

		public void Dispose() {
			if (!isDisposed) {
				isDisposed = true;
				
				action();
			}
		}
	}
}
