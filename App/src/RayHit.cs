/*
 * Intersects a ray with a triangle of JointState2 vertices. On a hit it interpolates velocity and
 * UV by barycentric weights and picks the id and weight from the vertices. Misses return Empty,
 * whose IsHit is false.
 */
using System;
using SharpDX;

internal struct RayHit
{
	public static readonly RayHit Empty;

	public readonly bool IsHit;

	public readonly JointState2 Hit;

	private RayHit(JointState2 hit)
	{
		IsHit = true;
		Hit = hit;
	}

	public static RayHit Intersect(ref Ray ray, ref JointState2 a, ref JointState2 b, ref JointState2 c)
	{
		zalleLixMath.Vector3d pa = VectorConversions.ToZalleLixMathVector3d(a.Position);
		zalleLixMath.Vector3d pb = VectorConversions.ToZalleLixMathVector3d(b.Position);
		zalleLixMath.Vector3d pc = VectorConversions.ToZalleLixMathVector3d(c.Position);
		zalleLixMath.Vector3d origin = VectorConversions.ToZalleLixMathVector3d(ray.Position);
		zalleLixMath.Vector3d direction = VectorConversions.ToZalleLixMathVector3d(ray.Direction);

		// The normal is not normalised; the barycentric ratios below divide by its squared length
		// instead.
		zalleLixMath.Vector3d normal = (pb - pa) * (pc - pa);
		double denominator = direction | normal;
		// A ray parallel to the plane misses; the zero test is done after converting the
		// denominator to float.
		if (MathUtil.IsZero((float)denominator))
		{
			return Empty;
		}

		double distance = (-(normal | origin) + (normal | pa)) / denominator;
		// Hits behind the ray origin miss; a distance of exactly 0 still counts.
		if (distance < 0d)
		{
			return Empty;
		}

		zalleLixMath.Vector3d point = origin + distance * direction;
		double normalLengthSquared = normal | normal;

		zalleLixMath.Vector3d edgeCross = (pb - pa) * (point - pa);
		float weightC = (float)((normal | edgeCross) / normalLengthSquared);
		// Weights down to -1e-6 are accepted and then clamped to the range 0 to 1, so hits on an
		// edge are not lost to rounding.
		if (weightC < -1e-06f)
		{
			return Empty;
		}
		weightC = Math.Max(0f, Math.Min(1f, weightC));

		edgeCross = (pc - pb) * (point - pb);
		float weightA = (float)((normal | edgeCross) / normalLengthSquared);
		if (weightA < -1e-06f)
		{
			return Empty;
		}
		weightA = Math.Max(0f, Math.Min(1f, weightA));

		// The remaining weight: weightA 0.2 and weightC 0.3 give weightB 0.5.
		float weightB = 1f - weightA - weightC;
		if (weightB < -1e-06f)
		{
			return Empty;
		}
		weightB = Math.Max(0f, Math.Min(1f, weightB));

		var result = new JointState2
		{
			Position = MathConversionExtensions.ToSharpDxVector3(point),
			Velocity = weightA * a.Velocity + weightB * b.Velocity + weightC * c.Velocity,
			Uv = weightA * a.Uv + weightB * b.Uv + weightC * c.Uv
		};

		float influenceA = weightA * a.Weight;
		float influenceB = weightB * b.Weight;
		float influenceC = weightC * c.Weight;

		// If all three ids match, the weighted influences are summed. Otherwise the vertex with
		// the largest influence gives its id and its own unscaled weight, with ties going to a,
		// then b, then c.
		if (a.Id == b.Id && a.Id == c.Id)
		{
			result.Id = a.Id;
			result.Weight = influenceA + influenceB + influenceC;
		}
		else if (influenceA >= influenceB && influenceA >= influenceC)
		{
			result.Id = a.Id;
			result.Weight = a.Weight;
		}
		else if (influenceB >= influenceA && influenceB >= influenceC)
		{
			result.Id = b.Id;
			result.Weight = b.Weight;
		}
		else
		{
			result.Id = c.Id;
			result.Weight = c.Weight;
		}

		return new RayHit(result);
	}
}
