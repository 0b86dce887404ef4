using System.Numerics;

// The solver's state, which TwoBoneIkSolver.cs and BlendedIkSolver read and write.
internal partial class TwoBoneIkSolver
{
	public sealed partial class IkJoint
	{
		private Vector3 boneOffset;

		private Quaternion restOffset;

		private Quaternion inverseRestRotation;

		private Vector3 localUp;

		public IkJoint(Bone bone) : base(bone)
		{
		}
	}

	protected IkJoint rootJoint;

	protected IkJoint midJoint;

	protected IkJoint tipJoint;

	protected float blendWeight;

	protected Quaternion targetRotation;

	protected Vector3 planeNormal;

	protected Vector3? targetPoint;

	protected Vector3 effectorTarget;
}
