/*
 * Code Contracts class for IImageLikeItemEncoder, attached through ContractClassFor; every member
 * throws NotImplementedException, and no Contract conditions are stated.
 */
using System;
using System.Diagnostics.Contracts;
using ellaZa.Format;

namespace ellaZa.Codecs.ImageLike.Contracts
{
	[ContractClassFor(typeof(IImageLikeItemEncoder))]
	abstract class ImageLikeItemEncoderContract : IImageLikeItemEncoder
	{
		public ImageLikeItemTail Tail
		{
			get { throw new NotImplementedException(); }
		}

		public bool IsIdentical
		{
			get { throw new NotImplementedException(); }
		}

		public TrackKind TrackKind
		{
			get { throw new NotImplementedException(); }
        }

        public ellaZa.Format.ItemHeader EncodedHeader
        {
            get { throw new NotImplementedException(); }
        }

        public ItemTail EncodedTail
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// In the shown BitmapItemEncoder and DepthItemEncoder, EncodeItem compresses the first
        /// length bytes of data into outBuffer and returns the compressed byte count.
        /// </summary>
        public int EncodeItem(byte[] data, int length, byte[] outBuffer)
		{
			throw new NotImplementedException();
		}
	}
}
