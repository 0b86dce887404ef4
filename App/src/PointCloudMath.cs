/*
 * Pixel-to-image-plane conversion and point-set centring helpers for double and SharpDX vectors.
 * ComputeCircle combines a centroid with a scale of √2 divided by the root-mean-square distance,
 * and Normalize applies a given matrix to points in place.
 */
using zensaNix;
using SharpDX;
using System;

public static class PointCloudMath
{
    public static SharpDX.Vector3 ToVector3(this Vector32 v)
    {
        return new SharpDX.Vector3((float)v.GetX(), (float)v.GetY(), (float)v.GetZ());
    }

    /// <summary>
    /// Maps pixels to −1..1 with Y flipped and Z fixed at 1; on a 640-wide image, x 0 gives −1 and
    /// x 320 gives 0.
    /// </summary>
    public static Vector32 Unproject(SharpDX.Vector2 a, evveTix.Optics.Camera cameraInfo)
    {
        double X = 2 * a.X / cameraInfo.ResolutionWidth - 1;   //0-width
        double Y = -2 * a.Y / cameraInfo.ResolutionHeight + 1;
        return new Vector32(X, Y, 1);
    }

    public static Vector32[] Unproject(SharpDX.Vector2[] pointsToConvert, evveTix.Optics.Camera cameraInfo)
    {
        Vector32[] managedArray = new Vector32[pointsToConvert.Length];

        for (int i = 0; i < managedArray.Length; i++)
        {
            managedArray[i] = Unproject(pointsToConvert[i], cameraInfo);
        }

        return managedArray;
    }

    /// <summary>
    /// Edits the array in place; the focal X value scales both coordinates.
    /// </summary>
    public static void Normalize(Vector32[] vectors, IntrinsicsMatrix transform)
    {
        for (int i = 0; i < vectors.Length; i++)
        {
            vectors[i].SetX((vectors[i].GetX() - transform.GetPrincipalX()) * transform.GetFocalX());
            vectors[i].SetY((vectors[i].GetY() - transform.GetPrincipalY()) * transform.GetFocalX());
        }
    }

    public static IntrinsicsMatrix ComputeCircle(Vector32[] vectors)
    {
        Vector32 average = ComputeCentroid(vectors);
        double radius = ComputeScale(vectors, average);
        return new IntrinsicsMatrix(average.GetX(), average.GetY(), radius);
    }

    /// <summary>
    /// Averages only X and Y, and Z stays 1; an empty array divides zero by zero and yields NaN.
    /// </summary>
    public static Vector32 ComputeCentroid(Vector32[] vectors)
    {
        Vector32 average = new Vector32(0.0, 0.0, 1.0);

        for (int i = 0; i < vectors.Length; i++)
        {
            average.SetX(average.GetX() + vectors[i].GetX());
            average.SetY(average.GetY() + vectors[i].GetY());
        }

        average.SetX(average.GetX() / vectors.Length);
        average.SetY(average.GetY() / vectors.Length);
        return average;
    }

    /// <summary>
    /// Root-mean-square distance from the centroid; points all at distance 1 give r = 1 and a scale
    /// of about 1.414, while identical points give r = 0 and an infinite scale.
    /// </summary>
    public static double ComputeScale(Vector32[] vectors, Vector32 average)
    {
        double result = 0.0;

        for (int i = 0; i < vectors.Length; i++)
        {
            double dx = (vectors[i].GetX() - average.GetX());
            double dy = (vectors[i].GetY() - average.GetY());
            result += dx * dx + dy * dy;
        }
        double r = Math.Sqrt(result / vectors.Length);
        double newScale = Math.Sqrt(2.0) / r;
        return newScale;
    }

    public static IntrinsicsMatrix ComputeCircle(SharpDX.Vector2[] vectors)
    {
        SharpDX.Vector2 average = ComputeCentroid(vectors);
        float radius = ComputeScale(vectors, average);
        return new IntrinsicsMatrix(average.X, average.Y, radius);
    }

    public static SharpDX.Vector2 ComputeCentroid(SharpDX.Vector2[] vectors)
    {
        SharpDX.Vector2 average = new SharpDX.Vector2(0.0f, 0.0f);

        for (int i = 0; i < vectors.Length; i++)
        {
            average += vectors[i];
        }

        average /= vectors.Length;
        return average;
    }

    /// <summary>
    /// The float counterpart of the double ComputeScale, with the same √2 over root-mean-square
    /// distance.
    /// </summary>
    public static float ComputeScale(SharpDX.Vector2[] vectors, SharpDX.Vector2 vMean)
    {
        float result = 0.0f;
        for (int i = 0; i < vectors.Length; i++)
        {
            result += (vectors[i] - vMean).LengthSquared();
        }
        float r = (float)Math.Sqrt(result / vectors.Length);
        float newScale = (float)Math.Sqrt(2.0) / r;
        return newScale;
    }
}
