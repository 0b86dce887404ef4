/*
 * Runs batched GPU skinning. Pose frames go into AbsPoseBatch, DualQuaternionPoseBatch draws from
 * that batch, and its SkinnedVertices are bound to a compute effect that is dispatched with the
 * input vertex count. Transform(frames) uploads new poses on each call, while Transform()
 * reapplies the pose batch's effect without uploading. Both end with the same bind, unbind and
 * dispatch steps.
 */
using System;
using evveTix.CharacterAnimation;
using SharpDX.Direct3D11;
using SharpDX.Toolkit.Graphics;
using SharpDX;
using SharpDX.Toolkit;
using evveTix.SharpDXIntegration;

namespace evveTix.Skinning
{
    public class BatchSkinningCompute : IDisposable
    {
        /// <summary>
        /// Sequential layout of 16+12+4+16+16 bytes, 64 per vertex; the buffer's element layout
        /// must match the structure the effect reads.
        /// </summary>
        public struct InputVertex
        {
            public Vector4 Neighbours;
            public Vector3 Weights;
            public float Area;
            public Vector4 BoneIndices;
            public Vector4 Normal;
        }

        public struct OutputVertex
        {
            /// <summary>
            /// 32 bytes per vertex, made of two four-component vectors.
            /// </summary>
            public Vector4 PositionH;
            public Vector4 NormalW;
        }

        private readonly Effect effect;
        private readonly GraphicsDevice device;
        private readonly DeviceContext dc;
        private readonly Character3D character;
        private readonly SkinnedCharacter model;
        public readonly int MaxBatchSize;
        public readonly PoseBufferUploader AbsPoseBatch;
        public readonly SkinPoseRenderer DualQuaternionPoseBatch;
        private InputVertex[] inputVertexData;
        private EffectParameter dqParam;
        private readonly Buffer<InputVertex> inputVertexBuffer;
        public readonly Buffer<OutputVertex> OutputVertexBuffer;
        private EffectParameter inputVertexesParam;

        /// <summary>
        /// Bone data is uploaded first and skin matrices are updated second, in that order.
        /// </summary>
        public void UploadJointOffsets()
        {
            AbsPoseBatch.UploadBoneData();
            DualQuaternionPoseBatch.UpdateSkinMatrices();
        }

        public void Set(Buffer<InputVertex> buffer)
        {
            inputVertexesParam.SetResource(buffer);
        }

        /// <summary>
        /// Fills each of the MaxBatchSize slots with a clone of the character's T-pose and runs the
        /// whole pass once.
        /// </summary>
        private void Init()
        {
            var frames = new PoseStore[MaxBatchSize];
            for (int i = 0; i < frames.Length; i++)
            {
                frames[i] = new PoseStore();
                frames[i].KeyPose1 = character.TPose.Clone();
            }

            AbsPoseBatch.UploadPoses(frames);
            DualQuaternionPoseBatch.Draw(AbsPoseBatch);
            Apply(frames);
        }

        public void Transform(PoseStore[] frames)
        {
            AbsPoseBatch.UploadPoses(frames);
            DualQuaternionPoseBatch.Draw(AbsPoseBatch);
            Apply(frames);
        }

        /// <summary>
        /// Device and dc are not disposed here.
        /// </summary>
        public void Dispose()
        {
            inputVertexBuffer.Dispose();
            OutputVertexBuffer.Dispose();
            AbsPoseBatch.Dispose();
            DualQuaternionPoseBatch.Dispose();
            effect.Dispose();
        }

        private void Apply(PoseStore[] frames)
        {
            dqParam.SetResource(DualQuaternionPoseBatch.SkinnedVertices);
            // Unbinding render targets and compute slot 0 first stops an earlier output binding
            // from staying attached while the dispatch runs.
            device.ResetTargets();
            dc.ComputeShader.SetUnorderedAccessView(0, null);
            GraphicsDeviceExtensions.ApplyComputeAndDispatch(effect, inputVertexData.Length);
        }

        public void Transform()
        {
            AbsPoseBatch.ApplyEffect();
            DualQuaternionPoseBatch.Draw(AbsPoseBatch);
            dqParam.SetResource(DualQuaternionPoseBatch.SkinnedVertices);
            device.ResetTargets();
            dc.ComputeShader.SetUnorderedAccessView(0, null);
            GraphicsDeviceExtensions.ApplyComputeAndDispatch(effect, inputVertexData.Length);
        }
    }
}
