/// <summary>
/// Adds a BayerPattern and an integer black level to the IVideoConfig contract.
/// </summary>
internal interface IColorFilterSource : IVideoConfig
{
    BayerPattern GetBayerPattern();
    int GetBlackLevel();
}
