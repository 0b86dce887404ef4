using System;
using ellaZa.Codecs.ImageLike;

namespace ellaZa.Background
{
    /// <summary>
    /// Builds a background byte by byte, whatever the pixel layout: Mean is the average of each
    /// byte over the added frames and Max the largest value it took.
    /// </summary>
    public class PerByteBackgroundAccumulator : IBackgroundAccumulator
    {
        private readonly int[] sums;
        private readonly byte[] maxValues;
        private int frameCount;

        public int SizeInBytes
        {
            get;
            private set;
        }

        public PerByteBackgroundAccumulator(int sizeInBytes)
        {
            SizeInBytes = sizeInBytes;
            this.sums = new int[sizeInBytes];
            this.maxValues = new byte[sizeInBytes];
        }

        /// <summary>
        /// The frame has to hold at least SizeInBytes bytes; only those are read.
        /// </summary>
        public void Add(byte[] frameData)
        {
            for (int i = 0; i < sums.Length; i++)
            {
                byte value = frameData[i];
                sums[i] += value;
                if (value > maxValues[i])
                    maxValues[i] = value;
            }
            frameCount++;
        }

        /// <summary>
        /// Like the depth accumulator, Mean falls back to Max (all zero) when no frame was added.
        /// </summary>
        public BackgroundData GetResult()
        {
            var result = new BackgroundData(SizeInBytes);
            for (int i = 0; i < sums.Length; i++)
                result.Mean[i] = frameCount > 0 ? (byte)(sums[i] / frameCount) : maxValues[i];
            Buffer.BlockCopy(maxValues, 0, result.Max, 0, SizeInBytes);
            return result;
        }
    }
}
