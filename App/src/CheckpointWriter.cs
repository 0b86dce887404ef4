using System.IO;

internal sealed class CheckpointWriter : System.IDisposable {
	private readonly System.IO.Stream stream;

	private System.IO.BinaryWriter writer;
	private readonly CheckpointWriter.AdaptiveFlusher flusher;
	private readonly ChunkIndex chunkIndex = new ChunkIndex();

	private IndexTable indexTable;

	private TimingReader timing;

	private int currentEntry;

	private int currentChunk;
	private int nextBlock;

	public CheckpointWriter(System.IO.Stream stream) {
		this.stream = stream;
		writer = new System.IO.BinaryWriter(stream, cytaRia.MemoryStreamBag.DefaultEncoding, true);
		flusher = new AdaptiveFlusher(this);
	}

	public void Dispose() {
		if (writer != null) {
			writer.Dispose();
			writer = null;
		}
		stream.Dispose();
	}

	public System.IO.Stream GetBaseStream() {
		return stream;
	}

	public void WriteHeader(ProfileRecord header) {
		ResourceLoader.GetInvoker().een(ResourceLoader.GetResourceStream(), "$F[CPYd(KV", new object[2] {
			this,
			header
		});
	}

	private void WriteHeaderInPlace(ProfileRecord header) {
		ResourceLoader.GetInvoker().een(ResourceLoader.GetResourceStream(), "Z*q*MYd(K[", new object[2] {
			this,
			header
		});
	}

	public void WriteIndex(RecordBlock block) {
		ResourceLoader.GetInvoker().een(ResourceLoader.GetResourceStream(), "Vma%CYd(KY", new object[2] {
			this,
			block
		});
	}

	public int BeginBlock() {
		if (indexTable == null) {
			throw new System.InvalidOperationException(ResourceStrings4.GetString(-194704484));
		}
		// A block may open only after the previous one ended, since EndBlock resets currentEntry
		// to -1.
		if (currentEntry >= 0) {
			throw new System.InvalidOperationException(ResourceStrings4.GetString(-194704454));
		}
		int version = indexTable.GetVersion();
		indexTable.SetVersion(version + 1);
		currentEntry = 0;
		return indexTable.GetVersion();
	}

	public int EndBlock() {
		if (currentEntry < 0) {
			throw new System.InvalidOperationException(ResourceStrings4.GetString(-194704422));
		}
		if (currentChunk >= 0) {
			throw new System.InvalidOperationException(ResourceStrings4.GetString(-194704413));
		}
		// Every row of the index table must have been written before the block can close.
		if (currentEntry != indexTable.GetRowCount()) {
			throw new System.InvalidOperationException(ResourceStrings4.GetString(-194704872));
		}
		indexTable.Write(writer);
		timing.Write(writer);
		// Records where this block ends so GetPosition and GetEntryCount reflect completed blocks
		// only.
		chunkIndex.Append(indexTable.GetValueWithPrefix() + indexTable.GetOffset() + timing.GetByteCount());
		currentEntry = -1;
		// After a block closes, nextBlock is one past the finished version; currentEntry of -1
		// means no block is open.
		nextBlock = indexTable.GetVersion() + 1;
		return indexTable.GetVersion();
	}

	public void BeginEntry(int entry) {
		if (currentEntry < 0) {
			throw new System.InvalidOperationException(ResourceStrings4.GetString(-194704422));
		}
		if (currentChunk >= 0) {
			throw new System.InvalidOperationException(ResourceStrings4.GetString(-194704842));
		}
		if (entry != currentEntry) {
			throw new System.ArgumentException(string.Format(ResourceStrings4.GetString(-194704786), currentEntry, entry), ResourceStrings4.GetString(-194704742));
		}
		if (entry >= indexTable.GetRowCount()) {
			throw new System.ArgumentException(string.Format(ResourceStrings4.GetString(-194704747), indexTable.GetRowCount(), entry), ResourceStrings4.GetString(-194704662));
		}
		currentChunk = 0;
	}

	public void EndEntry() {
		if (currentEntry < 0) {
			throw new System.InvalidOperationException(ResourceStrings4.GetString(-194704422));
		}
		if (currentChunk < 0) {
			throw new System.InvalidOperationException(ResourceStrings4.GetString(-194704667));
		}
		// Each entry must fill exactly as many chunks as its row has columns.
		if (currentChunk != indexTable.GetColumnCount(currentEntry)) {
			throw new System.InvalidOperationException(ResourceStrings4.GetString(-194706173));
		}
		currentChunk = -1;
		currentEntry++;
	}

	public void SetEntryTimestamp(int index, System.TimeSpan timestamp) {
		if (currentEntry < 0) {
			throw new System.InvalidOperationException(ResourceStrings4.GetString(-194704422));
		}
		if (currentChunk < 0) {
			throw new System.InvalidOperationException(ResourceStrings4.GetString(-194704667));
		}
		if (index < 0 || index >= timing.GetColumnCount(currentEntry)) {
			throw new System.ArgumentException(string.Format(ResourceStrings4.GetString(-194706126), currentEntry, timing.GetColumnCount(currentEntry), index), ResourceStrings4.GetString(-194706038));
		}
		timing.SetCell(currentEntry, index, timestamp);
		// Timestamps feed the rate estimate used to refine the stored header.
		flusher.RecordTimestamp(timestamp);
	}

	public void WriteEntryData(int chunk, byte[] buffer, int offset, int count) {
		if (currentEntry < 0) {
			throw new System.InvalidOperationException(ResourceStrings4.GetString(-194704422));
		}
		if (currentChunk < 0) {
			throw new System.InvalidOperationException(ResourceStrings4.GetString(-194704667));
		}
		if (currentChunk != chunk) {
			throw new System.ArgumentException(string.Format(ResourceStrings4.GetString(-194706043), currentChunk, chunk), ResourceStrings4.GetString(-194706000));
		}
		if (chunk >= indexTable.GetColumnCount(currentEntry)) {
			throw new System.ArgumentException(string.Format(ResourceStrings4.GetString(-194706126), currentEntry, indexTable.GetColumnCount(currentEntry), chunk), ResourceStrings4.GetString(-194705973));
		}
		// A negative count means write the rest of the buffer from offset.
		if (count < 0) {
			count = buffer.Length - offset;
		}
		stream.Write(buffer, offset, count);
		// The chunk size is recorded in the index table, which EndBlock writes after the data.
		indexTable.SetValue(currentEntry, currentChunk, count);
		currentChunk++;
	}

	public long GetPosition() {
		// While an index table exists, position is the chunk index length, not the raw stream
		// position.
		if (indexTable != null) {
			return chunkIndex.GetLength();
		}
		return stream.Position;
	}

	public int GetEntryCount() {
		return chunkIndex.GetLastIndex();
	}

	public int GetNextBlock() {
		return nextBlock;
	}

	private sealed class AdaptiveFlusher {
		private readonly CheckpointWriter owner;

		private long headerPosition;

		private ProfileRecord header;
		private System.TimeSpan firstTimestamp = System.TimeSpan.MinValue;
		private System.TimeSpan lastTimestamp = System.TimeSpan.MinValue;

		public AdaptiveFlusher(CheckpointWriter owner) {
			this.owner = owner;
		}

		public void Checkpoint(ProfileRecord record) {
			// Flush first so the recorded position matches the header's real start in the stream.
			owner.writer.Flush();
			headerPosition = owner.stream.Position;
			// Keeps a serialized round-trip copy so later edits to the caller's record do not
			// affect the rewrite.
			header = CopyHeader(record);
		}

		private static ProfileRecord CopyHeader(ProfileRecord record) {
			using (System.IO.MemoryStream buffer = new System.IO.MemoryStream()) {
				using (System.IO.BinaryWriter binaryWriter = new System.IO.BinaryWriter(buffer, cytaRia.MemoryStreamBag.DefaultEncoding, true)) {
					record.Write(binaryWriter);
					binaryWriter.Flush();
				}
				buffer.Position = 0L;
				using (System.IO.BinaryReader binaryReader = new System.IO.BinaryReader(buffer, cytaRia.MemoryStreamBag.DefaultEncoding, true)) {
					ProfileRecord copy = new ProfileRecord();
					copy.Read(binaryReader);
					return copy;
				}
			}
		}

		public void RecordTimestamp(System.TimeSpan timestamp) {
			// Only entry 0 of each block contributes to the timing span.
			if (owner.currentEntry != 0) {
				return;
			}
			// In the first block the span start keeps moving to the latest timestamp, so the span
			// begins at the first block's last entry-0 time.
			if (GetBlockCount() == 1) {
				if (timestamp > firstTimestamp) {
					firstTimestamp = timestamp;
					lastTimestamp = timestamp;
				}
			} else if (timestamp > lastTimestamp) {
				lastTimestamp = timestamp;
			}
		}

		public void TryRefineHeader() {
			// Rewriting the header needs seeking back, so non-seekable streams keep the original
			// rate.
			if (!owner.stream.CanSeek) {
				return;
			}
			double? rate = EstimateRate();
			if (rate.HasValue && ShouldRewrite(rate.Value)) {
				RewriteHeader(rate.Value);
			}
		}

		private bool ShouldRewrite(double rate) {
			double storedRate = header.GetOffset();
			if (System.Math.Abs(rate - storedRate) < 1E-06) {
				return false;
			}
			int blockCount = GetBlockCount();
			// Rewrites only when the implied duration moves by over 0.2 seconds; for 100 blocks at
			// 30 versus 29.9, 3.333 minus 3.344 is about 0.011, so no rewrite.
			return System.Math.Abs(blockCount / rate - blockCount / storedRate) > 0.2;
		}

		private double? EstimateRate() {
			int blockCount = GetBlockCount();
			// Fewer than ten blocks give too short a span to trust.
			if (blockCount < 10) {
				return null;
			}
			double totalSeconds = (lastTimestamp - firstTimestamp).TotalSeconds;
			if (totalSeconds < 1E-06) {
				return null;
			}
			// N blocks span N-1 intervals; 11 blocks over 0.5 seconds give 20 per second.
			return (blockCount - 1) / totalSeconds;
		}

		private void RewriteHeader(double rate) {
			header.SetWeight(rate);
			// The writer buffer must be flushed before moving the stream, and again before
			// restoring it, or bytes land at the wrong offset.
			owner.writer.Flush();
			long position = owner.stream.Position;
			owner.stream.Position = headerPosition;
			owner.WriteHeaderInPlace(header);
			owner.writer.Flush();
			// Returns to the append position so later blocks continue after existing data.
			owner.stream.Position = position;
		}

		private int GetBlockCount() {
			return owner.indexTable.GetVersion() + 1;
		}
	}
}
