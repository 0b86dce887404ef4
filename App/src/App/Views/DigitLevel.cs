/*
 * Enumerates digit levels one through six, each member's value equal to its count.
 */
#pragma warning disable 1591
namespace App.Views
{
    enum DigitLevel
    {
        One = 1,
        Two = 2,
        Three = 3,
        Four = 4,
        Five = 5,
        Six = 6
    }
}
#pragma warning restore 1591
