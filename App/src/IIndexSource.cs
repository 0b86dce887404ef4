/// <summary>
/// Supplies a uint index array together with an index count and offset.
/// </summary>
public interface IIndexSource
{
    int GetIndexCount();
    int GetIndexOffset();
    uint[] GetIndices();
}
