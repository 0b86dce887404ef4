/*
 * Loads a character twice, once with fixed joints, together with a palette encoder that draws the
 * cloth colours. ApplyAppearance feeds the appearance to the skinner and, when colours are set,
 * renders the palette and reads it back into a CPU pixel array. It then rebuilds one joint state
 * per fixed-joint vertex. GetBones, GetClothing and SampleColor read those results. Until colours
 * have been applied, pixels holds default colours.
 */
using SharpDX;
using SharpDX.Toolkit.Graphics;
using evveTix.CharacterAnimation;
using SharpDX.Toolkit.Content;
using System.Collections.Generic;
using System;
using evveTix.Skinning;
using cytaRia;
using System.Linq;

internal sealed class CharacterSkinSampler
    : ICharacterSource, System.IDisposable
{
    private readonly SkinnedCharacter fixedJointCharacter;
    private readonly SkinnedCharacter character;
    private readonly CharacterSkinner skinner;
    private readonly PaletteEncoder paletteEncoder;
    private readonly ActorColorScheme colorScheme;
    /// <summary>
    /// Readback target for the encoder's render target; it has the same size as that target.
    /// </summary>
    private readonly SharpDX.Toolkit.Graphics.Texture stagingTexture;
    private readonly SharpDX.Size2 textureSize;
    /// <summary>
    /// Row-major copy of the palette texture, width times height entries.
    /// </summary>
    private readonly SharpDX.Color[] pixels;
    /// <summary>
    /// Triangles are built from the fixed-joint index buffer on the first GetClothing call and
    /// reused afterwards.
    /// </summary>
    private readonly System.Lazy<System.Collections.Generic.IReadOnlyList<Triplet>> triangles;
    private readonly JointState2[] vertexStates;
    public CharacterSkinSampler(ContentManager content, string[] names)
    {
        var texture = GraphicsExtensions.LoadTexture(content, @"tex/" + names[0] + ".dds");
        fixedJointCharacter = SkinnedCharacter.CreateWithFixedJoints(content, names, texture);
        character = SkinnedCharacter.Create(content, names, texture);
        skinner = new CharacterSkinner(content, character, fixedJointCharacter);
        paletteEncoder = new PaletteEncoder(content, GraphicsExtensions.LoadTexture(content, @"tex/ClothColorID.dds"));
        colorScheme = new ActorColorScheme(paletteEncoder);
        stagingTexture = paletteEncoder.GetTarget().ToStaging();
        textureSize = new Size2(stagingTexture.Width, stagingTexture.Height);
        pixels = new Color[textureSize.Width*textureSize.Height];
        triangles = new System.Lazy<System.Collections.Generic.IReadOnlyList<Triplet>>(BuildTriangles);
        vertexStates = new JointState2[fixedJointCharacter.GetVertexCount()];
    }
    public void Dispose()
    {
        DisposableHelper.SafeDispose(skinner, fixedJointCharacter, character, paletteEncoder, stagingTexture);
    }
    public IReadOnlyList<Triplet> GetClothing()
    {
        return triangles.Value;
    }
    public IReadOnlyList<JointState2> GetBones()
    {
        return vertexStates;
    }
    public void ApplyAppearance(ActorAppearance appearance)
    {
        using (GraphicsDeviceExtensions.PreserveRenderTargets(paletteEncoder.GetDevice()))
        {
            ApplyColors(appearance);
            UpdateVertexStates(!appearance.ColorsNotSet);
        }
    }
    private void ApplyColors(ActorAppearance appearance)
    {
        skinner.ApplyAppearance(appearance);
        // The palette is re-rendered and read back only when the appearance carries colours.
        if (!appearance.ColorsNotSet)
        {
            colorScheme.ApplyAppearance(appearance);
            paletteEncoder.ApplyPalette();
            paletteEncoder.GetTarget().GetData(stagingTexture, pixels, 0, 0, false);
        }
    }
    /// <summary>
    /// For each vertex, keeps the single strongest of four influences. The weight comes from the
    /// vertex's BoneIndices slot and the id from the matching Normal slot. Only a strictly greater
    /// weight replaces the current one, so ties keep the earlier slot. For example, weights 0.2,
    /// 0.5, 0.5, 0.1 select slot 1.
    /// </summary>
    private void UpdateVertexStates(bool includeTexCoords)
    {
        int vertexIndex, influence;
        BatchSkinningCompute.InputVertex vertex;
        float weight;
        int boneIndex;
        var renderVertices = fixedJointCharacter.BuildRenderVertices();
        for (vertexIndex = 0; vertexIndex < fixedJointCharacter.GetVertexCount(); vertexIndex++)
        {
            vertex = skinner.GetSkinnedBones()[vertexIndex];
            boneIndex = ((int) (vertex.Normal)[0]);
            weight = (vertex.BoneIndices)[0];
            for (influence = 1; influence < 4; influence++)
            {
                if ((vertex.BoneIndices)[influence] > weight)
                {
                    weight = (vertex.BoneIndices)[influence];
                    boneIndex = ((int) (vertex.Normal)[influence]);
                }
            }
            var state = new JointState2() { Position = (SharpDX.Vector3) vertex.Neighbours, Velocity = vertex.Weights, Id = boneIndex, Weight = weight };
            // Without colours, the Uv from the previous state is carried over; before any coloured
            // call, that is the default Uv.
            if (includeTexCoords)
            {
                var renderVertex = renderVertices[vertexIndex];
                state.Uv = renderVertex.TexCoord;
            }
            else
            {
                state.Uv = vertexStates[vertexIndex].Uv;
            }
            vertexStates[vertexIndex] = state;
        }
    }
    /// <summary>
    /// Reads three consecutive indices per primitive, so the index buffer must hold at least three
    /// times the primitive count.
    /// </summary>
    private System.Collections.Generic.IEnumerable<Triplet> EnumerateTriangles()
    {
        int offset = 0;
        for (int primitive = 0; primitive < fixedJointCharacter.GetPrimitiveCount(); primitive++)
        {
            var first = fixedJointCharacter.GetIndices()[offset];
            var second = fixedJointCharacter.GetIndices()[offset + 1];
            var third = fixedJointCharacter.GetIndices()[offset + 2];
            yield return new Triplet(first, second, third);
            offset += 3;
        }
    }
    public bool CanAnimate(Character3D target)
    {
        return fixedJointCharacter.GetCharacter().IsCompatible(target);
    }
    /// <summary>
    /// Rounds uv times size and clamps it into the texture. With width 256, u = 1.0 gives 256,
    /// which clamps to 255, and a negative u clamps to 0.
    /// </summary>
    public Color SampleColor(SharpDX.Vector2 uv)
    {
        var x = MathUtil.Clamp((int) System.Math.Round(uv.X*textureSize.Width), 0, textureSize.Width - 1);
        var y = MathUtil.Clamp((int) System.Math.Round(uv.Y*textureSize.Height), 0, textureSize.Height - 1);
        return (pixels[y*textureSize.Width + x]);
    }
    private IReadOnlyList<Triplet> BuildTriangles()
    {
        return EnumerateTriangles().ToArray();
    }
}
