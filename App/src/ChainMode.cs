/// <summary>
/// How a limb chain is fitted: Optimize adds aim constraints for its first two bones, Rigid
/// updates the bone transforms rigidly.
/// </summary>
public enum ChainMode
{
	Full,
	Optimize,
	Rigid
}
