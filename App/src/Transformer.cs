using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using cytaRia.Imaging;
using evveTix.CharacterAnimation;
using zalleLixSkeletonModels;
using SharpDX;
using SharpDX.Toolkit.Graphics;
using DeviceContext = SharpDX.Direct3D11.DeviceContext;

public sealed partial class Transformer : Buffer3
{
    public static Transformer Create(Buffer3 matrix, CameraMatrix first, CameraMatrix second)
    {
        // The transform composes from right to left: first, then matrix, then the copy of second.
        Transform3 transform = (Transform3)CameraMatrix.Copy(second) * (Transform3)matrix * (Transform3)first;
        // The transform is rescaled so that its Frobenius norm becomes sqrt(2). A transform whose
        // norm is zero gives an infinite scale.
        double scale = Math.Sqrt(2d) / transform.FrobeniusNorm();
        transform.Scale(scale);
        return new Transformer(transform);
    }

    public TransformMatrix Evaluate(SampleStore store, int first, int second)
    {
        return Evaluate(store, first, second, CameraMatrix.GetIdentity(), CameraMatrix.GetIdentity());
    }

    public TransformMatrix Evaluate(SampleStore store, int first, int second, CameraMatrix firstCamera, CameraMatrix secondCamera)
    {
        CameraMatrix firstInverse = CameraMatrix.Invert(firstCamera);
        CameraMatrix secondInverse = CameraMatrix.Invert(secondCamera);
        return Evaluate(store, first, second, firstInverse, secondInverse, secondCamera);
    }

    /// <summary>
    /// The rotation and the translation are packed into one TransformMatrix before the two vectors
    /// are handed to the builder.
    /// </summary>
    Vector4Value ComputeRotation(Vector32 first, Vector32 second, Transform3 rotation, Vector32 translation)
    {
        var transform = new TransformMatrix(rotation, translation);
        var builder = new MatrixBuilder(TransformMatrix.Identity(), transform);
        return builder.BuildFromTwo(first, second);
    }

    /// <summary>
    /// The first test checks whether both points, seen through the skew of the translation, have
    /// depth components of the same sign; if so, rotation is kept, otherwise alternative is used.
    /// The second test, done with the ray's skew, flags isBehind when the translated depth and the
    /// first point's depth have opposite signs. A sign of zero makes both products zero, so
    /// useRotation is false and isBehind is false.
    /// </summary>
    void CheckOrientation(Vector32 first, Vector32 second, CameraMatrix firstCamera, CameraMatrix secondCamera,
        Transform3 rotation, Transform3 alternative, Vector32 translation, out bool useRotation, out bool isBehind)
    {
        Transform3 skew = translation.ToSkewMatrix();
        ColumnVector secondPoint = (Matrix3)(skew * (Transform3)secondCamera) * (ColumnVector)second;
        ColumnVector firstPoint = (Matrix3)(skew * rotation * (Transform3)firstCamera) * (ColumnVector)first;
        int secondSign = Math.Sign(secondPoint[2]);
        int firstSign = Math.Sign(firstPoint[2]);
        useRotation = secondSign * firstSign > 0;

        Transform3 raySkew = new Vector32((Matrix3)secondCamera * (ColumnVector)second).ToSkewMatrix();
        ColumnVector translated = (Matrix3)raySkew * (ColumnVector)translation;
        firstPoint = (Matrix3)(raySkew * (useRotation ? rotation : alternative) * (Transform3)firstCamera) * (ColumnVector)first;
        int translatedSign = Math.Sign(translated[2]);
        firstSign = Math.Sign(firstPoint[2]);
        isBehind = translatedSign * firstSign < 0;
    }
}
