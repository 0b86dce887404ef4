/*
 * Collects export options in a window. Three Boolean flags and an export frame rate are held as
 * dependency properties so they can be bound, and there is also a preview area and a camera
 * checkbox whose availability the caller controls. The caller supplies the source frame rate
 * through SetFrameRate, which the use-current button copies into the export rate. The OK button
 * sets a true dialog result only when validation finds no error.
 */
using System.Windows;
using System.Windows.Controls;

namespace App.CharacterEditor
{
    public sealed partial class ExportOptionsWindow
    {
        /// <summary>
        /// Holds the source frame rate supplied by SetFrameRate and stays 0 until that is called.
        /// </summary>
        private float CurrentFramesPerSecond;

        public ExportOptionsWindow()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty RecenterCoordinatesProperty
            = DependencyProperty.Register(
                "RecenterCoordinates", 
                typeof(bool), 
                typeof(ExportOptionsWindow));
        
        public static readonly DependencyProperty TPoseInFirstFrameProperty 
            = DependencyProperty.Register(
                "TPoseInFirstFrame", 
                typeof(bool), 
                typeof(ExportOptionsWindow));

        public static readonly DependencyProperty ExportCamerasProperty
            = DependencyProperty.Register(
                "ExportCameras", 
                typeof(bool), 
                typeof(ExportOptionsWindow));

        /// <summary>
        /// Defaults to 1 frame per second; ValidateFramesPerSecond rejects values that are not
        /// positive, so setting one throws an ArgumentException.
        /// </summary>
        public static readonly DependencyProperty ExportFramesPerSecondProperty
            = DependencyProperty.Register(
                "ExportFramesPerSecond", 
                typeof(float),
                typeof(ExportOptionsWindow),
                new PropertyMetadata(1.0f),
                ValidateFramesPerSecond);
     
        public UIElement GetPreviewContent()
        {
            return (UIElement)PreviewContentHost.Content;
        }

        public void SetPreviewContent(UIElement content)
        {
            PreviewContentHost.Content = content;
        }

        public bool RecenterCoordinates
        {
            get { return (bool)GetValue(RecenterCoordinatesProperty); }
            set { SetValue(RecenterCoordinatesProperty, value); }
        }

        public bool TPoseInFirstFrame
        {
            get { return (bool)GetValue(TPoseInFirstFrameProperty); }
            set { SetValue(TPoseInFirstFrameProperty, value); }
        }

        public bool ExportCameras
        {
            get { return (bool)GetValue(ExportCamerasProperty); }
            set { SetValue(ExportCamerasProperty, value); }
        }

        public float ExportFramesPerSecond
        {
            get { return (float)GetValue(ExportFramesPerSecondProperty); }
            set { SetValue(ExportFramesPerSecondProperty, value); }
        }

        public bool GetCamerasEnabled()
        {
            return ExportCamerasCheckBox.IsEnabled;
        }

        public void SetCamerasEnabled(bool enabled)
        {
            ExportCamerasCheckBox.IsEnabled = enabled;

            if (!enabled)
            {
                // Any time you set availability to false, you need to reset the associated values.
                ExportCameras = false;
            }
        }

        public float GetFrameRate()
        {
            return CurrentFramesPerSecond;
        }

        public void SetFrameRate(float value)
        {
            CurrentFramesPerSecond = value;
        }


        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ((Button)sender).Focus();
            // Focusing the button first moves focus off any edited field, so a binding that
            // updates on lost focus commits before validation is checked. Setting DialogResult
            // closes a window shown with ShowDialog.
            if (!zensaNix.ControlHelper.HasValidationError(this, true))
            {
                DialogResult = true;
            }
        }

        private void UseCurrentFpsButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The copied rate passes through the validation callback, so it must be positive;
            // without an earlier SetFrameRate it is 0 and is rejected.
            ExportFramesPerSecond = GetFrameRate();
        }

        private static bool ValidateFramesPerSecond(object value)
        {
            // A comparison with NaN is false, so NaN is rejected along with zero and negative
            // values.
            return (float)value > 0;
        }
    }
}
