/*
 * Keeps a private copy of one frame so it can stay cached after the shared reader has moved on.
 * The constructor sizes per-track offset, length and timestamp tables from each track's item
 * count. CopyFrom copies the source's index, validity, error and data bytes, then fills those
 * tables item by item. The getters answer only from the tables, so they reflect the last CopyFrom.
 */
using System;
using System.Linq;
using System.IO;
using ellaZa.Format;

namespace ellaZa.Player
{
	partial class Player
	{
		class BufferedVideoFrame : IVideoFrame
		{
			readonly int[][] offsets;
			readonly int[][] lengths;
			readonly TimeSpan?[][] itemTimings;

			public BufferedVideoFrame(int[] trackItemCounts)
			{
				offsets = trackItemCounts.Select(count => new int[count]).ToArray();
				lengths = trackItemCounts.Select(count => new int[count]).ToArray();
				itemTimings = trackItemCounts.Select(count => new TimeSpan?[count]).ToArray();
				Data = new byte[0];
			}

			public void CopyFrom(IVideoFrame source)
			{
				Index = source.Index;
				IsValid = source.IsValid;
				LastIOException = source.LastIOException;
				// Data only grows: a reused frame keeps its larger array for a smaller source, so
				// Data.Length can exceed the payload, and only the item offsets and lengths
				// delimit content.
				if (Data == null || Data.Length < source.Data.Length)
					Data = new byte[source.Data.Length];

				Buffer.BlockCopy(source.Data, 0, Data, 0, source.Data.Length);

				FillLengthsAndOffsetsAndTimings(source);
			}

			void FillLengthsAndOffsetsAndTimings(IVideoFrame source)
			{
				// The loop bounds come from this frame's own tables, so the source must have at
				// least the tracks and items counted at construction.
				for (var trackIndex = 0; trackIndex < offsets.Length; trackIndex++)
				{
					for (var itemIndex = 0; itemIndex < offsets[trackIndex].Length; itemIndex++)
					{
						int length, offset;
						source.GetItemLengthAndOffset(trackIndex, itemIndex, out length, out offset);
						offsets[trackIndex][itemIndex] = offset;
						lengths[trackIndex][itemIndex] = length;

						itemTimings[trackIndex][itemIndex] = source.GetItemTimeSpan(trackIndex, itemIndex);
					}
				}
			}

			public bool IsValid { get; private set; }
			public int Index { get; private set; }
			public byte[] Data { get; private set; }
			public IOException LastIOException { get; private set; }

			public void GetItemLengthAndOffset(int trackIndex, int itemIndex, out int length, out int offset)
			{
				length = lengths[trackIndex][itemIndex];
				offset = offsets[trackIndex][itemIndex];
			}

			public TimeSpan? GetItemTimeSpan(int trackIndex, int itemIndex)
			{
				return itemTimings[trackIndex][itemIndex];
			}
		}
	}
}
