/*
 * Renders batches of skinned character instances into a grid of targetWidth by targetHeight tiles,
 * all through one effect whose variables and techniques are reached through a parameter wrapper.
 * Most getters and setters read or write effect variables directly, and each technique flag setter
 * picks the active technique again at once. A frame runs in this order: ApplyAppearance rebuilds
 * the skinning data and the palette-based diffuse texture; TransformSkinning points the effect at
 * freshly skinned vertices; SetCamera binds the camera values and the buffers; DrawInstances
 * issues the batched draws. ApplyCamera then changes only the camera values for further views.
 */
using evveTix.CharacterAnimation;
using evveTix.Skinning;
using SharpDX;
using SharpDX.Toolkit.Graphics;
using System;
using System.Runtime.InteropServices;

public sealed class CharacterRenderer3 : IDisposable
{
    private readonly SkinnedCharacter skinnedCharacter;
    private readonly SkinnedCharacter otherSkinnedCharacter;
    private readonly SharpDX.Toolkit.Graphics.Effect effect;
    /// <summary>
    /// Typed handles to the effect's variables and techniques. Values written through it stay in
    /// the effect until they are overwritten, so every setter below takes effect on the next pass
    /// Apply.
    /// </summary>
    private readonly BatchRenderingFromBuffersParams effectParams;
    private readonly GraphicsDevice graphicsDevice;
    private SharpDX.Matrix view;
    private SharpDX.Matrix projection;
    public readonly ActorColorScheme appearanceLoader;
    private bool isVisible;
    /// <summary>
    /// UpdateTechnique combines these flags; isVisible is stored but does not take part in choosing
    /// a technique.
    /// </summary>
    private bool useXorTechnique;
    private bool useFpTechnique;
    private bool useZTechnique;
    private bool useSimpleZTechnique;
    private readonly VertexData[] vertexData;
    private readonly TexCoordVertex[] texCoordVertices;
    private readonly Buffer<TexCoordVertex> texCoordBuffer;
    private readonly ushort[] indices;
    private readonly ushort[] otherIndices;
    private readonly Buffer<ushort> indexBuffer;
    private readonly VertexInputLayout vertexInputLayout;
    private readonly int targetWidth;
    private readonly int targetHeight;
    private readonly int tileCount;
    private readonly Vector2[] uvOffsets;
    private readonly Buffer<Vector2> uvOffsetBuffer;
    private readonly Vector4[] uvShifts;
    private readonly Buffer<Vector4> uvShiftBuffer;
    private Texture2DBase diffuseTexture;
    public readonly Character3D mainCharacter;
    public readonly Character3D otherCharacter;
    public readonly BatchSkinningCompute skinner;
    private readonly CharacterSkinner characterSkinner;
    private readonly PaletteEncoder paletteEncoder;
    /// <summary>
    /// Upper bound on instances per DrawIndexed call; DrawInstances splits larger counts into
    /// batches of this size.
    /// </summary>
    private readonly int maxInstancesPerDraw;

    /// <summary>
    /// Draws up to maxInstancesPerDraw instances into targetWidth by targetHeight tiles, with an
    /// optional second character. The skin of the meshes jointSet names and its fixed-joint twin,
    /// their skinner, palette and colours are made as CharacterSkinSampler makes them; the effect
    /// is named after this class (the source holds no name for it). The compute skinner is not
    /// made: its class has no constructor in the source.
    /// </summary>
    public CharacterRenderer3(int targetWidth, int targetHeight, SharpDX.Toolkit.Content.ContentManager content, int maxInstancesPerDraw, string[] jointSet, Character3D otherCharacter)
    {
        this.graphicsDevice = GraphicsDeviceExtensions.GetGraphicsDevice(content);
        this.targetWidth = targetWidth;
        this.targetHeight = targetHeight;
        this.tileCount = targetWidth * targetHeight;
        this.maxInstancesPerDraw = maxInstancesPerDraw;
        this.otherCharacter = otherCharacter;
        // The texture path uses the first jointSet entry, so jointSet needs at least one element;
        // both skinned characters share this one texture.
        var texture = GraphicsExtensions.LoadTexture(content, @"tex/" + jointSet[0] + ".dds");
        this.skinnedCharacter = SkinnedCharacter.Create(content, jointSet, texture);
        // Built from the same joint set but with fixed joints; CharacterSkinner takes both
        // characters.
        this.otherSkinnedCharacter = SkinnedCharacter.CreateWithFixedJoints(content, jointSet, texture);
        this.mainCharacter = this.skinnedCharacter.GetCharacter();
        this.characterSkinner = new CharacterSkinner(content, this.skinnedCharacter, this.otherSkinnedCharacter);
        // ActorColorScheme writes colours into this encoder, and ApplyAppearance later asks it for
        // the resulting diffuse texture.
        this.paletteEncoder = new PaletteEncoder(content, GraphicsExtensions.LoadTexture(content, @"tex/ClothColorID.dds"));
        this.appearanceLoader = new ActorColorScheme(this.paletteEncoder);
        this.effect = GraphicsExtensions.LoadEffect(content, nameof(CharacterRenderer3));
        this.effectParams = new BatchRenderingFromBuffersParams(this.effect);
    }

    public float GetAlpha() =>
        this.effectParams.Alpha.Value;

    public void SetAlpha(float value)
    {
        this.effectParams.Alpha.Value = value;
    }

    public float GetSaturation() =>
        this.effectParams.Saturation.Value;

    public void SetSaturation(float value)
    {
        this.effectParams.Saturation.Value = value;
    }

    public Vector3 GetLightPosition() =>
        this.effectParams.LightPosition.Value;

    public void SetLightPosition(Vector3 value)
    {
        this.effectParams.LightPosition.Value = value;
    }

    /// <summary>
    /// Returns the red channel only: SetAmbientLight writes equal grey channels, so red stands for
    /// the whole level, up to the 8-bit rounding of Color (0.3 reads back as about 0.302).
    /// </summary>
    public float GetAmbientLight() => 
        this.effectParams.AmbientLightColor.Value.ToVector4().X;

    public void SetAmbientLight(float value)
    {
        // Ambient and diffuse levels always sum to one: a value of 0.3 gives ambient grey 0.3 and
        // diffuse grey 0.7, so raising the ambient level dims the directional light by the same
        // amount.
        float num = 1f - value;
        this.effectParams.AmbientLightColor.Value = new Color(new Vector4(value, value, value, 1f));
        this.effectParams.DiffuseLightColor.Value = new Color(new Vector4(num, num, num, 1f));
    }

    public Texture2DBase Background
    {
        get => 
            this.effectParams.BackgroundTexture.Value;
        set
        {
            this.effectParams.BackgroundTexture.Value = value;
        }
    }

    public Texture2DBase Foreground
    {
        get => 
            this.effectParams.ForegroundTexture.Value;
        set
        {
            this.effectParams.ForegroundTexture.Value = value;
        }
    }

    public Texture2DBase GetOtherCharactersTexture() =>
        this.effectParams.OtherCharactersTexture.Value;

    public void SetOtherCharactersTexture(Texture2DBase value)
    {
        this.effectParams.OtherCharactersTexture.Value = value;
    }

    public bool GetIsVisible() =>
        this.isVisible;

    public void SetIsVisible(bool value)
    {
        // Each flag setter stores its flag and then selects the technique again, so only the final
        // combination of flags matters, not the order they were set in.
        this.isVisible = value;
        this.UpdateTechnique();
    }

    public bool GetUseXorTechnique() =>
        this.useXorTechnique;

    public void SetUseXorTechnique(bool value)
    {
        this.useXorTechnique = value;
        this.UpdateTechnique();
    }

    public bool GetUseFpTechnique() =>
        this.useFpTechnique;

    public void SetUseFpTechnique(bool value)
    {
        this.useFpTechnique = value;
        this.UpdateTechnique();
    }

    public bool GetUseZTechnique() =>
        this.useZTechnique;

    public void SetUseZTechnique(bool value)
    {
        this.useZTechnique = value;
        this.UpdateTechnique();
    }

    public bool GetUseSimpleZTechnique() =>
        this.useSimpleZTechnique;

    public void SetUseSimpleZTechnique(bool value)
    {
        this.useSimpleZTechnique = value;
        this.UpdateTechnique();
    }

    /// <summary>
    /// Releases the resources this renderer creates, including the last diffuse texture from the
    /// palette encoder. It does not dispose mainCharacter, otherCharacter or textures passed in
    /// through Background, Foreground or SetOtherCharactersTexture.
    /// </summary>
    public void Dispose()
    {
        this.diffuseTexture.Dispose();
        this.uvShiftBuffer.Dispose();
        this.texCoordBuffer.Dispose();
        this.indexBuffer.Dispose();
        this.uvOffsetBuffer.Dispose();
        this.effect.Dispose();
        this.paletteEncoder.Dispose();
        this.characterSkinner.Dispose();
        this.skinnedCharacter.Dispose();
        this.otherSkinnedCharacter.Dispose();
        this.skinner.Dispose();
    }

    /// <summary>
    /// Precedence: simple Z overrides everything else; XOR beats the main techniques; within XOR, Z
    /// beats FP. For example, XOR, Z and FP all set selects XORTechniqueZ, while FP set without XOR
    /// has no effect and selects MainTechnique.
    /// </summary>
    private void UpdateTechnique()
    {
        if (this.useSimpleZTechnique)
        {
            this.effect.CurrentTechnique = this.effectParams.SimpleZTechnique;
        }
        else if (this.useXorTechnique)
        {
            if (this.useZTechnique)
            {
                this.effect.CurrentTechnique = this.effectParams.XORTechniqueZ;
            }
            else if (this.useFpTechnique)
            {
                this.effect.CurrentTechnique = this.effectParams.XORTechnique_FP;
            }
            else
            {
                this.effect.CurrentTechnique = this.effectParams.XORTechnique;
            }
        }
        else if (this.useZTechnique)
        {
            this.effect.CurrentTechnique = this.effectParams.MainTechniqueZ;
        }
        else
        {
            this.effect.CurrentTechnique = this.effectParams.MainTechnique;
        }
    }

    /// <summary>
    /// Skins the given poses on the compute skinner and points the effect's vertex input at its
    /// output buffer, so later draws read the new vertices.
    /// </summary>
    public void TransformSkinning(PoseStore[] poses)
    {
        this.skinner.Transform(poses);
        this.effectParams.Vertexes.Value = this.skinner.OutputVertexBuffer;
    }

    public void TransformSkinning()
    {
        // Transforms with whatever poses the skinner already holds.
        this.skinner.Transform();
        this.effectParams.Vertexes.Value = this.skinner.OutputVertexBuffer;
    }

    public void SetUvShifts(Buffer<Vector4> shifts)
    {
        this.effectParams.UVShifts.Value = shifts;
    }

    public void SetCamera(SharpDX.Matrix viewMatrix, SharpDX.Matrix projectionMatrix, Vector3 cameraPosition, Vector3 cameraDirection)
    {
        this.SetCamera(viewMatrix, projectionMatrix, cameraPosition, cameraDirection, 0, 1);
    }

    /// <summary>
    /// Must run before DrawInstances: besides the camera values, it binds the diffuse texture, the
    /// input layout, the index buffer and the texcoord vertex buffer that DrawIndexed relies on.
    /// </summary>
    public void SetCamera(SharpDX.Matrix viewMatrix, SharpDX.Matrix projectionMatrix, Vector3 cameraPosition, Vector3 cameraDirection, int cameraIndex, int cameraCount)
    {
        this.view = viewMatrix;
        this.projection = projectionMatrix;
        this.effectParams.ViewProjection.Value = this.view * this.projection;
        this.effectParams.CameraPosition.Value = cameraPosition;
        this.effectParams.CameraDirection.Value = cameraDirection;
        this.effectParams.CameraIndex.Value = (uint) cameraIndex;
        this.effectParams.DiffuseTexture.Value = this.diffuseTexture;
        // num is the number of viewport pixels per tile. A 1024-wide viewport with targetWidth 8
        // gives 128, so the left clip is 0.5/128 ≈ 0.0039 and the right clip is 1 − 0.0039,
        // insetting each tile by half a pixel.
        float num = this.graphicsDevice.Viewport.Width / targetWidth;
        float num2 = this.graphicsDevice.Viewport.Height / targetHeight;
        Vector2 vector = new Vector2((float) (0.5f / num), (float) (0.5f / num2));
        this.effectParams.LeftTopClip.Value = vector;
        this.effectParams.RightBottomClip.Value = Vector2.One - vector;
        // Applying pass 0 pushes the values just set to the device, using the technique that is
        // current at this point.
        this.effect.CurrentTechnique.Passes[0].Apply();
        this.graphicsDevice.SetVertexInputLayout(this.vertexInputLayout);
        this.graphicsDevice.SetIndexBuffer(this.indexBuffer, false, 0);
        this.graphicsDevice.SetVertexBuffer<TexCoordVertex>(this.texCoordBuffer, 0);
    }

    /// <summary>
    /// Lighter variant for extra views: it updates the view-projection and camera values and
    /// reapplies the pass. Buffers, diffuse texture, clip margins and the stored view and
    /// projection fields stay as SetCamera left them.
    /// </summary>
    public void ApplyCamera(SharpDX.Matrix viewMatrix, SharpDX.Matrix projectionMatrix, Vector3 cameraPosition, Vector3 cameraDirection, int cameraIndex, int cameraCount)
    {
        this.effectParams.ViewProjection.Value = viewMatrix * projectionMatrix;
        this.effectParams.CameraPosition.Value = cameraPosition;
        this.effectParams.CameraDirection.Value = cameraDirection;
        this.effectParams.CameraIndex.Value = (uint) cameraIndex;
        this.effect.CurrentTechnique.Passes[0].Apply();
    }

    public void DrawInstances(int firstInstance, int instanceCount)
    {
        int batchSize = this.maxInstancesPerDraw;
        // Ceiling division gives the batch count: 250 instances with a batch size of 100 give 3
        // draws of 100, 100 and 50.
        int num2 = (int) Math.Ceiling((double) (instanceCount / ((double) batchSize)));
        this.effect.CurrentTechnique.Passes[0].Apply();
        for (int i = 0; i < num2; i++)
        {
            // First instance of this batch. The base vertex is that instance times
            // vertexData.Length, so each instance's vertices sit one after another in the skinned
            // buffer.
            int num4 = firstInstance + (batchSize * i);
            int num5 = Math.Min(batchSize, instanceCount - (batchSize * i));
            if (num5 > 0)
            {
                // The index count is triangles × 3 × instances in the batch, read from index 0, so
                // the index buffer has to hold indices for a full batch.
                this.graphicsDevice.DrawIndexed(PrimitiveType.TriangleList, (this.skinnedCharacter.GetPrimitiveCount() * 3) * num5, 0, this.vertexData.Length * num4);
            }
        }
    }

    public void ResetBuffers()
    {
        this.graphicsDevice.ResetVertexBuffers();
    }

    /// <summary>
    /// Order matters: colours go into the palette encoder first, then skinning is rebuilt, and only
    /// then is the palette applied. The texture it produces replaces the effect's diffuse texture
    /// and is the one Dispose later releases.
    /// </summary>
    public void ApplyAppearance(ActorAppearance appearance)
    {
        this.appearanceLoader.ApplyAppearance(appearance);
        this.UpdateSkinning(appearance);
        this.diffuseTexture = this.paletteEncoder.ApplyPalette();
        this.effectParams.DiffuseTexture.Value = this.diffuseTexture;
    }

    /// <summary>
    /// Rebuilds the skinning buffer for this appearance, uploads the joint offsets, then hands the
    /// buffer to the compute skinner. A later TransformSkinning call is what produces vertices for
    /// the new appearance.
    /// </summary>
    private void UpdateSkinning(ActorAppearance appearance)
    {
        this.characterSkinner.ApplyAppearance(appearance);
        this.skinner.UploadJointOffsets();
        this.skinner.Set(this.characterSkinner.skinningBuffer);
    }

    /// <summary>
    /// Two texture-coordinate pairs packed back to back, Coord0 at byte 0 and Coord1 at byte 8, 16
    /// bytes in all. Elements mirrors these offsets with semantic indices 0 and 1, and
    /// GetVertexSize reports the 16-byte stride.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    private struct TexCoordVertex
    {
        [FieldOffset(0)]
        public Vector2 Coord0;
        [FieldOffset(8)]
        public Vector2 Coord1;
        public static SharpDX.Toolkit.Graphics.VertexElement[] Elements = new SharpDX.Toolkit.Graphics.VertexElement[]
        {
            SharpDX.Toolkit.Graphics.VertexElement.TextureCoordinate<Vector2>(0, 0),
            SharpDX.Toolkit.Graphics.VertexElement.TextureCoordinate<Vector2>(1, 8)
        };
        public static int GetVertexSize() => 
            Marshal.SizeOf(typeof(TexCoordVertex));
    }
}
