/*
 * Track kinds stored as Int16, numbered 1 to 5; no member is zero.
 */
using System;

namespace ellaZa.Format
{
    public enum TrackKind : Int16
    {
        Color = 1,
        Depth = 2,
        Sound = 3,
        Skeleton = 4,

        Gyro = 5
    }
}
