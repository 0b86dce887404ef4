/// <summary>
/// An IFrameBuffer that also exposes an IVideoConfig through GetPoseSource.
/// </summary>
internal interface IPoseHolder : IFrameBuffer
{
    IVideoConfig GetPoseSource();
}
