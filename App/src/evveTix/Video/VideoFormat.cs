/*
 * Video content: color, depth, or both; values 0, 2 and 3, with 1 unused.
 */
namespace evveTix.Video;

public enum VideoFormat
{
    Color = 0,
    Depth = 2,
    DepthAndColor = 3,
}
