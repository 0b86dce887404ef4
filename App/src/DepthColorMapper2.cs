/// <summary>
/// Maps depth-image pixels to color-image pixels through the K4AdotNet calibration held by the base
/// class. A depth point is first normalized by the first camera and, if a rotator is set,
/// inverse-rotated. It is then scaled to the depth resolution, converted with Convert2DTo2D at the
/// given depth, divided by the color resolution, rotated forward and denormalized by the second
/// camera. A short depth of zero or less, or a double depth below 1, is replaced with 2000 first.
/// On failure, the integer overload returns false with both outputs set to int.MinValue, and the
/// double overload sets both outputs to NaN.
/// </summary>
internal sealed class DepthColorMapper2 : CalibrationBase, velveMex.IDepthToColorMapper, velveMex.ISubpixelDepthToColorMapper
{
	private readonly velveMex.ICoordinatesRotator rotator;
	public DepthColorMapper2(velveMex.SensorCameraInfo depthCamera, velveMex.SensorCameraInfo colorCamera, byte[] calibrationData, velveMex.ICoordinatesRotator rotator) : base(depthCamera, colorCamera, calibrationData)
	{
		this.rotator = rotator;
	}
	private K4AdotNet.Float2 ToDepthPoint(double x, double y)
	{
		double num = FirstCamera.SubpixelNormalizeX(x);
		double num2 = FirstCamera.SubpixelNormalizeY(y);
		if (this.rotator != null)
		{
			var rotated = this.rotator.Inverse.Rotate(num, num2);
			num = rotated.Item1;
			num2 = rotated.Item2;
		}
		double depthX = num * Calibration.DepthCameraCalibration.ResolutionWidth;
		double depthY = num2 * Calibration.DepthCameraCalibration.ResolutionHeight;
		return new K4AdotNet.Float2((float)depthX, (float)depthY);
	}
	private void FromColorPoint(K4AdotNet.Float2 point, out double x, out double y)
	{
		double num = point.X / (double)Calibration.ColorCameraCalibration.ResolutionWidth;
		double num2 = point.Y / (double)Calibration.ColorCameraCalibration.ResolutionHeight;
		if (this.rotator != null)
		{
			var rotated = this.rotator.Rotate(num, num2);
			num = rotated.Item1;
			num2 = rotated.Item2;
		}
		x = SecondCamera.SubpixelDenormalizeX(num);
		y = SecondCamera.SubpixelDenormalizeY(num2);
	}
	private void FromColorPoint(K4AdotNet.Float2 point, out int x, out int y)
	{
		FromColorPoint(point, out double subpixelX, out double subpixelY);
		x = (int)System.Math.Round(subpixelX);
		y = (int)System.Math.Round(subpixelY);
	}
	public bool Map(int depthX, int depthY, short depth, out int colorX, out int colorY)
	{
		if (depth <= 0)
		{
			depth = 2000;
		}
		K4AdotNet.Float2 source = ToDepthPoint(depthX, depthY);
		K4AdotNet.Float2? colorPoint = Calibration.Convert2DTo2D(source, depth, K4AdotNet.Sensor.CalibrationGeometry.Depth, K4AdotNet.Sensor.CalibrationGeometry.Color);
		if (!colorPoint.HasValue)
		{
			colorY = (colorX = int.MinValue);
			return false;
		}
		FromColorPoint(colorPoint.Value, out colorX, out colorY);
		return true;
	}
	public void Map(double depthX, double depthY, double depth, out double colorX, out double colorY)
	{
		if (depth < 1)
		{
			depth = 2000.0;
		}
		K4AdotNet.Float2 source = ToDepthPoint(depthX, depthY);
		K4AdotNet.Float2? colorPoint = Calibration.Convert2DTo2D(source, (float)depth, K4AdotNet.Sensor.CalibrationGeometry.Depth, K4AdotNet.Sensor.CalibrationGeometry.Color);
		if (colorPoint.HasValue)
		{
			FromColorPoint(colorPoint.Value, out colorX, out colorY);
		}
		else
		{
			colorY = (colorX = double.NaN);
		}
	}
}
