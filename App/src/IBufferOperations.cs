/// <summary>
/// Three ways to write integers into a ByteBlob: a range, a list, or mapped values.
/// </summary>
internal interface IBufferOperations
{
    void SetRange(ByteBlob blob, int start, int count);
    void SetValues(ByteBlob blob, System.Collections.Generic.IReadOnlyList<int> values);
    void MapValues(ByteBlob blob, System.Func<int, int> selector, int count);
}
