/*
 * Wraps one exception as event data, returned unchanged by GetException.
 */
using System;

internal sealed class ExceptionEventArgs : EventArgs {
	private readonly Exception exception;


	public ExceptionEventArgs(Exception exception)
	{
		this.exception = exception;
		return;
	}


	public Exception GetException()
	{
		return this.exception;
	}
}
