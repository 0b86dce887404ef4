/*
 * Enumerates counts from one to six, numbered from 1.
 */
namespace App.CameraControls
{
    internal enum CountOption
    {
        One = 1,
        Two,
        Three,
        Four,
        Five,
        Six
    }
}
