/*
 * Opens a stream in the layout VideoWriter produces and gives random access to its frames. The
 * constructor works in a fixed order: it reads the prefix and header from the start, then the
 * postfix from the end of the stream, and the postfix's positions lead to the tail and the index
 * table. Seek looks up a frame's length and offset in the index table and has the single, reused
 * VideoFrame read it. CurrentFrame therefore shows new contents after every Seek. The stream has
 * to support Length and setting Position.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using ellaZa.Format;

namespace ellaZa {
	[SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
	public sealed class VideoReader {
		private readonly Stream stream;
		private readonly FilePrefix prefix = new FilePrefix();
		private readonly FilePostfix postfix = new FilePostfix();
		private readonly IndexTable indexTable = new IndexTable();
		private readonly VideoFrame videoFrame;
		private readonly IHeaderReadonly header;
		private readonly ITailReadonly tail;

		public IHeaderReadonly Header { get { return header; } }
		public ITailReadonly Tail { get { return tail; } }
		public int FrameCount { get { return indexTable.FrameCount; } }
		public int MaxFrameLength { get { return indexTable.MaxFrameLength; } }
		public int AvgFrameLength { get { return indexTable.AvgFrameLength; } }
		public Guid Guid { get { return prefix.Guid; } }
		public DateTime CreationMomentUtc { get { return prefix.CreationMoment; } }

		/// <summary>
		/// Ctor
		/// </summary>
		public VideoReader(Stream stream) {
			this.stream = stream;

			// The order matters: the postfix check relies on the position left after the header,
			// and the tail and the index table are found through postfix positions.
			ReadAndCheckPrefix();
			header = ReadHeader();
			ReadAndCheckPostfix();
			tail = ReadTail();
			ReadIndexTable();

			// The buffer is sized from the largest frame in the index, so every frame's data fits
			// without reallocating.
			videoFrame = new VideoFrame(Header, indexTable.MaxFrameLength);
		}

		private void ReadAndCheckPrefix() {
			prefix.ReadFromStream(stream);
			// Only version 1 is accepted; any other value throws with a formatted resource
			// message.
			if(prefix.Version != 1) {
				throw new FileFormatException(
					string.Format(Properties.Resources.UnsupportedVersionOfVideoFile, prefix.Version));
			}
		}

		private IHeaderReadonly ReadHeader() {
			var h = new Header();
			h.ReadFromStream(stream);
			return h;
		}

		private void ReadAndCheckPostfix() {
			// The postfix occupies the last SelfSizeInBytes bytes; a start before the end of the
			// header means the stream is too short.
			long pos = stream.Length - FilePostfix.SelfSizeInBytes;
			if(pos < stream.Position)
				throw new FileFormatException();
			stream.Position = pos;
			postfix.ReadFromStream(stream);
			// The stored TotalLength must equal the actual length, which rejects files that were
			// cut short or extended.
			if(postfix.TotalLength != stream.Length)
				throw new FileFormatException();
		}

		private ITailReadonly ReadTail() {
			stream.Position = postfix.TailPosition;
			var t = new Tail();
			t.ReadFromStream(stream);
			return t;
		}

		private void ReadIndexTable() {
			stream.Position = postfix.IndexTablePosition;
			indexTable.ReadFromStream(stream);
			// Bounds MaxFrameLength before the constructor uses it to size the frame buffer.
			if(indexTable.MaxFrameLength < 0 || indexTable.MaxFrameLength > stream.Length)
				throw new FileFormatException();
		}

		public IVideoFrame CurrentFrame {
			get { return videoFrame; }
		}

		/// <summary>
		/// An I/O failure while reading gives false instead of throwing, and the exception is kept
		/// in LastIOException; an index outside the table still throws here.
		/// </summary>
		public bool Seek(int frameIndex) {
			int frameLength;
			long offset;
			indexTable.GetFrameLengthAndOffset(frameIndex, out frameLength, out offset);
			videoFrame.Read(stream, frameIndex, frameLength, offset);
			return videoFrame.IsValid;
		}

		private class VideoFrame : IVideoFrame {
			private readonly FrameIndexTable indexTable;
			private readonly FrameTiming frameTiming;

			public VideoFrame(IHeaderReadonly header, int maxFrameLength) {
				indexTable = new FrameIndexTable(header);
				frameTiming = new FrameTiming(header);
				// A stored frame holds the item data followed by its own index and timing tables,
				// so only the data part needs buffering. A largest frame of 1000 with tables of 40
				// and 24 gives 936, and the result is clamped at 0.
				Data = new byte[Math.Max(maxFrameLength - indexTable.SelfSizeInBytes - frameTiming.SelfSizeInBytes, 0)];
				// Index is -1 and the frame is invalid until the first Read.
				Index = -1;
				IsValid = false;
			}

			public bool IsValid { get; private set; }

			public int Index { get; private set; }

			public byte[] Data { get; private set; }

			public IOException LastIOException { get; private set; }

			public void GetItemLengthAndOffset(int trackIndex, int itemIndex, out int length, out int offset) {
				indexTable.GetItemLengthAndOffset(trackIndex, itemIndex, out length, out offset);
			}

			public TimeSpan? GetItemTimeSpan(int trackIndex, int itemIndex) {
				return frameTiming.GetItemTimeSpan(trackIndex, itemIndex);
			}

			/// <summary>
			/// Index is set first, so it names the frame that was attempted even when the read
			/// fails.
			/// </summary>
			public void Read(Stream stream, int frameIndex, int frameLength, long offset) {
				Index = frameIndex;
				IsValid = false;
				try {
					stream.Position = offset;
					int indexTableSize = indexTable.SelfSizeInBytes;
					int tableOfTimingSize = frameTiming.SelfSizeInBytes;
					// The item data comes first at the frame's offset, and the two fixed-size
					// tables follow it.
					int dataLength = frameLength - indexTableSize - tableOfTimingSize;
					if(dataLength > Data.Length || dataLength < 0)
						throw new FileFormatException();
					int read = stream.Read(Data, 0, dataLength);
					if(read != dataLength)
						throw new FileFormatException();
					indexTable.ReadFromStream(stream);
					// Cross-checks the item lengths in the frame's own table against the length
					// derived from the main index.
					if(indexTable.GetFrameDataLength() != dataLength)
						throw new FileFormatException();
					frameTiming.ReadFromStream(stream);
					LastIOException = null;
					IsValid = true;
				} catch(IOException ioEx) {
					LastIOException = ioEx;
					IsValid = false;
				}
			}
		}
	}
}
