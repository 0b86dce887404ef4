/*
 * Lets the user edit AVI encoding settings in a modal dialog and keeps them in the registry
 * between sessions. EditSettings restores the stored settings, or a fresh default object, and
 * hands that same object to the dialog for editing through bindings. It writes the object back
 * only when the dialog returns true. The constructor builds the selectable codec list and replaces
 * a stored codec that is not in that list.
 */
namespace App.CharacterEditor
{
  using System.Collections.Generic;
  using System.Linq;
  using SharpAvi;
  using SharpAvi.Codecs;
  using System.Windows;
  using System.Windows.Input;
  using cytaRia;
  using evveTix.Video;
  
  /// <summary>
  /// Dialog for AVI video encoding settings
  /// </summary>
  public sealed partial class AviEncodingSettingsDialog
  {
    /// <summary>
    /// Registered without metadata, so the value defaults to Visible until the encoder selection
    /// changes.
    /// </summary>
    public static readonly DependencyProperty VideoEncodingQualityVisibilityProperty = DependencyProperty.Register("VideoEncodingQualityVisibility", typeof(Visibility), typeof(AviEncodingSettingsDialog));
    
    /// <summary>
    /// Codecs offered for selection
    /// </summary>
    private readonly List<KeyValuePair<FourCC, string>> mAdditionalCodecs;
    private readonly AviEncodingSettings mSettings;

    private static string sRegistryRetorageKey { get { return "AviVideoEncodingSettings"; } }

    /// <summary>
    /// Shows the dialog and stores the edited settings if the user confirms them
    /// </summary>
    /// <param name="owner">Parent window</param>
    /// <returns>The edited settings, or null if the dialog was cancelled</returns>
    public static AviEncodingSettings EditSettings(Window owner)
    {
      var vStoredSettings = RegistryHelper.RestoreXmlSerializableValue<AviEncodingSettings>(sRegistryRetorageKey, new AviEncodingSettings());
      var vEditVideoEncodingSettings = new AviEncodingSettingsDialog(vStoredSettings);
      vEditVideoEncodingSettings.Owner = owner;
      // if user pressed Convert button
      if (vEditVideoEncodingSettings.ShowDialog() == true)
      {
        // The dialog edited this same instance, so storing it saves the user's changes.
        RegistryHelper.StoreXmlSerializableValueForCurrentUser(sRegistryRetorageKey, vStoredSettings);
        return vStoredSettings;
      }
      return null;
    }

    protected AviEncodingSettingsDialog(AviEncodingSettings settings)
    {
      mSettings = settings;

      mAdditionalCodecs = new List<KeyValuePair<FourCC, string>>();
      mAdditionalCodecs.Add((new KeyValuePair<FourCC, string>(KnownFourCCs.Codecs.Uncompressed, "Uncompressed (png)")));
      mAdditionalCodecs.Add((new KeyValuePair<FourCC, string>(KnownFourCCs.Codecs.MotionJpeg, "MJPEG (jpg)")));
      // Installed MPEG-4 VCM codecs follow the two built-in entries, with DivX left out.
      mAdditionalCodecs.AddRange(Mpeg4VideoEncoderVcm.GetAvailableCodecs().Where(_ => _.Codec != KnownFourCCs.Codecs.DivX).Select(_ => new KeyValuePair<FourCC, string>(_.Codec, _.Name)));
      if (!mAdditionalCodecs.Any(_ => _.Key == settings.VideoCodec))
        settings.VideoCodec = mAdditionalCodecs[System.Math.Min(2, mAdditionalCodecs.Count - 1)].Key;
      
      InitializeComponent();
      // Brings the dialog to the front whenever the application is activated; OnClosed removes the
      // handler.
      Application.Current.Activated += OnApplicationActivated;
    }

    public AviEncodingSettings Settings
    {
      get { return mSettings; }
    }

    public IEnumerable<KeyValuePair<FourCC, string>> AvailableCodecs
    {
      get { return mAdditionalCodecs; }
    }

    public Visibility VideoEncodingQualityVisibility
    { 
      get { return (Visibility)GetValue(VideoEncodingQualityVisibilityProperty); }
      set { SetValue(VideoEncodingQualityVisibilityProperty, value); } 
    }

    private void BtnConvert_Click(object sender, RoutedEventArgs e)
    {
      DialogResult = true;
    }

    private void CmbVideoEncoder_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
      // Hidden, unlike Collapsed, keeps the layout space of the quality controls while
      // uncompressed output is selected.
      VideoEncodingQualityVisibility = Settings.VideoCodec == KnownFourCCs.Codecs.Uncompressed 
                                         ? Visibility.Hidden 
                                         : Visibility.Visible;
    }

    protected override void OnClosed(System.EventArgs e)
    {
      // Application.Current outlives the dialog, so without this the event would keep calling
      // Activate on a closed window and keep it referenced.
      Application.Current.Activated -= OnApplicationActivated;

      base.OnClosed(e);
    }

    private void OnApplicationActivated(object sender, System.EventArgs e)
    {
      Activate();
    }
  }
}
