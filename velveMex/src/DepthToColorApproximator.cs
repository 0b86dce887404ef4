/*
 * Fits a depth-to-colour approximation from a pixel mapper. Colour X and Y are each fitted by
 * least squares as planes over a grid of depth pixels mapped at one base depth, using each
 * camera's normalised coordinates. The parallax is then fitted from how the centre pixel's colour
 * X moves across a range of depths; the vertical axis gets no depth term.
 */
using zalleLixMath;

namespace velveMex
{
    public sealed class DepthToColorApproximator
    {
        private readonly SensorCameraInfo depthCamera;
        private readonly SensorCameraInfo colorCamera;
        private readonly IDepthToColorMapper mapper;
        const double MM_IN_METER = 1000;

        public DepthToColorApproximator(SensorCameraInfo depthCamera, SensorCameraInfo colorCamera, IDepthToColorMapper mapper)
        {
            this.depthCamera = depthCamera;
            this.colorCamera = colorCamera;
            this.mapper = mapper;
        }

        public IDepthToColorApproximation Approximate(
            short baseDepthMm = 1800, short depthRangeStartMm = 500, short depthRangeEndMm = 1800, short depthStepMm = 20,
            int stepX = 5, int stepY = 5)
        {
            // Grid points run from the step up to size - 1; e.g. width 640 with stepX 5 gives x =
            // 5..635, which is 127 columns, matching (640 - 1) / 5.
            int count = ((depthCamera.Width - 1) / stepX) * ((depthCamera.Height - 1) / stepY);
            Vector3d[] srcForHor = new Vector3d[count];
            Vector3d[] srcForVert = new Vector3d[count];
            int ind = 0;
            for (int y = stepY; y < depthCamera.Height; y += stepY)
            {
                for (int x = stepX; x < depthCamera.Width; x += stepX)
                {
                    int mapX, mapY;
                    // Pixels the mapper cannot map are skipped; ind counts the filled entries and
                    // limits both fits to them.
                    if (mapper.Map(x, y, baseDepthMm, out mapX, out mapY))
                    {
                        srcForHor[ind] = new Vector3d(depthCamera.NormalizeX(x), depthCamera.NormalizeY(y), colorCamera.NormalizeX(mapX));
                        srcForVert[ind] = new Vector3d(depthCamera.NormalizeX(x), depthCamera.NormalizeY(y), colorCamera.NormalizeY(mapY));
                        ind++;
                    }
                }
            }
            var lsrHor = LeastSquareRoot.ApplyFor3dZ(srcForHor, count: ind);
            var lsrVert = LeastSquareRoot.ApplyFor3dZ(srcForVert, count: ind);

            int x0 = depthCamera.CenterX, y0 = depthCamera.CenterY, x0d, y0d;
            mapper.Map(x0, y0, baseDepthMm, out x0d, out y0d);

            // There is one slot per depth step; the defaults 500..1800 by 20 give 66.
            Vector2d[] srcForDepthCoeffs = new Vector2d[1 + (depthRangeEndMm - depthRangeStartMm) / depthStepMm];
            ind = 0;
            for (short depthMm = depthRangeStartMm; depthMm <= depthRangeEndMm; depthMm += depthStepMm)
            {
                int mapX_d, mapY_d;
                if (mapper.Map(x0, y0, depthMm, out mapX_d, out mapY_d))
                {
                    // deltaX is the centre pixel's normalised colour X shift from its base-depth
                    // position. Multiplying by depth turns a shift of the form k/depth + c into a
                    // straight line in depth, which ApplyFor2dY fits.
                    double deltaX = colorCamera.NormalizeX(mapX_d) - colorCamera.NormalizeX(x0d);
                    // MM_IN_METER converts to the meters that Apply expects as depthInMeters.
                    double depthM = depthMm / MM_IN_METER;
                    srcForDepthCoeffs[ind++] = new Vector2d(depthM, deltaX * depthM);
                }
            }
            var lsrDepthCoeffHor = LeastSquareRoot.ApplyFor2dY(srcForDepthCoeffs, count: ind);
            // The depth fit's Const becomes DepthCoefficient. Its Coeff, close to
            // -DepthCoefficient/baseDepth because the shift is zero at base depth, is added to the
            // plane constant so the base-depth parallax already inside that constant is not
            // counted twice.
            return new DepthToColorApproximation
            {
                HorizontalOffset = lsrHor.Const + lsrDepthCoeffHor.Coeff,
                HorizontalXCoefficient = lsrHor.CoeffX,
                HorizontalYCoefficient = lsrHor.CoeffY,
                VerticalOffset = lsrVert.Const,
                VerticalXCoefficient = lsrVert.CoeffX,
                VerticalYCoefficient = lsrVert.CoeffY,
                DepthCoefficient = lsrDepthCoeffHor.Const
            };
        }
    }
}
