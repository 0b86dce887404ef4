/*
 * Two project kinds, PK10 and PK_10, valued 10 and -10.
 */
namespace evveTix.MotionCapture;

internal enum ProjectKind
{
    PK10 = 10,
    PK_10 = -10,
}
