/*
 * Lets the user pick a video codec for AVI encoding and saves the choice for later runs. The
 * constructor builds the codec list: uncompressed, Motion JPEG, then the MPEG-4 codecs reported by
 * Mpeg4VideoEncoderVcm except DivX. If the stored codec is not in that list, it is replaced before
 * the UI is built. Edit loads stored settings or new defaults and shows the dialog on that same
 * object. On OK it writes the object back and returns it; on cancel it returns null. The window
 * subscribes to the application's Activated event while open and unsubscribes when closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using cytaRia;
using evveTix.Video;
using SharpAvi.Codecs;

namespace App.Views {
    public sealed partial class CodecSettingsWindow {
        readonly AviEncodingSettings encodingSettings;
        readonly List<KeyValuePair<SharpAvi.FourCC, string>> availableCodecs;

        protected CodecSettingsWindow(AviEncodingSettings settings) {
            encodingSettings = settings;

            availableCodecs = new List<KeyValuePair<SharpAvi.FourCC, string>> {
                new KeyValuePair<SharpAvi.FourCC, string>(SharpAvi.KnownFourCCs.Codecs.Uncompressed, StringTable.pxg(1111001803)),
                new KeyValuePair<SharpAvi.FourCC, string>(SharpAvi.KnownFourCCs.Codecs.MotionJpeg, StringTable.pxg(1111001822))
            };

            // DivX entries are filtered out, so a stored DivX codec fails the check below and is
            // replaced.
            availableCodecs.AddRange(Mpeg4VideoEncoderVcm.GetAvailableCodecs().Where(m => m.Codec != SharpAvi.KnownFourCCs.Codecs.DivX).Select(m => new KeyValuePair<SharpAvi.FourCC, string>(m.Codec, m.Name)));

            // Fallback choice: with only the two built-in entries, Count is 2 and Math.Min(2, 1)
            // picks index 1 (Motion JPEG). With any VCM codec present, index 2 picks the first VCM
            // codec.
            if(!availableCodecs.Any(m => m.Key == encodingSettings.VideoCodec))
                encodingSettings.VideoCodec = availableCodecs[Math.Min(2, availableCodecs.Count - 1)].Key;

            InitializeComponent();

            // Application.Current is static, so this subscription keeps the window referenced
            // until OnClosed removes it. The handler re-activates the dialog whenever the
            // application regains focus.
            System.Windows.Application.Current.Activated += OnApplicationActivated;
        }

        public static readonly System.Windows.DependencyProperty VideoEncodingQualityVisibilityProperty = System.Windows.DependencyProperty.Register(StringTable.pxg(1111001776), typeof(System.Windows.Visibility), typeof(CodecSettingsWindow));

        public static AviEncodingSettings Edit(System.Windows.Window window) {
            var settings = RegistryHelper.RestoreXmlSerializableValue<AviEncodingSettings>(StringTable.pxg(1110971940), new AviEncodingSettings());

            var dialog = new CodecSettingsWindow(settings);

            // ShowDialog returns a nullable bool, and null counts as cancel. Changes already made
            // to settings, including the fallback codec, are not stored then.
            if(dialog.ShowDialog() ?? false) {
                RegistryHelper.StoreXmlSerializableValueForCurrentUser(StringTable.pxg(1110971940), settings);
                return settings;
            }

            return null;
        }

        public AviEncodingSettings Settings { get { return encodingSettings; } }

        public IEnumerable<KeyValuePair<SharpAvi.FourCC, string>> AvailableCodecs { get { return availableCodecs; } }

        public System.Windows.Visibility VideoEncodingQualityVisibility {
            get { return (System.Windows.Visibility) GetValue(VideoEncodingQualityVisibilityProperty); }
            set { SetValue(VideoEncodingQualityVisibilityProperty, value); }
        }

        void OnOkClick(object a, System.Windows.RoutedEventArgs b) {
            DialogResult = true;
        }

        void OnCodecSelectionChanged(object a, System.Windows.Controls.SelectionChangedEventArgs b) {
            // The codec is read from the settings object, not from the event args. Hidden, unlike
            // Collapsed, keeps the quality control's layout space.
            VideoEncodingQualityVisibility = encodingSettings.VideoCodec == SharpAvi.KnownFourCCs.Codecs.Uncompressed ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible;
        }

        protected override void OnClosed(System.EventArgs a) {
            System.Windows.Application.Current.Activated -= OnApplicationActivated;
            base.OnClosed(a);
        }

        void OnApplicationActivated(object a, System.EventArgs b) {
            Activate();
        }
    }
}
