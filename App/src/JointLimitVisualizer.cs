/*
 * Draws a bone's joint-limit gizmo without drawing anything in its own Render overrides. On each
 * Prepare call it moves itself into the joint's limit frame and calls base.Prepare twice with
 * different culling, tint and lighting. It then prepares one diamond marker three times, once per
 * axis, and prepares a cone for swing-twist joints, before restoring its world matrix.
 * ApplyDefaults creates the diamond and cone, so it must run before Prepare. CreateVertices builds
 * a triangle fan over the joint's ellipse while the limits type, read from the CharacterViewport
 * during Prepare, is the default.
 */
using System;
using App.Views;
using evveTix.CharacterAnimation;
using evveTix.SceneGraph;
using SharpDX;
using SharpDX.Direct3D11;
using static App.Views.JointLimits;

internal sealed class JointLimitVisualizer : ShapePrimitive
{
    private readonly Bone3D bone;
    private DiamondPrimitive axisMarker;
    private ConeLimitGizmo coneGizmo;
    /// <summary>
    /// Holds the default value until the first Prepare, so CreateVertices builds the fan until
    /// then.
    /// </summary>
    private JointLimitsType limitsType;

    public JointLimitVisualizer(Bone3D targetBone)
        : base(ResourceUsage.Immutable)
    {
        bone = targetBone;
        Visible = false;
        UseLighting = true;
    }

    public override void ApplyDefaults(Scene2 scene)
    {
        base.ApplyDefaults(scene);
        axisMarker = new DiamondPrimitive();
        axisMarker.ApplyDefaults(scene);
        Vector3 zero;

        // The diamond's Y axis is scaled so that its centre offset becomes 0.2 × 0.4 = 0.08 long.
        // For example, an offset of length 0.16 gives mod 0.5. The marker is then turned π/4 about
        // Y.
        float len = 0.2f * 0.4f;
        zero = DiamondPrimitive.GetCenterOffset();
        float mod = len / zero.Length();
        axisMarker.SetShapeTransform(Matrix.Scaling(1, mod, 1) * Matrix.RotationY(0.7853982f));
        axisMarker.Visible = false;
        axisMarker.SetOpacity(1);
        var joint = bone.Joint;
        // The cone exists only for swing-twist joints. Otherwise it stays null, which is why
        // ReleaseResources and Prepare check it.
        if (joint.HasLimitType(JointLimitsType.SWING_TWIST))
        {
            coneGizmo = new ConeLimitGizmo(Color.Orange, joint);
            coneGizmo.ApplyDefaults(scene);
            coneGizmo.Visible = false;
            coneGizmo.UseLighting = true;
            coneGizmo.SetOpacity(0.8f);
            coneGizmo.SetShapeTransform(Matrix.Scaling(mod));
        }
    }

    protected override void ReleaseResources()
    {
        if (axisMarker != null)
        {
            axisMarker.Dispose();
        }
        if (coneGizmo != null)
        {
            coneGizmo.Dispose();
        }
        base.ReleaseResources();
    }

    public override void Render(Scene2 scene)
    {
        // Do nothing
    }

    public override void Render(Scene2 scene, Vector4 tint)
    {
        // Do nothing
    }

    public override void Prepare(Scene2 scene)
    {
        // The incoming world matrix is kept so it can be restored at the end. Without that, the
        // next call would apply the limit transform on top of an already transformed matrix.
        var gep = GetWorldMatrix();
        // Removing the bone's local transform from its world matrix gives the parent frame. The
        // limit orientation, translated to bone.Offset, is then placed inside that frame.
        var jointParent = Matrix.Invert(bone.GetLocalTransform()) * gep;
        var rotationParent = Matrix.RotationQuaternion(bone.Joint.GetLimitOrientation());
        rotationParent.TranslationVector = bone.Offset;
        SetWorldMatrix(rotationParent * jointParent);
        Visible = false;
        UseLighting = false;

        // The first pass culls front faces, is unlit and tinted orange. The second pass culls back
        // faces, is lit and tinted yellow. Culling is then reset to none for the markers that
        // follow.
        Tint = Color.Orange;
        RasterizerState = scene.GraphicsDevice.RasterizerStates.CullFront;
        base.Prepare(scene);

        UseLighting = true;
        Tint = Color.Yellow;
        RasterizerState = scene.GraphicsDevice.RasterizerStates.CullBack;
        base.Prepare(scene);

        RasterizerState = scene.GraphicsDevice.RasterizerStates.CullNone;

        axisMarker.Tint = Color.Red;
        axisMarker.SetWorldMatrix(GetWorldMatrix());
        axisMarker.Prepare(scene);
        axisMarker.Tint = Color.Green;
        // Red marks the limit frame's X axis; the 90-degree turns about Z and X move the same
        // diamond onto the other two axes.
        axisMarker.SetWorldMatrix(Matrix.RotationZ((float)Math.PI / 2) * GetWorldMatrix());
        axisMarker.Prepare(scene);
        axisMarker.Tint = Color.Blue;
        axisMarker.SetWorldMatrix(Matrix.RotationX((float)Math.PI / 2) * GetWorldMatrix());
        axisMarker.Prepare(scene);

        // The cone is placed at bone.Offset in the parent frame, without the limit orientation
        // applied to the main shape.
        if (coneGizmo != null)
        {
            coneGizmo.Tint = Color.Orange;
            coneGizmo.SetWorldMatrix(Matrix.Translation(bone.Offset) * jointParent);
            coneGizmo.Prepare(scene);
        }

        SetWorldMatrix(gep);

        // The cast result is used without a null check, so the scene must be a CharacterViewport.
        var f = scene as CharacterViewport;
        limitsType = f.JointLimitsType;
    }

    protected override VertexPositionNormalColorTexture[] CreateVertices()
    {
        if (limitsType == default(JointLimitsType))
        {
            // The loop writes positions only into entries 0 to 299 of the 600-entry array. Each
            // triangle joins the origin to two neighbouring ellipse points scaled by 0.09.
            int segments = 100;
            float size = 0.09f;
            var vs = new VertexPositionNormalColorTexture[3 * segments * 2];

            // Each sector spans 2π/100 ≈ 0.0628 rad, so i = 99 ends at 2π and closes the ring.
            float sectorSize = 2 * (float)Math.PI / segments;
            float sectorStart = 0;
            for (int i = 0; i < segments; ++i)
            {
                int t = i;
                float angle = sectorStart + sectorSize * t;
                float nextAngle = sectorStart + sectorSize * (t + 1);

                vs[i * 3].Position = new Vector3();
                vs[i * 3 + 1].Position = size * points(angle);
                vs[i * 3 + 2].Position = size * points(nextAngle);
            }

            return vs;
        }
        else
        {
            // Any other limits type yields a single default vertex.
            return new VertexPositionNormalColorTexture[1];
        }
    }

    private Vector3 points(float angle)
    {
        var joint = bone.Joint;
        return joint.GetEllipsePoint(angle);
    }
}
