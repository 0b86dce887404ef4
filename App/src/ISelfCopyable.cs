/// <summary>
/// T must be a class implementing this interface, letting CloneSelf return a concrete type without
/// casting.
/// </summary>
internal interface ISelfCopyable<T> where T : class, ISelfCopyable<T>
{
    T CloneSelf();
}
