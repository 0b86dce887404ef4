using System.Diagnostics;
using System.Numerics;

/// <summary>
/// Base of the bone-chain IK solvers (TwoBoneIkSolver, IkChainSolver): holds the chain's root
/// bone, the goal and the weight, validates the chain once when its root is set and then lets
/// the solver capture its rest state.
/// </summary>
internal abstract class ChainBase
{
	public class ChainNode
	{
		private readonly Bone bone;

		public float SquaredLength;

		public Vector3 SolvedPosition;

		public Quaternion SolvedRotation;

		public ChainNode(Bone bone)
		{
			this.bone = bone;
			SolvedRotation = Quaternion.Identity;
		}

		public Bone GetBone()
		{
			return bone;
		}
	}

	private bool ready;

	public Vector3 GoalPosition;

	public float Weight = 1f;

	public Bone RootBone { get; private set; }

	public bool IsReady()
	{
		return ready;
	}

	/// <summary>
	/// Sets the bone the chain hangs from; a valid chain then captures its rest state and is
	/// ready to solve, an invalid one reports why and stays not ready.
	/// </summary>
	public void SetRoot(Bone root)
	{
		RootBone = root;
		string error = string.Empty;
		ready = Validate(ref error);
		if (!ready)
		{
			ReportError(error);
			return;
		}
		InitializeJoints();
	}

	protected void ReportError(string message)
	{
		Trace.TraceWarning(message);
	}

	public abstract bool Validate(ref string error);

	protected abstract void InitializeJoints();

	public abstract void Solve();
}
