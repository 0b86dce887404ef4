/*
 * Estimates a homography that maps one 2D point set onto another and turns it into candidate pose
 * matrices. Each set is first centered on its centroid and scaled by the value
 * PointCloudMath.ComputeScale returns. The homography is then solved between the two normalized
 * sets. The result is composed with the transposed destination matrix on the left and the source
 * matrix on the right.
 */
using SharpDX;

internal sealed class ShapeAligner {
    public static Matrix[] AlignShapes(Vector2[] in_1, Vector2[] in_2) {
        return HomographyPoseEstimator.ExtractPoseCandidates(ComputeAlignment(in_1, in_2));
    }

    private static double[,] ToDoubleMatrix(Matrix m) {
        // Copies only the diagonal scale and the translation of m, which is all the
        // translate-then-scale matrices from NormalizePoints contain; the translation goes into
        // the third column.
        double[,] mat = new double[3, 3];
        mat[0, 0] = m.M11;
        mat[1, 1] = m.M22;
        mat[2, 2] = 1;
        mat[0, 2] = m.TranslationVector.X;
        mat[1, 2] = m.TranslationVector.Y;
        return mat;
    }

    public static Vector2[] Transform(Vector2[] v, double[,] toCenterMat) {
        Vector2[] array = new Vector2[v.Length];
        for (int i = 0; i < v.Length; i++) {
            array[i] = Transform(v[i], toCenterMat);
        }

        return array;
    }

    public static double[,] ComputeAlignment(Vector2[] source, Vector2[] destination) {
        Matrix fromCenterMat, toCenterMat;
        Vector2[] normalizedSource = NormalizePoints(source, out fromCenterMat);
        Vector2[] normalizedDest = NormalizePoints(destination, out toCenterMat);
        double[,] arbitraryTransform = HomographyPoseEstimator.EstimateHomography(normalizedSource, normalizedDest);
        double[,] toMat = ToDoubleMatrix(toCenterMat);
        double[,] fromMat = ToDoubleMatrix(fromCenterMat);
        double[,] transform = MatrixMath.Multiply(MatrixMath.Multiply(MatrixMath.Transpose(toMat), arbitraryTransform), fromMat);

        Transform(source, fromMat);
        Transform(destination, toMat);

        return transform;
    }

    public static Vector2[] NormalizePoints(Vector2[] v, out Matrix toCenterMat) {
        Vector2 mean = PointCloudMath.ComputeCentroid(v);
        // The value ComputeScale returns is used directly as a multiplier.
        float maxAbsDist = PointCloudMath.ComputeScale(v, mean);
        // With SharpDX's row-vector convention, t * Scaling translates first, so each point maps
        // to (p − mean) × scale, and the matrix's translation part is −mean × scale.
        Matrix t = Matrix.Translation(-mean.X, -mean.Y, 0);
        toCenterMat = t * Matrix.Scaling(maxAbsDist, maxAbsDist, 1);
        return Transform(v, toCenterMat);
    }

    private static Vector2[] Transform(Vector2[] points, Matrix toCenterMat) {
        Vector2[] array = new Vector2[points.Length];
        for (int i = 0; i < points.Length; i++) {
            array[i] = Transform(points[i], toCenterMat);
        }

        return array;
    }

    public static Vector2 Transform(Vector2 point, Matrix toCenterMat) {
        // TransformCoordinate divides by w, which stays 1 for these affine matrices.
        Vector3 result = Vector3.TransformCoordinate(new Vector3(point, 1), toCenterMat);
        return new Vector2(result.X, result.Y);
    }

    public static Vector2 Transform(Vector2 v, double[,] toCenterMat) {
        Vector3 vec = MatrixMath.TransformPoint(new Vector3(v, 1), toCenterMat);
        return new Vector2(vec.X, vec.Y);
    }
}
