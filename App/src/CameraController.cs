/*
 * Turns mouse presses, moves, releases and wheel steps into camera moves: pan, orbit, look, or
 * orbit about a selected bone. A press picks a drag mode and records the view and projection in
 * force at that moment. Each move then builds a pan offset or a rotation delta against those saved
 * matrices, and UpdateView previews the result by writing a look-at matrix into the scene. On
 * release or after a wheel step, CommitCamera folds the offset and delta into the stored camera
 * and resets them. CaptureCamera must run before any input, since every later step reads the
 * camera, distance and depth it sets.
 */
using System;
using cytaRia;
using zalleLixMath;
using Quaternion = SharpDX.Quaternion;
using SharpDX;

internal sealed class CameraController : SceneBoundBehavior
{
	public CameraController()
	{
	}

	protected override void OnDocumentChanged()
	{
		// The camera must be captured first, because UpdateView reads the camera and distance set
		// here.
		this.CaptureCamera();
		this.UpdateView();
	}

	public void CaptureCamera()
	{
		this.camera = base.GetScene().DefaultCamera.Clone();
		// Distance from the eye to its target, used later as the orbit radius; a camera at
		// (0,0,3.5) aimed at the origin gives 3.5.
		this.targetDistance = (this.camera.Position - this.camera.Target).Length();
		base.GetScene().View = this.camera.View;
		// Screen-space depth of the point that lies targetDistance ahead of the camera; ComputePan
		// unprojects at this depth so a pan is measured on that point's plane.
		this.targetDepth = base.GetScene().DefaultViewport.Project(this.camera.Position + this.targetDistance * this.camera.Direction, this.camera.Projection, this.camera.View, Matrix.Identity).Z;
		this.dragView = base.GetScene().View;
		this.dragProjection = base.GetScene().Projection;
		this.rotationDelta = Quaternion.Identity;
		this.panOffset = Vector3.Zero;
		// Clears any stale drag state, since this runs whenever the document changes.
		base.GetDocument().End();
	}

	public object SaveState()
	{
		CameraController.CameraState state = new CameraController.CameraState();
		state.SetCamera(this.camera.Clone());
		state.SetDistance(this.targetDistance);
		state.SetDepth(this.targetDepth);
		return state;
	}

	/// <summary>
	/// Returns false, changing nothing, for any object not made by SaveState; on success the view
	/// is not refreshed here.
	/// </summary>
	public bool RestoreState(object savedState)
	{
		CameraController.CameraState state = savedState as CameraController.CameraState;
		if (state == null)
		{
			return false;
		}
		this.camera = state.GetCamera().Clone();
		this.targetDistance = state.GetDistance();
		this.targetDepth = state.GetDepth();
		return true;
	}

	/// <summary>
	/// The camera position takes the whole matrix, but its rotation takes only the normalized
	/// rotation part, so scale and translation never reach the orientation.
	/// </summary>
	public void ApplyTransform(Matrix transform)
	{
		Vector3 scale;
		Quaternion rotation;
		Vector3 translation;
		transform.Decompose(out scale, out rotation, out translation);
		rotation.Normalize();
		this.camera.Position = Vector3.TransformCoordinate(this.camera.Position, transform);
		this.camera.Rotation = rotation * this.camera.Rotation;
		base.GetDocument().End();
	}

	/// <summary>
	/// Press handler. A plain press off the thumbnail strip only marks a pending pan and returns
	/// false; the other press kinds choose a mode from the rules' flags and return true even when
	/// no mode results.
	/// </summary>
	public override bool CanAcceptItem(OverlayRules rules)
	{
		if (rules.CanActivate())
		{
			if (this.dragMode == CameraController.DragMode.None)
			{
				this.dragStart = rules.GetOffset();
				if (!(base.GetScene().Pick(this.dragStart) is ThumbnailStrip))
				{
					this.dragMode = CameraController.DragMode.PanPending;
					return false;
				}
			}
		}
		else if ((rules.CanDeactivate() || rules.CanSelect()) && this.dragMode == CameraController.DragMode.None)
		{
			this.dragStart = rules.GetOffset();
			base.GetDocument().SetVisible(true);
			if (rules.GetSelected())
			{
				this.dragMode = CameraController.DragMode.Pan;
				base.GetDocument().Attach(CursorKind.ScrollAll);
			}
			else if (rules.GetLocked())
			{
				if (rules.GetHovered())
				{
					this.dragMode = CameraController.DragMode.Look;
				}
				else if (rules.GetPressed())
				{
					// With no selected bone this press starts no drag.
					this.dragMode = ((base.GetScene().SelectedBone != null) ? CameraController.DragMode.BoneOrbit : CameraController.DragMode.None);
				}
				else
				{
					this.dragMode = CameraController.DragMode.Orbit;
				}
				if (this.dragMode != CameraController.DragMode.None)
				{
					base.GetDocument().Attach(CursorKind.SizeAll);
				}
			}
			// No mode was chosen, either because neither flag was set or because no bone was
			// selected, so the visibility turned on above is turned off again.
			if (this.dragMode == CameraController.DragMode.None)
			{
				base.GetDocument().SetVisible(false);
			}
			// Fresh baselines: all later pan and rotation math unprojects against the view as it
			// was at the press, not the view being changed during the drag.
			this.rotationDelta = Quaternion.Identity;
			this.panOffset = Vector3.Zero;
			this.dragView = base.GetScene().View;
			this.dragProjection = base.GetScene().Projection;
			this.UpdateView();
			return true;
		}
		return false;
	}

	public override bool CanRemoveItem(OverlayRules rules)
	{
		if (rules.CanActivate())
		{
			this.dragStart = rules.GetOffset();
			if (base.GetScene().Pick(this.dragStart) is ThumbnailStrip)
			{
				// A press on the strip flips between its two layouts and is consumed.
				base.GetScene().Thumbnails.UseLargeLayout = !base.GetScene().Thumbnails.UseLargeLayout;
				base.GetDocument().End();
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Release handler. UpdateView and CommitCamera both still read the current drag mode, so the
	/// mode is cleared only after them; a pan that stayed pending commits an unchanged pose.
	/// </summary>
	public override void AddItem(OverlayRules rules)
	{
		if (this.dragMode != CameraController.DragMode.None)
		{
			this.rotationDelta.Normalize();
			this.dragStart = Vector2.Zero;
			this.dragView = base.GetScene().View;
			this.dragProjection = base.GetScene().Projection;
			this.UpdateView();
			this.CommitCamera();
			this.dragMode = CameraController.DragMode.None;
			base.GetDocument().Attach(CursorKind.Arrow);
			base.GetDocument().SetVisible(false);
		}
	}

	/// <summary>
	/// Move handler. The pending case waits until the document's hit test accepts the motion since
	/// the press, and only then becomes a real pan.
	/// </summary>
	public override void RemoveItem(OverlayRules rules)
	{
		if (this.dragMode != CameraController.DragMode.None)
		{
			CameraController.DragMode mode = this.dragMode;
			switch (mode)
			{
			case CameraController.DragMode.Pan:
				this.panOffset = this.ComputePan(rules.GetOffset());
				break;
			case CameraController.DragMode.PanPending:
				if (base.GetDocument().HitTest(rules.GetOffset() - this.dragStart))
				{
					this.dragMode = CameraController.DragMode.Pan;
					base.GetDocument().Attach(CursorKind.ScrollAll);
					base.GetDocument().SetVisible(true);
					// The view and projection are re-read when the pan starts, but dragStart stays
					// at the press point, so the first offset already includes the motion made
					// while pending.
					this.rotationDelta = Quaternion.Identity;
					this.panOffset = this.ComputePan(rules.GetOffset());
					this.dragView = base.GetScene().View;
					this.dragProjection = base.GetScene().Projection;
				}
				break;
			case CameraController.DragMode.Orbit:
			case CameraController.DragMode.Look:
			case CameraController.DragMode.BoneOrbit:
				this.rotationDelta = this.ComputeRotation(rules.GetOffset());
				break;
			}
			// While still pending nothing has moved, so the view is left alone.
			if (this.dragMode != CameraController.DragMode.PanPending)
			{
				this.UpdateView();
			}
		}
	}

	/// <summary>
	/// Unprojects the press point and that point shifted by the reverse of the cursor's motion,
	/// both at targetDepth, and returns their world-space difference; moving the camera by this
	/// makes the scene follow the cursor.
	/// </summary>
	private Vector3 ComputePan(Vector2 point)
	{
		Vector2 vector = this.dragStart - point;
		Vector3 value = new Vector3(vector.X, vector.Y, 0f);
		Vector3 value2 = new Vector3(this.dragStart.X, this.dragStart.Y, this.targetDepth);
		Vector3 vector2 = value2 + value;
		ViewportF defaultViewport = base.GetScene().DefaultViewport;
		Vector3 vector3 = defaultViewport.Unproject(value2, this.dragProjection, this.dragView, Matrix.Identity);
		defaultViewport = base.GetScene().DefaultViewport;
		return defaultViewport.Unproject(vector2, this.dragProjection, this.dragView, Matrix.Identity) - vector3;
	}

	/// <summary>
	/// The axis length is read as an angle in degrees; below the epsilon the drag counts as no turn
	/// and identity is returned.
	/// </summary>
	private Quaternion ComputeRotation(Vector2 point)
	{
		Vector3 axis = this.ComputeRotationAxis(point);
		float num = axis.Length();
		float angle = MathUtil.DegreesToRadians(num);
		axis.Normalize();
		Quaternion result;
		if (num < VectorAngles.Epsilon)
		{
			result = Quaternion.Identity;
		}
		else
		{
			result = Quaternion.RotationAxis(axis, angle);
		}
		result.Normalize();
		return result;
	}

	/// <summary>
	/// Unprojects the press and current points on the near plane and takes their world difference,
	/// then crosses it with the normalized far-plane point at the screen centre; the factor 2000
	/// scales the result so its length serves as degrees in ComputeRotation.
	/// </summary>
	private Vector3 ComputeRotationAxis(Vector2 point)
	{
		Vector3 value = new Vector3(this.dragStart.X, this.dragStart.Y, 0f);
		Vector3 value2 = new Vector3(point.X, point.Y, 0f);
		ViewportF defaultViewport = base.GetScene().DefaultViewport;
		Vector3 vector = defaultViewport.Unproject(value, this.dragProjection, this.dragView, Matrix.Identity);
		defaultViewport = base.GetScene().DefaultViewport;
		Vector3 a = defaultViewport.Unproject(value2, this.dragProjection, this.dragView, Matrix.Identity) - vector;
		Vector3 value3 = new Vector3(GetScene().DefaultViewport.Width / 2f, GetScene().DefaultViewport.Height / 2f, 1f);
		defaultViewport = base.GetScene().DefaultViewport;
		Vector3 vector2 = defaultViewport.Unproject(value3, this.dragProjection, this.dragView, Matrix.Identity);
		vector2.Normalize();
		return 2000f * Vector3.Cross(a, vector2);
	}

	/// <summary>
	/// Only acts when no drag is under way. The step is 0.002 times the rules' height, a tenth of
	/// that when hovered: a height of 120 moves 0.24 units along the view direction, or 0.024.
	/// </summary>
	public override bool HandleMouseWheel(OverlayRules rules)
	{
		if (this.dragMode == CameraController.DragMode.None)
		{
			float num = 0.002f * rules.GetHeight();
			if (rules.GetHovered())
			{
				num *= 0.1f;
			}
			Quaternion quaternion = Quaternion.Invert(this.rotationDelta);
			quaternion.Normalize();
			Vector3 vector = Vector3.Transform(this.camera.Direction, quaternion);
			vector.Normalize();
			this.panOffset += vector * num;
			// Pan mode is set only for this call so that UpdateView and CommitCamera apply the
			// offset, then cleared again.
			this.dragMode = CameraController.DragMode.Pan;
			this.UpdateView();
			this.CommitCamera();
			this.dragMode = CameraController.DragMode.None;
			return true;
		}
		return false;
	}

	private void UpdateView()
	{
		// During a bone orbit the stored camera is turned toward the pivot by at most half a
		// degree per call, so it settles on the bone over several moves.
		if (this.dragMode == CameraController.DragMode.BoneOrbit && base.GetScene().SelectedBone != null)
		{
			Vector3 v = this.GetPivot();
			this.TurnTowards(v - this.camera.Position, MathUtil.DegreesToRadians(0.5f));
		}
		Vector3 vector;
		Vector3 v2;
		this.ComputeCameraPose(out vector, out v2);
		// The view is rewritten only when position or direction has changed beyond the tolerances.
		if ((vector - this.camera.Position).Length() > VectorAngles.Epsilon || VectorAngles.AngleBetween(this.camera.Direction, v2) > VectorAngles.FlipTolerance)
		{
			float num = VectorAngles.AngleBetweenDegrees(base.GetScene().DefaultCamera.Direction, v2);
			// The up vector blends from the default camera's up toward world up as the view swings
			// from the default direction: 15 degrees gives smooth step 0.5, 30 or more gives world
			// up.
			float amount = Math.Min(num / 30f, 1f);
			Vector3 up = Vector3.SmoothStep(base.GetScene().DefaultCamera.Up, Vector3.Up, amount);
			base.GetScene().View = Matrix.LookAtRH(vector, vector + v2, up);
			base.GetDocument().End();
		}
	}

	/// <summary>
	/// pivotDirection is the vector of length targetDistance along the view, turned by the inverse
	/// of rotationDelta; each mode then decides where the eye goes.
	/// </summary>
	private void ComputeCameraPose(out Vector3 position, out Vector3 pivotDirection)
	{
		Vector3 position2 = this.camera.Position;
		Vector3 v = this.camera.Direction * this.targetDistance;
		Quaternion quaternion = Quaternion.Invert(this.rotationDelta);
		quaternion.Normalize();
		pivotDirection = Vector3.Transform(v, quaternion);
		switch (this.dragMode)
		{
		case CameraController.DragMode.Look:
			position = position2;
			return;
		case CameraController.DragMode.BoneOrbit:
			if (base.GetScene().SelectedBone != null)
			{
				Vector3 vector = this.GetPivot();
				// Rotates the eye about the bone pivot by moving the pivot to the origin,
				// rotating, and moving it back.
				Matrix matrix = Matrix.Translation(-vector) * Matrix.RotationQuaternion(quaternion) * Matrix.Translation(vector);
				position = Vector3.TransformCoordinate(position2, matrix);
				return;
			}
			position = position2;
			return;
		case CameraController.DragMode.Orbit:
		{
			// Orbit keeps the old target point fixed and places the eye targetDistance back from
			// it along the turned direction.
			Vector3 v2 = position2 + v;
			position = v2 - pivotDirection;
			return;
		}
		case CameraController.DragMode.Pan:
			position = position2 + this.panOffset;
			pivotDirection = v;
			return;
		// None and a pending pan leave the pose as stored.
		default:
			position = position2;
			pivotDirection = v;
			return;
		}
	}

	/// <summary>
	/// Turns by the fraction of the gap that maxAngle allows: a gap four times maxAngle slerps a
	/// quarter of the way.
	/// </summary>
	private void TurnTowards(Vector3 direction, float maxAngle)
	{
		float num = VectorAngles.AngleBetween(this.camera.Direction, direction);
		if (Math.Abs(num) > VectorAngles.FlipTolerance)
		{
			float amount = Math.Min(maxAngle, Math.Abs(num)) / Math.Abs(num);
			Quaternion quaternion = VectorAngles.RotationBetweenVectors(this.camera.Direction, direction);
			Quaternion quaternion2 = Quaternion.Slerp(Quaternion.Identity, quaternion, amount);
			this.camera.Rotation = quaternion2 * this.camera.Rotation;
		}
	}

	/// <summary>
	/// Uses the selected bone, or the character root when none is selected, and maps its position
	/// into world space through whichever visualizer shows that bone's character.
	/// </summary>
	private Vector3 GetPivot()
	{
		evveTix.CharacterAnimation.Bone3D bone3D;
		if ((bone3D = base.GetScene().SelectedBone) == null)
		{
			bone3D = base.GetCharacter().Root;
		}
		evveTix.CharacterAnimation.Bone3D bone3D2 = bone3D;
		Vector3 vector = bone3D2.WorldPosition;
		if (bone3D2.Character == GetScene().Character3D)
		{
			vector = Vector3.TransformCoordinate(vector, base.GetScene().Character3DVisualizer.GetWorldMatrix());
		}
		else if (base.GetScene().SelectedImportedBone != null)
		{
			vector = Vector3.TransformCoordinate(vector, base.GetScene().TargetCharacter3DVisualizer.GetWorldMatrix());
		}
		return vector;
	}

	/// <summary>
	/// The rotation is rebuilt from the forward axis to the new direction alone, and the offset and
	/// delta are cleared so the next drag starts from the committed pose.
	/// </summary>
	private void CommitCamera()
	{
		Vector3 v;
		Vector3 vector;
		this.ComputeCameraPose(out v, out vector);
		this.camera.Position = v;
		this.camera.Rotation = VectorAngles.RotationBetweenVectors(Vector3.ForwardRH, vector);
		this.panOffset = Vector3.Zero;
		this.rotationDelta = Quaternion.Identity;
	}

	private CameraController.DragMode dragMode;

	private evveTix.Optics.Camera camera;

	/// <summary>
	/// Stored as the turn applied to the scene; ComputeCameraPose applies its inverse to the
	/// camera.
	/// </summary>
	private Quaternion rotationDelta = Quaternion.Identity;

	private Vector3 panOffset = Vector3.Zero;

	private Vector2 dragStart = Vector2.Zero;

	/// <summary>
	/// View and projection captured at the press or pan start; unprojection during a drag uses
	/// these, not the changing scene view.
	/// </summary>
	private Matrix dragView = Matrix.Identity;

	private Matrix dragProjection = Matrix.Identity;

	/// <summary>
	/// Placeholder values until CaptureCamera replaces them from the scene camera.
	/// </summary>
	private float targetDistance = 3.5f;

	private float targetDepth = 0.5f;

	private enum DragMode
	{
		None,
		Pan,
		PanPending,
		Orbit,
		Look,
		BoneOrbit
	}

	/// <summary>
	/// Snapshot of the three values RestoreState needs to put the controller back.
	/// </summary>
	private sealed class CameraState
	{
		public evveTix.Optics.Camera GetCamera()
		{
			return this.camera;
		}

		public void SetCamera(evveTix.Optics.Camera value)
		{
			this.camera = value;
		}

		public float GetDistance()
		{
			return this.distance;
		}

		public void SetDistance(float value)
		{
			this.distance = value;
		}

		public float GetDepth()
		{
			return this.depth;
		}

		public void SetDepth(float value)
		{
			this.depth = value;
		}

		private evveTix.Optics.Camera camera;

		private float distance;

		private float depth;
	}
}
