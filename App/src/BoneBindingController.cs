using System;
using evveTix.CharacterAnimation;
using evveTix.MotionCapture;
using SharpDX;

/// <summary>
/// Lets the user pick a character root or a gyro sensor and move or rotate it through a shared
/// gizmo node. Exactly one IBindingStrategy is active at a time, and it decides what the gizmo
/// drives.
/// </summary>
internal sealed class BoneBindingController : SceneBoundBehavior
{
    private ScaledModelNode m_VisualNodeGroup;

    protected override void OnDocumentChanged()
    {
        m_VisualNodeGroup = ScaledModelNode.Create(GetScene());
        m_VisualNodeGroup.SetVisible(false);

        // The gizmo is inserted at component index 1 and stays hidden until a binding attaches and
        // makes it visible.
        GetScene().InsertComponent(1, m_VisualNodeGroup);
    }

    public override void Attach()
    {
        base.Attach();
        m_WorkObject3DSetter = new CharacterBinding(GetScene().Character3D);
        m_WorkObject3DSetter.Attach(m_VisualNodeGroup, GetScene());
        // Attach starts bound to the scene's current character and selects its root, so the gizmo
        // appears right away.
        GetScene().SelectedBone = GetScene().Character3D.Root;
        GetDocument().End();
    }

    public override void Detach()
    {
        // Detach can run when no binding exists, so the null check keeps teardown from failing.
        // Hover highlight, gyro selection and handles are all reset so nothing stays lit after the
        // behavior leaves.
        if (m_WorkObject3DSetter != null)
        {
            m_WorkObject3DSetter.Detach(m_VisualNodeGroup);
            m_WorkObject3DSetter = null;
        }
        m_HitObj3d = null;
        GetScene().HighlightBone(null, false);
        GetScene().GyroVisualizer.ResetSelection();
        m_VisualNodeGroup.ResetHandles();
        m_VisualNodeGroup.SetVisible(false);
        GetDocument().End();
        base.Detach();
    }

    protected override void OnSelectionChanged()
    {
        base.OnSelectionChanged();

        // Only a character root can be the selection. A non-root bone on a valid character is
        // redirected to its root, and that assignment fires this handler again, which then reaches
        // the last branch.
        Character3D c3d = GetScene().SelectedBone == null ? null : GetScene().SelectedBone.Character;
        if (c3d == null || GetScene().IndexOfCharacter3D(c3d) < 0)//较对是否为有效 c3d对象，及 是否在MainWindow.Character3D列表中
        {
            InitBasisDraging(null, null);
        }
        else if (GetScene().SelectedBone != c3d.Root)
        {
            GetScene().SelectedBone = c3d.Root;
        }
        else
        {
            InitBasisDraging(c3d, null);
        }
    }

    public override bool CanRemoveItem(OverlayRules args)
    {
        RenderableBase handle;
        Character3D c3d;
        GyroSensor gyro;
        RenderableBase mpObj = MyHitTest(args, out handle, out c3d, out gyro);

        // A hit on something that is neither a handle owner nor a gyro is not consumed, so other
        // behaviors can handle the click.
        if (mpObj != null && c3d == null && gyro == null)
            return false;

        bool ret = InitBasisDraging(c3d, gyro);

        // Clicking empty space clears the selection. Clicking a character selects its root. A gyro
        // hit leaves the bone selection unchanged.
        if (mpObj == null)
            GetScene().SelectedBone = null;
        else if (c3d != null)
            GetScene().SelectedBone = c3d.Root;

        return ret;
    }

    /// <summary>
    /// Swaps the active binding only when the target actually changes; returns true when a swap
    /// happened. With neither a character nor a gyro, it falls back to NullBinding, which hides the
    /// gizmo, unless nothing is bound already.
    /// </summary>
    bool InitBasisDraging(Character3D c3d, GyroSensor gyro)
    {
        IBindingStrategy workObj = null;
        if (c3d != null)
        {
            if (m_WorkObject3DSetter.GetTarget() != c3d)
                workObj = new CharacterBinding(c3d);
        }
        else if (gyro != null)
        {
            if (m_WorkObject3DSetter.GetTarget() != gyro)
                workObj = new GyroBinding(gyro);
        }
        else if (c3d == null && gyro == null && m_WorkObject3DSetter.GetTarget() != null)
            workObj = NullBinding.Instance;

        if (workObj != null)
        {
            // The old binding must detach before the new one attaches, so the node's position
            // source is cleared before being replaced.
            m_WorkObject3DSetter.Detach(m_VisualNodeGroup);
            m_WorkObject3DSetter = workObj;
            m_WorkObject3DSetter.Attach(m_VisualNodeGroup, GetScene());
            GetDocument().End();
            return true;
        }
        else
            return false;
    }

    public override bool CanAcceptItem(OverlayRules args)
    {
        if (args.CanActivate())
        {
            RenderableBase handle = HitTestHandle(args);
            // The renderer handle is the rotation ring. Any other handle is a translation axis.
            if (ReferenceEquals(handle, m_VisualNodeGroup.GetRenderer()))
            {
                m_MouseLeftDownPoint = args.GetOffset();
                // Captures the starting orientation into m_Qtn. Each later drag composes the
                // dragger's delta onto it instead of accumulating per-frame deltas.
                m_WorkObject3DSetter.ComputeRotation(m_VisualNodeGroup.GetRenderer(), m_MouseLeftDownPoint, out m_Qtn);
                GetDocument().SetVisible(true);
                m_IsRotatingSelectedObj = true;
                GetDocument().End();
                return true;
            }
            if (handle != null)
            {
                m_MouseLeftDownPoint = args.GetOffset();
                // The node's axis is a per-component mask that limits movement to the picked
                // handle's axis.
                m_InitOffset = m_VisualNodeGroup.axis;
                m_WorkObject3DSetter.GetOffset(out m_InitTranslation);
                m_DragOffset = Vector3.Zero;
                GetDocument().SetVisible(true);
                m_IsMovingSelectedObj = true;
                GetDocument().End();
                return true;
            }
        }
        return false;
    }

    Vector2 m_MouseLeftDownPoint;
    Vector3 m_DragOffset;
    Vector3 m_InitOffset;
    private IBindingStrategy m_WorkObject3DSetter;
    Boolean m_IsMovingSelectedObj = false;
    Quaternion m_Qtn;
    Vector3 m_InitTranslation;
    bool m_IsRotatingSelectedObj = false;

    public override void RemoveItem(OverlayRules args)
    {
        if (m_IsMovingSelectedObj)
        {
            // Screen-space drag is the mouse offset from the press point, with Z left at 0. For
            // example, a press at (100,50) and a current point of (110,45) give (10,-5). That
            // offset is added to the projected start point, unprojected, and masked by the axis,
            // so the object moves only along the chosen axis.
            var mouseMovedDt = m_MouseLeftDownPoint - args.GetOffset();
            m_DragOffset.X = -mouseMovedDt.X;
            m_DragOffset.Y = -mouseMovedDt.Y;
            m_DragOffset.Z = 0;

            var tmp2 = GetScene().Project(m_InitTranslation);
            tmp2 = tmp2 + m_DragOffset;
            Vector3 translationOffset = (GetScene().Unproject(tmp2) - m_InitTranslation) * m_InitOffset;

            // SetTranslation and SetRotation return true only when the scene needs an explicit
            // redraw. The character bindings raise OnCurrentPoseChanged and return false instead.
            if (m_WorkObject3DSetter.SetTranslation(m_InitTranslation + translationOffset))
                GetDocument().End();
        }
        if (m_IsRotatingSelectedObj)
        {
            Quaternion qtn = m_VisualNodeGroup.GetRenderer().UpdateRotation(args.GetOffset()) * m_Qtn;

            if (m_WorkObject3DSetter.SetRotation(qtn))
                GetDocument().End();
        }
        // Hover feedback runs only while idle, not blocked, and in edit mode. Handle hits take
        // precedence over characters, and characters over gyros.
        if ((!m_IsMovingSelectedObj) && (!m_IsRotatingSelectedObj) && !args.IsBlocked() && GetScene().IsInEditMode)
        {
            RenderableBase handle;
            Character3D c3d;
            GyroSensor gyro;
            MyHitTest(args, out handle, out c3d, out gyro);
            object obj3d = handle ?? c3d ?? (object)gyro;
            if (obj3d != m_HitObj3d)
            {
                // Each kind of highlight is cleared only when the previous hover target was of
                // that kind and is no longer hit.
                if (m_HitObj3d is RenderableBase && handle == null)
                    m_VisualNodeGroup.ResetHandles();
                if (m_HitObj3d is Character3D && c3d == null)
                    GetScene().HighlightBone(null, false);
                else if (c3d != null)
                    GetScene().HighlightBone(c3d.Root, false);

                if (m_HitObj3d is GyroSensor && gyro == null)
                    GetScene().GyroVisualizer.ResetSelection();
                m_HitObj3d = obj3d;
                GetDocument().End();
            }
        }
    }

    public override void AddItem(OverlayRules args)
    {
        // Resets drag state and releases mouse capture only if a drag actually started. A release
        // without a prior drag is ignored.
        if (m_IsMovingSelectedObj || m_IsRotatingSelectedObj)
        {
            m_Qtn = Quaternion.Identity;
            m_InitTranslation = Vector3.Zero;
            m_DragOffset = Vector3.Zero;
            GetDocument().SetVisible(false);
            m_VisualNodeGroup.ResetHandles();
            GetDocument().Close();
            m_IsMovingSelectedObj = false;
            m_IsRotatingSelectedObj = false;
        }
    }

    public override bool HandleMouseWheel(OverlayRules args)
    {
        return false;
    }

    Object m_HitObj3d;

    private RenderableBase HitTestHandle(OverlayRules args)
    {
        RenderableBase handle;
        Character3D c3d;
        GyroSensor gyro;
        MyHitTest(args, out handle, out c3d, out gyro);
        return handle;
    }

    /// <summary>
    /// 左键点击测试
    /// </summary>
    private RenderableBase MyHitTest(OverlayRules args, out RenderableBase handle, out Character3D c3d, out GyroSensor gyro)
    {
        handle = null;
        c3d = null;
        gyro = null;
        // Character visualizers are disabled during the first pick so their geometry cannot hide
        // the gizmo handles. They are re-enabled immediately afterwards.
        GetScene().CharacterArrayVisualizer.SetAllFlagged(false);
        GetScene().TargetCharacterArrayVisualizer.SetAllEnabled(false);
        RenderableBase mpObj = GetScene().Pick(args.GetOffset());
        GetScene().CharacterArrayVisualizer.SetAllFlagged(true);
        GetScene().TargetCharacterArrayVisualizer.SetAllEnabled(true);

        if (m_VisualNodeGroup.TrySelectHandle(mpObj))
        {
            handle = mpObj;
            return mpObj;
        }

        // Gyro geometry is enabled only for the second pick, so gyros are hit-tested separately
        // from handles and bones.
        GetScene().GyroVisualizer.SetAnimated(true);
        mpObj = GetScene().Pick(args.GetOffset());
        GetScene().GyroVisualizer.SetAnimated(false);
        gyro = GetScene().GyroVisualizer.FindSensor(mpObj);
        if (gyro == null)
        {
            BoneVisual hitObj3D = mpObj as BoneVisual;
            if (hitObj3D != null)
            {
                // Bones of characters not listed in the scene are ignored, so c3d is left null for
                // them.
                if (GetScene().IndexOfCharacter3D(hitObj3D.GetBone().Character) >= 0)
                    c3d = hitObj3D.GetBone().Character;
            }
        }
        return mpObj;
    }

    /// <summary>
    /// The rotation dragger needs a rotation source for a gyro. It uses the gyro's raw-to-world
    /// orientation with no parent rotation and pivots at the gyro's position.
    /// </summary>
    private sealed class GyroTransformSource : RotationDragger.IRotationSource
    {
        private readonly GyroSensor m_Gyro;

        public GyroTransformSource(GyroSensor gyro)
        {
            m_Gyro = gyro;
        }

        public Quaternion GetBaseRotation()
        {
            return m_Gyro.RawToWorld;
        }

        public Quaternion GetParentRotation()
        {
            return Quaternion.Identity;
        }

        public Vector3 GetPivotPosition()
        {
            return m_Gyro.Transform.TranslationVector;
        }
    }

    private sealed class CharacterBinding : IBindingStrategy
    {
        private readonly Character3D m_Character;

        public CharacterBinding(Character3D character)
        {
            m_Character = character;
        }

        public object GetTarget()
        {
            return m_Character;
        }

        public void Attach(ScaledModelNode node, CharacterViewport viewport)
        {
            node.SetVisible(true);
            node.SetHighlighted(true);
            node.SetSize(1f);
            node.SetThickness(1.3f);
            node.SetScale(0.7f);
            // The gizmo follows the root's offset from the T-pose, and SetTranslation adds that
            // T-pose translation back. This keeps GetOffset and SetTranslation in the same space.
            node.SetPositionSource(() => m_Character.CurrentPose.Translation - m_Character.TPose.Translation);
        }

        public void Detach(ScaledModelNode node)
        {
            node.SetPositionSource(null);
        }

        public void ComputeRotation(RotationDragger dragger, Vector2 point, out Quaternion rotation)
        {
            rotation = m_Character.CurrentPose.Rotations[m_Character.Root.GetDepth()];
            // The dragger offset cancels the T-pose translation so the rotation pivots where the
            // gizmo is drawn.
            dragger.offset = -m_Character.TPose.Translation;
            Vector3 axis = Vector3.Transform(Vector3.UnitY, Quaternion.Invert(rotation));
            dragger.BeginDrag(m_Character.Root, axis, point);
        }

        public bool SetRotation(Quaternion rotation)
        {
            m_Character.CurrentPose.Rotations[m_Character.Root.GetDepth()] = rotation;
            m_Character.OnCurrentPoseChanged();
            return false;
        }

        public void GetOffset(out Vector3 offset)
        {
            offset = m_Character.CurrentPose.Translation - m_Character.TPose.Translation;
        }

        public bool SetTranslation(Vector3 translation)
        {
            m_Character.CurrentPose.Translation = translation + m_Character.TPose.Translation;
            m_Character.OnCurrentPoseChanged();
            return false;
        }
    }

    private sealed class NullBinding : IBindingStrategy
    {
        public static readonly NullBinding Instance = new NullBinding();

        public object GetTarget()
        {
            return null;
        }

        public void Attach(ScaledModelNode node, CharacterViewport viewport)
        {
            node.SetVisible(false);
        }

        public void Detach(ScaledModelNode node)
        {
        }

        public void ComputeRotation(RotationDragger dragger, Vector2 point, out Quaternion rotation)
        {
            // With no target the rotation is never applied, because SetRotation ignores it.
            rotation = Quaternion.Zero;
        }

        public bool SetRotation(Quaternion rotation)
        {
            return false;
        }

        public void GetOffset(out Vector3 offset)
        {
            offset = Vector3.Zero;
        }

        public bool SetTranslation(Vector3 translation)
        {
            return false;
        }
    }

    private sealed class GyroBinding : IBindingStrategy
    {
        private readonly GyroSensor m_Gyro;

        public GyroBinding(GyroSensor gyro)
        {
            m_Gyro = gyro;
        }

        public object GetTarget()
        {
            return m_Gyro;
        }

        public void Attach(ScaledModelNode node, CharacterViewport viewport)
        {
            node.SetVisible(true);
            node.SetHighlighted(false);
            node.SetThickness(1f);
            node.SetScale(0.5f);
            node.SetPositionSource(() => m_Gyro.Transform.TranslationVector);
        }

        public void Detach(ScaledModelNode node)
        {
            node.SetPositionSource(null);
        }

        public void ComputeRotation(RotationDragger dragger, Vector2 point, out Quaternion rotation)
        {
            rotation = m_Gyro.RawToWorld;
            dragger.offset = Vector3.Zero;
            dragger.BeginDrag(new GyroTransformSource(m_Gyro), Vector3.UnitY, point);
        }

        public bool SetRotation(Quaternion rotation)
        {
            m_Gyro.SetWorldOrientation(rotation);
            return true;
        }

        public void GetOffset(out Vector3 offset)
        {
            offset = m_Gyro.Transform.TranslationVector;
        }

        public bool SetTranslation(Vector3 translation)
        {
            // The gyro takes a relative translation, so the delta from its current position is
            // passed.
            m_Gyro.AddTranslation(translation - m_Gyro.Transform.TranslationVector);
            return true;
        }
    }

    private interface IBindingStrategy
    {
        object GetTarget();
        void Attach(ScaledModelNode node, CharacterViewport viewport);
        void Detach(ScaledModelNode node);
        void ComputeRotation(RotationDragger dragger, Vector2 point, out Quaternion rotation);
        bool SetRotation(Quaternion rotation);
        void GetOffset(out Vector3 offset);
        bool SetTranslation(Vector3 translation);
    }
}
