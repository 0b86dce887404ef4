/*
 * Converts between text or integers and the app's enum values, and gathers per-camera points on
 * the GPU. EnumTextConverter pairs each Parse method, which lowercases its input and tests it
 * against stored texts, with a Format extension that returns a stored text for each value.
 * CameraOverlayRenderer2 loads a compute effect and sizes its buffers in the constructor.
 * SetCameras chooses a technique and loads per-camera parameters. SetCharacterCenter or
 * ClearCharacterCenter then sets a center value and runs one dispatch per camera into a shared
 * point buffer, recording counter values that callers read back through the getters. SetCameras
 * should come first, because the center methods dispatch with whatever technique and camera
 * parameters the effect currently holds.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using App.Views;
using SharpDX;
using SharpDX.Toolkit.Graphics;
using cytaRia;
using evveTix.CharacterAnimation;
using evveTix.MotionCapture;
using evveTix.Optics;
using Color = SharpDX.Color;

/// <summary>
/// Every Parse method lowercases its input with the invariant culture and then tests it against
/// stored texts in order. It throws the invalid-value argument exception built for argName when
/// none match, and a null input fails at ToLowerInvariant before any test. For every Parse/Format
/// pair on text, the text a formatter writes is one of those its parser tests.
/// </summary>
internal static class EnumTextConverter
{
    public static ProjectSubKind ParseProjectSubKind(string s, string argName = null)
    {
        var value = s.ToLowerInvariant();
        if (value == ResourceStrings4.GetString(-194600334)) return ProjectSubKind.Action;
        if (value == ResourceStrings4.GetString(-194600305)) return ProjectSubKind.Calibration;
        if (value == ResourceStrings4.GetString(-194600303)) return ProjectSubKind.General;
        // argName only labels the exception, so the default null leaves it unnamed.
        throw ExceptionMapper.CreateInvalidValueArgumentException(argName, null, false);
    }

    public static string FormatProjectSubKind(this ProjectSubKind pk)
    {
        switch (pk)
        {
            case ProjectSubKind.Action: return ResourceStrings4.GetString(-194600334);
            case ProjectSubKind.Calibration: return ResourceStrings4.GetString(-194600305);
            case ProjectSubKind.General: return ResourceStrings4.GetString(-194600303);
            // Reached only for a value outside the three named members, such as an integer cast to
            // the enum.
            default: throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194600275));
        }
    }


    public static MotionSettings.SourceKind ParseExportFormat(string s, string argName = null)
    {
        var value = s.ToLowerInvariant();
        // Three spellings map to Tsv, while FormatExportFormat writes only the first of them.
        if (value == ResourceStrings4.GetString(-194600264) ||
            value == ResourceStrings4.GetString(-194600269) ||
            value == ResourceStrings4.GetString(-194600243))
            return MotionSettings.SourceKind.Tsv;
        if (value == ResourceStrings4.GetString(-194600249))
            return MotionSettings.SourceKind.Clipboard;
        // ParsePointCloudFormat also accepts these two texts but maps them to
        // ExportFormat.Material, so the same text means Mat here and Material there.
        if (value == ResourceStrings4.GetString(-194600233) ||
            value == ResourceStrings4.GetString(-194600220))
            return MotionSettings.SourceKind.Mat;
        throw ExceptionMapper.CreateInvalidValueArgumentException(argName, null, false);
    }

    public static string FormatExportFormat(this MotionSettings.SourceKind exportContentType)
    {
        switch (exportContentType)
        {
            case MotionSettings.SourceKind.Tsv: return ResourceStrings4.GetString(-194600264);
            case MotionSettings.SourceKind.Clipboard: return ResourceStrings4.GetString(-194600249);
            case MotionSettings.SourceKind.Mat: return ResourceStrings4.GetString(-194600233);
            default: throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194600194));
        }
    }


    public static App.Views.ExportJob.ExportFormat ParsePointCloudFormat(string str, string argName = null)
    {
        var value = str.ToLowerInvariant();
        if (value == ResourceStrings4.GetString(-194593527)) return App.Views.ExportJob.ExportFormat.PointCloud;
        if (value == ResourceStrings4.GetString(-194573831)) return App.Views.ExportJob.ExportFormat.Obj;
        // Both texts shared with ParseExportFormat's Mat case land here. FormatPointCloudFormat
        // writes the second of them.
        if (value == ResourceStrings4.GetString(-194600220) ||
            value == ResourceStrings4.GetString(-194600233))
            return App.Views.ExportJob.ExportFormat.Material;
        if (value == ResourceStrings4.GetString(-194593533)) return App.Views.ExportJob.ExportFormat.Polygon;
        if (value == ResourceStrings4.GetString(-194593507)) return App.Views.ExportJob.ExportFormat.Part;
        if (value == ResourceStrings4.GetString(-194593513)) return App.Views.ExportJob.ExportFormat.Points;
        if (value == ResourceStrings4.GetString(-194640406)) return App.Views.ExportJob.ExportFormat.Xyz;
        throw ExceptionMapper.CreateInvalidValueArgumentException(argName, null, false);
    }

    public static string FormatPointCloudFormat(this App.Views.ExportJob.ExportFormat analyzeType)
    {
        switch (analyzeType)
        {
            case App.Views.ExportJob.ExportFormat.Obj: return ResourceStrings4.GetString(-194573831);
            case App.Views.ExportJob.ExportFormat.PointCloud: return ResourceStrings4.GetString(-194593527);
            // Writes the same stored text that FormatExportFormat uses for Mat.
            case App.Views.ExportJob.ExportFormat.Material: return ResourceStrings4.GetString(-194600233);
            case App.Views.ExportJob.ExportFormat.Polygon: return ResourceStrings4.GetString(-194593533);
            case App.Views.ExportJob.ExportFormat.Part: return ResourceStrings4.GetString(-194593507);
            case App.Views.ExportJob.ExportFormat.Points: return ResourceStrings4.GetString(-194593513);
            case App.Views.ExportJob.ExportFormat.Xyz: return ResourceStrings4.GetString(-194640406);
            default: throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194593503));
        }
    }

    /// <summary>
    /// Maps true and false to two fixed stored texts; no method in this class parses them back.
    /// </summary>
    public static string FormatBool(this bool b)
    {
        return b ? ResourceStrings4.GetString(-194628935) : ResourceStrings4.GetString(-194593476);
    }


    /// <summary>
    /// Unlike most parsers here, argName has no default, so callers must pass it, even as null.
    /// </summary>
    public static ClothingModel ParseClothingModel(string s, string argName)
    {
        var value = s.ToLowerInvariant();
        if (value == ResourceStrings4.GetString(-194593482) ||
            value == ResourceStrings4.GetString(-194593444))
            return ClothingModel.LongSleeveShirt;
        if (value == ResourceStrings4.GetString(-194593450) ||
            value == ResourceStrings4.GetString(-194593424) ||
            value == ResourceStrings4.GetString(-194593394))
            return ClothingModel.TShirt;
        // Four spellings are accepted for the combined model; FormatClothingModel writes the
        // first.
        if (value == ResourceStrings4.GetString(-194593401) ||
            value == ResourceStrings4.GetString(-194593369) ||
            value == ResourceStrings4.GetString(-194593437) ||
            value == ResourceStrings4.GetString(-194593341))
            return ClothingModel.TShirtOverLongSleeveShirt;
        throw ExceptionMapper.CreateInvalidValueArgumentException(argName, null, false);
    }
    /// <summary>
    /// Unlike the other formatters, an unnamed value throws the invalid-value argument exception
    /// labelled with argName rather than ArgumentOutOfRangeException.
    /// </summary>
    public static string FormatClothingModel(this ClothingModel clothingModel, string argName)
    {
        switch (clothingModel)
        {
            case ClothingModel.LongSleeveShirt: return ResourceStrings4.GetString(-194593482);
            case ClothingModel.TShirt: return ResourceStrings4.GetString(-194593450);
            case ClothingModel.TShirtOverLongSleeveShirt: return ResourceStrings4.GetString(-194593401);
            default: throw ExceptionMapper.CreateInvalidValueArgumentException(argName, null, false);
        }
    }
    public static Gender ParseGender(string s, string argName = null)
    {
        var value = s.ToLowerInvariant();
        // Each gender accepts two spellings, and FormatGender writes the first of each pair.
        if (value == ResourceStrings4.GetString(-194593313) ||
            value == ResourceStrings4.GetString(-194558263))
            return Gender.Male;
        if (value == ResourceStrings4.GetString(-194593302) ||
            value == ResourceStrings4.GetString(-194636731))
            return Gender.Female;
        throw ExceptionMapper.CreateInvalidValueArgumentException(argName, null, false);
    }

    public static string FormatGender(this Gender gender)
    {
        switch (gender)
        {
            case Gender.Male: return ResourceStrings4.GetString(-194593313);
            case Gender.Female: return ResourceStrings4.GetString(-194593302);
            default: throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194593305));
        }
    }

    public static CalibrationMarkerSize ParseCalibrationMarkerSize(string s,
        string argName = null)
    {
        var value = s.ToLowerInvariant();
        if (value == ResourceStrings4.GetString(-194593294)) return CalibrationMarkerSize.Small;
        if (value == ResourceStrings4.GetString(-194593778)) return CalibrationMarkerSize.Medium;
        if (value == ResourceStrings4.GetString(-194593765)) return CalibrationMarkerSize.Large;
        throw ExceptionMapper.CreateInvalidValueArgumentException(argName, null, false);
    }

    public static string FormatCalibrationMarkerSize(this CalibrationMarkerSize size)
    {
        switch (size)
        {
            case CalibrationMarkerSize.Small: return ResourceStrings4.GetString(-194593294);
            case CalibrationMarkerSize.Medium: return ResourceStrings4.GetString(-194593778);
            case CalibrationMarkerSize.Large: return ResourceStrings4.GetString(-194593765);
            default: throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194593769));
        }
    }


    public static CalibrationMode ParseCalibrationMode(string str, string argName = null)
    {
        var value = str.ToLowerInvariant();
        if (value == ResourceStrings4.GetString(-194640082)) return CalibrationMode.Normal;
        if (value == ResourceStrings4.GetString(-194593758)) return CalibrationMode.Fast;
        if (value == ResourceStrings4.GetString(-194593731)) return CalibrationMode.Extended;
        if (value == ResourceStrings4.GetString(-194593716)) return CalibrationMode.Extreme;
        throw ExceptionMapper.CreateInvalidValueArgumentException(argName, null, false);
    }

    public static string FormatCalibrationMode(this CalibrationMode mode)
    {
        switch (mode)
        {
            case CalibrationMode.Normal: return ResourceStrings4.GetString(-194640082);
            case CalibrationMode.Fast: return ResourceStrings4.GetString(-194593758);
            case CalibrationMode.Extended: return ResourceStrings4.GetString(-194593731);
            case CalibrationMode.Extreme: return ResourceStrings4.GetString(-194593716);
            default: throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194593702));
        }
    }


    /// <summary>
    /// Unknown is an ordinary value that parses and formats like the others. Only text outside the
    /// four stored spellings throws.
    /// </summary>
    public static MultiCameraSystemCalibrationStatistics.Quality ParseCalibrationQuality(string str, string argName = null)
    {
        var value = str.ToLowerInvariant();
        if (value == ResourceStrings4.GetString(-194593707)) return MultiCameraSystemCalibrationStatistics.Quality.Failed;
        if (value == ResourceStrings4.GetString(-194593694)) return MultiCameraSystemCalibrationStatistics.Quality.Good;
        if (value == ResourceStrings4.GetString(-194593667)) return MultiCameraSystemCalibrationStatistics.Quality.Perfect;
        if (value == ResourceStrings4.GetString(-194563352)) return MultiCameraSystemCalibrationStatistics.Quality.Unknown;
        throw ExceptionMapper.CreateInvalidValueArgumentException(argName, null, false);
    }

    public static string FormatCalibrationQuality(this MultiCameraSystemCalibrationStatistics.Quality q)
    {
        switch (q)
        {
            case MultiCameraSystemCalibrationStatistics.Quality.Failed: return ResourceStrings4.GetString(-194593707);
            case MultiCameraSystemCalibrationStatistics.Quality.Good: return ResourceStrings4.GetString(-194593694);
            case MultiCameraSystemCalibrationStatistics.Quality.Perfect: return ResourceStrings4.GetString(-194593667);
            case MultiCameraSystemCalibrationStatistics.Quality.Unknown: return ResourceStrings4.GetString(-194563352);
            default: throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194593653));
        }
    }

    /// <summary>
    /// Two spellings give Generic. This class has no formatter for DeviceKind, so its text is read
    /// here but never written.
    /// </summary>
    public static DeviceKind ParseDeviceKind(string str, string argName)
    {
        var value = str.ToLowerInvariant();
        if (value == ResourceStrings4.GetString(-194640846)) return DeviceKind.None;
        if (value == ResourceStrings4.GetString(-194593622) ||
            value == ResourceStrings4.GetString(-194593658))
            return DeviceKind.Generic;
        if (value == ResourceStrings4.GetString(-194593629)) return DeviceKind.Stereo;
        if (value == ResourceStrings4.GetString(-194593587)) return DeviceKind.Depth;
        if (value == ResourceStrings4.GetString(-194593593)) return DeviceKind.Wide;
        if (value == ResourceStrings4.GetString(-194593616)) return DeviceKind.Inertial;
        throw ExceptionMapper.CreateInvalidValueArgumentException(argName, null, false);
    }

    /// <summary>
    /// Fills the stored format string with value through string.Format and returns the result.
    /// </summary>
    public static string FormatMessage(string value, string argName)
    {
        return string.Format(ResourceStrings4.GetString(-194593577), value);
    }

    public static Color ParseHtmlColor(string htmlStr, string argName)
    {
        System.Drawing.Color c;
        try
        {
            // FromHtml accepts hex forms such as #RRGGBB as well as known color names. Any
            // exception it raises becomes the inner exception of a message naming htmlStr, which
            // is then passed to the invalid-value argument exception for argName.
            c = ColorTranslator.FromHtml(htmlStr);
        }
        catch (Exception e)
        {
            throw ExceptionMapper.CreateInvalidValueArgumentException(argName,
                new Exception(string.Format(ResourceStrings4.GetString(-194593562), htmlStr), e), false);
        }
        // Copies the channels into a SharpDX color in R, G, B, A order. A six-digit hex string
        // yields alpha 255.
        return new Color(c.R, c.G, c.B, c.A);
    }
    public static string FormatHtmlColor(this Color c)
    {
        // System.Drawing takes alpha first, so the channels are reordered to A, R, G, B.
        var argbColor = System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B);
        // A color built by FromArgb is not a named color, so ToHtml returns #RRGGBB without alpha.
        // For example, A=128, R=255, G=0, B=0 yields #FF0000, which ParseHtmlColor reads back with
        // alpha 255.
        var s = ColorTranslator.ToHtml(argbColor);

        return s;
    }

    /// <summary>
    /// Returns SharpAvi codec four-character codes. Two spellings select MotionJpeg, and this class
    /// has no formatter for the reverse direction.
    /// </summary>
    public static SharpAvi.FourCC ParseCodecId(string str, string argName = null)
    {
        var value = str.ToLowerInvariant();
        if (value == ResourceStrings4.GetString(-194592988)) return SharpAvi.CodecIds.Uncompressed;
        if (value == ResourceStrings4.GetString(-194592969) ||
            value == ResourceStrings4.GetString(-194592959))
            return SharpAvi.CodecIds.MotionJpeg;
        throw ExceptionMapper.CreateInvalidValueArgumentException(argName, null, false);
    }
    /// <summary>
    /// Accepts only 0, 1 and 2, exactly the values TrackingModeToInt produces, so the two methods
    /// invert each other.
    /// </summary>
    public static TrackingMode IntToTrackingMode(int i, string argName)
    {
        switch (i)
        {
            case 0:
                return TrackingMode.DoNotTrack;
            case 1:
                return TrackingMode.Track;
            case 2:
                return TrackingMode.TrackDnn;
            default:
                throw ExceptionMapper.CreateInvalidValueArgumentException(argName, null, false);

        }
    }

    public static int TrackingModeToInt(this TrackingMode tm)
    {
        switch (tm)
        {
            case TrackingMode.DoNotTrack:
                return 0;
            case TrackingMode.Track:
                return 1;
            case TrackingMode.TrackDnn:
                return 2;
            default:
                throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194592932));
        }
    }

    /// <summary>
    /// Accepts only 1 and 2, so 0 is rejected. FormatModeFlag writes stored text rather than these
    /// integers, so it does not invert this method.
    /// </summary>
    public static MotionCaptureSession.TrackingRequestKind ParseModeFlag(int modeArg, string argName)
    {
        switch (modeArg)
        {
            case 1:
                return MotionCaptureSession.TrackingRequestKind.Primary;
            case 2:
                return MotionCaptureSession.TrackingRequestKind.Secondary;
            default:
                throw ExceptionMapper.CreateInvalidValueArgumentException(argName, null, false);

        }
    }

    public static string FormatModeFlag(this MotionCaptureSession.TrackingRequestKind tm)
    {
        switch (tm)
        {
            case MotionCaptureSession.TrackingRequestKind.Primary:
                return ResourceStrings4.GetString(-194592937);
            case MotionCaptureSession.TrackingRequestKind.Secondary:
                return ResourceStrings4.GetString(-194592903);
            default:
                throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194592885));
        }
    }

}

/// <summary>
/// The capture device kinds that EnumTextConverter.ParseDeviceKind reads (the motion-transfer
/// ExportProfile is another type).
/// </summary>
internal enum DeviceKind
{
    /// <summary>
    /// Members take the default values 0 to 5 in declaration order.
    /// </summary>
    None,
    Generic,
    Stereo,
    Depth,
    Wide,
    Inertial
}

/// <summary>
/// Runs a compute effect once per camera over the multi-camera renderer's target and collects the
/// output into one shared Vector4 buffer, recording the counter value after each camera in
/// frameInfo.
/// </summary>
public sealed class CameraOverlayRenderer2 : IDisposable
{
    /// <summary>
    /// Holds the techniques and parameters that every method here sets by stored name; SetCameras
    /// switches its current technique.
    /// </summary>
    private readonly Effect matericSkeletonEffect;
    /// <summary>
    /// RenderDots sets it to the multi-camera renderer's target before the per-camera dispatches.
    /// </summary>
    private readonly EffectParameter colorTextureEffectParam;
    private readonly MultiCameraRenderer2 multiCameraRenderer;
    private readonly GraphicsDevice device;
    /// <summary>
    /// Created with width * height * MaxCameraCount elements and unordered access enabled, so 640
    /// by 480 gives 1,228,800 elements. RenderDots clears, binds and fills it, and callers read it
    /// through GetPointBuffer.
    /// </summary>
    private Buffer<Vector4> vertexBuffer;
    public Buffer<Vector4> GetPointBuffer() => vertexBuffer;
    private void SetVertexBuffer(Buffer<Vector4> value) => vertexBuffer = value;

    /// <summary>
    /// A one-element buffer handed to ReadCounterValue together with the point buffer after each
    /// dispatch.
    /// </summary>
    private readonly Buffer<uint> pixelBuffer;

    /// <summary>
    /// Fixed at 4 in the constructor and used to size frameInfo and the point buffer. RenderDots
    /// needs CameraCount no larger than this, since frameInfo has MaxCameraCount + 1 entries.
    /// </summary>
    public readonly int MaxCameraCount;

    /// <summary>
    /// Holds the tile size: 8 with the fish-eye technique and 4 otherwise. It stays 0 until
    /// SetCameras runs.
    /// </summary>
    private int pixelBufferLength;
    public int GetTileSize() => pixelBufferLength;
    private void SetPixelBufferLength(int value) => pixelBufferLength = value;

    /// <summary>
    /// Width and height from the constructor, used as the X and Y group counts of every dispatch.
    /// </summary>
    private int groupCountX;
    private int groupCountY;

    /// <summary>
    /// Each RenderDots run zeroes entry 0 and stores the counter value read after camera ci in
    /// entry ci + 1; entries past the current camera count keep older values. GetPrefixCounts
    /// returns this array itself, not a copy.
    /// </summary>
    private uint[] frameInfo;
    public uint[] GetPrefixCounts() => frameInfo;

    /// <summary>
    /// The counter value after the last camera of the latest RenderDots run, read through
    /// GetTotalCount.
    /// </summary>
    private int frameInfoLength;
    public int GetTotalCount() => frameInfoLength;
    private void SetFrameInfoLength(int value) => frameInfoLength = value;

    private bool dirtyDevText;

    public static readonly bool IsSupported = true;

    /// <summary>
    /// Gathers the points of up to four cameras' frames of width by height from the multi-camera
    /// renderer's target, one point per pixel at most. The effect is named after this class and
    /// its texture parameter is bound by its field name, as the source holds no names for them.
    /// </summary>
    public CameraOverlayRenderer2(SharpDX.Toolkit.Content.ContentManager content, MultiCameraRenderer2 renderer, int width, int height)
    {
        // The device has to be obtained first because both buffers below are created on it.
        device = GraphicsDeviceExtensions.GetGraphicsDevice(content);
        multiCameraRenderer = renderer;
        matericSkeletonEffect = GraphicsExtensions.LoadEffect(content, nameof(CameraOverlayRenderer2));
        RenderPass.BindEffectParameters(this, matericSkeletonEffect);
        MaxCameraCount = 4;
        // MaxCameraCount is assigned before this line because frameInfo and the point buffer are
        // sized from it; left at its default of 0, they would be sized as if there were no
        // cameras.
        frameInfo = new uint[MaxCameraCount + 1];
        groupCountX = width;
        groupCountY = height;
        SetVertexBuffer(SharpDX.Toolkit.Graphics.Buffer.Structured.New<Vector4>(device, width * height * MaxCameraCount, true));
        pixelBuffer = SharpDX.Toolkit.Graphics.Buffer.Structured.New<uint>(device, 1);
    }


    /// <summary>
    /// Precondition: at most four cameras, the length of both parameter arrays, and slots without a
    /// camera stay zero. These values reach a dispatch only when SetCharacterCenter or
    /// ClearCharacterCenter next runs RenderDots.
    /// </summary>
    public void SetCameras(List<Camera> cameras, bool fishEye)
    {
        // The technique and tile size are set before the loop because the per-camera W value reads
        // GetTileSize.
        if (fishEye)
        {
            matericSkeletonEffect.CurrentTechnique = matericSkeletonEffect.Techniques[ResourceStrings4.GetString(-194525157)];
            SetPixelBufferLength(8);
        }
        else
        {
            matericSkeletonEffect.CurrentTechnique = matericSkeletonEffect.Techniques[ResourceStrings4.GetString(-194525140)];
            SetPixelBufferLength(4);
        }

        var cameraPositionParameters = new Vector4[4];
        var cameraMarkerDirs = new Vector3[4];

        for (var i = 0; i < cameras.Count; i++)
        {
            var cam = cameras[i];
            cameraPositionParameters[i].X = cam.Position.X;
            cameraPositionParameters[i].Y = cam.Position.Y;
            cameraPositionParameters[i].Z = cam.Position.Z;
            // With UnitHeightAtUnitDistance 1, tile size 4 and ResolutionHeight 1080, W is 1 * 2 *
            // 1.41 * 4 / 1080, about 0.0104; the fish-eye tile size of 8 doubles it.
            cameraPositionParameters[i].W = cam.UnitHeightAtUnitDistance * 2.0f * 1.41f * GetTileSize() / cam.ResolutionHeight;
            // Marker directions are filled only when there is exactly one camera, at 0.05 times
            // its Direction. With several cameras, all four directions stay zero.
            if (cameras.Count == 1)
            {
                cameraMarkerDirs[i] = cam.Direction * 0.05f;
            }
        }

        matericSkeletonEffect.Parameters[ResourceStrings4.GetString(-194525122)].SetValue(cameraPositionParameters);
        matericSkeletonEffect.Parameters[ResourceStrings4.GetString(-194525077)].SetValue(cameraMarkerDirs);

        dirtyDevText = true;
    }

    /// <summary>
    /// XYZ is the translation of the middle-spine transform in the given pose, and W is three
    /// quarters of the character height, so a height of 1.8 gives 1.35.
    /// </summary>
    public static Vector4 ComputeCenterPosition(Character3D m, Pose3D pose)
    {
        var msMat = m.MiddleSpine.GetAbsoluteTransform(pose);
        var pos = msMat.TranslationVector;
        var s = m.Height * 0.75f;
        return new Vector4(pos, s);
    }

    public void SetCharacterCenter(Character3D m, Pose3D pose)
    {
        var point = ComputeCenterPosition(m, pose);
        // This is the same parameter that ClearCharacterCenter zeroes, and both methods recompute
        // the points at once.
        matericSkeletonEffect.Parameters[ResourceStrings4.GetString(-194525048)].SetValue(point);
        RenderDots();
    }

    public void ClearCharacterCenter()
    {
        // A zero vector, W included, replaces the center, and the points are still recomputed.
        matericSkeletonEffect.Parameters[ResourceStrings4.GetString(-194525048)].SetValue(Vector4.Zero);
        RenderDots();
    }

    void RenderDots()
    {
        // Current targets are reset before the point buffer is cleared and bound for unordered
        // access.
        device.ResetTargets();
        // Clearing to zero before the loop overwrites the output of any earlier run.
        device.Clear(GetPointBuffer(), Int4.Zero);

        GraphicsDeviceExtensions.BindAsUnorderedAccess(GetPointBuffer(), device);

        colorTextureEffectParam.SetResource(multiCameraRenderer.GetTarget());

        // totalCounter starts at 0 and is passed by reference after each camera, so frameInfo[ci +
        // 1] records its value after camera ci. If the reads gave 100 and then 250, frameInfo
        // would begin 0, 100, 250.
        frameInfo[0] = 0;
        uint totalCounter = 0;
        for (var ci = 0; ci < multiCameraRenderer.CameraCount; ci++)
        {
            // The stored-name parameter is set to ci before each dispatch, so every dispatch runs
            // with its own camera index.
            matericSkeletonEffect.Parameters[ResourceStrings4.GetString(-194525033)].SetValue(ci);

            // Dispatches width by height by 1 groups for each camera.
            GraphicsDeviceExtensions.ApplyComputeAndDispatch(matericSkeletonEffect, new Int3(groupCountX, groupCountY, 1));

            GraphicsDeviceExtensions.ReadCounterValue(GetPointBuffer(), device, pixelBuffer, ref totalCounter);
            frameInfo[ci + 1] = totalCounter;
        }

        // The final counter value becomes the total that GetTotalCount returns.
        SetFrameInfoLength((int)totalCounter);
    }

    public void Dispose()
    {
        // Disposes the effect and the two buffers this class created; the multi-camera renderer
        // and the device are not disposed here.
        DisposableHelper.SafeDispose(matericSkeletonEffect, pixelBuffer, GetPointBuffer());
    }
}
