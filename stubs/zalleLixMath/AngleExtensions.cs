// Stand-in piece of the maker's math library zalleLixMath (not served): the angle extension that
// the App's pose modifiers call.
using System;

namespace zalleLixMath
{
    public static class AngleExtensions
    {
        public static float DegToRad(this float degrees)
        {
            return degrees * (float)Math.PI / 180f;
        }
    }
}
