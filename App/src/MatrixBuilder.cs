using SharpDX;
using System.Linq;

/// <summary>
/// A class containing a set of matrices
/// </summary>
public sealed class MatrixBuilder
{
    private TransformMatrix[] transforms;

    /// <summary>
    /// Initializes a new instance of the <see cref="MatrixBuilder"/> class.
    /// </summary>
    /// <param name="transforms">The transforms to use</param>
    public MatrixBuilder(TransformMatrix[] transforms)
    {
        this.transforms = transforms;
    }

    /// <summary>
    /// Returns the number of transforms used.
    /// </summary>
    public int GetCount()
    {
        return this.transforms.Length;
    }

    /// <summary>
    /// Solves for a value from the supplied vectors and the transforms.
    /// </summary>
    /// <param name="v0">The vector for the first transform.</param>
    /// <param name="v1">The vector for the second transform.</param>
    public Vector4Value BuildFromTwo(Vector32 v0, Vector32 v1)
    {
        Vector32[] vs = new Vector32[2] { v0, v1 };
        return BuildFromArray(vs, null);
    }

    /// <summary>
    /// Solves for a value from the supplied vectors and the transforms.
    /// </summary>
    /// <param name="v0">The vector for the first transform.</param>
    /// <param name="v1">The vector for the second transform.</param>
    /// <param name="v2">The vector for the third transform.</param>
    public Vector4Value BuildFromThree(Vector32 v0, Vector32 v1, Vector32 v2)
    {
        Vector32[] vs = new Vector32[3] { v0, v1, v2 };
        return BuildFromArray(vs, null);
    }

    /// <summary>
    /// Solves for a value from the supplied vectors and the transforms.
    /// </summary>
    /// <param name="vs">The set of vectors to use.</param>
    /// <param name="indices">Specifies which vector belongs to each transform.</param>
    public Vector4Value BuildFromArray(Vector32[] vs, int[] indices)
    {
        // Two rows per transform and four columns, one for each homogeneous coordinate of the
        // point being solved for.
        var points = new ValueSourceBase(GetCount() * 2, 4);

        // Every transform needs a vector, so vs (or indices) must have at least GetCount entries
        // or indexing throws.
        for (int i = 0; i < GetCount(); i++)
        {
            // Without indices, vector i belongs to transform i; with indices, several transforms
            // may share one vector.
            var v = vs[indices == null ? i : indices[i]];
            var transform = this.transforms[i];

            for (int x = 0; x < 4; x++)
            {
                // Each view gives two equations from the cross product of the observed vector with
                // the transformed point: x times the third row minus z times the first row, and
                // likewise with y and the second row. For two transforms this gives a 4 by 4
                // system.
                points.SetCell((v.GetX() * transform[2, x]) - (v.GetZ() * transform[0, x]), 2 * i, x);
                points.SetCell((v.GetY() * transform[2, x]) - (v.GetZ() * transform[1, x]), 2 * i + 1, x);
            }
        }

        // The solver works on the stacked rows; fewer than two transforms leaves the point
        // underdetermined.
        return new Vector4Value(MatrixConverter2.SolveSystem(points));
    }
}
