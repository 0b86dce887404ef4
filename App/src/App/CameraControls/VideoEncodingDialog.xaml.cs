/*
 * Modal dialog for editing AVI encoding settings. EditSettings loads them from the registry and
 * passes that instance to the dialog, which edits it in place; only when OK is pressed is it
 * stored back and returned. The codec list holds the two built-in choices followed by the
 * installed MPEG-4 VCM codecs, except DivX. While the dialog is open, activating the application
 * brings the dialog to the front, and this handler is detached when the dialog closes.
 */
using SharpAvi;
using SharpAvi.Codecs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace App.CameraControls
{
    public sealed partial class VideoEncodingDialog : Window
    {
        private readonly evveTix.Video.AviEncodingSettings _settings;
        private readonly List<KeyValuePair<FourCC, string>> _videoCodecSource;

        private VideoEncodingDialog(evveTix.Video.AviEncodingSettings currentSettings)
        {
            _settings = currentSettings;
            _videoCodecSource = new List<KeyValuePair<FourCC, string>>()
                                {
                                    new KeyValuePair<FourCC, string>(KnownFourCCs.Codecs.Uncompressed, "Without compression"),
                                    new KeyValuePair<FourCC, string>(KnownFourCCs.Codecs.MotionJpeg, "Motion JPEG"),
                                };

            // DivX is excluded from the codecs reported by the MPEG-4 VCM encoder.
            _videoCodecSource.AddRange(Mpeg4VideoEncoderVcm.GetAvailableCodecs()
                                            .Where(h => h.Codec != KnownFourCCs.Codecs.DivX)
                                            .Select(q => new KeyValuePair<FourCC, string>(q.Codec, q.Name)));

            if (!_videoCodecSource.Any(h => h.Key == _settings.VideoCodec))
            {
                // An unknown saved codec falls back to index min(2, count - 1): the first MPEG-4
                // codec when one exists, otherwise Motion JPEG (count 2 gives index 1).
                _settings.VideoCodec = _videoCodecSource[Math.Min(2, _videoCodecSource.Count - 1)].Key;
            }

            InitializeComponent();
            // Subscribes to a static application event, so OnClosed must unsubscribe to release
            // this window.
            System.Windows.Application.Current.Activated += OnMainWindowActivated;
        }

        public evveTix.Video.AviEncodingSettings Settings
        {
            get { return _settings; }
        }

        public static readonly DependencyProperty VideoEncodingQualityVisibilityProperty =
            DependencyProperty.Register("VideoEncodingQualityVisibility", typeof(Visibility), typeof(VideoEncodingDialog));

        public static evveTix.Video.AviEncodingSettings EditSettings(System.Windows.Window owner)
        {
            // Falls back to default settings when nothing is stored under the key.
            var currentSettings = cytaRia.RegistryHelper.RestoreXmlSerializableValue<evveTix.Video.AviEncodingSettings>("VideoEncodingSettings", new evveTix.Video.AviEncodingSettings());

            if (new VideoEncodingDialog(currentSettings)
                {
                    Owner = owner
                }.ShowDialog() == true)
            {
                cytaRia.RegistryHelper.StoreXmlSerializableValueForCurrentUser("VideoEncodingSettings", currentSettings);
                return currentSettings;
            }

            // On cancel nothing is stored, even if the codec fallback changed the in-memory
            // instance.
            return null;
        }

        public IEnumerable<KeyValuePair<FourCC, string>> CodecOptions
        {
            get { return _videoCodecSource; }
        }

        public Visibility VideoEncodingQualityVisibility
        {
            get { return (Visibility)GetValue(VideoEncodingQualityVisibilityProperty); }
            set { SetValue(VideoEncodingQualityVisibilityProperty, value); }
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void OnVideoCodecSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Hidden, rather than Collapsed, keeps the quality controls' layout space when
            // uncompressed output makes quality irrelevant.
            VideoEncodingQualityVisibility = (_settings.VideoCodec == KnownFourCCs.Codecs.Uncompressed) ? Visibility.Hidden : Visibility.Visible;
        }

        protected override void OnClosed(EventArgs e)
        {
            System.Windows.Application.Current.Activated -= OnMainWindowActivated;
            base.OnClosed(e);
        }

        private void OnMainWindowActivated(object sender, EventArgs e)
        {
            // Keeps the modal dialog in front whenever the application regains focus.
            Activate();
        }
    }
}
