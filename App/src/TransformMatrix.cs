public partial class TransformMatrix : Matrix3
{
    private static TransformMatrix cachedInstance;

    /// <summary>
    /// Builds a 3x4 matrix: the rotation fills the first three columns and the translation fills
    /// the fourth.
    /// </summary>
    public TransformMatrix(Transform3 rotation, Vector32 translation) : base(3, 4)
    {
        int row = 0;
        while (row < 3)
        {
            this[row, 0] = rotation[row, 0];
            this[row, 1] = rotation[row, 1];
            this[row, 2] = rotation[row, 2];
            this[row, 3] = translation[row];
            row++;
        }
    }

    public static TransformMatrix operator *(TransformMatrix left, TransformMatrix2 right)
    {
        // Multiplication goes through the general matrix type, then the result is wrapped back as
        // a transform.
        Matrix3 product = new Matrix3(left.ToArray());
        return new TransformMatrix((product * right).ToArray());
    }

    /// <summary>
    /// A zero 3x4 matrix, filled in by the caller.
    /// </summary>
    public TransformMatrix() : base(3, 4)
    {
    }
    public TransformMatrix(Matrix3 matrix) : base(matrix.ToArray())
    {
    }

    public TransformMatrix(double[,] values) : base(values)
    {
    }

    /// <summary>
    /// The identity transform [I | 0], made once; callers copy it through the constructors.
    /// </summary>
    public static TransformMatrix Identity()
    {
        if (cachedInstance == null)
        {
            cachedInstance = new TransformMatrix(new double[,] { { 1, 0, 0, 0 }, { 0, 1, 0, 0 }, { 0, 0, 1, 0 } });
        }
        return cachedInstance;
    }
}
