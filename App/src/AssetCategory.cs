/// <summary>
/// What kind of thing a source (ISource.GetInfo) or input device stands for.
/// </summary>
internal enum AssetCategory
{
    None,
    Camera,
    Trial
}
