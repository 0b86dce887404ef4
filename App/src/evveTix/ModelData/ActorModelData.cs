using System;
using System.Collections.Generic;
using SharpDX;

namespace evveTix.ModelData
{
    /// <summary>
    /// The skinned actor model that the content manager loads by name: its joint hierarchy and its
    /// named meshes.
    /// </summary>
    [Serializable]
    public sealed class ActorModelData
    {
        private readonly ActorJointData[] jointsArray;
        private readonly Dictionary<string, ActorJointData> joints;
        private readonly SkinnedMeshData[] meshes;

        /// <summary>
        /// Joints are given in index order, parents before their children.
        /// </summary>
        public ActorModelData(ActorJointData[] jointsArray, SkinnedMeshData[] meshes)
        {
            this.jointsArray = jointsArray;
            this.meshes = meshes;
            joints = new Dictionary<string, ActorJointData>();
            foreach (var joint in jointsArray)
            {
                joints.Add(joint.Name, joint);
            }
        }

        public IReadOnlyDictionary<string, ActorJointData> Joints
        {
            get { return joints; }
        }

        public ActorJointData[] JointsArray
        {
            get { return jointsArray; }
        }

        public IReadOnlyList<SkinnedMeshData> Meshes
        {
            get { return meshes; }
        }

        /// <summary>
        /// Writes each joint's model-space transform: its own transform followed by its parent's
        /// model-space transform.
        /// </summary>
        public void CopyAbsoluteBoneTransformsTo(Matrix[] destinationBoneTransforms)
        {
            for (int i = 0; i < jointsArray.Length; i++)
            {
                var joint = jointsArray[i];
                destinationBoneTransforms[i] = joint.Parent == null
                    ? joint.Transform
                    : joint.Transform * destinationBoneTransforms[joint.Parent.Index];
            }
        }
    }

    [Serializable]
    public sealed class ActorJointData
    {
        private readonly List<ActorJointData> children = new List<ActorJointData>();

        public ActorJointData(string name, int index, ActorJointData parent, Matrix transform)
        {
            Name = name;
            Index = index;
            Parent = parent;
            Transform = transform;
            parent?.children.Add(this);
        }

        public string Name { get; }

        public int Index { get; }

        public ActorJointData Parent { get; }

        public IReadOnlyList<ActorJointData> Children
        {
            get { return children; }
        }

        /// <summary>
        /// The joint's transform relative to its parent in the bind pose.
        /// </summary>
        public Matrix Transform { get; }

        /// <summary>
        /// The joint's position relative to its parent.
        /// </summary>
        public Vector3 Offset
        {
            get { return Transform.TranslationVector; }
        }
    }

    [Serializable]
    public sealed class SkinnedMeshData
    {
        public SkinnedMeshData(string name, SkinnedVertexData[] vertexes, ushort[] indices)
        {
            Name = name;
            Vertexes = vertexes;
            Indices = indices;
        }

        public string Name { get; }

        public SkinnedVertexData[] Vertexes { get; }

        /// <summary>
        /// A triangle list: three indices per primitive.
        /// </summary>
        public ushort[] Indices { get; }

        public int PrimitiveCount
        {
            get { return Indices.Length / 3; }
        }
    }

    [Serializable]
    public struct SkinnedVertexData
    {
        public Vector3 Position;
        public Vector3 Normal;
        public Vector2 TextureCoordinate;
        public Int4 BlendIndices;
        public Half4 BlendWeight;
    }
}
