/*
 * Image size in pixels and focal length for one camera.
 */
namespace brideRo
{
    public struct CameraParameters
    {
        public int Width;
        public int Height;
        public float FocalLength;
    }
}
