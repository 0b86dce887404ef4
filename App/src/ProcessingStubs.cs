/// <summary>
/// Both methods ignore every argument and return false, so callers always see the frame or block as
/// not processed.
/// </summary>
public sealed class ProcessingStubs
{
    public static bool TryProcessFrame(int numInputSamples, int nChannels, double sampleRate, double[,] inBuffer, int inBufferTotalFrames, int inBufferUsedFrames, int inBufferOffset, double scale, double[,] outBuffer, int outBufferTotalFrames, int outBufferUsedFrames, bool flushMode)
    {
        return false;
    }

    public static bool TryProcessBlock(int uNumSamples, int nChannels, int inOffset, double dScaler, double[,] inputBuffer, int maxInLength, int readIn, int inSampleOffset, double[,] outputBuffer, int maxOutLength, int outSampleOffset, int outUsed, double zFrac, double[,] a, int iArSize, int i)
    {
        return false;
    }
}
