/*
 * Builds per-bone bind matrices from a character's T-pose rotations and bone offsets, inverts and
 * transposes them, and uploads them to a GPU buffer. Draw binds the uploader's pose matrix buffer
 * to the compute effect and dispatches it, passing the bone count.
 */
using System;
using SharpDX;
using SharpDX.Toolkit.Graphics;
using SharpDX.Direct3D11;
using evveTix.CharacterAnimation;

public sealed class SkinPoseRenderer : IDisposable
{
    public struct SkinVertex
    {
        public SharpDX.Vector4 Position;
        public SharpDX.Vector4 Normal;
    }

    private readonly Effect effect;

    private readonly GraphicsDevice graphicsDevice;

    private readonly DeviceContext deviceContext;

    private int elementCount;

    private readonly Character3D character;

    /// <summary>
    /// Both arrays are indexed by bone index and need at least as many entries as the character has
    /// bones.
    /// </summary>
    private readonly Matrix[] bindMatrices;

    private readonly Matrix[] inverseBindMatrices;

    private readonly Buffer<Matrix> inverseBindBuffer;

    private readonly EffectParameter posesParameter;

    public readonly Buffer<SkinVertex> SkinnedVertices;

    public void UpdateSkinMatrices()
    {
        for (int i = 0; i < this.character.Bones.Count; i++)
        {
            this.bindMatrices[i] = Matrix.RotationQuaternion(this.character.TPose.Rotations[i]);
            this.bindMatrices[i].TranslationVector = this.character.Bones[i].Offset;
            if (this.character.Bones[i].Parent == null)
            {
                // Root bones also add the character's bind-pose translation.
                this.bindMatrices[i].TranslationVector += this.character.BindPoseTranslation;
            }
            else
            {
                int num = this.character.Bones[i].Parent.GetDepth();
                // Under SharpDX's row-vector convention, local times parent applies the parent's
                // transform after the bone's own.
                this.bindMatrices[i] = this.bindMatrices[i] * this.bindMatrices[num];
            }
            this.inverseBindMatrices[i] = Matrix.Invert(this.bindMatrices[i]);
            this.inverseBindMatrices[i].Transpose();
        }
        // Discard replaces the whole buffer content in one upload.
        this.inverseBindBuffer.SetData<Matrix>(this.inverseBindMatrices, 0, 0, 0, SetDataOptions.Discard);
    }

    public void Draw(PoseBufferUploader a)
    {
        this.posesParameter.SetResource<Buffer<Matrix>>(a.GetMatrixBuffer());
        // Render targets are unbound before the compute dispatch runs.
        this.graphicsDevice.ResetTargets();
        GraphicsDeviceExtensions.ApplyComputeAndDispatch(this.effect, this.character.Bones.Count);
    }

    public void Dispose()
    {
        // Only the two buffers and the effect are released; the device, context and character are
        // not disposed here.
        this.SkinnedVertices.Dispose();
        this.inverseBindBuffer.Dispose();
        this.effect.Dispose();
    }
}
