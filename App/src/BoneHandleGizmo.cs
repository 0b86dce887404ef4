/*
 * Draws a pickable gizmo on a character rig's selected bone, or on the character root when no bone
 * is selected, built from the adpp mesh and four HandleMesh parts. Each draw pass first recomputes
 * all part transforms from the bone and the viewport, then draws the parts. TrySelectHandle
 * matches a picked object against the five parts, highlights the match and records in adpm the
 * axis or direction it stands for. ApplyColors restores base colors before any highlight, and
 * adpv, the sphere returned for picking, is resized on every transform update.
 */
using evveTix.CharacterAnimation;
using SharpDX;
using System;

public sealed partial class BoneHandleGizmo : SceneObject, IPickable
{
    protected BoneHandleGizmo(CharacterRig widgetOwner)
    {
        adpn = true;
        adpo = Color.OrangeRed;
        adpu = widgetOwner;
        adpp = new MeshRenderer(agx.agz.njt) {
            frq = false
        };
        adpq = new HandleMesh(widgetOwner);
        adpr = new HandleMesh(widgetOwner);
        adps = new HandleMesh(widgetOwner);
        adpt = new HandleMesh(widgetOwner);
        // The picking sphere starts as adpp's own sphere; UpdateTransforms later rescales its
        // radius to cover the enlarged adpt part.
        adpv = adpp.frr();
    }

    private Character3D GetCharacter() => 
        this.adpu.Character3D;

    public SharpDX.BoundingSphere GetBoundingSphere() => 
        this.adpv;

    /// <summary>
    /// The constructor is protected, so this is the way to get an instance, and content is loaded
    /// at once so the meshes are usable on return.
    /// </summary>
    public static BoneHandleGizmo Create(CharacterRig rig)
    {
        BoneHandleGizmo gizmo = new BoneHandleGizmo(rig);
        gizmo.LoadContent(rig);
        return gizmo;
    }

    public override void LoadContent(RenderContext context)
    {
        base.LoadContent(context);
        adpp.LoadContent(context);
        adpp.txh = context.GraphicsDevice.RasterizerStates.CullBack;
        adpq.LoadContent(context);
        adpr.LoadContent(context);
        adps.LoadContent(context);
        adpt.LoadContent(context);
        // Runs after all five parts have loaded, so the gizmo starts with no part highlighted.
        ApplyColors();
    }

    /// <summary>
    /// Every selection calls this first, so only the newly picked part keeps the highlight color;
    /// it also restores adpp's value to 0.3f, which selecting adpp lowers to 0.2f.
    /// </summary>
    public void ApplyColors()
    {
        this.adpp.__ndd307332abc166e0f4416aec(0.3f);
        this.adpp.txf = Color.Gray;
        this.adpq.txf = Color.Red;
        this.adpr.txf = Color.Green;
        this.adps.txf = Color.Blue;
        this.adpt.txf = Color.Cyan;
    }

    protected override void ReleaseResources()
    {
        // Child meshes are disposed before the base class releases its own resources.
        this.adpp.Dispose();
        this.adpq.Dispose();
        this.adpr.Dispose();
        this.adps.Dispose();
        this.adpt.Dispose();
        base.ReleaseResources();
    }

    /// <summary>
    /// When the picked object is none of the five parts, this returns false and leaves colors and
    /// adpm unchanged.
    /// </summary>
    public bool TrySelectHandle(SceneObject picked, SharpDX.Vector3 hitPoint)
    {
        if (!ReferenceEquals(picked, this.adpp))
        {
            if (!ReferenceEquals(picked, this.adpq))
            {
                if (!ReferenceEquals(picked, this.adpr))
                {
                    if (!ReferenceEquals(picked, this.adps))
                    {
                        if (!ReferenceEquals(picked, this.adpt))
                        {
                            return false;
                        }
                        this.ApplyColors();
                        this.adpt.txf = Colors.gkc;
                        // The hit point is brought into the bone's rotation frame, so adpm is a
                        // unit direction relative to the bone; with an identity rotation a hit at
                        // (0, 3, 4) gives (0, 0.6, 0.8).
                        SharpDX.Quaternion inverseRotation = SharpDX.Quaternion.Invert((this.adpu.SelectedBone != null ? this.adpu.SelectedBone : this.GetCharacter().Root).GetAbsoluteRotation());
                        inverseRotation.Normalize();
                        this.adpm = SharpDX.Vector3.Transform(hitPoint, inverseRotation);
                        this.adpm.Normalize();
                    }
                    else
                    {
                        this.ApplyColors();
                        this.adps.txf = Colors.gkc;
                        this.adpm = SharpDX.Vector3.UnitZ;
                    }
                }
                else
                {
                    this.ApplyColors();
                    this.adpr.txf = Colors.gkc;
                    this.adpm = SharpDX.Vector3.UnitY;
                }
            }
            else
            {
                this.ApplyColors();
                this.adpq.txf = Colors.gkc;
                this.adpm = SharpDX.Vector3.UnitX;
            }
        }
        else
        {
            this.ApplyColors();
            this.adpp.txf = Colors.gkc;
            this.adpp.__ndd307332abc166e0f4416aec(0.2f);
            // Picking adpp selects all three axes at once rather than a single one.
            this.adpm = SharpDX.Vector3.One;
            return true;
        }
        return true;
    }

    private void UpdateTransforms(RenderContext context)
    {
        // The gizmo follows the selected bone's absolute transform, falling back to the character
        // root.
        this.txk((this.adpu.SelectedBone != null ? this.adpu.SelectedBone : this.GetCharacter().Root).GetAbsoluteTransform());
        // Two screen points, the viewport center and half of it, are passed through context.oxy to
        // get a world direction along which adpp's radius is measured.
        SharpDX.Vector3 screenCenter = new SharpDX.Vector3(context.DefaultViewport.Width / 2f, context.DefaultViewport.Height / 2f, 0f);
        SharpDX.Vector3 screenOffset = 0.5f * screenCenter;
        SharpDX.Vector3 screenDirection = context.oxy(screenOffset) - context.oxy(screenCenter);
        screenDirection.Normalize();
        SharpDX.Vector3 origin = this.txj().TranslationVector;
        SharpDX.Vector3 edge = origin + screenDirection * this.adpp.frr().Radius;
        float projectedRadius = (context.oxx(edge) - context.oxx(origin)).Length();
        // The ratio makes the scaled radius measure 8% of the viewport width under context.oxx;
        // with a width of 1000 and a measured radius of 40, scale is 80 / 40 = 2.
        float scale = context.DefaultViewport.Width * 0.08f / projectedRadius;
        this.adpp.txk(SharpDX.Matrix.Scaling(scale) * this.txj());
        this.adpq.txk(SharpDX.Matrix.Scaling(scale) * this.txj());
        // adpr and adps reuse adpq's scaled transform, turned a quarter turn about Z and about -Y,
        // so one handle mesh serves all three axes.
        this.adpr.txk(SharpDX.Matrix.RotationZ(1.5707964f) * this.adpq.txj());
        this.adps.txk(SharpDX.Matrix.RotationY(-1.5707964f) * this.adpq.txj());
        // The view's rotation alone is inverted, with its translation cleared, so adpt keeps a
        // fixed orientation relative to the camera while sitting at the gizmo origin.
        SharpDX.Matrix mat = context.View;
        mat.TranslationVector = new SharpDX.Vector3(0f, 0f, 0f);
        mat = SharpDX.Matrix.Invert(mat);
        mat = SharpDX.Matrix.RotationY(-1.5707964f) * mat;
        mat.TranslationVector = this.txj().TranslationVector;
        float scaleHandleSize = scale * 1.17f;
        this.adpt.txk(SharpDX.Matrix.Scaling(scaleHandleSize) * mat);
        // The sphere uses the 1.17 factor of adpt, the largest part, so picking covers the whole
        // gizmo.
        this.adpv.Radius = this.adpp.frr().Radius * scaleHandleSize;
    }

    public override void DrawHandles(RenderContext context)
    {
        // Both draw passes recompute transforms first, so each one uses the current camera and
        // bone pose.
        if (this.adpn)
        {
            this.UpdateTransforms(context);
            this.adpq.__n25f015c852d3f9aad575c3de(context);
            this.adpr.__n25f015c852d3f9aad575c3de(context);
            this.adps.__n25f015c852d3f9aad575c3de(context);
            this.adpt.__n25f015c852d3f9aad575c3de(context);
            this.adpp.__n25f015c852d3f9aad575c3de(context);
        }
    }

    public override void DrawOverlay(RenderContext context)
    {
        if (this.adpn)
        {
            this.UpdateTransforms(context);
            this.adpp.DrawOverlay(context);
            this.adpq.DrawOverlay(context);
            this.adpr.DrawOverlay(context);
            this.adps.DrawOverlay(context);
            this.adpt.DrawOverlay(context);
        }
    }
}
