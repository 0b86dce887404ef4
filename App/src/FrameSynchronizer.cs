/*
 * Merges several frame sequences into one stream whose frames line up in time. Each added source
 * gets one timestamp per frame. After any change to the sources or their selections, Reset picks a
 * reference source and shifts every source's timestamps by a delay. It then builds a table that
 * maps each output frame to the nearest frame of every source, and rebuilds the output column
 * layout. The nested cursor seeks every source to its mapped frame, copies their data into one
 * shared buffer and records where each cell lies. Handlers registered through AddChangedListener
 * are notified at the end of each Reset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

/// <summary>
/// Combines several frame sequences into a single synchronized frame stream.
/// </summary>
internal sealed class FrameSynchronizer : IFrameSequence, IDisposable
{
    /// <summary>
    /// Source order sets the column order of FrameMap and the row order of every channel column;
    /// reordering or removing calls Reset, so both are rebuilt.
    /// </summary>
    private readonly IList<SourceEntry> Sources;
    /// <summary>
    /// Output track. Its adap list holds the output columns in the order channel columns, then
    /// skeleton, then sound. Its weight holds the reference source's rate value, or 30 when there
    /// are no sources.
    /// </summary>
    private readonly ProfileRecord Track;
    /// <summary>
    /// Holds one IndexEntry per output column, kept parallel to Track.adap, so position i in both
    /// lists refers to the same column.
    /// </summary>
    private readonly RecordBlock Group;
    /// <summary>
    /// Indexed by channel (0 colour, 1 depth, 2 infrared, as mapped by StreamKinds); each value is
    /// that channel's position in Track.adap, or -1 when not every source has the channel.
    /// </summary>
    private readonly int[] ChannelColumns;
    /// <summary>
    /// Cursor exposed as CurrentFrame; its index is the current synchronized frame, from -1 (before
    /// the first) up to FrameCount (past the last).
    /// </summary>
    private readonly FrameCursor FrameReference;

    /// <summary>
    /// Position in Sources of the source whose frames define the output rows; -1 while there are no
    /// sources.
    /// </summary>
    private int ReferenceIndex;
    private int PrimaryColumn;
    private int SecondaryColumn;
    /// <summary>
    /// Row r, column c gives the frame of source c that is used for output frame r; the row count
    /// is the output frame count.
    /// </summary>
    private int[,] FrameMap;
    /// <summary>
    /// Raised at the end of every Reset, so adding, removing, reordering or reselecting sources all
    /// notify handlers.
    /// </summary>
    private EventHandler CamerasChangedModifiers;
    private int FrameCount;
    private DateTime Timestamp;

    public FrameSynchronizer()
    {
        this.Sources = new List<SourceEntry>();
        ProfileRecord track = new ProfileRecord();
        track.SetKind(FrameKind.Synchronized);
        this.Track = track;
        this.Group = new RecordBlock();
        this.ChannelColumns = new int[3];
        this.ReferenceIndex = -1;
        this.PrimaryColumn = -1;
        this.SecondaryColumn = -1;
        this.FrameMap = new int[0, 0];
        // The cursor must exist before Reset runs, because Reset reads and resets it.
        this.FrameReference = new FrameCursor(this);
        // With no sources yet, Reset only runs SetInitialState; no handler can be registered at
        // this point.
        this.Reset();
    }

    public void Dispose()
    {
        // Each accepted source is disposed here. Reset is not called, so the frame count and
        // columns keep their last values.
        foreach (SourceEntry i in this.Sources)
        {
            i.GetSource().Dispose();
        }
        this.Sources.Clear();
    }

    public void AddChangedListener(EventHandler a)
    {
        // Lock-free add: reads the current delegate, builds the combined one and swaps it in only
        // if the field still holds what was read. Otherwise it retries with the newer value, so
        // concurrent calls don't lose each other's handlers.
        EventHandler h = this.CamerasChangedModifiers;
        EventHandler c;
        do
        {
            c = h;
            EventHandler s = (EventHandler)Delegate.Combine(c, a);
            h = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.CamerasChangedModifiers, s, c);
        } while (h != c);
    }

    public void RemoveChangedListener(EventHandler a)
    {
        // Same compare-exchange loop as AddChangedListener, removing instead of combining;
        // removing a handler that was never added leaves the list unchanged.
        EventHandler h = this.CamerasChangedModifiers;
        EventHandler c;
        do
        {
            c = h;
            EventHandler s = (EventHandler)Delegate.Remove(c, a);
            h = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.CamerasChangedModifiers, s, c);
        } while (h != c);
    }

    /// <summary>
    /// Adds a frame sequence to the synchronizer.
    /// </summary>
    /// <param name="source">The frame sequence.</param>
    /// <param name="channel">The channel of the source to use.</param>
    /// <param name="offsets">Time offsets of the source frames.</param>
    /// <returns>The index of the source within the synchronizer, or -1 if its stream kinds do not match those already added.</returns>
    public int AddSource(IFrameSequence source, int channel, TimeSpan?[] offsets)
    {
        if (source == null)
        {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194580405));
        }

        // Sources are compared by reference, so the same sequence object cannot be added twice.
        if (this.Sources.Any(s => s.GetSource() == source))
        {
            throw new ArgumentException(ResourceStrings4.GetString(-194580410), ResourceStrings4.GetString(-194580327));
        }

        // channel picks the row read from each of the source's stream columns, so it must be below
        // the count returned for the source's track.
        if (channel < 0 || channel >= TimingExtensions.GetFirstTrackCount(source.GetTrack()))
        {
            throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194580332));
        }

        // A null offsets array is allowed and makes every timestamp extrapolated from the source's
        // rate; otherwise there must be one nullable timestamp per source frame.
        if (offsets != null && offsets.Length != source.GetFrameCount())
        {
            throw new ArgumentException(string.Format(ResourceStrings4.GetString(-194580305),
                offsets.Length,
                source.GetFrameCount()), ResourceStrings4.GetString(-194579699));
        }

        int insertIndex = this.Sources.Count;
        // The entry is built before the kind check, so its constructor can throw
        // NotSupportedException for a source with neither a colour nor a depth column; its
        // timestamps are also filled in here.
        SourceEntry entry = new SourceEntry(source, channel, offsets);

        // Sources must agree on whether they have a colour column. On a mismatch the method
        // returns -1 and the source is not added, so the caller keeps ownership of it.
        if (this.Sources.Any(s => !s.HasSameKindAs(entry)))
        {
            return -1;
        }

        this.Sources.Add(entry);

        // Adding rechooses the reference source, rebuilds the map and columns, and reloads the
        // cursor at its current index.
        this.Reset();

        return insertIndex;
    }

    /// <summary>
    /// Removes a source at specified index.
    /// </summary>
    /// <param name="index">The index of the source to remove.</param>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="index"/>
    /// is out of range.</exception>
    public void RemoveSource(int index)
    {
        if (index < 0 || index >= this.GetSourceCount())
        {
            throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194579688));
        }

        // The removed source is disposed before it leaves the list.
        this.Sources[index].GetSource().Dispose();
        this.Sources.RemoveAt(index);
        this.Reset();
    }

    /// <summary>
    /// Reorders sources.
    /// </summary>
    /// <param name="newOrder">The new order of sources (the index of each value is the new index, the value is old index).
    /// The length of the array must be equal to the source count and
    /// it must contain all numbers from 0 to the source count minus one.
    /// </param>
    /// <exception cref="ArgumentNullException"><paramref name="newOrder"/> is <see langword="null"/> reference.</exception>
    /// <exception cref="ArgumentOutOfRangeException">The length of the <paramref name="newOrder"/> is not equal to the count of sources.</exception>
    /// <exception cref="ArgumentException"><paramref name="newOrder"/> is not a permutation.</exception>
    public void ReorderSources(int[] newOrder)
    {
        if (newOrder == null)
        {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194579693));
        }
        if (newOrder.Length != this.GetSourceCount())
        {
            throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194579666));
        }

        // The array's length equals the count, its values are distinct and they span 0 to count-1,
        // which together make it a permutation. Example with three sources: [2, 0, 1] puts old
        // source 2 first, then old 0, then old 1.
        int c = newOrder.Distinct().Count();
        if (c != this.GetSourceCount() || newOrder.Min() != 0 || newOrder.Max() != this.GetSourceCount() - 1)
        {
            throw new ArgumentException(string.Format(ResourceStrings4.GetString(-194579660), ResourceStrings4.GetString(-194579589), this.GetSourceCount() - 1), ResourceStrings4.GetString(-194579574));
        }

        // A copy is needed because Sources is overwritten in place while it is still being read by
        // old index.
        List<SourceEntry> old = new List<SourceEntry>(this.Sources);
        for (int i = 0; i < newOrder.Length; i++)
        {
            this.Sources[i] = old[newOrder[i]];
        }

        this.Reset();
    }

    /// <summary>
    /// Gets the number of sources in this synchronizer.
    /// </summary>
    public int GetSourceCount()
    {
        return this.Sources.Count;
    }

    /// <summary>
    /// Selects a frame of one source as its alignment point, and null clears it; after Reset the
    /// selected frames of all sources share the same time.
    /// </summary>
    public void SetEntryOffset(int index, int? selection)
    {
        this.ApplySelection(new Tuple<int, int?>[] { new Tuple<int, int?>(index, selection) });
    }

    public void SetEntryOffsets(int?[] selection)
    {
        // Element i applies to source i; sources past the end of the array keep their current
        // selection.
        Tuple<int, int?>[] s = selection.Select((n, index) => new Tuple<int, int?>(index, n)).ToArray();
        this.ApplySelection(s);
    }

    public void ClearEntryOffsets()
    {
        // Setting every selection to null makes AlignDelays start each source at its own first
        // frame.
        IEnumerable<int> l = Enumerable.Range(0, this.GetSourceCount());
        Tuple<int, int?>[] n = l.Select(i => new Tuple<int, int?>(i, null)).ToArray();
        this.ApplySelection(n);
    }

    private void ApplySelection(Tuple<int, int?>[] selection)
    {
        // More pairs than sources is rejected before anything changes.
        if (selection.Length > this.GetSourceCount())
        {
            throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194579579));
        }

        // Each pair is checked and applied in turn, so an invalid pair later in the array leaves
        // the earlier pairs applied and Reset not run.
        for (int i = 0; i < selection.Length; i++)
        {
            int sourceIndex = selection[i].Item1;
            if (sourceIndex < 0 || sourceIndex >= this.GetSourceCount())
            {
                throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194579568));
            }

            SourceEntry entry = this.Sources[sourceIndex];
            int? frameIndex = selection[i].Item2;
            if (frameIndex.HasValue)
            {
                if (frameIndex.Value < 0 || frameIndex.Value >= entry.GetSource().GetFrameCount())
                {
                    throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194579541));
                }
            }

            entry.SetSelection(frameIndex);
        }

        // Reset runs once after all pairs, so the map is rebuilt once per call.
        this.Reset();
    }

    /// <summary>
    /// Returns the selected frame index of the source, or null if nothing is selected.
    /// </summary>
    /// <param name="index">The index of the source.</param>
    /// <returns>The selected frame index or null</returns>
    public int? GetOffset(int index)
    {
        if (index < 0 || index >= this.GetSourceCount())
        {
            throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194579546));
        }

        return this.Sources[index].GetSelection();
    }

    public ITimelineTrack GetTrack()
    {
        return this.Track;
    }

    public ISceneGroup GetGroup()
    {
        return this.Group;
    }

    public int GetFrameCount()
    {
        return this.FrameCount;
    }

    private void SetFrameCount(int value)
    {
        this.FrameCount = value;
    }

    public DateTime GetTimestamp()
    {
        return this.Timestamp;
    }

    private void SetTimestamp(DateTime value)
    {
        this.Timestamp = value;
    }

    public IResultInfo CurrentFrame => this.FrameReference;

    public bool MoveNext()
    {
        // Moves forward one synchronized frame; LoadFrame clamps indices past the end to
        // FrameCount.
        return this.TrySeek(this.FrameReference.GetCount() + 1);
    }

    public bool IsAtEnd()
    {
        // Steps the cursor back one frame and returns whether that load succeeded; from -1 it
        // stays at -1.
        return this.TrySeek(this.FrameReference.GetCount() - 1);
    }

    public bool TrySeek(int index)
    {
        // Any index is accepted, because LoadFrame clamps it to the range -1 through FrameCount.
        return this.FrameReference.LoadFrame(index);
    }

    private void Reset()
    {
        if (!this.Sources.Any())
        {
            this.SetInitialState();
        }
        else
        {
            // Whether the cursor was on a real frame is taken before the rebuild, using the old
            // frame count.
            bool wasInRange = this.FrameReference.GetCount() >= 0 && this.FrameReference.GetCount() < this.GetFrameCount();
            // The order of these steps matters. The map needs ReferenceIndex, the frame count
            // comes from the map, the channel columns are remapped with that count and map, and
            // the cursor sizes its slices from the finished columns.
            this.ChooseReferenceSource();
            this.UpdateMap();
            this.UpdateTrackInfo();
            this.UpdateColumns();
            int index = this.FrameReference.GetCount();
            // A cursor that was on a frame is clamped to the new last frame: at frame 40 with 30
            // new frames, it reloads frame 29. A cursor at -1 or past the end keeps its index.
            if (wasInRange && index >= this.GetFrameCount())
            {
                index = this.GetFrameCount() - 1;
            }
            this.TrySeek(index);
        }

        // Handlers run after the state is rebuilt, with the synchronizer as sender.
        this.CamerasChangedModifiers?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Resets the state when there is no source in this synchronizer.
    /// </summary>
    private void SetInitialState()
    {
        this.SetFrameCount(0);
        // With no reference source, the timestamp falls back to the current UTC time.
        this.SetTimestamp(DateTime.UtcNow);
        // 30 is the weight used when empty; with sources, UpdateTrackInfo sets it to the reference
        // source's rate value.
        this.Track.SetWeight(30d);
        this.Track.adap.Clear();
        this.Group.entries.Clear();
        for (int i = 0; i < this.ChannelColumns.Length; i++)
        {
            this.ChannelColumns[i] = -1;
        }
        this.PrimaryColumn = -1;
        this.SecondaryColumn = -1;
        this.ReferenceIndex = -1;
        this.FrameMap = new int[0, 0];
        // The cursor drops its slices and returns to index -1.
        this.FrameReference.Reset();
    }

    /// <summary>
    /// Takes the source with the lowest frame rate, preferring sources that carry a secondary column.
    /// </summary>
    private void ChooseReferenceSource()
    {
        IEnumerable<SourceEntry> candidates;
        // If any source has a sound column, only those sources are candidates, so the output keeps
        // a sound column from the reference.
        if (!this.Sources.Any(s => s.HasSecondaryColumn()))
        {
            candidates = this.Sources;
        }
        else
        {
            candidates = this.Sources.Where(s => s.HasSecondaryColumn());
        }
        // GetOffset is the value the code uses as each source's frame rate, and the lowest one is
        // chosen. Ties go to the first candidate in source order: rates 30, 15 and 15 pick the
        // first 15 source.
        double target = candidates.Min(s => s.GetSource().GetTrack().GetOffset());
        SourceEntry reference = candidates.First(s => s.GetSource().GetTrack().GetOffset() == target);
        // IndexOf finds the same entry object and gives its position in Sources.
        this.ReferenceIndex = this.Sources.IndexOf(reference);
    }

    private void UpdateTrackInfo()
    {
        // The output has one frame per map row.
        this.SetFrameCount(this.FrameMap.GetLength(0));
        SourceEntry reference = this.Sources[this.ReferenceIndex];
        // The output timestamp and rate value come from the reference source.
        this.SetTimestamp(reference.GetSource().GetTimestamp());
        this.Track.SetWeight(reference.GetSource().GetTrack().GetOffset());
    }

    private void UpdateColumns()
    {
        List<RecordSet> sets = this.Track.adap;
        List<IndexEntry> indices = this.Group.entries;
        // Both lists are emptied together so they stay parallel while being rebuilt.
        sets.Clear();
        indices.Clear();
        // The build order fixes column positions: channels first, then skeleton, then sound.
        // Example: if every source has colour and depth but not all have infrared, ChannelColumns
        // becomes [0, 1, -1] and a skeleton column, if any, lands at 2.
        this.BuildChannelColumns();
        this.BuildPrimaryColumn();
        this.BuildSecondaryColumn();
    }

    private void BuildChannelColumns()
    {
        List<RecordSet> sets = this.Track.adap;
        List<IndexEntry> indices = this.Group.entries;
        ResultFactory factory = new ResultFactory();
        for (int channel = 0; channel < this.ChannelColumns.Length; channel++)
        {
            // A channel becomes an output column only when every source has it; its rows are then
            // one per source, in source order.
            if (this.Sources.All(s => s.GetColumnIndices()[channel] >= 0))
            {
                ellaZa.Format.TrackKind kind = StreamKinds.KindFromIndex(channel);
                RecordSet set = new RecordSet();
                set.SetKind(kind);
                IndexEntry index = new IndexEntry();
                IBufferOperations operations = factory.Create(kind);
                this.FillChannelColumn(channel, set, index, operations);
                // The position is recorded before Add, so it equals the index at which the set is
                // stored.
                this.ChannelColumns[channel] = sets.Count;
                sets.Add(set);
                indices.Add(index);
            }
            else
            {
                this.ChannelColumns[channel] = -1;
            }
        }
    }

    private void FillChannelColumn(int channel, RecordSet set, IndexEntry index, IBufferOperations operations)
    {
        List<VersionedRecord> records = set.entries;
        List<ByteBlob> blobs = index.blobs;
        for (int column = 0; column < this.Sources.Count; column++)
        {
            SourceEntry entry = this.Sources[column];
            // Each source contributes the entry at its own chosen channel row.
            records.Add(entry.GetValues()[channel]);
            ByteBlob blob = new ByteBlob((IPayloadSource)entry.GetItems()[channel]);
            // MapValues receives a function from synchronized frame index to this source's frame,
            // plus the synchronized frame count.
            operations.MapValues(blob, i => this.GetFrameIndex(i, column), this.GetFrameCount());
            blobs.Add(blob);
        }
    }

    private void BuildPrimaryColumn()
    {
        // The skeleton column is present if at least one source has one; sources without it add no
        // rows.
        if (!this.Sources.Any(s => s.HasPrimaryColumn()))
        {
            this.PrimaryColumn = -1;
            return;
        }
        RecordSet set = new RecordSet();
        set.SetKind(ellaZa.Format.TrackKind.Skeleton);
        IndexEntry index = new IndexEntry();
        this.FillPrimaryColumn(set, index);
        this.PrimaryColumn = this.Track.adap.Count;
        this.Track.adap.Add(set);
        this.Group.entries.Add(index);
    }

    private void FillPrimaryColumn(RecordSet set, IndexEntry index)
    {
        List<VersionedRecord> records = set.entries;
        List<ByteBlob> blobs = index.blobs;
        foreach (SourceEntry entry in this.Sources)
        {
            if (entry.HasPrimaryColumn())
            {
                // Rows of all skeleton sources are appended in source order; GetDelay and
                // LoadFrame walk the sources in the same order to find which source owns a row.
                int count = entry.GetPrimaryTrack().entries.Count;
                for (int i = 0; i < count; i++)
                {
                    records.Add(entry.GetPrimaryTrack().entries[i]);
                    blobs.Add(entry.GetPrimaryLayer().blobs[i]);
                }
            }
        }
    }

    private void BuildSecondaryColumn()
    {
        // Only the reference source's sound column is used, and its set and index objects are
        // added as they are.
        SourceEntry reference = this.Sources[this.ReferenceIndex];
        if (!reference.HasSecondaryColumn())
        {
            this.SecondaryColumn = -1;
            return;
        }
        this.SecondaryColumn = this.Track.adap.Count;
        this.Track.adap.Add(reference.GetSecondaryTrack());
        this.Group.entries.Add(reference.GetSecondaryLayer());
    }

    private void UpdateMap()
    {
        // Delays are set in two passes: first from the selections, then shifted so all sources
        // share one zero point. The returned end is the earliest last timestamp across sources.
        this.ApplySelectedDelays();
        TimeSpan end = this.AlignDelays();
        (int count, int first) = this.CountReferenceFrames(end);
        // Rows are reference frames within [0, end]; columns are sources.
        this.FrameMap = new int[count, this.Sources.Count];
        this.FillFrameMap(first);
    }

    private void ApplySelectedDelays()
    {
        foreach (SourceEntry entry in this.Sources)
        {
            TimeSpan delay;
            if (entry.HasSelection())
            {
                TimeSpan[] offsets = entry.GetOffsets();
                int? selection = entry.GetSelection();
                // Shifting by the negated timestamp puts the selected frame at time zero: a
                // selected frame at 2.0 s gives a delay of -2.0 s.
                delay = -offsets[selection.Value];
            }
            else
            {
                // A zero delay lets AlignDelays read an unselected source's raw first timestamp.
                delay = TimeSpan.Zero;
            }
            entry.SetDelay(delay);
        }
    }

    private TimeSpan AlignDelays()
    {
        // Sources with a selection set the common start; when no source has a selection, every
        // source does.
        IEnumerable<SourceEntry> selected = this.Sources.Where(s => s.HasSelection());
        if (!selected.Any())
        {
            selected = this.Sources;
        }
        // This is the latest first frame among them, with the delays from ApplySelectedDelays
        // applied.
        TimeSpan latestStart = selected.Max(s => s.GetFirstOffset());
        foreach (SourceEntry entry in this.Sources)
        {
            // Selected sources keep their frames aligned and shift so that the latest-starting one
            // begins at zero; unselected sources are moved so their own first frame is at zero.
            // Example: A has its first frame at 0.0 s and its selected frame at 2.0 s, while B has
            // 0.5 s and 1.0 s. Their first frames sit at -2.0 and -0.5 s, so latestStart is -0.5
            // s. The new delays of -1.5 and -0.5 s put both selected frames at 0.5 s.
            entry.SetDelay(entry.HasSelection() ? entry.GetDelay() - latestStart : -entry.GetFirstOffset());
        }
        // The output ends where the first source runs out of frames.
        return this.Sources.Min(s => s.GetLastOffset());
    }

    private (int, int) CountReferenceFrames(TimeSpan end)
    {
        int count = 0;
        int first = -1;
        SourceEntry reference = this.Sources[this.ReferenceIndex];
        int length = reference.GetOffsets().Length;
        // Half a reference frame of slack lets a reference frame slightly past the earliest end
        // still count; at 30 frames per second that is about 16.7 ms.
        end += cytaRia.TimeSpanHelper.FromSecondsPrecise(0.5 / reference.GetSource().GetTrack().GetOffset());
        for (int i = 0; i < length; i++)
        {
            TimeSpan time = reference.GetOffsetAt(i);
            // Stops at the first frame past the end, so the scan relies on timestamps being in
            // increasing order.
            if (time > end)
            {
                break;
            }
            // Frames before zero are skipped, and first remembers the index of the earliest
            // counted frame. If no frame is counted, count is 0, first stays -1 and the map is
            // empty.
            if (time >= TimeSpan.Zero)
            {
                if (count == 0)
                {
                    first = i;
                }
                count++;
            }
        }
        return (count, first);
    }

    private void FillFrameMap(int first)
    {
        int count = this.FrameMap.GetLength(0);
        for (int row = 0; row < count; row++)
        {
            // Rows are consecutive reference frames starting at first.
            int frame = first + row;
            TimeSpan time = this.Sources[this.ReferenceIndex].GetOffsetAt(frame);
            for (int column = 0; column < this.Sources.Count; column++)
            {
                // The reference column holds its own frame; every other source gets the frame
                // whose shifted timestamp is closest to the reference frame's time.
                this.FrameMap[row, column] = column == this.ReferenceIndex ? frame : this.FindNearestFrame(column, time);
            }
        }
    }

    private int FindNearestFrame(int column, TimeSpan time)
    {
        SourceEntry entry = this.Sources[column];
        double rate = entry.GetSource().GetTrack().GetOffset();
        int count = entry.GetSource().GetFrameCount();
        int last = count - 1;
        TimeSpan difference = time - entry.GetFirstOffset();
        // The starting guess assumes evenly spaced frames from the first timestamp, rounded and
        // clamped to the valid range: at 30 frames per second, a time 1.0 s after the first frame
        // guesses frame 30.
        int best = Math.Min(last, Math.Max(0, (int)Math.Round(difference.TotalSeconds * rate)));
        difference = entry.GetOffsetAt(best) - time;
        double bestDistance = difference.TotalMilliseconds;
        // Walks toward the target: backward if the guess is later than the target, forward
        // otherwise.
        int step = bestDistance > 0d ? -1 : 1;
        while (true)
        {
            int next = best + step;
            if (next < 0 || next >= count)
            {
                return best;
            }
            difference = entry.GetOffsetAt(next) - time;
            double distance = difference.TotalMilliseconds;
            // Stops once a step makes the distance strictly larger, so an equal distance keeps
            // walking. Example: frame 30 is 10 ms late and frame 29 is 23 ms early, so frame 30 is
            // kept.
            if (Math.Abs(distance) > Math.Abs(bestDistance))
            {
                return best;
            }
            best = next;
            bestDistance = distance;
        }
    }

    /// <summary>
    /// Used by LoadFrame and by the channel column remapping. Before the first row it returns -1,
    /// and past the last row it returns the source's own frame count, so cursor positions outside
    /// the output map to positions outside each source.
    /// </summary>
    public int GetFrameIndex(int index, int column)
    {
        if (index < 0)
        {
            return -1;
        }
        if (index >= this.FrameMap.GetLength(0))
        {
            return this.Sources[column].GetSource().GetFrameCount();
        }
        return this.FrameMap[index, column];
    }

    private static class StreamKinds
    {
        /// <summary>
        /// Maps a channel index to a stream kind; ChannelColumns, SourceEntry's per-channel arrays
        /// and the result of IndexOfKind all use this numbering.
        /// </summary>
        public static ellaZa.Format.TrackKind KindFromIndex(int index)
        {
            switch (index)
            {
                case 0:
                    return ellaZa.Format.TrackKind.Color;
                case 1:
                    return ellaZa.Format.TrackKind.Depth;
                case 2:
                    return BackgroundLayer2.Infrared;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Inverse of KindFromIndex; sound and any other kind throw.
        /// </summary>
        public static int IndexOfKind(ellaZa.Format.TrackKind kind)
        {
            switch (kind)
            {
                case ellaZa.Format.TrackKind.Color:
                    return 0;
                case ellaZa.Format.TrackKind.Depth:
                    return 1;
                case BackgroundLayer2.Infrared:
                    return 2;
                case ellaZa.Format.TrackKind.Sound:
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// True for the three kinds that LoadFrame packs as per-source channel columns.
        /// </summary>
        public static bool IsStreamedKind(ellaZa.Format.TrackKind kind)
        {
            return kind == ellaZa.Format.TrackKind.Depth || kind == ellaZa.Format.TrackKind.Color || kind == BackgroundLayer2.Infrared;
        }
    }

    /// <summary>
    /// One frame sequence with its frame timestamps and the columns it contributes.
    /// </summary>
    private sealed class SourceEntry
    {
        private readonly IFrameSequence source;
        private readonly int channel;
        /// <summary>
        /// One timestamp per source frame, filled by BuildOffsets and InterpolateOffsets; the delay
        /// is not stored here but added by GetOffsetAt.
        /// </summary>
        private readonly TimeSpan[] offsets;
        private readonly RecordSet primaryTrack;
        private readonly IndexEntry primaryLayer;
        private readonly RecordSet secondaryTrack;
        private readonly IndexEntry secondaryLayer;
        /// <summary>
        /// Frame chosen as the alignment point, or null.
        /// </summary>
        private int? selection;
        /// <summary>
        /// Shift added to every timestamp of this source; each Reset recomputes it.
        /// </summary>
        private TimeSpan delay;
        /// <summary>
        /// For each channel: the column in the source's track with that stream kind, or -1. values
        /// and items hold that column's entry and index data at row channel.
        /// </summary>
        private readonly int[] columnIndices = new int[3];
        private readonly VersionedRecord[] values = new VersionedRecord[3];
        private readonly ByteBlob[] items = new ByteBlob[3];
        /// <summary>
        /// Skeleton and sound columns are looked up only for channel 0 and stay -1 otherwise.
        /// </summary>
        private readonly int primaryColumn = -1;
        private readonly int secondaryColumn = -1;

        public SourceEntry(IFrameSequence source, int channel, TimeSpan?[] offsets)
        {
            this.source = source;
            this.channel = channel;
            // Timestamps must be built before interpolation, which corrects them in place.
            this.offsets = this.BuildOffsets(offsets);
            this.InterpolateOffsets();
            for (int i = 0; i < 3; i++)
            {
                ellaZa.Format.TrackKind kind = StreamKinds.KindFromIndex(i);
                (int, RecordSet, IndexEntry) found = this.FindColumn(kind);
                this.GetColumnIndices()[i] = found.Item1;
                // Null-conditional access leaves the slot null when the column is missing.
                this.GetValues()[i] = found.Item2?.entries?[channel];
                this.GetItems()[i] = found.Item3?.blobs?[channel];
            }
            if (channel == 0)
            {
                (int, RecordSet, IndexEntry) found = this.FindColumn(ellaZa.Format.TrackKind.Skeleton);
                this.primaryColumn = found.Item1;
                this.primaryTrack = found.Item2;
                this.primaryLayer = found.Item3;
                found = this.FindColumn(ellaZa.Format.TrackKind.Sound);
                this.secondaryColumn = found.Item1;
                this.secondaryTrack = found.Item2;
                this.secondaryLayer = found.Item3;
            }
            // A source needs a colour or depth column, or construction fails.
            if (!this.HasPrimaryIndex() && !this.HasSecondaryIndex())
            {
                throw new NotSupportedException(ResourceStrings4.GetString(-194579999));
            }
        }

        public IFrameSequence GetSource() => this.source;

        public int GetChannel() => this.channel;

        public TimeSpan[] GetOffsets() => this.offsets;

        public bool HasPrimaryIndex() => this.GetColumnIndices()[0] >= 0;

        public bool HasSecondaryIndex() => this.GetColumnIndices()[1] >= 0;

        public bool HasPrimaryColumn() => this.GetPrimaryColumn() >= 0;

        public bool HasSecondaryColumn() => this.GetSecondaryColumn() >= 0;

        public int[] GetColumnIndices() => this.columnIndices;

        public VersionedRecord[] GetValues() => this.values;

        public ByteBlob[] GetItems() => this.items;

        public int GetPrimaryColumn() => this.primaryColumn;

        public RecordSet GetPrimaryTrack() => this.primaryTrack;

        public IndexEntry GetPrimaryLayer() => this.primaryLayer;

        public int GetSecondaryColumn() => this.secondaryColumn;

        public RecordSet GetSecondaryTrack() => this.secondaryTrack;

        public IndexEntry GetSecondaryLayer() => this.secondaryLayer;

        public bool HasSelection() => this.GetSelection().HasValue;

        public int? GetSelection() => this.selection;

        public void SetSelection(int? value)
        {
            this.selection = value;
        }

        public TimeSpan GetDelay() => this.delay;

        public void SetDelay(TimeSpan value)
        {
            this.delay = value;
        }

        /// <summary>
        /// Both ends include the current delay.
        /// </summary>
        public TimeSpan GetFirstOffset() => this.GetOffsetAt(0);

        public TimeSpan GetLastOffset() => this.GetOffsetAt(this.GetOffsets().Length - 1);

        /// <summary>
        /// A missing time stays null.
        /// </summary>
        public TimeSpan? WithDelay(TimeSpan? time)
        {
            if (!time.HasValue)
            {
                return null;
            }
            return time.Value + this.GetDelay();
        }

        public TimeSpan WithDelay(TimeSpan time) => time + this.GetDelay();

        /// <summary>
        /// The time the source reports for one cell of its current frame, moved onto the
        /// synchronized timeline.
        /// </summary>
        public TimeSpan? GetFrameTime(int column, int row) => this.WithDelay(this.GetSource().CurrentFrame.GetDelay(column, row));

        public TimeSpan GetOffsetAt(int index) => this.WithDelay(this.GetOffsets()[index]);

        /// <summary>
        /// Kinds match when both sources have a colour column or neither does; other columns are
        /// not compared.
        /// </summary>
        public bool HasSameKindAs(SourceEntry other) => other.HasPrimaryIndex() == this.HasPrimaryIndex();

        private (int, RecordSet, IndexEntry) FindColumn(ellaZa.Format.TrackKind kind)
        {
            // Keyframe packages and groups are matched by position, so group i describes package
            // i.
            List<ISkeletonPackage> packages = this.GetSource().GetTrack().GetKeyframes().ToList();
            List<IGroupNode> groups = this.GetSource().GetGroup().GetGroups().ToList();
            for (int i = 0; i < packages.Count; i++)
            {
                ISkeletonPackage package = packages[i];
                // The first package with the requested kind wins.
                if (package.GetHeader() == kind)
                {
                    return (i, new RecordSet(package), new IndexEntry(groups[i]));
                }
            }
            return (-1, null, null);
        }

        private TimeSpan[] BuildOffsets(TimeSpan?[] offsets)
        {
            TimeSpan[] result = new TimeSpan[this.GetSource().GetFrameCount()];
            double rate = this.GetSource().GetTrack().GetOffset();
            // last starts one frame before zero, so leading frames without a timestamp become 0,
            // 1/rate, 2/rate and so on.
            TimeSpan last = cytaRia.TimeSpanHelper.FromSecondsPrecise(-1d / rate);
            int missing = 0;
            for (int i = 0; i < result.Length; i++)
            {
                TimeSpan? offset = offsets == null ? null : offsets[i];
                if (offset.HasValue)
                {
                    result[i] = last = offset.Value;
                    missing = 0;
                }
                else
                {
                    missing++;
                    // Missing frames continue at 1/rate spacing from the last known timestamp.
                    // Example at 30 frames per second: [null, null, 0.5 s, null] becomes [0,
                    // 0.033, 0.5, 0.533 s].
                    result[i] = last + cytaRia.TimeSpanHelper.FromSecondsPrecise(missing / rate);
                }
            }
            return result;
        }

        private void InterpolateOffsets()
        {
            TimeSpan[] times = this.GetOffsets();
            if (times.Length == 0)
            {
                return;
            }
            TimeSpan anchor = times[0];
            int anchorIndex = 0;
            for (int i = 1; i < times.Length; i++)
            {
                TimeSpan current = times[i];
                // Only a strictly later timestamp becomes a new anchor; repeated or earlier
                // timestamps between two anchors are overwritten.
                if (current > anchor)
                {
                    if (i - anchorIndex > 1)
                    {
                        // The gap is spread evenly: [0, 0, 0, 100 ms] becomes [0, 33.3, 66.7, 100
                        // ms].
                        double step = (current - anchor).TotalMilliseconds / (i - anchorIndex);
                        for (int j = anchorIndex + 1; j < i; j++)
                        {
                            times[j] = anchor.Add(cytaRia.TimeSpanHelper.FromMillisecondsPrecise(step * (j - anchorIndex)));
                        }
                    }
                    anchor = current;
                    anchorIndex = i;
                }
            }
            // Frames after the last anchor are respaced at the source's nominal period, replacing
            // whatever they held. Example at 30 frames per second with the anchor at 100 ms: the
            // next two frames get 133.3 and 166.7 ms.
            if (anchorIndex < times.Length - 1)
            {
                double rate = this.GetSource().GetTrack().GetOffset();
                double step = 1000d / rate;
                for (int j = anchorIndex + 1; j < times.Length; j++)
                {
                    times[j] = anchor.Add(cytaRia.TimeSpanHelper.FromMillisecondsPrecise(step * (j - anchorIndex)));
                }
            }
        }
    }

    /// <summary>
    /// The current synchronized frame; its data is copied from the sources into one buffer.
    /// </summary>
    private sealed class FrameCursor : IResultInfo
    {
        private readonly FrameSynchronizer owner;
        /// <summary>
        /// Shared output buffer of 1,048,576 bytes at the start, grown by EnsureCapacity. Each load
        /// writes it again from offset 0, so data read for an earlier frame is replaced.
        /// </summary>
        private byte[] buffer = new byte[1048576];
        /// <summary>
        /// slices[column][row] gives the start and length of one cell in the buffer.
        /// </summary>
        private BufferSlice[][] slices = new BufferSlice[0][];
        private int index = -1;

        public FrameCursor(FrameSynchronizer owner)
        {
            this.owner = owner;
        }

        public bool IsValid
        {
            get
            {
                // With no sources the frame is invalid; otherwise it is valid only if every
                // source's current frame is valid.
                if (this.owner.Sources.Any())
                {
                    return this.owner.Sources.All(s => s.GetSource().CurrentFrame.IsValid);
                }
                return false;
            }
        }

        public int GetCount()
        {
            return this.index;
        }

        private void SetIndex(int value)
        {
            this.index = value;
        }

        public byte[] GetData()
        {
            return this.buffer;
        }

        public IOException GetError()
        {
            // The first non-null error in source order, or null.
            return this.owner.Sources.Select(s => s.GetSource().CurrentFrame.GetError()).FirstOrDefault(e => e != null);
        }

        public void GetIndexRange(int column, int row, out int length, out int start)
        {
            if (column < 0 || column >= this.slices.Length)
            {
                throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194580449));
            }
            BufferSlice[] columnSlices = this.slices[column];
            if (row < 0 || row >= columnSlices.Length)
            {
                throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194580438));
            }
            BufferSlice slice = columnSlices[row];
            start = slice.start;
            length = slice.length;
        }

        public TimeSpan? GetDelay(int column, int row)
        {
            if (column < 0 || column >= this.slices.Length)
            {
                throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194580443));
            }
            if (row < 0 || row >= this.slices[column].Length)
            {
                throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194580432));
            }
            // A channel column has one row per source, so the row picks the source.
            int channel = Array.IndexOf(this.owner.ChannelColumns, column);
            if (channel < 0)
            {
                if (column == this.owner.PrimaryColumn)
                {
                    int first = 0;
                    foreach (SourceEntry entry in this.owner.Sources.Where(s => s.HasPrimaryColumn()))
                    {
                        int count = entry.GetPrimaryTrack().entries.Count;
                        // Skeleton rows are concatenated in source order, and the running total
                        // finds the owning source: with sources of 2 and 3 rows, row 3 maps to the
                        // second source's row 1.
                        if (row >= first && row < first + count)
                        {
                            return entry.GetFrameTime(entry.GetPrimaryColumn(), row - first);
                        }
                        first += count;
                    }
                }
                else if (column == this.owner.SecondaryColumn)
                {
                    SourceEntry reference = this.owner.Sources[this.owner.ReferenceIndex];
                    return reference.GetFrameTime(reference.GetSecondaryColumn(), row);
                }
                // Reached for a skeleton row that no source owns, or for any other column.
                return null;
            }
            SourceEntry source = this.owner.Sources[row];
            return source.GetFrameTime(source.GetColumnIndices()[channel], source.GetChannel());
        }

        public bool LoadFrame(int frameIndex)
        {
            // The index is clamped to -1 through FrameCount and kept even if the load below fails.
            if (frameIndex < 0)
            {
                this.SetIndex(-1);
            }
            else if (frameIndex >= this.owner.GetFrameCount())
            {
                this.SetIndex(this.owner.GetFrameCount());
            }
            else
            {
                this.SetIndex(frameIndex);
            }

            List<RecordSet> sets = this.owner.Track.adap;
            int columnCount = sets.Count;
            // Slice arrays are reused while the column and row counts still match, so repeated
            // loads don't reallocate them.
            if (this.slices.Length != columnCount)
            {
                this.slices = new BufferSlice[columnCount][];
            }
            for (int column = 0; column < columnCount; column++)
            {
                int rows = sets[column].entries.Count;
                BufferSlice[] columnSlices = this.slices[column];
                if (columnSlices == null || columnSlices.Length != rows)
                {
                    this.slices[column] = new BufferSlice[rows];
                }
            }

            bool valid = true;
            for (int i = 0; i < this.owner.Sources.Count; i++)
            {
                SourceEntry entry = this.owner.Sources[i];
                // Every source is sought even after one fails, so all of them follow the same
                // output frame.
                int frame = this.owner.GetFrameIndex(this.GetCount(), i);
                if (!entry.GetSource().TrySeek(frame))
                {
                    valid = false;
                }
            }

            if (!valid)
            {
                // On failure every slice is zeroed, so no stale positions into the buffer remain.
                for (int column = 0; column < columnCount; column++)
                {
                    int rows = sets[column].entries.Count;
                    BufferSlice[] columnSlices = this.slices[column];
                    for (int row = 0; row < rows; row++)
                    {
                        columnSlices[row] = default(BufferSlice);
                    }
                }
                return false;
            }

            // Cells are packed one after another, in column order and then row order.
            int offset = 0;
            for (int column = 0; column < columnCount; column++)
            {
                BufferSlice[] columnSlices = this.slices[column];
                ellaZa.Format.TrackKind kind = sets[column].GetHeader();
                if (StreamKinds.IsStreamedKind(kind))
                {
                    int channel = StreamKinds.IndexOfKind(kind);
                    for (int i = 0; i < this.owner.Sources.Count; i++)
                    {
                        SourceEntry entry = this.owner.Sources[i];
                        IResultInfo frame = entry.GetSource().CurrentFrame;
                        // Row i of a channel column is source i, read from that source's column
                        // for this kind at its chosen channel row.
                        frame.GetIndexRange(entry.GetColumnIndices()[channel], entry.GetChannel(), out int length, out int start);
                        // The buffer grows before copying so the block fits.
                        this.EnsureCapacity(offset + length);
                        Buffer.BlockCopy(frame.GetData(), start, this.buffer, offset, length);
                        columnSlices[i] = new BufferSlice(offset, length);
                        offset += length;
                    }
                }
                else if (kind == ellaZa.Format.TrackKind.Skeleton)
                {
                    // row runs across sources, so skeleton rows line up with the numbering in
                    // GetDelay.
                    int row = 0;
                    foreach (SourceEntry entry in this.owner.Sources.Where(s => s.HasPrimaryColumn()))
                    {
                        IResultInfo frame = entry.GetSource().CurrentFrame;
                        int count = entry.GetPrimaryTrack().entries.Count;
                        for (int j = 0; j < count; j++)
                        {
                            frame.GetIndexRange(entry.GetPrimaryColumn(), j, out int length, out int start);
                            this.EnsureCapacity(offset + length);
                            Buffer.BlockCopy(frame.GetData(), start, this.buffer, offset, length);
                            columnSlices[row++] = new BufferSlice(offset, length);
                            offset += length;
                        }
                    }
                }
                else if (kind == ellaZa.Format.TrackKind.Sound)
                {
                    // Sound comes only from the reference source.
                    SourceEntry reference = this.owner.Sources[this.owner.ReferenceIndex];
                    IResultInfo frame = reference.GetSource().CurrentFrame;
                    int count = reference.GetSecondaryTrack().entries.Count;
                    for (int j = 0; j < count; j++)
                    {
                        frame.GetIndexRange(reference.GetSecondaryColumn(), j, out int length, out int start);
                        this.EnsureCapacity(offset + length);
                        Buffer.BlockCopy(frame.GetData(), start, this.buffer, offset, length);
                        columnSlices[j] = new BufferSlice(offset, length);
                        offset += length;
                    }
                }
                else
                {
                    // Any other column kind is unsupported.
                    throw new NotSupportedException();
                }
            }
            return true;
        }

        public void Reset()
        {
            // Empty slices make the next LoadFrame allocate them for the current layout.
            this.slices = new BufferSlice[0][];
            this.SetIndex(-1);
        }

        private void EnsureCapacity(int required)
        {
            if (required <= this.buffer.Length)
            {
                return;
            }
            // Grows to twice the required size, not twice the current size, and copies the old
            // contents so cells already packed for this frame stay valid. Example: a 1 MiB buffer
            // that must hold 1.5 MiB becomes 3 MiB.
            byte[] larger = new byte[required * 2];
            Buffer.BlockCopy(this.buffer, 0, larger, 0, this.buffer.Length);
            this.buffer = larger;
        }

        internal struct BufferSlice
        {
            public readonly int start;
            public readonly int length;

            public BufferSlice(int start, int length)
            {
                this.start = start;
                this.length = length;
            }
        }
    }
}
