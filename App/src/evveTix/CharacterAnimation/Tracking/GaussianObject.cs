/*
 * Plain data: position, radius, color, normal and an additive weight.
 */
namespace evveTix.CharacterAnimation.Tracking;

public struct GaussianObject
{
    public SharpDX.Vector3 Position;
    public float Radius;
    public SharpDX.Color Color;
    public SharpDX.Vector3 Normal;
    public float AddWeight;
}
