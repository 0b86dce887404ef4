/*
 * Chooses between calibration-driven and approximate mappers for converting between depth and
 * color images. Each factory method except CreateDeviceColorMapper first replaces a null
 * approximation with DepthToColorApproximation.Default. Each then asks CanUseSpecCalibration
 * whether the approximation's calibration data may be used. If it can, the method builds a mapper
 * from SpecCalibrationData and CoordinatesRotator; otherwise it falls back to an approximate
 * mapper. The color-to-depth fallbacks receive the inverted approximation, and the depth-to-color
 * fallbacks receive it unchanged.
 */
using velveMex;
using cytaRia;
using SharpDX.Toolkit.Graphics;

internal static class ColorMapperFactory
{
	/// <summary>
	/// All five checks must pass: a non-null approximation, the AzureKinect data kind, calibration
	/// data accepted by CalibrationBase, a 64-bit process, and the OS version check. If any one
	/// fails, the callers take their approximate path, or return null in the device case.
	/// </summary>
	private static bool CanUseSpecCalibration(IDepthToColorApproximation approximation)
	{
		return approximation != null && approximation.SpecCalibrationDataKind == SpecCalibrationDataKind.AzureKinect && CalibrationBase.IsValidCalibrationData(approximation.SpecCalibrationData) && System.Environment.Is64BitProcess && System.Environment.OSVersion.IsWindows8_1OrHigher();
	}

	public static IColorToDepthMapper CreateColorToDepthMapper(SensorCameraInfo sourceCamera, SensorCameraInfo targetCamera, IDepthToColorApproximation approximation)
	{
		if (approximation == null)
		{
			approximation = DepthToColorApproximation.Default;
		}
		if (CanUseSpecCalibration(approximation))
		{
			// ColorToDepthMapper is returned both here and as an ISubpixelColorToDepthMapper, so
			// it implements both interfaces.
			return new ColorToDepthMapper(sourceCamera, targetCamera, approximation.SpecCalibrationData, approximation.CoordinatesRotator);
		}
		// The approximation is inverted before use here, while the depth-to-color fallbacks below
		// pass it unchanged.
		return new ApproximateColorToDepthMapper(sourceCamera, targetCamera, DepthToColorApproximationExtensions.Invert(approximation));
	}

	public static ISubpixelColorToDepthMapper CreateSubpixelColorToDepthMapper(SensorCameraInfo sourceCamera, SensorCameraInfo targetCamera, IDepthToColorApproximation approximation)
	{
		if (approximation == null)
		{
			approximation = DepthToColorApproximation.Default;
		}
		if (CanUseSpecCalibration(approximation))
		{
			return new ColorToDepthMapper(sourceCamera, targetCamera, approximation.SpecCalibrationData, approximation.CoordinatesRotator);
		}
		return new ApproximateColorToDepthMapper(sourceCamera, targetCamera, DepthToColorApproximationExtensions.Invert(approximation));
	}

	/// <summary>
	/// Null is not replaced with a default here, so a null approximation fails the check and the
	/// method returns null. Callers must handle a null mapper whenever calibration cannot be used.
	/// </summary>
	public static IDepthMapper CreateDeviceColorMapper(GraphicsDevice device, IDepthToColorApproximation approximation)
	{
		if (CanUseSpecCalibration(approximation))
		{
			return new DepthColorMapper(device, approximation);
		}
		return null;
	}

	public static IDepthToColorMapper CreateDepthToColorMapper(SensorCameraInfo sourceCamera, SensorCameraInfo targetCamera, IDepthToColorApproximation approximation)
	{
		if (approximation == null)
		{
			approximation = DepthToColorApproximation.Default;
		}
		if (CanUseSpecCalibration(approximation))
		{
			return new DepthColorMapper2(sourceCamera, targetCamera, approximation.SpecCalibrationData, approximation.CoordinatesRotator);
		}
		return new ApproximateDepthToColorMapper(sourceCamera, targetCamera, approximation);
	}

	public static ISubpixelDepthToColorMapper CreateSubpixelDepthToColorMapper(SensorCameraInfo sourceCamera, SensorCameraInfo targetCamera, IDepthToColorApproximation approximation)
	{
		if (approximation == null)
		{
			approximation = DepthToColorApproximation.Default;
		}
		if (CanUseSpecCalibration(approximation))
		{
			return new DepthColorMapper2(sourceCamera, targetCamera, approximation.SpecCalibrationData, approximation.CoordinatesRotator);
		}
		return new ApproximateDepthToColorMapper(sourceCamera, targetCamera, approximation);
	}
}
