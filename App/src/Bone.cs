public sealed class Bone
{
	private BoneId _Id;

	private System.Numerics.Vector3 _Position;

	private System.Numerics.Quaternion _Rotation;

	private Bone _Parent;

	private int _BoneIndex;

	private RotationTransform _Transform;

	public Bone(int boneIndex, BoneId id, Bone parent, RotationTransform transform)
	{
		SetBoneIndex(boneIndex);
		SetId(id);
		Parent = parent;
		SetTransform(transform);
	}

	public BoneId GetId()
	{
		return _Id;
	}

	private void SetId(BoneId value)
	{
		_Id = value;
	}

	/// <summary>
	/// This is the rotation relative to the parent: inverse(parent rotation) * own rotation. A root
	/// bone has no parent and uses identity instead.
	/// </summary>
	public System.Numerics.Quaternion GetPoseAbsoluteRotation()
	{
		return System.Numerics.Quaternion.Inverse(GetRestAbsoluteRotation()) * GetRotation();
	}

	public System.Numerics.Vector3 Position
	{
		get
		{
			return _Position;
		}
		set
		{
			_Position = value;
		}
	}

	public System.Numerics.Quaternion GetRotation()
	{
		return _Rotation;
	}

	public void SetRotation(System.Numerics.Quaternion value)
	{
		_Rotation = value;
	}

	public Bone Parent
	{
		get
		{
			return _Parent;
		}
		private set
		{
			_Parent = value;
		}
	}

	public int GetBoneIndex()
	{
		return _BoneIndex;
	}

	private void SetBoneIndex(int value)
	{
		_BoneIndex = value;
	}

	public RotationTransform GetTransform()
	{
		return _Transform;
	}

	private void SetTransform(RotationTransform value)
	{
		_Transform = value;
	}

	private System.Numerics.Quaternion GetRestAbsoluteRotation()
	{
		if (Parent != null)
		{
			return Parent.GetRotation();
		}
		return System.Numerics.Quaternion.Identity;
	}

	public System.Numerics.Vector3 Transform(System.Numerics.Vector3 p)
	{
		// The product inverse(parentRot) * rot * inverse(rot) collapses to the inverse of the
		// parent rotation, so p is rotated into the parent's frame. For a root bone this is the
		// identity.
		return VectorExtensions2.Rotate(GetPoseAbsoluteRotation() * System.Numerics.Quaternion.Inverse(GetRotation()), p);
	}

	public void CalcMatrices(bool bInvert)
	{
		if (GetTransform() != null)
		{
			// The transform works on the parent-relative rotation, and its result is put back into
			// absolute form by multiplying with the parent's rotation. When bMatchRest is false,
			// the rotation stays unchanged.
			System.Numerics.Quaternion quaternion = GetTransform().TryApplyRotation(GetPoseAbsoluteRotation(), bInvert, out var bMatchRest);
			if (bMatchRest)
			{
				SetRotation(GetRestAbsoluteRotation() * quaternion);
			}
		}
	}
}
