public partial class Transform3 : Matrix3
{
	/// <summary>
	/// Multiplies through Matrix3.Multiply and wraps the product as a Transform3.
	/// </summary>
	public static Transform3 operator *(Transform3 left, Transform3 right)
	{
		return new Transform3(left.Multiply(right));
	}

	/// <summary>
	/// Returns the transpose of the given matrix.
	/// </summary>
	public static Transform3 FromBase(Transform3 matrix)
	{
		return new Transform3(Matrix3.Transpose(matrix));
	}

	/// <summary>
	/// Creates an empty 3×3 matrix.
	/// </summary>
	public Transform3() : base(3, 3)
	{
	}

	/// <summary>
	/// Copies the source matrix's values through ToArray.
	/// </summary>
	public Transform3(Matrix3 matrix) : base(matrix.ToArray())
	{
	}
}
