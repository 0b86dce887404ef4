using System;

namespace ellaZa.Format
{
    /// <summary>
    /// Written as a 16-bit value in Header; zero is Unknown.
    /// </summary>
    public enum VideoKind : Int16
    {
        /// <summary>Undefined (this value is supposed to be used only internally)</summary>
        Unknown = 0,

        /// <summary>Version of file format where timestamp was not aligned to the first frame.</summary>
        Migrated = 1,

        /// <summary>General type (color/depth/skeleton/mic + timestamp)</summary>
        General = 2
    }
}
