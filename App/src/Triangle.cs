/*
 * Holds three vertices with a unit normal and the cross-product length, both set to zero when the
 * triangle is degenerate. Angle and plane-distance queries build on these. Flip and Transform
 * return new triangles and leave this one unchanged.
 */
using System;
using SharpDX;

internal sealed class Triangle
{
	public readonly Vector3 VertexA;
	public readonly Vector3 VertexB;
	public readonly Vector3 VertexC;
	public readonly Vector3 normal;
	public readonly float normalMagnitude;

	public Triangle(Vector3 a, Vector3 b, Vector3 c)
	{
		VertexA = a;
		VertexB = b;
		VertexC = c;
		// The cross-product length is twice the area. For example, (0,0,0), (1,0,0), (0,1,0) gives
		// normal (0,0,1) with magnitude 1.
		normal = Vector3.Cross(b - a, c - a);
		normalMagnitude = normal.Length();
		if (normalMagnitude > float.Epsilon)
		{
			normal /= normalMagnitude;
			return;
		}
		normal = Vector3.Zero;
		normalMagnitude = 0f;
	}

	public static readonly Triangle Empty = new Triangle(Vector3.Zero, Vector3.Zero, Vector3.Zero);

	public bool IsDegenerate()
	{
		return normalMagnitude == 0f;
	}

	public Triangle Flip()
	{
		// Swapping A and B reverses the winding, so the new normal points the opposite way.
		return new Triangle(VertexB, VertexA, VertexC);
	}

	public Triangle Transform(Quaternion rotation, Vector3 translation)
	{
		Vector3 a = Vector3.Transform(VertexA, rotation) + translation;
		Vector3 b = Vector3.Transform(VertexB, rotation) + translation;
		Vector3 c = Vector3.Transform(VertexC, rotation) + translation;
		return new Triangle(a, b, c);
	}

	public float AngleTo(Triangle other)
	{
		if (IsDegenerate() || other.IsDegenerate())
		{
			return 0f;
		}
		// Both normals are unit length, so the result is in radians from 0 to π. Rounding can put
		// the dot product just past ±1, where Acos returns NaN, so it is clamped first.
		return (float)Math.Acos(Math.Max(-1f, Math.Min(1f, Vector3.Dot(normal, other.normal))));
	}

	public float SignedDistance(Vector3 point)
	{
		Vector3 offset = point - VertexA;
		// A degenerate triangle has no plane, so the distance to vertex A is returned instead,
		// always non-negative.
		if (IsDegenerate())
		{
			return offset.Length();
		}
		return Vector3.Dot(offset, normal);
	}

	public float Distance(Vector3 point)
	{
		return Math.Abs(SignedDistance(point));
	}
}
