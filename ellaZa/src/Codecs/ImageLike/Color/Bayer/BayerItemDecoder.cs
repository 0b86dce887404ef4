/*
 * Parses a Bayer item's header and optional tail from raw bytes in the constructor, then picks a
 * decompressor from the stored type id. All parsing happens during construction, so every property
 * afterwards reads fixed state. DecodeItem hands the compressed bytes straight to the chosen
 * decompressor. Only the LZ4 and LZF subtracted-background ids select a real decompressor and
 * report background subtraction.
 */
using ellaZa.Codecs.ImageLike;
using ellaZa.Format;
using ellaZa.Tools;
using cytaRia.Imaging;

namespace ellaZa.Codecs.ImageLike.Color.Bayer
{
    /// <summary>
    /// Chooses a decompressor from the stored type id. Unknown ids fall back to a plain copy.
    /// </summary>
    public class BayerItemDecoder : IImageLikeItemDecoder
    {
        private readonly BayerItemHeader header;
        private readonly ImageLikeItemTail tail;
        /// <summary>
        /// Chosen once in the constructor and reused for every DecodeItem call.
        /// </summary>
        private readonly IDataCompressor compressor;
        public readonly CodecTypeId TypeId;

        public BayerItemDecoder(IItemHeaderReadonly rawItemHeader, IDataReadonly rawItemTail)
        {
            header = new BayerItemHeader();
            header.FromBinary(rawItemHeader.Data);

            tail = new ImageLikeItemTail();
            // A null or empty tail is not parsed, so the tail keeps the values of a new
            // ImageLikeItemTail.
            if (rawItemTail.Data != null && rawItemTail.Data.Length > 0)
                tail.FromBinary(rawItemTail.Data);

            // The raw short is cast directly, so any value that matches neither case below goes to
            // the default branch.
            TypeId = (CodecTypeId)rawItemHeader.TypeId;
            switch (TypeId)
            {
                case CodecTypeId.BayerSubtractedBackgroundLz4:
                    compressor = new LZ4();
                    break;
                case CodecTypeId.BayerSubtractedBackgroundLzf:
                    compressor = new LZF();
                    break;
                default:
                    compressor = new DummyCompressor();
                    break;
            }
        }

        public IBayerItemHeaderReadonly Header { get { return header; } }
        /// <summary>
        /// Explicit interface member that returns the same header object through the interface's
        /// header type.
        /// </summary>
        IImageLikeItemHeaderReadonly IImageLikeItemDecoder.Header { get { return Header; } }
        public IImageLikeItemTailReadonly Tail { get { return tail; } }
        
        public int DecodeItem(byte[] data, int offset, int length, byte[] outBuffer)
        {
            // The output is limited by outBuffer.Length, so the caller sizes it to
            // ItemDataSizeInBytes.
            return compressor.Decompress(
                data, 
                offset, 
                length, 
                outBuffer, 
                outBuffer.Length);
        }

        /// <summary>
        /// Reported as Unknown whatever the type id is.
        /// </summary>
        public BitmapFormat BitmapFormat { get { return BitmapFormat.Unknown; } }
        /// <summary>
        /// Only the LZ4 and LZF variants hold background-subtracted data.
        /// </summary>
        public bool IsBackgroundSubtracted
        {
            get
            {
                return TypeId == CodecTypeId.BayerSubtractedBackgroundLzf
                || TypeId == CodecTypeId.BayerSubtractedBackgroundLz4;
            }
        }
        /// <summary>
        /// Read directly from the parsed header, with no further decoding of the background data.
        /// </summary>
        public BackgroundData Background { get { return header.Background; } }
        public int ItemWidth { get { return Header.Width; } }
        public int ItemHeight { get { return Header.Height; } }
        public int ItemDataSizeInBytes { get { return Header.ItemDataSizeInBytes; } }
    }
}
