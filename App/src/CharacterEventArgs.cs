/*
 * Event arguments that carry one input device in the read-only field Item.
 */
using System;

internal sealed class CharacterEventArgs : EventArgs
{
    public readonly IInputDevice Item;

    public CharacterEventArgs(IInputDevice item)
    {
        Item = item;
    }
}
