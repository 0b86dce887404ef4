// Stand-in for the SharpDX Toolkit renderer: the basic lighting effect; it keeps its settings and draws nothing.
namespace SharpDX.Toolkit.Graphics
{
    public class BasicEffect : Effect
    {
        public BasicEffect(GraphicsDevice device) : base(device, EffectData.Load(new byte[0]))
        {
            DirectionalLight0 = new DirectionalLight();
            DirectionalLight1 = new DirectionalLight();
            DirectionalLight2 = new DirectionalLight();
            DiffuseColor = Vector4.One;
            Alpha = 1f;
        }

        public Matrix World { get; set; } = Matrix.Identity;
        public Matrix View { get; set; } = Matrix.Identity;
        public Matrix Projection { get; set; } = Matrix.Identity;
        public Vector4 DiffuseColor { get; set; }
        public Vector3 AmbientLightColor { get; set; }
        public float Alpha { get; set; }
        public bool LightingEnabled { get; set; }
        public bool VertexColorEnabled { get; set; }
        public bool TextureEnabled { get; set; }
        public Texture Texture { get; set; }
        public DirectionalLight DirectionalLight0 { get; }
        public DirectionalLight DirectionalLight1 { get; }
        public DirectionalLight DirectionalLight2 { get; }

        public void EnableDefaultLighting()
        {
            LightingEnabled = true;
            DirectionalLight0.Enabled = true;
            DirectionalLight1.Enabled = true;
            DirectionalLight2.Enabled = true;
        }
    }

    public sealed class DirectionalLight
    {
        public bool Enabled { get; set; }
        public Vector3 DiffuseColor { get; set; }
        public Vector3 SpecularColor { get; set; }
        public Vector3 Direction { get; set; }
    }
}
