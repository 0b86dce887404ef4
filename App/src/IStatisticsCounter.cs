/// <summary>
/// Four integer counters: total and dropped frames, errors, and byte size.
/// </summary>
internal interface IStatisticsCounter
{
    int GetTotalFrames();
    int GetDroppedFrames();
    int GetErrorCount();
    int GetByteSize();
}
