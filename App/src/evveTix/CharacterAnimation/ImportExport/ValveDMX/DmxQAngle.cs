/*
 * DMX QAngle value made of three float components X, Y and Z.
 */
namespace evveTix.CharacterAnimation.ImportExport.ValveDMX;

public struct DmxQAngle
{
    public float X;
    public float Y;
    public float Z;
}
