/*
 * Converts between the depth sensor's pixel grid, the color camera's pixel grid and 3D camera
 * space. The constructor reads sizes and lens values from the depth and color sources, then picks
 * one projector: CalibrationProjector when the depth-to-color approximation carries valid Azure
 * Kinect calibration data, TableProjector otherwise. GetColorCoordinates copies a texture's floats
 * into a pooled array and wraps it in the tracker for the same case (ImageDepthMapper or
 * DepthSampler). Disposing the tracker hands the array back to a pool that holds it only weakly.
 */
using System;
using System.Collections.Concurrent;
using velveMex;
using K4AdotNet.Sensor;
using SharpDX;
using SharpDX.Toolkit.Graphics;

sealed partial class DepthMapper : IDepthSensorInfo
{
	/// <summary>
	/// Depth-to-color approximation from the depth source, or the default one. It feeds
	/// ToCalibration, and TableProjector uses both it and its inverse.
	/// </summary>
	private readonly IDepthToColorApproximation _colorToDepth;
	/// <summary>
	/// Set only when ToCalibration succeeds; whether it is null decides both the projector type and
	/// the tracker type.
	/// </summary>
	private readonly Calibration? _calibration;
	private readonly SpecDepthSensorModel _depthSensorModel;
	private readonly int _depthImageWidth;
	private readonly int _depthImageHeight;
	/// <summary>
	/// Returned by GetFocalLength; ProjectionParams treats each component as a full angle in
	/// degrees.
	/// </summary>
	private readonly Vector2 _depthImageFov;
	private readonly int _colorImageWidth;
	private readonly int _colorImageHeight;
	/// <summary>
	/// Returned by GetPrincipalPoint and used as the angle pair of TableProjector's color
	/// ProjectionParams.
	/// </summary>
	private readonly Vector2 _colorImageFov;
	private readonly IDepthToCameraSpaceTable _depthToCameraSpaceTable;
	private readonly IScreenProjection _projection;

	/// <summary>
	/// Пул массивов <see cref="float"/> для хранения глубин в пикселах.
	/// </summary>
	private readonly ConcurrentBag<WeakReference<float[]>>
		_depthPixelArrays = new ConcurrentBag<WeakReference<float[]>>();


	/// <summary>
	/// Assignment order matters: the table fallback reads the depth size and focal pair, and both
	/// projectors read the color fields and _colorToDepth through this during construction.
	/// </summary>
	public DepthMapper(string cameraModel, IVideoConfig aColor, IDepthCalibrationSource aDepth)
	{
		_depthSensorModel = DepthSensorsSpecifity.GetSpecModel(cameraModel);

		_depthImageWidth = aDepth.GetWidth();
		_depthImageHeight = aDepth.GetHeight();
		_depthImageFov = new Vector2((float)aDepth.GetFocalLength().Value, (float)aDepth.GetDistortion().Value);

		// With no table from the source, one is built from the depth size and focal pair already
		// stored above.
		var dtscTmp = aDepth.GetCameraSpaceTable();
		if (dtscTmp == null)
			dtscTmp = new DepthToCameraSpaceTable(
				GetDepthWidth(), GetDepthHeight(),
				GetFocalLength().X, GetFocalLength().Y);
		_depthToCameraSpaceTable = dtscTmp;

		_colorToDepth = aDepth.GetDepthToColor() ?? DepthToColorApproximation.Default;
		_calibration = ToCalibration(_colorToDepth);

		_colorImageWidth = aColor.GetWidth();
		_colorImageHeight = aColor.GetHeight();
		_colorImageFov = new Vector2((float)aColor.GetFocalLength().Value, (float)aColor.GetDistortion().Value);

		// CalibrationProjector also builds its own TableProjector from this, so every field must
		// be assigned first.
		if (_calibration == null)
			_projection = new TableProjector(this);
		else
		{
			var calib = _calibration.Value;
			_projection = new CalibrationProjector(in calib, this);
		}
	}

	public SpecDepthSensorModel GetModel() => _depthSensorModel;

	/// <summary>
	/// The factory calibration, when the approximation carries valid Azure Kinect calibration data;
	/// otherwise null.
	/// </summary>
	private static Calibration? ToCalibration(IDepthToColorApproximation approximation)
	{
		// Returns null unless the kind is AzureKinect and the data passes the validity check;
		// conversion is attempted only after both hold.
		if (approximation.SpecCalibrationDataKind != SpecCalibrationDataKind.AzureKinect || !CalibrationBase.IsValidCalibrationData(approximation.SpecCalibrationData))
			return null;
		CalibrationBase.Convert(approximation.SpecCalibrationData, out Calibration calibration);
		return calibration;
	}

	public int GetDepthWidth() => _depthImageWidth;

	public int GetDepthHeight() => _depthImageHeight;

	public Vector2 GetFocalLength() => _depthImageFov;

	public int GetColorWidth() => _colorImageWidth;

	public int GetColorHeight() => _colorImageHeight;

	public Vector2 GetPrincipalPoint() => _colorImageFov;

	public IDepthToCameraSpaceTable GetCameraSpaceTable() => _depthToCameraSpaceTable;

	public IScreenProjection GetCalibrationInfo() => _projection;


	/// <summary>
	/// Fills a borrowed depth-sized array from the texture. The caller should dispose the returned
	/// tracker so the array goes back to the pool; an undisposed tracker's array is simply never
	/// reused.
	/// </summary>
	public IPointTracker GetColorCoordinates(Texture2DBase colorImageTexture)
	{
		var data = BorrowDepthArray();
		colorImageTexture.GetData(data, 0, 0);

		return _calibration == null ? new DepthSampler(this, data) : new ImageDepthMapper(this, data);
	}


	#region Dealing with an array of depths with pooling

	/// <summary>
	/// Pops entries until one still has a live array; entries whose arrays were collected are
	/// dropped. If the bag runs dry, a new width×height array is allocated. Reused arrays are not
	/// cleared here.
	/// </summary>
	private float[] BorrowDepthArray()
	{
		while (_depthPixelArrays.TryTake(out var wr))
		{
			if (wr.TryGetTarget(out var result))
				return result;
		}

		return new float[GetDepthHeight() * GetDepthWidth()];
	}

	/// <summary>
	/// Only a weak reference is kept, so a pooled array can be collected before the next borrow.
	/// Returning the same array twice adds two entries, so two later borrowers could get the same
	/// array.
	/// </summary>
	private void ReturnDepthArray(float[] data)
	{
		_depthPixelArrays.Add(new WeakReference<float[]>(data));
	}

	#endregion

	#region Auxiliary methods

	/// <summary>
	/// Indexes the depth grid with colorPoint directly, rounding to the nearest pixel with
	/// Math.Round's default to-even rule, so 2.5 becomes 2. For example, (10.4, 3.6) on a 640-wide
	/// grid gives x=10, y=4 and index 2570. Null is returned off the grid, or when the value is not
	/// strictly between DefaultThreshold() and DefaultScale.
	/// </summary>
	private float? ReadDepth(float[] aDepthPixels, Vector2 colorPoint)
	{
		int x = (int)Math.Round(colorPoint.X);
		if (x < 0 || x >= GetDepthWidth()) return null;
		int y = (int)Math.Round(colorPoint.Y);
		if (y < 0 || y >= GetDepthHeight()) return null;

		var idPixel = x + y * GetDepthWidth();
		var depth = aDepthPixels[idPixel];
		if (depth > TextureShiftWriter.DefaultThreshold() && depth < TextureShiftWriter.DefaultScale)
			return depth;
		return null;
	}

	#endregion


	#region Nested types

	/// <summary>
	/// Tracker used when no calibration exists, so GetCalibrationInfo here is always a
	/// TableProjector.
	/// </summary>
	sealed class DepthSampler : IPointTracker, IDisposable
	{
		private readonly DepthMapper _a;
		private readonly float[] _depthPixels;

		public DepthSampler(DepthMapper a, float[] depthPixels)
		{
			_a = a;
			_depthPixels = depthPixels;
		}

		public void Dispose()
		{
			_a.ReturnDepthArray(_depthPixels);
		}

		public IDepthSensorInfo GetTrackingSession() => _a;

		public float? MeasureDepth(Vector2 aPoint) => _a.ReadDepth(_depthPixels, aPoint);

		public Vector3? TryUnproject(Vector2 aPoint)
		{
			var depth = MeasureDepth(aPoint);
			if (!depth.HasValue)
				return null;
			return _a.GetCalibrationInfo().TryUnprojectScreen(aPoint, depth.Value);
		}

		/// <summary>
		/// Maps a depth-grid point to the color grid, using the depth measured at that same point.
		/// </summary>
		public Vector2? TrackPointSmoothed(Vector2 aPoint)
		{
			var depth = MeasureDepth(aPoint);
			if (!depth.HasValue)
				return null;
			return _a.GetCalibrationInfo().TryOffsetPoint(aPoint, depth.Value);
		}

		/// <summary>
		/// Finds the depth-grid point for a color point by search. The search tries depths from 0.3
		/// to 6, maps the color point to a candidate with TryScalePoint, maps the candidate back
		/// with its measured depth, and keeps the candidate whose round trip lands closest to the
		/// input. The step grows 5% before each increment: 0.3, then 0.3525, then about 0.4076.
		/// Null means no candidate survived both mappings.
		/// </summary>
		public Vector2? TrackPoint(Vector2 aPoint)
		{
			Vector2? best = null;
			var bestDistance = float.MaxValue;
			var step = 0.05f;
			for (var depth = 0.3f; depth <= 6f; depth += step)
			{
				step *= 1.05f;
				var candidate = _a.GetCalibrationInfo().TryScalePoint(aPoint, depth);
				if (!candidate.HasValue)
					continue;
				var back = TrackPointSmoothed(candidate.Value);
				if (!back.HasValue)
					continue;
				var distance = (back.Value - aPoint).LengthSquared();
				if (distance < bestDistance)
				{
					best = candidate;
					bestDistance = distance;
				}
			}
			return best;
		}
	}

	sealed partial class ImageDepthMapper : IPointTracker, IDisposable
	{
		private readonly DepthMapper _a;
		private readonly float[] _depthPixels;
		private readonly K4AdotNet.Sensor.Image _depthImage;

		public ImageDepthMapper(DepthMapper a, float[] depthPixels)
		{
			_a = a;
			_depthPixels = depthPixels;
			_depthImage = new K4AdotNet.Sensor.Image(ImageFormat.Depth16, a.GetDepthWidth(), a.GetDepthHeight());
			FillDepthImage();
		}

		public void Dispose()
		{
			_depthImage.Dispose();
			_a.ReturnDepthArray(_depthPixels);
		}

		public IDepthSensorInfo GetTrackingSession() => _a;

		/// <summary>
		/// Depth16 holds whole millimetres; depths outside the valid range (see ReadDepth) are
		/// written as 0, no reading.
		/// </summary>
		private void FillDepthImage()
		{
			// Only valid depths are written, as rounded millimetres; for example 1.5 becomes 1500.
			// Invalid pixels stay at the array's default 0.
			var depthMm = new short[_depthPixels.Length];
			for (int i = 0; i < depthMm.Length; i++)
			{
				var depth = _depthPixels[i];
				if (depth > TextureShiftWriter.DefaultThreshold() && depth < TextureShiftWriter.DefaultScale)
					depthMm[i] = (short)Math.Round(depth * 1000f);
			}
			_depthImage.CopyFrom(depthMm);
		}

		/// <summary>
		/// Relies on _calibration being set, which holds because this type is created only in that
		/// case. The conversion consults _depthImage for depths.
		/// </summary>
		public Vector2? TrackPoint(Vector2 aPoint) =>
			VectorConversions2.ToNullableVector2(_a._calibration.Value.ConvertColor2DToDepth2D(
				VectorConversions2.ToFloat2(aPoint), _depthImage));

		public Vector2? TrackPointSmoothed(Vector2 aPoint)
		{
			var depth = MeasureDepth(aPoint);
			if (!depth.HasValue)
				return null;
			// Calibration conversions take integer millimetres; for example 0.8 becomes 800.
			var depthMm = (int)Math.Round(depth.Value * 1000f);
			return VectorConversions2.ToNullableVector2(_a._calibration.Value.Convert2DTo2D(
				VectorConversions2.ToFloat2(aPoint), depthMm, CalibrationGeometry.Depth, CalibrationGeometry.Color));
		}

		public float? MeasureDepth(Vector2 aPoint) => _a.ReadDepth(_depthPixels, aPoint);

		public Vector3? TryUnproject(Vector2 aPoint)
		{
			var depth = MeasureDepth(aPoint);
			if (!depth.HasValue)
				return null;
			var depthMm = (int)Math.Round(depth.Value * 1000f);
			// Depth is both the source and target geometry, so the result lies in depth camera
			// space.
			return VectorConversions2.ToNullableVector3(_a._calibration.Value.Convert2DTo3D(
				VectorConversions2.ToFloat2(aPoint), depthMm, CalibrationGeometry.Depth, CalibrationGeometry.Depth));
		}
	}

	/// <summary>
	/// Delegates almost every mapping to the factory calibration, scaling depths given in metres by
	/// 1000 to millimetres. TryProjectToScreen is the exception and goes through the table-based
	/// projector.
	/// </summary>
	sealed class CalibrationProjector : IScreenProjection
	{
		private readonly Calibration _calibration;
		private readonly TableProjector _tableProjector;

		public CalibrationProjector(in Calibration aCalibration, DepthMapper a)
		{
			_calibration = aCalibration;
			_tableProjector = new TableProjector(a);
		}

		public Vector2? TryProjectToScreen(Vector3 aPointInSpace) =>
			_tableProjector.TryProjectToScreen(aPointInSpace);

		/// <summary>
		/// A depth-camera 3D point becomes a color-image pixel.
		/// </summary>
		public Vector2? TryProjectToViewport(Vector3 aPointInSpace) =>
			VectorConversions2.ToNullableVector2(_calibration.Convert3DTo2D(VectorConversions2.ToFloat3(aPointInSpace),
				CalibrationGeometry.Depth, CalibrationGeometry.Color));

		public Vector3? TryUnprojectScreen(Vector2 aCoordsInDepth, float aDepth) =>
			VectorConversions2.ToNullableVector3(_calibration.Convert2DTo3D(VectorConversions2.ToFloat2(aCoordsInDepth),
				aDepth * 1000f, CalibrationGeometry.Depth, CalibrationGeometry.Depth));

		public Vector3? TryUnprojectDepth(Vector2 aCoordsInColor, float aDepth) =>
			VectorConversions2.ToNullableVector3(_calibration.Convert2DTo3D(VectorConversions2.ToFloat2(aCoordsInColor),
				aDepth * 1000f, CalibrationGeometry.Color, CalibrationGeometry.Color));

		/// <summary>
		/// Color camera space to depth camera space; UnprojectPoint below is the reverse.
		/// </summary>
		public Vector3 ProjectPoint(Vector3 aPointInColorSpace) =>
			VectorConversions2.ToVector3(_calibration.Convert3DTo3D(VectorConversions2.ToFloat3(aPointInColorSpace),
				CalibrationGeometry.Color, CalibrationGeometry.Depth));

		public Vector3 UnprojectPoint(Vector3 aPointInSpace) =>
			VectorConversions2.ToVector3(_calibration.Convert3DTo3D(VectorConversions2.ToFloat3(aPointInSpace),
				CalibrationGeometry.Depth, CalibrationGeometry.Color));

		public Vector2? TryOffsetPoint(Vector2 aCoordsInDepth, float aDepth) =>
			VectorConversions2.ToNullableVector2(_calibration.Convert2DTo2D(VectorConversions2.ToFloat2(aCoordsInDepth),
				aDepth * 1000f, CalibrationGeometry.Depth, CalibrationGeometry.Color));

		public Vector2? TryScalePoint(Vector2 aCoordsInColor, float aDepth) =>
			VectorConversions2.ToNullableVector2(_calibration.Convert2DTo2D(VectorConversions2.ToFloat2(aCoordsInColor),
				aDepth * 1000f, CalibrationGeometry.Color, CalibrationGeometry.Depth));
	}

	/// <summary>
	/// Maps with a pinhole model plus approximation polynomials. Pixels are normalized by dividing
	/// by width and height. _a._colorToDepth maps normalized depth coordinates plus depth to
	/// normalized color coordinates, and its inverse maps the other way.
	/// </summary>
	sealed class TableProjector : IScreenProjection
	{
		private readonly DepthMapper _a;

		private readonly IColorToDepthApproximation _colorToDepth;
		private readonly IInternalCalibrationParameters _depthParametersInternal;
		private readonly IDepthCorrectionShiftsTable _depthCorrectionShifts;
		private readonly ProjectionParams _depth;
		private readonly ProjectionParams _color;

		public TableProjector(DepthMapper a)
		{
			_a = a;

			_colorToDepth = _a._colorToDepth.Invert();
			// These internal parameters supply the color optical-centre shift used for _color.
			_depthParametersInternal = _a._colorToDepth.ToInternalCalibrationParameters
				(_a.GetFocalLength().X,
				 _a.GetFocalLength().Y);
			_depthCorrectionShifts = new DepthCorrectionShiftsTable(_a.GetCameraSpaceTable(),
				_a.GetFocalLength().X,
				_a.GetFocalLength().Y);
			// The depth grid has no centre shift, so its principal point stays at (0.5, 0.5).
			_depth = new ProjectionParams(_a.GetDepthWidth(), _a.GetDepthHeight(), _a.GetFocalLength(), 0.0, 0.0);
			_color = new ProjectionParams(_a.GetColorWidth(), _a.GetColorHeight(), _a.GetPrincipalPoint(),
				_depthParametersInternal.ColorCameraHorizontalShiftOfOpticalCenter,
				_depthParametersInternal.ColorCameraVerticalShiftOfOpticalCenter);
		}

		/// <summary>
		/// Projects with the pinhole model, rounds to the nearest pixel and rejects points off the
		/// grid. It then adds that pixel's correction shift from the table, returning null when the
		/// table has none. The sub-pixel part of the projection is dropped before the shift is
		/// added.
		/// </summary>
		public Vector2? TryProjectToScreen(Vector3 aPointInSpace)
		{
			var pixelsDepthDefish = _depth.DenormalizePixel(_depth.ProjectToPixel(aPointInSpace));

			var pixX = (int)Math.Round(pixelsDepthDefish.X);
			var pixY = (int)Math.Round(pixelsDepthDefish.Y);
			if (pixX < 0 || pixY < 0 || pixX >= _a.GetDepthWidth() || pixY >= _a.GetDepthHeight())
				return null;

			var xyShiftFloat = _depthCorrectionShifts.Get(pixX, pixY);
			if (!xyShiftFloat.HasValue)
				return null;
			var xyShift = xyShiftFloat.Value;

			return new Vector2((float)(pixX + xyShift.X), (float)(pixY + xyShift.Y));
		}

		public Vector2? TryProjectToViewport(Vector3 aPointInSpace)
		{
			var depthPixels = TryProjectToScreen(aPointInSpace);
			if (!depthPixels.HasValue)
				return null;
			var depthNormalized = _depth.NormalizePixel(depthPixels.Value);
			// Camera space looks down −Z, so a point with Z = −2 has depth 2.
			var depth = -aPointInSpace.Z;
			DepthToColorApproximationExtensions.Apply(_a._colorToDepth, depthNormalized.X, depthNormalized.Y, depth,
				out double colorX, out double colorY);
			return _color.DenormalizePixel(new Vector2((float)colorX, (float)colorY));
		}

		/// <summary>
		/// Falls back to a plain pinhole unprojection when the table lookup fails.
		/// </summary>
		public Vector3 ProjectPoint(Vector3 aPointInColorSpace)
		{
			var depth = -aPointInColorSpace.Z;
			var colorNormalized = _color.ProjectToPixel(aPointInColorSpace);
			ColorToDepthApproximationExtensions.Apply(_colorToDepth, colorNormalized.X, colorNormalized.Y, depth,
				out double depthX, out double depthY);
			var depthNormalized = new Vector2((float)depthX, (float)depthY);
			var depthPixels = _depth.DenormalizePixel(depthNormalized);
			var point = TryUnprojectScreen(depthPixels, depth);
			if (!point.HasValue)
				return _depth.UnprojectToPoint(depthNormalized, depth);
			return point.Value;
		}

		public Vector3 UnprojectPoint(Vector3 aPointInSpace)
		{
			var depth = -aPointInSpace.Z;
			var depthPixels = TryProjectToScreen(aPointInSpace);
			// Uses the corrected pixel when the point lands on the grid, and the raw pinhole
			// projection otherwise.
			var depthNormalized = depthPixels.HasValue
				? _depth.NormalizePixel(depthPixels.Value)
				: _depth.ProjectToPixel(aPointInSpace);
			DepthToColorApproximationExtensions.Apply(_a._colorToDepth, depthNormalized.X, depthNormalized.Y, depth,
				out double colorX, out double colorY);
			return _color.UnprojectToPoint(new Vector2((float)colorX, (float)colorY), depth);
		}

		public Vector3? TryUnprojectScreen(Vector2 aCoordsInDepth, float aDepth)
		{
			// Both the floor and the ceiling of each coordinate must lie inside the grid. On a
			// 640-wide grid, x = 639.2 fails because its ceiling of 640 exceeds 639.
			if (float.IsNaN(aCoordsInDepth.X) || float.IsNaN(aCoordsInDepth.Y) || float.IsInfinity(aCoordsInDepth.X) || float.IsInfinity(aCoordsInDepth.Y)
				|| float.IsNaN(aDepth) || float.IsInfinity(aDepth)
				|| (int)Math.Floor(aCoordsInDepth.X) < 0 || (int)Math.Floor(aCoordsInDepth.Y) < 0
				|| (int)Math.Ceiling(aCoordsInDepth.X) > _a.GetDepthWidth() - 1 || (int)Math.Ceiling(aCoordsInDepth.Y) > _a.GetDepthHeight() - 1)
				return null;

			var cameraSpaceFromTable = _a.GetCameraSpaceTable().GetSpaceCoordinates(aCoordsInDepth.X, aCoordsInDepth.Y, aDepth);
			// A NaN component from the table is reported as null rather than passed on.
			if (double.IsNaN(cameraSpaceFromTable.X) || double.IsNaN(cameraSpaceFromTable.Y) || double.IsNaN(cameraSpaceFromTable.Z))
				return null;
			return new Vector3((float)cameraSpaceFromTable.X, (float)cameraSpaceFromTable.Y, (float)cameraSpaceFromTable.Z);
		}

		/// <summary>
		/// Pure pinhole unprojection with the color parameters, so the result is never null.
		/// </summary>
		public Vector3? TryUnprojectDepth(Vector2 aCoordsInColor, float aDepth) =>
			_color.UnprojectToPoint(_color.NormalizePixel(aCoordsInColor), aDepth);

		public Vector2? TryScalePoint(Vector2 aCoordsInColor, float aDepth)
		{
			var colorNormalized = _color.NormalizePixel(aCoordsInColor);
			ColorToDepthApproximationExtensions.Apply(_colorToDepth, colorNormalized.X, colorNormalized.Y, aDepth,
				out double depthX, out double depthY);
			return _depth.DenormalizePixel(new Vector2((float)depthX, (float)depthY));
		}

		public Vector2? TryOffsetPoint(Vector2 aCoordsInDepth, float aDepth)
		{
			var depthNormalized = _depth.NormalizePixel(aCoordsInDepth);
			DepthToColorApproximationExtensions.Apply(_a._colorToDepth, depthNormalized.X, depthNormalized.Y, aDepth,
				out double colorX, out double colorY);
			return _color.DenormalizePixel(new Vector2((float)colorX, (float)colorY));
		}

		/// <summary>
		/// Normalized pinhole parameters. Tangent is 2·tan(fov/2) with fov in degrees; for example,
		/// 90 gives 2. A point (1, 0, −1) then projects to x = 0.5 + 1/(1·2) = 1.0, the right edge.
		/// </summary>
		internal readonly struct ProjectionParams
		{
			public readonly int Width;
			public readonly int Height;
			public readonly Vector2 FieldOfView;
			public readonly Vector2 PrincipalPoint;
			public readonly float TangentX;
			public readonly float TangentY;

			public ProjectionParams(int aWidth, int aHeight, Vector2 aFOV, double aShiftX = 0.0, double aShiftY = 0.0)
			{
				Width = aWidth;
				Height = aHeight;
				FieldOfView = aFOV;
				// The shift is added to the image centre in normalized units.
				PrincipalPoint = new Vector2(0.5f + (float)aShiftX, 0.5f + (float)aShiftY);
				TangentX = 2f * (float)Math.Tan(aFOV.X * (float)Math.PI / 360f);
				TangentY = 2f * (float)Math.Tan(aFOV.Y * (float)Math.PI / 360f);
			}

			public Vector2 NormalizePixel(Vector2 pixels)
			{
				return new Vector2(pixels.X / Width, pixels.Y / Height);
			}

			public Vector2 DenormalizePixel(Vector2 a)
			{
				return new Vector2(a.X * Width, a.Y * Height);
			}

			/// <summary>
			/// Y is subtracted, so positive camera Y moves toward smaller pixel Y. Z = 0 divides by
			/// zero and yields infinity or NaN.
			/// </summary>
			public Vector2 ProjectToPixel(Vector3 point)
			{
				return new Vector2(
					PrincipalPoint.X + point.X / (-point.Z * TangentX),
					PrincipalPoint.Y - point.Y / (-point.Z * TangentY));
			}

			/// <summary>
			/// Inverse of ProjectToPixel at the given depth. Projecting the result again returns
			/// aPixels, and Z is always −aDepthInMeters.
			/// </summary>
			public Vector3 UnprojectToPoint(Vector2 aPixels, float aDepthInMeters)
			{
				var o = aPixels;
				return new Vector3((o.X - PrincipalPoint.X) * TangentX * aDepthInMeters,
					(PrincipalPoint.Y - aPixels.Y) * TangentY * aDepthInMeters, -aDepthInMeters);
			}
		}
	}

	#endregion
}
