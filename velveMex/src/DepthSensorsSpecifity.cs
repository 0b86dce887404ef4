/*
 * Classifies sensor model-name strings into a SpecDepthSensorModel and supplies per-model
 * constants: valid depth limits, a threshold shift for background subtraction, a floor Y
 * correction and a default camera-to-person distance. All members are static and keep no state.
 * The model value returned by GetSpecModel is what the other methods take.
 */
using System;

namespace velveMex
{
    public static class DepthSensorsSpecifity
    {
        /// <summary>
        /// Default diagonal field of view in degrees, with square pixels as the default aspect
        /// ratio.
        /// </summary>
        public const float DefaultDiagonalFOV = 70;
        public const float DefaultPixelAspectRatio = 1;

        // Kinect1 info:
        // https://social.msdn.microsoft.com/Forums/en-US/2ee00206-f4b2-4eb1-834c-71198853eb81/notsupported-depth-values?forum=kinectsdk
        // Kinect2 info:
        // https://docs.microsoft.com/en-us/previous-versions/windows/kinect/dn788602(v=ieb.10)#depth-range

        public const ushort MinValidDepthMm = 300;
        public const ushort MaxValidDepthMm = 7_000;

        /// <summary>
        /// Получить модель сенсора вида глубины
        /// </summary>
        /// <param name="modelName">Модель сеносра (например, Microsoft Kinect Azure или Microsoft Kinect Device or zalleLix.Recorder.Kinect2.dll)</param>
        public static SpecDepthSensorModel GetSpecModel(string modelName)
        {
            // A null name skips every test and yields Other.
            if (modelName != null)
            {
                // Tests run in order and the first match wins. Kinect 2 and RealSense are matched
                // as case-insensitive prefixes, while the Azure and Femto tests require both
                // substrings anywhere in the name, in any order.
                if (modelName.StartsWith("Kinect 2", StringComparison.InvariantCultureIgnoreCase))
                {
                    return SpecDepthSensorModel.Kinect2;
                }

                if (modelName.StartsWith("Intel RealSense D4", StringComparison.InvariantCultureIgnoreCase))
                {
                    return SpecDepthSensorModel.RealSenseD400;
                }

                if (modelName.IndexOf("Kinect", StringComparison.InvariantCultureIgnoreCase) >= 0
                    && modelName.IndexOf("Azure", StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    return SpecDepthSensorModel.AzureKinect;
                }
                if (modelName.IndexOf("Orbbec", StringComparison.InvariantCultureIgnoreCase) >= 0
                    && modelName.IndexOf("Femto", StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    // Orbbec 3D Camera provides similar depth FOV as Kinect Azure
                    return SpecDepthSensorModel.AzureKinect;
                }
            }

            // Any name that matches none of the patterns, including an empty one, falls back to
            // Other.
            return SpecDepthSensorModel.Other;
        }

        /// <summary>
        /// Возвращает значение сдвига, которое определяет, насколько далеко от цели могут быть точки фона при вычитании фона.
        /// </summary>
        /// <remarks>
        /// Parameter taken from:
        /// https://docs.opencv.org/3.4/de/de1/group__bgsegm.html#ggaad6f5da51257cbcaaf3dcea4509e8dceaadfa3f2e39997526836b2f6e675efa8b
        /// </remarks>
        public static int GetThresholdShiftForBackgroundSubtraction(SpecDepthSensorModel specModel)
        {
            // Kinect2 and AzureKinect get 7, RealSenseD400 gets 5 and Other gets 6.
            switch (specModel)
            {
                case SpecDepthSensorModel.AzureKinect:
                    return 7;
                case SpecDepthSensorModel.Kinect2:
                    return 7;
                case SpecDepthSensorModel.RealSenseD400:
                    return 5;
                case SpecDepthSensorModel.Other:
                    return 6;
            }
            // Only enum values outside the four handled models reach this point.
            throw new NotSupportedException();
        }

        public static double GetFloorYCorrectionMeters(SpecDepthSensorModel specModel)
        {
            // Only AzureKinect gets 1 cm; every other model, including Other, gets 4 cm.
            return specModel == SpecDepthSensorModel.AzureKinect ? 0.01 : 0.04;
        }


        public static double DefaultDistanceFromCameraToPersonMeters(SpecDepthSensorModel specModel, double? verticalFovDegrees = null)
        {
            switch (specModel)
            {
                case SpecDepthSensorModel.Kinect2:
                    return 2.25;
                case SpecDepthSensorModel.AzureKinect:
                    // For AzureKinect, a missing field of view or one up to 110° gives 2.0 m, and
                    // anything wider gives 1.75 m.
                    if (!verticalFovDegrees.HasValue || verticalFovDegrees.Value <= 110)
                    {
                        // For YUV_720P mode (and 15 fps) for Azure Kinect
                        return 2.0;
                    }
                    // For NFOV_2X2BINNED mode (and 15 fps) for Azure Kinect
                    return 1.75;
            }

            // All other models use the field of view alone. For example, a missing value or 50°
            // gives 2.5 m, 65° gives 2.25 m, 90° gives 2 m and 120° gives 1.75 m.
            if (!verticalFovDegrees.HasValue || verticalFovDegrees < 60)
            {
                return 2.5;
            }
            if (verticalFovDegrees > 110)
            {
                return 1.75;
            }

            // Exactly 70° is not greater than 70, so it gets 2.25 m, while exactly 110° gets 2 m.
            return verticalFovDegrees > 70 ? 2 : 2.25;
        }
    }
}
