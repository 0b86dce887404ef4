/*
 * Writes a video to a stream through nested begin and end calls. BeginVideo comes first. Each
 * frame is BeginFrame, then for each track BeginFrameTrack, WriteItem for every item in order and
 * EndFrameTrack, and finally EndFrame; EndVideo closes the video. Item bytes go straight to the
 * stream; EndFrame appends the frame's item-length and timing tables and adds the frame's total
 * size to the index table. EndVideo appends the index table, the tail and a postfix holding their
 * positions. A null frameIndexTable means no video is open, and -1 in the track or item counter
 * means no frame or no track is open.
 */
using System;
using System.IO;
using ellaZa.Format;

namespace ellaZa {
	public sealed class VideoWriter {
		public const short CURRENT_FORMAT_VERSION = 1;

		private readonly Stream stream;
		/// <summary>
		/// Replaced in BeginVideo; before that, this instance only answers CurrentLength and
		/// AvgFrameLength.
		/// </summary>
		private IndexTable indexTable = new IndexTable();
		private FrameIndexTable frameIndexTable;
		private FrameTiming frameTiming;
		/// <summary>
		/// -1 outside a frame; inside one, the track expected next, because tracks must go in order
		/// 0, 1, 2 and so on.
		/// </summary>
		private int currentTrackIndex;
		/// <summary>
		/// -1 outside a track; inside one, the index of the next item to write.
		/// </summary>
		private int currentItemIndex;

		/// <summary>
		/// Ctor
		/// </summary>
		public VideoWriter(Stream stream) {
			this.stream = stream;
		}

		public Stream Stream { get { return stream; } }

		public void BeginVideo(Header header) {
			if(frameIndexTable != null)
				throw new InvalidOperationException("BeginVideo has already been called");
			var prefix = new FilePrefix {
				Version = CURRENT_FORMAT_VERSION,
				Guid = Guid.NewGuid(),
				CreationMoment = DateTime.UtcNow
			};
			prefix.WriteToStream(stream);
			header.WriteToStream(stream);
			stream.Flush();
			indexTable = new IndexTable();
			// Frames start right after the header, so the current stream position seeds every
			// offset in the index table.
			indexTable.FirstFrameOffset = stream.Position;
			// FrameIndex starts at -1, so the first BeginFrame returns 0.
			frameIndexTable = new FrameIndexTable(header) { FrameIndex = -1 };
			frameTiming = new FrameTiming(header);
			currentTrackIndex = -1;
			currentItemIndex = -1;
		}

		public void EndVideo(Tail tail) {
			if(frameIndexTable == null)
				throw new InvalidOperationException("BeginVideo is not begun");
			// Refused while a frame is open, because that frame's tables have not been written
			// yet.
			if(currentTrackIndex >= 0)
				throw new InvalidOperationException("Frame is not closed");
			var postfix = new FilePostfix();
			stream.Flush();
			// Each position is taken just before its block, so the reader can seek to the block
			// through the postfix.
			postfix.IndexTablePosition = stream.Position;
			indexTable.WriteToStream(stream);
			stream.Flush();
			postfix.TailPosition = stream.Position;
			tail.WriteToStream(stream);
			stream.Flush();
			// Includes the postfix itself, so the final stream position equals TotalLength, which
			// the reader checks against the stream's length.
			postfix.TotalLength = stream.Position + FilePostfix.SelfSizeInBytes;
			postfix.WriteToStream(stream);
			stream.Flush();
			// Clearing this closes the video, after which the writer accepts BeginVideo again.
			frameIndexTable = null;
		}

		public int BeginFrame() {
			if(frameIndexTable == null)
				throw new InvalidOperationException("BeginVideo is not begun");
			if(currentTrackIndex >= 0)
				throw new InvalidOperationException("Frame has not been closed");
			frameIndexTable.FrameIndex++;
			currentTrackIndex = 0;
			return frameIndexTable.FrameIndex;
		}

		public int EndFrame() {
			if(currentTrackIndex < 0)
				throw new InvalidOperationException("Frame is not begun");
			if(currentItemIndex >= 0)
				throw new InvalidOperationException("FrameTrack has not been closed");
			// currentTrackIndex grows once per closed track, so it equals the track count only
			// when every track was written.
			if(currentTrackIndex != frameIndexTable.GetTrackCount())
				throw new InvalidOperationException("Not all tracks are written to the frame");
			frameIndexTable.WriteToStream(stream);
			frameTiming.WriteToStream(stream);
			// The recorded size is data plus both tables: 900 bytes of items with tables of 40 and
			// 24 gives 964, matching the order the reader expects.
			indexTable.Add(frameIndexTable.GetFrameDataLength() +
				frameIndexTable.SelfSizeInBytes + frameTiming.SelfSizeInBytes);
			currentTrackIndex = -1;
			return frameIndexTable.FrameIndex;
		}

		public void BeginFrameTrack(int trackIndex) {
			if(currentTrackIndex < 0)
				throw new InvalidOperationException("Frame is not begun");
			if(currentItemIndex >= 0)
				throw new InvalidOperationException("FrameTrack has been already begun");
			// Tracks must be begun in sequence, so the only accepted index is the one currently
			// expected.
			if(trackIndex != currentTrackIndex)
				throw new ArgumentException(
					string.Format("Expected trackIndex = {0} but was {1}", currentTrackIndex, trackIndex),
					"trackIndex");
			if(trackIndex >= frameIndexTable.GetTrackCount())
				throw new ArgumentException(
					string.Format("Video consists of {0} tracks. Thus trackIndex={1} is incorrect",
					frameIndexTable.GetTrackCount(), trackIndex), "trackIndex");
			currentItemIndex = 0;
		}

		public void EndFrameTrack() {
			if(currentTrackIndex < 0)
				throw new InvalidOperationException("Frame is not begun");
			if(currentItemIndex < 0)
				throw new InvalidOperationException("FrameTrack is not begun");
			// Every item of the track must have been written before it can be closed.
			if(currentItemIndex != frameIndexTable.GetItemCount(currentTrackIndex))
				throw new InvalidOperationException("Not all items are written to frame track");
			currentItemIndex = -1;
			currentTrackIndex++;
		}

		/// <summary>
		/// Stores the value in frameTiming for the open track; items can be set in any order and
		/// more than once.
		/// </summary>
		public void SetTiming(int itemIndex, TimeSpan timeSpan) {
			if(currentTrackIndex < 0)
				throw new InvalidOperationException("Frame is not begun");
			if(currentItemIndex < 0)
				throw new InvalidOperationException("FrameTrack is not begun");
			if(itemIndex < 0 || itemIndex >= frameTiming.GetItemCount(currentTrackIndex))
				throw new ArgumentException(
					string.Format("Track #{0} consists of {1} items. Thus itemIndex={2} is incorrect",
					currentTrackIndex, frameTiming.GetItemCount(currentTrackIndex), itemIndex), "itemIndex");
			frameTiming.SetItemTimeSpan(currentTrackIndex, itemIndex, timeSpan);
		}

		public void WriteItem(int itemIndex, byte[] data, int offset = 0, int length = -1) {
			if(currentTrackIndex < 0)
				throw new InvalidOperationException("Frame is not begun");
			if(currentItemIndex < 0)
				throw new InvalidOperationException("FrameTrack is not begun");
			if(currentItemIndex != itemIndex)
				throw new ArgumentException(
					string.Format("Expected itemIndex = {0} but was {1}", currentItemIndex, itemIndex),
					"itemIndex");
			if(itemIndex >= frameIndexTable.GetItemCount(currentTrackIndex))
				throw new ArgumentException(
					string.Format("Track #{0} consists of {1} items. Thus itemIndex={2} is incorrect",
					currentTrackIndex, frameIndexTable.GetItemCount(currentTrackIndex), itemIndex), "itemIndex");
			// A negative length means everything from offset to the end: a 100-byte array at
			// offset 10 writes 90 bytes.
			if(length < 0)
				length = data.Length - offset;
			stream.Write(data, offset, length);
			// Records the length and moves on to the next expected item.
			frameIndexTable.SetItemLength(currentTrackIndex, currentItemIndex++, length);
		}

		/// <returns>Length of data file after EndVideo is called</returns>
		public long CurrentLength {
			// While a video is open this is where the last closed frame ends, without the items of
			// a frame still open; once the video is closed it is the stream position.
			get {
				if(frameIndexTable != null)
					return indexTable.EndOffset;
				return stream.Position;
			}
		}

		public int AvgFrameLength { get { return indexTable.AvgFrameLength; } }
	}
}
