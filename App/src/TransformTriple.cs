/// <summary>
/// Groups a position with direction and up vectors; ILiveSource.SetTransforms takes arrays of
/// these.
/// </summary>
internal struct TransformTriple
{
    public zalleLixMath.Vector3d Position;
    public zalleLixMath.Vector3d Direction;
    public zalleLixMath.Vector3d Up;
}
