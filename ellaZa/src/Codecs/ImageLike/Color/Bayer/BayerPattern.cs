/*
 * Enumerates Bayer layouts Rggb and Grbg, with Unknown as zero, the default value.
 */
namespace ellaZa.Codecs.ImageLike.Color.Bayer
{
    public enum BayerPattern
    {
        Unknown = 0,
        Rggb = 1,
        Grbg = 2
    }
}
