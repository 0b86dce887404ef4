/*
 * Converts between SharpDX matrices and the Optics transform types by copying the upper-left block
 * element by element.
 */
using System;
using evveTix.Optics;
using SharpDX;

public sealed class MatrixConverter
{
	public static Transform3 CachedMatrix;

	/// <summary>
	/// Only the 3×3 block and [3,3] are set, so translation stays zero.
	/// </summary>
	public static Matrix ToSharpMatrix(Transform3 transform)
	{
		Matrix result = default(Matrix);
		for (int i = 0; i < 3; i++)
		{
			for (int j = 0; j < 3; j++)
			{
				result[i, j] = (float)transform[i, j];
			}
		}
		result[3, 3] = 1f;
		return result;
	}

	public static Transform3 ToMatrix(Matrix matrix)
	{
		Transform3 transform = new Transform3();
		for (int i = 0; i < 3; i++)
		{
			for (int j = 0; j < 3; j++)
			{
				transform[i, j] = matrix[i, j];
			}
		}
		return transform;
	}

	/// <summary>
	/// Copies three rows of four columns; matrix row 3 is dropped.
	/// </summary>
	public static TransformMatrix ToMatrix4x3(Matrix matrix)
	{
		TransformMatrix result = new TransformMatrix();
		for (int i = 0; i < 3; i++)
		{
			for (int j = 0; j < 4; j++)
			{
				result[i, j] = matrix[i, j];
			}
		}
		return result;
	}

	/// <summary>
	/// Each diagonal entry becomes -1, 0 or 1 from the sign of the matching projection diagonal
	/// entry.
	/// </summary>
	public static Transform3 GetProjectionSigns(Camera camera)
	{
		Matrix projection = camera.Projection;
		Transform3 result = new Transform3();
		for (int i = 0; i < 3; i++)
		{
			result[i, i] = Math.Sign(projection[i, i]);
		}
		return result;
	}
}
