/// <summary>
/// Applies a sequence of plane rotations to adjacent row or column pairs of a matrix, with all
/// indices inclusive and 1-based within the cosine and sine arrays.
/// </summary>
internal sealed class GivensRotations
{
	/// <summary>
	/// Rotation k (1-based) mixes rows rowStart+k-1 and rowStart+k; cosines and sines need
	/// rowEnd-rowStart+1 slots and work must cover colStart..colEnd.
	/// </summary>
	public static void ApplyRowRotations(bool isForward, int rowStart, int rowEnd, int colStart, int colEnd, ref double[] cosines, ref double[] sines, ref double[,] matrix, ref double[] work)
	{
		int j;
		int i = 0;
		double cs, sn;
		int next = 0;

		cs = 0;
		sn = 0;
		double temp = 0;
		j = 0;

		// An empty row or column range leaves the matrix untouched.
		if (rowStart > rowEnd || colStart > colEnd)
		{
			return;
		}
		if (isForward)
		{
			if (colStart != colEnd)
			{
				i = rowStart;
				// Forward order applies the rotations top-down; because each one reads the row the
				// previous one just wrote, the order changes the result.
				while (i <= rowEnd - 1)
				{
					cs = cosines[i - rowStart + 1];
					sn = sines[i - rowStart + 1];
					// An identity rotation (cs 1, sn 0) is skipped, since it would only cost time.
					if (cs != 1 || sn != 0)
					{
						next = i + 1;
						j = colStart;
						while (j <= colEnd)
						{
							// The new lower row is built in work first, because the upper row's
							// update still needs the old lower row.
							work[j] = cs * matrix[next, j];
							++j;
						}
						j = colStart;
						while (j <= colEnd)
						{
							work[j] = work[j] - sn * matrix[i, j];
							++j;
						}
						j = colStart;
						while (j <= colEnd)
						{
							matrix[i, j] = cs * matrix[i, j];
							++j;
						}
						j = colStart;
						while (j <= colEnd)
						{
							matrix[i, j] = matrix[i, j] + sn * matrix[next, j];
							++j;
						}
						j = colStart;
						while (j <= colEnd)
						{
							matrix[next, j] = work[j];
							++j;
						}
					}
					i++;
				}
			}
			else
			{
				i = rowStart;
				while (i <= rowEnd - 1)
				{
					cs = cosines[i - rowStart + 1];
					sn = sines[i - rowStart + 1];
					if (cs != 1 || sn != 0)
					{
						// A single column needs no work buffer; temp holds the old lower value
						// instead.
						temp = matrix[i + 1, colStart];
						matrix[i + 1, colStart] = cs * temp - sn * matrix[i, colStart];
						matrix[i, colStart] = sn * temp + cs * matrix[i, colStart];
					}
					i++;
				}
			}
		}
		else if (colStart != colEnd)
		{
			// Backward order runs bottom-up, which undoes a forward pass built from the same
			// rotations.
			i = rowEnd - 1;
			while (i >= rowStart)
			{
				cs = cosines[i - rowStart + 1];
				sn = sines[i - rowStart + 1];
				if (cs != 1 || sn != 0)
				{
					next = i + 1;
					j = colStart;
					while (j <= colEnd)
					{
						work[j] = cs * matrix[next, j];
						++j;
					}
					j = colStart;
					while (j <= colEnd)
					{
						work[j] = work[j] - sn * matrix[i, j];
						++j;
					}
					j = colStart;
					while (j <= colEnd)
					{
						matrix[i, j] = cs * matrix[i, j];
						++j;
					}
					j = colStart;
					while (j <= colEnd)
					{
						matrix[i, j] = matrix[i, j] + sn * matrix[next, j];
						++j;
					}
					j = colStart;
					while (j <= colEnd)
					{
						matrix[next, j] = work[j];
						++j;
					}
				}
				i--;
			}
		}
		else
		{
			i = rowEnd - 1;
			for (; i >= rowStart; i--)
			{
				cs = cosines[i - rowStart + 1];
				sn = sines[i - rowStart + 1];
				if (cs != 1 || sn != 0)
				{
					temp = matrix[i + 1, colStart];
					matrix[i + 1, colStart] = cs * temp - sn * matrix[i, colStart];
					matrix[i, colStart] = sn * temp + cs * matrix[i, colStart];
				}
			}
		}
	}

	/// <summary>
	/// Column counterpart of ApplyRowRotations: rotation k mixes columns colStart+k-1 and
	/// colStart+k, and work is indexed by row.
	/// </summary>
	public static void ApplyColumnRotations(bool isForward, int rowStart, int rowEnd, int colStart, int colEnd, ref double[] cosines, ref double[] sines, ref double[,] matrix, ref double[] work)
	{
		int j;
		int i = 0;
		double cs, sn;
		int next = 0;

		cs = 0;
		sn = 0;
		double temp = 0;

		j = 0;
		if (isForward)
		{
			if (rowStart != rowEnd)
			{
				i = colStart;
				while (i <= colEnd - 1)
				{
					cs = cosines[i - colStart + 1];
					sn = sines[i - colStart + 1];
					if (cs != 1 || sn != 0)
					{
						next = i + 1;
						j = rowStart;
						while (j <= rowEnd)
						{
							work[j] = cs * matrix[j, next];
							++j;
						}
						j = rowStart;
						while (j <= rowEnd)
						{
							work[j] = work[j] - sn * matrix[j, i];
							++j;
						}
						j = rowStart;
						while (j <= rowEnd)
						{
							matrix[j, i] = cs * matrix[j, i];
							++j;
						}
						j = rowStart;
						while (j <= rowEnd)
						{
							matrix[j, i] = matrix[j, i] + sn * matrix[j, next];
							++j;
						}
						j = rowStart;
						while (j <= rowEnd)
						{
							matrix[j, next] = work[j];
							++j;
						}
					}
					i++;
				}
			}
			else
			{
				i = colStart;
				while (i <= colEnd - 1)
				{
					cs = cosines[i - colStart + 1];
					sn = sines[i - colStart + 1];
					if (cs != 1 || sn != 0)
					{
						temp = matrix[rowStart, i + 1];
						matrix[rowStart, i + 1] = cs * temp - sn * matrix[rowStart, i];
						matrix[rowStart, i] = sn * temp + cs * matrix[rowStart, i];
					}
					i++;
				}
			}
		}
		else if (rowStart != rowEnd)
		{
			i = colEnd - 1;
			while (i >= colStart)
			{
				cs = cosines[i - colStart + 1];
				sn = sines[i - colStart + 1];
				if (cs != 1 || sn != 0)
				{
					next = i + 1;
					j = rowStart;
					while (j <= rowEnd)
					{
						work[j] = cs * matrix[j, next];
						++j;
					}
					j = rowStart;
					while (j <= rowEnd)
					{
						work[j] = work[j] - sn * matrix[j, i];
						++j;
					}
					j = rowStart;
					while (j <= rowEnd)
					{
						matrix[j, i] = cs * matrix[j, i];
						++j;
					}
					j = rowStart;
					while (j <= rowEnd)
					{
						matrix[j, i] = matrix[j, i] + sn * matrix[j, next];
						++j;
					}
					j = rowStart;
					while (j <= rowEnd)
					{
						matrix[j, next] = work[j];
						++j;
					}
				}
				i--;
			}
		}
		else
		{
			i = colEnd - 1;
			for (; i >= colStart; i--)
			{
				cs = cosines[i - colStart + 1];
				sn = sines[i - colStart + 1];
				if (cs != 1 || sn != 0)
				{
					temp = matrix[rowStart, i + 1];
					matrix[rowStart, i + 1] = cs * temp - sn * matrix[rowStart, i];
					matrix[rowStart, i] = sn * temp + cs * matrix[rowStart, i];
				}
			}
		}
	}

	/// <summary>
	/// Computes cs, sn and r with cs*f + sn*g = r and -sn*f + cs*g = 0; for example f=3, g=4 gives
	/// cs=0.6, sn=0.8, r=5.
	/// </summary>
	public static void ComputeRotation(double f, double g, ref double cs, ref double sn, ref double r)
	{
		double f1 = 0;
		double g1 = 0;

		// A zero g needs no rotation, and a zero f is a pure swap; both skip the square root.
		if (g == 0)
		{
			cs = 1;
			sn = 0;
			r = f;
			return;
		}
		if (f == 0)
		{
			cs = 0;
			sn = 1;
			r = g;
			return;
		}
		f1 = f;
		g1 = g;
		r = System.Math.Sqrt(RandomSource.Square(f1) + RandomSource.Square(g1));
		cs = f1 / r;
		sn = g1 / r;
		// When f dominates, the signs are flipped so that cs stays positive, and r takes the
		// matching sign.
		if (System.Math.Abs(f) > System.Math.Abs(g) && cs < 0)
		{
			cs = -cs;
			sn = -sn;
			r = -r;
		}
	}
}
