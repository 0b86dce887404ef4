/*
 * Adds nothing to its base class; the constructor only forwards the byte size.
 */
namespace ellaZa.Background
{
	public class YuvBackgroundAccumulator : PerByteBackgroundAccumulator
    {
        public YuvBackgroundAccumulator(int sizeInBytes) : base(sizeInBytes)
        {
        }
    }
}
