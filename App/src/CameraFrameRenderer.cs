/*
 * Renders each enabled camera's frames through a chain of effects and hands the read-back pixel
 * buffers to a writer created by the export job, one frame per Run call. The constructor fixes the
 * frame range and allocates per-camera buffers keyed by camera index. OnStart then builds the
 * matching effects, Run fills the buffers and calls the writer, and OnStarted disposes the writer
 * and the effects. The buffer, effect and resample-grid dictionaries share the same camera-index
 * keys and enabling conditions, so the lookups in Run depend on createEffects having run first.
 */
#region using

using System;
using System.Collections.Generic;
using System.Linq;
using App.Views;
using velveMex;
using evveTix.CharacterAnimation;
using evveTix.Optics;
using SharpDX;
using SharpDX.Toolkit.Graphics;

#endregion

sealed class CameraFrameRenderer : PlaybackStage
{
    readonly ISkeletonRenderer m_renderer;
    readonly ExportJob m_job;
    Dictionary<int, Vector4[]> m_cameraSpaceData;
    Dictionary<int, Vector4[]> m_colorizedData;
    Dictionary<int, ImageSampling.ResampleGrid> m_resampleGrids;
    readonly bool m_useColor;
    Dictionary<int, CameraTextureEffect> m_textureEffects;
    Dictionary<int, CameraSpaceEffect> m_cameraSpaceEffects;
    Dictionary<int, ColorizedDepthEffect> m_colorizeEffects;
    readonly int m_beginFrame;
    readonly int m_endFrame;

    public CameraFrameRenderer(MotionCaptureSession session, TimelineClip clip, ExportJob job) : base(session, false)
    {
        m_job = job;
        // A binary-format export covers a range: the clip's frames when a clip is given, otherwise
        // the project's region of interest. Any other format covers only the current frame, so
        // begin equals end.
        if (m_job.GetBinaryFormat())
        {
            if (clip == null)
            {
                m_beginFrame = session.Project.RegionOfInterest.BeginFrame;
                m_endFrame = session.Project.RegionOfInterest.EndFrame;
            }
            else
            {
                m_beginFrame = clip.BeginFrame;
                m_endFrame = clip.EndFrame;
            }
        }
        else
            m_beginFrame = m_endFrame = session.Project.CurrentFrame;
        m_renderer = m_job.CreateWriter(m_beginFrame, m_endFrame);
        // Colour output needs all three conditions: the job's flip-axes option, secondary video
        // textures and a depth-to-colour mapping. When it is off, the colour dictionaries stay
        // null and reach the writer as null.
        m_useColor = m_job.GetFlipAxes() && session.GetSensorData().SecondaryVideoTextures != null && session.GetSensorData().HasDepthToColorMapping;
        m_cameraSpaceData = new Dictionary<int, Vector4[]>();
        m_colorizedData = m_useColor ? new Dictionary<int, Vector4[]>() : null;
        m_resampleGrids = m_useColor ? new Dictionary<int, ImageSampling.ResampleGrid>() : null;
        m_textureEffects = new Dictionary<int, CameraTextureEffect>();
        m_cameraSpaceEffects = new Dictionary<int, CameraSpaceEffect>();
        if (m_useColor)
            m_colorizeEffects = new Dictionary<int, ColorizedDepthEffect>();
        for (int i = 0; i < session.Project.GetCameraEntries().Count; i++)
        {
            if (m_job.GetEnabledItems()[i])
            {
                Camera camera = session.Scene.Cameras[i];
                // Holds one Vector4 per pixel, so a 640 by 480 camera gets 307,200 entries; Run
                // overwrites this buffer every frame.
                m_cameraSpaceData.Add(i, new Vector4[camera.ResolutionWidth * camera.ResolutionHeight]);
                // A camera without a secondary texture gets no colour buffer, and that missing key
                // is what later skips colourising for it.
                if (m_useColor && session.GetSensorData().SecondaryVideoTextures[i] != null)
                {
                    m_colorizedData.Add(i, new Vector4[camera.ResolutionWidth * camera.ResolutionHeight]);
                    m_resampleGrids.Add(i, new ImageSampling.ResampleGrid(camera.ResolutionHeight, camera.ResolutionWidth, camera.ResolutionHeight, camera.ResolutionWidth));
                }
            }
        }
    }

    public override int BeginFrame => m_beginFrame;

    public override int EndFrame => m_endFrame;

    protected override void OnStart()
    {
        ResetTimers();
        // The total vector count across all camera buffers is given to the writer before any frame
        // is rendered.
        int count = ImageSampling.CountAllVectors(m_cameraSpaceData);
        m_renderer.SetBoneVisible(count, m_useColor);
        createEffects();
    }

    void createEffects()
    {
        for (int i = 0; i < context.Project.GetCameraEntries().Count; i++)
        {
            if (m_job.GetEnabledItems()[i])
            {
                Camera camera = context.Scene.Cameras[i];
                var cameraSpaceEffect = new CameraSpaceEffect(context.Scene.Content, camera.ResolutionWidth, camera.ResolutionHeight);
                cameraSpaceEffect.UpdateDepthTable(context.Scene.GetDepthTable(i));
                m_cameraSpaceEffects.Add(i, cameraSpaceEffect);
                // Texture effects exist only when normals are written, and Run indexes
                // m_textureEffects only under the same condition.
                if (m_job.GetWriteNormals())
                    m_textureEffects.Add(i, new CameraTextureEffect(context.Scene.Content, PixelFormats2.Rgba32Float, camera.ResolutionWidth, camera.ResolutionHeight, m_job.GetScale()));
                // Keyed on the colour buffer, so a colourize effect exists exactly for the cameras
                // that Run will colourise.
                if (m_useColor && m_colorizedData.ContainsKey(i))
                    m_colorizeEffects.Add(i, new ColorizedDepthEffect(context.Scene.Content, PixelFormats2.Rgba32Float, camera.ResolutionWidth, camera.ResolutionHeight));
            }
        }
    }

    protected override void Run()
    {
        UpdateProgress();
        for (int i = 0; i < context.Project.GetCameraEntries().Count; i++)
        {
            if (m_job.GetEnabledItems()[i])
            {
                Camera camera = context.Scene.Cameras[i];
                Texture2DBase foreground = context.Scene.PrimaryForeground[i];
                TextureBuffer background = context.Scene.PrimaryBackground[i];
                // With normals on, the foreground first goes through the texture effect together
                // with the background, which must really be a Texture2D for the cast to succeed;
                // otherwise the foreground is used directly.
                Texture2DBase source = m_job.GetWriteNormals()
                    ? m_textureEffects[i].RenderWithCamera(foreground, (Texture2D)background, camera)
                    : foreground;
                ((Texture)m_cameraSpaceEffects[i].RenderCamera(source, camera)).GetData(m_cameraSpaceData[i], 0, 0, false);
                if (m_useColor && m_colorizedData.ContainsKey(i))
                {
                    var secondary = context.GetSensorData().SecondaryVideoTextures[i];
                    // The texture is fetched again because the constructor's null check only held
                    // at that time; a null here aborts the export.
                    if (secondary == null)
                        throw new ApplicationException(ResourceStrings4.GetString(-194554300));
                    ColorizedDepthEffect colorizeEffect = m_colorizeEffects[i];
                    IDepthToColorApproximation approximation = context.GetSensorData().DepthToColorApproximations[i];
                    ((Texture)colorizeEffect.Colorize(source, secondary, approximation)).GetData(m_colorizedData[i], 0, 0, false);
                }
            }
        }
        // Called once per frame after every enabled camera is processed, tagging the data with the
        // current frame.
        m_renderer.Render(m_cameraSpaceData, m_colorizedData, m_resampleGrids, context.Project.CurrentFrame);
        AdvanceFrame();
    }

    /// <summary>
    /// Passes the paused state to the writer and disposes it, runs the base handler, then releases
    /// the effects and refreshes the scene.
    /// </summary>
    protected override void OnStarted()
    {
        m_renderer.SetWireframe(IsPaused());
        m_renderer.Dispose();
        base.OnStarted();
        disposeEffects();
        context.Scene.Refresh();
    }

    void disposeEffects()
    {
        m_textureEffects.ToList().ForEach(kv => kv.Value.Dispose());
        // The colourize dictionary is null when colour is off, unlike the other two, which the
        // constructor always creates.
        if (m_colorizeEffects != null)
            m_colorizeEffects.ToList().ForEach(kv => kv.Value.Dispose());
        m_cameraSpaceEffects.ToList().ForEach(kv => kv.Value.Dispose());
    }
}
