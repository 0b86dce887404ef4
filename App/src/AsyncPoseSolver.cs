/*
 * Fits a skeleton pose to given joint positions in two stages, each a PoseProblem minimized by a
 * SimplexOptimizer2 and written back into the caller's Pose3D in place. Solve fits the lower body
 * first and re-pins the end joint's rotation. It then fits the upper body with chest rotation if
 * the end bone's first child is mapped. SolveAsync queues Solve on the thread pool, the shared
 * lock makes queued solves run one at a time, and an auto-reset event pairs each finished solve
 * with a WaitForCompletion call.
 */
using System.Diagnostics;
using System.Threading;
using evveTix.CharacterAnimation;
using evveTix.Optimization;
using SharpDX;

internal sealed class AsyncPoseSolver
{
	private readonly BoneLimitSolver _boneSolver;

	private readonly IBoneProcessor _boneProcessor;

	private Vector3[] _jointPositions;

	private Pose3D _pose;

	private readonly Skeleton _skeleton;

	private Quaternion[] _rotations;

	private Quaternion _rootRotation;

	private readonly SkeletonJoint _endJoint;

	private PoseProblem _lowerProblem;

	private SimplexOptimizer2 _lowerOptimizer;

	private DoubleVector _lowerStart;

	private PoseProblem _upperProblem;

	private SimplexOptimizer2 _upperOptimizer;

	private DoubleVector _upperStart;

	/// <summary>
	/// Started and stopped around every Solve but never reset, so its elapsed time is the sum over
	/// all solves.
	/// </summary>
	private readonly Stopwatch _stopwatch;

	private bool _solving;

	private readonly object _syncLock = new object();

	private readonly AutoResetEvent _completed = new AutoResetEvent(initialState: false);

	public AsyncPoseSolver(BoneLimitSolver boneSolver, IBoneProcessor boneProcessor)
	{
		_boneSolver = boneSolver;
		_boneProcessor = boneProcessor;
		_skeleton = boneProcessor.GetBoneMapping();
		_endJoint = boneProcessor.GetBoneTransform(boneSolver.GetEndBone());
		_stopwatch = new Stopwatch();
	}

	public void Solve(Vector3[] jointPositions, Pose3D pose)
	{
		_stopwatch.Start();
		_jointPositions = jointPositions;
		_pose = pose;
		_rotations = _skeleton.CreateBoneRotations(_pose);
		if (_boneProcessor.HasBone(_boneSolver.GetRootBone()) && _boneProcessor.HasBone(_boneSolver.GetHingeBone()) && _boneProcessor.HasBone(_boneSolver.GetEndBone()))
		{
			// Captured before the lower-body fit changes the pose, read at the end joint's depth
			// in the rotation array.
			_rootRotation = _rotations[_endJoint.GetDepth()];
			_lowerProblem = new PoseProblem(_boneSolver, _boneProcessor, jointPositions, _rootRotation, pose, useChestRotation: false, App.Views.JointLimits.JointLimitsType.OLD_IMPLEMENTATION);
			_lowerStart = new DoubleVector(_lowerProblem.GetParameterCount(), 0.0);
			_lowerOptimizer = new SimplexOptimizer2(_lowerProblem, 90);
			_lowerOptimizer.SetMinimumStep(10.0);
			_lowerOptimizer.Minimize(_lowerStart);
			_lowerProblem.ApplyPose(pose);
			// After the lower-body fit moves the parents, the end joint's local rotation is
			// rebuilt from the inverse of its parent's new world rotation and the captured
			// rotation.
			pose.Rotations[_endJoint.GetDepth()] = Quaternion.Invert(_endJoint.Parent.GetWorldRotation(pose)) * _rootRotation;
			if (_boneProcessor.HasBone(_boneSolver.GetEndBone().Children[0]))
			{
				_upperProblem = new PoseProblem(_boneSolver, _boneProcessor, jointPositions, _rootRotation, pose, useChestRotation: true, App.Views.JointLimits.JointLimitsType.OLD_IMPLEMENTATION);
				_upperStart = new DoubleVector(_upperProblem.GetParameterCount(), 0.0);
				_upperOptimizer = new SimplexOptimizer2(_upperProblem, 100);
				_upperOptimizer.SetMinimumStep(1.0);
				_upperOptimizer.Minimize(_upperStart);
				_upperProblem.ApplyPose(pose);
			}
		}
		_stopwatch.Stop();
	}

	public void SolveAsync(Vector3[] jointPositions, Pose3D pose)
	{
		object lockTarget = _syncLock;
		bool lockWasTaken = false;
		try
		{
			// The lock is held only while storing inputs and queueing, so this returns without
			// waiting for the solve.
			Monitor.Enter(lockTarget, ref lockWasTaken);
			_jointPositions = jointPositions;
			_pose = pose;
			ThreadPool.QueueUserWorkItem(SolveWorker, new object[] { jointPositions, pose });
		}
		finally
		{
			if (lockWasTaken)
			{
				Monitor.Exit(lockTarget);
			}
		}
	}

	private void SolveWorker(object state)
	{
		object lockTarget = _syncLock;
		bool lockWasTaken = false;
		try
		{
			// Taking the same lock serializes workers, so two queued solves never use the shared
			// fields at once.
			Monitor.Enter(lockTarget, ref lockWasTaken);
			_solving = true;
			object[] inputs = (object[])state;
			Solve((Vector3[])inputs[0], (Pose3D)inputs[1]);
		}
		finally
		{
			if (lockWasTaken)
			{
				Monitor.Exit(lockTarget);
			}
		}
		// Signalled after the lock is released; an auto-reset event wakes one waiter and resets,
		// so each finished solve releases one WaitForCompletion call.
		_completed.Set();
	}

	public void WaitForCompletion()
	{
		// WaitOne without a timeout blocks until a solve signals.
		if (!_completed.WaitOne())
		{
			return;
		}
		object lockTarget = _syncLock;
		bool lockWasTaken = false;
		try
		{
			Monitor.Enter(lockTarget, ref lockWasTaken);
			_solving = false;
		}
		finally
		{
			if (lockWasTaken)
			{
				Monitor.Exit(lockTarget);
			}
		}
	}
}
