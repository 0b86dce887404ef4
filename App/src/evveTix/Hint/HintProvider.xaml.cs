/*
 * WPF control that opens a popup showing its Hint content, with a process-wide on/off switch kept
 * per user in the registry. The static constructor restores that switch, defaulting to on, and
 * changes raise a static event. A click opens a HintPopup and remembers it. A later mouse press
 * closes that popup if it is still the current one, so the button toggles the hint.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using App.Views;
using cytaRia;

namespace evveTix.Hint
{
    /// <summary>
    /// Provides a tooltip for an arbitrary element
    /// </summary>
    public partial class HintProvider : UserControl
    {
        public static readonly DependencyProperty HintProperty = DependencyProperty.Register("Hint", typeof(object), typeof(HintProvider));
        /// <summary>
        /// Defaults to Auto when no position is set.
        /// </summary>
        public static readonly DependencyProperty HintPositionProperty = DependencyProperty.Register("HintPosition", typeof(HintPosition), typeof(HintProvider), new PropertyMetadata(HintPosition.Auto));
        /// <summary>
        /// Defaults to a width of 400 when none is set.
        /// </summary>
        public static readonly DependencyProperty HintWidthProperty = DependencyProperty.Register("HintWidth", typeof(double), typeof(HintProvider), new PropertyMetadata(400.0));
        private const string REGISTRY_IS_ACTIVATED_VALUE = "HintProvider.IsActivated";
        static bool isActivated;

        public static bool IsActivated
        {
            get
            {
                return isActivated;
            }
            set
            {
                // The event is raised only on a real change, but the value is written to the
                // registry on every set, even an unchanged one.
                if (value != isActivated)
                {
                    isActivated = value;
                    DelegateHelper.RaiseEvent(typeof(HintProvider), IsActivatedChanged);
                }
                RegistryHelper.StoreValueForCurrentUser(REGISTRY_IS_ACTIVATED_VALUE, value);
            }
        }

        static HintProvider()
        {
            // Assigning through the property, not the field, also writes the restored value back
            // to the registry.
            IsActivated = RegistryHelper.RestoreBooleanValue(REGISTRY_IS_ACTIVATED_VALUE, true);
        }



        public HintProvider()
        {
            InitializeComponent();
        }



        /// <summary>
        /// Occurs when value of IsActivated property is changed
        /// </summary>
        public static event EventHandler IsActivatedChanged;



        /// <summary>
        /// Gets or sets the hint (tooltip content)
        /// </summary>
        public object Hint
        {
            get { return GetValue(HintProperty); }
            set { SetValue(HintProperty, value); }
        }

        /// <summary>
        /// Gets or sets the postition of the hint
        /// </summary>
        public HintPosition HintPosition
        {
            get { return (HintPosition)GetValue(HintPositionProperty); }
            set { SetValue(HintPositionProperty, value); }
        }
        public double HintWidth
        {
            get { return (double)GetValue(HintWidthProperty); }
            set { SetValue(HintWidthProperty, value); }
        }

        void Button_Click(object sender, RoutedEventArgs e)
        {
            // Keeping the popup lets the mouse-down handler tell whether the open popup belongs to
            // this control.
            lastShown = HintPopup.Show(this);
        }

        HintPopup lastShown;
        void Button_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The null check stops a match when both are null. Marking the press handled on the
            // preview stage keeps the button's click from running, so the popup is closed and not
            // reopened.
            if (lastShown == HintPopup.GetCurrent() && HintPopup.GetCurrent() != null)
            {
                lastShown.Close();
                lastShown = null;
                e.Handled = true;
            }
        }
    }
}
