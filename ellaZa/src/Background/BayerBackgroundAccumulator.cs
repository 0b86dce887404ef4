/*
 * Adds nothing to its base class; the constructor only forwards the byte size.
 */
namespace ellaZa.Background
{
	public class BayerBackgroundAccumulator : PerByteBackgroundAccumulator
	{
        public BayerBackgroundAccumulator(int sizeInBytes) : base(sizeInBytes)
        {
        }
    }
}
