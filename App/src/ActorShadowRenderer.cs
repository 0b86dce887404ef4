using DirectX = SharpDX.Toolkit.Graphics;
using cytaRia;
using evveTix.CharacterAnimation;
using evveTix.MotionCapture.Persistence;
using evveTix.Optics;
using SharpDX;
using System;

/// <summary>
/// Renders the silhouettes of an actor through a chain of compute passes and collects the resulting index ranges
/// </summary>
public sealed class ActorShadowRenderer : IDisposable, IIndexSource
{
    /// <summary>
    /// The range of a cascade inside the shared data
    /// </summary>
    public struct VertexRange
    {
        /// <summary>
        /// The offset where the range starts
        /// </summary>
        public uint Offset;

        /// <summary>
        /// The size of the range
        /// </summary>
        public uint Size;
    }

    /// <summary>
    /// Defines the passes used by the renderer
    /// </summary>
    public enum RenderMode
    {
        /// <summary>
        /// No additional passes are used
        /// </summary>
        None,

        /// <summary>
        /// The selected part index is passed to the main effect
        /// </summary>
        Shadows,

        /// <summary>
        /// The source texture is blended with the texture buffer before filtering
        /// </summary>
        Blending,

        /// <summary>
        /// Both the part index and the blending are used
        /// </summary>
        ShadowsAndBlending
    }

    /// <summary>
    /// The graphics device used by the renderer
    /// </summary>
    private DirectX.GraphicsDevice _MContext;

    /// <summary>
    /// The number of cascades rendered by <see cref="RenderCascades"/>
    /// </summary>
    public readonly int CascadeCount;

    /// <summary>
    /// The filter applied to the source texture in the wide mode
    /// </summary>
    protected TexturePostProcessor horizontalFilter;

    /// <summary>
    /// The filter applied to the source texture in the regular mode
    /// </summary>
    protected TexturePostProcessor verticalFilter;

    /// <summary>
    /// The main compute effect
    /// </summary>
    protected DirectX.Effect mainEffect;

    /// <summary>
    /// The first reduction effect
    /// </summary>
    protected DirectX.Effect stageOneEffect;

    /// <summary>
    /// The second reduction effect
    /// </summary>
    protected DirectX.Effect stageTwoEffect;

    /// <summary>
    /// The third reduction effect
    /// </summary>
    protected DirectX.Effect stageThreeEffect;

    /// <summary>
    /// The vertex buffer of the renderer
    /// </summary>
    private DirectX.Buffer<Marker> _MVertexBuffer;

    /// <summary>
    /// The secondary vertex buffer of the renderer
    /// </summary>
    private DirectX.Buffer<Marker> _MSecondaryVertexBuffer;

    /// <summary>
    /// The buffer containing the cascade ranges
    /// </summary>
    private DirectX.Buffer<VertexRange> _MRegionOffsetsBuffer;

    /// <summary>
    /// The buffer the indices are read from
    /// </summary>
    private DirectX.Buffer<uint> _MResults;

    /// <summary>
    /// The total number of elements after the last rendering
    /// </summary>
    private int _MResultSize;

    /// <summary>
    /// The indices read back after the last rendering
    /// </summary>
    private uint[] _MResultData;

    /// <summary>
    /// The number of elements per cascade
    /// </summary>
    private int _MCascadeTotal;

    /// <summary>
    /// The width of the texture used in the current rendering
    /// </summary>
    private int _MTextureWidth;

    /// <summary>
    /// The size of a block used by the reduction passes
    /// </summary>
    private int _MBlockSize;

    /// <summary>
    /// The size of a thread group of the main effect
    /// </summary>
    private int _MThreadGroupSize;

    /// <summary>
    /// The size of a thread group of the first and third reduction effects
    /// </summary>
    private int _MStageGroupSize;

    /// <summary>
    /// The divisor used to scale the height
    /// </summary>
    private int _MHeightDivisor;

    /// <summary>
    /// The multiplier used to scale the height
    /// </summary>
    private int _MHeightMultiplier;

    /// <summary>
    /// The texture width used in the regular mode
    /// </summary>
    private int _MRegularWidth;

    /// <summary>
    /// The texture width used in the wide mode
    /// </summary>
    private int _MWideWidth;

    /// <summary>
    /// The passes used by the renderer
    /// </summary>
    private RenderMode _MRenderMode;

    /// <summary>
    /// The pass that blends the source texture with the texture buffer
    /// </summary>
    private readonly AlphaBlendPass _MBlendPass;

    /// <summary>
    /// The colour definitions passed to the main effect
    /// </summary>
    private Vector4[] _MDefinitions;

    /// <summary>
    /// The effect parameter value used in the regular mode
    /// </summary>
    private static float _MRegularFactor = 0.001f;

    /// <summary>
    /// The effect parameter value used in the wide mode
    /// </summary>
    private static float _MWideFactor = 0.0025f;

    private static int _MNumberOfBonesPerPart = 16;

    private static int _MGpuOutputBufferSize = 320;

    private static int _MRenderTargetDim = 160;

    /// <summary>
    /// Sets up cascadeCount cascades of camera frames width by height: the regular texture is 160
    /// wide and the wide one twice that, both 3:4 high, in 16-wide blocks. The effects and filters
    /// are named after their fields (the source holds no names for them); the instance and colour
    /// buffers are the bone renderer's, which its owner binds.
    /// </summary>
    public ActorShadowRenderer(SharpDX.Toolkit.Content.ContentManager content, int width, int height, int cascadeCount,
        RenderMode renderMode, DirectX.Buffer instanceBuffer, DirectX.Buffer<float> colorBuffer)
    {
        _MContext = GraphicsDeviceExtensions.GetGraphicsDevice(content);
        CascadeCount = cascadeCount;
        _MRenderMode = renderMode;
        _MRegularWidth = _MRenderTargetDim;
        _MWideWidth = 2 * _MRenderTargetDim;
        _MHeightMultiplier = 3;
        _MHeightDivisor = 4;
        _MBlockSize = _MNumberOfBonesPerPart;
        _MThreadGroupSize = _MNumberOfBonesPerPart;
        _MStageGroupSize = _MNumberOfBonesPerPart;
        _MSetCascadeTotal(_MWideWidth * _MScaleHeight(_MWideWidth));
        mainEffect = GraphicsExtensions.LoadEffect(content, nameof(mainEffect));
        stageOneEffect = GraphicsExtensions.LoadEffect(content, nameof(stageOneEffect));
        stageTwoEffect = GraphicsExtensions.LoadEffect(content, nameof(stageTwoEffect));
        stageThreeEffect = GraphicsExtensions.LoadEffect(content, nameof(stageThreeEffect));
        horizontalFilter = new TexturePostProcessor(content, nameof(horizontalFilter), PixelFormats2.Rgba8Unorm, _MWideWidth, _MScaleHeight(_MWideWidth));
        verticalFilter = new TexturePostProcessor(content, nameof(verticalFilter), PixelFormats2.Rgba8Unorm, _MRegularWidth, _MScaleHeight(_MRegularWidth));
        if (_MUsesBlending())
            _MBlendPass = new AlphaBlendPass(content, width, height);
        _MVertexBuffer = DirectX.Buffer.Structured.New<Marker>(_MContext, RawDataSize, true);
        _MSecondaryVertexBuffer = DirectX.Buffer.Structured.New<Marker>(_MContext, RawDataSize, true);
        _MSetRegionOffsetsBuffer(DirectX.Buffer.Structured.New<VertexRange>(_MContext, CascadeCount, true));
        _MResults = DirectX.Buffer.Structured.New<uint>(_MContext, CascadeCount + 1, true);
        _MSetResultData(new uint[CascadeCount + 1]);
        // Up to seven colour definitions per cascade (see _MPrepareAppearance).
        _MDefinitions = new Vector4[7 * CascadeCount];
    }

    /// <summary>
    /// Gets the vertex buffer of the renderer
    /// </summary>
    public DirectX.Buffer<Marker> GetVertexBuffer()
    {
        return _MVertexBuffer;
    }

    /// <summary>
    /// Gets the buffer that contains the cascade ranges
    /// </summary>
    public DirectX.Buffer<VertexRange> GetRangeBuffer()
    {
        return _MRegionOffsetsBuffer;
    }

    /// <summary>
    /// Sets the buffer that contains the cascade ranges
    /// </summary>
    private void _MSetRegionOffsetsBuffer(DirectX.Buffer<VertexRange> value)
    {
        _MRegionOffsetsBuffer = value;
    }

    /// <summary>
    /// Gets the total number of elements after the last rendering
    /// </summary>
    public int ResultSize
    {
        get { return _MResultSize; }
    }

    /// <summary>
    /// Sets the total number of elements after the last rendering
    /// </summary>
    private void _MSetResultSize(int value)
    {
        _MResultSize = value;
    }

    /// <summary>
    /// Gets the number of elements for all cascades
    /// </summary>
    public int RawDataSize
    {
        get { return GetCascadeTotal() * CascadeCount; }
    }

    /// <summary>
    /// Gets the indices read back after the last rendering
    /// </summary>
    public uint[] GetIndices()
    {
        return _MResultData;
    }

    /// <summary>
    /// The number of elements after the last rendering
    /// </summary>
    public int GetIndexCount()
    {
        return ResultSize;
    }

    /// <summary>
    /// The indices start at the first element
    /// </summary>
    public int GetIndexOffset()
    {
        return 0;
    }

    /// <summary>
    /// Sets the indices array
    /// </summary>
    private void _MSetResultData(uint[] value)
    {
        _MResultData = value;
    }

    /// <summary>
    /// Gets the number of elements per cascade
    /// </summary>
    public int GetCascadeTotal()
    {
        return _MCascadeTotal;
    }

    /// <summary>
    /// Sets the number of elements per cascade
    /// </summary>
    private void _MSetCascadeTotal(int value)
    {
        _MCascadeTotal = value;
    }

    /// <summary>
    /// Gets the width of the texture used in the current rendering
    /// </summary>
    public int GetTextureWidth()
    {
        return _MTextureWidth;
    }

    /// <summary>
    /// Sets the width of the texture used in the current rendering
    /// </summary>
    private void _MSetTextureWidth(int value)
    {
        _MTextureWidth = value;
    }

    /// <summary>
    /// Gets the height matching the current texture width
    /// </summary>
    public int GetScaledHeight()
    {
        return _MScaleHeight(GetTextureWidth());
    }

    /// <summary>
    /// Gets the number of blocks for all cascades
    /// </summary>
    public int GetScaledWidth()
    {
        return _MGetBlockCount() * CascadeCount;
    }

    /// <summary>
    /// Gets the number of blocks covering one texture
    /// </summary>
    private int _MGetBlockCount()
    {
        // Rounds each dimension up to whole blocks, so a partial block at the right or bottom edge
        // still counts; with 160 wide, a scaled height of 120 and 16-wide blocks this gives 10 * 8
        // = 80 blocks.
        return (int)(Math.Ceiling(GetTextureWidth() / (double)_MBlockSize) *
                     Math.Ceiling((double)GetScaledHeight() / _MBlockSize));
    }

    /// <summary>
    /// Checks if the part index is passed to the main effect
    /// </summary>
    public bool UsesShadows()
    {
        return _MRenderMode == RenderMode.Shadows || _MRenderMode == RenderMode.ShadowsAndBlending;
    }

    /// <summary>
    /// Checks if the source texture is blended with the texture buffer
    /// </summary>
    private bool _MUsesBlending()
    {
        return _MRenderMode == RenderMode.Blending || _MRenderMode == RenderMode.ShadowsAndBlending;
    }

    /// <summary>
    /// Scales the specified width to the matching height
    /// </summary>
    private int _MScaleHeight(int width)
    {
        // Multiplies before dividing so integer truncation happens only once; 160 * 3 / 4 gives
        // 120, while 3 / 4 first would give 0.
        return width * _MHeightMultiplier / _MHeightDivisor;
    }

    /// <summary>
    /// Gets the difference between the specified index and the next one
    /// </summary>
    public uint GetOffsetDelta(int index)
    {
        // Reads the entry after the index, so the index must be below the last slot; subtraction
        // is unsigned and wraps if the entries are not ascending.
        return GetIndices()[index + 1] - GetIndices()[index];
    }

    /// <summary>
    /// Checks if the specified value is a power of two
    /// </summary>
    private bool _MIsPowerOfTwo(int value)
    {
        // Relies on the floating-point logarithm being exact; zero gives negative infinity and
        // negative values give NaN, and both compare as not a power of two.
        var log = Math.Log(value, 2d);
        return log == Math.Ceiling(log);
    }

    /// <summary>
    /// Prepares the main effect for the specified part and appearance
    /// </summary>
    public void ApplyAppearance(int partIndex, ActorAppearance appearance, Light activeLight)
    {
        // Lighting is switched back on for every appearance, undoing an earlier DisableLighting.
        mainEffect.Parameters[ResourceStrings4.GetString(-194519184)].SetValue(false);
        // The part index is only set in the shadow modes; other modes leave whatever value the
        // effect held before.
        if (UsesShadows())
            mainEffect.Parameters[ResourceStrings4.GetString(-194525864)].SetValue((uint)partIndex);
        _MPrepareAppearance(appearance, activeLight);
    }

    /// <summary>
    /// Switches the lighting of the main effect off
    /// </summary>
    public void DisableLighting()
    {
        mainEffect.Parameters[ResourceStrings4.GetString(-194519184)].SetValue(true);
    }

    /// <summary>
    /// Fills the colour definitions from the specified appearance
    /// </summary>
    private void _MPrepareAppearance(ActorAppearance defaultAppearance, Light activeLight)
    {
        // Arms and hands only get their own slot when they differ from the shirt and head colour,
        // so the count is 5, 6 or 7 and must match the number of calls in the loop below.
        var definitionCount = 5 + ((defaultAppearance.ArmsColor != defaultAppearance.ShirtColor) ? 1 : 0) +
                              ((defaultAppearance.HandsColor != defaultAppearance.HeadColor) ? 1 : 0);
        mainEffect.Parameters[ResourceStrings4.GetString(-194519150)].SetValue((uint)definitionCount);
        for (var x = 0; x < CascadeCount; x++)
        {
            var index = 0;
            // With a factor of 0 every colour is multiplied by (1 - 0), so each definition written
            // here keeps the colour the appearance holds.
            const float transparency = 0;
            _MSetDefinition(x, index++, defaultAppearance.ShirtColor, transparency, definitionCount);
            _MSetDefinition(x, index++, defaultAppearance.PantsColor, transparency, definitionCount);
            _MSetDefinition(x, index++, defaultAppearance.HeadColor, transparency, definitionCount);
            _MSetDefinition(x, index++, defaultAppearance.HairColor, transparency, definitionCount);
            _MSetDefinition(x, index++, defaultAppearance.ShoesColor, transparency, definitionCount);
            if (defaultAppearance.ArmsColor != defaultAppearance.ShirtColor)
                _MSetDefinition(x, index++, defaultAppearance.ArmsColor, transparency, definitionCount);
            if (defaultAppearance.HandsColor != defaultAppearance.HeadColor)
                _MSetDefinition(x, index++, defaultAppearance.HandsColor, transparency, definitionCount);
        }
        mainEffect.Parameters[ResourceStrings4.GetString(-194519111)].SetValue(_MDefinitions);
    }

    /// <summary>
    /// Prepares the specified definition
    /// </summary>
    private void _MSetDefinition(int index, int descriptor, Color color, float factor, int every)
    {
        // Definitions are laid out cascade by cascade, each cascade holding "every" slots, so
        // cascade 2 with 6 definitions starts at slot 12; the array must hold at least
        // CascadeCount * every entries.
        _MDefinitions[every * index + descriptor] = (Vector4)color * (1 - factor);
    }

    /// <summary>
    /// Pre-calculates the sizes for the specified mode
    /// </summary>
    private void _MPrepareCalculationType(bool wide)
    {
        // The factor, texture width and scaled height all follow from the mode, so switching mode
        // changes every block count below.
        mainEffect.Parameters[ResourceStrings4.GetString(-194519100)].SetValue(wide ? _MWideFactor : _MRegularFactor);
        _MSetTextureWidth(wide ? _MWideWidth : _MRegularWidth);
        mainEffect.Parameters[ResourceStrings4.GetString(-194525916)].SetValue((float)GetTextureWidth());
        mainEffect.Parameters[ResourceStrings4.GetString(-194525898)].SetValue((float)GetScaledHeight());
        stageOneEffect.Parameters[ResourceStrings4.GetString(-194519064)].SetValue(_MGetBlockCount());
        stageTwoEffect.Parameters[ResourceStrings4.GetString(-194519064)].SetValue(_MGetBlockCount());
        stageThreeEffect.Parameters[ResourceStrings4.GetString(-194519064)].SetValue(_MGetBlockCount());
    }

    /// <summary>
    /// Renders every cascade and reads the resulting indices back
    /// </summary>
    public void RenderCascades(DirectX.Texture2DBase[] textures, TextureBuffer[] buffers, bool wide)
    {
        // Sizes and the texture width must be set before any pass, because the dispatch counts and
        // block counts below are derived from them.
        _MPrepareCalculationType(wide);
        for (uint index = 0; index < CascadeCount; index++)
            _MRenderPass(textures[index], buffers[index], index, wide);
        _MResults.GetData<uint>(GetIndices());
        // The read-back indices hold one running offset per cascade plus a final entry, so the
        // entry at CascadeCount is the total element count; the array must have at least
        // CascadeCount + 1 slots.
        _MSetResultSize((int)GetIndices()[CascadeCount]);
    }

    /// <summary>
    /// Renders a single cascade and reads the resulting indices back
    /// </summary>
    public void RenderSingle(DirectX.Texture2DBase texture, TextureBuffer buffer, bool wide)
    {
        _MPrepareCalculationType(wide);
        _MRenderPass(texture, buffer, 0u, wide);
        _MResults.GetData<uint>(GetIndices());
        // Only cascade 0 was rendered, so the entry after it holds the total for this single pass.
        _MSetResultSize((int)GetIndices()[1]);
    }

    /// <summary>
    /// Runs the effect chain for one cascade
    /// </summary>
    private void _MRenderPass(DirectX.Texture2DBase texture, TextureBuffer buffer, uint index, bool wide)
    {
        DirectX.Texture2DBase source;
        if (_MUsesBlending())
            source = _MBlendPass.BlendTextures(texture, (DirectX.Texture2D)buffer);
        else
            source = texture;
        var filtered = wide ? horizontalFilter.Draw(source) : verticalFilter.Draw(source);
        // Targets are released so the filtered texture can be bound as a compute input without
        // still being bound as an output.
        _MContext.ResetTargets();
        mainEffect.Parameters[ResourceStrings4.GetString(-194524384)].SetResource(filtered);
        mainEffect.Parameters[ResourceStrings4.GetString(-194525033)].SetValue(index);
        // Thread groups are rounded up so the whole width and scaled height are covered; shaders
        // must ignore threads past the edge.
        GraphicsDeviceExtensions.ApplyComputeAndDispatch(mainEffect,
            (int)Math.Ceiling((double)GetTextureWidth() / _MThreadGroupSize),
            (int)Math.Ceiling((double)GetScaledHeight() / _MThreadGroupSize));
        stageOneEffect.Parameters[ResourceStrings4.GetString(-194525033)].SetValue(index);
        // Integer division plus one always launches at least one group, and one extra group when
        // the block count divides evenly.
        GraphicsDeviceExtensions.ApplyComputeAndDispatch(stageOneEffect, _MGetBlockCount() / _MStageGroupSize + 1);
        stageTwoEffect.Parameters[ResourceStrings4.GetString(-194525033)].SetValue(index);
        // The second reduction runs as a single group, so it must handle all blocks of the cascade
        // within one group.
        GraphicsDeviceExtensions.ApplyComputeAndDispatch(stageTwoEffect, 1);
        stageThreeEffect.Parameters[ResourceStrings4.GetString(-194525033)].SetValue(index);
        // Runs with the same group count as the first reduction, over the per-block results of the
        // cascade.
        GraphicsDeviceExtensions.ApplyComputeAndDispatch(stageThreeEffect, _MGetBlockCount() / _MStageGroupSize + 1);
    }

    /// <summary>
    /// Disposes the renderer
    /// </summary>
    public void Dispose()
    {
        // The definitions, result data and device are not released here; the device is not owned
        // by the renderer.
        DisposableHelper.SafeDispose(horizontalFilter, verticalFilter, _MBlendPass, _MVertexBuffer,
            _MSecondaryVertexBuffer, GetRangeBuffer(), _MResults, mainEffect, stageOneEffect, stageTwoEffect,
            stageThreeEffect);
    }
}

/// <summary>
/// A snapshot of the poses of a character at a frame
/// </summary>
internal sealed class PoseSnapshot : IEquatable<PoseSnapshot>
{
    /// <summary>
    /// The frame index used by this snapshot
    /// </summary>
    public readonly int FrameIndex;

    /// <summary>
    /// The character index used by this snapshot
    /// </summary>
    public readonly int CharacterIndex;

    /// <summary>
    /// The main pose used by this snapshot
    /// </summary>
    private readonly Pose3D _MPose;

    /// <summary>
    /// The second key pose used by this snapshot
    /// </summary>
    private readonly Pose3D _MSecondPose;

    /// <summary>
    /// The third key pose used by this snapshot
    /// </summary>
    private readonly Pose3D _MThirdPose;

    /// <summary>
    /// The class constructor
    /// </summary>
    /// <param name="project">The session the poses are taken from</param>
    /// <param name="frame">The frame index used by this snapshot</param>
    /// <param name="characterIndex">The character index used by this snapshot</param>
    /// <exception cref="ArgumentNullException"><paramref name="project"/> is <c>null</c></exception>
    public PoseSnapshot(MotionCaptureSession project, int frame, int characterIndex)
    {
        if (project == null)
            throw new ArgumentNullException(nameof(project));
        FrameIndex = frame;
        CharacterIndex = characterIndex;
        var calibration = project.Project;
        if (calibration != null)
        {
            var headers = calibration.GetCharacters();
            // Out-of-range or negative indices fall through to the live character instead of
            // throwing.
            if (headers != null && headers.Length > characterIndex && characterIndex >= 0)
            {
                var header = headers[characterIndex];
                if (header != null)
                {
                    var frames = header.Frames;
                    if (frames != null && frames.Count > frame && frame >= 0)
                    {
                        var calibrationFrame = frames[frame];
                        if (calibrationFrame != null)
                        {
                            // Poses are cloned so later edits to the frame do not alter the
                            // snapshot.
                            _MPose = _MPrepare(calibrationFrame.KeyPose1);
                            _MSecondPose = _MPrepare(calibrationFrame.KeyPose2);
                            _MThirdPose = _MPrepare(calibrationFrame.KeyPose3);
                            return;
                        }
                    }
                }
            }
        }
        // With no stored frame, only the current pose of the selected character is taken, and the
        // second and third poses stay null.
        if (frame == project.CurrentFrame && characterIndex == project.SelectedCharacterIndex &&
            project.Character3D != null)
            _MPose = _MPrepare(project.Character3D.CurrentPose);
    }

    /// <summary>
    /// Returns a copy of the pose, or <c>null</c> if there is none
    /// </summary>
    private static Pose3D _MPrepare(Pose3D pose)
    {
        if (pose == null)
            return null;
        return pose.Clone();
    }

    /// <summary>
    /// Stores the poses of this snapshot to its frame of the session
    /// </summary>
    /// <param name="project">The session to store the poses to</param>
    /// <exception cref="ArgumentNullException"><paramref name="project"/> is <c>null</c></exception>
    /// <returns>The value that indicates if anything was changed</returns>
    public bool ApplyTo(MotionCaptureSession project)
    {
        if (project == null)
            throw new ArgumentNullException(nameof(project));
        if (FrameIndex < 0 || CharacterIndex < 0 || _MPose == null)
            return false;
        var calibration = project.Project;
        if (calibration == null)
            return false;
        var changed = false;
        // A fresh clone is written so the snapshot keeps its own copy and can be applied again.
        var pose = _MPrepare(_MPose);
        var headers = calibration.GetCharacters();
        if (headers != null)
        {
            if (headers.Length > CharacterIndex)
            {
                var header = headers[CharacterIndex];
                if (header != null)
                {
                    var frames = header.Frames;
                    if (frames != null && frames.Count > FrameIndex && FrameIndex >= 0)
                    {
                        var calibrationFrame = frames[FrameIndex];
                        if (calibrationFrame != null)
                        {
                            // The != here is whatever Pose3D defines; if it is reference
                            // inequality, a fresh clone always differs and marks the frame as
                            // changed.
                            if (calibrationFrame.KeyPose1 != pose)
                            {
                                calibrationFrame.KeyPose1 = pose;
                                changed = true;
                            }
                            if (calibrationFrame.KeyPose3 != _MThirdPose)
                            {
                                calibrationFrame.KeyPose3 = _MPrepare(_MThirdPose);
                                changed = true;
                            }
                            if (calibrationFrame.KeyPose2 != _MSecondPose)
                            {
                                calibrationFrame.KeyPose2 = _MPrepare(_MSecondPose);
                                changed = true;
                            }
                            // Cached bone matrices are cleared so they are rebuilt from the new
                            // key poses.
                            if (changed)
                                calibrationFrame.BoneMatrices = null;
                        }
                    }
                }
            }
        }
        // The same clone is shared between the frame and the live character.
        if (FrameIndex == project.CurrentFrame && CharacterIndex == project.SelectedCharacterIndex &&
            project.Character3D != null && project.Character3D.CurrentPose != pose)
        {
            project.Character3D.CurrentPose = pose;
            changed = true;
        }
        return changed;
    }

    /// <summary>
    /// Compares two snapshots for the specified bones
    /// </summary>
    /// <param name="left">The left compared snapshot</param>
    /// <param name="right">The right compared snapshot</param>
    /// <param name="bones">The indices of the bones to compare</param>
    /// <returns>The value indicating that the two compared snapshots are equal</returns>
    public static bool SameAt(PoseSnapshot left, PoseSnapshot right, int[] bones)
    {
        // Two null snapshots count as equal; one null snapshot never equals a non-null one.
        if ((object)left == null)
            return (object)right == null;
        if ((object)right == null)
            return false;
        return left.FrameIndex == right.FrameIndex && left.CharacterIndex == right.CharacterIndex &&
               _MCompare(left._MPose, right._MPose, bones) &&
               _MCompare(left._MSecondPose, right._MSecondPose, bones) &&
               _MCompare(left._MThirdPose, right._MThirdPose, bones);
    }

    /// <summary>
    /// Compares the two poses for the specified bones
    /// </summary>
    /// <param name="left">The left compared pose</param>
    /// <param name="right">The right compared pose</param>
    /// <param name="bones">The bones to compare</param>
    /// <returns>The value which indicates whether two poses completely match for the specified bones</returns>
    private static bool _MCompare(Pose3D left, Pose3D right, int[] bones)
    {
        if ((object)left == null)
            return (object)right == null;
        if ((object)right == null)
            return false;
        // Translation is always compared, whatever bones are listed; an empty bones array compares
        // translation only.
        if (left.Translation != right.Translation)
            return false;
        for (var index = 0; index < bones.Length; index++)
        {
            var bone = bones[index];
            // Bone indices must be valid for both rotation arrays or this throws.
            if (left.Rotations[bone] != right.Rotations[bone])
                return false;
        }
        return true;
    }

    /// <summary>
    /// Check the current snapshot for equality with another one
    /// </summary>
    /// <param name="other">The other snapshot to compare with</param>
    public bool Equals(PoseSnapshot other)
    {
        if ((object)other == null)
            return false;
        // Uses Pose3D equality rather than SameAt, so all bones count here.
        if (FrameIndex == other.FrameIndex && CharacterIndex == other.CharacterIndex && _MPose == other._MPose &&
            _MSecondPose == other._MSecondPose && _MThirdPose == other._MThirdPose)
            return true;
        return false;
    }

    /// <summary>
    /// Check the current snapshot for equality with an object
    /// </summary>
    /// <param name="obj">The object to compare with</param>
    public override bool Equals(object obj)
    {
        return Equals(obj as PoseSnapshot);
    }

    /// <summary>
    /// Gets the hash code of the current object
    /// </summary>
    public override int GetHashCode()
    {
        // XOR keeps the hash consistent with Equals, as long as the Pose3D hash matches Pose3D
        // equality.
        return FrameIndex ^ CharacterIndex ^ (_MPose == null ? 0 : _MPose.GetHashCode()) ^
               (_MSecondPose == null ? 0 : _MSecondPose.GetHashCode()) ^
               (_MThirdPose == null ? 0 : _MThirdPose.GetHashCode());
    }

    /// <summary>
    /// Compares two snapshots to check for equality
    /// </summary>
    /// <param name="left">The left snapshot to compare</param>
    /// <param name="right">The right snapshot to compare</param>
    public static bool operator ==(PoseSnapshot left, PoseSnapshot right)
    {
        if ((object)left == null)
            return (object)right == null;
        return left.Equals(right);
    }

    /// <summary>
    /// Compares two snapshots to check for inequality
    /// </summary>
    /// <param name="left">The left snapshot to compare</param>
    /// <param name="right">The right snapshot to compare</param>
    public static bool operator !=(PoseSnapshot left, PoseSnapshot right)
    {
        return !(left == right);
    }
}
