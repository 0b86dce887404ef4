/*
 * Maps a color texture onto the pixel grid of a depth texture for Azure Kinect calibrations and
 * returns the result as an RGBA texture. MapColor finds or builds a CalibrationSession for the
 * given approximation. It reads the color texture into colorBuffer and the depth point cloud into
 * deepFrame, both turned into calibration orientation. It then runs the K4AdotNet transformation
 * into deepBuffer, turns that result back and uploads it to one reused texture. All buffers are
 * sized once in the constructor from the first session, and sessions hold their approximation
 * weakly, with at most four kept.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using velveMex;
using cytaRia;
using K4AdotNet;
using K4AdotNet.Sensor;
using SharpDX;
using SharpDX.Toolkit.Graphics;
using Image = K4AdotNet.Sensor.Image;

//WARNING: this class isn't tread-safe because it reuses frame buffers
internal sealed partial class DepthColorMapper : IDepthMapper, IDisposable
{
    /// <summary>
    /// Holds the depth texture's texels as xyzw points, so the depth texture must have depth width
    /// times height texels.
    /// </summary>
    private readonly Vector4[] pointCloud;
    /// <summary>
    /// Depth in millimetres per pixel in calibration orientation, with 0 wherever the value fell
    /// outside the kept range.
    /// </summary>
    private readonly short[] deepFrame;

    private readonly Image deepImage;

    /// <summary>
    /// Staging array for a rotated color read, allocated on first use and reallocated only if its
    /// length differs from colorBuffer.
    /// </summary>
    private byte[] rotationTemp;

    private readonly byte[] colorBuffer;
    private readonly Image colorImage;

    /// <summary>
    /// Staging array for the rotated upload, sized like deepBuffer and reused across calls.
    /// </summary>
    private byte[] rotationTemp4;
    private readonly byte[] deepBuffer;
    private readonly Image deepOnColorImage;
    /// <summary>
    /// The same texture is returned by every MapColor call and overwritten by the next one.
    /// </summary>
    private readonly Texture2DBase deepOnColorFullTexture;

    /// <summary>
    /// Sessions in insertion order: the first node is the oldest and is the one evicted when a
    /// fifth is added.
    /// </summary>
    private readonly LinkedList<CalibrationSession> adapters = new LinkedList<CalibrationSession>();

    public DepthColorMapper(GraphicsDevice gd, IDepthToColorApproximation approx)
    {
        if (gd == null)
            throw new ArgumentNullException(nameof(gd));
        if (approx == null)
            throw new ArgumentNullException(nameof(approx));
        // Only Azure Kinect calibration data can be converted by CalibrationSession, so anything
        // else is rejected up front.
        if (approx.SpecCalibrationDataKind != SpecCalibrationDataKind.AzureKinect)
            throw new NotSupportedException();

        try
        {
            // This first session fixes every buffer size, using resolutions taken after any
            // rotation the calibration absorbed.
            var adapter = new CalibrationSession(approx);
            adapters.AddLast(adapter);

            int frameW = adapter.GetDepthWidth();
            int frameH = adapter.GetDepthHeight();
            pointCloud = new Vector4[frameW * frameH];
            deepFrame = new short[frameW * frameH];
            deepImage = Image.CreateFromArray(deepFrame, ImageFormat.Depth16, frameW, frameH);

            int colorW = adapter.GetColorWidth();
            int colorH = adapter.GetColorHeight();
            colorBuffer = new byte[colorW * colorH * 4];
            colorImage = Image.CreateFromArray(colorBuffer, ImageFormat.ColorBgra32, colorW, colorH);

            deepBuffer = new byte[frameW * frameH * 4];
            this.deepOnColorImage = Image.CreateFromArray(deepBuffer, ImageFormat.ColorBgra32, frameW, frameH);

            // The output texture's width and height come from the depth size passed through the
            // rotation still left on the session, matching what UploadTextureBack writes.
            var (va, vb) = adapter.GetRotation().SwapHorizontalAndVerticalIfNeeded<int>(frameW, frameH);
            deepOnColorFullTexture = GraphicsExtensions.CreateTextureArray(gd, va, vb, PixelFormats2.Rgba8Unorm, TextureFlags.ShaderResource, 1, SharpDX.Direct3D11.ResourceUsage.Dynamic);
        }
        catch
        {
            // Releases whatever was created before the failure, then rethrows the original
            // exception.
            Dispose();
            throw;
        }
    }

    public void Dispose()
    {
        foreach (var adapter in adapters)
            DisposableHelper.SafeDispose(adapter);
        adapters.Clear();

        DisposableHelper.SafeDispose(deepImage);
        DisposableHelper.SafeDispose(colorImage);
        DisposableHelper.SafeDispose(deepOnColorImage);

        DisposableHelper.SafeDispose(deepOnColorFullTexture);
    }

    /// <summary>
    /// Returns the session whose calibration equals app's, or a new one. Dead sessions met before a
    /// match are disposed and removed, but the walk stops at the match, so dead ones after it stay
    /// until a later call. A new session is kept only if its resolutions equal the existing
    /// buffers'; otherwise it is disposed and null is returned.
    /// </summary>
    private CalibrationSession FindAdapterForApproximation(IDepthToColorApproximation app)
    {
        //pruning a linked list while find
        var node = adapters.First;
        while (node != null)
        {
            // Next is read before a possible Remove, because a removed LinkedList node no longer
            // links to its neighbours.
            var nextNode = node.Next;
            if (node.Value.IsSameCalibration(app))
                return node.Value; //found immediately
            if (!node.Value.IsAlive())
            {
                DisposableHelper.SafeDispose(node.Value);
                adapters.Remove(node);
            }
            node = nextNode;
        }

        //not found, create new
        var newAdapter = new CalibrationSession(app);
        if (newAdapter.MatchesResolution(deepImage.WidthPixels, deepImage.HeightPixels, colorImage.WidthPixels, colorImage.HeightPixels))
        {
            adapters.AddLast(newAdapter);
            // Caps the cache at four by dropping the oldest session; the buffers sized from it
            // stay valid because only matching resolutions are admitted.
            if (adapters.Count > 4)
            {
                DisposableHelper.SafeDispose(adapters.First.Value);
                adapters.RemoveFirst();
            }
            return newAdapter;
        }
        newAdapter.Dispose();
        return null;
    }

    /// <summary>
    /// Has the side effect of creating and caching a session when none matches yet.
    /// </summary>
    public bool IsSupported(IDepthToColorApproximation app)
        => app != null && app.SpecCalibrationDataKind == SpecCalibrationDataKind.AzureKinect && FindAdapterForApproximation(app) != null;

    public Texture2DBase MapColor(IDepthToColorApproximation app, Texture2DBase color, Texture2DBase depth)
    {
        var adapter = FindAdapterForApproximation(app);
        if (adapter == null)
            throw new InvalidOperationException("Incompatible approximation");
        var approxRotation = adapter.GetRotation();
        // Inputs are turned by the inverse into calibration orientation, and UploadTextureBack
        // later turns the result by the session's rotation itself.
        var rotation = approxRotation.Inverse();

        // The color texture goes through colorBuffer into colorImage, the depth texture through
        // pointCloud into deepFrame, which deepImage wraps.
        RotateTexture(color, rotation);
        RotateDepth(depth, rotation);

        // Writes the color image re-projected onto the depth camera's grid into deepOnColorImage,
        // which is backed by deepBuffer.
        adapter.ApplyColorToDepth(deepImage, colorImage, deepOnColorImage);

        UploadTextureBack(approxRotation);
        return deepOnColorFullTexture;
    }

    private void RotateTexture(Texture2DBase texture, VideoRotation rotation)
    {
        if (texture.Format != PixelFormats2.Rgba8Unorm && texture.Format != PixelFormats2.Bgrx8Unorm)
            throw new NotSupportedException("input textures have unknown format: " + texture.Format);

        if (rotation == 0)
            texture.GetData(colorBuffer);
        else
        {
            if (this.rotationTemp == null || this.rotationTemp.Length != colorBuffer.Length)
                rotationTemp = new byte[colorBuffer.Length];
            texture.GetData(rotationTemp);
            // Pixels are 4 bytes; the rotator uses the texture's own width and height, which are
            // the input orientation.
            new Rotator(rotation, texture.Width, texture.Height).RotateTo(rotationTemp, 0, 4, colorBuffer, 0);
        }

        // Bgrx input has no meaningful alpha byte, so it is forced to 255 after the copy.
        if (texture.Format == PixelFormats2.Bgrx8Unorm)
            SetAlphaToOne(colorBuffer);
    }

    /// <summary>
    /// Each depth texel is a point xyzw in metres; its z goes into deepFrame in millimetres, turned
    /// by the same rotation as the color.
    /// </summary>
    private unsafe void RotateDepth(Texture2DBase texture, VideoRotation rotation)
    {
        // Reads the whole texture, so its texel count has to match depth width times height.
        texture.GetData(pointCloud);
        fixed (Vector4* source = pointCloud)
        fixed (short* target = deepFrame)
        {
            // The rotation here is the inverse of the session's; the width and height passed are
            // the texture's, before turning.
            switch (rotation)
            {
                case VideoRotation.None:
                    Deep4To8_v3(source, target, texture.Width, texture.Height);
                    break;
                case VideoRotation.UpsideDown:
                    DeepTranspose_v4(source, target, texture.Width, texture.Height);
                    break;
                case VideoRotation.CounterClockwise:
                    DeepTranspose_v5(source, target, texture.Width, texture.Height);
                    break;
                case VideoRotation.Clockwise:
                    DeepTranspose_v7(source, target, texture.Width, texture.Height);
                    break;
            }
        }
    }

    /// <summary>
    /// Sets the alpha byte of every 4-byte pixel to opaque.
    /// </summary>
    private static void SetAlphaToOne(byte[] buffer)
    {
        // Starts at index 3, the fourth byte of the first pixel; bytes past the last whole pixel
        // are left untouched.
        for (int i = 3; i < buffer.Length; i += 4)
            buffer[i] = 255;
    }

    private void UploadTextureBack(VideoRotation rotation)
    {
        if (rotation == 0)
            deepOnColorFullTexture.SetData(deepBuffer);
        else
        {
            if (rotationTemp4 == null || rotationTemp4.Length != deepBuffer.Length)
                rotationTemp4 = new byte[deepBuffer.Length];
            // The rotator gets deepOnColorImage's calibration-oriented size and turns by the
            // session's rotation, undoing the turn applied to the inputs.
            new Rotator(rotation, deepOnColorImage.WidthPixels, deepOnColorImage.HeightPixels).RotateTo(deepBuffer, 0, 4, rotationTemp4, 0);
            deepOnColorFullTexture.SetData(rotationTemp4);
        }
    }

    /// <summary>
    /// Copies z of each point in order, without moving pixels.
    /// </summary>
    unsafe private static void Deep4To8_v3(void* sourceBuffer, short* targetBuffer, int width, int height)
    {
        // pointMatrix points to xyzw for each pixel
        var pointMatrix = (float*)((int*)sourceBuffer + 2);
        // pSrc walks the target array; the loop ends after width times height pixels.
        var pSrc = targetBuffer;
        var pEnd = targetBuffer + width * height;
        while (pSrc < pEnd)
        {
            // Metres to millimetres: 1.25 m gives 1250 and is kept, while 0.25 m gives 250 and
            // becomes 0, as does anything from 7 m up, so kept values fit a short.
            var sourceZ = *pointMatrix * 1000.0f;
            if (sourceZ <= 300 || sourceZ >= 7000)
                sourceZ = 0;
            *pSrc = (short)sourceZ;
            ++pSrc;
            pointMatrix += 4;
        }
    }

    /// <summary>
    /// Half turn: source row y, column x goes to row height-1-y, column width-1-x. With width 4 and
    /// height 3, pixel (0,0) lands at index 2*4+3 = 11, the last. Rows run in parallel, and each
    /// row writes a distinct set of target cells.
    /// </summary>
    unsafe private static void DeepTranspose_v4(void* sourceBuffer, short* targetBuffer, int width, int height)
    {
        Parallel.For(0, height,
            y =>
            {
                // Offset 2 floats selects z; each row starts width*4 floats into the source.
                var pointMatrix = ((float*)sourceBuffer + 2) + width * 4 * y;
                for (int x = 0; x < width; ++x)
                {
                    float sourceZ = (*pointMatrix) * 1000.0f;
                    if (sourceZ <= 300 || sourceZ >= 7000)
                        sourceZ = 0;
                    targetBuffer[(height - 1 - y) * width + (width - 1 - x)] = (short)sourceZ;
                    pointMatrix += 4;
                }
            });
    }

    /// <summary>
    /// Quarter turn counterclockwise: output rows have height cells, and source (x, y) goes to row
    /// width-1-x, column y. With width 4 and height 3, the top-right pixel (3,0) lands at index 0,
    /// the top-left of a 3-wide, 4-tall result.
    /// </summary>
    unsafe private static void DeepTranspose_v5(void* sourceBuffer, short* targetBuffer, int width, int height)
    {
        Parallel.For(0, height,
            y =>
            {
                var pointMatrix = ((float*)sourceBuffer + 2) + width * 4 * y;
                for (int x = 0; x < width; ++x)
                {
                    float sourceZ = (*pointMatrix) * 1000.0f;
                    if (sourceZ <= 300 || sourceZ >= 7000)
                        sourceZ = 0;
                    targetBuffer[(width - 1 - x) * height + y] = (short)sourceZ;
                    pointMatrix += 4;
                }
            });
    }

    /// <summary>
    /// Quarter turn clockwise: source (x, y) goes to row x, column height-1-y. With width 4 and
    /// height 3, the bottom-left pixel (0,2) lands at index 0.
    /// </summary>
    unsafe private static void DeepTranspose_v7(void* sourceBuffer, short* targetBuffer, int width, int height)
    {
        Parallel.For(0, height,
            y =>
            {
                var pointMatrix = ((float*)sourceBuffer + 2) + width * 4 * y;
                for (int x = 0; x < width; ++x)
                {
                    float sourceZ = (*pointMatrix) * 1000.0f;
                    if (sourceZ <= 300 || sourceZ >= 7000)
                        sourceZ = 0;
                    targetBuffer[x * height + (height - 1 - y)] = (short)sourceZ;
                    pointMatrix += 4;
                }
            });
    }

    /// <summary>
    /// Pairs one approximation, held weakly, with its converted calibration, the rotation still
    /// left for pixels, and a transformation built on first use.
    /// </summary>
    private sealed class CalibrationSession : IDisposable
    {
        private readonly WeakReference<IDepthToColorApproximation> approx;
        private readonly Calibration calibration;

        private Transformation transformation;

        private readonly VideoRotation rotation;

        public CalibrationSession(IDepthToColorApproximation app)
        {
            this.approx = new WeakReference<IDepthToColorApproximation>(app);
            CalibrationBase.Convert(app.SpecCalibrationData, out this.calibration);
            var rot = app?.CoordinatesRotator?.Rotation;
            // A half turn is always folded into the calibration. A quarter turn is folded only
            // when the depth resolution is square, where swapping width and height leaves the
            // depth size unchanged. Otherwise the rotation stays for pixel turning.
            switch (rot ?? VideoRotation.None)
            {
                case VideoRotation.Clockwise:
                    if (calibration.DepthCameraCalibration.ResolutionWidth == calibration.DepthCameraCalibration.ResolutionHeight)
                    {
                        this.calibration = MirrorColorResolution(this.calibration);
                        rot = VideoRotation.None;
                    }
                    break;
                case VideoRotation.UpsideDown:
                    this.calibration = MirrorColorResolution(this.calibration);
                    this.calibration = MirrorColorResolution(this.calibration);
                    rot = VideoRotation.None;
                    break;
                case VideoRotation.CounterClockwise:
                    if (calibration.DepthCameraCalibration.ResolutionWidth == calibration.DepthCameraCalibration.ResolutionHeight)
                    {
                        this.calibration = MirrorColorResolution(this.calibration);
                        this.calibration = MirrorColorResolution(this.calibration);
                        this.calibration = MirrorColorResolution(this.calibration);
                        rot = VideoRotation.None;
                    }
                    break;
            }
            // The value left here is the rotation the pixels still need. It is None whenever the
            // calibration absorbed it.
            this.rotation = rot ?? VideoRotation.None;
        }

        /// <summary>
        /// Each call applies one quarter turn to the whole calibration: two calls make a half turn,
        /// three make three quarters.
        /// </summary>
        static private Calibration MirrorColorResolution(Calibration calibration)
            => new Calibration
            {
                ColorCameraCalibration = MirrorColorResolution(calibration.ColorCameraCalibration),
                ColorResolution = calibration.ColorResolution,
                DepthCameraCalibration = MirrorColorResolution(calibration.DepthCameraCalibration),
                DepthMode = calibration.DepthMode,
                Extrinsics = MirrorColorResolution(calibration.Extrinsics)
            };

        /// <summary>
        /// Swaps width and height and hands the old height, which is the new width, to the
        /// intrinsics.
        /// </summary>
        static private CameraCalibration MirrorColorResolution(CameraCalibration value)
            => new CameraCalibration
            {
                Extrinsics = MirrorColorResolution(value.Extrinsics),
                Intrinsics = MirrorColorResolution(value.Intrinsics, value.ResolutionHeight),
                MetricRadius = value.MetricRadius,
                ResolutionWidth = value.ResolutionHeight,
                ResolutionHeight = value.ResolutionWidth,
            };

        static private CalibrationIntrinsics MirrorColorResolution(CalibrationIntrinsics value, int width)
            => new CalibrationIntrinsics
            {
                Model = value.Model,
                ParameterCount = value.ParameterCount,
                Parameters = MirrorColorResolution(value.Parameters, width)
            };

        /// <summary>
        /// Example: at 640x576 with Cx 320 and Cy 290, one turn passes width 576 and gives Cx 286,
        /// Cy 320. A second turn passes 640 and gives Cx 320, Cy 286, which is 640-320 and 576-290
        /// for a half turn.
        /// </summary>
        static private CalibrationIntrinsicParameters MirrorColorResolution(CalibrationIntrinsicParameters value, int width)
            => new CalibrationIntrinsicParameters
            {
                Codx = -value.Cody,
                Cody = value.Codx,
                Cx = width - value.Cy,
                Cy = value.Cx,
                Fx = value.Fy,
                Fy = value.Fx,
                K1 = value.K1,
                K2 = value.K2,
                K3 = value.K3,
                K4 = value.K4,
                K5 = value.K5,
                K6 = value.K6,
                P1 = -value.P2,
                P2 = value.P1,
                NotUsed = value.NotUsed
            };

        static private CalibrationExtrinsics[] MirrorColorResolution(CalibrationExtrinsics[] value)
            => value.Select(v => MirrorColorResolution(v)).ToArray();

        static private CalibrationExtrinsics MirrorColorResolution(CalibrationExtrinsics value)
            => new CalibrationExtrinsics
            {
                Translation = MirrorColorResolution(value.Translation),
                Rotation = MirrorColorResolution(value.Rotation)
            };

        /// <summary>
        /// (x, y, z) becomes (-y, x, z), a quarter turn about z; applied twice it gives (-x, -y,
        /// z).
        /// </summary>
        static private Float3 MirrorColorResolution(Float3 value)
            => new Float3(
                -value.Y,
                value.X,
                value.Z);

        /// <summary>
        /// Equals R·M·Rᵀ, with R the quarter turn of the Float3 overload, so the turned rotations
        /// stay consistent with the turned translations.
        /// </summary>
        static private Float3x3 MirrorColorResolution(Float3x3 value)
            => new Float3x3(
                value.M22, -value.M21, -value.M23,
                -value.M12, value.M11, value.M13,
                -value.M32, value.M31, value.M33);

        public VideoRotation GetRotation() => rotation;

        public int GetDepthWidth() => calibration.DepthCameraCalibration.ResolutionWidth;
        public int GetDepthHeight() => calibration.DepthCameraCalibration.ResolutionHeight;
        public int GetColorWidth() => calibration.ColorCameraCalibration.ResolutionWidth;
        public int GetColorHeight() => calibration.ColorCameraCalibration.ResolutionHeight;

        /// <summary>
        /// Nulls the transformation so ApplyColorToDepth rebuilds it if the session is used again.
        /// </summary>
        public void Dispose()
        {
            DisposableHelper.SafeDispose(transformation);
            this.transformation = null;
        }

        public bool IsAlive()
        {
            return this.approx.TryGetTarget(out var ap) && ap != null;
        }

        public bool MatchesResolution(int depthWidth, int depthHeight, int colorWidth, int colorHeight)
        {
            // Also requires the approximation to still be alive, so a session for a collected
            // approximation is never adopted.
            if (IsAlive() && depthWidth == GetDepthWidth() && depthHeight == GetDepthHeight() && colorWidth == GetColorWidth() && colorHeight == GetColorHeight())
            {
                return true;
            }

            return false;
        }

        public bool IsSameCalibration(IDepthToColorApproximation app)
        {
            // A dead session frees its transformation here; FindAdapterForApproximation then
            // removes it from the list.
            if (!this.approx.TryGetTarget(out var comparee) || comparee == null)
            {
                this.Dispose();
                return false;
            }

            if (app == null)
                return false;

            // Same instance is the quick path; otherwise the kind and the raw calibration data are
            // compared.
            if (comparee == app)
                return true;

            if (comparee.SpecCalibrationDataKind != app.SpecCalibrationDataKind)
                return false;

            if (comparee.SpecCalibrationData == null)
                return app.SpecCalibrationData == null;

            if (app.SpecCalibrationData == null)
                return false;

            if (comparee.SpecCalibrationData.Length != app.SpecCalibrationData.Length)
                return false;

            // Element-by-element comparison, so two empty arrays count as the same calibration.
            for (int i = 0; i < comparee.SpecCalibrationData.Length; ++i)
                if (comparee.SpecCalibrationData[i] != app.SpecCalibrationData[i])
                    return false;

            return true;
        }

        public void ApplyColorToDepth(Image depthCameramage, Image colorCameraImage, Image outputDeepCopy)
        {
            // Built from the possibly turned calibration on first use, and rebuilt after Dispose.
            if (transformation == null)
            {
                var adaptedCalib = this.calibration;
                transformation = adaptedCalib.CreateTransformation();
            }

            transformation.ColorImageToDepthCamera(depthCameramage, colorCameraImage, outputDeepCopy);
        }
    }
}
