/*
 * Lets the user edit AVI encoding settings in a modal dialog. ShowSettingsDialog restores the last
 * saved AviEncodingSettings from the registry and hands that same object to the dialog for
 * editing. When the user confirms, it writes the object back and returns it. Otherwise nothing is
 * stored and null is returned. Before the controls are created, the constructor builds the codec
 * choices and replaces a saved codec that is not among them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SharpAvi;
using SharpAvi.Codecs;
using evveTix.Video;
using cytaRia;

namespace App.Ui
{
    public sealed partial class EncodingSettingsDialog : Window
    {
        /// <summary>
        /// Registered without metadata, so the value starts as Visibility.Visible until a codec
        /// selection changes it.
        /// </summary>
        public static readonly DependencyProperty VideoEncodingQualityVisibilityProperty =
            DependencyProperty.Register("VideoEncodingQualityVisibility", typeof(Visibility), typeof(EncodingSettingsDialog));

        /// <summary>
        /// Dialog for changing video encoding settings
        /// </summary>
        /// <param name="parent">Parent window</param>
        /// <returns>New settings or null if user cancelled the dialog</returns>
        public static AviEncodingSettings ShowSettingsDialog(Window parent)
        {
            var settings = RegistryHelper.RestoreXmlSerializableValue(LookupStrings.fys(-1053676126), new AviEncodingSettings());

            var dlg = new EncodingSettingsDialog(settings);
            // ShowDialog returns a nullable bool, and only an explicit true counts as OK; closing
            // or cancelling the window returns null, and any edits are neither saved nor returned.
            if (dlg.ShowDialog() == true)
            {
                RegistryHelper.StoreXmlSerializableValueForCurrentUser(LookupStrings.fys(-1053676126), settings);
                return settings;
            }

            return null;
        }

        private readonly AviEncodingSettings _settings;

        public AviEncodingSettings Settings
        {
            get { return _settings; }
        }

        private readonly List<KeyValuePair<FourCC, string>> _codecsList;

        #region Dependency properties

        public IEnumerable<KeyValuePair<FourCC, string>> AvailableCodecs
        {
            get { return _codecsList; }
        }

        public Visibility VideoEncodingQualityVisibility
        {
            get { return (Visibility)GetValue(VideoEncodingQualityVisibilityProperty); }
            set { SetValue(VideoEncodingQualityVisibilityProperty, value); }
        }

        #endregion

        /// <summary>
        /// Instantiates the dialog
        /// </summary>
        /// <param name="settings">Editable settings</param>
        protected EncodingSettingsDialog(AviEncodingSettings settings)
        {
            _settings = settings;

            // The two built-in codecs always come first, followed by the installed MPEG-4 codecs
            // except DivX.
            _codecsList = new List<KeyValuePair<FourCC, string>>
                              {
                                  new KeyValuePair<FourCC, string>(KnownFourCCs.Codecs.Uncompressed, Strings.VideoCodecUncompressed),
                                  new KeyValuePair<FourCC, string>(KnownFourCCs.Codecs.MotionJpeg, Strings.VideoCodecMotionJPEG)
                              };
            _codecsList.AddRange(
                Mpeg4VideoEncoder.GetAvailableCodecs().Where(
                    q => q.Codec != KnownFourCCs.Codecs.DivX)
                                 .Select(
                                     q => new KeyValuePair<FourCC, string>(q.Codec, q.Name)));
            // A saved codec missing from the list falls back to index Math.Min(2, Count - 1). With
            // 5 entries that is index 2, the first MPEG-4 codec; with only the two built-ins it is
            // index 1, Motion JPEG. This runs before InitializeComponent so the controls start
            // from a listed codec.
            if (!_codecsList.Any(q => q.Key == _settings.VideoCodec))
                _settings.VideoCodec = _codecsList[Math.Min(2, _codecsList.Count - 1)].Key;

            InitializeComponent();

            // http://stackoverflow.com/questions/4605315/wpf-window-partially-obscured-out-of-focus
            Application.Current.Activated += AppActivated;
        }

        protected override void OnClosed(EventArgs e)
        {
            // Application.Current outlives the dialog, so without this removal the closed window
            // would stay referenced and AppActivated would keep calling Activate on it.
            Application.Current.Activated -= AppActivated;

            base.OnClosed(e);
        }

        private void AppActivated(object sender, EventArgs e)
        {
            // Each time the application is activated, the dialog is brought back to the front.
            Activate();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the modal window and makes ShowDialog return true.
            DialogResult = true;
        }

        private void CodecComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Hidden rather than Collapsed keeps the quality controls' layout space, so the
            // surrounding layout does not shift when switching to or from uncompressed.
            VideoEncodingQualityVisibility = _settings.VideoCodec == KnownFourCCs.Codecs.Uncompressed
                ? Visibility.Hidden
                : Visibility.Visible;
        }

    }
}
