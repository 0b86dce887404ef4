/*
 * Snapshots an actor's appearance and its hands-follow-face flag so they can later be written back
 * onto an ActorProperties instance and compared by value. A non-null source makes the snapshot
 * valid. A null source leaves it invalid, and then ApplyAppearance does nothing. Equality and
 * hashing use the validity flag, the appearance and the hands flag together.
 */
using System;
using evveTix.MotionCapture;
using mc = evveTix.MotionCapture;

internal sealed class ActorAppearanceState: IEquatable<ActorAppearanceState>
{
    readonly evveTix.CharacterAnimation.ActorAppearance appearance;
    readonly bool handsSameAsFaceColor;
    readonly bool isValid;
    public ActorAppearanceState(mc.ActorProperties cap)
    {
        if (cap != null)
        {
            appearance = cap.Appearance.Clone();
            handsSameAsFaceColor = cap.HandsColorSameAsFace;
            isValid = true;
        }
    }

    public bool ApplyAppearance(mc.ActorProperties cap)
    {
        if (cap == null) return false;
        if (!this.isValid) return false; // Don't do anything if we never initialized

        // The target is written only when something differs. The appearance is compared first, and
        // the hands flag decides only when the appearances match. The return value tells the
        // caller whether the target was changed.
        bool changed;
        if (this.appearance.Equals(cap.Appearance))
        {
            changed = this.handsSameAsFaceColor != cap.HandsColorSameAsFace;
        }
        else changed = true;

        if (changed)
        {
            cap.Load(this.appearance, false);
            // The hands flag is assigned after Load, so the snapshot's value is the one left on
            // the target.
            cap.HandsColorSameAsFace = this.handsSameAsFaceColor;
        }

        return changed;
    }

    #region Implementation of IEquatable<ActorAppearanceState>

    public bool Equals(ActorAppearanceState other)
    {
        if ((object)other == null) return false;
        // Two invalid snapshots are equal; they hold no appearance to compare.
        if (other.isValid != this.isValid) return false;
        if (!this.isValid) return true;
        return other.appearance.Equals(appearance) && other.handsSameAsFaceColor == handsSameAsFaceColor ;
    }

    #endregion

    public override bool Equals(object obj)
    {
        return this.Equals(obj as ActorAppearanceState);
    }
    /// <summary>
    /// XOR of the three hashes. An invalid snapshot has a null appearance, which contributes 0, so
    /// all invalid snapshots hash alike; this matches Equals treating them as equal.
    /// </summary>
    public override int GetHashCode()
    {
        return this.isValid.GetHashCode()
            ^ (this.appearance == null ? 0 : this.appearance.GetHashCode())
            ^ this.handsSameAsFaceColor.GetHashCode()
            ;
    }
    /// <summary>
    /// Two nulls are equal, and a null left side is unequal to any instance.
    /// </summary>
    public static bool operator ==(ActorAppearanceState a, ActorAppearanceState b) { return a is null ? b is null : a.Equals(b); }
    public static bool operator !=(ActorAppearanceState a, ActorAppearanceState b) { return !(a == b); }
}
