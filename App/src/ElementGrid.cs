/*
 * Keeps a two-dimensional grid of primitive values as raw bytes in a primary buffer, plus a
 * secondary buffer for imaginary values when the base reports DocumentationColumns. The element
 * type T selects, from static dictionaries, a type code for the base class and a pair of delegates
 * that turn a boxed value into bytes and back, mostly through BitConverter. Reads and writes go
 * through a flat index, from GetCellIndex for row and column pairs, which GetOffset scales by
 * GetBytesPerRow() into a byte position. Constructors size the buffers first and then fill them
 * from flat or jagged arrays.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

public class ElementGrid<T> : ArrayTypeInfo, IArrayFactory<T>
{
    /// <summary>
    /// ResolveTypeCode runs as a base constructor argument, before this body; CellType then reads
    /// the same dictionary entry again.
    /// </summary>
    public ElementGrid(string name, int[] size, int alignment) : base(name, size, ResolveTypeCode(), alignment)
    {
        CellSize = elementSize;
        CellType = typeCodes[typeof(T)];
        // Each cell gets GetBytesPerRow() bytes, the same stride GetOffset uses; for 6 cells at 4
        // bytes the buffer holds 24 bytes and cell 5 starts at byte 20.
        primaryBuffer = new ByteBuffer(CellsCount * GetBytesPerRow());

        // The secondary buffer exists only when the base reports a complex array. Otherwise
        // it stays null, and secondary reads would fail.
        if (DocumentationColumns)
            secondaryBuffer = new ByteBuffer(CellsCount * GetBytesPerRow());
    }

    public ElementGrid(string name, T[] array, int width, int height) : this(name, new int[] { width, height }, 0)
    {
        // The buffers are already sized by the base call, so the input length must equal RowsCount
        // * ColumnsCount as the base derived them from width and height.
        if (array.Length != RowsCount * ColumnsCount)
            throw new ApplicationException("[F#EF87] BitArray size mismatch with specified matrix.");

        // Flat input is copied in order, element k going to cell k. SetPrimaryElement throws if
        // the array is complex.
        for (int i = 0; i < array.Length; i++)
            SetPrimaryElement(array[i], i);
    }

    /// <summary>
    /// The size is derived from the first row and the row count: width is array[0].Length, height
    /// is array.Length. An empty outer array fails on array[0].
    /// </summary>
    public ElementGrid(string name, T[][] array) : this(name, new int[] { array[0].Length, array.Length }, 0)
    {
        // The cell index is i * RowsCount + j, so with RowsCount 3, array[1][2] lands in cell 5;
        // the outer index runs to ColumnsCount and the inner one to RowsCount, as the base reports
        // them.
        for (int i = 0; i < ColumnsCount; i++)
            for (int j = 0; j < RowsCount; j++)
                SetPrimaryElement(array[i][j], i * RowsCount + j);
    }

    /// <summary>
    /// The complex overloads write with SetElement, not SetPrimaryElement. The primary overloads
    /// throw whenever the array is complex.
    /// </summary>
    public ElementGrid(string name, T[] array, T[] imaginary, int width, int height) : this(name, new int[] { width, height }, 2048)
    {
        if (array.Length != RowsCount * ColumnsCount)
            throw new ApplicationException("[F#EF87] BitArray size mismatch with specified matrix.");

        // Both arrays must have the same length so every value gets an imaginary partner at the
        // same index.
        if (imaginary.Length != array.Length)
            throw new ArgumentException("Documentation array size has to match the volume array size.");

        for (int i = 0; i < imaginary.Length; i++)
        {
            SetElement(array[i], i);
            // SetSecondaryElement silently does nothing when the array is not complex, so the
            // imaginary values are then dropped.
            SetSecondaryElement(imaginary[i], i);
        }
    }

    public ElementGrid(string name, T[][] array, T[][] imaginary) : this(name, new int[] { array[0].Length, array.Length }, 2048)
    {
        // Only the outer lengths and the first rows' lengths are compared; later rows are not
        // checked here.
        if (imaginary.Length != array.Length || imaginary[0].Length != array[0].Length)
            throw new ArgumentException("Documentation array size has to match the volume array size.");

        for (int i = 0; i < ColumnsCount; i++)
            for (int j = 0; j < RowsCount; j++)
            {
                SetElement(array[i][j], i * RowsCount + j);
                SetSecondaryElement(imaginary[i][j], i * RowsCount + j);
            }
    }

    /// <summary>
    /// Each entry unboxes its argument to its exact type and returns the bytes in the machine's
    /// byte order, and the byte entry yields a single byte. Because SerializeElement only passes a
    /// boxed T, the unboxing casts match.
    /// </summary>
    private static readonly Dictionary<Type, Func<object, byte[]>> serializers = new Dictionary<Type, Func<object, byte[]>>
    {
        {
            typeof(float),
            ElementCodec.Instance.SerializeSingle
        },
        {
            typeof(double),
            ElementCodec.Instance.SerializeDouble
        },
        {
            typeof(byte),
            ElementCodec.Instance.SerializeByte
        },
        {
            typeof(char),
            ElementCodec.Instance.SerializeChar
        },
        {
            typeof(short),
            delegate(object x)
            {
                object obj = x;
                return BitConverter.GetBytes((short)obj);
            }
        },
        {
            typeof(ushort),
            ElementCodec.Instance.SerializeUShort
        },
        {
            typeof(int),
            delegate(object x)
            {
                object obj = x;
                return BitConverter.GetBytes((int)obj);
            }
        },
        {
            typeof(uint),
            delegate(object x)
            {
                object obj = x;
                return BitConverter.GetBytes((uint)obj);
            }
        },
        {
            typeof(long),
            ElementCodec.Instance.SerializeLong
        },
        {
            typeof(ulong),
            delegate(object x)
            {
                object obj = x;
                return BitConverter.GetBytes((ulong)obj);
            }
        }
    };

    /// <summary>
    /// Each entry reads one value starting at the given byte offset and returns it boxed, and the
    /// byte entry reads a single array element; the BitConverter reads throw if too few bytes
    /// remain after the offset.
    /// </summary>
    private static readonly Dictionary<Type, Func<byte[], int, object>> deserializers = new Dictionary<Type, Func<byte[], int, object>>
    {
        {
            typeof(float),
            delegate(byte[] x, int i)
            {
                byte[] obj = x;
                int startIndex = i;
                return BitConverter.ToSingle(obj, startIndex);
            }
        },
        {
            typeof(double),
            delegate(byte[] x, int i)
            {
                byte[] obj = x;
                int startIndex = i;
                return BitConverter.ToDouble(obj, startIndex);
            }
        },
        {
            typeof(byte),
            delegate(byte[] x, int i)
            {
                byte[] obj = x;
                int num = i;
                return obj[num];
            }
        },
        {
            typeof(char),
            ElementCodec.Instance.DeserializeChar
        },
        {
            typeof(short),
            delegate(byte[] x, int i)
            {
                byte[] obj = x;
                int startIndex = i;
                return BitConverter.ToInt16(obj, startIndex);
            }
        },
        {
            typeof(ushort),
            ElementCodec.Instance.DeserializeUShort
        },
        {
            typeof(int),
            ElementCodec.Instance.DeserializeInt
        },
        {
            typeof(uint),
            delegate(byte[] x, int i)
            {
                byte[] obj = x;
                int startIndex = i;
                return BitConverter.ToUInt32(obj, startIndex);
            }
        },
        {
            typeof(long),
            delegate(byte[] x, int i)
            {
                byte[] obj = x;
                int startIndex = i;
                return BitConverter.ToInt64(obj, startIndex);
            }
        },
        {
            typeof(ulong),
            ElementCodec.Instance.DeserializeULong
        }
    };

    /// <summary>
    /// The keys are the supported element types: ResolveTypeCode and the CellType assignment both
    /// look up typeof(T), and the value goes to the base as the type code.
    /// </summary>
    private static readonly Dictionary<Type, int> typeCodes = new Dictionary<Type, int>
    {
        {
            typeof(float),
            7
        },
        {
            typeof(double),
            6
        },
        {
            typeof(byte),
            8
        },
        {
            typeof(char),
            4
        },
        {
            typeof(short),
            10
        },
        {
            typeof(ushort),
            11
        },
        {
            typeof(int),
            12
        },
        {
            typeof(uint),
            13
        },
        {
            typeof(long),
            14
        },
        {
            typeof(ulong),
            15
        }
    };

    /// <summary>
    /// Holds the named conversions used by some dictionary entries, plus DeserializeElement, which
    /// turns the boxed lookup into a typed function; being nested in the generic class, it is a
    /// separate type for each T.
    /// </summary>
    [Serializable]
    private sealed class ElementCodec
    {
        public static readonly ElementCodec Instance = new ElementCodec();

        internal byte[] SerializeSingle(object x)
        {
            return BitConverter.GetBytes((float)x);
        }

        internal byte[] SerializeDouble(object x)
        {
            return BitConverter.GetBytes((double)x);
        }

        internal byte[] SerializeByte(object x)
        {
            return new byte[] { (byte)x };
        }

        internal byte[] SerializeChar(object x)
        {
            return BitConverter.GetBytes((char)x);
        }

        internal byte[] SerializeUShort(object x)
        {
            return BitConverter.GetBytes((ushort)x);
        }

        internal byte[] SerializeLong(object x)
        {
            return BitConverter.GetBytes((long)x);
        }

        internal object DeserializeChar(byte[] x, int i)
        {
            return BitConverter.ToChar(x, i);
        }

        internal object DeserializeUShort(byte[] x, int i)
        {
            return BitConverter.ToUInt16(x, i);
        }

        internal object DeserializeInt(byte[] x, int i)
        {
            return BitConverter.ToInt32(x, i);
        }

        internal object DeserializeULong(byte[] x, int i)
        {
            return BitConverter.ToUInt64(x, i);
        }

        internal T DeserializeElement(byte[] x, int i)
        {
            // The deserializer for T is looked up on every call and its boxed result is unboxed to
            // T.
            return (T)deserializers[typeof(T)](x, i);
        }
    }

    /// <summary>
    /// These initializers rely on the dictionaries above already being filled, which holds because
    /// static fields initialize in textual order, and moving them higher would run the lookups
    /// against null. For a T missing from serializers, this lookup throws while the type
    /// initializes.
    /// </summary>
    private static Func<object, byte[]> serializer = serializers[typeof(T)];
    /// <summary>
    /// Marshal.SizeOf gives the unmanaged size of T, which the constructor stores as CellSize.
    /// </summary>
    private static readonly int elementSize = Marshal.SizeOf(typeof(T));

    /// <summary>
    /// Bound once per T to the singleton's DeserializeElement, so ReadElement gets a typed
    /// function.
    /// </summary>
    private static Func<byte[], int, T> deserializer = ElementCodec.Instance.DeserializeElement;

    private ByteBuffer primaryBuffer;
    private ByteBuffer secondaryBuffer;

    private static int ResolveTypeCode()
    {
        // Returns the code for T from typeCodes; it runs inside the base constructor call, before
        // any buffer is allocated.
        if (typeCodes.ContainsKey(typeof(T)))
            return typeCodes[typeof(T)];

        throw new ApplicationException("FieldMatrix type not supported: " + typeof(T));
    }

    public override void Resize(int w, int h)
    {
        // The base resizes first so that CellsCount already reflects the new size when the limits
        // are set; each buffer is skipped when it is null, as the secondary one is for a real
        // grid.
        base.Resize(w, h);
        if (primaryBuffer != null)
            primaryBuffer.SetLimit(CellsCount * GetBytesPerRow());
        if (secondaryBuffer != null)
            secondaryBuffer.SetLimit(CellsCount * GetBytesPerRow());
    }

    public override int GetLayoutKey()
    {
        // The low 8 bits come from CellType and the upper 24 bits from TypeFlags; for example,
        // CellType 7 and TypeFlags 0x300 give 0x307.
        return (CellType & 0xFF) | (int)(uint)(TypeFlags & 0xFFFFFF00L);
    }

    public virtual T GetElement(int i, int j)
    {
        // The two-index accessors convert the pair with GetCellIndex and then call the flat
        // overload, so both forms share one layout.
        return GetElement(GetCellIndex(i, j));
    }

    public ByteBuffer GetBuffer()
    {
        // Returns the field itself, the same buffer as FetchPrimaryBuffer, so writes through it
        // change the grid.
        return primaryBuffer;
    }

    public virtual T GetElement(int i)
    {
        // Reads the primary buffer whether or not the grid is complex, which is why the complex
        // constructors can use SetElement.
        return ReadElement(primaryBuffer, i);
    }

    public virtual void SetElement(T x, int i, int j)
    {
        SetElement(x, GetCellIndex(i, j));
    }

    public virtual void SetElement(T x, int i)
    {
        WriteElement(primaryBuffer, x, i);
    }

    /// <summary>
    /// Secondary writes are ignored, not rejected, when the array is not complex.
    /// </summary>
    public virtual void SetSecondaryElement(T x, int i, int j)
    {
        if (DocumentationColumns)
            SetSecondaryElement(x, GetCellIndex(i, j));
    }

    public virtual void SetSecondaryElement(T x, int i)
    {
        if (DocumentationColumns)
            WriteElement(secondaryBuffer, x, i);
    }

    public virtual T GetSecondaryElement(int i, int j)
    {
        return GetSecondaryElement(GetCellIndex(i, j));
    }

    /// <summary>
    /// No complex check is made here. Reading a real grid dereferences a
    /// null buffer.
    /// </summary>
    public virtual T GetSecondaryElement(int i)
    {
        return ReadElement(secondaryBuffer, i);
    }

    public ByteBuffer GetSecondaryBuffer()
    {
        // This returns null instead of the buffer when the array is not complex; FetchSecondaryBuffer
        // returns the field as is.
        if (!DocumentationColumns)
            return null;

        return secondaryBuffer;
    }

    /// <summary>
    /// The primary accessors are for real grids only; complex grids must use SetElement
    /// or GetElement directly.
    /// </summary>
    public void SetPrimaryElement(T x, int i, int j)
    {
        if (DocumentationColumns)
            throw new MethodAccessException("Using wrong overload for non-documented column");
        SetElement(x, i, j);
    }

    public void SetPrimaryElement(T x, int i)
    {
        if (DocumentationColumns)
            throw new MethodAccessException("Using wrong overload for non-documented column");
        SetElement(x, i);
    }

    public T GetPrimaryElement(int i, int j)
    {
        if (DocumentationColumns)
            throw new MethodAccessException("Using wrong overload for non-documented column");
        return GetElement(i, j);
    }

    public T GetPrimaryElement(int i)
    {
        if (DocumentationColumns)
            throw new MethodAccessException("Using wrong overload for non-documented column");
        return GetElement(i);
    }

    private int GetOffset(int i)
    {
        // Element i starts at i * GetBytesPerRow(); for example, with 8 bytes per row, index 3
        // starts at byte 24.
        return i * GetBytesPerRow();
    }

    protected virtual T ReadElement(ByteBuffer pArray, int index)
    {
        // Reads straight from the backing array at the computed offset and does not touch the
        // buffer's position.
        return deserializer(pArray.Buffer(), GetOffset(index));
    }

    protected void WriteElement(ByteBuffer pArray, T t, int index)
    {
        // The position is set before every write, so wherever an earlier write left it does not
        // matter.
        pArray.SetPosition(GetOffset(index));
        pArray.PutBytes(SerializeElement(t));
    }

    public ByteBuffer FetchSecondaryBuffer()
    {
        return secondaryBuffer;
    }

    public void SetSecondaryBuffer(ByteBuffer sArray)
    {
        // Only complex grids accept a secondary buffer, and the field keeps its own object: it is
        // rewound and refilled from sArray rather than replaced.
        if (!DocumentationColumns)
            throw new MethodAccessException(ResourceStrings4.GetString(-194557403));

        secondaryBuffer.Rewind();
        secondaryBuffer.PutBuffer(sArray);
    }

    public ByteBuffer FetchPrimaryBuffer()
    {
        return primaryBuffer;
    }

    public void SetPrimaryBuffer(ByteBuffer pArray)
    {
        // Like the secondary setter, this rewinds the existing primary buffer and refills it from
        // its start, with no complex check.
        primaryBuffer.Rewind();
        primaryBuffer.PutBuffer(pArray);
    }

    public override string ContentToString()
    {
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.Append(Name + ":\n");
        // Grids of more than 1000 cells, such as 40 by 30, print only the name line and ToString()
        // instead of every value.
        if (CellsCount > 1000)
        {
            stringBuilder.Append(ToString());
            return stringBuilder.ToString();
        }

        // Rows come from i and columns from j; each row is one tab-indented line, with a tab after
        // each value.
        for (int i = 0; i < RowsCount; i++)
        {
            stringBuilder.Append('\t');
            for (int j = 0; j < ColumnsCount; j++)
            {
                stringBuilder.Append(GetElement(i, j));

                // The imaginary value follows its primary value in the same cell column.
                if (DocumentationColumns)
                    stringBuilder.Append(" (" + GetSecondaryElement(i, j));

                stringBuilder.Append('\t');
            }

            stringBuilder.Append('\n');
        }

        return stringBuilder.ToString();
    }

    public virtual T[] CreateArray(int i, int j)
    {
        return null;
    }

    public virtual byte[] SerializeElement(T arg)
    {
        // WriteElement calls this, so an override changes the bytes stored for every element.
        return serializer(arg);
    }

    public override Type ElementType()
    {
        return typeof(T);
    }
}
