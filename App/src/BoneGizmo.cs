public sealed partial class BoneGizmo : GizmoBase, IPickable {
    /// <summary>
    /// Builds the gizmo parts: a gray sphere, three axis handles and a view-aligned ring. Their
    /// graphics content is loaded later by LoadContent, which Create calls. Bounds start as the
    /// unscaled sphere's until UpdateTransforms first rescales them.
    /// </summary>
    protected BoneGizmo(MocapScene scene) {
        isVisible = true;
        highlightColor = SharpDX.Color.OrangeRed;
        this.scene = scene;
        GizmoMesh mesh = new GizmoMesh(Engine.Current.SphereModel);
        mesh.IsPickable = false;
        sphere = mesh;
        axisX = new AxisHandle(scene);
        axisY = new AxisHandle(scene);
        axisZ = new AxisHandle(scene);
        viewAxis = new AxisHandle(scene);
        bounds = sphere.GetBoundingSphere();
    }

    private evveTix.CharacterAnimation.Character3D GetCharacter() {
        return scene.Character3D;
    }

    public SharpDX.BoundingSphere GetBounds() {
        return bounds;
    }

    /// <summary>
    /// Construction and LoadContent happen in one step here, with the scene itself passed as the
    /// render context.
    /// </summary>
    public static BoneGizmo Create(MocapScene scene) {
        BoneGizmo gizmo = new BoneGizmo(scene);
        gizmo.LoadContent(scene);
        return gizmo;
    }

    public override void LoadContent(RenderContext context) {
        base.LoadContent(context);
        sphere.LoadContent(context);
        sphere.RasterizerState = context.GraphicsDevice.RasterizerStates.CullBack;
        axisX.LoadContent(context);
        axisY.LoadContent(context);
        axisZ.LoadContent(context);
        viewAxis.LoadContent(context);
        // Colours are set only after each part's content is loaded, so the gizmo starts with no
        // handle highlighted.
        ResetColors();
    }

    /// <summary>
    /// TrySelectAxis calls this before highlighting one part, so at most one handle shows the
    /// selected colour at a time.
    /// </summary>
    public void ResetColors() {
        sphere.SetOpacity(0.3f);
        sphere.Color = SharpDX.Color.Gray;
        axisX.Color = SharpDX.Color.Red;
        axisY.Color = SharpDX.Color.Green;
        axisZ.Color = SharpDX.Color.Blue;
        viewAxis.Color = SharpDX.Color.Cyan;
    }

    protected override void ReleaseResources() {
        sphere.Dispose();
        axisX.Dispose();
        axisY.Dispose();
        axisZ.Dispose();
        viewAxis.Dispose();
        base.ReleaseResources();
    }

    /// <summary>
    /// Maps the picked part to the stored axis: the sphere gives Vector3.One (all axes), the three
    /// handles give unit X, Y or Z, and the ring gives the view direction in bone space. For any
    /// other handle it returns false and leaves colours and axis unchanged.
    /// </summary>
    public bool TrySelectAxis(GizmoBase handle, SharpDX.Vector3 viewDirection) {
        if (handle == sphere) {
            ResetColors();
            sphere.Color = GizmoColors.Selected;
            sphere.SetOpacity(0.2f);
            axis = SharpDX.Vector3.One;
            return true;
        } else if (handle == axisX) {
            ResetColors();
            axisX.Color = GizmoColors.Selected;
            axis = SharpDX.Vector3.UnitX;
            return true;
        } else if (handle == axisY) {
            ResetColors();
            axisY.Color = GizmoColors.Selected;
            axis = SharpDX.Vector3.UnitY;
            return true;
        } else if (handle == axisZ) {
            ResetColors();
            axisZ.Color = GizmoColors.Selected;
            axis = SharpDX.Vector3.UnitZ;
            return true;
        } else if (handle == viewAxis) {
            ResetColors();
            viewAxis.Color = GizmoColors.Selected;
            // Inverting the absolute rotation of the selected bone, or of the root when none is
            // selected, turns the world-space view direction into that bone's local frame.
            // Normalising keeps the transform a pure rotation.
            SharpDX.Quaternion inverseRotation = SharpDX.Quaternion.Invert((scene.SelectedBone != null ? scene.SelectedBone : GetCharacter().Root).GetAbsoluteRotation());
            inverseRotation.Normalize();
            axis = SharpDX.Vector3.Transform(viewDirection, inverseRotation);
            axis.Normalize();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Puts the gizmo on the selected bone (or the root) and keeps it a fixed size on screen. Both
    /// unprojected points lie at depth zero, so their difference is a world direction across the
    /// screen. Projecting a point one sphere radius along it measures the sphere's radius in
    /// pixels.
    /// </summary>
    private void UpdateTransforms(RenderContext context) {
        SetTransform((scene.SelectedBone != null ? scene.SelectedBone : GetCharacter().Root).GetAbsoluteTransform());
        SharpDX.Vector3 screenCenter = new SharpDX.Vector3(context.DefaultViewport.Width / 2F, context.DefaultViewport.Height / 2F, 0);
        SharpDX.Vector3 halfCenter = 0.5F * screenCenter;
        SharpDX.Vector3 direction = context.Unproject(halfCenter) - context.Unproject(screenCenter);
        direction.Normalize();
        SharpDX.Vector3 origin = GetTransform().TranslationVector;
        {
            SharpDX.Vector3 offsetPoint = origin + direction * sphere.GetBoundingSphere().Radius;
            {
                float screenRadius = (context.Project(offsetPoint) - context.Project(origin)).Length();
                // For example, with a viewport 1000 pixels wide and a measured radius of 20
                // pixels, scale is 80 / 20 = 4, so the sphere is drawn about 80 pixels in radius.
                float scale = context.DefaultViewport.Width * 0.08F / screenRadius;
                sphere.SetTransform(SharpDX.Matrix.Scaling(scale) * GetTransform());
                axisX.SetTransform(SharpDX.Matrix.Scaling(scale) * GetTransform());
                // The Y and Z handles are quarter turns of the already scaled X handle, so axisX
                // must be set before them.
                axisY.SetTransform(SharpDX.Matrix.RotationZ(1.5707964F) * axisX.GetTransform());
                axisZ.SetTransform(SharpDX.Matrix.RotationY(-1.5707964F) * axisX.GetTransform());
                // Removing translation and inverting the view matrix gives the camera's
                // orientation. The ring takes that orientation, the same quarter turn used for
                // axisZ and the gizmo's origin, so it always faces the viewer.
                SharpDX.Matrix viewRotation = context.View;
                viewRotation.TranslationVector = new SharpDX.Vector3(0, 0, 0);
                viewRotation = SharpDX.Matrix.Invert(viewRotation);
                viewRotation = SharpDX.Matrix.RotationY(-1.5707964F) * viewRotation;
                viewRotation.TranslationVector = GetTransform().TranslationVector;
                float ringScale = scale * 1.17F;
                viewAxis.SetTransform(SharpDX.Matrix.Scaling(ringScale) * viewRotation);
                // The bounds radius uses the larger ring scale, so GetBounds encloses the ring as
                // well as the sphere.
                bounds.Radius = sphere.GetBoundingSphere().Radius * ringScale;
            }
        }
    }

    /// <summary>
    /// Transforms are recomputed every frame, so the gizmo follows bone and camera movement. The
    /// translucent sphere is rendered after the axes.
    /// </summary>
    public override void Draw(RenderContext context) {
        if (isVisible) {
            UpdateTransforms(context);
            axisX.Render(context);
            axisY.Render(context);
            axisZ.Render(context);
            viewAxis.Render(context);
            sphere.Render(context);
        }
    }

    /// <summary>
    /// This recomputes the transforms as well, so the overlay lines up even when Draw was not
    /// called with this context.
    /// </summary>
    public override void DrawOverlay(RenderContext context) {
        if (isVisible) {
            UpdateTransforms(context);
            sphere.DrawOverlay(context);
            axisX.DrawOverlay(context);
            axisY.DrawOverlay(context);
            axisZ.DrawOverlay(context);
            viewAxis.DrawOverlay(context);
        }
    }
}
