/// <summary>
/// Extends the clip provider with an enumerator that yields typed value slots.
/// </summary>
internal interface IEnumerableSource<T> : IClipProvider
{
    IValueSlot<T> GetEnumerator();
}
