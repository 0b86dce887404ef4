/// <summary>
/// A request that reaches a processor through the automation pipe; CommandMessage is the form read
/// from the client's JSON.
/// </summary>
internal abstract class CommandRequest
{
    /// <summary>
    /// The name of the requested command.
    /// </summary>
    public abstract string GetCommandName();
}
