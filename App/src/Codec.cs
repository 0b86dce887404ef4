/// <summary>
/// A decoder made by CodecRegistry for one stream. It declares nothing itself: the registry returns
/// it as this general type and each caller casts it to the decoder it registered (IVideoSource,
/// ArchiveEntry, ...).
/// </summary>
public interface Codec
{
}
