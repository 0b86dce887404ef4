/*
 * A produced image combines lockable byte access with a BitmapInfo.
 */
using cytaRia.Imaging;

namespace ellaZa.Player {
	public interface IProducedImage : ILockableBits  {
		BitmapInfo Info { get; }
	}
}
