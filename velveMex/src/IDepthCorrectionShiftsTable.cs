using zalleLixMath;

namespace velveMex
{
    /// <summary>
    /// Interface for shifts table with which depthes are corrected.
    /// </summary>
    public interface IDepthCorrectionShiftsTable
    {
        int Width
        {
            get;
        }

        int Height
        {
            get;
        }

        /// <summary>
        /// The nullable result lets a pixel have no shift at all.
        /// </summary>
        Vector2d? Get(int x, int y);

        /// <summary>
        /// Entries can be null where no correction applies.
        /// </summary>
        Vector2d?[] AsArray
        {
            get;
        }
    }
}
