/// <summary>
/// Base of the skeleton retargeters (SkeletonRetargeter and the rigs built on it); they hold all
/// their state and steps themselves.
/// </summary>
public abstract class RetargeterBase
{
}
