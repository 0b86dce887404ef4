using System.Windows;

namespace evveTix.Controls
{
    public class VisibilityHelper
    {
        /// <summary>
        /// Always Collapsed, so any element bound to it stays hidden.
        /// </summary>
        public Visibility DebugVisibility
        {
            get {
                return Visibility.Collapsed;
            }
        }
    }
}
