/*
 * Four unrelated helpers share this file. ActorCollection holds a fixed array of character slots
 * and pushes a leg-IK flag into each slot's filter. JointRotationSolver searches for a joint
 * rotation by feeding candidate rotation vectors to a population-based optimizer and scoring each
 * candidate against joint limits and a target rotation. DecoderKind maps a binding target to a
 * factory that builds a data probe. MatrixConverter2 uses an SVD to find null vectors, which drive
 * a constrained fit and a best-fit plane.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using App.Views;
using SharpDX;

internal sealed class ActorCollection
{
	private readonly CharacterSlot[] slots;

	private bool enabled;

	public CharacterSlot this[int index]
	{
		get
		{
			return slots[index];
		}
		set
		{
			// The current flag is applied before the slot is stored, so a slot assigned after
			// SetEnabled still matches the collection.
			if (value.HasFilter())
			{
				value.GetFilter().enableLegIk = enabled;
			}
			slots[index] = value;
		}
	}

	public ActorCollection(int count)
	{
		// Every slot starts as CharacterSlot.Empty, and the array length never changes afterwards.
		slots = (from index in Enumerable.Range(0, count)
			select CharacterSlot.Empty).ToArray();
	}

	public bool GetEnabled()
	{
		return enabled;
	}

	/// <summary>
	/// Stores the flag first so that slots assigned later inherit it, then applies it to the slots
	/// that pass HasFilter.
	/// </summary>
	public void SetEnabled(bool value)
	{
		enabled = value;
		CharacterSlot[] array = slots;
		foreach (CharacterSlot item in from slot in array
			where slot.HasFilter()
			select slot)
		{
			item.GetFilter().enableLegIk = value;
		}
	}

	public void Commit()
	{
		CharacterSlot[] array = slots;
		foreach (CharacterSlot item in from slot in array
			where slot.HasFilter()
			select slot)
		{
			// Only slots with a filter are rebuilt; empty slots are skipped without error.
			item.GetFilter().Rebuild();
		}
	}
}

/// <summary>
/// Each candidate is a three-component rotation vector whose direction is the axis and whose length
/// is the angle. The optimizer evaluates 3 * 10 = 30 candidates per generation.
/// </summary>
internal sealed class JointRotationSolver : ParameterizedModel
{
	private JointLimits joint;

	private Quaternion targetRotation;

	private int iterations;

	private Vector3 targetPosition;

	private Vector3 solvedPosition;

	private JointLimits.JointLimitsType limitsType;

	[SpecialName]
	public override int GetFeatureCount()
	{
		return 3;
	}

	[SpecialName]
	public override int GetOutputCount()
	{
		return GetFeatureCount() * 10;
	}

	[SpecialName]
	public override bool IsTrained()
	{
		// iterations holds the generation count that the context reported during the last Evaluate
		// call.
		return iterations > 200;
	}

	public JointRotationSolver(JointLimits joint, Quaternion targetRotation, JointLimits.JointLimitsType limitsType)
	{
		this.joint = joint;
		this.targetRotation = targetRotation;
		SetParameters(new double[GetFeatureCount()]);
		// The joint direction rotated by the target serves as the reference for the position term
		// in ComputeCost.
		targetPosition = Vector3.Transform(joint.GetDir(), targetRotation);
		this.limitsType = limitsType;
	}

	public override double[] Evaluate(EvaluationContext context, double[][] samples)
	{
		double[] array = new double[GetOutputCount()];
		// samples must have at least GetOutputCount rows, because one cost is written for each
		// candidate.
		for (int i = 0; i < GetOutputCount(); i++)
		{
			array[i] = ComputeCost(samples[i]);
		}
		iterations = context.GetGenerationCount();
		Quaternion quaternion = ToRotation(context.GetBestVector());
		// After scoring, the best vector so far is turned into a rotation, and the joint direction
		// it produces is kept in solvedPosition.
		solvedPosition = Vector3.Transform(joint.GetDir(), quaternion);
		return array;
	}

	private double ComputeCost(double[] parameters)
	{
		Vector3 vector = default(Vector3);
		Quaternion rotation = ToRotation(parameters);
		double num2 = joint.ComputeAxisCost(rotation, limitsType);
		double num3 = QuaternionMath.ShortestAngleTo(rotation, targetRotation);
		vector = Vector3.Transform(joint.GetDir(), rotation) - targetPosition;
		double num4 = vector.Length();
		// Limit violations are weighted ten times the other terms. For example, an axis cost of
		// 0.05, an angle of 0.2 and a distance of 0.1 give 0.5 + 0.2 + 0.1 = 0.8.
		return num2 * 10.0 + num3 + num4;
	}

	private Quaternion ToRotation(double[] parameters)
	{
		Vector3 vector = new Vector3((float)parameters[0], (float)parameters[1], (float)parameters[2]);
		float num = vector.Length();
		// Vectors shorter than 0.001 count as no rotation, which avoids normalizing a near-zero
		// axis. The vector (0, 0, 1.57) becomes axis (0, 0, 1) with angle 1.57.
		if (num < 0.001f)
		{
			return Quaternion.Identity;
		}
		Vector3 vector2 = vector;
		vector2.Normalize();
		Quaternion quaternion = Quaternion.RotationAxis(vector2, num);
		quaternion.Normalize();
		return quaternion;
	}

	public static Quaternion Solve(JointLimits joint, Quaternion targetRotation, JointLimits.JointLimitsType limitsType)
	{
		JointRotationSolver solver = new JointRotationSolver(joint, targetRotation, limitsType);
		EvaluationContext context = new EvaluationContext(solver, new OptimizerStep());
		// A small initial range starts every candidate close to the identity rotation.
		context.InitRange = 0.01;
		context.PopulationSize = solver.GetOutputCount();
		context.MutationScale = 0.8;
		context.CrossoverRate = 0.9;
		// The optimizer runs a fixed 100 steps, with no convergence test.
		for (int i = 0; i < 100; i++)
		{
			context.ContinueRunning();
		}
		return solver.ToRotation(context.GetBestVector());
	}
}

/// <summary>
/// Each instance pairs one binding target with the factory for its probe type. Instances exist only
/// as the static fields below.
/// </summary>
internal sealed class DecoderKind
{
	[Serializable]
	private sealed class DecoderFactory
	{
		public static readonly DecoderFactory Instance = new DecoderFactory();

		internal IDataProbe CreateStandard(IProjectStorage storage, int index, byte[] data, string name)
		{
			return new RemoteProxy(storage, index, data, name);
		}

		internal IDataProbe CreateExtended(IProjectStorage storage, int index, byte[] data, string name)
		{
			return new BinaryItem(storage, index, data, name);
		}

		internal IDataProbe CreateCompact(IProjectStorage storage, int index, byte[] data, string name)
		{
			return new ResourceEntry2(storage, index, data, name);
		}
	}

	private readonly DynamicInvoker.BindingTarget kind;

	private readonly Func<IProjectStorage, int, byte[], string, IDataProbe> factory;

	/// <summary>
	/// None has no factory, so Create on it returns null.
	/// </summary>
	public static readonly DecoderKind None = new DecoderKind(DynamicInvoker.BindingTarget.Generic, null);

	public static readonly DecoderKind Standard = new DecoderKind(DynamicInvoker.BindingTarget.Naturalis, DecoderFactory.Instance.CreateStandard);

	public static readonly DecoderKind Extended = new DecoderKind(DynamicInvoker.BindingTarget.Mixamo, DecoderFactory.Instance.CreateExtended);

	public static readonly DecoderKind Compact = new DecoderKind(DynamicInvoker.BindingTarget.iPi, DecoderFactory.Instance.CreateCompact);

	public static readonly DecoderKind Custom = new DecoderKind(DynamicInvoker.BindingTarget.StandardRigged, (IProjectStorage storage, int index, byte[] data, string name) => new ResourceEntry2(storage, index, data, name));

	private static readonly IEnumerable<DecoderKind> allKinds = new DecoderKind[5] { None, Standard, Extended, Compact, Custom };

	private DecoderKind(DynamicInvoker.BindingTarget kind, Func<IProjectStorage, int, byte[], string, IDataProbe> factory)
	{
		this.kind = kind;
		this.factory = factory;
	}

	/// <summary>
	/// The search is linear and returns the first match; any target not listed falls back to None.
	/// </summary>
	public static DecoderKind FromKind(DynamicInvoker.BindingTarget target)
	{
		DecoderKind result = None;
		foreach (DecoderKind item in allKinds)
		{
			if (item.kind == target)
			{
				result = item;
				break;
			}
		}
		return result;
	}

	public IDataProbe Create(IProjectStorage storage, int index, byte[] data, string name)
	{
		if (factory == null)
		{
			return null;
		}
		return factory(storage, index, data, name);
	}
}

public static class MatrixConverter2
{
	public static double[] SolveSystem(ValueSourceBase source)
	{
		return NullVector(source.GetMatrix());
	}

	public static double[] NullVector(double[,] matrix)
	{
		DecomposeSvd(matrix, out double[,] u, out double[] _, out double[,] vt);
		double[] array = new double[matrix.GetLength(1)];
		for (int i = 0; i < array.Length; i++)
		{
			// The result is the last row of vt, which is the right singular vector for the last
			// singular value. This unit vector x makes |matrix * x| smallest when that value is
			// the smallest.
			array[i] = vt[vt.GetLength(0) - 1, i];
		}
		return array;
	}

	public static double[] LeastSquaresFit(double[,] coefficients, double[,] constraints)
	{
		DecomposeSvd(constraints, out double[,] basis, out double[] singularValues, out double[,] _);
		int num = 0;
		// The count stops at the first singular value that is exactly zero. The first num columns
		// of basis then span the range of constraints.
		for (int i = 0; i < singularValues.Length && singularValues[i] != 0.0; i++)
		{
			num++;
		}
		ValueSourceBase projected = new ValueSourceBase(coefficients.GetLength(0), num);
		for (int j = 0; j < projected.GetPrimaryCount(); j++)
		{
			for (int k = 0; k < num; k++)
			{
				double num2 = 0.0;
				for (int l = 0; l < coefficients.GetLength(1); l++)
				{
					// The coefficients are expressed in that basis, which requires coefficients to
					// have as many columns as constraints has rows.
					num2 += coefficients[j, l] * basis[l, k];
				}
				projected.SetCell(num2, j, k);
			}
		}
		double[] array = SolveSystem(projected);
		double[] array2 = new double[coefficients.GetLength(1)];
		for (int m = 0; m < array2.Length; m++)
		{
			double num3 = 0.0;
			for (int n = 0; n < num; n++)
			{
				// The reduced null vector is mapped back through the basis, so the result lies in
				// the column space of constraints.
				num3 += basis[m, n] * array[n];
			}
			array2[m] = num3;
		}
		return array2;
	}

	public static void DecomposeSvd(double[,] matrix, out double[,] u, out double[] w, out double[,] vt)
	{
		u = new double[matrix.GetLength(0), matrix.GetLength(0)];
		w = new double[Math.Min(matrix.GetLength(0), matrix.GetLength(1))];
		vt = new double[matrix.GetLength(1), matrix.GetLength(1)];
		MatrixDecomposition.DecomposeZeroBased(matrix, matrix.GetLength(0), matrix.GetLength(1), 2, 2, 2, ref w, ref u, ref vt);
	}

	public static Vector3 Centroid(List<Vector3> points)
	{
		Vector3 zero = Vector3.Zero;
		foreach (Vector3 item in points)
		{
			// Each point is divided by the count before it is added. An empty list skips the loop
			// and returns the zero vector.
			zero += item / points.Count;
		}
		return zero;
	}

	public static Plane FitPlane(List<Vector3> points)
	{
		if (points.Count < 3)
		{
			throw new ArgumentOutOfRangeException();
		}
		Vector3 vector = Centroid(points);
		ValueSourceBase centered = new ValueSourceBase(points.Count, 3);
		for (int i = 0; i < points.Count; i++)
		{
			Vector3 vector2 = points[i];
			centered[i, 0] = vector2.X - vector.X;
			centered[i, 1] = vector2.Y - vector.Y;
			centered[i, 2] = vector2.Z - vector.Z;
		}
		// The rows are the centered points, and the null vector is their direction of least
		// spread, which becomes the plane normal.
		double[] array = SolveSystem(centered);
		Plane result = new Plane((float)array[0], (float)array[1], (float)array[2], 0f);
		result.Normalize();
		// D is chosen so that the centroid lies on the plane.
		result.D = 0f - Vector3.Dot(vector, result.Normal);
		return result;
	}

	public static Vector3 ProjectOntoPlane(Vector3 point, Plane plane)
	{
		// Dividing by the squared normal length keeps the result correct when the normal is not
		// unit length. For the plane z = 2 (normal (0, 0, 1), D = -2) and the point (1, 1, 5), (-2
		// + 5) / 1 = 3, so the result is (1, 1, 2).
		Vector3 vector = plane.Normal * ((plane.D + Vector3.Dot(plane.Normal, point)) / plane.Normal.LengthSquared());
		return point - vector;
	}
}
