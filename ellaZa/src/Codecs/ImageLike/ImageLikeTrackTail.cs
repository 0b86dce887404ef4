/*
 * Holds per-track frame-timing statistics: sync length, frame rate, gap rate, the longest gap and
 * the gap count. It adds an optional-field section after these values. Serialisation writes the
 * five values in a fixed order followed by the optional fields, and reading restores them in the
 * same order. Equality and hashing compare every value, including the optional fields.
 */
using System.IO;
using System.Linq;
using ellaZa;
using cytaRia;

namespace ellaZa.Codecs.ImageLike
{
    public sealed class ImageLikeTrackTail
    {
        StatisticalValue frameSyncLengthInSeconds;
        StatisticalValue framesPerSecond;
        StatisticalValue frameGapsPerSecond;
        int longestFrameGap;
        int totalFrameGaps;

        public StatisticalValue FrameSyncLengthInSeconds
        {
            get { return frameSyncLengthInSeconds; }
            set { frameSyncLengthInSeconds = value; }
        }

        public StatisticalValue FramesPerSecond
        {
            get { return framesPerSecond; }
            set { framesPerSecond = value; }
        }

        public StatisticalValue FrameGapsPerSecond
        {
            get { return frameGapsPerSecond; }
            set { frameGapsPerSecond = value; }
        }

        public int LongestFrameGap
        {
            get { return longestFrameGap; }
            set { longestFrameGap = value; }
        }

        public int TotalFrameGaps
        {
            get { return totalFrameGaps; }
            set { totalFrameGaps = value; }
        }

        /// <summary>
        /// The field order here is the on-disk layout, and `FromBinary` relies on it.
        /// </summary>
        public byte[] ToBinary()
        {
            using (var memStream = new MemoryStream())
            {
                using (var writer = new BinaryWriter(memStream))
                {
                    writer.Write(frameSyncLengthInSeconds);
                    writer.Write(framesPerSecond);
                    writer.Write(frameGapsPerSecond);
                    writer.Write(longestFrameGap);
                    writer.Write(totalFrameGaps);
                    optionalFields.WriteFieldsOf(this, writer);
                }
                return memStream.ToArray();
            }
        }

        /// <summary>
        /// The data is not checked for null; `MemoryStream` throws on a null buffer. Data that runs
        /// out before the five fixed values are read throws from `BinaryReader`.
        /// </summary>
        public void FromBinary(byte[] data)
        {
            using (var memStream = new MemoryStream(data))
            {
                using (var reader = new BinaryReader(memStream))
                {
                    frameSyncLengthInSeconds = reader.ReadStatisticalValue();
                    framesPerSecond = reader.ReadStatisticalValue();
                    frameGapsPerSecond = reader.ReadStatisticalValue();
                    longestFrameGap = reader.ReadInt32();
                    totalFrameGaps = reader.ReadInt32();
                    optionalFields.ReadFieldsOf(this, reader);
                }
            }
        }

        /// <summary>
        /// `StatisticalValue` fields are compared with `==`, so equality follows that type's
        /// operator.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as ImageLikeTrackTail;
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            return this.frameSyncLengthInSeconds == other.frameSyncLengthInSeconds
                && this.framesPerSecond == other.framesPerSecond
                && this.frameGapsPerSecond == other.frameGapsPerSecond
                && this.longestFrameGap == other.longestFrameGap
                && this.totalFrameGaps == other.totalFrameGaps
                && optionalFields.FieldsValuesAreEqual(this, other);
        }

        /// <summary>
        /// The parts are combined with XOR, so equal instances hash equally. Values that cancel
        /// each other can collide.
        /// </summary>
        public override int GetHashCode()
        {
            return frameSyncLengthInSeconds.GetHashCode()
                ^ framesPerSecond.GetHashCode()
                ^ frameGapsPerSecond.GetHashCode()
                ^ longestFrameGap
                ^ totalFrameGaps
                ^ optionalFields.GetHashCodeOfFieldsValues(this);
        }

        static readonly OptionalFieldsDescriptor<ImageLikeTrackTail> optionalFields
            = new OptionalFieldsDescriptor<ImageLikeTrackTail>();
    }
}
