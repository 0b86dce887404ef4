/*
 * Declares two integer-backed enums: three spine profiles, and number words valued one through
 * six.
 */
using System.Xml.Serialization;
using zalleLixMath;

namespace App.Ui {
    public enum SpineProfiles : int {
        STIFF_LOWER_SPINE,
        FLEXIBLE_SPINE,
        SUPER_FLEXIBLE_SPINE
    }

    internal enum NumberWord : int {
        One = 1,
        Two = 2,
        Three = 3,
        Four = 4,
        Five = 5,
        Six = 6
    }
}
