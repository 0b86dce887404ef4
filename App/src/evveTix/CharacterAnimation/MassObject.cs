/*
 * Size, transform and mass of a body; Clone copies all three struct fields.
 */
using SharpDX;

namespace evveTix.CharacterAnimation
{
    public class MassObject
    {
        public MassObject Clone() { return (MassObject)MemberwiseClone(); }

        public Vector3 Size;
        public Matrix Transform;
        public float Mass;
    }
}
