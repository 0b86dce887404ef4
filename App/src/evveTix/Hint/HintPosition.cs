/*
 * Where a hint appears: automatic placement or one of four corners.
 */
namespace evveTix.Hint;

public enum HintPosition
{
    Auto = 0,
    LeftTop = 1,
    LeftBottom = 2,
    RightTop = 3,
    RightBottom = 4,
}
