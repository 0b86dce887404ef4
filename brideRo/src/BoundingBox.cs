/*
 * A rectangle with position and size in floats, used for pose output boxes.
 */
namespace brideRo
{
    public struct BoundingBox
    {
        public float X;
        public float Y;
        public float Width;
        public float Height;
    }
}
