/*
 * Reads a motion project from a binary stream in a fixed order. It skips a leading int and a block
 * of length-prefixed records, then deserializes a deflate-compressed project header and builds a
 * MotionProject from it. That project then receives per-character pose frames, per-prop frames and
 * calibration frames. Each of these sections is a frame count followed by chunks, where every
 * chunk starts with an int identifier and a 64-bit byte size; chunks with an unknown identifier
 * are skipped by seeking. Every section begins where the previous one ended, so the calls in
 * ReadTake cannot be reordered. One BinaryFormatter, built lazily and used only under a static
 * lock, rebuilds each header type through hand-written surrogates that read named
 * SerializationInfo entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using evveTix.CharacterAnimation;
using evveTix.MotionCapture;
using evveTix.MotionCapture.Calibration;
using evveTix.Optics;
using evveTix.Video;
using SharpDX;

namespace evveTix.MotionCapture.Persistence
{
    internal sealed partial class ProjectReaderV2
    {
        /// <summary>
        /// Wraps the caller's stream with leaveOpen set, so the stream stays owned by the caller
        /// and is never closed by this reader; strings would be read as UTF-8 without a byte-order
        /// mark.
        /// </summary>
        private readonly BinaryReader _binaryReader;
        /// <summary>
        /// Shared by every instance of the reader: created on first use inside
        /// DeserializeWithCustomBinder and only touched while _serializerLocker is held.
        /// </summary>
        private static BinaryFormatter _serializer;
        private static readonly object _serializerLocker = new object();

        public ProjectReaderV2(Stream input)
        {
            // The reader keeps no position of its own; every Read and Seek below moves the
            // position of the caller's stream.
            _binaryReader = new BinaryReader(
                input,
                new UTF8Encoding(false),
                leaveOpen: true
                );
        }

        /// <summary>
        /// Reads a whole project in this format: the signature the caller has checked, the skipped
        /// headers, the compressed project header, then character frames, prop frames and
        /// calibration frames.
        /// </summary>
        public MotionProject ReadTake()
        {
            // The stream must be positioned at the signature int; its value is discarded here and
            // only the advance past it matters.
            _binaryReader.ReadInt32();
            ReadHeader();
            // The header is read before any frames because the later sections index into the
            // characters and props of this project by position, so the counts stored in the stream
            // must not exceed those lists or the indexing fails.
            var project = new MotionProject(ReadProjectHeader());
            ReadJointSensorLinks_FrameInformation_Rot(project);
            ReadProps_PropFrames(project);
            // The marker count taken from the project is forwarded as the length argument to every
            // calibration chunk callback.
            project.SetCalibrationFrames(ReadCalibrationFrames(project.GetMarkersPerFrame()));
            return project;
        }

        private void ReadHeader()
        {
            // Layout is a count followed by that many records, each an int size and that many
            // bytes. Example: count 2 with sizes 10 and 0 consumes 4 + 4 + 10 + 4 = 22 bytes in
            // total; a zero or negative count reads nothing further.
            int serializedHeadersCount = _binaryReader.ReadInt32();

            if (serializedHeadersCount > 0)
            {
                for (int i = 0; i < serializedHeadersCount; i++)
                {
                    int sizeInBytes = _binaryReader.ReadInt32();

                    if (sizeInBytes > 0)
                    {
                        // The returned bytes are discarded; the call only advances the stream.
                        // BinaryReader.ReadBytes returns fewer bytes rather than throwing when the
                        // stream ends early.
                        _binaryReader.ReadBytes(sizeInBytes);
                    }
                }
            }
        }

        private ProjectHeader ReadProjectHeader()
        {
            ProjectHeader projectHeader = null;
            // The last argument keeps the base stream open when this DeflateStream is disposed, so
            // the frame sections can still be read from it afterwards.
            var deflateStream = new DeflateStream(_binaryReader.BaseStream, CompressionMode.Decompress, true);

            // Deserialization runs inside the callback so it happens while the shared formatter is
            // locked; the result leaves the lock through the captured local.
            DeserializeWithCustomBinder(serializer =>
            {
                projectHeader = (ProjectHeader)serializer.Deserialize(deflateStream);
            });

            deflateStream.Dispose();
            return projectHeader;
        }

        private void ReadJointSensorLinks_FrameInformation_Rot(MotionProject data)
        {
            // A negative count returns at once and leaves every character's frames untouched; zero
            // also sets nothing. Otherwise the characters receive frame lists in stream order,
            // starting at index 0.
            int charactersCount = _binaryReader.ReadInt32();

            if (charactersCount < 0)
            {
                return;
            }
            for (int ch = 0; ch < charactersCount; ch++)
            {
                var character = data.GetCharacters()[ch];
                // Returns null when the stored frame count is negative, and SetFrames then
                // receives that null.
                var frames = ReadJointSensorLinks_FrameInformation();

                character.SetFrames(frames);
            }
        }

        private List<PoseStore> ReadJointSensorLinks_FrameInformation()
        {
            // After the frame count comes a chunk count, then the chunks. The data is column-wise:
            // one chunk holds one kind of value for every frame. Example: 3 frames and 2 known
            // chunks make 6 callback calls, frames 0, 1 and 2 for the first chunk, then the same
            // three for the second.
            int framesCount = _binaryReader.ReadInt32();

            if (framesCount < 0)
            {
                return null;
            }

            // Select creates a separate PoseStore per frame, so each callback fills its own object
            // rather than one shared instance.
            List<PoseStore> frameInformationList = Enumerable.Range(0, framesCount)
                .Select(_ => new PoseStore()).ToList();

            // A zero or negative chunk count runs the loop no times and returns the empty
            // PoseStore objects.
            var valueTypesCount = _binaryReader.ReadInt32();

            for (int i = 0; i < valueTypesCount; i++)
            {
                var enumValue = _binaryReader.ReadInt32();
                // The size is used only to skip unknown chunks. For a known chunk the callbacks
                // must consume exactly its bytes, because nothing realigns the stream to the size
                // afterwards.
                var binaryDataSizeInBytes = _binaryReader.ReadInt64();

                // Пропускаем ненужные чанки.
                var valueType = MotionCaptureSerializer.FindMocapTrack(enumValue);
                if (valueType == null)
                {
                    // The offset is relative to the position just after the size field, and Seek
                    // requires a seekable input stream.
                    _binaryReader.BaseStream.Seek(binaryDataSizeInBytes, SeekOrigin.Current);
                    continue;
                }

                foreach (var jointSensorLinkFrameInformation in frameInformationList)
                {
                    // Callbacks run in frame order, so the chunk's per-frame values are expected
                    // in the same order as the frames.
                    valueType.ReadCallback(_binaryReader, jointSensorLinkFrameInformation);
                }
            }
            return frameInformationList;
        }

        private void ReadProps_PropFrames(MotionProject data)
        {
            // Same pattern as the character section: a negative count returns without touching any
            // prop, otherwise props are filled by position from index 0.
            int propsCount = _binaryReader.ReadInt32();
            if (propsCount < 0)
            {
                return;
            }

            for (int i = 0; i < propsCount; i++)
            {
                // The prop's existing PropFrames are replaced, with null when the stored frame
                // count is negative.
                data.GetProps()[i].PropFrames = ReadProps_PropFrames();
            }
        }

        private PropFrame[] ReadProps_PropFrames()
        {
            int framesCount = _binaryReader.ReadInt32();
            if (framesCount < 0)
            {
                return null;
            }

            // Each slot gets its own PropFrame before any chunk is read, so every callback writes
            // into a distinct object.
            PropFrame[] propFramesArray = new PropFrame[framesCount];
            for (int i = 0; i < propFramesArray.Length; i++)
            {
                propFramesArray[i] = new PropFrame();
            }

            var valueTypesCount = _binaryReader.ReadInt32();

            for (int i = 0; i < valueTypesCount; i++)
            {
                var enumValue = _binaryReader.ReadInt32();
                var binaryDataSizeInBytes = _binaryReader.ReadInt64();

                // Пропускаем ненужные чанки.
                var valueType = MotionCaptureSerializer.FindPropTrack(enumValue);
                if (valueType == null)
                {
                    _binaryReader.BaseStream.Seek(binaryDataSizeInBytes, SeekOrigin.Current);
                    continue;
                }

                foreach (var propFrame in propFramesArray)
                {
                    valueType.ReadCallback(_binaryReader, propFrame);
                }
            }
            return propFramesArray;
        }

        /// <summary>
        /// The chunk layout matches the other sections, but each callback also receives length, the
        /// project's marker count per frame.
        /// </summary>
        private CalibrationFrame[] ReadCalibrationFrames(Int32 length)
        {
            int poorFramesCount = _binaryReader.ReadInt32();
            if (poorFramesCount < 0)
            {
                return null;
            }

            CalibrationFrame[] calibrationFramesArray = new CalibrationFrame[poorFramesCount];
            for (int i = 0; i < calibrationFramesArray.Length; i++)
            {
                // Every frame starts from the same constructor arguments and is completed by the
                // chunk callbacks.
                calibrationFramesArray[i] = new CalibrationFrame(1, 1);
            }

            var valueTypesCount = _binaryReader.ReadInt32();

            for (int i = 0; i < valueTypesCount; i++)
            {
                var enumValue = _binaryReader.ReadInt32();
                var binaryDataSizeInBytes = _binaryReader.ReadInt64();

                // Пропускаем ненужные чанки.
                var valueType = MotionCaptureSerializer.FindCalibrationTrack(enumValue);
                // The condition is the reverse of the other sections, with the same result: known
                // chunks are read for every frame, unknown ones are skipped by their size.
                if (valueType != null)
                {
                    foreach (var calibrationFrame in calibrationFramesArray)
                    {
                        valueType.ReadCallback(_binaryReader, calibrationFrame, length);
                    }
                }
                else
                {
                    _binaryReader.BaseStream.Seek(binaryDataSizeInBytes, SeekOrigin.Current);
                }
            }
            return calibrationFramesArray;
        }

        #region Custom BinaryBinder
        /// <summary>
        /// A null action returns without creating the formatter. Creation and use both happen under
        /// one static lock, so only one formatter is ever built, and threads or reader instances
        /// take turns using it.
        /// </summary>
        private static void DeserializeWithCustomBinder(Action<BinaryFormatter> action)
        {
            if (action == null)
                return;

            lock (_serializerLocker)
            {
                if (_serializer == null)
                    _serializer = CreateSerializer();

                action(_serializer);
            }
        }

        /// <summary>
        /// Builds the formatter used for the project header. It registers a surrogate for each of
        /// 13 header types, all with one StreamingContext. It chains the formatter's own selector
        /// behind them and registers stored-name renames on the type-name binder. Finally it wraps
        /// that binder together with an explicit list of types.
        /// </summary>
        private static BinaryFormatter CreateSerializer()
        {
            var surrogateSelector = new SurrogateSelector();
            var streamingContext = new StreamingContext(StreamingContextStates.All);

            surrogateSelector.AddSurrogate(
                typeof(ProjectHeader),
                streamingContext,
                new ProjectHeaderSurrogate());

            surrogateSelector.AddSurrogate(
                typeof(evveTix.Video.VideoLayout),
                streamingContext,
                new VideoLayoutSurrogate());

            surrogateSelector.AddSurrogate(
                typeof(MultiSensorDeviceHeader),
                streamingContext,
                new MultiSensorDeviceHeaderSurrogate());

            surrogateSelector.AddSurrogate(
                typeof(GyroSensorHeader),
                streamingContext,
                new GyroSensorHeaderSurrogate());

            surrogateSelector.AddSurrogate(
                typeof(ProjectOptions),
                streamingContext,
                new ProjectOptionsSurrogate());

            surrogateSelector.AddSurrogate(
                typeof(JitterRemovalOptions),
                streamingContext,
                new JitterRemovalOptionsSurrogate());

            surrogateSelector.AddSurrogate(
                typeof(CalibrationHeader),
                streamingContext,
                new CalibrationHeaderSurrogate());

            surrogateSelector.AddSurrogate(
                typeof(CharacterHeader),
                streamingContext,
                new CharacterHeaderSurrogate());

            surrogateSelector.AddSurrogate(
                typeof(TimelineTrack),
                streamingContext,
                new TimelineTrackSurrogate());

            surrogateSelector.AddSurrogate(
                typeof(TimelineClip),
                streamingContext,
                new TimelineClipSurrogate());

            surrogateSelector.AddSurrogate(
                typeof(Light),
                streamingContext,
                new LightSurrogate());

            surrogateSelector.AddSurrogate(
                typeof(Camera),
                streamingContext,
                new CameraSurrogate());

            surrogateSelector.AddSurrogate(
                typeof(MultiCameraSystemCalibrationStatistics),
                streamingContext,
                new MultiCameraStatisticsSurrogate());

            // The base formatter comes from the shared serializer factory; any selector it already
            // has is chained behind the new one, so types without a surrogate here are still
            // looked up there.
            var formatter = MotionCaptureSerializer.CreateFormatterWithAppearance();

            if (formatter.SurrogateSelector != null)
            {
                surrogateSelector.ChainSelector(formatter.SurrogateSelector);
            }

            formatter.SurrogateSelector = surrogateSelector;

            // A TypeNameBinder is installed only when the formatter has no binder, so the rename
            // table below has somewhere to live.
            if (formatter.Binder == null)
            {
                formatter.Binder = new MotionCaptureSerializer.TypeNameBinder();
            }

            // The cast yields null for any other binder type, and then no renames are registered.
            var binder = formatter.Binder as MotionCaptureSerializer.TypeNameBinder;

            if (binder != null)
            {
                // Each entry maps a stored type name, taken from the resource string table, to the
                // FullName of the current type. Because the formatter is cached, this code adds
                // these entries once per process.
                binder.GetAssemblyRenames().Add(ResourceStrings4.GetString(-194615645), typeof(ProjectHeader).FullName);
                binder.GetAssemblyRenames().Add(ResourceStrings4.GetString(-194615576), typeof(ProjectKind).FullName);
                binder.GetAssemblyRenames().Add(ResourceStrings4.GetString(-194617073), typeof(ProjectSubKind).FullName);
                binder.GetAssemblyRenames().Add(ResourceStrings4.GetString(-194617031), typeof(evveTix.Video.VideoLayout).FullName);
                binder.GetAssemblyRenames().Add(ResourceStrings4.GetString(-194617000), typeof(evveTix.Video.VideoFormat).FullName);
                binder.GetAssemblyRenames().Add(ResourceStrings4.GetString(-194616985), typeof(MultiSensorDeviceHeader).FullName);
                binder.GetAssemblyRenames().Add(ResourceStrings4.GetString(-194616922), typeof(Camera).FullName);
                binder.GetAssemblyRenames().Add(ResourceStrings4.GetString(-194616895), typeof(MultiCameraSystemCalibrationStatistics).FullName);
                binder.GetAssemblyRenames().Add(ResourceStrings4.GetString(-194617332), typeof(GyroSensorHeader).FullName);
                binder.GetAssemblyRenames().Add(ResourceStrings4.GetString(-194617292), typeof(evveTix.MotionCapture.GyroSensor.PropVisualizerModel).FullName);
                binder.GetAssemblyRenames().Add(ResourceStrings4.GetString(-194617218), typeof(Light).FullName);
                binder.GetAssemblyRenames().Add(ResourceStrings4.GetString(-194617192), typeof(ProjectOptions).FullName);
                binder.GetAssemblyRenames().Add(ResourceStrings4.GetString(-194617138), typeof(SpineTrackingOptions).FullName);
                binder.GetAssemblyRenames().Add(ResourceStrings4.GetString(-194617090), typeof(JitterRemovalOptions).FullName);
                binder.GetAssemblyRenames().Add(ResourceStrings4.GetString(-194616530), typeof(CalibrationHeader).FullName);
                binder.GetAssemblyRenames().Add(ResourceStrings4.GetString(-194616489), typeof(CharacterHeader).FullName);
                binder.GetAssemblyRenames().Add(ResourceStrings4.GetString(-194616418), typeof(JointHeader).FullName);
                binder.GetAssemblyRenames().Add(ResourceStrings4.GetString(-194616383), typeof(TimelineTrack).FullName);
                binder.GetAssemblyRenames().Add(ResourceStrings4.GetString(-194616321), typeof(TimelineClip).FullName);
            }

            // The wrapping binder receives the previous binder, so the rename step still runs
            // beneath it. The list includes the SharpDX math types, Color and TimeSpan that the
            // surrogates read as values, and Nullable<> as an open generic for the nullable reads.
            formatter.Binder = new MotionCaptureSerializer.AllowedTypesBinder(formatter.Binder,
                typeof(ProjectHeader), typeof(ProjectKind), typeof(ProjectSubKind),
                typeof(evveTix.Video.VideoLayout), typeof(evveTix.Video.VideoFormat),
                typeof(MultiSensorDeviceHeader), typeof(Camera), typeof(MultiCameraSystemCalibrationStatistics),
                typeof(MultiCameraSystemCalibrationStatistics.Quality),
                typeof(GyroSensorHeader), typeof(evveTix.MotionCapture.GyroSensor.PropVisualizerModel),
                typeof(Light), typeof(ProjectOptions), typeof(SpineTrackingOptions), typeof(JitterRemovalOptions),
                typeof(CalibrationHeader), typeof(CharacterHeader), typeof(JointHeader), typeof(PropHeader),
                typeof(TimelineTrack), typeof(TimelineClip),
                typeof(ActorAppearance), typeof(Gender), typeof(ClothingModel),
                typeof(Vector2), typeof(Vector3), typeof(Quaternion), typeof(Matrix), typeof(Color),
                typeof(TimeSpan), typeof(Nullable<>));

            return formatter;
        }
        #endregion

        #region Surrogates
        /// <summary>
        /// Rebuilds a device header from its stored camera array only; it keeps no other stored
        /// value on the instance.
        /// </summary>
        private sealed class MultiSensorDeviceHeaderSurrogate : ISerializationSurrogate
        {
            /// <summary>
            /// Writing through these surrogates is not supported, so serializing any registered
            /// header type with this formatter throws; each surrogate class below follows the same
            /// rule.
            /// </summary>
            public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// The obj argument is ignored and a new instance is built and returned; the formatter
            /// uses the returned object as the deserialized value.
            /// </summary>
            public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
            {
                var instance = new MultiSensorDeviceHeader();

                instance.Cameras = (Camera[])info.GetValue(
                    ResourceStrings4.GetString(-194616161),
                    typeof(Camera[])
                    );

                info.GetSingle(ResourceStrings4.GetString(-194614544));
                return instance;
            }
        }

        private sealed class CharacterHeaderSurrogate : ISerializationSurrogate
        {
            public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Appearance is required, so a missing entry throws and fails the whole header; either
            /// hand track may be missing.
            /// </summary>
            public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
            {
                var instance = new CharacterHeader();

                instance.Appearance = (ActorAppearance)info.GetValue(
                    ResourceStrings4.GetString(-194631756),
                    typeof(ActorAppearance)
                    );

                // A missing hand track leaves the property null; TakesTrackFrequentRepair later
                // replaces null tracks on the characters of the header's array.
                try
                {
                    instance.RHandTrack = (TimelineTrack)info.GetValue(
                        ResourceStrings4.GetString(-194615981),
                        typeof(TimelineTrack)
                        );
                }
                catch (SerializationException) { }

                try
                {
                    instance.LHandTrack = (TimelineTrack)info.GetValue(
                        ResourceStrings4.GetString(-194615964),
                        typeof(TimelineTrack)
                    );
                }
                catch (SerializationException) { }

                return instance;
            }
        }

        private sealed class VideoLayoutSurrogate : ISerializationSurrogate
        {
            public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Format and count are required entries and throw when absent; only the delay is
            /// optional.
            /// </summary>
            public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
            {
                VideoFormat format = (VideoFormat)info.GetValue(
                    ResourceStrings4.GetString(-194541194),
                    typeof(VideoFormat)
                    );

                int count = info.GetInt32(
                    ResourceStrings4.GetString(-194615680)
                    );

                int fromHalfToFullVideoDelay = 0;

                try
                {
                    fromHalfToFullVideoDelay = info.GetInt32(
                        ResourceStrings4.GetString(-194615661)
                        );
                }
                catch (SerializationException)
                {
                    // fromHalfToFullVideoDelay = 0 по умолчанию.
                }

                // All three values go through the constructor at once rather than being set as
                // properties afterwards.
                return new VideoLayout(format, count, fromHalfToFullVideoDelay);
            }
        }

        private sealed class CameraSurrogate : ISerializationSurrogate
        {
            public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Field of view, pixel aspect, resolution, position and rotation are required; a
            /// missing one throws and fails the whole header.
            /// </summary>
            public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
            {
                Camera instance = new Camera();

                instance.FieldOfViewInDegrees = info.GetSingle(ResourceStrings4.GetString(-194614609));
                instance.PixelAspectRatio = info.GetSingle(ResourceStrings4.GetString(-194614607));
                instance.ResolutionWidth = info.GetInt32(ResourceStrings4.GetString(-194614568));
                instance.ResolutionHeight = info.GetInt32(ResourceStrings4.GetString(-194614572));
                instance.Position = (Vector3)info.GetValue(ResourceStrings4.GetString(-194541402), typeof(Vector3));
                instance.Rotation = (Quaternion)info.GetValue(ResourceStrings4.GetString(-194614559), typeof(Quaternion));

                try
                {
                    // When the entry is absent, SyncDelay keeps whatever value the Camera
                    // constructor gave it.
                    instance.SyncDelay = info.GetSingle(ResourceStrings4.GetString(-194614544));
                }
                catch (SerializationException) { }

                // Statistics are read as a separate object and only three values are copied, so
                // the camera keeps its own Stats instance. A missing or null entry leaves Stats as
                // constructed.
                MultiCameraSystemCalibrationStatistics calibrationStatistics = null;
                try
                {
                    calibrationStatistics = (MultiCameraSystemCalibrationStatistics)info.GetValue(
                            ResourceStrings4.GetString(-194616064),
                            typeof(MultiCameraSystemCalibrationStatistics)
                        );

                }
                catch (SerializationException) { }
                if (calibrationStatistics != null)
                {
                    instance.Stats.BadMarkerPercentCalibrated = calibrationStatistics.BadMarkerPercentCalibrated;
                    instance.Stats.AverageReprojectionError = calibrationStatistics.AverageReprojectionError;
                    instance.Stats.MedianReprojectionError = calibrationStatistics.MedianReprojectionError;
                }

                // The lens and target values after the statistics are required again, so a missing
                // one throws and fails the whole header.
                instance.K1 = info.GetSingle(ResourceStrings4.GetString(-194616036));
                instance.K2 = info.GetSingle(ResourceStrings4.GetString(-194616043));
                instance.PrincipalPoint = (Vector2)info.GetValue(ResourceStrings4.GetString(-194616018), typeof(Vector2));
                instance.Skew = info.GetSingle(ResourceStrings4.GetString(-194616013));
                instance.TargetDistance = info.GetSingle(ResourceStrings4.GetString(-194615986));

                return instance;
            }
        }
        private sealed class MultiCameraStatisticsSurrogate : ISerializationSurrogate
        {
            public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Each of the three values is optional on its own, so a missing one keeps the
            /// constructor default while the others are still read.
            /// </summary>
            public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
            {
                MultiCameraSystemCalibrationStatistics instance = new MultiCameraSystemCalibrationStatistics();

                try
                {
                    instance.BadMarkerPercentCalibrated = info.GetSingle(ResourceStrings4.GetString(-194616245));
                }
                catch (SerializationException) { }

                try
                {
                    instance.AverageReprojectionError = info.GetSingle(ResourceStrings4.GetString(-194616238));
                }
                catch (SerializationException) { }

                try
                {
                    instance.MedianReprojectionError = info.GetSingle(ResourceStrings4.GetString(-194616207));
                }
                catch (SerializationException) { }


                return instance;
            }
        }

        private sealed class LightSurrogate : ISerializationSurrogate
        {
            public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Only position and ambient intensity are restored; every other property keeps the
            /// Light constructor's value.
            /// </summary>
            public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
            {
                Light instance = new Light();

                instance.Position = (Vector3)info.GetValue(ResourceStrings4.GetString(-194541402), typeof(Vector3));

                instance.AmbientLightIntensity = info.GetSingle(ResourceStrings4.GetString(-194616273));

                return instance;
            }
        }

        private sealed class TimelineTrackSurrogate : ISerializationSurrogate
        {
            public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// No clips are read here; each TimelineClipSurrogate adds its clip to the track stored
            /// with it.
            /// </summary>
            public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
            {
                TimelineTrack instance = new TimelineTrack();

                // Duration and TimePerFrame are required; the name may come back null if a null
                // string was stored.
                instance.Duration = (TimeSpan)info.GetValue(ResourceStrings4.GetString(-194615729), typeof(TimeSpan));
                instance.TimePerFrame = (TimeSpan)info.GetValue(ResourceStrings4.GetString(-194615683), typeof(TimeSpan));
                instance.Name = info.GetString(ResourceStrings4.GetString(-194549184));

                return instance;
            }
        }

        private sealed class TimelineClipSurrogate : ISerializationSurrogate
        {
            public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Begin time, duration, description and the owning track are all required entries.
            /// </summary>
            public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
            {
                TimelineClip instance = new TimelineClip();

                instance.BeginTime = (TimeSpan)info.GetValue(ResourceStrings4.GetString(-194615745), typeof(TimeSpan));
                instance.Duration = (TimeSpan)info.GetValue(ResourceStrings4.GetString(-194615729), typeof(TimeSpan));
                instance.Description = info.GetString(ResourceStrings4.GetString(-194615714));

                TimelineTrack track = (TimelineTrack)info.GetValue(ResourceStrings4.GetString(-194615712), typeof(TimelineTrack));
                // The clip attaches itself to the track read from its own data; with a null track
                // it stays unattached.
                track?.Add(instance);

                return instance;
            }
        }

        private sealed class JitterRemovalOptionsSurrogate : ISerializationSurrogate
        {
            public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
            {
                throw new NotSupportedException();
            }

            public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
            {
                // The five limb values are required; the head value is optional.
                var instance = new JitterRemovalOptions(false);

                instance.Torso = info.GetInt32(ResourceStrings4.GetString(-194560347));
                instance.RightArm = info.GetInt32(ResourceStrings4.GetString(-194615835));
                instance.LeftArm = info.GetInt32(ResourceStrings4.GetString(-194615820));
                instance.RightLeg = info.GetInt32(ResourceStrings4.GetString(-194616318));
                instance.LeftLeg = info.GetInt32(ResourceStrings4.GetString(-194616303));

                try
                {
                    // When absent, Head keeps the value set by the constructor.
                    instance.Head = info.GetInt32(ResourceStrings4.GetString(-194560257));
                }
                catch (SerializationException) { }

                return instance;
            }
        }

        private sealed class GyroSensorHeaderSurrogate : ISerializationSurrogate
        {
            public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Character index and local translation are optional. Bone name, both rotations, prop
            /// model, color and the axes flag are required.
            /// </summary>
            public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
            {
                var instance = new GyroSensorHeader();

                try
                {
                    instance.CharacterIndex = info.GetInt32(
                        ResourceStrings4.GetString(-194615947)
                        );
                }
                catch (SerializationException) { }

                instance.AttachedToBone = info.GetString(
                    ResourceStrings4.GetString(-194627997)
                    );

                // Read as a nullable quaternion, so a stored null stays null instead of becoming a
                // default rotation.
                instance.RawToWorldRotation = (Quaternion?)info.GetValue(
                    ResourceStrings4.GetString(-194615910),
                    typeof(Quaternion?)
                    );

                try
                {
                    instance.LocalTranslation = (Vector3)info.GetValue(
                        ResourceStrings4.GetString(-194615901),
                        typeof(Vector3)
                    );
                }
                catch (SerializationException) { }

                instance.SensorToBoneRotation = (Quaternion?)info.GetValue(
                    ResourceStrings4.GetString(-194615862),
                    typeof(Quaternion?)
                    );

                instance.PropModel = (evveTix.MotionCapture.GyroSensor.PropVisualizerModel)info.GetValue(
                    ResourceStrings4.GetString(-194615851),
                    typeof(evveTix.MotionCapture.GyroSensor.PropVisualizerModel)
                    );

                instance.DisplayColor = (Color)info.GetValue(
                    ResourceStrings4.GetString(-194627819),
                    typeof(Color)
                    );

                instance.ShowAxes = info.GetBoolean(
                    ResourceStrings4.GetString(-194627784)
                    );

                return instance;
            }
        }

        private sealed class ProjectHeaderSurrogate : ISerializationSurrogate
        {
            public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Every entry except the gyro sensor array is required. After reading, a zero frame
            /// count is derived from the takes track, the hand tracks of the characters are
            /// repaired, and the region of interest is filled from a stored clip.
            /// </summary>
            public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
            {
                var instance = new ProjectHeader();

                instance.Kind = (ProjectKind)info.GetValue(
                    ResourceStrings4.GetString(-194616147),
                    typeof(ProjectKind)
                    );

                instance.SubKind = (ProjectSubKind)info.GetValue(
                    ResourceStrings4.GetString(-194616136),
                    typeof(ProjectSubKind)
                    );

                instance.VideoLayout = (evveTix.Video.VideoLayout)info.GetValue(
                    ResourceStrings4.GetString(-194623428),
                    typeof(evveTix.Video.VideoLayout)
                    );

                instance.VideoFilePath = info.GetString(
                    ResourceStrings4.GetString(-194616138)
                    );

                instance.Devices = (MultiSensorDeviceHeader[])info.GetValue(
                    ResourceStrings4.GetString(-194616102),
                    typeof(MultiSensorDeviceHeader[])
                    );

                try
                {
                    // A missing gyro array leaves GyroSensors as constructed.
                    instance.GyroSensors = (GyroSensorHeader[])info.GetValue(
                        ResourceStrings4.GetString(-194616088),
                        typeof(GyroSensorHeader[])
                    );
                }
                catch (SerializationException) { }

                instance.Light = (Light)info.GetValue(
                    ResourceStrings4.GetString(-194617781),
                    typeof(Light)
                    );

                instance.Options = (ProjectOptions)info.GetValue(
                    ResourceStrings4.GetString(-194616070),
                    typeof(ProjectOptions)
                    );

                instance.CalibrationHeader = (CalibrationHeader)info.GetValue(
                    ResourceStrings4.GetString(-194615544),
                    typeof(CalibrationHeader)
                    );

                instance.Characters = (CharacterHeader[])info.GetValue(
                    ResourceStrings4.GetString(-194615536),
                    typeof(CharacterHeader[])
                    );

                instance.Props = (PropHeader[])info.GetValue(
                    ResourceStrings4.GetString(-194615519),
                    typeof(PropHeader[])
                    );

                instance.FramesCount = info.GetInt32(
                    ResourceStrings4.GetString(-194533789)
                    );

                instance.TimePerFrame = (TimeSpan)info.GetValue(
                    ResourceStrings4.GetString(-194533771),
                    typeof(TimeSpan)
                    );

                instance.TakesTrack = (TimelineTrack)info.GetValue(
                    ResourceStrings4.GetString(-194615491),
                    typeof(TimelineTrack));

                // A stored zero is replaced from the takes track: for example, a takes track with
                // FramesCount 99 gives the header 100 frames.
                if (instance.FramesCount == 0)
                {
                    instance.FramesCount = instance.TakesTrack.FramesCount + 1;
                }

                // Runs after FramesCount, TimePerFrame and Characters are set, since the repair
                // reads header.TimePerFrame and header.Duration and walks header.Characters.
                TakesTrackFrequentRepair(instance, info);

                // Only this clip's begin time and duration are kept; the clip is copied into the
                // header's existing RegionOfInterest and not stored.
                var blurredTrackInfo = (TimelineClip)info.GetValue(
                    ResourceStrings4.GetString(-194615474),
                    typeof(TimelineClip)
                    );

                instance.RegionOfInterest.BeginTime = blurredTrackInfo.BeginTime;
                instance.RegionOfInterest.Duration = blurredTrackInfo.Duration;

                return instance;
            }

            /// <summary>
            /// Reads header-level hand tracks stored under the same names as the per-character
            /// ones. Each stored track is handed to the first character only, because both locals
            /// are cleared after the first pass. Example: three characters with null right-hand
            /// tracks and a stored header track give the first character the stored track and the
            /// other two new tracks. Those new tracks take the header's Duration and TimePerFrame.
            /// Any track whose TimePerFrame differs from the header's is then rescaled.
            /// </summary>
            private void TakesTrackFrequentRepair(ProjectHeader header, SerializationInfo info)
            {
                // With no characters there is nothing to repair, and the header-level hand tracks
                // are not even read.
                if (header.Characters == null)
                {
                    return;
                }
                TimelineTrack rHandTakesTrack = null;
                try
                {
                    rHandTakesTrack = (TimelineTrack)info.GetValue(
                        ResourceStrings4.GetString(-194615981),
                        typeof(TimelineTrack));
                }
                catch (SerializationException) { }

                TimelineTrack lHandTakesTrack = null;
                try
                {
                    lHandTakesTrack = (TimelineTrack)info.GetValue(
                        ResourceStrings4.GetString(-194615964),
                        typeof(TimelineTrack));
                }
                catch (SerializationException) { }

                foreach (var ch in header.Characters)
                {
                    if (ch.RHandTrack == null)
                    {
                        ch.RHandTrack = rHandTakesTrack == null ?
                            new TimelineTrack { Duration = header.Duration, TimePerFrame = header.TimePerFrame } :
                            rHandTakesTrack;
                    }

                    rHandTakesTrack = null;

                    if (ch.LHandTrack == null)
                    {
                        ch.LHandTrack = lHandTakesTrack == null ?
                            new TimelineTrack { Duration = header.Duration, TimePerFrame = header.TimePerFrame } :
                            lHandTakesTrack;
                    }

                    lHandTakesTrack = null;

                    // Compared after the null replacement, so both tracks are non-null here;
                    // freshly created tracks already match and are left alone.
                    if (ch.RHandTrack.TimePerFrame != header.TimePerFrame)
                    {
                        CorrectBrokenTakesTrack(ch.RHandTrack, header.TimePerFrame);
                    }
                    if (ch.LHandTrack.TimePerFrame != header.TimePerFrame)
                    {
                        CorrectBrokenTakesTrack(ch.LHandTrack, header.TimePerFrame);
                    }
                }
                return;
            }

            /// <summary>
            /// Keeps frame positions and recomputes the times from them. Example: with
            /// properTimePerFrame of 333,333 ticks, a take at BeginFrame 10 with FramesCount 60
            /// becomes BeginTime 3,333,330 ticks and Duration 19,999,980 ticks.
            /// </summary>
            private static void CorrectBrokenTakesTrack(TimelineTrack track, TimeSpan properTimePerFrame)
            {
                foreach (var take in track)
                {
                    // Both frame values are captured before BeginTime and Duration are
                    // overwritten, so they reflect the take's state before correction.
                    int correctBeginFrame = take.BeginFrame;
                    int correctFramesCount = take.FramesCount;
                    take.BeginTime = new TimeSpan(correctBeginFrame * properTimePerFrame.Ticks);
                    take.Duration = new TimeSpan(correctFramesCount * properTimePerFrame.Ticks);
                }

                // The track's frame count is read before TimePerFrame changes, and TimePerFrame is
                // set last.
                int correctFramesCountInTrack = track.FramesCount;
                track.Duration = new TimeSpan(correctFramesCountInTrack * properTimePerFrame.Ticks);
                track.TimePerFrame = properTimePerFrame;
            }
        }

        private sealed class ProjectOptionsSurrogate : ISerializationSurrogate
        {
            public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
            {
                throw new NotSupportedException();
            }

            public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
            {
                var instance = new ProjectOptions();

                // The stored value is a bool: true maps to Track and false to DoNotTrack.
                instance.FootTrackingMode = info.GetBoolean(
                    ResourceStrings4.GetString(-194622312)
                    )
                    ? TrackingMode.Track
                    : TrackingMode.DoNotTrack;

                // When absent, GroundCollisionsDisabled and HeadTrackingMode keep the
                // ProjectOptions constructor values.
                try
                {
                    instance.GroundCollisionsDisabled = info.GetBoolean(
                        ResourceStrings4.GetString(-194615467)
                    );
                }
                catch (SerializationException) { }

                try
                {
                    instance.HeadTrackingMode = info.GetBoolean(
                        ResourceStrings4.GetString(-194622338)
                        )
                        ? TrackingMode.Track
                        : TrackingMode.DoNotTrack;
                }
                catch (SerializationException) { }

                instance.ShoulderTrackingEnabled = info.GetBoolean(
                    ResourceStrings4.GetString(-194622891)
                    );

                instance.SpineFlexibility = ReadSpineFlexibility(info);

                instance.LevelOfDetail = info.GetInt32(
                    ResourceStrings4.GetString(-194615436)
                    );

                instance.TrajectoryFilterPasses = info.GetInt32(
                    ResourceStrings4.GetString(-194623757)
                    );

                instance.JitterRemovalOptions = (JitterRemovalOptions)info.GetValue(
                    ResourceStrings4.GetString(-194615400),
                    typeof(JitterRemovalOptions)
                    );

                // The stored flag has the opposite sense: a stored true disables T-pose export.
                instance.ExportTPoseEnabled = !info.GetBoolean(
                    ResourceStrings4.GetString(-194615389)
                    );

                instance.RecenterOnExportEnabled = info.GetBoolean(
                    ResourceStrings4.GetString(-194615359)
                    );

                instance.ViewportBackgroundColor = (Color)info.GetValue(
                    ResourceStrings4.GetString(-194615313),
                    typeof(Color)
                    );

                return instance;
            }

            /// <summary>
            /// First looks for a stored nullable int and casts it to SpineTrackingOptions. If that
            /// entry is missing or null, it falls back to a stored nullable bool, where missing or
            /// true gives FLEXIBLE_SPINE and false gives STIFF_LOWER_SPINE.
            /// </summary>
            private static SpineTrackingOptions ReadSpineFlexibility(SerializationInfo info)
            {
                int? spineFlexibilityNumber = null;
                try
                {
                    spineFlexibilityNumber = (int?)info.GetValue(
                        ResourceStrings4.GetString(-194615795),
                        typeof(int?)
                        );
                }
                catch (SerializationException) { }

                if (spineFlexibilityNumber.HasValue)
                {
                    return (SpineTrackingOptions)spineFlexibilityNumber.Value;
                }

                bool? useFlexibleSpineBool = null;
                try
                {
                    useFlexibleSpineBool = (bool?)info.GetValue(
                        ResourceStrings4.GetString(-194615788),
                        typeof(bool?)
                        );
                }
                catch (SerializationException) { }

                return !useFlexibleSpineBool.HasValue || useFlexibleSpineBool.Value
                    ? SpineTrackingOptions.FLEXIBLE_SPINE
                    : SpineTrackingOptions.STIFF_LOWER_SPINE;
            }

        }

            private sealed class CalibrationHeaderSurrogate : ISerializationSurrogate
            {
                public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
                {
                    throw new NotSupportedException();
                }

                /// <summary>
                /// Every scalar, vector and rotation entry is required; only the handling of the
                /// camera array varies.
                /// </summary>
                public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
                {
                    var instance = new CalibrationHeader();

                    instance.CameraSystemScale = info.GetSingle(
                        ResourceStrings4.GetString(-194623329)
                        );

                    instance.CameraSystemGroundTranslation = info.GetSingle(
                        ResourceStrings4.GetString(-194614290)
                        );

                    instance.CameraSystemGroundTranslation3 = (Vector3)info.GetValue(
                        ResourceStrings4.GetString(-194614782),
                        typeof(Vector3)
                        );

                    instance.CameraSystemGroundRotation = (Quaternion)info.GetValue(
                        ResourceStrings4.GetString(-194614745),
                        typeof(Quaternion)
                        );

                    instance.CameraSystemTranslation = (Vector3)info.GetValue(
                        ResourceStrings4.GetString(-194614696),
                        typeof(Vector3)
                        );

                    instance.CameraSystemRotation = (Quaternion)info.GetValue(
                        ResourceStrings4.GetString(-194614682),
                        typeof(Quaternion)
                        );

                    var calibratedCameras = (Camera[])info.GetValue(
                        ResourceStrings4.GetString(-194614655),
                        typeof(Camera[])
                        );

                    // The cameras are passed on only when the array is present and has no null
                    // element. All returns true for an empty array, so an empty array is passed as
                    // well. Otherwise the header keeps its constructed calibration state.
                    if (calibratedCameras != null)
                    {
                        if (calibratedCameras.All(c => c != null))
                        {
                            instance.CaptureCalibrationResultIncomplete(calibratedCameras);
                        }
                    }

                    return instance;
                }
            }
            #endregion 
        }
}
