/*
 * Camera reset layouts: default, half or full circle in either direction, or random.
 */
namespace evveTix.SceneGraph;

public enum ResetCameraPositionsMode
{
    Default = 0,
    HalfCircle = 1,
    HalfCircleReverse = 2,
    FullCircle = 3,
    FullCircleReverse = 4,
    Random = 5,
}
