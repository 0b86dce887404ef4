/*
 * Builds a depth background by tracking, per pixel, the deepest reading seen and the average of
 * readings near it. Each Add call passes a frame of 16-bit depths through one shared pointer loop,
 * which updates the max, sum and counter arrays in step. GetResult then turns them into a
 * BackgroundData whose Mean holds the near-max averages and whose Max holds the maxima. Zero
 * depths are skipped.
 */
using System;
using ellaZa.Codecs.ImageLike;

namespace ellaZa.Background
{
    public class DepthBackgroundAccumulator : IBackgroundAccumulator
    {
        /// <summary>
        /// Three parallel arrays with one entry per depth pixel, sized from half the byte count.
        /// </summary>
        private readonly ushort[] maxDepths;
        private readonly int[] sumDepths;
        private readonly int[] counters;

        public int SizeInBytes
        {
            get;
            private set;
        }

        public DepthBackgroundAccumulator(int sizeInBytes)
        {
            SizeInBytes = sizeInBytes;

            int length = sizeInBytes / 2;
            this.maxDepths = new ushort[length];
            this.sumDepths = new int[length];
            this.counters = new int[length];
        }

        unsafe public void Add(ushort[] depthData)
        {
            fixed (ushort* pData = depthData)
            {
                this.Add(pData);
            }
        }

        /// <summary>
        /// The bytes are read as native-order ushorts; the array must hold at least
        /// maxDepths.Length values.
        /// </summary>
        unsafe public void Add(byte[] depthData)
        {
            fixed (byte* pData = depthData)
            {
                this.Add((ushort*)pData);
            }
        }

        /// <summary>
        /// Trace for one pixel: 1000 sets max 1000, sum 1000, count 1. 1050 raises the max; the
        /// average 1000 is only 50 below, within 105, so the sum grows to 2050. 2000 raises the
        /// max; the average 1025 is 975 below, over 200, so sum and count reset and restart at
        /// 2000. 1950 is within 200 and is added; 1700 is 300 below and ignored.
        /// </summary>
        unsafe private void Add(ushort* pDepthData)
        {
            fixed (ushort* pMaxDepths = maxDepths)
            {
                fixed (int* pSumDepths = sumDepths)
                {
                    fixed (int* pCounters = counters)
                    {
                        // The tolerance is the max divided by 10 in integer arithmetic, about ten
                        // percent.
                        const int range = 10;
                        ushort* pLocalDepthData = pDepthData, pLocalDataEnd = pDepthData + maxDepths.Length;
                        ushort* pLocalMaxDepths = pMaxDepths;
                        int* pLocalSumDepths = pSumDepths, pLocalCounters = pCounters;
                        while (pLocalDepthData < pLocalDataEnd)
                        {
                            ushort dValue = *pLocalDepthData;
                            if (dValue != 0)
                            {
                                ushort mValue = *pLocalMaxDepths;
                                if (dValue > mValue)
                                {
                                    *pLocalMaxDepths = mValue = dValue;
                                    int dCounter = *pLocalCounters;
                                    if (dCounter > 0)
                                    {
                                        ushort m = (ushort)(*pLocalSumDepths / dCounter);
                                        // When the new max is more than a tenth above the previous
                                        // average, the earlier readings are discarded so the
                                        // average restarts from the new max.
                                        if (mValue - m > mValue / range)
                                        {
                                            // outlayer
                                            *pLocalCounters = 0;
                                            *pLocalSumDepths = 0;
                                        }
                                    }
                                }

                                // The comparison is strict. With a max below 10 the tolerance is 0
                                // and nothing accumulates, so GetResult falls back to the max for
                                // that pixel.
                                if (mValue - dValue < mValue / range)
                                {
                                    *pLocalSumDepths = *pLocalSumDepths + dValue;
                                    *pLocalCounters = *pLocalCounters + 1;
                                }
                            }
                            pLocalDepthData++;
                            pLocalMaxDepths++;
                            pLocalSumDepths++;
                            pLocalCounters++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pixels with a nonzero counter get the truncated average of their near-max readings;
        /// pixels with none get their max, which stays 0 if every reading was 0.
        /// </summary>
        unsafe public BackgroundData GetResult()
        {
            BackgroundData result = new BackgroundData(SizeInBytes);
            fixed (byte* pMeanData = result.Mean)
            {
                fixed (int* pSumDepths = sumDepths)
                {
                    fixed (int* pCounters = counters)
                    {
                        fixed (ushort* pMaxDepths = maxDepths)
                        {
                            ushort* pLocalMeanData = (ushort*)pMeanData, pLocalMeanDataEnd = pLocalMeanData + maxDepths.Length;
                            int* pLocalSumDepths = pSumDepths, pLocalCounters = pCounters;
                            ushort* pLocalMaxDepths = pMaxDepths;
                            while (pLocalMeanData < pLocalMeanDataEnd)
                            {
                                int dCounter = *pLocalCounters;
                                *pLocalMeanData = dCounter > 0 ? (ushort)(*pLocalSumDepths / dCounter) : *pLocalMaxDepths;
                        
                                pLocalMeanData++;
                                pLocalCounters++;
                                pLocalSumDepths++;
                                pLocalMaxDepths++;
                            }
                        }
                    }
                }
            }
            // Copies the maxima byte for byte, so Max has the same native ushort layout as Mean.
            Buffer.BlockCopy(maxDepths, 0, result.Max, 0, SizeInBytes);
            return result;
        }
    }
}
