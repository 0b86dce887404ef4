internal interface IIndexedSource : IVideoConfig
{
    int? GetIndex();
}
