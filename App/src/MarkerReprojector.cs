/*
 * Builds GPU textures that describe marker observations for a window of frames and a set of
 * cameras, renders an error image through an effect, and reduces that image to per-row values. The
 * constructor uploads immutable 2D marker positions and a dynamic occlusion mask, both laid out
 * with one row per camera and one column per frame, and picks a technique by camera count. Each
 * RenderMarkers call uploads view-projection matrices, inverses, positions and sync delays, one
 * texture row per entry of its camera array, then draws into the samples-by-rayResolution target.
 * AccumulateErrors reads that target back through a filter pass.
 */
using System;
using evveTix.MotionCapture.Calibration;
using evveTix.Optics;
using SharpDX;
using SharpDX.Toolkit.Content;
using SharpDX.Toolkit.Graphics;
using ResourceUsage = SharpDX.Direct3D11.ResourceUsage;
using Texture2D = SharpDX.Toolkit.Graphics.Texture2D;

public sealed class MarkerReprojector : RenderPass
{
    /// <summary>
    /// samples is both the frame count and the target width, so the target has one column per frame
    /// and rayResolution rows. cameras holds indices into project.GetCameras().
    /// </summary>
    public MarkerReprojector(
        ContentManager content, 
        MotionProject project, 
        int rayResolution,
        int[] cameras, 
        int startFrame,
        int samples)            
        : base(content, ResourceStrings4.GetString(-194636354), PixelFormats2.R32Float,
            samples, rayResolution)
    {      
        m2DCameraIds = cameras;
        // Binding fills the parameter holder from the effect. It must come before the
        // MaxCamerasCount read below and before every SetValue or SetResource call on the holder.
        RenderPass.BindEffectParameters(mMarkerReprojectionBatchParameters, effect);
        if (m2DCameraIds.Length > mMarkerReprojectionBatchParameters.MaxCamerasCount.GetValue<int>())
        {
            throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194636324),
                string.Format(ResourceStrings4.GetString(-194636313), mMarkerReprojectionBatchParameters.MaxCamerasCount.GetValue<int>()));
        }
        // These four fields must be assigned before the texture builders below, which read the
        // project, start frame and frame count.
        mProject = project;
        mRayResolution = rayResolution;
        mStart = startFrame;
        mFramesCount = samples;
        RenderPass.SetSamplers(effect, device.SamplerStates.PointClamp);
        // After every sampler on the effect is set to point clamping, this one named sampler is
        // set to linear clamping.
        effect.Parameters[ResourceStrings4.GetString(-194636738)].SetResource(device.SamplerStates.LinearClamp);

        Vector2[] markerPositions = GetTextureTwoVectorsFromCameras();
        // The texture is samples wide with one row per camera, matching the camera-major order of
        // GetTextureTwoVectorsFromCameras. Immutable usage means the marker positions cannot be
        // re-uploaded for the life of this instance.
        m2DMarkerPositionsInAllCamerasCompilt = GraphicsExtensions.CreateTextureFromData(device, samples, cameras.Length,
            PixelFormats2.Rg32Float, markerPositions, TextureFlags.ShaderResource, ResourceUsage.Immutable);
        mMarkerReprojectionBatchParameters.Markers2DTexture.SetResource(m2DMarkerPositionsInAllCamerasCompilt);

        // The CPU mask array mirrors the same camera-major layout. The texture is Dynamic so that
        // UpdateOcclusionMask can refill and re-upload it later.
        mOcclusionMaskData = new float[samples * cameras.Length];
        m2DOcclusionMasks = GraphicsExtensions.CreateTextureArray(device, samples, cameras.Length, PixelFormats2.R32Float,
            TextureFlags.ShaderResource, 1, ResourceUsage.Dynamic);
        UpdateOcclusionMask();
        mMarkerReprojectionBatchParameters.OcclusionMaskTexture.SetResource(m2DOcclusionMasks);
        mMarkerReprojectionBatchParameters.Epsilon.SetValue(2.2E-44f);
        mMarkerReprojectionBatchParameters.NegativeEpsilon.SetValue(-1.0E-45f);
        mMarkerReprojectionBatchParameters.PositiveEpsilon.SetValue(float.Epsilon);
        mMarkerReprojectionBatchParameters.CamerasCount.SetValue(cameras.Length);
        // Width and height come from the first listed camera alone, so the effect sees one
        // resolution for every listed camera.
        mMarkerReprojectionBatchParameters.ResolutionWidth.SetValue(project.GetCameras()[cameras[0]].ResolutionWidth);
        mMarkerReprojectionBatchParameters.ResolutionHeight.SetValue(project.GetCameras()[cameras[0]].ResolutionHeight);
        // Each camera's matrix fills four Rgba32Float texels, one per matrix row, so the width is
        // cameras times 4. The height of rayResolution gives one row per camera-array entry. For
        // example, 3 cameras and 64 rows give a 12×64 texture and a 768-element staging array.
        mViewProjectionTexture = GraphicsExtensions.CreateTextureArray(device, cameras.Length * 4, rayResolution,
            PixelFormats2.Rgba32Float, TextureFlags.ShaderResource, 1, ResourceUsage.Dynamic);
        m2DSectionMatrices = new Vector4[mViewProjectionTexture.Width * mViewProjectionTexture.Height];
        mMarkerReprojectionBatchParameters.ViewProjectionTexture.SetResource(mViewProjectionTexture);
        // The inverse matrices use exactly the same dimensions and indexing as the forward
        // matrices.
        mInverseViewProjectionTexture = GraphicsExtensions.CreateTextureArray(device, mViewProjectionTexture.Width,
            mViewProjectionTexture.Height, PixelFormats2.Rgba32Float, TextureFlags.ShaderResource, 1,
            ResourceUsage.Dynamic);
        m2DSectionMatricesInverse =  new Vector4[mInverseViewProjectionTexture.Width * mInverseViewProjectionTexture.Height];
        mMarkerReprojectionBatchParameters.InverseViewProjectionTexture.SetResource(mInverseViewProjectionTexture);
        // Positions and sync delays take one texel per camera in each row.
        mCameraPositionTexture = GraphicsExtensions.CreateTextureArray(device, cameras.Length, rayResolution, PixelFormats2.Rgba32Float, TextureFlags.ShaderResource, 1,
            ResourceUsage.Dynamic);
        m2DCameraPositions = new Vector4[mCameraPositionTexture.Width * mCameraPositionTexture.Height];
        mMarkerReprojectionBatchParameters.CameraPositionTexture.SetResource(mCameraPositionTexture);
        mSyncDelayTexture = GraphicsExtensions.CreateTextureArray(device, cameras.Length, rayResolution, PixelFormats2.R32Float, TextureFlags.ShaderResource, 1,
            ResourceUsage.Dynamic);
        m2DSyncDelays = new float[mSyncDelayTexture.Width * mSyncDelayTexture.Height];
        mMarkerReprojectionBatchParameters.SyncDelayTexture.SetResource(mSyncDelayTexture);
        // The filter pass reads this pass's target and produces output of the same
        // samples-by-rayResolution size.
        mGaussFilter = new EffectTextureRenderer(content, ResourceStrings4.GetString(-194525461), PixelFormats2.R32Float, samples, rayResolution);
        // This read-back buffer holds rayResolution floats, which is the most AccumulateErrors can
        // add per call.
        mDummyTargets = new float[rayResolution];
        RenderPass.SetSamplers(mGaussFilter.GetEffect(), device.SamplerStates.PointClamp);
        // Dedicated techniques cover 2 to 6 cameras. A count of 8, and every other count such as 1
        // or 7, uses the generic technique.
        switch (cameras.Length)
        {
            case 2:
                effect.CurrentTechnique = mMarkerReprojectionBatchParameters.Technique2Cameras;
                break;

            case 3:
                effect.CurrentTechnique = mMarkerReprojectionBatchParameters.Technique3Cameras;
                break;

            case 4:
                effect.CurrentTechnique = mMarkerReprojectionBatchParameters.Technique4Cameras;
                break;

            case 5:
                effect.CurrentTechnique = mMarkerReprojectionBatchParameters.Technique5Cameras;
                break;

            case 6:
                effect.CurrentTechnique = mMarkerReprojectionBatchParameters.Technique6Cameras;
                break;

            case 8:
                effect.CurrentTechnique = mMarkerReprojectionBatchParameters.TechniqueAnyCameras;
                break;
            default:
                effect.CurrentTechnique = mMarkerReprojectionBatchParameters.TechniqueAnyCameras;
                break;
        }                     
    }

    /// <summary>
    /// Holds the effect's parameters and techniques, which RenderPass.BindEffectParameters fills in
    /// the constructor.
    /// </summary>
    private class MarkerReprojectionBatchParameters
    {
        public EffectParameter Epsilon;
        public EffectParameter NegativeEpsilon;
        public EffectParameter PositiveEpsilon;
        public EffectParameter CamerasCount;
        public EffectParameter MaxCamerasCount;
        public EffectParameter ResolutionWidth;
        public EffectParameter ResolutionHeight;
        public EffectParameter Markers2DTexture;
        public EffectParameter OcclusionMaskTexture;
        public EffectParameter ViewProjectionTexture;
        public EffectParameter InverseViewProjectionTexture;
        public EffectParameter CameraPositionTexture;
        public EffectParameter SyncDelayTexture;
        public EffectTechnique Technique6Cameras;
        public EffectTechnique Technique5Cameras;
        public EffectTechnique Technique4Cameras;
        public EffectTechnique Technique3Cameras;
        public EffectTechnique Technique2Cameras;
        public EffectTechnique Technique8CamerasTest;
        public EffectTechnique TechniqueAnyCameras;
        public EffectTechnique TechniqueAnyCameras1;
    }

    public int GetFirstFrame()
    {
        return mStart;
    }


    /// <summary>
    /// The last frame is inclusive: a start of 10 with 5 frames gives 14.
    /// </summary>
    public int GetLastFrame()
    {
        return mStart + mFramesCount - 1;
    }



    /// <summary>
    /// Entry k*mFramesCount+k1 holds camera k's first 2D marker in frame start+k1. With 4 frames
    /// and 2 cameras, camera 1 in frame 2 lands at index 6. Frames whose MarkerPositions2D is null
    /// keep the default (0,0).
    /// </summary>
    private Vector2[] GetTextureTwoVectorsFromCameras()
    {
       Vector2[] m2DMarkerPositionsInAllCameras = new Vector2[mFramesCount * m2DCameraIds.Length];
       int start = GetFirstFrame();
       for (int k1 = 0; k1 < mFramesCount; k1++)
       {
            for (int k = 0; k < m2DCameraIds.Length; k++)
            {
                int index = k * mFramesCount + k1;
                if (mProject.GetCalibrationFrames()[start + k1].MarkerPositions2D != null)
                {
                    m2DMarkerPositionsInAllCameras[index] = mProject.GetCalibrationFrames()[start + k1].MarkerPositions2D[m2DCameraIds[k], 0];
                }
            }
       }
       return m2DMarkerPositionsInAllCameras;
    }

    /// <summary>
    /// Clamps the region-of-interest frame count to 4096: 10000 frames give 4096, and 300 give 300.
    /// </summary>
    public static int GetFrameCount(MotionProject a, GraphicsDevice graphicsDevice)
    {
        int retval;            
        int count             = a.RegionOfInterest.FramesCount;
        int max2DTextureSize  = Math.Min(count, 4096);
        retval = max2DTextureSize;
        return retval;
    }     

    /// <summary>
    /// Row k and camera i map to index k*cameraCount+i, and each matrix takes four consecutive
    /// Vector4s starting at index*4. The outer length must not exceed rayResolution, and each inner
    /// array needs at least as many cameras as the constructor received, or the staging arrays
    /// overflow.
    /// </summary>
    private void SetViewProjectionTextureData(Camera[][] cameras)
    {
        int i, k;
        int allFramesCount = cameras.Length;
        int cameraCount = m2DCameraIds.Length;
        for (k = 0; k < allFramesCount; k++)
        {
            for (i = 0; i < m2DCameraIds.Length; i++)
            {
                int index = k * cameraCount + i;
                Camera c = cameras[k][i];
                Matrix m = c.View * c.Projection;
                RenderPass.WriteMatrixRows(m, m2DSectionMatrices, index*4);
                Matrix inv = Matrix.Invert(m);
                RenderPass.WriteMatrixRows(inv, m2DSectionMatricesInverse, index*4);
                m2DCameraPositions[index] = new Vector4(c.Position, 0);
                m2DSyncDelays[index] = c.SyncDelay;
            }
        }
        // All four textures are re-uploaded whole on each call. Rows past the current outer length
        // keep data from earlier calls.
        mViewProjectionTexture.SetData(m2DSectionMatrices);
        mInverseViewProjectionTexture.SetData(m2DSectionMatricesInverse);
        mCameraPositionTexture.SetData(m2DCameraPositions);
        mSyncDelayTexture.SetData(m2DSyncDelays);
    }

    /// <summary>
    /// A cell gets 0 when the frame's first marker has a valid 3D position, is an inlier, has 2D
    /// data and is not occluded in that camera. Every other cell gets 1. This can be called again
    /// to re-upload the mask after the calibration frames change.
    /// </summary>
    public void UpdateOcclusionMask()
    {
        int   i, l;
        CalibrationFrame frame;
        int frameIndex = GetFirstFrame();
        for (l = 0; l < mFramesCount; l++)
        {
            for (i = 0; i < m2DCameraIds.Length; i++)
            {
                int index = i * mFramesCount + l;

                frame = mProject.GetCalibrationFrames()[frameIndex];
                // Short-circuit evaluation skips IsOccluded for frames without 2D data, so those
                // frames are masked as 1.
                if (frame.MarkerPosition3DValid[0] && frame.IsInlier[0] && frame.MarkerPositions2D != null &&
                    !frame.IsOccluded(m2DCameraIds[i], 0))
                {
                    mOcclusionMaskData[index] = 0f;
                }
                else
                {
                    mOcclusionMaskData[index] = 1f;
                }
            }
            frameIndex++;
        }
        m2DOcclusionMasks.SetData(mOcclusionMaskData);
    }


    /// <summary>
    /// Uploads the camera data, then clears the target to zero under opaque blending. It then draws
    /// a region mFramesCount wide and allCameras.Length tall.
    /// </summary>
    public void RenderMarkers(Camera[][] allCameras)
    {
        SetViewProjectionTextureData(allCameras);
        int count = allCameras.Length;
        Rectangle sourceRectangle = new Rectangle(0, 0, mFramesCount, count);
        device.SetBlendState(device.BlendStates.Opaque);
        base.BindTargets();
        device.Clear(ClearOptions.Target, (Color4)new Color(0), 1f, 0);
        Apply2(mFramesCount, mRayResolution, sourceRectangle, sourceRectangle);
        base.OnAfterRender();
    }

    /// <summary>
    /// Adds the filtered result of the last RenderMarkers call to targets element by element.
    /// targets must be no longer than rayResolution.
    /// </summary>
    public void AccumulateErrors(double[] targets)
    {
        RunGaussFilter(targets.Length, targets);
    }

    private void RunGaussFilter(int count, double[] targets)
    {
        mGaussFilter.Render(GetTarget());
        
        // Render targets are unbound before the filter's output is read back.
        device.ResetTargets();                                            

        mGaussFilter.GetTarget().GetData(mDummyTargets);
        for (int i = 0; i < targets.Length; i++)
        {
            targets[i] += mDummyTargets[i];
        }
        
    }        

    /// <summary>
    /// Sums count rows of the target, each mFramesCount long, into targets[k]. With 3 frames,
    /// targets[1] receives entries 3 to 5.
    /// </summary>
    private void RunAverage(int count, double[] targets)
    {
        float[]  data = new float[mFramesCount * count];
        GetTarget().GetData(data);

        for (int k = 0; k < targets.Length; k++)
        {
            for (int i = 0; i < mFramesCount; i++)
            {
                targets[k] += data[k * mFramesCount + i];
            }
        }
    }

    /// <summary>
    /// Releases the textures and the filter pass created in the constructor before the base pass.
    /// </summary>
    public override void Dispose()
    {
        m2DMarkerPositionsInAllCamerasCompilt.Dispose();
        m2DOcclusionMasks.Dispose();
        mViewProjectionTexture.Dispose();
        mInverseViewProjectionTexture.Dispose();
        mCameraPositionTexture.Dispose();
        mSyncDelayTexture.Dispose();
        mGaussFilter.Dispose();
        base.Dispose();
    }

    private readonly MarkerReprojectionBatchParameters mMarkerReprojectionBatchParameters = new MarkerReprojectionBatchParameters();
    private readonly Texture2D                   m2DMarkerPositionsInAllCamerasCompilt;
    private readonly Texture2D                    m2DOcclusionMasks;
    /// <summary>
    /// CPU copy of the occlusion mask in camera-major order, kept between uploads.
    /// </summary>
    private readonly float[]                    mOcclusionMaskData;
    private readonly float[]                    mDummyTargets;
    private readonly Texture2D                    mInverseViewProjectionTexture;
    private readonly int[]                                m2DCameraIds;
    private readonly MotionProject              mProject;
    private readonly Texture2D                 mViewProjectionTexture;
    /// <summary>
    /// The staging arrays mirror their textures texel for texel and are reused on every upload.
    /// </summary>
    private readonly Vector4[]                   m2DSectionMatrices;
    private readonly EffectTextureRenderer         mGaussFilter;
    private readonly Vector4[]                   m2DSectionMatricesInverse;

    private readonly int                         mStart;
    private readonly int                         mFramesCount;
    private readonly Texture2D                   mCameraPositionTexture;
    private readonly Texture2D                   mSyncDelayTexture;
    private readonly Vector4[]                   m2DCameraPositions;
    private readonly float[]                     m2DSyncDelays;
    private readonly int                         mRayResolution;
}
