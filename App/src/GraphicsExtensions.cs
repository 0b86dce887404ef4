/*
 * Wraps SharpDX Toolkit content loading and GPU resource creation in static helpers, and exposes
 * two process-wide tracker objects through GetFlag, SetFlag and Flush. Most methods pass their
 * arguments unchanged to a Toolkit factory such as Buffer.New or Texture2D.New, so sizes, formats
 * and usage rules are checked there, not here. The typed loaders call ContentManager.Load with a
 * null options argument. LoadEffectFromResolvers skips Load and reads the manager's resolvers
 * directly. Both trackers are static readonly, created once and shared by every caller.
 */
using System;

public static partial class GraphicsExtensions
{
    /// <summary>
    /// Shared by GetFlag and SetFlag, so every caller reads and writes the same tracking state.
    /// </summary>
    private static readonly ComponentLeakTracker leakTracker = new ComponentLeakTracker();
    /// <summary>
    /// Used only by Flush.
    /// </summary>
    private static readonly DisposalTracker disposalTracker = new DisposalTracker();

    /// <summary>
    /// Nothing is cached here; each call asks the shared leak tracker.
    /// </summary>
    public static bool GetFlag()
    {
        return leakTracker.IsTracking();
    }

    /// <summary>
    /// There is one tracker per process, so the value set here is what every later GetFlag call
    /// sees.
    /// </summary>
    public static void SetFlag(bool value)
    {
        leakTracker.SetTracking(value);
    }

    /// <summary>
    /// Resets only the disposal tracker's subscription; the tracking state set through SetFlag is
    /// left as it is.
    /// </summary>
    public static void Flush()
    {
        disposalTracker.ResetSubscription();
    }

    /// <summary>
    /// Passes null options, so any caching or asset handling is left entirely to the
    /// ContentManager.
    /// </summary>
    public static SharpDX.Toolkit.Graphics.Effect LoadEffect(this SharpDX.Toolkit.Content.ContentManager content, string assetName)
    {
        return content.Load<SharpDX.Toolkit.Graphics.Effect>(assetName, null);
    }

    /// <summary>
    /// Builds a new Effect from the first resolver that reports the asset, instead of asking
    /// ContentManager.Load for it. Resolvers are tried in the order content.Resolvers yields them,
    /// and none after the first match is asked.
    /// </summary>
    public static SharpDX.Toolkit.Graphics.Effect LoadEffectFromResolvers(this SharpDX.Toolkit.Content.ContentManager content, SharpDX.Toolkit.Graphics.GraphicsDevice device, string assetName)
    {
        foreach (SharpDX.Toolkit.Content.IContentResolver resolver in content.Resolvers)
        {
            // Resolve is called only on a resolver whose Exists returned true; the others are
            // skipped.
            if (!resolver.Exists(assetName))
            {
                continue;
            }

            // The using block closes the stream when the method returns. The Effect is built from
            // the parsed EffectData, not from the stream itself.
            using (System.IO.Stream stream = resolver.Resolve(assetName))
            {
                SharpDX.Toolkit.Graphics.EffectData effectData = SharpDX.Toolkit.Graphics.EffectData.Load(stream);
                return new SharpDX.Toolkit.Graphics.Effect(device, effectData, null);
            }
        }

        // Reached only when no resolver has the asset, including when the resolver list is empty.
        // The message is a resource string with the asset name appended.
        throw new System.IO.IOException(ResourceStrings4.GetString(-194601894) + assetName);
    }

    public static SharpDX.Toolkit.Graphics.Texture2D LoadTexture(this SharpDX.Toolkit.Content.ContentManager content, string assetName)
    {
        return content.Load<SharpDX.Toolkit.Graphics.Texture2D>(assetName, null);
    }

    public static SharpDX.Toolkit.Graphics.Model LoadModel(this SharpDX.Toolkit.Content.ContentManager content, string assetName)
    {
        return content.Load<SharpDX.Toolkit.Graphics.Model>(assetName, null);
    }

    public static evveTix.ModelData.ActorModelData LoadActorModel(this SharpDX.Toolkit.Content.ContentManager content, string assetName)
    {
        return content.Load<evveTix.ModelData.ActorModelData>(assetName, null);
    }

    public static SharpDX.Toolkit.Graphics.SpriteFont LoadSpriteFont(this SharpDX.Toolkit.Content.ContentManager content, string assetName)
    {
        return content.Load<SharpDX.Toolkit.Graphics.SpriteFont>(assetName, null);
    }

    /// <summary>
    /// Leaves the view format as Format.Unknown; size, bind flags and usage all come from the
    /// description.
    /// </summary>
    public static SharpDX.Toolkit.Graphics.Buffer CreateBuffer(SharpDX.Toolkit.Graphics.GraphicsDevice device, SharpDX.Direct3D11.BufferDescription description)
    {
        return SharpDX.Toolkit.Graphics.Buffer.New(device, description, SharpDX.DXGI.Format.Unknown);
    }

    /// <summary>
    /// Holds no initial data. The byte size is elementCount times the size of T, so 100 elements of
    /// a 16-byte struct give 1600 bytes.
    /// </summary>
    public static SharpDX.Toolkit.Graphics.Buffer<T> CreateEmptyBuffer<T>(SharpDX.Toolkit.Graphics.GraphicsDevice device, int elementCount, SharpDX.Toolkit.Graphics.BufferFlags flags, SharpDX.Direct3D11.ResourceUsage usage)
        where T : struct
    {
        return SharpDX.Toolkit.Graphics.Buffer.New<T>(device, elementCount, flags, usage);
    }

    /// <summary>
    /// The element count comes from the array length, and the array contents are uploaded as the
    /// initial data.
    /// </summary>
    public static SharpDX.Toolkit.Graphics.Buffer<T> CreateBufferFromData<T>(SharpDX.Toolkit.Graphics.GraphicsDevice device, T[] data, SharpDX.Toolkit.Graphics.BufferFlags flags, SharpDX.Direct3D11.ResourceUsage usage)
        where T : struct
    {
        return SharpDX.Toolkit.Graphics.Buffer.New<T>(device, data, flags, usage);
    }

    /// <summary>
    /// The element stride is the size of T. isUnorderedAccess is forwarded to decide whether the
    /// buffer is also bound for unordered access.
    /// </summary>
    public static SharpDX.Toolkit.Graphics.Buffer<T> CreateStructuredBuffer<T>(SharpDX.Toolkit.Graphics.GraphicsDevice device, T[] data, bool isUnorderedAccess)
        where T : struct
    {
        return SharpDX.Toolkit.Graphics.Buffer.Structured.New<T>(device, data, isUnorderedAccess);
    }

    /// <summary>
    /// Same as CreateStructuredBuffer but holds no initial data, sized from elementCount.
    /// </summary>
    public static SharpDX.Toolkit.Graphics.Buffer<T> CreateEmptyStructuredBuffer<T>(SharpDX.Toolkit.Graphics.GraphicsDevice device, int elementCount, bool isUnorderedAccess)
        where T : struct
    {
        return SharpDX.Toolkit.Graphics.Buffer.Structured.New<T>(device, elementCount, isUnorderedAccess);
    }

    /// <summary>
    /// Non-generic form for layouts known only at run time. The stride is elementSize bytes, so 64
    /// elements of 32 bytes make 2048 bytes.
    /// </summary>
    public static SharpDX.Toolkit.Graphics.Buffer CreateStructuredBufferWithStride(SharpDX.Toolkit.Graphics.GraphicsDevice device, int elementCount, int elementSize, bool isUnorderedAccess)
    {
        return SharpDX.Toolkit.Graphics.Buffer.Structured.New(device, elementCount, elementSize, isUnorderedAccess);
    }

    /// <summary>
    /// Vertex buffer sized from and filled with the vertices array.
    /// </summary>
    public static SharpDX.Toolkit.Graphics.Buffer<T> CreateVertexBuffer<T>(SharpDX.Toolkit.Graphics.GraphicsDevice device, T[] vertices, SharpDX.Direct3D11.ResourceUsage usage)
        where T : struct
    {
        return SharpDX.Toolkit.Graphics.Buffer.Vertex.New<T>(device, vertices, usage);
    }

    /// <summary>
    /// Index buffer sized from and filled with the indices array.
    /// </summary>
    public static SharpDX.Toolkit.Graphics.Buffer<T> CreateIndexBuffer<T>(SharpDX.Toolkit.Graphics.GraphicsDevice device, T[] indices, SharpDX.Direct3D11.ResourceUsage usage)
        where T : struct
    {
        return SharpDX.Toolkit.Graphics.Buffer.Index.New<T>(device, indices, usage);
    }

    /// <summary>
    /// Append buffer for elementCount items of T, with no initial data.
    /// </summary>
    public static SharpDX.Toolkit.Graphics.Buffer<T> CreateAppendBuffer<T>(SharpDX.Toolkit.Graphics.GraphicsDevice device, int elementCount)
        where T : struct
    {
        return SharpDX.Toolkit.Graphics.Buffer.StructuredAppend.New<T>(device, elementCount);
    }

    /// <summary>
    /// Wraps an existing native Direct3D 11 buffer in a DeviceBuffer instead of allocating a new
    /// one.
    /// </summary>
    public static SharpDX.Toolkit.Graphics.Buffer WrapBuffer(SharpDX.Toolkit.Graphics.GraphicsDevice device, SharpDX.Direct3D11.Buffer nativeBuffer)
    {
        return new DeviceBuffer(device, nativeBuffer);
    }

    /// <summary>
    /// Every property of the texture comes from the native description.
    /// </summary>
    public static SharpDX.Toolkit.Graphics.Texture2D CreateTexture2D(SharpDX.Toolkit.Graphics.GraphicsDevice device, SharpDX.Direct3D11.Texture2DDescription description)
    {
        return SharpDX.Toolkit.Graphics.Texture2D.New(device, description);
    }

    /// <summary>
    /// Wraps the given native texture rather than allocating new storage.
    /// </summary>
    public static SharpDX.Toolkit.Graphics.Texture2D WrapTexture2D(SharpDX.Toolkit.Graphics.GraphicsDevice device, SharpDX.Direct3D11.Texture2D nativeTexture)
    {
        return SharpDX.Toolkit.Graphics.Texture2D.New(device, nativeTexture);
    }

    /// <summary>
    /// Dimensions, format and pixel data all come from the image.
    /// </summary>
    public static SharpDX.Toolkit.Graphics.Texture2D CreateTextureFromImage(SharpDX.Toolkit.Graphics.GraphicsDevice device, SharpDX.Toolkit.Graphics.Image image, SharpDX.Toolkit.Graphics.TextureFlags flags, SharpDX.Direct3D11.ResourceUsage usage)
    {
        return SharpDX.Toolkit.Graphics.Texture2D.New(device, image, flags, usage);
    }

    /// <summary>
    /// Byte form of CreateTextureFromData: data holds the raw pixel bytes for format at width by
    /// height.
    /// </summary>
    public static SharpDX.Toolkit.Graphics.Texture2D CreateTextureFromBytes(SharpDX.Toolkit.Graphics.GraphicsDevice device, int width, int height, SharpDX.Toolkit.Graphics.PixelFormat format, byte[] data, SharpDX.Toolkit.Graphics.TextureFlags flags, SharpDX.Direct3D11.ResourceUsage usage)
    {
        return SharpDX.Toolkit.Graphics.Texture2D.New<byte>(device, width, height, format, data, flags, usage);
    }

    /// <summary>
    /// T only sets how the pixel data is typed; format decides how the GPU reads it.
    /// </summary>
    public static SharpDX.Toolkit.Graphics.Texture2D CreateTextureFromData<T>(SharpDX.Toolkit.Graphics.GraphicsDevice device, int width, int height, SharpDX.Toolkit.Graphics.PixelFormat format, T[] data, SharpDX.Toolkit.Graphics.TextureFlags flags, SharpDX.Direct3D11.ResourceUsage usage)
        where T : struct
    {
        return SharpDX.Toolkit.Graphics.Texture2D.New<T>(device, width, height, format, data, flags, usage);
    }

    /// <summary>
    /// No mip count is passed, so the Toolkit's default applies, unlike CreateMippedTexture.
    /// </summary>
    public static SharpDX.Toolkit.Graphics.Texture2D CreateTextureArray(SharpDX.Toolkit.Graphics.GraphicsDevice device, int width, int height, SharpDX.Toolkit.Graphics.PixelFormat format, SharpDX.Toolkit.Graphics.TextureFlags flags, int arraySize, SharpDX.Direct3D11.ResourceUsage usage)
    {
        return SharpDX.Toolkit.Graphics.Texture2D.New(device, width, height, format, flags, arraySize, usage);
    }

    /// <summary>
    /// Same as CreateTextureArray, plus an explicit mipCount that is forwarded unchanged.
    /// </summary>
    public static SharpDX.Toolkit.Graphics.Texture2D CreateMippedTexture(SharpDX.Toolkit.Graphics.GraphicsDevice device, int width, int height, SharpDX.Toolkit.Graphics.MipMapCount mipCount, SharpDX.Toolkit.Graphics.PixelFormat format, SharpDX.Toolkit.Graphics.TextureFlags flags, int arraySize, SharpDX.Direct3D11.ResourceUsage usage)
    {
        return SharpDX.Toolkit.Graphics.Texture2D.New(device, width, height, mipCount, format, flags, arraySize, usage);
    }

    /// <summary>
    /// arraySize is the number of slices in the render target.
    /// </summary>
    public static SharpDX.Toolkit.Graphics.RenderTarget2D CreateRenderTarget(SharpDX.Toolkit.Graphics.GraphicsDevice device, int width, int height, SharpDX.Toolkit.Graphics.PixelFormat format, SharpDX.Toolkit.Graphics.TextureFlags flags, int arraySize)
    {
        return SharpDX.Toolkit.Graphics.RenderTarget2D.New(device, width, height, format, flags, arraySize);
    }

    /// <summary>
    /// Every property of the render target comes from the description.
    /// </summary>
    public static SharpDX.Toolkit.Graphics.RenderTarget2D CreateRenderTargetFromDescription(SharpDX.Toolkit.Graphics.GraphicsDevice device, SharpDX.Direct3D11.Texture2DDescription description)
    {
        return SharpDX.Toolkit.Graphics.RenderTarget2D.New(device, description);
    }

    /// <summary>
    /// All color and alpha blend fields are forwarded in order. mask is passed unchanged as the
    /// last argument.
    /// </summary>
    public static SharpDX.Toolkit.Graphics.BlendState CreateBlendState(SharpDX.Toolkit.Graphics.GraphicsDevice device, SharpDX.Direct3D11.BlendOption sourceBlend, SharpDX.Direct3D11.BlendOption destinationBlend, SharpDX.Direct3D11.BlendOperation blendOperation, SharpDX.Direct3D11.BlendOption sourceAlphaBlend, SharpDX.Direct3D11.BlendOption destinationAlphaBlend, SharpDX.Direct3D11.BlendOperation alphaBlendOperation, SharpDX.Direct3D11.ColorWriteMaskFlags renderTargetWriteMask, int mask)
    {
        return SharpDX.Toolkit.Graphics.BlendState.New(device, sourceBlend, destinationBlend, blendOperation, sourceAlphaBlend, destinationAlphaBlend, alphaBlendOperation, renderTargetWriteMask, mask);
    }

    /// <summary>
    /// Filtering, addressing and comparison all come from the description.
    /// </summary>
    public static SharpDX.Toolkit.Graphics.SamplerState CreateSamplerState(SharpDX.Toolkit.Graphics.GraphicsDevice device, SharpDX.Direct3D11.SamplerStateDescription description)
    {
        return SharpDX.Toolkit.Graphics.SamplerState.New(device, description);
    }

    /// <summary>
    /// Layout for one vertex slot built from an explicit element list.
    /// </summary>
    public static SharpDX.Toolkit.Graphics.VertexInputLayout CreateVertexInputLayout(int slot, SharpDX.Toolkit.Graphics.VertexElement[] elements)
    {
        return SharpDX.Toolkit.Graphics.VertexInputLayout.New(slot, elements);
    }

    /// <summary>
    /// Elements are taken from the layout of T rather than listed by the caller.
    /// </summary>
    public static SharpDX.Toolkit.Graphics.VertexInputLayout CreateVertexInputLayoutFor<T>(int slot)
        where T : struct
    {
        return SharpDX.Toolkit.Graphics.VertexInputLayout.New<T>(slot);
    }

    /// <summary>
    /// Combines several per-slot layouts into one input layout.
    /// </summary>
    public static SharpDX.Toolkit.Graphics.VertexInputLayout CreateVertexInputLayoutFromBuffers(SharpDX.Toolkit.Graphics.VertexBufferLayout[] layouts)
    {
        return SharpDX.Toolkit.Graphics.VertexInputLayout.New(layouts);
    }

    /// <summary>
    /// shaderResource and arraySize are forwarded unchanged to the Toolkit factory.
    /// </summary>
    public static SharpDX.Toolkit.Graphics.DepthStencilBuffer CreateDepthStencilBuffer(SharpDX.Toolkit.Graphics.GraphicsDevice device, int width, int height, SharpDX.Toolkit.Graphics.DepthFormat format, bool shaderResource, int arraySize)
    {
        return SharpDX.Toolkit.Graphics.DepthStencilBuffer.New(device, width, height, format, shaderResource, arraySize);
    }

    /// <summary>
    /// width is the texel count, and data supplies the initial texel contents.
    /// </summary>
    public static SharpDX.Toolkit.Graphics.Texture1D CreateTexture1D<T>(SharpDX.Toolkit.Graphics.GraphicsDevice device, int width, SharpDX.Toolkit.Graphics.PixelFormat format, T[] data, SharpDX.Toolkit.Graphics.TextureFlags flags, SharpDX.Direct3D11.ResourceUsage usage)
        where T : struct
    {
        return SharpDX.Toolkit.Graphics.Texture1D.New<T>(device, width, format, data, flags, usage);
    }

    /// <summary>
    /// instanceCount is forwarded with the elements, alongside the slot.
    /// </summary>
    public static SharpDX.Toolkit.Graphics.VertexBufferLayout CreateVertexBufferLayout(int slot, SharpDX.Toolkit.Graphics.VertexElement[] elements, int instanceCount)
    {
        return SharpDX.Toolkit.Graphics.VertexBufferLayout.New(slot, elements, instanceCount);
    }

    /// <summary>
    /// featureLevels is the list of Direct3D feature levels passed to device creation.
    /// </summary>
    public static SharpDX.Toolkit.Graphics.GraphicsDevice CreateGraphicsDevice(SharpDX.Toolkit.Graphics.GraphicsAdapter adapter, SharpDX.Direct3D11.DeviceCreationFlags flags, SharpDX.Direct3D.FeatureLevel[] featureLevels)
    {
        return SharpDX.Toolkit.Graphics.GraphicsDevice.New(adapter, flags, featureLevels);
    }
}
