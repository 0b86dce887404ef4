/*
 * Keeps a Vector3 position fixed at construction; GetPosition returns a copy, as Vector3 is a
 * struct.
 */
using System.Numerics;

internal abstract class PositionedItem : RotationTransform
{
    private readonly Vector3 position;

    public PositionedItem(Vector3 position)
    {
        this.position = position;
    }

    public Vector3 GetPosition()
    {
        return this.position;
    }
}
