/*
 * Draws a transform gizmo on the selected bone, or on the character root when no bone is selected.
 * It has a translucent sphere for free dragging, three axis handles and one view-facing handle.
 * Create builds the gizmo and loads its content. TryStartDrag highlights the grabbed handle and
 * records the drag axis. Update and Draw each recompute placement first, so handles keep a
 * constant screen size and follow the camera.
 */
using evveTix.CharacterAnimation;
using SharpDX;
using Color = SharpDX.Color;

public sealed partial class TransformGizmo : SceneHandle, IDraggable
{
    /// <summary>
    /// Protected, so callers go through Create, which also loads content.
    /// </summary>
    protected TransformGizmo(CharacterEditor characterEditor)
    {
        isVisible = true;
        highlightColor = Color.OrangeRed;
        editor = characterEditor;
        freeHandle = new RotationHandle(MeshLibrary.Sphere.Mesh)
        {
            UseLighting = false
        };
        xAxisHandle = new AxisHandle(characterEditor);
        yAxisHandle = new AxisHandle(characterEditor);
        zAxisHandle = new AxisHandle(characterEditor);
        viewAxisHandle = new AxisHandle(characterEditor);
        // This radius comes from the unscaled sphere. UpdateTransforms replaces it on each update
        // or draw.
        boundingSphere = freeHandle.GetBoundingSphere();
    }

    private Character3D GetCharacter()
    {
        return editor.Character3D;
    }

    public BoundingSphere GetBoundingSphere()
    {
        return boundingSphere;
    }

    public static TransformGizmo Create(CharacterEditor characterEditor)
    {
        TransformGizmo gizmo = new TransformGizmo(characterEditor);
        gizmo.LoadContent(characterEditor);
        return gizmo;
    }

    public override void LoadContent(RenderContext context)
    {
        base.LoadContent(context);
        freeHandle.LoadContent(context);
        // Back-face culling keeps the translucent sphere's far side from showing through.
        freeHandle.Rasterizer = context.GraphicsDevice.RasterizerStates.CullBack;
        xAxisHandle.LoadContent(context);
        yAxisHandle.LoadContent(context);
        zAxisHandle.LoadContent(context);
        viewAxisHandle.LoadContent(context);
        // Colours are assigned only after every handle has loaded.
        ResetColors();
    }

    public void ResetColors()
    {
        freeHandle.SetOpacity(0.3f);
        freeHandle.MeshColor = Color.Gray;
        xAxisHandle.MeshColor = Color.Red;
        yAxisHandle.MeshColor = Color.Green;
        zAxisHandle.MeshColor = Color.Blue;
        viewAxisHandle.MeshColor = Color.Cyan;
    }

    protected override void UnloadContent()
    {
        freeHandle.Dispose();
        xAxisHandle.Dispose();
        yAxisHandle.Dispose();
        zAxisHandle.Dispose();
        viewAxisHandle.Dispose();
        base.UnloadContent();
    }

    /// <summary>
    /// Handles are matched by reference. Each match first resets all colours, so only one handle
    /// stays highlighted. An unknown handle returns false and leaves dragAxis unchanged.
    /// </summary>
    public bool TryStartDrag(SceneHandle handle, Vector3 direction)
    {
        if (handle == freeHandle)
        {
            ResetColors();
            freeHandle.MeshColor = Palette.Highlight;
            freeHandle.SetOpacity(0.2f);
            // Vector3.One marks a drag that is not limited to one axis.
            dragAxis = Vector3.One;
            return true;
        }
        if (handle == xAxisHandle)
        {
            ResetColors();
            xAxisHandle.MeshColor = Palette.Highlight;
            dragAxis = Vector3.UnitX;
            return true;
        }
        if (handle == yAxisHandle)
        {
            ResetColors();
            yAxisHandle.MeshColor = Palette.Highlight;
            dragAxis = Vector3.UnitY;
            return true;
        }
        if (handle == zAxisHandle)
        {
            ResetColors();
            zAxisHandle.MeshColor = Palette.Highlight;
            dragAxis = Vector3.UnitZ;
            return true;
        }
        if (handle == viewAxisHandle)
        {
            ResetColors();
            viewAxisHandle.MeshColor = Palette.Highlight;
            // Rotates the world-space direction by the inverse absolute rotation, which expresses
            // it in the bone's own frame, the same frame as the unit axes above.
            Quaternion quaternion = Quaternion.Invert((editor.SelectedBone != null ? editor.SelectedBone : GetCharacter().Root).GetAbsoluteRotation());
            quaternion.Normalize();
            dragAxis = Vector3.Transform(direction, quaternion);
            dragAxis.Normalize();
            return true;
        }
        return false;
    }

    private void UpdateTransforms(RenderContext context)
    {
        SetWorld((editor.SelectedBone != null ? editor.SelectedBone : GetCharacter().Root).GetAbsoluteTransform());
        // Takes the viewport centre and a point halfway toward the top-left corner. At 1280x720
        // these are (640,360) and (320,180). Unprojecting both at depth 0 gives a world direction
        // parallel to the screen.
        Vector3 vector = new Vector3(context.DefaultViewport.Width / 2f, context.DefaultViewport.Height / 2f, 0f);
        Vector3 vector2 = 0.5f * vector;
        Vector3 value = context.Unproject(vector2) - context.Unproject(vector);
        value.Normalize();
        Vector3 translationVector = GetWorld().TranslationVector;
        Vector3 offsetPoint = translationVector + value * freeHandle.GetBoundingSphere().Radius;
        // This is the on-screen pixel length of one sphere radius measured across the screen.
        float length = (context.Project(offsetPoint) - context.Project(translationVector)).Length();
        // Scales the gizmo so its radius spans 8% of the viewport width. At width 1280 that is
        // 102.4 px, so a radius that currently projects to 51.2 px gives a scale of 2.
        float scale = context.DefaultViewport.Width * 0.08f / length;
        freeHandle.SetWorld(Matrix.Scaling(scale) * GetWorld());
        xAxisHandle.SetWorld(Matrix.Scaling(scale) * GetWorld());
        // Rotations applied before the X handle's world matrix turn its local X direction onto Y
        // (+90° about Z) and onto Z (−90° about Y).
        yAxisHandle.SetWorld(Matrix.RotationZ(MathUtil.PiOverTwo) * xAxisHandle.GetWorld());
        zAxisHandle.SetWorld(Matrix.RotationY(0f - MathUtil.PiOverTwo) * xAxisHandle.GetWorld());
        Matrix viewMatrix = context.View;
        // Drops the camera translation so the inverse gives only the camera orientation. The view
        // handle then ignores the bone's rotation and keeps facing the camera from the gizmo's
        // origin.
        viewMatrix.TranslationVector = new Vector3(0f, 0f, 0f);
        viewMatrix = Matrix.Invert(viewMatrix);
        viewMatrix = Matrix.RotationY(0f - MathUtil.PiOverTwo) * viewMatrix;
        viewMatrix.TranslationVector = GetWorld().TranslationVector;
        // The view handle is drawn 1.17 times larger than the others. The picking sphere uses this
        // larger scale so it covers every handle.
        float viewScale = scale * 1.17f;
        viewAxisHandle.SetWorld(Matrix.Scaling(viewScale) * viewMatrix);
        boundingSphere.Radius = freeHandle.GetBoundingSphere().Radius * viewScale;
    }

    public override void Update(RenderContext context)
    {
        if (isVisible)
        {
            // Transforms are recomputed before UpdateState so the handles work against this
            // frame's camera and bone.
            UpdateTransforms(context);
            xAxisHandle.UpdateState(context);
            yAxisHandle.UpdateState(context);
            zAxisHandle.UpdateState(context);
            viewAxisHandle.UpdateState(context);
            freeHandle.UpdateState(context);
        }
    }

    public override void Draw(RenderContext context)
    {
        if (isVisible)
        {
            // Recomputed again here so camera changes made after Update still apply to the drawn
            // frame.
            UpdateTransforms(context);
            freeHandle.Draw(context);
            xAxisHandle.Draw(context);
            yAxisHandle.Draw(context);
            zAxisHandle.Draw(context);
            viewAxisHandle.Draw(context);
        }
    }
}
