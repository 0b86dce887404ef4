/*
 * A user control that carries a hint element, a hint position and a hint width as dependency
 * properties, and opens or closes a hint window on user input. The click handler stores the window
 * returned by HintWindow.ncn. The preview mouse-down handler closes that stored window only when
 * it matches HintWindow.ncl() and is not null.
 */
namespace App.Timeline
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using dorvoVio;

    public sealed partial class HintControl : UserControl
    {
        public static readonly DependencyProperty HintProperty =
            DependencyProperty.Register(MyResourceProvider.HintStr, typeof(UIElement), typeof(HintControl));

        public static readonly DependencyProperty HintPositionProperty =
            DependencyProperty.Register(MyResourceProvider.HintPositionStr, typeof(evveTix.Hint.HintPosition), typeof(HintControl));

        public static readonly DependencyProperty HintWidthProperty =
            DependencyProperty.Register(MyResourceProvider.HintWidthStr, typeof(int), typeof(HintControl));

        /// <summary>
        /// Window from the last click. It is set back to null once this control closes it.
        /// </summary>
        private HintWindow m_HintWindow;

        public HintControl()
        {
            this.InitializeComponent();
        }

        public UIElement Hint
        {
            get { return (UIElement)this.GetValue(HintProperty); }
            set { this.SetValue(HintProperty, value); }
        }

        public evveTix.Hint.HintPosition HintPosition
        {
            get { return (evveTix.Hint.HintPosition)this.GetValue(HintPositionProperty); }
            set { this.SetValue(HintPositionProperty, value); }
        }

        public int HintWidth
        {
            get { return (int)this.GetValue(HintWidthProperty); }
            set { this.SetValue(HintWidthProperty, value); }
        }

        private void ShowHint_Click(object sender, RoutedEventArgs e)
        {
            this.m_HintWindow = HintWindow.ncn(this);
        }

        private void ShowHint_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Both checks are needed, because a null stored window would otherwise equal a null
            // result from ncl() and Close would be called on null.
            if (this.m_HintWindow == HintWindow.ncl() && HintWindow.ncl() != null)
            {
                this.m_HintWindow.Close();
                this.m_HintWindow = null;
                // Handling the tunnelling press stops its bubbling mouse-down from reaching
                // handlers that skip handled events.
                e.Handled = true;
            }
        }
    }
}
