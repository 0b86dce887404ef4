/*
 * Holds a character's joints in an ordered list with two index lookups, a reference pose and a
 * current pose, and a world transform built from a rotation, a uniform scale and a translation.
 * Pose methods fill per-bone arrays in list order, indexing each slot by the joint's GetDepth(). A
 * parent's world matrix or rotation is read from its slot, so it must already be filled. The
 * coordinate-system setters rebuild the transform and raise PropertyChanged. CloneRemapped
 * rebuilds the joint list and hierarchy in a new instance.
 */
using cytaRia;
using evveTix.CharacterAnimation;
using SharpDX;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Matrix = SharpDX.Matrix;

public sealed class Skeleton : INotifyPropertyChanged, IDisposable
{
	public Object Tag;

	public String Label = "Character";

	public List<ImportedMeshData> Textures;

	private float coordinateSystemScale = 1.0f;

	private Quaternion coordinateSystemRotation = Quaternion.Identity;

	private Vector3 coordinateSystemTranslation = Vector3.Zero;

	private Matrix coordinateSystemTransform = Matrix.Identity;

	private List<SkeletonJoint> bones = new List<SkeletonJoint>();

	/// <summary>
	/// Name to list index. The lookup is exact and case-sensitive, unlike FindBone. It is filled
	/// only by AddBone.
	/// </summary>
	private Dictionary<string, int> bonesByName = new Dictionary<string, int>();

	/// <summary>
	/// Joint object to list index. It is kept in step with bonesByName by AddBone.
	/// </summary>
	private Dictionary<SkeletonJoint, int> bonesDict = new Dictionary<SkeletonJoint, int>();

	public SkeletonJoint RootBone;

	public SkeletonJoint EndEffector;

	public SkeletonJoint AimBone;

	public float BoundsHeight;

	public BoundingBox Bounds;

	public float CoordinateSystemScale
	{
		get { return coordinateSystemScale; }
		// Each setter rebuilds the combined transform before notifying, so a listener reading
		// CoordinateSystemTransform sees the new value.
		set
		{
			coordinateSystemScale = value;
			CreateCoordSysTransform();
			OnPropertyChanged("CoordinateSystemScale");
			OnPropertyChanged("CoordinateSystemTransform");
		}
	}

	public Quaternion CoordinateSystemRotation
	{
		get { return coordinateSystemRotation; }
		set
		{
			coordinateSystemRotation = value;
			CreateCoordSysTransform();
			OnPropertyChanged("CoordinateSystemRotation");
			OnPropertyChanged("CoordinateSystemTransform");
		}
	}

	public Vector3 CoordinateSystemTranslation
	{
		get { return coordinateSystemTranslation; }
		set
		{
			coordinateSystemTranslation = value;
			CreateCoordSysTransform();
			OnPropertyChanged("CoordinateSystemTranslation");
			OnPropertyChanged("CoordinateSystemTransform");
		}
	}

	public Matrix CoordinateSystemTransform
	{
		get { return coordinateSystemTransform; }
	}

	private void CreateCoordSysTransform()
	{
		// With SharpDX's row-vector convention, points are rotated first, then scaled, then
		// translated, so the translation is not scaled.
		coordinateSystemTransform = Matrix.RotationQuaternion(CoordinateSystemRotation)
			* Matrix.Scaling(CoordinateSystemScale) * Matrix.Translation(CoordinateSystemTranslation);
	}

	public IReadOnlyList<SkeletonJoint> Bones
	{
		get { return this.bones; }
	}

	private Pose3D refPose;
	public Pose3D RefPose
	{
		get { return this.refPose; }
		set { this.refPose = value; }
	}

	/// <summary>
	/// Grows Bounds to contain vect; vect is not changed. For example, from a zero box, adding (1,
	/// 2, -1) gives a minimum of (0, 0, -1), a maximum of (1, 2, 0) and a BoundsHeight of 2.
	/// Starting from the default box, the origin always stays inside.
	/// </summary>
	public void ExpandBounds(ref Vector3 vect)
	{
		UpdateBoundingBox(ref this.Bounds, ref vect);
		BoundsHeight = this.Bounds.Maximum.Y - this.Bounds.Minimum.Y;
	}

	static private void UpdateBoundingBox(ref BoundingBox box, ref Vector3 vect)
	{
		box.Maximum.X = Math.Max(box.Maximum.X, vect.X);
		box.Maximum.Y = Math.Max(box.Maximum.Y, vect.Y);
		box.Maximum.Z = Math.Max(box.Maximum.Z, vect.Z);
		box.Minimum.X = Math.Min(box.Minimum.X, vect.X);
		box.Minimum.Y = Math.Min(box.Minimum.Y, vect.Y);
		box.Minimum.Z = Math.Min(box.Minimum.Z, vect.Z);
	}

	//------------------------------------------------------------------
	private Pose3D curPose;
	public Pose3D CurrentPose
	{
		get { return this.curPose; }
		set { this.curPose = value; OnPropertyChanged("CurrentPose"); }
	}

	#region IndexAccessors
	/// <summary>
	/// Accessor for getting Bone by its name. Null is returned if Bone with this name is not found.
	/// </summary>
	public SkeletonJoint this[string name]
	{
		// Exact, case-sensitive lookup through bonesByName. A null name throws from the dictionary
		// instead of returning null.
		get
		{
			int idx = this.IndexOf(name);
			return idx < 0 ? null : this.Bones[idx];
		}
	}

	public SkeletonJoint FindBone(string name)
	{
		// A linear scan with case-insensitive comparison, so it can find a bone that the indexer
		// misses because of case.
		return this.bones.Find(b => String.Compare(b.Name, name, true) == 0);
	}
	public int IndexOf(SkeletonJoint b)
	{
		// A joint that was never added throws KeyNotFoundException; only null maps to -1.
		return b == null ? -1 : this.bonesDict[b];
	}
	public int IndexOf(string name)
	{
		return this.bonesByName.ContainsKey(name) ? this.bonesByName[name] : -1;
	}
	public bool ContainsBone(string name)
	{
		return this.IndexOf(name) >= 0;
	}
	public void AddBone(SkeletonJoint bone)
	{
		// The duplicate check runs before any collection is touched, so a rejected bone leaves the
		// skeleton unchanged.
		if (this.ContainsBone(bone.Name))
			throw new ApplicationException(string.Format("Bone \"{0}\" already exists in the list.", bone.Name));

		this.bones.Add(bone);
		// A bone's index is its position in the list, and both lookups record that same position.
		int idx = this.bones.Count - 1;
		this.bonesByName.Add(bone.Name, idx);
		this.bonesDict.Add(bone, idx);
		// Called only after the bone is registered in all three collections.
		bone.AttachToCharacter();
	}
	#endregion
	
	//--------------------------------------------------------------------------
	// Pose transformation
	//--------------------------------------------------------------------------
	public void ComputeRefMatrices(Matrix[] transforms)
	{
		// Works in list order, so each parent must come before its children for its global matrix
		// to be ready.
		foreach (SkeletonJoint b in this.Bones)
		{
			ComputeRefBoneMatrix(transforms, b);
		}
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public void ComputeRefBoneMatrix(Matrix[] transforms, SkeletonJoint b)
	{
		// local coordinate system
		transforms[b.GetDepth()] = Matrix.RotationQuaternion(RefPose.Rotations[b.GetDepth()]);
		// The rotation comes from RefPose and the translation from the joint's own local offset.
		transforms[b.GetDepth()].TranslationVector = b.LocalTranslation;
		// global coordinate system
		if (b.Parent != null)
		{
			// The matrix is multiplied in place by the parent's global matrix. A root bone is left
			// in local space here, without CoordinateSystemTransform, unlike
			// ComputePoseBoneMatrix.
			Matrix.Multiply(ref transforms[b.GetDepth()], ref transforms[(b.Parent).GetDepth()], out transforms[b.GetDepth()]);
		}
	}
	public Matrix[] CreateBoneMatrices(Pose3D pose)
	{
		// Sized by bone count, because slots are indexed by each joint's GetDepth().
		Matrix[] transforms = new Matrix[this.Bones.Count];
		FillBoneMatrices(pose, transforms);
		return transforms;
	}

	public void FillBoneMatrices(Matrix[] transforms)
	{
		FillBoneMatrices(this.curPose, transforms);
	}
	public void FillBoneMatrices(Pose3D pose, Matrix[] transforms)
	{
		// List order again requires parents before children.
		foreach (SkeletonJoint b in this.Bones)
		{
			ComputePoseBoneMatrix(pose, transforms, b);
		}
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	static public void ComputePoseBoneMatrix(Pose3D pose, Matrix[] transforms, SkeletonJoint b)
	{
		// local coordinate system
		transforms[b.GetDepth()] = b.GetLocalMatrix(pose);
		// global coordinate system
		if (b.Parent == null)
		{
			// Only root bones receive the character's coordinate-system transform; children
			// inherit it through their parent's slot.
			transforms[b.GetDepth()] = transforms[b.GetDepth()] * b.Character.CoordinateSystemTransform;
		}
		else
		{
			// Local times parent gives the global matrix under SharpDX's row-vector order.
			Matrix.Multiply(ref transforms[b.GetDepth()], ref transforms[(b.Parent).GetDepth()], out transforms[b.GetDepth()]);
		}
	}

	//--------------------------------------------------------------------------
	public void FillBoneRotations(Quaternion[] transforms)
	{
		ComputeBoneRotations(this.CurrentPose, transforms);
	}
	public void ComputeBoneRotations(Pose3D pose, Quaternion[] transforms)
	{
		for (int i = 0; i < this.Bones.Count; i++)
		{
			if (this.Bones[i].Parent == null)
			{
				// Root rotations are prefixed with the coordinate-system rotation, which matches
				// what the matrix path does with the full transform.
				transforms[i] = this.CoordinateSystemRotation * pose.Rotations[i];
			}
			else
			{
				int par = (this.Bones[i].Parent).GetDepth();
				// Reads the parent's already-computed slot, so the parent must have a lower index
				// than the child.
				transforms[i] = transforms[par] * pose.Rotations[i];
			}
		}
	}

	public Quaternion[] CreateBoneRotations(Pose3D pose)
	{
		// The array follows the pose's rotation count while the fill loop runs over Bones.Count,
		// so the pose needs at least one rotation per bone.
		Quaternion[] transforms = new Quaternion[pose.Rotations.Length];
		ComputeBoneRotations(pose, transforms);
		return transforms;
	}

	public void SolveIk(Pose3D pose, Vector3 vect)
	{
		Vector3? dummy = null;
		this.SolveIk(pose, vect, ref dummy);
	}

	public void SolveIk(Pose3D pose, Vector3 vect, ref Vector3? updatedDir)
	{
		Matrix mtx;
		// The target is expressed in the space of the end effector's parent, taken from the
		// reference pose. A root end effector uses the character's coordinate system instead.
		if (this.EndEffector.Parent == null)
			mtx = this.CoordinateSystemTransform;
		else
			mtx = this.EndEffector.Parent.GetWorldMatrix(this.RefPose);
		// Matrix.Invert() inverts in place, turning the parent-to-world matrix into a
		// world-to-parent matrix.
		mtx.Invert();
		pose.Translation = Vector3.TransformCoordinate(vect, mtx);

		// The direction is brought only into character space, not into the parent's space.
		// TransformNormal ignores translation.
		if (updatedDir != null)
		{
			mtx = this.CoordinateSystemTransform;
			mtx.Invert();

			updatedDir = Vector3.TransformNormal(updatedDir.Value, mtx);
		}
	}

	//--------------------------------------------------------------------------
	//--------------------------------------------------------------------------
	public event PropertyChangedEventHandler PropertyChanged;

	void OnPropertyChanged(string propertyName)
	{
		if (PropertyChanged != null)
			PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
	}

	public Skeleton CloneRemapped(IReadOnlyDictionary<string, string> remapForRefPoseOverride)
	{
		Skeleton copy = new Skeleton();
		SkeletonJoint b, b2;
		SkeletonJoint copyBone_c;

		// First pass: clone every bone in the same order, so indices and GetDepth() slots match
		// between the two skeletons. mappedPoseName stays null when there is no map, no entry, or
		// the bone name is empty.
		for (int i = 0; i < this.Bones.Count; i++)
		{
			b = this.Bones[i];
			String mappedPoseName = null;
			if (remapForRefPoseOverride != null && !String.IsNullOrEmpty(b.Name))
				remapForRefPoseOverride.TryGetValue(b.Name, out mappedPoseName);
			SkeletonJoint copyBone = b.CloneForCharacter(copy, mappedPoseName);
			copy.AddBone(copyBone);
		}

		// Second pass: links children only after all clones exist, finding each child's clone
		// through its index.
		for (int i = 0; i < this.Bones.Count; i++)
		{
			b = this.Bones[i];
			for (int ic = 0; ic < b.Children.Count; ic++)
			{
				b2 = b.Children[ic];
				copyBone_c = copy.Bones[b2.GetDepth()];
				copy.Bones[i].AddChild(copyBone_c);
			}
		}
		copy.BoundsHeight = this.BoundsHeight;

		// Uses the setters so the copy's combined transform is rebuilt; there are no listeners yet
		// on the new object.
		copy.CoordinateSystemScale = this.CoordinateSystemScale;
		copy.CoordinateSystemRotation = this.CoordinateSystemRotation;
		copy.CoordinateSystemTranslation = this.CoordinateSystemTranslation;

		// RootBone must be set on the source, or this throws. A missing EndEffector falls back to
		// the root, and AimBone stays null if unset. Tag, Label and Textures are not copied.
		copy.RootBone = copy.Bones[this.RootBone.GetDepth()];
		if (this.EndEffector != null)
			copy.EndEffector = copy.Bones[this.EndEffector.GetDepth()];
		else
			copy.EndEffector = copy.RootBone;
		if (this.AimBone != null)
			copy.AimBone = copy.Bones[this.AimBone.GetDepth()];

		// RefPose must be non-null. CurrentPose starts as a second, separate clone of the
		// reference pose.
		copy.RefPose = this.RefPose.Clone();
		copy.CurrentPose = copy.RefPose.Clone();
		copy.Bounds = this.Bounds;

		return copy;
	}


	//-----------------------------------------------------------------------------------
	//						Iterators
	//-----------------------------------------------------------------------------------
	public IEnumerable<SkeletonJoint> EnumerateHierarchy()
	{
		// With no root the result is an empty sequence, not null.
		SkeletonJoint root = this.RootBone;
		if (root == null)
			return new SkeletonJoint[0];

		return SkeletonJoint.WalkSubtree(root);
	}

	static IEnumerable<SkeletonJoint> BFS_allDescendants(SkeletonJoint root, SkeletonJoint prevBone, SkeletonJoint nextBone)
	{
		// Yields the root, then its other children, then prevBone and nextBone if they are
		// non-null, so those two always come last. They are yielded even when they are not
		// children of root.
		yield return root;
		// Except also drops duplicate entries, and passing null in the exclusion array is
		// harmless.
		foreach (var bone in root.Children.Except(new[] { prevBone, nextBone }))
		{
			yield return bone;
		}
		if (prevBone != null)
			yield return prevBone;
		if (nextBone != null)
			yield return nextBone;
	}

	public void Dispose()
	{
		DisposeTextures();
	}

	private void DisposeTextures()
	{
		// The Textures list is kept, so a second Dispose passes the same textures to SafeDispose
		// again.
		if (Textures != null)
		{
			foreach (ImportedMeshData mesh in Textures)
			{
				if (mesh != null)
					DisposableHelper.SafeDispose(mesh.Texture);
			}
		}
	}

	public void ClearTextures()
	{
		DisposeTextures();
		// Dropping the list after disposing means later Dispose calls find nothing to release.
		Textures = null;
	}
}
