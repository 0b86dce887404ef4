/// <summary>
/// Allocates three parallel arrays of half the pool size, rounded down (seven entries each for 15),
/// while GetIndex reports the full pool size passed in.
/// </summary>
internal sealed class FrameIndexBuffer : IFrameInfo
{
    private readonly int POOL_SIZE;

    private readonly ushort[] mPoolUshorts;
    private readonly int[] mPoolInts;
    private readonly int[] mPoolIndices;

    public FrameIndexBuffer(int poolSize)
    {
        POOL_SIZE = poolSize;

        int N = poolSize / 2;
        mPoolUshorts = new ushort[N];
        mPoolInts = new int[N];
        mPoolIndices = new int[N];
    }

    public int GetIndex() => POOL_SIZE;
}
