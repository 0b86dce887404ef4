/// <summary>
/// What a record source hands its frames to. It declares nothing itself: the source asks the
/// command it holds for the handler interfaces (IUndoableCommand, IVideoRotationHandler,
/// IQuaternionHandler) and feeds those it finds.
/// </summary>
public interface Command
{
}
