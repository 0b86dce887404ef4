/*
 * This is a debug-only hook. While the disposed flag is set, it subscribes to a SharpDX
 * component's Disposing event and removes that subscription when the event fires.
 */
using System;

	internal sealed class DisposalTracker
	{
		volatile bool _disposed;

		public void ResetSubscription()
		{
			_disposed = false;
		}

		[System.Diagnostics.Conditional("DEBUG")]
		public void TrackComponent(SharpDX.Component resource)
		{
			if (_disposed)
			{
				resource.Disposing += DisposingHandler;
			}
		}

		void DisposingHandler(object sender, EventArgs args)
		{
			var resource = (SharpDX.Component)sender;
			resource.Disposing -= DisposingHandler;
		}
	}
