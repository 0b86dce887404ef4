/*
 * Feeds per-camera view data and per-tracker pose matrices to a compute effect, then returns the
 * buffer that effect writes to. The constructor loads the effect, binds its parameters and sizes
 * the camera arrays from the list it is given. UpdateCameras fills those arrays and commits them
 * to the effect. UploadMatrices binds the pose matrix buffer, dispatches the effect and hands back
 * outputBuffer. Committed camera values stay on the effect until the next update, so one update
 * can serve several uploads.
 */
using System;
using System.Collections.Generic;
using evveTix.CharacterAnimation;
using evveTix.Optics;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.Toolkit.Graphics;

public sealed class CameraViewBinder : IDisposable
{
    // Shader
    private Effect HeatmapShaderComposite;

    // GraphicsDevice & Context
    private GraphicsDevice device;
    private DeviceContext context;

    private readonly Character3D m_avatar;
    private readonly int m_trackersCount;
    private readonly List<Camera> m_camerasCache;
    private readonly uint buffer_size;
    private readonly EffectParameter heatmapBlurXWeights;

    private readonly EffectParameter camerasViewProjections;
    private readonly EffectParameter camerasPositions;
    private readonly EffectParameter camerasExtraParameter;
    private readonly EffectParameter camerasFovQuotients;
    private readonly EffectParameter camerasAspectRatios;
    private readonly EffectParameter trackerPositions;

    private readonly Matrix[] camerasViewProjectionsReadout;
    private readonly Vector3[] camerasPositionsReadout;
    private readonly float[] camerasFovQuotientsReadout;
    private readonly float[] camerasAspectRatiosReadout;

    // Output
    public readonly Buffer<Vector4> outputBuffer;

    /// <summary>
    /// One output entry per tracker (pose) and readouts for each camera. The effect is named after
    /// this class and its parameters are bound by their field names (RenderPass.BindEffectParameters),
    /// as the source holds no names for them.
    /// </summary>
    public CameraViewBinder(SharpDX.Toolkit.Content.ContentManager content, int trackersCount, Character3D avatar, List<Camera> cameras)
    {
        device = GraphicsDeviceExtensions.GetGraphicsDevice(content);
        m_avatar = avatar;
        m_trackersCount = trackersCount;
        m_camerasCache = cameras;
        buffer_size = (uint)trackersCount;
        HeatmapShaderComposite = GraphicsExtensions.LoadEffect(content, nameof(CameraViewBinder));
        RenderPass.BindEffectParameters(this, HeatmapShaderComposite);
        camerasViewProjectionsReadout = new Matrix[cameras.Count];
        camerasPositionsReadout = new Vector3[cameras.Count];
        camerasFovQuotientsReadout = new float[cameras.Count];
        camerasAspectRatiosReadout = new float[cameras.Count];
        // Holds one Vector4 per tracker per camera. For example, 4 trackers and 3 cameras give 12
        // entries.
        outputBuffer = SharpDX.Toolkit.Graphics.Buffer.Structured.New<Vector4>(device, trackersCount * cameras.Count, true);
    }

    /// <summary>
    /// Releases the effect and output buffer that the constructor created.
    /// </summary>
    public void Dispose()
    {
        HeatmapShaderComposite.Dispose();
        outputBuffer.Dispose();
    }

    /// <summary>
    /// The loop runs to this list's own Count, so the list must hold no more cameras than the
    /// constructor's list. Otherwise the readout arrays are indexed past their end. The parameter
    /// also hides the m_camerasCache field of the same name.
    /// </summary>
    public void UpdateCameras(List<Camera> m_camerasCache)
    {
        // Update
        for (int i = 0; i < m_camerasCache.Count; i++)
        {
            // SharpDX multiplies row vectors, so View followed by Projection gives the combined
            // world-to-clip transform.
            camerasViewProjectionsReadout[i] = m_camerasCache[i].View * m_camerasCache[i].Projection;
            camerasPositionsReadout[i] = m_camerasCache[i].Position;
            camerasFovQuotientsReadout[i] = ComputeUnitHeight(m_camerasCache[i], m_avatar);
            camerasAspectRatiosReadout[i] = m_camerasCache[i].AspectRatio;
        }

        // Commit updated data
        camerasViewProjections.SetValue(camerasViewProjectionsReadout);
        camerasPositions.SetValue(camerasPositionsReadout);
        camerasFovQuotients.SetValue(camerasFovQuotientsReadout);
        camerasAspectRatios.SetValue(camerasAspectRatiosReadout);
    }

    public static float ComputeUnitHeight(Camera camera, Character3D loader)
    {
        var character = loader;
        var height = character.Height * 0.75f;
        // For example, a Height of 2 gives 1.5, and a UnitHeightAtUnitDistance of 0.5 then gives
        // 3. A zero UnitHeightAtUnitDistance with a nonzero height yields infinity through float
        // division.
        var fovQuotient = height / camera.UnitHeightAtUnitDistance;
        return fovQuotient;
    }

    public Buffer<Vector4> UploadMatrices(PoseBufferUploader uploader)
    {
        // The uploader's matrix buffer is bound on each call, so the dispatch reads the poses
        // current at that moment. The dispatch count comes from the constructor's camera list, not
        // from the list last passed to UpdateCameras.
        trackerPositions.SetResource<Buffer<Matrix>>(uploader.GetMatrixBuffer());

        // Composite
        GraphicsDeviceExtensions.ApplyComputeAndDispatch(HeatmapShaderComposite, m_camerasCache.Count);

        // Every call returns the same buffer instance.
        return outputBuffer;
    }
}
