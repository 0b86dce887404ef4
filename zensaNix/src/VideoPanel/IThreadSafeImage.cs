/*
 * Gives access to an image's bytes through LockBits, with UnlockBits alongside it.
 */
namespace zensaNix.VideoPanel
{
    public interface IThreadSafeImage
    {
        byte[] LockBits();
        void UnlockBits();
    }
}
