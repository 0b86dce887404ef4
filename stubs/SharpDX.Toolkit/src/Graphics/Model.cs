// Stand-in for the SharpDX Toolkit renderer: a model with one empty mesh part and its basic effect; drawing draws nothing.
using System.Collections.Generic;

namespace SharpDX.Toolkit.Graphics
{
    public class Model : Component
    {
        internal Model(GraphicsDevice device)
        {
            var effect = new BasicEffect(device);
            var mesh = new ModelMesh();
            mesh.MeshParts.Add(new ModelMeshPart { Effect = effect });
            mesh.Effects.Add(effect);
            Meshes.Add(mesh);
        }

        public List<ModelMesh> Meshes { get; } = new List<ModelMesh>();

        public void Draw(GraphicsDevice context, Matrix world, Matrix view, Matrix projection, Effect effectOverride = null)
        {
        }
    }

    public class ModelMesh
    {
        public List<ModelMeshPart> MeshParts { get; } = new List<ModelMeshPart>();

        public List<Effect> Effects { get; } = new List<Effect>();

        public BoundingSphere BoundingSphere { get; set; }
    }

    public class ModelMeshPart
    {
        public Effect Effect { get; set; }
    }
}
