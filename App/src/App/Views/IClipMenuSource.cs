using System.Collections.Generic;
using System.Windows.Controls;

namespace App.Views
{
	/// <summary>
	/// Supplies the extra items that a clip control inserts into its context menu when it opens.
	/// </summary>
	public interface IClipMenuSource
	{
		IEnumerable<MenuItem> GetMenuItems();
	}
}
