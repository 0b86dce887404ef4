/*
 * Enumerates counts from one to six, each member's value matching its name.
 */
namespace App.Views;

internal enum ItemCount
{
    One = 1,
    Two = 2,
    Three = 3,
    Four = 4,
    Five = 5,
    Six = 6,
}
