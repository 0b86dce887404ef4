/*
 * Shows a character orientation as three Euler angles in whole degrees, with buttons that turn it
 * a quarter turn about X, Y or Z. The CharacterOrientation dependency property holds the value.
 * Every change to it is copied into a private working copy and written to the three text boxes.
 * Each rotate handler edits that copy, snaps all three angles to quarter-turn steps, and assigns
 * the result back to the property, which refreshes the text again.
 */
namespace App.CharacterEditor
{
    using cytaRia.UIHelpers;
    using evveTix.EulerAngles;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;

    public sealed partial class CharacterOrientationControl : UserControl, IComponentConnector
    {
        public static readonly DependencyProperty CharacterOrientationProperty;

        /// <summary>
        /// Working copy, refreshed from the property in OnPropertyChanged; the rotate handlers edit
        /// it and then assign it back.
        /// </summary>
        private EulerAngles123 orientation;

        public CharacterOrientationControl()
        {
            InitializeComponent();
        }

        public EulerAngles123 CharacterOrientation
        {
            get
            {
                return (EulerAngles123)GetValue(CharacterOrientationProperty);
            }
            set
            {
                SetValue(CharacterOrientationProperty, value);
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == CharacterOrientationProperty)
            {
                orientation = (EulerAngles123)e.NewValue;
                // Math.Round uses banker's rounding here, so 89.6 shows as 90 and 0.5 shows as 0.
                int num = (int)Math.Round((double)orientation.RXDegrees);
                int num2 = (int)Math.Round((double)orientation.RYDegrees);
                int num3 = (int)Math.Round((double)orientation.RZDegrees);
                rxText.Text = num.ToString();
                ryText.Text = num2.ToString();
                rzText.Text = num3.ToString();
            }
        }

        /// <summary>
        /// Snaps all three angles, so an off-grid angle that came in through binding is snapped on
        /// the first button press on any axis.
        /// </summary>
        private void SnapAngles()
        {
            orientation.RX = SnapAngle(orientation.RX);
            orientation.RY = SnapAngle(orientation.RY);
            orientation.RZ = SnapAngle(orientation.RZ);
        }

        /// <summary>
        /// Rounds to the nearest multiple of π/2 and folds the result into [-π/2, π]: 2.0 rad gives
        /// 2.0/1.5708 ≈ 1.27, which rounds to 1, giving π/2. Beyond the MathTolerances.aazr margin,
        /// -π maps to π and 3π/2 maps to -π/2.
        /// </summary>
        private static float SnapAngle(float a)
        {
            float num = 1.57079637f * (float)Math.Round((double)(a / 1.57079637f));
            if (num < -1.57079637f - MathTolerances.aazr)
            {
                return 3.14159274f;
            }
            if (num > Math.PI + MathTolerances.aazr)
            {
                return -1.57079637f;
            }
            return num;
        }

        private void RotateXPlus(object sender, RoutedEventArgs e)
        {
            // With RX = π this yields 3π/2, which SnapAngles folds to -π/2.
            float rX = orientation.RX + 1.57079637f;
            orientation.RX = rX;
            SnapAngles();
            // Assigning the property runs OnPropertyChanged, which updates the text boxes and
            // re-copies the value.
            CharacterOrientation = orientation;
        }

        private void RotateXMinus(object sender, RoutedEventArgs e)
        {
            // With RX = -π/2 this yields -π, which SnapAngles folds to π.
            float rX = orientation.RX - 1.57079637f;
            orientation.RX = rX;
            SnapAngles();
            CharacterOrientation = orientation;
        }

        private void RotateYPlus(object sender, RoutedEventArgs e)
        {
            float rY = orientation.RY + 1.57079637f;
            orientation.RY = rY;
            SnapAngles();
            CharacterOrientation = orientation;
        }

        private void RotateYMinus(object sender, RoutedEventArgs e)
        {
            float rY = orientation.RY - 1.57079637f;
            orientation.RY = rY;
            SnapAngles();
            CharacterOrientation = orientation;
        }

        private void RotateZPlus(object sender, RoutedEventArgs e)
        {
            float rZ = orientation.RZ + 1.57079637f;
            orientation.RZ = rZ;
            SnapAngles();
            CharacterOrientation = orientation;
        }

        private void RotateZMinus(object sender, RoutedEventArgs e)
        {
            float rZ = orientation.RZ - 1.57079637f;
            orientation.RZ = rZ;
            SnapAngles();
            CharacterOrientation = orientation;
        }

        static CharacterOrientationControl()
        {
            // The property binds two-way by default, so rotations made with the buttons flow back
            // to the bound source.
            CharacterOrientationProperty = DependencyProperty.Register(StringLookup.dmm(-271407473), typeof(EulerAngles123), typeof(CharacterOrientationControl), new FrameworkPropertyMetadata(default(EulerAngles123), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        }
    }
}
