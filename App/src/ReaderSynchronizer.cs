/*
 * Merges several frame streams into one checkpoint output by pairing each frame of a chosen leader
 * reader with the closest-in-time frame of every other reader. The constructor opens the readers
 * and picks the leader and each reader's anchor keyframe. It then builds one sorted list of
 * pending entries that maps every reader's keyframe streams onto records of a merged profile and
 * index block. Each Advance call, under syncLock, seeks the leader to its next frame and moves
 * each follower forward by timestamp. When every pick succeeds it writes one block, and the final
 * call writes per-reader frame indices and the index. The counters are volatile so progress can be
 * read from other threads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using cytaRia;

sealed class ReaderSynchronizer : IDisposable {
    private readonly object                 syncLock       = new object();
    /// <summary>
    /// Sorted by item, then child, in BuildEntries; WriteFrameFiles and WriteSynchDataFile walk it
    /// in that order.
    /// </summary>
    private          List<PendingEntry>     pendingEntries = new List<PendingEntry>();
    /// <summary>
    /// customOffsets is indexed by reader position, so it needs at least one entry per stream; when
    /// it is null every reader gets a zero offset. The order matters: leaderIndex must exist before
    /// profile and block are taken from the leader, and BuildEntries then extends both with the
    /// other readers' tracks.
    /// </summary>
    public ReaderSynchronizer(IEnumerable<Stream> vdTargetStreams, Stream synchStream, IEnumerable<TimeSpan> customOffsets = null) {
        readers = vdTargetStreams.Select(a => new AnimationFileReader(a, true)).ToArray();
        writer = new CheckpointWriter(synchStream);
        offsets = customOffsets != null ? customOffsets.ToArray() : Enumerable.Repeat(TimeSpan.Zero, readers.Length).ToArray();
        anchorIndices = readers.Select(w => FindAnchorIndex(w)).ToArray();
        leaderIndex = FindLeaderIndex(readers);
        IFrameSequence leader = readers[leaderIndex];
        frameTotal = leader.GetFrameCount();
        profile = new ProfileRecord(leader.GetTrack());
        block = new RecordBlock(leader.GetGroup());
        // One list per reader, presized to the largest reader's frame count, because each Advance
        // that writes a block appends one index per reader.
        frameIndices     = Enumerable.Range(0, readers.Length).Select(v => new List<int>(readers.Max(b => b.GetFrameCount()))).ToArray();
        BuildEntries();
    }
    static readonly TraceWriter Log = new TraceWriter("VideoSynchronizer");
    /// <summary>
    /// Prefers the first Leader track if it has an Anchor keyframe or its label passes
    /// ProfileRecord.HasPrefix. Failing that it takes the first reader with an Anchor keyframe,
    /// then the first Leader regardless, and reader 0 when nothing matches.
    /// </summary>
    static int FindLeaderIndex(IReadOnlyList<IFrameSequence> w) {
        var leader = w.Select((sequence, index) => new { Index = index, Track = sequence.GetTrack() }).FirstOrDefault(lf => lf.Track.GetSettings() == FrameKind.Leader);
        if(leader != null) {
            if(leader.Track.GetKeyframes().Any(a => a.GetHeader() == BackgroundLayer2.Anchor) ||
                ProfileRecord.HasPrefix(leader.Track.GetLabel())) {
                    return leader.Index;
                }
        }
        var withAnchor = w.Select((sequence, index) => new { Index = index, Packages = sequence.GetTrack().GetKeyframes() }).FirstOrDefault(lf => lf.Packages.Any(a => a.GetHeader() == BackgroundLayer2.Anchor));
        if(withAnchor != null) {
            return withAnchor.Index;
        }

        if(leader != null) {
            return leader.Index;
        }

        return 0;
    }
    /// <summary>
    /// The Depth test is not guarded by anchorIndex, so the result is the last Depth keyframe when
    /// any exists, else the first Color keyframe, else -1. For keyframes [Color, Depth, Depth] it
    /// returns 2; for [Color, Color] it returns 0.
    /// </summary>
    static int FindAnchorIndex(IFrameSequence sequence) {
        int anchorIndex = -1;
        var packages = sequence.GetTrack().GetKeyframes();
        for(int i = 0, count = packages.Count(); i < count; i++) {
            var item = packages.ElementAt(i);
            if(item.GetHeader() == ellaZa.Format.TrackKind.Depth || item.GetHeader() == ellaZa.Format.TrackKind.Color && anchorIndex < 0) {
                anchorIndex = i;
            }
        }
        return anchorIndex;
    }
    /// <summary>
    /// Takes syncLock so disposal cannot interleave with a running Advance.
    /// </summary>
    public void Dispose() {
        lock(this.syncLock) {
            foreach(var reader in readers) {
                reader.Dispose();
            }
            writer.Dispose();
        }
    }
    public int GetFrameTotal() {
        return this.frameTotal;
    }
    /// <summary>
    /// syncedCount and the size fields are volatile, so these getters can be polled from another
    /// thread without the lock.
    /// </summary>
    public int GetSyncedCount() {
        return this.syncedCount;
    }
    public int GetCompressedSize() {
        return this.compressedSize;
    }
    public int GetSizeMegabytes() {
        return this.sizeMegabytes;
    }
    /// <summary>
    /// True only for two or more readers where exactly one track is Leader, all others are
    /// Follower, and every track has the same label; for example, three readers with kinds Leader,
    /// Follower, Follower and one shared label.
    /// </summary>
    public bool HasSingleLeader() {
        if(this.readers.Length > 1) {
            var sequences = this.readers;
            if(sequences.Count(a => a.GetTrack().GetSettings() == FrameKind.Leader) == 1 && sequences.Count(a => a.GetTrack().GetSettings() == FrameKind.Follower) == this.readers.Length - 1) {
                var candidates = this.readers;
                if(candidates.Select(a => a.GetTrack().GetLabel()).Distinct().Count() == 1) {
                    return true;
                }
            }
        }
        return false;
    }
    public bool Advance() {
        lock(this.syncLock) {
            // Once all leader frames are processed, further calls return false; with frameTotal 0
            // the first call returns false and no header is written.
            if(this.syncedCount >= this.frameTotal) {
                bool result = false;
                return result;
            }
            if(this.syncedCount == 0) {
                this.writer.WriteHeader(this.profile);
            }
            // The leader is seeked straight to frame syncedCount; followers are only moved forward
            // by PickNewFrame and are never seeked.
            bool success = this.readers[this.leaderIndex].TrySeek(this.GetSyncedCount());
            if(success) {
                // A null target (an invalid leader frame, or no stream delay) makes PickNewFrame
                // just step each follower by one frame.
                TimeSpan? targetTimestamp = this.GetTimestamp(this.leaderIndex);
                for(int i = 0; i < this.readers.Length; i++) {
                    if(i != this.leaderIndex) {
                        success = this.PickNewFrame(i, targetTimestamp);
                        if(!success) {
                            break;
                        }
                    }
                }
            }
            if(success) {
                this.WriteFrameFiles();
                this.compressedSize = this.writer.GetEntryCount();
                // Integer division truncates, so 5,500,000 bytes gives 5.
                this.sizeMegabytes = (int)(this.writer.GetPosition() / 1048576L);
            }
            else {

                // A failed pick with no reported error still advances syncedCount below, so that
                // leader frame gets no block and no frameIndices entry.
                var error = Enumerable.Select(this.readers, a => a.CurrentFrame.GetError()).FirstOrDefault(a => a != null);
                if(error != null) {
                    throw error;
                }

            }
            this.syncedCount++;
            // The completion output is written on the call that handles the last leader frame, and
            // that call returns false.
            if(this.syncedCount == this.frameTotal) {
                this.WriteSynchDataFile();
                this.writer.WriteIndex(this.block);
                bool result = false;
                return result;
            }
            return true;
        }
    }
    /// <summary>
    /// For each pending entry, passes its index blob and the frame-index list of its source reader
    /// to an object created from the record's header.
    /// </summary>
    private void WriteSynchDataFile() {
        var factory = new ResultFactory();
        foreach(var entry in this.pendingEntries) {
            var record = this.profile.adap[entry.ItemIndex];
            factory.Create(record.GetHeader()).__n968b1c8e94121f78d8e457cc(this.block.entries[entry.ItemIndex].blobs[entry.ChildIndex], this.frameIndices[entry.ReaderIndex]);
        }
    }
    /// <summary>
    /// Lag in seconds of the reader's current frame relative to the target, positive when the
    /// reader is later. A target of 10.00 s and a reader time of 10.02 s give 0.02. Null when
    /// either time is missing.
    /// </summary>
    private double? ActualTimeLag(int Index, TimeSpan? targetTimestamp) {
        if(!targetTimestamp.HasValue) {
            return null;
        }
        TimeSpan? timeSpan = this.GetTimestamp(Index);
        if(!timeSpan.HasValue) {
            return null;
        }
        return new double?((timeSpan.Value - targetTimestamp.Value).TotalSeconds);
    }
    /// <summary>
    /// The timestamp is the largest delay among the streams of the reader's anchor keyframe, plus
    /// that reader's offset. It is null if the frame is invalid or no stream has a delay.
    /// </summary>
    private TimeSpan? GetTimestamp(int Index) {
        IFrameSequence sequence = this.readers[Index];
        IResultInfo    frame    = sequence.CurrentFrame;
        if(!frame.IsValid) {
            return null;
        }
        int anchorIndex = this.anchorIndices[Index];
        int streamCount = Enumerable.Count(Enumerable.ElementAt(sequence.GetTrack().GetKeyframes(), anchorIndex).GetStreams());
        TimeSpan? result;
        result = null;
        for(int i = 0; i < streamCount; i++) {
            TimeSpan? timeSpan = frame.GetDelay(anchorIndex, i);
            if(timeSpan.HasValue) {
                if(!result.HasValue || result.Value < timeSpan.Value) {
                    result = timeSpan;
                }
            }
        }
        if(result.HasValue) {
            result = new TimeSpan?(result.Value + this.offsets[Index]);
        }
        return result;
    }
    /// <summary>
    /// Returns false only when the follower runs out of frames or lands on a frame farther from the
    /// target than the one before it; true leaves the chosen frame current.
    /// </summary>
    private bool PickNewFrame(int id, TimeSpan? targetTimestamp) {
        var sequence = this.readers[id];
        if(!targetTimestamp.HasValue) {
            return sequence.MoveNext();
        }
        // Tolerance in seconds; with a GetOffset value of 30 it is 0.05.
        double maxLag = 1.5 / this.profile.GetOffset();
        double? previousLag;
        previousLag = null;
        double? actualLag;
        actualLag = null;
        if(sequence.CurrentFrame.IsValid) {
            actualLag = this.ActualTimeLag(id, targetTimestamp);
            if(actualLag.HasValue) {
                // A follower already more than maxLag ahead keeps its current frame, so that
                // follower frame is reused for this leader frame.
                if(actualLag.Value > maxLag) {
                    Log.Information("skipping frame with too small time {id} {frameIndex} {actualLag} {targetTimestamp}", id, sequence.CurrentFrame.GetCount(), actualLag, targetTimestamp);
                    return true;
                }
            }
            previousLag = actualLag;
            // Otherwise a single step forward is tried first.
            if(!sequence.MoveNext()) {
                return false;
            }
            actualLag = this.ActualTimeLag(id, targetTimestamp);
            // Example with maxLag 0.05 and target 10.00: the current frame 9.90 has lag -0.10, and
            // the next frame 9.95 has lag -0.05, which meets >= -0.05 and is accepted.
            if(!actualLag.HasValue || actualLag.Value >= -maxLag) {
                // If the step overshot beyond maxLag and is farther from the target than the
                // previous frame, the pick succeeds only when the reader is at its end.
                if(previousLag.HasValue && actualLag.HasValue && actualLag.Value > maxLag) {
                    if(Math.Abs(actualLag.Value) > Math.Abs(previousLag.Value)) {
                        Log.Information("choosing frame with smaller time {id} {frameIndex} {actualLag} {prev_actualLag} {targetTimestamp}", id, sequence.CurrentFrame.GetCount(), actualLag, previousLag, targetTimestamp);
                        return sequence.IsAtEnd();
                    }
                }
                return true;
            }
            Log.Information("skipping frame with too big time {id} {frameIndex} {actualLag} {targetTimestamp}", id, sequence.CurrentFrame.GetCount(), actualLag, targetTimestamp);
        }
        // Reached when the current frame was invalid or the single step left the follower more
        // than maxLag behind; it steps until the lag is no longer negative or becomes unknown.
        do {
            previousLag = actualLag;
            if(!sequence.MoveNext()) {
                return false;
            }
            actualLag = this.ActualTimeLag(id, targetTimestamp);
        }
        while(actualLag.HasValue && actualLag.Value < 0.0);
        // Example: lags of -0.10, -0.05, then 0.02; since |0.02| < |0.05| the 0.02 frame is kept.
        // Had the last lag been 0.08, the pick fails unless the reader has ended. In that case
        // only the logged lag reverts to the previous value, while the current frame stays.
        if(previousLag.HasValue && actualLag.HasValue && Math.Abs(actualLag.Value) > Math.Abs(previousLag.Value)) {
            if(!sequence.IsAtEnd()) {
                return false;
            }
            actualLag = previousLag;
        }
        Log.Information("choosing current frame with zero offset {id} {targetTimestamp} {frameIndex} {actualLag}", id, targetTimestamp, sequence.CurrentFrame.GetCount(), actualLag);
        return true;
    }
    /// <summary>
    /// First records each reader's current frame number, or -1 when there is no valid frame, then
    /// writes one block with one entry per item index.
    /// </summary>
    private void WriteFrameFiles() {
        for(int i = 0; i < this.readers.Length; i++) {
            var frame      = this.readers[i].CurrentFrame;
            int frameIndex = frame != null && frame.IsValid ? frame.GetCount() : -1;
            this.frameIndices[i].Add(frameIndex);
        }
        this.writer.BeginBlock();
        int currentItem = -1;
        // Entries arrive sorted by ItemIndex, so each item's entry is opened once and closed when
        // the index changes.
        foreach(var entry in this.pendingEntries) {
            if(currentItem != entry.ItemIndex) {
                if(currentItem >= 0) {
                    this.writer.EndEntry();
                }
                currentItem = entry.ItemIndex;
                this.writer.BeginEntry(currentItem);
            }
            var frame = this.readers[entry.ReaderIndex].CurrentFrame;
            // StartIndex and EndIndex are the source reader's own keyframe and stream positions,
            // while ItemIndex and ChildIndex locate the slot in the merged profile.
            frame.GetIndexRange(entry.StartIndex, entry.EndIndex, out int length, out int start);
            this.writer.WriteEntryData(entry.ChildIndex, frame.GetData(), start, length);
            var delay = frame.GetDelay(entry.StartIndex, entry.EndIndex);
            if(delay.HasValue) {
                TimeSpan offset = this.offsets[entry.ReaderIndex];
                // The stored timestamp includes the reader's offset, matching the times used in
                // the lag comparison.
                this.writer.SetEntryTimestamp(entry.ChildIndex, delay.Value + offset);
            }
        }
        if(currentItem >= 0) {
            this.writer.EndEntry();
        }
        this.writer.EndBlock();
    }
    /// <summary>
    /// Leader entries are added first, so after the stable sort the leader's children come before
    /// follower children of the same item.
    /// </summary>
    private void BuildEntries() {
        this.AddLeaderEntries();
        for(int i = 0; i < this.readers.Length; i++) {
            if(i != this.leaderIndex) {
                this.AddReaderEntries(i);
            }
        }
        // The key keeps item-then-child order while each ChildIndex stays below 1000; item 2,
        // child 5 sorts as 2005.
        this.pendingEntries = this.pendingEntries.OrderBy(a => a.ItemIndex * 1000 + a.ChildIndex).ToList();
    }
    /// <summary>
    /// Leader entries reuse record position i and child position j as StartIndex and EndIndex,
    /// since the profile was built from the leader's track. primaryCount starts as the number of
    /// Color children from the leader.
    /// </summary>
    private void AddLeaderEntries() {
        for(int i = 0; i < this.profile.adap.Count; i++) {
            var record = this.profile.adap[i];
            if(record.GetHeader() == ellaZa.Format.TrackKind.Color) {
                this.primaryCount += record.entries.Count;
            }
            for(int j = 0; j < record.entries.Count; j++) {
                var entry = new PendingEntry {
                    ItemIndex   = i,
                    ChildIndex  = j,
                    ReaderIndex = this.leaderIndex,
                    StartIndex  = i,
                    EndIndex    = j,
                };
                this.pendingEntries.Add(entry);
            }
        }
    }
    /// <summary>
    /// Maps each keyframe of one follower onto the profile record with the same header, creating
    /// the record and an index entry when the header is new. Color and Depth must already exist
    /// from the leader, or an InvalidDataException is thrown.
    /// </summary>
    private void AddReaderEntries(int readerIndex) {
        var sequence = this.readers[readerIndex];

        var track     = sequence.GetTrack();
        var group     = sequence.GetGroup();
        var itemIndex = 0;
        int itemCount = track.GetKeyframes().Count();
        while(itemIndex < itemCount) {
            var package = track.GetKeyframes().ElementAt(itemIndex);
            var node    = group.GetGroups().ElementAt(itemIndex);
            var record  = this.profile.adap.FirstOrDefault(a => a.GetHeader() == package.GetHeader());
            if(record == null) {
                if(package.GetHeader() == ellaZa.Format.TrackKind.Color || package.GetHeader() == ellaZa.Format.TrackKind.Depth) {
                    throw new InvalidDataException("Missing one of the mandatory bodies");
                }
                record = new RecordSet();
                record.SetKind(package.GetHeader());
                record.SetPayload(package.GetPayload());
                this.profile.adap.Add(record);
                var newEntry = new IndexEntry();
                newEntry.SetPayload(node.GetPayload());
                this.block.entries.Add(newEntry);
            }
            // profile.adap and block.entries are kept index-aligned; new records are appended to both
            // together.
            int recordIndex = this.profile.adap.IndexOf(record);
            var indexEntry  = this.block.entries[recordIndex];
            // For Color, samples are appended before primaryCount grows, so AppendSamples can pad
            // for the Color streams already present.
            if(record.GetHeader() == ellaZa.Format.TrackKind.Color) {
                int streamCount = package.GetStreams().Count();
                this.AppendSamples(track.GetSamples(), streamCount);
                this.primaryCount += streamCount;
            }
            // Anchor keyframes add no children. Every other keyframe adds one child per stream,
            // after the record's existing children.
            if(record.GetHeader() != BackgroundLayer2.Anchor) {
                int streamCount = package.GetStreams().Count();
                for(var streamIndex = 0; streamIndex < streamCount; streamIndex++) {
                    int childIndex = record.entries.Count();
                    record.entries.Add(new VersionedRecord(package.GetStreams().ElementAt(streamIndex)));
                    indexEntry.blobs.Add(new ByteBlob(node.GetChildren().ElementAt(streamIndex)));
                    var entry = new PendingEntry {
                        ItemIndex   = recordIndex,
                        ChildIndex  = childIndex,
                        ReaderIndex = readerIndex,
                        StartIndex  = itemIndex,
                        EndIndex    = streamIndex,
                    };
                    this.pendingEntries.Add(entry);
                }
            }
            itemIndex++;
        }
    }
    /// <summary>
    /// When adao is still empty and samples exist, it is first padded with one null per Color
    /// stream counted so far. Then count values are added, with null past the end of samples. For
    /// example, primaryCount 2, count 1 and samples [0.5] give [null, null, 0.5]. With adao empty
    /// and no samples, nothing is added.
    /// </summary>
    private void AppendSamples(IEnumerable<double?> samples, int count) {
        if(!CollectionHelpers.HasItems(this.profile.adao)) {
            if(!samples.Any()) {
                return;
            }
            for(int i = 0; i < this.primaryCount; i++) {
                this.profile.adao.Add(null);
            }
        }
        for(int i = 0; i < count; i++) {
            var sample = samples.ElementAtOrDefault(i);
            this.profile.adao.Add(sample);
        }
    }
    private readonly IFrameSequence[]      readers;
    private readonly TimeSpan[]            offsets;
    private readonly CheckpointWriter      writer;
    /// <summary>
    /// Position of the reader whose frames drive the timeline.
    /// </summary>
    private readonly int                   leaderIndex;
    /// <summary>
    /// For each reader, the keyframe whose stream delays define that reader's timestamp, or -1.
    /// </summary>
    private readonly int[]                 anchorIndices;
    /// <summary>
    /// Number of leader frames; Advance finishes on the call that brings syncedCount up to this
    /// value.
    /// </summary>
    private readonly int                   frameTotal;
    private          ProfileRecord         profile;
    private          RecordBlock           block;
    /// <summary>
    /// Running count of Color children in the merged profile, used by AppendSamples for padding.
    /// </summary>
    private          int                   primaryCount;
    private readonly List<int>[]           frameIndices;
    private volatile int                   syncedCount;
    private volatile int                   compressedSize;
    private volatile int                   sizeMegabytes;
    /// <summary>
    /// Links one slot of the merged output (ItemIndex, ChildIndex) to a source reader and to its
    /// keyframe and stream position (StartIndex, EndIndex).
    /// </summary>
    private struct PendingEntry {
        public int ItemIndex;
        public int ChildIndex;
        public int ReaderIndex;
        public int StartIndex;
        public int EndIndex;
    }
}
