/*
 * Draws a manipulator on the selected bone, or on the character root when no bone is selected. It
 * is built from a centre handle and four axis handles: X, Y, Z, and W, which turns to face the
 * camera. Create builds the gizmo and loads the handles' content. SelectHandle highlights the
 * picked handle and records the axis it stands for. Every Draw and DrawOverlay call re-places the
 * handles on the bone's absolute transform and rescales them so they keep a fixed size on screen.
 */
using evveTix.CharacterAnimation;
using SharpDX;

public sealed class BoneGizmo : GizmoHandle, IGizmo
{
    /// <summary>
    /// Set by SelectHandle. It holds Vector3.One for the centre, a unit axis for X, Y or Z, or the
    /// W view direction in the bone's local frame.
    /// </summary>
    private Vector3 axis;
    /// <summary>
    /// Draw and DrawOverlay do nothing while this is false.
    /// </summary>
    private bool isShowed;
    private Color colorXYZ;
    private CenterHandle gizmoXYZ;
    private AxisHandle gizmoX;
    private AxisHandle gizmoY;
    private AxisHandle gizmoZ;
    private AxisHandle gizmoW;
    private SceneModel model;
    /// <summary>
    /// Starts as the unscaled centre sphere. Each UpdateChildren call resizes it to the W handle's
    /// scale.
    /// </summary>
    private BoundingSphere boundingSphere;

    protected BoneGizmo(SceneModel model)
    {
        isShowed = true;
        colorXYZ = Color.OrangeRed;
        this.model = model;

        var bone = new CenterHandle(HandleDefaults.Sizes.Center);
        bone.RotationGizmo = false;
        gizmoXYZ = bone;

        gizmoX = new AxisHandle( model );
        gizmoY = new AxisHandle( model );
        gizmoZ = new AxisHandle( model );
        gizmoW = new AxisHandle( model );

        boundingSphere = gizmoXYZ.ComputeBoundingSphere();
    }

    private Character3D GetCharacter3D()
    {
        return model.Character3D;
    }

    public BoundingSphere GetBoundingSphere()
    {
        return boundingSphere;
    }

    /// <summary>
    /// The constructor is protected, so this is the way to get an instance with its content already
    /// loaded.
    /// </summary>
    public static BoneGizmo Create(SceneModel model) 
    {
        var gizmo = new BoneGizmo(model);

        gizmo.LoadContent(model);

        return gizmo;
    }

    public override void LoadContent(RenderContext context)
    {
        base.LoadContent(context);
        gizmoXYZ.LoadContent(context);
        gizmoXYZ.RasterizerState = context.GraphicsDevice.RasterizerStates.CullBack;
        gizmoX.LoadContent(context);
        gizmoY.LoadContent(context);
        gizmoZ.LoadContent(context);
        gizmoW.LoadContent(context);
        // Colours are applied after loading so they land on the loaded handles.
        ResetColors();
    }

    /// <summary>
    /// Restores the default colours and the 0.3 centre radius. SelectHandle calls this first, so
    /// only one handle shows as selected at a time.
    /// </summary>
    public void ResetColors()
    {
        gizmoXYZ.SetBoundingSphereRadius(0.3f);
        gizmoXYZ.Color = Color.Gray;

        gizmoX.Color = Color.Red;
        gizmoY.Color = Color.Green;
        gizmoZ.Color = Color.Blue;
        gizmoW.Color = Color.Cyan;
    }

    protected override void UnloadContent()
    {
        gizmoXYZ.Dispose();

        gizmoX.Dispose();
        gizmoY.Dispose();
        gizmoZ.Dispose();
        gizmoW.Dispose();

        base.UnloadContent();
    }

    public bool SelectHandle(GizmoHandle gizmo, Vector3 direction)
    {
        // Casting to object compares references, so any == overload on the handle types is
        // bypassed.
        if ((object)gizmo == (object)gizmoXYZ)
        {
            ResetColors();

            gizmoXYZ.Color = GizmoPalette.SelectedColor;
            // The selected centre shrinks from radius 0.3 to 0.2.
            gizmoXYZ.SetBoundingSphereRadius(0.2f);

            axis = Vector3.One;
            return true;
        }

        if ((object)gizmo == (object)gizmoX)
        {
            ResetColors();

            gizmoX.Color = GizmoPalette.SelectedColor;
            axis = Vector3.UnitX;
            return true;
        }

        if ((object)gizmo == (object)gizmoY)
        {
            ResetColors();

            gizmoY.Color = GizmoPalette.SelectedColor;
            axis = Vector3.UnitY;
            return true;
        }

        if ((object)gizmo == (object)gizmoZ)
        {
            ResetColors();

            gizmoZ.Color = GizmoPalette.SelectedColor;
            axis = Vector3.UnitZ;
            return true;
        }

        if ((object)gizmo == (object)gizmoW)
        {
            ResetColors();

            gizmoW.Color = GizmoPalette.SelectedColor;

            // The world-space direction is moved into the selected bone's local frame, or the
            // character root's when no bone is selected.
            var inv = Quaternion.Invert((model.SelectedBone == null ? GetCharacter3D().Root : model.SelectedBone).GetAbsoluteRotation());
            inv.Normalize();

            // The direction must be nonzero for the normalised axis to be meaningful.
            axis = Vector3.Transform(direction, inv);
            axis.Normalize();
            return true;
        }

        // The gizmo is not one of the five handles, so the axis and colours stay as they were.
        return false;
    }

    private void UpdateChildren(RenderContext context)
    {
        this.SetTransform((model.SelectedBone == null ? GetCharacter3D().Root : model.SelectedBone).GetAbsoluteTransform());

        // The viewport centre and the point halfway between it and the origin corner give two view
        // directions. Their normalised difference is a world-space offset used to measure
        // on-screen size.
        var viewportAttr = new Vector3(context.DefaultViewport.Width / 2f, context.DefaultViewport.Height / 2f, 0f);
        var secondaryViewportAttr = 0.5f * viewportAttr;
        var dir = context.GetDirectionFromViewport(secondaryViewportAttr) - context.GetDirectionFromViewport(viewportAttr);
        dir.Normalize();

        var point = gizmoXYZ.ComputeBoundingSphere().Radius * dir;

        var newTransform = GetTransform();
        var center = newTransform.TranslationVector;
        var end = center + point;

        // Projects the centre sphere's radius to pixels and scales it toward a target of 8% of the
        // viewport width. For example, a width of 1000 gives a target of 80; a radius that
        // projects to 40 pixels gives gizmoScale 2.
        float distance = (context.GetViewportPoint(end) - context.GetViewportPoint(center)).Length();
        float newRadius = context.DefaultViewport.Width * 0.08f;

        float gizmoScale = newRadius / distance;

        gizmoXYZ.SetTransform(Matrix.Scaling(gizmoScale) * GetTransform());

        gizmoX.SetTransform(Matrix.Scaling(gizmoScale) * GetTransform());
        // The Y and Z handles reuse the X handle's transform, rotated 90° about Z and -90° about
        // Y.
        gizmoY.SetTransform(Matrix.RotationZ(MathUtil.PiOverTwo) * gizmoX.GetTransform());
        gizmoZ.SetTransform(Matrix.RotationY(-MathUtil.PiOverTwo) * gizmoX.GetTransform());

        // Removing the translation and inverting the view matrix gives the camera's world
        // rotation. Turning that by -90° about Y and moving it to the gizmo origin keeps the W
        // handle facing the viewer.
        var mat = context.View;
        mat.TranslationVector = new Vector3(0, 0, 0);

        mat = Matrix.Invert(mat);
        mat = Matrix.RotationY(-MathUtil.PiOverTwo) * mat;
        mat.TranslationVector = GetTransform().TranslationVector;

        // The W handle is drawn 1.17 times larger than the axis handles.
        var wScale = gizmoScale * 1.17f;
        gizmoW.SetTransform(Matrix.Scaling(wScale) * mat);

        boundingSphere.Radius = gizmoXYZ.ComputeBoundingSphere().Radius * wScale;
    }

    public override void Draw(RenderContext context)
    {
        if (isShowed)
        {
            // Recomputed before every render so the handles follow both the bone and the camera.
            UpdateChildren(context);

            gizmoX.Render(context);
            gizmoY.Render(context);
            gizmoZ.Render(context);
            gizmoW.Render(context);

            gizmoXYZ.Render(context);
        }
    }

    public override void DrawOverlay(RenderContext context)
    {
        if (isShowed)
        {
            // Overlay drawing repeats the placement, so it does not depend on Draw running first.
            UpdateChildren(context);

            gizmoXYZ.DrawOverlay(context);

            gizmoX.DrawOverlay(context);
            gizmoY.DrawOverlay(context);
            gizmoZ.DrawOverlay(context);
            gizmoW.DrawOverlay(context);
        }
    }
}
