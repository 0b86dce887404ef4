/*
 * Draws a manipulator at the selected bone of a character view, or at the character root when no
 * bone is selected. Create builds four axis handles and a center sphere, then loads them. Every
 * draw or overlay pass first recomputes all handle transforms from the current camera, so the
 * gizmo keeps a steady on-screen size and the roll handle faces the viewer. SelectHandle
 * highlights the picked handle and records in activeDirection which axes it acts on.
 */
using evveTix.CharacterAnimation;
using SharpDX;

public sealed partial class BoneGizmo : SceneNode, IGizmo
{
    protected BoneGizmo(CharacterView view)
    {
        isActive = true;
        accentColor = Color.OrangeRed;
        characterView = view;
        // The center sphere is unlit, so it shows flat, unshaded color.
        centerHandle = new TransformHandle(HandleShapes.Default.Sphere) { UseLighting = false };
        xAxisHandle = new AxisHandle(view);
        yAxisHandle = new AxisHandle(view);
        zAxisHandle = new AxisHandle(view);
        rollHandle = new AxisHandle(view);
        // This first radius comes from the unscaled sphere; UpdateTransforms overwrites it on
        // every pass with the scaled size.
        boundingSphere = centerHandle.ComputeBoundingSphere();
    }

    private Character3D GetCharacter()
    {
        return characterView.Character3D;
    }

    public BoundingSphere GetBoundingSphere()
    {
        return boundingSphere;
    }

    public static BoneGizmo Create(CharacterView view)
    {
        var gizmo = new BoneGizmo(view);
        // The view also serves as the render context, so the handles get their GPU content before
        // the gizmo is returned.
        gizmo.LoadContent(view);
        return gizmo;
    }

    public override void LoadContent(RenderContext context)
    {
        base.LoadContent(context);
        centerHandle.LoadContent(context);
        // Back-face culling is set only on the translucent center sphere, so its inner faces do
        // not blend over the outer ones.
        centerHandle.RasterizerState = context.GraphicsDevice.RasterizerStates.CullBack;
        xAxisHandle.LoadContent(context);
        yAxisHandle.LoadContent(context);
        zAxisHandle.LoadContent(context);
        rollHandle.LoadContent(context);
        // Colors are applied last, once every handle is loaded, giving the unselected look that
        // SelectHandle also restores.
        ResetColors();
    }

    public void ResetColors()
    {
        centerHandle.SetOpacity(0.3f);
        centerHandle.Color = Color.Gray;
        xAxisHandle.Color = Color.Red;
        yAxisHandle.Color = Color.Green;
        zAxisHandle.Color = Color.Blue;
        rollHandle.Color = Color.Cyan;
    }

    protected override void DisposeResources()
    {
        centerHandle.Dispose();
        xAxisHandle.Dispose();
        yAxisHandle.Dispose();
        zAxisHandle.Dispose();
        rollHandle.Dispose();
        base.DisposeResources();
    }

    public bool SelectHandle(SceneNode node, Vector3 direction)
    {
        // Casting to object forces a reference comparison, so only these exact handle instances
        // match. Each branch resets all colors first, so a single handle stays highlighted.
        if ((object)node == (object)centerHandle)
        {
            ResetColors();
            centerHandle.Color = Palette.Highlight;
            centerHandle.SetOpacity(0.2f);
            // Vector3.One marks all three axes as active for the center handle, unlike the single
            // unit axis chosen for each arrow below.
            activeDirection = Vector3.One;
            return true;
        }
        if ((object)node == (object)xAxisHandle)
        {
            ResetColors();
            xAxisHandle.Color = Palette.Highlight;
            activeDirection = Vector3.UnitX;
            return true;
        }
        if ((object)node == (object)yAxisHandle)
        {
            ResetColors();
            yAxisHandle.Color = Palette.Highlight;
            activeDirection = Vector3.UnitY;
            return true;
        }
        if ((object)node == (object)zAxisHandle)
        {
            ResetColors();
            zAxisHandle.Color = Palette.Highlight;
            activeDirection = Vector3.UnitZ;
            return true;
        }
        if ((object)node == (object)rollHandle)
        {
            ResetColors();
            rollHandle.Color = Palette.Highlight;
            // The roll direction is given in world space. The inverse of the bone's absolute
            // rotation carries it into bone-local space. With no bone selected, the character root
            // is used, matching where the gizmo sits.
            Quaternion inverseRotation = Quaternion.Invert((characterView.SelectedBone != null ? characterView.SelectedBone : GetCharacter().Root).GetAbsoluteRotation());
            inverseRotation.Normalize();
            activeDirection = Vector3.Transform(direction, inverseRotation);
            activeDirection.Normalize();
            return true;
        }
        // A node that is not one of this gizmo's handles leaves colors and activeDirection
        // unchanged.
        return false;
    }

    private void UpdateTransforms(RenderContext context)
    {
        SetTransform((characterView.SelectedBone != null ? characterView.SelectedBone : GetCharacter().Root).GetAbsoluteTransform());
        // The gizmo is sized in pixels. Unprojecting the viewport center and the point halfway
        // toward the viewport origin, then normalizing their difference, gives a world direction
        // lying in the near plane.
        Vector3 screenCenter = new Vector3(context.DefaultViewport.Width / 2f, context.DefaultViewport.Height / 2f, 0f);
        Vector3 screenPoint = 0.5f * screenCenter;
        Vector3 offset = context.Unproject(screenPoint) - context.Unproject(screenCenter);
        offset.Normalize();
        Vector3 origin = GetTransform().TranslationVector;
        Vector3 edge = origin + offset * centerHandle.ComputeBoundingSphere().Radius;
        // pixelRadius is the number of pixels that the unscaled sphere's radius covers at the
        // gizmo's position, measured along that direction.
        float pixelRadius = (context.Project(edge) - context.Project(origin)).Length();
        // The sphere radius then spans about 8% of the viewport width at any distance; e.g. a
        // width of 1000 and a pixelRadius of 20 give scale 80 / 20 = 4.
        float scale = context.DefaultViewport.Width * 0.08f / pixelRadius;
        centerHandle.SetTransform(Matrix.Scaling(scale) * GetTransform());
        xAxisHandle.SetTransform(Matrix.Scaling(scale) * GetTransform());
        // With SharpDX row vectors the left matrix applies first. A quarter turn about Z maps the
        // X handle's axis onto Y, and the -90° turn about Y below maps it onto Z; both keep the X
        // handle's scale and bone transform.
        yAxisHandle.SetTransform(Matrix.RotationZ(1.5707964f) * xAxisHandle.GetTransform());
        zAxisHandle.SetTransform(Matrix.RotationY(-1.5707964f) * xAxisHandle.GetTransform());
        // Clearing the view translation and inverting leaves the camera orientation in world
        // space. The same X-to-Z turn then lines the roll handle's axis up with the camera's Z
        // axis, and the result is moved back onto the gizmo origin.
        Matrix rollTransform = context.View;
        rollTransform.TranslationVector = new Vector3(0f, 0f, 0f);
        rollTransform = Matrix.Invert(rollTransform);
        rollTransform = Matrix.RotationY(-1.5707964f) * rollTransform;
        rollTransform.TranslationVector = GetTransform().TranslationVector;
        // The roll handle is 1.17 times larger than the others, and the bounding radius uses this
        // larger scale so it matches the biggest handle.
        float rollScale = scale * 1.17f;
        rollHandle.SetTransform(Matrix.Scaling(rollScale) * rollTransform);
        boundingSphere.Radius = centerHandle.ComputeBoundingSphere().Radius * rollScale;
    }

    public override void DrawHandles(RenderContext context)
    {
        if (isActive)
        {
            // Transforms are rebuilt on every pass because the camera and viewport may have
            // changed since the last frame. The translucent center sphere is drawn after the axis
            // handles.
            UpdateTransforms(context);
            xAxisHandle.Draw(context);
            yAxisHandle.Draw(context);
            zAxisHandle.Draw(context);
            rollHandle.Draw(context);
            centerHandle.Draw(context);
        }
    }

    public override void DrawOverlay(RenderContext context)
    {
        if (isActive)
        {
            // Transforms are recomputed here too, so an overlay pass is correct even without a
            // preceding DrawHandles call.
            UpdateTransforms(context);
            centerHandle.DrawOverlay(context);
            xAxisHandle.DrawOverlay(context);
            yAxisHandle.DrawOverlay(context);
            zAxisHandle.DrawOverlay(context);
            rollHandle.DrawOverlay(context);
        }
    }
}
