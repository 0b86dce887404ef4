/*
 * Draws one skeleton joint as a set of parts: one diamond for each child joint, stretched from
 * this joint to the child, plus a root marker at the joint itself. ApplyDefaults builds the parts
 * and the root marker, and must run before Prepare or Render, because UpdateJointSizes writes into
 * that marker. Prepare and Render both refresh joint sizes and faded colors, copy this renderer's
 * world matrix onto every part and forward the call. Render registers the renderer as pickable
 * once and hands that identity to every part, so picking any part picks this bone. Consume
 * prepares the parts again with an accent tint when the bone is highlighted or is the viewport's
 * selected bone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharpDX;

public sealed class BoneRenderer : RenderableBase, IResultSink
{
    /// <summary>
    /// Only the bone is checked for null. Parts start with the colors unfaded; the fade by scale is
    /// applied only after SetScale marks the colors dirty.
    /// </summary>
    public BoneRenderer(SkeletonJoint bone, Color poseColor, Color restColor, Color symmetryColor)
    {
        if (bone == null)
        {
            throw new ArgumentNullException("bone");
        }
        this.bone = bone;
        this.restColor = restColor;
        this.poseColor = poseColor;
        this.symmetryColor = symmetryColor;
    }

    public SkeletonJoint GetRootBone()
    {
        return this.bone;
    }

    public float GetScale()
    {
        return this.scale;
    }

    /// <summary>
    /// Only a changed value marks the colors dirty, so the next Prepare or Render rebuilds each
    /// diamond once with colors faded by the new value. Setting the same value again costs nothing.
    /// </summary>
    public void SetScale(float alpha)
    {
        if (alpha != this.scale)
        {
            this.scale = alpha;
            this.colorsDirty = true;
        }
    }

    public bool IsHighlighted
    {
        get
        {
            return this.isHighlighted;
        }
        set
        {
            this.isHighlighted = value;
        }
    }

    /// <summary>
    /// Rebuilds the part list from the bone's current children, with the root marker added last.
    /// Children added to the bone later are not drawn until this runs again.
    /// </summary>
    public override void ApplyDefaults(Scene2 context)
    {
        base.ApplyDefaults(context);
        this.parts.Clear();
        foreach (SkeletonJoint child in this.bone.Children)
        {
            BoneRenderer.BoneJointNode part = new BoneRenderer.BoneJointNode(child, this.restColor, this.poseColor);
            this.parts.Add(part);
        }
        this.rootMarker = new BoneRenderer.RootMarker();
        this.parts.Add(this.rootMarker);
        foreach (RenderableBase current in this.parts)
        {
            current.ApplyDefaults(context);
        }
    }

    /// <summary>
    /// Diamond parts bake their colors into a new DiamondPrimitive inside ApplyDefaults, so a color
    /// change only shows after that call. The marker scale is recomputed on every call as the
    /// inverse of the character's coordinate-system scale; for example, a scale of 100 gives 0.01.
    /// </summary>
    private void UpdateColors(Scene2 context)
    {
        if (this.colorsDirty)
        {
            foreach (BoneRenderer.BoneJointNode part in this.parts.OfType<BoneRenderer.BoneJointNode>())
            {
                part.endColor = GraphicsDeviceExtensions.FadeColor(this.poseColor, this.GetScale());
                part.startColor = GraphicsDeviceExtensions.FadeColor(this.restColor, this.GetScale());
                part.ApplyDefaults(context);
            }
            this.colorsDirty = false;
        }
        foreach (BoneRenderer.RootMarker arrow in this.parts.OfType<BoneRenderer.RootMarker>())
        {
            arrow.markerScale = 1f / this.GetRootBone().Character.CoordinateSystemScale;
        }
    }

    /// <summary>
    /// Disposes each part before clearing the list, then lets the base class release its own
    /// resources.
    /// </summary>
    protected override void ReleaseResources()
    {
        foreach (RenderableBase current in this.parts)
        {
            IDisposable disposable = current;
            if (disposable != null)
            {
                disposable.Dispose();
            }
        }
        this.parts.Clear();
        base.ReleaseResources();
    }

    public override string ToString()
    {
        string text = string.Empty;
        if (this.bone != null)
        {
            text = ">>Bone: " + this.bone.Name + "<<";
        }
        return base.ToString() + text;
    }

    /// <summary>
    /// One RegisterPickable call per frame yields a single identity that is shared by every part.
    /// </summary>
    public override void Render(Scene2 context)
    {
        this.UpdateJointSizes();
        this.UpdateColors(context);
        Vector4 identity = context.RegisterPickable(this);
        foreach (RenderableBase current in this.parts)
        {
            current.SetWorldMatrix(this.GetWorldMatrix());
            if (current is BoneRenderer.BoneJointNode || current is BoneRenderer.RootMarker)
            {
                current.Render(context, identity);
            }
        }
    }

    /// <summary>
    /// Contexts that are not a CharacterViewport never count as selected. The match is by
    /// reference, not by name.
    /// </summary>
    private bool IsSelectedBone(Scene2 context)
    {
        CharacterViewport viewport = context as CharacterViewport;
        if (viewport == null)
        {
            return false;
        }
        return object.ReferenceEquals(this.GetRootBone(), viewport.SelectedImportedBone);
    }

    /// <summary>
    /// The root marker takes the symmetry color faded by scale, and diamonds take a white tint over
    /// their baked colors. The world matrix is copied before each part's Prepare, because the parts
    /// compose their own local transforms onto it.
    /// </summary>
    public override void Prepare(Scene2 context)
    {
        this.UpdateJointSizes();
        this.UpdateColors(context);
        this.IsSelectedBone(context);
        foreach (RenderableBase current in this.parts)
        {
            if (current is BoneRenderer.RootMarker)
            {
                current.Tint = GraphicsDeviceExtensions.FadeColor(this.symmetryColor, this.GetScale());
                current.Visible = true;
            }
            else
            {
                current.Tint = Color.White;
                current.Visible = true;
            }
            current.SetWorldMatrix(this.GetWorldMatrix());
            if (current is BoneRenderer.BoneJointNode || current is BoneRenderer.RootMarker)
            {
                current.Prepare(context);
            }
        }
    }

    /// <summary>
    /// A highlight wins over a selection when choosing the tint: orange if highlighted, otherwise
    /// magenta. Each part is made invisible, tinted and prepared again.
    /// </summary>
    public void Consume(Scene2 context)
    {
        bool flag = this.IsSelectedBone(context);
        if (this.IsHighlighted | flag)
        {
            foreach (RenderableBase item in this.parts)
            {
                if (item is BoneRenderer.BoneJointNode || item is BoneRenderer.RootMarker)
                {
                    item.Visible = false;
                    item.Tint = (this.IsHighlighted ? ColorPalettes.OrangeAccent : ColorPalettes.MagentaAccent);
                    item.SetWorldMatrix(this.GetWorldMatrix());
                    item.Prepare(context);
                }
            }
        }
    }

    /// <summary>
    /// Sizes the joints from the mean and the shortest of the child bone lengths plus this bone's
    /// own length, and clamps the result to the range [0.0075, 0.02]. Example: lengths 0.1, 0.3 and
    /// 0.2 give a mean of 0.2 and a minimum of 0.1, so min(0.075, 0.05) = 0.05, which is capped to
    /// 0.02. With lengths of only 0.02, min(0.0075, 0.01) gives 0.0075.
    /// </summary>
    private void UpdateJointSizes()
    {
        int count = 0;
        float val = 0f;
        float min = float.MaxValue;
        for (int i = 0; i < this.bone.Children.Count; i++)
        {
            float num = this.bone.Children[i].LocalTranslation.Length();
            count++;
            val += num;
            min = System.Math.Min(min, num);
        }
        if (this.GetRootBone().Parent != null)
        {
            float num2 = this.GetRootBone().LocalTranslation.Length();
            count++;
            val += num2;
            min = System.Math.Min(min, num2);
        }
        // A joint with no children and no parent gets infinity here, so it falls through to the
        // 0.02 cap.
        float val2 = (count > 0) ? (val / count) : float.PositiveInfinity;
        float val3 = (count > 0) ? min : float.PositiveInfinity;
        float cylinderRadius = 0.02f;
        float num3 = System.Math.Max(System.Math.Min(cylinderRadius, System.Math.Min(0.375f * val2, 0.5f * val3)), 0.375f * cylinderRadius);
        this.rootMarker.markerSize = num3;
        foreach (BoneRenderer.BoneJointNode item in this.parts.OfType<BoneRenderer.BoneJointNode>())
        {
            item.sizeFactor = num3;
        }
    }

    private readonly SkeletonJoint bone;

    private BoneRenderer.RootMarker rootMarker;

    /// <summary>
    /// Holds the diamonds first and the root marker last; ApplyDefaults rebuilds it and
    /// ReleaseResources empties it.
    /// </summary>
    private readonly List<RenderableBase> parts = new List<RenderableBase>();

    private bool colorsDirty;

    private float scale = 1f;

    private bool isHighlighted;

    private readonly Color restColor;

    private readonly Color poseColor;

    private readonly Color symmetryColor;

    /// <summary>
    /// Draws one child bone as a diamond running along the child's local translation, scaled in
    /// width by sizeFactor.
    /// </summary>
    private sealed class BoneJointNode : RenderableBase
    {
        /// <summary>
        /// Replaces the diamond on each call, so it picks up the current startColor and endColor.
        /// </summary>
        public override void ApplyDefaults(Scene2 context)
        {
            if (this.diamond != null)
            {
                this.diamond.Dispose();
            }
            this.diamond = new DiamondPrimitive(this.startColor, this.endColor);
            this.diamond.ApplyDefaults(context);
        }

        /// <summary>
        /// The rest color becomes the start color and the pose color becomes the end color.
        /// </summary>
        public BoneJointNode(SkeletonJoint boneData, Color restColor, Color poseColor)
        {
            this.bone = boneData;
            this.startColor = restColor;
            this.endColor = poseColor;
        }

        protected override void ReleaseResources()
        {
            if (this.diamond != null)
            {
                this.diamond.Dispose();
            }
            base.ReleaseResources();
        }

        /// <summary>
        /// Scales the diamond, then rotates its center-offset axis onto the translation. Width is
        /// sizeFactor / 0.02 times the inverse coordinate scale, and length is the translation
        /// length / 0.01. Example: sizeFactor 0.02, coordinate scale 1 and a length of 0.3 give a
        /// scaling of (1, 30, 1).
        /// </summary>
        private Matrix GetLocalMatrix()
        {
            float num = 1f / this.bone.Character.CoordinateSystemScale;
            Vector3 vector = this.bone.LocalTranslation;
            return Matrix.Scaling(num * this.sizeFactor / 0.02f, vector.Length() / 0.01f, num * this.sizeFactor / 0.02f) * VectorAngles.RotationMatrixBetween(DiamondPrimitive.GetCenterOffset(), vector);
        }

        /// <summary>
        /// Copies visibility, tint and opacity to the diamond. The local matrix comes first in the
        /// product, so the bone shape is placed before the owner's world transform.
        /// </summary>
        public override void Prepare(Scene2 context)
        {
            if (this.enabled)
            {
                this.diamond.Visible = this.Visible;
                this.diamond.Tint = this.Tint;
                this.diamond.SetOpacity(this.GetOpacity());
                this.diamond.SetWorldMatrix(this.GetLocalMatrix() * this.GetWorldMatrix());
                this.diamond.Prepare(context);
            }
        }

        /// <summary>
        /// Draws the diamond 1.5 times wider across under the given pick identity.
        /// </summary>
        public override void Render(Scene2 context, Vector4 identity)
        {
            if (this.enabled)
            {
                this.diamond.SetWorldMatrix(Matrix.Scaling(1.5f, 1f, 1.5f) * this.GetLocalMatrix() * this.GetWorldMatrix());
                this.diamond.Render(context, identity);
            }
        }

        /// <summary>
        /// When rendered alone, the node registers itself for picking.
        /// </summary>
        public override void Render(Scene2 context)
        {
            this.Render(context, context.RegisterPickable(this));
        }

        public Color startColor;

        public Color endColor;

        public float sizeFactor = 0.02f;

        private readonly SkeletonJoint bone;

        private DiamondPrimitive diamond;

        private readonly bool enabled = true;
    }

    /// <summary>
    /// Each Render and Prepare multiplies a scaling onto the current world matrix, so the owner
    /// sets the world matrix before every call to keep the scaling from compounding.
    /// </summary>
    private sealed class RootMarker : ModelNode
    {
        public override void Render(Scene2 context, Vector4 identity)
        {
            this.SetWorldMatrix(Matrix.Scaling(this.markerSize * this.markerScale * 1.5f) * this.GetWorldMatrix());
            base.Render(context, identity);
        }

        public override void Prepare(Scene2 context)
        {
            this.SetWorldMatrix(Matrix.Scaling(this.markerSize * this.markerScale) * this.GetWorldMatrix());
            base.Prepare(context);
        }

        public RootMarker() : base(LookupKeys.ShaderKeys.LookupKey3)
        {
            this.Tint = ColorPalettes.TriplePalettes[0].GetTertiary();
        }

        /// <summary>
        /// Set by UpdateJointSizes; markerScale is set by UpdateColors.
        /// </summary>
        public float markerSize = 0.02f;

        public float markerScale = 1f;
    }
}
