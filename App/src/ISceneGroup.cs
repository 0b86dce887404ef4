/// <summary>
/// Payload source that exposes its group nodes as a read-only list.
/// </summary>
public interface ISceneGroup : IPayloadSource
{
    System.Collections.Generic.IReadOnlyList<IGroupNode> GetGroups();
}
