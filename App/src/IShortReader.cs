public interface IShortReader : IPayloadSource, IMetadataSource
{
    short GetVersion();
}
