/*
 * Estimates a 3×3 matrix from paired 2D points and turns it into four candidate rigid poses.
 * EstimateHomography stacks one nine-coefficient row per point pair, reshapes the last row of the
 * V factor from DecomposeSvd into a 3×3 matrix, and rebuilds it with its third diagonal value
 * dropped. ExtractPoseCandidates decomposes that matrix again and forms two rotations using a
 * fixed 90° turn about the third axis. It pairs each rotation with plus and minus the third column
 * of U. The two point arrays are paired by index.
 */
using evveTix;
using evveTix.CharacterAnimation;
using SharpDX;
using System;

public sealed class HomographyPoseEstimator
{
    /// <summary>
    /// Both arrays are walked using the first array's length, so the second must hold at least as
    /// many points. The result is the four-element array from ExtractPoseCandidates.
    /// </summary>
    public static SharpDX.Matrix[] ComputeCandidatePoses(Vector2[] p, Vector2[] p_prim)
    {
        Matrix[] projection_matrices = null;
        var a = EstimateHomography(p, p_prim);
        projection_matrices = ExtractPoseCandidates(a);
        var p2 = CalculateProjectionTransformDistanceFitness(ToTransposedMatrix(a), p, p_prim);

        return projection_matrices;
    }


    /// <summary>
    /// D must be 3×3, since E1[2,2] and U's third column are read. E1 is a 90° rotation about the
    /// third axis, so U·E1ᵀ·Vt and U·E1·Vt are the two rotation candidates. The four results are
    /// ordered (E1ᵀ, +t), (E1, +t), (E1ᵀ, −t), (E1, −t).
    /// </summary>
    public static SharpDX.Matrix[] ExtractPoseCandidates(double[,] D)
    {
        double[,] U, Vt, E1, A3, Dw, V2, DwEVt, UE1tVt, UE1Vt;
        double[] Diagonal_Elements;
        Vector3 T, EigenRowV2, EigenColV2, EigenRowS31T, TVector;
        MatrixConverter2.DecomposeSvd(D, out U, out Diagonal_Elements, out Vt);

        Dw = new double[D.GetLength(0), D.GetLength(1)];
        Dw[0, 0] = Diagonal_Elements[0];
        Dw[1, 1] = Diagonal_Elements[1];

        E1 = new double[D.GetLength(0), D.GetLength(1)];
        E1[0, 1] = -1;
        E1[1, 0] = 1;
        E1[2, 2] = 1;

        var E1_T = MatrixMath.Transpose(E1);

        A3 = new double[D.GetLength(0), D.GetLength(1)];
        A3[0, 1] = -1;
        A3[1, 0] = 1;

        var DwE = MatrixMath.Multiply(E1, Dw);

        UE1tVt = MatrixMath.Multiply(MatrixMath.Multiply(U, E1_T), Vt);

        UE1Vt = MatrixMath.Multiply(MatrixMath.Multiply(U, E1), Vt);

        V2 = MatrixMath.Multiply(MatrixMath.Multiply(MatrixMath.Transpose(Vt), A3), Vt);

        DwEVt = MatrixMath.Multiply(MatrixMath.Multiply(MatrixMath.Transpose(Vt), DwE), Vt);

        MatrixMath.Multiply(DwEVt, UE1tVt);
        MatrixMath.Multiply(UE1tVt, V2);
        MatrixMath.Multiply(UE1Vt, DwEVt);
        MatrixMath.Multiply(UE1Vt, V2);

        double[] e3 = { 0, 0, -1 };
        MatrixMath.SolveLinear(e3, UE1tVt);
        MatrixMath.SolveLinear(e3, UE1Vt);
        double[] e2 = { 0, 1, 0 };
        MatrixMath.SolveLinear(e2, UE1tVt);
        MatrixMath.SolveLinear(e2, UE1Vt);

        // The matrices below receive TVector, the third column of U as read, not the normalized
        // copy T.
        TVector = new Vector3((float)U[0, 2], (float)U[1, 2], (float)U[2, 2]);
        T = TVector;
        T.Normalize();

        EigenRowV2 = new Vector3((float)DwEVt[2, 1], (float)DwEVt[0, 2], (float)DwEVt[1, 0]);
        EigenRowV2.Normalize();

        EigenColV2 = new Vector3((float)V2[2, 1], (float)V2[0, 2], (float)V2[1, 0]);
        EigenColV2.Normalize();

        EigenRowS31T = new Vector3((float)V2[1, 2], (float)V2[2, 0], (float)V2[0, 1]);
        EigenRowS31T.Normalize();

        return new Matrix[] { PerspectiveTransformationMatrix(UE1tVt, TVector), PerspectiveTransformationMatrix(UE1Vt, TVector),
            PerspectiveTransformationMatrix(UE1tVt, -TVector) , PerspectiveTransformationMatrix(UE1Vt, -TVector) };
    }

    /// <summary>
    /// M44 has to be set here because ToTransposedMatrix leaves it zero. TranslationVector then
    /// fills M41–M43, the translation slot for SharpDX's row-vector convention.
    /// </summary>
    private static Matrix PerspectiveTransformationMatrix(double[,] Q, Vector3 ColumnTranslationVector)
    {
        double[,] Qt = MatrixMath.Transpose(Q);
        MatrixMath.Multiply(Q, Qt);
        Matrix q = ToTransposedMatrix(Q);
        q.M44 = 1f;
        q.TranslationVector = ColumnTranslationVector;
        return q;
    }

    /// <summary>
    /// Each point pair adds one row to the n×9 system. Refine_V takes the nine entries of the
    /// solution from V, and QRFact rebuilds that matrix with rank at most two before the residual
    /// is measured.
    /// </summary>
    public static double[,] EstimateHomography(Vector2[] pointSet1, Vector2[] pointSet2)
    {
        double[,] A;
        double[] D;
        double[,] V;
        MatrixConverter2.DecomposeSvd(projectioanMatrix_A(pointSet1, pointSet2), out A, out D, out V);

        MatrixMath.Multiply(A, MatrixMath.Transpose(A));
        MatrixMath.Multiply(V, MatrixMath.Transpose(V));

        double[,] q = QRFact(Refine_V(V));
        ComputeReprojectionError(q, pointSet1, pointSet2);

        return q;
    }

    /// <summary>
    /// new Matrix() starts all zero, so the fourth row and column, including M44, stay zero;
    /// callers that transform coordinates set M44 themselves. The transpose lets row-vector
    /// transforms apply Q as Q·x; afterwards M12 holds Q[1,0].
    /// </summary>
    public static Matrix ToTransposedMatrix(double[,] Q)
    {
        Matrix q;
        q = new Matrix();
        q.M11 = (float)Q[0, 0];
        q.M12 = (float)Q[0, 1];
        q.M13 = (float)Q[0, 2];

        q.M21 = (float)Q[1, 0];
        q.M22 = (float)Q[1, 1];
        q.M23 = (float)Q[1, 2];

        q.M31 = (float)Q[2, 0];
        q.M32 = (float)Q[2, 1];
        q.M33 = (float)Q[2, 2];

        q = Matrix.Transpose(q);

        return q;
    }

    /// <summary>
    /// Multiplies qT·diag(d0, d1, 0)·W, so only the first two diagonal values survive and the
    /// returned matrix has rank at most two.
    /// </summary>
    private static double[,] QRFact(double[,] Q)
    {
        double[,] qT;
        double[,] u;
        double[] diagElement1;
        double[,] W;
        MatrixConverter2.DecomposeSvd(Q, out qT, out diagElement1, out W);
        MatrixMath.Multiply(qT, MatrixMath.Transpose(qT));
        MatrixMath.Multiply(W, MatrixMath.Transpose(W));
        MatrixMath.FrobeniusNorm(Q);

        u = new double[Q.GetLength(0), Q.GetLength(1)];
        u[0, 0] = diagElement1[0];
        u[1, 1] = diagElement1[1];
        double[,] Q1 = MatrixMath.Multiply(MatrixMath.Multiply(qT, u), W);
        MatrixMath.FrobeniusNorm(Q1);

        var q1 = ToTransposedMatrix(Q1);

        Vector3 TW = RemoveZColumn(new Vector3((float)W[2, 0], (float)W[2, 1], (float)W[2, 2]));
        Vector3 TqT = RemoveZColumn(new Vector3((float)qT[0, 2], (float)qT[1, 2], (float)qT[2, 2]));
        Vector3.Transform(TW, q1).Length();
        Vector3.Transform(TqT, Matrix.Transpose(q1)).Length();
        return Q1;
    }

    /// <summary>
    /// Dividing every component by Z leaves Z equal to 1; a zero Z yields infinities or NaN.
    /// </summary>
    private static Vector3 RemoveZColumn(Vector3 Q)
    {
        Vector3 p = Q;
        Vector3 s = Q;
        return p / s.Z;
    }

    /// <summary>
    /// Returns the sum over pairs of |p2ᵀ·a·p1|, with each point extended by a third coordinate of
    /// 1. Example: a is the identity and p1 = p2 = (1,0), so the pair contributes 1·1 + 1 = 2. Only
    /// this double sum is returned.
    /// </summary>
    public static double ComputeReprojectionError(double[,] a, Vector2[] pointSet1, Vector2[] pointSet2)
    {
        MatrixMath.FrobeniusNorm(a);
        Matrix projection_Matrix = ToTransposedMatrix(a);
        double sumofResidual = 0;

        float sumOfMapping1 = 0;
        float sumOfMapping2 = 0;
        double[] residuals = new double[pointSet1.Length];
        float[] mappedPointSet1 = new float[pointSet1.Length];
        float[] mappedPointSet2 = new float[pointSet1.Length];
        for (int i = 0; i < pointSet1.Length; i++)
        {
            Vector3 PointSet1WithOne = new Vector3(pointSet1[i], 1);
            Vector3 PointSet2WithOne = new Vector3(pointSet2[i], 1);
            Vector2 p1 = pointSet1[i];
            Vector2 p2 = pointSet2[i];
            /// calculate residual of epipolar equation
            residuals[i] = p2.X * p1.X * a[0, 0] + p2.X * p1.Y * a[0, 1] + p2.X * a[0, 2] + p2.Y * p1.X * a[1, 0] + p2.Y * p1.Y * a[1, 1] + p2.Y * a[1, 2] + p1.X * a[2, 0] + p1.Y * a[2, 1] + a[2, 2];
            sumofResidual = sumofResidual + Math.Abs(residuals[i]);

            // Same bilinear form as the residual above, read from the transposed matrix (M21 holds
            // a[0,1]) and summed in float.
            mappedPointSet1[i] = p2.X * p1.X * projection_Matrix.M11 + p2.X * p1.Y * projection_Matrix.M21 + p2.X * projection_Matrix.M31 +
                                 p2.Y * p1.X * projection_Matrix.M12 + p2.Y * p1.Y * projection_Matrix.M22 + p2.Y * projection_Matrix.M32 +
                                         p1.X * projection_Matrix.M13 + p1.Y * projection_Matrix.M23 + projection_Matrix.M33;
            sumOfMapping1 = sumOfMapping1 + Math.Abs(mappedPointSet1[i]);

            mappedPointSet2[i] = Vector3.Dot(PointSet2WithOne, Vector3.TransformCoordinate(PointSet1WithOne, projection_Matrix));
            sumOfMapping2 = sumOfMapping2 + Math.Abs(mappedPointSet2[i]);
        }


        return sumofResidual;
    }

    /// <summary>
    /// ToTransposedMatrix leaves the fourth column zero and M44 is set to 1, so TransformCoordinate
    /// divides by w = 1. Each residual is then p2ᵀ·(Q·p1) in homogeneous form, and the absolute
    /// values are summed.
    /// </summary>
    private static double CalculateProjectionTransformDistanceFitness(Matrix m, Vector2[] pointSetA, Vector2[] pointSetB)
    {
        m.M44 = 1;

        double sumofResidual = 0;
        double[] residuals = new double[pointSetA.Length];


        for (int i = 0; i < pointSetA.Length; i++)
        {
            Vector3 PointSet1WithOne = new Vector3(pointSetA[i], 1);
            Vector3 MappedPointSet1WithOne;

            Vector3 PointSet2WithOne = new Vector3(pointSetB[i], 1);

            Matrix projectionTransformMatrix = m;
            projectionTransformMatrix.TranslationVector = Vector3.Zero;
            MappedPointSet1WithOne = Vector3.TransformCoordinate(PointSet1WithOne, m);

            residuals[i] = Vector3.Dot(PointSet2WithOne, MappedPointSet1WithOne);

            sumofResidual = sumofResidual + Math.Abs(residuals[i]);
        }


        return sumofResidual;
    }

    /// <param name="V"> the matrix </param>
    private static double[,] Refine_V(double[,] V)
    {
        // Row 8 of V is reshaped row-major, entry k going to W[k / 3, k % 3], matching
        // CalculateVector's coefficient order; V needs at least nine rows and nine columns.
        double[,] W = new double[3, 3];

        W[0, 0] = V[8, 0];
        W[0, 1] = V[8, 1];
        W[0, 2] = V[8, 2];

        W[1, 0] = V[8, 3];
        W[1, 1] = V[8, 4];
        W[1, 2] = V[8, 5];

        W[2, 0] = V[8, 6];
        W[2, 1] = V[8, 7];
        W[2, 2] = V[8, 8];

        return W;
    }

    private static double[,] projectioanMatrix_A(Vector2[] pointSet1, Vector2[] pointSet2)
    {
        double[,] A = new double[pointSet1.Length, 9];
        for (int i = 0; i < pointSet1.Length; i++)
        {
            double[] temp = CalculateVector(pointSet1[i], pointSet2[i]);
            for (int j = 0; j < temp.Length; j++)
            {
                A[i, j] = temp[j];
            }
        }
        return A;
    }

    /// <summary>
    /// The order makes the dot product with a matrix's row-major entries equal p2ᵀ·M·p1. Example:
    /// p1 = (2,3) and p2 = (4,5) give [8, 12, 4, 10, 15, 5, 2, 3, 1].
    /// </summary>
    private static double[] CalculateVector(Vector2 pointSet1, Vector2 pointSet2)
    {
        double[] vector = new double[9];
        vector[0] = (double)pointSet2.X * pointSet1.X;
        vector[1] = (double)pointSet2.X * pointSet1.Y;
        vector[2] = pointSet2.X;
        vector[3] = (double)pointSet2.Y * pointSet1.X;
        vector[4] = (double)pointSet2.Y * pointSet1.Y;
        vector[5] = pointSet2.Y;
        vector[6] = pointSet1.X;
        vector[7] = pointSet1.Y;
        vector[8] = 1;
        return vector;
    }
}
