/*
 * Sets up the base for offscreen passes. The constructor takes the device from the content manager
 * and creates a depth buffer, a full-screen quad and one render target of the given size and
 * format. It clears the target, and if a name is given it loads an effect and sets its texel-size
 * parameter. Each Apply method binds targets, draws with the effect, calls the OnAfterRender hook
 * and, except Apply4, returns the pass's target. Static helpers copy matrix rows, bind effect
 * parameters to fields by reflection, and set every sampler.
 */
using System;
using System.Reflection;
using SharpDX;
using SharpDX.Toolkit.Graphics;
using SharpDX.Toolkit.Content;
using SharpDX.Direct3D11;
using BlendState = SharpDX.Toolkit.Graphics.BlendState;
using SamplerState = SharpDX.Toolkit.Graphics.SamplerState;


public abstract class RenderPass : IDisposable
{
    protected readonly ContentManager contentManager;

    protected readonly GraphicsDevice device;

    protected readonly Effect effect;

    protected Rectangle bounds;

    protected RenderContext.DepthStencilBuffer2 depthBuffer;

    protected RenderContext.FullScreenQuad quad;

    protected RenderTarget2D target;

    protected RenderTargetView[] targetViews;

    protected EffectParameter sizeParameter;

    /// <summary>
    /// With a null effectName no effect is loaded, and effect and sizeParameter stay null.
    /// </summary>
    protected RenderPass(ContentManager contentManager, string effectName, PixelFormat format, int width, int height)
    {

        this.contentManager = contentManager;
        device = GraphicsDeviceExtensions.GetGraphicsDevice(contentManager);

        bounds = new Rectangle(0, 0, width, height);

        this.depthBuffer = RenderContext.DepthStencilBuffer2.Create(this.device, width, height, 1, null);
        this.quad = RenderContext.FullScreenQuad.Create(this.device);

        this.target = GraphicsExtensions.CreateRenderTarget(this.device, this.bounds.Width, this.bounds.Height, format, (TextureFlags.ShaderResource | TextureFlags.RenderTarget), 1);

        this.targetViews = new RenderTargetView[]
        {
            this.target
        };

        // Clear walks targetViews, so it has to come after the view array is built.
        this.Clear(new Color(0));
        if (effectName != null)
        {
            this.effect = GraphicsExtensions.LoadEffect(contentManager, ResourceStrings4.GetString(-194525840) + effectName);
            this.sizeParameter = this.effect.Parameters[ResourceStrings4.GetString(-194525796)];
            if (this.sizeParameter != null)
            {
                // Sets one texel's size in texture coordinates: for width 1920 the X value is
                // 1/1920, about 0.00052. It is set only when the effect declares this parameter.
                this.sizeParameter.SetValue<Vector2>(new Vector2(1f / width, 1f / height));
            }
        }

    }


    private static readonly object syncRoot = new object();

    public GraphicsDevice GetDevice()
    {
        return this.device;
    }

    public RenderTarget2D GetTarget()
    {
        return this.target;
    }

    public Effect GetEffect()
    {
        return this.effect;
    }

    public int GetWidth()
    {
        return this.target.Width;
    }

    public int GetHeight()
    {
        return this.target.Height;
    }

    public static float ToTexelCoord(int a, int b)
    {
        // Returns the centre of texel a in normalised coordinates. For b = 4, a = 0 gives 0.125
        // and a = 3 gives 0.875.
        return (a + 0.5f) / b;
    }

    protected Texture2DBase Apply6()
    {
        this.BindTargets();

        // Unlike the other Apply methods, this draws through the depth buffer and takes no source
        // texture.
        this.depthBuffer.Draw(this.effect);

        this.OnAfterRender();

        Texture2DBase result = this.target;
        return result;

    }

    protected Texture2DBase Apply3(Texture2DBase a, FloatRectangle b, FloatRectangle c)
    {

        this.BindTargets();

        this.quad.Draw(this.effect, a.Width, a.Height, b, c);

        this.OnAfterRender();

        Texture2DBase result = this.target;
        return result;

    }

    protected Texture2DBase Apply5(Texture2DBase a, Rectangle b, Rectangle c)
    {
        // Converts the integer rectangles to float and delegates to Apply3.
        return this.Apply3(a, new FloatRectangle(b), new FloatRectangle(c));
    }

    protected Texture2DBase Apply2(int n, int m, Rectangle a, Rectangle c)
    {

        this.BindTargets();

        // The source size comes from n and m instead of a texture's dimensions.
        this.quad.Draw(this.effect, n, m, a, c);

        this.OnAfterRender();

        Texture2DBase result = this.target;
        return result;

    }

    /// <summary>
    /// Draws into b instead of the own target; the stored targetViews are put back afterwards, so
    /// later Clear and BindTargets calls use the pass's own targets again.
    /// </summary>
    protected void Apply4(Texture2DBase a, RenderTarget2D b, Rectangle c, Rectangle d)
    {

        RenderTargetView[] views = this.targetViews;
        this.BindTargets(new RenderTargetView[]
        {
            b
        });

        this.quad.Draw(this.effect, a.Width, a.Height, c, d);

        this.OnAfterRender();
        // OnAfterRender runs while b is still the stored target view.
        this.targetViews = views;

    }



    public void Clear(Color a)
    {

        for (int i = 0; i < this.targetViews.Length; i++)
            this.device.Clear(this.targetViews[i], a);
    }

    public virtual void Clear()
    {
        this.Clear(new Color(0));
    }

    protected virtual void OnAfterRender()
    {
    }

    protected virtual void BindTargets()
    {

        this.BindTargets(this.targetViews);

    }

    protected virtual void BindTargets(RenderTargetView[] a)
    {

        // Storing the array makes it the set that Clear and the parameterless BindTargets use
        // next.
        targetViews = a;
        device.SetRenderTargets(a) ;
    }

    public static void WriteMatrixRows(Matrix a, Vector4[] b, int c)
    {

        // Writes the four rows into b[c] through b[c+3], so b needs at least four slots from c.
        b[c++] = new Vector4(a.M11, a.M12, a.M13, a.M14);
        b[c++] = new Vector4(a.M21, a.M22, a.M23, a.M24);
        b[c++] = new Vector4(a.M31, a.M32, a.M33, a.M34);
        b[c++] = new Vector4(a.M41, a.M42, a.M43, a.M44);

    }

    public static void BindEffectParameters(Effect effect)
    {

        // Binds fields declared on the effect object itself, which suits Effect subclasses that
        // declare EffectParameter or EffectTechnique fields.
        RenderPass.BindEffectParameters(effect, effect);

    }

    public static void BindEffectParameters(object obj, Effect effect)
    {
        // GetFields returns the runtime type's instance fields; private fields declared on base
        // classes are not included.
        FieldInfo[] fields = obj.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
        for (int i = 0; i < fields.Length; i++)
        {
            FieldInfo fieldInfo = fields[i];


            if (fieldInfo.FieldType == typeof(EffectParameter))
            {
                // A field is matched to the effect parameter that has exactly its name.
                EffectParameter value = effect.Parameters[fieldInfo.Name];


                fieldInfo.SetValue(obj, value);
            }
            else if (fieldInfo.FieldType == typeof(EffectTechnique))
            {
                EffectTechnique value2 = effect.Techniques[fieldInfo.Name];
                fieldInfo.SetValue(obj, value2);
            }
        }

    }

    public static void SetSamplers(Effect effect, SamplerState samplerState)
    {
        for (int i = 0; i < effect.Parameters.Count; i++)
        {
            EffectParameter e = effect.Parameters[i];
            // Only sampler-state parameters are changed, and they all get the same sampler.
            if (e.ResourceType == EffectResourceType.SamplerState)
            {
                e.SetResource<SamplerState>(samplerState);
            }
        }
    }

    /// <summary>
    /// The pass's own additive blend state, made once per device.
    /// </summary>
    protected BlendState GetBlendState()
    {
        // The factory delegate is created on first use and kept in a static field; GetSharedData
        // keys the created state by the factory type.
        return device.GetSharedData(typeof(BlendStateFactory), BlendStateFactory.createBlendState ?? (BlendStateFactory.createBlendState = BlendStateFactory.Instance.CreateBlendState));
    }

    public virtual void Dispose()
    {
        cytaRia.DisposableHelper.SafeDispose(this.target, this.effect, this.depthBuffer, this.quad);
    }

    private sealed class BlendStateFactory
    {
        public static readonly BlendStateFactory Instance = new BlendStateFactory();
        public static Func<GraphicsDevice, BlendState> createBlendState;

        internal BlendState CreateBlendState(GraphicsDevice arg)
        {
            var graphicsDevice = arg;

            // One/One with Add for both colour and alpha gives source plus destination: 0.3 over
            // 0.5 writes 0.8. All colour channels are written, and -1 sets every sample-mask bit.
            BlendState blendState = GraphicsExtensions.CreateBlendState(graphicsDevice, BlendOption.One, BlendOption.One, BlendOperation.Add, BlendOption.One, BlendOption.One, BlendOperation.Add, ColorWriteMaskFlags.All, -1);

            return blendState;

        }
    }
}
