/*
 * Draws a prop model for each gyro sensor at that sensor's transform and lets the user pick a prop
 * by clicking it. SetSensors stores the sensor array and builds a parallel array of empty pick
 * nodes, so node i stands for sensor i. Prepare is the visible pass: it tints the selected prop
 * orange and can add axis arrows. Render is the pick pass: it registers each node with the scene
 * and redraws the props, enlarged, in that node's pick color. FindSensor later maps a picked node
 * back to its sensor and records it as selected.
 */
using System;
using System.Linq;

internal sealed class PropVisualizer : ShapePrimitive
{
    /// <summary>
    /// Rotates 90° about X, which with SharpDX row vectors turns +Y into +Z; the sword, the pistol
    /// and the controller go through it, the accessory pistol does not.
    /// </summary>
    private static readonly SharpDX.Matrix QuarterTurnX = SharpDX.Matrix.RotationAxis(SharpDX.Vector3.UnitX, (float)Math.PI / 2);

    private bool isVisible;

    private bool isAnimated;

    private ModelNode pistolModel;

    private ModelNode swordModel;

    private ModelNode axisX;

    private ModelNode axisY;

    private ModelNode axisZ;

    private ModelNode controllerSphere;

    private ModelNode controllerHandle;

    /// <summary>
    /// Index into sensors of the prop last found by FindSensor, or -1 for no selection; Prepare
    /// compares it with each loop index to choose the orange tint.
    /// </summary>
    private int selectedIndex;

    private evveTix.MotionCapture.GyroSensor[] sensors = new evveTix.MotionCapture.GyroSensor[0];

    /// <summary>
    /// Kept the same length as sensors by SetSensors; Render indexes both arrays with one counter
    /// and FindSensor turns a node's position into a sensor index.
    /// </summary>
    private PropVisualizer.PropNode[] nodes = new PropVisualizer.PropNode[0];

    public PropVisualizer() : base(SharpDX.Direct3D11.ResourceUsage.Immutable)
    {
        Visible = false;
        UseLighting = true;
        ResetSelection();
    }

    /// <summary>
    /// A pick token per sensor; the visualizer draws the prop itself, so the node draws nothing.
    /// </summary>
    private sealed class PropNode : RenderableBase
    {
        public override void Render(Scene2 scene)
        {
        }

        public override void Prepare(Scene2 scene)
        {
        }
    }

    /// <summary>
    /// Returns the stored array itself, so changes a caller makes to its elements are seen by the
    /// next draw.
    /// </summary>
    public evveTix.MotionCapture.GyroSensor[] GetSensors()
    {
        return this.sensors;
    }

    public void SetSensors(evveTix.MotionCapture.GyroSensor[] value)
    {
        // A null array becomes an empty one, so the loops in Prepare and Render can read Length
        // with no null check.
        if (value == null)
        {
            value = new evveTix.MotionCapture.GyroSensor[0];
        }

        this.sensors = value;
        // Builds one fresh node per sensor, so every call replaces all nodes along with the
        // sensors.
        this.nodes = System.Linq.Enumerable.Range(0, this.sensors.Length).Select(index => new PropVisualizer.PropNode()).ToArray();
    }

    public bool IsVisible()
    {
        return this.isVisible;
    }

    public void SetVisible(bool value)
    {
        this.isVisible = value;
    }

    public bool IsAnimated()
    {
        return this.isAnimated;
    }

    public void SetAnimated(bool value)
    {
        this.isAnimated = value;
    }

    /// <summary>
    /// Creates the geometry for every prop kind against the given scene; the three axis arrows
    /// share one model key but are separate nodes, so each keeps its own tint and world matrix.
    /// </summary>
    public override void ApplyDefaults(Scene2 scene)
    {
        base.ApplyDefaults(scene);
        this.pistolModel = ModelNode.Create(LookupKeys.ShaderKeys.LookupKey9, scene);
        this.swordModel = ModelNode.Create(LookupKeys.ShaderKeys.LookupKey10, scene);
        this.axisX = ModelNode.Create(LookupKeys.ShaderKeys.LookupKey4, scene);
        this.axisY = ModelNode.Create(LookupKeys.ShaderKeys.LookupKey4, scene);
        this.axisZ = ModelNode.Create(LookupKeys.ShaderKeys.LookupKey4, scene);
        this.controllerSphere = ModelNode.Create(LookupKeys.ShaderKeys.LookupKey1, scene);
        this.controllerHandle = ModelNode.Create(LookupKeys.ShaderKeys.LookupKey2, scene);
    }

    /// <summary>
    /// The null checks cover a release before ApplyDefaults has created the models.
    /// </summary>
    protected override void ReleaseResources()
    {
        if (this.pistolModel != null)
        {
            this.pistolModel.Dispose();
        }

        if (this.swordModel != null)
        {
            this.swordModel.Dispose();
        }

        if (this.axisX != null)
        {
            this.axisX.Dispose();
        }

        if (this.axisY != null)
        {
            this.axisY.Dispose();
        }

        if (this.axisZ != null)
        {
            this.axisZ.Dispose();
        }

        if (this.controllerSphere != null)
        {
            this.controllerSphere.Dispose();
        }

        if (this.controllerHandle != null)
        {
            this.controllerHandle.Dispose();
        }

        base.ReleaseResources();
    }

    public override void Prepare(Scene2 scene)
    {
        if (!this.IsVisible())
        {
            return;
        }

        for (int index = 0; index < this.sensors.Length; ++index)
        {
            var sensor = this.sensors[index];
            bool isSelected = (index == this.selectedIndex);
            // A sensor whose display model is None gets no prop and no axes, because the continue
            // also skips the axis step.
            if (sensor.PropDisplayModel == evveTix.MotionCapture.GyroSensor.PropVisualizerModel.None)
            {
                continue;
            }

            // The world matrix and tint are shared fields overwritten for each sensor, so the draw
            // helpers read them before the loop moves to the next one.
            this.SetWorldMatrix(sensor.Transform);
            this.Tint = isSelected ? ColorPalettes.OrangeAccent : sensor.DisplayColor;
            switch (sensor.PropDisplayModel)
            {
                case evveTix.MotionCapture.GyroSensor.PropVisualizerModel.Sword:
                    this.DrawModel(scene, this.swordModel, //
                        QuarterTurnX, //
                        default(SharpDX.Vector4?));
                    break;
                case evveTix.MotionCapture.GyroSensor.PropVisualizerModel.Pistol:
                    this.DrawModel(scene, this.pistolModel, //
                        QuarterTurnX, //
                        default(SharpDX.Vector4?));
                    break;
                case evveTix.MotionCapture.GyroSensor.PropVisualizerModel.PistolAccessory:
                    this.DrawModel(scene, this.pistolModel, //
                        SharpDX.Matrix.Identity, //
                        default(SharpDX.Vector4?));
                    break;
                case evveTix.MotionCapture.GyroSensor.PropVisualizerModel.PsMove:
                    this.DrawController(scene, //
                        default(SharpDX.Vector4?));
                    break;
                default:
                    // Any display model not named above is drawn by the base shape with the world
                    // matrix and tint just set.
                    base.Prepare(scene);
                    break;
            }

            if (sensor.ShowAxes)
            {
                this.DrawAxes(scene);
            }
        }
    }

    private void DrawAxes(Scene2 scene)
    {
        this.axisX.Tint = SharpDX.Color.Red;
        this.axisY.Tint = SharpDX.Color.Green;
        this.axisZ.Tint = SharpDX.Color.Blue;

        // Each arrow is scaled to 0.3, then rotated, then placed at the sensor, since SharpDX
        // multiplies row vectors left to right. The +90° turn about Z carries +X onto +Y and the
        // −90° turn about Y carries +X onto +Z, so one model gives all three axes, colored red,
        // green and blue.
        this.axisX.SetWorldMatrix(SharpDX.Matrix.Scaling(0.3f) * this.GetWorldMatrix());
        this.axisY.SetWorldMatrix(//
            SharpDX.Matrix.Scaling(0.3f) * //
                SharpDX.Matrix.RotationZ((float)Math.PI / 2) * this.GetWorldMatrix());
        this.axisZ.SetWorldMatrix(//
            SharpDX.Matrix.Scaling(0.3f) * //
                SharpDX.Matrix.RotationY(-(float)Math.PI / 2) * this.GetWorldMatrix());

        this.axisX.Prepare(scene);
        this.axisY.Prepare(scene);
        this.axisZ.Prepare(scene);
    }

    private void DrawController(Scene2 scene, SharpDX.Vector4? pickColor)
    {
        this.controllerSphere.Tint = this.Tint;
        this.controllerHandle.Tint = SharpDX.Color.Black;
        // The ball, scaled to 0.045, is moved 0.09 along its local Y before the quarter turn,
        // which carries that offset onto +Z; the handle is stretched to 0.02 × 0.14 × 0.02 and
        // turned the same way, so both lie along one axis. The ball takes the sensor's tint and
        // the handle is always black.
        this.controllerSphere.SetWorldMatrix(SharpDX.Matrix.Scaling(0.045f) * //
            SharpDX.Matrix.Translation(new SharpDX.Vector3(0, 0.09f, 0)) * //
            QuarterTurnX * this.GetWorldMatrix());
        this.controllerHandle.SetWorldMatrix(SharpDX.Matrix.Scaling(new SharpDX.Vector3(0.02f, 0.14f, 0.02f)) * //
            QuarterTurnX * this.GetWorldMatrix());

        // Without a pick color this is the visible pass and both parts go through Prepare; with
        // one they are rendered directly in that color.
        if (!pickColor.HasValue)
        {
            this.controllerSphere.Prepare(scene);
            this.controllerHandle.Prepare(scene);
        }
        else
        {
            this.controllerSphere.Render(scene, pickColor.Value);
            this.controllerHandle.Render(scene, pickColor.Value);
        }
    }

    private void DrawModel(Scene2 scene, ModelNode model, SharpDX.Matrix transform, SharpDX.Vector4? pickColor)
    {
        model.Tint = this.Tint;
        // Culling is switched off so both sides of the model's faces are drawn.
        model.RasterizerState = scene.GraphicsDevice.RasterizerStates.CullNone;
        // The per-model transform acts in the model's own space before the sensor's world matrix;
        // for the accessory pistol it is the identity.
        model.SetWorldMatrix(transform * this.GetWorldMatrix());
        if (!pickColor.HasValue)
        {
            model.Prepare(scene);
        }
        else
        {
            model.Render(scene, pickColor.Value);
        }
    }

    public override void Render(Scene2 scene)
    {
        // The pick pass runs only when the props are both visible and animated, so otherwise none
        // of them can be picked.
        if (!this.IsVisible() || !this.IsAnimated())
        {
            return;
        }

        for (int index = 0; index < this.sensors.Length; ++index)
        {
            var node = this.nodes[index];
            // A pick color is registered for every node, including those whose sensor shows no
            // prop and is skipped just below.
            var pickColor = scene.RegisterPickable(node);
            var sensor = this.sensors[index];
            if (sensor.PropDisplayModel == evveTix.MotionCapture.GyroSensor.PropVisualizerModel.None)
            {
                continue;
            }

            // The pick shape is 1.25 times the size drawn in Prepare, so a click slightly outside
            // the visible prop still lands on it.
            this.SetWorldMatrix(SharpDX.Matrix.Scaling(1.25f) * sensor.Transform);
            switch (sensor.PropDisplayModel)
            {
                case evveTix.MotionCapture.GyroSensor.PropVisualizerModel.Sword:
                    this.DrawModel(scene, this.swordModel, //
                        QuarterTurnX, pickColor);
                    break;
                case evveTix.MotionCapture.GyroSensor.PropVisualizerModel.Pistol:
                    this.DrawModel(scene, this.pistolModel, //
                        QuarterTurnX, pickColor);
                    break;
                case evveTix.MotionCapture.GyroSensor.PropVisualizerModel.PistolAccessory:
                    this.DrawModel(scene, this.pistolModel, //
                        SharpDX.Matrix.Identity, pickColor);
                    break;
                case evveTix.MotionCapture.GyroSensor.PropVisualizerModel.PsMove:
                    this.DrawController(scene, pickColor);
                    break;
                default:
                    base.Render(scene, pickColor);
                    break;
            }
        }
    }

    /// <summary>
    /// Maps a picked renderable back to its sensor and makes that sensor the selected one. Anything
    /// that is not one of the current nodes, null included, clears the selection and returns null.
    /// </summary>
    public evveTix.MotionCapture.GyroSensor FindSensor(RenderableBase renderable)
    {
        PropVisualizer.PropNode node = renderable as PropVisualizer.PropNode;
        if (node != null)
        {
            int index = Array.IndexOf(this.nodes, node);
            if (index >= 0)
            {
                this.selectedIndex = index;
                return this.sensors[index];
            }
        }

        this.ResetSelection();
        return null;
    }

    public void ResetSelection()
    {
        this.selectedIndex = -1;
    }

    /// <summary>
    /// Builds a closed box 0.1 wide in X, 0.05 tall in Y and 0.2 long in Z, centered on the origin:
    /// six faces of two triangles each, 6 × 2 × 3 = 36 vertices. Only positions are filled; the
    /// other vertex fields keep their default values.
    /// </summary>
    protected override evveTix.SceneGraph.VertexPositionNormalColorTexture[] CreateVertices()
    {
        SharpDX.Vector3 backBottomLeft = new SharpDX.Vector3(-0.05f, -0.025f, -0.10f);
        SharpDX.Vector3 backBottomRight = new SharpDX.Vector3(0.05f, -0.025f, -0.10f);
        SharpDX.Vector3 backTopLeft = new SharpDX.Vector3(-0.05f, 0.025f, -0.10f);
        SharpDX.Vector3 backTopRight = new SharpDX.Vector3(0.05f, 0.025f, -0.10f);

        SharpDX.Vector3 frontBottomLeft = new SharpDX.Vector3(-0.05f, -0.025f, 0.10f);
        SharpDX.Vector3 frontBottomRight = new SharpDX.Vector3(0.05f, -0.025f, 0.10f);
        SharpDX.Vector3 frontTopLeft = new SharpDX.Vector3(-0.05f, 0.025f, 0.10f);
        SharpDX.Vector3 frontTopRight = new SharpDX.Vector3(0.05f, 0.025f, 0.10f);

        var vertices = new evveTix.SceneGraph.VertexPositionNormalColorTexture[36];
        // Back face at z = −0.10; the groups that follow are the bottom, left, front, top and
        // right faces.
        vertices[0].Position = backBottomLeft;
        vertices[1].Position = backBottomRight;
        vertices[2].Position = backTopRight;
        vertices[3].Position = backTopRight;
        vertices[4].Position = backTopLeft;
        vertices[5].Position = backBottomLeft;

        vertices[6].Position = backBottomLeft;
        vertices[7].Position = frontBottomLeft;
        vertices[8].Position = frontBottomRight;
        vertices[9].Position = frontBottomRight;
        vertices[10].Position = backBottomRight;
        vertices[11].Position = backBottomLeft;

        vertices[12].Position = backBottomLeft;
        vertices[13].Position = backTopLeft;
        vertices[14].Position = frontTopLeft;
        vertices[15].Position = frontTopLeft;
        vertices[16].Position = frontBottomLeft;
        vertices[17].Position = backBottomLeft;

        vertices[18].Position = frontBottomLeft;
        vertices[19].Position = frontTopLeft;
        vertices[20].Position = frontTopRight;
        vertices[21].Position = frontTopRight;
        vertices[22].Position = frontBottomRight;
        vertices[23].Position = frontBottomLeft;

        vertices[24].Position = backTopLeft;
        vertices[25].Position = backTopRight;
        vertices[26].Position = frontTopRight;
        vertices[27].Position = frontTopRight;
        vertices[28].Position = frontTopLeft;
        vertices[29].Position = backTopLeft;

        vertices[30].Position = backBottomRight;
        vertices[31].Position = frontBottomRight;
        vertices[32].Position = frontTopRight;
        vertices[33].Position = frontTopRight;
        vertices[34].Position = backTopRight;
        vertices[35].Position = backBottomRight;
        return vertices;
    }
}
