/*
 * Extension helpers for a SharpDX Toolkit GraphicsDevice: presenting, culling, color fading,
 * saving and restoring render targets, and per-device cached resources. A compute-shader group
 * reads its thread-group size from an effect parameter, rounds a requested count up into whole
 * thread groups, and dispatches the effect's single pass. Further helpers read UAV append counters
 * and reopen resources through their DXGI shared handles on another device.
 */
using System;
using System.Linq;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.Toolkit.Content;
using SharpDX.Toolkit.Graphics;
using Buffer = SharpDX.Toolkit.Graphics.Buffer;
using Texture2D = SharpDX.Toolkit.Graphics.Texture2D;

internal static class GraphicsDeviceExtensions
{
    public static void PresentSafely(this GraphicsDevice device)
    {
        // Any exception thrown by Present is discarded, so callers never see a failed present.
        try
        {
            device.Present();
        }
        catch (Exception)
        {
        }
    }

    public static Color FadeColor(Color color, float factor)
    {
        // Factor must lie in [0, 1]. Anything else throws before any blending happens.
        if (factor < 0 || factor > 1)
        {
            throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194601882));
        }
        // Lerps from gray toward the color while keeping the original alpha. Factor 0 gives gray,
        // 0.5 gives the midpoint, and 1 returns the color unchanged.
        if (factor < 1)
        {
            var gray = Color.Gray;
            var srgb = Vector3.Lerp(gray.ToVector3(), color.ToVector3(), factor);
            return new Color(srgb) { A = color.A };
        }
        else
        {
            return color;
        }
    }

    public static void SetCullMode(this GraphicsDevice device, CullMode mode)
    {
        // Any mode not listed leaves the rasterizer state as it was.
        switch (mode)
        {
            case CullMode.Front:
                device.SetRasterizerState(device.RasterizerStates.CullFront);
                break;
            case CullMode.Back:
                device.SetRasterizerState(device.RasterizerStates.CullBack);
                break;
            case CullMode.None:
                device.SetRasterizerState(device.RasterizerStates.CullNone);
                break;
        }
    }

    /// <summary>
    /// Dispose the returned object to restore the render targets and depth-stencil view that were
    /// bound when this was called.
    /// </summary>
    public static IDisposable PreserveRenderTargets(this GraphicsDevice device)
    {
        return new RenderTargetRestorer(device);
    }

    public static GraphicsDevice GetGraphicsDevice(this ContentManager content)
    {
        var service = (IGraphicsDeviceService)content.ServiceProvider.GetService(
            typeof(IGraphicsDeviceService));
        return service?.GraphicsDevice;
    }

    private sealed class RenderTargetRestorer : IDisposable
    {
        private readonly GraphicsDevice device;
        private readonly RenderTargetView[] renderTargets;
        private readonly DepthStencilView depthStencilView;
        private bool isDisposed;

        public RenderTargetRestorer(GraphicsDevice device)
        {
            this.device = device;
            this.renderTargets = device.GetRenderTargets(out depthStencilView);
        }
        public void Dispose()
        {
            // The flag makes restoring happen once, so a second Dispose cannot overwrite targets
            // bound later.
            if (!isDisposed)
            {
                isDisposed = true;
                this.device.SetRenderTargets(this.depthStencilView, this.renderTargets);
            }
        }
    }

    public static T GetSharedData<T>(
        this GraphicsDevice graphicsDevice, object key,
        Func<GraphicsDevice, T> builder)
        where T : GraphicsResource
    {
        // Keyed per context, so the builder runs only when the key has no entry yet, and later
        // calls get the same instance back.
        return graphicsDevice.GetOrCreateSharedData(
            SharedDataType.PerContext, key, _ => CreatedCachedData(graphicsDevice, builder));
    }

    private static T CreatedCachedData<T>(GraphicsDevice graphicsDevice,
        Func<GraphicsDevice, T> builder)
        where T : GraphicsResource
    {
        var result = builder(graphicsDevice);
        // Ties the cached resource's lifetime to the device, which disposes it when the device is
        // disposed.
        graphicsDevice.Disposing += (s, e) => result.Dispose();
        return result;
    }

    #region Compute shader

    public static void Dispatch(this Effect effect, int groupCountX) =>
        effect.Dispatch(new Int3(groupCountX, 1, 1));

    public static void Dispatch(this Effect effect, int groupCountX, int groupCountY) =>
        effect.Dispatch(new Int3(groupCountX, groupCountY, 1));

    public static void Dispatch(this Effect effect, Int3 groupCount)
    {
        // The counts passed in here are item counts, not group counts. They are turned into groups
        // using the effect's declared thread-group size.
        var threadCount = effect.GetThreadGroupSize();
        effect.Dispatch(groupCount, threadCount);
    }

    public static void Dispatch(this Effect effect, Int3 groupCount, Int3 threadCount)
    {
        var batchCount = effect.GetGroupCount(groupCount, threadCount);
        effect.ApplyComputeAndDispatch(batchCount);
    }

    public static void ApplyComputeAndDispatch(this Effect effect, int groupCountX) =>
        effect.ApplyComputeAndDispatch(new Int3(groupCountX, 1, 1));

    public static void ApplyComputeAndDispatch(this Effect effect, int groupCountX, int groupCountY) =>
        effect.ApplyComputeAndDispatch(new Int3(groupCountX, groupCountY, 1));

    public static void ApplyComputeAndDispatch(this Effect effect, Int3 batchCount)
    {
        // Single throws unless the current technique has exactly one pass. Apply binds the pass
        // before the dispatch, and UnApply unbinds it afterward.
        var pass = effect.CurrentTechnique.Passes.Single();
        pass.Apply();
        effect.GraphicsDevice.Dispatch(batchCount.X, batchCount.Y, batchCount.Z);
        pass.UnApply();
    }

    public static Int3 GetGroupCount(this Effect effect, Int3 groupCount)
    {
        var threadCount = effect.GetThreadGroupSize();
        return effect.GetGroupCount(groupCount, threadCount);
    }

    public static Int3 GetGroupCount(this Effect effect, Int3 groupCount, Int3 threadCount)
    {
        // Ceiling division per axis. For example, 100 items with 64 threads per group gives (100 +
        // 63) / 64 = 2 groups.
        var count = groupCount + threadCount - Int3.One;
        count.X /= threadCount.X;
        count.Y /= threadCount.Y;
        count.Z /= threadCount.Z;
        return count;
    }

    public static Int3 GetThreadGroupSize(this Effect effect)
    {
        var threadCount = effect.Parameters[ResourceStrings4.GetString(-194612096)].GetValue<Int3>();
        // Rejecting non-positive sizes here also keeps the divisions in GetGroupCount from
        // dividing by zero.
        if (threadCount.X <= 0 || threadCount.Y <= 0 || threadCount.Z <= 0)
        {
            throw new InvalidOperationException(ResourceStrings4.GetString(-194601871));
        }
        return threadCount;
    }

    #endregion

    #region IDirect3DResourceSharing

    /// <summary>
    /// Copies the UAV's hidden structure counter into offset 0 of countBuffer, then reads it back
    /// to the CPU into count.
    /// </summary>
    public static void ReadCounterValue(this Buffer attributeBuffer, GraphicsDevice graphicsDevice, Buffer countBuffer, ref uint count)
    {
        ((DeviceContext)graphicsDevice).CopyStructureCount((SharpDX.Direct3D11.Buffer)countBuffer, 0,
            (UnorderedAccessView)attributeBuffer);
        countBuffer.GetData(ref count);
    }

    /// <summary>
    /// Binds the buffer to compute UAV slot 0. The initial count of 0 resets its append/consume
    /// counter.
    /// </summary>
    public static void BindAsUnorderedAccess(this Buffer attributeBuffer, GraphicsDevice graphicsDevice)
    {
        ((DeviceContext)graphicsDevice).ComputeShader.SetUnorderedAccessView(0, (UnorderedAccessView)attributeBuffer, 0);
    }

    public static Texture2D OpenSharedTexture(Texture2D texture, GraphicsDevice device)
    {
        IntPtr sharedHandle;
        // The DXGI interface is only needed to read the shared handle, so it is released right
        // afterward.
        using (var resource = ((SharpDX.Direct3D11.Resource)texture).QueryInterface<SharpDX.DXGI.Resource>())
            sharedHandle = resource.SharedHandle;
        // Opens the same underlying resource on the target device and wraps it as a Toolkit
        // object. The same steps are used for buffers below.
        var handle = ((Device)device).OpenSharedResource<SharpDX.Direct3D11.Texture2D>(sharedHandle);
        return GraphicsExtensions.WrapTexture2D(device, handle);
    }

    public static Buffer OpenSharedBuffer(Buffer buffer, GraphicsDevice device)
    {
        IntPtr sharedHandle;
        using (var resource = ((SharpDX.Direct3D11.Resource)buffer).QueryInterface<SharpDX.DXGI.Resource>())
            sharedHandle = resource.SharedHandle;
        var handle = ((Device)device).OpenSharedResource<SharpDX.Direct3D11.Buffer>(sharedHandle);
        return GraphicsExtensions.WrapBuffer(device, handle);
    }

    #endregion
}
