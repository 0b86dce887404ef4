/*
 * Maps color-image pixel coordinates to depth-image pixel coordinates through K4AdotNet's
 * Convert2DTo2D. A color pixel is first subpixel-normalized with SecondCamera, optionally passed
 * through the rotator's inverse, and scaled to the color resolution. The converted point is
 * divided by the depth resolution, passed through the forward rotation, and denormalized with
 * FirstCamera. The int overload rounds its result and reports failure as int.MinValue. The double
 * overload reports failure as NaN. A missing depth falls back to 2000 (millimeters in the K4A
 * API).
 */
using System;
using velveMex;
using K4AdotNet.Sensor;

internal sealed class ColorToDepthMapper : CalibrationBase, velveMex.IColorToDepthMapper, velveMex.ISubpixelColorToDepthMapper
{
    //========================================================================
    // Fields
    private readonly velveMex.ICoordinatesRotator rotator;

    //========================================================================
    // Constructors
    public ColorToDepthMapper(velveMex.SensorCameraInfo firstCamera, velveMex.SensorCameraInfo secondCamera, byte[] calibrationData, velveMex.ICoordinatesRotator rotator)
        : base(firstCamera, secondCamera, calibrationData)
    {
        this.rotator = rotator;
    }

    //========================================================================
    // Methods
    private K4AdotNet.Float2 ToColorPixel(double x, double y)
    {
        // The rotator is optional. When it is null, normalized coordinates go straight to the
        // color resolution scaling.
        double normalizedX = this.SecondCamera.SubpixelNormalizeX(x);
        double normalizedY = this.SecondCamera.SubpixelNormalizeY(y);
        if (this.rotator != null)
        {
            (double, double) valueTuple = this.rotator.Inverse.Rotate(normalizedX, normalizedY);
            double num = valueTuple.Item1;
            normalizedY = valueTuple.Item2;
            normalizedX = num;
        }
        double num2 = normalizedX * this.Calibration.ColorCameraCalibration.ResolutionWidth;
        double num3 = normalizedY * this.Calibration.ColorCameraCalibration.ResolutionHeight;
        return new K4AdotNet.Float2((float)num2, (float)num3);
    }

    private void ToDepthPixel(K4AdotNet.Float2 point, out double x, out double y)
    {
        // Dividing by the depth resolution turns the calibrated point into fractions, so the
        // rotation and FirstCamera's denormalization work in the same normalized space used on the
        // color side.
        double num = point.X / (double)this.Calibration.DepthCameraCalibration.ResolutionWidth;
        double num2 = point.Y / (double)this.Calibration.DepthCameraCalibration.ResolutionHeight;
        if (this.rotator != null)
        {
            (double, double) valueTuple = this.rotator.Rotate(num, num2);
            double num3 = valueTuple.Item1;
            num2 = valueTuple.Item2;
            num = num3;
        }
        x = this.FirstCamera.SubpixelDenormalizeX(num);
        y = this.FirstCamera.SubpixelDenormalizeY(num2);
    }

    private void ToDepthPixel(K4AdotNet.Float2 point, out int x, out int y)
    {
        double num, num2;
        this.ToDepthPixel(point, out num, out num2);
        // Math.Round rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4.
        x = (int)Math.Round(num);
        y = (int)Math.Round(num2);
    }

    public void Map(int colorX, int colorY, short depth, out int depthX, out int depthY)
    {
        if (depth <= 0)
        {
            // A zero or negative depth sample is treated as unknown and replaced with 2000 so the
            // conversion can still produce a point.
            depth = 2000;
        }
        K4AdotNet.Float2? @float = this.Calibration.Convert2DTo2D(this.ToColorPixel(colorX, colorY), depth, CalibrationGeometry.Color, CalibrationGeometry.Depth);
        if (@float.HasValue)
        {
            this.ToDepthPixel(@float.Value, out depthX, out depthY);
            return;
        }
        // A null result from Convert2DTo2D means the point has no valid depth-camera position, and
        // the chained assignment marks both outputs.
        depthX = (depthY = int.MinValue);
    }

    public void Map(double colorX, double colorY, double depth, out double depthX, out double depthY)
    {
        // Any depth under 1.0 counts as unknown, not just zero. For example, 0.5 also becomes
        // 2000.
        if (depth < 1.0)
        {
            depth = 2000.0;
        }
        K4AdotNet.Float2? @float = this.Calibration.Convert2DTo2D(this.ToColorPixel(colorX, colorY), (float)depth, CalibrationGeometry.Color, CalibrationGeometry.Depth);
        if (@float.HasValue)
        {
            this.ToDepthPixel(@float.Value, out depthX, out depthY);
            return;
        }
        depthX = (depthY = double.NaN);
    }
}
