/*
 * Per-item statistics for image-like tracks: three StatisticalValue rates plus longest-run and
 * total counts as integers. ToBinary writes the three statistical values, then the four integers,
 * then the optional fields. FromBinary reads them back in the same order straight into the backing
 * fields. The shown decoders call FromBinary only when the raw tail data is non-null and
 * non-empty.
 */
using cytaRia;

namespace ellaZa.Codecs.ImageLike
{
	using System.IO;
	using ellaZa.Format;

	/// <summary> Represents implementation of the item tail for the image-like formats. </summary>
	public sealed class ImageLikeItemTail : IImageLikeItemTailReadonly
	{
        /// <summary>
        /// Shared by all tails; it governs only what follows the fixed fields, which are written
        /// outside it.
        /// </summary>
        private static readonly OptionalFieldsDescriptor<ImageLikeItemTail> optionalFields = new OptionalFieldsDescriptor<ImageLikeItemTail>();

		/// <summary>
		/// These backing fields are read and written directly by ToBinary, FromBinary, Equals and
		/// GetHashCode.
		/// </summary>
		private StatisticalValue framesPerSecond;

		private StatisticalValue badFramesPerSecond;

		private StatisticalValue frameGapsPerSecond;

        private int longestBadFramesSegment;

        private int longestFrameGap;

        private int totalBadFrames;

        private int totalFrameGaps;

		public StatisticalValue FramesPerSecond
		{
			get { return this.framesPerSecond; }
			set { this.framesPerSecond = value; }
		}

		public StatisticalValue BadFramesPerSecond
		{
			get { return this.badFramesPerSecond; }
			set { this.badFramesPerSecond = value; }
		}

		public StatisticalValue FrameGapsPerSecond
		{
			get { return this.frameGapsPerSecond; }
			set { this.frameGapsPerSecond = value; }
		}

        public int LongestBadFramesSegment
		{
            get { return this.longestBadFramesSegment; }
            set { this.longestBadFramesSegment = value; }
		}

        /// <summary>
        /// LongestFramesGap is backed by longestFrameGap, the fifth value in the binary layout.
        /// </summary>
        public int LongestFramesGap
        {
            get { return this.longestFrameGap; }
            set { this.longestFrameGap = value; }
        }

        public int TotalBadFrames
        {
            get { return this.totalBadFrames; }
            set { this.totalBadFrames = value; }
        }

        public int TotalFrameGaps
        {
        	get { return totalFrameGaps; }
        	set { this.totalFrameGaps = value; }
        }

        internal byte[] ToBinary()
        {
            byte[] data;
            using (var stream = new MemoryStream())
            {
                // The writer is disposed before ToArray so all of its output has reached the
                // stream; MemoryStream.ToArray still works on a closed stream.
                using (var writer = new BinaryWriter(stream))
                {
					// The StatisticalValue Write overload and ReadStatisticalValue in FromBinary
					// must agree on size, or every field after them is misread.
					writer.Write(this.framesPerSecond);
					writer.Write(this.badFramesPerSecond);
					writer.Write(this.frameGapsPerSecond);
                    writer.Write(this.longestBadFramesSegment);
                    writer.Write(this.longestFrameGap);
                    writer.Write(this.totalBadFrames);
                    writer.Write(this.totalFrameGaps);
					optionalFields.WriteFieldsOf(this, writer);
                }
                data = stream.ToArray();
            }
            return data;
        }

        internal void FromBinary(byte[] data)
        {
            // Null data makes the MemoryStream constructor throw ArgumentNullException.
            using (var stream = new MemoryStream(data))
            using (var reader = new BinaryReader(stream))
            {
				this.framesPerSecond = reader.ReadStatisticalValue();
				this.badFramesPerSecond = reader.ReadStatisticalValue();
				this.frameGapsPerSecond = reader.ReadStatisticalValue();
                this.longestBadFramesSegment = reader.ReadInt32();
                this.longestFrameGap = reader.ReadInt32();
                this.totalBadFrames = reader.ReadInt32();
                this.totalFrameGaps = reader.ReadInt32();
				optionalFields.ReadFieldsOf(this, reader);
            }
        }
		
		/// <summary>
		/// Any object that is not an ImageLikeItemTail, including null, gives false; the backing
		/// fields are compared rather than the properties.
		/// </summary>
		public override bool Equals(object obj)
        {
            var theOther = obj as ImageLikeItemTail;
            if (object.ReferenceEquals(theOther, null))
                return false;
            return this.framesPerSecond == theOther.framesPerSecond
				&& this.badFramesPerSecond == theOther.badFramesPerSecond
				&& this.frameGapsPerSecond == theOther.frameGapsPerSecond
                && this.longestBadFramesSegment == theOther.longestBadFramesSegment
                && this.longestFrameGap == theOther.longestFrameGap
                && this.totalBadFrames == theOther.totalBadFrames
                && this.totalFrameGaps == theOther.totalFrameGaps
				&& optionalFields.FieldsValuesAreEqual(this, theOther);
        }

        public override int GetHashCode()
        {
            // Combines by XOR the same values that Equals compares, and XOR ignores order, so 3
            // bad frames with 5 gaps hash the same as 5 bad frames with 3 gaps.
            return this.framesPerSecond.GetHashCode()
                   ^ this.badFramesPerSecond.GetHashCode()
                  ^ this.frameGapsPerSecond.GetHashCode()
                   ^ this.longestBadFramesSegment
                   ^ this.longestFrameGap
                   ^ this.totalBadFrames
                   ^ this.totalFrameGaps
				   ^ optionalFields.GetHashCodeOfFieldsValues(this);
        }
	}
}
