using System;
using System.Windows.Threading;

internal abstract class CommandHandlerBase : DispatcherRunner
{
	private readonly MotionCaptureSession session;

	protected CommandHandlerBase(Dispatcher dispatcher, MotionCaptureSession session = null)
		: base(dispatcher)
	{
		this.session = session;
	}

	protected MotionCaptureSession GetContext()
	{
		return session;
	}

	/// <summary>
	/// Every request fails with InvalidOperationException, so a handler supports a command only by
	/// overriding this method.
	/// </summary>
	public override ApiResponse Process(CommandRequest request)
	{
		string format = ResourceStrings4.GetString(-194593807);
		throw new InvalidOperationException(string.Format(format, request.GetCommandName()));
	}
}
