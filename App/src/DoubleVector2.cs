/*
 * A vector of doubles held in one array, with norms, element-wise arithmetic and list-style
 * editing. The arithmetic operators, Slice, Clone, ToArray and the conversions build new vectors
 * or arrays. The indexer, Clear and the list-style methods change this instance. Add, Insert and
 * RemoveAt install a freshly sized array, so an array taken earlier from GetElements stops
 * tracking the vector after them.
 */
using System;

internal sealed class DoubleVector2 : ICloneable
{
    /// <summary>
    /// GetElements hands out this array directly. Whenever the length changes, it is replaced
    /// rather than resized.
    /// </summary>
    internal double[] elements;

    public DoubleVector2(int dimensions)
    {
        // Zero or negative sizes are rejected, so these two constructors never give an empty
        // vector; the array constructor does accept an empty array.
        if (dimensions < 1)
        {
            throw new ArgumentException(ResourceStrings4.GetString(-194565298), ResourceStrings4.GetString(-194565267));
        }
        this.elements = new double[dimensions];
    }

    public DoubleVector2(int dimensions, double initialValue)
    {
        if (dimensions < 1)
        {
            throw new ArgumentException(ResourceStrings4.GetString(-194565256), ResourceStrings4.GetString(-194565241));
        }
        this.elements = new double[dimensions];
        for (int i = 0; i < this.elements.Length; i++)
        {
            this.elements[i] = initialValue;
        }
    }

    /// <summary>
    /// Copies value by value, so later writes to the caller's array do not reach this vector; an
    /// empty array gives a length-zero vector.
    /// </summary>
    public DoubleVector2(double[] initialElements)
    {
        if (initialElements == null)
        {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194565230));
        }
        this.elements = new double[initialElements.Length];
        for (int i = 0; i < initialElements.Length; i++)
        {
            this.elements[i] = initialElements[i];
        }
    }

    /// <summary>
    /// Deep copy that Clone uses, and that the -, + and / operators and scalar multiplication use
    /// as the starting buffer for their results.
    /// </summary>
    public DoubleVector2(DoubleVector2 initialVector)
    {
        if (initialVector == null)
        {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194565187));
        }
        this.elements = new double[initialVector.elements.Length];
        Array.Copy(initialVector.elements, 0, this.elements, 0, this.elements.Length);
    }

    public int GetLength()
    {
        return this.elements.Length;
    }

    public double this[int index]
    {
        get
        {
            return this.elements[index];
        }
        set
        {
            this.elements[index] = value;
        }
    }

    public override bool Equals(object obj)
    {
        var vector = obj as DoubleVector2;
        if (vector == null)
        {
            return false;
        }
        if (this.elements.Length != vector.elements.Length)
        {
            return false;
        }
        for (int i = 0; i < this.elements.Length; i++)
        {
            if (this.elements[i] != vector.elements[i])
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Truncates the Euclidean magnitude toward zero, so equal vectors get equal hashes; for
    /// example (3, 4) hashes to 5 and (0.3, 0.4) to 0.
    /// </summary>
    public override int GetHashCode()
    {
        return (int)this.Magnitude();
    }

    /// <summary>
    /// Returns the backing array itself, so writes through it change the vector; ToArray gives an
    /// independent copy.
    /// </summary>
    public double[] GetElements()
    {
        return this.elements;
    }

    public double[] ToArray()
    {
        var _elements = new double[this.elements.Length];
        Array.Copy(this.elements, _elements, this.elements.Length);
        return _elements;
    }

    /// <summary>
    /// Both bounds are inclusive and must lie inside the vector: on a vector of length 5, Slice(1,
    /// 3) returns a new vector holding elements 1, 2 and 3.
    /// </summary>
    public DoubleVector2 Slice(int startIndex, int endIndex)
    {
        if (startIndex > endIndex)
        {
            throw new ArgumentException(ResourceStrings4.GetString(-194565153));
        }
        if (startIndex < 0 || endIndex < 0 || startIndex >= this.GetLength() || endIndex >= this.GetLength())
        {
            throw new ArgumentException(ResourceStrings4.GetString(-194565616));
        }
        int dimensions = endIndex - startIndex + 1;
        var vector = new DoubleVector2(dimensions);
        for (int i = 0; i < dimensions; i++)
        {
            vector[i] = this[i + startIndex];
        }
        return vector;
    }

    /// <summary>
    /// A null float array converts to null; otherwise Array.Copy widens each float into the new
    /// double buffer.
    /// </summary>
    public static implicit operator DoubleVector2(float[] a)
    {
        if (a == null)
        {
            return null;
        }
        var vector = new DoubleVector2(new double[a.Length]);
        Array.Copy(a, vector.elements, a.Length);
        return vector;
    }

    public static DoubleVector2 FromFloats(float[] a)
    {
        if (a == null)
        {
            return null;
        }
        var vector = new DoubleVector2(new double[a.Length]);
        Array.Copy(a, vector.elements, a.Length);
        return vector;
    }

    /// <summary>
    /// Unlike the float conversion, a null double array does not become null: the array constructor
    /// throws ArgumentNullException.
    /// </summary>
    public static implicit operator DoubleVector2(Double[] a)
    {
        return new DoubleVector2(a);
    }

    public static DoubleVector2 FromDoubles(Double[] a)
    {
        return new DoubleVector2(a);
    }

    public double Magnitude()
    {
        var tot = 0.0;
        for (var i = 0; i < this.elements.Length; i++)
        {
            tot += this.elements[i] * this.elements[i];
        }
        return Math.Sqrt(tot);
    }

    /// <summary>
    /// A p of zero gives the infinity norm, and a negative p is replaced by its absolute value; for
    /// (3, -4), p = 1 gives 7 and p = 2 gives 5.
    /// </summary>
    public double NormP(double p)
    {
        if (p == 0d)
        {
            return NormInf();
        }
        if (p < 0d)
        {
            p = -p;
        }
        var tot = 0.0;
        for (var i = 0; i < this.elements.Length; i++)
        {
            tot += Math.Pow(Math.Abs(this.elements[i]), p);
        }
        return Math.Pow(tot, 1.0 / p);
    }

    /// <summary>
    /// Largest absolute element; an empty vector gives 0.
    /// </summary>
    public double NormInf()
    {
        var max = 0.0;
        for (var i = 0; i < this.elements.Length; i++)
        {
            var value = Math.Abs(this.elements[i]);
            if (value > max)
            {
                max = value;
            }
        }
        return max;
    }

    public double Sum()
    {
        var sum = 0.0;
        for (var i = 0; i < this.elements.Length; i++)
        {
            sum += this.elements[i];
        }
        return sum;
    }

    /// <summary>
    /// The result takes its length from a, so b needs at least that many elements; elements of b
    /// past that length are ignored. The + operator below follows the same rule.
    /// </summary>
    public static DoubleVector2 operator -(DoubleVector2 a, DoubleVector2 b)
    {
        var result = new DoubleVector2(a);
        for (var i = 0; i < result.Count; i++)
        {
            result.elements[i] = a.elements[i] - b.elements[i];
        }
        return result;
    }

    public static DoubleVector2 operator +(DoubleVector2 a, DoubleVector2 b)
    {
        var result = new DoubleVector2(a);
        for (var i = 0; i < result.Count; i++)
        {
            result.elements[i] = a.elements[i] + b.elements[i];
        }
        return result;
    }

    /// <summary>
    /// Returns the same instance, not a copy.
    /// </summary>
    public static DoubleVector2 operator +(DoubleVector2 a)
    {
        return a;
    }

    public static DoubleVector2 operator *(double s, DoubleVector2 a)
    {
        var result = new DoubleVector2(a);
        for (var i = 0; i < a.elements.Length; i++)
        {
            result.elements[i] = s * a.elements[i];
        }
        return result;
    }

    public static DoubleVector2 Multiply(double s, DoubleVector2 a)
    {
        return s * a;
    }

    public static DoubleVector2 operator *(DoubleVector2 a, double s)
    {
        return s * a;
    }

    /// <summary>
    /// With s = 0, IEEE rules give infinities, or NaN for elements that are zero.
    /// </summary>
    public static DoubleVector2 operator /(DoubleVector2 a, double s)
    {
        var result = new DoubleVector2(a);
        for (var i = 0; i < a.elements.Length; i++)
        {
            result[i] = a.elements[i] / s;
        }
        return result;
    }

    public static DoubleVector2 Divide(DoubleVector2 a, double s)
    {
        return a / s;
    }

    public DoubleVector2 Clone()
    {
        return new DoubleVector2(this);
    }

    object ICloneable.Clone()
    {
        return this.Clone();
    }

    public int Count
    {
        get
        {
            return this.GetLength();
        }
    }

    public void CopyTo(Array array, int index)
    {
        this.elements.CopyTo(array, index);
    }

    /// <summary>
    /// Returns false because Add, Insert and RemoveAt change the length.
    /// </summary>
    public bool IsFixedSize()
    {
        return false;
    }

    public bool IsReadOnly()
    {
        return false;
    }

    /// <summary>
    /// The value must be a boxed double, because the unboxing cast rejects other boxed types such
    /// as int. Returns the index of the new last element.
    /// </summary>
    public int Add(object value)
    {
        var newElements = new double[this.elements.Length + 1];
        int newIndex = newElements.Length - 1;
        Array.Copy(this.elements, newElements, this.elements.Length);
        newElements[newIndex] = (double)value;
        this.elements = newElements;
        return newIndex;
    }

    public void Clear()
    {
        for (var i = 0; i < this.elements.Length; i++)
        {
            this.elements[i] = 0.0;
        }
    }

    public bool Contains(object value)
    {
        for (var i = 0; i < this.elements.Length; i++)
        {
            if (this.elements[i] == (double)value)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Uses exact == comparison and returns the first matching index, or -1. The value must be a
    /// boxed double.
    /// </summary>
    public int IndexOf(object value)
    {
        for (var i = 0; i < this.elements.Length; i++)
        {
            if (this.elements[i] == (double)value)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// An index equal to the current length appends; elements from index onward move up one slot,
    /// so inserting 9 at 1 into [1, 2, 3] gives [1, 9, 2, 3].
    /// </summary>
    public void Insert(int index, object value)
    {
        if (index > this.elements.Length)
        {
            throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194565447));
        }
        var newElements = new double[this.elements.Length + 1];
        Array.Copy(this.elements, newElements, index);
        newElements[index] = (double)value;
        Array.Copy(this.elements, index, newElements, index + 1, this.elements.Length - index);
        this.elements = newElements;
    }

    /// <summary>
    /// Removes only the first occurrence, and does nothing when the value is absent.
    /// </summary>
    public void Remove(object value)
    {
        int valueIndex = this.IndexOf(value);
        if (valueIndex == -1)
        {
            return;
        }
        this.RemoveAt(valueIndex);
    }

    /// <summary>
    /// Copies the part before index, then shifts the rest down one; removing index 1 from [a, b, c]
    /// keeps a and moves c into slot 1.
    /// </summary>
    public void RemoveAt(int index)
    {
        if (index >= this.elements.Length)
        {
            throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194565452));
        }
        var newElements = new double[this.elements.Length - 1];
        Array.Copy(this.elements, newElements, index);
        if (index < this.elements.Length)
        {
            Array.Copy(this.elements, index + 1, newElements, index, newElements.Length - index);
        }
        this.elements = newElements;
    }
}
