internal sealed partial class BoneRotationTool : SceneBoundBehavior
{
    /// <summary>
    /// Screen offset where the current drag began; ComputeDragRotation measures every later pointer
    /// position from it, and RotationDragger.BeginDrag receives it as its start point.
    /// </summary>
    private SharpDX.Vector2 dragStartPosition;
    /// <summary>
    /// Rotation of the selected bone in each strobe frame, captured at drag start and indexed by
    /// frame number; PropagateToStrobe composes the drag delta onto these stored values rather than
    /// onto the frames' current rotations.
    /// </summary>
    private SharpDX.Quaternion[] strobeRotations;
    /// <summary>
    /// Set by CanAcceptItem and cleared by AddItem; RemoveItem uses it to choose between rotating
    /// the bone and tracking hover.
    /// </summary>
    private bool isDragging;
    /// <summary>
    /// Copied from gizmo.ActiveAxis at drag start; an exact value of Vector3.One sends RemoveItem
    /// down the free-rotation path, and any other value sends it through the RotationDragger.
    /// </summary>
    private SharpDX.Vector3 dragAxis;
    private RenderableBase activeHandle;
    private RenderableBase hoveredItem;
    private SharpDX.Matrix initialTransform;
    /// <summary>
    /// Rotation relative to initialRotation, not an absolute bone rotation; it is recomputed from
    /// the drag start on every move, so errors do not accumulate across moves.
    /// </summary>
    private SharpDX.Quaternion dragRotation = SharpDX.Quaternion.Identity;
    /// <summary>
    /// Local rotation of the selected bone when the drag began; every applied rotation is composed
    /// as delta * initialRotation, so each move replaces the previous one instead of adding to it.
    /// </summary>
    private SharpDX.Quaternion initialRotation = SharpDX.Quaternion.Identity;
    /// <summary>
    /// When false, ApplyRotation and PropagateToStrobe write the composed rotation without bend
    /// limiting or joint constraint.
    /// </summary>
    public bool applyJointLimits = true;
    /// <summary>
    /// Created in OnDocumentChanged; Attach, Detach, OnSelectionChanged and the input handlers all
    /// dereference it, so OnDocumentChanged must run before any of them.
    /// </summary>
    private TransformGizmo2 gizmo;

    public BoneRotationTool() {
    }

    protected override void OnDocumentChanged() {
        gizmo = TransformGizmo2.Create(GetScene());
        gizmo.IsVisible = false;
        // Count - 2 places the gizmo ahead of the scene's last two components rather than at the
        // end of the list.
        GetScene().InsertComponent(GetScene().Count - 2, gizmo);
    }

    public override void Attach() {
        base.Attach();
        // A selected bone that this tool does not own is replaced by the character root, so the
        // gizmo shown below always has a bone to act on.
        if (!IsSelectedBoneOwned()) {
            GetScene().SelectedBone = GetCharacter().Root;
        }
        gizmo.IsVisible = true;
        GetDocument().End();
    }

    public override void Detach() {
        // Hover state, handle colours and bone highlight are cleared before base.Detach, so
        // nothing stays highlighted while the tool is inactive.
        hoveredItem = null;
        gizmo.ResetHandleColors();
        gizmo.IsVisible = false;
        GetScene().HighlightBone(null, false);
        GetDocument().End();
        base.Detach();
    }

    protected override void OnSelectionChanged() {
        bool owned = IsSelectedBoneOwned();
        // Comparing first means GetDocument().End() runs only when visibility actually flips, not
        // on every selection change.
        if (gizmo.IsVisible != owned) {
            gizmo.IsVisible = owned;
            GetDocument().End();
        }
    }

    /// <summary>
    /// Starts a drag only when the pointer can activate and HitTest reports a gizmo handle; a click
    /// on a bone or on empty space returns false here and is handled by CanRemoveItem.
    /// </summary>
    public override bool CanAcceptItem(OverlayRules input) {
        if (input.CanActivate()) {
            RenderableBase handle = FindHandle(input);
            if (handle != null) {
                activeHandle = handle;
                evveTix.CharacterAnimation.Bone3D bone = GetScene().SelectedBone;
                // Pose rotations are indexed by bone depth; ApplyRotation and the strobe code
                // write back through the same index, so this value is the baseline that every drag
                // delta is composed onto.
                initialRotation = GetCharacter().CurrentPose.Rotations[bone.GetDepth()];
                CaptureStrobeRotations();
                initialTransform = bone.GetAbsoluteTransform();
                // Starting from identity means that a click without any pointer movement leaves
                // the pose unchanged.
                dragRotation = SharpDX.Quaternion.Identity;
                GetDocument().SetVisible(true);
                dragStartPosition = input.GetOffset();
                isDragging = true;
                dragAxis = gizmo.ActiveAxis;
                // Only RotationDragger handles receive BeginDrag; RemoveItem's per-axis branch
                // later casts activeHandle to RotationDragger.
                RotationDragger dragger = handle as RotationDragger;
                if (dragger != null) {
                    dragger.BeginDrag(bone, gizmo.ActiveAxis, dragStartPosition);
                }
                GetDocument().End();
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Selection click: a pick that hits nothing clears the selection, a bone of a character in the
    /// scene becomes selected, and anything else (a gizmo handle, or a bone that HitTest discarded)
    /// returns false.
    /// </summary>
    public override bool CanRemoveItem(OverlayRules input) {
        if (!input.CanActivate()) {
            return false;
        }
        RenderableBase handle;
        BoneVisual boneVisual;
        if (HitTest(input, out handle, out boneVisual) == null) {
            GetScene().SelectedBone = null;
            return true;
        }
        if (boneVisual != null) {
            GetScene().SelectedBone = boneVisual.GetBone();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Clamps to [-limit, limit]; for example, value 4 with limit 3 gives 3, and value -4 gives -3.
    /// </summary>
    private static float ClampSymmetric(float value, float limit) {
        return SharpDX.MathUtil.Clamp(value, -limit, limit);
    }

    /// <summary>
    /// Free rotation: the length of the axis from GetRotationAxis is read as degrees. A 30-unit
    /// drag that is perpendicular to the view ray gives a length of 30, so the angle is 30° ≈ 0.524
    /// rad. The angle is then kept just short of ±π by FlipTolerance.
    /// </summary>
    private SharpDX.Quaternion ComputeDragRotation(SharpDX.Vector2 start, SharpDX.Vector2 end) {
        SharpDX.Vector3 axis = GetRotationAxis(start, end);
        float length = axis.Length();
        float angle = SharpDX.MathUtil.DegreesToRadians(length);
        angle = ClampSymmetric(angle, 3.1415927f - VectorAngles.FlipTolerance);
        axis.Normalize();
        SharpDX.Quaternion rotation;
        // Drags shorter than Epsilon return identity, whatever the normalized axis came out as.
        if (length < VectorAngles.Epsilon) {
            rotation = SharpDX.Quaternion.Identity;
        } else {
            rotation = SharpDX.Quaternion.RotationAxis(axis, angle);
        }
        // Normalizing keeps the quaternion at unit length, which the composition in ApplyRotation
        // relies on.
        rotation.Normalize();
        return rotation;
    }

    /// <summary>
    /// Unprojects the same screen point at depth 0 and at depth 1 and returns the unit direction
    /// from near to far, which is the camera ray through that pixel.
    /// </summary>
    private SharpDX.Vector3 GetViewRay(SharpDX.Vector2 position) {
        SharpDX.Vector3 near = new SharpDX.Vector3(position, 0f);
        SharpDX.Vector3 far = new SharpDX.Vector3(position, 1f);
        near = GetScene().Unproject(near);
        far = GetScene().Unproject(far);
        return SharpDX.Vector3.Normalize(far - near);
    }

    /// <summary>
    /// Both screen points are unprojected at depth 0.5, and the result is their world-space
    /// difference.
    /// </summary>
    private SharpDX.Vector3 GetWorldDelta(SharpDX.Vector2 start, SharpDX.Vector2 end, float depth) {
        SharpDX.Vector3 startWorld = GetScene().Unproject(new SharpDX.Vector3(start, 0.5f));
        return GetScene().Unproject(new SharpDX.Vector3(end, 0.5f)) - startWorld;
    }

    /// <summary>
    /// Returns the rotation axis in the parent bone's space, scaled by the angle. The world drag
    /// direction is rescaled to the screen drag length and crossed with the view ray, so its length
    /// is screenLength × sin(angle between them). The result is zero when the world delta is
    /// shorter than Epsilon.
    /// </summary>
    private SharpDX.Vector3 GetRotationAxis(SharpDX.Vector2 start, SharpDX.Vector2 end) {
        SharpDX.Vector3 delta = GetWorldDelta(start, end, 0f);
        if (delta.Length() < VectorAngles.Epsilon) {
            return SharpDX.Vector3.Zero;
        }
        delta.Normalize();
        SharpDX.Vector2 screenDelta = end - start;
        delta = delta * screenDelta.Length();
        SharpDX.Vector3 viewRay = GetViewRay(start);
        SharpDX.Vector3 axis = SharpDX.Vector3.Cross(delta, viewRay);
        SharpDX.Matrix parentTransform = SharpDX.Matrix.Identity;
        if (GetScene().SelectedBone != null && GetScene().SelectedBone.Parent != null) {
            parentTransform = GetScene().SelectedBone.Parent.GetAbsoluteTransform();
            // Dropping the translation leaves only the parent's rotation and scale to be inverted;
            // with no selection, or for a root bone, the identity keeps the axis in world space.
            parentTransform.TranslationVector = new SharpDX.Vector3(0f, 0f, 0f);
        }
        return SharpDX.Vector3.TransformNormal(axis, SharpDX.Matrix.Invert(parentTransform));
    }

    /// <summary>
    /// Computes the full rotation angle as 2·acos(w), with a result in [0, 2π]. W is clamped first
    /// so that a rounding value such as 1.0000001 cannot make Acos return NaN. For example, w =
    /// 0.7071 gives π/2.
    /// </summary>
    private static float GetAngle(SharpDX.Quaternion rotation) {
        rotation.W = SharpDX.MathUtil.Clamp(rotation.W, -1f, 1f);
        return (float)(2d * System.Math.Acos(rotation.W));
    }

    /// <summary>
    /// Divides xyz by sin(half-angle) = sqrt(1 − w²). For example, a 90° turn about Y, (0, 0.7071,
    /// 0, 0.7071), gives sine 0.7071 and axis (0, 1, 0). Near identity the sine falls below Epsilon
    /// and the X axis is returned instead of dividing by almost zero.
    /// </summary>
    private static SharpDX.Vector3 GetAxis(SharpDX.Quaternion rotation) {
        rotation.W = SharpDX.MathUtil.Clamp(rotation.W, -1f, 1f);
        float sine = (float)System.Math.Sqrt((double)(1f - rotation.W * rotation.W));
        SharpDX.Vector3 axis = new SharpDX.Vector3(rotation.X, rotation.Y, rotation.Z);
        if (sine > VectorAngles.Epsilon) {
            axis /= sine;
        } else {
            axis = new SharpDX.Vector3(1f, 0f, 0f);
        }
        return axis;
    }

    /// <summary>
    /// Rebuilds the quaternion from its own axis with the angle clamped to [-maxAngle, maxAngle];
    /// because GetAngle is never negative, this caps the angle at maxAngle.
    /// </summary>
    private static SharpDX.Quaternion ClampRotationAngle(SharpDX.Quaternion rotation, float maxAngle) {
        rotation.Normalize();
        float angle = GetAngle(rotation);
        angle = SharpDX.MathUtil.Clamp(angle, -maxAngle, maxAngle);
        SharpDX.Quaternion result = SharpDX.Quaternion.RotationAxis(GetAxis(rotation), angle);
        result.Normalize();
        return result;
    }

    /// <summary>
    /// Stops the delta from bending the bone past maxAngle away from the joint's limit axis.
    /// currentAngle is the existing bend between the limit axis and the drag-start bone direction.
    /// It is negated when the delta turns against the bend normal, and the delta angle is cut so
    /// that currentAngle + angle stays within ±maxAngle. Example: currentAngle 2.5 and delta 1.0 in
    /// the same direction give 3.5 &gt; 2.9452431, so the delta becomes 0.4452431.
    /// </summary>
    private SharpDX.Quaternion LimitBendAngle(SharpDX.Quaternion rotation) {
        rotation.Normalize();
        float angle = GetAngle(rotation);
        float currentAngle;
        SharpDX.Vector3 axis = GetAxis(rotation);
        if (angle < 0f) {
            angle = -angle;
            axis = -axis;
        }
        float sign, maxAngle;
        float epsilon = VectorAngles.Epsilon;
        evveTix.CharacterAnimation.Bone3D bone = GetScene().SelectedBone;
        if (bone == null) {
            return rotation;
        }
        // Uses the bone direction in the drag-start pose, not in the current pose, so the limit is
        // judged against the same reference throughout one drag.
        SharpDX.Vector3 boneAxis = SharpDX.Vector3.Transform(bone.Joint.GetDir(), initialRotation);
        SharpDX.Vector3 limitAxis = bone.Joint.GetAxis();
        // A delta axis that matches the limit axis or the bone axis within epsilon is returned
        // unchanged; these tests catch only the same direction, not the opposite one.
        SharpDX.Vector3 difference = limitAxis - axis;
        if (difference.Length() < epsilon) {
            return rotation;
        }
        difference = boneAxis - axis;
        if (difference.Length() < epsilon) {
            return rotation;
        }
        maxAngle = 2.9452431f;
        currentAngle = VectorAngles.AngleBetween(limitAxis, boneAxis);
        SharpDX.Vector3 bendNormal = SharpDX.Vector3.Cross(limitAxis, boneAxis);
        // If the limit axis and the bone axis are parallel, no bend plane exists and the rotation
        // passes unchanged.
        if (bendNormal.Length() < VectorAngles.Epsilon) {
            return rotation;
        }
        bendNormal.Normalize();
        sign = SharpDX.Vector3.Dot(bendNormal, axis);
        if (float.IsNaN(sign) || System.Math.Abs(sign) < epsilon) {
            return rotation;
        }
        // Math.Sign reduces the dot product to ±1, so only the side of the bend plane matters
        // here, not the size of the dot product.
        sign = System.Math.Sign(sign);
        if (sign < 0f) {
            currentAngle *= sign;
        }
        if (currentAngle + angle > maxAngle) {
            angle = maxAngle - currentAngle;
        }
        if (currentAngle + angle < -maxAngle) {
            angle = -maxAngle - currentAngle;
        }
        // The result is rebuilt from the normalized axis and the possibly reduced angle rather
        // than returned as the input quaternion.
        SharpDX.Quaternion result = SharpDX.Quaternion.RotationAxis(axis, angle);
        result.Normalize();
        return result;
    }

    /// <summary>
    /// Used for per-axis handle drags. The move is applied only while the joint cost of the
    /// composed rotation is acceptable: below 1 for SWING_TWIST, and at most 0 for every other
    /// type. Otherwise the pose stays at the last accepted move.
    /// </summary>
    private void ApplyLimitedRotation(SharpDX.Quaternion rotation) {
        evveTix.CharacterAnimation.Bone3D bone = GetScene().SelectedBone;
        if (bone == null) {
            return;
        }
        SharpDX.Quaternion result = rotation * initialRotation;
        // Because && binds tighter than ||, this condition is two alternatives, one per kind of
        // limit type.
        if (GetScene().JointLimitsType == App.Views.JointLimits.JointLimitsType.SWING_TWIST &&
            bone.Joint.ComputeAxisCost(result, GetScene().JointLimitsType) < 1d ||
            GetScene().JointLimitsType != App.Views.JointLimits.JointLimitsType.SWING_TWIST &&
            bone.Joint.ComputeAxisCost(result, GetScene().JointLimitsType) <= 0d) {
            ApplyRotation(rotation);
        }
    }

    /// <summary>
    /// Writes the drag result into the current pose. For a non-root bone with limits on,
    /// non-swing-twist types first bend-limit the delta, then the joint constrains the composed
    /// rotation. The root bone is never constrained, and a NaN delta or an empty selection leaves
    /// the pose untouched.
    /// </summary>
    private void ApplyRotation(SharpDX.Quaternion rotation) {
        if (NaNChecks.IsNaN(rotation)) {
            return;
        }
        evveTix.CharacterAnimation.Bone3D bone = GetScene().SelectedBone;
        if (bone == null) {
            return;
        }
        SharpDX.Quaternion result = rotation * initialRotation;
        if (applyJointLimits) {
            if (bone != GetCharacter().Root) {
                if (GetScene().JointLimitsType != App.Views.JointLimits.JointLimitsType.SWING_TWIST) {
                    rotation = LimitBendAngle(rotation);
                }
                // Recomposed because LimitBendAngle may have shortened the delta.
                result = rotation * initialRotation;
                result = bone.Joint.ConstrainRotation(result, GetScene().JointLimitsType);
            }
        }
        result.Normalize();
        GetCharacter().CurrentPose.Rotations[bone.GetDepth()] = result;
        // The ring tint reports the limit state: the gizmo's guide color when the cost is
        // positive, and the orange accent otherwise.
        if (bone.Joint.ComputeAxisCost(result, GetScene().JointLimitsType) > 0d) {
            gizmo.RotationRing.Tint = gizmo.HandleColor;
        } else {
            gizmo.RotationRing.Tint = ColorPalettes.OrangeAccent;
        }
        // Strobe frames receive the possibly bend-limited delta, not the constrained absolute
        // result, and each frame is then constrained on its own.
        PropagateToStrobe(rotation);
    }

    /// <summary>
    /// While dragging, each pointer move recomputes the whole delta from the drag start and raises
    /// OnCurrentPoseChanged. Otherwise, in edit mode and when the input is not blocked, it only
    /// updates hover feedback.
    /// </summary>
    public override void RemoveItem(OverlayRules input) {
        if (isDragging) {
            if (dragAxis == SharpDX.Vector3.One) {
                dragRotation = ComputeDragRotation(dragStartPosition, input.GetOffset());
                ApplyRotation(dragRotation);
            } else {
                RotationDragger dragger = (RotationDragger)activeHandle;
                dragRotation = dragger.UpdateRotation(input.GetOffset());
                ApplyLimitedRotation(dragRotation);
            }
            GetCharacter().OnCurrentPoseChanged();
            return;
        }
        if (!input.IsBlocked() && GetScene().IsInEditMode) {
            RenderableBase handle;
            BoneVisual boneVisual;
            RenderableBase hit = HitTest(input, out handle, out boneVisual);
            // Feedback and GetDocument().End() run only when the picked item changes, not on every
            // move over the same item.
            if (hit != hoveredItem) {
                if (handle == null) {
                    gizmo.ResetHandleColors();
                }
                if (boneVisual != null) {
                    GetScene().HighlightBone(boneVisual.GetBone(), false);
                } else if (boneVisual == null && hoveredItem is BoneVisual) {
                    GetScene().HighlightBone(null, false);
                }
                hoveredItem = hit;
                GetDocument().End();
            }
        }
    }

    /// <summary>
    /// Sizes the array to the full frame count but fills only BeginFrame..EndFrame, clipped to the
    /// frame count; other entries keep the default quaternion. When Frames is null, strobeRotations
    /// is left as it was.
    /// </summary>
    private void CaptureStrobeRotations() {
        evveTix.CharacterAnimation.Bone3D bone = GetScene().SelectedBone;
        if (bone == null) {
            return;
        }
        evveTix.CharacterAnimation.TimelineClip range = GetScene().Character3DVisualizer.StrobeRange;
        System.Collections.Generic.IReadOnlyList<PoseStore> frames = GetScene().Character3DVisualizer.Frames;
        if (frames != null) {
            strobeRotations = new SharpDX.Quaternion[frames.Count];
            for (int frame = range.BeginFrame; frame <= range.EndFrame && frame < frames.Count; frame++) {
                strobeRotations[frame] = frames[frame].KeyPose1.Rotations[bone.GetDepth()];
            }
        }
    }

    /// <summary>
    /// Starts at BeginFrame + 1, so the first frame of the strobe range is never rewritten, and a
    /// range with EndFrame equal to BeginFrame changes nothing. For example, with range 3..6 and
    /// five frames, only frame 4 is written.
    /// </summary>
    private void PropagateToStrobe(SharpDX.Quaternion rotation) {
        int frame;
        evveTix.CharacterAnimation.Bone3D bone = GetScene().SelectedBone;
        if (bone == null) {
            return;
        }
        evveTix.CharacterAnimation.TimelineClip range = GetScene().Character3DVisualizer.StrobeRange;
        SharpDX.Quaternion result;
        System.Collections.Generic.IReadOnlyList<PoseStore> frames = GetScene().Character3DVisualizer.Frames;
        if (range.EndFrame > range.BeginFrame) {
            for (frame = range.BeginFrame + 1; frame <= range.EndFrame && frame < frames.Count; frame++) {
                result = rotation * strobeRotations[frame];
                if (applyJointLimits && bone != GetCharacter().Root) {
                    result = bone.Joint.ConstrainRotation(result, GetScene().JointLimitsType);
                }
                frames[frame].KeyPose1.Rotations[bone.GetDepth()] = result;
            }
        }
    }

    /// <summary>
    /// Ends a drag and resets the per-drag state back to identity; when no drag is active it does
    /// nothing.
    /// </summary>
    public override void AddItem(OverlayRules input) {
        if (isDragging) {
            initialRotation = SharpDX.Quaternion.Identity;
            strobeRotations = null;
            dragRotation = SharpDX.Quaternion.Identity;
            GetDocument().SetVisible(false);
            gizmo.ResetHandleColors();
            GetDocument().Close();
            isDragging = false;
            if (activeHandle is RotationDragger) {
                ((RotationDragger)activeHandle).ClearDrag();
            }
            activeHandle = null;
        }
    }

    /// <summary>
    /// Wheel input is not consumed, so returning false leaves it to other handlers.
    /// </summary>
    public override bool HandleMouseWheel(OverlayRules input) {
        return false;
    }

    private RenderableBase FindHandle(OverlayRules input) {
        RenderableBase handle;
        BoneVisual boneVisual;
        HitTest(input, out handle, out boneVisual);
        return handle;
    }

    /// <summary>
    /// Picks at the pointer and returns the raw hit. A bone visual whose character is not in the
    /// scene is discarded and skips the handle check. When no bone was hit and the selected bone is
    /// owned, the gizmo may claim the hit as a handle, given the view direction taken from the
    /// third column of the View matrix.
    /// </summary>
    private RenderableBase HitTest(OverlayRules input, out RenderableBase handle, out BoneVisual boneVisual) {
        RenderableBase hit = GetScene().Pick(input.GetOffset());
        handle = null;
        boneVisual = hit as BoneVisual;
        if (boneVisual != null) {
            if (GetScene().IndexOfCharacter3D(boneVisual.GetBone().Character) < 0) {
                boneVisual = null;
                return hit;
            }
        }
        if (boneVisual == null && IsSelectedBoneOwned()) {
            SharpDX.Vector3 viewDirection = new SharpDX.Vector3(GetScene().View.M13, GetScene().View.M23, GetScene().View.M33);
            if (gizmo.TryBeginDrag(hit, viewDirection)) {
                handle = hit;
            }
        }
        return hit;
    }
}

/// <summary>
/// Evaluate leaves the heights untouched; the only work is the compute dispatch in UpdateBuffers.
/// </summary>
internal sealed class FrameProcessor : ShaderEffectBase {
    public override void Evaluate(PoseStore[] frames, double[] values) {
    }

    public override void UpdateBuffers() {
        GraphicsDeviceExtensions.ApplyComputeAndDispatch(effect, 1);
    }

    /// <summary>
    /// nameof passes the class name, "FrameProcessor", to the base as its identifier.
    /// </summary>
    public FrameProcessor(SessionSnapshot session, SharpDX.Toolkit.Content.ContentManager content, IBufferProvider buffers, int capacity, bool isSkinned)
        : base(session, content, buffers, capacity, isSkinned, nameof(FrameProcessor), 1, 1f) {
    }
}

/// <summary>
/// Computes one height value per animation frame on the GPU: the frames are skinned, a
/// one-texel-wide R32Float pass is drawn with one row per frame, and the rows are read back and
/// added into the caller's array.
/// </summary>
internal sealed class FootHeightMapRenderer : DeformerBase {
    private readonly SharpDX.Toolkit.Graphics.GraphicsDevice device;
    private readonly SkinningRenderer skinningRenderer;
    private readonly TexturePostProcessor heightPass;
    private readonly SharpDX.Toolkit.Graphics.Texture2D sourceTexture;
    private readonly SharpDX.Toolkit.Graphics.EffectParameter layerTextureParameter;
    private readonly SharpDX.Toolkit.Graphics.EffectParameter ankleHeightParameter;
    private readonly SharpDX.Toolkit.Graphics.EffectParameter toeHeightParameter;
    private readonly SharpDX.Toolkit.Graphics.EffectParameter leftFootParameter;
    private readonly SharpDX.Toolkit.Graphics.EffectParameter leftToeParameter;
    private readonly SharpDX.Toolkit.Graphics.EffectParameter rightFootParameter;
    private readonly SharpDX.Toolkit.Graphics.EffectParameter rightToeParameter;
    private readonly SharpDX.Toolkit.Graphics.EffectParameter rootParameter;

    public FootHeightMapRenderer(SessionSnapshot session, SharpDX.Toolkit.Content.ContentManager content) : base(session) {
        device = GraphicsDeviceExtensions.GetGraphicsDevice(content);
        // The 128 used here matches the height of heightPass and sourceTexture; these sizes must
        // stay equal, because one texel row holds one frame.
        skinningRenderer = new SkinningRenderer(content, session.GetSelectedCharacter(), 128);
        heightPass = new TexturePostProcessor(content, ResourceStrings4.GetString(-194633346), PixelFormats2.R32Float, 1, 128);
        RenderPass.SetSamplers(heightPass.GetEffect(), device.SamplerStates.PointClamp);
        // A zero-filled, immutable 1×128 texture that serves only as the source of the height
        // draw.
        float[] initialData = new float[1 * 128];
        sourceTexture = GraphicsExtensions.CreateTextureFromData<float>(device, 1, 128, PixelFormats2.R32Float, initialData,
            SharpDX.Toolkit.Graphics.TextureFlags.ShaderResource, SharpDX.Direct3D11.ResourceUsage.Immutable);
        layerTextureParameter = heightPass.GetEffect().Parameters[ResourceStrings4.GetString(-194524916)];
        ankleHeightParameter = heightPass.GetEffect().Parameters[ResourceStrings4.GetString(-194633446)];
        toeHeightParameter = heightPass.GetEffect().Parameters[ResourceStrings4.GetString(-194633428)];
        leftFootParameter = heightPass.GetEffect().Parameters[ResourceStrings4.GetString(-194633320)];
        leftToeParameter = heightPass.GetEffect().Parameters[ResourceStrings4.GetString(-194633302)];
        rightFootParameter = heightPass.GetEffect().Parameters[ResourceStrings4.GetString(-194633286)];
        rightToeParameter = heightPass.GetEffect().Parameters[ResourceStrings4.GetString(-194633268)];
        rootParameter = heightPass.GetEffect().Parameters[ResourceStrings4.GetString(-194633252)];
        // The bone texel coordinates are set only here, from the character that is selected at
        // construction time.
        leftFootParameter.SetValue<float>(GetBoneCoord(session.GetSelectedCharacter().LFoot));
        rightFootParameter.SetValue<float>(GetBoneCoord(session.GetSelectedCharacter().RFoot));
        leftToeParameter.SetValue<float>(GetBoneCoord(session.GetSelectedCharacter().LToe));
        rightToeParameter.SetValue<float>(GetBoneCoord(session.GetSelectedCharacter().RToe));
        rootParameter.SetValue<float>(GetBoneCoord(session.GetSelectedCharacter().Root));
    }

    /// <summary>
    /// Returns null; results reach the caller through the heights array filled by Evaluate.
    /// </summary>
    public override SharpDX.Toolkit.Graphics.Texture2DBase GetOutputTexture() {
        return null;
    }

    /// <summary>
    /// Releases the three GPU objects this class creates before the base releases its own.
    /// </summary>
    protected override void DisposeResources() {
        skinningRenderer.Dispose();
        heightPass.Dispose();
        sourceTexture.Dispose();
        base.DisposeResources();
    }

    public override void PrepareBatch(int frameCount) {
        base.PrepareBatch(frameCount);
        // Ankle and toe heights are read again from the selected character on every batch, unlike
        // the bone coordinates.
        ankleHeightParameter.SetValue<float>(GetSession().GetSelectedCharacter().AnkleHeight);
        toeHeightParameter.SetValue<float>(GetSession().GetSelectedCharacter().ToeHeight);
    }

    /// <summary>
    /// Order matters: the skinned frames must be uploaded and the target cleared before the draw,
    /// and the read-back must follow the draw. The results are added, so the caller must zero the
    /// heights first.
    /// </summary>
    public override void Evaluate(PoseStore[] frames, double[] heights) {
        skinningRenderer.UpdateFrames(frames);
        heightPass.Clear();
        RenderHeights(frames.Length, skinningRenderer, heightPass.GetTarget());
        AccumulateHeights(heights);
    }

    public void RenderHeights(int frameCount, SkinningRenderer renderer, SharpDX.Toolkit.Graphics.RenderTarget2D target) {
        // A rectangle one texel wide and frameCount rows tall, so row i of the target holds frame
        // i.
        SharpDX.Rectangle destination = new SharpDX.Rectangle(0, 0, 1, frameCount);
        SharpDX.Rectangle source = destination;
        layerTextureParameter.SetResource<SharpDX.Toolkit.Graphics.RenderTarget2D>(skinningRenderer.GetLayerTargetC());
        heightPass.DrawWithState(sourceTexture, target, source, destination);
    }

    /// <summary>
    /// Converts the bone's depth index into a texel coordinate, using the character's bone count as
    /// the texture extent.
    /// </summary>
    private float GetBoneCoord(evveTix.CharacterAnimation.Bone3D bone) {
        return RenderPass.ToTexelCoord(bone.GetDepth(), GetSession().GetSelectedCharacter().Bones.Count);
    }

    public void AccumulateHeights(double[] heights) {
        AccumulateHeights(heightPass.GetTarget(), heights);
    }

    /// <summary>
    /// Reads all target.Height floats back to the CPU and adds value i into heights[i], so
    /// heights.Length must not exceed the target height. ResetTargets is called first so the target
    /// is unbound before its data is read.
    /// </summary>
    public void AccumulateHeights(SharpDX.Toolkit.Graphics.RenderTarget2D target, double[] heights) {
        float[] values = new float[target.Height];
        device.ResetTargets();
        target.GetData<float>(values, 0, 0, false);
        for (int i = 0; i < heights.Length; i++) {
            heights[i] += values[i];
        }
    }
}

/// <summary>
/// Builds a MotionTransferProfile that maps the character's body bones and any finger bones it has
/// to target names with weights of 1 and 1, and hands that profile to the base retargeter.
/// </summary>
internal sealed class BoneSetBuilder : MotionRetargeter {
    public BoneSetBuilder(evveTix.CharacterAnimation.Character3D character, Skeleton skeleton)
        : base(character, skeleton, BuildProfile(character, skeleton)) {
    }

    /// <summary>
    /// Static initializers run before any constructor, so this list is ready when BuildProfile is
    /// called from the base constructor call. It has five entries, indexed by finger number 0–4.
    /// </summary>
    private static readonly System.Collections.Generic.IReadOnlyList<string> FingerNames = new string[] {
        ResourceStrings4.GetString(-194534059),
        ResourceStrings4.GetString(-194534047),
        ResourceStrings4.GetString(-194534019),
        ResourceStrings4.GetString(-194534006),
        ResourceStrings4.GetString(-194534011)
    };

    private static MotionTransferProfile BuildProfile(evveTix.CharacterAnimation.Character3D character, Skeleton skeleton) {
        MotionTransferProfile profile = new MotionTransferProfile();
        profile.AddItem(character.Root, ResourceStrings4.GetString(-194533999), 1f, 1f);
        profile.AddItem(character.MiddleSpine, ResourceStrings4.GetString(-194533982), 1f, 1f);
        profile.AddItem(character.Chest, ResourceStrings4.GetString(-194533964), 1f, 1f);
        profile.AddItem(character.Neck, ResourceStrings4.GetString(-194533946), 1f, 1f);
        profile.AddItem(character.Head, ResourceStrings4.GetString(-194533931), 1f, 1f);
        profile.AddItem(character.RClavicle, ResourceStrings4.GetString(-194533916), 1f, 1f);
        profile.AddItem(character.RShoulder, ResourceStrings4.GetString(-194533897), 1f, 1f);
        profile.AddItem(character.RForearm, ResourceStrings4.GetString(-194534372), 1f, 1f);
        profile.AddItem(character.RHand, ResourceStrings4.GetString(-194534367), 1f, 1f);
        profile.AddItem(character.LClavicle, ResourceStrings4.GetString(-194534350), 1f, 1f);
        profile.AddItem(character.LShoulder, ResourceStrings4.GetString(-194534331), 1f, 1f);
        profile.AddItem(character.LForearm, ResourceStrings4.GetString(-194534294), 1f, 1f);
        profile.AddItem(character.LHand, ResourceStrings4.GetString(-194534273), 1f, 1f);
        profile.AddItem(character.RThigh, ResourceStrings4.GetString(-194534272), 1f, 1f);
        profile.AddItem(character.RShin, ResourceStrings4.GetString(-194534256), 1f, 1f);
        profile.AddItem(character.RFoot, ResourceStrings4.GetString(-194534239), 1f, 1f);
        profile.AddItem(character.RToe, ResourceStrings4.GetString(-194534222), 1f, 1f);
        profile.AddItem(character.LThigh, ResourceStrings4.GetString(-194534206), 1f, 1f);
        profile.AddItem(character.LShin, ResourceStrings4.GetString(-194534190), 1f, 1f);
        profile.AddItem(character.LFoot, ResourceStrings4.GetString(-194534173), 1f, 1f);
        profile.AddItem(character.LToe, ResourceStrings4.GetString(-194534156), 1f, 1f);
        // For each character in the sides string, tries fingers 0–4 and segments 0–2, up to 15
        // bones per side. Segment 0 is formatted with an empty string in the bone name but as 0 in
        // the target name, and bones the character lacks are skipped.
        int finger, segment, sideIndex;
        string sides = ResourceStrings4.GetString(-194534105);
        for (sideIndex = 0; sideIndex < sides.Length; sideIndex++) {
            char side = sides[sideIndex];
            for (finger = 0; finger <= 4; finger++) {
                for (segment = 0; segment <= 2; segment++) {
                    evveTix.CharacterAnimation.Bone3D bone;
                    string boneName = string.Format(ResourceStrings4.GetString(-194533628), side, finger, segment == 0 ? string.Empty : segment.ToString());
                    bone = character[boneName];
                    if (bone != null) {
                        string targetName = string.Format(ResourceStrings4.GetString(-194533590), FingerNames[finger], segment, side);
                        profile.AddItem(bone, targetName, 1f, 1f);
                    }
                }
            }
        }
        return profile;
    }
}
