/// <summary>
/// Payload source node that exposes its child payload sources as a read-only list.
/// </summary>
public interface IGroupNode : IPayloadSource
{
    System.Collections.Generic.IReadOnlyList<IPayloadSource> GetChildren();
}
