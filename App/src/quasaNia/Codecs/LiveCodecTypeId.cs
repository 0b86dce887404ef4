using Modes;

namespace quasaNia.Codecs
{
    /// <summary>
    /// Id of a data type
    /// </summary>
    public enum LiveCodecTypeId : short
    {
        /// <summary>
        /// The enum is backed by short, so every id must fit in 16 bits.
        /// </summary>
        DepthPixels = 0xc9,
        Skeleton = 0x191
    }
}
