/// <summary>
/// Receives scenes through its single Consume method.
/// </summary>
internal interface IResultSink
{
    void Consume(Scene2 scene);
}
