/// <summary>
/// A command that can also record an image frame.
/// </summary>
internal interface IUndoableCommand : Command
{
    void Record(IImageFrame frame);
}
