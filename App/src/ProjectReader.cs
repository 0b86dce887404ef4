/*
 * Reads a chunked binary motion-capture project from a stream into a ProjectHeader and its
 * characters. Helper methods walk child records by chunk index to fill cameras, the light, the
 * region of interest and character appearance, and CreateRecordReader builds one RecordReader per
 * descriptor chunk. ReadChunks then sends each data chunk (index 38) to the reader registered
 * under its key, and it stops at a terminator chunk (index 44). The version, header and
 * recordReaders fields are shared by every step: version gates optional fields, and header.SubKind
 * decides whether action or calibration data is read at all. TrackRecordReader throws when its
 * selected track is null, so the tracks made by CreateFrames have to exist before ReadChunks runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using evveTix.CharacterAnimation;
using evveTix.MotionCapture;
using evveTix.MotionCapture.Calibration;
using evveTix.MotionCapture.Persistence;
using evveTix.Optics;

public sealed partial class ProjectReader
{
    private readonly BinaryReader reader;
    /// <summary>
    /// Format version that gates optional fields: ReadLight reads the per-camera flag only at
    /// version 16 or above, and CreateRecordReader reads a compression code only above version 1.
    /// </summary>
    private int version;
    private long dataOffset;
    private int recordCount;
    private readonly ProjectHeader header = new ProjectHeader();
    /// <summary>
    /// Maps the key at the start of each data chunk to the RecordReader that consumes it.
    /// ReadChunks does not read chunks whose key has no entry.
    /// </summary>
    private readonly Dictionary<int, RecordReader> recordReaders = new Dictionary<int, RecordReader>();

    public ProjectReader(Stream stream)
    {
        // leaveOpen is true, so disposing this BinaryReader leaves the caller's stream open.
        reader = new BinaryReader(stream, MotionCaptureSerializer.Utf8NoBom, true);
    }

    public ProjectHeader ReadHeader()
    {
        var args = new object[] { this };
        // The header is produced by the invoker from ResourceLoader, with this reader passed as
        // the only argument.
        return (ProjectHeader)ResourceLoader.GetInvoker().ejl(ResourceLoader.GetResourceStream(), "O12R,Yd(LS", args);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void CheckSignature()
    {
        // The first Int32 must equal this fixed value; any other value raises InvalidDataException
        // before anything else is read.
        if (reader.ReadInt32() != 862539881) throw new InvalidDataException(LocalizedStrings3.GetResourceText7());
    }

    public MotionProject ReadRecord(out int index)
    {
        // args[1] starts at 0 and acts as the out slot. The finally block copies it into index
        // even when the invocation throws, so index is assigned on every path, and it stays 0 if
        // the call never sets it.
        var args = new object[] { this, 0 };
        ScriptEngine engine = ResourceLoader.GetInvoker();
        Stream stream = ResourceLoader.GetResourceStream();
        try
        {
            return (MotionProject)engine.ejl(stream, "I(-PnYd(JW", args);
        }
        finally
        {
            index = (int)args[1];
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void Check(bool condition)
    {
        // Turns any failed format condition into InvalidDataException, so a corrupt file fails
        // with one exception type instead of a bad allocation or a wrong read.
        if (condition == false) throw new InvalidDataException(LocalizedStrings3.GetResourceText11());
    }

    private void ReadFileInfo()
    {
        var args = new object[] { this };
        ResourceLoader.GetInvoker().een(ResourceLoader.GetResourceStream(), "3OcH+Yd(LV", args);
    }

    private void ReadLayout()
    {
        var args = new object[] { this };
        ResourceLoader.GetInvoker().een(ResourceLoader.GetResourceStream(), "hRBr&Yd(Jk", args);
    }

    private void ReadPreviewImage(ChunkRef chunk)
    {
        var length = chunk.Link();
        // The declared length has to fit in the bytes still left in the stream. For example, with
        // a 1000-byte stream at position 900, a length of 150 is rejected before the 150-byte
        // array is allocated.
        Check(length >= 0 && length <= reader.BaseStream.Length - reader.BaseStream.Position);
        var image = new byte[length];
        reader.Read(image, 0, length);
        header.PreviewJpegImage = image;
    }

    private Camera ReadCamera(ChunkRef parent)
    {
        var camera = new Camera();
        // Each child chunk index selects a fixed block of fields. Indices other than 7, 8 and 9
        // are passed over without reading.
        foreach (var chunk in BinaryIoExtensions.EnumerateChildRecords(reader, parent))
        {
            switch (chunk.ChunkIndex())
            {
                case 7:
                    camera.FieldOfViewInDegrees = reader.ReadSingle();
                    camera.PixelAspectRatio = reader.ReadSingle();
                    camera.ResolutionWidth = reader.ReadInt32();
                    camera.ResolutionHeight = reader.ReadInt32();
                    camera.Position = BinaryIoExtensions.ReadVector3(reader);
                    camera.Rotation = BinaryIoExtensions.ReadQuaternion(reader);
                    camera.TargetDistance = reader.ReadSingle();
                    camera.SyncDelay = reader.ReadSingle();
                    break;
                case 8:
                    camera.Skew = reader.ReadSingle();
                    camera.PrincipalPoint = BinaryIoExtensions.ReadVector2(reader);
                    camera.K1 = reader.ReadSingle();
                    camera.K2 = reader.ReadSingle();
                    break;
                case 9:
                    {
                        // Statistics are read only for subkinds that can hold calibration data.
                        // For other subkinds the chunk contents are not read here.
                        if (ProjectHeader.CanContainCalibrationData(header.SubKind))
                        {
                            camera.Stats.BadMarkerPercentCalibrated = reader.ReadSingle();
                            camera.Stats.AverageReprojectionError = reader.ReadSingle();
                            camera.Stats.MedianReprojectionError = reader.ReadSingle();
                            // Trailing fields are read only when the chunk length from Link()
                            // covers them. Three floats take 12 bytes, the fourth float needs at
                            // least 16, the Int16 quality needs 18, and then the floats need 22
                            // and 26. For example, a length of 18 yields the quality but leaves
                            // RMS and max errors at 0.
                            camera.Stats.BadMarkerPercentInitial = chunk.Link() >= 16 ? reader.ReadSingle() : 0.0f;
                            camera.Stats.CalibrationQuality = chunk.Link() >= 18 ? (MultiCameraSystemCalibrationStatistics.Quality)reader.ReadInt16()
                                : MultiCameraSystemCalibrationStatistics.Quality.Unknown;
                            camera.Stats.RMSReprojectionError = chunk.Link() >= 22 ? reader.ReadSingle() : 0.0f;
                            camera.Stats.MaxReprojectionError = chunk.Link() >= 26 ? reader.ReadSingle() : 0.0f;
                        }

                        break;
                    }
            }
        }
        return camera;
    }

    private void ReadLight(ChunkRef parent)
    {
        foreach (var item in BinaryIoExtensions.EnumerateChildRecords(reader, parent))
        {
            // Only index-21 chunks produce a light, and each later one replaces header.Light.
            if (item.ChunkIndex() != 21) continue;
            var light = new Light();
            light.Position = BinaryIoExtensions.ReadVector3(reader);
            light.AmbientLightIntensity = reader.ReadSingle();
            var hasCameraValues = false;
            // Files below version 16 have no flag. When the flag is set, one float per camera is
            // read and discarded so the next fields line up. The count comes from
            // header.VideoLayout, so the layout has to be read before this method runs.
            if (version >= 16) hasCameraValues = reader.ReadBoolean();
            if (hasCameraValues) for (var cameraIndex = 0; cameraIndex < header.VideoLayout.CamerasCount; cameraIndex++) reader.ReadSingle();
            header.Light = light;
        }
    }

    private void ReadRegionOfInterest(ChunkRef parent)
    {
        foreach (var item in BinaryIoExtensions.EnumerateChildRecords(reader, parent))
        {
            if (item.ChunkIndex() != 20) continue;
            header.RegionOfInterest.BeginTime = BinaryIoExtensions.ReadTimeSpan(reader);
            header.RegionOfInterest.Duration = BinaryIoExtensions.ReadTimeSpan(reader);
            // A length of 16 or less means no frame index follows, so CurrentFrame becomes 0. The
            // movement direction in degrees is read only when the length exceeds 20; otherwise it
            // is null.
            header.CurrentFrame = item.Link() <= 16 ? 0 : reader.ReadInt32();
            header.RegionOfInterest.MovementDirection = item.Link() <= 20 ? default(Angle?) : Angle.FromDegrees(reader.ReadSingle());
        }
    }

    private JitterRemovalOptions ReadJitterRemovalOptions()
    {
        // The six per-body-part values are plain Int32s in this fixed order, with no range checks.
        var jitterRemovalOptions = new JitterRemovalOptions(false);
        jitterRemovalOptions.Torso = reader.ReadInt32();
        jitterRemovalOptions.RightArm = reader.ReadInt32();
        jitterRemovalOptions.LeftArm = reader.ReadInt32();
        jitterRemovalOptions.RightLeg = reader.ReadInt32();
        jitterRemovalOptions.LeftLeg = reader.ReadInt32();
        jitterRemovalOptions.Head = reader.ReadInt32();
        return jitterRemovalOptions;
    }

    private CameraTransform ReadCameraTransform(ChunkRef chunk)
    {
        // Position comes first, then a quaternion that is applied through SetRotation instead of
        // assigned directly.
        var transform = new CameraTransform();
        transform.Position = BinaryIoExtensions.ReadVector3(reader);
        transform.SetRotation(BinaryIoExtensions.ReadQuaternion(reader));
        return transform;
    }

    private CharacterHeader ReadCharacter(ChunkRef parent)
    {
        var character = new CharacterHeader();
        foreach (var chunk in BinaryIoExtensions.EnumerateChildRecords(reader, parent))
        {
            // Only index 14 (appearance) is read. Index 17 is passed over in the same way as any
            // unknown index.
            switch (chunk.ChunkIndex())
            {
                case 14:
                    character.Appearance = ReadAppearance(chunk);
                    break;
                case 17:
                    break;
            }
        }
        return character;
    }

    private ActorAppearance ReadAppearance(ChunkRef parent)
    {
        var appearance = new ActorAppearance();
        foreach (var chunk in BinaryIoExtensions.EnumerateChildRecords(reader, parent))
        {
            switch (chunk.ChunkIndex())
            {
                // Body measurements come as a gender enum followed by thirteen floats in this
                // exact order, so reordering these reads corrupts every field that follows.
                case 15:
                    appearance.Gender = BinaryIoExtensions.ReadEnum<Gender>(reader, false);
                    appearance.Height = reader.ReadSingle();
                    appearance.Weight = reader.ReadSingle();
                    appearance.BodyMassIndex = reader.ReadSingle();
                    appearance.ChestSize = reader.ReadSingle();
                    appearance.BustSize = reader.ReadSingle();
                    appearance.WaistSize = reader.ReadSingle();
                    appearance.HipsSize = reader.ReadSingle();
                    appearance.BellySize = reader.ReadSingle();
                    appearance.HeadSizeScale = reader.ReadSingle();
                    appearance.ArmsLengthScale = reader.ReadSingle();
                    appearance.LegsLengthScale = reader.ReadSingle();
                    appearance.ShouldersWidthScale = reader.ReadSingle();
                    appearance.FeetSizeScale = reader.ReadSingle();
                    break;
                case 16:
                    // A clothing enum, then eight colors, then three length floats, all in fixed
                    // order.
                    appearance.ClothingModel = BinaryIoExtensions.ReadEnum<ClothingModel>(reader, false);
                    appearance.ShirtColor = BinaryIoExtensions.ReadColor(reader);
                    appearance.PantsColor = BinaryIoExtensions.ReadColor(reader);
                    appearance.HandsColor = BinaryIoExtensions.ReadColor(reader);
                    appearance.HeadColor = BinaryIoExtensions.ReadColor(reader);
                    appearance.ShoesColor = BinaryIoExtensions.ReadColor(reader);
                    appearance.ShoeSolesColor = BinaryIoExtensions.ReadColor(reader);
                    appearance.HairColor = BinaryIoExtensions.ReadColor(reader);
                    appearance.ArmsColor = BinaryIoExtensions.ReadColor(reader);
                    appearance.ShirtLength = reader.ReadSingle();
                    appearance.LongSleeveLength = reader.ReadSingle();
                    appearance.ShortSleeveLength = reader.ReadSingle();
                    break;
            }
        }
        return appearance;
    }

    private void CreateFrames()
    {
        foreach (var character in header.Characters)
        {
            // Each character gets FramesCount separate empty PoseStore instances, one per frame
            // index; a count of 0 gives an empty list.
            character.SetFrames(Enumerable.Range(0, header.FramesCount).Select(index => new PoseStore()).ToList());
        }
        // Tracks exist only for subkinds that can hold action data. This matches
        // CreateRecordReader, which creates track readers only under the same condition.
        if (ProjectHeader.CanContainActionData(header.SubKind))
        {
            header.TakesTrack = CreateTrack();
            foreach (var character2 in header.Characters)
            {
                character2.RHandTrack = CreateTrack();
                character2.LHandTrack = CreateTrack();
            }
        }
        // header.CalibrationFrames is filled later by CalibrationReader, which reads into the
        // frames created here.
        if (ProjectHeader.CanContainCalibrationData(header.SubKind)) header.CreateCalibrationFrames();
    }

    private TimelineTrack CreateTrack()
    {
        // Each call returns a new track with the header's duration and time per frame, so the
        // takes track and both hand tracks of every character are separate objects.
        return new TimelineTrack
        {
            Duration = header.Duration,
            TimePerFrame = header.TimePerFrame
        };
    }

    private void ReadChunks()
    {
        var finished = false;
        // Walks the top-level records up to the end of the stream. A data chunk starts with an
        // Int32 key, so the reader receives the chunk length minus those 4 bytes.
        foreach (var chunk in BinaryIoExtensions.EnumerateRecordsUntil(reader, reader.BaseStream.Length))
        {
            switch (chunk.ChunkIndex())
            {
                case 38:
                    var key = reader.ReadInt32();
                    RecordReader recordReader;
                    if (recordReaders.TryGetValue(key, out recordReader)) recordReader.ReadChunk(reader, chunk.Link() - 4, header);
                    break;
                case 44:
                    ReadTerminator(chunk);
                    finished = true;
                    break;
            }
            // Reading stops right after the terminator, even if bytes remain in the stream.
            if (finished) break;
        }
    }

    private void ReadTerminator(ChunkRef chunk)
    {
        var args = new object[] { this, chunk };
        ResourceLoader.GetInvoker().een(ResourceLoader.GetResourceStream(), "T=;8<Yd(Jc", args);
    }

    private RecordReader CreateRecordReader(ChunkRef parent)
    {
        // The descriptor must be chunk 37. It holds a start index, a kind and, above version 1, a
        // compression code. Skipping to the record end lets readers pass over any further
        // descriptor fields.
        var descriptor = BinaryIoExtensions.ReadRecordHeader(reader, -1);
        Check(descriptor.ChunkIndex() == 37);
        var startIndex = reader.ReadInt32();
        var kind = reader.ReadInt32();
        var compression = 0;
        if (version > 1) compression = reader.ReadInt32();
        BinaryIoExtensions.SkipToRecordEnd(reader, descriptor);
        var compressed = false;
        // Code 0 means raw data and 1 means LZ4-compressed data read by ReadChunk. Any other code
        // raises InvalidDataException.
        if (compression == 0) compressed = false;
        else if (compression == 1) compressed = true;
        else Check(false);
        RecordReader recordReader = null;
        var canContainActions = ProjectHeader.CanContainActionData(header.SubKind);
        var canContainCalibration = ProjectHeader.CanContainCalibrationData(header.SubKind);
        // Kind picks the reader class, and kinds 2 and 3 share one class with different track
        // selectors. An unknown kind, or a subkind that cannot hold that data, leaves the result
        // null.
        switch (kind)
        {
            case 1:
                if (canContainActions) recordReader = new TakesTrackSource(startIndex, compressed);
                break;
            case 2:
                if (canContainActions)
                {
                    recordReader = new CharacterHandTrackReader(startIndex, compressed, (character => character.RHandTrack));
                }
                break;
            case 3:
                if (canContainActions) recordReader = new CharacterHandTrackReader(startIndex, compressed, (character => character.LHandTrack));
                break;
            case 4:
                if (canContainCalibration) recordReader = new CalibrationReader(startIndex, compressed);
                break;
            case 5:
                if (canContainActions) recordReader = new CharacterDataReader(startIndex, compressed);
                break;
            case 6:
                if (canContainActions) recordReader = new FrameTimeSpanReader(startIndex, compressed);
                break;
        }
        // ReadRecords consumes the descriptor's sibling child records. A reader that then reports
        // IsValid false is dropped, so the caller gets null.
        if (recordReader != null)
        {
            recordReader.ReadRecords(reader, parent);
            if (recordReader.IsValid() == false) recordReader = null;
        }
        return recordReader;
    }

    /// <summary>
    /// Fills a character's right- or left-hand track. The character index comes from the first
    /// index-39 child record, and the selector passed to the constructor picks the track.
    /// </summary>
    private sealed class CharacterHandTrackReader : TrackRecordReader
    {
        private readonly Func<CharacterHeader, TimelineTrack> trackSelector;
        private int characterIndex = -1;

        public CharacterHandTrackReader(int chunkId, bool compressed, Func<CharacterHeader, TimelineTrack> trackSelector) : base(chunkId, compressed)
        {
            this.trackSelector = trackSelector;
        }

        protected override void HandleRecord(BinaryReader reader, ChunkRef record)
        {
            if (record.ChunkIndex() == 39)
            {
                // Only the first index-39 record counts; later ones are ignored, and their
                // contents are not read here.
                if (characterIndex >= 0) return;
                characterIndex = reader.ReadInt32();
                return;
            }
            base.HandleRecord(reader, record);
        }

        protected override TimelineTrack SelectTrack(ProjectHeader header)
        {
            // An index that was never set stays -1 and fails here, as does any index at or beyond
            // Characters.Length.
            Check(0 <= characterIndex && characterIndex < header.Characters.Length);
            var character = header.Characters[characterIndex];
            return trackSelector(character);
        }
    }

    private sealed class FrameTimeSpanReader : RecordReader
    {
        /// <summary>
        /// Stays -1 until the first index-39 child record supplies the character whose frame time
        /// spans are read.
        /// </summary>
        private int characterIndex = -1;

        public FrameTimeSpanReader(int chunkId, bool compressed) : base(chunkId, compressed)
        {
        }

        protected override void HandleRecord(BinaryReader reader, ChunkRef record)
        {
            if (record.ChunkIndex() == 39)
            {
                if (characterIndex >= 0) return;
                characterIndex = reader.ReadInt32();
                return;
            }
            base.HandleRecord(reader, record);
        }

        protected override void ReadData(BinaryReader reader, int length, ProjectHeader header)
        {
            Check(0 <= characterIndex && characterIndex < header.Characters.Length);
            var list = new List<TimeSpan[]>();
            // The list is handed to the character first and then filled with one TimeSpan array
            // per entry.
            header.Characters[characterIndex].SetFramesTimeSpans(list);
            BinaryIoExtensions.ReadCollectionInto(reader, list, itemReader => BinaryIoExtensions.ReadArray(reader, timeReader => BinaryIoExtensions.ReadTimeSpan(timeReader)));
        }
    }

    private sealed class TakesTrackSource : TrackRecordReader
    {
        public TakesTrackSource(int chunkId, bool compressed) : base(chunkId, compressed)
        {
        }

        protected override TimelineTrack SelectTrack(ProjectHeader header)
        {
            var takesTrack = header.TakesTrack;
            return takesTrack;
        }
    }

    private sealed class CharacterDataReader : RecordReader
    {
        private MotionCaptureSerializer.MocapTrackDescriptor mocapTrack;
        private int characterIndex = -1;

        public CharacterDataReader(int chunkId, bool compressed) : base(chunkId, compressed)
        {
        }

        [SpecialName]
        public override bool IsValid()
        {
            var valid = mocapTrack != null;
            return valid;
        }

        protected override void ReadData(BinaryReader reader, int length, ProjectHeader header)
        {
            // Requires a descriptor and an in-range character index. Frames are then decoded into
            // that character through the descriptor's ReadCallback.
            Check(mocapTrack != null && 0 <= characterIndex && characterIndex < header.Characters.Length);
            BinaryIoExtensions.ReadFrames(reader, header.Characters[characterIndex], mocapTrack.ReadCallback);
        }
    }

    private sealed class CalibrationReader : RecordReader
    {
        private MotionCaptureSerializer.CalibrationTrackDescriptor calibrationTrack;

        public CalibrationReader(int chunkId, bool compressed) : base(chunkId, compressed)
        {
        }

        [SpecialName]
        public override bool IsValid()
        {
            var valid = calibrationTrack != null;
            return valid;
        }

        protected override void ReadData(BinaryReader reader, int length, ProjectHeader header)
        {
            Check(calibrationTrack != null);
            // One element is read into each existing entry of header.CalibrationFrames, and each
            // uses header.MarkersPerFrame for its marker count.
            BinaryIoExtensions.ReadArrayInto(reader, header.CalibrationFrames, ReadCalibrationFrame);

            void ReadCalibrationFrame(BinaryReader frameReader, CalibrationFrame frame)
            {
                calibrationTrack.ReadCallback(frameReader, frame, header.MarkersPerFrame);
            }
        }
    }

    /// <summary>
    /// Works in two phases. While the descriptor is parsed, ReadRecords feeds its child records to
    /// HandleRecord. Later, ReadChunk receives each data chunk, decompresses it if needed and hands
    /// it to ReadData.
    /// </summary>
    private abstract class RecordReader
    {
        /// <summary>
        /// Holds the start index read from the descriptor.
        /// </summary>
        private readonly int chunkId;
        private readonly bool compressed;

        protected RecordReader(int chunkId, bool compressed)
        {
            this.chunkId = chunkId;
            this.compressed = compressed;
        }

        public int GetChunkId()
        {
            var id = chunkId;
            return id;
        }

        public virtual bool IsValid()
        {
            return true;
        }

        public void ReadRecords(BinaryReader reader, ChunkRef parent)
        {
            foreach (var record in BinaryIoExtensions.EnumerateChildRecords(reader, parent))
            {
                HandleRecord(reader, record);
            }
        }

        /// <summary>
        /// By default every child record is ignored; subclasses override this to pick out the
        /// records they need.
        /// </summary>
        protected virtual void HandleRecord(BinaryReader reader, ChunkRef record)
        {
        }

        protected abstract void ReadData(BinaryReader reader, int length, ProjectHeader header);

        public void ReadChunk(BinaryReader reader, int length, ProjectHeader header)
        {
            if (compressed)
            {
                // A compressed payload is an Int32 uncompressed size followed by length minus 4
                // compressed bytes.
                Check(length >= 4);
                var uncompressedSize = reader.ReadInt32();
                var compressedLength = length - 4;
                Check(compressedLength <= reader.BaseStream.Length - reader.BaseStream.Position);
                // Caps the declared size at 255 times the compressed length before allocating. For
                // example, 100 compressed bytes allow at most 25500 decompressed bytes.
                Check(uncompressedSize >= 0 && uncompressedSize <= compressedLength * 255L);
                var uncompressed = new byte[uncompressedSize];
                var compressedData = new byte[compressedLength];
                reader.Read(compressedData, 0, compressedData.Length);
                var codec = new Lz4Codec();
                // The decoder returns the number of bytes it produced, and this has to equal the
                // declared size exactly.
                uncompressedSize = codec.Decode(compressedData, 0, compressedData.Length, uncompressed, uncompressedSize);
                Check(uncompressedSize == uncompressed.Length);
                // ReadData receives a reader over the decompressed buffer, so its positions and
                // length are relative to that buffer. The outer reader is already past the chunk.
                using (var memoryStream = new MemoryStream(uncompressed, false))
                using (var binaryReader = new BinaryReader(memoryStream, MotionCaptureSerializer.Utf8NoBom))
                {
                    ReadData(binaryReader, uncompressedSize, header);
                    return;
                }
            }
            // Raw data is read straight from the main reader, with length bytes of payload.
            ReadData(reader, length, header);
        }
    }

    /// <summary>
    /// Reads clip records (index 19) into the track that SelectTrack picks from the header.
    /// </summary>
    private abstract class TrackRecordReader : RecordReader
    {
        protected TrackRecordReader(int chunkId, bool compressed) : base(chunkId, compressed)
        {
        }

        protected abstract TimelineTrack SelectTrack(ProjectHeader header);

        protected override void ReadData(BinaryReader reader, int length, ProjectHeader header)
        {
            var track = SelectTrack(header);
            // A null track means the header has no such track, for example when CreateFrames did
            // not create it. This raises InvalidOperationException rather than
            // InvalidDataException.
            if (track == null) throw new InvalidOperationException(ResourceStrings4.GetString(-194616788));
            // Records are read only within this payload's length, and any index other than 19 is
            // passed over.
            foreach (var record in BinaryIoExtensions.EnumerateRecordsUntil(reader, reader.BaseStream.Position + length))
            {
                if (record.ChunkIndex() != 19) continue;
                var clip = new TimelineClip();
                clip.BeginTime = BinaryIoExtensions.ReadTimeSpan(reader);
                clip.Duration = BinaryIoExtensions.ReadTimeSpan(reader);
                clip.Description = BinaryIoExtensions.ReadNullableString(reader, true);
                // The movement direction is optional: it is read only when at least 4 bytes remain
                // before the record's next offset.
                if (reader.BaseStream.Position + 4L <= record.NextOffset()) clip.MovementDirection = Angle.FromDegrees(reader.ReadSingle());
                track.Add(clip);
            }
        }
    }
}
