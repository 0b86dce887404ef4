using SharpAvi;
using SharpAvi.Codecs;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using cytaRia;
using evveTix.Video;

namespace App.Views;

public sealed class VideoEncodingDialog : Window, IComponentConnector {
    public static readonly DependencyProperty VideoEncodingQualityVisibilityProperty;
    private readonly AviEncodingSettings settings;
    private readonly List<KeyValuePair<FourCC, string>> codecs;
    private bool contentLoaded;

    protected VideoEncodingDialog(AviEncodingSettings settings) {
        codecs = [
            new KeyValuePair<FourCC, string>(CodecIds.Uncompressed, ResourceStrings4.GetString(-194577085)),
            new KeyValuePair<FourCC, string>(CodecIds.MotionJpeg, ResourceStrings4.GetString(-194577066))
        ];
        codecs.AddRange(Mpeg4VcmVideoEncoder.GetAvailableCodecs()
            .Where(codec => codec.Codec != CodecIds.DivX)
            .Select(codec => new KeyValuePair<FourCC, string>(codec.Codec, codec.Name)));
        if (!codecs.Any(codec => codec.Key == settings.VideoCodec)) {
            settings.VideoCodec = codecs[Math.Min(2, codecs.Count - 1)].Key;
        }

        this.settings = settings;
        InitializeComponent();
        Application.Current.Activated += OnApplicationActivated;
    }

    static VideoEncodingDialog() {
        VideoEncodingQualityVisibilityProperty = DependencyProperty.Register(ResourceStrings4.GetString(-194577032), typeof(Visibility), typeof(VideoEncodingDialog));
    }

    public static AviEncodingSettings ShowEncodingSettings(Window owner) {
        var aviEncodingSettings = RegistryHelper.RestoreXmlSerializableValue(ResourceStrings4.GetString(-194614244), new AviEncodingSettings());
        var dialog = new VideoEncodingDialog(aviEncodingSettings) {
            Owner = owner
        };
        if (dialog.ShowDialog() == true) {
            RegistryHelper.StoreXmlSerializableValueForCurrentUser(ResourceStrings4.GetString(-194614244), aviEncodingSettings);
            return aviEncodingSettings;
        }

        return null;
    }

    public AviEncodingSettings Settings {
        get {
            return settings;
        }
    }

    public IEnumerable<KeyValuePair<FourCC, string>> AvailableCodecs {
        get {
            return codecs;
        }
    }

    public Visibility VideoEncodingQualityVisibility {
        get {
            return (Visibility)GetValue(VideoEncodingQualityVisibilityProperty);
        }
        set {
            SetValue(VideoEncodingQualityVisibilityProperty, value);
        }
    }

    protected override void OnClosed(EventArgs e) {
        Application.Current.Activated -= OnApplicationActivated;
        base.OnClosed(e);
    }

    private void OnApplicationActivated(object sender, EventArgs e) {
        Activate();
    }

    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public void InitializeComponent() {
        if (!contentLoaded) {
            contentLoaded = true;
            Uri resourceLocator = new Uri(ResourceStrings4.GetString(-194576995), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }
    }

    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    void IComponentConnector.Connect(int connectionId, object target) {
        switch (connectionId) {
            case 1:
                ((Button)target).Click += delegate {
                    DialogResult = true;
                };
                break;
            case 2:
                ((ComboBox)target).SelectionChanged += delegate {
                    VideoEncodingQualityVisibility = settings.VideoCodec == CodecIds.Uncompressed ? Visibility.Hidden : Visibility.Visible;
                };
                break;
            default:
                contentLoaded = true;
                break;
        }
    }
}
