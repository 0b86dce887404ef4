using System.Collections.Generic;

/// <summary>
/// A MAT-file cell array (class 1): its cells, written one after another as whole entries.
/// </summary>
public sealed class MLCell : ArrayTypeInfo
{
	private readonly List<ArrayTypeInfo> cells = new List<ArrayTypeInfo>();

	public MLCell(string name, int[] dimensions, int attributes)
		: base(name, dimensions, 1, attributes)
	{
	}

	public List<ArrayTypeInfo> GetCells()
	{
		return cells;
	}
}
