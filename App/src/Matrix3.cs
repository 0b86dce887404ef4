/*
 * Dense matrix of doubles with a cached determinant. Every write through the indexer clears
 * determinantValid, and Determinant recomputes only while that flag is clear. Scale, Divide,
 * Negate and CopyFromMatrix all write through the indexer, so they keep the cache in step.
 * Products and transposes allocate new matrices.
 */
using System;

public partial class Matrix3
{

	/// <summary>
	/// Live storage returned by ToArray. Writes made to that array directly leave determinantValid
	/// unchanged, so Determinant can return the value cached before them.
	/// </summary>
	protected double[,] cells;
	private int rowCount;

	private int columnCount;

	/// <summary>
	/// Meaningful only while determinantValid is true.
	/// </summary>
	private double determinant;

	private bool determinantValid;

	public Matrix3(int rows, int columns)
	{
		SetRowCount(rows);
		SetColumnCount(columns);
		cells = new double[RowCount(), ColumnCount()];
		Zero();
	}

	public Matrix3(double[,] values)
	{
		SetRowCount(values.GetLength(0));
		SetColumnCount(values.GetLength(1));
		cells = new double[RowCount(), ColumnCount()];
		CopyFrom(values);
	}

	/// <summary>
	/// Copies the values element by element through the array constructor, so the new matrix gets
	/// its own storage.
	/// </summary>
	public Matrix3(Matrix3 source)
		: this(source.ToArray())
	{
	}

	public int RowCount()
	{
		return rowCount;
	}

	private void SetRowCount(int value)
	{
		rowCount = value;
	}

	public int ColumnCount()
	{
		return columnCount;
	}

	private void SetColumnCount(int value)
	{
		columnCount = value;
	}

	public double SumOfSquares()
	{
		double num = 0.0;
		for (int i = 0; i < RowCount(); i++)
		{
			for (int j = 0; j < ColumnCount(); j++)
			{
				num += this[i, j] * this[i, j];
			}
		}
		return num;
	}

	public double FrobeniusNorm()
	{
		return Math.Sqrt(SumOfSquares());
	}

	public void CopyFrom(double[,] values)
	{
		for (int i = 0; i < RowCount(); i++)
		{
			int num = 0;
			while (num < ColumnCount())
			{
				cells[i, num] = values[i, num];
				num++;
			}
		}
		// This bulk load bypasses SetCell, so the flag is cleared explicitly.
		determinantValid = false;
	}

	public void Zero()
	{
		for (int i = 0; i < RowCount(); i++)
		{
			int num = 0;
			while (num < ColumnCount())
			{
				cells[i, num] = 0.0;
				num++;
			}
		}
		determinantValid = false;
	}

	public double[,] ToArray()
	{
		return cells;
	}

	public void ReleaseCells()
	{
		MatrixMath.Normalize(ref cells);
	}

	public static Matrix3 Clone(Matrix3 source)
	{
		Matrix3 result = new Matrix3(source);
		result.ReleaseCells();
		return result;
	}

	public static Matrix3 Transpose(Matrix3 matrix)
	{
		return matrix.Transposed();
	}

	protected Matrix3 Transposed()
	{
		Matrix3 result = new Matrix3(ColumnCount(), RowCount());
		for (int i = 0; i < RowCount(); i++)
		{
			for (int j = 0; j < ColumnCount(); j++)
			{
				result[j, i] = this[i, j];
			}
		}
		return result;
	}

	/// <summary>
	/// Row-by-column product with no dimension check. The inner loop runs over this matrix's
	/// columns, so other needs at least that many rows. For example, 2x3 times 3x1 gives 2x1, each
	/// cell a sum of three products.
	/// </summary>
	protected Matrix3 Multiply(Matrix3 other)
	{
		Matrix3 result = new Matrix3(RowCount(), other.ColumnCount());
		for (int i = 0; i < RowCount(); i++)
		{
			for (int j = 0; j < other.ColumnCount(); j++)
			{
				double num = 0.0;
				for (int k = 0; k < ColumnCount(); k++)
				{
					num += this[i, k] * other[k, j];
				}
				result[i, j] = num;
			}
		}
		return result;
	}

	/// <summary>
	/// Loops over this matrix's rows and the source's columns, so source needs at least as many
	/// rows and this matrix at least as many columns.
	/// </summary>
	public void CopyFromMatrix(Matrix3 source)
	{
		for (int i = 0; i < RowCount(); i++)
		{
			int num = 0;
			while (num < source.ColumnCount())
			{
				this[i, num] = source[i, num];
				num++;
			}
		}
	}

	public static Matrix3 operator *(Matrix3 left, Matrix3 right)
	{
		return left.Multiply(right);
	}

	public static ColumnVector operator *(Matrix3 matrix, ColumnVector vector)
	{
		return new ColumnVector(matrix.Multiply(vector).ToArray());
	}

	/// <summary>
	/// Recomputes only on the first call after a change and returns the cached value afterwards.
	/// </summary>
	public double Determinant()
	{
		if (!determinantValid)
		{
			SetDeterminant(ComputeDeterminant());
		}
		return determinant;
	}

	private void SetDeterminant(double value)
	{
		determinant = value;
	}

	public void Scale(double factor)
	{
		for (int i = 0; i < RowCount(); i++)
		{
			int num = 0;
			while (num < ColumnCount())
			{
				this[i, num] *= factor;
				num++;
			}
		}
	}

	public void Divide(double divisor)
	{
		for (int i = 0; i < RowCount(); i++)
		{
			int num = 0;
			while (num < ColumnCount())
			{
				this[i, num] /= divisor;
				num++;
			}
		}
	}

	public void Negate()
	{
		Scale(-1.0);
	}

	private double ComputeDeterminant()
	{
		// Only square matrices have a determinant; other shapes throw here.
		if (RowCount() != ColumnCount())
		{
			throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194535230));
		}
		double result = MatrixDeterminant.DeterminantWithSize(ToArray(), RowCount());
		determinantValid = true;
		return result;
	}

	[System.Runtime.CompilerServices.IndexerName("Cell")]
	public double this[int row, int column]
	{
		get
		{
			return GetCell(row, column);
		}
		set
		{
			SetCell(value, row, column);
		}
	}

	private double GetCell(int row, int column)
	{
		return cells[row, column];
	}

	private void SetCell(double value, int row, int column)
	{
		determinantValid = false;
		cells[row, column] = value;
	}
}
