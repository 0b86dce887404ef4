/*
 * Holds a 3x3 camera intrinsic matrix: focal lengths on the diagonal, skew at row 0 column 1, the
 * principal point in the third column and 1 at the corner. It can be built from raw values or from
 * a camera's projection and principal point, where a camera with skew is refused with an
 * exception. Invert uses the closed form for a skew-free matrix: focal 2 with principal 4 becomes
 * 0.5 and -2. A focal of zero gives infinities rather than an error. GetIdentity creates its
 * matrix on first call and returns that same instance afterwards, and multiplying by a
 * TransformMatrix yields a new TransformMatrix.
 */
using System;
using evveTix.CharacterAnimation;
using zalleLixMath;
using SharpDX;

public sealed partial class CameraMatrix : Transform3
{
	public CameraMatrix(double focalX, double focalY, double skew, double principalX, double principalY)
	{
		this.SetValues(focalX, focalY, skew, principalX, principalY);
	}

	public CameraMatrix(evveTix.Optics.Camera camera)
	{
		float skew = camera.Skew;
		if (skew != 0.0)
		{
			throw new NotSupportedException(ResourceStrings4.GetString(-194534622));
		}
		float focalX = Math.Abs(camera.Projection.M11);
		float focalY = Math.Abs(camera.Projection.M22);
		float x = camera.PrincipalPoint.X;
		float y = camera.PrincipalPoint.Y;
		this.SetValues(focalX, focalY, skew, x, y);
	}

	private CameraMatrix(Matrix3 matrix)
		: base(matrix)
	{
	}

	public static CameraMatrix GetIdentity()
	{
		if (CameraMatrix.identity == null)
		{
			CameraMatrix.identity = new CameraMatrix(1.0, 1.0, 0.0, 0.0, 0.0);
		}
		return CameraMatrix.identity;
	}

	public double FocalX()
	{
		return this[0, 0];
	}

	public double FocalY()
	{
		return this[1, 1];
	}

	public double PrincipalX()
	{
		return this[0, 2];
	}

	public double PrincipalY()
	{
		return this[1, 2];
	}

	public double Skew()
	{
		return this[0, 1];
	}

	private void SetValues(double focalX, double focalY, double skew, double principalX, double principalY)
	{
		this[0, 0] = focalX;
		this[1, 1] = focalY;
		this[2, 2] = 1.0;
		this[0, 1] = skew;
		this[0, 2] = principalX;
		this[1, 2] = principalY;
	}

	public static CameraMatrix Copy(CameraMatrix matrix)
	{
		return new CameraMatrix(Transform3.FromBase(matrix));
	}

	public static CameraMatrix Invert(CameraMatrix matrix)
	{
		if (matrix.Skew() == 0.0)
		{
			double focalX = 1.0 / matrix.FocalX();
			double focalY = 1.0 / matrix.FocalY();
			double principalX = -matrix.PrincipalX() / matrix.FocalX();
			double principalY = -matrix.PrincipalY() / matrix.FocalY();
			return new CameraMatrix(focalX, focalY, 0.0, principalX, principalY);
		}
		return new CameraMatrix(Matrix3.Clone(matrix));
	}

	public static TransformMatrix operator *(CameraMatrix matrix, TransformMatrix transform)
	{
		return new TransformMatrix(matrix.Multiply(transform));
	}

	private static CameraMatrix identity;
}
