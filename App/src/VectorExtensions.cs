/*
 * Converts SharpDX vectors and matrices to and from flat float sequences, and also holds a color
 * range value type and a CameraSolver that splits the region of interest into frame batches. Each
 * To method and its Read counterpart mirror each other, so reading back at the offset where a
 * value was written returns it. Matrices are stored column by column. CameraSolver creates one
 * MarkerReprojector per batch. Its methods each loop over every batch: StartBatches updates
 * occlusion masks, AssignCameras renders markers, and CollectResults adds each batch's errors into
 * the caller's array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharpDX.Toolkit.Content;
using SharpDX;
using cytaRia;
using evveTix.Optics;

/// <summary>
/// GetMinimum returns the first constructor value and GetMaximum the second.
/// </summary>
public struct ColorRange
{
    SharpDX.Color color;
    double maxR;
    double widthR;
    public ColorRange(double maxR_, double widthR_, SharpDX.Color color_)
    {
        // Assigning default first makes every field definitely assigned, so the constructor can
        // call the instance method SetColor.
        this = default(ColorRange);
        maxR = maxR_;
        widthR = widthR_;
        SetColor(color_);
    }
    public SharpDX.Color GetColor() { return color; }
    public void SetColor(SharpDX.Color value) { color = value; }
    public double GetMinimum() { return maxR; }
    private void SetMinimum(double value) { maxR = value; }
    public double GetMaximum() { return widthR; }
    private void SetMaximum(double value) { widthR = value; }
}

internal static class VectorExtensions
{
    /// <summary>
    /// Итератор длины 2, учитывающий свзязность вектора. 
    /// </summary>
    /// <param name="Vector">Вектор.</param>
    public static IEnumerable<float> Vector2ToFloats(this SharpDX.Vector2 Vector)
    {
        // Values are yielded lazily, X first.
        yield return Vector.X;
        yield return Vector.Y;
    }
    /// <summary>
    /// Возвращает вектор по итератору (массиву 2 элементов), с учетом связности вектора.
    /// </summary>
    /// <param name="ReadOnlyList">итератор, or массив.</param>
    /// <param name="iterator">Стартовая позиция итератора.</param>
    public static SharpDX.Vector2 ReadVector2(IReadOnlyList<float> ReadOnlyList, int iterator)
    {
        // The list must hold at least iterator + 2 items.
        return new Vector2(ReadOnlyList[iterator], ReadOnlyList[iterator + 1]);
    }
    /// <summary>
    /// Итератор длины 3, учитывающий свзязность вектора. 
    /// </summary>
    /// <param name="Vector">Вектор.</param>
    public static IEnumerable<float> Vector3ToFloats(this SharpDX.Vector3 Vector)
    {
        yield return Vector.X;
        yield return Vector.Y;
        yield return Vector.Z;
    }
    /// <summary>
    /// Возвращает вектор по итератору (массиву 3 элементов), с учетом связности вектора.
    /// </summary>
    /// <param name="ReadOnlyList">итератор, or массив.</param>
    /// <param name="iterator">Стартовая позиция итератора.</param>
    public static SharpDX.Vector3 ReadVector3(IReadOnlyList<float> ReadOnlyList, int iterator)
    {
        // The list must hold at least iterator + 3 items.
        return new Vector3(ReadOnlyList[iterator], ReadOnlyList[iterator + 1], ReadOnlyList[iterator + 2]);
    }
    /// <summary>
    /// Итератор длины 16, учитывающий связность матрицы. 
    /// </summary>
    /// <param name="Vector">Матрица.</param>
    public static IEnumerable<float> MatrixToFloats(this SharpDX.Matrix Vector)
    {
        // Values are yielded column by column: M11, M21, M31, M41 come first, so M12 lands at
        // offset 4.
        yield return Vector.M11;
        yield return Vector.M21;
        yield return Vector.M31;
        yield return Vector.M41;

        yield return Vector.M12;
        yield return Vector.M22;
        yield return Vector.M32;
        yield return Vector.M42;

        yield return Vector.M13;
        yield return Vector.M23;
        yield return Vector.M33;
        yield return Vector.M43;

        yield return Vector.M14;
        yield return Vector.M24;
        yield return Vector.M34;
        yield return Vector.M44;
    }
    /// <summary>
    /// Возвращает матрицу по итератору (массиву 16 элементов), с учетом связности матрицы.
    /// </summary>
    /// <param name="ReadOnlyList">итератор, or массив.</param>
    /// <param name="iterator">Стартовая позиция итератора.</param>
    public static SharpDX.Matrix ReadMatrix(IReadOnlyList<float> ReadOnlyList, int iterator)
    {
        // The Matrix constructor takes row order, so each row reads every fourth item. For
        // example, offset 1 becomes M21 and offset 4 becomes M12, which undoes MatrixToFloats. The
        // list must hold at least iterator + 16 items.
        return new Matrix(ReadOnlyList[iterator], ReadOnlyList[iterator + 4], ReadOnlyList[iterator + 8], ReadOnlyList[iterator + 12],
                          ReadOnlyList[iterator + 1], ReadOnlyList[iterator + 5], ReadOnlyList[iterator + 9], ReadOnlyList[iterator + 13],
                          ReadOnlyList[iterator + 2], ReadOnlyList[iterator + 6], ReadOnlyList[iterator + 10], ReadOnlyList[iterator + 14],
                          ReadOnlyList[iterator + 3], ReadOnlyList[iterator + 7], ReadOnlyList[iterator + 11], ReadOnlyList[iterator + 15]);
    }
}


internal sealed class CameraSolver : IDisposable
{
    private int count;
    private int[] frameCounts;
    private MarkerReprojector[] collections;
    private double[][] results;
    public CameraSolver(ContentManager contentManager, MotionProject project, int Centers, int[] camIds)
    {
        // A null camIds selects all cameras, 0 to count - 1.
        if (camIds == null) camIds = Enumerable.Range(0, project.GetCameras().Count).ToArray();
        // count is the number of frames per batch.
        count = MarkerReprojector.GetFrameCount(project, GraphicsDeviceExtensions.GetGraphicsDevice(contentManager));
        int fullCount = project.RegionOfInterest.FramesCount;
        // Rounds up so the last batch holds the remainder. With 1000 frames and count 256, this
        // gives 4 batches of 256, 256, 256 and 232 frames.
        int batchCount = (int)Math.Ceiling((float)fullCount / count);
        frameCounts = new int[batchCount];
        results = new double[batchCount][];
        collections = new MarkerReprojector[batchCount];
        int start = project.RegionOfInterest.BeginFrame;
        for (int i = 0; i < batchCount; i++)
        {
            int left = fullCount - i * count;
            int current = Math.Min(count, left);
            frameCounts[i] = current;
            // Each batch keeps its own error buffer with one entry per center.
            results[i] = new double[Centers];
            collections[i] = new MarkerReprojector(contentManager, project, Centers, camIds, start, current);
            // The next batch starts after the last frame reported by the current reprojector, not
            // at start + current.
            start = collections[i].GetLastFrame() + 1;
        }
    }
    public void Dispose()
    {
        // Disposes every per-batch reprojector.
        DisposableHelper.SafeDispose(collections);
    }
    public void StartBatches()
    {
        for (int i = 0; i < collections.Length; i++)
        {
            collections[i].UpdateOcclusionMask();
        }
    }
    public void AssignCameras(Camera[][] cameras)
    {
        for (int i = 0; i < collections.Length; i++)
        {
            collections[i].RenderMarkers(cameras);
        }
    }
    /// <param name="Result">Переменная, куда конечная сумма будет записана.</param>
    public void CollectResults(double[] Result)
    {
        for (int i = 0; i < collections.Length; i++)
        {
            // Each batch's errors are accumulated, added into Result and then zeroed. This leaves
            // the per-batch buffers empty for the next call. Result is added to, not overwritten,
            // so the caller starts it at zero, and its length must not exceed Centers.
            collections[i].AccumulateErrors(results[i]);
            for (int j = 0; j < Result.Length; j++)
            {
                Result[j] += results[i][j];
                results[i][j] = 0;
            }
        }
    }
}
