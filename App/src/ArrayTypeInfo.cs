using System;
using System.Text;

/// <summary>
/// Base of the MAT-file (level 5) arrays written by AnimationFileWriter: name, dimensions, array
/// class (GetArrayClass: 1 cell, 2 struct, 4 char, 5 sparse, 6-15 numeric) and the flag bits (0x800
/// complex) that go into the array flags element.
/// </summary>
public class ArrayTypeInfo
{
	protected int cellType;

	private int[] dimensions;

	protected int typeFlags;

	public ArrayTypeInfo(string name, int[] dimensions, int type, int attributes)
	{
		Name = name;
		this.dimensions = (int[])dimensions.Clone();
		cellType = type;
		typeFlags = attributes;
	}

	public string Name { get; private set; }

	protected int CellType
	{
		get { return cellType; }
		set { cellType = value; }
	}

	protected int CellSize { get; set; }

	protected int TypeFlags
	{
		get { return typeFlags; }
	}

	public int RowsCount
	{
		get { return dimensions[0]; }
	}

	public int ColumnsCount
	{
		get { return dimensions[1]; }
	}

	public int CellsCount
	{
		get { return RowsCount * ColumnsCount; }
	}

	public bool DocumentationColumns
	{
		get { return IsComplex(); }
	}

	public int GetBytesPerRow()
	{
		return CellSize;
	}

	/// <summary>
	/// MAT arrays are stored column by column.
	/// </summary>
	public int GetCellIndex(int row, int column)
	{
		return row + column * RowsCount;
	}

	public int GetIndex(int row, int column)
	{
		return GetCellIndex(row, column);
	}

	public virtual void Resize(int w, int h)
	{
		dimensions = new int[] { w, h };
	}

	public virtual int GetLayoutKey()
	{
		return (cellType & 0xFF) | (int)(typeFlags & 0xFFFFFF00);
	}

	public int[] GetDimensions()
	{
		return dimensions;
	}

	public int GetRowsCount()
	{
		return RowsCount;
	}

	public int GetColumnsCount()
	{
		return ColumnsCount;
	}

	public int GetCellsCount()
	{
		return CellsCount;
	}

	public int GetArrayClass()
	{
		return cellType;
	}

	public int GetCellSize()
	{
		return CellSize;
	}

	public bool IsComplex()
	{
		return (typeFlags & 0x800) != 0;
	}

	public bool IsSparse()
	{
		return cellType == 5;
	}

	public byte[] GetNameBytes()
	{
		return Encoding.ASCII.GetBytes(Name);
	}

	public static string GetArrayClassName(int type)
	{
		switch (type)
		{
		case 1: return "mxCELL_CLASS";
		case 2: return "mxSTRUCT_CLASS";
		case 4: return "mxCHAR_CLASS";
		case 5: return "mxSPARSE_CLASS";
		case 6: return "mxDOUBLE_CLASS";
		case 7: return "mxSINGLE_CLASS";
		case 8: return "mxINT8_CLASS";
		case 9: return "mxUINT8_CLASS";
		case 10: return "mxINT16_CLASS";
		case 11: return "mxUINT16_CLASS";
		case 12: return "mxINT32_CLASS";
		case 13: return "mxUINT32_CLASS";
		case 14: return "mxINT64_CLASS";
		case 15: return "mxUINT64_CLASS";
		default: return "unknown " + type;
		}
	}

	public virtual Type ElementType()
	{
		return typeof(object);
	}

	public virtual string ContentToString()
	{
		return Name;
	}
}
