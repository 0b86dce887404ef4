/*
 * Converts WPF device-independent sizes, points and lengths to device pixels and back, using the
 * transform reported for a temporary window. The static constructor reads the scale matrix once
 * and caches it together with its inverse, so every conversion in the process uses the same
 * factors.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Interop;

namespace zensaNix
{
  /// <summary>
  /// The class defines methods and properties that help to create high resolution 
  /// consistent WPF UI.
  /// </summary>
  public static class DpiHelper
  {
    public const double STANDARD_DPI = 96.0;

    private static readonly Matrix toDevice;
    private static readonly Matrix fromDevice;

    static DpiHelper()
    {
      using (HwndSource source = new HwndSource(new HwndSourceParameters()))
        toDevice = source.CompositionTarget.TransformToDevice;

      // Matrix is a struct, so this assignment copies it and Invert changes only fromDevice.
      fromDevice = toDevice;
      fromDevice.Invert();
    }


    public static Size SizeToDevice(Size wpfSize, bool rounded = true)
    {
      return rounded 
        ? new Size(WidthToPixels(wpfSize.Width), HeightToPixels(wpfSize.Height))
        : new Size(WidthToDevice(wpfSize.Width), HeightToDevice(wpfSize.Height));
    }

    public static Point PointToDevice(Point wpfPoint, bool rounded = true)
    {
      return rounded
        ? new Point(WidthToPixels(wpfPoint.X), HeightToPixels(wpfPoint.Y))
        : new Point(WidthToDevice(wpfPoint.X), HeightToDevice(wpfPoint.Y));
    }

    public static double WidthToDevice(double wpfWidth)
    {
      // M11 is the horizontal scale; at 144 DPI it is 1.5, so a width of 100 units becomes 150.0.
      return toDevice.M11 * wpfWidth;
    }

    public static int WidthToPixels(double wpfWidth)
    {
      // Math.Round rounds midpoints to even: at scale 1.5, a width of 10.3 units gives 15.45 and
      // then 15, and a device value of 2.5 gives 2.
      return (int)Math.Round(WidthToDevice(wpfWidth));
    }

    public static double HeightToDevice(double wpfHeight)
    {
      return toDevice.M22 * wpfHeight;
    }

    public static int HeightToPixels(double wpfHeight)
    {
      return (int)Math.Round(HeightToDevice(wpfHeight));
    }

    public static Size SizeFromDevice(Size deviceSize)
    {
      return new Size(WidthFromDevice(deviceSize.Width), HeightFromDevice(deviceSize.Height)); 
    }

    public static Point PointFromDevice(Point devicePoint)
    {
      return new Point(WidthFromDevice(devicePoint.X), HeightFromDevice(devicePoint.Y));
    }

    public static double WidthFromDevice(double pixelWidth)
    {
      // Multiplies by the inverse scale, so at scale 1.5 a 150-pixel width maps back to 100 units.
      return fromDevice.M11 * pixelWidth;
    }

    public static double HeightFromDevice(double pixelHeight)
    {
      return fromDevice.M22 * pixelHeight;
    }
  }
}
