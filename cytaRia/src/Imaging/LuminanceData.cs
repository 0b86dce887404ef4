/*
 * Holds one count per frame for an inclusive frame range, indexed by offset from BeginFrame:
 * frames 10 to 19 give ten slots.
 */
namespace cytaRia.Imaging
{
    public sealed class LuminanceData
    {
        public int BeginFrame { get; private set; }

        public int FramesCount { get; private set; }

        public LuminanceData(int beginFrame, int endFrame)
        {
            this.BeginFrame = beginFrame;
            this.FramesCount = endFrame - beginFrame + 1;
            this.LuminanceByFrame = new int[this.FramesCount];
        }

        public void Add(int luminance, int frameIndex)
        {
            // Frames at or past the end of the range are dropped instead of being stored.
            if ((frameIndex - this.BeginFrame) < LuminanceByFrame.Length)
            {
                this.LuminanceByFrame[frameIndex - this.BeginFrame] = luminance;
            }
        }

        public int[] LuminanceByFrame { get; private set; }
    }
}
