/*
 * Fits a chain of bones to tracked target points with one shared rotation: each bone's offset from
 * the bone centroid is rotated and placed around the target centroid, and each bone's rotation is
 * premultiplied by the same rotation. Callers run Initialize, then SetTarget for the tracked
 * bones, then Solve, and read the results back through GetNodes. Solve checks the input and then
 * uses one of two strategies. RigidAligner averages per-point from-to rotations over three passes.
 * ChainOptimizer lets a simplex search tune three yaw, pitch and roll values to minimise the
 * weighted RMS distance to the targets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

internal sealed class ChainSolver
{
	/// <summary>
	/// Per-bone record. The target stays null for untracked bones, and both solvers fill the solved
	/// position and rotation for every node.
	/// </summary>
	public sealed class ChainNode
	{
		private Bone bone;

		private Vector3? target;

		private Vector3? solvedPosition;

		private Quaternion? solvedRotation;

		public Bone GetBone()
		{
			return bone;
		}

		public void SetBone(Bone value)
		{
			bone = value;
		}

		public Vector3? GetTarget()
		{
			return target;
		}

		public void SetTarget(Vector3? value)
		{
			target = value;
		}

		public Vector3? GetSolvedPosition()
		{
			return solvedPosition;
		}

		public void SetSolvedPosition(Vector3? value)
		{
			solvedPosition = value;
		}

		public Quaternion? GetSolvedRotation()
		{
			return solvedRotation;
		}

		public void SetSolvedRotation(Quaternion? value)
		{
			solvedRotation = value;
		}
	}

	private ChainNode[] nodes;

	private float[] weights;

	private bool useRigidAlignment;

	public ChainNode[] GetNodes()
	{
		return nodes;
	}

	public void Initialize(Bone[] bones, float[] boneWeights)
	{
		nodes = bones.Select(delegate(Bone bone)
		{
			ChainNode node = new ChainNode();
			node.SetBone(bone);
			return node;
		}).ToArray();
		// Without given weights every node weighs 1. ChainOptimizer indexes weights by node
		// position, so a given array needs an entry for each bone.
		weights = ((boneWeights != null) ? boneWeights : nodes.Select((ChainNode node) => 1f).ToArray());
	}

	public void SetTarget(BoneId boneId, Vector3? target)
	{
		// Only the first node whose bone id matches is updated, and First throws when no bone
		// matches.
		nodes.First((ChainNode node) => node.GetBone().GetId() == boneId).SetTarget(target);
	}

	public void Solve()
	{
		Validate();
		if (useRigidAlignment)
		{
			new RigidAligner(nodes).Run();
		}
		else
		{
			SolveByOptimization();
		}
	}

	private void Validate()
	{
		if (nodes == null)
		{
			throw new InvalidOperationException("Please input list of Kinect Tracked Joints first.");
		}
		// At least one target is needed because both solvers divide by the count or weight sum of
		// the tracked nodes.
		if (!nodes.Any((ChainNode node) => node.GetTarget().HasValue))
		{
			throw new InvalidOperationException("Can't do transformation when there are no tracked joints.");
		}
	}

	private void SolveByOptimization()
	{
		ChainOptimizer optimizer = new ChainOptimizer(nodes, weights);
		SimplexOptimizer simplex = new SimplexOptimizer(optimizer, 100);
		DoubleVector2 start = new DoubleVector2(optimizer.ValueCount(), 0.0);
		simplex.Optimize(start);
		// ApplyPose turns the optimizer's final values into the rotation and writes it to every
		// node.
		optimizer.ApplyPose();
	}

	private sealed class RigidAligner
	{
		private ChainNode[] nodes;

		private Vector3 targetCentroid;

		private Vector3 boneCentroid;

		private Quaternion totalRotation = Quaternion.Identity;

		private Vector3 currentCentroid;

		private int count;

		private float[] weights;

		private List<PointState> points;

		public RigidAligner(ChainNode[] nodes)
		{
			this.nodes = nodes;
			points = new List<PointState>();
		}

		public void Run()
		{
			Prepare();
			// Each pass re-centres the points, averages their rotations into one step and composes
			// that step onto totalRotation.
			for (int i = 0; i < 3; i++)
			{
				Iterate();
			}
			ApplyResult();
		}

		private void Prepare()
		{
			targetCentroid = Vector3.Zero;
			boneCentroid = Vector3.Zero;
			count = 0;
			ChainNode[] array = nodes;
			foreach (ChainNode node in array)
			{
				if (node.GetTarget().HasValue)
				{
					targetCentroid += node.GetTarget().Value;
					boneCentroid += node.GetBone().Position;
					count++;
				}
			}
			// These are plain means over tracked nodes only, unlike the weighted centroids that
			// ChainOptimizer uses.
			targetCentroid /= count;
			boneCentroid /= count;
			currentCentroid = boneCentroid;
			weights = new float[count];
			float maxDistance = 0f;
			float meanDistance = 0f;
			for (int index = 0; index < nodes.Length; index++)
			{
				ChainNode node = nodes[index];
				if (node.GetTarget().HasValue)
				{
					points.Add(new PointState
					{
						current = node.GetBone().Position,
						targetOffset = node.GetTarget().Value - targetCentroid
					});
					float distance = (node.GetTarget().Value - targetCentroid).LengthSquared();
					meanDistance += distance;
					maxDistance = Math.Max(distance, maxDistance);
					weights[points.Count - 1] = distance;
				}
			}
			meanDistance /= count;
			for (int j = 0; j < weights.Length; j++)
			{
				// The weight is the squared target distance relative to the mean, floored at 0.5
				// and doubled above 1, so distant points steer the rotation more. For squared
				// distances 1 and 4 the mean is 2.5, so 0.4 is raised to 0.5 and 1.6 is doubled to
				// 3.2.
				weights[j] = Math.Max(weights[j] / meanDistance, 0.5f);
				if (weights[j] > 1f)
				{
					weights[j] *= 2f;
				}
			}
		}

		private void Iterate()
		{
			currentCentroid = Vector3.Zero;
			foreach (PointState point in points)
			{
				currentCentroid += point.current;
			}
			currentCentroid /= count;
			foreach (PointState point in points)
			{
				point.localOffset = point.current - currentCentroid;
				// This is the rotation that would turn this point's current offset onto its target
				// offset.
				point.rotationDelta = VectorExtensions2.FromToRotation(point.localOffset, point.targetOffset);
			}
			Quaternion step = AverageRotation();
			Vector3 sum = Vector3.Zero;
			foreach (PointState point in points)
			{
				// The local offsets sum to zero, so after this rebuild currentCentroid equals
				// targetCentroid and later passes refine only the rotation.
				point.current = targetCentroid + VectorExtensions2.Rotate(step, point.localOffset);
				sum += point.current;
			}
			currentCentroid = sum / count;
			// Each new step acts after the earlier ones, so it multiplies on the left.
			totalRotation = step * totalRotation;
		}

		private void ApplyResult()
		{
			ChainNode[] array = nodes;
			foreach (ChainNode node in array)
			{
				// The original bone positions are used here, not the iterated points, so only
				// totalRotation carries over from the passes; untracked nodes are placed as well.
				node.SetSolvedPosition(targetCentroid + VectorExtensions2.Rotate(totalRotation, node.GetBone().Position - boneCentroid));
				node.SetSolvedRotation(totalRotation * node.GetBone().GetRotation());
			}
		}

		private Quaternion AverageRotation()
		{
			Quaternion first = points[0].rotationDelta;
			Quaternion sum = Quaternion.Multiply(first, weights[0]);
			for (int i = 1; i < points.Count; i++)
			{
				Quaternion delta = points[i].rotationDelta;
				// q and -q are the same rotation, so deltas are flipped into the first delta's
				// hemisphere to keep the weighted sum from cancelling.
				if (Quaternion.Dot(first, delta) < 0f)
				{
					delta = Quaternion.Negate(delta);
				}
				sum = Quaternion.Add(sum, Quaternion.Multiply(delta, weights[i]));
			}
			return Quaternion.Normalize(Quaternion.Multiply(sum, 1f / weights.Sum()));
		}

		internal sealed class PointState
		{
			public Vector3 current;

			public Vector3 localOffset;

			public Vector3 targetOffset;

			public Quaternion rotationDelta;
		}
	}

	private sealed class ChainOptimizer : VectorStateBase
	{
		private ChainNode[] nodes;

		private Vector3[] offsets;

		private float[] weights;

		private Vector3 targetCentroid;

		private Vector3 boneCentroid;

		private double totalWeight;

		/// <summary>
		/// One unit of an optimizer value stands for ten degrees of angle.
		/// </summary>
		private readonly float angleScale = VectorExtensions2.ToRadians(10f);

		public ChainOptimizer(ChainNode[] nodes, float[] weights)
		{
			this.nodes = nodes;
			this.weights = weights;
			float weightSum;
			ComputeCentroids(nodes, out boneCentroid, out targetCentroid, out weightSum, weights);
			totalWeight = weightSum;
			// Offsets are taken for every node, tracked or not, and need boneCentroid, which is
			// computed just above.
			offsets = nodes.Select(new Func<ChainNode, Vector3>(GetOffset)).ToArray();
		}

		public override int ValueCount()
		{
			return 3;
		}

		public override double Evaluate(double[] values)
		{
			ToRotation(values, out Quaternion rotation);
			return ComputeError(ref rotation);
		}

		public void ApplyPose()
		{
			ToRotation(GetValues(), out Quaternion rotation);
			for (int i = 0; i < nodes.Length; i++)
			{
				ChainNode node = nodes[i];
				node.SetSolvedPosition(TransformOffset(offsets[i], ref rotation));
				node.SetSolvedRotation(rotation * node.GetBone().GetRotation());
			}
		}

		private void ToRotation(double[] values, out Quaternion rotation)
		{
			// The three values are scaled by angleScale and read as yaw, pitch and roll; all zeros
			// give the identity rotation.
			rotation = Quaternion.CreateFromYawPitchRoll(angleScale * (float)values[0], angleScale * (float)values[1], angleScale * (float)values[2]);
		}

		private double ComputeError(ref Quaternion rotation)
		{
			float sum = 0f;
			for (int i = 0; i < nodes.Length; i++)
			{
				ChainNode node = nodes[i];
				if (node.GetTarget().HasValue)
				{
					Vector3 position = TransformOffset(offsets[i], ref rotation);
					sum += weights[i] * (node.GetTarget().Value - position).LengthSquared();
				}
			}
			// This is the weighted root-mean-square miss. For example, two targets of weight 1
			// missed by 1 and 3 units give sqrt((1+9)/2) ≈ 2.24.
			return Math.Sqrt(sum / totalWeight);
		}

		private Vector3 TransformOffset(Vector3 offset, ref Quaternion rotation)
		{
			// The translation is fixed by the two centroids, so the search only has to find the
			// rotation.
			return targetCentroid + VectorExtensions2.Rotate(rotation, offset);
		}

		private static void ComputeCentroids(ChainNode[] nodes, out Vector3 boneCenter, out Vector3 targetCenter, out float weightSum, float[] weights)
		{
			boneCenter = Vector3.Zero;
			targetCenter = Vector3.Zero;
			weightSum = 0f;
			for (int i = 0; i < nodes.Length; i++)
			{
				ChainNode node = nodes[i];
				if (node.GetTarget().HasValue)
				{
					float weight = weights[i];
					boneCenter += weight * node.GetBone().Position;
					targetCenter += weight * node.GetTarget().Value;
					weightSum += weight;
				}
			}
			boneCenter /= weightSum;
			targetCenter /= weightSum;
		}

		private Vector3 GetOffset(ChainNode node)
		{
			return node.GetBone().Position - boneCentroid;
		}
	}
}
