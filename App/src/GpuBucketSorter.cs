/*
 * Runs a two-stage GPU pass over a set of input textures. Each texture is drawn full-screen into
 * its own slice of the render target, then a compute program is dispatched over a Width by Height
 * grid. In FillScreen mode one dispatch covers all PassCount layers. In other modes the inputs are
 * blended first, the data buffer is cleared and bound, and one dispatch runs per pass, with the
 * counter read after each pass to build a table of bucket start offsets. GetIndices and
 * GetBucketSize read that table, so they reflect the most recent Render outside FillScreen mode.
 */
using SharpDX;
using SharpDX.Direct3D11;
using System;
using System.Linq;
using System.Text;

using SharpDX.Toolkit.Graphics;

public sealed partial class GpuBucketSorter : RenderPass, IIndexSource
{
    public readonly int PassCount;
    private EffectParameter _SummarizeVariable;
    private readonly Effect _ComputeProgram;
    private readonly Buffer<Marker> _DataBuffer;
    private int _Width;
    private int _Height;
    private readonly AlphaBlendPass[] _TempResources;
    private Texture2DBase[] _TempTextures;
    /// <summary>
    /// Start offset of each pass's bucket in the data buffer; Render sets entry 0 to zero and entry
    /// i+1 to the counter read after pass i.
    /// </summary>
    private uint[] _Offsets;
    private readonly Buffer<uint> _ReductionOffsetBuffer;
    private int _OccurrenceCount;
    private int _ProportionCount;
    private PassMode _Mode;

    public Buffer<Marker> GetDataBuffer()
    {
        return _DataBuffer;
    }
    public uint[] GetIndices()
    {
        return _Offsets;
    }
    public int OccurrenceCount
    {
        get { return _OccurrenceCount; }
    }
    void SetOccurrenceCount(int value)
    {
        _OccurrenceCount = value;
    }

    public int ProportionCount
    {
        get { return _ProportionCount; }
    }

    void SetProportionCount(int value)
    {
        _ProportionCount = value;
    }

    public void Render(Texture2DBase[] textures, TextureBuffer[] texturesDescription)
    {
        Clear();
        if (_Mode == PassMode.FillScreen)
        {
            for (int i = 0; i < textures.Length; i++)
            {
                _SummarizeVariable.SetResource(textures[i]);
                BindTargets(new RenderTargetView[] { (RenderTargetView)((Texture)target).RenderTargetView[ViewType.Single, i, 0] });
                device.SetBlendState(device.BlendStates.Default);
                depthBuffer.Draw(effect);
            }
            OnAfterRender();
            device.ResetTargets();
            GraphicsDeviceExtensions.ApplyComputeAndDispatch(_ComputeProgram, new Int3(_Width, _Height, PassCount));
        }
        else
        {
            device.Clear((UnorderedAccessView)(SharpDX.Toolkit.Graphics.Buffer)_DataBuffer, Int4.Zero);
            GraphicsDeviceExtensions.BindAsUnorderedAccess(_DataBuffer, device);
            for (int i = 0; i < textures.Length; i++)
            {
                // textures and texturesDescription are read at the same index, and _TempResources
                // and _TempTextures must have at least textures.Length entries.
                _TempTextures[i] = _TempResources[i].BlendTextures(textures[i], (SharpDX.Toolkit.Graphics.Texture2D)texturesDescription[i]);
            }
            for (int i = 0; i < _TempTextures.Length; i++)
            {
                _SummarizeVariable.SetResource(_TempTextures[i]);
                BindTargets(new RenderTargetView[] { (RenderTargetView)((Texture)target).RenderTargetView[ViewType.Single, i, 0] });
                device.SetBlendState(device.BlendStates.Default);
                depthBuffer.Draw(effect);
            }

            OnAfterRender();
            device.ResetTargets();
            _Offsets[0] = 0;
            uint totalCount = 0;
            for (int i = 0; i < PassCount; i++)
            {
                _ComputeProgram.Parameters[ResourceStrings4.GetString(-194525033)].SetValue(i);
                GraphicsDeviceExtensions.ApplyComputeAndDispatch(_ComputeProgram, new Int3(_Width, _Height, 1));
                // Example: with PassCount 3 and readings of 5, 12 and 20, the offsets become 0, 5
                // and 12 and OccurrenceCount becomes 20; the last reading is kept only as the
                // total.
                GraphicsDeviceExtensions.ReadCounterValue(_DataBuffer, device, _ReductionOffsetBuffer, ref totalCount);
                if (i < PassCount - 1)
                    _Offsets[i + 1] = totalCount;
            }

            SetOccurrenceCount((int)totalCount);
        }

    }

    public int GetBucketSize(int index)
    {
        // Each bucket but the last spans up to the next offset, and the last spans up to
        // OccurrenceCount, which gives sizes 5, 7 and 8 in the example above.
        if (index < PassCount - 1)
            return (int)GetIndices()[index + 1] - (int)GetIndices()[index];
        else
            return OccurrenceCount - (int)GetIndices()[index];
    }

    public void SetBaseOffset(int proportion)
    {
        // Only Proportion mode passes the value to the compute program, where it applies to later
        // dispatches; other modes ignore it.
        if (_Mode == PassMode.Proportion)
        {
            _ComputeProgram.Parameters[ResourceStrings4.GetString(-194525864)].SetValue<uint>((uint)proportion);
        }
    }

    public override void Dispose()
    {
        DisposableHelper.SafeDispose(_ComputeProgram);
        DisposableHelper.SafeDispose(_DataBuffer);
        DisposableHelper.SafeDispose(_ReductionOffsetBuffer);
        if (_TempResources != null)
        {
            for (int i = 0; i < _TempResources.Length; i++)
            {
                DisposableHelper.SafeDispose(_TempResources[i]);
            }
        }
        base.Dispose();
    }
}
