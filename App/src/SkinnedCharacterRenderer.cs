/// <summary>
/// Draws a skinned character mesh for a given pose. Each Render recomputes the inverse reference
/// matrices, multiplies them with the pose's bone matrices, packs the results four rows per bone
/// into a texture the effect reads, and then draws one triangle list per skeleton texture entry
/// with its own vertex buffer and cull mode. The device, effect, parameters, vertex buffers, layout
/// and matrix arrays must all be in place before Render or the alpha, light and ambient accessors
/// are used.
/// </summary>
public sealed class SkinnedCharacterRenderer : System.IDisposable
{
    private readonly Skeleton skeleton;
    private SharpDX.Toolkit.Graphics.Effect effect;
    private evveTix.Skinning.ImportedSkinEffectParams effectParams;
    private SharpDX.Toolkit.Graphics.GraphicsDevice graphicsDevice;
    private SharpDX.Toolkit.Graphics.Buffer<evveTix.CharacterAnimation.MotionTransfer.ImportedSkinnedVertex>[] vertexBuffers;
    private SharpDX.Toolkit.Graphics.VertexInputLayout vertexLayout;
    private SharpDX.Matrix[] inverseBindMatrices;
    private SharpDX.Matrix[] boneMatrices;
    private SharpDX.Matrix[] skinMatrices;
    private SharpDX.Vector4[] transformRows;
    private SharpDX.Toolkit.Graphics.Texture2D transformsTexture;
    public SharpDX.Matrix World = SharpDX.Matrix.Identity;
    public SharpDX.Matrix View = SharpDX.Matrix.Identity;
    public SharpDX.Matrix Projection = SharpDX.Matrix.Identity;
    public SkinnedCharacterRenderer(Skeleton a)
    {
        skeleton = a;
    }
    public float GetAlpha()
    {
        return effectParams.Alpha.Value;
    }
    public void SetAlpha(float a)
    {
        effectParams.Alpha.Value = a;
    }
    public SharpDX.Vector3 GetLightPosition()
    {
        return effectParams.LightPosition.Value;
    }
    public void SetLightPosition(SharpDX.Vector3 a)
    {
        effectParams.LightPosition.Value = a;
    }
    public float GetAmbientLight()
    {
        // Only the red channel is read back; SetAmbientLight writes the same value to red, green
        // and blue stored as 8-bit channels, so a value read after a set can differ from it by up
        // to about 1/255.
        return effectParams.AmbientLightColor.Value.ToVector4().X;
    }
    public void SetAmbientLight(float a)
    {
        effectParams.AmbientLightColor.Value = new SharpDX.Color(new SharpDX.Vector4(a, a, a, 1f));
    }
    public void Dispose()
    {
        cytaRia.DisposableHelper.SafeDispose(effect);
        cytaRia.DisposableHelper.SafeDispose(transformsTexture);
        if (vertexBuffers != null)
        {
            SharpDX.Toolkit.Graphics.Buffer<evveTix.CharacterAnimation.MotionTransfer.ImportedSkinnedVertex>[] array = vertexBuffers;
            foreach (SharpDX.Toolkit.Graphics.Buffer<evveTix.CharacterAnimation.MotionTransfer.ImportedSkinnedVertex> obj in array)
            {
                cytaRia.DisposableHelper.SafeDispose(obj);
            }
        }
    }
    private void UpdateInverseBindMatrices()
    {
        // Allocated once, sized to the bone count at the first call; its contents are refilled and
        // inverted on every call.
        if (inverseBindMatrices == null)
        {
            inverseBindMatrices = new SharpDX.Matrix[skeleton.Bones.Count];
        }
        skeleton.ComputeRefMatrices(inverseBindMatrices);
        for (int i = 0; i < inverseBindMatrices.Length; i++)
        {
            inverseBindMatrices[i] = SharpDX.Matrix.Invert(inverseBindMatrices[i]);
        }
    }
    internal void Render(evveTix.CharacterAnimation.Pose3D a)
    {
        graphicsDevice.SetBlendState(graphicsDevice.BlendStates.NonPremultiplied);
        graphicsDevice.SetDepthStencilState(graphicsDevice.DepthStencilStates.Default);
        UpdateInverseBindMatrices();
        skeleton.FillBoneMatrices(a, boneMatrices);
        for (int i = 0; i < boneMatrices.Length; i++)
        {
            // Inverse reference matrix first, then the posed bone matrix, as SharpDX multiplies
            // row vectors left to right: a vertex is taken into bone space, then to its posed
            // place.
            skinMatrices[i] = inverseBindMatrices[i] * boneMatrices[i];
            // Each matrix takes four consecutive rows, so bone 3 fills rows 12 to 15 and
            // transformRows needs four entries per bone.
            RenderPass.WriteMatrixRows(skinMatrices[i], transformRows, i * 4);
        }
        transformsTexture.SetData(transformRows);
        effectParams.CharacterScale.Value = 1f;
        effectParams.TransformsTexture.Value = transformsTexture;
        // The inverse transpose of World keeps normals perpendicular to surfaces when World scales
        // unevenly.
        effectParams.WorldInverseTranspose.Value = SharpDX.Matrix.Transpose(SharpDX.Matrix.Invert(World));
        effectParams.WorldViewProjection.Value = World * View * Projection;
        graphicsDevice.SetVertexInputLayout(vertexLayout);
        for (int j = 0; j < skeleton.Textures.Count; j++)
        {
            GraphicsDeviceExtensions.SetCullMode(graphicsDevice, skeleton.Textures[j].CullMode);
            graphicsDevice.SetBlendState(graphicsDevice.BlendStates.NonPremultiplied);
            effectParams.MaterialTexture.Value = skeleton.Textures[j].Texture;
            // Vertex buffers are indexed in step with Textures, one buffer per texture entry.
            graphicsDevice.SetVertexBuffer(vertexBuffers[j]);
            effect.CurrentTechnique.Passes[0].Apply();
            // Draws without an index buffer from the start of the vertex buffer, one vertex per
            // entry in that texture's Vertices array.
            graphicsDevice.Draw(SharpDX.Toolkit.Graphics.PrimitiveType.TriangleList, skeleton.Textures[j].Vertices.Length, 0);
        }
        // Runs even when there are no texture entries; resetting the vertex buffers keeps later
        // draws from inheriting the last one.
        effect.CurrentTechnique.Passes[0].UnApply();
        graphicsDevice.ResetVertexBuffers();
    }
}
