using evveTix.Hint;
using System.Windows;
using System.Windows.Controls;

namespace App.Views
{
    /// <summary>
    /// The panels' menu-button helper: closes the hint the panel has
    /// open (forgetting its owner, so the next press shows it again) and opens the button's menu.
    /// </summary>
    internal static class PanelMenuHelper
    {
        public static void OpenMenu(FrameworkElement panel, ContextMenu menu, ref object hintOwner)
        {
            HintPopup.GetCurrent()?.Close();
            hintOwner = null;
            menu.PlacementTarget = panel;
            menu.IsOpen = true;
        }
    }
}
