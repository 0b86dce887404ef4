/*
 * Draws one skeleton bone as a set of child renderables: a diamond-shaped segment toward each
 * child bone, a joint marker at the bone's origin, a mass view, and a single capsule renderer
 * reused for every collision shape. ApplyDefaults builds these pieces and must run before Prepare
 * or Render. Each of those passes first resizes the joint and segments from the current bone
 * offsets and rebuilds segment colors if the limit scale changed. Both passes stamp the bone's
 * world matrix onto every piece before drawing it. Selection in a CharacterViewport or
 * IsHighlighted switches the tints to accent colors.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using evveTix.CharacterAnimation;

using SharpDX;

public sealed class BoneVisual : RenderableBase, IResultSink
{
    private readonly Bone3D _bone;
    private JointVisual _pivotPointVisual;
    private MassObjectView _transformSystem;
    /// <summary>
    /// One renderer shared by every collision object of the bone; Prepare and Render swap its
    /// Capsule per object instead of keeping one renderer each.
    /// </summary>
    private CapsuleRenderer _collision;
    /// <summary>
    /// Set by SetLimitScale when the value changes and cleared by EnsureUpToDate after the segment
    /// diamonds are rebuilt with faded colors.
    /// </summary>
    private bool _colorChanged;
    private bool _showLimits;

    /// <summary>
    /// Filled by ApplyDefaults in order: one segment per child bone, then the joint, then the mass
    /// view. The collision renderer is kept outside this list.
    /// </summary>
    private readonly List<RenderableBase> _proofGizmos = new();
    public bool ShowCollisions = true;
    public bool ShowMass = true;
    private readonly Color _lineColorLocked;
    private readonly Color _lineColorUnlocked;
    private readonly Color _collisionColor;

    public BoneVisual(Bone3D bone, Color lineColorLocked, Color lineColorUnlocked, Color collisionColor)
    {
        // Parameter validation
        if (bone == null)
        {
            throw new ArgumentNullException(nameof(bone));
        }

        _bone = bone;
        _collisionColor = collisionColor;
        _lineColorUnlocked = lineColorUnlocked;
        _lineColorLocked = lineColorLocked;
    }

    public Bone3D GetBone() => _bone;


    public bool ShowLimits
    {
        get => _showLimits;
        set { }
    }

    /// <summary>
    /// Value returned by GetLimitScale and used as the fade factor for segment and joint colors.
    /// </summary>
    private float _thickness = 1.0f;
    public float GetLimitScale() => _thickness;
    public void SetLimitScale(float p)
    {
        // Setting the same value leaves the dirty flag clear, so segments are not rebuilt
        // needlessly.
        if (p != _thickness)
        {
            _thickness = p;
            _colorChanged = true;
        }
    }
    public bool IsHighlighted { get; set; } = false;


    /// <summary>
    /// Must run before Prepare or Render, since the joint, mass view and collision renderer are
    /// created only here; calling it again builds a fresh set from the bone's current children.
    /// </summary>
    public override void ApplyDefaults(Scene2 context)
    {
        base.ApplyDefaults(context);
        _proofGizmos.Clear();
        foreach (Bone3D r in _bone.Children)
        {
            BoneSegmentVisual boxs = new(r, _lineColorUnlocked, _lineColorLocked);
            _proofGizmos.Add(boxs);
        }
        _pivotPointVisual = new BoneVisual.JointVisual();
        _proofGizmos.Add(_pivotPointVisual);
        // The previous capsule renderer is disposed first so repeated calls do not leave its
        // resources alive.
        _collision?.Dispose();
        _collision = new CapsuleRenderer();
        _collision.ApplyDefaults(context);
        _transformSystem = new MassObjectView(_bone.MassObject);
        _proofGizmos.Add(_transformSystem);

        // Segments read their colors when their own ApplyDefaults runs here, so colors changed
        // later only take effect through EnsureUpToDate.
        foreach (RenderableBase r in _proofGizmos)
        {
            r.ApplyDefaults(context);
        }
    }
    /// <summary>
    /// Segment colors are baked into the diamond only when BoneSegmentVisual.ApplyDefaults
    /// recreates it, so each segment is rebuilt. Example: SetLimitScale(0.5) makes the next Prepare
    /// or Render fade both line colors by 0.5 and rebuild every segment once.
    /// </summary>
    private void EnsureUpToDate(Scene2 context)
    {
        if (_colorChanged)
        {
            foreach (BoneSegmentVisual boneBodyVisual in _proofGizmos.OfType<BoneSegmentVisual>())
            {
                boneBodyVisual.edgeColor = GraphicsDeviceExtensions.FadeColor(_lineColorLocked, GetLimitScale());
                boneBodyVisual.fillColor = GraphicsDeviceExtensions.FadeColor(_lineColorUnlocked, GetLimitScale());
                boneBodyVisual.ApplyDefaults(context);
            }
            _colorChanged = false;
        }
    }
    /// <summary>
    /// Disposes the pieces, then the shared collision renderer, then the base resources; the list
    /// is emptied so a later ApplyDefaults starts fresh.
    /// </summary>
    protected override void ReleaseResources()
    {
        foreach (RenderableBase? v in _proofGizmos)
        {
            v?.Dispose();
        }
        _proofGizmos.Clear();
        _collision?.Dispose();
        base.ReleaseResources();
    }

    public override string ToString()
    {
        string s = string.Empty;
        if (_bone != null)
        {
            s = " 'BoneName':" + _bone.Name + ";";
        }
        return base.ToString() + s;
    }
    /// <summary>
    /// Sizes and colors are refreshed first so the pick pass matches the visible geometry. Every
    /// piece is drawn with the one pick color registered for this bone, so hitting any piece picks
    /// the bone.
    /// </summary>
    public override void Render(Scene2 context)
    {
        GetLocalTransAndRadius();
        EnsureUpToDate(context);
        var pickColor = context.RegisterPickable(this);
        foreach (RenderableBase r in _proofGizmos)
        {
            r.SetWorldMatrix(GetWorldMatrix());
            // The mass view is drawn only when ShowMass is set; segments and joints always are.
            if (r is MassObjectView && ShowMass)
            {
                r.Render(context, pickColor);
            }
            else if ((r is BoneSegmentVisual) || (r is JointVisual))
            {
                r.Render(context, pickColor);
            }
        }
        // Each collision object is drawn by the same renderer: the capsule is swapped in,
        // visibility follows ShowCollisions for this draw, and is then put back to true.
        for (int i = 0; i < _bone.CollisionObjects.Count; i++)
        {
            _collision.SetWorldMatrix(GetWorldMatrix());
            _collision.Capsule = _bone.CollisionObjects[i];
            _collision.SetVisible(ShowCollisions);
            _collision.Render(context, pickColor);
            _collision.SetVisible(true);
        }
    }
    /// <summary>
    /// Only a CharacterViewport carries a selection, and the bone is matched by reference, so an
    /// equal but separate Bone3D does not count.
    /// </summary>
    private bool IsBoneSelected(Scene2 x)
    {
        if (x is not CharacterViewport viewport)
        {
            return false;
        }
        return ReferenceEquals(this.GetBone(), viewport.SelectedBone);
    }
    /// <summary>
    /// Every piece is reset to white (joints to the faded collision color) and made visible each
    /// frame, so tints from an earlier frame do not carry over.
    /// </summary>
    public override void Prepare(Scene2 context)
    {
        GetLocalTransAndRadius();
        EnsureUpToDate(context);
        bool isSelected = IsBoneSelected(context);
        foreach (RenderableBase r in _proofGizmos)
        {
            // Joints are tinted by the collision color faded by the limit scale and made visible;
            // everything else is reset to white and made visible each frame.
            if (r is JointVisual)
            {
                r.Tint = GraphicsDeviceExtensions.FadeColor(_collisionColor, this.GetLimitScale());
                r.Visible = true;
            }
            else
            {
                r.Tint = SharpDX.Color.White;
                r.Visible = true;
            }
            r.SetWorldMatrix(GetWorldMatrix());
            if ((r is BoneSegmentVisual) || (r is JointVisual))
            {
                r.Prepare(context);
            }
            else if ((r is CapsuleRenderer) && ShowCollisions)
            {
                r.Prepare(context);
            }
        }
        // The mass view is prepared here rather than in the loop above, and only while ShowMass is
        // set.
        if (ShowMass)
        {
            _transformSystem.Prepare(context);
        }

        if (ShowCollisions)
        {
            _collision.SetWorldMatrix(GetWorldMatrix());
            // Selected bones get magenta collision capsules, others white.
            if (isSelected)
            {
                _collision.Tint = ColorPalettes.MagentaAccent;
            }
            else
            {
                _collision.Tint = Color.White;
            }
            for (int i = 0; i < _bone.CollisionObjects.Count; i++)
            {
                _collision.Capsule = _bone.CollisionObjects[i];
                _collision.Prepare(context);
            }
        }
    }
    /// <summary>
    /// Acts only for a highlighted or selected bone. Segments and joints are re-prepared hidden,
    /// with an orange tint when highlighted and magenta otherwise, after a fresh world matrix is
    /// set so joint scaling does not stack.
    /// </summary>
    public void Consume(Scene2 context)
    {
        bool isSelected = IsBoneSelected(context);
        if (IsHighlighted || isSelected)
        {
            foreach (RenderableBase r in _proofGizmos)
            {
                if (r is BoneSegmentVisual || r is JointVisual)
                {
                    r.Visible = false;
                    r.Tint = IsHighlighted ? ColorPalettes.OrangeAccent : ColorPalettes.MagentaAccent;
                    r.SetWorldMatrix(GetWorldMatrix());
                    r.Prepare(context);
                }
            }
        }
    }

#region Complex wireframe visualization

    /// <summary>
    /// Averages the lengths of the children's offsets plus the bone's own offset when it has a
    /// parent, and keeps the shortest. The radius is min(characterHeight, 0.375·average,
    /// 0.5·shortest), floored at 0.375·characterHeight, where characterHeight is 0.012 times the
    /// character's Height, or 0.02 without a character. Example: children at 0.1 and 0.3, own
    /// offset 0.2 and Height 1.7 give average 0.2, shortest 0.1, characterHeight 0.0204 and radius
    /// 0.0204. With no children and no parent, both terms are infinite and the radius is
    /// characterHeight.
    /// </summary>
    private void GetLocalTransAndRadius()
    {
        int sum = 0;
        float ss = 0;
        float min = float.MaxValue;
        for (int i = 0; i < _bone.Children.Count; i++)
        {
            Vector3 o = _bone.Children[i].Offset;
            float v = o.Length();
            sum++;
            ss += v;
            min = Math.Min(min, v);
        }
        if (GetBone().Parent != null)
        {
            Vector3 o = GetBone().Offset;
            float v = o.Length();
            sum++;
            ss += v;
            min = Math.Min(min, v);
        }
        float average = sum > 0 ? ss / sum : float.PositiveInfinity;
        float minLocal = sum > 0 ? min : float.PositiveInfinity;

        // Adopt a radius for spheres.
        float characterHeight = GetBone().Character != null ? GetBone().Character.Height * 0.012f : 0.02f;
        float sphereRadius = Math.Max(Math.Min(characterHeight, Math.Min(0.375f * average, 0.5f * minLocal)), 0.375f * characterHeight);

        // Requires ApplyDefaults to have created the joint. The same radius becomes every
        // segment's thickness, so joints and segments stay in proportion.
        this._pivotPointVisual.jointScale = sphereRadius;

        foreach (BoneSegmentVisual v in _proofGizmos.OfType<BoneSegmentVisual>())
        {
            v.thickness = sphereRadius;
        }
    }

#endregion

#region Subclasses

    /// <summary>
    /// Draws a diamond from the parent bone's origin along one child's offset; its colors are fixed
    /// when ApplyDefaults builds the diamond.
    /// </summary>
    private sealed class BoneSegmentVisual : RenderableBase
    {
        private readonly Bone3D _bone;
        private DiamondPrimitive _xyzAxis;
        public Color fillColor;
        public Color edgeColor;

        private readonly bool _showBone = true;
        public float thickness = 0.02f;

        public BoneSegmentVisual(Bone3D bone, Color lineColorUnlocked, Color lineColorLocked)
        {
            _bone = bone;
            this.fillColor = lineColorUnlocked;
            this.edgeColor = lineColorLocked;
        }
        public override void ApplyDefaults(Scene2 context)
        {
            _xyzAxis?.Dispose();
            _xyzAxis = new DiamondPrimitive(fillColor, edgeColor);
            _xyzAxis.ApplyDefaults(context);
        }
        protected override void ReleaseResources()
        {
            if (_xyzAxis != null)
            {
                _xyzAxis.Dispose();
            }
            base.ReleaseResources();
        }
        /// <summary>
        /// Stretches the diamond along Y by the offset length divided by 0.01 and widens it by
        /// thickness divided by 0.02, then rotates its center-offset direction onto the offset.
        /// Example: offset length 0.25 and thickness 0.01 give scales 0.5, 25 and 0.5.
        /// </summary>
        private Matrix MagicScaleTransform()
        {
            Vector3 axis = _bone.Offset;
            // Orders rotation after scale, i.e, resulting transformation scales then rotates
            var rotation = VectorAngles.RotationMatrixBetween(DiamondPrimitive.GetCenterOffset(), axis);
            float scale = axis.Length() / 0.01f;
            float lateralScale = thickness / 0.02f;
            return Matrix.Scaling(lateralScale, scale, lateralScale) * rotation;
        }
        /// <summary>
        /// Copies this wrapper's visibility, tint and opacity onto the diamond, since BoneVisual
        /// sets those on the wrapper.
        /// </summary>
        public override void Prepare(Scene2 context)
        {
            if (_showBone)
            {
                _xyzAxis.Visible = Visible;
                _xyzAxis.Tint = Tint;
                _xyzAxis.SetOpacity(GetOpacity());
                _xyzAxis.SetWorldMatrix(MagicScaleTransform() * GetWorldMatrix());
                _xyzAxis.Prepare(context);
            }
        }
        public override void Render(Scene2 context, SharpDX.Vector4 depthView)
        {
            if (!_showBone)
            {
                return;
            }

            // The pick pass draws the diamond 1.5 times wider on X and Z than Prepare does, on top
            // of the same bone transform.
            _xyzAxis.SetWorldMatrix(Matrix.Scaling(1.5f, 1f, 1.5f) * MagicScaleTransform() * GetWorldMatrix());
            _xyzAxis.Render(context, depthView);
        }
        public override void Render(Scene2 context)
        {
            this.Render(context, context.RegisterPickable(this));
        }
    }

    /// <summary>
    /// Joint marker whose Prepare and Render prepend a uniform scale to the current world matrix,
    /// so the caller must set a fresh world matrix before each call or the scale compounds. Render
    /// uses 1.5 times jointScale.
    /// </summary>
    private sealed class JointVisual : ModelNode
    {
        public float jointScale = 0.02f;

        public JointVisual() : base(LookupKeys.ShaderKeys.LookupKey3)
        {
            // Default tint, overwritten by BoneVisual.Prepare and Consume.
            Tint = ColorPalettes.TriplePalettes[0].GetTertiary();
        }

        public override void Render(Scene2 context, SharpDX.Vector4 depthView)
        {
            SetWorldMatrix(Matrix.Scaling(jointScale * 1.5f) * GetWorldMatrix());
            base.Render(context, depthView);
        }

        public override void Prepare(Scene2 context)
        {
            SetWorldMatrix(Matrix.Scaling(jointScale) * GetWorldMatrix());
            base.Prepare(context);
        }
    }

#endregion
}
