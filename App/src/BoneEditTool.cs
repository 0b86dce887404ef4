/*
 * Lets the user move a limb's end bone by dragging a gizmo handle: CanAcceptItem starts a drag
 * when a handle is picked, RemoveItem re-solves the limb on each call during the drag, and AddItem
 * ends the drag. When no drag is running, RemoveItem tracks and highlights the hovered handle or
 * limb, and CanRemoveItem changes the selection. The selection is kept on the end bone of
 * activeLimb. The gizmo is shown only while IsSelectedBoneOwned holds.
 */
using evveTix.CharacterAnimation;
using SharpDX;
using System;

internal sealed class BoneEditTool : SceneBoundBehavior
{
	private BoneGizmo2 gizmo;
	private Vector2 dragStartPoint;
	private Vector3 dragStartPosition;
	private float dragStartParameter;
	private Vector3 screenOffset;
	private bool isDragging;
	/// <summary>
	/// Multiplied component by component with the world displacement, so an axis of (1,0,0) keeps
	/// only the X movement.
	/// </summary>
	private Vector3 dragAxis;
	private object hoveredObject;
	/// <summary>
	/// Set only inside SelectActiveLimb. If its write to SelectedBone raises OnSelectionChanged,
	/// that call hides the gizmo instead of re-entering SelectActiveLimb.
	/// </summary>
	private bool isUpdatingSelection;
	private BoneLimitSolver activeLimb;
	private readonly bool useDirectSolver = true;
	protected override void OnDocumentChanged()
	{
		// The gizmo reads its position from GetGizmoPosition whenever it needs it, so it follows
		// the selected bone without being moved here.
		this.gizmo = BoneGizmo2.Create(base.GetScene());
		this.gizmo.SetPositionSource(new Func<Vector3>(this.GetGizmoPosition));
		this.gizmo.SetVisible(false);
		base.GetScene().InsertComponent(1, this.gizmo);
	}
	public override void Attach()
	{
		base.Attach();
		if (this.IsSelectedBoneOwned())
		{
			this.SelectActiveLimb();
		}
		else
		{
			// When the selected bone is not owned, the first limb's end bone is chosen, which
			// requires Limbs to be non-empty.
			base.GetScene().SelectedBone = this.GetCharacter().Limbs[0].GetEndBone();
		}
		this.SetGizmoVisible(this.IsSelectedBoneOwned());
	}
	public override void Detach()
	{
		this.hoveredObject = null;
		this.gizmo.ResetHandles();
		this.SetGizmoVisible(false);
		base.GetScene().HighlightBone(null, false);
		base.Detach();
	}
	private bool IsGizmoVisible()
	{
		return this.gizmo.GetVisible();
	}
	private void SetGizmoVisible(bool visible)
	{
		if (visible != this.gizmo.GetVisible())
		{
			this.gizmo.SetVisible(visible);
			this.GetDocument().End();
		}
	}
	protected override void OnSelectionChanged()
	{
		if (!this.isUpdatingSelection && this.IsAttached())
		{
			if (this.IsSelectedBoneOwned())
			{
				this.SelectActiveLimb();
			}
			// This runs after SelectActiveLimb, so it restores any visibility that the guarded
			// re-entry turned off.
			this.SetGizmoVisible(this.IsSelectedBoneOwned());
		}
		else
		{
			this.SetGizmoVisible(false);
		}
	}
	private void SelectActiveLimb()
	{
		this.isUpdatingSelection = true;
		try
		{
			this.activeLimb = this.FindLimb(base.GetScene().SelectedBone);
			if (this.activeLimb == null)
			{
				this.activeLimb = this.GetCharacter().Limbs[0];
			}
			base.GetScene().SelectedBone = this.activeLimb.GetEndBone();
		}
		finally
		{
			this.isUpdatingSelection = false;
		}
	}
	private BoneLimitSolver FindLimb(Bone3D bone)
	{
		if (bone == null || base.GetScene().IndexOfCharacter3D(bone.Character) < 0)
		{
			return null;
		}
		foreach (BoneLimitSolver limb in bone.Character.Limbs)
		{
			if (limb.BelongsToChain(bone))
			{
				return limb;
			}
		}
		return null;
	}
	private void BeginDrag(Vector2 point, Vector3 axis)
	{
		this.dragStartPoint = point;
		this.dragAxis = axis;
		this.GetDocument().SetVisible(true);
		this.isDragging = true;
		this.dragStartPosition = this.activeLimb.GetCurrentEndPosition();
		// Start position and factor are captured once, and every drag step solves from them rather
		// than from the previous step.
		this.dragStartParameter = this.activeLimb.ComputeAsymmetryFactor(this.GetScene().JointLimitsType);
		this.GetCharacter().OnCurrentPoseChanged();
		this.GetDocument().End();
	}
	public override bool CanAcceptItem(OverlayRules a)
	{
		if (a.CanActivate() && this.PickGizmo(a) != null)
		{
			this.BeginDrag(a.GetOffset(), this.gizmo.axis);
			return true;
		}
		return false;
	}
	public override bool CanRemoveItem(OverlayRules a)
	{
		if (!a.CanActivate())
		{
			return false;
		}
		RenderableBase handle;
		BoneLimitSolver limb;
		// A null pick clears the selection. A bone of a known limb selects that limb's end bone.
		// Any other hit leaves the selection unchanged and returns false.
		if (this.PickObject(a, out handle, out limb) == null)
		{
			base.GetScene().SelectedBone = null;
			return true;
		}
		if (limb != null)
		{
			base.GetScene().SelectedBone = limb.GetEndBone();
			return true;
		}
		return false;
	}
	public override void RemoveItem(OverlayRules a)
	{
		if (this.isDragging)
		{
			Vector2 vector = this.dragStartPoint - a.GetOffset();
			// screenOffset is the pointer movement since the drag started, with Z set to zero so
			// the projected start keeps its depth. For example, a start of (100,50) and a current
			// point of (110,45) give (10,-5,0).
			this.screenOffset.X = 0f - vector.X;
			this.screenOffset.Y = 0f - vector.Y;
			this.screenOffset.Z = 0f;
			Vector3 pos = base.GetScene().Project(this.dragStartPosition) + this.screenOffset;
			// Unprojecting the shifted point and subtracting the start gives a world displacement,
			// which dragAxis then masks.
			Vector3 vector2 = (base.GetScene().Unproject(pos) - this.dragStartPosition) * this.dragAxis;
			Matrix[] bonesAbsolutePose = this.GetCharacter().ToAbsolutePose(this.GetCharacter().CurrentPose);
			if (this.useDirectSolver)
			{
				this.activeLimb.SolvePose(this.dragStartPosition + vector2, this.dragStartParameter, this.GetCharacter().CurrentPose, bonesAbsolutePose);
				this.activeLimb.ApplyJointLimits(this.GetCharacter().CurrentPose, this.GetScene().JointLimitsType);
			}
			else
			{
				PoseFitObjective.Optimize(this.activeLimb, this.dragStartPosition + vector2, this.dragStartParameter, this.GetCharacter().CurrentPose, this.GetScene().JointLimitsType);
			}
			this.GetCharacter().OnCurrentPoseChanged();
			return;
		}
		if (a.IsBlocked() || !this.GetScene().IsInEditMode)
		{
			return;
		}
		RenderableBase handle;
		BoneLimitSolver limb;
		this.PickObject(a, out handle, out limb);
		// A handle takes priority over a limb as the hover key, and an unchanged key returns early
		// without calling End.
		object obj = (object)handle ?? limb;
		if (obj == this.hoveredObject)
		{
			return;
		}
		if (handle == null)
		{
			this.gizmo.ResetHandles();
		}
		if (limb != null)
		{
			this.HighlightLimb(limb);
		}
		else if (limb == null && this.hoveredObject is BoneLimitSolver)
		{
			this.GetScene().HighlightBone(null, false);
		}
		this.hoveredObject = obj;
		this.GetDocument().End();
	}
	public override void AddItem(OverlayRules a)
	{
		if (this.isDragging)
		{
			this.dragStartPosition = Vector3.Zero;
			this.dragStartParameter = 0f;
			this.screenOffset = Vector3.Zero;
			this.GetDocument().SetVisible(false);
			this.gizmo.ResetHandles();
			this.GetDocument().Close();
			this.isDragging = false;
		}
	}
	public override bool HandleMouseWheel(OverlayRules a)
	{
		return false;
	}
	private void HighlightLimb(BoneLimitSolver limb)
	{
		CharacterViewport viewport = base.GetScene();
		viewport.HighlightBone(limb.GetRootBone(), false);
		base.GetScene().HighlightBone(limb.GetHingeBone(), true);
		base.GetScene().HighlightBone(limb.GetEndBone(), true);
	}
	private RenderableBase PickGizmo(OverlayRules a)
	{
		RenderableBase handle;
		BoneLimitSolver limb;
		this.PickObject(a, out handle, out limb);
		return handle;
	}
	private RenderableBase PickObject(OverlayRules a, out RenderableBase handle, out BoneLimitSolver limb)
	{
		handle = null;
		limb = null;
		// The first pick runs with the character visualizers unflagged and the target visualizers
		// disabled, and both are restored right after.
		base.GetScene().CharacterArrayVisualizer.SetAllFlagged(false);
		base.GetScene().TargetCharacterArrayVisualizer.SetAllEnabled(false);
		RenderableBase picked = base.GetScene().Pick(a.GetOffset());
		base.GetScene().CharacterArrayVisualizer.SetAllFlagged(true);
		base.GetScene().TargetCharacterArrayVisualizer.SetAllEnabled(true);
		if (this.gizmo.TrySelectHandle(picked))
		{
			handle = picked;
		}
		else
		{
			// If the first hit is not a gizmo handle, the pick is repeated with the visualizers
			// restored, and a BoneVisual hit is mapped to its limb.
			picked = base.GetScene().Pick(a.GetOffset());
			BoneVisual boneVisual = picked as BoneVisual;
			if (boneVisual != null)
			{
				limb = this.FindLimb(boneVisual.GetBone());
			}
		}
		// Returns the last pick, which may be neither a handle nor a bone. CanRemoveItem treats
		// null as nothing hit.
		return picked;
	}
	private Vector3 GetGizmoPosition()
	{
		// With no bone selected, the gizmo sits at the character's root.
		Matrix absoluteTransform = (base.GetScene().SelectedBone ?? base.GetScene().Character3D.Root).GetAbsoluteTransform();
		return absoluteTransform.TranslationVector;
	}
}
