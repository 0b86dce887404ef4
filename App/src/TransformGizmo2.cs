using System;
using SharpDX;

/// <summary>
/// Manipulator gizmo to manipulate only a bone's rotation.
/// </summary>
public sealed class TransformGizmo2 : RenderableBase, DepthLayerMarker
{
    #region Construction

    /// <summary>   Initializes a new instance of the <see cref="TransformGizmo2"/> class. </summary>
    /// <param name="aViewport">   The viewport showing the character. </param>
    protected TransformGizmo2(CharacterViewport aViewport)
    {
        refreshRequired = true;
        guideColor = Color.OrangeRed;

        viewport = aViewport;
        // The centre handle's bounds set the gizmo's base size; CalcLocation measures its radius
        // to get a constant screen size.
        arrowX = new ModelNode(LookupKeys.ShaderKeys.LookupKey1) { UseLighting = false };
        rotX = new RotationDragger(aViewport);
        rotY = new RotationDragger(aViewport);
        rotZ = new RotationDragger(aViewport);
        rotW = new RotationDragger(aViewport);

        // A first bounding sphere, used until CalcLocation rescales the radius.
        hitBox = arrowX.GetBounds();
    }

    /// <summary>
    /// Character3D getter.
    /// </summary>
    /// <returns>The Character3D.</returns>
    private evveTix.CharacterAnimation.Character3D CHAR() { return viewport.Character3D; }

    /// <summary>
    /// Get the bounding hull.
    /// </summary>
    /// <returns>The bounding hull.</returns>
    public BoundingSphere GetCenterBounds() { return hitBox; }

    /// <summary>
    /// Constructs an instance of <see cref="TransformGizmo2"/>.
    /// </summary>
    /// <param name="aViewport">The associated viewport.</param>
    /// <returns>The constructed instance.</returns>
    public static TransformGizmo2 Create(CharacterViewport aViewport)
    {
        var result = new TransformGizmo2(aViewport);
        // Defaults are applied after construction because ApplyDefaults is overridable and needs
        // the scene's graphics device.
        result.ApplyDefaults(aViewport);
        return result;
    }

    /// <summary>
    /// Initial set-up for drawing.
    /// </summary>
    /// <param name="scene">Scene to draw on.</param>
    public override void ApplyDefaults(Scene2 scene)
    {
        base.ApplyDefaults(scene);

        arrowX.ApplyDefaults(scene);
        // Back-face culling makes the translucent centre handle draw only its front faces.
        arrowX.RasterizerState = scene.GraphicsDevice.RasterizerStates.CullBack;

        rotX.ApplyDefaults(scene);
        rotY.ApplyDefaults(scene);
        rotZ.ApplyDefaults(scene);
        rotW.ApplyDefaults(scene);

        ResetHandleColors();
    }

    /// <summary>
    /// Resets the colors of all handles.
    /// </summary>
    public void ResetHandleColors()
    {
        arrowX.SetOpacity(0.3f);
        arrowX.Tint = Color.Gray;
        rotX.Tint = Color.Red;
        rotY.Tint = Color.Green;
        rotZ.Tint = Color.Blue;
        rotW.Tint = Color.Cyan;
    }

    /// <summary>
    /// Releases the resources used by the handles.
    /// </summary>
    protected override void ReleaseResources()
    {
        arrowX.Dispose();
        rotX.Dispose();
        rotY.Dispose();
        rotZ.Dispose();
        rotW.Dispose();

        // Handles are released before the base class releases its own resources.
        base.ReleaseResources();
    }

    /// <summary>
    /// Determines whether the specified instance is selected.
    /// Also changes the color of all compound pieces according to their
    /// selectedness.
    /// </summary>
    /// <param name="aInstance">The instance.</param>
    /// <param name="iPoint">The selection origin.</param>
    /// <returns><c>true</c> if the specified instance is selected; otherwise, <c>false</c>.</returns>
    public bool TryBeginDrag(RenderableBase aInstance, Vector3 iPoint)
    {
        if (Object.ReferenceEquals(aInstance, arrowX))
        {
            // Every handle is reset first, so only the picked one keeps the accent color.
            ResetHandleColors();
            arrowX.Tint = ColorPalettes.OrangeAccent;
            arrowX.SetOpacity(.2f);
            // Vector3.One marks the centre handle, as opposed to the single unit axes of the axis
            // rings.
            PickedPoint = Vector3.One;
            return true;
        }
        if (Object.ReferenceEquals(aInstance, rotX))
        {
            ResetHandleColors();
            rotX.Tint = ColorPalettes.OrangeAccent;
            PickedPoint = Vector3.UnitX;
            return true;
        }
        if (Object.ReferenceEquals(aInstance, rotY))
        {
            ResetHandleColors();
            rotY.Tint = ColorPalettes.OrangeAccent;
            PickedPoint = Vector3.UnitY;
            return true;
        }
        if (Object.ReferenceEquals(aInstance, rotZ))
        {
            ResetHandleColors();
            rotZ.Tint = ColorPalettes.OrangeAccent;
            PickedPoint = Vector3.UnitZ;
            return true;
        }
        if (Object.ReferenceEquals(aInstance, rotW))
        {
            ResetHandleColors();
            rotW.Tint = ColorPalettes.OrangeAccent;
            // The picked point is moved into the bone's local frame, so the drag axis follows the
            // bone's current orientation.
            var original = Quaternion.Invert((viewport.SelectedBone != null ? viewport.SelectedBone : CHAR().Root).GetAbsoluteRotation()); original.Normalize();
            PickedPoint = Vector3.Transform(iPoint, original); PickedPoint.Normalize();

            return true;
        }

        return false;
    }

    /// <summary>
    /// Draw on a viewport.
    /// </summary>
    /// <param name="dev">Scene to draw on.</param>
    public override void Render(Scene2 dev)
    {
        // When no refresh is required, nothing is drawn.
        if (refreshRequired)
        {
            CalcLocation(dev);
            rotX.Render(dev);
            rotY.Render(dev);
            rotZ.Render(dev);
            rotW.Render(dev);
            arrowX.Render(dev);
        }
    }

    #endregion

    #region Implementation

    /// <summary>   The centre handle. </summary>
    private ModelNode arrowX;
    /// <summary>   The x rotation handle. </summary>
    private RotationDragger rotX;
    /// <summary>   The y rotation handle. </summary>
    private RotationDragger rotY;
    /// <summary>   The z rotation handle. </summary>
    private RotationDragger rotZ;
    /// <summary>   The view-aligned rotation handle. </summary>
    private RotationDragger rotW;
    /// <summary>   The viewport showing the character. </summary>
    private CharacterViewport viewport;
    /// <summary>   The bounds of the gizmo. </summary>
    private BoundingSphere hitBox;
    /// <summary>   The picked axis. </summary>
    private Vector3 PickedPoint;
    /// <summary>   Whether the gizmo is drawn. </summary>
    private bool refreshRequired;
    /// <summary>   The guide color. </summary>
    private Color guideColor;

    public bool IsVisible { get => refreshRequired; set => refreshRequired = value; }
    public Vector3 ActiveAxis => PickedPoint;
    public ModelNode RotationRing => arrowX;
    public Color HandleColor => guideColor;

    /// <summary>
    /// Calculates location, scales to screen constant size.
    /// </summary>
    /// <param name="scene">The scene.</param>
    void CalcLocation(Scene2 scene)
    {
        SetWorldMatrix((viewport.SelectedBone != null ? viewport.SelectedBone : CHAR().Root).GetAbsoluteTransform());
        var center = new Vector3(scene.DefaultViewport.Width / 2f, scene.DefaultViewport.Height / 2f, 0);
        // The direction from the screen centre toward a point halfway to the corner, turned into
        // world space, gives a screen-parallel offset for measuring size.
        var arrowDir = scene.Unproject(.5f * center) - scene.Unproject(center);
        arrowDir.Normalize();
        var pos = GetWorldMatrix().TranslationVector;
        var aside = pos + (arrowDir * arrowX.GetBounds().Radius);
        // Pixel length of the centre handle's radius at the bone's depth.
        var sizeCoef = (scene.Project(aside) - scene.Project(pos)).Length(); // size coefficient
        // Scales the gizmo so its radius spans 8% of the viewport width; e.g. a 1000 px wide view
        // and a 40 px radius give scale 2.
        var scale = scene.DefaultViewport.Width * .08f / sizeCoef;

        arrowX.SetWorldMatrix(Matrix.Scaling(scale) * GetWorldMatrix());
        rotX.SetWorldMatrix(Matrix.Scaling(scale) * GetWorldMatrix());
        // The Y and Z rings reuse the X ring's already scaled matrix, turned by a quarter turn.
        rotY.SetWorldMatrix(Matrix.RotationZ(MathUtil.PiOverTwo) * rotX.GetWorldMatrix());
        rotZ.SetWorldMatrix(Matrix.RotationY(-MathUtil.PiOverTwo) * rotX.GetWorldMatrix());

        var orient = scene.View;
        // Translation is cleared before inverting, so only the camera orientation ends up in the
        // view-aligned ring.
        orient.TranslationVector = new Vector3(0, 0, 0);
        orient = Matrix.Invert(orient); orient = Matrix.RotationY(-MathUtil.PiOverTwo) * orient;
        orient.TranslationVector = GetWorldMatrix().TranslationVector;

        // The view-aligned ring is drawn 17% larger, so it surrounds the axis rings and picking it
        // does not hit them.
        var outerScale = scale * 1.17f;
        rotW.SetWorldMatrix(Matrix.Scaling(outerScale) * orient);
        hitBox.Radius = arrowX.GetBounds().Radius * outerScale;
    }

    /// <summary>
    /// Actually draw this gizmo.
    /// </summary>
    /// <param name="scene">Scene to draw.</param>
    public override void Prepare(Scene2 scene)
    {
        if (refreshRequired)
        {
            // Location is computed again here, so the handles are prepared with the matrices of
            // this frame.
            CalcLocation(scene);

            arrowX.Prepare(scene);
            rotX.Prepare(scene);
            rotY.Prepare(scene);
            rotZ.Prepare(scene);
            rotW.Prepare(scene);
        }
    }
    #endregion
}
