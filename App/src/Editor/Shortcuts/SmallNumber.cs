/*
 * Names the integers one through six, each with its matching value.
 */
using System.ComponentModel;
using SharpDX;

namespace Editor.Shortcuts
{
    internal enum SmallNumber
    {
        One = 1,

        Two = 2,

        Three = 3,

        Four = 4,

        Five = 5,

        Six = 6
    }
}
