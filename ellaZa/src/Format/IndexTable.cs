/*
 * Records frame lengths in the order the frames are added and derives each frame's byte offset
 * from them. The lengths are grouped into blocks of 256, and each block stores only its own
 * starting offset. Add fills the last block or opens a new one at the current EndOffset. A lookup
 * splits a frame index into a block and a position, then sums the lengths within that block.
 * FirstFrameOffset must be set before the first Add, because it seeds EndOffset, and both types
 * serialize their counters and lists between begin and end markers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;

namespace ellaZa.Format {
	internal sealed class IndexBlock : IElement {
		public const int BLOCK_SIZE_IN_FRAMES = 256;

		public long Offset { get; set; }

		public int FrameCount { get; private set; }

		/// <summary>
		/// IndexTable.Add checks this and opens a new block instead of overflowing this one.
		/// </summary>
		public bool IsFull { get { return FrameCount == BLOCK_SIZE_IN_FRAMES; } }

		private readonly int[] frameLengths = new int[BLOCK_SIZE_IN_FRAMES];

		/// <summary>
		/// Throws once 256 lengths are stored, so callers must check IsFull first.
		/// </summary>
		public void Add(int frameLength) {
			if(IsFull)
				throw new InvalidOperationException("Block is full");
			frameLengths[FrameCount++] = frameLength;
		}

		public int GetFrameLength(int index) {
			return frameLengths[index];
		}

		/// <summary>
		/// Adds the lengths of the frames before index to the block's start: with Offset 1000 and
		/// lengths 10, 20, 30, index 2 gives 1030. The cost grows with index, up to 255 additions.
		/// </summary>
		public long GetFrameOffset(int index) {
			long result = Offset;
			for(int i = 0; i < index; ++i)
				result += frameLengths[i];
			return result;
		}

		#region IElement members

		/// <summary>
		/// Only the first FrameCount lengths are written, so the size of a block on disk depends on
		/// how full it is.
		/// </summary>
		void IElement.Write(BinaryWriter writer) {
			writer.Write(Markers.IndexBlockBeginMarker);
			writer.Write(Offset);
			writer.Write(FrameCount);
			for(int i = 0; i < FrameCount; ++i)
				writer.Write(frameLengths[i]);
			writer.Write(Markers.IndexBlockEndMarker);
		}

		void IElement.Read(BinaryReader reader) {
			reader.CheckMarker(Markers.IndexBlockBeginMarker);
			Offset = reader.ReadInt64();
			FrameCount = reader.ReadInt32();
			// Rejects a count that would overrun the fixed 256-slot array before the loop reads
			// any lengths.
			if(FrameCount < 0 || FrameCount > BLOCK_SIZE_IN_FRAMES)
				throw new FileFormatException();
			for(int i = 0; i < FrameCount; ++i)
				frameLengths[i] = reader.ReadInt32();
			reader.CheckMarker(Markers.IndexBlockEndMarker);
		}

		#endregion

		#region Object overriden methods

		public override bool Equals(object obj) {
			var failure = obj as IndexBlock;
			if(ReferenceEquals(failure, null))
				return false;
			if(Offset != failure.Offset || FrameCount != failure.FrameCount)
				return false;
			// All 256 slots are compared, not just the first FrameCount.
			for(int i = 0; i < BLOCK_SIZE_IN_FRAMES; ++i)
				if(frameLengths[i] != failure.frameLengths[i])
					return false;
			return true;
		}

		[SuppressMessage("Microsoft.Usage", "CA2303:DoNotHardcodeLocaleSpecificStrings")]
		public override int GetHashCode() {
			// Uses only Offset and FrameCount; equal blocks share both, so their hashes agree.
			return Offset.GetHashCode() ^ FrameCount;
		}

		#endregion
	}

	[SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
	internal sealed class IndexTable : IElement {
		private readonly IList<IndexBlock> blocks = new List<IndexBlock>();

		/// <summary>
		/// With no blocks this is EndOffset, which holds the value given to the setter; after that
		/// it is the first block's Offset, which Add took from that same value.
		/// </summary>
		public long FirstFrameOffset {
			get {
				var first = blocks.FirstOrDefault();
				return first == null ? EndOffset : first.Offset;
			}
			// Allowed only before the first Add, since existing blocks already carry offsets based
			// on the old value.
			set {
				if(blocks.Count > 0)
					throw new InvalidOperationException("Set FirstFrameOffset before adding frames");
				EndOffset = value;
			}
		}

		public long EndOffset { get; private set; }

		public int FrameCount { get; private set; }

		public int MaxFrameLength { get; private set; }

		/// <summary>
		/// Total frame bytes divided by the frame count: a first offset of 100, an end of 1100 and
		/// 4 frames give 250. Integer division truncates, and zero frames give 0.
		/// </summary>
		public int AvgFrameLength { get { return FrameCount <= 0 ? 0 : (int)((this.EndOffset - this.FirstFrameOffset) / FrameCount); } }

		/// <summary>
		/// A new block starts at EndOffset when there are no blocks or the last one is full, so
		/// block k always begins at frame 256*k.
		/// </summary>
		public void Add(int frameLength) {
			var currentItem = blocks.LastOrDefault();
			if(currentItem == null || currentItem.IsFull) {
				currentItem = new IndexBlock { Offset = EndOffset };
				blocks.Add(currentItem);
			}
			currentItem.Add(frameLength);
			FrameCount++;
			EndOffset += frameLength;
			if(frameLength > MaxFrameLength)
				MaxFrameLength = frameLength;
		}

		/// <summary>
		/// Frame 300 maps to block 1, position 44, and its offset is that block's Offset plus the
		/// first 44 lengths. An index past the last block makes the list indexer throw.
		/// </summary>
		public void GetFrameLengthAndOffset(int index, out int length, out long offset) {
			int blockIndex = index / IndexBlock.BLOCK_SIZE_IN_FRAMES;
			int internalFrameIndex = index - blockIndex * IndexBlock.BLOCK_SIZE_IN_FRAMES;
			var block = blocks[blockIndex];
			length = block.GetFrameLength(internalFrameIndex);
			offset = block.GetFrameOffset(internalFrameIndex);
		}

		#region IElement members

		/// <summary>
		/// FirstFrameOffset is not written separately; after Read it comes back as the first
		/// block's Offset.
		/// </summary>
		void IElement.Write(BinaryWriter writer) {
			writer.Write(Markers.IndexTableBeginMarker);
			writer.Write(FrameCount);
			writer.Write(EndOffset);
			writer.Write(MaxFrameLength);
			blocks.WriteElements(writer);
			writer.Write(Markers.IndexTableEndMarker);
		}

		/// <summary>
		/// The counters are restored as stored, not recomputed from the blocks.
		/// </summary>
		void IElement.Read(BinaryReader reader) {
			reader.CheckMarker(Markers.IndexTableBeginMarker);
			FrameCount = reader.ReadInt32();
			EndOffset = reader.ReadInt64();
			MaxFrameLength = reader.ReadInt32();
			blocks.ReadElements(reader);
			reader.CheckMarker(Markers.IndexTableEndMarker);
		}

		#endregion

		#region Object overriden methods

		public override bool Equals(object obj) {
			var failure = obj as IndexTable;
			if(ReferenceEquals(failure, null))
				return false;
			return FrameCount == failure.FrameCount && EndOffset == failure.EndOffset &&
				MaxFrameLength == failure.MaxFrameLength && blocks.ElementEquals(failure.blocks);
		}

		public override int GetHashCode() {
			return FrameCount ^ EndOffset.GetHashCode() ^ MaxFrameLength ^ blocks.GetElementHashCode();
		}

		#endregion
	}
}
