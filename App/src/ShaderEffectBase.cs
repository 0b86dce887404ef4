/// <summary>
/// Base for deformers that run as a shader effect: it loads the effect, owns a structured float
/// buffer that subclasses fill in UpdateBuffers, and chooses which technique runs. SetTechnique
/// picks the technique by a name built from whether the deformer is skinned and from the technique
/// index, then binds the provider's rotation buffer when the effect declares that parameter.
/// Evaluate does no CPU work and GetOutputTexture returns null; the buffer is released together
/// with the effect in DisposeResources.
/// </summary>
internal abstract class ShaderEffectBase : DeformerBase
{
    protected int techniqueIndex;
    protected readonly bool isSkinned;
    protected readonly SharpDX.Toolkit.Graphics.GraphicsDevice graphicsDevice;
    protected readonly SharpDX.Toolkit.Graphics.Effect effect;
    protected readonly IBufferProvider parameterProvider;
    private SharpDX.Toolkit.Graphics.Buffer<float> buffer;
    private float weight;
    private int index;

    /// <summary>
    /// Loads the named effect and makes the output buffer, valuesPerPose floats for each of
    /// capacity poses; the effect's techniques are picked later by SetTechnique.
    /// </summary>
    protected ShaderEffectBase(SessionSnapshot session, SharpDX.Toolkit.Content.ContentManager content, IBufferProvider parameterProvider, int capacity, bool isSkinned, string effectName, int valuesPerPose, float weight)
        : base(session)
    {
        this.parameterProvider = parameterProvider;
        this.isSkinned = isSkinned;
        graphicsDevice = GraphicsDeviceExtensions.GetGraphicsDevice(content);
        effect = GraphicsExtensions.LoadEffect(content, effectName);
        // The index starts out equal to the capacity; subclasses read and change it through
        // GetIndex and SetIndex.
        SetIndex(capacity);
        SetWeight(weight);
        // For example, a capacity of 10 with 3 values per pose gives a 30-float buffer.
        SetBuffer(SharpDX.Toolkit.Graphics.Buffer.Structured.New<float>(graphicsDevice, capacity * valuesPerPose, true));
    }

    public abstract void UpdateBuffers();
    public SharpDX.Toolkit.Graphics.Buffer<float> GetBuffer()
    {
        return buffer;
    }
    private void SetBuffer(SharpDX.Toolkit.Graphics.Buffer<float> a)
    {
        buffer = a;
    }
    public override SharpDX.Toolkit.Graphics.Texture2DBase GetOutputTexture()
    {
        return null;
    }
    private float GetWeight()
    {
        return weight;
    }
    private void SetWeight(float a)
    {
        weight = a;
    }
    protected int GetIndex()
    {
        return index;
    }
    protected void SetIndex(int a)
    {
        index = a;
    }
    protected override void DisposeResources()
    {
        effect.Dispose();
        GetBuffer().Dispose();
        base.DisposeResources();
    }
    protected string GetTechniqueName()
    {
        string text = (isSkinned ? ResourceStrings4.GetString(-194632936) : ResourceStrings4.GetString(-194524456));
        // The index is appended as decimal text, so technique 2 on a skinned deformer looks up the
        // skinned prefix followed by 2.
        return text + techniqueIndex.ToString();
    }
    public override void Evaluate(PoseStore[] poses, double[] values)
    {
    }
    public virtual void SetTechnique(int technique)
    {
        techniqueIndex = technique;
        effect.CurrentTechnique = effect.Techniques[GetTechniqueName()];
        SharpDX.Toolkit.Graphics.EffectParameter effectParameter = effect.Parameters[ResourceStrings4.GetString(-194633690)];
        // Effects that lack this parameter skip the binding instead of failing.
        if (effectParameter != null)
        {
            effectParameter.SetResource(parameterProvider.GetRotationBuffer());
        }
    }
}
