/// <summary>
/// Lists the color filter layouts Rggb and Grbg; Unknown, being zero, is the default value.
/// </summary>
internal enum BayerPattern
{
    Unknown,
    Rggb,
    Grbg,
}
