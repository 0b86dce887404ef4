/*
 * Contract whose CreateSourceBuffer returns the buffer type ProduceImageFromBuffer accepts, and
 * whose LastImage exposes an IProducedImage.
 */
using cytaRia.Imaging;

namespace ellaZa.Player {
	public interface IImageProducer {
		BitmapFormat BitmapFormat { get; }
		void ProduceImageFromBuffer( ILockableBits srcBuffer );
		IProducedImage LastImage { get; }
		ILockableBits CreateSourceBuffer();
	}
}
