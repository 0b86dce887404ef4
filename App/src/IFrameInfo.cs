/// <summary>
/// Reports a frame's index together with its frame key.
/// </summary>
internal interface IFrameInfo
{
    int GetIndex();
    BytePairKey GetFrame();
}
