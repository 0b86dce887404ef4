/*
 * Policy variant built on SessionViewPolicy that turns auto-save off and reports Visible for the
 * video, background-hiding and actor clothing model controls, passing the primary-track flag
 * unchanged to the base constructor.
 */
using System.Windows;

internal sealed class DefaultVisibilityOptions : SessionViewPolicy
{
    public DefaultVisibilityOptions(bool isPrimaryTrack)
        : base(isPrimaryTrack)
    {
    }

    public override bool IsAutoSaveEnabled()
    {
        return false;
    }

    public override Visibility ShowVideoVisibility
    {
        get
        {
            return Visibility.Visible;
        }
    }

    public override Visibility HideBackgroundVisibility
    {
        get
        {
            return Visibility.Visible;
        }
    }

    public override Visibility ActorClothingModelVisibility
    {
        get
        {
            return Visibility.Visible;
        }
    }
}
