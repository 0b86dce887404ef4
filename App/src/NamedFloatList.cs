using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// A named list of floats: COLLADA's float array, which a source holds and an accessor reads in
/// groups (16 per matrix).
/// </summary>
internal sealed class NamedFloatList : IReadOnlyList<float>
{
    private readonly IList<float> items;
    private readonly string name;

    public NamedFloatList(string name, IEnumerable<float> values)
    {
        this.name = name;
        // Copies the values, so a lazy sequence is read once, here.
        items = new List<float>(values ?? Enumerable.Empty<float>()).AsReadOnly();
    }

    public int Count => items.Count;

    public float this[int index] => items[index];

    public string GetName() => name;

    /// <summary>
    /// Reads the values as column-major 4x4 matrices, 16 floats each.
    /// </summary>
    public SharpDX.Matrix[] ToMatrices() => Enumerable.Range(0, Count / 16).Select(i => VectorExtensions.ReadMatrix(this, i * 16)).ToArray();

    public IEnumerator<float> GetEnumerator() => items.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public float[] ToFloatArray() => items.ToArray();

    /// <summary>
    /// Reads the values as points, 3 (or 2) floats each.
    /// </summary>
    public SharpDX.Vector3[] ToVector3Array() => Enumerable.Range(0, Count / 3).Select(i => new SharpDX.Vector3(items[i * 3], items[i * 3 + 1], items[i * 3 + 2])).ToArray();

    public SharpDX.Vector2[] ToVector2Array() => Enumerable.Range(0, Count / 2).Select(i => new SharpDX.Vector2(items[i * 2], items[i * 2 + 1])).ToArray();
}
