/*
 * Lets the user edit AVI encoding settings. EditSettings restores the saved settings from the
 * registry and shows this window modally. It stores and returns them only when the window closes
 * with OK, and returns null otherwise. The constructor builds the codec choices and replaces a
 * saved codec that is not offered, all before the XAML components load. While open, the window
 * re-activates itself whenever the application is activated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using cytaRia;
using evveTix.Video;
using SharpAvi;
using SharpAvi.Codecs;

namespace Viewer
{
    public sealed partial class AviSettingsDialog : Window
    {
        public static readonly DependencyProperty VideoEncodingQualityVisibilityProperty = DependencyProperty.Register(ResourceStrings4.GetString(1188221185), typeof(Visibility), typeof(AviSettingsDialog));

        readonly AviEncodingSettings settings;
        /// <summary>
        /// Pairs each codec FourCC with its display name, in this order: Uncompressed, Motion JPEG,
        /// then every MPEG-4 codec that Mpeg4VideoEncoder reports as available.
        /// </summary>
        readonly List<KeyValuePair<FourCC, string>> codecs;

        protected AviSettingsDialog(AviEncodingSettings a)
        {
            this.codecs = new List<KeyValuePair<FourCC, string>>();
            this.codecs.Add(new KeyValuePair<FourCC, string>(KnownFourCCs.Codecs.Uncompressed, ResourceStrings4.GetString(1188221660)));
            this.codecs.Add(new KeyValuePair<FourCC, string>(KnownFourCCs.Codecs.MotionJpeg, ResourceStrings4.GetString(1188221679)));
            this.codecs.AddRange(Mpeg4VideoEncoder.GetAvailableCodecs().Select(ToCodecChoice));
            // A saved codec that is not offered falls back to index 2, the first MPEG-4 codec.
            // With no MPEG-4 codecs, Count is 2, so Math.Min gives index 1, which is Motion JPEG.
            if (!this.codecs.Any(c => c.Key == a.VideoCodec))
            {
                a.VideoCodec = this.codecs[Math.Min(2, this.codecs.Count - 1)].Key;
            }
            this.settings = a;
            this.InitializeComponent();
            // Application.Current holds a reference to this window through the handler until
            // OnClosed removes it.
            Application.Current.Activated += this.Application_Activated;
        }

        public static AviEncodingSettings EditSettings(Window a)
        {
            AviEncodingSettings b = RegistryHelper.RestoreXmlSerializableValue<AviEncodingSettings>(ResourceStrings4.GetString(1188215712), new AviEncodingSettings());
            AviSettingsDialog c = new AviSettingsDialog(b);
            // ShowDialog returns true only when DialogResult was set to true, as OkButton_Click
            // does. On any other close, the settings are neither stored nor returned.
            bool? e = c.ShowDialog();
            if (e == true)
            {
                RegistryHelper.StoreXmlSerializableValueForCurrentUser(ResourceStrings4.GetString(1188215712), b);
                return b;
            }
            return null;
        }

        public AviEncodingSettings Settings
        {
            get { return this.settings; }
        }

        public IEnumerable<KeyValuePair<FourCC, string>> CodecChoices
        {
            get { return this.codecs; }
        }

        public Visibility VideoEncodingQualityVisibility
        {
            get { return (Visibility)this.GetValue(VideoEncodingQualityVisibilityProperty); }
            set { this.SetValue(VideoEncodingQualityVisibilityProperty, value); }
        }

        void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        void CodecComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Hidden rather than Collapsed, so the quality control keeps its layout space while
            // the Uncompressed codec is selected.
            this.VideoEncodingQualityVisibility = this.settings.VideoCodec == KnownFourCCs.Codecs.Uncompressed
                ? Visibility.Hidden
                : Visibility.Visible;
        }

        protected override void OnClosed(EventArgs a)
        {
            Application.Current.Activated -= this.Application_Activated;
            base.OnClosed(a);
        }

        void Application_Activated(object sender, EventArgs e)
        {
            this.Activate();
        }

        static KeyValuePair<FourCC, string> ToCodecChoice(Mpeg4VideoEncoder.CodecInfo a)
        {
            return new KeyValuePair<FourCC, string>(a.Codec, a.Name);
        }
    }
}
