/*
 * Lets the user rotate a selected bone by dragging a gizmo, then applies the same rotation change
 * to every frame of the visualizer's strobe range. CanRemoveItem selects a bone, or clears the
 * selection, and moves the gizmo onto it. CanAcceptItem starts a drag when the gizmo itself is
 * picked and saves the bone's rotation for each frame. RemoveItem solves the bone again from the
 * mouse offset on each move, and AddItem ends the drag and drops the saved rotations.
 * _performingCircularTracking gates RemoveItem and AddItem, and _pivotRemoved records that the
 * gizmo is out of the scene, so it is inserted again only once.
 */
using evveTix.CharacterAnimation;
using evveTix.MotionCapture;
using Newtonsoft.Json;
using SharpDX;
using System;

internal sealed class BoneDragTool : SceneBoundBehavior
{
    private BoneGizmo _pivotAnimator;
    private SharpDX.Vector2 _lastMousePosition;
    /// <summary>
    /// Saved rotation of the selected bone for each frame index, sized to the frame count with only
    /// strobe-range entries filled. When there are no frames it holds a single entry taken from the
    /// current pose. Every drag move is measured against these values.
    /// </summary>
    private SharpDX.Quaternion[] _originalWristQuaternion;
    private SharpDX.Vector3 _originalBasePosition;
    private bool _performingCircularTracking;
    private bool _pivotRemoved;

    protected override void OnDocumentChanged()
    {
        _pivotAnimator = BoneGizmo.Construct(GetScene());
        _pivotAnimator.CommandsToVisualizeAxes = false;
        GetScene().InsertComponent(1, _pivotAnimator);
        _pivotRemoved = false;
    }

    public override void Attach()
    {
        base.Attach();

        if (IsSelectedBoneOwned())
        {
            // A leaf has no child to place the gizmo on, so its parent is selected instead,
            // because the gizmo is always placed at the selected bone's first child.
            if (GetScene().SelectedBone.Children.Count == 0)
            {
                GetScene().SelectedBone = GetScene().SelectedBone.Parent;
            }

            _pivotAnimator.SetWorldMatrix(GetScene().SelectedBone.Children[0].GetAbsoluteTransform());
            _pivotAnimator.CommandsToVisualizeAxes = true;
            GetDocument().End();
        }
    }

    public override void Detach()
    {
        _pivotAnimator.CommandsToVisualizeAxes = false;
        GetDocument().End();
        base.Detach();
    }

    public override bool CanAcceptItem(OverlayRules mouseState)
    {
        if (mouseState.CanActivate())
        {
            _lastMousePosition = mouseState.GetOffset();
            // Only a press on the gizmo itself starts a drag. The offset stored here is not
            // updated while dragging, so every move is measured from the press point.
            if (_pivotAnimator == GetScene().Pick(_lastMousePosition))
            {
                _pivotAnimator.Visual.Tint = ColorPalettes.OrangeAccent;
                GetOriginalWristPosition();
                _originalBasePosition = GetScene().SelectedBone.Children[0].GetAbsoluteTransform().TranslationVector;
                GetDocument().SetVisible(true);
                _performingCircularTracking = true;
                GetDocument().End();
                return true;
            }
        }
        return false;
    }

    public override bool CanRemoveItem(OverlayRules mouseState)
    {
        if (mouseState.CanActivate())
        {
            _lastMousePosition = mouseState.GetOffset();
            var forManipulation = GetScene().Pick(_lastMousePosition);
            // A press on empty space clears the selection and takes the gizmo out of the scene
            // until a bone is picked again.
            if (forManipulation == null)
            {
                GetScene().SelectedBone = null;
                GetScene().RemoveComponent(_pivotAnimator);
                _pivotRemoved = true;
                GetDocument().End();
                return true;
            }
            if (forManipulation is BoneVisual)
            {
                var sktAnimator = forManipulation as BoneVisual;
                if (sktAnimator != null)
                {
                    var bone = sktAnimator.GetBone();
                    // Bones whose character is not in the scene are ignored, and the press is not
                    // consumed.
                    if (GetScene().IndexOfCharacter3D(bone.Character) >= 0)
                    {

                        GetScene().SelectedBone = bone.Children.Count == 0 ? bone.Parent : bone;

                        if (_pivotRemoved)
                        {
                            GetScene().InsertComponent(1, _pivotAnimator);
                            _pivotRemoved = false;
                        }

                        _pivotAnimator.SetWorldMatrix(GetScene().SelectedBone.Children[0].GetAbsoluteTransform());
                        _pivotAnimator.CommandsToVisualizeAxes = true;

                        GetDocument().End();
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the unit direction from the default camera to the midpoint between the selected bone
    /// (or the character root when none is selected) and its first child.
    /// </summary>
    private SharpDX.Vector3 ComputeEulerInMouseCropRef()
    {
        var selectedBone = GetScene().SelectedBone ?? GetCharacter().Root;
        var aux0 = selectedBone.GetAbsoluteTransform();
        var aux = selectedBone.Children[0].GetAbsoluteTransform();

        SharpDX.Vector3 cameraToSelection = (aux.TranslationVector + aux0.TranslationVector) / 2 - GetScene().DefaultCamera.Position;
        cameraToSelection.Normalize();

        return cameraToSelection;
    }

    public override void RemoveItem(OverlayRules mouseState)
    {
        if (_performingCircularTracking == true && IsSelectedBoneOwned())
        {
            var selectedBone = GetScene().SelectedBone;

            var currentPosition = _lastMousePosition;
            // motion is the press point minus the current point, so negating it adds the cursor's
            // offset since the press. A press at (100,200) with the cursor at (110,195) gives
            // motion (-10,5) and a screen shift of (10,-5) from the projected base.
            var motion = currentPosition - mouseState.GetOffset();
            var position = GetScene().Project(_originalBasePosition) + new Vector3(-motion.X, -motion.Y, 0);
            // Unprojecting the shifted point gives the target as a world offset from the base
            // position saved at press.
            var jointPosition = GetScene().Unproject(position) - _originalBasePosition;
            int zeroKey = GetScene().Character3DVisualizer.StrobeRange.BeginFrame;
            // Resetting to the saved begin-frame rotation before solving makes each move absolute
            // rather than cumulative.
            GetCharacter().CurrentPose.Rotations[selectedBone.GetDepth()] = _originalWristQuaternion[zeroKey];
            GetCharacter().ZCorrect(GetScene().DefaultCamera.Position, jointPosition, selectedBone, GetScene().JointLimitsType);
            // deltaQ is the solved rotation relative to the saved one, so deltaQ times the saved
            // rotation gives back the solved rotation.
            var deltaQ = GetCharacter().CurrentPose.Rotations[selectedBone.GetDepth()] * Quaternion.Invert(_originalWristQuaternion[zeroKey]);
            CircularTrackingWrist(deltaQ);

            _pivotAnimator.SetWorldMatrix(selectedBone.Children[0].GetAbsoluteTransform());
            _pivotAnimator.Directions = ComputeEulerInMouseCropRef();

            GetCharacter().OnCurrentPoseChanged();
        }
    }

    private void GetOriginalWristPosition()
    {
        var hand = GetScene().SelectedBone;
        var clip = GetScene().Character3DVisualizer.StrobeRange;
        var frames = GetScene().Character3DVisualizer.Frames;
        _originalWristQuaternion = new SharpDX.Quaternion[frames.Count];

        // Frames past frames.Count are skipped, and entries outside the strobe range keep their
        // default value.
        for (int j = clip.BeginFrame; j <= clip.EndFrame; j++)
        {
            if (j >= frames.Count) break;
            _originalWristQuaternion[j] = frames[j].KeyPose1.Rotations[hand.GetDepth()];
        }

        if (frames.Count == 0)
        {
            _originalWristQuaternion = new SharpDX.Quaternion[1];
            _originalWristQuaternion[0] = GetCharacter().CurrentPose.Rotations[hand.GetDepth()];
        }
    }

    private void CircularTrackingWrist(SharpDX.Quaternion deltaQ)
    {
        var hand = GetScene().SelectedBone;
        var clip = GetScene().Character3DVisualizer.StrobeRange;
        var frames = GetScene().Character3DVisualizer.Frames;

        // A range of a single frame has nothing to spread to, and this loop never writes the begin
        // frame.
        if (clip.EndFrame > clip.BeginFrame)
        {
            for (int j = clip.BeginFrame + 1; j <= clip.EndFrame; j++)
            {
                if (j >= frames.Count) break;
                // Each frame keeps its own saved rotation with the same change multiplied on the
                // left, then clamped by the bone's joint limits.
                frames[j].KeyPose1.Rotations[hand.GetDepth()] = hand.Joint.ConstrainRotation(deltaQ * _originalWristQuaternion[j], GetScene().JointLimitsType);
            }
        }
    }

    public override void AddItem(OverlayRules mouseState)
    {
        // Only a release that ends a drag resets this state. The gizmo stays on the bone for the
        // next press.
        if (_performingCircularTracking == true)
        {
            _originalWristQuaternion = null;
            _originalBasePosition = Vector3.Zero;
            GetDocument().SetVisible(false);
            _lastMousePosition = Vector2.Zero;
            _pivotAnimator.ResetState();
            GetDocument().Close();
            _performingCircularTracking = false;
        }
    }

    public override bool HandleMouseWheel(OverlayRules mouseState)
    {
        // This tool never consumes the mouse wheel.
        return false;
    }
}
