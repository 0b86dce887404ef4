/*
 * Two int enums, one numbered from zero and one from one.
 */
namespace App.Hints {
    public enum SpineType {
        STIFF_LOWER_SPINE = 0,
        FLEXIBLE_SPINE = 1,
        SUPER_FLEXIBLE_SPINE = 2
    }

    /// <summary>
    /// default(NumberWord) is 0, which matches no member.
    /// </summary>
    internal enum NumberWord {
        One = 1,
        Two = 2,
        Three = 3,
        Four = 4,
        Five = 5,
        Six = 6
    }
}
