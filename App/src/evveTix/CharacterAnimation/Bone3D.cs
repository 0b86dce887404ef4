/*
 * Models one bone of a character skeleton: it holds a rest offset, per-bone scaling, collision
 * capsules, a mass object and gaussian blobs, and reads or writes its rotation in the character's
 * current pose. Every scale change goes through ApplyScale, which rebuilds the working offset and
 * shapes from their Default copies, so those copies must be filled before scaling is applied.
 * World transforms and rotations are built by walking up the Parent chain, combining each bone's
 * pose rotation, looked up by GetDepth, with its offset. AddChild links both directions of the
 * tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using App.Views;
using evveTix.CharacterAnimation.Collision;
using evveTix.CharacterAnimation.Tracking;
using SharpDX;

namespace evveTix.CharacterAnimation
{
	public class Bone3D : JointNode
	{
		private readonly Character3D character;
		private readonly string name;
		private Bone3D parent;
		private readonly List<Bone3D> children = new List<Bone3D>();
		public MassObject MassObject;
		public MassObject DefaultMassObject;
		/// <summary>
		/// Working capsules, rebuilt by ApplyScale from DefaultCollisionObjects at the same index.
		/// </summary>
		private readonly List<Capsule> collisionObjects = new List<Capsule>();
		public List<Capsule> DefaultCollisionObjects = new List<Capsule>();
		public GaussianObject[] GaussianObjects;
		public GaussianObject[] DefaultGaussianObjects;
		private float scale;
		private Vector3 offset;
		private Vector3 defaultOffset;
		private Quaternion rotationInBindPose = Quaternion.Identity;
		/// <summary>
		/// Per-axis scale of this bone; children read it through ParentLocalScale to place their
		/// own offsets.
		/// </summary>
		private Vector3 localScale = Vector3.One;
		public Vector3 ExtraOffset = Vector3.Zero;
		public Vector3 Morph = Vector3.Zero;

		public Bone3D(Character3D character, string name)
		{
			this.character = character;
			this.name = name;
		}

		public Character3D Character => character;

		public override string Name => name;

		public Bone3D Parent
		{
			get => parent;
			private set => parent = value;
		}

		protected override JointNode GetParent()
		{
			return Parent;
		}

		public Vector3 Offset => offset;

		public IReadOnlyList<Bone3D> Children => children;

		public IList<Capsule> CollisionObjects => collisionObjects;

		public override float Influence
		{
			get
			{
				if (MassObject != null)
				{
					return MassObject.Mass;
				}
				return 0f;
			}
		}

		public Vector3 DefaultOffset
		{
			get => defaultOffset;
			// Resets all scaling along with the offset; scale is set to 1 before LocalScale so the
			// ApplyScale run it triggers uses that 1.
			set
			{
				defaultOffset = value;
				offset = value;
				scale = 1f;
				LocalScale = Vector3.One;
				ExtraOffset = Vector3.Zero;
			}
		}

		public Quaternion RotationInBindPose
		{
			get => rotationInBindPose;
			set => rotationInBindPose = value;
		}

		public float Scale
		{
			get => scale;
			// Only this bone is rebuilt, because children's offsets read the parent's localScale,
			// not its scale.
			set
			{
				scale = value;
				ApplyScale();
			}
		}

		public Vector3 LocalScale
		{
			get => localScale;
			// Children are reapplied too, since their offset is their default offset times this
			// value.
			set
			{
				localScale = value;
				ApplyScale();
				ApplyScaleToChildren();
			}
		}

		public void SetGaussianObjectsColors(Color color)
		{
			SetGaussianObjectsColors(color, color, 1f);
		}

		/// <summary>
		/// Ratio picks the split point: with 10 objects and a ratio of 0.3, indices 0 to 2 get
		/// rootColor and 3 to 9 get endColor; a ratio of 1 colors all of them rootColor.
		/// </summary>
		public void SetGaussianObjectsColors(Color rootColor, Color endColor, float rootColorLengthRatio)
		{
			if (GaussianObjects != null)
			{
				for (int i = 0; i < GaussianObjects.Length; i++)
				{
					ref GaussianObject ptr = ref GaussianObjects[i];
					ptr.Color = ((i < (int)(GaussianObjects.Length * rootColorLengthRatio)) ? rootColor : endColor);
				}
			}
		}

		public void SetGaussianObjectColor(Color color, int index)
		{
			// Out-of-range indices and a missing array are ignored silently.
			if (GaussianObjects != null && index >= 0 && index < GaussianObjects.Length)
			{
				GaussianObjects[index].Color = color;
			}
		}

		private Vector3 ParentLocalScale
		{
			get
			{
				if (!(Parent != null))
				{
					return Vector3.One;
				}
				return Parent.localScale;
			}
		}

		/// <summary>
		/// Rest offset shaped only by the parent's per-axis scale, without this bone's uniform
		/// scale.
		/// </summary>
		public Vector3 ShapedOffset => defaultOffset * ParentLocalScale;

		private void ApplyScaleToChildren()
		{
			foreach (Bone3D item in Children)
			{
				item.ApplyScale();
			}
		}

		/// <summary>
		/// Each shape is rebuilt from its default, so repeated calls do not compound. Example:
		/// localScale One and scale 2 doubles the offset and every capsule radius.
		/// </summary>
		private void ApplyScale()
		{
			offset = DefaultOffset * ParentLocalScale * scale;
			Matrix mat = Matrix.Scaling(localScale * scale);
			if (CollisionObjects != null)
			{
				for (int i = 0; i < CollisionObjects.Count; i++)
				{
					Capsule capsule = DefaultCollisionObjects[i];
					Capsule.Transform(ref capsule, ref mat, out var result);
					// Radius factor is the length ratio of the scaled direction to the transformed
					// one; with localScale One it is 1, leaving only the scale multiplier.
					Vector3 vector = result.Direction * localScale;
					float num = vector.Length() / result.Direction.Length();
					result.Radius = DefaultCollisionObjects[i].Radius * num * scale;
					CollisionObjects[i] = result;
				}
			}
			if (this.MassObject != null)
			{
				this.MassObject.Size = DefaultMassObject.Size * localScale * scale;
				this.MassObject.Transform.TranslationVector = DefaultMassObject.Transform.TranslationVector * localScale * scale;
			}
			if (GaussianObjects != null)
			{
				for (int j = 0; j < GaussianObjects.Length; j++)
				{
					GaussianObject gaussianObject = DefaultGaussianObjects[j];
					gaussianObject.Position *= localScale * scale;
					// Radii take the mean of the three axes: localScale (1, 2, 3) gives 2.
					float num2 = (localScale.X + localScale.Y + localScale.Z) / 3f;
					gaussianObject.Radius *= num2 * scale;
					GaussianObjects[j].Radius = gaussianObject.Radius;
					GaussianObjects[j].Position = gaussianObject.Position;
				}
			}
		}

		internal void UpdateBoneIndex()
		{
			// The character's bone index, or -1 without a character, becomes the value GetDepth
			// returns, which indexes the pose rotation and matrix arrays below.
			SetDepth(Character == null ? (-1) : Character.BoneIndex(this));
		}

		public void AddChild(Bone3D child)
		{
			// Sets the back-reference so transform and scale lookups can walk up the tree.
			child.Parent = this;
			children.Add(child);
		}

		/// <summary>
		/// Strict: a bone is not its own descendant. Walks parents up to the root.
		/// </summary>
		public bool IsDescendantOf(Bone3D ancestor)
		{
			if (ancestor == null)
			{
				throw new ArgumentNullException(ResourceStrings4.GetString(-194548333));
			}
			for (Bone3D parent = Parent; parent != null; parent = parent.Parent)
			{
				if (parent == ancestor)
				{
					return true;
				}
			}
			return false;
		}

		public IEnumerable<Bone3D> Descendants
		{
			// Lazy depth-first pre-order: each child comes before its own subtree.
			get
			{
				foreach (Bone3D child in Children)
				{
					yield return child;
					foreach (Bone3D desc in child.Descendants)
					{
						yield return desc;
					}
				}
			}
		}

		public override string ToString()
		{
			return base.ToString() + ResourceStrings4.GetString(-194571964) + Name + ResourceStrings4.GetString(-194571940);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Matrix GetAbsoluteTransform()
		{
			return GetAbsoluteTransform(Character.CurrentPose);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Matrix GetAbsoluteTransform(Pose3D pose)
		{
			// Local times parent, recursively up to the root, where the pose's root translation is
			// applied; each call walks the full chain.
			Matrix value = GetLocalTransform(pose);
			if (Parent == null)
			{
				return value * Matrix.Translation(pose.Translation);
			}
			return value * Parent.GetAbsoluteTransform(pose);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Matrix GetLocalTransform()
		{
			return GetLocalTransform(Character.CurrentPose);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Matrix GetLocalTransform(Pose3D pose)
		{
			// Local transform is the pose rotation for this bone with the scaled offset as
			// translation; ExtraOffset and Morph are not used here.
			Matrix result = Matrix.RotationQuaternion(pose.Rotations[GetDepth()]);
			result.TranslationVector = Offset;
			return result;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Quaternion GetAbsoluteRotation()
		{
			return GetAbsoluteRotation(Character.CurrentPose);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Quaternion GetAbsoluteRotation(Pose3D pose)
		{
			Quaternion quaternion = pose.Rotations[GetDepth()];
			if (Parent == null)
			{
				return quaternion;
			}
			// Parent rotation is multiplied on the left; ToLocalRotation undoes exactly this
			// order.
			return Parent.GetAbsoluteRotation(pose) * quaternion;
		}

		public void SetAbsoluteRotation(Quaternion q)
		{
			// Writes into the character's current pose, so the parent's absolute rotation must
			// already be final when this is called.
			Character.CurrentPose.Rotations[GetDepth()] = ToLocalRotation(q);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Quaternion ToLocalRotation(Quaternion globalRotation)
		{
			return ToLocalRotation(globalRotation, Character.CurrentPose);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Quaternion ToLocalRotation(Quaternion globalRotation, Pose3D pose)
		{
			Quaternion identity = Quaternion.Identity;
			if (Parent != null)
			{
				identity = Parent.GetAbsoluteRotation(pose);
			}
			// At the root the parent rotation is identity, so the global rotation is stored
			// unchanged.
			return Quaternion.Invert(identity) * globalRotation;
		}

		public override Vector3 WorldPosition => GetAbsoluteTransform().TranslationVector;

		public override Quaternion WorldRotation => GetAbsoluteRotation();

		public override Quaternion PoseRotation
		{
			get
			{
				return Character.CurrentPose.Rotations[GetDepth()];
			}
			set
			{
				Character.CurrentPose.Rotations[GetDepth()] = value;
			}
		}

		public override Quaternion ReferenceRotation => Joint.GetAxisRotation();

		public override SwingTwist GetSwingTwist(JointLimits.JointLimitsType limitsType)
		{
			return Joint.GetSwingAndTwist(PoseRotation, limitsType);
		}

		public override double GetJointLimitsCost(JointLimits.JointLimitsType limitsType)
		{
			return Joint.ComputeAxisCost(PoseRotation, limitsType);
		}

		public void CreateDefaultCollisionObject()
		{
			// A leaf has no child to aim at, so it keeps its existing capsules.
			if (Children.Count <= 0)
			{
				return;
			}
			// Capsule runs from the bone origin to the first child's offset, with radius a tenth
			// of its height: a height of 0.5 gives 0.05. The same capsule seeds both lists so they
			// stay index-aligned.
			Capsule capsule = new Capsule(Vector3.Zero, Children[0].Offset, 0f);
			capsule.Radius = capsule.Height * 0.1f;
			CollisionObjects.Clear();
			CollisionObjects.Add(capsule);
			DefaultCollisionObjects.Clear();
			DefaultCollisionObjects.Add(capsule);
		}

		/// <summary>
		/// Sums the capsule intersection value over every pair of this bone's and the other bone's
		/// capsules, each placed by the matrix at its bone's index in pose; with no capsules on
		/// either side the result is 0.
		/// </summary>
		public float Intersect(Bone3D bone, Matrix[] pose)
		{
			float num = 0f;
			Matrix mat = pose[GetDepth()];
			Matrix mat2 = pose[bone.GetDepth()];
			for (int i = 0; i < CollisionObjects.Count; i++)
			{
				Capsule capsule = CollisionObjects[i];
				Capsule.Transform(ref capsule, ref mat, out var result);
				for (int j = 0; j < bone.CollisionObjects.Count; j++)
				{
					capsule = bone.CollisionObjects[j];
					Capsule.Transform(ref capsule, ref mat2, out var result2);
					float num2 = Capsule.Intersect(ref result, ref result2);
					num += num2;
				}
			}
			return num;
		}

		public Bone3D CloneToCharacter(Character3D character)
		{
			Bone3D bone3D = new Bone3D(character, Name);
			bone3D.SetDepth(GetDepth());
			bone3D.IsVisible = IsVisible;
			// DefaultOffset comes before LocalScale because its setter resets LocalScale; the
			// ApplyScale it triggers runs while the clone's capsule lists are still empty.
			bone3D.DefaultOffset = DefaultOffset;
			bone3D.Joint.SetAxisRotation(Joint.GetAxisRotation());
			bone3D.LocalScale = LocalScale;
			bone3D.ExtraOffset = ExtraOffset;
			for (int i = 0; i < DefaultCollisionObjects.Count; i++)
			{
				// Default and working capsules are copied pairwise, keeping the index alignment
				// ApplyScale relies on.
				bone3D.DefaultCollisionObjects.Add(DefaultCollisionObjects[i]);
				bone3D.CollisionObjects.Add(CollisionObjects[i]);
			}
			if (GaussianObjects != null)
			{
				bone3D.DefaultGaussianObjects = new GaussianObject[DefaultGaussianObjects.Length];
				bone3D.GaussianObjects = new GaussianObject[GaussianObjects.Length];
				for (int j = 0; j < GaussianObjects.Length; j++)
				{
					bone3D.DefaultGaussianObjects[j] = DefaultGaussianObjects[j];
					bone3D.GaussianObjects[j] = GaussianObjects[j];
				}
			}
			return bone3D;
		}

		public void CopyGaussianObjectsColorsFrom(Bone3D fromBone)
		{
			if (GaussianObjects != null)
			{
				for (int i = 0; i < GaussianObjects.Length; i++)
				{
					// Only colors are copied; fromBone needs at least as many gaussian objects as
					// this bone.
					GaussianObjects[i].Color = fromBone.GaussianObjects[i].Color;
				}
			}
		}
	}
}
