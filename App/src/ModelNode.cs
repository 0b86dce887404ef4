/*
 * Draws a loaded model in two ways. Render draws every part in one unlit, opaque color taken from
 * the scene's pick registration. Prepare draws with the node's tint, opacity and lighting under
 * alpha blending. ApplyDefaults must run before either draw, since it loads the model; Create
 * builds a node and calls it.
 */
using SharpDX;
using SharpDX.Toolkit.Graphics;

public class ModelNode : RenderableBase
{
    private Model model;
    private readonly string modelPath;
    private BoundingSphere bounds;
    public bool UseLighting = true;

    public ModelNode(string modelPath)
    {
        this.modelPath = modelPath;
    }

    public BoundingSphere GetBounds()
    {
        return bounds;
    }

    public static ModelNode Create(string modelPath, Scene2 scene)
    {
        ModelNode node = new ModelNode(modelPath);
        node.ApplyDefaults(scene);
        return node;
    }

    public override void ApplyDefaults(Scene2 scene)
    {
        base.ApplyDefaults(scene);
        // The model is loaded only once, but each call still reseeds Tint and opacity from the
        // first effect. That effect holds whatever the last draw wrote there, which is the pick
        // color and alpha 1 if Render ran last.
        if (model == null)
        {
            model = GraphicsExtensions.LoadModel(scene.Content, modelPath);
        }
        // Requires at least one mesh whose first effect is a BasicEffect; otherwise the index or
        // the cast throws.
        BasicEffect effect = (BasicEffect)model.Meshes[0].Effects[0];
        Tint = new Color(effect.DiffuseColor);
        SetOpacity(effect.Alpha);
        // Merging starts from the default sphere at the origin with radius 0, so the resulting
        // bounds also enclose the origin.
        bounds = default(BoundingSphere);
        foreach (ModelMesh mesh in model.Meshes)
        {
            bounds = BoundingSphere.Merge(bounds, mesh.BoundingSphere);
        }
    }

    /// <summary>
    /// Every part gets the given color with full alpha and lighting off, so the whole model renders
    /// in one flat color. The opaque blend state keeps that color from mixing with what lies behind
    /// it.
    /// </summary>
    public override void Render(Scene2 scene, Vector4 color)
    {
        foreach (ModelMesh mesh in model.Meshes)
        {
            foreach (ModelMeshPart part in mesh.MeshParts)
            {
                BasicEffect effect = part.Effect as BasicEffect;
                effect.DiffuseColor = color;
                effect.Alpha = 1f;
                effect.LightingEnabled = false;
            }
        }
        scene.GraphicsDevice.SetBlendState(scene.GraphicsDevice.BlendStates.Opaque);
        scene.GraphicsDevice.SetRasterizerState(RasterizerState);
        scene.GraphicsDevice.SetDepthStencilState(scene.GraphicsDevice.DepthStencilStates.Default, 0);
        model.Draw(scene.GraphicsDevice, GetWorldMatrix(), scene.View, scene.Projection, null);
    }

    public override void Render(Scene2 scene)
    {
        // The color returned by RegisterPickable is the one this node is drawn with.
        Vector4 color = scene.RegisterPickable(this);
        Render(scene, color);
    }

    public override void Prepare(Scene2 scene)
    {
        scene.GraphicsDevice.SetBlendState(scene.GraphicsDevice.BlendStates.AlphaBlend);
        scene.GraphicsDevice.SetRasterizerState(RasterizerState);
        scene.GraphicsDevice.SetDepthStencilState(scene.GraphicsDevice.DepthStencilStates.Default, 0);
        foreach (ModelMesh mesh in model.Meshes)
        {
            foreach (ModelMeshPart part in mesh.MeshParts)
            {
                BasicEffect effect = (BasicEffect)part.Effect;
                effect.Alpha = GetOpacity();
                effect.DiffuseColor = Tint.ToVector4();
                // EnableDefaultLighting sets up all three lights and turns lighting on, so the
                // lines after it override those settings, including switching lighting to
                // UseLighting.
                effect.EnableDefaultLighting();
                effect.LightingEnabled = UseLighting;
                effect.AmbientLightColor = new Vector3(scene.Light.AmbientLightIntensity);
                effect.DirectionalLight0.Enabled = true;
                // The directional light carries white minus the ambient level, so each channel
                // sums to 1; an ambient intensity of 0.3 leaves 0.7 for the directional light.
                effect.DirectionalLight0.DiffuseColor = Color.White.ToVector3() - effect.AmbientLightColor;
                effect.DirectionalLight0.SpecularColor = Color.Black.ToVector3();
                effect.DirectionalLight0.Direction = GetLightDirection(scene);
                effect.DirectionalLight1.Enabled = false;
                effect.DirectionalLight2.Enabled = false;
            }
        }
        model.Draw(scene.GraphicsDevice, GetWorldMatrix(), scene.View, scene.Projection, null);
    }
}
