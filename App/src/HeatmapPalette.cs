/*
 * Turns 16-bit depth frames into Bgr32 heatmap images by looking each sample up in a shared
 * 8192-entry colour table built once by the static constructor. Entry 0 is the overflow colour,
 * entries 1 to 999 follow a hue ramp and every later entry holds a flat fill colour. SetBuffer
 * converts one source frame into the bitmap and resets both buffers afterwards, even when
 * conversion throws.
 */
using System;
using System.Runtime.InteropServices;
using cytaRia.Imaging;

internal sealed partial class HeatmapPalette : IImageSource
{
  private readonly int frameCount;
  private readonly BitmapProvider bitmap;
  /// <summary>
  /// 8192 entries match a 16-bit sample shifted right by 3, whose largest value is 8191.
  /// </summary>
  private static readonly uint[] palette;

  public HeatmapPalette(IVideoConfig config)
  {
    this.frameCount = config.GetFrameCount();
    this.bitmap = new BitmapProvider(config.GetWidth(), config.GetHeight(), BitmapFormat.Bgr32);
  }

  static HeatmapPalette()
  {
    HeatmapPalette.palette = new uint[8192];
    HeatmapPalette.palette[0] = HeatmapPalette.Rgb.Overflow.ToPacked();
    for (int index = 1; index < 1000; ++index)
    {
      // Each entry covers 8 sample units, so level runs from 0.008 to 7.992.
      double level = index * 8.0 / 1000.0;
      double shifted = level - 2.9;
      if (shifted > 0.0)
        shifted /= 1.3;
      if (shifted > 1.1)
        shifted = 1.1 + (shifted - 1.1) / 1.3;
      // Examples: index 100 gives level 0.8, shifted -2.1 and hue 154; index 999 reaches about
      // 476, which wraps once to about 116.
      double hue = 280.0 + shifted * 120.0 / 2.0;
      if (hue > 360.0)
        hue -= 360.0;
      // Saturation rises from about 0.44 at the lowest level and is capped at 1 from level 2.8 up.
      double saturation = Math.Min(1.0, 0.6 + (level - 0.8) * 0.4 / 2.0);
      // Brightness ripples between 0.86 and 1, clipped at 1 over the positive half of each wave.
      double brightness = Math.Min(1.0, 0.93 + 0.07 * Math.Sin(shifted * 4.0 * Math.PI));
      HeatmapPalette.palette[index] = HeatmapPalette.Rgb.FromHsv(hue, saturation, brightness).ToPacked();
    }
    for (int index = 1000; index < HeatmapPalette.palette.Length; ++index)
      HeatmapPalette.palette[index] = HeatmapPalette.Rgb.Fill.ToPacked();
  }

  public IFrameBuffer GetFrame() => new LockedByteSource(this.frameCount);

  public BitmapFormat GetFormat() => this.bitmap.GetInfo().Format;

  public IImageFrame GetInfo() => this.bitmap;

  public void SetBuffer(IFrameBuffer sourceData)
  {
    byte[] source = sourceData.GetData();
    try
    {
      byte[] target = this.bitmap.GetData();
      try
      {
        this.ConvertToBgr32(source, target);
      }
      finally
      {
        // Both resets run even if conversion throws, the bitmap's before the source's.
        this.bitmap.Reset();
      }
    }
    finally
    {
      sourceData.Reset();
    }
  }

  /// <summary>
  /// Each 16-bit depth sample, shifted down to its 13-bit palette index, becomes one Bgr32 pixel of
  /// the palette colour.
  /// </summary>
  private void ConvertToBgr32(byte[] source, byte[] target)
  {
    // The pixel count comes from the target, so the source must hold at least 2 bytes for every 4
    // target bytes; samples are read in machine byte order.
    for (int pixel = 0; pixel < target.Length / 4; ++pixel)
    {
      // For example, sample 4000 selects entry 500.
      uint color = HeatmapPalette.palette[BitConverter.ToUInt16(source, pixel * 2) >> 3];
      // The packed colour holds blue in its low byte, then green and red, matching Bgr32 byte
      // order; the fourth byte is written as 0.
      target[pixel * 4] = (byte) color;
      target[pixel * 4 + 1] = (byte) (color >> 8);
      target[pixel * 4 + 2] = (byte) (color >> 16);
      target[pixel * 4 + 3] = 0;
    }
  }

  public static uint[] CopyPalette(out ushort minValue, out ushort maxValue)
  {
    minValue = 0;
    // Entry i covers samples 8i to 8i+7, so 8000 is the first sample that maps to entry 1000, the
    // first fill entry, which is the last one copied.
    maxValue = 8000;
    uint[] dest = new uint[1001];
    Array.Copy(palette, dest, dest.Length);
    return dest;
  }

  /// <summary>
  /// Pack 1 keeps this struct at four bytes in blue, green, red, spare order.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  private struct Rgb
  {
    public byte Blue;
    public byte Green;
    public byte Red;
    private byte reserved;
    public static readonly HeatmapPalette.Rgb Black = new HeatmapPalette.Rgb();
    public static readonly HeatmapPalette.Rgb Fill = new HeatmapPalette.Rgb()
    {
      Red = 1,
      Green = 254,
      Blue = 2
    };
    public static readonly HeatmapPalette.Rgb Overflow = new HeatmapPalette.Rgb()
    {
      Red = byte.MaxValue /*0xFF*/,
      Green = byte.MaxValue /*0xFF*/,
      Blue = 0
    };

    public static HeatmapPalette.Rgb FromHsv(double hue, double saturation, double value)
    {
      // The hue picks one of six 60-degree sectors and fraction is its position within it.
      // Example: hue 90 at full saturation and value gives sector 1 and fraction 0.5, so red 0.5,
      // green 1 and blue 0, stored as 128, 255 and 0.
      double sector = hue / 60.0;
      int sectorFloor = (int) Math.Floor(sector);
      // Hue 360 wraps to sector 0; a negative hue gives a negative index and falls to the default
      // black.
      int sectorIndex = sectorFloor % 6;
      double fraction = sector - sectorFloor;
      double low = value * (1.0 - saturation);
      double falling = value * (1.0 - fraction * saturation);
      double rising = value * (1.0 - (1.0 - fraction) * saturation);
      double red;
      double green;
      double blue;
      switch (sectorIndex)
      {
        case 0:
          red = value;
          green = rising;
          blue = low;
          break;
        case 1:
          red = falling;
          green = value;
          blue = low;
          break;
        case 2:
          red = low;
          green = value;
          blue = rising;
          break;
        case 3:
          red = low;
          green = falling;
          blue = value;
          break;
        case 4:
          red = rising;
          green = low;
          blue = value;
          break;
        case 5:
          red = value;
          green = low;
          blue = falling;
          break;
        default:
          red = 0.0;
          green = 0.0;
          blue = 0.0;
          break;
      }
      HeatmapPalette.Rgb result = new HeatmapPalette.Rgb();
      result.Red = HeatmapPalette.Rgb.ToByte(red);
      result.Green = HeatmapPalette.Rgb.ToByte(green);
      result.Blue = HeatmapPalette.Rgb.ToByte(blue);
      return result;
    }

    public uint ToPacked()
    {
      // The spare byte is ignored, so the top byte of the result is always 0.
      return Blue + ((uint) this.Green << 8) + ((uint) this.Red << 16 /*0x10*/);
    }

    private static byte ToByte(double value)
    {
      // Math.Round rounds halves to even, and the result is clamped to 0 through 255.
      return (byte) Math.Min(byte.MaxValue, Math.Max(0, (int) Math.Round(255.0 * value)));
    }
  }
}
