/*
 * Edits a character orientation held as EulerAngles123 through a two-way dependency property. When
 * the property changes, the new value is copied into a working field and its three angles are
 * shown as whole degrees. Each of the six button handlers steps one angle by a quarter turn and
 * snaps all three angles to right angles within minus pi to pi. It then writes the working value
 * back to the property, which refreshes the display and, through two-way bindings, the bound
 * source.
 */
#pragma warning disable 1591

namespace App.Views {
    
    public sealed partial class OrientationControl : System.Windows.Controls.UserControl {
        
        /// <summary>
        /// Working copy edited by the button handlers; each new property value replaces it, so
        /// edits start from the currently bound orientation.
        /// </summary>
        private evveTix.EulerAngles.EulerAngles123 orientation = new evveTix.EulerAngles.EulerAngles123();
        
        public OrientationControl()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// BindsTwoWayByDefault lets bindings push button-driven changes back to their source
        /// without declaring a two-way mode.
        /// </summary>
        public static readonly System.Windows.DependencyProperty CharacterOrientationProperty =
            System.Windows.DependencyProperty.Register(ResourceStrings4.GetString(1111068795), typeof(evveTix.EulerAngles.EulerAngles123), typeof(OrientationControl), new System.Windows.FrameworkPropertyMetadata(new evveTix.EulerAngles.EulerAngles123(), System.Windows.FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        
        public evveTix.EulerAngles.EulerAngles123 CharacterOrientation
        {
            get
            {
                return ((evveTix.EulerAngles.EulerAngles123)(this.GetValue(CharacterOrientationProperty)));
            }
            set
            {
                this.SetValue(CharacterOrientationProperty, value);
            }
        }
        
        protected override void OnPropertyChanged(System.Windows.DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            
            if (e.Property == CharacterOrientationProperty) {
                orientation = ((evveTix.EulerAngles.EulerAngles123 )e.NewValue);
                // Rounded to the nearest whole number for display; for example, 89.6 shows as 90.
                int number_X = ((int)(System.Math.Round(((double)(orientation.RXDegrees)))));
                int number_Y = ((int)(System.Math.Round(((double)(orientation.RYDegrees)))));
                int number_Z = ((int)(System.Math.Round(((double)(orientation.RZDegrees)))));
                RxValue.Text = number_X.ToString();
                RyValue.Text = number_Y.ToString();
                RzValue.Text = number_Z.ToString();
            }
        }
        
        /// <summary>
        /// Snapping all three angles, not just the one changed, also pulls any off-grid bound value
        /// onto quarter turns the first time any button is used.
        /// </summary>
        private void SnapToRightAngles()
        {
            orientation.RX = SnapAngle(orientation.RX);
            orientation.RY = SnapAngle(orientation.RY);
            orientation.RZ = SnapAngle(orientation.RZ);
        }
        
        /// <summary>
        /// Rounds to the nearest multiple of pi/2 and clamps to minus pi..pi, so angles do not
        /// wrap. For example, pi plus a quarter turn (4.712) rounds to three quarters and is capped
        /// at pi, while 2.0 rounds to one quarter, 1.5708.
        /// </summary>
        private static float SnapAngle(float angle)
        {
            float upper = System.Math.Min(3.1415927f, 1.5707964f * (float)System.Math.Round(angle / 1.5707964f));
            float snapped = System.Math.Max(-3.1415927f, 1.5707964f * (float)System.Math.Round(upper / 1.5707964f));
            return snapped;
        }
        
        private void OnRxIncrease(object sender, System.Windows.RoutedEventArgs e)
        {
            orientation.RX += 1.5707964f;
            SnapToRightAngles();
            CharacterOrientation = orientation;
        }
        
        private void OnRxDecrease(object sender, System.Windows.RoutedEventArgs e)
        {
            orientation.RX -= 1.5707964f;
            SnapToRightAngles();
            CharacterOrientation = orientation;
        }
        
        private void OnRyIncrease(object sender, System.Windows.RoutedEventArgs e)
        {
            orientation.RY += 1.5707964f;
            SnapToRightAngles();
            CharacterOrientation = orientation;
        }
        
        private void OnRyDecrease(object sender, System.Windows.RoutedEventArgs e)
        {
            orientation.RY -= 1.5707964f;
            SnapToRightAngles();
            CharacterOrientation = orientation;
        }
        
        private void OnRzIncrease(object sender, System.Windows.RoutedEventArgs e)
        {
            orientation.RZ += 1.5707964f;
            SnapToRightAngles();
            CharacterOrientation = orientation;
        }
        
        private void OnRzDecrease(object sender, System.Windows.RoutedEventArgs e)
        {
            orientation.RZ -= 1.5707964f;
            SnapToRightAngles();
            CharacterOrientation = orientation;
        }
    }
}

#pragma warning restore 1591
