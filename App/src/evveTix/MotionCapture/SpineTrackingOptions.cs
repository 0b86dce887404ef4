/*
 * Three spine stiffness options, from a stiff lower spine to super flexible.
 */
namespace evveTix.MotionCapture;

public enum SpineTrackingOptions
{
    STIFF_LOWER_SPINE = 0,
    FLEXIBLE_SPINE = 1,
    SUPER_FLEXIBLE_SPINE = 2,
}
