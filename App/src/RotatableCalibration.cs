using System.IO;
using velveMex;
using cytaRia;

/// <summary>
/// Camera configuration carrying a sensor pattern, which can be copied without rotation
/// </summary>
internal sealed class RotatableCalibration : CameraConfigBase, IBoneSource, IVideoConfig
{
  /// <summary>
  /// The pattern goes into the payload and into equality and hashing.
  /// </summary>
  private BayerPattern pattern;
  private static readonly KeyedSerializer<RotatableCalibration> Equatibles;
  static RotatableCalibration()
  {
    Equatibles = new KeyedSerializer<RotatableCalibration>();
  }

  public override void CopyFrom(IVideoConfig config)
  {
    base.CopyFrom(config);
    // Only sources that also carry a pattern pass it on; any other config leaves the current
    // pattern unchanged.
    if (config is IBoneSource source)
    {
      SetRotation(source.GetBones());
    }
  }

  public BayerPattern GetBones()
  {
    return pattern;
  }
  public void SetRotation(BayerPattern value)
  {
    pattern = value;
  }

  /// <summary>
  /// Returns width times height, for example 640 × 480 = 307200.
  /// </summary>
  public override int GetFrameCount()
  {
    return GetWidth() * GetHeight();
  }

  /// <summary>
  /// Write order is base fields, pattern as Int32, then keyed fields; SetPayload reads them back in
  /// the same order.
  /// </summary>
  public override byte[] GetPayload()
  {
    var stream = MemoryStreamBag.AquireWriter();

    WriteTo(stream);

    stream.Write((int)GetBones());
    Equatibles.Serialize(this, stream);

    return MemoryStreamBag.Release(stream);
  }
  public override void SetPayload(byte[] bytes)
  {
    if (bytes == null)
      throw new NullDataException();
    using (var stream = new MemoryStream(bytes))
    {
      // The reader is left open here, so the outer using closes the stream.
      using (var reader = new BinaryReader(stream, MemoryStreamBag.DefaultEncoding, true))
      {
        ReadFrom(reader);

        SetRotation((BayerPattern)reader.ReadInt32());
        Equatibles.Deserialize(this, reader);
      }
    }
  }
  public override bool Equals(object obj)
  {
    if (!base.Equals(obj))
    {
      return false;
    }

    var inst = obj as RotatableCalibration;
    if (inst == null)
    {
      return false;
    }

    return
      (GetBones() == inst.GetBones())
      && Equatibles.AreEqual(this, inst);
  }
  public override int GetHashCode()
  {
    return
      base.GetHashCode()
      ^ (int)GetBones()
      ^ Equatibles.ComputeHash(this);
  }

  public override IVideoConfig Clone()
  {
    // An unrotated instance is returned as itself, not copied, so callers may share it.
    if (GetRotation() == VideoRotation.None)
    {
      return this;
    }

    var copy = new RotatableCalibration();
    copy.CopyFrom(this);
    copy.SetRotation(VideoRotation.None);

    // For rotations that swap axes, width and height trade places before they are stored as
    // offsets.
    var size = VideoRotationExtensions.SwapHorizontalAndVerticalIfNeeded<int>(GetRotation(), copy.GetWidth(), copy.GetHeight());
    copy.SetOffsetX(size.Item1);
    copy.SetOffsetY(size.Item2);

    var depth = VideoRotationExtensions.SwapHorizontalAndVerticalIfNeeded<double?>(GetRotation(), copy.GetFocalLength(), copy.GetDistortion());
    copy.SetMinDepth(depth.Item1);
    copy.SetMaxDepth(depth.Item2);

    return copy;
  }
}
