// Stand-in for the K4AdotNet depth-sensor library (not served by the registry): the factory calibration of a
// depth sensor. Conversions use the pinhole model of each camera (distortion terms are carried, not applied).
using System;
using System.Runtime.InteropServices;

namespace K4AdotNet.Sensor
{
    [StructLayout(LayoutKind.Sequential)]
    public struct CalibrationIntrinsicParameters
    {
        public float Cx, Cy, Fx, Fy, K1, K2, K3, K4, K5, K6, Codx, Cody, P2, P1, NotUsed;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct CalibrationIntrinsics
    {
        public CalibrationModel Model;
        public int ParameterCount;
        public CalibrationIntrinsicParameters Parameters;
    }

    /// <summary>Rotation and translation (millimetres) from one camera's space to another's.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CalibrationExtrinsics
    {
        public Float3x3 Rotation;
        public Float3 Translation;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct CameraCalibration
    {
        public CalibrationExtrinsics Extrinsics;
        public CalibrationIntrinsics Intrinsics;
        public int ResolutionWidth;
        public int ResolutionHeight;
        public float MetricRadius;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct Calibration
    {
        private const int GeometryCount = 4; // depth, colour and the two motion sensors

        public CameraCalibration DepthCameraCalibration;
        public CameraCalibration ColorCameraCalibration;

        /// <summary>From each geometry to each other: index source * 4 + target.</summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GeometryCount * GeometryCount)]
        public CalibrationExtrinsics[] Extrinsics;

        public DepthMode DepthMode;
        public ColorResolution ColorResolution;

        public Float3 Convert3DTo3D(Float3 sourcePoint3DMm, CalibrationGeometry sourceCamera, CalibrationGeometry targetCamera)
        {
            if (sourceCamera == targetCamera)
                return sourcePoint3DMm;
            var e = Extrinsics[(int)sourceCamera * GeometryCount + (int)targetCamera];
            var r = e.Rotation;
            var p = sourcePoint3DMm;
            return new Float3(
                r.M11 * p.X + r.M12 * p.Y + r.M13 * p.Z + e.Translation.X,
                r.M21 * p.X + r.M22 * p.Y + r.M23 * p.Z + e.Translation.Y,
                r.M31 * p.X + r.M32 * p.Y + r.M33 * p.Z + e.Translation.Z);
        }

        public Float2? Convert3DTo2D(Float3 sourcePoint3DMm, CalibrationGeometry sourceCamera, CalibrationGeometry targetCamera)
        {
            var p = Convert3DTo3D(sourcePoint3DMm, sourceCamera, targetCamera);
            if (p.Z <= 0)
                return null;
            var k = Camera(targetCamera).Intrinsics.Parameters;
            return new Float2(k.Fx * p.X / p.Z + k.Cx, k.Fy * p.Y / p.Z + k.Cy);
        }

        public Float3? Convert2DTo3D(Float2 sourcePoint2D, float sourceDepthMm, CalibrationGeometry sourceCamera, CalibrationGeometry targetCamera)
        {
            if (sourceDepthMm <= 0)
                return null;
            var k = Camera(sourceCamera).Intrinsics.Parameters;
            if (k.Fx == 0 || k.Fy == 0)
                return null;
            var p = new Float3((sourcePoint2D.X - k.Cx) / k.Fx * sourceDepthMm, (sourcePoint2D.Y - k.Cy) / k.Fy * sourceDepthMm, sourceDepthMm);
            return Convert3DTo3D(p, sourceCamera, targetCamera);
        }

        public Float2? Convert2DTo2D(Float2 sourcePoint2D, float sourceDepthMm, CalibrationGeometry sourceCamera, CalibrationGeometry targetCamera)
        {
            var p = Convert2DTo3D(sourcePoint2D, sourceDepthMm, sourceCamera, sourceCamera);
            return p.HasValue ? Convert3DTo2D(p.Value, sourceCamera, targetCamera) : null;
        }

        /// <summary>
        /// Finds the depth pixel seen at a colour pixel: walks the colour ray outwards and returns the first
        /// depth pixel whose measured depth meets the ray.
        /// </summary>
        public Float2? ConvertColor2DToDepth2D(Float2 sourcePoint2D, Image depthImage)
        {
            const float step = 5f, nearest = 200f, farthest = 10000f;
            for (float d = nearest; d <= farthest; d += step)
            {
                var inColor = Convert2DTo3D(sourcePoint2D, d, CalibrationGeometry.Color, CalibrationGeometry.Color);
                if (!inColor.HasValue)
                    return null;
                var inDepth = Convert3DTo3D(inColor.Value, CalibrationGeometry.Color, CalibrationGeometry.Depth);
                var pixel = Convert3DTo2D(inDepth, CalibrationGeometry.Depth, CalibrationGeometry.Depth);
                if (!pixel.HasValue)
                    continue;
                int x = (int)Math.Round(pixel.Value.X), y = (int)Math.Round(pixel.Value.Y);
                if (x < 0 || y < 0 || x >= depthImage.WidthPixels || y >= depthImage.HeightPixels)
                    continue;
                int measured = depthImage.GetDepth(x, y);
                if (measured > 0 && inDepth.Z >= measured)
                    return pixel;
            }
            return null;
        }

        public Transformation CreateTransformation()
        {
            return new Transformation(this);
        }

        private CameraCalibration Camera(CalibrationGeometry geometry)
        {
            switch (geometry)
            {
                case CalibrationGeometry.Depth:
                    return DepthCameraCalibration;
                case CalibrationGeometry.Color:
                    return ColorCameraCalibration;
                default:
                    throw new NotSupportedException("Only the depth and colour cameras project points.");
            }
        }
    }
}
