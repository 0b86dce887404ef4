using System;

namespace velveMex
{
    public sealed class DepthToColorApproximation : IDepthToColorApproximation
    {
        /// <summary>
        /// The Default instance is derived from the default physical camera parameters when the
        /// type initializes.
        /// </summary>
        public static readonly IDepthToColorApproximation Default = InternalCalibrationParameters.Default.ToDepthToColorApproximation();
        /// <summary>
        /// Identity maps every pixel to itself, with no parallax.
        /// </summary>
        public static readonly IDepthToColorApproximation Identity = new DepthToColorApproximation { DepthCoefficient = 0, HorizontalOffset = 0, VerticalOffset = 0, HorizontalXCoefficient = 1, HorizontalYCoefficient = 0, VerticalXCoefficient = 0, VerticalYCoefficient = 1 };

        public DepthToColorApproximation()
        {
        }

        /// <summary>
        /// Copy constructor. SpecCalibrationData gets a new array, while CoordinatesRotator is
        /// shared by reference.
        /// </summary>
        public DepthToColorApproximation(IDepthToColorApproximation src)
        {
            DepthCoefficient = src.DepthCoefficient;
            HorizontalOffset = src.HorizontalOffset;
            VerticalOffset = src.VerticalOffset;
            HorizontalXCoefficient = src.HorizontalXCoefficient;
            HorizontalYCoefficient = src.HorizontalYCoefficient;
            VerticalXCoefficient = src.VerticalXCoefficient;
            VerticalYCoefficient = src.VerticalYCoefficient;
            SpecCalibrationDataKind = src.SpecCalibrationDataKind;
            SpecCalibrationData = src.SpecCalibrationData != null ? new byte[src.SpecCalibrationData.Length] : null;
            if (SpecCalibrationData != null && SpecCalibrationData.Length > 0)
                Array.Copy(src.SpecCalibrationData, SpecCalibrationData, SpecCalibrationData.Length);
            CoordinatesRotator = src.CoordinatesRotator;
        }

        public double DepthCoefficient { get; set; }
        public double HorizontalOffset { get; set; }
        public double VerticalOffset { get; set; }
        public double HorizontalXCoefficient { get; set; }
        public double HorizontalYCoefficient { get; set; }
        public double VerticalXCoefficient { get; set; }
        public double VerticalYCoefficient { get; set; }
        public SpecCalibrationDataKind SpecCalibrationDataKind { get; set; }
        public byte[] SpecCalibrationData { get; set; }
        public ICoordinatesRotator CoordinatesRotator { get; set; }

        public IDepthToColorApproximation Clone()
        {
            return new DepthToColorApproximation(this);
        }

        public override string ToString()
        {
            return this.FormatAsString();
        }
    }
}
